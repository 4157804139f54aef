// Host stand-in for 018_PrireVio (`Host.exe bridarotrading`): creates PrireVio.BridaRoPluginImpl and its properties
// window BridaRoPropertiesWindow with `new` (the host would create them through COM), implements the host's side
// (MTPA_HOST_ITradingPlugin.ConnectionParams and the event interfaces, printing what arrives) and drives the plug-in
// from typed commands. The plug-in starts 020's service in-process (net.tcp on 127.0.0.1) and reaches the BridaRo
// server stand-in (stubs/BridaRoServer) through it. HASH is the server's instrument, e.g. MTA.IT0000000ENI.ENI.
//   settings TCPPORT HTTPPORT [SERVICEPORT]   (127.0.0.1 and the ports into the shared settings)
//   dialog ok [IP PORT HTTPIP HTTPPORT]|cancel | properties | defaults | init | uninit | connect | disconnect
//   map HASH | symbol HASH | subscribe HASH | unsubscribe HASH
//   place HASH buy|sell market|limit|stop|stoplimit QTY [LIMIT|-] [STOP] | cancel ID | modify ID QTY [LIMIT|-] [STOP]
//   orders | balance | positions | accounts
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ATPluginInterfaceInterop;
using IxteTo;
using PrireVio;

namespace Host
{
    public class BridaRoTradingHost : PluginHost, MTPA_HOST_ITradingPlugin, MTPA_HOST_ITradingPluginEvents, MTPA_HOST_ITradingPluginEvents3
    {
        public BridaRoPluginImpl Plugin;
        public BridaRoPropertiesWindow PropWnd;
        // the orders the host knows: id -> symbol, account, order
        readonly Dictionary<int, Tuple<string, string, MTPA_SOrder3>> orders = new Dictionary<int, Tuple<string, string, MTPA_SOrder3>>();
        string[] answer = { "cancel" };
        bool initialized;

        public override string Name { get { return "bridarotrading"; } }

        public object ConnectionParams { get; set; }
        public object TraderAdditionalParams { get; set; }
        object MTPA_HOST_ITradingPlugin.Plugin { get { return Plugin; } }

        public override void Start()
        {
            string[] values;
            if (!Utils.ReadSettings(new[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress, Utils.PropName_HttpPort }, out values))
                BridaRoFeedHost.Settings(5333, 8333, WCFConfiguration.DefaultServicePort);
            // the host's user: answers the settings dialog a moment after it opens
            var timer = new Timer { Interval = 300, Enabled = true };
            BridaRoSettings answered = null;
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<BridaRoSettings>().FirstOrDefault();
                if (dlg == null || !dlg.Visible) return;
                Print("dialog '{0}': {1}:{2} {3}:{4}", dlg.Text, dlg.Controls["textBox_IP"].Text, dlg.Controls["textBox_Port"].Text,
                    dlg.Controls["textBox_httpIP"].Text, dlg.Controls["textBox_httpPort"].Text);
                if (answer[0] != "ok" || dlg == answered) // still open after its Apply (a bad port): the user cancels it
                {
                    dlg.Close();
                    return;
                }
                string[] boxes = { "textBox_IP", "textBox_Port", "textBox_httpIP", "textBox_httpPort" };
                for (int i = 1; i < answer.Length && i <= boxes.Length; i++)
                    dlg.Controls[boxes[i - 1]].Text = answer[i];
                answered = dlg;
                ((Button)dlg.Controls["button_Apply"]).PerformClick();
            };
            Plugin = new BridaRoPluginImpl();
            PropWnd = new BridaRoPropertiesWindow();
            Print("bridarotrading ready: settings <tcpport> <httpport> [<serviceport>] | dialog ok [<ip> <port> <httpip> <httpport>]|cancel | " +
                "properties | defaults | init | uninit | connect | disconnect | map <hash> | symbol <hash> | subscribe <hash> | unsubscribe <hash> | " +
                "place <hash> buy|sell market|limit|stop|stoplimit <qty> [<limit>|-] [<stop>] | cancel <id> | modify <id> <qty> [<limit>|-] [<stop>] | " +
                "orders | balance | positions | accounts");
        }

        static double Num(string s) { return s == "-" ? 0 : double.Parse(s, CultureInfo.InvariantCulture); }

        // the host's words for the values that carry several spellings
        static readonly string[] states = { "INITIAL", "WORKING", "PARTLY_FILLED", "FILLED", "REJECTED", "CANCELLED", "CHANGED" };
        static readonly string[] categories = { "market", "limit", "stop", "stoplimit" };
        static readonly string[] positionAttributes = { "qty", "avgprice", "openpl" };
        static readonly string[] messageTypes = { "info", "warning", "error" };
        static readonly string[] errorCodes = { "no-error", "unexpected", "network-not-connected" };

        static string Text(MTPA_SOrder3 o)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} limit={3} stop={4}",
                o.Action == MTPA_OrdrActn.MTPA_BUY ? "buy" : o.Action == MTPA_OrdrActn.MTOA_Sell ? "sell" : "action " + (int)o.Action,
                (int)o.Category >= 0 && (int)o.Category < categories.Length ? categories[(int)o.Category] : o.Category.ToString(), o.Quantity, o.LimitPrice, o.StopPrice);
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

        bool Run(string cmd, string[] a)
        {
            switch (cmd)
            {
                case "settings":
                    BridaRoFeedHost.Settings(int.Parse(a[0]), int.Parse(a[1]), a.Length > 2 ? int.Parse(a[2]) : WCFConfiguration.DefaultServicePort);
                    Print("settings: {0}", Utils.SettingsFile);
                    return true;
                case "dialog":
                    answer = a;
                    Print("the settings dialog will be answered: {0}", string.Join(" ", a));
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
                    initialized = false;
                    Print("uninitialized");
                    return true;
                case "connect":
                    if (ConnectionParams == null)
                        PropWnd.SetDefaultProperties(this, new MTPA_MCSymbolInfo2());
                    Plugin.Connect(ConnectionParams);
                    Print("connected: {0}", Plugin.IsConnected);
                    return true;
                case "disconnect":
                    Plugin.Disconnect();
                    Print("connected: {0}", Plugin.IsConnected);
                    return true;
                case "map":
                    {
                        // the symbol as the host's symbol mapping hands it over: the name, the server's id in the description
                        string[] parts = a[0].Split('.');
                        var info = new MTPA_MCSymbolInfo2 { SymbolName = parts[parts.Length - 1], SymbolDescription = a[0], SymbolExchange = parts[0] };
                        Print("broker symbol name for {0}: '{1}'", info.SymbolName, Plugin.get_BrokerSymbolName(info));
                        return true;
                    }
                case "symbol":
                    {
                        MTPA_MCSymbolInfo2 info = Plugin.get_MCSymbolInfo(a[0]);
                        Print("symbol '{0}': root={1} desc='{2}' exchange={3} category={4} bpv={5} minmove={6} pricescale={7} unsupported={8}",
                            info.SymbolName, info.SymbolRoot, info.SymbolDescription, info.SymbolExchange, info.SymbolCategory,
                            info.BigPointValue, info.MinMove, info.PriceScale, (int)info.UnsupportedFields);
                        return true;
                    }
                case "subscribe":
                    Plugin.SubscribeToRT(a[0]);
                    Print("subscribed {0}", a[0]);
                    return true;
                case "unsubscribe":
                    Plugin.UnsubscribeFromRT(a[0]);
                    Print("unsubscribed {0}", a[0]);
                    return true;
                case "place":
                    {
                        MTPA_SOrder3 o = Order(a.Skip(1).ToArray());
                        string account = Plugin.Accounts.FirstOrDefault() ?? "";
                        int id = Plugin.PlaceOrder(0, a[0], account, null, o);
                        lock (orders) orders[id] = Tuple.Create(a[0], account, o);
                        Print("placed {0}: {1} {2}", id, a[0], Text(o));
                        return true;
                    }
                case "cancel":
                    Plugin.CancelOrder(0, int.Parse(a[0]));
                    Print("cancel {0} sent", a[0]);
                    return true;
                case "modify":
                    {
                        int id = int.Parse(a[0]);
                        Tuple<string, string, MTPA_SOrder3> known;
                        lock (orders)
                            if (!orders.TryGetValue(id, out known)) { Print("no order {0}", id); return true; }
                        MTPA_SOrder3 o = known.Item3;
                        o.Quantity = int.Parse(a[1]);
                        if (a.Length > 2) o.LimitPrice = Num(a[2]);
                        if (a.Length > 3) o.StopPrice = Num(a[3]);
                        Plugin.ModifyOrder(0, id, known.Item1, known.Item2, null, o, Plugin.ModifiableFields);
                        Print("modify {0} sent: {1}", id, Text(o));
                        return true;
                    }
                case "orders":
                    Plugin.RequestUpdates(MTPA_UpdatableItems.MTPA_UPDATABLE_ORDER);
                    return true;
                case "balance":
                    Plugin.RequestUpdates(MTPA_UpdatableItems.MTPA_UPDATABLE_POSITON);
                    return true;
                case "positions":
                    Plugin.RequestUpdates(MTPA_UpdatableItems.MTPA_UPDATABLE_MARKET_POSITION);
                    return true;
                case "accounts":
                    Print("accounts: {0}; names: {1}; trader account: {2}", string.Join(",", Plugin.Accounts),
                        string.Join(",", Plugin.AccountNames), Plugin.get_Property(0, null, MTPA_TraderProperties.MTPA_TRADER_PROP_ACCOUNT));
                    return true;
            }
            return false;
        }

        // buy|sell market|limit|stop|stoplimit QTY [LIMIT|-] [STOP]
        static MTPA_SOrder3 Order(string[] a)
        {
            var o = new MTPA_SOrder3
            {
                Action = a[0] == "sell" ? MTPA_OrdrActn.MTOA_Sell : MTPA_OrdrActn.MTPA_BUY,
                Category = (MTPA_OrdrCtgry)Array.IndexOf(categories, a[1]),
                Type = MTPA_OrdrType.MTPA_ORDER_TYPE_OPEN,
                TIFType = MTPA_OrdrTimeInForce.MTPA_DAY,
                Quantity = int.Parse(a[2]),
            };
            if (a.Length > 3) o.LimitPrice = Num(a[3]);
            if (a.Length > 4) o.StopPrice = Num(a[4]);
            if (o.Category == MTPA_OrdrCtgry.MTPA_ORDER_STOP && a.Length == 4) o.StopPrice = o.LimitPrice;
            return o;
        }

        void PrintParams()
        {
            if (ConnectionParams == null) { Print("connection params: none"); return; }
            var p = (SConnectionParams)ConnectionParams;
            Print("connection params: tcp {0}:{1} http {2}:{3}", p.m_IP, p.m_port, p.m_http_IP, p.m_http_port);
        }

        #region the host's events

        public void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message)
        {
            Print("message {0} {1}: {2}", messageTypes[(int)Type], errorCodes[(int)Code], Message);
        }

        public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price)
        {
            Print("quote {0} {1} {2}", BrokerSymbolName, PriceType == MTPA_RTPriceType.MTPA_RT_QUOTE_BID_PRICE ? "bid" : PriceType == MTPA_RTPriceType.MTPA_RT_QUOTE_ASK_PRICE ? "ask" : "last", Price);
        }

        public void OnConnectionState(MTPA_ConnectionState State, string Message)
        {
            Print("connection {0}{1}", State == MTPA_ConnectionState.CONNECTION_STATE_OPEN ? "OPEN" : State == MTPA_ConnectionState.CONNECTION_STATE_OPENING ? "OPENING" : "CLOSED",
                string.IsNullOrEmpty(Message) ? "" : ": " + Message);
        }

        public void OnMessage(ErrorProcessingActions Action, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message)
        {
            OnMessage(Type, Code, Message);
        }

        public void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message)
        {
            OnMessage(Type, Code, Message);
        }

        public void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus State,
            int FilledContracts, double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string Message)
        {
            lock (orders) orders[OrderID] = Tuple.Create(BrokerSymbolName, Account, Order);
            Print("order {0} {1} {2}: {3} {4} filled={5} avg={6} broker={7}{8}", OrderID, BrokerSymbolName, Account, Text(Order),
                (int)State >= 0 && (int)State < states.Length ? states[(int)State] : "status " + (int)State, FilledContracts, AvgFillPrice, BrokerOrderID,
                string.IsNullOrEmpty(Message) ? "" : " message='" + Message + "'");
        }

        public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value)
        {
            Print("account {0} {1} = {2}", Account, Attribute == MTPA_AccountAttribites.MTPA_ACCOUNT_CASH_BAL ? "cash balance" : Attribute.ToString(), Value);
        }

        public void OnAccountUpdatesEx(string Account, string Name, string Value)
        {
            Print("account {0} {1} = {2}", Account, Name, Value);
        }

        public void OnMarketPosition(string BrokerSymbolName, string Account, int Contracts, double AvgPrice)
        {
            Print("market position {0} {1}: {2} @ {3}", BrokerSymbolName, Account, Contracts, AvgPrice);
        }

        public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value)
        {
            Print("position {0} {1} {2} = {3}", BrokerSymbolName, Account, positionAttributes[(int)Attribute], Value);
        }

        public void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value, string Currency)
        {
            Print("position {0} {1} {2} = {3} {4}", BrokerSymbolName, Account, positionAttributes[(int)Attribute], Value, Currency);
        }

        #endregion

        public override void Stop()
        {
            if (initialized)
            {
                Plugin.Disconnect();
                Plugin.Uninitialize();
            }
        }
    }
}
