// Host stand-in for 011_DORSANIX: creates LMAX.DataFeed.FenraDor with `new` (the host would create it through COM),
// implements the host's data-feed listeners and log writer, prints what arrives (bars and ticks decoded from the
// BarsPack bytes, status lines, depth rows, symbol infos) and drives the feed from typed commands. The feed reaches
// the LMAX core in-process over the Com.Lmax.Api stand-in market: no server is started, nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenraDorProxy.interop;
using IxteTo.DataFeeds;
using LMAX.Common;
using LMAX.DataFeed;

namespace Host
{
    public class LmaxFeedHost : PluginHost, ItsSupplierListener, ItsSupplierListener2, ItsStatusLineListener,
        ItsSymbolListSupplierListener, ItsDOMListener, ILogWriter
    {
        public const string Context = "Feed";
        public static readonly LoginParams StandIn = new LoginParams("https://127.0.0.1/lmax", "demo", "demo", Com.Lmax.Api.ProductType.Demo);

        public FenraDor Feed;
        // what each transaction carries, to decode its bytes: tick, minute, day
        readonly Dictionary<int, string> kinds = new Dictionary<int, string>();
        bool listAdvised;
        SynchronizationContext ui;
        string[] answer = { "cancel" };

        public override string Name { get { return "lmaxfeed"; } }

        public override void Start()
        {
            LoginParams stored = ParamsStorage.Load(Context);
            if (!stored.IsFull || new Uri(stored.Url).Host != "127.0.0.1")
                ParamsStorage.Save(StandIn, Context);
            stored = ParamsStorage.Load(Context);
            Print("login settings '{0}': {1} {2}", Context, stored.Url, stored.UserName);
            ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            // the host's user: answers the settings dialog a moment after it opens (see the dialog command)
            var timer = new System.Windows.Forms.Timer { Interval = 300, Enabled = true };
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<LoginParamsDlg>().FirstOrDefault();
                if (dlg == null || !dlg.Visible) return;
                Print("dialog '{0}': url={1} user={2}", dlg.Text, dlg.Controls["tbURL"].Text, dlg.Controls["tbLogin"].Text);
                if (answer.Length > 2)
                {
                    dlg.Controls["tbLogin"].Text = answer[1];
                    dlg.Controls["tbPassword"].Text = answer[2];
                }
                ((Button)(answer[0] == "ok" ? dlg.AcceptButton : dlg.CancelButton)).PerformClick();
            };
            Feed = new FenraDor();
            Print("lmaxfeed ready: settings <url> <user|-> <password|-> | dialog ok [<user> <password>]|cancel | properties | init | advise | unadvise | info | " +
                "history <id> <symbol> tick|minute|day <from> <to> [bid|ask|trade] | realtime <id> <symbol> [<finish>] [bid|ask|trade] | stop <id> | " +
                "statusline <id> <symbol> | stopsl <id> | dom <id> <symbol> | stopdom <id> | symbols <id> <pattern> [<category>] | probe <category> | shutdown");
        }

        static DateTime Date(string s)
        {
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        static string Symbol(string s)
        {
            return s.Replace('_', ' ');
        }

        static int Field(string[] args, int i)
        {
            string f = args.Length > i ? args[i] : "trade";
            return f == "bid" ? (int)IxteTo.DataFeeds.Field.eF_BID : f == "ask" ? (int)IxteTo.DataFeeds.Field.eF_ASK : (int)IxteTo.DataFeeds.Field.eF_TRADE;
        }

        public override bool Command(string cmd, string[] args)
        {
            try { return Run(cmd, args); }
            catch (COMException e)
            {
                Print("{0} failed: COMException 0x{1:X} '{2}'", cmd, e.ErrorCode, e.Message);
                return true;
            }
        }

        bool Run(string cmd, string[] args)
        {
            int id = args.Length > 0 && char.IsDigit(args[0][0]) ? int.Parse(args[0]) : 0;
            int date, time, date2, time2;
            switch (cmd)
            {
                case "settings":
                    ParamsStorage.Save(new LoginParams(args[0], args[1].Trim('-'), args[2].Trim('-'), Com.Lmax.Api.ProductType.Demo), Context);
                    Print("saved '{0}': {1} {2}", Context, args[0], args[1]);
                    return true;
                case "dialog":
                    answer = args;
                    Print("the settings dialog will be answered: {0}", string.Join(" ", args));
                    return true;
                case "properties":
                    Feed.ShowProperties(0);
                    LoginParams p = ParamsStorage.Load(Context);
                    Print("stored '{0}': {1} {2}", Context, p.Url, p.UserName);
                    return true;
                case "init":
                    Feed.Initialize(this);
                    return true;
                case "advise":
                    Feed.Advise(this);
                    Print("advised");
                    return true;
                case "unadvise":
                    Feed.Unadvise();
                    Print("unadvised");
                    return true;
                case "info":
                    Info();
                    return true;
                case "history":
                    int res = args[2] == "tick" ? (int)Resolution.eR_TICK : args[2] == "minute" ? (int)Resolution.eR_MINUTE : (int)Resolution.eR_DAY;
                    Utils.DateTime2JulianDate(Date(args[3]), out date, out time);
                    Utils.DateTime2JulianDate(Date(args[4]), out date2, out time2);
                    kinds[id] = args[2];
                    Feed.AdviseHistory(id, id, 0, 0, Symbol(args[1]), "", (int)SymbolCategory.eSC_FOREX, 1, res, Field(args, 5), 0, "",
                        date, time, date2, time2, "", "", "");
                    Print("AdviseHistory {0} done", id);
                    return true;
                case "realtime":
                    Utils.DateTime2JulianDate(args.Length > 2 && char.IsDigit(args[2][0]) ? Date(args[2]) : new DateTime(2100, 1, 1), out date, out time);
                    kinds[id] = "tick";
                    Feed.AdviseRealtime(id, id, 0, 0, Symbol(args[1]), "", (int)SymbolCategory.eSC_FOREX, 1, (int)Resolution.eR_TICK,
                        Field(args, args.Length > 2 && char.IsDigit(args[2][0]) ? 3 : 2), 0, "", date, time, "", "", "");
                    Print("AdviseRealtime {0} done", id);
                    return true;
                case "stop":
                    Feed.UnadviseTransaction(id);
                    Print("UnadviseTransaction {0} done", id);
                    return true;
                case "statusline":
                    Feed.AdviseStatusLine(id, 0, 0, Symbol(args[1]), "", (int)SymbolCategory.eSC_FOREX, 1, (int)Resolution.eR_TICK, (int)IxteTo.DataFeeds.Field.eF_TRADE, 0, "", "", "");
                    Print("AdviseStatusLine {0} done", id);
                    return true;
                case "stopsl":
                    Feed.UnadviseStatusLine(id);
                    Print("UnadviseStatusLine {0} done", id);
                    return true;
                case "dom":
                    Feed.SubscribeDOM(this, new SDOMRequest { TransactionId = id, SymbolName = Symbol(args[1]) });
                    Print("SubscribeDOM {0} done", id);
                    return true;
                case "stopdom":
                    Feed.UnsubscribeDOM(id);
                    Print("UnsubscribeDOM {0} done", id);
                    return true;
                case "symbols":
                    if (!listAdvised)
                        Feed.AdviseSymbolList(this);
                    listAdvised = true;
                    Feed.AdviseSymbolListTransaction(id, new[] { "SYMBOL_NAME", "SEC_TYPE" },
                        new[] { Symbol(args[1]), args.Length > 2 ? args[2] : SymbolCategory.eSC_FOREX.ToString() });
                    return true;
                case "probe":
                    ItsSymbolListSupplier list = Feed;
                    Probe("IsSymbolCategorySupported", () => list.IsSymbolCategorySupported(args[0]));
                    Probe("IsAllSymbolsLookupSupported", () => list.IsAllSymbolsLookupSupported(args[0]));
                    Probe("IsMaskLookupSupported", () => list.IsMaskLookupSupported(args[0]));
                    Probe("IsFilterFieldSupported", () => list.IsFilterFieldSupported(args[0], "SYMBOL_NAME"));
                    Probe("IsFilterSupported", () => list.IsFilterSupported(args[0], new[] { "SYMBOL_NAME" }));
                    Probe("IsShortSymbolNames", () => list.IsShortSymbolNames(args[0]));
                    return true;
                case "shutdown":
                    Feed.UnInitialize();
                    System.Threading.Thread.Sleep(200); // on Mono the plug-in's call-back thread posts its ExitThread quit to this loop: taken here
                    Application.DoEvents();
                    Print("UnInitialize done");
                    return true;
            }
            return false;
        }

        static void Probe(string what, Action probe)
        {
            try { probe(); Print("{0}: yes", what); }
            catch (COMException e) { Print("{0}: no (0x{1:X})", what, e.ErrorCode); }
        }

        void Info()
        {
            object answer, value;
            Print("Name={0} ShortName={1} Description='{2}' Version={3} Vendor={4} ConnectionsNumber={5} ConnectionName(0)='{6}'",
                Feed.Name, Feed.ShortName, Feed.Description, Feed.Version, Feed.Vendor, Feed.ConnectionsNumber, Feed.get_ConnectionName(0));
            Print("ProvideStatusLine=0x{0:X} ({1}) IsAscDataFeed={2} CanSaveToStorage={3} CanReadFromStorage={4}",
                Feed.ProvideStatusLine, (StatusLineFields)Feed.ProvideStatusLine, Feed.IsAscDataFeed, Feed.CanSaveToStorage(), Feed.CanReadFromStorage());
            Feed.GetProperty(tagSupplierProperties.sp_HistoryReverseOrder, out value);
            int adding;
            Feed.IsProvideAddingSymbols(out adding);
            Print("sp_HistoryReverseOrder={0} IsProvideAddingSymbols={1}", value, adding);
            foreach (RequestMode mode in new[] { RequestMode.eRM_History, RequestMode.eRM_RealTime })
            {
                Feed.GetResolutions((int)mode, 0, 0, "EUR/USD", "", 12, 0, "", out answer);
                var sizes = new List<string>();
                foreach (Resolution r in new[] { Resolution.eR_TICK, Resolution.eR_MINUTE, Resolution.eR_HOUR, Resolution.eR_DAY })
                    foreach (int size in new[] { 1, 5 })
                    {
                        int ok;
                        Feed.IsProvide((int)mode, 0, 12, size, (int)r, 201, out ok);
                        sizes.Add(string.Format("{0}x{1}={2}", r, size, ok));
                    }
                object resSizes, fields;
                Feed.GetResolutionSizes((int)mode, 0, 0, "EUR/USD", "", 12, 1, 0, "", out resSizes);
                Feed.GetFields((int)mode, 0, 0, "EUR/USD", "", 12, 1, 1, 0, "", out fields);
                Print("{0}: GetResolutions={1} GetResolutionSizes={2} GetFields={3} IsProvide {4}", mode, List(answer, x => ((Resolution)(uint)x).ToString()),
                    resSizes == null ? "null" : List(resSizes, x => x.ToString()), List(fields, x => ((IxteTo.DataFeeds.Field)(uint)x).ToString()), string.Join(" ", sizes));
            }
        }

        static string List(object array, Func<object, string> item)
        {
            return array == null ? "null" : string.Join(",", ((Array)array).Cast<object>().Select(item));
        }

        static string Time(long ticks)
        {
            return new DateTime(ticks).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        // the bytes of a transaction as text: its size, the first two records and the last
        public static string Decode(string kind, byte[] data)
        {
            List<string> rows;
            if (kind == "tick")
                rows = Read<STick2>(data).Select(t => string.Format(CultureInfo.InvariantCulture, "{0} {1} x{2} status=0x{3:X}", Time(t.Ticks), t.Price, t.Volume, t.Status)).ToList();
            else if (kind == "minute")
                rows = Read<SBar2>(data).Select(b => string.Format(CultureInfo.InvariantCulture, "{0} O={1} H={2} L={3} C={4} V={5} ticks={6}", Time(b.Ticks), b.Open, b.High, b.Low, b.Close, b.TotalVolume, b.TotalTicks)).ToList();
            else
                rows = Read<SBarEx2>(data).Select(b => string.Format(CultureInfo.InvariantCulture, "{0} O={1} H={2} L={3} C={4} V={5} ticks={6} OI={7}", Time(b.Ticks), b.Open, b.High, b.Low, b.Close, b.TotalVolume, b.TotalTicks, b.OpenInterest)).ToList();
            var text = new StringBuilder(rows.Count + " " + (kind == "tick" ? "ticks" : kind + " bars"));
            for (int i = 0; i < rows.Count; i++)
                text.Append(i < 2 || i == rows.Count - 1 ? "\n  " + rows[i] : i == 2 ? "\n  ..." : "");
            return text.ToString();
        }

        public static unsafe T[] Read<T>(byte[] data) where T : unmanaged
        {
            var items = new T[data.Length / sizeof(T)];
            fixed (T* p = items)
                Marshal.Copy(data, 0, (IntPtr)p, items.Length * sizeof(T));
            return items;
        }

        static unsafe string Text(sbyte* s)
        {
            return new string(s);
        }

        public static unsafe string SymbolText(SymbolInfo si)
        {
            var sessions = new List<string>();
            SSessionInfo* ss = &si.session0;
            for (int i = 0; i < si.sessions_num; i++)
                sessions.Add(string.Format("{0}-{1} {2:hh\\:mm}-{3:hh\\:mm}", (DayOfWeek)ss[i].StartDay, (DayOfWeek)ss[i].EndDay,
                    TimeSpan.FromMinutes(ss[i].StartSymbol), TimeSpan.FromMinutes(ss[i].EndSymbol)));
            return string.Format(CultureInfo.InvariantCulture, "{0} cat={1} root={2} '{3}' exch={4} cur={5} scale={6} point={7} move={8} sessions: {9}",
                Text(si.symbol_name), (SymbolCategory)int.Parse(Text(si.secType)), Text(si.root), Text(si.description), Text(si.exchange),
                Text(si.currency), (PriceScaleCodes)si.priceScale, si.pointValue, si.minMovement, string.Join(", ", sessions));
        }

        #region host listeners

        public void Status(int Id, int Mode, int Date, int Time, int Status)
        {
            Print("Status {0} {1} {2:yyyy-MM-dd HH:mm:ss} {3}", Id, (RequestMode)Mode, Utils.JulianDate2DateTime(Date, Time), (ConnectionStatus)Status);
        }

        public void OnEvent(int Id, tagSupplierEvent Event, object Data)
        {
            string kind;
            if (Event == tagSupplierEvent.se_DataChanged && Data is byte[])
                Print("OnEvent {0} {1}: {2}", Id, Event, Decode(kinds.TryGetValue(Id, out kind) ? kind : "tick", (byte[])Data));
            else
                Print("OnEvent {0} {1}", Id, Event);
            // the host lets a transaction go once it is complete
            if (Event == tagSupplierEvent.se_Complete)
                ui.Post(_ => { Feed.UnadviseTransaction(Id); Print("UnadviseTransaction {0} done (complete)", Id); }, null);
        }

        public void StatusLine(int Id, object Data)
        {
            var line = (object[,])Data;
            var text = new StringBuilder("StatusLine " + Id + ":");
            for (int i = 0; i < line.GetLength(1); i++)
                text.AppendFormat(CultureInfo.InvariantCulture, " {0}={1}", ((StatusLineFields)line[0, i]).ToString().Replace("TS_STATUS_LINE_", ""),
                    line[1, i] is DateTime ? ((DateTime)line[1, i]).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : line[1, i]);
            Print(text.ToString());
        }

        public void UpdateDOM(int Id, SDOMRow[] Rows)
        {
            Print("UpdateDOM {0} {1} rows: asks {2} | bids {3}", Id, Rows.Length,
                string.Join(" ", Rows.Where(r => (r.Flags & 1) != 0).Select(r => string.Format(CultureInfo.InvariantCulture, "{0}x{1}{2}", r.Ask, r.AskSize, r.BestAsk != 0 ? "(best)" : ""))),
                string.Join(" ", Rows.Where(r => (r.Flags & 8) != 0).Select(r => string.Format(CultureInfo.InvariantCulture, "{0}x{1}{2}", r.Bid, r.BidSize, r.BestBid != 0 ? "(best)" : ""))));
        }

        public void DataChanged(int Id, object Data)
        {
            SymbolInfo[] infos = Read<SymbolInfo>((byte[])Data);
            Print("DataChanged {0}: {1} symbols", Id, infos.Length);
            foreach (SymbolInfo si in infos)
                Print("  " + SymbolText(si));
        }

        public void StatusChanged(int Id, int Status, string Message)
        {
            Print("StatusChanged {0} {1} '{2}'", Id, Status, Message);
        }

        void ILogWriter.Initialize(string Source, string Name)
        {
            Print("log initialized: {0} {1}", Source, Name);
        }

        public void LogText(string Text)
        {
            Print("log: " + Text);
        }

        #endregion

        public override void Stop()
        {
            Feed.Dispose();
        }
    }
}
