/*
 * Adapts an LMAX server proxy to a host trading platform through COM plugin interfaces. The host
 * calls Initialize, then Connect with serialized login parameters, and later places, modifies and
 * cancels orders and asks for account, order and position updates. Order commands run
 * synchronously on a window-message active object. Proxy events (ticks, connection changes, and
 * order, account and position collection changes) are posted asynchronously onto that same channel
 * before they reach the host's event sinks. An OrderTable links host order ids to broker ids and
 * carries modify-as-cancel-then-replace. Quantities are rescaled between host contracts and broker
 * lots with each instrument's lot size, and real-time subscriptions are reference-counted per
 * symbol.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using ATPluginInterfaceInterop;
using LMAX.Common;
using LMAX.Server.Proxy;
using IxteTo.ActiveObject;

namespace LMAX.TradingPlugin
{
    /// <summary>
    /// One object implements the host's plugin, symbology, serialization, trader-property,
    /// order-modify and info interfaces, exposed to COM with an auto-dual class interface and a
    /// fixed GUID and ProgID.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("e95d3559-2ffb-4f92-8451-ec7fcebbd083"), ProgId("TALLALIO64.LMAXTradingPlugin.1"), ComVisible(true)]
    public sealed class TradingPlugin : Common.Utils.MarshalByRefObjectInfiniteLifeTime, MTPA_ITradingPlugin, MTPA_ITradingPlugin3, MTPA_ITradingPluginInfo, 
        MTPA_ITradingPluginSymbology, MTPA_ITradingPluginSymbology3,
        MTPA_ITPSerializable, MTPA_ITraderPropertiesInfo, MTPA_ITradingPluginOrdersModify, 
        MTPA_ITradingPluginOrders3Modify, MTPA_ITradingPluginInfo2, MTPA_ITradingPluginInfo3
    {
        /// <summary>
        /// Order bookkeeping shared by the place, modify, cancel and notification paths; it is
        /// built with a back-reference to this plugin.
        /// </summary>
        private readonly OrderTable m_Orders;
        /// <summary>
        /// Cache from instrument id to broker symbol, filled by Instrument_id and by successful
        /// BrokerSymbol lookups; entries are never removed.
        /// </summary>
        private readonly Dictionary<long, string> m_id_2_symbol = new Dictionary<long, string>();
        /// <summary>
        /// Reference count of real-time subscriptions per broker symbol; a key is present only
        /// while at least one subscription is held.
        /// </summary>
        private readonly Dictionary<string, int> m_subscribed_symbols = new Dictionary<string, int>();
        /// <summary>
        /// Last position sent to the host for each symbol, already in contracts, used to suppress
        /// unchanged updates; cleared on every positions resubscribe.
        /// </summary>
        private readonly Dictionary<string, Position> m_positions = new Dictionary<string, Position>();
        /// <summary>
        /// Snapshot of the account list taken by the last account-property query.
        /// </summary>
        private Account[] m_accounts;
        private MTPA_HOST_ITradingPluginEvents m_adviser;
        /// <summary>
        /// The same host object as m_adviser, cast in Initialize to the version-3 events interface
        /// used for order, account, position and connection callbacks.
        /// </summary>
        private MTPA_HOST_ITradingPluginEvents3 m_adviser3;
        /// <summary>
        /// Thread on which commands run and notifications are delivered; null before Initialize and
        /// after Uninitialize, and _async drops work while it is null.
        /// </summary>
        private ActiveObject m_channel;
        /// <summary>
        /// Login parameters from the last Connect; the lazily built proxy reads them, so Connect
        /// must set them before the proxy is first touched.
        /// </summary>
        private LoginParams m_conn_params;
        /// <summary>
        /// Created on demand by Impl and disposed and nulled by _free_impl, so the next access
        /// after that builds a fresh proxy from the current m_conn_params.
        /// </summary>
        private LMAXServerProxy m_impl;
        /// <summary>
        /// Set from the login state right after Connect and cleared by Disconnect; IsConnected also
        /// checks the live login state.
        /// </summary>
        private bool m_is_connected;

        /// <summary>
        /// Whether the collection event handlers for accounts, orders and positions are attached,
        /// so each Resubscribe method attaches only once and UnSubscribeAll detaches only what was
        /// attached.
        /// </summary>
        private bool subscribed_accounts;
        private bool subscribed_orders;
        private bool subscribed_positions;

        /// <summary>
        /// The order table needs this instance, so it is built in the constructor rather than in a
        /// field initializer.
        /// </summary>
        public TradingPlugin() { m_Orders = new OrderTable(this);  }
        
        /// <summary>
        /// Reaching the trading service goes through Impl, which creates the proxy if none exists
        /// yet.
        /// </summary>
        private ITrading Trading { get { return Impl.Service.Trading; } }
        private LMAXServerProxy Impl
        {
            get
            {
                // The proxy is built on first use after construction, after Connect frees the old
                // one, or after any _free_impl.
                if (ReferenceEquals(null, m_impl))
                {
                    m_impl = new LMAXServerProxy(m_conn_params, false); //true - auto_reconnect
                }
                return m_impl;
            }
        }

        /// <summary>
        /// The channel is started before the sinks are stored. The direct cast throws
        /// InvalidCastException when the host does not implement the version-3 events interface.
        /// </summary>
        public void Initialize(MTPA_HOST_ITradingPluginEvents Host)
        {
            Trace.TraceInformation("Start initializing instance {0}",GetHashCode());
            m_channel = new ActiveObjectOnWindowMessages(true);
            m_channel.Start();
            m_adviser = Host;
            m_adviser3 = (MTPA_HOST_ITradingPluginEvents3) Host;
            Trace.TraceInformation("Initializing instance {0} success", GetHashCode());
        }
        /// <summary>
        /// Host sinks are released first, then the proxy is freed (which detaches its handlers),
        /// and only then is the channel stopped, so any later _async call becomes a no-op. Calling
        /// this without a prior Initialize fails on the null channel.
        /// </summary>
        public void Uninitialize()
        {
            Trace.TraceInformation("Start UNinitializing instance {0}", GetHashCode());
            Utils.FinalReleaseComRef(ref m_adviser);
            Utils.FinalReleaseComRef(ref m_adviser3);
            _free_impl();
            m_channel.Stop();
            m_channel.Dispose();
            m_channel = null;
            Trace.TraceInformation("UnInitializing instance {0} success", GetHashCode());
        }
        public void Connect(object ConnectionParams)
        {
            // Connection parameters arrive as an object whose string form is parsed into
            // LoginParams; DeSerializeConnectionParams hands that same string back to the host.
            var cp = Utils.FromString<LoginParams>(ConnectionParams.ToString());
            m_conn_params = cp;
            // Any previous proxy is disposed so that Impl below builds a new one from the new
            // parameters.
            _free_impl();
            try
            {
                // Login comes first and the state handler is attached only after it succeeds. If
                // login throws, an error message is posted to the host and the exception is
                // rethrown to the COM caller, so no connection state is reported.
                Impl.Service.Connection.AccureLogin();
                Impl.Service.Connection.ConnectionStateChanged += Connection_ConnectionStateChanged;
                m_is_connected = Impl.Service.Connection.IsLoggedIn;
            }
            catch (Exception e)
            {
                _async(() => m_adviser.OnMessage(MTPA_MessageType.MP_MT_ERROR, MTPA_ErrorCodes.MP_EC_FAILED, e.Message));
                throw;
            }
            // Reports the login state read immediately after login, not later changes.
            m_adviser3.OnConnectionState(m_is_connected ? MTPA_ConnectionState.CS_CONNECTED : MTPA_ConnectionState.CS_DISCONNECTED, "Connected to LMAX");
        }

        /// <summary>
        /// The work is posted onto the channel, so host callbacks come from the channel thread
        /// rather than the thread that raised the event.
        /// </summary>
        public void Connection_ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
        {
            _async(() =>
                       {
                           // CS2MTPA_CS throws for an unmapped state; that happens inside the
                           // posted delegate, not in this handler.
                           m_adviser3.OnConnectionState(CS2MTPA_CS(_new_state), string.Format("Connection state changed. New is {0}", _new_state));
                           switch (_new_state)
                           {
                               case ConnectionState.Connected:
                                   m_adviser.OnMessage(MTPA_MessageType.MP_MT_INFO, MTPA_ErrorCodes.MP_EC_SUCCESS, "Connection established.");
                                   break;
                               case ConnectionState.Disconnected:
                                   m_adviser.OnMessage(MTPA_MessageType.MP_MT_INFO, MTPA_ErrorCodes.MP_EC_SUCCESS, "Disconnected.");
                                   break;
                               case ConnectionState.ReConnecting:
                                   m_adviser.OnMessage(MTPA_MessageType.MP_MT_WARNING, MTPA_ErrorCodes.MP_EC_SUCCESS, "Reconnecting ...");
                                   break;
                           }
                       });
        }

        /// <summary>
        /// Maps the three known proxy states one to one; any other value throws
        /// NotSupportedException.
        /// </summary>
        private static MTPA_ConnectionState CS2MTPA_CS(ConnectionState _new_state)
        {
            switch (_new_state)
            {
                case ConnectionState.Connected:
                    return MTPA_ConnectionState.CS_CONNECTED;
                case ConnectionState.Disconnected:
                    return MTPA_ConnectionState.CS_DISCONNECTED;
                case ConnectionState.ReConnecting:
                    return MTPA_ConnectionState.CS_RECONNECTING;
                default:
                    throw new NotSupportedException(string.Format("unknown connection state {0}", _new_state));
            }
        }

        /// <summary>
        /// Real-time subscriptions are dropped while the proxy still exists, because GetRequest
        /// needs its symbol finder. The host is then told it is disconnected, and the proxy is
        /// freed last.
        /// </summary>
        public void Disconnect()
        {
            UnsubscribeFromRTAll();
            m_adviser3.OnConnectionState(MTPA_ConnectionState.CS_DISCONNECTED, "Disconnected from LMAX");
            m_is_connected = false;
            _free_impl();
        }

        /// <summary>
        /// Trader creation and deletion are no-ops. The legacy PlaceOrder and ModifyOrder overloads
        /// that take version-1 order types throw, so only the version-3 entry points work.
        /// </summary>
        public void CreateTrader(string BrokerSymbolName, int _TraderID) { }
        public void DeleteTrader(int _TraderID) { }
        public int PlaceOrder(int TraderId, string BrokerSymbolName, object AdditionalParams, MTPA_SOrder Order)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Cancellation runs synchronously on the channel, serialized with the place, modify and
        /// notification work.
        /// </summary>
        public void CancelOrder(int TraderId, int OrderID) {
            m_channel.DoSync(() => CancelOrderImpl(TraderId, OrderID)); 
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so after Disconnect (m_is_connected false) the proxy is
        /// not recreated just to answer this.
        /// </summary>
        public bool IsConnected {  get { return m_is_connected && Impl.Service.Connection.IsLoggedIn; } }
        /// <summary>
        /// Runs PlaceOrderImpl on the channel and returns the host order id it produced, including
        /// for rejected orders.
        /// </summary>
        public int PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order)
        {
            return m_channel.DoSync(() => PlaceOrderImpl(TraderId, BrokerSymbolName, Account, AdditionalParams, Order));
        }
        /// <summary>
        /// Each category attaches its collection handlers once and then re-sends a full snapshot to
        /// the host; any other category throws ArgumentOutOfRangeException.
        /// </summary>
        public void RequestUpdates(MTPA_UpdatableItems _update_cat)
        {
            switch (_update_cat)
            {
                case MTPA_UpdatableItems.MP_UPDT_MARKETPOSITIONS:
                    ResubscribePositions();
                    break;
                case MTPA_UpdatableItems.MP_UPDT_ACCOUNTS:
                    ResubscribeAccounts();
                    break;
                case MTPA_UpdatableItems.MP_UPDT_ORDERS:
                    ResubscribeOrders();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("_update_cat");
            }
        }

        /// <summary>
        /// Turns one broker order update into a host order-state callback. It rescales quantities
        /// to contracts, drops duplicate final states, updates the order table, notifies the host,
        /// finalizes or re-places the order as the table decides, and starts a real-time feed for a
        /// newly seen symbol.
        /// </summary>
        private void NotifyOrderImpl(Order order)
        {
            string brSymbol = BrokerSymbol(order.InstrumentId);
            bool b = !String.IsNullOrEmpty(brSymbol);
            Instrument instr;
            if (b)
            {
                // Пересчитываем лоты в контракты.
                instr = SymbolFinder.GetByName(brSymbol);
                order = order.Clone(); // the core's own object stays in lots
                // Quantity and filled quantity are rescaled from lots to contracts with the
                // instrument's lot size, on the clone only.
                order.Quantity = Utils.NormalizeQty(brSymbol, order.Quantity, instr.LotSize);
                order.FilledQuantity = Utils.NormalizeQty(brSymbol, order.FilledQuantity, instr.LotSize);
            }
            else
            {
                // No broker symbol was found for the instrument id: an assertion naming that id is
                // raised, and the order continues unscaled.
                Trace.Assert(!String.IsNullOrEmpty(brSymbol),"NotifyOrderImpl not found Broker Symbol for instrunetID ["+order.InstrumentId.ToString()+"]");
            }
            // Final broker ids are recorded, so a second final update for the same broker order
            // stops here. For example, two Filled events for one broker id: the first is recorded
            // and passes, the second returns.
            if (order.IsFinalState && !String.IsNullOrEmpty(order.BrokerOrderId)) // a rejected order has no broker id
            {
                if (m_Orders.IsFinalizedOrder(order.BrokerOrderId))
                {
                    Trace.TraceWarning("!!!ALARMA!!! Order BrokerID [{0}] already FINALIZED", order.OrderId);
                    return;
                }
                m_Orders.AddFinalizedBroker(order.BrokerOrderId);
            }

            SActiveOrder.eModeAction eMode;
            // The table applies the update, returns the host order id, and reports an action mode;
            // eOASkip means the table refused the update.
            int mcID = m_Orders.OnAOState(order, out eMode);
            if (eMode == SActiveOrder.eModeAction.eOASkip)
            {
                Trace.TraceWarning("!!!ALARMA!!! Order BrokerID [{0}] already FINALIZED", order.OrderId);
                return;
            }
            SActiveOrder aO = m_Orders.ActiveOrder(mcID);
            // The symbol is taken from the stored active order rather than from the incoming
            // broker order.
            string Broker_symbol = BrokerSymbol(aO.SymbolID);
            b = !String.IsNullOrEmpty(Broker_symbol);
            var bID = order.BrokerOrderId;
            if (b)
            {
                // When the broker has not assigned an id, the host order id as a string is sent as
                // the broker-specific id.
                if (String.IsNullOrEmpty(bID)) bID = mcID.ToString();
                // The average fill price is passed in both price arguments.
                m_adviser3.OnOrderState(Broker_symbol, aO.Account, mcID, aO.Order3, aO.State, aO.Filled, aO.FilledPriceD, aO.FilledPriceD, bID, order.RejectReason);
                Trace.TraceInformation("NotifyOrderImpl Symbol={0}, Account={1}, MC_ID={2}, BrID={6}, State={3}, Filed={4}, Avg={5}, msg={7}", Broker_symbol, aO.Account, aO.MC_ID, aO.State, aO.Filled, aO.FilledPriceD, bID, order.RejectReason);
            }
            // Finalization follows the host notification, so the notification above still reads
            // the live active order.
            if (aO.is_final)
                m_Orders.FinalizeOrder(mcID);
            // eOMPlace means the cancel leg of a modify has completed, so the replacement order is
            // placed now.
            if (eMode == SActiveOrder.eModeAction.eOMPlace) // place for replace
                OrderActionRePlace(mcID, aO);
            
            // The first order seen for a symbol starts a real-time subscription; SubscribeToRT
            // throws COMException for a symbol the finder does not know.
            if (b && (!m_subscribed_symbols.ContainsKey(Broker_symbol)))// check for start subscription on symbol
                SubscribeToRT(Broker_symbol); 
        }
        
        /// <summary>
        /// Place for modify
        /// </summary>
        public void OrderActionRePlace(int mc_id ,SActiveOrder ao)
        {
            // price and qty already are changed, mode is OMPlace
            // only symbol name is not changed
            Instrument instr = SymbolFinder.GetByName(ao.Symbol); 
            // Second leg of a modify: the active order already holds the new price and quantity,
            // so its place parameters are rescaled from contracts to lots and sent as a new broker
            // order.
            OrderPlaceParams opp = ao.OrderPlaceParams;
            opp.Conracts = Utils.MiniLotsQty(ao.Symbol, opp.Conracts, instr.LotSize);
            // The replacement's broker id is stored in the active order, and the table entry is
            // replaced so later broker events map back to the same host order id. An exception
            // from PlaceOrder propagates out of NotifyOrderImpl.
            ao.BrokerID = Trading.PlaceOrder(opp);
            Trace.TraceInformation("Place for modify MCID={0}, BRID={1}", 
                mc_id, ao.BrokerID);
            m_Orders.ReplaceAO(mc_id,ao);
        }
        
        /// <summary>
        /// Notify MC
        /// here active orers must be filled
        /// </summary>
        /// 
        private void NotifyOrderImpl1(SActiveOrder ao)
        {
            // Used by the modify path when no cancel is needed; null orders and orders in the
            // CHANGED state are not reported.
            if (ao == null) return;
            if (ao.State == MTPA_OrdrsStatus.MP_OS_CHANGED) return;
            string brSymbol = BrokerSymbol(ao.SymbolID);
            if (!String.IsNullOrEmpty(brSymbol))
            {
                var bID = ao.BrokerSpecificID;
                // As in NotifyOrderImpl, the host order id stands in for a missing broker-specific
                // id.
                if (String.IsNullOrEmpty(bID))  bID = ao.MC_ID.ToString();
                m_adviser3.OnOrderState(brSymbol, ao.Account, ao.MC_ID, ao.Order3, ao.State, ao.Filled, ao.FilledPriceD, ao.FilledPriceD, bID, "");
                Trace.TraceInformation("NotifyOrderImpl1 Symbol={0}, Account={1}, MC_ID={2}, BrID={6}, State={3}, Filed={4}, Avg={5}", brSymbol, ao.Account, ao.MC_ID, ao.State, ao.Filled, ao.FilledPriceD, bID);
            }
        }


        /// <summary>
        /// Must be called if any changes, and notify (called in any cases)
        /// </summary>
        /// <param name="OrderID"></param>
        /// <param name="BrokerSymbolName"></param>
        /// <param name="Account"></param>
        /// <param name="Order"></param>
        /// <param name="fFields"></param>
        private void ModifyOrderImpl(int OrderID, string BrokerSymbolName, string Account, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields)
        {
            // b stays true unless the table changed the order in place. In the catch, true means
            // the active order must be re-read from the table; false means ao already holds the
            // table's copy.
            SActiveOrder ao = null; bool b = true;
            try
            {
                // Builds the requested version of the order under the same host id; Instrument_id
                // also caches the id-to-symbol mapping.
                ao = new SActiveOrder(Order, BrokerSymbolName, Account, Instrument_id(BrokerSymbolName)){MC_ID = OrderID};
                Trace.TraceInformation("Modify order MCID={0}, BRID={1} Action={2},  Category={3}, Price={4}, QTY={5}", OrderID, ao.BrokerID, ao.Order3.Action, ao.Order3.Category, ao.IsStopOrder() ? ao.Order3.StopPrice : ao.Order3.LimitPrice, ao.Order3.Quantity);
                // eOMCancel means the modify is carried out as cancel-then-replace: the current
                // broker order is cancelled here, and the new one is placed from NotifyOrderImpl
                // when the table later returns eOMPlace.
                if (SActiveOrder.eModeAction.eOMCancel == m_Orders.ModifyOrder(ao, fFields))
                {
                    Trace.TraceInformation("Canceling for modify MCID={0}, BRID={1}", OrderID, m_Orders.ActiveOrder(OrderID).BrokerID);
                    Trading.CancelOrder(m_Orders.ActiveOrder(OrderID).BrokerID);
                }
                else
                {
                    // Otherwise the table changed the order in place and the host is told
                    // directly.
                    b = false;
                    ao = m_Orders.ActiveOrder(OrderID);
                    NotifyOrderImpl1(ao);
                }
            }
            catch (Exception e)
            { // in this case modify is failed we have already place new order, - must has ID Rejected
                // On failure the old price and quantity are restored and the order is
                // re-registered under the same host and broker ids. The host then receives a
                // CANCELED state carrying the exception message.
                if (b)  ao = m_Orders.ActiveOrder(OrderID);
                if (ao != null) // here if active order existed , restore price and qty  and set to OMCancel -
                {
                    ao.RestoreOldOrder();
                    Trace.TraceWarning("Failed modify, restore old order: MCID={0}, BRID={1} msg={2}", OrderID, ao.BrokerID, e.Message);
                    m_Orders.OnNewActiveOrder(OrderID, ao.BrokerID, ao);
                    OnOrderState(OrderID, ao.BrokerID, MTPA_OrdrsStatus.MP_OS_CANCELED, ao.BrokerSpecificID, BrokerSymbolName, Account, ao.Order3, e.Message);
                }
            }
        }
        /// <summary>
        /// Runs on the channel. Every failure, including an unknown symbol, an unsupported category
        /// or a broker error, is caught and turned into a REJECTED state rather than thrown to the
        /// host.
        /// </summary>
        public int PlaceOrderImpl(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order)
        {
            try
            {
                // Subscribing first makes an unknown symbol throw COMException from GetRequest
                // before anything is sent to the broker.
                if (!m_subscribed_symbols.ContainsKey(BrokerSymbolName)) 
                    SubscribeToRT(BrokerSymbolName);
                var AO = new SActiveOrder(Order,BrokerSymbolName,Account,Instrument_id(BrokerSymbolName));
                // An unsupported category is thrown as a plain exception and becomes the rejection
                // below.
                if (!AO.IsSupportedOrder()) // if Place order form supported throw exception 
                {
                    var s =  "Unsupported order category: " + Order.Category; 
                    throw new Exception(s); 
                }
                // Пересчитываем qty из контрактов в лоты
               
                Instrument instr = SymbolFinder.GetByName(BrokerSymbolName);
                OrderPlaceParams opp = AO.OrderPlaceParams;
                // The host quantity in contracts is rescaled to lots with the instrument's lot
                // size before placing.
                opp.Conracts = Utils.MiniLotsQty(BrokerSymbolName, opp.Conracts, instr.LotSize);

                string brk_ID = Trading.PlaceOrder(opp);
                // The table registers the broker id and returns the new host order id that the
                // host will use for later modify and cancel calls.
                int mc_id = m_Orders.OnNewActiveOrder(brk_ID, AO);
                Trace.TraceInformation("Place order MCID={0}, BRID={1}, Action={2},  Category={3}, Price={4}, QTY={5}", mc_id, brk_ID, AO.Order3.Action, AO.Order3.Category, AO.IsStopOrder() ? AO.Order3.StopPrice : AO.Order3.LimitPrice, AO.Order3.Quantity);
                return mc_id;
            }
            catch (Exception e) // if order factory throw exception
            {
                // A fresh host order id is allocated so the host still gets an id, and the
                // REJECTED state is posted to the channel rather than reported inline.
                int mc_id = OrderUtils.Get_NextMC_ID();
                _async(() => OnOrderStateMC(MTPA_OrdrsStatus.MP_OS_REJECTED, mc_id, BrokerSymbolName, Account, Order, e.Message));
                Trace.TraceError("Placed order Rejected MCID={0}, Action={1},  Category={2},SPrice={3} LPrice={4}, QTY={5}", mc_id, Order.Action, Order.Category,Order.StopPrice,Order.LimitPrice, Order.Quantity);
                return  mc_id;
            }
        }

        /// <summary>
        /// Only the account currency is sent, as an extended string attribute keyed by account id.
        /// </summary>
        private void NotifyCuurencyImpl(Account acc)
        {
            m_adviser3.OnAccountUpdatesEx(acc.ID, "Currency", acc.Currency);
        }
        private void NotifyAllCurrency(IEnumerable<Account> accs)
        {
            _async(()=> { foreach (var acc in accs) NotifyCuurencyImpl(acc); });
        }
        /// <summary>
        /// Skipped when there is no version-3 sink. Available-for-trade is sent under both
        /// attribute codes, and decimal amounts are cast to double.
        /// </summary>
        private void NotifyBalanceImpl(AccountBalance balance)
        {
            if (ReferenceEquals(null, m_adviser3)) return;
            m_adviser3.OnAccountUpdates(balance.ID, MTPA_AccountAttribites.MP_AA_AVAILABLE_FOR_TRADE2, (double)balance.Available2Trade);
            m_adviser3.OnAccountUpdates(balance.ID, MTPA_AccountAttribites.MP_AA_AVAILABLE_FOR_TRADE, (double)balance.Available2Trade);
            m_adviser3.OnAccountUpdates(balance.ID, MTPA_AccountAttribites.MP_AA_BALANCE, (double)balance.Balance);
            m_adviser3.OnAccountUpdates(balance.ID, MTPA_AccountAttribites.MP_AA_FLOATING_PL, (double)balance.UnrealisedProfitAndLoss);
            m_adviser3.OnAccountUpdates(balance.ID, MTPA_AccountAttribites.MP_AA_MARGIN, (double)balance.Margin);
            m_adviser3.OnAccountUpdates(balance.ID, MTPA_AccountAttribites.MP_AA_MARGIN_UTIL, (double)balance.MarginPrcnt);
            m_adviser3.OnAccountUpdatesEx(balance.ID, "Currency", balance.Currency);
        }
        private void NotifyAllBalances(IEnumerable<AccountBalance> accounts)
        {
            _async(() => { foreach (var ab in accounts) NotifyBalanceImpl(ab); });
        }
        
        /// <summary>
        /// Sends a position to the host: it clones the position, rescales the market position from
        /// lots to contracts, makes sure ticks flow for the symbol, and sends only what differs
        /// from the last cached copy.
        /// </summary>
        private void NotifyPositionImpl(Position position)
        {
            var instr = SymbolFinder.GetByName(position.Instrument.Name);

            // An unknown symbol is only logged; the code continues with Instrument.Empty and its
            // lot size.
            if (instr == Instrument.Empty) 
                Trace.TraceWarning("NotifyPositionImpl: Symbol [{0}] not founded in Symbology", position.Instrument.Name);
            position = position.Clone(); // the core's own object stays in lots
            // Only the clone is rescaled, so the core's position keeps its lots.
            position.MP = Utils.NormalizeQty(position.Instrument.Name, position.MP, instr.LotSize);
            
            if(!m_subscribed_symbols.ContainsKey(position.Instrument.Name))
                SubscribeToRT(position.Instrument.Name);
            
            if (ReferenceEquals(null, m_adviser3)) return;
            Position current;
            if (m_positions.TryGetValue(position.Instrument.Name, out current))
            {
                bool pos_ch = false;
                // Example: cached MP 2 and average 1.10; a new update with MP 2, average 1.10 and
                // a different open P&L sends only the floating P&L update, not a position message.
                if (position.AvgPrice != current.AvgPrice // to prevent update any who does not chnge data
                    || position.MP != current.MP)
                {
                    // The contract quantity is truncated to int for the host.
                    m_adviser3.OnMarketPosition(position.Instrument.Name, position.AccountID.ToString(), (int) position.MP, position.AvgPrice);
                    pos_ch = true;
                }
                if (position.OpenPL != current.OpenPL)
                    m_adviser3.OnPositionUpdates2(
                        position.Instrument.Name, position.AccountID.ToString(), MTPA_PositionAttribites.PA_FLOATING_PL,
                        position.OpenPL, position.Instrument.Currency);
                if(pos_ch) Trace.TraceInformation("NotifyPositionImpl {0} MP={1}, Avg={2}",position.Instrument.Name, (int)position.MP, position.AvgPrice);
            }
            else
            {
                // First sighting of a symbol, or first after a resubscribe cleared the cache:
                // position and floating P&L are both sent unconditionally.
                m_adviser3.OnMarketPosition(position.Instrument.Name, position.AccountID.ToString(), (int)position.MP, position.AvgPrice);
                m_adviser3.OnPositionUpdates2(position.Instrument.Name, position.AccountID.ToString(), MTPA_PositionAttribites.PA_FLOATING_PL,  position.OpenPL, position.Instrument.Currency);
                Trace.TraceInformation("NotifyPositionImpl {0} MP={1}, Avg={2}", position.Instrument.Name, (int)position.MP, position.AvgPrice);
            }
            // The cache stores the contract-scaled clone, so the next comparison uses the same
            // units.
            m_positions[position.Instrument.Name] = position;
        }
        private void NotifyAllPositions(IEnumerable<Position> positions)
        {
            _async(()=>{ foreach (var pp in positions) NotifyPositionImpl(pp);});
        }
        /// <summary>
        /// Reports an order state without fills. A host id of zero or less is resolved from the
        /// broker id through the table, and an empty broker-specific id is replaced by the host id.
        /// </summary>
        private void OnOrderState(int _mc_id, string brok_id, MTPA_OrdrsStatus status, string brok_spec_id, string Broker_symbol, string account, MTPA_SOrder3 order3, string msg)
        {
            if(!ReferenceEquals(null,m_adviser3))
            {
                Trace.TraceInformation("OnOrderState MCID={0}, BRID={1}, Status={2} Action={3},  Category={4}, SPrice={5}, LPrice{6}, QTY={7}, FQTY={8}, AFP={9}, msg={10}", _mc_id, brok_id, status, order3.Action, order3.Category, order3.StopPrice, order3.LimitPrice, order3.Quantity, 0, 0, msg);
                int mc_id = _mc_id;
                if (mc_id <= 0) mc_id = m_Orders.GetMCID(brok_id);
                
                if (String.IsNullOrEmpty(brok_spec_id)) brok_spec_id = mc_id.ToString();
                // The order is normalized before being sent; filled quantity and both prices are
                // reported as zero.
                m_adviser3.OnOrderState(Broker_symbol , account , mc_id, OrderUtils.NormalizeOrder3(order3), status , 0, 0.0 , 0.0, brok_spec_id, msg);
            }
        }
        /// <summary>
        /// Only MC must be called
        /// </summary>
        private void OnOrderStateMC(MTPA_OrdrsStatus status, int mc_id, string Broker_symbol, string account, MTPA_SOrder3 order3, string msg)
        {
            // Used for rejections that never reached the broker, so the host id doubles as the
            // broker-specific id.
            if (!ReferenceEquals(null, m_adviser3))
            {
                Trace.TraceInformation("OnOrderState MCID={0}, BRID={1}, Status={2} Action={3},  Category={4}, SPrice={5}, LPrice{6}, QTY={7}, FQTY={8}, AFP={9}, msg={10}", mc_id, "", status, order3.Action, order3.Category, order3.StopPrice, order3.LimitPrice, order3.Quantity, 0, 0, msg);
                m_adviser3.OnOrderState(Broker_symbol, account, mc_id, OrderUtils.NormalizeOrder3(order3), status, 0, 0.0, 0.0, mc_id.ToString(), msg);
            }
        }
        
        /// <summary>
        /// Snapshots pass exclude_finalized true, which skips orders already in a final state. Live
        /// collection events pass false, so final transitions still reach the host.
        /// </summary>
        private void NotifyAllOrders(IEnumerable<Order> orders, bool exclude_finalized)
        {
            _async(() =>
                       {
                           foreach (Order order in orders)
                           {
                               if (!exclude_finalized)
                               {
                                   NotifyOrderImpl(order);
                               }
                               else
                               {
                                   if (!order.IsFinalState)
                                       NotifyOrderImpl(order);
                               }
                           }
                       });
        }
        /// <summary>
        /// Handlers are attached only on the first request. The snapshot that follows leaves out
        /// finalized orders.
        /// </summary>
        private void ResubscribeOrders()
        {
            if (!subscribed_orders)
            { // первая подписка
                Impl.Service.TradingData.Orders.Added += Orders_Added;
                Impl.Service.TradingData.Orders.Changed += Orders_Changed;
            }
            NotifyAllOrders(Impl.Service.TradingData.Orders.Items,true);
            subscribed_orders = true;
        }

        /// <summary>
        /// Handlers for balances and accounts are attached on the first request only. Every request
        /// then re-sends all currencies and all balances.
        /// </summary>
        private void ResubscribeAccounts()
        {
            if (!subscribed_accounts)
            { // первая подписка
                Impl.Service.TradingData.AccountBalance.Added += AccountBalance_Added;
                Impl.Service.TradingData.AccountBalance.Changed += AccountBalance_Changed;
                Impl.Service.TradingData.AccountBalance.Deleted += AccountBalance_Deleted;
                Impl.Service.TradingData.Accounts.Added += Accounts_Added;
                Impl.Service.TradingData.Accounts.Changed += Accounts_Changed;
                Impl.Service.TradingData.Accounts.Deleted += Accounts_Deleted;
                subscribed_accounts = true;
            }
            NotifyAllCurrency(Impl.Service.TradingData.Accounts.Items);
            NotifyAllBalances(Impl.Service.TradingData.AccountBalance.Items);
        }

        /// <summary>
        /// The position cache is cleared before the snapshot, so every position in it is sent in
        /// full even if unchanged.
        /// </summary>
        private void ResubscribePositions()
        {
            if (!subscribed_positions)
            {// первая подписка
                subscribed_positions = false;
                Impl.Service.TradingData.Positions.Added += Positions_Added;
                Impl.Service.TradingData.Positions.Changed += Positions_Changed;
                Impl.Service.TradingData.Positions.Deleted += Positions_Deleted;
                subscribed_positions = true;
            }
            m_positions.Clear();
            NotifyAllPositions(Impl.Service.TradingData.Positions.Items);
        }

        /// <summary>
        /// Every collection event, whatever its kind, forwards its batch to the matching
        /// asynchronous notifier; deletions are sent as ordinary updates.
        /// </summary>
        public void AccountBalance_Deleted(params AccountBalance[] _items) { NotifyAllBalances(_items); }
        public void AccountBalance_Changed(params AccountBalance[] _items){ NotifyAllBalances(_items); }
        public void AccountBalance_Added(params AccountBalance[] _items) { NotifyAllBalances(_items); }

        public void Orders_Deleted(params Order[] _items) { NotifyAllOrders(_items,false); } // must be false, finilized order must be notiied too
        public void Orders_Changed(params Order[] _items) { NotifyAllOrders(_items,false); }
        public void Orders_Added(params Order[] _items) { NotifyAllOrders(_items,false); }

        public void Accounts_Deleted(params Account[] _items) { NotifyAllCurrency(_items); }
        public void Accounts_Changed(params Account[] _items) { NotifyAllCurrency(_items); }
        public void Accounts_Added(params Account[] _items) { NotifyAllCurrency(_items); }

        public void Positions_Deleted(params Position[] _items) { NotifyAllPositions(_items); }
        public void Positions_Changed(params Position[] _items) { NotifyAllPositions(_items); }
        public void Positions_Added(params Position[] _items) { NotifyAllPositions(_items); }

        /// <summary>
        /// Fixed processing basis reported to the host.
        /// </summary>
        public MTPA_OrdrsProcessingBasis OrdresProcessingBasis
        {
            get { return MTPA_OrdrsProcessingBasis.MP_OPB_BROKER_CLIENT; }
        }

        /// <summary>
        /// Fixed CLSID string returned to the host.
        /// </summary>
        public string PropertyWindowCLSID { get { return "{b1c2a6bf-f732-45bd-aa23-1d3b945221ee}"; } }
        public void RequestMarketPosition(string BrokerSymbolName)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Counts repeated subscriptions. Example: subscribe twice and unsubscribe once, the count
        /// ends at 1 and ticks keep flowing. Only the first subscription builds a request, which
        /// throws COMException for an unknown symbol.
        /// </summary>
        public void SubscribeToRT(string BrokerSymbolName)
        {
            if (m_subscribed_symbols.ContainsKey(BrokerSymbolName)) // already subscribed
            {
                int cnt;
                m_subscribed_symbols.TryGetValue(BrokerSymbolName, out cnt);
                m_subscribed_symbols[BrokerSymbolName] = ++cnt;
                return;
            }
            RTDataRequest rq = GetRequest(BrokerSymbolName);
            Impl.Service.Symbology.RT.SubscribeToRT(rq, OnRealTime);
            m_subscribed_symbols[BrokerSymbolName] = 1;
        }
        
        /// <summary>
        /// Public entry point; the reference-counted work is done in UnsubscribeFromRTImpl.
        /// </summary>
        public void UnsubscribeFromRT(string BrokerSymbolName) {  UnsubscribeFromRTImpl(BrokerSymbolName); }
        public string get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbolInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ticks are posted to the channel, so host callbacks are serialized with the other
        /// notifications.
        /// </summary>
        public void OnRealTime(params RTTick[] data)
        {
            _async(() => OnRealTimeImpl(data));
        }

        public void OnRealTimeImpl(params RTTick[] data)
        {
            foreach (RTTick rTTick in data)
            {
                RTTick tk = rTTick;
                // Ticks are dropped while there is no host sink or when the instrument id maps to
                // no broker symbol.
                if (Equals(null, m_adviser)) continue;// not subscribed
                string symbol = BrokerSymbol(tk.InstrumentID); 
                if (String.IsNullOrEmpty(symbol)) continue;
                // The tick field is converted to the host tick type, and the decimal price is cast
                // to double.
                m_adviser.OnRealTime(symbol, SymbolUtils.MCTickType(tk.Data.Field), (double)tk.Data.Price);
            }
        }

        /// <summary>
        /// Every real-time request asks for bid and ask on the instrument found by name.
        /// </summary>
        private RTDataRequest GetRequest(string BrokerSymbolName)
        {
            Instrument instr = SymbolFinder.GetByName(BrokerSymbolName);
            // Both a null result and the empty instrument count as unknown, reported as a
            // COMException.
            if(ReferenceEquals(null,instr) || instr == Instrument.Empty) // instrument not founded
                throw new System.Runtime.InteropServices.COMException("Unknown symbol");
            return new RTDataRequest(instr, FieldType.BID_ASK);
        }

        private void UnsubscribeFromRTAll()
        {
            UnsubscribeFromRTAllImpl();
        }

        /// <summary>
        /// The dictionary is copied so entries can be removed while iterating. Each symbol is
        /// unsubscribed once, whatever its count. If GetRequest throws for a symbol, the remaining
        /// entries are left in place.
        /// </summary>
        private void UnsubscribeFromRTAllImpl()
        {
            var subscribed_symbols = new Dictionary<string, int>(m_subscribed_symbols);
            foreach (var kvp in subscribed_symbols)
            {
                RTDataRequest rq = GetRequest(kvp.Key);
                Impl.Service.Symbology.RT.UnSubscribeFromRT(rq, OnRealTime);
                m_subscribed_symbols.Remove(kvp.Key);
            }
            m_subscribed_symbols.Clear();
        }

        /// <summary>
        /// An unknown symbol is ignored. Otherwise the count is decremented, and at zero the feed
        /// is stopped and the key removed; for example a count of 2 becomes 1 and stays subscribed.
        /// </summary>
        public void UnsubscribeFromRTImpl(string BrokerSymbolName)
        {
            if (m_subscribed_symbols.ContainsKey(BrokerSymbolName))
            {
                int cnt;
                m_subscribed_symbols.TryGetValue(BrokerSymbolName, out cnt);
                cnt--;
                if (cnt == 0)
                {
                    RTDataRequest rq = GetRequest(BrokerSymbolName);
                    Impl.Service.Symbology.RT.UnSubscribeFromRT(rq, OnRealTime);
                    m_subscribed_symbols.Remove(BrokerSymbolName);
                    return;
                }
                m_subscribed_symbols[BrokerSymbolName] = cnt;
                
            }
        }
        /// <summary>
        /// An unknown symbol, or one without a name, gets default symbol info built from the
        /// requested name.
        /// </summary>
        public MTPA_MCSymbolInfo2 get_MCSymbolInfo(string BrokerSymbolName)
        {
            Instrument instr = SymbolFinder.GetByName(BrokerSymbolName);
            if (ReferenceEquals(null, instr) || instr.Name == null) return SymbolUtils.DefaultMCSymbol(BrokerSymbolName);
            return SymbolUtils.MTPA_MCSymbolInfo2FromInstrument(instr);
        }

        /// <summary>
        /// Resolving the symbol finder goes through Impl, so it can create the proxy.
        /// </summary>
        private ISymbolFinder SymbolFinder { get { return Impl.Service.SymbolFinder; } }

        public string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolName)
        {
            // The host's symbol name is used unchanged as the broker symbol.
            return MCSymbolName.SymbolName;
        }

        /// <summary>
        /// Connection parameters round-trip as a UTF-16 string; Connect parses that string back
        /// into LoginParams.
        /// </summary>
        public byte[] SerializeConnectionParams(object Val)
        {
            return Encoding.Unicode.GetBytes(Val.ToString());
        }

        public object DeSerializeConnectionParams(byte[] Stream)
        {
            return Encoding.Unicode.GetString(Stream);
        }

        /// <summary>
        /// No trader-specific parameters are kept, so both directions yield null.
        /// </summary>
        public byte[] SerializeTraderAdditionalParams(object Val) { return null; }
        public object DeSerializeTraderAdditionalParams(byte[] Stream) { return null; }

        /// <summary>
        /// Only the account property is answered, with the id of the first account; an empty
        /// account list, or any other property, yields null.
        /// </summary>
        public object get_Property(int TraderId, object _additional_params, MTPA_TraderProperties _property)
        {
            switch (_property)
            { // if accounts requested, then return first on the list
                case MTPA_TraderProperties.MP_TPRT_ACCOUNT:
                    m_accounts = Impl.Service.TradingData.Accounts.Items;
                    if (m_accounts.Length > 0) return m_accounts[0].ID;
                    break;
            }
            return null;
        }
        public void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams,
                                MTPA_SOrder Order, MTPA_ModifiableOrderFields fFields)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Action, price, quantity and other fields are reported as modifiable, matching the
        /// version-3 ModifyOrder below.
        /// </summary>
        public MTPA_ModifiableOrderFields ModifiableFields
        {
            get
            {
                return MTPA_ModifiableOrderFields.MP_MOF_ACTION | MTPA_ModifiableOrderFields.MP_MOF_PRICE
                       | MTPA_ModifiableOrderFields.MP_MOF_QUANTITY | MTPA_ModifiableOrderFields.MP_MOF_FIELDS;
            }
        }

        /// <summary>
        /// The order is normalized on the calling thread, then the modify runs synchronously on the
        /// channel.
        /// </summary>
        public void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields)
        {
            MTPA_SOrder3 ord3 = OrderUtils.NormalizeOrder3(Order);
            m_channel.DoSync(() => ModifyOrderImpl(OrderID,BrokerSymbolName,Account,ord3,fFields));
        }

        public string[] Accounts
        {
            get
            {
                // Returns account ids; AccountNames returns the same ids, not separate names.
                return new List<Account>(Impl.Service.TradingData.Accounts.Items).ConvertAll(acc => acc.ID).ToArray();
            }
        }
        public string[] AccountNames { get { return Accounts; } }

        #region Utility subroutines
        
        /// <summary>
        /// Work posted before Initialize or after Uninitialize is silently dropped.
        /// </summary>
        private void _async(TVoidFunc _fun) { if (!ReferenceEquals(null, m_channel)) m_channel.DoAsync(_fun); }
        /// <summary>
        /// Handlers are detached before the proxy is disposed, so no events arrive from a disposed
        /// proxy.
        /// </summary>
        private void _free_impl() { UnSubscribeAll(); if (!ReferenceEquals(null, m_impl)) m_impl.Dispose(); m_impl = null; }

        private void UnSubscribeAll()
        {
            // Returns early when there is no proxy, so Impl below never creates one just to
            // unsubscribe.
            if (m_impl == null) return;
            
            Impl.Service.Connection.ConnectionStateChanged -= Connection_ConnectionStateChanged;
            UnsubscribeFromRTAll();
            if (subscribed_accounts)
            {
                // Each handler group is detached inside its own try, so one failure is logged and
                // the other groups are still detached.
                try
                {
                    Impl.Service.TradingData.AccountBalance.Added -= AccountBalance_Added;
                    Impl.Service.TradingData.AccountBalance.Changed -= AccountBalance_Changed;
                    Impl.Service.TradingData.AccountBalance.Deleted -= AccountBalance_Deleted;
                    Impl.Service.TradingData.Accounts.Added -= Accounts_Added;
                    Impl.Service.TradingData.Accounts.Changed -= Accounts_Changed;
                    Impl.Service.TradingData.Accounts.Deleted -= Accounts_Deleted;
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
            if (subscribed_orders)
            {
                try
                {
                    Impl.Service.TradingData.Orders.Added -= Orders_Added;
                    Impl.Service.TradingData.Orders.Changed -= Orders_Changed;
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
            if (subscribed_positions)
                try
                {
                    Impl.Service.TradingData.Positions.Added -= Positions_Added;
                    Impl.Service.TradingData.Positions.Changed -= Positions_Changed;
                    Impl.Service.TradingData.Positions.Deleted -= Positions_Deleted;
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            // All flags reset so the next Resubscribe on a new proxy attaches handlers again.
            subscribed_positions = subscribed_orders = subscribed_accounts = false;
        }

        /// <summary>
        /// Looks up the instrument id by name and caches the reverse mapping, so later broker
        /// events with this id resolve to this symbol.
        /// </summary>
        private long Instrument_id(string BrokerSymbolName)
        {
            var id = SymbolFinder.GetByName(BrokerSymbolName).MyID;
            m_id_2_symbol[id] = BrokerSymbolName;
            return id;
        }
        internal string BrokerSymbol(long inst_id)
        {
            string ss;
            // Cached symbols are returned without asking the symbology again.
            if (m_id_2_symbol.TryGetValue(inst_id, out ss)) return ss;
            Instrument instr;
            Impl.Service.Symbology.TryGetByID(inst_id.ToString(), out instr);
            // some time in start, instruments not ready, - second chance
            if (instr != null && (instr.Name != null) && (instr.Name != ""))
            {
                // Only a non-empty name is cached, so an instrument that is not ready yet is
                // retried on the next lookup.
                ss = instr.Name;
                m_id_2_symbol[inst_id] = ss;
            }
            if (String.IsNullOrEmpty(ss))
                Trace.TraceWarning("!!!ALARMA!!! Not fountd Instrument for ID[{0}]", inst_id);
            // Returns null when neither the cache nor the symbology knows the id; callers test
            // with IsNullOrEmpty.
            return ss;
        }

        /// <summary>
        /// Cancels on behalf of the host: an unknown host id is ignored, and any pending modify
        /// state is cleared and written back to the table before the broker cancel.
        /// </summary>
        public void CancelOrderImpl(int TraderId, int OrderID)
        {
            Trace.TraceInformation("CancelOrder MC_ID {0}", OrderID);
            SActiveOrder ao = m_Orders.ActiveOrder(OrderID);
            if (ao == null)
            {
                return; // оффлайн ордер, игнорим
            }
            ao.CancelModify();
            m_Orders.ReplaceAO(OrderID, ao); // поменят , отменят по другому ID
            try
            {
                Trace.TraceInformation("CancelOrder Broker_ID {0}", ao.BrokerID);
                Trading.CancelOrder(ao.BrokerID);
            }
            catch (Exception e)
            {
                //если ордер еще не попал ,  и еще пришла команда отменить, то будет состояние опибки - сразу состояние отмены
                MTPA_OrdrsStatus st = MTPA_OrdrsStatus.MP_OS_REJECTED;
                // When the broker cancel fails, the state sent is CANCELED if the broker id
                // contains "0|" and REJECTED otherwise, with the exception message attached.
                if (ao.BrokerID.Contains("0|")) st = MTPA_OrdrsStatus.MP_OS_CANCELED;
                OnOrderState(OrderID, ao.BrokerID, st, ao.BrokerSpecificID, ao.Symbol, ao.Account, ao.Order3, e.Message);
            }
        }

        /// <summary>
        /// Iceberg orders allow only fill-or-kill; every other category allows day,
        /// good-until-canceled, fill-or-kill and good-till-date.
        /// </summary>
        public int[] get_SupportedTIFs(MTPA_OrdrCtgry OrderCategory)
        {
            switch (OrderCategory)
            {
                case MTPA_OrdrCtgry.MP_OC_ICEBERG :
                    return new[] { (int)MTPA_ActionDurations.MP_ACDRN_FILL_OR_KILL };
                default :
                    return new[]
                               {
                                   (int) MTPA_ActionDurations.MP_ACDRN_DAY, 
                                   (int) MTPA_ActionDurations.MP_ACDRN_GOOD_UNTIL_CANCELED,
                                   (int) MTPA_ActionDurations.MP_ACDRN_FILL_OR_KILL, 
                                   (int) MTPA_ActionDurations.MP_ACDRN_GOOD_TILL_DATE
                               };
            }
        }
        #endregion

    }
}
