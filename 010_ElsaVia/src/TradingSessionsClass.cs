/*
 * Holds the parsed parts of a trading schedule. Each SessionInterval decodes one comma-separated
 * interval into weekday, hour and minute; its first two fields are minutes from Sunday 00:00, and
 * its fifth marks a session end. Each Session keeps its intervals sorted by begin time, so its
 * first interval gives the start and its last gives the close. Equality on both types compares
 * values, except that Session compares its intervals by reference.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElsaVia
{
	internal class Session
		: IComparable<Session>
	{
		/// <summary>
		/// Every property that reads index 0 or Count - 1 throws ArgumentOutOfRangeException while
		/// the list is empty.
		/// </summary>
		private readonly List<SessionInterval> _intervals =
			new List<SessionInterval>();

		/// <summary>
		/// Orders by begin weekday only, so sessions starting on the same day compare as 0.
		/// </summary>
		public int CompareTo(Session other)
		{
			if (BeginDayOfWeek < other.BeginDayOfWeek)
				return -1;
			if (BeginDayOfWeek > other.BeginDayOfWeek)
				return 1;
			return 0;
		}
		public override string ToString()
		{
			StringBuilder sb =
				new StringBuilder();
			foreach (SessionInterval i in _intervals)
				sb.Append(i + ", ");
			return sb.ToString();
		}

		/// <summary>
		/// Intervals must be the same objects, so two sessions parsed separately from identical
		/// text are not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			Session other = obj as Session;
			if (ReferenceEquals(other, null))
				return false;
			if (BeginDayOfWeek != other.BeginDayOfWeek)
				return false;
			if (Count != other.Count)
				return false;
			for (int i = 0; i < Count; ++i)
				if (!ReferenceEquals(_intervals[i],
						   other._intervals[i]))
					return false;
			return true;
		}
		/// <summary>
		/// Each interval's hash is weighted by 2 to the power of its position, so order changes the
		/// result.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			for (int i = 0; i < Count; ++i)
				hash += _intervals[i].GetHashCode() *
						(int)Math.Pow(2, i);
			return hash;
		}

		public int Count
		{
			get
			{
				return _intervals.Count;
			}
		}

		/// <summary>
		/// Sorting after every insert keeps _intervals[0] as the earliest-beginning interval.
		/// </summary>
		public void Add(SessionInterval interval)
		{
			_intervals.Add(interval);
			_intervals.Sort();
		}
		public DayOfWeek BeginDayOfWeek
		{
			get
			{
				return _intervals[0].BeginDayOfWeek;
			}
		}
		public int StartHour
		{
			get
			{
				return _intervals[0].BeginHour;
			}
		}
		public int StartMinute
		{
			get
			{
				return _intervals[0].BeginMinute;
			}
		}
		public DayOfWeek EndDayOfWeek
		{
			get
			{
				return _intervals[Count - 1].EndDayOfWeek;
			}
		}
		public int CloseHour
		{
			get
			{
				return _intervals[Count - 1].EndHour;
			}
		}
		public int CloseMinute
		{
			get
			{
				return _intervals[Count - 1].EndMinute;
			}
		}
		/// <summary>
		/// Returns the live list rather than a copy, so entries added through it bypass the sorting
		/// in Add.
		/// </summary>
		public List<SessionInterval> Intervals
		{
			get
			{
				return _intervals;
			}
		}

	}
	internal class SessionInterval
		: IComparable<SessionInterval>
	{
		private readonly DayOfWeek _begindayOfWeek;
		private readonly int _beginHour;
		private readonly int _beginMinute;

		private readonly DayOfWeek _enddayOfWeek;
		private readonly int _endHour;
		private readonly int _endMinute;
		private readonly bool _endSessionInterval;

		public static char[] SessionIntervalDetailsDelimiter
		{
			get
			{
				return new[] { ',' };
			}
		}

		public bool IsEnd
		{
			get
			{
				return _endSessionInterval;
			}
		}
		public DayOfWeek BeginDayOfWeek
		{
			get
			{
				return _begindayOfWeek;
			}
		}
		public int BeginHour
		{
			get
			{
				return _beginHour;
			}
		}
		public int BeginMinute
		{
			get
			{
				return _beginMinute;
			}
		}
		public DayOfWeek EndDayOfWeek
		{
			get
			{
				return _enddayOfWeek;
			}
		}
		public int EndHour
		{
			get
			{
				return _endHour;
			}
		}
		public int EndMinute
		{
			get
			{
				return _endMinute;
			}
		}

		/// <summary>
		/// Fields are split on commas with empty entries removed, so positions shift when a field
		/// is empty, and non-numeric minutes make Convert.ToInt32 throw. For example, 2340 gives
		/// Monday, hour 15, minute 0.
		/// </summary>
		public SessionInterval(string originalData)
		{
			var details = originalData.Split(SessionIntervalDetailsDelimiter,
				StringSplitOptions.RemoveEmptyEntries);

			int minutesFromSundayBegin = GetBeginMinutesFromSunday(details);
			_begindayOfWeek = GetDayOfWeek(minutesFromSundayBegin);
			_beginHour = GetHour(minutesFromSundayBegin);
			_beginMinute = GetMinute(minutesFromSundayBegin);

			int minutesFromSundayEnd = GetEndMinutesFromSunday(details);
			_enddayOfWeek = GetDayOfWeek(minutesFromSundayEnd);
			_endHour = GetHour(minutesFromSundayEnd);
			_endMinute = GetMinute(minutesFromSundayEnd);
			// An end at exactly midnight becomes 23:59 of the day before, so 1440 gives Sunday
			// 23:59 instead of Monday 00:00.
			if (_endHour == 0 && _endMinute == 0)
			{
				_enddayOfWeek = GetDayOfWeek(minutesFromSundayEnd - 1);
				_endHour = 23;
				_endMinute = 59;
			}

			_endSessionInterval = IsSessionEndInterval(details);
		}

		private static bool IsSessionEndInterval(string[] details)
		{
			// Needs at least five non-empty fields; otherwise the index throws
			// IndexOutOfRangeException.
			return details[4] == "1";
		}
		private static int GetMinute(int minutesFromSunday)
		{
			return RemainedMinutesInOneDay(minutesFromSunday) - GetHour(minutesFromSunday) * MinutesInOneHour();
		}
		private static int GetHour(int minutesFromSunday)
		{
			return RemainedMinutesInOneDay(minutesFromSunday) / MinutesInOneHour();
		}
		private static int RemainedMinutesInOneDay(int minutesFromSunday)
		{
			return minutesFromSunday % MinutesInOneDay();
		}
		private static int MinutesInOneHour()
		{
			return 60;
		}
		private static int GetEndMinutesFromSunday(string[] details)
		{
			return Convert.ToInt32(details[1]);
		}
		private static int GetBeginMinutesFromSunday(string[] details)
		{
			return Convert.ToInt32(details[0]);
		}
		/// <summary>
		/// Any quotient of 6 or more, including minutes past the end of the week, maps to Saturday.
		/// </summary>
		private static DayOfWeek GetDayOfWeek(int beginMinutesFromSunday)
		{
			switch (beginMinutesFromSunday / MinutesInOneDay())
			{
				case 0:
					return DayOfWeek.Sunday;
				case 1:
					return DayOfWeek.Monday;
				case 2:
					return DayOfWeek.Tuesday;
				case 3:
					return DayOfWeek.Wednesday;
				case 4:
					return DayOfWeek.Thursday;
				case 5:
					return DayOfWeek.Friday;
				default:
					return DayOfWeek.Saturday;
			}
		}
		private static int MinutesInOneDay()
		{
			return 1440; // 24 * 60;
		}

		/// <summary>
		/// Compares begin weekday, begin and end clock times and the end flag, but not the end
		/// weekday.
		/// </summary>
		public override bool Equals(object obj)
		{
			SessionInterval other = obj as SessionInterval;
			if (ReferenceEquals(other, null))
				return false;
			if (BeginDayOfWeek != other.BeginDayOfWeek)
				return false;
			if (BeginHour != other.BeginHour ||
				BeginMinute != other.BeginMinute)
				return false;
			if (EndHour != other.EndHour ||
				EndMinute != other.EndMinute)
				return false;
			if (IsEnd != other.IsEnd)
				return false;
			return true;
		}
		/// <summary>
		/// Uses only fields that Equals compares, so equal intervals hash alike. The hash is the
		/// end flag, plus 2 times the begin minute of day, 4 times the end minute of day and 8
		/// times the weekday index.
		/// </summary>
		public override int GetHashCode()
		{
			return
				GetEndSessionIntervalCode() *
					(int)Math.Pow(2, 0) +
				(BeginHour * MinutesInOneHour() + BeginMinute) *
					(int)Math.Pow(2, 1) +
				(EndHour * MinutesInOneHour() + EndMinute) *
					(int)Math.Pow(2, 2) +
				GetDayOfWeekHashCode() *
					(int)Math.Pow(2, 3);
		}
		private int GetEndSessionIntervalCode()
		{
			if (!IsEnd)
				return 0;
			else
				return 1;
		}
		private int GetDayOfWeekHashCode()
		{
			switch (BeginDayOfWeek)
			{
				case DayOfWeek.Sunday:
					return 0;
				case DayOfWeek.Monday:
					return 1;
				case DayOfWeek.Tuesday:
					return 2;
				case DayOfWeek.Wednesday:
					return 3;
				case DayOfWeek.Thursday:
					return 4;
				case DayOfWeek.Friday:
					return 5;
				default:
					return 6;
			}
		}

		/// <summary>
		/// Orders by begin weekday, hour, then minute, ignoring end times. Because List.Sort is
		/// unstable, intervals with the same begin may come out in either order.
		/// </summary>
		public int CompareTo(SessionInterval other)
		{
			if (BeginDayOfWeek < other.BeginDayOfWeek)
				return -1;
			if (BeginDayOfWeek > other.BeginDayOfWeek)
				return 1;

			if (BeginHour < other.BeginHour)
				return -1;
			if (BeginHour > other.BeginHour)
				return 1;
			if (BeginMinute < other.BeginMinute)
				return -1;
			if (BeginMinute > other.BeginMinute)
				return 1;

			return 0;
		}
		/// <summary>
		/// Omits weekdays and zero padding, so 8:00 to 15:00 prints as "8:0 -- 15:0".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}:{1} -- {2}:{3}",
				BeginHour, BeginMinute, EndHour, EndMinute);
		}
	}
}
