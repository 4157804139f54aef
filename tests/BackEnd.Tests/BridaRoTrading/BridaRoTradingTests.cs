using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterfaceInterop;
using BridaRoServer;
using Host;
using IxteTo;
using IxteTo.Broker;
using IxteTo.Common;
using SolneRex;
using Xunit;

namespace BackEnd.Tests.BridaRoTrading
{
    // 018's BridaRoPluginImpl in the host stand-in (Host.exe bridarotrading) on a UI thread of its own, through 018's
    // server host and 020's service (net.tcp on the loopback) to 017 and the BridaRo server stand-in, all on free
    // loopback ports and in a settings folder of its own.
    public sealed class BridaRoTradingTests : IDisposable
    {
        const string Eni = "MTA.IT0000000ENI.ENI";
        Server m_server = new Server(0, 0, new Market());
        readonly string m_config = Path.Combine(Path.GetTempPath(), "bridarotrading-tests-" + Guid.NewGuid().ToString("N"));
        readonly string m_old_config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly Action<string> m_saved_output = PluginHost.Output;
        readonly BridaRoTradingHost m_host = new BridaRoTradingHost();
        readonly List<string> m_lines = new List<string>();
        readonly int m_service_port = FreePort();
        Form m_ui;

        public BridaRoTradingTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_config);
            FreshCore();
            m_server.Start();
            PluginHost.Output = s => { lock (m_lines) { m_lines.Add(s); Monitor.PulseAll(m_lines); } };
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                m_ui = new Form { ShowInTaskbar = false };
                m_ui.Load += (s, e) => { m_host.Start(); ready.Set(); };
                Application.Run(m_ui);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(ready.WaitOne(10000));
            Settings(m_server.TcpPort, m_server.HttpPort);
        }

        public void Dispose()
        {
            m_ui.Invoke((MethodInvoker)delegate { m_host.Stop(); m_ui.Close(); });
            FreshCore();
            m_server.Stop();
            PluginHost.Output = m_saved_output;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_old_config);
            try { Directory.Delete(m_config, true); } catch (Exception) { }
        }

        // 020's sessions construct 017's core, one per process, and never destroy it: each test starts from a fresh one
        static void FreshCore()
        {
            FieldInfo counter = typeof(BridaRoCoreImpl).GetField("m_counter", BindingFlags.NonPublic | BindingFlags.Static);
            BridaRoCoreImpl.Construct();
            while ((int)counter.GetValue(null) > 0)
                BridaRoCoreImpl.Destroy();
        }

        static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Settings(int tcp, int http)
        {
            Run("settings " + tcp + " " + http + " " + m_service_port);
        }

        void Run(string line)
        {
            var words = line.Split(' ');
            m_ui.Invoke((MethodInvoker)delegate { Assert.True(m_host.Command(words[0], words.Skip(1).ToArray())); });
        }

        string[] Lines(string start)
        {
            lock (m_lines) return m_lines.Where(l => l.StartsWith(start, StringComparison.Ordinal)).ToArray();
        }

        string[] States()
        {
            return Lines("connection ").Where(l => !l.StartsWith("connection params")).ToArray();
        }

        void Clear()
        {
            lock (m_lines) m_lines.Clear();
        }

        // the n-th printed line (since the last Clear) that starts with the text, waiting for it at most some seconds
        string Wait(string start, int n = 1, int seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            lock (m_lines)
            {
                while (true)
                {
                    var found = m_lines.Where(e => e.StartsWith(start, StringComparison.Ordinal)).Skip(n - 1).FirstOrDefault();
                    if (found != null)
                        return found;
                    if (DateTime.UtcNow >= end)
                        throw new TimeoutException("no line " + start + " #" + n + " in: " + string.Join(" / ", m_lines.Take(60)));
                    Monitor.Wait(m_lines, end - DateTime.UtcNow);
                }
            }
        }

        // the state line of an order that ends so
        string WaitOrder(int id, string state, int seconds = 15)
        {
            for (int n = 1; ; n++)
            {
                string line = Wait("order " + id + " ", n, seconds);
                if (line.Contains(" " + state + " "))
                    return line;
            }
        }

        void Connect()
        {
            Run("init");
            Run("connect");
            Assert.Equal("connected: True", Wait("connected"));
        }

        int Place(string order)
        {
            Run("place " + order);
            return int.Parse(Lines("placed ").Last().Split(' ', ':')[1]);
        }

        [Fact]
        public void PropertiesWindowSavesTheSettingsCancelsAndSetsDefaults()
        {
            int http = FreePort();
            Run("dialog ok 127.0.0.1 " + m_server.TcpPort + " 127.0.0.1 " + http);
            Run("properties");
            Assert.Equal("properties changed: True", Wait("properties"));
            Assert.Equal("connection params: tcp 127.0.0.1:" + m_server.TcpPort + " http 127.0.0.1:" + http, Wait("connection params"));
            Assert.Contains("HttpPort=" + http, File.ReadAllLines(Utils.SettingsFile));

            Run("dialog cancel");
            Run("properties");
            Assert.Equal("properties failed: COMException 0x1 ''", Wait("properties", 2));

            Settings(m_server.TcpPort, m_server.HttpPort);
            Run("defaults");
            Assert.Equal("connection params: tcp 127.0.0.1:" + m_server.TcpPort + " http 127.0.0.1:" + m_server.HttpPort, Wait("connection params", 2));
        }

        [Fact]
        public void DefaultsTakeTheFixedPortForABadSavedOne()
        {
            Utils.SaveSettings(new[] { Utils.PropName_TCPPort }, new[] { "70000" });
            Run("defaults");
            Assert.Equal("connection params: tcp 127.0.0.1:5333 http 127.0.0.1:" + m_server.HttpPort, Wait("connection params"));
        }

        [Fact]
        public void ConnectFailsOnDeadPortsThenConnectsAndDisconnects()
        {
            Settings(FreePort(), FreePort());
            Run("init");
            Run("connect");
            Assert.Equal("connected: False", Wait("connected"));
            Assert.Equal(new[] { "connection OPENING", "connection CLOSED" }, States());
            Assert.Equal("message error unexpected: Connection failed!", Wait("message", 2));

            Clear();
            Settings(m_server.TcpPort, m_server.HttpPort);
            Run("defaults");
            Run("connect");
            Assert.Equal("connected: True", Wait("connected"));
            // a second connect disconnects first
            Assert.Equal(new[] { "connection CLOSED", "connection OPENING", "connection OPEN" }, States());
            Assert.Equal("message info no-error: Connection established...", Wait("message", 3));

            Clear();
            Run("disconnect");
            Assert.Equal(new[] { "message info no-error: Disconnect", "connection CLOSED", "connected: False" }, Lines(""));
            Run("uninit");
            Wait("uninitialized");
        }

        [Fact]
        public void ConnectionLossAndRestoreReachTheHost()
        {
            Connect();
            Run("balance");
            Wait("account ACC1 cash balance");
            int tcp = m_server.TcpPort, http = m_server.HttpPort;
            Clear();
            m_server.Stop();
            Assert.Equal("message warning network-not-connected: Connection lost!", Wait("message"));
            Assert.Equal("connection OPENING", Wait("connection "));
            m_server = new Server(tcp, http, new Market());
            m_server.Start();
            Assert.Equal("message info no-error: Connection restored!", Wait("message", 2, 30));
            Assert.Equal("connection OPEN", Wait("connection ", 2));
        }

        [Fact]
        public void SymbolMappingBothWays()
        {
            Connect();
            Run("map " + Eni);
            Assert.Equal("broker symbol name for ENI: '" + Eni + "'", Wait("broker symbol name"));
            Run("symbol " + Eni);
            Assert.Equal("symbol 'ENI': root=ENI desc='" + Eni + ";ENI ORDINARIA' exchange=MTA category=MTPA_MCSYMBOL_STOCKS bpv=1 minmove=1 pricescale=0.01 unsupported=31",
                Wait("symbol "));
        }

        [Fact]
        public void RealTimeQuotesWithBidBelowAskUntilUnsubscribed()
        {
            Connect();
            Run("map " + Eni);
            Run("subscribe " + Eni);
            Wait("quote " + Eni + " last");
            // each quote of the server gives its ask, then its bid, two ticks (0.002) below
            Wait("quote " + Eni + " ask", 6);
            string[] quotes = Lines("quote ");
            var pairs = Enumerable.Range(0, quotes.Length - 1).Where(i => quotes[i].Contains(" ask ") && quotes[i + 1].Contains(" bid "))
                .Select(i => Price(quotes[i]) - Price(quotes[i + 1])).ToList();
            Assert.True(pairs.Count >= 2, string.Join(" / ", quotes));
            Assert.All(pairs, d => Assert.Equal(0.004, d, 6));
            Run("unsubscribe " + Eni);
            Thread.Sleep(500);
            Clear();
            Thread.Sleep(1000);
            Assert.Empty(Lines("quote "));
        }

        static double Price(string quote)
        {
            return double.Parse(quote.Split(' ').Last(), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void PlaceMarketLimitStopStopLimitAndARejectedOrder()
        {
            Connect();
            Run("orders");
            int market = Place(Eni + " buy market 10");
            Assert.Contains(Eni + " ACC1: buy market 10 limit=0 stop=0 FILLED filled=10", WaitOrder(market, "FILLED"));
            int limit = Place(Eni + " sell limit 5 100");
            Assert.Contains("sell limit 5 limit=100 stop=0 WORKING", WaitOrder(limit, "WORKING"));
            int stop = Place(Eni + " buy stop 3 100");
            Assert.Contains("buy stop 3 limit=-1 stop=100 WORKING", WaitOrder(stop, "WORKING"));
            int stopLimit = Place(Eni + " sell stoplimit 2 1 0.5");
            Assert.Contains("sell stoplimit 2 limit=1 stop=0.5 WORKING", WaitOrder(stopLimit, "WORKING"));

            int rejected = Place("MTA.XX.XX buy market 1");
            Assert.True(rejected < 0);
            Assert.Contains("MTA.XX.XX ACC1: buy market 1 limit=0 stop=0 REJECTED filled=0", WaitOrder(rejected, "REJECTED"));
            Assert.Contains(Lines("message error "), l => l.EndsWith("unknown item MTA.XX.XX"));
        }

        [Fact]
        public void AMarketIfTouchedOrderIsRejectedNotSentAtMarket()
        {
            Connect();
            Run("orders");
            int id = 0;
            var mit = new MTPA_SOrder3 { Action = MTPA_OrdrActn.MTPA_BUY, Category = MTPA_OrdrCtgry.MTPA_ORDER_MIT, Type = MTPA_OrdrType.MTPA_ORDER_TYPE_OPEN,
                TIFType = MTPA_OrdrTimeInForce.MTPA_DAY, Quantity = 4, LimitPrice = 1 };
            m_ui.Invoke((MethodInvoker)delegate { id = m_host.Plugin.PlaceOrder(0, Eni, "ACC1", null, mit); });
            Assert.True(id < 0);
            WaitOrder(id, "REJECTED");
        }

        [Fact]
        public void CancelAnOrderOnceTheBookReportedIt()
        {
            Connect();
            Run("orders");
            int id = Place(Eni + " sell limit 5 100");
            WaitOrder(id, "WORKING");
            Run("cancel " + id);
            Assert.Contains("sell limit 5 limit=100 stop=0 CANCELLED filled=0 avg=0 broker=" + id, WaitOrder(id, "CANCELLED"));
        }

        [Fact]
        public void ModifyCancelsAndPlacesAgainUnderTheOldId()
        {
            Connect();
            Run("orders");
            int id = Place(Eni + " sell limit 5 100");
            WaitOrder(id, "WORKING");
            Run("modify " + id + " 7 101");
            Wait("modify " + id + " sent: sell limit 7 limit=101");
            // the new order answers under the old id: cancelling the old id cancels the new one
            Run("cancel " + id);
            string cancelled = WaitOrder(id, "CANCELLED");
            Assert.Contains("sell limit 7 limit=101 stop=0 CANCELLED", cancelled);
            Assert.NotEqual("broker=" + id, cancelled.Split(' ').Last());
            Assert.Single(Lines("order " + id + " "), l => l.Contains(" CANCELLED "));   // not the first one's
            Assert.Empty(Lines("order " + cancelled.Split('=').Last() + " "));   // no state of the new order under its own id
        }

        [Fact]
        public void ModifyAndCancelAnswerAtOnceWhileQuotesOfTwoInstrumentsFlow()
        {
            Connect();
            Run("orders");
            int id = Place(Eni + " sell limit 5 100");
            Run("subscribe " + Eni);
            Run("subscribe MTA.IT0000000UCG.UCG");
            Thread.Sleep(8000);   // ask, bid, last and status line of both, every 200 ms
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Run("modify " + id + " 7 101");
            Run("cancel " + id);
            Assert.Contains("sell limit 7 limit=101 stop=0 CANCELLED", WaitOrder(id, "CANCELLED", 60));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2), "modify and cancel took " + watch.Elapsed);
        }

        [Fact]
        public void BalancePositionsAndOpenProfitUpdates()
        {
            Connect();   // a session that took quotes and ended: its quote handler stays with the core
            Run("subscribe " + Eni);
            Run("disconnect");
            Run("uninit");
            Clear();
            Connect();
            Run("balance");
            Assert.Equal("account ACC1 cash balance = 100000", Wait("account ACC1 cash"));
            Assert.Equal("account ACC1 Currency = EUR", Wait("account ACC1 Currency"));
            Run("positions");
            Place(Eni + " buy market 10");
            Assert.Equal("position " + Eni + " ACC1 qty = 10", Wait("position " + Eni + " ACC1 qty"));
            double avg;
            lock (m_server.Market) avg = m_server.Market.Positions["ACC1|" + Eni].AvgPrice;   // the price the server filled at
            Assert.Equal(string.Format(CultureInfo.InvariantCulture, "position {0} ACC1 avgprice = {1}", Eni, avg), Wait("position " + Eni + " ACC1 avgprice"));
            Assert.EndsWith(" EUR", Wait("position " + Eni + " ACC1 openpl"));
        }

        [Fact]
        public void AccountsNamesAndTheTraderAccount()
        {
            Connect();
            Run("accounts");
            Assert.Equal("accounts: ACC1,ACC2; names: ACC1,ACC2; trader account: ACC1", Wait("accounts"));
        }

        [Fact]
        public void ServiceOrderStatesAndMessageCodesCastToTheHostValues()
        {
            Assert.Equal(new[] { MTPA_OrdrsStatus.MTPA_ORS_INITIAL, MTPA_OrdrsStatus.MTPA_OS_PENDING, MTPA_OrdrsStatus.MTPA_ORS_PARTIALLY_FILLED,
                    MTPA_OrdrsStatus.MTPA_WAS_FILLED, MTPA_OrdrsStatus.MTPA_OS_PENDING, MTPA_OrdrsStatus.MTPA_WAS_CANCELLED, MTPA_OrdrsStatus.MTPA_WAS_REJECTED }.Select(s => (int)s),
                new[] { EOrderState.Unknown, EOrderState.Active, EOrderState.PartlyFilled, EOrderState.Filled, EOrderState.WaitingCancel,
                    EOrderState.Cancelled, EOrderState.BrokerDenied }.Select(s => (int)s));
            Assert.Equal(new[] { MTPA_MessageType.MTPA_MESSAGE_TYPE_INFORMATION, MTPA_MessageType.MTPA_MESSAGE_TYPE_ERROR, MTPA_MessageType.MTPA_MESSAGE_TYPE_WARNING,
                    MTPA_MessageType.MTPA_MESSAGE_TYPE_INFORMATION }.Select(t => (int)t),
                new[] { EMessageCodes.Info, EMessageCodes.BrokerFailure, EMessageCodes.NewsStop, EMessageCodes.NewsOK }.Select(c => (int)c));
        }
    }
}
