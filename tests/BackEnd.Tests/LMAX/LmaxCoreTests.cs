using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Com.Lmax.Api;
using IxteTo.DataFeeds;
using LMAX.Common;
using LMAX.Server.Proxy;
using Packer = LMAX.Common.Packer;
using Xunit;

namespace BackEnd.Tests.LMAX
{
    // The core runs in-process over the Com.Lmax.Api stand-in (user "demo", password "demo");
    // each test uses its own market (the URL) so that orders and positions do not mix.
    static class Lmax
    {
        public static LoginParams Params(string market, string password = "demo")
        {
            return new LoginParams("https://127.0.0.1/" + market, "demo", password, ProductType.Demo);
        }

        public static void WaitFor(Func<bool> done, string what, int ms = 15000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms)
                    throw new TimeoutException(what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }

    public class LmaxCoreTests
    {
        [Fact]
        public void LogsInAndOut_WrongPasswordRejected()
        {
            var states = new List<string>();
            using (var proxy = new LMAXServerProxy(Lmax.Params("login")))
            {
                var c = proxy.Service.Connection;
                Assert.True(c.IsLoggedIn);
                Assert.Equal(ConnectionState.Connected, c.State);
                Assert.Equal("demo", c.LoggedInUserName);
                c.ConnectionStateChanged += (o, n) => { lock (states) states.Add(o + ">" + n); };
                c.Logout();
                Assert.False(c.IsLoggedIn);
                c.AccureLogin();
                Assert.True(c.IsLoggedIn);
            }
            Assert.Equal(new[] { "Connected>Disconnected", "Disconnected>Connected", "Connected>Disconnected" }, states);

            var e = Assert.ThrowsAny<Exception>(() => new LMAXServerProxy(Lmax.Params("login", "wrong")));
            Assert.Contains("Authentication failed", e.Message);
        }

        [Fact]
        public void Symbols_ByNameAndAssetClass()
        {
            using (var proxy = new LMAXServerProxy(Lmax.Params("symbols")))
            {
                var sym = proxy.Service.Symbology;
                Assert.Equal(5, sym.Items.Length); // paged three at a time
                var eur = sym.GetByName("EUR/USD");
                Assert.Equal(PriceScaleCodes.BASECODE_P, Utils.PriceScale2PSCode(eur.PriceScale));
                Assert.Equal(1, eur.MinMove);
                Assert.Equal(10000m, eur.LotSize);
                Assert.Equal(10000m, eur.BigPointValue);
                Assert.Equal(SymbolCategory.eSC_FOREX, eur.Category);
                Assert.Equal("FOREX", eur.Exchange);
                Assert.Equal(new TimeSpan(17, 0, 0), eur.Sessions.Close);
                Assert.NotNull(eur.Sessions.TimeZoneInfo);
                var uk = sym.GetByAsset("INDEX").Single();
                Assert.Equal("UK 100", uk.Name);
                Assert.Equal("LMAXEX", uk.Exchange);
                var crude = proxy.Service.SymbolFinder.GetByName("CLSP");
                Assert.Equal("CL", crude.Root);
                Assert.Equal("NYMEX", crude.Exchange);
                Assert.Same(Instrument.Empty, sym.GetByName("XXX/YYY"));
            }
        }

        [Fact]
        public void Symbols_QuarterTickKeepsItsSize()
        {
            var book = new Com.Lmax.Api.OrderBook.Instrument(7, "Quarter", new Com.Lmax.Api.OrderBook.UnderlyingInfo("QT", "INDEX"),
                new Com.Lmax.Api.OrderBook.ContractInfo(1m, 1m, "USD"), new Com.Lmax.Api.OrderBook.OrderBookInfo(0.25m),
                new Com.Lmax.Api.OrderBook.CalendarInfo(null, new TimeSpan(8, 0, 0), new TimeSpan(16, 0, 0), new List<DayOfWeek> { DayOfWeek.Monday }, "Europe/London"));
            var instr = new Instrument(book);
            Assert.Equal(0.25m, instr.MinMove * instr.PriceScale);
        }

        [Fact]
        public void RealTime_TicksStatusLineAndDepth()
        {
            using (var proxy = new LMAXServerProxy(Lmax.Params("rt")))
            {
                var rt = proxy.Service.Symbology.RT;
                var eur = proxy.Service.Symbology.GetByName("EUR/USD");
                var ticks = new List<RTTick>();
                StatusLine? sl = null;
                DOMData[] dom = null;
                TOnRealTime onRt = d => { lock (ticks) ticks.AddRange(d); };
                TOnStatusLine onSl = s => sl = s;
                TOnDOM onDom = d => dom = Packer.UnPackDOM(d);
                rt.SubscribeToRT(new RTDataRequest(eur, FieldType.BID_ASK), onRt);
                rt.SubscribeSL(new StatusLineRequest(eur), onSl);
                rt.SubscribeDOM(new DomRequest(eur), onDom);
                Func<FieldType, int> count = f => { lock (ticks) return ticks.Count(t => t.Data.Field == f); };
                Lmax.WaitFor(() => count(FieldType.BID) > 1 && count(FieldType.ASK) > 1 && sl.HasValue && null != dom, "real time");

                Assert.True(sl.Value.BestBid.Price < sl.Value.BestAsk.Price);
                Assert.True(sl.Value.DailyLow <= sl.Value.DailyHigh && 0 < sl.Value.PrevClose);
                var book = dom.Single();
                Assert.InRange(book.Bids.Length, 1, 5);
                Assert.True(book.Bids.First().Price < book.Asks.First().Price);
                Assert.True(book.Bids.Zip(book.Bids.Skip(1), (a, b) => a.Price > b.Price).All(x => x));

                rt.UnSubscribeFromRT(new RTDataRequest(eur, FieldType.BID_ASK), onRt);
                rt.UnSubscribeSL(new StatusLineRequest(eur), onSl);
                rt.UnSubscribeDOM(new DomRequest(eur), onDom);
            }
        }

        static List<T> Load<T>(IHistoryData history, HDataRequest req)
        {
            var result = new List<T>();
            bool complete = false;
            history.LoadData(req, (data, last) => { lock (result) result.AddRange(Packer.UnPack<T>(data)); complete |= last; });
            Lmax.WaitFor(() => complete, "history " + req);
            return result;
        }

        [Fact]
        public void History_TicksMinutesDays()
        {
            using (var proxy = new LMAXServerProxy(Lmax.Params("history")))
            {
                var h = proxy.Service.Symbology.History;
                var eur = proxy.Service.Symbology.GetByName("EUR/USD");
                var from = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

                var minutes = Load<Bar>(h, new HDataRequest(eur, FieldType.BID, Resolution.eR_MINUTE, from, from.AddHours(2), null, 1));
                Assert.Equal(120, minutes.Count);
                Assert.All(minutes, b => Assert.True(b.Low <= b.Open && b.Open <= b.High && from < b.Time && b.Time <= from.AddHours(2)));

                var ticks = Load<RTTick>(h, new HDataRequest(eur, FieldType.BID, Resolution.eR_TICK, from, from.AddMinutes(10), null, 2));
                Assert.True(ticks.Count > 10);
                Assert.All(ticks, t => Assert.True(FieldType.BID == t.Data.Field && from <= t.Time && t.Time < from.AddMinutes(10)));

                var days = Load<Bar>(h, new HDataRequest(eur, FieldType.BID, Resolution.eR_DAY, new DateTime(2026, 11, 22), new DateTime(2026, 12, 5),
                    new IxteTo.DataFeeds.Sessions("session"), 3));
                Assert.Equal(10, days.Count); // the weekdays, each ending at the 17:00 New York close
                Assert.All(days, b => Assert.Equal(new TimeSpan(22, 0, 0), b.Time.TimeOfDay));
            }
        }

        [Fact]
        public void Trading_OrdersPositionsBalances()
        {
            using (var proxy = new LMAXServerProxy(Lmax.Params("trading")))
            {
                var td = proxy.Service.TradingData;
                var eur = proxy.Service.Symbology.GetByName("EUR/USD");
                var done = new Dictionary<string, Order>();
                var pls = new HashSet<double>();
                td.Orders.Deleted += items => { lock (done) foreach (var o in items) done[o.OrderId] = o; };
                var added = new Dictionary<string, Order>();
                td.Orders.Added += items => { lock (added) foreach (var o in items) added[o.OrderId] = o; };
                td.Positions.Changed += items => { lock (pls) foreach (var p in items.Where(p => p.OpenPL.HasValue)) pls.Add(p.OpenPL.Value); };
                Lmax.WaitFor(() => 1 == td.Accounts.Items.Length, "account");
                long account = td.Accounts.Items[0].MyID;
                Func<OrderPlaceParams, Order> place = p =>
                {
                    string id = proxy.Service.Trading.PlaceOrder(p);
                    Lmax.WaitFor(() => { lock (done) return done.ContainsKey(id); }, "order " + p);
                    lock (done) return done[id];
                };

                var filled = place(new OrderPlaceParams(account, eur.MyID, OrderCategory.Market, OrderAction.Buy, 2));
                Assert.Equal(2m, filled.FilledQuantity);
                Assert.InRange(filled.FilledPriceD, 1.0, 1.2);
                Assert.NotEqual("", filled.BrokerOrderId);
                Lmax.WaitFor(() => td.Positions.Items.Any(p => 2 == p.MP && p.AvgPrice == filled.FilledPriceD), "position");
                Lmax.WaitFor(() => { lock (pls) return pls.Count > 2; }, "P/L following the price");
                Lmax.WaitFor(() => 1 == td.AccountBalance.Items.Length, "balance");
                Assert.Equal(100000m, td.AccountBalance.Items[0].Balance);

                // a limit far below the market works until cancelled
                double low = Math.Round(filled.FilledPriceD * 0.9, 5);
                string limit = proxy.Service.Trading.PlaceOrder(new OrderPlaceParams(account, eur.MyID, OrderCategory.Limit, OrderAction.Buy, 1, low));
                Lmax.WaitFor(() => td.Orders.Items.Any(o => o.OrderId == limit && "" != o.BrokerOrderId), "working limit");
                proxy.Service.Trading.CancelOrder(limit);
                Lmax.WaitFor(() => { lock (done) return done.ContainsKey(limit); }, "cancel");
                Assert.Equal(1m, done[limit].CancelledQuantity);
                Assert.Equal(0m, done[limit].FilledQuantity);

                // a buy stop below the market is crossed at once; selling more turns the position short, its P/L follows the ask
                Assert.Equal(1m, place(new OrderPlaceParams(account, eur.MyID, OrderCategory.Stop, OrderAction.Buy, 1, low)).FilledQuantity);
                Assert.Equal(4m, place(new OrderPlaceParams(account, eur.MyID, OrderCategory.Market, OrderAction.Sell, 4)).FilledQuantity);
                Lmax.WaitFor(() => td.Positions.Items.Any(p => -1 == p.MP), "short");
                lock (pls) pls.Clear();
                Lmax.WaitFor(() => { lock (pls) return pls.Count > 2; }, "short P/L following the price");
                place(new OrderPlaceParams(account, eur.MyID, OrderCategory.Market, OrderAction.Buy, 1));
                Lmax.WaitFor(() => !td.Positions.Items.Any(), "flat");
                Lmax.WaitFor(() => 100000m != td.AccountBalance.Items[0].Balance, "realised P/L");

                Assert.Equal("INVALID_QUANTITY", place(new OrderPlaceParams(account, eur.MyID, OrderCategory.Market, OrderAction.Buy, 0)).RejectReason);
                var refused = place(new OrderPlaceParams(account, eur.MyID, OrderCategory.Limit, OrderAction.Sell, 1, low + 0.000001));
                Assert.Equal("INVALID_PRICE", refused.RejectReason);
                lock (added) Assert.False(added[refused.OrderId].IsRejected); // raised as placed; the reject comes as a change of its own
            }
        }

        [Fact]
        public void MarketView_BestBidAskPerInstrument()
        {
            using (var proxy = new LMAXServerProxy(Lmax.Params("mv")))
            {
                var mv = proxy.Service.Symbology.MarketView;
                Lmax.WaitFor(() => 5 == mv.Items.Length && mv.Items.All(d => d.Bid.HasValue && d.Ask.HasValue), "market view");
                Assert.All(mv.Items, d => Assert.True(d.Bid.Value.Price < d.Ask.Value.Price));
            }
        }

        [Fact]
        public void ComServerProxy_LoginCountsAndLogout()
        {
            var com = new LMAXCOMServerProxy();
            com.Login("https://127.0.0.1/com", "demo", "demo", (int)ProductType.Demo);
            Assert.True(com.IsLoggedIn);
            Assert.Equal("demo", com.LoggedInUserName);
            com.AccureLogin();
            com.Logout();
            Assert.True(com.IsLoggedIn);
            com.Logout();
            Assert.False(com.IsLoggedIn);
            Assert.Equal("", com.LoggedInUserName);
            com.Destroy();
        }
    }
}
