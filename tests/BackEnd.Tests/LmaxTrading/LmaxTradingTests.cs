using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterfaceInterop;
using Com.Lmax.Api;
using LMAX.Common;
using LMAX.TradingPlugin;
using Xunit;

namespace BackEnd.Tests.LmaxTrading
{
    // The host's side of the trading plug-in: its connection params and every call-back recorded as (what, fields).
    sealed class Host : MTPA_HOST_ITradingPlugin, MTPA_HOST_ITradingPluginEvents, MTPA_HOST_ITradingPluginEvents3
    {
        public readonly List<object[]> Events = new List<object[]>();
        public object ConnectionParams { get; set; }
        public object TraderAdditionalParams { get; set; }
        public object Plugin { get { return null; } }

        void Add(params object[] e) { lock (Events) Events.Add(e); }

        public object[][] Of(string what) { lock (Events) return Events.Where(e => (string)e[0] == what).ToArray(); }

        public void WaitFor(Func<bool> done, string what, int ms = 15000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms) throw new TimeoutException(what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // the last state the host got for an order, once it matches
        public object[] WaitOrder(int id, MTPA_OrdrsStatus state)
        {
            object[] last = null;
            WaitFor(() => (last = Of("order").LastOrDefault(e => (int)e[1] == id)) != null && (MTPA_OrdrsStatus)last[3] == state, "order " + id + " " + state);
            return last;
        }

        public void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Add("message", Type, Message); }
        public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price) { Add("rt", BrokerSymbolName, PriceType, Price); }
        public void OnConnectionState(MTPA_ConnectionState State, string Message) { Add("connection", State); }
        public void OnMessage(ErrorProcessingActions Action, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Add("message", Type, Message); }
        public void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Add("message", Type, Message); }
        public void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus State,
            int FilledContracts, double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string Message)
        { Add("order", OrderID, Order, State, FilledContracts, AvgFillPrice, Message, BrokerOrderID); }
        public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value) { Add("account", Account, Attribute, Value); }
        public void OnAccountUpdatesEx(string Account, string Name, string Value) { Add("accountEx", Account, Name, Value); }
        public void OnMarketPosition(string BrokerSymbolName, string Account, int Contracts, double AvgPrice) { Add("position", BrokerSymbolName, Contracts, AvgPrice); }
        public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value) { Add("pl", BrokerSymbolName, Value); }
        public void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value, string Currency) { Add("pl", BrokerSymbolName, Value, Currency); }
    }

    // Each test trades on its own market of the Com.Lmax.Api stand-in (user "demo", password "demo").
    public class LmaxTradingTests : IDisposable
    {
        readonly TradingPlugin plugin = new TradingPlugin();
        readonly Host host = new Host();
        string account;

        static string Params(string market, string password = "demo")
        {
            return Utils.AsString(new LoginParams("https://127.0.0.1/trading-" + market, "demo", password, ProductType.Demo));
        }

        void Connect(string market)
        {
            plugin.Initialize(host);
            plugin.Connect(Params(market));
            host.WaitFor(() => plugin.Accounts.Length > 0, "accounts");
            account = plugin.Accounts.Single();
        }

        public void Dispose()
        {
            if (plugin.IsConnected) plugin.Disconnect();
            if (host.Of("connection").Length == 0) return;
            plugin.Uninitialize();
            Thread.Sleep(200); // on Mono the channel thread's ExitThread posts its quit to this thread: taken here, not by a later dialog
            Application.DoEvents();
        }

        int Place(string symbol, MTPA_OrdrActn action, MTPA_OrdrCtgry category, int qty, double price = 0)
        {
            var o = new MTPA_SOrder3 { Action = action, Category = category, Quantity = qty, LimitPrice = price, StopPrice = price, ReplacedOrderID = -1,
                TIFType = category == MTPA_OrdrCtgry.MTOC_Market ? MTPA_OrdrTimeInForce.MTIF_TIF_IOC : MTPA_OrdrTimeInForce.MTIF_TIF_GTC };
            return plugin.PlaceOrder(0, symbol, account, null, o);
        }

        static string title;

        static DialogAnswer<LoginParamsDlg> AnswerDialog(bool ok, string user)
        {
            return new DialogAnswer<LoginParamsDlg>(dlg =>
            {
                title = dlg.Text;
                dlg.Controls["tbLogin"].Text = user;
                ((Button)(ok ? dlg.AcceptButton : dlg.CancelButton)).PerformClick();
            });
        }

        [Fact]
        public void PropertiesWindow_DialogAndDefaultsFromTradingSettings()
        {
            LoginParams before = ParamsStorage.Load("Trading"); // the host stand-in's settings are put back
            try
            {
                var saved = new LoginParams("https://127.0.0.1/trading-props", "demo", "demo", ProductType.Demo);
                ParamsStorage.Save(saved, "Trading");
                var wnd = new TradingPluginPropWnd();
                Assert.True(wnd.SetDefaultProperties(host, new MTPA_MCSymbolInfo2()));
                Assert.Equal(saved, Utils.FromString<LoginParams>((string)host.ConnectionParams));
                Assert.False(wnd.SetDefaultProperties(host, new MTPA_MCSymbolInfo2())); // already full

                using (AnswerDialog(true, "other"))
                    Assert.True(wnd.ShowProperties(0, host, new MTPA_MCSymbolInfo2()));
                Assert.Equal("Properties LMAX", title);
                Assert.Equal("other", Utils.FromString<LoginParams>((string)host.ConnectionParams).UserName);
                using (AnswerDialog(false, "third"))
                    Assert.Throws<COMException>(() => wnd.ShowProperties(0, host, new MTPA_MCSymbolInfo2()));
                Assert.Equal("other", Utils.FromString<LoginParams>((string)host.ConnectionParams).UserName);
            }
            finally { ParamsStorage.Save(before, "Trading"); }
        }

        [Fact]
        public void ConnectDisconnect_WrongPasswordReported()
        {
            Connect("connect");
            Assert.True(plugin.IsConnected);
            Assert.Equal(MTPA_ConnectionState.CS_CONNECTED, host.Of("connection").Single()[1]);
            plugin.Disconnect();
            Assert.False(plugin.IsConnected);
            Assert.Equal(MTPA_ConnectionState.CS_DISCONNECTED, host.Of("connection").Last()[1]);

            var e = Assert.ThrowsAny<Exception>(() => plugin.Connect(Params("connect", "wrong")));
            Assert.Contains("Authentication failed", e.Message);
            host.WaitFor(() => host.Of("message").Any(m => (MTPA_MessageType)m[1] == MTPA_MessageType.MP_MT_ERROR && ((string)m[2]).Contains("Authentication failed")), "error message");
            Assert.False(plugin.IsConnected);
        }

        [Fact]
        public void PlaceOrders_MarketFillsAtPrice_LimitAndStopWork()
        {
            Connect("place");
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
            var buy = host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Market, 20), MTPA_OrdrsStatus.MTPA_ORS_FILLED);
            Assert.Equal(20, buy[4]);
            Assert.InRange((double)buy[5], 0.9, 1.3);
            var sell = host.WaitOrder(Place("UK 100", MTPA_OrdrActn.MTOA_Sell, MTPA_OrdrCtgry.MTOC_Market, 3), MTPA_OrdrsStatus.MTPA_ORS_FILLED);
            Assert.Equal(3, sell[4]);
            Assert.Equal(MTPA_OrdrActn.MTOA_Sell, ((MTPA_SOrder3)sell[2]).Action);
            var limit = host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Sell, MTPA_OrdrCtgry.MTOC_Limit, 10, 1.5), MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED);
            Assert.Equal(1.5, ((MTPA_SOrder3)limit[2]).LimitPrice);
            var stop = host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Stop, 10, 1.6), MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED);
            Assert.Equal(1.6, ((MTPA_SOrder3)stop[2]).StopPrice);
            Assert.Equal(10, ((MTPA_SOrder3)stop[2]).Quantity);
        }

        [Fact]
        public void CancelOrder_Cancelled()
        {
            Connect("cancel");
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
            int id = Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Limit, 10, 1.0);
            host.WaitOrder(id, MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED);
            plugin.CancelOrder(0, id);
            Assert.Equal(0, host.WaitOrder(id, MTPA_OrdrsStatus.MTPA_ORS_CANCELLED)[4]);
        }

        [Fact]
        public void ModifyOrder_CancelsAndReplacesWithNewPriceAndQuantity()
        {
            Assert.Equal(MTPA_ModifiableOrderFields.MP_MOF_PRICE | MTPA_ModifiableOrderFields.MP_MOF_QUANTITY
                | MTPA_ModifiableOrderFields.MP_MOF_ACTION | MTPA_ModifiableOrderFields.MP_MOF_FIELDS, plugin.ModifiableFields);
            Connect("modify");
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
            int id = Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Limit, 10, 1.0);
            Func<string, object[]> placed = old => host.Of("order").LastOrDefault(e => (int)e[1] == id && (MTPA_OrdrsStatus)e[3] == MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED
                && (string)e[7] != old && (string)e[7] != id.ToString()); // with the exchange's id
            host.WaitFor(() => placed(null) != null, "placed");
            var o = (MTPA_SOrder3)placed(null)[2];
            string first = (string)placed(null)[7];
            o.LimitPrice = 1.01;
            o.Quantity = 20;
            plugin.ModifyOrder(0, id, "EUR/USD", account, null, o, MTPA_ModifiableOrderFields.MP_MOF_PRICE | MTPA_ModifiableOrderFields.MP_MOF_QUANTITY);
            host.WaitFor(() => placed(first) != null, "re-placed at the exchange");
            var working = (MTPA_SOrder3)placed(first)[2];
            Assert.Equal(1.01, working.LimitPrice);
            Assert.Equal(20, working.Quantity);
            plugin.CancelOrder(0, id); // the new order is the one cancelled
            host.WaitOrder(id, MTPA_OrdrsStatus.MTPA_ORS_CANCELLED);
        }

        [Fact]
        public void OrdersReport_WorkingOrdersOnRequest()
        {
            Connect("report");
            int id = Place("EUR/USD", MTPA_OrdrActn.MTOA_Sell, MTPA_OrdrCtgry.MTOC_Limit, 30, 1.5);
            Thread.Sleep(500);
            Assert.Empty(host.Of("order"));
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
            host.WaitOrder(id, MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED);
            int n = host.Of("order").Length;
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS); // the core's order is not rescaled again
            host.WaitFor(() => host.Of("order").Length > n, "second report");
            Assert.All(host.Of("order"), e => Assert.Equal(30, ((MTPA_SOrder3)e[2]).Quantity));
        }

        [Fact]
        public void Accounts_BalancesCurrencyAndProperties()
        {
            Connect("accounts");
            Assert.Equal(new[] { account }, plugin.AccountNames);
            Assert.Equal(account, plugin.get_Property(0, null, MTPA_TraderProperties.MP_TPRT_ACCOUNT));
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ACCOUNTS);
            Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Market, 20); // a fill brings the account state at once
            host.WaitFor(() => host.Of("account").Length >= 6, "balances");
            var attrs = host.Of("account").Take(6).ToDictionary(e => (MTPA_AccountAttribites)e[2], e => (double)e[3]);
            Assert.Equal(6, attrs.Count);
            Assert.Equal(100000.0, attrs[MTPA_AccountAttribites.MP_AA_BALANCE]);
            Assert.Equal(attrs[MTPA_AccountAttribites.MP_AA_AVAILABLE_FOR_TRADE], attrs[MTPA_AccountAttribites.MP_AA_AVAILABLE_FOR_TRADE2]);
            Assert.True(attrs[MTPA_AccountAttribites.MP_AA_MARGIN] > 0);
            host.WaitFor(() => host.Of("accountEx").Length >= 2, "currency");
            Assert.All(host.Of("accountEx"), e => Assert.Equal(new object[] { "accountEx", account, "Currency", "USD" }, e));
        }

        [Fact]
        public void Positions_ContractsStayAndPLFollowsPrice()
        {
            Connect("positions");
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
            host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Market, 20), MTPA_OrdrsStatus.MTPA_ORS_FILLED);
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_MARKETPOSITIONS);
            host.WaitFor(() => host.Of("pl").Select(e => e[2]).Distinct().Count() >= 3, "P/L moving");
            Assert.Equal("USD", host.Of("pl").First()[3]);
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_MARKETPOSITIONS);
            host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Market, 10), MTPA_OrdrsStatus.MTPA_ORS_FILLED);
            host.WaitFor(() => host.Of("position").Any(e => (int)e[2] != 20), "second fill");
            Assert.Equal(new[] { 20, 30 }, host.Of("position").Select(e => (int)e[2]).Distinct());
            Assert.InRange((double)host.Of("position").Last()[3], 0.9, 1.3);
        }

        [Fact]
        public void RealTime_SubscribeAndUnsubscribe()
        {
            Connect("rt");
            plugin.SubscribeToRT("EUR/USD");
            host.WaitFor(() => host.Of("rt").Select(e => e[2]).Distinct().Count() == 2, "buy and sell");
            var q = host.Of("rt");
            Assert.All(q, e => Assert.Equal("EUR/USD", e[1]));
            double buy = q.Where(e => (MTPA_RTPriceType)e[2] == MTPA_RTPriceType.MTPA_RTT_BUY).Select(e => (double)e[3]).Last();
            double sell = q.Where(e => (MTPA_RTPriceType)e[2] == MTPA_RTPriceType.MTPA_RTT_SELL).Select(e => (double)e[3]).Last();
            Assert.True(buy < sell && sell - buy < 0.001, buy + " " + sell);
            plugin.UnsubscribeFromRT("EUR/USD");
            Thread.Sleep(300);
            int n = host.Of("rt").Length;
            Thread.Sleep(700);
            Assert.Equal(n, host.Of("rt").Length);
        }

        [Fact]
        public void Symbology_KnownAndUnknownSymbols()
        {
            Connect("symbols");
            var eur = plugin.get_MCSymbolInfo("EUR/USD");
            Assert.Equal("EURUSD", eur.SymbolRoot);
            Assert.Equal(MTPA_MCSymbolCategories.MTPA_SC_CURRENCY_SPOT, eur.SymbolCategory);
            Assert.Equal(1000.0, eur.BigPointValue); // per contract: a tenth of a lot
            Assert.Equal(0.00001, eur.PriceScale, 10);
            Assert.Equal("EUR/USD", plugin.get_BrokerSymbolName(eur));
            Assert.Equal(MTPA_MCSymbolCategories.MTPA_SC_INDEX, plugin.get_MCSymbolInfo("UK 100").SymbolCategory);
            var none = plugin.get_MCSymbolInfo("NOPE");
            Assert.Equal("NOPE", none.SymbolRoot);
            Assert.Equal(1.0, none.BigPointValue);
            Assert.Throws<COMException>(() => plugin.SubscribeToRT("NOPE"));
        }

        [Fact]
        public void SerializationAndInfo()
        {
            string cp = Params("info");
            Assert.Equal(cp, plugin.DeSerializeConnectionParams(plugin.SerializeConnectionParams(cp)));
            Assert.Null(plugin.SerializeTraderAdditionalParams(null));
            Assert.Equal(MTPA_OrdrsProcessingBasis.MP_OPB_BROKER_CLIENT, plugin.OrdresProcessingBasis);
            Assert.Equal("{b1c2a6bf-f732-45bd-aa23-1d3b945221ee}", plugin.PropertyWindowCLSID);
            Assert.Equal(typeof(TradingPluginPropWnd).GUID, new Guid(plugin.PropertyWindowCLSID));
            Assert.Equal(new[] { 0, 1, 4, 2 }, plugin.get_SupportedTIFs(MTPA_OrdrCtgry.MTOC_Limit));
            Assert.Equal(new[] { 4 }, plugin.get_SupportedTIFs(MTPA_OrdrCtgry.MP_OC_ICEBERG));
        }

        [Fact]
        public void Rejections_ReachTheHostWithTheirMessage()
        {
            Connect("reject");
            plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
            // rejected by the exchange, so no broker id: each of them reaches the host
            Assert.Equal("INVALID_QUANTITY", host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Market, 0), MTPA_OrdrsStatus.MTPA_ORS_FAILED)[6]);
            Assert.Equal("INVALID_QUANTITY", host.WaitOrder(Place("EUR/USD", MTPA_OrdrActn.MTOA_Sell, MTPA_OrdrCtgry.MTOC_Market, 25), MTPA_OrdrsStatus.MTPA_ORS_FAILED)[6]);
            Assert.Equal("Unknown symbol", host.WaitOrder(Place("NOPE", MTPA_OrdrActn.MTOA_Buy, MTPA_OrdrCtgry.MTOC_Market, 10), MTPA_OrdrsStatus.MTPA_ORS_FAILED)[6]);
        }
    }
}
