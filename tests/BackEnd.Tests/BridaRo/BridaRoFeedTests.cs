using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BridaRoDataFeedInterop;
using BridaRoServer;
using CynoDor;
using IxteTo;
using IxteTo.DataFeeds;
using SolneRex;
using Xunit;

namespace BackEnd.Tests.BridaRo
{
    // one server stand-in and one settings folder for the class: 017's core is one per process and keeps the server
    // it was last pointed at
    public sealed class BridaRoFixture : IDisposable
    {
        public readonly Server Server = new Server(0, 0, new Market());
        public readonly int ServicePort = BridaRoFeedTests.FreePort();
        readonly string m_config = Path.Combine(Path.GetTempPath(), "bridaro-tests-" + Guid.NewGuid().ToString("N"));
        readonly string m_old_config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public BridaRoFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_config);
            FreshCore();
            NoServicePointCap();
            int workers, io;
            ThreadPool.GetMinThreads(out workers, out io);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), Math.Max(io, 32));   // 020 and WCF work on the pool; earlier tests may hold threads of it
            Server.Start();
        }

        // the feed caps the process's HTTP service points at 10 as it starts connecting (one server in the host's
        // process); this process has met a server stand-in per test
        public static void NoServicePointCap()
        {
            System.Net.ServicePointManager.MaxServicePoints = 0;
        }

        // 020's sessions construct 017's core and never destroy it (it lives as long as the service); the tests of 017
        // next in this process start from a fresh one
        static void FreshCore()
        {
            FieldInfo counter = typeof(BridaRoCoreImpl).GetField("m_counter", BindingFlags.NonPublic | BindingFlags.Static);
            BridaRoCoreImpl.Construct();
            while ((int)counter.GetValue(null) > 0)
                BridaRoCoreImpl.Destroy();
        }

        public void Dispose()
        {
            FreshCore();
            NoServicePointCap();
            Server.Stop();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_old_config);
            try { Directory.Delete(m_config, true); } catch (Exception) { }
        }
    }

    // 019's BridaRoDataFeed driven the way the host drives it, through 018's server host and 020's service (net.tcp on
    // the loopback) to 017 and the BridaRo server stand-in, all on free loopback ports and in a settings folder of
    // its own.
    public sealed class BridaRoFeedTests : IClassFixture<BridaRoFixture>, IDisposable, ItsSupplierListener, ItsConnectionsListener, ItsDOMListener, IqmAddingSymbol
    {
        const string Eni = "MTA.IT0000000ENI.ENI";
        readonly BridaRoFixture m_fixture;
        readonly Server m_server;
        readonly BridaRoDataFeed m_feed = new BridaRoDataFeed();
        readonly List<string> m_events = new List<string>();
        readonly Dictionary<int, byte[]> m_data = new Dictionary<int, byte[]>();
        bool m_advised;

        public BridaRoFeedTests(BridaRoFixture fixture)
        {
            SynchronizationContext.SetSynchronizationContext(null);   // the service's callbacks come on channel threads, as in a host without a UI context
            m_fixture = fixture;
            m_server = fixture.Server;
            Settings(m_server.HttpPort);
        }

        public void Dispose()
        {
            if (m_advised)
            {
                Thread t = new Thread(Unadvise) { IsBackground = true };
                t.Start();
                t.Join(30000);   // a stuck unadvise fails its own test, not the run
            }
        }

        void Settings(int http)
        {
            Utils.SaveSettings(new[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress, Utils.PropName_HttpPort, WCFConfiguration.PropName_ServicePort },
                new[] { "127.0.0.1", m_server.TcpPort.ToString(), "127.0.0.1", http.ToString(), m_fixture.ServicePort.ToString() });
        }

        internal static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Advise()
        {
            m_feed.Advise(this);
            m_feed.AdviseConnectionsStatus(0, this);
            m_advised = true;
        }

        void Unadvise()
        {
            m_advised = false;
            m_feed.Unadvise();
            m_feed.UnadviseConnectionsStatus(0, this);
        }

        void Add(string e)
        {
            lock (m_events) { m_events.Add(e); Monitor.PulseAll(m_events); }
        }

        int Count(string start)
        {
            lock (m_events) return m_events.Count(e => e.StartsWith(start));
        }

        // the n-th event that starts with the text, waiting for it at most some seconds
        string Wait(string start, int n = 1, int seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            lock (m_events)
            {
                while (true)
                {
                    var found = m_events.Where(e => e.StartsWith(start)).Skip(n - 1).FirstOrDefault();
                    if (found != null)
                        return found;
                    if (DateTime.UtcNow >= end)
                        throw new TimeoutException("no event " + start + " #" + n + " in: " + string.Join("; ", m_events.Take(50)));
                    Monitor.Wait(m_events, end - DateTime.UtcNow);
                }
            }
        }

        void Request(int id, Resolution res, int size, int field, DateTime from, DateTime to)
        {
            int sd, st, fd, ft;
            Utils.DateTime2JulianDate(from, out sd, out st);
            Utils.DateTime2JulianDate(to, out fd, out ft);
            m_feed.AdviseTransaction(id, 0, 0, "ENI", Eni, (int)SymbolCategory.eSC_STOCK, size, (int)res, field, 0, "MTA", sd, st, fd, ft, "", "", "");
        }

        int DepthSessions()
        {
            var sessions = (IList)typeof(Server).GetField("m_sessions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_server);
            lock (sessions)
                return sessions.Cast<object>().Count(s => "depth" == (string)s.GetType().GetField("Kind").GetValue(s));
        }

        // runs a modal dialog of the feed on a UI thread; returns the thread and the dialog once it shows
        static Form OpenDialog(Action show, out Thread ui)
        {
            ui = new Thread(() => show());
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible);
                if (f != null)
                    return f;
                Thread.Sleep(50);
            }
            throw new TimeoutException("no dialog");
        }

        static Control Find(Form f, string name)
        {
            return f.Controls.Find(name, true).Single();
        }

        // the feed's channel to the service breaks, as when the service goes away
        static void Break(BridaRoDataFeed feed)
        {
            object client = typeof(BridaRoDataFeed).GetField("m_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(feed);
            client.GetType().GetMethod("Abort").Invoke(client, null);
        }

        // such a feed can neither unregister nor release the service host: done here
        static void Forget(BridaRoDataFeed feed)
        {
            Assert.ThrowsAny<Exception>(() => feed.Unadvise());
            new PrireVio.BridaRoServerHost().Unadvise();
            var clients = (IDictionary)typeof(DalbeVia.BridaRoService).GetField("m_clients", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (clients) clients.Remove(typeof(BridaRoDataFeed).GetField("m_client_id", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(feed));
        }

        [Fact]
        public void AdviseConnectsPartlyThenFullyAndUnadvises()
        {
            Settings(FreePort());   // the HTTP side does not answer at first
            Advise();
            m_feed.AdviseStatusLine(1, 0, 0, "ENI", Eni, 0, 1, (int)Resolution.eR_TICK, (int)Field.eF_TRADE, 0, "MTA", "", "");
            Assert.Equal("connection eCS_OFFLINE", Wait("connection"));
            Assert.Equal("connection PARTLY_CONNECTED", Wait("connection", 2));
            Settings(m_server.HttpPort);
            Assert.Equal("connection eCS_ONLINE", Wait("connection", 3));
            Wait("statusline 1");
            Unadvise();   // the managed sinks are not COM objects: no FinalReleaseComObject on them
        }

        [Fact]
        public void AConnectAttemptThatThrowsIsMadeAgain()
        {
            Advise();
            Break(m_feed);   // the attempt throws
            m_feed.AdviseStatusLine(1, 0, 0, "ENI", Eni, 0, 1, (int)Resolution.eR_TICK, (int)Field.eF_TRADE, 0, "MTA", "", "");
            Assert.Equal("connection eCS_OFFLINE", Wait("connection", 2));
            m_advised = false;
            Forget(m_feed);
        }

        [Fact]
        public void HistoryBarsDailyAndIntradayAndTicks()
        {
            var gone = new BridaRoDataFeed();   // a client of the service before this one, its channel broken
            gone.Advise(this);
            Break(gone);
            Advise();
            DateTime now = DateTime.UtcNow;
            Request(1, Resolution.eR_DAY, 1, (int)Field.eF_TRADE, now.AddDays(-30), now.AddMinutes(-1));
            Request(2, Resolution.eR_MINUTE, 5, (int)Field.eF_TRADE, now.AddDays(-2), now.AddMinutes(-1));
            Request(3, Resolution.eR_TICK, 1, (int)Field.eF_TRADE, now.AddHours(-2), now.AddMinutes(-1));
            foreach (int id in new[] { 1, 2, 3 })
            {
                Assert.Equal("status " + id + " 0 1", Wait("status " + id));
                Wait("complete " + id);
                Assert.StartsWith("data " + id, Wait("data " + id));
            }
            // daily bars come as SBarEx, intraday as SBar, ticks as STick, each with prices
            var daily = Unpack<SBarEx>(m_data[1]);
            var intraday = Unpack<SBar>(m_data[2]);
            var ticks = Unpack<STick>(m_data[3]);
            Assert.True(daily.Length > 10 && intraday.Length > 10 && ticks.Length > 10);
            Assert.All(daily, b => Assert.True(b.Low <= b.Close && b.Close <= b.High && b.TotalVolume > 0));
            Assert.All(intraday, b => Assert.True(b.Low <= b.Open && b.Open <= b.High));
            Assert.All(ticks, t => Assert.True(t.Price > 0 && Utils.JulianDate2DateTime(t.Date, t.Time) <= now));
            Forget(gone);
        }

        [Fact]
        public void HistorySecondAndCustomDayBars()
        {
            Advise();
            DateTime now = DateTime.UtcNow;
            Request(11, Resolution.eR_SECOND, 1, (int)Field.eF_TRADE, now.AddMinutes(-5), now);
            Request(12, Resolution.Custom_Day, 1, (int)Field.eF_TRADE, now.AddDays(-5), now);
            Wait("data 11", 1, 60);
            Wait("data 12", 1, 60);
            var seconds = Unpack<SBar>(m_data[11]);
            var days = Unpack<SBar>(m_data[12]);
            Assert.InRange(seconds.Length, 240, 301);
            Assert.All(seconds.Skip(1).Zip(seconds, (b, a) => Utils.JulianDate2DateTime(b.Date, b.Time) - Utils.JulianDate2DateTime(a.Date, a.Time)),
                d => Assert.Equal(TimeSpan.FromSeconds(1), d));
            Assert.All(seconds.Concat(days), b => Assert.True(b.Low <= b.Open && b.Open <= b.High && b.Low <= b.Close && b.Close <= b.High && b.Low > 13));
            Assert.InRange(Utils.JulianDate2DateTime(days.Last().Date, days.Last().Time), now.AddDays(-1), now);   // the day in progress
        }

        [Fact]
        public void RealTimeTicksUntilUnadviseTransaction()
        {
            Advise();
            Request(5, Resolution.eR_TICK, 1, (int)Field.eF_ASK, DateTime.UtcNow, DateTime.UtcNow.AddDays(1));
            Wait("data 5", 3);
            Assert.True(Count("update 5") >= 3);
            Assert.True(Unpack<STick>(m_data[5])[0].Price > 0);
            m_feed.UnadviseTransaction(5);
            Wait("complete 5");
            Thread.Sleep(1000);
            int seen = Count("data 5");
            Thread.Sleep(1000);
            Assert.Equal(seen, Count("data 5"));
        }

        [Fact]
        public void StatusLineCarriesTheDaysValues()
        {
            Advise();
            m_feed.AdviseStatusLine(7, 0, 0, "ENI", Eni, 0, 1, (int)Resolution.eR_TICK, (int)Field.eF_TRADE, 0, "MTA", "", "");
            var full = StatusLineFields.TS_STATUS_LINE_OPEN | StatusLineFields.TS_STATUS_LINE_HIGH | StatusLineFields.TS_STATUS_LINE_LOW
                | StatusLineFields.TS_STATUS_LINE_LAST | StatusLineFields.TS_STATUS_LINE_TOTAL_VOLUME;
            string line = Wait("statusline 7 " + (int)(full | StatusLineFields.TS_STATUS_LINE_DATE | StatusLineFields.TS_STATUS_LINE_TIME));
            SStatusLine sl = Unpack<SStatusLine>(Convert.FromBase64String(line.Split(' ')[3]))[0];
            Assert.True(sl.Low <= sl.Last && sl.Last <= sl.High && sl.Low > 0 && sl.TotalVolume > 0);
            Wait("statusline 7 " + (int)(StatusLineFields.TS_STATUS_LINE_ASK | StatusLineFields.TS_STATUS_LINE_DATE | StatusLineFields.TS_STATUS_LINE_TIME) + " ");
        }

        [Fact]
        public void DepthUntilUnsubscribeDOMClosesTheStream()
        {
            Advise();
            m_feed.SubscribeDOM(this, new SDOMRequest { TransactionId = 9, SymbolName = "ENI", Description = Eni, ExchangeName = "MTA" });
            Assert.Equal("dom 9 5 rows, bids below asks", Wait("dom 9", 2));
            Assert.Equal(1, DepthSessions());
            m_feed.UnsubscribeDOM(9);
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DepthSessions() > 0 && DateTime.UtcNow < end)
                Thread.Sleep(100);
            Assert.Equal(0, DepthSessions());
        }

        [Fact]
        public void AddSymbolsDialogSearchesAndHandsTheChosenOnes()
        {
            Thread ui;
            m_feed.AdviseConnectionsStatus(0, this);
            Form dlg = OpenDialog(() => m_feed.DoAddingSymbols(3, this), out ui);
            Assert.IsType<BridaRoAddSymbols>(dlg);
            dlg.Invoke((MethodInvoker)(() => { Find(dlg, "textBox_Pattern").Text = "EN"; ((Button)Find(dlg, "button_Search")).PerformClick(); }));
            var list = (ListView)Find(dlg, "listView_Symbols");
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while ((int)dlg.Invoke((Func<int>)(() => list.Items.Count)) == 0 && DateTime.UtcNow < end)
                Thread.Sleep(100);
            dlg.Invoke((MethodInvoker)(() =>
            {
                foreach (ListViewItem item in list.Items)
                    item.Selected = true;
                ((Button)Find(dlg, "button_Add")).PerformClick();
                dlg.Close();
            }));
            Assert.True(ui.Join(10000));
            Assert.Equal("add 3 ENI ENI " + Eni + ";ENI ORDINARIA MTA Stocks", Wait("add"));
        }

        [Fact]
        public void PropertiesDialogWritesTheSharedSettings()
        {
            Thread ui;
            Form dlg = OpenDialog(() => m_feed.ShowProperties(0), out ui);
            dlg.Invoke((MethodInvoker)(() => { Find(dlg, "textBox_httpPort").Text = "abc"; ((Button)Find(dlg, "button_Apply")).PerformClick(); }));
            Assert.False(ui.Join(500));   // a port that is no number keeps the dialog open and saves nothing
            Assert.Contains("HttpPort=" + m_server.HttpPort, File.ReadAllLines(Utils.SettingsFile));
            dlg.Invoke((MethodInvoker)(() => { Find(dlg, "textBox_httpPort").Text = "18444"; ((Button)Find(dlg, "button_Apply")).PerformClick(); }));
            Assert.True(ui.Join(10000));
            string[] values;
            Assert.True(Utils.ReadSettings(new[] { Utils.PropName_TCPPort, Utils.PropName_HttpPort }, out values));
            Assert.Equal(new[] { m_server.TcpPort.ToString(), "18444" }, values);
        }

        [Fact]
        public void CapabilitiesFollowTheProvidedFrames()
        {
            object answer;
            m_feed.GetResolutions((int)RequestMode.eRM_RealTime, 0, 0, "", "", 0, 0, "", out answer);
            Assert.Equal(new uint[] { (uint)Resolution.eR_TICK }, answer);
            m_feed.GetResolutions((int)RequestMode.eRM_History, 0, 0, "", "", 0, 0, "", out answer);
            Assert.Equal(new[] { Resolution.eR_SECOND, Resolution.eR_MINUTE, Resolution.Custom_Day, Resolution.eR_DAY }.Select(r => (uint)r), answer);
            m_feed.GetResolutionSizes(0, 0, 0, "", "", 0, (int)Resolution.eR_MINUTE, 0, "", out answer);
            Assert.Equal(new uint[] { 1, 3, 5, 15, 30 }, answer);
            int[] minutes = new[] { 1, 2, 4, 5 }.Select(size => { int p; m_feed.IsProvide(0, 0, 0, size, (int)Resolution.eR_MINUTE, 0, out p); return p; }).ToArray();
            Assert.Equal(new[] { 1, 0, 0, 1 }, minutes);
            int day2, rtMinute;
            m_feed.IsProvide(0, 0, 0, 2, (int)Resolution.eR_DAY, 0, out day2);
            m_feed.IsProvide((int)RequestMode.eRM_RealTime, 0, 0, 1, (int)Resolution.eR_MINUTE, 0, out rtMinute);
            Assert.Equal(new[] { 0, 0 }, new[] { day2, rtMinute });
            m_feed.GetFields(0, 0, 0, "", "", 0, 1, 0, 0, "", out answer);
            Assert.Equal(new uint[] { (uint)Field.eF_ASK, (uint)Field.eF_BID, (uint)Field.eF_TRADE }, answer);
            Assert.Equal(new[] { "BridaRo", "WB", "BridaRo connection 2" }, new[] { m_feed.Name, m_feed.ShortName, m_feed.get_ConnectionName(2) });
        }

        static T[] Unpack<T>(byte[] data) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            Assert.Equal(0, data.Length % size);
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

        #region the host's listeners
        void ItsSupplierListener.Status(int id, int message, int date, int time, int progress) { Add("status " + id + " " + message + " " + progress); }
        void ItsSupplierListener.DataChanged(int id, byte[] data) { lock (m_events) m_data[id] = data; Add("data " + id); }
        void ItsSupplierListener.Update(int id) { Add("update " + id); }
        void ItsSupplierListener.Complete(int id) { Add("complete " + id); }
        void ItsSupplierListener.StatusLine(int id, byte[] data, int flags) { Add("statusline " + id + " " + flags + " " + Convert.ToBase64String(data)); }
        void ItsConnectionsListener.Status(int date, int time, int connection, int status)
        {
            if (status == (int)ConnectionStatus.eCS_OFFLINE)
                BridaRoFixture.NoServicePointCap();
            Add("connection " + (ConnectionStatus)status);
        }
        void ItsDOMListener.UpdateDOM(int id, SDOMRow[] rows)
        {
            bool ordered = rows.All(r => r.Bid > 0 && r.Bid < r.Ask && r.AskSize > 0) && rows.Skip(1).All(r => r.Ask > rows[0].Ask);
            Add("dom " + id + " " + rows.Length + " rows, " + (ordered ? "bids below asks" : "out of order"));
        }
        void IqmAddingSymbol.AddSymbol(int Datafeed, string SymbolName, string Root, string Description, string Exchange, string SymbolType)
        {
            Add(string.Join(" ", "add", Datafeed, SymbolName, Root, Description, Exchange, SymbolType));
        }
        #endregion
    }
}
