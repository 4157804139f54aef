// Host stand-in for 010_ElsaVia: creates ElsaVia.ElsaViaImpl with `new`, implements the host's listeners and log
// writer (printing what arrives, the BarsPack bytes decoded as ticks and bars), and drives it from typed commands.
// `settings <port>` points both connections at the stub MPS server on 127.0.0.1 (ConnectionParams.SaveToStorage).
// Times typed are exchange times (Taipei, UTC+8); the host passes them on as UTC julian dates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using brireDexProxyInterop;
using ElsaVia;
using IxteTo.DataFeeds;
using kwTallaLio64ProxyInterop;

namespace Host
{
    public class ElsaViaHost : PluginHost, ItsSupplierListener, ItsSupplierListener2, ItsStatusLineListener, ItsDOMListener,
        ItsConnectionsListener, ItsSymbolListSupplierListener, ILogWriter
    {
        public const string TimeZone = "-480,0,0,0,0,0:0:0.0,0,0,0,0,0:0:0.0";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public ElsaViaImpl Feed;
        readonly Dictionary<int, Resolution> resolutions = new Dictionary<int, Resolution>();
        string sessions;

        public override string Name { get { return "elsavia"; } }

        public override void Start()
        {
            Feed = new ElsaViaImpl(this);
            Print("elsavia ready: settings <port> [<account> <password>] | connect | disconnect <1|2> | reconnect <1|2> | " +
                "history <id> <symbol> <category> tick|minute|day <from> <to> [<exchange>] | rt <id> <symbol> <category> tick|minute [trade|bid|ask] [<exchange>] | " +
                "stop <id> | statusline <id> <symbol> <category> [<exchange>] | dom <id> <symbol> <category> [<exchange>] | lookup <id> <symbol> <category> | " +
                "session <HH:mm-HH:mm[,HH:mm-HH:mm...]|default>   (categories: stock index future option; exchanges: TAISE TAIFEX (connection 1), others (connection 2))");
        }

        /// <summary>The stored settings: both connections at the stub on 127.0.0.1:port; alerts and SSO off.</summary>
        public static ConnectionParams Settings(int port, string account, string password)
        {
            string venders = string.Format(Inv, "{0},127.0.0.1:{2}|HN#{1},127.0.0.1:{2}|HN", ConnectionParams.VenderTW, ConnectionParams.VenderPATS, port);
            var p = new ConnectionParams(account, password, "127.0.0.1", (short)port, "127.0.0.1", (short)port, 250, true, true, false,
                venders, 0, false, false, false, "", "", "", 0, false, "", "", "", "", "");
            ConnectionParams.SaveToStorage(p);
            return p;
        }

        static string Exchange(SymbolCategory cat, string[] args, int at)
        {
            if (args.Length > at)
                return args[at];
            return cat == SymbolCategory.eSC_STOCK || cat == SymbolCategory.eSC_INDEX ? "TAISE" : "TAIFEX";
        }

        /// <summary>Sessions: the typed daily one, else Monday-Friday 08:45-13:45 (TAIFEX), 09:00-13:30 (TAISE), all day (others).</summary>
        string Sessions(string exchange)
        {
            if (sessions != null)
                return sessions;
            int open = exchange == "TAIFEX" ? 525 : exchange == "TAISE" ? 540 : 0, close = exchange == "TAIFEX" ? 825 : exchange == "TAISE" ? 810 : 1440;
            return Daily(Enumerable.Range(1, 5), new[] { open, close });
        }

        /// <summary>The sessions (open, close minute pairs) on each of the days.</summary>
        static string Daily(IEnumerable<int> days, int[] times)
        {
            var list = days.SelectMany(d => Enumerable.Range(0, times.Length / 2)
                .Select(i => string.Format(Inv, "{0},{1},0,0,1;", d * 1440 + times[2 * i], d * 1440 + times[2 * i + 1]))).ToArray();
            return list.Length + ":" + string.Concat(list);
        }

        static SymbolCategory Category(string s)
        {
            switch (s)
            {
                case "stock": return SymbolCategory.eSC_STOCK;
                case "index": return SymbolCategory.eSC_INDEX;
                case "option": return SymbolCategory.eSC_INDEXOPTION;
                default: return SymbolCategory.eSC_FUTURE;
            }
        }

        static void Julian(string exchangeTime, out int date, out int time)
        {
            IxteTo.Utils.DateTime2JulianDate(DateTime.Parse(exchangeTime.Replace('_', ' '), Inv).AddHours(-8), out date, out time);
        }

        public override bool Command(string cmd, string[] args)
        {
            int id, d1, t1, d2, t2;
            SymbolCategory cat;
            string exch;
            switch (cmd)
            {
                case "settings":
                    Feed.ConnectionSettings = Settings(int.Parse(args[0]), args.Length > 2 ? args[1] : "demo", args.Length > 2 ? args[2] : "demo");
                    Print("settings: 127.0.0.1:{0} account {1}", args[0], Feed.ConnectionSettings.account);
                    return true;
                case "connect":
                    Feed.AdviseConnectionsStatus(0, this);
                    Feed.Advise(this);
                    return true;
                case "disconnect":
                    Feed.Disconnect(int.Parse(args[0]));
                    return true;
                case "reconnect":
                    Feed.Connect(int.Parse(args[0]));
                    return true;
                case "session":
                    if (args[0] == "default")
                        sessions = null;
                    else
                    {
                        var hm = args[0].Split('-', ',').Select(x => (int)TimeSpan.Parse(x, Inv).TotalMinutes).ToArray();
                        sessions = Daily(Enumerable.Range(0, 7), hm);
                    }
                    Print("sessions: {0}", sessions ?? "default");
                    return true;
                case "history":
                    id = int.Parse(args[0]);
                    cat = Category(args[2]);
                    exch = Exchange(cat, args, 6);
                    resolutions[id] = args[3] == "tick" ? Resolution.eR_TICK : args[3] == "minute" ? Resolution.eR_MINUTE : Resolution.eR_DAY;
                    Julian(args[4], out d1, out t1);
                    Julian(args[5], out d2, out t2);
                    Feed.AdviseTransaction(id, 0, 0, args[1], "", (int)cat, 1, (int)resolutions[id], (int)Field.eF_TRADE, 0, exch,
                        d1, t1, d2, t2, Sessions(exch), TimeZone, TimeZone);
                    return true;
                case "rt":
                    id = int.Parse(args[0]);
                    cat = Category(args[2]);
                    exch = Exchange(cat, args, 5);
                    resolutions[id] = args[3] == "tick" ? Resolution.eR_TICK : Resolution.eR_MINUTE;
                    Field field = args.Length > 4 && args[4] == "bid" ? Field.eF_BID : args.Length > 4 && args[4] == "ask" ? Field.eF_ASK : Field.eF_TRADE;
                    IxteTo.Utils.DateTime2JulianDate(DateTime.UtcNow.AddTicks(-(DateTime.UtcNow.Ticks % TimeSpan.TicksPerMinute)), out d1, out t1);
                    IxteTo.Utils.DateTime2JulianDate(DateTime.UtcNow.AddYears(1), out d2, out t2);
                    Feed.AdviseTransaction(id, 0, 0, args[1], "", (int)cat, 1, (int)resolutions[id], (int)field, 0, exch,
                        d1, t1, d2, t2, Sessions(exch), TimeZone, TimeZone);
                    return true;
                case "stop":
                    Feed.UnadviseTransaction(int.Parse(args[0]));
                    return true;
                case "statusline":
                    cat = Category(args[2]);
                    exch = Exchange(cat, args, 3);
                    Feed.AdviseStatusLine(int.Parse(args[0]), 0, 0, args[1], "", (int)cat, 1, (int)Resolution.eR_TICK, (int)Field.eF_TRADE, 0, exch, Sessions(exch), TimeZone);
                    return true;
                case "dom":
                    cat = Category(args[2]);
                    exch = Exchange(cat, args, 3);
                    Feed.SubscribeDOM(this, int.Parse(args[0]), args[1], (int)cat, exch, Sessions(exch), TimeZone);
                    return true;
                case "lookup":
                    Feed.AdviseSymbolList(this);
                    Feed.AdviseSymbolListTransaction(int.Parse(args[0]), new[] { "Symbol", "Category" }, new[] { args[1], Category(args[2]).ToString() });
                    return true;
            }
            return false;
        }

        public override void Stop()
        {
            Feed.Dispose();
        }

        static string When(int date, int time)
        {
            return IxteTo.Utils.JulianDate2DateTime(date, time).AddHours(8).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        }

        static T[] Decode<T>(byte[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            var result = new T[data.Length / size];
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                for (int i = 0; i < result.Length; i++)
                    result[i] = (T)Marshal.PtrToStructure(h.AddrOfPinnedObject() + i * size, typeof(T));
            }
            finally
            {
                h.Free();
            }
            return result;
        }

        static string Rows<T>(T[] rows, Func<T, string> row)
        {
            return rows.Length + " " + string.Join(" | ", rows.Select((r, i) => i < 2 || i == rows.Length - 1 ? row(r) : i == 2 ? "..." : null).Where(s => s != null));
        }

        // the host's listeners
        public void Status(int Id, int Mode, int Date, int Time, int Status)
        {
            Print("Status {0} {1} {2} {3}", Id, (RequestMode)Mode, When(Date, Time), (ConnectionStatus)Status);
        }

        public void Update(int Id)
        {
        }

        public void StatusLine(int Id, object Data, int Mask)
        {
            Print("StatusLine {0} mask={1:X}", Id, Mask);
        }

        public void OnEvent(int Id, tagSupplierEvent Event, object Data)
        {
            if (Event == tagSupplierEvent.SE_PULSE)
                return;
            byte[] data = Data as byte[];
            if (data == null)
            {
                Print("{0} {1}", Event, Id);
                return;
            }
            Resolution res;
            resolutions.TryGetValue(Id, out res);
            string text;
            if (res == Resolution.eR_TICK)
                text = Rows(Decode<STick>(data), t => string.Format(Inv, "{0} {1} x{2}", When(t.Date, t.Time), t.Price, t.Volume));
            else if (res == Resolution.eR_DAY && data.Length % Marshal.SizeOf(typeof(SBarEx)) == 0)
                text = Rows(Decode<SBarEx>(data), b => string.Format(Inv, "{0} O={1} H={2} L={3} C={4} V={5} OI={6}", When(b.Date, b.Time).Substring(0, 10), b.Open, b.High, b.Low, b.Close, b.TotalVolume, b.OpenInterest));
            else
                text = Rows(Decode<SBar>(data), b => string.Format(Inv, "{0} O={1} H={2} L={3} C={4} V={5}", When(b.Date, b.Time), b.Open, b.High, b.Low, b.Close, b.TotalVolume));
            Print("{0} {1} {2}", Event, Id, text);
        }

        public void StatusLine(int Id, object Data)
        {
            var line = Data as object[,];
            if (line == null)
            {
                Print("StatusLine {0} {1}", Id, Data);
                return;
            }
            Print("StatusLine {0} {1}", Id, string.Join(" ", Enumerable.Range(0, line.GetLength(1)).Select(i => string.Format(Inv, "{0:X}={1}", line[0, i], line[1, i]))));
        }

        public void UpdateDOM(int Id, SDOMRow[] Rows)
        {
            Print("UpdateDOM {0} {1}", Id, string.Join(" | ", Rows.Select(r => string.Format(Inv, "{0}: {1} x{2} / {3} x{4}", r.Id, r.Bid, r.BidSize, r.Ask, r.AskSize))));
        }

        public void Status(int Date, int Time, int Reserved, int Status)
        {
            Print("ConnectionStatus {0} {1}", When(Date, Time), (ConnectionStatus)Status);
        }

        public void DataChanged(int Id, object Data)
        {
            var bytes = (byte[])Data;
            var infos = Decode<SymbolInfo>(bytes);
            Print("Symbols {0} {1}", Id, Rows(infos, Describe));
        }

        static unsafe string Describe(SymbolInfo s)
        {
            return Text(s.symbol_name, 32) + " '" + Text(s.description, 80) + "' " + Text(s.exchange, 32);
        }

        static unsafe string Text(sbyte* p, int size)
        {
            int n = 0;
            while (n < size && p[n] != 0)
                n++;
            var bytes = new byte[n];
            Marshal.Copy((IntPtr)p, bytes, 0, n);
            return System.Text.Encoding.Default.GetString(bytes);
        }

        public void StatusChanged(int Id, int Status, string Message)
        {
            Print("SymbolsStatus {0} {1} {2}", Id, Status, Message);
        }

        public void Initialize(string Source, string Name)
        {
        }

        public void LogText(string Text)
        {
            Print("log: " + Text);
        }
    }
}
