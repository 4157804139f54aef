using System;

namespace ElsaVia
{
    /// <summary>
    /// An exchange whose sessions are the host's trading sessions, in the exchange's time zone (the host's time-zone
    /// string, "bias,stdbias,month,dow,week,time,dltbias,month,dow,week,time", minutes).
    /// </summary>
    class SessionExchange : Exchange
    {
        public SessionExchange(string exchangename, DateTime utcopen, DateTime utcclose, string exchangeTimeZone, TradingSessions sessions, int subscribetype)
            : base(exchangename, utcopen, utcclose, exchangeTimeZone, sessions)
        {
            subscribetype_ = subscribetype;
        }

        public override DateTime UTCOpen(DateTime utcdate)
        {
            return DateTimeExchange2UTC(Sessions.GetSessionStartTime(DateTimeUTC2Exchange(utcdate)));
        }

        public override DateTime UTCDayOpen(DateTime utcdate)
        {
            return DateTimeExchange2UTC(Sessions.GetDayStartTime(DateTimeUTC2Exchange(utcdate)));
        }

        public override DateTime UTCClose(DateTime utcdate)
        {
            return DateTimeExchange2UTC(Sessions.GetSessionCloseTime(DateTimeUTC2Exchange(utcdate)));
        }

        public override DateTime UTCDayClose(DateTime utcdate)
        {
            return DateTimeExchange2UTC(Sessions.GetDayCloseTime(DateTimeUTC2Exchange(utcdate)));
        }

        public override DateTime UTCOpenNext(DateTime utcdate)
        {
            return DateTimeExchange2UTC(Sessions.GetSessionNextStartTime(DateTimeUTC2Exchange(utcdate)));
        }
    }
}
