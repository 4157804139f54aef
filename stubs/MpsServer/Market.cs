// Stands in for the quote services behind the MPS server: a small simulated market, computed, not
// stored, in market time (UTC+8). Every instrument trades every 2 seconds: stocks, indexes, options
// and the futures of the F list Monday to Friday in their exchange's session (TAISE 09:00-13:30,
// TAIFEX 08:45-13:45), other futures (international ones) round the clock. The price of trade k is a smooth swing plus noise, both
// drawn from the symbol, so history and real time agree. It answers what 010 asks: Logon:Signon, Quot:Symbol (the symbol lists) and Quot:poop
// (tick, bid/ask, order, minute and day lines with the requested field codes, newest first, ending
// in "yyyyMMdd\tHHmmss\tnodata" when a range holds nothing; without 905= one status line), and it
// makes the broadcast lines of the subscribed symbol types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MpsServer
{
    public class Market
    {
        public static readonly TimeSpan Offset = TimeSpan.FromHours(8);
        public const int TradeSeconds = 2;
        public const int MaxRecords = 2000;
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly IDictionary<string, string> _accounts;
        private readonly Dictionary<string, Instrument> _instruments = new Dictionary<string, Instrument>();
        private readonly Dictionary<string, Acc> _days = new Dictionary<string, Acc>();
        /// <summary>Taiwan symbols and their session (minutes of the day, from-to).</summary>
        private readonly Dictionary<string, int[]> _sessions = new Dictionary<string, int[]>();

        public Market(IDictionary<string, string> accounts)
        {
            _accounts = accounts;
            SymbolList("F", Now);
        }

        /// <summary>Market (exchange) time now.</summary>
        public DateTime Now => DateTime.UtcNow + Offset;

        #region instruments and trades
        private class Instrument
        {
            public string Symbol;
            public char Kind;
            public ulong Seed;
            public double Base, Tick;
            public int Decimals;
        }

        /// <summary>Running figures of a day's trades up to some trade.</summary>
        private class Acc
        {
            public double Open, High, Low = double.MaxValue, Close, Prev, Last;
            public long Total, UpVol, DownVol, UnchVol, UpTicks, DownTicks, UnchTicks, Ticks, BuyVol, SellVol, BO, BV, AO, AV;
        }

        private static char KindOf(char category)
        {
            return category == 'R' ? 'F' : category;
        }

        private static char KindOf(ushort stype)
        {
            return "XSIFO"[Math.Min(4, stype / 1000)];
        }

        private void Taiwan(string symbol, char kind)
        {
            lock (_sessions)
                _sessions[symbol] = kind == 'S' || kind == 'I' ? new[] { 540, 810 } : new[] { 525, 825 };
        }

        private bool Trading(Instrument ins, long k)
        {
            int[] session;
            lock (_sessions)
                if (!_sessions.TryGetValue(ins.Symbol, out session))
                    return true;
            DateTime t = TimeOf(k);
            return t.DayOfWeek != DayOfWeek.Saturday && t.DayOfWeek != DayOfWeek.Sunday
                && t.TimeOfDay >= TimeSpan.FromMinutes(session[0]) && t.TimeOfDay < TimeSpan.FromMinutes(session[1]);
        }

        /// <summary>The last trade at or before k.</summary>
        private long LastTrade(Instrument ins, long k)
        {
            int[] session;
            lock (_sessions)
                if (!_sessions.TryGetValue(ins.Symbol, out session))
                    return k;
            DateTime day = TimeOf(k).Date;
            for (int i = 0; i < 8; i++, day = day.AddDays(-1))
            {
                long first = KCeil(day.AddMinutes(session[0])), last = KCeil(day.AddMinutes(session[1])) - 1;
                if (first <= k && Trading(ins, first))
                    return Math.Min(k, last);
            }
            return k;
        }

        private Instrument Get(string symbol, char kind)
        {
            lock (_instruments)
            {
                Instrument ins;
                if (_instruments.TryGetValue(kind + symbol, out ins))
                    return ins;
                ulong seed = 14695981039346656037UL;
                foreach (char c in symbol)
                    seed = (seed ^ c) * 1099511628211UL;
                ins = new Instrument { Symbol = symbol, Kind = kind, Seed = seed };
                switch (kind)
                {
                    case 'I': ins.Base = 10000 + seed % 15000; ins.Tick = 0.01; ins.Decimals = 2; break;
                    case 'F': ins.Base = 10000 + seed % 15000; ins.Tick = 1; ins.Decimals = 0; break;
                    case 'O': ins.Base = 20 + seed % 480; ins.Tick = 0.1; ins.Decimals = 1; break;
                    default: ins.Base = 20 + seed % 980; ins.Tick = 0.05; ins.Decimals = 2; break;
                }
                _instruments.Add(kind + symbol, ins);
                return ins;
            }
        }

        private static ulong Hash(ulong a, long b, int c = 0)
        {
            ulong z = a + (ulong)b * 0x9E3779B97F4A7C15UL + (ulong)c * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        private static long K(DateTime t)
        {
            return (long)Math.Floor((t - Epoch).TotalSeconds / TradeSeconds);
        }

        /// <summary>The first trade at or after t.</summary>
        private static long KCeil(DateTime t)
        {
            return (long)Math.Ceiling((t - Epoch).TotalSeconds / TradeSeconds);
        }

        private static DateTime TimeOf(long k)
        {
            return Epoch.AddSeconds(k * (double)TradeSeconds);
        }

        private static double Price(Instrument ins, long k)
        {
            double phase = (ins.Seed % 1000) / 1000.0 * 2 * Math.PI;
            double swing = 0.04 * Math.Sin(2 * Math.PI * k / 129600.0 + phase) + 0.01 * Math.Sin(2 * Math.PI * k / 1800.0 + 2 * phase);
            double noise = 0.002 * ((Hash(ins.Seed, k) % 10000) / 10000.0 - 0.5);
            return Math.Round(Math.Round(ins.Base * (1 + swing + noise) / ins.Tick) * ins.Tick, ins.Decimals);
        }

        private static long Volume(Instrument ins, long k)
        {
            return 1 + (long)(Hash(ins.Seed, k, 1) % 20);
        }

        private static long Size(Instrument ins, long k, int level)
        {
            return 1 + (long)(Hash(ins.Seed, k, 10 + level) % 50);
        }

        private void Add(Instrument ins, Acc a, long k)
        {
            if (!Trading(ins, k))
                return;
            double p = Price(ins, k), before = Price(ins, k - 1);
            long v = Volume(ins, k);
            if (a.Ticks == 0)
            {
                a.Open = p;
                a.Prev = before;
            }
            a.High = Math.Max(a.High, p);
            a.Low = Math.Min(a.Low, p);
            a.Close = a.Last = p;
            a.Total += v;
            a.Ticks++;
            if (p > before) { a.UpVol += v; a.UpTicks++; a.BuyVol += v; }
            else if (p < before) { a.DownVol += v; a.DownTicks++; a.SellVol += v; }
            else { a.UnchVol += v; a.UnchTicks++; if (Hash(ins.Seed, k, 2) % 2 == 0) a.BuyVol += v; else a.SellVol += v; }
            a.BO += 1 + (long)(Hash(ins.Seed, k, 3) % 5);
            a.AO += 1 + (long)(Hash(ins.Seed, k, 4) % 5);
            a.BV += v + (long)(Hash(ins.Seed, k, 5) % 10);
            a.AV += v + (long)(Hash(ins.Seed, k, 6) % 10);
        }

        /// <summary>The day's figures from its first trade up to trade k (inclusive).</summary>
        private Acc Accumulate(Instrument ins, long k)
        {
            Acc a = new Acc();
            for (long j = KCeil(TimeOf(k).Date); j <= k; j++)
                Add(ins, a, j);
            return a;
        }

        /// <summary>A whole day (to now for today), cached once the day is over.</summary>
        private Acc Day(Instrument ins, DateTime date, DateTime now)
        {
            string key = ins.Kind + ins.Symbol + date.ToString("yyyyMMdd", Inv);
            lock (_days)
            {
                Acc a;
                if (_days.TryGetValue(key, out a))
                    return a;
            }
            Acc day = Accumulate(ins, Math.Min(K(now), KCeil(date.AddDays(1)) - 1));
            if (date.AddDays(1) <= now)
                lock (_days)
                    _days[key] = day;
            return day;
        }

        private static long OpenInterest(Instrument ins, DateTime date, Acc a)
        {
            return 20000 + (long)(Hash(ins.Seed, date.Ticks, 7) % 10000) + a.Total / 10;
        }
        #endregion

        #region requests
        internal string Request(Session session, string program, string input, out string error)
        {
            error = null;
            var fields = input.Split('\t');
            switch (program)
            {
                case "Logon:Signon":
                    {
                        string id = Value(fields, "ID"), pwd = Value(fields, "Pwd"), expected;
                        if (string.IsNullOrEmpty(id) || !_accounts.TryGetValue(id, out expected))
                            error = "[S04]帳號不存在";
                        else if (expected != pwd)
                            error = "[S02]密碼錯誤";
                        else
                        {
                            session.Account = id;
                            return string.Format(Inv, "ID={0}\tDate={1:yyyy/MM/dd}\tTime={1:HHmmss}", id, Now);
                        }
                        return null;
                    }
                case "Quot:Symbol":
                    return SymbolList(Value(fields, "901"), Now);
                case "Quot:poop":
                    return Quote(fields, Now, out error);
                default:
                    error = "[P01]無此服務: " + program;
                    return null;
            }
        }

        private static string Value(string[] fields, string name)
        {
            foreach (string f in fields)
                if (f.StartsWith(name + "=", StringComparison.Ordinal))
                    return f.Substring(name.Length + 1);
            return null;
        }

        private static string MonthCode(DateTime d, bool put = false)
        {
            return ((char)((put ? 'M' : 'A') + d.Month - 1)).ToString() + (d.Year % 10);
        }

        /// <summary>The symbol list of a category, one group per line: header, then the symbols.</summary>
        public string SymbolList(string category, DateTime now)
        {
            var lines = new List<string>();
            DateTime m0 = new DateTime(now.Year, now.Month, 1);
            switch (category)
            {
                case "S":
                    lines.Add("S|上市.TSE|1\t1101|台泥\t2317|鴻海\t2330|台積電\t2412|中華電\t2454|聯發科");
                    lines.Add("S|上櫃.OTC|1\t5347|世界\t6488|環球晶");
                    break;
                case "I":
                    lines.Add("I|集中市場.TSE|1\t001|加權指數\t002|不含金融指數");
                    lines.Add("I|櫃買市場.OTC|1\t101|櫃買指數");
                    break;
                case "F":
                    foreach (var root in new[] { "TXF|臺股期貨", "MXF|小型臺指", "EXF|電子期貨" })
                    {
                        var r = root.Split('|');
                        lines.Add(string.Format("F|{1}.{0}|1", r[0], r[1]) + string.Concat(Enumerable.Range(0, 3).Select(i =>
                            string.Format(Inv, "\t{0}{1}|{2}{3:yyMM}", r[0], MonthCode(m0.AddMonths(i)), r[1], m0.AddMonths(i)))));
                    }
                    break;
                case "O":
                    {
                        double atm = Math.Round(Price(Get("TXF" + MonthCode(m0), 'F'), K(now)) / 100) * 100;
                        var sb = new StringBuilder("O|臺指選擇權.TXO|1");
                        for (int i = -2; i <= 2; i++)
                            foreach (bool put in new[] { false, true })
                                sb.AppendFormat(Inv, "\tTXO{0:00000}{1}|臺指{2:yyMM}{3}{0}", atm + i * 100, MonthCode(m0, put), m0, put ? "賣權" : "買權");
                        lines.Add(sb.ToString());
                    }
                    break;
                case "R":
                    foreach (var root in new[] { "COMEX|GC|黃金", "NYMEX|CL|輕原油", "CME|ES|小型S&P" })
                    {
                        var r = root.Split('|');
                        lines.Add(string.Format("R|{2}.{1}|1", r[0], r[1], r[2]) + string.Concat(Enumerable.Range(1, 3).Select(i =>
                            string.Format(Inv, "\t{0}.F.{1}.{2:yyMM}", r[0], r[1], m0.AddMonths(i)))));
                    }
                    break;
            }
            if (category == "F")
                foreach (string line in lines)
                    foreach (string item in line.Split('\t').Skip(1))
                        Taiwan(item.Split('|')[0], category[0]);
            return string.Join("\r\n", lines) + "\r\n";
        }

        /// <summary>Quot:poop: 901=category, 011=symbol, [905=T|B|O|N|D, field codes,] 902=range [903=n].</summary>
        public string Quote(string[] fields, DateTime now, out string error)
        {
            error = null;
            string cat = Value(fields, "901"), symbol = Value(fields, "011"), kind = Value(fields, "905");
            if (string.IsNullOrEmpty(cat) || string.IsNullOrEmpty(symbol))
            {
                error = "[Q01]缺少 901 或 011";
                return null;
            }
            if ("SIO".IndexOf(cat[0]) >= 0)
                Taiwan(symbol, cat[0]);
            Instrument ins = Get(symbol, KindOf(cat[0]));
            var codes = fields.Where(f => f.Length > 0 && f.All(char.IsDigit)).Select(int.Parse).ToArray();
            if (kind == null)
                return Status(ins, now);
            string range = Value(fields, "902");
            DateTime from, to;
            if (range == null || !ParseRange(range, out from, out to))
            {
                error = "[Q02]902 格式錯誤";
                return null;
            }
            var lines = new List<string>();
            switch (kind)
            {
                case "T":
                case "B":
                case "O":
                    {
                        var trades = new List<long>();
                        for (long k = Math.Min(K(to), K(now)), first = KCeil(from); k >= first && trades.Count < MaxRecords; k--)
                            if (Trading(ins, k))
                                trades.Insert(0, k);
                        if (trades.Count == 0)
                            break;
                        Acc a = TimeOf(trades[0] - 1).Date == TimeOf(trades[0]).Date ? Accumulate(ins, trades[0] - 1) : new Acc();
                        foreach (long k in trades)
                        {
                            Add(ins, a, k);
                            DateTime t = TimeOf(k);
                            lines.Add(string.Join("\t", codes.Select(c => TickField(c, ins, k, t, a))));
                        }
                    }
                    break;
                case "N":
                    {
                        DateTime end = new DateTime(Math.Min(to.Ticks, now.Ticks));
                        end = end.AddTicks(-(end.Ticks % TimeSpan.TicksPerMinute));
                        for (DateTime label = end; label >= from && lines.Count < MaxRecords; label = label.AddMinutes(-1))
                        {
                            Acc a = new Acc();
                            for (long k = KCeil(label.AddMinutes(-1)); TimeOf(k) < label; k++)
                                Add(ins, a, k);
                            if (a.Ticks > 0)
                                lines.Insert(0, string.Join("\t", codes.Select(c => BarField(c, ins, label, a, true))));
                        }
                    }
                    break;
                case "D":
                    {
                        int n = Math.Min(MaxRecords, Math.Max(1, int.Parse(Value(fields, "903") ?? "1", Inv)));
                        for (DateTime day = new DateTime(Math.Min(to.Date.Ticks, now.Date.Ticks)); lines.Count < n && day > now.AddDays(-3 * n - 7); day = day.AddDays(-1))
                        {
                            Acc a = Day(ins, day, now);
                            if (a.Ticks > 0)
                                lines.Insert(0, string.Join("\t", codes.Select(c => BarField(c, ins, day, a, false))));
                        }
                    }
                    break;
                default:
                    error = "[Q03]不支援的 905=" + kind;
                    return null;
            }
            if (lines.Count == 0)
                return string.Format(Inv, "{0:yyyyMMdd}\t{0:HHmmss}\tnodata\t\r\n", from);
            lines.Reverse();
            return string.Join("\r\n", lines) + "\r\n";
        }

        /// <summary>"yyyy/MM/dd HH:mm:ss-HH:mm:ss" (both ends inclusive; an end of 00:00:00 is midnight at the
        /// day's end) or "yyyy/MM/dd" (the whole day).</summary>
        private static bool ParseRange(string range, out DateTime from, out DateTime to)
        {
            var parts = range.Trim().Split(' ');
            to = from = DateTime.MinValue;
            if (!DateTime.TryParseExact(parts[0], "yyyy/MM/dd", Inv, DateTimeStyles.None, out from))
                return false;
            to = from.AddDays(1).AddSeconds(-1);
            if (parts.Length < 2)
                return true;
            var times = parts[1].Split('-');
            TimeSpan t1, t2;
            if (times.Length != 2 || !TimeSpan.TryParse(times[0], Inv, out t1) || !TimeSpan.TryParse(times[1], Inv, out t2))
                return false;
            to = from + (t2 == TimeSpan.Zero ? TimeSpan.FromDays(1) : t2);
            from = from + t1;
            return true;
        }

        private string Num(Instrument ins, double v)
        {
            return v.ToString("F" + ins.Decimals, Inv);
        }

        /// <summary>Field codes of tick (4xx), bid/ask (7xx) and order (8xx) lines.</summary>
        private string TickField(int code, Instrument ins, long k, DateTime t, Acc a)
        {
            double p = Price(ins, k);
            switch (code % 100)
            {
                case 0: return t.ToString("yyyyMMdd", Inv);
                case 1: return t.ToString("HHmmss", Inv);
            }
            if (code >= 703 && code <= 707) return Num(ins, p - (code - 702) * ins.Tick);
            if (code >= 708 && code <= 712) return Num(ins, p + (code - 707) * ins.Tick);
            if (code >= 713 && code <= 722) return Size(ins, k, code - 713).ToString(Inv);
            switch (code)
            {
                case 405: return Num(ins, p);
                case 407: return Num(ins, p - ins.Tick);
                case 408: return Num(ins, p + ins.Tick);
                case 409: case 415: return Volume(ins, k).ToString(Inv);
                case 410: case 416: return a.Total.ToString(Inv);
                case 411: return a.BuyVol.ToString(Inv);
                case 412: return a.SellVol.ToString(Inv);
                case 413: return a.DownVol.ToString(Inv);
                case 414: return a.UpVol.ToString(Inv);
                case 803: case 419: return a.BO.ToString(Inv);
                case 804: case 421: return a.BV.ToString(Inv);
                case 805: case 420: return a.AO.ToString(Inv);
                case 806: case 422: return a.AV.ToString(Inv);
                case 423: case 457: return a.Ticks.ToString(Inv);
                case 424: return (a.Total / (double)Math.Max(1, a.Ticks)).ToString("F2", Inv);
                case 425: return (a.BV / (double)Math.Max(1, a.BO)).ToString("F2", Inv);
                case 426: return (a.AV / (double)Math.Max(1, a.AO)).ToString("F2", Inv);
                case 455: return (a.Total * p).ToString("F0", Inv);
                case 456: return a.Total.ToString(Inv);
                default: return Breadth(code, a).ToString(Inv);
            }
        }

        /// <summary>Market breadth of an index (431 UL, 430 UP, 429 FT, 428 DN, 427 DL, 432-451 limit
        /// orders), following the index's move since the open, out of 900 issues.</summary>
        private static long Breadth(int code, Acc a)
        {
            double move = a.Open == 0 ? 0 : (a.Last - a.Open) / a.Open;
            long up = Math.Max(0, Math.Min(800, (long)(400 + 8000 * move))), flat = 100, down = 800 - up;
            switch (code)
            {
                case 427: return down / 20;
                case 428: return down;
                case 429: return flat;
                case 430: return up;
                case 431: return up / 20;
                default: return (code % 2 == 0 ? up : down) / 20 * (code - 430);
            }
        }

        /// <summary>Field codes of minute (5xx; 501 is the bar's end time) and day (6xx) lines.</summary>
        private string BarField(int code, Instrument ins, DateTime label, Acc a, bool minute)
        {
            switch (code)
            {
                case 500: case 600: return label.ToString("yyyyMMdd", Inv);
                case 501: return label.ToString("HHmmss", Inv);
                case 502: case 601: return Num(ins, a.Open);
                case 503: case 602: return Num(ins, a.High);
                case 504: case 603: return Num(ins, a.Low);
                case 505: case 604: return Num(ins, a.Close);
                case 506: case 606: return a.UpVol.ToString(Inv);
                case 507: case 607: return a.DownVol.ToString(Inv);
                case 508: case 608: return a.UnchVol.ToString(Inv);
                case 514: case 515: case 609: case 614: return a.Total.ToString(Inv);
                case 510: case 610: return a.UpTicks.ToString(Inv);
                case 511: case 611: return a.DownTicks.ToString(Inv);
                case 512: case 612: return a.UnchTicks.ToString(Inv);
                case 513: case 613: case 619: return a.Ticks.ToString(Inv);
                case 509: case 605: return OpenInterest(ins, label.Date, a).ToString(Inv);
                case 615: return a.BO.ToString(Inv);
                case 616: return a.AO.ToString(Inv);
                case 617: return a.BV.ToString(Inv);
                case 618: return a.AV.ToString(Inv);
                default: return "0";
            }
        }

        /// <summary>The day so far in one line: time, last, volume, change, change %, open, close,
        /// high, low, total volume, total volume, ask, bid.</summary>
        private string Status(Instrument ins, DateTime now)
        {
            long k = LastTrade(ins, K(now));
            Acc a = Accumulate(ins, k);
            double p = Price(ins, k);
            return string.Join("\t", new[] {
                TimeOf(k).ToString("HHmmss", Inv), Num(ins, p), Volume(ins, k).ToString(Inv), Num(ins, p - a.Prev),
                ((p - a.Prev) / a.Prev * 100).ToString("F2", Inv), Num(ins, a.Open), Num(ins, p), Num(ins, a.High), Num(ins, a.Low),
                a.Total.ToString(Inv), a.Total.ToString(Inv), Num(ins, p + ins.Tick), Num(ins, p - ins.Tick) }) + "\r\n";
        }
        #endregion

        #region broadcasts
        /// <summary>The broadcast line of a subscription when a trade has happened since the last one
        /// sent (last[0] remembers it), else null. Trade types: time, price, volume, total volume,
        /// open, high, low, previous close, down volume, up volume, bid, ask, bid size, ask size,
        /// ticks, amount, buy volume, sell volume (indexes: the index figures at 0-23). Bid/ask types
        /// (x050, x090): 5 bids, 5 asks, their sizes, last price and volume. Order types (x040): BO,
        /// BV, AO, AV.</summary>
        public string Broadcast(ushort stype, string symbol, DateTime now, long[] last)
        {
            char kind = KindOf(stype);
            if (kind != 'F')
                Taiwan(symbol, kind);
            Instrument ins = Get(symbol, kind);
            long k = LastTrade(ins, K(now));
            if (last[0] == k)
                return null;
            last[0] = k;
            Acc a = Accumulate(ins, k);
            double p = Price(ins, k);
            DateTime t = TimeOf(k);
            int sub = stype % 1000;
            if (sub == 50 || sub == 90)
                return string.Join("\t", Enumerable.Range(703, 20).Select(c => TickField(c, ins, k, t, a))) + "\t" + Num(ins, p) + "\t" + Volume(ins, k).ToString(Inv);
            if (sub == 40)
                return string.Join("\t", new[] { a.BO, a.BV, a.AO, a.AV }.Select(v => v.ToString(Inv)));
            if (ins.Kind == 'I')
                return string.Join("\t", new[] { 401, 405 }.Select(c => TickField(c, ins, k, t, a)).Concat(new[] {
                    Num(ins, p - a.Prev), (a.Total * p).ToString("F0", Inv), Volume(ins, k).ToString(Inv), Num(ins, a.Open), Num(ins, a.High), Num(ins, a.Low) })
                    .Concat(new[] { 419, 420, 421, 422, 423, 0, 416, 427, 428, 429, 430, 431, 457, 455, 456, 432 }.Select(c => c == 0 ? Num(ins, a.Prev) : TickField(c, ins, k, t, a))));
            return string.Join("\t", new[] {
                t.ToString("HHmmss", Inv), Num(ins, p), Volume(ins, k).ToString(Inv), a.Total.ToString(Inv), Num(ins, a.Open), Num(ins, a.High), Num(ins, a.Low),
                Num(ins, a.Prev), a.DownVol.ToString(Inv), a.UpVol.ToString(Inv), Num(ins, p - ins.Tick), Num(ins, p + ins.Tick),
                Size(ins, k, 0).ToString(Inv), Size(ins, k, 5).ToString(Inv), a.Ticks.ToString(Inv), (a.Total * p).ToString("F0", Inv),
                a.BuyVol.ToString(Inv), a.SellVol.ToString(Inv) });
        }
        #endregion
    }
}
