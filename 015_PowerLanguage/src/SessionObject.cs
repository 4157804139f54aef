/*
 * Describes one trading session as a start and end weekday, a start and end time of day, and an
 * end-of-session flag. It gives the session value equality, so two sessions with the same five
 * fields compare equal and hash alike. A second constructor takes the days as integers and the
 * times as OLE Automation dates, keeps only each time of day and delegates to the typed
 * constructor.
 */
using System;

namespace PowerLanguage
{
    public class SessionObject
    {
        protected bool Equals(SessionObject other)
        {
            return StartDay.Equals(other.StartDay) && EndDay.Equals(other.EndDay) && StartTime.Equals(other.StartTime) && EndTime.Equals(other.EndTime) && EndOfSession.Equals(other.EndOfSession);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived session is never equal to a base one
            // even when every field matches.
            if (obj.GetType() != GetType()) return false;
            return Equals((SessionObject) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = StartDay.GetHashCode();
                hashCode = (hashCode*397) ^ EndDay.GetHashCode();
                hashCode = (hashCode*397) ^ StartTime.GetHashCode();
                hashCode = (hashCode*397) ^ EndTime.GetHashCode();
                hashCode = (hashCode*397) ^ EndOfSession.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Static object.Equals returns true for two nulls and false for one null, and otherwise
        /// calls the overridden Equals.
        /// </summary>
        public static bool operator ==(SessionObject left, SessionObject right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SessionObject left, SessionObject right)
        {
            return !Equals(left, right);
        }

        public SessionObject(DayOfWeek startDay, DayOfWeek endDay, TimeSpan startTime, TimeSpan endTime, bool seok)
        {
            StartDay = startDay;
            EndDay = endDay;
            StartTime = startTime;
            EndTime = endTime;
            EndOfSession = seok;
        }

        /// <summary>
        /// Only the fractional part of each date counts: a startTime of 0.5 becomes 12:00 and 1.75
        /// becomes 18:00. A startDay of 1 casts to Monday, since DayOfWeek starts at Sunday = 0.
        /// </summary>
        public SessionObject(int startDay, int endDay, double startTime, double endTime, bool seok)
            : this((DayOfWeek) startDay, (DayOfWeek) endDay, DateTime.FromOADate(startTime).TimeOfDay, DateTime.FromOADate(endTime).TimeOfDay, seok)
        {
            
        }

        public DayOfWeek StartDay { get; private set; }
        public DayOfWeek EndDay { get; private set; }
        public TimeSpan StartTime { get; private set; }
        public TimeSpan EndTime { get; private set; }
        public bool EndOfSession { get; private set; }


    }
}
