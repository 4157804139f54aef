using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using belrato;
using Xunit;

namespace BackEnd.Tests.Belrato
{
    // BELRATOClass driven the way the host drives it, against the ddfplus stand-in; its events recorded as lines.
    sealed class Feed : IDisposable
    {
        public readonly BELRATOClass Api = new BELRATOClass();
        readonly List<string> events = new List<string>();
        readonly Dictionary<string, uint> volumes = new Dictionary<string, uint>();

        public Feed(bool connect = true)
        {
            Api.OnConnectionReady += () => Add("ready");
            Api.OnConnectionError += () => Add("error");
            Api.OnConnectionLost += () => Add("lost");
            Api.OnDisconnected += () => Add("disconnected");
            Api.OnError += s => Add("OnError " + s);
            Api.OnPriceChanged += d => { foreach (BCRTData q in d) Add("price " + q.m_Symbol + (q.m_Bid < q.m_Ask && q.m_TotalVol > 0 && Follows(q) ? "" : " bad")); };
            Api.OnTicksReceived += (id, s, t, p, v) => Add(string.Format("ticks {0} {1} {2:s} {3}", id, s, t[0], t.Length > 50 && t.Zip(t.Skip(1), (a, b) => a <= b).All(x => x)));
            Api.OnMinutesReceived += (id, s, t, o, h, l, c, v) => Add(string.Format("minutes {0} {1} {2} {3:s} {4:s}", id, s, t.Length, t[0], t[t.Length - 1]));
            Api.OnDaysReceived += (id, s, t, o, h, l, c, v, oi) => Add(string.Format("days {0} {1} {2} {3:s} {4:s} {5}", id, s, t.Length, t[0], t[t.Length - 1], oi.All(x => x > 0)));
            Api.OnHistoryRequestCompleted += (id, s) => Add("completed " + id + " " + s);
            Api.OnHistoryRequestCanceled += (id, s) => Add("canceled " + id + " " + s);
            Api.OnSymbolList += (s, e, l) => Add("list " + s + "|" + e + "|" + string.Join(",", l.Select(c => c.m_Symbol + "@" + c.m_ExchangeCode)));
            if (connect)
                Assert.Equal(1, Api.Connect("", 0, "joe", "secret"));
        }

        // each quote's day volume is the last one's plus its trade: no quote of the symbol was lost between them
        bool Follows(BCRTData q)
        {
            uint v;
            bool follows = !volumes.TryGetValue(q.m_Symbol, out v) || v + q.m_LastVol == q.m_TotalVol;
            volumes[q.m_Symbol] = q.m_TotalVol;
            return follows;
        }

        void Add(string e)
        {
            lock (events) { events.Add(e); Monitor.PulseAll(events); }
        }

        public bool Wait(string e, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            lock (events)
                while (!events.Contains(e))
                    if (end < DateTime.Now || !Monitor.Wait(events, end - DateTime.Now))
                        return events.Contains(e);
            return true;
        }

        public string[] Events(string prefix)
        {
            lock (events)
                return events.Where(e => e.StartsWith(prefix)).ToArray();
        }

        public void Clear()
        {
            lock (events) events.Clear();
        }

        public void Subscribe(params string[] symbols)
        {
            foreach (string s in symbols)
                Api.Subscribe(s);
            Api.SendRTRequests();
        }

        // whether StartDisconnect returned 1 within 5 s
        public bool Disconnect()
        {
            bool done = false;
            for (int i = 0; i < 100 && !(done = Api.StartDisconnect() == 1); i++)
                Thread.Sleep(50);
            Api.Disconnect();
            return done;
        }

        public void Dispose()
        {
            Api.Disconnect();
        }
    }

    public class BelratoTests
    {
        static readonly DateTime Monday = new DateTime(2026, 12, 14);

        [Fact]
        public void ConnectAndDisconnect()
        {
            using (var f = new Feed())
            {
                f.Subscribe("ESZ26");
                Assert.True(f.Wait("ready"));
                f.Disconnect();
                Assert.True(f.Wait("disconnected"));
            }
        }

        [Fact]
        public void LoginRefusedAndConnectionDropped()
        {
            using (var f = new Feed(false))
            {
                f.Api.Connect("quotes.example.com", 7500, "joe", "secret");
                f.Subscribe("ESZ26");
                Assert.True(f.Wait("error"));
                f.Api.Connect("", 0, "joe", "secret");
                f.Subscribe("CLF27");
                Assert.True(f.Wait("ready"));
                ddfplus.Market.Drop();
                Assert.True(f.Wait("lost"));
            }
        }

        // each status arrives once after a reconnect, not once per earlier Connect
        [Fact]
        public void ReconnectReportsEachStatusOnce()
        {
            using (var f = new Feed())
            {
                f.Subscribe("ESZ26");
                Assert.True(f.Wait("ready"));
                f.Disconnect();
                f.Clear();
                f.Api.Connect("", 0, "joe", "secret");
                f.Subscribe("ESZ26");
                Assert.True(f.Wait("ready"));
                f.Disconnect();
                Assert.True(f.Wait("disconnected"));
                Thread.Sleep(200);
                Assert.Single(f.Events("ready"));
                Assert.Single(f.Events("disconnected"));
            }
        }

        [Fact]
        public void QuotesFollowTheSubscriptions()
        {
            using (var f = new Feed())
            {
                f.Subscribe("ESZ26", "@CL", "bad sym");
                Assert.True(f.Wait("price ESZ26"));
                Assert.True(f.Wait("price CL"));
                Assert.True(f.Wait("OnError invalid symbol 'bad sym'"));
                Assert.Equal(1, f.Api.Unsubscribe("ESZ26"));
                Assert.Equal(0, f.Api.Unsubscribe("ESZ26"));
                f.Api.SendRTRequests();
                Thread.Sleep(300);
                f.Clear();
                Assert.True(f.Wait("price CL"));
                Thread.Sleep(600);
                Assert.Empty(f.Events("price ESZ26"));
                f.Api.OnPriceChanged += d => Thread.Sleep(600); // a slow host: the quotes that arrive meanwhile are kept
                Thread.Sleep(1500);
                Assert.Empty(f.Events("price CL bad"));
                Assert.Empty(f.Events("price  bad")); // no empty record beside the quotes
            }
        }

        [Fact]
        public void HistoryTicksMinutesAndDays()
        {
            using (var f = new Feed())
            {
                f.Api.RequestTicks(1, "ESZ26", Monday.AddHours(9.5), Monday.AddHours(10));
                f.Api.RequestMinutes(2, "@ES", Monday.AddHours(9), Monday.AddHours(10));
                f.Api.RequestDays(3, "CLF27", new DateTime(2026, 12, 1), Monday);
                Assert.True(f.Wait("ticks 1 ESZ26 2026-12-14T09:30:00 True"));
                Assert.True(f.Wait("minutes 2 @ES 61 2026-12-14T09:00:00 2026-12-14T10:00:00"));
                Assert.True(f.Wait("days 3 CLF27 10 2026-12-01T00:00:00 2026-12-14T00:00:00 True"));
                Assert.True(f.Wait("completed 1 ESZ26") && f.Wait("completed 2 @ES") && f.Wait("completed 3 CLF27"));
            }
        }

        // the timeout set reaches the request: a history server that cannot be reached ends the request after it
        [Fact]
        public void HistoryTimeoutEndsAnUnansweredRequest()
        {
            using (var f = new Feed())
            {
                f.Api.SetHistoryServer("history.example.com");
                f.Api.SetHistoryTimeout(1);
                f.Api.RequestMinutes(4, "ESZ26", Monday, Monday.AddDays(1));
                Assert.True(f.Wait("completed 4 ESZ26", 4000));
                Assert.Empty(f.Events("minutes"));
            }
        }

        [Fact]
        public void CancelHistoryRequest()
        {
            using (var f = new Feed())
            {
                f.Api.RequestTicks(5, "ESZ26", new DateTime(2026, 1, 1), Monday);
                f.Api.CancelHistoryRequest(5);
                Assert.True(f.Wait("canceled 5 ESZ26"));
                Thread.Sleep(200);
                Assert.Empty(f.Events("completed"));
            }
        }

        // the instruments service stand-in as the web proxy, for the time of one test
        sealed class Instruments : IDisposable
        {
            readonly IWebProxy old = WebRequest.DefaultWebProxy;
            readonly ddfInstruments.InstrumentsServer server;

            public Instruments()
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                server = new ddfInstruments.InstrumentsServer(port);
                server.Start();
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            }

            public void Dispose()
            {
                WebRequest.DefaultWebProxy = old;
                server.Stop();
            }
        }

        [Fact]
        public void SymbolLookupAndExchangeList()
        {
            using (new Instruments())
            using (var f = new Feed())
            {
                f.Api.RequestSymbolList("ES", "");
                f.Api.RequestSymbolList("*", "NYMEX");
                f.Api.RequestSymbolList("EUR", "");
                Assert.True(f.Wait("list ES||ESZ26@GLOBEX,ESH27@GLOBEX"));
                Assert.True(f.Wait("list |NYMEX|CLF27@NYMEX,NGF27@NYMEX")); // and no empty record for QM, which has no ddf symbol
                Assert.True(f.Wait("list |NYMEX|"));
                Assert.True(f.Wait("list EUR||^EURUSD@FOREX")); // an instrument without an exchange MIC
                // the service's numbers and dates are read the same under a locale with a decimal comma
                var zq = new BCContractData();
                f.Api.OnSymbolList += (s, e, l) => { if (s == "ZQ") zq = l[0]; };
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fr-FR");
                try
                {
                    f.Api.RequestSymbolList("ZQ", "");
                    Assert.True(SpinWait.SpinUntil(() => zq.m_Symbol == "ZQF27", 5000));
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = null;
                }
                Assert.Equal(4166.67, zq.m_PointValue);
                Assert.Equal(25, zq.m_TickIncr);
                Assert.Equal(new DateTime(2027, 1, 29), zq.m_ExpDate);
            }
        }

        // the same lookup twice, and a lookup after a reconnect, are both answered; a disconnect ends with a lookup unanswered or failed
        [Fact]
        public void LookupAgainAndAfterReconnect()
        {
            using (new Instruments())
            using (var f = new Feed())
            {
                f.Api.RequestSymbolList("CL", "");
                Assert.True(f.Wait("list CL||CLF27@NYMEX"));
                Thread.Sleep(300); // the end of the answer
                f.Clear();
                f.Api.RequestSymbolList("CL", "");
                Assert.True(f.Wait("list CL||CLF27@NYMEX"));
                f.Disconnect();
                f.Clear();
                f.Api.Connect("", 0, "joe", "secret");
                f.Api.RequestSymbolList("NQ", "");
                Assert.True(f.Wait("list NQ||NQZ26@GLOBEX"));
                f.Api.RequestSymbolList("ES", "");
                Assert.True(f.Disconnect()); // the answer still on its way
                f.Api.Connect("", 0, "joe", "secret");
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1); // the service cannot be reached
                f.Api.RequestSymbolList("GC", "");
                Thread.Sleep(500);
                Assert.True(f.Disconnect());
            }
        }
    }
}
