/*
 * Provides a base for data subscribers plus static converters that turn text rows of ticks or
 * minute bars into aggregated minute or daily bar rows. Each converter copies the input, puts it
 * in ascending time order and filters rows by session and by rules for the TAISE exchange. It then
 * folds the surviving rows into one running SBar through Tick2Bar_Cum, writing out the previous
 * bar as a tab-separated line whenever the bucket key (day or minute) changes and once more after
 * the last row. Session boundaries come from the Exchange object on the TransactionParams, with
 * times converted between exchange-local and UTC around each call.
 */
namespace ElsaVia
{
    using fenviviaBase;
    using MPSCLib;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using IxteTo.DataFeeds;

    /// <summary>
    /// Subscribers run on the ThreadQueueBase worker with string items; each concrete subscriber
    /// must supply its own subscribe and unsubscribe handling.
    /// </summary>
    internal abstract class Subscriber : ThreadQueueBase<string>
    {
        public int _count;
        protected readonly AxMPSC MPSC;
        protected readonly ConnectionManager Connector;
        protected TransactionParams TransParams;

        /// <summary>
        /// Shared by every Subscriber: it is filled from the first connector passed to any
        /// constructor and is not replaced by later connectors.
        /// </summary>
        protected static ConnectionParams ConnectionParams = null;

        public abstract void Subcsribe(IDataSink sink);
        public abstract bool UnSubcsribe(IDataSink sink);
        public abstract bool UnSubcsribeAll();

        protected Subscriber(AxMPSC mpsc, ConnectionManager connector, TransactionParams transactionParams)
        {
            TransParams = transactionParams;
            Connector = connector;
            MPSC = mpsc;
            if (Subscriber.ConnectionParams == null)
            {
                Subscriber.ConnectionParams = connector.ConnParams;
            }
        }

        /// <summary>
        /// Strings queued through Append are taken off by the worker thread and discarded here
        /// unless a subclass overrides this.
        /// </summary>
        protected override void OnProcess(string value)
        {
        }

        public TransactionParams transParams
        {
            get
            {
                return TransParams;
            }
            set
            {
                TransParams = value;
            }
        }
        /// <summary>
        /// Folds tick rows into one line per day, keyed by the date of the nextclose value that the
        /// tick falls before. Each output line has 13 tab-terminated fields: zero-padded yyyyMMdd
        /// date, open, high, low, close, up, down and unchanged volume, total volume, then up,
        /// down, unchanged and total tick counts. data must hold at least one row, since its first
        /// and last rows are read before the loop.
        /// </summary>
        public static ICollection<string> Tick2Day(ICollection<string> data, TransactionParams transparams)
        {
            bool isRemove = false;
            bool is1330 = false;

            char[] sp = new char[] { '\t', ','};

            ICollection<string> dayBar = new List<string>();
            SBar bar = new SBar();
            DateTime pex;
            // Tracking starts from the exchange's local day open and close, with nextopen as the
            // next open after that close; these values only move forward as later ticks arrive.
            DateTime close = transparams.Exchange.DayOpenLocal;
            DateTime nextclose = transparams.Exchange.DayCloseLocal;
            DateTime nextopen = transparams.Exchange.DateTimeUTC2Exchange(  //修正量度交易所 星期天有交易 但是沒有才苦訊息
                transparams.Exchange.UTCOpenNext(
                    transparams.Exchange.DateTimeExchange2UTC(nextclose)
                    )
                );

            String[] token;
            List<String> dataini = new List<string>(data);
            DateTime sbardatef;
            // Order is judged only from the first and last rows, with the parse results unchecked;
            // a descending list is reversed so every later step sees rows oldest first.
            ParseUtils.ExtractDateTime(dataini[0], out sbardatef);
            DateTime sbardatel;
            ParseUtils.ExtractDateTime(dataini[dataini.Count - 1], out sbardatel);
            if (sbardatef > sbardatel)
                dataini.Reverse();

            foreach (String line in dataini)
            {
                isRemove = false;
                // Rows are split on tabs and commas with empty entries dropped, so token[0] is the
                // date, token[1] the HHmmss time and token[2] the price.
                token = line.Trim(new char[2] { ' ', '\r' }).Split(sp, StringSplitOptions.RemoveEmptyEntries);
                // For stock and index symbols on TAISE, a 090000 row is dropped when extName is a
                // single space. Any time from 133000 to 134459 is rewritten to 132959 and flips
                // is1330, a time before 132959 clears it, and index rows are dropped while it is
                // set. Traced over index rows at 133005, 133010 and 133015, the flag goes true,
                // false, true: the first and third rows are dropped and the second is kept as
                // 132959. long.Parse throws on a non-numeric time.
                if (transparams.Exchange.ExchangeName == "TAISE")
                {
                    if (transparams.Symbol.CategoryAsChar == 'S' || transparams.Symbol.CategoryAsChar == 'I')
                    {
                        if (token[1] == "090000")
                        {
                            if (transparams.Symbol.extName == " ")
                            {
                                isRemove = true;
                            }
                        }

                        if (long.Parse(token[1]) > 132959 && long.Parse(token[1]) < 134500)
                        {
                            token[1] = "132959";
                            is1330 = is1330 ? false : true;
                        }
                        if (long.Parse(token[1]) < 132959)
                        {
                            is1330 = false;
                        }
                        if (is1330)
                        {
                            if (transparams.Symbol.CategoryAsChar == 'I')
                            {
                                isRemove = true;
                            }
                        }
                    }
                }
                if (!isRemove)
                {
                    ParseUtils.ExtractDateTime(line, out pex);
                    // Steps forward one close at a time until the tick is no later than nextclose,
                    // so a stretch of several days without ticks is walked through rather than
                    // jumped.
                    while (pex > nextclose)
                    {
                        close = nextopen;
                        nextclose = transparams.Exchange.DateTimeUTC2Exchange(
                            transparams.Exchange.UTCClose(
                            transparams.Exchange.DateTimeExchange2UTC(close).AddMinutes(1)
                            )
                        )
                        ;
                        nextopen = transparams.Exchange.DateTimeUTC2Exchange(  //修正量度交易所 星期天有交易 但是沒有才苦訊息
                            transparams.Exchange.UTCOpenNext(
                                transparams.Exchange.DateTimeExchange2UTC(nextclose)
                                )
                            );
                    }
                    // The tick is restamped with its close, so the day key is the close date:
                    // ticks after an evening open are counted under the next close's day.
                    pex = nextclose;
                    // A change of close date ends the current bar. Bars are written only when
                    // Close is nonzero, so the initial empty SBar produces no line on the first
                    // tick.
                    if (int.Parse(string.Format("{0:yyyyMMdd}", pex)) != bar.Date)
                    {
                        if (bar.Close != 0D)
                        {
                            dayBar.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t",
                            bar.Date.ToString().PadLeft(8, '0'),
                            bar.Open.ToString(),
                            bar.High.ToString(),
                            bar.Low.ToString(), bar.Close.ToString(),
                            bar.UpVolume.ToString(),
                            bar.DownVolume.ToString(),
                            bar.UnchangedVolume.ToString(),
                            bar.TotalVolume.ToString(),
                            bar.UpTicks.ToString(), //當天走強幾次
                            bar.DownTicks.ToString(),//走弱幾次
                            bar.UnchangedTicks.ToString(), //走平幾次
                            bar.TotalTicks.ToString(//交易幾手
                            )
                            ));
                        }
                        bar = new SBar();
                        bar.Date = int.Parse(string.Format("{0:yyyyMMdd}", pex));
                        bar.Time = int.Parse(string.Format("{0:HHmm}00", pex));
                        // The first price sets all four prices; the Tick2Bar_Cum call below then
                        // counts this same row.
                        bar.Open = bar.High = bar.Low = bar.Close = double.Parse(token[2]);
                    }
                    bar = Tick2Bar_Cum(bar, token, 0);
                }
            }
            // Writes the last day, which the loop never closes because no later date follows it.
            if (bar.Close != 0D)
            dayBar.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t",
                            bar.Date.ToString().PadLeft(8, '0'),
                            bar.Open.ToString(),
                            bar.High.ToString(),
                            bar.Low.ToString(), bar.Close.ToString(),
                            bar.UpVolume.ToString(),
                            bar.DownVolume.ToString(),
                            bar.UnchangedVolume.ToString(),
                            bar.TotalVolume.ToString(),
                            bar.UpTicks.ToString(), //當天走強幾次
                            bar.DownTicks.ToString(),//走弱幾次
                            bar.UnchangedTicks.ToString(), //走平幾次
                            bar.TotalTicks.ToString(//交易幾手
                            )
                            ));
            return dayBar;
        }

        /// <summary>
        /// Folds minute or tick rows into daily lines in Tick2Day's 13-field layout, grouped by
        /// close date. Unlike Tick2Day, it starts its session from the first row's own time. It
        /// skips rows that fail date parsing, rows with any of fields 2 to 5 equal to "0", rows
        /// between a close and the next open, and rows not later than the last row accumulated.
        /// Rows need at least six fields.
        /// </summary>
        public static ICollection<string> Minute2Day(ICollection<string> data, TransactionParams transparams)
        {
            bool isRemove = false;
            bool is1330 = false;

            char[] sp = new char[] { '\t', ',' };

            ICollection<string> dayBar = new List<string>();
            SBar bar = new SBar();
            DateTime pex, close = DateTime.MinValue;
            DateTime nextopen = DateTime.MinValue;
            DateTime nextclose = DateTime.MinValue;
            DateTime currdt = DateTime.MinValue;
            DateTime lastdt = DateTime.MinValue;
            DateTime lastprocessed = DateTime.MinValue;
            String[] token;

            int dktq = 0;
            int dktq2 = 0;

            List<String> dataini = new List<string>(data);
            DateTime sbardatef;
            ParseUtils.ExtractDateTime(dataini[0], out sbardatef);
            DateTime sbardatel;
            ParseUtils.ExtractDateTime(dataini[dataini.Count - 1], out sbardatel);
            if (sbardatef > sbardatel)
                dataini.Reverse();

            foreach (String line in dataini)
            {
                isRemove = false;
                token = line.Trim(new char[2] { ' ', '\r' }).Split(sp, StringSplitOptions.RemoveEmptyEntries);
                if (ParseUtils.ExtractDateTime(line, out pex))
                {
                    // Session state is set once, from the first parsable row: nextopen and
                    // nextclose are the day open and close found just after that row, and currdt
                    // is the next open after nextclose.
                    if (close == DateTime.MinValue)
                    {
                        close = transparams.Exchange.DateTimeExchange2UTC(pex);
                        nextopen = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayOpen(close.AddSeconds(1)));
                        nextclose = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayClose(close.AddMinutes(1)));
                        currdt = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCOpenNext(transparams.Exchange.DateTimeExchange2UTC(nextclose)));
                    }

                    if (transparams.Exchange.ExchangeName == "TAISE")
                    {
                        if (transparams.Symbol.CategoryAsChar == 'S' || transparams.Symbol.CategoryAsChar == 'I')
                        {
                            if (token[1] == "090000")
                            {
                                if (transparams.Symbol.extName == " ")
                                {
                                    isRemove = true;
                                }
                            }

                            // Same TAISE rule as Tick2Day, except the rewrite window starts above
                            // 133000, so a row stamped exactly 133000 is neither rewritten nor
                            // flips is1330.
                            if (long.Parse(token[1]) > 133000 && long.Parse(token[1]) < 134500)
                            {
                                token[1] = "132959";
                                is1330 = is1330 ? false : true;
                            }
                            if (long.Parse(token[1]) < 132959)
                            {
                                is1330 = false;
                            }
                            if (is1330)
                            {
                                if (transparams.Symbol.CategoryAsChar == 'I')
                                {
                                    isRemove = true;
                                }
                            }
                        }
                    }

                    if (token[2] == "0" || token[3] == "0" || token[4] == "0" || token[5] == "0")
                        isRemove = true;
                    // Rows after the current close but before the next open fall between sessions
                    // and are dropped.
                    if (pex > nextclose && pex < currdt)
                        isRemove = true;
                    if (!isRemove)
                    {
                        lastdt = pex;
                        // lastprocessed advances only when a row is actually accumulated, so a
                        // later row with an equal or earlier time is ignored.
                        if (lastdt > lastprocessed)
                        {
                            while (pex > nextclose)
                            {
                                // Same forward walk as in Tick2Day, with nextopen and currdt in
                                // the roles that close and nextopen play there.
                                nextopen = currdt;
                                nextclose = transparams.Exchange.DateTimeUTC2Exchange(
                                    transparams.Exchange.UTCClose(
                                    transparams.Exchange.DateTimeExchange2UTC(nextopen).AddMinutes(1)
                                    )
                                );
                                currdt = transparams.Exchange.DateTimeUTC2Exchange(  //修正量度交易所 星期天有交易 但是沒有才苦訊息
                                    transparams.Exchange.UTCOpenNext(
                                        transparams.Exchange.DateTimeExchange2UTC(nextclose)
                                        )
                                    );
                            }
                            pex = nextclose;
                            if (int.Parse(string.Format("{0:yyyyMMdd}", pex)) != bar.Date)
                            {
                                // A finished day is written only when it has both a nonzero close
                                // and nonzero volume.
                                if (bar.Close != 0D && bar.TotalVolume != 0)
                                {
                                    dayBar.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t",
                                    bar.Date.ToString().PadLeft(8, '0'),
                                    bar.Open.ToString(),
                                    bar.High.ToString(),
                                    bar.Low.ToString(), bar.Close.ToString(),
                                    bar.UpVolume.ToString(),
                                    bar.DownVolume.ToString(),
                                    bar.UnchangedVolume.ToString(),
                                    bar.TotalVolume.ToString(),
                                    bar.UpTicks.ToString(), //當天走強幾次
                                    bar.DownTicks.ToString(),//走弱幾次
                                    bar.UnchangedTicks.ToString(), //走平幾次
                                    bar.TotalTicks.ToString(//交易幾手
                                    )
                                    ));
                                }
                                bar = new SBar();
                                bar.Date = int.Parse(string.Format("{0:yyyyMMdd}", pex));
                                bar.Time = int.Parse(string.Format("{0:HHmm}00", pex));
                                bar.Open = bar.High = bar.Low = bar.Close = double.Parse(token[2]);
                                bar.TotalVolume = 0;
                            }
                            // While the day bar holds no volume, only rows of 14 or more fields
                            // are accumulated and shorter rows are passed over. For longer rows,
                            // field 13 must parse and not be 1. Field 14 must parse and differ
                            // from the value kept from the previous long row handled here, so a
                            // repeated field-14 value is not counted again.
                            if (bar.TotalVolume == 0)
                            {
                                if (token.Length == 14)
                                {
                                    bar = Tick2Bar_Cum(bar, token, 0);
                                    lastprocessed = lastdt;
                                }
                                else if (token.Length > 14)
                                {
                                    int dktq1;
                                    if (int.TryParse(token[13], out dktq1))
                                    {
                                        if (int.TryParse(token[14], out dktq))
                                        {
                                            if (dktq1 != 1)
                                            {
                                                if (dktq2 != dktq)
                                                {
                                                    bar = Tick2Bar_Cum(bar, token, 0);
                                                    lastprocessed = lastdt;
                                                }
                                            }
                                        }
                                    }
                                    dktq2 = dktq;
                                }
                            }
                            else
                            {
                                // Once the bar has volume, every later row of the day is
                                // accumulated whatever its length.
                                bar = Tick2Bar_Cum(bar, token, 0);
                                lastprocessed = lastdt;
                            }
                        }
                    }
                }
            }
            // The final day is written on volume alone, unlike the in-loop check that also needs a
            // nonzero close.
            if (bar.TotalVolume != 0)
            {
                dayBar.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t",
                            bar.Date.ToString().PadLeft(8, '0'),
                            bar.Open.ToString(),
                            bar.High.ToString(),
                            bar.Low.ToString(), bar.Close.ToString(),
                            bar.UpVolume.ToString(),
                            bar.DownVolume.ToString(),
                            bar.UnchangedVolume.ToString(),
                            bar.TotalVolume.ToString(),
                            bar.UpTicks.ToString(), //當天走強幾次
                            bar.DownTicks.ToString(),//走弱幾次
                            bar.UnchangedTicks.ToString(), //走平幾次
                            bar.TotalTicks.ToString(//交易幾手
                            )
                            ));
            }
            return dayBar;
        }

        /// <summary>
        /// Folds tick rows into one-minute lines of 14 tab-terminated fields: the date and the
        /// zero-padded HHmmss of the minute's end, then the same 12 values as the daily lines.
        /// isfromserver decides whether ticks outside the session are dropped or clamped into it,
        /// and istwnminute picks how a tick maps to its minute.
        /// </summary>
        public static ICollection<string> Tick2Minute(ICollection<string> data, bool istwnminute, TransactionParams transparams, bool isfromserver)
        {
            DateTime open = DateTime.MinValue;
            DateTime close = DateTime.MinValue;
            DateTime opencopy = DateTime.MinValue;
            DateTime closecopy = DateTime.MinValue;
            bool isRemove = false;
            bool is1330 = false;
            float dklong = 0;
            char[] sp = new char[] { '\t', ',' };

            ICollection<string> minBar = new List<string>();
            SBar bar = new SBar();
            DateTime pex;
            DateTime current = DateTime.MinValue;
            DateTime last = DateTime.MinValue;
            long hm;
            String[] token;

            List<String> dataini = new List<string>(data);
            DateTime sbardatef;
            ParseUtils.ExtractDateTime(dataini[0], out sbardatef);
            DateTime sbardatel;
            ParseUtils.ExtractDateTime(dataini[dataini.Count - 1], out sbardatel);
            if (sbardatef > sbardatel)
                dataini.Reverse();

            foreach (String line in dataini)
            {
                token = line.Trim(new char[2] { ' ', '\r' }).Split(sp, StringSplitOptions.RemoveEmptyEntries);

                // A row whose date fails to parse is marked for removal but still goes through the
                // checks; opencopy keeps the unadjusted time for the ordering test.
                isRemove = !ParseUtils.ExtractDateTime(line, out pex);
                opencopy = pex;
                // Bounds come from the first row: open is the day open after it, closecopy the day
                // close after it, and current the day open computed from just after closecopy.
                if (close == DateTime.MinValue)
                {
                    close = transparams.Exchange.DateTimeExchange2UTC(pex);
                    open = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayOpen(close.AddSeconds(1)));
                    closecopy = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayClose(close.AddMinutes(1)));
                    current = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayOpen(closecopy.AddSeconds(1)));
                }
                // Rows older than the last one examined are skipped, while equal times pass.
                if (pex >= last)
                {
                    if (transparams.Exchange.ExchangeName == "TAISE")
                    {
                        if (transparams.Symbol.CategoryAsChar == 'S' || transparams.Symbol.CategoryAsChar == 'I')
                        {
                            hm = long.Parse(token[1]);
                            if (hm == 90000)
                            {
                                if (transparams.Symbol.extName == " ")
                                {
                                    isRemove = true;
                                }
                            }

                            if (hm > 132959 && hm < 134500)
                            {
                                token[1] = "132959";
                                hm = 132959;
                                is1330 = is1330 ? false : true;
                            }

                            if (hm < 132959)
                                is1330 = false;
                            if (is1330)
                            {
                                if (transparams.Symbol.CategoryAsChar == 'I')
                                {
                                    isRemove = true;
                                }
                            }
                        }
                    }//檢查圍內清盤否
                    // Without isfromserver, ticks at or before open or at or after closecopy are
                    // dropped; server rows are kept and clamped below.
                    if (!isfromserver && pex <= open)
                        isRemove = true;
                    if (!isfromserver && pex >= closecopy)
                        isRemove = true;                     
                    if (!isRemove)
                    {
                        // An early tick is moved to one second after the open, into the first
                        // minute.
                        if (pex <= open)
                        {
                            pex = open.AddSeconds(1);
                        }
                        if (pex >= closecopy)
                        {
                            // A tick at or past current starts a new session recomputed from that
                            // tick. A tick between the close and current is pulled to one second
                            // before the close, into the last minute.
                            if (pex >= current)
                            {
                                close = transparams.Exchange.DateTimeExchange2UTC(pex);
                                open = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayOpen(close.AddSeconds(1)));
                                closecopy = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayClose(close.AddMinutes(1)));
                                current = transparams.Exchange.DateTimeUTC2Exchange(transparams.Exchange.UTCDayOpen(closecopy.AddSeconds(1)));
                                if (pex <= open)
                                    pex = open.AddSeconds(1);
                            }
                            else
                                pex = closecopy.AddSeconds(-1);
                        }
                        // Minutes are labelled by their end. With istwnminute, 09:00:00 becomes
                        // 09:00:59 (bar 090000) and 09:00:01 becomes 09:01:00 (bar 090100);
                        // otherwise one minute is added, so both land in 090100.
                        if (istwnminute)
                            pex = pex.AddSeconds(59);
                        else
                            pex = pex.AddMinutes(1);

                        // Only the HHmm00 value is compared, so a bar ends whenever the minute
                        // label changes.
                        if (int.Parse(string.Format("{0:HHmm}00", pex)) != bar.Time)
                        {
                            if (bar.Close != 0D)
                            {
                                minBar.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t",
                                bar.Date.ToString().PadLeft(8, '0'), bar.Time.ToString().PadLeft(6, '0'),
                                bar.Open.ToString(),
                                bar.High.ToString(),
                                bar.Low.ToString(), bar.Close.ToString(),
                                bar.UpVolume.ToString(),
                                bar.DownVolume.ToString(),
                                bar.UnchangedVolume.ToString(),
                                bar.TotalVolume.ToString(),
                                bar.UpTicks.ToString(), //當天走強幾次
                                bar.DownTicks.ToString(),//走弱幾次
                                bar.UnchangedTicks.ToString(), //走平幾次
                                bar.TotalTicks.ToString()//交易幾手
                                ));
                            }
                            //全新1分鐘K棒
                            bar = new SBar();
                            bar.Date = int.Parse(string.Format("{0:yyyyMMdd}", pex));
                            bar.Time = int.Parse(string.Format("{0:HHmm}00", pex));
                            bar.Open = bar.High = bar.Low = bar.Close = double.Parse(token[2]); //開始為tick開盤價
                            bar.TotalVolume = 0;
                            // dklong is the cumulative volume before the bar's first tick: field 4
                            // minus field 3. For a tick of 5 at cumulative 1005 it is 1000, so
                            // Tick2Bar_Cum gives a total of 5, and a next tick of 3 at 1008 gives
                            // 8. Rows of four or fewer fields keep the previous dklong.
                            if (token.Length > 4)
                            {
                                dklong = (float.Parse(token[4]) - float.Parse(token[3]));
                            }
                        }
                        bar = Tick2Bar_Cum(bar, token, dklong);
                    }
                    // last takes the row's original time, not the clamped or shifted one.
                    last = opencopy;
                }
            }
            // The final minute is written on volume alone, unlike the in-loop Close test.
            if (bar.TotalVolume != 0)
            {
                minBar.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t",
                                bar.Date.ToString().PadLeft(8, '0'), bar.Time.ToString().PadLeft(6, '0'),
                                bar.Open.ToString(),
                                bar.High.ToString(),
                                bar.Low.ToString(), bar.Close.ToString(),
                                bar.UpVolume.ToString(),
                                bar.DownVolume.ToString(),
                                bar.UnchangedVolume.ToString(),
                                bar.TotalVolume.ToString(),
                                bar.UpTicks.ToString(), //當天走強幾次
                                bar.DownTicks.ToString(),//走弱幾次
                                bar.UnchangedTicks.ToString(), //走平幾次
                                bar.TotalTicks.ToString()//交易幾手
                                ));
            }
            return minBar;
        }

        /// <summary>
        /// Adds one row to a running bar and returns it, choosing how by the row's field count; the
        /// field indices are listed below. The caller must already have set the bar's four prices
        /// from its first row. Rows of one or two fields leave the bar unchanged.
        /// </summary>
        public static SBar Tick2Bar_Cum(SBar tick, string[] content, float refvol)
        {
            SBar bar = tick;
            float tempvolume = 0;
            double tempprice = 0;
            //日期 = 0 
            //時間 = 1
            //開盤價 = 2
            //最高價 = 3
            //最低價 = 4
            //收盤價 = 5
            //總成交量 = 9
            //上漲成交量 = 6
            //下跌成交量 = 7
            //當天走強幾次 = 10
            //走弱幾次 = 11
            //走平幾次 = 12
            //交易幾手 = 13
            if (content.Length == 3)
            {
                // A three-field row is a bare price tick counted as volume 1. The bar's first tick
                // only adds to the totals because its price already opened the bar; later ticks go
                // to up, unchanged or down by comparison with the previous close.
                float dkvqq = 1;
                bar.TotalVolume += dkvqq;
                bar.TotalTicks++;
                if (bar.TotalTicks != 1)
                {
                    double tmp = double.Parse(content[2]);
                    if (tmp > bar.Close)
                    {
                        bar.UpVolume += dkvqq;
                        bar.UpTicks++;
                    }
                    else if (tmp == bar.Close)
                    {
                        bar.UnchangedVolume += dkvqq;
                        bar.UnchangedTicks++;
                    }
                    else if (tmp < bar.Close)
                    {
                        bar.DownVolume += dkvqq;
                        bar.DownTicks++;
                    }
                    bar.Close = tmp;
                    // A single new close can break only one side, so high and low are checked with
                    // else-if.
                    if (bar.High < bar.Close)
                    {
                        bar.High = bar.Close;
                    }
                    else if (bar.Low > bar.Close)
                    {
                        bar.Low = bar.Close;
                    }
                }
            }
            else if (content.Length == 14)
            {
                // A 14-field row is a bar summary: its counts are added field by field, a field
                // that fails to parse adds 0, high and low widen the bar, and close takes field 5
                // (0 if unparsable).
                float.TryParse(content[6], out tempvolume);
                bar.UpVolume += tempvolume;
                float.TryParse(content[7], out tempvolume);
                bar.DownVolume += tempvolume;
                float.TryParse(content[8], out tempvolume);
                bar.UnchangedVolume += tempvolume;
                float.TryParse(content[9], out tempvolume);
                bar.TotalVolume += tempvolume;
                float.TryParse(content[10], out tempvolume);
                bar.UpTicks += tempvolume;
                float.TryParse(content[11], out tempvolume);
                bar.DownTicks += tempvolume;
                float.TryParse(content[12], out tempvolume);
                bar.UnchangedTicks += tempvolume;
                float.TryParse(content[13], out tempvolume);
                bar.TotalTicks += tempvolume;
                if (double.TryParse(content[3], out tempprice))
                {
                    bar.High = Math.Max(bar.High, tempprice);
                }
                if (double.TryParse(content[4], out tempprice))
                {
                    bar.Low = Math.Min(bar.Low, tempprice);
                }
                double.TryParse(content[5], out tempprice);
                bar.Close = tempprice;
            }
            else if (content.Length > 14)
            {
                //新款tick資料
                float.TryParse(content[14], out tempvolume);
                // Total volume becomes the larger of the bar's total and field 14, a running
                // cumulative figure used instead of field 9. The other fields are added as in the
                // 14-field case.
                bar.TotalVolume = bar.TotalVolume < tempvolume ? tempvolume : bar.TotalVolume;
                float.TryParse(content[6], out tempvolume);
                bar.UpVolume += tempvolume;
                float.TryParse(content[7], out tempvolume);
                bar.DownVolume += tempvolume;
                float.TryParse(content[8], out tempvolume);
                bar.UnchangedVolume += tempvolume;
                float.TryParse(content[10], out tempvolume);
                bar.UpTicks += tempvolume;
                float.TryParse(content[11], out tempvolume);
                bar.DownTicks += tempvolume;
                float.TryParse(content[12], out tempvolume);
                bar.UnchangedTicks += tempvolume;
                float.TryParse(content[13], out tempvolume);
                bar.TotalTicks += tempvolume;
                if (double.TryParse(content[3], out tempprice))
                {
                    bar.High = Math.Max(bar.High, tempprice);
                }
                if (double.TryParse(content[4], out tempprice))
                {
                    bar.Low = Math.Min(bar.Low, tempprice);
                }
                double.TryParse(content[5], out tempprice);
                bar.Close = tempprice;
            }
            else if (content.Length > 2)
            {
                // Rows of 4 to 13 fields: field 3 is this tick's volume and goes to the up, down
                // or unchanged bucket. With five or more fields the total becomes field 4 minus
                // refvol; the day converters pass 0, so it is field 4 itself. With exactly four
                // fields, field 3 is added to the running total.
                float refvt = content.Length > 3 ? float.Parse(content[3]) : 0;
                bar.TotalVolume = content.Length > 4 ? (float.Parse(content[4]) - refvol) : bar.TotalVolume + refvt;
                bar.TotalTicks++;
                if (bar.TotalTicks != 1)
                {
                    double tmp = double.Parse(content[2]);
                    if (tmp > bar.Close)
                    {
                        bar.UpVolume += refvt;
                        bar.UpTicks++;
                    }
                    else if (tmp == bar.Close)
                    {
                        bar.UnchangedVolume += refvt;
                        bar.UnchangedTicks++;
                    }
                    else if (tmp < bar.Close)
                    {
                        bar.DownVolume += refvt;
                        bar.DownTicks++;
                    }
                    bar.Close = tmp;
                    if (bar.High < bar.Close)
                    {
                        bar.High = bar.Close;
                    }
                    else if (bar.Low > bar.Close)
                    {
                        bar.Low = bar.Close;
                    }
                }
            }
            return bar;
        }


    }

}
