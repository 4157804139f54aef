using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BridaRoServer;
using IxteTo.Broker;
using IxteTo.Common;
using IxteTo.DataFeeds;
using SolneRex;
using Xunit;

namespace BackEnd.Tests.SolneRex
{
    // 017's BridaRoCoreImpl driven the way its service drives it, against the server stand-in on free loopback ports.
    public sealed class SolneRexTests : IDisposable
    {
        const string Eni = "MTA.IT0000000ENI.ENI", Fib = "IDEM.FTSEMIB.FIB6";
        Server m_server = new Server(0, 0, new Market());
        readonly BridaRoCoreImpl m_impl;
        readonly List<string> m_events = new List<string>();

        public SolneRexTests()
        {
            m_server.Start();
            m_impl = BridaRoCoreImpl.Construct();
            m_impl.AdviseInfoChannel((code, to, msg) => Add("msg " + Code(code) + " " + to + " " + msg));
            m_impl.AdviseOrderStates((acct, hash, id, q, qf, action, pl, ps, pf, state) =>
                Add(string.Format("order {0} {1} {2} {3}/{4} {5} {6}", acct, hash, id, qf, q, action, (EOrderState)state)));
            m_impl.AdviseBalanceUpadates((acct, balance) => Add("balance " + acct + " " + balance));
            m_impl.AdvisePositionsUpadates((acct, hash, q, avg) => Add("position " + acct + " " + hash + " " + q));
            m_impl.AdviseOpenPLCallback((acct, hash, pl, cur) => Add("pl " + acct + " " + hash + " " + cur));
            m_impl.AdviseRT((hash, price, vol, field) => Add("rt " + hash + " " + (Field)field), (hash, o, h, l, last, vol) => Add("sl " + hash));
            m_impl.AdviseDOM((id, levels, last) => Add("dom " + id + " " + levels.Count(v => v.Ask > v.Bid && v.Bid > 0 && v.AskVolume > 0) + " " + (last > 0)));
            Assert.Equal(EConnectionStates.Online, Connect());
        }

        public void Dispose()
        {
            BridaRoCoreImpl.Destroy();
            m_server.Stop();
        }

        // Info and NewsOK share the host's value
        static string Code(EMessageCodes code)
        {
            return code == EMessageCodes.Info ? "Info|NewsOK" : code.ToString();
        }

        void Add(string e)
        {
            lock (m_events) { m_events.Add(e); Monitor.PulseAll(m_events); }
        }

        // the n-th event that starts with the text, waiting for it at most some seconds
        string Wait(string start, int n = 1, int seconds = 10)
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
                        throw new TimeoutException("no event " + start + " #" + n + " in: " + string.Join("; ", m_events));
                    Monitor.Wait(m_events, end - DateTime.UtcNow);
                }
            }
        }

        EConnectionStates Connect(int tcp = -1, int http = -1)
        {
            return m_impl.Connect("127.0.0.1", tcp < 0 ? m_server.TcpPort : tcp, "127.0.0.1", http < 0 ? m_server.HttpPort : http);
        }

        static int DeadPort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ConnectReportsWhichChannelAnswers()
        {
            Assert.Equal(EConnectionStates.HostOnline, Connect(http: DeadPort()));
            Assert.Equal(EConnectionStates.NewsOnline, Connect(tcp: DeadPort()));
            Assert.Equal(EConnectionStates.ConnectionFailure, Connect(DeadPort(), DeadPort()));
            Assert.Equal(EConnectionStates.Online, Connect());
            m_impl.Disconnect();
        }

        [Fact]
        public void ConnectionLossAndRestoreAreReported()
        {
            m_impl.SubscribeBalanceUpdates("ACC1");
            Assert.Equal("balance ACC1 100000", Wait("balance"));
            int tcp = m_server.TcpPort, http = m_server.HttpPort;
            m_server.Stop();
            Assert.Equal("msg NewsStop AllAppSessions CL", Wait("msg"));
            m_server = new Server(tcp, http, new Market());
            m_server.Start();
            Assert.Equal("msg Info|NewsOK AllAppSessions CR", Wait("msg", 2, 20));
            Assert.Equal("balance ACC1 100000", Wait("balance", 2));   // the subscription is sent again
        }

        [Fact]
        public void ALineSplitAcrossReadsComesWhole()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            Type type = typeof(BridaRoCoreImpl).Assembly.GetType("SolneRex.TcpSocketConnection");
            var tcp = (IDisposable)Activator.CreateInstance(type, "127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port,
                new OnData(d => Add("data " + d)), new OnConnectionLoss(() => { }));
            type.GetMethod("Send").Invoke(tcp, new object[] { "function=subscribe_portfolio_balance|item=ACC1" });
            using (var server = listener.AcceptSocket())
            {
                byte[] line = System.Text.Encoding.UTF8.GetBytes("ACC1|100|\u20ac|0\r\n");
                server.Send(line, 10, System.Net.Sockets.SocketFlags.None);   // up to the euro sign's first byte
                Thread.Sleep(300);
                server.Send(line, 10, line.Length - 10, System.Net.Sockets.SocketFlags.None);
                Assert.Equal("data ACC1|100|\u20ac|0\r\n", Wait("data"));
            }
            tcp.Dispose();
            listener.Stop();
        }

        [Fact]
        public void HistoryBarsAndTicksForEachFrequency()
        {
            var got = new Dictionary<int, List<BarData>>();
            List<TickData> ticks = null;
            m_impl.AdviseOnHistoryBar((id, bars) => got[id] = bars);
            m_impl.AdviseOnHistoryTick((id, data) => ticks = data);
            DateTime now = DateTime.UtcNow;
            m_impl.RequestHistory("ENI", "MTA", Eni, 1, Resolution.eR_TICK, 1, now.Date.AddHours(-1), now, "");
            Assert.NotEmpty(ticks);
            Assert.All(ticks, t => Assert.True(t.Price > 0 && t.Volume > 0 && t.Time <= now));
            var asks = new[] { Tuple.Create(Resolution.eR_MINUTE, 1), Tuple.Create(Resolution.eR_MINUTE, 3), Tuple.Create(Resolution.eR_MINUTE, 5),
                Tuple.Create(Resolution.eR_MINUTE, 15), Tuple.Create(Resolution.eR_MINUTE, 30), Tuple.Create(Resolution.eR_HOUR, 1), Tuple.Create(Resolution.eR_DAY, 1) };
            for (int i = 0; i < asks.Length; i++)
            {
                m_impl.RequestHistory("ENI", "MTA", Eni, 10 + i, asks[i].Item1, asks[i].Item2, now.AddDays(-2), now, "");
                Assert.True(got[10 + i].Count > 0, asks[i].ToString());
                // open, high and low in their own slots
                Assert.All(got[10 + i], b => Assert.True(b.Low <= b.Open && b.Open <= b.High && b.Low <= b.Price && b.Price <= b.High));
            }
        }

        [Fact]
        public void HistoryTimesAreUtcInSummerAndWinter()
        {
            var got = new List<BarData>();
            m_impl.AdviseOnHistoryBar((id, bars) => got = bars);
            m_impl.RequestHistory("ENI", "MTA", Eni, 1, Resolution.eR_HOUR, 1, DateTime.UtcNow.AddDays(-120), DateTime.UtcNow, "");
            Instrument eni = m_server.Market.Find(Eni);
            TimeZoneInfo cet = TimeZoneInfo.FindSystemTimeZoneById("Europe/Budapest");
            var sample = got.Where(b => b.Time.Hour == 10).Select(b => Tuple.Create(b, TimeZoneInfo.ConvertTimeFromUtc(b.Time, cet))).ToList();
            Assert.Contains(sample, b => cet.IsDaylightSavingTime(b.Item2));
            Assert.Contains(sample, b => !cet.IsDaylightSavingTime(b.Item2));
            Assert.All(sample, b => Assert.Equal(Market.PriceAt(eni, b.Item2), b.Item1.Open, 6));
        }

        [Fact]
        public void SearchSymbolByHashAndAccounts()
        {
            SymbolData[] found = null;
            m_impl.AdviseOnSearch((pattern, data) => found = data);
            m_impl.SearchSymbols("fib");
            SymbolData fib = Assert.Single(found);
            Assert.Equal(new[] { "FIB6", Fib + ";FTSE MIB FUT DIC6", "IDEM", "Futures" }, new[] { fib.Name, fib.Desc, fib.Exch, fib.Type });
            m_impl.AddTicker(Eni, "ENI");
            Assert.Equal("Stocks", m_impl.SymbolByHash(Eni).Type);
            m_impl.AddTicker(Fib, "FIB6");   // the server spells futures with a trailing F
            Assert.Equal("FIB6", m_impl.SymbolByHash(Fib).Name);
            Assert.Equal("", m_impl.SymbolByHash("MTA.IT0000000XXX.XXX").Name);
            Assert.Equal(new[] { "ACC1", "ACC2" }, m_impl.GetAccountNames());
        }

        [Fact]
        public void MarketLimitAndCancelOrders()
        {
            m_impl.SubscribeOrderStates("ACC1");
            int market = m_impl.PlaceOrder(Eni, "ACC1", true, 10, 0, 0);
            Assert.Equal("msg Info|NewsOK GUIOnly BridaRo. Order have been accepted. Returned id = " + market, Wait("msg"));
            Wait("order ACC1 " + Eni + " " + market + " 10/10 1 Filled");
            int limit = m_impl.PlaceOrder(Eni, "ACC1", false, 5, 1000, 0);
            Wait("order ACC1 " + Eni + " " + limit + " 0/5 2 Active");
            Assert.True(m_impl.CancelOrder(limit));
            Assert.Equal("msg Info|NewsOK GUIOnly BridaRo. Order " + limit + " have been cancelled.", Wait("msg", 3));
            Wait("order ACC1 " + Eni + " " + limit + " 0/5 2 Cancelled");
        }

        [Fact]
        public void OrderErrorsComeBackFromTheServer()
        {
            m_impl.SubscribeOrderStates("ACC1");
            Assert.True(m_impl.PlaceOrder("MTA.IT0000000XXX.XXX", "ACC1", true, 1, 0, 0) < 0);
            Assert.Equal("msg BrokerFailure GUIOnly BridaRo. Place order error. From BridaRo: unknown item MTA.IT0000000XXX.XXX", Wait("msg"));
            int market = m_impl.PlaceOrder(Eni, "ACC1", true, 1, 0, 0);
            Wait("order ACC1 " + Eni + " " + market + " 1/1 1 Filled");
            Assert.False(m_impl.CancelOrder(market));
            Assert.Equal("msg BrokerFailure GUIOnly BridaRo. Cancel " + market + " order error. From BridaRo: order " + market + " is ESEGUITO", Wait("msg", 3));
        }

        [Fact]
        public void StopOrdersWaitForThePriceThenGoToMarket()
        {
            m_impl.SubscribeOrderStates("ACC1");
            m_impl.AddTicker(Eni, "ENI");
            int stopLimit = m_impl.PlaceOrder(Eni, "ACC1", true, 3, 20, 19);   // far above the price: held
            Wait("order ACC1 " + Eni + " " + stopLimit + " 0/3 1 Active");
            Assert.True(m_impl.CancelOrder(stopLimit));
            Wait("order ACC1 " + Eni + " " + stopLimit + " 0/3 1 Cancelled");
            int stop = m_impl.PlaceOrder(Eni, "ACC1", true, 2, 0, 1);         // crossed by the first ask
            Assert.True(stop > 1000000000 && stop != stopLimit);
            Wait("msg Info|NewsOK GUIOnly Stop price for order " + stop + " have been triggered");
            string sent = Wait("msg Info|NewsOK GUIOnly Synthetic Order ID = " + stop);
            Wait("order ACC1 " + Eni + " " + sent.Split(' ').Last() + " 2/2 1 Filled");
        }

        [Fact]
        public void QuotesTradesAndDepth()
        {
            m_impl.SubscribeRealTime("ENI", "MTA", Eni);
            m_impl.SubscribeDOM(7, Eni);
            Wait("rt " + Eni + " eF_ASK");
            Wait("rt " + Eni + " eF_BID");
            Wait("rt " + Eni + " eF_TRADE");
            Wait("sl " + Eni);
            Assert.Equal("dom 7 5 True", Wait("dom 7"));
            m_impl.UnsubscribeRealTime("ENI", "MTA", Eni);
            m_impl.UnsubscribeDOM(7);
        }

        [Fact]
        public void BalancePositionsAndOpenPL()
        {
            m_impl.SubscribeBalanceUpdates("ACC1");
            m_impl.SubscribePositionUpdates("ACC1");
            Wait("balance ACC1 100000");
            m_impl.PlaceOrder(Eni, "ACC1", true, 10, 0, 0);
            Wait("position ACC1 " + Eni + " 10");
            Wait("pl ACC1 " + Eni + " EUR");
            m_impl.PlaceOrder(Eni, "ACC1", false, 10, 0, 0);
            Wait("position ACC1 " + Eni + " 0");
            Assert.Equal("balance ACC1 " + (Market.OpeningBalance + m_server.Market.Realized["ACC1"]), Wait("balance", 3));
        }
    }
}
