/*
 * Keeps a static ServerCoreImplSingleton whose ServerCoreImpl is built on the first AddRef and
 * disposed on the last Release, using the Params set beforehand. It also defines SessionWrap, the
 * ISession adapter that ServerCoreImpl holds for its whole lifetime. SessionWrap hooks a live
 * session's events and raises them from its own handler lists, and it passes every call on to the
 * attached session. Subscribers register on the wrapper, so detaching one session and attaching
 * another leaves their subscriptions in place. While no session is attached, every forwarded call
 * throws NotLoggedException.
 */
using System;
using System.Diagnostics;
using LMAX.Common;
using Com.Lmax.Api;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Reject;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using IxteTo.ActiveObject;
using ProductPathInfo;

namespace LMAX.Server
{
	// class is thread safe.
	internal sealed partial class ServerCoreImplSingleton
	{
		public static ServerCoreImplSingleton Instance { get { return s_this; } }
		public ServerCoreImplSingleton.ServerCoreImpl Impl { get { return m_impl; } }

		/// <summary>
		/// Built during type initialization; the public constructor still allows other instances.
		/// </summary>
		private static readonly ServerCoreImplSingleton s_this = new ServerCoreImplSingleton();

		/// <summary>
		/// Counting and creation share one lock. The call taking the count from 0 to 1 creates the
		/// core; if Create throws, the count returns to 0 and the exception propagates, so the next
		/// AddRef tries again.
		/// </summary>
		public void AddRef()
		{
			lock(this)
				if(0 == m_counter++)
				{
					try { Create(); }
					catch { m_counter--; throw; }
				}
		}
		private void Create()
		{
			try
			{
					// Params may still be null here; the core only stores them, and AccureLogin
					// would later pass them to Login.
					m_impl = new ServerCoreImpl(this.Params);
			}
			catch (Exception e)
			{
				// Reports the failure through the trace assert, then rethrows so AddRef can undo
				// its count.
				Trace.Assert(false, e.ToString());
				throw;
			}
		}

		/// <summary>
		/// Throws when the count is already 0. Otherwise it subtracts one and disposes the core at
		/// zero: after two AddRef calls the first Release returns false and the second returns
		/// true.
		/// </summary>
		public bool Release()
		{
			lock (this)
			{
				if (0 >= m_counter) 
					throw new InvalidOperationException("excess Release method call");
				if (0 == --m_counter)
				{
					Terminate();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Clears the reference so the next AddRef builds a new core.
		/// </summary>
		private void Terminate()
		{
			if (!object.ReferenceEquals(null, m_impl))
				m_impl.Dispose();
			m_impl = null;
		}

	    /// <summary>
	    /// Read only in Create, so a change takes effect on the next creation.
	    /// </summary>
	    public LoginParams Params { get; set; }

	    public ServerCoreImplSingleton() { }

	    /// <summary>
	    /// Null before the first AddRef and after the last Release.
	    /// </summary>
	    private ServerCoreImpl m_impl;
        // use local (same side, where impl use) counter in atomic way because when local reciever counter is 0 it must be released from remote counter.
	    private volatile int m_counter;

	    #region SessionWrap class

		private sealed class SessionWrap : ISession, System.IDisposable
		{
			/// <summary>
			/// Passing null leaves the wrapper empty until attach is called.
			/// </summary>
			public SessionWrap(ISession mImpl)
			{
				attach(mImpl);
			}

			/// <summary>
			/// Detaches any current session first, which unhooks its events, then hooks the new
			/// one; null only detaches.
			/// </summary>
			public void attach(ISession mImpl)
			{
				detach();
				if(null != mImpl)
				{
					m_impl = mImpl;
					_subscribe();
				}
			}

			/// <summary>
			/// Hooks all eleven session events; _unsubscribe removes the same eleven in reverse
			/// order.
			/// </summary>
			private void _subscribe()
			{
				m_impl.EventStreamFailed += _impl_EventStreamFailed;
				m_impl.EventStreamSessionDisconnected += _impl_EventStreamSessionDisconnected;
				m_impl.InstructionRejected += _impl_InstructionRejected;
				m_impl.MarketDataChanged += _impl_MarketDataChanged;
				m_impl.OrderBookStatusChanged += _impl_OrderBookStatusChanged;
				m_impl.PositionChanged += _impl_PositionChanged;
				m_impl.OrderExecuted += _impl_OrderExecuted;
				m_impl.OrderChanged += _impl_OrderChanged;
				m_impl.AccountStateUpdated += _impl_AccountStateUpdated;
				m_impl.HistoricMarketDataReceived += _impl_HistoricMarketDataReceived;
				m_impl.HeartbeatReceived += _impl_HeartbeatReceived;
			}

			private void _unsubscribe()
			{
				m_impl.HeartbeatReceived -= _impl_HeartbeatReceived;
				m_impl.HistoricMarketDataReceived -= _impl_HistoricMarketDataReceived;
				m_impl.AccountStateUpdated -= _impl_AccountStateUpdated;
				m_impl.OrderChanged -= _impl_OrderChanged;
				m_impl.OrderExecuted -= _impl_OrderExecuted;
				m_impl.PositionChanged -= _impl_PositionChanged;
				m_impl.OrderBookStatusChanged -= _impl_OrderBookStatusChanged;
				m_impl.MarketDataChanged -= _impl_MarketDataChanged;
				m_impl.InstructionRejected -= _impl_InstructionRejected;
				m_impl.EventStreamSessionDisconnected -= _impl_EventStreamSessionDisconnected;
				m_impl.EventStreamFailed -= _impl_EventStreamFailed;
			}

			/// <summary>
			/// This and the other forwarding members throw NotLoggedException when no session is
			/// attached.
			/// </summary>
			public AccountDetails AccountDetails { get { return MImpl.AccountDetails; } }

			public string Id { get { return MImpl.Id; } }
			public string UserAgent { get { return MImpl.UserAgent; } }

			public event OnOrderBookEvent MarketDataChanged 
            { 
                // Add and remove lock the wrapper; the raise methods read the field without the
                // lock and invoke a local copy.
                add { lock(this) m_market_data_changed += value; }
			    remove { lock (this) m_market_data_changed -= value; }
            }
			
            private OnOrderBookEvent m_market_data_changed;

			private void _impl_MarketDataChanged(OrderBookEvent onorderbookevent)
			{
				// Events are dropped after Dispose. The local copy keeps a concurrent remove from
				// nulling the delegate between the check and the call.
				if(disposed) return;
				OnOrderBookEvent _MarketDataChanged = m_market_data_changed;
				if(!object.ReferenceEquals(null, _MarketDataChanged))
					_MarketDataChanged(onorderbookevent);
			}

			public event OnOrderBookStatusEvent OrderBookStatusChanged
		    {
		        add
		        {
		            lock (this)
		            {
		                // Same locked add/remove pattern as MarketDataChanged.
		                m_order_book_status_changed += value;
		            }
		        }
		        remove
		        {
		            lock (this)
		            {
		                m_order_book_status_changed -= value;
		            }
		        }
		    }   

		    private OnOrderBookStatusEvent m_order_book_status_changed;

			private void _impl_OrderBookStatusChanged(OrderBookStatusEvent onorderbookevent)
			{
				// Same guard and local-copy raise as the market data handler.
				if(disposed) return;
				OnOrderBookStatusEvent OrderBookStatusChanged = m_order_book_status_changed;
				if(!object.ReferenceEquals(null, OrderBookStatusChanged))
					OrderBookStatusChanged(onorderbookevent);
			}

			public event OnException EventStreamFailed
        	{
        	    add
        	    {
        	        lock (this)
        	        {
        	            // ServerCoreImpl registers its own trace handler here.
        	            m_event_stream_failed += value;
        	        }
        	    }
        	    remove
        	    {
        	        lock (this)
        	        {
        	            m_event_stream_failed -= value;
        	        }
        	    }
        	}

		    private OnException m_event_stream_failed;

            public event OnSessionDisconnected EventStreamSessionDisconnected
		    {
		        add
		        {
		            lock (this)
		            {
		                // ServerCoreImpl's reconnect handler registers here.
		                m_event_stream_session_disconnected += value;
		            }
		        }
		        remove
		        {
		            lock (this)
		            {
		                m_event_stream_session_disconnected -= value;
		            }
		        }
		    }
		    
            private OnSessionDisconnected m_event_stream_session_disconnected;

            public event OnPositionEvent PositionChanged
            {
                add
                {
                    lock (this)
                    {
                        // Locked add/remove like the other events.
                        m_position_changed += value;
                    }
                }
                remove
                {
                    lock (this)
                    {
                        m_position_changed -= value;
                    }
                }
            }

		    private OnPositionEvent m_position_changed;

		    public event OnExecutionEvent OrderExecuted
		    {
		        add
		        {
		            lock (this)
		            {
		                // Locked add/remove like the other events.
		                m_order_executed += value;
		            }
		        }
		        remove
		        {
		            lock (this)
		            {
		                m_order_executed -= value;
		            }
		        }
		    }   
        
            private OnExecutionEvent m_order_executed;

            public event OnOrderEvent OrderChanged
            {
                add
                {
                    lock (this)
                    {
                        // Locked add/remove like the other events.
                        m_order_changed += value;
                    }
                }
                remove
                {
                    lock (this)
                    {
                        m_order_changed -= value;
                    }
                }
            }
		    
            private OnOrderEvent m_order_changed;

            public event OnRejectionEvent InstructionRejected
		    {
		        add
		        {
		            lock (this)
		            {
		                // ServerCoreImpl registers its reject trace handler here.
		                m_instruction_rejected += value;
		            }
		        }
		        remove
		        {
		            lock (this)
		            {
		                m_instruction_rejected -= value;
		            }
		        }
		    }
		    
            private OnRejectionEvent m_instruction_rejected;

		    public event OnAccountStateEvent AccountStateUpdated
		    {
		        add
		        {
		            lock (this)
		            {
		                // Locked add/remove like the other events.
		                m_account_state_updated += value;
		            }
		        }
		        remove
		        {
		            lock (this)
		            {
		                m_account_state_updated -= value;
		            }
		        }
		    }

            private OnAccountStateEvent m_account_state_updated;

			private void _impl_EventStreamFailed(Exception exception)
			{
				if(disposed) return;
				// Raises to the wrapper's own handlers, not to the session's.
				OnException EventStreamFailed = m_event_stream_failed;
				if(!object.ReferenceEquals(null, EventStreamFailed))
					EventStreamFailed(exception);
			}

			private void _impl_EventStreamSessionDisconnected()
			{
				if(disposed) return;
				// This is how a session's disconnect reaches ServerCoreImpl's reconnect logic.
				OnSessionDisconnected EventStreamSessionDisconnected = m_event_stream_session_disconnected;
				if(!object.ReferenceEquals(null, EventStreamSessionDisconnected))
					EventStreamSessionDisconnected();
			}

			private void _impl_PositionChanged(PositionEvent position)
			{
				if(disposed) return;
				// Forwarded unchanged from the session.
				OnPositionEvent PositionChanged = m_position_changed;
				if(!object.ReferenceEquals(null, PositionChanged))
					PositionChanged(position);
			}

			private void _impl_OrderExecuted(Execution execution)
			{
				if(disposed) return;
				// Forwarded unchanged from the session.
				OnExecutionEvent OrderExecuted = m_order_executed;
				if(!object.ReferenceEquals(null, OrderExecuted))
					OrderExecuted(execution);
			}

			private void _impl_OrderChanged(Com.Lmax.Api.Order.Order order)
			{
				if(disposed) return;
				// Forwarded unchanged from the session.
				OnOrderEvent OrderChanged = m_order_changed;
				if(!object.ReferenceEquals(null, OrderChanged))
					OrderChanged(order);
			}

			private void _impl_InstructionRejected(InstructionRejectedEvent instructionrejectedevent)
			{
				if(disposed) return;
				// Forwarded unchanged from the session.
				OnRejectionEvent InstructionRejected = m_instruction_rejected;
				if(!object.ReferenceEquals(null, InstructionRejected))
					InstructionRejected(instructionrejectedevent);
			}

			private void _impl_AccountStateUpdated(AccountStateEvent accountstate)
			{
				if(disposed) return;
				// Forwarded unchanged from the session.
				OnAccountStateEvent AccountStateUpdated = m_account_state_updated;
				if(!object.ReferenceEquals(null, AccountStateUpdated))
					AccountStateUpdated(accountstate);
			}
			
            public event OnHistoricMarketDataEvent HistoricMarketDataReceived
            {
                add
                {
                    lock (this)
                    {
                        // Locked add/remove like the other events.
                        m_historic_market_data_received += value;
                    }
                }
                remove
                {
                    lock (this)
                    {
                        m_historic_market_data_received -= value;
                    }
                }
            }

            private OnHistoricMarketDataEvent m_historic_market_data_received;

            public event OnHeartbeatReceivedEvent HeartbeatReceived
            {
                add
                {
                    lock (this)
                    {
                        // ServerCoreImpl's heartbeat answer handler registers here.
                        m_heartbeat_received += value;
                    }
                }
                remove
                {
                    lock (this)
                    {
                        m_heartbeat_received -= value;
                    }
                }
            }

            private OnHeartbeatReceivedEvent m_heartbeat_received;

			private void _impl_HistoricMarketDataReceived(string instructionid, System.Collections.Generic.List<System.Uri> uris)
			{
				if(disposed) return;
				// Passes the instruction id and the list of URIs on as received.
				OnHistoricMarketDataEvent HistoricMarketDataReceived = m_historic_market_data_received;
				if(!object.ReferenceEquals(null, HistoricMarketDataReceived))
					HistoricMarketDataReceived(instructionid, uris);
			}

			private void _impl_HeartbeatReceived(string token)
			{
				if(disposed) return;
				// Forwards the session's heartbeat answers to the subscribers on the wrapper,
				// including ServerCoreImpl's heartbeat answer handler.
				OnHeartbeatReceivedEvent heartbeatReceived = m_heartbeat_received;
				if(!object.ReferenceEquals(null, heartbeatReceived))
					heartbeatReceived(token);
			}

			/// <summary>
			/// Set only by Dispose; after that all raise methods return early, while attach still
			/// accepts a session.
			/// </summary>
			private volatile bool disposed;

			public void Subscribe(ISubscriptionRequest subscriptionRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				// Each call below resolves MImpl at call time, so it always reaches whichever
				// session is attached now.
				MImpl.Subscribe(subscriptionRequest, successCallback, failureCallback);
			}

			public void PlaceMarketOrder(MarketOrderSpecification marketOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceMarketOrder(marketOrderSpecification, instructionCallback, failureCallback);
			}

			public void PlaceLimitOrder(LimitOrderSpecification limitOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceLimitOrder(limitOrderSpecification, instructionCallback, failureCallback);
			}

			public void PlaceClosingOrder(ClosingOrderSpecification closingOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceClosingOrder(closingOrderSpecification, instructionCallback, failureCallback);
			}

			public void PlaceStopOrder(StopOrderSpecification stopOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.PlaceStopOrder(stopOrderSpecification, instructionCallback, failureCallback);
			}

			public void CancelOrder(CancelOrderRequest cancelOrderRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.CancelOrder(cancelOrderRequest, instructionCallback, failureCallback);
			}

			public void AmendStops(AmendStopLossProfitRequest amendStopLossProfitRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback)
			{
				MImpl.AmendStops(amendStopLossProfitRequest, instructionCallback, failureCallback);
			}

			public void RequestAccountState(AccountStateRequest accountStateRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				MImpl.RequestAccountState(accountStateRequest, successCallback, failureCallback);
			}

			public void RequestHistoricMarketData(IHistoricMarketDataRequest historicMarketDataRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				MImpl.RequestHistoricMarketData(historicMarketDataRequest, successCallback, failureCallback);
			}

			public void RequestHeartbeat(HeartbeatRequest heartbeatRequest, OnSuccess successCallback, OnFailure failureCallback)
			{
				// Called from ServerCoreImpl's heartbeat timer.
				MImpl.RequestHeartbeat(heartbeatRequest, successCallback, failureCallback);
			}

			public void SearchInstruments(SearchRequest searchRequest, OnSearchResponse searchCallback, OnFailure onFailure)
			{
				MImpl.SearchInstruments(searchRequest, searchCallback, onFailure);
			}

			public void OpenUri(Uri uri, OnUriResponse uriCallback, OnFailure onFailure)
			{
				MImpl.OpenUri(uri, uriCallback, onFailure);
			}

			public void Start()
			{
				// ServerCoreImpl queues this on its API thread after login.
				MImpl.Start();
			}

			public void Stop()
			{
				// Called by ServerCoreImpl's light logout on the session it has detached.
				MImpl.Stop();
			}

			public void Logout(OnSuccess successCallback, OnFailure onFailure)
			{
				MImpl.Logout(successCallback, onFailure);
			}

            public void Dispose()
            {
                // A second call returns early; the first detaches the current session.
                if (disposed)
                    return;
                
                disposed = true;
                detach();
            }

			public ISession detach()
			{
				// Unhooks events only when a session is attached. The previous session, or null,
				// is returned so the caller can log it out; the wrapper's own handler lists are
				// kept.
				if(null != m_impl)
					_unsubscribe();
				ISession old_impl = m_impl;
				m_impl = null;
				return old_impl; 
			}

			private ISession MImpl
			{
				get
				{
					// Turns a missing session into NotLoggedException rather than a null
					// reference.
					if (null == m_impl)
						throw new NotLoggedException();
					return m_impl;
				}
			}
			
            private ISession m_impl;
			/// <summary>
			/// True whenever a session is attached.
			/// </summary>
			public bool is_logged_in { get { return ! (null == m_impl); } }
		}

        #endregion
	}
}
