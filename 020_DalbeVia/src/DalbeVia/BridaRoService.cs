/*
 * Exposes a duplex WCF service that passes client requests to a BridaRoCoreImpl and sends every
 * event the core raises back to all registered callback channels. A client calls Register first,
 * which puts its callback channel into a static dictionary shared by every instance of the
 * service. Each subscribe method advises a handler on the core before it asks for data, and the
 * on_ handlers loop over that dictionary under one lock. An idle timer starts with the first
 * registration and is disposed with the last; it sends a heartbeat tick after five minutes with no
 * other event. Most entry points catch and report exceptions instead of letting them reach the
 * caller.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using SolneRex;

using IxteTo.Common;
using IxteTo.DataFeeds;


namespace DalbeVia
{
	/// <summary>
	/// ConcurrencyMode.Multiple lets WCF run several calls on one instance at once, so every read
	/// or change of m_clients is done under m_clients_locker.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class BridaRoService : IBridaRoService
	{
		/// <summary>
		/// Static, so all service instances share one client table keyed by the ID given to
		/// Register; every handler in the class broadcasts to all entries, not only to the session
		/// that subscribed.
		/// </summary>
		private static Dictionary<string, IBridaRoCallbacks> m_clients = new Dictionary<string, IBridaRoCallbacks>();

		private BridaRoCoreImpl m_impl;

		/// <summary>
		/// Exists only between the first Register and the UnRegister that empties m_clients, and is
		/// null otherwise; reset_idle checks for that.
		/// </summary>
		private Timer m_idle_timer;
		/// <summary>
		/// Used as both due time and period, in milliseconds: 5 * 60 * 1000 = 300000.
		/// </summary>
		private static int _5_minutes = (5 * 60 * 1000); // 5 minutes

		/// <summary>
		/// Upper bound on ticks per OnHistoryTicks callback; on_ticks splits larger history
		/// results.
		/// </summary>
		private static int MaxTicksCount = 65500;

		#region constructor/destructor logic

		public BridaRoService()
		{
			m_impl = BridaRoCoreImpl.Construct();
			// Info messages from the core are broadcast to clients from construction on, even
			// before any Register.
			m_impl.AdviseInfoChannel(on_info);
		}

		/// <summary>
		/// Sends each client a tick with an empty hash, zero price and volume, and field -1. Every
		/// handler calls reset_idle, so this fires only after five minutes with no other traffic.
		/// Exceptions are swallowed, so the timer thread never faults, but a failing client ends
		/// the pass for the clients after it.
		/// </summary>
		private void on_idle_timer(Object state)
		{
			try
			{
				lock (m_clients_locker)
				{
					foreach (var client in m_clients)
						client.Value.OnRealTime(new RTTick("", 0.0, 0, -1));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Pushes the next heartbeat 300000 ms into the future; does nothing while no timer exists.
		/// </summary>
		private void reset_idle()
		{
			if (m_idle_timer != null)
				m_idle_timer.Change(_5_minutes, _5_minutes);
		}

		#endregion

		#region Implementation of IBridaRoService

		private static object m_clients_locker = new object();

		private BridaRoUtils m_utils = new BridaRoUtils();

		/// <summary>
		/// Stores the calling session's callback channel under clientID. A duplicate ID makes
		/// Dictionary.Add throw; that is asserted and the first registration stays in place. The
		/// first client in the table starts the heartbeat timer.
		/// </summary>
		public void Register(string clientID)
		{
			try
			{
				lock (m_clients_locker)
				{
					m_clients.Add(clientID, OperationContext.Current.GetCallbackChannel<IBridaRoCallbacks>());
				}
				if (m_clients.Count == 1)
					m_idle_timer = new Timer(on_idle_timer, new object(), _5_minutes, _5_minutes);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Unknown IDs are ignored. Removing the last client disconnects the core and disposes the
		/// timer. An ObjectDisposedException here is dropped silently, and other exceptions are
		/// asserted.
		/// </summary>
		public void UnRegister(string clientID)
		{
			try
			{
				lock (m_clients_locker)
				{
					if (m_clients.ContainsKey(clientID))
					{
						m_clients.Remove(clientID);
						if (m_clients.Count == 0)
						{
							m_impl.Disconnect();
							if (m_idle_timer != null)
							{
								m_idle_timer.Dispose();
								m_idle_timer = null;   // 017 keeps this session's handlers, which reset the timer
							}
						}
					}
				}
			}
			catch (ObjectDisposedException)
			{ }
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Connects the core to the trading and HTTP endpoints and broadcasts the resulting state
		/// to every client. Returns true only for csConnected; any exception yields false.
		/// </summary>
		public bool Connect(ConnectionParams connParams)
		{
			try
			{
				EConnectionStates state = m_impl.Connect(connParams.IP, connParams.Port, connParams.HttpIP, connParams.HttpPort);
				on_connection_state(state);
				return state == EConnectionStates.csConnected;
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
			return false;
		}

		public int PlaceOrder(string symbol, string account, Order order)
		{
			try
			{
				// Returns whatever id the core gives the new order, or -1 below if the call
				// throws.
				return m_impl.PlaceOrder(symbol, account, order.IsBuy, order.Quantity, order.PriceLimit, order.PriceStop);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
			return -1;
		}

		public bool CancelOrder(int id)
		{
			try
			{			
				return m_impl.CancelOrder(id);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
			return false;
		}

		public string[] AccountsList()
		{
			try
			{
				return m_impl.GetAccountNames();
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
			// Empty array on failure, so callers can iterate without a null check.
			return new string[]{};
		}

		public void AddTicker(string hash, string ticker)
		{
			try
			{
				m_impl.AddTicker(hash, ticker);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		public Symbol SymbolByHash(string hash)
		{
			try
			{
				return m_utils.SymbolData2Symbol(m_impl.SymbolByHash(hash));
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
			// On failure returns a Symbol built from empty strings; its type is not "Futures", so
			// Root is also empty.
			return new Symbol("", "", "", "");
		}

		public void DataSubscribe(Symbol symbol)
		{
			try
			{
				// Handlers are advised before the subscription, so the first quotes already have a
				// target.
				m_impl.AdviseRT(on_real_time, on_status_line);
				// Only the text before the first ';' of Description goes to the core: "abc;def"
				// gives "abc", and a description with no ';' is passed whole.
				m_impl.SubscribeRealTime(symbol.Name, symbol.Exchange, symbol.Description.Split(new char[]{';'}, 2)[0]);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Unlike DataSubscribe this has no try block, so an exception from the core reaches the
		/// WCF caller.
		/// </summary>
		public void DataUnsubscribe(Symbol symbol)
		{
			m_impl.UnsubscribeRealTime(symbol.Name, symbol.Exchange, symbol.Description.Split(new char[] { ';' }, 2)[0]);
		}

		/// <summary>
		/// BeginInvoke runs RequestHistory on a thread-pool thread, so this call returns at once.
		/// Results arrive later through on_ticks or on_bars tagged with id, and res is cast
		/// straight to Resolution.
		/// </summary>
		public void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo)
		{
			m_impl.AdviseOnHistoryTick(on_ticks);
			m_impl.AdviseOnHistoryBar(on_bars);
			history_request req = m_impl.RequestHistory;
			req.BeginInvoke(symbol.Name, symbol.Exchange, symbol.Description.Split(new char[] { ';' }, 2)[0], id, (Resolution)res, resSize, from, to, sessTZinfo, null, null);
		}

		/// <summary>
		/// Its signature must match BridaRoCoreImpl.RequestHistory for the delegate assignment in
		/// HistorySubscribe.
		/// </summary>
		private delegate void history_request(string symbol, string exchange, string id, int reqId, Resolution res, int size, DateTime from, DateTime to, string sessTZinfo);

		/// <summary>
		/// DOM updates for this subscription come back through on_DOM with the same id.
		/// </summary>
		public void DOMSubscribe(int id, Symbol symbol)
		{
			try
			{
				m_impl.AdviseDOM(on_DOM);
				m_impl.SubscribeDOM(id, symbol.Description.Split(new char[] { ';' }, 2)[0]);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		public void DOMUnsubscribe(int id)
		{
			m_impl.UnsubscribeDOM(id);
		}

		/// <summary>
		/// Runs asynchronously like history requests; on_symbols broadcasts the results together
		/// with the original pattern.
		/// </summary>
		public void SearchSymbols(string pattern)
		{
			try
			{
				m_impl.AdviseOnSearch(on_symbols);
				m_searcher worker = m_impl.SearchSymbols;
				worker.BeginInvoke(pattern, null, null);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		private delegate void m_searcher(string pattern);

		/// <summary>
		/// Failures here and in the two methods below are only traced as errors, not asserted.
		/// </summary>
		public void MarketPositionUpdatesSubscribe(string account)
		{
			try
			{
				m_impl.AdviseOpenPLCallback(on_positionPL);
				m_impl.AdvisePositionsUpadates(on_position);
				m_impl.SubscribePositionUpdates(account);
			}
			catch (Exception ex)
			{
				Trace.TraceError("MarketPositionUpdatesSubscribe exception: " + ex.Message);
			}
		}

		public void OrderUpdatesSubscribe(string account)
		{
			try
			{
				m_impl.AdviseOrderStates(on_order_state);
				m_impl.SubscribeOrderStates(account);
			}
			catch (Exception ex)
			{
				Trace.TraceError("OrderUpdatesSubscribe exception: " + ex.Message);
			}
		}

		public void BalanceUpdatesSubscribe(string account)
		{
			try
			{
				m_impl.AdviseBalanceUpadates(on_balance);
				m_impl.SubscribeBalanceUpdates(account);
			}
			catch (Exception ex)
			{
				Trace.TraceError("BalanceUpdatesSubscribe exception: " + ex.Message);
			}
		}

		#endregion

		#region Implementation: callback-handlers

		/// <summary>
		/// Each handler below has the same shape: under the lock it calls every client in its own
		/// try, so a broken channel doesn't stop delivery to the rest. It then resets the idle
		/// timer after the lock is released.
		/// </summary>
		private void on_info(EMessageCodes code, EMessageAddressee addressee, string message)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.BridaRoInfo((int)code, (int)addressee, message);
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_connection_state(EConnectionStates state)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnConnectionState((int)state);
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_real_time(string symbol_hash, double price, int volume, int field)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnRealTime(new RTTick(symbol_hash, price, volume, field));
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_status_line(string symbol_hash, double open, double high, double low, double last, int volume)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnStatusLine(new SLData(symbol_hash, open, high, low, last, volume));
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_ticks(int reqId, List<TickData> data)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					// Clients whose ID contains "BrokerProfile" receive no history ticks.
					if (client.Key.IndexOf("BrokerProfile") >= 0)
						continue;

					try
					{
						// The conversion to HTick is repeated for each client.
						List<HTick> ticks = data.Select(m_utils.TickData2HTick).ToList();

						// With 140000 ticks the loop sends [0,65500) and [65500,131000), then
						// stops because 3*65500 = 196500 is not below 140000, and the remainder
						// sends the last 9000. With exactly 131000 ticks the loop sends one chunk
						// and the remainder sends the second 65500.
						if (ticks.Count > MaxTicksCount) // let's break the stream manually
						{
							int i = 0;
							while ((i + 1) * MaxTicksCount < ticks.Count)
							{
								client.Value.OnHistoryTicks(reqId, ticks.GetRange(i * MaxTicksCount, MaxTicksCount).ToArray());
								i++;
							}
							List<HTick> remainingTicks = ticks.GetRange(i * MaxTicksCount, ticks.Count - i * MaxTicksCount);
							if (remainingTicks.Count > 0)
								client.Value.OnHistoryTicks(reqId, remainingTicks.ToArray());
						}
						else
							client.Value.OnHistoryTicks(reqId, ticks.ToArray());
					}
					catch (Exception ex)
					{
						// On failure the client is sent an empty array for reqId, and then the
						// error is asserted.
						try
						{
							client.Value.OnHistoryTicks(reqId, new HTick[] {});
						}
						catch (Exception) { } // this client's channel failed: the next ones still get their ticks
						Trace.Assert(false, ex.Message);
					}
				}
			}
			reset_idle();
		}

		/// <summary>
		/// Bars go out in one array with no chunking, and to every client, including
		/// "BrokerProfile" ones.
		/// </summary>
		private void on_bars(int reqId, List<BarData> data)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						List<HBar> bars = data.Select(m_utils.BarData2HBar).ToList();
						client.Value.OnHistoryBars(reqId, bars.ToArray());
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_symbols(string pattern, SymbolData[] data)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnSymbolSearch(pattern, data.Select(m_utils.SymbolData2Symbol).ToList().ToArray());
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		/// <summary>
		/// Each native level becomes a DOMLevel, and DOMData then copies the list into an array.
		/// </summary>
		private void on_DOM(int id, List<DOMlvl> levels, double last)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnDOM(id, new DOMData(levels.Select(m_utils.NativeLevel2DOMLevel).ToList(), last));
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_balance(string account, double balance)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnBalance(account, balance);
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_position(string account, string symbol_hash, int quantity, double avg_price)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnPosition(account, symbol_hash, quantity, avg_price);
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_positionPL(string account, string symbol_hash, double openPL, string currency)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnPositionPL(account, symbol_hash, openPL, currency);
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		private void on_order_state
		(
			string account,
			string symbol_hash,
			int id,
			int q,
			int qFilled,
			int action,
			double priceL,
			double priceS,
			double priceFill,
			int state
		)
		{
			lock (m_clients_locker)
			{
				foreach (var client in m_clients)
				{
					try
					{
						client.Value.OnOrderState(account, symbol_hash, id, q, qFilled, action, priceL, priceS, priceFill, state);
					}
					catch (Exception ex)
					{
						Trace.TraceError("on_info exception: " + ex.Message);
					}
				}
			}
			reset_idle();
		}

		#endregion
	}
}
