/*
 * Static helpers for a bridge between IxteTo.DataFeeds types and the LMAX API. They cover request
 * ids, COM reference release, date and epoch conversions, mappings of symbol categories, price
 * scales, fields, order types and resolutions, order-id strings, lot-size scaling, and parsing of
 * comma-separated lines into bars and ticks. Both parsers share the TMakeFromStringBar shape
 * (current line, previous line, request info, out array), so a reader can call either one per
 * line. The only shared state is the atomic request-id counter, the cached empty tick array and
 * the two lot constants.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using IxteTo.DataFeeds;

using System.Runtime.InteropServices;

namespace LMAX.Common
{
    public static class Utils
    {
        /// <summary>
        /// Time_t2DateTime adds its argument to this as milliseconds, so 1000 gives one second past
        /// the epoch, in UTC.
        /// </summary>
        static readonly DateTime s_start_time_t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A remoting object whose lease never expires. An InitialLeaseTime of zero means an
        /// infinite lifetime, so remoting does not disconnect it when a lease would otherwise run
        /// out.
        /// </summary>
        [ComVisible(true)]
        public class MarshalByRefObjectInfiniteLifeTime : MarshalByRefObject
        {
            public override Object InitializeLifetimeService()
            {
                System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
                lease.InitialLeaseTime = TimeSpan.Zero;
                return (lease);
            }
        }

        /// <summary>
        /// This is the signature shared by MakeFromStringBar and MakeFromStringTick. Returning
        /// false means the line produced no output.
        /// </summary>
        public delegate bool TMakeFromStringBar<TBar>(string _line, string _prev_line, IRequestInfo _info, out TBar[] _bars);

        public delegate TValue TValueCreator<TValue>();

        // failure callback for the api calls: the failure becomes an LMAXException for the caller
        public static Com.Lmax.Api.OnFailure FailureCallback(string what)
        {
            // The lambda throws when the API invokes it, with what and the failure text joined by
            // ": ".
            return failure => { throw new LMAXException(what + ": " + failure); };
        }

        // request (instruction) ids
        static long s_request_id;
        /// <summary>
        /// Each read increments the shared counter atomically, so ids are unique across threads and
        /// start at 1. Merely reading the property consumes an id.
        /// </summary>
        public static long RequestIDGen
        {
            get { return Interlocked.Increment(ref s_request_id); }
        }
        public static string RequestIDGenStr
        {
            get { return RequestIDGen.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Drops one runtime-callable-wrapper reference. Null and non-COM objects are ignored.
        /// </summary>
        public static void ReleaseComRef<T>(T _ptr)
        {
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.ReleaseComObject(_ptr);
            }
        }
        /// <summary>
        /// Drops all wrapper references at once, so any other holder of the same COM object loses
        /// it too.
        /// </summary>
        public static void FinalReleaseComRef<T>(T _ptr)
        {
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.FinalReleaseComObject(_ptr);
            }
        }
        /// <summary>
        /// Also clears the caller's variable, so the released object can't be used through it.
        /// </summary>
        public static void FinalReleaseComRef<T>(ref T _ptr)
        {
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.FinalReleaseComObject(_ptr);
            }
            _ptr = default(T);
        }

        public static void ReleaseComRef<T>(ref T _ptr)
        {
            ReleaseComRef(_ptr);
            _ptr = default(T);
        }

        // conversion 
        public static void DateTime2JulianDate(DateTime adSource, out int jd, out int jt)
        {
            // jd is the whole-day part of the OLE Automation date and jt is the seconds since
            // midnight. For example, noon gives jt = 43200, and fractions of a second are dropped.
            jd = (int)adSource.ToOADate();
            jt = (int)adSource.TimeOfDay.TotalSeconds;
        }

        public static DateTime JulianDate2DateTime(int _Date, int _Time)
        {
            // The inverse of DateTime2JulianDate: the seconds are added as a fraction of the
            // 86400-second day, so a jt of 43200 adds 0.5.
            return DateTime.FromOADate(_Date + (double)_Time / (24 * 3600));
        }

        // hist/rt
        public static bool IsHistoryRequest(DateTime _from, DateTime _to)
        {
            // Only the end of the range matters. A range ending at or before now, in UTC, counts
            // as history, so _to must be in UTC.
            return _to <= DateTime.UtcNow;
        }

        public static bool IsRTMode(int _Mode)
        {
            return (1 == _Mode);
        }

        // files
        public static System.IO.FileInfo CreateClientCfgFile(string _content)
        {
            // GetTempFileName first creates a unique empty file. It is overwritten here and left
            // for the caller to delete.
            string file_name = System.IO.Path.GetTempFileName();
            File.WriteAllText(file_name, _content);
            return new System.IO.FileInfo(file_name);
        }

        // time_t
        public static DateTime Time_t2DateTime(this long _time_t)
        {
            return s_start_time_t.AddMilliseconds(_time_t);
        }

        // categories
        public static string[] Category2Asset(SymbolCategory category)
        {
            // FUTURE fans out to two asset names, and both CASH and FOREX become CURRENCY. Any
            // other category throws.
            switch (category)
            {
                case SymbolCategory.eSC_FUTURE:
                    return new string[] { "RATE", "COMMODITY" };
                case SymbolCategory.eSC_INDEX:
                    return new string[] { "INDEX" };
                case SymbolCategory.eSC_CASH:
                case SymbolCategory.eSC_FOREX:
                    return new string[] { "CURRENCY" };
                    
                default:
                    throw new UnsupportedSymbolCategoryException(category);
            }
        }

        /// <summary>
        /// This is not an exact inverse of Category2Asset. CURRENCY always yields FOREX, never
        /// CASH, and an unknown name returns the value cast from 0xFF instead of throwing.
        /// </summary>
        public static SymbolCategory Asset2Category(string asset)
        {
            switch (asset)
            {
                case "RATE":
                case "COMMODITY":
                    return SymbolCategory.eSC_FUTURE;
                case "INDEX":
                    return SymbolCategory.eSC_INDEX;
                case "CURRENCY":
                    return SymbolCategory.eSC_FOREX;
                default:
                    return (SymbolCategory)0xFF;
            }
        }

        /// <summary>
        /// Exact decimal equality against a fixed list, where the first match wins. Decimal
        /// equality ignores trailing zeros, so 0.0100m matches the 0.01 case and gives BASECODE_M.
        /// The double literals are converted to decimal with rounding to 15 significant digits, so
        /// they compare as the written values. Any other scale throws NotSupportedException.
        /// </summary>
        public static PriceScaleCodes PriceScale2PSCode(decimal priceScale)
        {
            if (10000 == priceScale)
            {
                return PriceScaleCodes.BASECODE_A;
            }
            if (1000 == priceScale)
            {
                return PriceScaleCodes.BASECODE_B;
            }
            if (100 == priceScale)
            {
                return PriceScaleCodes.BASECODE_C;
            }
            if (10 == priceScale)
            {
                return PriceScaleCodes.BASECODE_D;
            }
            if (1 == priceScale)
            {
                return PriceScaleCodes.BASECODE_E;
            }
            if ((decimal)0.5 == priceScale)
            {
                return PriceScaleCodes.BASECODE_F;
            }
            if ((decimal)0.25 == priceScale)
            {
                return PriceScaleCodes.BASECODE_G;
            }
            if ((decimal)0.125 == priceScale)
            {
                return PriceScaleCodes.BASECODE_H;
            }
            if ((decimal)0.1 == priceScale)
            {
                return PriceScaleCodes.BASECODE_I;
            }
            if ((decimal)0.0625 == priceScale)
            {
                return PriceScaleCodes.BASECODE_J;
            }
            if ((decimal)0.03125 == priceScale)
            {
                return PriceScaleCodes.BASECODE_K;
            }
            if ((decimal)0.015625 == priceScale)
            {
                return PriceScaleCodes.BASECODE_L;
            }
            if ((decimal)0.01 == priceScale)
            {
                return PriceScaleCodes.BASECODE_M;
            }
            if ((decimal)0.001 == priceScale)
            {
                return PriceScaleCodes.BASECODE_N;
            }
            if ((decimal)0.0001 == priceScale)
            {
                return PriceScaleCodes.BASECODE_O;
            }
            if ((decimal)0.00001 == priceScale)
            {
                return PriceScaleCodes.BASECODE_P;
            }
            if ((decimal)0.000001 == priceScale)
            {
                return PriceScaleCodes.BASECODE_W;
            }
            if ((decimal)0.0000078125 == priceScale)
            {
                return PriceScaleCodes.BASECODE_Q;
            }
            if (0.003773584905660377358490566m == priceScale)
            {
                return PriceScaleCodes.BASECODE_R;
            }
            throw new NotSupportedException(string.Format("Unsupported price scale {0}", priceScale));
        }

        // tick conversion
        public static STick2 RTTick2STick(RTTick data, bool _is_rt)
        {
            // Status always has bits 8 and 32 set, plus 2 for real-time or 4 otherwise. That gives
            // 42 for real-time ticks and 44 for history ticks.
            return new STick2
            {
                Ticks = data.TimeStamp.Ticks,
                Price = data.Data.Price,
                Volume = (uint)data.Data.Volume,
                Status = (int)(8 | (_is_rt ? 2 : 4) | 32)
            };
        }

        public static STick2[] RTTicks2STicks(RTTick[] data, bool _is_rt)
        {
            STick2[] sticks = new STick2[data.Length];
            int index = 0;
            foreach (var tick in data)
            {
                sticks[index++] = RTTick2STick(tick, _is_rt);
            }

            return sticks;
        }

        // field type conversion
        public static FieldType DFField2FieldType(int field)
        {
            // Feed field codes 200, 201 and 202 map to BID, TRADE and ASK. Any other code throws.
            switch (field)
            {
                case 201:
                    return FieldType.TRADE;
                case 202:
                    return FieldType.ASK;
                case 200:
                    return FieldType.BID;
            }

            throw new NotSupportedException(string.Format("unknown field {0}", field));
        }
        public static Com.Lmax.Api.MarketData.Option FieldType2Option(FieldType field)
        {
            // TRADE and BID both request the Bid option and ASK requests Ask. Anything else
            // throws.
            switch (field)
            {
                case FieldType.TRADE:
                    return Com.Lmax.Api.MarketData.Option.Bid;
                case FieldType.ASK:
                    return Com.Lmax.Api.MarketData.Option.Ask;
                case FieldType.BID:
                    return Com.Lmax.Api.MarketData.Option.Bid;
                default:
                    throw new NotSupportedException(string.Format("unsupported field type {0}", field));
            }
        }

        // order type conversion
        public static OrderCategory OrderType2Category(Com.Lmax.Api.Order.OrderType type)
        {
            // Stop and Limit, with their Close variants, keep their own category. Every other
            // listed type, including the protected and pegged ones, counts as Market, and unlisted
            // types throw.
            switch (type)
            {
                case Com.Lmax.Api.Order.OrderType.Stop:
                case Com.Lmax.Api.Order.OrderType.StopClose:
                    return OrderCategory.Stop;
                case Com.Lmax.Api.Order.OrderType.Limit:
                case Com.Lmax.Api.Order.OrderType.LimitClose:
                    return OrderCategory.Limit;
                case Com.Lmax.Api.Order.OrderType.Market:
                case Com.Lmax.Api.Order.OrderType.MarketClose:
                case Com.Lmax.Api.Order.OrderType.MarketWithProtection:
                case Com.Lmax.Api.Order.OrderType.MarketWithProtectionClose:
                case Com.Lmax.Api.Order.OrderType.PeggedToMid:
                case Com.Lmax.Api.Order.OrderType.PeggedToMove:
                case Com.Lmax.Api.Order.OrderType.PeggedToPrimary:
                    return OrderCategory.Market;
                default:
                    throw new NotSupportedException(string.Format("Unknown order category {0}", type));
            }
        }

        // order ID
        public static string OrderID2String(string _id, long _instrument_id)
        {
            // Joins the ids as "id|instrument", so ("A17", 4001) becomes "A17|4001".
            // String2OrderID splits it back.
            return string.Format("{0}|{1}", _id, _instrument_id);
        }

        public static void String2OrderID(string _str, out string _id, out long _instrument_id)
        {
            string[] values = _str.Split('|');
            // Exactly one '|' is expected, so an id that itself contains '|' fails this check.
            Trace.Assert(2 == values.Length);
            _id = values[0];
            _instrument_id = long.Parse(values[1]);
        }

        public static Com.Lmax.Api.MarketData.Resolution Resolution2Resolution(IxteTo.DataFeeds.Resolution resolution)
        {
            return Resolution2Resolution((int)resolution);
        }
        /// <summary>
        /// Tick requests map to one-second data, minute requests to one-minute and day requests to
        /// one-day. Any other resolution throws.
        /// </summary>
        public static Com.Lmax.Api.MarketData.Resolution Resolution2Resolution(int resolution)
        {
            switch (resolution)
            {
                case DataSource.kResolution_ticks:
                    return Com.Lmax.Api.MarketData.Resolution.One_Second;
                case DataSource.kResolution_min:
                    return Com.Lmax.Api.MarketData.Resolution.One_Minute;
                case (int)IxteTo.DataFeeds.Resolution.eR_DAY:
                    return Com.Lmax.Api.MarketData.Resolution.One_Day;
                default:
                    throw new NotSupportedException(string.Format("Unsupported resolution {0}", (IxteTo.DataFeeds.Resolution)resolution));
            }
        }

        // date time check
        public static bool IntervalHitForTicks(DateTime from, DateTime to, DateTime dateTime)
        {
            // Half-open [from, to): a tick exactly at from counts, but one exactly at to does not.
            return from <= dateTime && dateTime < to;
        }

        public static bool IntervalHitForMinAndDays(DateTime from, DateTime to, DateTime dateTime)
        {
            // Half-open (from, to], the reverse of the tick rule. This matches bar timestamps that
            // MakeFromStringBar moves to the end of their minute or session.
            return from < dateTime && dateTime <= to;
        }

        // position handler
        public static double AvgPrice(Com.Lmax.Api.Position.PositionEvent _pos, Instrument _instr)
        {
            // With no open quantity, 0 is returned instead of dividing by zero.
            if (0 == _pos.OpenQuantity)
            {
                return 0;
            }

            // Cost per unit divided by the point value. For example, a cost of 2500, quantity 2
            // and point value 1000 give 1.25.
            return (double)(_pos.OpenCost / _pos.OpenQuantity / _instr.BigPointValue);
        }

        /// <summary>
        /// On a miss the new value is stored, so later calls with the same key return that same
        /// instance.
        /// </summary>
        public static TValue GetOrInsert<TKey, TValue>(this Dictionary<TKey, TValue> _dictionary, TKey _key) where TValue : new ()
        {
            TValue ret;
            if (!_dictionary.TryGetValue(_key, out ret))
            {
                ret = new TValue();
                _dictionary.Add(_key, ret);
            }
            return ret;
        }
        /// <summary>
        /// The creator is called only on a miss.
        /// </summary>
        public static TValue GetOrInsert<TKey, TValue>(this Dictionary<TKey, TValue> _dictionary, TKey _key, TValueCreator<TValue> _creator)
        {
            TValue ret;
            if (!_dictionary.TryGetValue(_key, out ret))
            {
                ret = _creator();
                _dictionary.Add(_key, ret);
            }
            return ret;
        }
        public static T Last<T>(this IList<T> _this)
        {
            // An empty list gives index -1, and the indexer throws.
            return _this[_this.Count - 1];
        }
        public static T First<T>(this T[] _this)
        {
            return _this[0];
        }
        public static bool Empty(this System.Collections.ICollection _this)
        {
            return (0 == _this.Count);
        }
        public static T First<T>(this IList<T> _this)
        {
            return _this[0];
        }
        public static DayOfWeek Add(DayOfWeek _this, int _offset)
        {
            // Wraps past Saturday: Saturday (6) plus 2 is 8 % 7 = 1, which is Monday. The result
            // is a valid day only while the sum is not negative, because % keeps the sign.
            return (DayOfWeek)(((int)_this + _offset) % 7);
        }
        /// <summary>
        /// Timer.Dispose(WaitHandle) signals the event once any running callback has finished. This
        /// waits up to _timeout milliseconds, where -1 waits forever. A null timer is ignored.
        /// </summary>
        public static void Dispose(this Timer timer, int _timeout)
        {
            if (null == timer)
            {
                return;
            }

            var waitForFinish = new AutoResetEvent(false);
            timer.Dispose(waitForFinish);

            if (waitForFinish.WaitOne(_timeout, false))
                waitForFinish.Close(); // not after a timeout: the timer signals it when its callback ends
        }
        /// <summary>
        /// Timer's own parameterless Dispose wins over this extension when called as
        /// timer.Dispose(), so this runs only when invoked as Utils.Dispose(timer).
        /// </summary>
        public static void Dispose(this Timer timer)
        {
            timer.Dispose(-1);
        }

        public static T FromString<T>(string _str)
        {
            // The reverse of AsString: base64 text back to bytes, then BinaryFormatter. T must
            // match the serialized object's type.
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(_str)))
            {
                return (T)new BinaryFormatter().Deserialize(ms);
            }
        }
        public static string AsString<T>(this T _obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, _obj);
                // GetBuffer can include unused capacity past the serialized bytes, and that
                // capacity then ends up in the base64 text. FromString reads only the object.
                return Convert.ToBase64String(ms.GetBuffer());
            }
        }

        public static void CallGC()
        {
            // Collects, runs finalizers, then collects again so objects released by those
            // finalizers are reclaimed. GetTotalMemory(true) forces one more collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            long currentSize = GC.GetTotalMemory(true);
        }

        static decimal minilotsMultiplier = 10;
        static decimal forexLotSize = 10000;

        /// <summary>
        /// Mini-lot scaling applies to the one named instrument, or to any lot size of at least
        /// 10000.
        /// </summary>
        static bool MiniLotCondition(string bsn, decimal lotSize)
        {
            return "US Crude (Spot)" == bsn || lotSize >= forexLotSize;
        }

        /// <summary>
        /// Under the mini-lot rule this divides by 10, so 5 becomes 0.5. NormalizeQty multiplies
        /// back, so the two methods are inverses.
        /// </summary>
        public static decimal MiniLotsQty(string bsn, decimal qty, decimal lotSize)
        {
            if (!MiniLotCondition(bsn, lotSize))
            {
                return qty;
            }
            return qty / minilotsMultiplier;
        }
        public static decimal NormalizeQty(string bsn, decimal lmax_lots, decimal lotSize)
        {
            if (!MiniLotCondition(bsn, lotSize))
            {
                return lmax_lots;
            }
            return lmax_lots * minilotsMultiplier;
        }

        /// <summary>
        /// Bar is a struct, so the new time lands in this copy and only the returned value carries
        /// it. If no session end is found, the assertion reports it and the bar comes back
        /// unchanged.
        /// </summary>
        static Bar CorrectTime(Bar _src, IRequestInfo _info)
        {
            DateTime endSessionTime;
            if (_info.Instrument.Sessions.FindSessionEnd(_src.TimeStamp, out endSessionTime))
            {
                _src.TimeStamp = endSessionTime;
            }
            else
            {
                Trace.Assert(false, string.Format("Can't find session for bar with time {0}", _src.TimeStamp));
            }
            return _src;
        }

        /// <summary>
        /// Parses a line of at least 11 comma-separated fields. They are epoch milliseconds; open,
        /// high, low and close; up, down and unchanged volume; and up, down and unchanged tick
        /// counts. Fewer fields throw an ApplicationException carrying the line.
        /// </summary>
        public static bool MakeFromStringBar(string _line, string _prev_line, IRequestInfo _info, out Bar[] _bars)
        {
            string[] values = _line.Split(',');
            if ( 11 > values.Length )
            {
                throw new ApplicationException(_line);
            }

            var interval_correction = TimeSpan.Zero;

            // Minute bars get one minute added, so a time of 60000 becomes two minutes past the
            // epoch.
            switch (_info.Resolution)
            {
                case IxteTo.DataFeeds.Resolution.eR_MINUTE:
                    interval_correction = new TimeSpan(0, 0, 1, 0);
                    break;
            }

            // An empty time or open field means no bar: false with null output, not an exception.
            if (string.IsNullOrEmpty(values[0]) || string.IsNullOrEmpty(values[1]))
            {
                _bars = null;
                return false;
            }

            Bar bar = new Bar
            {
                TimeStamp = Time_t2DateTime(long.Parse(values[0])) + interval_correction,
                Open = MakePrice(values[1]),
                High = MakePrice(values[2]),
                Low = MakePrice(values[3]),
                Close = MakePrice(values[4]),
                UpVolume = MakePrice(values[5]),
                DownVolume = MakePrice(values[6]),
                UnchangedVolume = MakePrice(values[7]),
                UpTicks = MakePrice(values[8]),
                DownTicks = MakePrice(values[9]),
                UnchangedTicks = MakePrice(values[10]),
            };
            // fix time for day bars with session
            if (_info.IsDaily && _info.Sessions != null)
            {
                bar = CorrectTime(bar, _info);
            }
            
            
            _bars = new Bar[] { bar};
            return true;
        }

        /// <summary>
        /// Fields are time, bid, bid size, ask and ask size. Both ticks carry the request's field
        /// type, not ASK or BID, along with the raw time value.
        /// </summary>
        static void MakeFromStringTick(string _line, IRequestInfo _info, out RTTick _ask, out RTTick _bid)
        {
            string[] values = _line.Split(',');
            if ( 5 > values.Length )
            {
                throw new ApplicationException(_line);
            }

            double bid = MakePrice(values[1]);
            double bidsize = MakePrice(values[2]);
            double ask = MakePrice(values[3]);
            double asksize = MakePrice(values[4]);
            long t = long.Parse(values[0]);

            _ask = new RTTick(_info.Field, t, ask, asksize, _info.Instrument.MyID);
            _bid = new RTTick(_info.Field, t, bid, bidsize, _info.Instrument.MyID);
        }

        /// <summary>
        /// A shared empty result for unchanged quotes, so no array is allocated for each skipped
        /// line.
        /// </summary>
        static RTTick[] s_zero_ticks = new RTTick[0];

        /// <summary>
        /// Emits only the sides whose Data differs from the previous line's, and always returns
        /// true. Without a previous line, the comparison is against default ticks.
        /// </summary>
        public static bool MakeFromStringTick(string _line, string _prev_line, IRequestInfo _info, out RTTick[] _ticks)
        {
            RTTick ask_tick;
            RTTick bid_tick;
            MakeFromStringTick(_line, _info, out ask_tick, out bid_tick);

            RTTick prev_ask_tick = new RTTick();
            RTTick prev_bid_tick = new RTTick();

            if( false == string.IsNullOrEmpty(_prev_line) )
            {
                MakeFromStringTick(_prev_line, _info, out prev_ask_tick, out prev_bid_tick);
            }

            bool ask_is_the_same = prev_ask_tick.Data == ask_tick.Data;
            bool bid_is_the_same = prev_bid_tick.Data == bid_tick.Data;

            // ASK or BID requests return just that side, or the shared empty array when that side
            // is unchanged. Any other field returns the changed sides, ask first. For example,
            // only the ask is returned when the previous line had the same bid and bid size but a
            // different ask.
            switch (_info.Field)
            {
                case FieldType.ASK:
                    _ticks = ask_is_the_same ? s_zero_ticks : new RTTick[] { ask_tick };
                    break;
                case FieldType.BID:
                    _ticks = bid_is_the_same ? s_zero_ticks : new RTTick[] { bid_tick };
                    break;
                default:
                    List<RTTick> ticks = new List<RTTick>(2);
                    if (!ask_is_the_same)
                    {
                        ticks.Add(ask_tick);
                    }
                    if (!bid_is_the_same)
                    {
                        ticks.Add(bid_tick);
                    }
                    _ticks = ticks.ToArray();
                    break;
            }
            return true;
        }

        private static double MakePrice(string _str)
        {
            // Invariant culture makes '.' the decimal separator whatever the machine's locale.
            // Sizes and volumes go through here too.
            return double.Parse(_str, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
    }
}
