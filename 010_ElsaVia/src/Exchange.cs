/*
 * Caches an exchange's trading schedule: subclasses supply session and day boundaries in UTC
 * through the abstract UTCOpen, UTCClose, UTCDayOpen and UTCDayClose, and this base class stores
 * them both in UTC and converted to exchange local time. The constructor first parses the
 * comma-separated time-zone string into winter and summer offsets and their switch dates, which
 * every later DateTimeUTC2Exchange and DateTimeExchange2UTC call reads. It then computes the
 * current session and day, and ReOpenSession repeats that from the current clock. The
 * TradingSessions object sets the end-of-session flag from the local close and adjusts times in
 * Fix2SessionTimeUTC.
 */
using System;
using System.Linq.Expressions;

namespace ElsaVia
{
    abstract class Exchange
    {
        private readonly TimeSpan _utcOffset;
        /// <summary>
        /// Summer is field 0 plus field 6 and winter is field 0 plus field 1, all in minutes;
        /// DateTimeUTC2Exchange subtracts the chosen one from UTC.
        /// </summary>
        private readonly TimeSpan _utcSummerOffset;
        private readonly TimeSpan _utcWinterOffset;

        /// <summary>
        /// Built in the year current at construction, but TimeZoneAdjust compares only month and
        /// day, so year and time of day do not matter there.
        /// </summary>
        private readonly DateTime _daylightSummer;
        private readonly DateTime _daylightWinter;

        private readonly TradingSessions _sessions;
        private readonly string _exchangename;
        private readonly string _exchangeTimeZone;

        private DateTime _utcopen;
        private DateTime _utcclose;

        private DateTime _sessionsopenutc;
        private DateTime _sessionscloseutc;

        private DateTime _sessionsopenlocal;
        private DateTime _sessionscloselocal;

        private DateTime _dayopenlocal;
        private DateTime _daycloselocal;

        public bool _isendsession = false;

        public int subscribetype_ = 1;

        protected Exchange(string exchangename, DateTime utcopen, DateTime utcclose, string exchangeTimeZone, TradingSessions sessions)
        {
            _sessions = sessions;

            _utcopen = utcopen;
            _utcclose = utcclose;

            _exchangename = exchangename;
            _exchangeTimeZone = exchangeTimeZone;

            DateTime utcnow = DateTime.UtcNow;
            // Must run before any DateTimeUTC2Exchange call below, which reads what it writes; a
            // string with fewer than 11 fields or a non-numeric field throws here and construction
            // fails.
            TimeZoneInit(out _daylightSummer, out _utcSummerOffset, out _daylightWinter, out _utcWinterOffset);

            // Open is looked up from one second ahead and close from one minute ahead of now;
            // these abstract calls run subclass overrides before the subclass constructor body has
            // run.
            _sessionsopenutc = UTCOpen(utcnow.AddSeconds(1));
            _sessionscloseutc = UTCClose(utcnow.AddMinutes(1));

            // If the session found from now opens after the subscribe close, the bounds are taken
            // from the subscribe open instead.
            if (_sessionsopenutc > utcclose)
            {
                _sessionsopenutc = UTCOpen(utcopen.AddSeconds(1));
                _sessionscloseutc = UTCClose(utcopen.AddMinutes(1));
            }

            _sessionsopenlocal = DateTimeUTC2Exchange(_sessionsopenutc);
            _sessionscloselocal = DateTimeUTC2Exchange(_sessionscloseutc);

            _dayopenlocal = DateTimeUTC2Exchange(this.UTCDayOpen(utcnow.AddSeconds(1)));
            _daycloselocal = DateTimeUTC2Exchange(this.UTCDayClose(utcnow.AddMinutes(1)));

            // Same fallback for the day bounds, compared in local time against the converted
            // subscribe close.
            if (_dayopenlocal > DateTimeUTC2Exchange(utcclose))
            {
                _dayopenlocal = DateTimeUTC2Exchange(UTCDayOpen(utcopen.AddSeconds(1)));
                _daycloselocal = DateTimeUTC2Exchange(UTCDayClose(utcopen.AddMinutes(1)));
            }
            _isendsession = _sessions.CheckSessionEndTime(_sessionscloselocal);
        }

        /// <summary>
        /// Unlike the constructor, this does not fall back to the subscribe open when the current
        /// session lies past the subscribe close.
        /// </summary>
        public void ReOpenSession()
        {
            DateTime utcnow = DateTime.UtcNow;

            _sessionsopenutc = UTCOpen(utcnow.AddSeconds(1));
            _sessionscloseutc = UTCClose(utcnow.AddMinutes(1));
            _sessionsopenlocal = DateTimeUTC2Exchange(_sessionsopenutc);
            _sessionscloselocal = DateTimeUTC2Exchange(_sessionscloseutc);

            _dayopenlocal = DateTimeUTC2Exchange(this.UTCDayOpen(utcnow.AddSeconds(1)));
            _daycloselocal = DateTimeUTC2Exchange(this.UTCDayClose(utcnow.AddMinutes(1)));

            _isendsession = _sessions.CheckSessionEndTime(_sessionscloselocal);
        }

        public abstract DateTime UTCOpen(DateTime utcdate);
        public abstract DateTime UTCDayOpen(DateTime utcdate);
        public abstract DateTime UTCClose(DateTime utcdate);
        public abstract DateTime UTCDayClose(DateTime utcdate);
        public abstract DateTime UTCOpenNext(DateTime utcdate);

        private void TimeZoneInit(out DateTime daylightSummer, out TimeSpan utcSummerOffset, out DateTime daylightWinter, out TimeSpan utcWinterOffset)
        {
            var exchangetimezone = _exchangeTimeZone;
            // Field layout by index: 0 base minutes, 1 winter extra minutes, 2 to 5 month,
            // weekday, week number and h:m:s time of the winter switch, 6 summer extra minutes, 7
            // to 10 the same four items for the summer switch.
            var times = exchangetimezone.Split(new Char[] { ',' });


            TimeSpan timespan1 = new TimeSpan(0, int.Parse(times[0]), 0);
            utcWinterOffset = timespan1 + new TimeSpan(0, int.Parse(times[1]), 0);
            utcSummerOffset = timespan1 + new TimeSpan(0, int.Parse(times[6]), 0);

            int month = int.Parse(times[2]);
            int doweek = int.Parse(times[3]);
            int weekno = int.Parse(times[4]);
            int hour = Convert.ToInt32(times[5].Split(new Char[] { ':' })[0]);
            int minute = Convert.ToInt32(times[5].Split(new Char[] { ':' })[1]);
            // Splitting on both ':' and '.' lets a time such as 2:00:00.000 give 0 seconds at
            // index 2.
            daylightWinter = GetDayLightDate(month, doweek, weekno, hour, minute, Convert.ToInt32(times[5].Split(new Char[] { ':', '.' })[2]));

            int month1 = int.Parse(times[7]);
            int doweek1 = int.Parse(times[8]);
            int weekno1 = int.Parse(times[9]);
            int hour1 = Convert.ToInt32(times[10].Split(new Char[] { ':' })[0]);
            int minute1 = Convert.ToInt32(times[10].Split(new Char[] { ':' })[1]);
            daylightSummer = GetDayLightDate(month1, doweek1, weekno1, hour1, minute1, Convert.ToInt32(times[10].Split(new Char[] { ':', '.' })[2]));

        }

        /// <summary>
        /// Month and day are packed as month*100+day, so 4 July is 704; with a summer date of 310
        /// and a winter date of 1103 it lies strictly between and gets the summer offset, while the
        /// two switch days themselves and all other days get the winter offset.
        /// </summary>
        private TimeSpan TimeZoneAdjust(DateTime utcdt)
        {
            if (utcdt.Month * 100 + utcdt.Day > _daylightSummer.Month * 100 + _daylightSummer.Day)
            {
                if (utcdt.Month * 100 + utcdt.Day < _daylightWinter.Month * 100 + _daylightWinter.Day)
                {
                    return _utcSummerOffset;
                }
            }

            return _utcWinterOffset;
        }

        #region TimeZone(DateTime utcdt)
        private TimeSpan TimeZone(DateTime utcdt)
        {
            return TimeZone(utcdt, _exchangeTimeZone);
        }

        private TimeSpan TimeZone(DateTime utcdt, string exchangetimezone)
        {
            TimeSpan daylightbias;
            return TimeZone(utcdt, exchangetimezone, out daylightbias);
        }

        private TimeSpan TimeZone(DateTime utcdt, string exchangetimezone, out TimeSpan daylightbias)
        {
            var times = exchangetimezone.Split(new Char[] { ',' });

            TimeSpan timespan1 = new TimeSpan(int.Parse(times[0]) / 60, 0, 0);
            TimeSpan timespan2 = new TimeSpan(int.Parse(times[1]) / 60, 0, 0);
            TimeSpan timespan3 = new TimeSpan(int.Parse(times[6]) / 60, 0, 0);
            int month = int.Parse(times[2]);
            int doweek = int.Parse(times[3]);
            int weekno = int.Parse(times[4]);
            int hour = Convert.ToInt32(times[5].Split(new Char[] { ':' })[0]);
            int minute = Convert.ToInt32(times[5].Split(new Char[] { ':' })[1]);
            DateTime daylight = GetDayLightDate(month, doweek, weekno, hour, minute, Convert.ToInt32(times[5].Split(new Char[] { ':', '.' })[2]));
            int month1 = int.Parse(times[7]);
            int doweek1 = int.Parse(times[8]);
            int weekno1 = int.Parse(times[9]);
            int hour1 = Convert.ToInt32(times[10].Split(new Char[] { ':' })[0]);
            int minute1 = Convert.ToInt32(times[10].Split(new Char[] { ':' })[1]);
            DateTime firstday = GetDayLightDate(month1, doweek1, weekno1, hour1, minute1, Convert.ToInt32(times[10].Split(new Char[] { ':', '.' })[2]));

            if (utcdt > firstday && utcdt < daylight)
                daylightbias = timespan3;
            else
                daylightbias = timespan2;

            return timespan1 + daylightbias;
        }

        /// <summary>
        /// _doweek uses DayOfWeek numbering (0 is Sunday); _weekno 1 to 4 picks that occurrence in
        /// the month and 5 picks the last one; a month below 1 becomes January, and one above 12
        /// throws.
        /// </summary>
        private DateTime GetDayLightDate(int _month, int _doweek, int _weekno, int _hour, int _minute, int _second)
        {
            DateTime dt_daylight = new DateTime(DateTime.UtcNow.Year, Math.Max(1, _month), 1, _hour, _minute, _second);
            if (_weekno == 5)
                dt_daylight = dt_daylight.AddMonths(1);
            // Moves forward 0 to 6 days to the first _doweek on or after the 1st: if the 1st is a
            // Friday (5) and _doweek is 0, it adds 7-5+0=2 days to reach Sunday the 3rd.
            dt_daylight = dt_daylight.AddDays((int)dt_daylight.DayOfWeek > _doweek ? 7 - (int)dt_daylight.DayOfWeek + _doweek : _doweek - (int)dt_daylight.DayOfWeek);

            // For week 5 the search began in the next month, so going back 7 days gives the
            // month's last such weekday (Sunday 3 November becomes 27 October); otherwise week 2
            // adds 7 days, turning the 3rd into the 10th.
            if (_weekno == 5)
                dt_daylight = dt_daylight.AddDays(-7);
            else
                dt_daylight = dt_daylight.AddDays((_weekno - 1) * 7);
            return dt_daylight;
        }

        #endregion

        public TradingSessions Sessions
        {
            get
            {
                return _sessions;
            }
        }

        public DateTime SessionOpenLocal
        {
            get
            {
                return _sessionsopenlocal;
            }
        }

        public DateTime SessionCloseLocal
        {
            get
            {
                return _sessionscloselocal;
            }
        }

        public DateTime DayOpenLocal
        {
            get
            {
                return _dayopenlocal;
            }
        }

        public DateTime DayCloseLocal
        {
            get
            {
                return _daycloselocal;
            }
        }

        public DateTime SessionOpenUTC
        {
            get
            {
                return _sessionsopenutc;
            }
        }

        public DateTime SessionCloseUTC
        {
            get
            {
                return _sessionscloseutc;
            }
        }

        public DateTime SubscribeOpenLocal
        {
            get
            {
                return DateTimeUTC2Exchange(_utcopen);
            }
        }

        public DateTime SubscribeCloseLocal
        {
            get
            {
                return DateTimeUTC2Exchange(_utcclose);
            }
        }

        public string ExchangeName
        {
            get
            {
                return _exchangename;
            }
        }

        /// <summary>
        /// Converts to local time, lets the TradingSessions object adjust the local value, then
        /// converts the result back to UTC.
        /// </summary>
        public DateTime Fix2SessionTimeUTC(DateTime utctime)
        {
            return DateTimeExchange2UTC(_sessions.Fix2SessionTimeLocal(DateTimeUTC2Exchange(utctime)));
        }
        /// <summary>
        /// Local is UTC minus the chosen offset: an offset of -480 minutes turns 00:00 UTC into
        /// 08:00 local.
        /// </summary>
        public DateTime DateTimeUTC2Exchange(DateTime src)
        {
            return src - TimeZoneAdjust(src);
        }
        /// <summary>
        /// The offset here is chosen from the date of the local value passed in, which can differ
        /// from the UTC date near midnight.
        /// </summary>
        public DateTime DateTimeExchange2UTC(DateTime src)
        {
            return src + TimeZoneAdjust(src);
        }

    }
}
