using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ATPluginInterfaceInterop;
using Cubic.CSTC;
using Cubic.CSTC.TW;
using Fenvivia;

namespace MCTP
{
    public enum SMARTOCO_OrderState { Create, Send, Filled, Canceled }
    public enum SMARTOCO_OrderType { Single, OCO }

    public static class MCTPTools
    {
        // broker symbol names are "EXCHANGE.NAME"
        public static void MakeMCSymbolInfo2(ref MTPA_MCSymbolInfo2 info, string brokerSymbolName)
        {
            string s = brokerSymbolName ?? "";
            int dot = s.IndexOf('.');
            MarketSymbol m;
            bool known = MarketLoader.TryGet(s, out m);
            info.SymbolExchange = dot < 0 ? "" : s.Substring(0, dot);
            info.SymbolName = s.Substring(dot + 1);
            info.SymbolRoot = info.SymbolName;
            info.SymbolDescription = known ? m.Market + " " + info.SymbolName : s;
            info.SymbolCategory = known && m.Market == "台灣證券" ? MTPA_MCSymbolCategories.MTPA_MCSYMBOL_STOCKS : MTPA_MCSymbolCategories.MTPA_MCSYMBOL_FUTURES;
            info.BigPointValue = known ? m.BigPointValue : 1;
            info.MinMove = 1;
            info.PriceScale = known ? m.Tick : 1;
            info.UnsupportedFields = MTPA_SymbolFields.MTPA_SF_ALL;
        }
    }

    /// <summary>
    /// The broker plug-in on the OEM trading center: platform traders and orders mapped to broker traders and
    /// orders, limit and stop orders held in the wash machine until the price crosses them, OCO groups, positions.
    /// </summary>
    public class BaseImplMCTP : Fenvivia.BaseTradingCenter, MTPA_ITradingPlugin, MTPA_ITradingPlugin3, MTPA_ITradingPluginInfo,
        MTPA_ITradingPluginSymbology, MTPA_ITradingPluginSymbology3, MTPA_ITPSerializable, MTPA_ITraderPropertiesInfo,
        MTPA_ITradingPluginOrdersModify, MTPA_ITradingPluginOrders3Modify
    {
        class MCOrder
        {
            public int ID, TraderID, APOrderID;
            public string Symbol, Account;
            public MTPA_SOrder3 Order;
            public MTPA_OrdrsStatus State;
            public int Filled;
            public double AvgPrice;
        }

        static int lastMCOrderID;
        readonly string regKey, caption;
        readonly Icon icon;
        SpecificBrokerEnum specificBroker;
        LayoutType layout;
        bool professional, positionsRequested;
        string sendQueue, receiveQueue;
        MTPA_HOST_ITradingPluginEvents host;
        MTPA_HOST_ITradingPluginEvents3 host3;
        readonly WashMachine washMachine;
        readonly SortedList<int, MCTrader> mcTraders = new SortedList<int, MCTrader>();
        readonly SortedList<int, MCOrder> mcOrders = new SortedList<int, MCOrder>();
        readonly Dictionary<int, int> ap2mc = new Dictionary<int, int>();
        readonly SortedList<int, OCOOrder> ocoOrders = new SortedList<int, OCOOrder>();
        readonly Dictionary<string, int> subscribed = new Dictionary<string, int>();
        readonly SortedList<string, PositionInfo> positions = new SortedList<string, PositionInfo>();

        public BaseImplMCTP(string regKey, string logDir, string logName, Icon icon, string caption, bool unused)
            : base(logDir, logName)
        {
            this.regKey = regKey;
            this.icon = icon;
            this.caption = caption;
            washMachine = new WashMachine(this);
        }

        public void SetSpecificBroker(SpecificBrokerEnum broker) { specificBroker = broker; }
        public void SetLayout(LayoutType layout) { this.layout = layout; }
        public void SetProfessional() { professional = true; }
        public void setQueueName(string sendQueue, string receiveQueue) { this.sendQueue = sendQueue; this.receiveQueue = receiveQueue; }

        public virtual string PropertyWindowCLSID { get { return ""; } }
        public MTPA_OrdrsProcessingBasis OrdresProcessingBasis { get { return MTPA_OrdrsProcessingBasis.MTPA_ONE_ORDER_ONE_MESSAGE; } }

        #region connection

        public void Initialize(MTPA_HOST_ITradingPluginEvents Host)
        {
            host = Host;
            host3 = Host as MTPA_HOST_ITradingPluginEvents3;
            MCPropertyDlg.InitializePlugin(this);
        }

        public void Uninitialize()
        {
            if (IsConnected) Disconnect();
            host = null;
            host3 = null;
        }

        public void Connect(object ConnectionParams)
        {
            string user = Convert.ToString(ConnectionParams), error = "no broker";
            bool ok = Broker != null && Broker.Connect(user, out error);
            WriteLogMsg(MessageLevel.Info, "Connect " + user + ": " + (ok ? "OK" : error));
            StartPriceMoves(ok);
            if (host3 != null) host3.OnConnectionState(ok ? MTPA_ConnectionState.CS_CONNECTED : MTPA_ConnectionState.CS_DISCONNECTED, ok ? "Connected to " + Broker.Name : error);
            if (host != null) host.OnMessage(ok ? MTPA_MessageType.MP_MT_INFO : MTPA_MessageType.MP_MT_ERROR, ok ? MTPA_ErrorCodes.MP_EC_SUCCESS : MTPA_ErrorCodes.MP_EC_FAILED,
                ok ? caption + ": connected as " + user : caption + ": " + error);
        }

        public void Disconnect()
        {
            StartPriceMoves(false);
            if (Broker != null) Broker.Disconnect();
            washMachine.CleanPrice();
            if (host3 != null) host3.OnConnectionState(MTPA_ConnectionState.CS_DISCONNECTED, "Disconnected");
        }

        public bool IsConnected { get { return Broker != null && Broker.Connected; } }

        #endregion

        #region traders and orders

        public void CreateTrader(string BrokerSymbolName, int TraderID)
        {
            if (!mcTraders.ContainsKey(TraderID)) mcTraders.Add(TraderID, new MCTrader(TraderID));
        }

        public void DeleteTrader(int TraderID)
        {
            MCTrader t;
            if (!mcTraders.TryGetValue(TraderID, out t)) return;
            t.DeleteTrader(this);
            mcTraders.Remove(TraderID);
        }

        public int PlaceOrder(int TraderId, string BrokerSymbolName, object AdditionalParams, MTPA_SOrder Order)
        {
            throw new NotSupportedException();
        }

        public int PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order)
        {
            CreateTrader(BrokerSymbolName, TraderId);
            TraderAdditionalParams p = AdditionalParams as TraderAdditionalParams;
            if (string.IsNullOrEmpty(Account)) Account = p != null && p.Account != "" ? p.Account : (string)get_Property(TraderId, AdditionalParams, MTPA_TraderProperties.MP_TPRT_ACCOUNT);
            string strategy = p != null && p.StrategyName != "" ? p.StrategyName : "MC" + TraderId;
            MCTrader t = mcTraders[TraderId];
            APTrader apTrader = AddTrader(t.tryGetAPTraderID(Account, strategy, BrokerSymbolName), Account, BrokerSymbolName, strategy);
            MCOrder mo = new MCOrder { ID = ++lastMCOrderID, TraderID = TraderId, Symbol = BrokerSymbolName, Account = Account, Order = Order };
            mcOrders.Add(mo.ID, mo);
            if (Order.OCOGroupID != 0)
            {
                OCOOrder oco = new OCOOrder(TraderId, Order, Account, BrokerSymbolName, AdditionalParams) { MCOrderID = mo.ID, OCOGroupID = Order.OCOGroupID };
                oco.setType(SMARTOCO_OrderType.OCO);
                ocoOrders.Add(mo.ID, oco);
            }
            Send(mo, apTrader);
            return mo.ID;
        }

        SNewOrder ToSNewOrder(MCOrder mo, out string reject)
        {
            MTPA_SOrder3 o = mo.Order;
            SNewOrder s = new SNewOrder { Symbol_ = mo.Symbol, Qty_ = o.Quantity, Side_ = o.Action == MTPA_OrdrActn.MTOA_Sell ? OrderSide.osSell : OrderSide.osBuy,
                EntryType_ = o.Type == MTPA_OrdrType.MTPA_OrdrTypeNew ? OrderEntryType.oeNew : OrderEntryType.oeCover };
            reject = null;
            switch (o.Category)
            {
                case MTPA_OrdrCtgry.MTOC_Market: s.PType_ = OrderPType.ptMKT; break;
                case MTPA_OrdrCtgry.MTOC_Limit: s.PType_ = OrderPType.ptLMT; s.Price_ = o.LimitPrice; break;
                case MTPA_OrdrCtgry.MTOC_Stop: s.PType_ = OrderPType.ptSTP; s.Price_ = o.StopPrice; break;
                case MTPA_OrdrCtgry.StopLimit: s.PType_ = OrderPType.ptSTPLMT; s.Price_ = o.StopPrice; s.StopLimitPrice_ = o.LimitPrice; break;
                default: reject = "Unsupported order category: " + o.Category; break;
            }
            return s;
        }

        void Send(MCOrder mo, APTrader apTrader)
        {
            string reject;
            SNewOrder s = ToSNewOrder(mo, out reject);
            APOrder order;
            if (reject != null)
            {
                Post(delegate { Report(mo, MTPA_OrdrsStatus.MTPA_ORS_FAILED, 0, 0, mo.ID.ToString(), reject); });
                return;
            }
            if (s.PType_ == OrderPType.ptMKT)
                mo.APOrderID = PlaceOrder(apTrader, ref s, out order, out reject);
            else
            {
                mo.APOrderID = HoldOrder(apTrader, s, out order);
                if (Broker != null) Broker.Price(mo.Symbol);
                washMachine.AddOrders(new WashOrder(mo.TraderID, apTrader.ID, mo.ID, mo.APOrderID, s, mo.Symbol, mo.Account));
            }
            ap2mc[mo.APOrderID] = mo.ID;
            mcTraders[mo.TraderID].SaveAPOrder(apTrader.ID, mo.ID, mo.Symbol, mo.Symbol, mo.Symbol);
            OCOOrder oco;
            if (ocoOrders.TryGetValue(mo.ID, out oco)) oco.setState(SMARTOCO_OrderState.Send);
            if (reject != null)
                Post(delegate { Report(mo, MTPA_OrdrsStatus.MTPA_ORS_FAILED, 0, 0, mo.APOrderID.ToString(), reject); });
        }

        void Report(MCOrder mo, MTPA_OrdrsStatus state, int filled, double price, string brokerID, string message)
        {
            mo.State = state;
            mo.Filled = filled;
            mo.AvgPrice = price;
            if (host3 != null) host3.OnOrderState(mo.Symbol, mo.Account, mo.ID, mo.Order, state, filled, price, price, brokerID, message ?? "");
        }

        // a broker order's state, relayed to the platform order it stands for (WashMachine: rejected sends)
        public void OnOrderState(APTrader trader, string BrokerSymbolName, string Account, int APOrderID, MTPA_OrdrsStatus state,
            int filled, double avgPrice, double lastPrice, string brokerID, string message)
        {
            int mcID;
            MCOrder mo;
            if (!ap2mc.TryGetValue(APOrderID, out mcID) || !mcOrders.TryGetValue(mcID, out mo)) return;
            if (state == MTPA_OrdrsStatus.MP_OS_REJECTED) washMachine.setkDisableOrderState(mcID, WashOrderStatus.Rejected);
            Report(mo, state, filled, avgPrice, string.IsNullOrEmpty(brokerID) ? APOrderID.ToString() : brokerID, message);
        }

        // the wash machine sent a client order to the broker under a new broker id
        public void changAPOrderID(int MCOrderID, int newAPOrderID, int oldAPOrderID, bool isOCO)
        {
            MCOrder mo;
            if (!mcOrders.TryGetValue(MCOrderID, out mo)) return;
            ap2mc.Remove(oldAPOrderID);
            ap2mc[newAPOrderID] = MCOrderID;
            mo.APOrderID = newAPOrderID;
            washMachine.ChgAPOrderID(MCOrderID, newAPOrderID, oldAPOrderID);
            WriteLogMsg(MessageLevel.Info, string.Format("order {0}: broker id {1} -> {2}", MCOrderID, oldAPOrderID, newAPOrderID));
            Report(mo, MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED, 0, 0, newAPOrderID.ToString(), string.Format("broker order {0} replaced by {1}", oldAPOrderID, newAPOrderID));
        }

        public override bool ChkForWM(int MCOrderID)
        {
            MCOrder mo;
            APOrder order;
            return mcOrders.TryGetValue(MCOrderID, out mo) && TryGetOrder(mo.APOrderID, out order) && order.Held && !order.IsFinal;
        }

        protected override void OnBrokerOrder(APOrder order)
        {
            int mcID;
            MCOrder mo;
            WashOrderStatus ws;
            if (!ap2mc.TryGetValue(order.ID, out mcID) || !mcOrders.TryGetValue(mcID, out mo) || mo.APOrderID != order.ID) return;
            bool washed = washMachine.chkDisableOrderState(mcID, out ws);
            if (washed && ws == WashOrderStatus.CancelSending && order.State == APOrderState.Cancelled) return; // the wash machine's own cancel before it sends
            MTPA_OrdrsStatus state = MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED;
            switch (order.State)
            {
                case APOrderState.PartFilled: state = MTPA_OrdrsStatus.MTPA_ORS_PARTIALLY_FILLED; ws = WashOrderStatus.PartialFilled; break;
                case APOrderState.Filled: state = MTPA_OrdrsStatus.MTPA_ORS_FILLED; ws = WashOrderStatus.FullFilled; break;
                case APOrderState.Cancelled: state = MTPA_OrdrsStatus.MTPA_ORS_CANCELLED; ws = WashOrderStatus.Canceled; break;
                case APOrderState.Rejected: state = MTPA_OrdrsStatus.MTPA_ORS_FAILED; ws = WashOrderStatus.Rejected; break;
                default: ws = WashOrderStatus.Submitted; break;
            }
            if (washed)
            {
                washMachine.setkDisableOrderState(mcID, ws);
                if (ws == WashOrderStatus.Canceled) washMachine.RemoveOrder(mcID);
            }
            if (order.State == APOrderState.Filled) AddFill(mo, order);
            Report(mo, state, order.FilledQty, order.AvgPrice, order.ID.ToString(), order.Message);
            OCOOrder oco;
            if (!order.IsFinal || !ocoOrders.TryGetValue(mcID, out oco)) return;
            oco.setState(order.State == APOrderState.Filled ? SMARTOCO_OrderState.Filled : SMARTOCO_OrderState.Canceled);
            if (order.State != APOrderState.Filled) return;
            foreach (OCOOrder other in new List<OCOOrder>(ocoOrders.Values))
                if (other != oco && other.OCOGroupID == oco.OCOGroupID && other.MCTraderID == oco.MCTraderID && other.State == SMARTOCO_OrderState.Send)
                {
                    other.setState(SMARTOCO_OrderState.Canceled);
                    CancelOrder(other.MCTraderID, other.MCOrderID);
                }
        }

        public void CancelOrder(int TraderId, int OrderID)
        {
            MCOrder mo;
            APOrder order;
            BrokerCancelState r = BrokerCancelState.bcsNotFound;
            if (mcOrders.TryGetValue(OrderID, out mo) && TryGetOrder(mo.APOrderID, out order)) r = CancelOrder(order.Trader, order.ID);
            if ((r == BrokerCancelState.bcsNotFound || r == BrokerCancelState.bcsFinal) && host != null)
                host.OnMessage(MTPA_MessageType.MP_MT_WARNING, MTPA_ErrorCodes.MP_EC_FAILED, string.Format("order {0} cannot be cancelled", OrderID));
        }

        public MTPA_ModifiableOrderFields ModifiableFields { get { return MTPA_ModifiableOrderFields.MP_MOF_PRICE | MTPA_ModifiableOrderFields.MP_MOF_QUANTITY; } }

        public void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder Order, MTPA_ModifiableOrderFields Fields)
        {
            throw new NotSupportedException();
        }

        public void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields Fields)
        {
            MCOrder mo;
            APOrder order;
            string reject;
            if (!mcOrders.TryGetValue(OrderID, out mo) || !TryGetOrder(mo.APOrderID, out order) || order.IsFinal)
            {
                if (host != null) host.OnMessage(MTPA_MessageType.MP_MT_WARNING, MTPA_ErrorCodes.MP_EC_FAILED, string.Format("order {0} cannot be modified", OrderID));
                return;
            }
            mo.Order = Order;
            OCOOrder oco;
            if (ocoOrders.TryGetValue(OrderID, out oco)) oco.setModify(Order, Fields);
            SNewOrder s = ToSNewOrder(mo, out reject);
            if (order.Held)
            {
                order.Order = s;
                washMachine.ModifyDisableOrder(OrderID, s);
                Report(mo, MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED, 0, 0, order.ID.ToString(), "modified");
                return;
            }
            if (s.PType_ == OrderPType.ptSTPLMT) { s.PType_ = OrderPType.ptLMT; s.Price_ = s.StopLimitPrice_; } // sent when triggered: a limit at its limit price
            CancelOrder(order.Trader, order.ID);
            int newID = PlaceOrder(order.Trader, ref s, out order, out reject);
            if (reject == null) changAPOrderID(OrderID, newID, mo.APOrderID, false);
            else Report(mo, MTPA_OrdrsStatus.MTPA_ORS_FAILED, 0, 0, newID.ToString(), reject);
        }

        #endregion

        #region positions, accounts and updates

        PositionInfo Position(string account, string symbol)
        {
            PositionInfo p;
            if (!positions.TryGetValue(account + "|" + symbol, out p))
                positions.Add(account + "|" + symbol, p = new PositionInfo { BrokerSymbolName = symbol });
            return p;
        }

        void AddFill(MCOrder mo, APOrder order)
        {
            PositionInfo p = Position(mo.Account, mo.Symbol);
            int q = order.Order.Side_ == OrderSide.osBuy ? order.FilledQty : -order.FilledQty;
            p.Position += q;
            p.totalAmount_ = p.Position == 0 ? 0 : p.totalAmount_ + q * order.AvgPrice;
            p.CurrentPrice = order.LastPrice;
            if (positionsRequested) SendPosition(mo.Account, p);
        }

        void SendPosition(string account, PositionInfo p)
        {
            if (host3 == null) return;
            host3.OnMarketPosition(p.BrokerSymbolName, account, p.Position, p.AvgPrice);
            host3.OnPositionUpdates2(p.BrokerSymbolName, account, MTPA_PositionAttribites.PA_FLOATING_PL, p.OpenPL, "TWD");
        }

        public void RequestUpdates(MTPA_UpdatableItems UpdateCategory)
        {
            switch (UpdateCategory)
            {
                case MTPA_UpdatableItems.MP_UPDT_ORDERS:
                    foreach (MCOrder mo in mcOrders.Values)
                        Report(mo, mo.State, mo.Filled, mo.AvgPrice, mo.APOrderID.ToString(), "");
                    break;
                case MTPA_UpdatableItems.MP_UPDT_MARKETPOSITIONS:
                    positionsRequested = true;
                    foreach (KeyValuePair<string, PositionInfo> p in positions)
                        SendPosition(p.Key.Split('|')[0], p.Value);
                    break;
                case MTPA_UpdatableItems.MP_UPDT_ACCOUNTS:
                    foreach (string account in Accounts)
                    {
                        double pl = 0;
                        foreach (KeyValuePair<string, PositionInfo> p in positions)
                            if (p.Key.StartsWith(account + "|")) pl += p.Value.OpenPL;
                        if (host3 == null) continue;
                        host3.OnAccountUpdates(account, MTPA_AccountAttribites.MP_AA_BALANCE, Broker.Balance(account));
                        host3.OnAccountUpdates(account, MTPA_AccountAttribites.MP_AA_FLOATING_PL, pl);
                        host3.OnAccountUpdatesEx(account, "Currency", "TWD");
                    }
                    break;
            }
        }

        public void RequestMarketPosition(string BrokerSymbolName)
        {
            foreach (KeyValuePair<string, PositionInfo> p in positions)
                if (p.Value.BrokerSymbolName == BrokerSymbolName) SendPosition(p.Key.Split('|')[0], p.Value);
        }

        public string[] Accounts { get { return Broker == null ? new string[0] : Broker.Accounts; } }
        public string[] AccountNames { get { return Accounts; } }

        public object get_Property(int TraderId, object AdditionalParams, MTPA_TraderProperties Property)
        {
            TraderAdditionalParams p = AdditionalParams as TraderAdditionalParams;
            if (p != null && !string.IsNullOrEmpty(p.Account)) return p.Account;
            return Accounts.Length > 0 ? Accounts[0] : null;
        }

        #endregion

        #region real time and symbology

        public void SubscribeToRT(string BrokerSymbolName)
        {
            int n;
            subscribed.TryGetValue(BrokerSymbolName, out n);
            subscribed[BrokerSymbolName] = n + 1;
            double price = Broker == null ? double.NaN : Broker.Price(BrokerSymbolName);
            if (!double.IsNaN(price) && host != null) host.OnRealTime(BrokerSymbolName, MTPA_RTPriceType.MTPA_RTT_LAST, price);
        }

        public void UnsubscribeFromRT(string BrokerSymbolName)
        {
            int n;
            if (subscribed.TryGetValue(BrokerSymbolName, out n) && --n > 0) subscribed[BrokerSymbolName] = n;
            else subscribed.Remove(BrokerSymbolName);
        }

        protected override void OnBrokerPrice(string symbol, double price)
        {
            washMachine.setCorrentPrice(symbol, price);
            foreach (KeyValuePair<string, PositionInfo> p in positions)
                if (p.Value.BrokerSymbolName == symbol)
                {
                    p.Value.CurrentPrice = price;
                    if (positionsRequested && host3 != null && p.Value.Position != 0)
                        host3.OnPositionUpdates2(symbol, p.Key.Split('|')[0], MTPA_PositionAttribites.PA_FLOATING_PL, p.Value.OpenPL, "TWD");
                }
            if (subscribed.ContainsKey(symbol) && host != null) host.OnRealTime(symbol, MTPA_RTPriceType.MTPA_RTT_LAST, price);
        }

        public string get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbolInfo)
        {
            throw new NotSupportedException();
        }

        public string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            return string.IsNullOrEmpty(MCSymbolInfo.SymbolExchange) ? MCSymbolInfo.SymbolName : MCSymbolInfo.SymbolExchange + "." + MCSymbolInfo.SymbolName;
        }

        public MTPA_MCSymbolInfo2 get_MCSymbolInfo(string BrokerSymbolName)
        {
            MarketSymbol m;
            if (!MarketLoader.TryGet(BrokerSymbolName, out m)) throw new ArgumentException("Unknown symbol " + BrokerSymbolName);
            MTPA_MCSymbolInfo2 info = new MTPA_MCSymbolInfo2();
            MCTPTools.MakeMCSymbolInfo2(ref info, BrokerSymbolName);
            return info;
        }

        #endregion

        #region serialisation

        public byte[] SerializeConnectionParams(object Val) { return Encoding.UTF8.GetBytes(Convert.ToString(Val)); }
        public object DeSerializeConnectionParams(byte[] Stream) { return Encoding.UTF8.GetString(Stream); }

        public byte[] SerializeTraderAdditionalParams(object Val)
        {
            if (Val == null) return new byte[0];
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, Val);
                return ms.ToArray();
            }
        }

        public object DeSerializeTraderAdditionalParams(byte[] Stream)
        {
            if (Stream == null || Stream.Length == 0) return null;
            using (MemoryStream ms = new MemoryStream(Stream))
                return new BinaryFormatter().Deserialize(ms);
        }

        #endregion
    }
}
