/*
 * Turns raw feed text into numbers, UTC timestamps, prices and contract-month codes. The number
 * helpers never throw and give 0 on bad input. The core date-time parser builds on them, falls
 * back to current UTC parts for any piece it cannot read, and reports success as a bool. Thinner
 * overloads choose whether an Exchange converts the result and whether failure becomes
 * DateTime.MinValue.
 */
using System;
using IxteTo.DataFeeds;

namespace ElsaVia
{
	internal class ParseUtils
	{
		/// <summary>
		/// Text must match yyyyMMddHHmmss exactly; any other text makes ParseExact throw
		/// FormatException.
		/// </summary>
		public static DateTime Todatetime(string _str)
		{
			IFormatProvider culture = new System.Globalization.CultureInfo("zh-TW", true);

			return DateTime.ParseExact(_str, "yyyyMMddHHmmss", culture);
		}
		/// <summary>
		/// The To* helpers ignore TryParse's flag, so null, empty or unparsable text yields 0; the
		/// current culture's number format applies.
		/// </summary>
		public static int Toint(string _str)
		{
			int _value;
			Int32.TryParse(_str, out _value);
			return _value;
		}
		public static short Toshort(string _str)
		{
			short _value;
			Int16.TryParse(_str, out _value);
			return _value;
		}
		public static double Todouble(string _str)
		{
			double _value;
			Double.TryParse(_str, out _value);
			return _value;
		}
		public static float Tofloat(string _str)
		{
			float _value;
			float.TryParse(_str, out _value);
			return _value;
		}

		/// <summary>
		/// Combines the time of day of _localtime with the date the exchange sees for _utcdate,
		/// then converts that exchange-time value back to UTC; the Utc kind on the intermediate
		/// value only carries it between the two calls.
		/// </summary>
		public static DateTime ExtractDateTime(DateTime _localtime, DateTime _utcdate, Exchange exchange)
		{
			_utcdate = exchange.DateTimeUTC2Exchange(_utcdate).Date;
			DateTime _recvtime = new DateTime(_utcdate.Year, _utcdate.Month, _utcdate.Day,
				_localtime.Hour, _localtime.Minute, _localtime.Second, DateTimeKind.Utc);

			return exchange.DateTimeExchange2UTC(_recvtime);
		}
		/// <summary>
		/// Expects HHmmss in the first six characters; shorter text makes Substring throw, and
		/// out-of-range fields make the DateTime constructor throw. The exchange conversion
		/// supplies only the clock time, and the date comes from the machine's DateTime.UtcNow.
		/// </summary>
		public static DateTime ExtractDateTime(string _localtime, DateTime _utcdate, Exchange exchange)
		{
			//130008
			int _hour = Toint(_localtime.Substring(0, 2));
			DateTime _utcnow = DateTime.UtcNow;
			//串回來的時間是交易所時間,所以須轉成UTC時間
			_utcdate = exchange.DateTimeUTC2Exchange(_utcdate).Date;
			//用這個_utcdate 加上交易所傳回來的時間來和 本機電腦做比較

			DateTime _time = new DateTime(_utcdate.Year, _utcdate.Month, _utcdate.Day, _hour, Toint(_localtime.Substring(2, 2)), Toint(_localtime.Substring(4, 2)), DateTimeKind.Utc);
			_time = exchange.DateTimeExchange2UTC(_time);

			// Across UTC midnight the day is shifted: at UtcNow 00:05 a converted 23:59 is dated
			// the day before, and at UtcNow 23:58 a converted 00:01 is dated the day after.
			if (23 == _time.Hour && _utcnow.Hour == 0) //跨日
			{
				_utcnow = _utcnow.AddDays(-1);
				_time = new DateTime(_utcnow.Year, _utcnow.Month, _utcnow.Day,
					_time.Hour, _time.Minute, _time.Second, DateTimeKind.Utc);
			}
			else if (_time.Hour == 0 && 23 == _utcnow.Hour) //跨日
			{
				_utcnow = _utcnow.AddDays(1);
				_time = new DateTime(_utcnow.Year, _utcnow.Month, _utcnow.Day,
					_time.Hour, _time.Minute, _time.Second, DateTimeKind.Utc);
			}
			else
			{
				_time = new DateTime(_utcnow.Year, _utcnow.Month, _utcnow.Day,
					_time.Hour, _time.Minute, _time.Second, DateTimeKind.Utc);
			}

			return _time;
		}
		/// <summary>
		/// Drops the success flag, so unreadable input still returns a value built from current UTC
		/// parts.
		/// </summary>
		public static DateTime ExtractDateTime(string _date_str, string _time_str, Exchange exchange)
		{
			DateTime _return_dt;
			ExtractDateTime(_date_str, _time_str, exchange, out _return_dt);
			return _return_dt;
		}
		/// <summary>
		/// Passes no exchange, so values come back as parsed; failure yields DateTime.MinValue.
		/// </summary>
		public static bool ExtractDateTime(string _date_str, string _time_str, out DateTime _return_dt)
		{
			bool _return_ = ExtractDateTime(_date_str, _time_str, null, out _return_dt);
			if (!_return_)
			{
				_return_dt = DateTime.MinValue;
			}
			return _return_;
		}
		/// <summary>
		/// Takes date and time from one line split on tabs or commas after trimming spaces and
		/// carriage returns. Extra fields are ignored, and fewer than two fields give false with
		/// DateTime.MinValue.
		/// </summary>
		public static bool ExtractDateTime(string _datetime_str, out DateTime _return_dt)
		{
			char[] _delimiter = { '\t', ',' };
			string[] _ary = _datetime_str.Trim(new[] { ' ', '\r' }).Split(_delimiter, StringSplitOptions.RemoveEmptyEntries);
			bool _return_ = true;
			if (_ary.Length > 1)
			{
				_return_ = ExtractDateTime(_ary[0], _ary[1], null, out _return_dt);
			}
			else
			{
				_return_ = false;
				_return_dt = DateTime.MinValue;
			}
			_return_dt = (_return_ ? _return_dt : DateTime.MinValue);
			return _return_;
		}
		/// <summary>
		/// Date is y/m/d or yyyyMMdd, and time is h:m:s or HHmmss. Each falls back to current UTC
		/// parts on its own, so a good date with a bad time keeps the date, takes the current UTC
		/// clock and returns false.
		/// </summary>
		public static bool ExtractDateTime(string _date_str, string _time_str, Exchange exchange, out DateTime _return_dt)
		{
			bool _return_ = true;
			int _year, _month, _day;
			int _hour, _minute, _second;

			string[] _ary_date = _date_str.Split(new[] { '/' });
			if (3 == _ary_date.Length)
			{
				_year = Toint(_ary_date[0]);
				_month = Toint(_ary_date[1]);
				_day = Toint(_ary_date[2]);
			}
			else if (_date_str.Length == 8)
			{
				_year = Toint(_date_str.Substring(0, 4));
				_month = Toint(_date_str.Substring(4, 2));
				_day = Toint(_date_str.Substring(6, 2));
			}
			else
			{
				_return_ = false;
				_year = DateTime.UtcNow.Year;
				_month = DateTime.UtcNow.Month;
				_day = DateTime.UtcNow.Day;
			}

			string[] _ary_time = _time_str.Split(new[] { ':' });
			if (3 == _ary_time.Length)
			{
				_hour = Toint(_ary_time[0]);
				_minute = Toint(_ary_time[1]);
				_second = Toint(_ary_time[2]);
			}
			else if (_time_str.Length == 6 && Toint(_time_str) <= 240000)
			{
				_hour = Toint(_time_str.Substring(0, 2));
				_minute = Toint(_time_str.Substring(2, 2));
				_second = Toint(_time_str.Substring(4, 2));
			}
			else
			{
				_return_ = false;
				_hour = DateTime.UtcNow.Hour;
				_minute = DateTime.UtcNow.Minute;
				_second = DateTime.UtcNow.Second;
			}

			if (_hour > 23 || _minute > 59 || _second > 59)
			{
				_return_ = false;
				_hour = DateTime.UtcNow.Hour;
				_minute = DateTime.UtcNow.Minute;
				_second = DateTime.UtcNow.Second;
			}

			// Year and month are checked first because DaysInMonth throws outside 1..9999 and
			// 1..12; month 02 day 30 fails here and falls back to today's UTC date.
			if (_year < 1 || _year > 9999 || _month < 1 || _month > 12 || _day < 1 || _day > DateTime.DaysInMonth(_year, _month))
			{
				_return_ = false;
				_year = DateTime.UtcNow.Year;
				_month = DateTime.UtcNow.Month;
				_day = DateTime.UtcNow.Day;
			}

			_return_dt = new DateTime(_year, _month, _day,
				_hour, _minute, _second, DateTimeKind.Utc);
			if (exchange != null)
				_return_dt = exchange.DateTimeExchange2UTC(_return_dt);
			return _return_;
		}
		/// <summary>
		/// Needs "date time" joined by a space; without one, _ary[1] throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static DateTime ExtractSysDateTime(string _str, Exchange exchange)
		{
			string[] _ary = _str.Split(new[] { ' ' });
			return ExtractDateTime(_ary[0], _ary[1], exchange);
		}

		/// <summary>
		/// For server text with a tick size other than 1, the digits after the dot count ticks.
		/// "101.16" with _tpp 0.03125 and _tpplength 2 gives 101 + 16 * 0.03125 = 101.5, and "12.5"
		/// with _tpp 0.01 pads to 50 and gives 12.5.
		/// </summary>
		public static double ExtractPrice(string _str, double _tpp, int _tpplength, bool _isfromserver)
		{
			if (_tpp == 1.0)
				return Todouble(_str);

			string[] _ary = _str.Split(new[] { '.' });
			if (_ary.Length>1)
			{
				if (_isfromserver)
				{
					return Toint(_ary[0].ToString()) + Toint(_ary[1].ToString().PadRight(_tpplength, '0')) * _tpp;
				}
			}
			return Todouble(_str);
		}
		public static double ExtractPrice(string _str, double _tpp, int _tpplength)
		{
			return (ExtractPrice(_str, _tpp, _tpplength, true));
		}
		/// <summary>
		/// Codes A to E give 10000 down to 1 in steps of ten, F to Y give 0, and any other value
		/// gives 1.
		/// </summary>
		public static double PriceScaleCodes2Double(PriceScaleCodes _code)
		{
			switch (_code)
			{
				case PriceScaleCodes.BASECODE_A: return 10000;
				case PriceScaleCodes.BASECODE_B: return 1000;
				case PriceScaleCodes.BASECODE_C: return 100;
				case PriceScaleCodes.BASECODE_D: return 10;
				case PriceScaleCodes.BASECODE_E: return 1;
				case PriceScaleCodes.BASECODE_F: return 0;
				case PriceScaleCodes.BASECODE_G: return 0;
				case PriceScaleCodes.BASECODE_H: return 0;
				case PriceScaleCodes.BASECODE_I: return 0;
				case PriceScaleCodes.BASECODE_J: return 0;
				case PriceScaleCodes.BASECODE_K: return 0;
				case PriceScaleCodes.BASECODE_L: return 0;
				case PriceScaleCodes.BASECODE_M: return 0;
				case PriceScaleCodes.BASECODE_N: return 0;
				case PriceScaleCodes.BASECODE_O: return 0;
				case PriceScaleCodes.BASECODE_P: return 0;
				case PriceScaleCodes.BASECODE_Q: return 0;
				case PriceScaleCodes.BASECODE_R: return 0;
				case PriceScaleCodes.BASECODE_S: return 0;
				case PriceScaleCodes.BASECODE_T: return 0;
				case PriceScaleCodes.BASECODE_U: return 0;
				case PriceScaleCodes.BASECODE_V: return 0;
				case PriceScaleCodes.BASECODE_W: return 0;
				case PriceScaleCodes.BASECODE_X: return 0;
				case PriceScaleCodes.BASECODE_Y: return 0;
				default:
					return 1;
			}
		}

		/// <summary>
		/// "0912" becomes "Z09". The month is all text after the first two characters, so other
		/// lengths return unchanged, and text under two characters makes Substring throw.
		/// </summary>
		public static string yymm2xyy(string _value)
		{
			// 01月份=>轉成F表示
			// 02月份=>轉成G表示
			// 03月份=>轉成H表示
			// 04月份=>轉成J表示
			// 05月份=>轉成K表示
			// 06月份=>轉成M表示
			// 07月份=>轉成N表示
			// 08月份=>轉成Q表示
			// 09月份=>轉成U表示
			// 10月份=>轉成V表示
			// 11月份=>轉成X表示
			// 12月份=>轉成Z表示
			switch (_value.Substring(2))
			{
				case "01":
					return "F" + _value.Substring(0, 2);
				case "02":
					return "G" + _value.Substring(0, 2);
				case "03":
					return "H" + _value.Substring(0, 2);
				case "04":
					return "J" + _value.Substring(0, 2);
				case "05":
					return "K" + _value.Substring(0, 2);
				case "06":
					return "M" + _value.Substring(0, 2);
				case "07":
					return "N" + _value.Substring(0, 2);
				case "08":
					return "Q" + _value.Substring(0, 2);
				case "09":
					return "U" + _value.Substring(0, 2);
				case "10":
					return "V" + _value.Substring(0, 2);
				case "11":
					return "X" + _value.Substring(0, 2);
				case "12":
					return "Z" + _value.Substring(0, 2);
				default:
					return _value;
			}
		}
		/// <summary>
		/// "Z09" becomes "0912"; characters after the year digits are dropped, and short text or an
		/// unknown letter returns unchanged.
		/// </summary>
		public static string xyy2yymm(string _value)
		{
			// F => 01月份
			// G => 02月份
			// H => 03月份
			// J => 04月份
			// K => 05月份
			// M => 06月份
			// N => 07月份
			// Q => 08月份
			// U => 09月份
			// V => 10月份
			// X => 11月份
			// Z => 12月份
			if (_value.Length > 2)
			{
				switch (_value.Substring(0, 1))
				{
					case "F":
						return _value.Substring(1, 2) + "01";
					case "G":
						return _value.Substring(1, 2) + "02";
					case "H":
						return _value.Substring(1, 2) + "03";
					case "J":
						return _value.Substring(1, 2) + "04";
					case "K":
						return _value.Substring(1, 2) + "05";
					case "M":
						return _value.Substring(1, 2) + "06";
					case "N":
						return _value.Substring(1, 2) + "07";
					case "Q":
						return _value.Substring(1, 2) + "08";
					case "U":
						return _value.Substring(1, 2) + "09";
					case "V":
						return _value.Substring(1, 2) + "10";
					case "X":
						return _value.Substring(1, 2) + "11";
					case "Z":
						return _value.Substring(1, 2) + "12";
					default:
						return _value;
				}
			}
			else
				return _value;
		}
	}

}
