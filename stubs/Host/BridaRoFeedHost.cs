// Host stand-in for 019_CynoDor (`Host.exe bridarofeed`): the host's side of the BridaRoDataFeedInterop supplier.
// It creates CynoDor.BridaRoDataFeed with `new`, implements the listeners and IqmAddingSymbol by printing what arrives
// (bars, ticks and status lines unpacked from their bytes) and drives the feed from typed commands (HASH is the
// server's instrument, e.g. MTA.IT0000000ENI.ENI: exchange, id, symbol; dates yyyy-MM-dd[THH:mm], UTC):
//   settings TCPPORT HTTPPORT [SERVICEPORT]   (writes 127.0.0.1 and the ports into the shared settings)
//   advise | unadvise | caps
//   history ID HASH tick|sec|min|hour|day|custom [SIZE] FROM TO | rt ID HASH [ask|bid|trade] | stop ID
//   statusline ID HASH | stopsl ID | dom ID HASH | stopdom ID
//   addsymbols | properties   (open the dialog; then: type CONTROL TEXT | click CONTROL | selectall | show | close)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BridaRoDataFeedInterop;
using CynoDor;
using IxteTo;
using IxteTo.DataFeeds;

namespace Host
{
    public class BridaRoFeedHost : PluginHost, ItsSupplierListener, ItsConnectionsListener, ItsDOMListener, IqmAddingSymbol
    {
        BridaRoDataFeed feed;
        readonly Dictionary<int, string> kinds = new Dictionary<int, string>();   // request id -> tick|bar|barex

        public override string Name { get { return "bridarofeed"; } }

        public override void Start()
        {
            string[] values;
            if (!Utils.ReadSettings(new[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress, Utils.PropName_HttpPort }, out values))
                Settings(5333, 8333, WCFConfiguration.DefaultServicePort);
            feed = new BridaRoDataFeed();
        }

        public override void Stop()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                f.Close();
        }

        public static void Settings(int tcp, int http, int service)
        {
            Utils.SaveSettings(new[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress, Utils.PropName_HttpPort, WCFConfiguration.PropName_ServicePort },
                new[] { "127.0.0.1", tcp.ToString(), "127.0.0.1", http.ToString(), service.ToString() });
        }

        static DateTime Date(string s)
        {
            return DateTime.ParseExact(s, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        static string D(int date, int time)
        {
            return Utils.JulianDate2DateTime(date, time).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        static T[] Unpack<T>(byte[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            T[] items = new T[data.Length / size];
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                for (int i = 0; i < items.Length; i++)
                    items[i] = (T)Marshal.PtrToStructure(h.AddrOfPinnedObject() + i * size, typeof(T));
            }
            finally { h.Free(); }
            return items;
        }

        // name, description (the server's id), exchange of an instrument hash
        static string[] Sym(string hash)
        {
            string[] parts = hash.Split('.');
            return new[] { parts[parts.Length - 1], hash, parts[0] };
        }

        void Request(int id, string hash, Resolution res, int size, int field, DateTime from, DateTime to)
        {
            int sd, st, fd, ft;
            Utils.DateTime2JulianDate(from, out sd, out st);
            Utils.DateTime2JulianDate(to, out fd, out ft);
            string[] s = Sym(hash);
            kinds[id] = res == Resolution.eR_TICK ? "tick" : res == Resolution.eR_DAY ? "barex" : "bar";
            feed.AdviseTransaction(id, 0, 0, s[0], s[1], (int)SymbolCategory.eSC_STOCK, size, (int)res, field, 0, s[2], sd, st, fd, ft, "", "", "");
        }

        static Form Dialog()
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
            if (f == null)
                throw new InvalidOperationException("no dialog is open");
            return f;
        }

        static Control Find(string name)
        {
            Control c = Dialog().Controls.Find(name, true).FirstOrDefault();
            if (c == null)
                throw new ArgumentException("no control " + name);
            return c;
        }

        static void Show()
        {
            Form f = Dialog();
            Print("dialog \"{0}\"", f.Text);
            foreach (Control c in f.Controls)
            {
                if (c is TextBoxBase)
                    Print("  {0} = {1}", c.Name, c.Text);
                ListView lv = c as ListView;
                if (lv != null)
                    foreach (ListViewItem item in lv.Items)
                        Print("  {0}{1}", item.Selected ? "* " : "", string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text)));
            }
        }

        public override bool Command(string cmd, string[] a)
        {
            switch (cmd)
            {
                case "settings":
                    Settings(int.Parse(a[0]), int.Parse(a[1]), a.Length > 2 ? int.Parse(a[2]) : WCFConfiguration.DefaultServicePort);
                    Print("settings: {0}", Utils.SettingsFile);
                    return true;
                case "advise":
                    feed.Advise(this);
                    feed.AdviseConnectionsStatus(0, this);
                    Print("advised");
                    return true;
                case "unadvise":
                    feed.UnadviseConnectionsStatus(0, this);
                    feed.Unadvise();
                    Print("unadvised");
                    return true;
                case "caps":
                    Caps();
                    return true;
                case "history":
                    {
                        Resolution res = Resolution.eR_TICK;
                        switch (a[2])
                        {
                            case "sec": res = Resolution.eR_SECOND; break;
                            case "min": res = Resolution.eR_MINUTE; break;
                            case "hour": res = Resolution.eR_HOUR; break;
                            case "day": res = Resolution.eR_DAY; break;
                            case "custom": res = Resolution.Custom_Day; break;
                        }
                        int size = a.Length > 5 ? int.Parse(a[3]) : 1;
                        Request(int.Parse(a[0]), a[1], res, size, (int)Field.eF_TRADE, Date(a[a.Length - 2]), Date(a[a.Length - 1]));
                        return true;
                    }
                case "rt":
                    {
                        Field field = a.Length < 3 ? Field.eF_TRADE : a[2] == "ask" ? Field.eF_ASK : a[2] == "bid" ? Field.eF_BID : Field.eF_TRADE;
                        Request(int.Parse(a[0]), a[1], Resolution.eR_TICK, 1, (int)field, DateTime.UtcNow, DateTime.UtcNow.AddDays(1));
                        return true;
                    }
                case "stop":
                    feed.UnadviseTransaction(int.Parse(a[0]));
                    return true;
                case "statusline":
                    {
                        string[] s = Sym(a[1]);
                        feed.AdviseStatusLine(int.Parse(a[0]), 0, 0, s[0], s[1], (int)SymbolCategory.eSC_STOCK, 1, (int)Resolution.eR_TICK, (int)Field.eF_TRADE, 0, s[2], "", "");
                        return true;
                    }
                case "stopsl":
                    feed.UnadviseStatusLine(int.Parse(a[0]));
                    return true;
                case "dom":
                    {
                        string[] s = Sym(a[1]);
                        feed.SubscribeDOM(this, new SDOMRequest { TransactionId = int.Parse(a[0]), SymbolName = s[0], Description = s[1], ExchangeName = s[2], Category = (int)SymbolCategory.eSC_STOCK });
                        return true;
                    }
                case "stopdom":
                    feed.UnsubscribeDOM(int.Parse(a[0]));
                    return true;
                case "addsymbols":
                    SynchronizationContext.Current.Post(_ => new BridaRoDataFeed().DoAddingSymbols(0, this), null);   // as the symbol manager does: an instance of its own
                    return true;
                case "properties":
                    SynchronizationContext.Current.Post(_ => feed.ShowProperties(0), null);
                    return true;
                case "type":
                    Find(a[0]).Text = string.Join(" ", a.Skip(1));
                    return true;
                case "click":
                    ((Button)Find(a[0])).PerformClick();
                    return true;
                case "selectall":
                    foreach (ListView lv in Dialog().Controls.OfType<ListView>())
                        foreach (ListViewItem item in lv.Items)
                            item.Selected = true;
                    return true;
                case "show":
                    Show();
                    return true;
                case "close":
                    Dialog().Close();
                    return true;
            }
            return false;
        }

        void Caps()
        {
            Print("name={0} short={1} description=\"{2}\" vendor={3} version={4} connections={5} statusline={6} asc={7} connection0=\"{8}\"",
                feed.Name, feed.ShortName, feed.Description, feed.Vendor, feed.Version, feed.ConnectionsNumber, feed.ProvideStatusLine, feed.IsAscDataFeed, feed.get_ConnectionName(0));
            int adding;
            feed.IsProvideAddingSymbols(out adding);
            Print("adding symbols={0} save={1} read={2}", adding, feed.CanSaveToStorage(), feed.CanReadFromStorage());
            foreach (int mode in new[] { (int)RequestMode.eRM_History, (int)RequestMode.eRM_RealTime })
            {
                object resolutions, fields;
                feed.GetResolutions(mode, 0, 0, "", "", 0, 0, "", out resolutions);
                feed.GetFields(mode, 0, 0, "", "", 0, 1, 0, 0, "", out fields);
                Print("mode {0}: resolutions {1}; fields {2}", (RequestMode)mode,
                    string.Join(" ", ((uint[])resolutions).Select(r => (Resolution)r)), string.Join(" ", ((uint[])fields).Select(f => (Field)f)));
                foreach (uint r in (uint[])resolutions)
                {
                    object sizes;
                    feed.GetResolutionSizes(mode, 0, 0, "", "", 0, (int)r, 0, "", out sizes);
                    var provided = new[] { 1, 2, 3, 5, 15, 30 }.Where(size => { int p; feed.IsProvide(mode, 0, 0, size, (int)r, 0, out p); return p != 0; });
                    Print("  {0}: sizes {1}; provided for {2}", (Resolution)r,
                        sizes == null ? "none" : sizes is Array ? string.Join(",", ((Array)sizes).Cast<object>()) : sizes.ToString(), string.Join(",", provided));
                }
            }
        }

        #region listeners
        public void Status(int id, int message, int date, int time, int progress)
        {
            Print("Status id={0} message={1} progress={2} at {3}", id, message, progress, D(date, time));
        }

        public void DataChanged(int id, byte[] data)
        {
            string kind;
            kinds.TryGetValue(id, out kind);
            if (kind == "tick")
            {
                STick[] t = Unpack<STick>(data);
                Print("DataChanged id={0} {1} ticks{2}", id, t.Length, t.Length == 0 ? "" : string.Format(CultureInfo.InvariantCulture,
                    " first {0} {1} x{2} last {3} {4} x{5}", D(t[0].Date, t[0].Time), t[0].Price, t[0].Volume, D(t[t.Length - 1].Date, t[t.Length - 1].Time), t[t.Length - 1].Price, t[t.Length - 1].Volume));
            }
            else
            {
                var bars = kind == "barex" ? Unpack<SBarEx>(data).Select(b => new { b.Date, b.Time, b.Open, b.High, b.Low, b.Close, b.TotalVolume }).ToArray()
                                           : Unpack<SBar>(data).Select(b => new { b.Date, b.Time, b.Open, b.High, b.Low, b.Close, b.TotalVolume }).ToArray();
                Print("DataChanged id={0} {1} bars{2}", id, bars.Length, bars.Length == 0 ? "" : string.Format(CultureInfo.InvariantCulture,
                    " first {0} O={1} H={2} L={3} C={4} V={5} last {6} C={7}", D(bars[0].Date, bars[0].Time), bars[0].Open, bars[0].High, bars[0].Low, bars[0].Close, bars[0].TotalVolume,
                    D(bars[bars.Length - 1].Date, bars[bars.Length - 1].Time), bars[bars.Length - 1].Close));
            }
        }

        public void Update(int id)
        {
            Print("Update id={0}", id);
        }

        public void Complete(int id)
        {
            Print("Complete id={0}", id);
        }

        public void StatusLine(int id, byte[] data, int flags)
        {
            SStatusLine sl = Unpack<SStatusLine>(data)[0];
            StatusLineFields f = (StatusLineFields)flags;
            Print("StatusLine id={0} {1}{2}{3}{4}{5}{6}{7}{8}", id, D(sl.Date, sl.Time),
                V(f, StatusLineFields.TS_STATUS_LINE_OPEN, "O", sl.Open), V(f, StatusLineFields.TS_STATUS_LINE_HIGH, "H", sl.High),
                V(f, StatusLineFields.TS_STATUS_LINE_LOW, "L", sl.Low), V(f, StatusLineFields.TS_STATUS_LINE_LAST, "last", sl.Last),
                V(f, StatusLineFields.TS_STATUS_LINE_TOTAL_VOLUME, "vol", sl.TotalVolume), V(f, StatusLineFields.TS_STATUS_LINE_ASK, "ask", sl.Ask),
                V(f, StatusLineFields.TS_STATUS_LINE_BID, "bid", sl.Bid));
        }

        static string V(StatusLineFields flags, StatusLineFields f, string name, double v)
        {
            return (flags & f) != 0 ? string.Format(CultureInfo.InvariantCulture, " {0}={1}", name, v) : "";
        }

        public void Status(int date, int time, int connection, int status)
        {
            Print("ConnectionStatus {0} (connection {1}) at {2}", (ConnectionStatus)status, connection, D(date, time));
        }

        public void UpdateDOM(int id, SDOMRow[] rows)
        {
            Print("UpdateDOM id={0} {1}{2}", id, string.Join(" ", rows.Select(r => string.Format(CultureInfo.InvariantCulture, "[{0}x{1} | {2}x{3}]", r.Bid, r.BidSize, r.Ask, r.AskSize))),
                rows.Length > 0 && (rows[0].Flags & (int)EDOMRowFields.DO_LAST) != 0 ? string.Format(CultureInfo.InvariantCulture, " last={0}", rows[0].Last) : "");
        }

        public void AddSymbol(int Datafeed, string SymbolName, string Root, string Description, string Exchange, string SymbolType)
        {
            Print("AddSymbol {0} root={1} \"{2}\" exch={3} type={4}", SymbolName, Root, Description, Exchange, SymbolType);
        }
        #endregion
    }
}
