/*
 * Implements a COM trading plugin for a charting host. It forwards the host's connect, symbol,
 * subscription, order and account requests to a service over a duplex WCF NetTcp channel. It
 * relays the service's callbacks (ticks, order states, balances, positions, messages) back to the
 * host's event sink. Initialize must run before Connect, because Connect creates the service
 * client through advise_services and reports progress through the sink stored by Initialize;
 * Disconnect and Uninitialize tear the client down again. Symbols travel as hash strings that
 * get_BrokerSymbolName collects and the subscription calls reuse. A modify is done as a cancel
 * plus a new order, while the host keeps seeing the original id; one lock guards the id maps, the
 * per-order records and a queue of held order states.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;


using System.Collections.Generic;

using BugSlayerClientNET;

using IxteTo;
using IxteTo.Common;
using ATPluginInterfaceInterop;
using PrireVio.BridaRoServiceRef;

namespace PrireVio
{
	#region IBrokerPlugin Members

    /// <summary>
    /// COM registration exposes this class under the fixed ProgId and GUID below. Hosts locate the
    /// plugin by these values, so changing either makes the plugin a different COM class.
    /// </summary>
    [ComVisible(true)]
    [ProgId("BridaRo.BridaRoAutoTradingPlugin.1")]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [GuidAttribute("f10081f9-f2a2-4257-875b-968ca3616dd0")]
    public sealed class BridaRoPluginImpl : IBridaRoServiceCallback, MTPA_ITradingPlugin,
                                           MTPA_ITradingPlugin3, MTPA_ITradingPluginSymbology, MTPA_ITradingPluginSymbology3, MTPA_ITradingPluginInfo, MTPA_ITradingPluginInfo2,
                                           MTPA_ITradingPluginInfo3, MTPA_ITraderPropertiesInfo, MTPA_ITradingPluginOrdersModify, MTPA_ITradingPluginOrders3Modify
	{
		/// <summary>
		/// Both fields hold the host sink passed to Initialize. m_adviser is used for ticks and the
		/// unsupported-category warning, and m_adviser3 for everything else.
		/// </summary>
		private MTPA_HOST_ITradingPluginEvents m_adviser;
		private MTPA_HOST_ITradingPluginEvents3 m_adviser3;

		/// <summary>
		/// Written only by the service's OnConnectionState callback, and reset to Uninitialized in
		/// unadvise_services. IsConnected is true only for LoggedIn.
		/// </summary>
		private EConnectionStates m_connectionState;
		/// <summary>
		/// Created once on the first advise_services, then unadvised and released in
		/// unadvise_services.
		/// </summary>
		private IBridaRoProxy m_proxy = null;
		/// <summary>
		/// Stays null until Connect runs advise_services, and is set back to null by
		/// unadvise_services. Any member that calls it outside that window throws.
		/// </summary>
		private IBridaRoService m_client = null;

		/// <summary>
		/// Per-hash subscription count. A hash with count above zero is present, and OnRealTime
		/// forwards ticks only for present hashes.
		/// </summary>
		private Dictionary<string, int> m_subscribes = new Dictionary<string, int>();
        /// <summary>
        /// Maps a symbol hash to the symbol name first seen for it. Later names for the same hash
        /// are not stored here.
        /// </summary>
        private Dictionary<string, string> m_symbolByHash = new Dictionary<string, string>();
        /// <summary>
        /// Holds the last host symbol given for each hash; every call to get_BrokerSymbolName
        /// overwrites it. get_MCSymbolInfo falls back to it when the service returns a symbol with
        /// an empty name.
        /// </summary>
        private Dictionary<string, MTPA_MCSymbolInfo2> m_last_chance_mapping = new Dictionary<string, MTPA_MCSymbolInfo2>();

		/// <summary>
		/// Account cache, filled from the service on first use and refetched while it is still
		/// empty.
		/// </summary>
		private List<string> m_accounts = new  List<string>();

		/// <summary>
		/// This counter is static, so it is shared by all plugin instances. Each advise_services
		/// call takes the next value to build a distinct registration name.
		/// </summary>
		private static int m_obj_id = 0;
		private int my_id = 0;
		/// <summary>
		/// Set after Register succeeds and cleared in unadvise_services. Connect, Disconnect and
		/// Uninitialize check it so the client is only torn down when one exists.
		/// </summary>
		private bool m_client_registered = false;

		private bool m_log_prices;

		#region Orders modification

        #region Orders modification internals

        /// <summary>
        /// Last known non-final state of one order, keyed in m_orders_modify by the id the host
        /// knows. A modify uses it to re-report that state to the host when the cancel or the
        /// replacement placement fails.
        /// </summary>
        private class ModifiableOrder
        {
            #region ctor
            public ModifiableOrder(
                int id,
                MTPA_SOrder3 order,
                MTPA_OrdrsStatus state,
                int qFill,
                double avgPrice,
                double lastPrice
            )
            {
                OrderID = id;
                Order = order;
                State = state;
                FilledContracts = qFill;
                AvgFillPrice = avgPrice;
                LastFillPrice = lastPrice;

                IgnoreCancel = false;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Overwrites everything except IgnoreCancel. A cancel that is pending suppression
            /// therefore survives intermediate state updates.
            /// </summary>
            public void Update(
                int id,
                MTPA_SOrder3 order,
                MTPA_OrdrsStatus state,
                int qFill,
                double avgPrice,
                double lastPrice
            )
            {
                OrderID = id;
                Order = order;
                State = state;
                FilledContracts = qFill;
                AvgFillPrice = avgPrice;
                LastFillPrice = lastPrice;
            }
            #endregion

            #region Data members
            /// <summary>
            /// The broker-side id current at the last update. After a modify it differs from the
            /// dictionary key.
            /// </summary>
            public int OrderID;
            public MTPA_SOrder3 Order;
            public MTPA_OrdrsStatus State;
            public int FilledContracts;
            public double AvgFillPrice;
            public double LastFillPrice;

            /// <summary>
            /// While true, the next cancelled state for this order is swallowed instead of being
            /// reported. cancel_impl sets it before cancelling the old broker order.
            /// </summary>
            public bool IgnoreCancel;
            #endregion

        }

        /// <summary>
        /// An id that is absent has never had a state. A null value means the order reached filled,
        /// cancelled or rejected. A live entry is an order that can still be modified.
        /// </summary>
        private Dictionary<int, ModifiableOrder> m_orders_modify = new Dictionary<int, ModifiableOrder>();
        /// <summary>
        /// Maps the host-facing order id to the current broker-side id. CancelOrder and cancel_impl
        /// use it to reach the broker.
        /// </summary>
        private Dictionary<int, int> m_nativeID_vs_modID = new Dictionary<int, int>();
        /// <summary>
        /// Maps a broker-side id to the host-facing id. After modifies, several broker ids can
        /// point to the same host id, so late states of replaced orders still reach the right host
        /// order.
        /// </summary>
        private Dictionary<int, int> m_modID_vs_nativeID = new Dictionary<int, int>();
        /// <summary>
        /// Guards the three dictionaries, m_placing_new_order and m_held_states. Host callbacks
        /// made while it is held run under the lock.
        /// </summary>
        private object m_modify_locker = new object();
        private bool m_placing_new_order;   // a modify's new order is being placed: states of unknown ids wait for its id
        /// <summary>
        /// Queued OnOrderState calls for ids that had no mapping yet. place_new_order replays and
        /// clears them once the replacement's id is mapped.
        /// </summary>
        private List<Action> m_held_states = new List<Action>();

        #region Delegates
        /// <summary>
        /// Same signature as OnOrderState, so check_place_order_result can run it asynchronously
        /// through BeginInvoke.
        /// </summary>
        private delegate void order_state(string account, string symbolHash, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice, int state);
        #endregion

        #endregion
        #endregion

        #region ctor
        /// <summary>
        /// Activates the diagnostic client and reads the price-logging setting once per instance.
        /// </summary>
        public BridaRoPluginImpl()
		{
			BSClient.Activate();
			need_log_prices();
		}
		#endregion ctor

		#region log additional
		/// <summary>
		/// Turns price logging on only when the first value read for the setting equals "yes",
		/// ignoring case. A missing setting or a read failure leaves logging off.
		/// </summary>
		private void need_log_prices()
		{
			try
			{
				string[] logPrices = null;
				Utils.ReadSettings(new[] { Utils.PropName_LogBrokerPrices }, ref logPrices);

				m_log_prices = logPrices[0].ToLower() == "yes";
			}
			catch (Exception)
			{
			}
		}
		#endregion log aditional

		#region MTPA_ITradingPlugin Members

		/// <summary>
		/// The cast to the version-3 sink throws InvalidCastException if the host object does not
		/// implement it.
		/// </summary>
		public void Initialize(
			MTPA_HOST_ITradingPluginEvents host
		)
		{
			m_adviser = host;
			m_adviser3 = (MTPA_HOST_ITradingPluginEvents3)host;
		}

		/// <summary>
		/// Drops the host sink references first. After that, unadvise_services only needs the
		/// service objects.
		/// </summary>
		public void Uninitialize()
		{
			Utils.ReleaseComRef( ref m_adviser );
			Utils.ReleaseComRef( ref m_adviser3 );

			if (m_client_registered)
			{
				unadvise_services();
			}
		}

		/// <summary>
		/// Registers a fresh service client and asks the service to connect. The host sees OPENING,
		/// then OPEN or CLOSED. Any exception, including a bad parameter type, is logged and
		/// reported as CLOSED.
		/// </summary>
		public void Connect(
			object connectionParams
		)
		{
			try
			{
				Trace.TraceInformation("!!! BridaRo Connect.");

				// WORKAROUND: for reconnection bug in MC11.5 - disconnect before connect
				if (m_client_registered)
				{
					Disconnect();
				}

				advise_services();

				// The cast happens after advise_services, so a wrong parameter type leaves the
				// client registered until the next Disconnect.
				SConnectionParams param = (SConnectionParams)connectionParams;

				m_adviser3.OnConnectionState(MTPA_ConnectionState.CONNECTION_STATE_OPENING, string.Empty);
				m_adviser3.OnMessage(
					ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
					MTPA_MessageType.MTPA_MESSAGE_TYPE_INFORMATION,
					MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
					string.Format(Resource.Connecting, param.m_IP, param.m_port, param.m_http_IP, param.m_http_port)
				);

				// The parameters are converted to the service's own format. The returned flag
				// alone decides the state and message shown to the host.
				bool isConnected = m_client.Connect(ConnParamsConverter.ToServiceParams(param));

				m_adviser3.OnConnectionState(
					isConnected ? MTPA_ConnectionState.CONNECTION_STATE_OPEN : MTPA_ConnectionState.CONNECTION_STATE_CLOSED,
					string.Empty
				);

				if (isConnected)
				{
					m_adviser3.OnMessage(
						ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
						MTPA_MessageType.MTPA_MESSAGE_TYPE_INFORMATION,
						MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
						Resource.ConnectionOK
					);
				}
				else
				{
					m_adviser3.OnMessage(
						ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
						MTPA_MessageType.MTPA_MESSAGE_TYPE_ERROR,
						MTPA_ErrorCodes.MTPA_ERROR_CODE_UNEXPECTED,
						Resource.ConnectionFailed
					);
				}
			}
			catch (Exception ex)
			{
				m_adviser3.OnConnectionState(MTPA_ConnectionState.CONNECTION_STATE_CLOSED, string.Empty);

				Trace.TraceError("PrireVio.BridaRoPluginImpl.Connect exception: {0}.", ex.Message);
			}
		}

		/// <summary>
		/// Always reports CLOSED to the host. The client is only torn down if it was registered.
		/// </summary>
		public void Disconnect()
		{
			Trace.TraceInformation("!!! BridaRo Disconnect.");

			m_adviser3.OnMessage(
					ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
					MTPA_MessageType.MTPA_MESSAGE_TYPE_INFORMATION,
					MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
					Resource.Disconnect
				);

			m_adviser3.OnConnectionState(MTPA_ConnectionState.CONNECTION_STATE_CLOSED, string.Empty);

			if (m_client_registered)
			{
				unadvise_services();
			}
		}

		/// <summary>
		/// Intentionally empty: nothing is tracked per trader, and orders are keyed by account and
		/// symbol hash instead.
		/// </summary>
		public void CreateTrader(
			string brokerSymbolName,
			int traderID
		)
		{
            // WORKAROUND: now not used - old MCSymbol for place order
		}

		public void DeleteTrader(
			int traderID
		)
		{
		}

		/// <summary>
		/// Only the MTPA_SOrder3 overload below places orders.
		/// </summary>
		public int PlaceOrder(
			int traderId,
			string brokerSymbolName,
			object additionalParams,
			MTPA_SOrder order
		)
		{
			throw new NotSupportedException();
		}

		public void CancelOrder(
			int traderId,
			int orderID
		)
		{
			try
			{
				Trace.TraceInformation("!!! BridaRo !!! Cancel order {0} (trader={1})", orderID, traderId);

                // Translates the host-facing id to the current broker id. An id that never
                // appeared in a state callback has no entry, so the lookup throws, and the error
                // is only logged.
                m_client.CancelOrder(m_nativeID_vs_modID[orderID]);
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! BridaRo !!! CancelOrder exception: {0}", ex.Message);
			}
		}

        public bool IsConnected
        {
            get { return m_connectionState == EConnectionStates.LoggedIn; }
        }
		#endregion MTPA_ITradingPlugin Members
        #region MTPA_ITradingPlugin3 Members

        /// <summary>
        /// Returns the broker id on success and -1 on failure. A failure also produces an
        /// asynchronous rejected state via check_place_order_result.
        /// </summary>
        public int PlaceOrder(
            int traderId,
            string brokerSymbolName,
            string account,
            object additionalParams,
            MTPA_SOrder3 order
        )
        {
            int orderID = place_order_impl(order, brokerSymbolName, account);
            Trace.TraceInformation("!!! BridaRo !!! Order for {0}-{1}-{2}: is {3}, Q={4}, Stop={5}, Limit={6}. Returned ID = {7}",
                traderId, account, brokerSymbolName, order.Action, order.Quantity, order.StopPrice, order.LimitPrice, orderID);

            return orderID;
        }

		/// <summary>
		/// Each handled category subscribes every known account, fetching the account list on first
		/// use. Other categories are ignored, and failures are both logged and shown to the host.
		/// </summary>
		public void RequestUpdates(
            MTPA_UpdatableItems updateCat
        )
        {
            Trace.TraceInformation("!!! BridaRo !!! RequestUpdates({0}) ", updateCat);

            try
            {
                switch (updateCat)
                {
                    case MTPA_UpdatableItems.MTPA_UPDATABLE_POSITON:
                        subscribe_account_updates();
                        break;

                    case MTPA_UpdatableItems.MTPA_UPDATABLE_MARKET_POSITION:
                        subscribe_position_updates();
                        break;

                    case MTPA_UpdatableItems.MTPA_UPDATABLE_ORDER:
                        subscribe_order_states();
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("!!! BridaRo !!! RequestUpdates({0}) exception: {1}", updateCat, ex.Message);
                m_adviser3.OnMessage(
                    ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
                    MTPA_MessageType.MTPA_MESSAGE_TYPE_ERROR,
                    MTPA_ErrorCodes.MTPA_ERROR_CODE_UNEXPECTED,
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Returns the enum's zero value.
        /// </summary>
        public MTPA_OrdrsProcessingBasis OrdresProcessingBasis
        {
            get { return default(MTPA_OrdrsProcessingBasis); }
        }

        #endregion MTPA_ITradingPlugin3 Members

        #region MTPA_ITradingPluginSymbology Members

		public string get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbol)
		{
			throw new NotSupportedException();
		}

		public void RequestMarketPosition(string brokerSymbolName)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Increments the hash's count and asks the service to subscribe on every call, not just
		/// the first. Subscribe must be called after get_BrokerSymbolName has stored the hash, so
		/// construct_symbol can fill in the name.
		/// </summary>
		public void SubscribeToRT(string brokerSymbolName)
		{
			try
			{
				Trace.TraceInformation("!!! BridaRo !!! Subscribe to {0}.", brokerSymbolName);
				lock (m_subscribes)
				{
					if (m_subscribes.ContainsKey(brokerSymbolName))
					{
						m_subscribes[brokerSymbolName]++;
					}
					else
					{
					    m_subscribes.Add(brokerSymbolName, 1);
					}
				}

				m_client.DataSubscribe(construct_symbol(brokerSymbolName));
			}
			catch (Exception e)
			{
				Trace.TraceError("!!! BridaRo !!! SubscribeToRT for {0} exception: {1}.", brokerSymbolName, e.Message);
			}
		}

		/// <summary>
		/// Decrements the count and removes the entry at zero. The service unsubscribe is skipped
		/// only for hashes that were never subscribed.
		/// </summary>
		public void UnsubscribeFromRT(string brokerSymbolName)
		{
			try
			{
				Trace.TraceInformation("!!! BridaRo !!! Unsubscribe from {0}.", brokerSymbolName);
				bool subscribed;
				lock (m_subscribes)
				{
					subscribed = m_subscribes.ContainsKey(brokerSymbolName);
					// Two subscribes give a count of 2. The first unsubscribe leaves 1, so ticks
					// keep flowing; the second reaches 0 and removes the entry.
					if (subscribed && (--m_subscribes[brokerSymbolName]) == 0)
					{
						m_subscribes.Remove(brokerSymbolName);
					}
				}
				if (subscribed)
				{
					// Called on every unsubscribe of a known hash, not only when the count reaches
					// zero.
					m_client.DataUnsubscribe( construct_symbol(brokerSymbolName) );
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("!!! BridaRo !!! UnsubscribeFromRT for {0} exception: {1}.", brokerSymbolName, e.Message);
			}
		}

		#endregion

        #region MTPA_ITradingPluginSymbology3 Methods

		/// <summary>
		/// Builds the host symbol from the service's lookup of the hash. An empty name falls back
		/// to the symbol last stored by get_BrokerSymbolName. With neither, it throws.
		/// </summary>
		public MTPA_MCSymbolInfo2 get_MCSymbolInfo(string brokerSymbolName)
        {
            try
            {
                Symbol symbol = m_client.SymbolByHash(brokerSymbolName);
                MTPA_MCSymbolInfo2 MCSymbol = new MTPA_MCSymbolInfo2();
                if (symbol.Name.Length > 0)
                {
                    MCSymbol.SymbolName = symbol.Name;
                    MCSymbol.SymbolRoot = symbol.Root;
                    MCSymbol.SymbolDescription = symbol.Description;
                    MCSymbol.SymbolExchange = symbol.Exchange;
                    MCSymbol.SymbolCategory = convert_category(symbol.SymbolType);
                    // These scale values are fixed for every instrument, whatever the service
                    // reports.
                    MCSymbol.PriceScale = 0.01;
                    MCSymbol.MinMove = 1;
                    MCSymbol.BigPointValue = 1;
                    MCSymbol.UnsupportedFields = MTPA_SymbolFields.MTPA_SYMBOL_DELIVERYDATE |
                                                 MTPA_SymbolFields.MTPA_SYMBOL_EXPIRYDATE |
                                                 MTPA_SymbolFields.MTPA_SYMBOL_IMPVOL |
                                                 MTPA_SymbolFields.MTPA_SYMBOL_RIGHT |
                                                 MTPA_SymbolFields.MTPA_SYMBOL_STRIKE;

                    Trace.TraceInformation("!!! BridaRo !!! get MultiCharts symbol for {0} returned {1}.", brokerSymbolName, instrument_str(MCSymbol));

                    return MCSymbol;
                }
                // WORKAROUND: fix for mapping update with change MCSymbol
                else if (m_last_chance_mapping.ContainsKey(brokerSymbolName))
                {
                    Trace.TraceInformation("!!! BridaRo !!! get MultiCharts 2nd chance symbol for {0} returned {1}.", brokerSymbolName, instrument_str(m_last_chance_mapping[brokerSymbolName]));

                    return m_last_chance_mapping[brokerSymbolName];
                }
            }
            catch (Exception ex)
            {
				Trace.TraceError("!!! BridaRo !!! get_MCSymbolInfo for hash {0} exception: {1}.", brokerSymbolName, ex.Message);
            }

			Trace.TraceWarning("{0}", string.Format("No symbol for hash {0}", brokerSymbolName));

            // Also reached after a caught service exception, so the host gets a bare Exception
            // with no message.
            throw new Exception();
        }

		public string get_BrokerSymbolName( MTPA_MCSymbolInfo2 MCSymbol )
		{
			try
			{
                // WORKAROUND: MCSymbol from ConvertSymbolNames or we have to create it ourselve with hash in description -> kind of workaround
				string hash = MCSymbol.SymbolDescription.Split(new char[]{';'}, 2)[0];
				// The hash is the description text before the first ';'. For example, "H1;rest"
				// gives "H1", and a description with no ';' is used whole.
				if (!m_symbolByHash.ContainsKey(hash))
				{
					m_symbolByHash.Add(hash, MCSymbol.SymbolName);
				}

                // Sent to the service on every call, even when the hash is already mapped locally.
                m_client.AddTicker(hash, MCSymbol.SymbolName);

                // WORKAROUND: fix for mapping update with change MCSymbol
                m_last_chance_mapping[hash] = MCSymbol;

				Trace.TraceInformation("!!! BridaRo !!! get broker symbol name for {0} returned {1}.", instrument_str(MCSymbol), hash);

				return hash;
			}
			catch (Exception e)
			{
				Trace.TraceError("!!! BridaRo !!! get_BrokerSymbolName for {0} exception: {1}", instrument_str(MCSymbol), e.Message);
                // Any failure, such as a null description, yields an empty hash instead of an
                // exception.
                return string.Empty;
            }
		}

        #endregion MTPA_ITradingPluginSymbology3 Methods

        #region MTPA_ITradingPluginSymbology Private methods

        /// <summary>
        /// Log-only text joining name, exchange, description, category and expiry with '-'.
        /// </summary>
        private string instrument_str(MTPA_MCSymbolInfo2 MCSymbol)
        {
            return MCSymbol.SymbolName + "-" + MCSymbol.SymbolExchange + 
						   "-" + MCSymbol.SymbolDescription + "-" + MCSymbol.SymbolCategory + "-" + MCSymbol.SymbolExpiry;
        }

		/// <summary>
		/// Only "Futures" maps to futures; every other type, including unknown ones, is treated as
		/// stocks.
		/// </summary>
		private MTPA_MCSymbolCategories convert_category( string symbolType )
		{
			if (symbolType == "Futures")
			{
				return MTPA_MCSymbolCategories.MTPA_MCSYMBOL_FUTURES;
			}
			else if (symbolType == "Stocks")
			{
				return MTPA_MCSymbolCategories.MTPA_MCSYMBOL_STOCKS;
			}
			else
				return MTPA_MCSymbolCategories.MTPA_MCSYMBOL_STOCKS;
		}

		/// <summary>
		/// Rebuilds a service symbol from a hash alone. The exchange is the text before the first
		/// '.', so "EX.123" gives "EX". The name is empty when the hash was never mapped.
		/// </summary>
		private Symbol construct_symbol( string brokerSymbolName )
		{
			Symbol symbol = new Symbol();

			symbol.Name = m_symbolByHash.ContainsKey(brokerSymbolName) ? m_symbolByHash[brokerSymbolName] : "";
			symbol.Exchange = brokerSymbolName.Split('.')[0];
			symbol.Description = brokerSymbolName;

			return symbol;
		}
        #endregion MTPA_ITradingPluginSymbology Private methods

		#region IBridaRoServiceCallback Members

		/// <summary>
		/// Messages with addressee 2 are dropped. The rest are shown to the host, with code cast
		/// straight to the message type.
		/// </summary>
		public void BridaRoInfo(
			int code,
			int addressee,
			string message
		)
		{
			try
			{
				if (addressee != 2)
				{
					if (message == "CL")
					{
						Trace.TraceInformation("!!! BridaRo Connection lost.");
						m_adviser3.OnMessage(
							ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
							(MTPA_MessageType)code,
							MTPA_ErrorCodes.MTPA_ERROR_CODE_NETWORK_NOT_CONNECTED,
							Resource.ConnectionLost
						);

						// A lost connection is reported as OPENING, not CLOSED. The "CR" branch
						// later moves the host back to OPEN.
						m_adviser3.OnConnectionState(MTPA_ConnectionState.CONNECTION_STATE_OPENING, "");
					}
					else if (message == "CR")
					{
						Trace.TraceInformation("!!! BridaRo Connection restored.");
						m_adviser3.OnMessage(
							ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
							(MTPA_MessageType)code,
							MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
							Resource.ConnectionRestored
						);

						m_adviser3.OnConnectionState(MTPA_ConnectionState.CONNECTION_STATE_OPEN, "");
					}
					else
					{
						m_adviser3.OnMessage(
							ErrorProcessingActions.MTPA_ERROR_PROCESSING_ACTION_NONE,
							(MTPA_MessageType)code,
							MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
							message
						);
					}
				}
			}
			catch (Exception ex)
			{
				// Callback exceptions are not passed back to the service; they surface as a failed
				// trace assertion.
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Stores the raw service value cast to the local enum, with no range check.
		/// </summary>
		public void OnConnectionState(
			int state
		)
		{
			m_connectionState = (EConnectionStates)state;
			Trace.TraceInformation("!!! BridaRo Connection state = {0}", m_connectionState);
		}

		/// <summary>
		/// Turns a service order state into a host order state. It resolves the host-facing id
		/// through modify_on_order_state and may suppress the state when it is the expected cancel
		/// of a modified order.
		/// </summary>
		public void OnOrderState(
			string account,
			string symbolHash,
			int id,
			int q,
			int qFilled,
			int action,
			double limitPrice,
			double stopPrice,
			double executionPrice,
			int state
		)
		{
			try
			{
				MTPA_SOrder3 orderInfo = new MTPA_SOrder3();
				orderInfo.Action = (MTPA_OrdrActn)action;
				// The category comes from which prices are positive, matching getAPIorder's -1.0
				// for absent prices. Limit 0 and stop 0 give market, limit 0 and stop 5 give stop,
				// limit 5 and stop 0 give limit, and both positive give stop-limit.
				orderInfo.Category = limitPrice <=0 ? stopPrice <=0 ? MTPA_OrdrCtgry.MTPA_ORDER_MARKET : MTPA_OrdrCtgry.MTPA_ORDER_STOP :
													  stopPrice <=0 ? MTPA_OrdrCtgry.MTPA_ORDER_LIMIT : MTPA_OrdrCtgry.MTPA_ORDER_STOP_LIMIT;
				orderInfo.Type = MTPA_OrdrType.MTPA_ORDER_TYPE_OPEN;
				orderInfo.LimitPrice = limitPrice;
				orderInfo.StopPrice = stopPrice;
				orderInfo.Quantity = q;
                orderInfo.TIFType = MTPA_OrdrTimeInForce.MTPA_DAY;
				orderInfo.FromEntryID = 0;
				orderInfo.ReplacedOrderID = 0;
				
                lock (m_modify_locker)
                {
                    // While a modify's replacement is being placed, its id is not mapped yet.
                    // Processing its state now would map it to itself and show the host a new
                    // order, so the call is queued instead.
                    if (m_placing_new_order && !m_modID_vs_nativeID.ContainsKey(id))
                    {
                        // The closure captures the raw arguments, so the replay runs this whole
                        // method again, including category derivation.
                        m_held_states.Add(() => OnOrderState(account, symbolHash, id, q, qFilled, action, limitPrice, stopPrice, executionPrice, state));
                        return;
                    }
                    bool ignore_state = false;
                    // This may create an identity mapping for a first-seen id. It must run before
                    // the m_modID_vs_nativeID[id] lookups below, which would otherwise throw.
                    modify_on_order_state(id, orderInfo, (MTPA_OrdrsStatus)state, qFilled, executionPrice, executionPrice, ref ignore_state);
                    Trace.TraceInformation("!!! BridaRo !!! OrderState {0}-{1}-{2}-{3}-{4}, is {5}, Q={6}, S={7}, L={8}, ignore_state = {9}",
                        symbolHash, account, m_modID_vs_nativeID[id], ((MTPA_OrdrsStatus)state).ToString(), id, ((MTPA_OrdrActn)action).ToString(), q, stopPrice, limitPrice, ignore_state);

                    if (!ignore_state)
                    {
                        // The host gets the host-facing id as the order id and the broker id as
                        // text. Execution price is passed for both average and last fill price.
                        m_adviser3.OnOrderState(
                            symbolHash,
                            account,
                            m_modID_vs_nativeID[id],
                            orderInfo,
                            (MTPA_OrdrsStatus)state,
                            qFilled,
                            executionPrice,
                            executionPrice,
                            id.ToString(), 
                            ""
                        );
                    }
                    else
                    {
                        Trace.TraceInformation("!!! BridaRo !!! Ignore this state. Modification process");
                    }
				}
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		public void OnRealTime(
			RTTick tick
		)
		{
			// Ticks with a negative field value are dropped before any lookup.
			if (tick.Field < 0)
			{
				return;
			}

			try
			{
				bool subscribed;
				lock (m_subscribes)
				{
					// Only the membership check runs under the lock. The host call below runs
					// outside it.
					subscribed = m_subscribes.ContainsKey(tick.SymbolHash);
				}
				if (subscribed)
				{
					if (m_log_prices)
					{
						Trace.TraceInformation("!!! BridaRo !!! {0} price for {1} = {2}.",
							toTickType(tick.Field).ToString(), tick.SymbolHash, tick.Price);
					}

					// Uses the base sink. The tick type comes from toTickType, so unknown field
					// codes arrive as last price.
					m_adviser.OnRealTime(
						tick.SymbolHash,
						toTickType(tick.Field),
						tick.Price
					);
				}
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// These callbacks (status line, history, search, DOM) are accepted and discarded.
		/// </summary>
		public void OnStatusLine(
			SLData data
		)
		{
		}

		public void OnHistoryTicks(
			int reqId,
			HTick[] ticks
		)
		{
		}

		public void OnHistoryBars(
			int reqId,
			HBar[] bars
		)
		{
		}

		public void OnSymbolSearch(
			string pattern,
			Symbol[] symbols
		)
		{
		}

		public void OnDOM(
			int id,
			DOMData data
		)
		{
		}

		/// <summary>
		/// The currency attribute is always sent as "EUR", whatever the account.
		/// </summary>
		public void OnBalance(
			string account,
			double balance
		)
		{
            Trace.TraceInformation("!!! BridaRo !!! Balance for account <{0}> = {1}", account, balance);
            try
            {
                m_adviser3.OnAccountUpdates(account, MTPA_AccountAttribites.MTPA_ACCOUNT_CASH_BAL, balance);
                m_adviser3.OnAccountUpdatesEx(account, "Currency", "EUR");
            }
            catch(Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
        }

		/// <summary>
		/// Sends quantity and average price as two separate position updates.
		/// </summary>
		public void OnPosition(
			string account,
			string symbol_hash,
			int quantity,
			double avg_price
		)
		{
            Trace.TraceInformation("!!! BridaRo !!! Position for account <{0}> and symbol <{1}> = {2}, avg price = {3}", account, symbol_hash, quantity, avg_price);
            try
            {
                m_adviser3.OnPositionUpdates(symbol_hash, account, 
                    MTPA_PositionAttribites.MTPA_POSITION_QTY, quantity);

                m_adviser3.OnPositionUpdates(symbol_hash, account, 
                    MTPA_PositionAttribites.MTPA_POSITION_AVGPRICE, avg_price);
            }
            catch(Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
		}

		/// <summary>
		/// Open P/L is forwarded with the currency given by the service.
		/// </summary>
		public void OnPositionPL(
			string account,
			string symbol_hash,
			double openPL,
			string currency
		)
		{
            try
            {
                m_adviser3.OnPositionUpdates2(symbol_hash, account,
                    MTPA_PositionAttribites.MTPA_POSITION_OPENPL, openPL, currency);
            }
            catch(Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
		}

		#endregion IBridaRoServiceCallback Members

		#region MTPA_ITraderPropertiesInfo

		/// <summary>
		/// Service failures are not caught here. An empty service answer is fetched again on the
		/// next read.
		/// </summary>
		public string[] Accounts
		{
			get 
			{
				if (m_accounts.Count == 0)
				{
					m_accounts = new List<string>(m_client.AccountsList());
				}
				return m_accounts.ToArray();
			}
		}

        public string[] AccountNames
        {
            get { return Accounts; }
        }

		/// <summary>
		/// Only the account property is supported. It returns the first account, or null when the
		/// service lists none.
		/// </summary>
		public object get_Property(
            int traderId,
            object additionalParams,
            MTPA_TraderProperties property
        )
		{
            if (MTPA_TraderProperties.MTPA_TRADER_PROP_ACCOUNT == property)
            {
                if (m_accounts.Count == 0)
                {
                    m_accounts = new List<string>(m_client.AccountsList());
                }

                if (m_accounts.Count == 0)
                {
                    return null;
                }

                return m_accounts[0];
            }

			// Any other property triggers a failed assertion and returns a bare object.
			Trace.Assert(false, "Unsupported property " + property);

			return new object();
		}

		public string PropertyWindowCLSID
		{
			get
			{             
				return "{4d743dc7-ecd1-410d-8f0e-e6646f971c09}";
			}
		}

		#endregion

		#region Advise & Unadvise services

		/// <summary>
		/// Starts the local server host once, then builds a NetTcp client with security off to the
		/// configured address and registers it under a per-call name.
		/// </summary>
		private void advise_services()
		{
			if (m_proxy == null)
			{
				HttpNamespaceManger.Utils.CheckHttpRegistered();

				m_proxy = new BridaRoServerHost();
				m_proxy.Advise();
			}

			// ClientConfig receives the binding and endpoint by reference and may change both
			// before the client is built.
			var netPipeBinding = new NetTcpBinding(SecurityMode.None);
			var contarct = new ContractDescription("IBridaRoService")
			{
			};
			var endpoint = new ServiceEndpoint(contarct, netPipeBinding, new EndpointAddress
				(WCFConfiguration.ServiceAddress)
			);

            WCFConfiguration.ClientConfig( ref netPipeBinding, ref endpoint );

			// Wrapping this object makes the channel duplex, so service callbacks call the
			// IBridaRoServiceCallback members of this instance.
			InstanceContext context = new InstanceContext(this);

            m_client = new BridaRoServiceClient (context, netPipeBinding, endpoint.Address);
			my_id = m_obj_id++;
			m_client.Register("BrokerProfile" + my_id);
			m_client_registered = true;
		}

		/// <summary>
		/// Resets the state, unregisters under the same name used to register, aborts the channel,
		/// and stops the server host. Any failure is only logged.
		/// </summary>
		private void unadvise_services()
		{
			try
			{
				m_connectionState = EConnectionStates.Uninitialized;

				try
				{
					// An unregister failure is ignored, so the channel is still aborted and the
					// host still unadvised.
					m_client.UnRegister("BrokerProfile" + my_id);
				}
				catch(Exception) { }

				m_client_registered = false;
				((BridaRoServiceClient)m_client).Abort(); 
				m_client = null;

				m_proxy.Unadvise();
				Utils.ReleaseComRef( ref m_proxy );
			}
			catch (Exception e)
			{
				Trace.TraceError("!!! BridaRo !!! Exception occure during unadvise services: {0}.", e.Message);
			}
		}

		#endregion Advise & Unadvise services

		#region Helpers

		/// <summary>
		/// Each of the three subscribe helpers calls the service once per account, using the cached
		/// account list.
		/// </summary>
		private void subscribe_account_updates()
		{
			foreach (string account in Accounts)
			{
				m_client.BalanceUpdatesSubscribe( account );
			}
		}

		private void subscribe_position_updates()
		{
			foreach (string account in Accounts)
			{
				m_client.MarketPositionUpdatesSubscribe( account );
			}
		}

        private void subscribe_order_states()
        {
            foreach (string account in Accounts)
            {
                m_client.OrderUpdatesSubscribe(account);
            }
        }

        /// <summary>
        /// Absent prices become -1.0. A market order sends both as -1.0, and a stop-limit sends
        /// both real prices.
        /// </summary>
        private Order getAPIorder(
            MTPA_SOrder3 order
        )
        {
            Order o = new Order();
            o.IsBuy = (order.Action == MTPA_OrdrActn.MTPA_BUY);
            o.Quantity = order.Quantity;

            o.PriceLimit = (order.Category == MTPA_OrdrCtgry.MTPA_ORDER_LIMIT ||
                         order.Category == MTPA_OrdrCtgry.MTPA_ORDER_STOP_LIMIT) ?
                         order.LimitPrice : -1.0;

            o.PriceStop = (order.Category == MTPA_OrdrCtgry.MTPA_ORDER_STOP ||
                        order.Category == MTPA_OrdrCtgry.MTPA_ORDER_STOP_LIMIT) ?
                        order.StopPrice : -1.0;

            return o;
        }

        /// <summary>
        /// Returns the broker id or -1. Every failure path except an exception also schedules a
        /// rejected state through check_place_order_result.
        /// </summary>
        private int place_order_impl(MTPA_SOrder3 order, string brokerSymbolName, string account)
        {
            try
            {
                // MIT and unknown categories are refused locally, without a service call.
                if (order.Category == MTPA_OrdrCtgry.MTPA_ORDER_MIT ||
                    order.Category == MTPA_OrdrCtgry.MTPA_ORDER_UNKNOWN)
                {
                    m_adviser.OnMessage(
                        MTPA_MessageType.MTPA_MESSAGE_TYPE_WARNING,
                        MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
						string.Format("Unsupported order category: {0}", order.Category.ToString())
                    );
                    check_place_order_result(-1, account, brokerSymbolName, ref order);
                    return -1;
                }

                int identifier = m_client.PlaceOrder(brokerSymbolName, account, getAPIorder(order));
                check_place_order_result(identifier, account, brokerSymbolName, ref order);
                return identifier;
            }
            catch (Exception ex)
            {
                Trace.TraceError("!!! BridaRo !!! Place order exception: {0}.", ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// For a negative result, reports a rejected order with id -1 and the original quantity,
        /// action and prices.
        /// </summary>
        private void check_place_order_result(int result, string account, string brokerSymbolName, ref MTPA_SOrder3 order)
        {
            // BeginInvoke runs OnOrderState on a thread-pool thread. The rejection therefore
            // reaches the host separately from the -1 returned to the caller, and it goes through
            // the same id mapping as real states.
            if (result < 0)
            {
                (new order_state(OnOrderState)).BeginInvoke(
                    account,
                    brokerSymbolName,
                    result,
                    order.Quantity,
                    0,
                    (int)order.Action,
                    order.LimitPrice,
                    order.StopPrice,
                    0.0,
                    (int)MTPA_OrdrsStatus.MTPA_WAS_REJECTED,
                    null,
                    null
                );
            }
        }

		/// <summary>
		/// Field 200 maps to bid and 202 to ask; every other code is reported as last price.
		/// </summary>
		private MTPA_RTPriceType toTickType(int type)
		{
			switch (type)
			{
				case 200:
					return MTPA_RTPriceType.MTPA_RT_QUOTE_BID_PRICE;

				case 202:
					return MTPA_RTPriceType.MTPA_RT_QUOTE_ASK_PRICE;

				default:
					return MTPA_RTPriceType.MTPA_RT_QUOTE_LAST_PRICE;
			}
		}

		#endregion Helpers

        #region MTPA_ITradingPlugin2
		/// <summary>
		/// Only DAY is offered for every category, matching the time in force set on every reported
		/// order.
		/// </summary>
		public int[] get_SupportedTIFs( MTPA_OrdrCtgry OrderCategory )
        {
            return new int[1] { (int)MTPA_OrdrTimeInForce.MTPA_DAY };
        }
        #endregion

        #region MTPA_ITradingPluginOrdersModify Members

        /// <summary>
        /// Only the MTPA_SOrder3 overload below supports modification.
        /// </summary>
        public void ModifyOrder(
            int TraderId,
            int OrderID,
            string BrokerSymbolName,
            string Account,
            object AdditionalParams,
            MTPA_SOrder Order,
            MTPA_ModifiableOrderFields fFields
        )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Advertises quantity and price changes, which ModifyOrder applies by replacing the whole
        /// order.
        /// </summary>
        public MTPA_ModifiableOrderFields ModifiableFields
        {
            get
            {
                return MTPA_ModifiableOrderFields.MTPA_MODIFIABLE_ORDER_QUANTITY | MTPA_ModifiableOrderFields.MTPA_MODIFIABLE_ORDER_PRICE;
            }
        }

        #endregion

        #region MTPA_ITradingPluginOrders3Modify Members

        /// <summary>
        /// Emulates a modify in three steps: validate the record, cancel the current broker order
        /// with its cancel state suppressed, then place the new order and map it to the host's id.
        /// Each step stops the sequence on failure after notifying the host.
        /// </summary>
        public void ModifyOrder(
            int traderId,
            int orderID,
            string brokerSymbolName,
            string account,
            object additionalParams,
            MTPA_SOrder3 order,
            MTPA_ModifiableOrderFields fFields
        )
        {
            Trace.TraceInformation("!!! BridaRo !!! ModifyOrder {0} for {1}-{2}-{3}. Q={4}, Stop={5}, Limit={6}",
                orderID, traderId, brokerSymbolName, account, order.Quantity, order.StopPrice, order.LimitPrice);

            lock (m_modify_locker)
            {
                if (!modify_check_collection(traderId, orderID))
                    return;
            }

            // The lock is released between steps, so service states can arrive in between;
            // IgnoreCancel and the held-state queue cover those windows.
            if (!cancel_impl(traderId, orderID, brokerSymbolName, account))
                return;

            if (!place_new_order(traderId, orderID, order, brokerSymbolName, account))
				return;

            lock (m_modify_locker)
			{
				// Records the replacement as pending with no fills. modify_add_collection takes
				// the new broker id from the map updated by place_new_order.
				modify_add_collection(orderID, order, MTPA_OrdrsStatus.MTPA_OS_PENDING, 0, 0, 0);
			}
        }

        /// <summary>
        /// A missing record means no state was ever received for the id, which triggers an
        /// assertion. A null record means the order is already final, and the host is warned.
        /// </summary>
        private bool modify_check_collection(int traderId, int orderID)
        {
            if (!m_orders_modify.ContainsKey(orderID))
            {
                Trace.Assert(false, "Modify order. No order in collection."); // Panic
                return false;
            }

            if (m_orders_modify[orderID] == null)
            {
                m_adviser3.OnMessage(
                    traderId,
                    MTPA_MessageType.MTPA_MESSAGE_TYPE_WARNING,
                    MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
                    Resource.ModifyOrderError_FinalState);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates or updates the record for a host-facing id, storing the broker id currently
        /// mapped to it.
        /// </summary>
        private void modify_add_collection(int orderID, MTPA_SOrder3 order, MTPA_OrdrsStatus state, int qFill, double avgPrice, double lastPrice)
        {
            Trace.TraceInformation("modify_add_collection {0}, state {1}", orderID, state);

            if (m_orders_modify.ContainsKey(orderID))
            {
                m_orders_modify[orderID].Update(m_nativeID_vs_modID[orderID], order, state, qFill, avgPrice, lastPrice);
            }
            else
            {
                m_orders_modify[orderID] = new ModifiableOrder(m_nativeID_vs_modID[orderID], order, state, qFill, avgPrice, lastPrice);
            }
        }

        /// <summary>
        /// Marks the cancel as expected, then cancels outside the lock so callbacks can run during
        /// the service call.
        /// </summary>
        private bool cancel_impl(int traderId, int orderID, string brokerSymbolName, string account)
        {
            int nativeID;
            lock (m_modify_locker)
            {
                // Must be set before the cancel is sent; otherwise the resulting cancelled state
                // could reach the host before this flag is checked.
                m_orders_modify[orderID].IgnoreCancel = true;
                nativeID = m_nativeID_vs_modID[orderID];
            }

            // The service returns false when it refuses the cancel.
            bool succ = m_client.CancelOrder(nativeID);

            lock (m_modify_locker)
            {
                if (!succ)
                {
                    m_adviser3.OnMessage(
                        traderId,
                        MTPA_MessageType.MTPA_MESSAGE_TYPE_WARNING,
                        MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
                        Resource.ModifyOrderError_CancelFail);

                    // if cancel failed -> there 'll be OnOrderState with old values -> write old values (id, state ...)
                    ModifiableOrder mOrder = m_orders_modify[orderID];

                    m_adviser3.OnOrderState(
                        brokerSymbolName,
                        account,
                        orderID,
                        mOrder.Order,
                        mOrder.State,
                        mOrder.FilledContracts,
                        mOrder.AvgFillPrice,
                        mOrder.LastFillPrice,
                        orderID.ToString(),
                        ""
                    );

                    // Cleared so a later, genuine cancel of this order is reported.
                    m_orders_modify[orderID].IgnoreCancel = false;
                }
            }

            return succ;
        }

        /// <summary>
        /// While the flag is set, OnOrderState queues states for unmapped ids. After placement, the
        /// flag is cleared and the queue replayed.
        /// </summary>
        private bool place_new_order(int traderId, int orderID, MTPA_SOrder3 order, string brokerSymbolName, string account)
        {
            lock (m_modify_locker)
                m_placing_new_order = true;

            int err = place_order_impl(order, brokerSymbolName, account);

            lock (m_modify_locker)
            {
                m_placing_new_order = false;
                if (err < 0)
                {
                    m_adviser3.OnMessage(
                        traderId,
                        MTPA_MessageType.MTPA_MESSAGE_TYPE_WARNING,
                        MTPA_ErrorCodes.MTPA_ERROR_CODE_NO_ERROR,
                        Resource.ModifyOrderError_PlaceNewFail);

                    // if new place failed -> did not set last state -> set to cancelled
                    ModifiableOrder mOrder = m_orders_modify[orderID];

                    m_adviser3.OnOrderState(
                        brokerSymbolName,
                        account,
                        orderID,
                        mOrder.Order,
                        MTPA_OrdrsStatus.MTPA_WAS_CANCELLED,
                        mOrder.FilledContracts,
                        mOrder.AvgFillPrice,
                        mOrder.LastFillPrice,
                        orderID.ToString(),
                        ""
                    );
                }
                else
                {
                    // Both directions are updated. The host id now cancels the new broker order,
                    // and the new order's states resolve back to the host id.
                    m_nativeID_vs_modID[orderID] = err;
                    m_modID_vs_nativeID[err] = orderID;

                    Trace.TraceInformation("Add native {0} vs modified {1}", orderID, err);
                }
                // Replayed under the same lock, which Monitor allows to be re-entered. The flag is
                // already false, so the replayed states are processed rather than queued again.
                m_held_states.ForEach(held => held());
                m_held_states.Clear();
            }

            return err >= 0;
        }

        #endregion

        #region Order modification on direct state quotes
        /// <summary>
        /// Resolves a broker id to its host-facing id and updates the modify record. When the state
        /// is the expected cancel of a replaced order, it sets ignore_state.
        /// </summary>
        void modify_on_order_state(int ordID, MTPA_SOrder3 order, MTPA_OrdrsStatus state, int qFill, double avgPrice, double lastPrice, ref bool ignore_state)
        {
            int id;

            if (m_modID_vs_nativeID.ContainsKey(ordID))
            {
                id = m_modID_vs_nativeID[ordID];
            }
            else
            {
                // A first-seen broker id maps to itself both ways. For example, 42 becomes 42 to
                // 42, so the host sees that order as 42.
                m_modID_vs_nativeID[ordID] =
                m_nativeID_vs_modID[ordID] = id = ordID;
            }

            if (is_final_state(state))
            {
                // Only a cancel flagged by cancel_impl is swallowed. The flag is cleared so a
                // later cancel of the same order is reported.
                if (state == MTPA_OrdrsStatus.MTPA_WAS_CANCELLED &&
                    m_orders_modify.ContainsKey(id) &&
                    m_orders_modify[id] != null &&
                    m_orders_modify[id].IgnoreCancel)
                {
                    ignore_state = true;
                    m_orders_modify[id].IgnoreCancel = false;
                    return;
                }

                // Nulling the record marks the order final, so a later ModifyOrder is refused with
                // the final-state warning.
                m_orders_modify[id] = null;
            }
            else
            {
                modify_add_collection(id, order, state, qFill, avgPrice, lastPrice);
            }
        }

        /// <summary>
        /// Filled, cancelled and rejected count as final.
        /// </summary>
        bool is_final_state(MTPA_OrdrsStatus state)
        {
            return state == MTPA_OrdrsStatus.MTPA_WAS_FILLED || state == MTPA_OrdrsStatus.MTPA_WAS_CANCELLED || state == MTPA_OrdrsStatus.MTPA_WAS_REJECTED;
        }
        #endregion
    }
	#endregion IBrokerPlugin Members
}
