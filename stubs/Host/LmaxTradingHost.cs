// Host stand-in for 014_LMAXTradingPlugin: creates LMAX.TradingPlugin.TradingPlugin and its properties window
// with `new` (the host would create them through COM), implements the host's trading-plug-in side
// (MTPA_HOST_ITradingPlugin.ConnectionParams and the event interfaces, printing what arrives) and drives the
// plug-in from typed commands. The plug-in reaches the LMAX core in-process over the Com.Lmax.Api stand-in
// market: no server is started, nothing leaves the process. Symbols with spaces are typed with '_' ("UK_100").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ATPluginInterfaceInterop;
using LMAX.Common;
using LMAX.TradingPlugin;

namespace Host
{
    public class LmaxTradingHost : PluginHost, MTPA_HOST_ITradingPlugin, MTPA_HOST_ITradingPluginEvents, MTPA_HOST_ITradingPluginEvents3
    {
        public const string Context = "Trading";
        public static readonly LoginParams StandIn = new LoginParams("https://127.0.0.1/lmax", "demo", "demo", Com.Lmax.Api.ProductType.Demo);

        public TradingPlugin Plugin;
        public TradingPluginPropWnd PropWnd;
        // the orders the host knows: id -> symbol, account, order
        public readonly Dictionary<int, Tuple<string, string, MTPA_SOrder3>> Orders = new Dictionary<int, Tuple<string, string, MTPA_SOrder3>>();
        // real-time quotes are printed for the symbols subscribed by the `subscribe` command
        readonly HashSet<string> quoted = new HashSet<string>();
        string[] answer = { "cancel" };
        bool initialized;

        public override string Name { get { return "lmaxtrading"; } }

        public object ConnectionParams { get; set; }
        public object TraderAdditionalParams { get; set; }
        object MTPA_HOST_ITradingPlugin.Plugin { get { return Plugin; } }

        public override void Start()
        {
            LoginParams stored = ParamsStorage.Load(Context);
            if (!stored.IsFull || new Uri(stored.Url).Host != "127.0.0.1")
                ParamsStorage.Save(StandIn, Context);
            stored = ParamsStorage.Load(Context);
            Print("login settings '{0}': {1} {2}", Context, stored.Url, stored.UserName);
            // the host's user: answers the properties dialog a moment after it opens
            var timer = new Timer { Interval = 300, Enabled = true };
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
            Plugin = new TradingPlugin();
            PropWnd = new TradingPluginPropWnd();
            Print("lmaxtrading ready: settings <url> <user> <password> | params <url> <user> <password> | dialog ok [<user> <password>]|cancel | " +
                "properties | defaults | init | uninit | connect | disconnect | connected | " +
                "place <symbol> buy|sell market|limit|stop <qty> [<price>] [day|gtc|ioc|fok] | cancel <id> | modify <id> <price> <qty> | " +
                "orders | accounts | positions | accountlist | subscribe <symbol> | unsubscribe <symbol> | symbol <symbol> | info");
        }

        static string Symbol(string s) { return s.Replace('_', ' '); }

        static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        // the host's words for the enum values that carry several spellings
        static readonly string[] categories = { "market", "limit", "stop" };
        static readonly string[] states = { "INITIAL", "WORKING", "PARTLY_FILLED", "FILLED", "REJECTED", "CANCELLED", "CHANGED" };
        static readonly string[] tifs = { "day", "gtc", "gtd", "ioc", "fok" };
        static readonly string[] attributes = { "BALANCE", "AVAILABLE_FOR_TRADE", "AVAILABLE_FOR_TRADE2", "FLOATING_PL", "MARGIN", "MARGIN_UTIL" };
        static readonly string[] modifiable = { "price", "quantity", "action", "fields" };

        static string Text(MTPA_SOrder3 o)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} limit={3} stop={4} tif={5}",
                o.Action == MTPA_OrdrActn.MTOA_Buy ? "buy" : "sell", categories[(int)o.Category], o.Quantity, o.LimitPrice, o.StopPrice, tifs[(int)o.TIFType]);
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
            switch (cmd)
            {
                case "settings":
                    ParamsStorage.Save(new LoginParams(args[0], args[1], args[2], Com.Lmax.Api.ProductType.Demo), Context);
                    Print("saved '{0}': {1} {2}", Context, args[0], args[1]);
                    return true;
                case "params":
                    ConnectionParams = Utils.AsString(new LoginParams(args[0], args[1], args[2], Com.Lmax.Api.ProductType.Demo));
                    Print("connection params: {0} {1}", args[0], args[1]);
                    return true;
                case "dialog":
                    answer = args;
                    Print("the properties dialog will be answered: {0}", string.Join(" ", args));
                    return true;
                case "properties":
                    Print("properties changed: {0}", PropWnd.ShowProperties(0, this, new MTPA_MCSymbolInfo2()));
                    PrintParams();
                    return true;
                case "defaults":
                    Print("defaults set: {0}", PropWnd.SetDefaultProperties(this, new MTPA_MCSymbolInfo2()));
                    PrintParams();
                    return true;
                case "init":
                    Plugin.Initialize(this);
                    initialized = true;
                    Print("initialized");
                    return true;
                case "uninit":
                    Plugin.Uninitialize();
                    System.Threading.Thread.Sleep(200); // on Mono the plug-in's channel thread posts its ExitThread quit to this loop: taken here
                    Application.DoEvents();
                    initialized = false;
                    Print("uninitialized");
                    return true;
                case "connect":
                    if (ConnectionParams == null)
                        PropWnd.SetDefaultProperties(this, new MTPA_MCSymbolInfo2());
                    try
                    {
                        Plugin.Connect(ConnectionParams);
                    }
                    catch (Exception e)
                    {
                        Print("connect failed: {0}", e.Message);
                    }
                    Print("connected: {0}", Plugin.IsConnected);
                    return true;
                case "disconnect":
                    Plugin.Disconnect();
                    Print("connected: {0}", Plugin.IsConnected);
                    return true;
                case "connected":
                    Print("connected: {0}", Plugin.IsConnected);
                    return true;
                case "place":
                    Place(args);
                    return true;
                case "cancel":
                    Plugin.CancelOrder(0, int.Parse(args[0]));
                    Print("cancel {0} sent", args[0]);
                    return true;
                case "modify":
                    Modify(int.Parse(args[0]), Num(args[1]), int.Parse(args[2]));
                    return true;
                case "orders":
                    Plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ORDERS);
                    return true;
                case "accounts":
                    Plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_ACCOUNTS);
                    return true;
                case "positions":
                    Plugin.RequestUpdates(MTPA_UpdatableItems.MP_UPDT_MARKETPOSITIONS);
                    return true;
                case "accountlist":
                    Print("accounts: {0}; names: {1}; trader account: {2}", string.Join(",", Plugin.Accounts),
                        string.Join(",", Plugin.AccountNames), Plugin.get_Property(0, null, MTPA_TraderProperties.MP_TPRT_ACCOUNT));
                    return true;
                case "subscribe":
                    lock (quoted) quoted.Add(Symbol(args[0]));
                    Plugin.SubscribeToRT(Symbol(args[0]));
                    Print("subscribed {0}", Symbol(args[0]));
                    return true;
                case "unsubscribe":
                    Plugin.UnsubscribeFromRT(Symbol(args[0]));
                    lock (quoted) quoted.Remove(Symbol(args[0]));
                    Print("unsubscribed {0}", Symbol(args[0]));
                    return true;
                case "symbol":
                    MTPA_MCSymbolInfo2 info = Plugin.get_MCSymbolInfo(Symbol(args[0]));
                    Print("symbol '{0}': root={1} desc='{2}' exchange={3} category={4} bpv={5} minmove={6} pricescale={7}; broker name '{8}'",
                        info.SymbolName, info.SymbolRoot, info.SymbolDescription, info.SymbolExchange, info.SymbolCategory,
                        info.BigPointValue, info.MinMove, info.PriceScale, Plugin.get_BrokerSymbolName(info));
                    return true;
                case "info":
                    Info();
                    return true;
            }
            return false;
        }

        void PrintParams()
        {
            if (ConnectionParams == null) { Print("connection params: none"); return; }
            var p = Utils.FromString<LoginParams>(ConnectionParams.ToString());
            Print("connection params: {0} {1}", p.Url, p.UserName);
        }

        void Place(string[] args)
        {
            var o = new MTPA_SOrder3
            {
                Action = args[1] == "sell" ? MTPA_OrdrActn.MTOA_Sell : MTPA_OrdrActn.MTOA_Buy,
                Category = args[2] == "limit" ? MTPA_OrdrCtgry.MTOC_Limit : args[2] == "stop" ? MTPA_OrdrCtgry.MTOC_Stop : MTPA_OrdrCtgry.MTOC_Market,
                Quantity = int.Parse(args[3]),
                Type = MTPA_OrdrType.MTOT_Entry,
                ReplacedOrderID = -1,
            };
            if (args.Length > 4 && args[4] != "-")
                o.LimitPrice = o.StopPrice = Num(args[4]);
            string tif = args.Length > 5 ? args[5] : args[2] == "market" ? "ioc" : "gtc";
            o.TIFType = tif == "day" ? MTPA_OrdrTimeInForce.MTIF_TIF_DAY : tif == "fok" ? MTPA_OrdrTimeInForce.MTIF_TIF_FOK
                : tif == "ioc" ? MTPA_OrdrTimeInForce.MTIF_TIF_IOC : MTPA_OrdrTimeInForce.MTIF_TIF_GTC;
            string account = Plugin.Accounts.FirstOrDefault() ?? "";
            int id = Plugin.PlaceOrder(0, Symbol(args[0]), account, null, o);
            lock (Orders) Orders[id] = Tuple.Create(Symbol(args[0]), account, o);
            Print("placed {0}: {1} {2}", id, Symbol(args[0]), Text(o));
        }

        void Modify(int id, double price, int qty)
        {
            Tuple<string, string, MTPA_SOrder3> known;
            lock (Orders)
                if (!Orders.TryGetValue(id, out known)) { Print("no order {0}", id); return; }
            MTPA_SOrder3 o = known.Item3;
            o.LimitPrice = o.StopPrice = price;
            o.Quantity = qty;
            Plugin.ModifyOrder(0, id, known.Item1, known.Item2, null, o,
                MTPA_ModifiableOrderFields.MP_MOF_PRICE | MTPA_ModifiableOrderFields.MP_MOF_QUANTITY);
            Print("modify {0} sent: {1}", id, Text(o));
        }

        void Info()
        {
            Print("processing basis: {0}; properties window: {1}; modifiable: {2}", Plugin.OrdresProcessingBasis, Plugin.PropertyWindowCLSID,
                string.Join(",", modifiable.Where((f, i) => ((int)Plugin.ModifiableFields & (1 << i)) != 0)));
            foreach (var c in new[] { MTPA_OrdrCtgry.MTOC_Market, MTPA_OrdrCtgry.MTOC_Limit, MTPA_OrdrCtgry.MTOC_Stop, MTPA_OrdrCtgry.MP_OC_ICEBERG })
                Print("TIFs for {0}: {1}", c == MTPA_OrdrCtgry.MP_OC_ICEBERG ? "iceberg" : categories[(int)c], string.Join(",", Plugin.get_SupportedTIFs(c).Select(t => tifs[t])));
            object cp = ConnectionParams ?? Utils.AsString(ParamsStorage.Load(Context));
            byte[] bytes = Plugin.SerializeConnectionParams(cp);
            Print("connection params serialized: {0} bytes, read back equal: {1}", bytes.Length, Equals(Plugin.DeSerializeConnectionParams(bytes), cp.ToString()));
        }

        #region the host's events

        public void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message)
        {
            Print("message {0} {1}: {2}", Type, Code, Message);
        }

        public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price)
        {
            lock (quoted)
                if (!quoted.Contains(BrokerSymbolName)) return;
            Print("quote {0} {1} {2}", BrokerSymbolName, PriceType == MTPA_RTPriceType.MTPA_RTT_BUY ? "buy" : PriceType == MTPA_RTPriceType.MTPA_RTT_SELL ? "sell" : "last", Price);
        }

        public void OnConnectionState(MTPA_ConnectionState State, string Message)
        {
            Print("connection {0}: {1}", State, Message);
        }

        public void OnMessage(ErrorProcessingActions Action, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message)
        {
            Print("message {0} {1}: {2}", Type, Code, Message);
        }

        public void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message)
        {
            Print("message {0} {1}: {2}", Type, Code, Message);
        }

        public void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus State,
            int FilledContracts, double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string Message)
        {
            lock (Orders) Orders[OrderID] = Tuple.Create(BrokerSymbolName, Account, Order);
            Print("order {0} {1} {2}: {3} {4} filled={5} avg={6} broker={7}{8}", OrderID, BrokerSymbolName, Account, Text(Order),
                states[(int)State], FilledContracts, AvgFillPrice, BrokerOrderID, string.IsNullOrEmpty(Message) ? "" : " message='" + Message + "'");
        }

        public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value)
        {
            Print("account {0} {1} = {2}", Account, attributes[(int)Attribute], Value);
        }

        public void OnAccountUpdatesEx(string Account, string Name, string Value)
        {
            Print("account {0} {1} = {2}", Account, Name, Value);
        }

        public void OnMarketPosition(string BrokerSymbolName, string Account, int Contracts, double AvgPrice)
        {
            Print("position {0} {1}: {2} @ {3}", BrokerSymbolName, Account, Contracts, AvgPrice);
        }

        public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value)
        {
            Print("position {0} {1} {2} = {3}", BrokerSymbolName, Account, Attribute, Value);
        }

        public void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value, string Currency)
        {
            Print("position {0} {1} {2} = {3} {4}", BrokerSymbolName, Account, Attribute, Value, Currency);
        }

        #endregion

        public override void Stop()
        {
            if (Plugin.IsConnected) Plugin.Disconnect();
            if (initialized) Plugin.Uninitialize();
        }
    }
}
