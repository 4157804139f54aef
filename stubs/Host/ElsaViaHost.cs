// Host stand-in for 010_ElsaVia: creates ElsaVia.ElsaViaImpl with `new`, implements the host's listeners and log
// writer (printing what arrives, the BarsPack bytes decoded as ticks and bars), and drives it from typed commands.
// `settings <port>` points both connections at the stub MPS server on 127.0.0.1 (ConnectionParams.SaveToStorage), alerts
// at the SMTP stand-in and the connection check's ping targets at 127.0.0.1; `dialog` tells how the user answers the
// settings dialog that `properties` opens.
// Times typed are exchange times (Taipei, UTC+8); the host passes them on as UTC julian dates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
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
        string[] answer = { "cancel" };

        public override string Name { get { return "elsavia"; } }

        public override void Start()
        {
            Feed = new ElsaViaImpl(this);
            // the host's user: answers the settings dialog a moment after it opens
            var timer = new System.Windows.Forms.Timer { Interval = 300, Enabled = true };
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName == "ElsaVia.Settings");
                if (dlg == null || !dlg.Visible) return;
                Print("dialog '{0}': servers {1} | {2}", dlg.Text, string.Join(",", ((ListBox)Find(dlg, "lbAddressTW")).Items.Cast<object>()),
                    string.Join(",", ((ListBox)Find(dlg, "lbAddressPATS")).Items.Cast<object>()));
                if (answer[0] != "ok")
                {
                    dlg.Close();
                    return;
                }
                var tabs = (TabControl)Find(dlg, "tabControl1");
                foreach (string market in answer.Length > 1 ? new[] { "TW", "PATS" } : new string[0])
                {
                    tabs.SelectedIndex = market == "TW" ? 1 : 2;
                    var list = (ListBox)Find(dlg, "lbAddress" + market);
                    for (int n = list.Items.Count; n > 0; n--)
                    {
                        list.ClearSelected();
                        list.SetSelected(0, true);
                        ((Button)Find(dlg, "btnDel" + market)).PerformClick();
                    }
                    Find(dlg, "txtAddress" + market).Text = "127.0.0.1";
                    Find(dlg, "txtPort" + market).Text = answer[1];
                    ((Button)Find(dlg, "btnAdd" + market)).PerformClick();
                }
                if (answer.Length > 3)
                {
                    foreach (var box in new[] { "chkIsEmail", "chkIsSMS" })
                        ((CheckBox)Find(dlg, box)).Checked = true;
                    foreach (var text in new[] { "MailID=alert@127.0.0.1", "MailPW=pw", "MailIP=127.0.0.1", "MailPort=" + answer[2],
                        "SMSid=alert", "SMSpw=pw", "SMSnumber=0900000000", "NotifyTime=" + answer[3], "ValidSession=0000-2400" })
                        Find(dlg, text.Split('=')[0]).Text = text.Split('=')[1];
                    tabs.SelectedIndex = 3;
                    ((Button)Find(dlg, "button1")).PerformClick();
                }
                ((Button)Find(dlg, "button_ok")).PerformClick();
            };
            Print("elsavia ready: settings <port> [<account> <password> [<smtpport> <stall seconds>]] | dialog ok [<port> [<smtpport> <stall seconds>]]|cancel | properties | connect | disconnect <1|2> | reconnect <1|2> | " +
                "history <id> <symbol> <category> tick|minute|day <from> <to> [<exchange>] | rt <id> <symbol> <category> tick|minute [trade|bid|ask] [<exchange> [<end>]] | " +
                "stop <id> | statusline <id> <symbol> <category> [<exchange>] | dom <id> <symbol> <category> [<exchange>] | lookup <id> <symbol> <category> | " +
                "session <HH:mm-HH:mm[,HH:mm-HH:mm...]|default>   (categories: stock index future option; exchanges: TAISE TAIFEX (connection 1), others (connection 2))");
        }

        /// <summary>
        /// The stored settings: both connections at the stub on 127.0.0.1:port; SSO off; e-mail (to the SMTP stand-in on
        /// 127.0.0.1:smtpPort) and SMS alerts after a stall of <paramref name="seconds"/> if a port is given, else off;
        /// the connection check pings 127.0.0.1.
        /// </summary>
        public static ConnectionParams Settings(int port, string account, string password, int smtpPort = 0, int seconds = 0)
        {
            string venders = string.Format(Inv, "{0},127.0.0.1:{2}|HN#{1},127.0.0.1:{2}|HN", ConnectionParams.VenderTW, ConnectionParams.VenderPATS, port);
            bool alerts = smtpPort > 0;
            var p = new ConnectionParams(account, password, "127.0.0.1", (short)port, "127.0.0.1", (short)port, 250, true, true, false,
                venders, (short)seconds, alerts, false, alerts, alerts ? "alert@127.0.0.1" : "", "pw", "127.0.0.1", (short)smtpPort, false, "", "alert", "pw", "0900000000", "");
            ConnectionParams.SaveToStorage(p);
            ElsaVia.Utils.SaveToRegString(p.RegPath, "PingHost1", "127.0.0.1");
            ElsaVia.Utils.SaveToRegString(p.RegPath, "PingHost2", "127.0.0.1");
            return p;
        }

        static Control Find(Form dlg, string name)
        {
            return dlg.Controls.Find(name, true)[0];
        }

        /// <summary>What the settings say: servers and alerts.</summary>
        static void PrintSettings(ConnectionParams p)
        {
            Print("settings: {0}:{1} {2}:{3} account {4}, alerts after {5} s: e-mail {6} {7}:{8}, SMS {9} {10}", p.ip1, p.port1, p.ip2, p.port2,
                p.account, p.notifytime, p.IsEmail, p.mailip, p.mailport, p.IsSMS, p.smsnumber);
        }

        static string Exchange(SymbolCategory cat, string[] args, int at)
        {
            if (args.Length > at)
                return args[at];
            return cat == SymbolCategory.eSC_STOCK || cat == SymbolCategory.eSC_INDEX ? "TAISE" : "TAIFEX";
        }

        /// <summary>Sessions: the typed daily one, else Monday-Friday 08:45-13:45 (TAIFEX), 09:00-13:30 (TAISE), and for the
        /// others (the US futures exchanges COMEX, NYMEX, CME: 17:00-16:00 Chicago standard time) 07:00 to 06:00 the next day.</summary>
        string Sessions(string exchange)
        {
            if (sessions != null)
                return sessions;
            int open = exchange == "TAIFEX" ? 525 : exchange == "TAISE" ? 540 : 420, close = exchange == "TAIFEX" ? 825 : exchange == "TAISE" ? 810 : 1440 + 360;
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
                    Feed.ConnectionSettings = Settings(int.Parse(args[0]), args.Length > 2 ? args[1] : "demo", args.Length > 2 ? args[2] : "demo",
                        args.Length > 4 ? int.Parse(args[3]) : 0, args.Length > 4 ? int.Parse(args[4]) : 0);
                    PrintSettings(Feed.ConnectionSettings);
                    return true;
                case "dialog":
                    answer = args.Length > 0 ? args : new[] { "cancel" };
                    Print("the settings dialog will be answered: {0}", string.Join(" ", answer));
                    return true;
                case "properties":
                    Feed.ShowProperties(0);
                    PrintSettings(Feed.ConnectionSettings);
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
                        for (int i = 1; i < hm.Length; i += 2)
                            if (hm[i] <= hm[i - 1])
                                hm[i] += 1440; // closes the next day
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
                    if (args.Length > 6)
                        Julian(args[6], out d2, out t2);
                    else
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
