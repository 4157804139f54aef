using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PRILEDEX;
using Xunit;

namespace BackEnd.Tests.Priledex
{
    /// <summary>Drives PRILEDEXClass the way the host does: on a thread with a message loop, events written down as lines.</summary>
    sealed class Session : IDisposable
    {
        // One message loop for all sessions: under Mono a second loop on a new thread never runs once a first has ended.
        static readonly Lazy<SynchronizationContext> Loop = new Lazy<SynchronizationContext>(() =>
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context = new WindowsFormsSynchronizationContext());
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return context;
        });
        readonly List<string> events = new List<string>();
        readonly SynchronizationContext ui = Loop.Value;
        public PRILEDEXClass Api;

        public Session(string user, string password = "pw")
        {
            Do(() =>
            {
                Api = new PRILEDEXClass();
                Api.OnConnected += () => Add("Connected");
                Api.OnConnectFailed += r => Add("ConnectFailed " + r);
                Api.OnDisconnected += u => Add("Disconnected " + u);
                Api.OnAccountList += (a, n) => Add("Accounts " + string.Join(",", a));
                Api.OnError += m => Add("Error " + m);
                Api.OnContractStatus += (c, f, r) => Add($"Status {c} {r}");
                Api.OnContractData += d => Add($"Contract {d.m_Type} {d.m_Symbol} {d.m_ID}");
                Api.OnPriceChanged += rt =>
                {
                    for (int i = 0; !string.IsNullOrEmpty(rt.m_ContractID[i]); i++)
                        Add($"Price {rt.m_ContractID[i]} {(OECSubscrType)rt.m_SubscrType[i]} {rt.m_Last[i] > 0}");
                };
                Api.OnDOMChanged += (c, rows) => Add($"DOM {c} {rows.Id.Length} {rows.Flags[0]}");
                Api.OnTicksReceived += (i, t) => Add($"Ticks {i.m_ID} {i.m_Contract} {t.m_Time.Length}");
                Api.OnBarsReceived += (i, b) => Add($"Bars {i.m_ID} {i.m_Type} {i.m_Contract} {b.m_Time.Length}");
                Api.OnOrderState += e => Add(FormattableString.Invariant($"State {e.m_BaseData.m_IntOrderID} {e.m_BaseData.m_BrokerOrderID} {e.m_OrderState}<-{e.m_OldOrderState} {e.m_BaseData.m_Type} {e.m_BaseData.m_Price}"));
                Api.OnOrderFilled += e => Add($"Fill {e.m_BaseData.m_IntOrderID} {e.m_OrderFill.m_Quantity} {e.m_BaseData.m_FilledQuantity}/{e.m_BaseData.m_TotalQuantity}");
                Api.OnAvgPositionChanged += e => Add($"Position {e.m_Account} {e.m_Contract} {e.m_Size} {e.m_Currency}");
                Api.Initialize(new OECConnectParams { m_Server = "127.0.0.1", m_numPort = 9200, m_Login = user, m_Password = password });
            });
        }

        void Add(string line) { lock (events) events.Add(line); }

        public T Do<T>(Func<T> f)
        {
            T r = default(T);
            Exception error = null;
            ui.Send(_ => { try { r = f(); } catch (Exception e) { error = e; } }, null);
            if (error != null) throw error;
            return r;
        }

        public void Do(Action a) { Do(() => { a(); return 0; }); }

        /// <summary>The first event line matching the pattern, waiting for it up to ten seconds.</summary>
        public Match Wait(string pattern, int seconds = 10)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); ; Thread.Sleep(50))
            {
                lock (events)
                    foreach (string e in events)
                    {
                        Match m = Regex.Match(e, pattern);
                        if (m.Success) return m;
                    }
                Assert.True(DateTime.UtcNow < end, "no event " + pattern + " among:\n" + string.Join("\n", Lines()));
            }
        }

        public string[] Lines() { lock (events) return events.ToArray(); }

        /// <summary>Connects and returns the front E-mini contract, once the contract lists are in.</summary>
        public string Connect()
        {
            Assert.Equal(1, Do(() => Api.Connect()));
            Wait("^Connected");
            return Wait(@"^Contract FutureContract (ES\w+) ").Groups[1].Value;
        }

        public OECOrderParams Order(int id, bool buy, OECOrderType type, double price, int qty = 1)
        {
            var p = new OECOrderParams { m_IntOrderID = id, m_bBuy = buy, m_Type = type, m_Price1 = price, m_Quantity = qty, m_bEntry = true };
            p.m_AddParams.m_Account = Wait("^Accounts (.+)").Groups[1].Value;
            return p;
        }

        public void Dispose()
        {
            Do(() => { Api.Disconnect(); Api.UnInitialize(); });
        }
    }

    public class PriledexTests
    {
        [Fact]
        public void Connect_login_disconnect_and_failed_login()
        {
            using (var s = new Session("conn"))
            {
                s.Connect();
                s.Wait("^Accounts A-conn$");
                s.Wait("^Position A-conn  0 USD");
                Assert.Equal(0, s.Do(() => s.Api.IsConnectionClosed()));
                Assert.Equal(0, s.Do(() => s.Api.IsRemoteHostingEnabled()));
                Assert.Equal(1, s.Do(() => s.Api.Disconnect()));
                s.Wait("^Disconnected False");
                Assert.DoesNotContain(s.Lines().TakeWhile(l => l != "Disconnected False"), l => l.StartsWith("Error"));
                Assert.Equal(1, s.Do(() => s.Api.UnInitialize()));
            }
            using (var s = new Session("conn", ""))
            {
                Assert.Equal(1, s.Do(() => s.Api.Connect()));
                s.Wait("^ConnectFailed InvalidUserOrPassword");
                Assert.DoesNotContain("Connected", s.Lines());
            }
        }

        [Fact]
        public void Accounts_and_positions_report()
        {
            using (var s = new Session("acc"))
            {
                string es = s.Connect();
                Assert.Equal(1, s.Do(() => s.Api.RequestAccountList()));
                Assert.Equal(2, s.Lines().Count(l => l == "Accounts A-acc"));
                Assert.Equal(1, s.Do(() => s.Api.RequestPositionInfo(es)));
                s.Wait($"^Position A-acc {es} 0 ");
            }
        }

        [Fact]
        public void Contract_status_lookup_and_symbol_list()
        {
            using (var s = new Session("ctr"))
            {
                string es = s.Connect();
                Assert.Equal(1, s.Do(() => s.Api.IsContractReady(es)));
                Assert.Equal(0, s.Do(() => s.Api.IsContractReady("AAPL")));
                s.Wait("^Status AAPL False");
                s.Wait("^Contract EquityContract AAPL 0");
                s.Wait("^Status AAPL True");
                Assert.Equal(1, s.Do(() => s.Api.RequestContractList(new OECContractData { m_Symbol = "GBP", m_Type = OECContractType.ForexContract })));
                s.Wait("^Contract ForexContract GBP/USD");
                s.Do(() => s.Api.IsContractReady("ZZZZ"));
                s.Wait("^Contract EquityContract ZZZZ -1");
                int before = s.Lines().Count(l => l.StartsWith("Contract FutureContract " + es));
                Assert.Equal(1, s.Do(() => s.Api.RequestSymbolList()));
                for (int i = 0; i < 100 && s.Lines().Count(l => l.StartsWith("Contract FutureContract " + es)) == before; i++) Thread.Sleep(50);
                Assert.True(s.Lines().Count(l => l.StartsWith("Contract FutureContract " + es)) > before);
            }
        }

        [Fact]
        public void Subscribe_quotes_ticks_minutes_and_depth()
        {
            using (var s = new Session("sub"))
            {
                string es = s.Connect();
                foreach (OECSubscrType t in new[] { OECSubscrType.SubscrType_Status, OECSubscrType.SubscrType_Tick, OECSubscrType.SubscrType_Minute, OECSubscrType.SubscrType_DOM })
                    Assert.Equal(1, s.Do(() => s.Api.Subscribe(new OECDataInfo { m_Contract = es, m_SubscrType = t, m_Interv = t == OECSubscrType.SubscrType_Minute ? 1 : 0 })));
                s.Wait($"^Price {es} SubscrType_Status True");
                s.Wait($"^Price {es} SubscrType_Tick True");
                s.Wait($"^Price {es} SubscrType_Minute True");
                s.Wait($"^DOM {es} 5 (1023|2047)$"); // every E_DOMFlag up to DOMLast, DOMLastSize once the volume moved
                Assert.Equal(1, s.Do(() => s.Api.Unsubscribe(new OECDataInfo { m_Contract = es, m_SubscrType = OECSubscrType.SubscrType_Status })));
                Assert.Equal(0, s.Do(() => s.Api.Unsubscribe(new OECDataInfo { m_Contract = es, m_SubscrType = OECSubscrType.SubscrType_Status })));
                int n = s.Lines().Length;
                Assert.Equal(1, s.Do(() => s.Api.SendCurrentPrices()));
                Thread.Sleep(300);
                Assert.Contains(s.Lines().Skip(n), l => l == $"Price {es} SubscrType_Status True");
            }
        }

        [Fact]
        public void History_ticks_minutes_and_days_carry_the_request_id()
        {
            using (var s = new Session("hist"))
            {
                string es = s.Connect();
                var from = new DateTime(2026, 11, 30);
                foreach (var r in new[] { (OECHistoryType.TickHistory, 101, 10), (OECHistoryType.MinuteHistory, 102, 60), (OECHistoryType.DayHistory, 103, 7 * 1440) })
                    Assert.NotEqual(-1, s.Do(() => s.Api.RequestHistory(new OECHistoryRequestParams { m_ID = r.Item2, m_Type = r.Item1, m_Contract = es, m_StartTime = from, m_FinishTime = from.AddMinutes(r.Item3) })));
                s.Wait($"^Ticks 101 {es} 41$");
                s.Wait($"^Bars 102 MinuteHistory {es} 60$");
                s.Wait($"^Bars 103 DayHistory {es} 6$");
            }
        }

        [Fact]
        public void Place_market_limit_and_crossed_stop_orders()
        {
            using (var s = new Session("ord"))
            {
                string es = s.Connect();
                s.Do(() => s.Api.Subscribe(new OECDataInfo { m_Contract = es, m_SubscrType = OECSubscrType.SubscrType_Status }));
                s.Wait($"^Price {es} SubscrType_Status");
                Assert.Equal(1, s.Do(() => s.Api.PlaceOrder(es, s.Order(601, true, OECOrderType.MarketOrder, 0, 2))));
                s.Wait("^State 601 \\d+ OrderSent<-OrderNone MarketOrder");
                s.Wait("^State 601 \\d+ OrderWorking<-OrderAccepted");
                s.Wait("^Fill 601 2 2/2");
                s.Wait($"^Position A-ord {es} 2 USD");
                Assert.Equal(1, s.Do(() => s.Api.PlaceOrder(es, s.Order(602, true, OECOrderType.LimitOrder, 1))));
                s.Wait("^State 602 \\d+ OrderWorking<-OrderAccepted LimitOrder 1$");
                Assert.Equal(1, s.Do(() => s.Api.PlaceOrder(es, s.Order(603, false, OECOrderType.StopOrder, 99999))));
                s.Wait("^State 603 \\d+ OrderSent<-OrderNone MarketOrder");
                s.Wait("^Fill 603 1 1/1");
                Assert.DoesNotContain(s.Lines(), l => l.StartsWith("Fill 602"));
            }
        }

        [Fact]
        public void Modify_and_cancel_order()
        {
            using (var s = new Session("mod"))
            {
                string es = s.Connect();
                s.Do(() => s.Api.PlaceOrder(es, s.Order(701, false, OECOrderType.LimitOrder, 99999)));
                s.Wait("^State 701 \\d+ OrderWorking<-OrderAccepted");
                Assert.Equal(1, s.Do(() => s.Api.PlaceOrder(es, s.Order(701, false, OECOrderType.LimitOrder, 88888))));
                s.Wait("^State 701 \\d+ OrderWorking<-OrderWorking LimitOrder 88888$");
                Assert.Equal(1, s.Do(() => s.Api.CancelOrder(701)));
                s.Wait("^State 701 \\d+ OrderCancelled");
                var modify = s.Order(701, false, OECOrderType.LimitOrder, 77777);
                modify.m_bModify = true;
                Assert.Equal(0, s.Do(() => s.Api.PlaceOrder(es, modify)));
                Assert.Equal(0, s.Do(() => s.Api.CancelOrder(799)));
            }
        }

        [Fact]
        public void Oco_sends_two_legs_cancels_the_rest_and_the_other_leg_on_fill()
        {
            using (var s = new Session("oco"))
            {
                string es = s.Connect();
                var legs = new[] { s.Order(801, true, OECOrderType.StopOrder, 1), s.Order(802, false, OECOrderType.StopOrder, 2), s.Order(803, false, OECOrderType.StopOrder, 3) };
                Assert.Equal(1, s.Do(() => s.Api.PlaceOrderColl(es, new OECOrderCollParams { m_CollType = OECOrderCollType.OCOBatch, m_Params = legs })));
                s.Wait("^State 803 -1 OrderCancelled");
                s.Wait("^State 802 \\d+ OrderWorking");
                s.Wait("^Fill 801 1 1/1");
                s.Wait("^State 802 \\d+ OrderCancelled");
                Assert.DoesNotContain(s.Lines(), l => l.StartsWith("State 803 ") && !l.StartsWith("State 803 -1"));
            }
        }

        [Fact]
        public void Replay_of_orders_and_pnl()
        {
            using (var s = new Session("rep"))
            {
                string es = s.Connect();
                s.Do(() => s.Api.PlaceOrder(es, s.Order(901, true, OECOrderType.LimitOrder, 1)));
                s.Wait("^State 901 \\d+ OrderWorking<-OrderAccepted");
                int n = s.Lines().Length;
                Assert.Equal(1, s.Do(() => s.Api.StartReplay(OECReplayType.ReplayType_All)));
                Thread.Sleep(1000);
                Assert.Contains(s.Lines().Skip(n), l => l.StartsWith("State 901 ") && l.Contains("OrderWorking<-OrderWorking"));
                Assert.Contains(s.Lines().Skip(n), l => l == "Position A-rep  0 USD");
            }
        }
    }
}
