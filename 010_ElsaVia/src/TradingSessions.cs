/*
 * Turns one schedule string, whose intervals are minutes from Sunday 00:00, into two views that
 * the constructor builds in order. The first is a set of Session objects that group intervals up
 * to each one flagged as a session end. The second is a minute-of-week lookup that
 * Fix2SessionTimeLocal uses to pull a timestamp onto a trading minute. The start and close queries
 * find a session with GetSessionIndex and an interval with GetSessionIntervalIndex, then place
 * that interval's weekday and clock time into the week of the given DateTime.
 */
using System;
using System.Collections.Generic;

namespace ElsaVia
{
	public class TradingSessions
	{
		private readonly List<Session> _sessions = new List<Session>();

		/// <summary>
		/// Maps every minute of the week, 0 to 10079, to the minute a timestamp in it is moved to.
		/// </summary>
		private Dictionary<int, int> _tradingtime = new Dictionary<int, int>();
		/// <summary>
		/// Raw end minute of each session-ending interval, taken before SessionInterval's midnight
		/// adjustment.
		/// </summary>
		private List<int> _sessionendtime = new List<int>();

		private static char[] SessionsCountAndRemainedDataDelimiter
		{
			get
			{
				return new[] {':'};
			}
		}

		private static char[] SessionIntervalsDelimiter
		{
			get
			{
				return new[] {';'};
			}
		}
		public string _originsessions;

		/// <summary>
		/// Only the text between the first and second ':' is used, split on ';' into intervals;
		/// without two non-empty ':' parts, the [1] index throws.
		/// </summary>
		public TradingSessions(string dataFromMultiCharts)
		{
			_originsessions = dataFromMultiCharts;
			var intervalsData = dataFromMultiCharts.Split(SessionsCountAndRemainedDataDelimiter, StringSplitOptions.RemoveEmptyEntries)[1]
				.Split(SessionIntervalsDelimiter, StringSplitOptions.RemoveEmptyEntries);

			CreateSessions(intervalsData);
			CreateTradingTimes(intervalsData);
		}

		/// <summary>
		/// Intervals after the last one flagged as a session end are never added to a session.
		/// </summary>
		private void CreateSessions(IEnumerable<string> intervalsData)
		{
			Session arg = new Session();
			SessionInterval intervalE;
			foreach (var intervalData in intervalsData)
			{
				if (intervalData != string.Empty)
				{
					intervalE = new SessionInterval(intervalData);
					arg.Add(intervalE);
					if (intervalE.IsEnd)
					{
						_sessionendtime.Add(ParseUtils.Toint(intervalData.Split(new[] { ',' })[1]));
						_sessions.Add(arg);
						arg = new Session();
					}
				}
			}
		}
		/// <summary>
		/// Begin minutes go to trading_end and end minutes to trading_start, and tick_time[j] holds
		/// the end of the interval before j, wrapping so tick_time[0] is the last interval's end.
		/// At least one parsable interval is required, because trading_end[j] is read for every
		/// minute.
		/// </summary>
		private void CreateTradingTimes(IEnumerable<string> intervalsData)
		{
			_tradingtime = new Dictionary<int, int>();
			List<int> trading_end = new List<int>();
			List<int> trading_start = new List<int>();
			List<int> finish_time = new List<int>();
			List<int> tick_time = new List<int>();

			int begin_time = 0;
			int stop_time = 0;
			int tick_break = 1;
			tick_time.Add(0);

			foreach (var intervalData in intervalsData)
			{
				if (intervalData != string.Empty)
				{
					string[] arg = intervalData.Split(new[] { ',' });
					if (arg.Length > 1 && Int32.TryParse(arg[0], out begin_time) && Int32.TryParse(arg[1], out stop_time))
					{
						trading_end.Add(begin_time);
						trading_start.Add(stop_time);
						if (trading_end.Count > 1)
						{
							finish_time.Add(begin_time);
							tick_time.Add(trading_start[trading_start.Count - 2]);
							tick_break = Math.Min(tick_break, finish_time[finish_time.Count - 1] - trading_start[finish_time.Count - 1] - 2);
							tick_break = Math.Max(tick_break, 1);
						}
					}
				}
			}
			if (trading_end.Count > 0)
			{
				finish_time.Add(trading_end[0]);
				tick_time[0] = trading_start[trading_start.Count - 1];
			}

			// Example with intervals 100,200 and 300,400: minutes 150 and 350 stay. End minutes
			// and gap minutes map to one minute before the previous end: 200..298 go to 199, 400
			// onward to 399, and 0..98 to -9681, which is minute 399 of the week before. Minutes
			// 99 and 299 jump to the next begin.
			for (int i = 0, j = 0; i < 60 * 24 * 7; i++)
			{
				// j becomes the first interval whose end is not below i, stopping at the last
				// interval.
				if (j < trading_start.Count - 1 && i > trading_start[j])
				{
					j++;
				}

				if (i < trading_end[j])
				{
					if (Math.Abs(trading_end[j] - tick_time[j]) > tick_break && i + tick_break >= trading_end[j])
					{
						_tradingtime.Add(i, trading_end[j]);
					}
					else
					{
						// For j 0 the previous interval is last week's last one, so a week of
						// minutes is subtracted.
						_tradingtime.Add(i, j == 0 ? tick_time[j] - 1 - 60 * 24 * 7 : tick_time[j] - 1);
					}
				}
				else if (j == trading_start.Count - 1 && i > trading_start[j])
				{
					_tradingtime.Add(i, trading_start[j] - 1);
				}
				else if (i == trading_start[j])
				{
					_tradingtime.Add(i, trading_start[j] - 1);
				}
				else
				{
					_tradingtime.Add(i, i);
				}
			}
		}
		/// <summary>
		/// A backward move stamps second 59 and a forward one second 0, while an unmoved time keeps
		/// its seconds; moved values lose milliseconds and Kind. In the example above, Sunday
		/// 04:10:30 (minute 250) becomes 03:19:59.
		/// </summary>
		public DateTime Fix2SessionTimeLocal(DateTime localtime)
		{
			TimeSpan t = localtime.TimeOfDay;
			int idx = (int)localtime.DayOfWeek * 1440 + (int)localtime.TimeOfDay.TotalMinutes;

			var _tradingtime2 = _tradingtime[idx];
			DateTime ret = localtime.AddMinutes(_tradingtime2 - idx);
			if (_tradingtime2 < idx)
			{
				ret = new DateTime(ret.Year, ret.Month, ret.Day, ret.Hour, ret.Minute, 59);
			}
			else if (_tradingtime2 > idx)
			{
				ret = new DateTime(ret.Year, ret.Month, ret.Day, ret.Hour, ret.Minute, 0);
			}
			return ret;
		}
		/// <summary>
		/// Matches whole minutes only, so any second within a listed end minute returns true.
		/// </summary>
		public bool CheckSessionEndTime(DateTime localtime)
		{
			TimeSpan t = localtime.TimeOfDay;
			int idx = (int)localtime.DayOfWeek * 1440 + (int)localtime.TimeOfDay.TotalMinutes;

			if (_sessionendtime.Contains(idx))
				return true;

			return false;
		}
		/// <summary>
		/// Interval Sunday 17:00 to Monday 16:00 with arg Monday 10:00: the end-day offset 0 keeps
		/// Monday, which is not before arg, and the begin-to-end span of -1 day gives Sunday 17:00.
		/// </summary>
		public DateTime GetSessionStartTime(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			int sessionIntervalIndex = GetSessionIntervalIndex(sessionIndex, arg);
			DateTime result = arg.AddDays((int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek - (int)arg.DayOfWeek);
			if (result < arg)
				result = result.AddDays(7);
			result = result.AddDays(Math.Min(0, (int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginDayOfWeek - (int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek));
			return new DateTime(result.Year, result.Month, result.Day, _sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginHour, _sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginMinute, 0);
		}
		public DateTime GetDayStartTime(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			int sessionIntervalIndex = 0;
			DateTime result = arg.AddDays((int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek - (int)arg.DayOfWeek);
			if (result < arg)
				result = result.AddDays(7);
			result = result.AddDays(Math.Min(0, (int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginDayOfWeek - (int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek));
			return new DateTime(result.Year, result.Month, result.Day, _sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginHour, _sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginMinute, 0);
		}
		/// <summary>
		/// Uses the following interval, or the next session's first interval after a session's last
		/// one. When that wraps to the same session, which happens only with a single session, the
		/// result is pushed a full week ahead.
		/// </summary>
		public DateTime GetSessionNextStartTime(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			int sessionIntervalIndex = GetSessionIntervalIndex(sessionIndex, arg);
			if (sessionIntervalIndex == _sessions[sessionIndex].Intervals.Count - 1)
			{
				sessionIndex = GetNextSessionIndex(arg);
				sessionIntervalIndex = 0;
			}
			else
			{
				++sessionIntervalIndex;
			}
			DateTime result = arg.AddDays((int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek - (int)arg.DayOfWeek);
			if (sessionIndex == GetSessionIndex(arg) && sessionIntervalIndex == 0)
			{
				result = result.AddDays(7);
			}
			else if (result < arg)
			{
				result = result.AddDays(7);
			}
			result = result.AddDays(Math.Min(0, (int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginDayOfWeek - (int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek));
			return new DateTime(result.Year, result.Month, result.Day, _sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginHour, _sessions[sessionIndex].Intervals[sessionIntervalIndex].BeginMinute, 0);
		}
		public int GetStartHour(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			return _sessions[sessionIndex].StartHour;
		}
		public int GetStartMinute(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			return _sessions[sessionIndex].StartMinute;
		}
		/// <summary>
		/// Places the interval's end weekday on or after arg's date and returns its end hour and
		/// minute.
		/// </summary>
		public DateTime GetSessionCloseTime(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			int sessionIntervalIndex = GetSessionIntervalIndex(sessionIndex, arg);
			DateTime result = arg.AddDays((int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek - (int)arg.DayOfWeek);
			if (result < arg)
				result = result.AddDays(7);
			return new DateTime(result.Year, result.Month, result.Day, _sessions[sessionIndex].Intervals[sessionIntervalIndex].EndHour, _sessions[sessionIndex].Intervals[sessionIntervalIndex].EndMinute, 0);
		}
		public DateTime GetDayCloseTime(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			int sessionIntervalIndex = _sessions[sessionIndex].Intervals.Count - 1;
			DateTime result = arg.AddDays((int)_sessions[sessionIndex].Intervals[sessionIntervalIndex].EndDayOfWeek - (int)arg.DayOfWeek);
			if (result < arg)
				result = result.AddDays(7);
			return new DateTime(result.Year, result.Month, result.Day, _sessions[sessionIndex].Intervals[sessionIntervalIndex].EndHour, _sessions[sessionIndex].Intervals[sessionIntervalIndex].EndMinute, 0);
		}
		public int GetCloseHour(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			return _sessions[sessionIndex].CloseHour;
		}
		public int GetCloseMinute(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			return _sessions[sessionIndex].CloseMinute;
		}
		/// <summary>
		/// Compares seconds of the week, scanning sessions in stored order; the first whose close
		/// is at or after arg wins, otherwise the last one. Close seconds are 0, so with a close of
		/// 15:00 an arg of 15:00:30 already counts as past it.
		/// </summary>
		private int GetSessionIndex(DateTime arg)
		{
			for (int i = 0; i < Count; ++i)
			{
				if ((int)_sessions[i].EndDayOfWeek * 24 * 60 * 60 + _sessions[i].CloseHour * 60 * 60 + _sessions[i].CloseMinute * 60 >= (int)arg.DayOfWeek * 24 * 60 * 60 + arg.Hour * 60 * 60 + arg.Minute * 60 + arg.Second)
				{
					return i;
				}
			}
			return Count - 1;
		}
		/// <summary>
		/// Same rule within one session's intervals, falling back to its last interval.
		/// </summary>
		private int GetSessionIntervalIndex(int sessionindex, DateTime arg)
		{
			for (int i = 0; i < _sessions[sessionindex].Intervals.Count; ++i)
			{
				if ((int)_sessions[sessionindex].Intervals[i].EndDayOfWeek * 24 * 60 * 60 + _sessions[sessionindex].Intervals[i].EndHour * 60 * 60 + _sessions[sessionindex].Intervals[i].EndMinute * 60 >= (int)arg.DayOfWeek * 24 * 60 * 60 + arg.Hour * 60 * 60 + arg.Minute * 60 + arg.Second)
				{
					return i;
				}
			}
			return _sessions[sessionindex].Intervals.Count - 1;
		}
		private int GetNextSessionIndex(DateTime arg)
		{
			int sessionIndex = GetSessionIndex(arg);
			if (sessionIndex == Count - 1)
			{
				return 0;
			}
			else
			{
				return sessionIndex + 1;
			}
		}
		public int Count
		{
			get
			{
				return _sessions.Count;
			}
		}
	}
}
