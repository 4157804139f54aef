/*
 * Describes when an instrument trades: a daily open and close time, the weekdays that trade, and a
 * zone name. Only the London and New York zones are known; the static constructor resolves them
 * once into a shared table. FindSessionEnd turns a UTC instant into the UTC time at which the
 * session covering it closes, and treats Open later than Close as a session that runs past
 * midnight. Equality and hashing compare the times, the day list in order and the zone name.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Lmax.Api.OrderBook;
using ProtoBuf;
using IxteTo.ActiveObject;

namespace LMAX.Common
{
    [System.Serializable]
    public sealed class Sessions : ICloneable<Sessions>, System.IEquatable<Sessions>
    {
        /// <summary>
        /// Filled only by the static constructor, so TimeZoneInfo throws KeyNotFoundException for
        /// any other zone name.
        /// </summary>
        private static readonly Dictionary<string,
                                    System.TimeZoneInfo>
            s_time_zones =
                new Dictionary<string, System.TimeZoneInfo>();

        public bool Equals(Sessions other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Open.Equals(other.Open) && Close.Equals(other.Close) &&
                   (ReferenceEquals(TradingDays, other.TradingDays) ||
                    (TradingDays != null && other.TradingDays != null && TradingDays.SequenceEqual(other.TradingDays))) &&
                   string.Equals(TimeZone, other.TimeZone);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is Sessions && Equals((Sessions) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Open.GetHashCode();
                hashCode = (hashCode*397) ^ Close.GetHashCode();
                hashCode = (hashCode*397) ^ (TradingDays != null ? TradingDays.Aggregate(0, (h, d) => (h*31) ^ (int) d) : 0);
                hashCode = (hashCode*397) ^ (TimeZone != null ? TimeZone.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(Sessions left, Sessions right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Sessions left, Sessions right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Copies the days into a new list, so later changes to the caller's sequence do not reach
        /// this object; a null sequence throws ArgumentNullException.
        /// </summary>
        public Sessions(System.TimeSpan open, System.TimeSpan close,
                        IEnumerable<System.DayOfWeek> tradingDays, string _tzc)
        {
            Open = open;
            Close = close;
            TradingDays = new List<System.DayOfWeek>(tradingDays);
            TimeZone = _tzc;
        }

        static Sessions()
        {
            s_time_zones.Add("Europe/London",
                             FindSystemTimeZone("GMT Standard Time", "Europe/London"));

            s_time_zones.Add("America/New_York",
                             FindSystemTimeZone("Eastern Standard Time", "America/New_York"));
        }

        // Windows knows the zones by their Windows ids, Mono by the IANA ids
        private static System.TimeZoneInfo FindSystemTimeZone(string _windows_id, string _iana_id)
        {
            try
            {
                return System.TimeZoneInfo.FindSystemTimeZoneById(_windows_id);
            }
            catch (System.TimeZoneNotFoundException)
            {
                return System.TimeZoneInfo.FindSystemTimeZoneById(_iana_id);
            }
        }

        /// <summary>
        /// [BFA-287] причина в том, что смена дней происходит не синхронно биржи и Америкой - решение выбирать следующий торговый день если пришедший внезапно выпал.
        /// биржа и Люберец в одиннадцать вечера выходной - а Америка ещё рабочий день и наоборот.
        /// </summary>
        public bool FindSessionEnd(System.DateTime _london_dt, out System.DateTime _result)
        {
            // The input is read as UTC and moved into the session's zone. When that local day does
            // not trade, an overnight session (Open > Close) is still accepted if the next day
            // trades, because its close falls on that day; otherwise false is returned.
            _result = System.TimeZoneInfo.ConvertTimeFromUtc(_london_dt, TimeZoneInfo);
            bool shift = (Open > Close); // open end close from multiple time zone - we need to shift by 1 if slice time overflow time zone end time
            if (!TradingDays.Contains(_result.DayOfWeek))
            {
                if (!(Open <= Close))
                {
                    if (!TradingDays.Contains(Next(_result.DayOfWeek))) 
                        return false;
                }
                else
                    return false;
            }

            // The close is placed on the local date, one day later for overnight sessions, and
            // converted back to UTC. Example: Open 17:05, Close 17:00, New York, Monday to Friday;
            // Sunday 23:00 local fails the day check, but Monday trades, so the result is Monday
            // 17:00 New York time, expressed in UTC.
            var _date = _result.Date;
            _result = System.TimeZoneInfo.ConvertTimeToUtc(
                _date + new System.TimeSpan(shift ? 1 : 0, 0, 0, 0) + Close, 
                TimeZoneInfo);

            return true;
        }

        /// <summary>
        /// Steps one day back with wrap-around, so Sunday gives Saturday.
        /// </summary>
        public static System.DayOfWeek Prev(System.DayOfWeek val)
        {
            return 0 < (int) val
                       ? (System.DayOfWeek) ((int) val - 1)
                       : System.DayOfWeek.Saturday;
        }

        /// <summary>
        /// Steps one day forward with wrap-around, so Saturday gives Sunday.
        /// </summary>
        public static System.DayOfWeek Next(System.DayOfWeek val)
        {
            return 6 > (int) val
                       ? (System.DayOfWeek) ((int) val + 1)
                       : System.DayOfWeek.Sunday;
        }

        public Sessions(CalendarInfo calendar)
            : this(calendar.Open, calendar.Close, calendar.TradingDays, calendar.TimeZone)
        {
        }

        public System.TimeSpan Open { get; private set; }

        public System.TimeSpan Close { get; private set; }

        public List<System.DayOfWeek> TradingDays { get; private set; }

        public string TimeZone { get; private set; }

        /// <summary>
        /// Looked up in the shared table on every call.
        /// </summary>
        public System.TimeZoneInfo TimeZoneInfo { get { return s_time_zones[TimeZone]; } }

        /// <summary>
        /// The constructor copies the day list, so the clone owns its own list.
        /// </summary>
        public Sessions Clone
            ()
        {
            return new Sessions(Open, Close, TradingDays, TimeZone);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            return string.Format("Open: {0}, Close: {1}, TradingDays: {2}", Open, Close,
                                 TradingDays != null ? string.Join(", ", TradingDays.Select(d => d.ToString()).ToArray()) : null);
        }
    } // class Sessions
}
