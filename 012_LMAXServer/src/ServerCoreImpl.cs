/*
 * Keeps one LMAX API session for the server core. It logs in with LoginParams, wires session
 * events and subscriptions, runs a heartbeat timer that detects a silent connection, and
 * reconnects on its own active-object thread. m_connection_cntr counts the callers holding a
 * login: AccureLogin either logs in or adds one, and Logout removes one and logs out when the
 * count reaches zero. The session lives in a SessionWrap whose swaps are guarded by lock(this),
 * while reconnect queueing and Dispose are serialized on loginControlLocker. Each connection state
 * change is passed to every ConnectionStateChanged handler, and each handler runs inside its own
 * try/catch.
 */
using System;
using System.Threading;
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
    // class thread safe
    internal sealed partial class ServerCoreImplSingleton
    {
        internal sealed class ServerCoreImpl : LMAX.Common.Utils.MarshalByRefObjectInfiniteLifeTime, IConnector, ILMAXServer, System.IDisposable, ICore, IProcessingCtx
        {
            /// <summary>
            /// Heartbeat period and reconnect retry pause in seconds; CheckConnectionTimeOutms
            /// turns 5 into 5000.
            /// </summary>
            private const int CheckConnectionTimeOutSec = 5;
            /// <summary>
            /// Params from the last _login; the constructor also sets them, so AccureLogin and the
            /// reconnect loop can log in before any explicit Login call.
            /// </summary>
            private LoginParams m_last_login_params;
            /// <summary>
            /// Number of callers holding a login. Only the success callback of a non-reconnect
            /// login adds to it, and _logout sets it back to 0; the reconnect loop keeps running
            /// while it is nonzero.
            /// </summary>
            private volatile int m_connection_cntr;

            public bool IsLoggedIn
            {
                get
                {
                    // A positive count stays true during a reconnect even though the wrapper may
                    // have no session attached at that moment.
                    return 0 < m_connection_cntr;
                }
            }
            /// <summary>
            /// With the count at 0 this performs a full login with the stored params, and the count
            /// becomes 1 once the login callback runs; otherwise it only adds one. Two AccureLogin
            /// calls therefore need two Logout calls before _logout runs.
            /// </summary>
            public void AccureLogin()
            {
                lock (accureLoginLocker)
                {
                    if (!IsLoggedIn)
                        Login(m_last_login_params);
                    else ++m_connection_cntr;
                }
            }

            private object accureLoginLocker = new object();

            /// <summary>
            /// Null params throw; otherwise any current session is torn down and the count reset to
            /// 0 before the new login, so Login replaces a session rather than stacking one.
            /// </summary>
            public void Login(LoginParams _params)
            {
                if (null == _params)
                    throw new LMAXException("Can't connect with empty params!");

				_logout();
                _login(_params, false);
            }

            /// <summary>
            /// Consecutive timer ticks without a heartbeat answer; cleared by any heartbeat and by
            /// init_heart_beat.
            /// </summary>
            private volatile int m_connection_lost_count;

            private void _login(LoginParams _params, bool _reconnect)
            {
                // A new LmaxApi is built for every login, allowing 50 connections with a 10 second
                // response timeout.
                LmaxApi ss = new LmaxApi(_params.Url, new LmaxApiOptions(ProductPathInfo.ProductPathInfo.ProductName) { DefaultConnectionLimit = 50, DefaultResponceTimeOut = TimeSpan.FromSeconds(10) });

                lock (this)
                {
                    // The success callback attaches the new session to the shared wrapper, so
                    // handlers registered on the wrapper carry over a reconnect; a reconnect login
                    // does not add to the count.
                    ss.Login(new LoginRequest(_params.UserName, _params.Password, _params.PType)
                    ,(_session) =>
                    {
                            m_session.attach(_session);
                            Trace.TraceInformation("!!! After Login: SessionID = {0} !!!", m_session.Id);
                            if(!_reconnect)
                                ++m_connection_cntr;
                        return;    
                    }
                    , Utils.FailureCallback("login"));
                    
                    m_last_login_params = _params;

                    m_session.InstructionRejected += _InstructionRejected;
                    m_session.EventStreamFailed += _EventStreamFailed;

                    // These go through the wrapper's MImpl, which throws NotLoggedException if no
                    // session is attached yet; each failure is logged under the given label.
                    m_session.Subscribe(new OrderSubscriptionRequest(), delegate { }, Utils.FailureCallback("Order Subscription"));
                    m_session.Subscribe(new HistoricMarketDataSubscriptionRequest(), delegate { }, Utils.FailureCallback("History Subscription"));
                    m_session.Subscribe(new ExecutionSubscriptionRequest(), delegate { }, Utils.FailureCallback("Execution Subscription"));
                    m_session.Subscribe(new AccountSubscriptionRequest(), delegate { }, Utils.FailureCallback("Account Subscription"));
                    
                    // A stream disconnect enters the same recovery path that the heartbeat timer
                    // uses.
                    m_session.EventStreamSessionDisconnected += _EventStreamSessionDisconnected;

                    // Any heartbeat answer marks the last request as answered and clears the lost
                    // count read by the timer.
                    m_session.HeartbeatReceived += delegate(string token)
                        {
                            m_last_heart_beat_response = true;
                            m_connection_lost_count = 0;
                        };

                    // heart_beat dont operate simple memory with m_sessions, so can call async()
                    m_api_calls.DoAsync(m_session.Start);
                    init_heart_beat();
                }
                // Reported after the lock is released, and also for reconnects.
                _EConnectionChanged(ConnectionState.Disconnected, ConnectionState.Connected);
            }

            private int CheckConnectionTimeOutms { get { return CheckConnectionTimeOutSec * 1000; } }

            /// <summary>
            /// Clears the heartbeat flags and starts a timer whose first tick and period are both
            /// 5000 ms. With heartbeats enabled and no answers: the tick at 5 s sends a request,
            /// and the ticks at 10, 15, 20 and 25 s count lost periods 1 to 4, so the fourth
            /// triggers a disconnect. With UseHeartbeats false it only keeps sending requests.
            /// </summary>
            private void init_heart_beat()
            {
                m_last_heart_beat_response = true;
                m_connection_lost_count = 0;
                m_heart_beat = new Timer(delegate(object _state)
                {
                    try
                    {
                        ISession _session = Session;
                        if (!ReferenceEquals(null, _session))
                        {
                            // DateTime.MaxValue means no request has been sent yet, so no loss is
                            // counted before the first request.
                            if (m_last_login_params.UseHeartbeats && !m_last_heart_beat_response && DateTime.MaxValue != m_last_heart_beat_request) // cheack if is it's connection problems?
                                connection_lost_detected(_session); // can't use async, because it's (possible) connection problem (deadlock!)
                            else
                            {
                                // Cleared before sending, so only an answer arriving before the
                                // next tick counts.
                                m_last_heart_beat_response = false;
                                _session.RequestHeartbeat(new HeartbeatRequest(Utils.RequestIDGenStr), delegate { }, f => { }); // can use async, because it's single operation and no future interactions expected.
                                m_last_heart_beat_request = DateTime.Now;
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // With no session attached, RequestHeartbeat on the wrapper throws
                        // NotLoggedException; the exception is traced here so the timer keeps
                        // ticking.
                        System.Diagnostics.Trace.TraceError(error.ToString());
                    }
                }, null, CheckConnectionTimeOutms, CheckConnectionTimeOutms);
            }

           
            private void connection_lost_detected(ISession _sess)
            {
                // Four silent periods in a row trigger recovery; the counter is then reset so
                // detection starts over.
                const int max_connection_lost_count = 4;
                if (max_connection_lost_count <= (m_connection_lost_count = m_connection_lost_count + 1))
                {
                    // The seconds argument is 5000 / 1000 × 4 = 20.
                    Trace.TraceError("Did't recieve non one from {4} heartbeat responce during {3} seconds. SessionID={2}. Last request is {0}, now is {1}.", m_last_heart_beat_request, DateTime.Now, _sess.Id, CheckConnectionTimeOutms / 1000 * m_connection_lost_count, m_connection_lost_count);
                    m_connection_lost_count = 0; // start fault search again
                    _EventStreamSessionDisconnected();
                }
            }

            //using double-checked pattern for operating with simple variables, also m_session can not be treated as simple variable.
            private void _EventStreamSessionDisconnected()
            {
                if (disposed)
                    return;
                // The lock covers only the state change and the queueing; the loop itself runs
                // later on m_connections_calls.
                lock (loginControlLocker) // dont want to recover in 2 threads simultaneously, because it's not deterministic scenario. So let's have double-check for that.
                {
                    _EConnectionChanged(ConnectionState.Connected, ConnectionState.ReConnecting); // we can not declare what kind of fall we had.
                    if (null != m_last_login_params)
                        m_connections_calls.DoAsync(delegate
                        {
                            // A count of 0 means Logout or _logout ran, so reconnecting stops;
                            // _logout_light leaves the count unchanged, so it keeps the loop
                            // going.
                            while (!disposed && m_connection_cntr != 0)
                            {
                                try
                                {
                                    // async because we are going to connect to ghost
                                    // we can say, that is something wrong and deadlock can appear 
                                    //  when we do it under lock (for this of Core impl instance),
                                    //  but this impl sync actively (because all operations does in processing_channel.active_object.DoSync),
                                    // so _logout can be done not under _ServerCoreImpl instance lock!
                                    // But _logout and _login run under loginControlLokcer.
                                    _logout_light();
                                    _login(m_last_login_params, true);

                                }
                                catch (Exception error)
                                {
                                    Trace.TraceError(error.ToString());
                                    // Waits one heartbeat period before trying again.
                                    Thread.Sleep(CheckConnectionTimeOutms);
                                    continue; // our session probably disconnected from ghost_cls and await
                                }
                                // A login that returns without throwing ends the loop.
                                break;
                            }
                        });
                }
            }

            private static void _EventStreamFailed(Exception exception)
            {
                Trace.TraceError("event stream failed: {0}", exception);
            }

            private static void _InstructionRejected(InstructionRejectedEvent instructionRejectedEvent)
            {
                Trace.TraceError("Reject: {0}", instructionRejectedEvent);
            }

            /// <summary>
            /// Shares the lock with AccureLogin. A call with the count already at 0 takes it to -1
            /// and skips _logout; the next AccureLogin then sees IsLoggedIn false and logs in.
            /// </summary>
            public void Logout()
            {
                lock (accureLoginLocker)
                {
                    if (0 == --m_connection_cntr)
                        _logout();
                }
            }

			/// <summary>
			/// Reads the volatile state last written by _EConnectionChanged.
			/// </summary>
			public ConnectionState State { get { return m_current_connection; } }

            public string LoggedInUserName
            {
                get
                {
                    // A positive count does not guarantee an attached session; during a reconnect
                    // the wrapper throws NotLoggedException.
                    if (!IsLoggedIn)
                        return string.Empty;

                    AccountDetails account_details = Session.AccountDetails;
                    return account_details.Username;
                }
            }

			public LoginParams Settings
			{
				get
				{
					return m_last_login_params;
				}
			}

			public event TConnectionStateChanged ConnectionStateChanged;
			public LoginParams Params { get { return m_last_login_params; } }

			private volatile ConnectionState m_current_connection = ConnectionState.Disconnected;
			/// <summary>
			/// Stores the new state first, then calls each handler in a snapshot of the invocation
			/// list. The old state is supplied by the caller, not read from m_current_connection. A
			/// handler that throws is traced, and the remaining handlers still run.
			/// </summary>
			private void _EConnectionChanged(ConnectionState _old_state, ConnectionState _new_state)
			{
				m_current_connection = _new_state;

				Trace.TraceInformation("Connection changed: from {0} to {1}", _old_state, _new_state);

				TConnectionStateChanged _event = ConnectionStateChanged;
				if (object.ReferenceEquals(_event, null))
					return;

				Delegate[] _delegates;

				lock (this)
					_delegates = _event.GetInvocationList();

				foreach (Delegate _delegate in _delegates)
				{
					TConnectionStateChanged _handler = (TConnectionStateChanged)_delegate;
					try
					{
						_handler(_old_state, _new_state);
					}
					catch (Exception error)
					{
						Trace.TraceError(error.ToString());
					}
				}
			}

			public IConnector Connection { get { return this; } }

			/// <summary>
			/// One Trading object serves both the command and data interfaces.
			/// </summary>
			public ITrading Trading { get { return m_trading; } }
			public ITradingData TradingData { get { return m_trading; } }
			public ISymbology Symbology { get { return this.m_symbology; } }
			public ISymbolFinder SymbolFinder { get { return this.Symbology; } }

            #region IDisposable Members
            public void Dispose()
            {
                // A second Dispose returns early. Steps run in order: logout, stop the processing
                // channel, dispose Trading and Symbology, then the three active objects; the first
                // exception skips the steps after it.
                lock(loginControlLocker) // for last thread in AcriveProgramm which accured but don't finish _login.
                {
                    if (disposed)
                        return;
                    disposed = true;

                    Trace.TraceInformation("Start server core disposing ...");

                    try
                    {
                        _logout();
                        m_process_chnl.Stop(false);
                        m_trading.Dispose();
                        m_symbology.Dispose();
                        m_api_calls.Dispose();
                        m_process_chnl.Dispose();
                        m_connections_calls.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                }
                Trace.TraceInformation("Finish server core disposing.");
            }
            #endregion


            #region Login/Logout
            /// <summary>
            /// A single wrapper for the object's lifetime; sessions are attached and detached
            /// inside it.
            /// </summary>
            private readonly SessionWrap m_session = new SessionWrap(null);
            /// <summary>
            /// Reads the attached state under the same lock used for swaps, and reports
            /// Connected→Disconnected only if a session was attached. It then drops the session and
            /// sets the count to 0.
            /// </summary>
            private void _logout()
            {
                bool is_logged_in;
                lock(this)
                    is_logged_in = m_session.is_logged_in;
                
                if(is_logged_in)
                    _EConnectionChanged(ConnectionState.Connected, ConnectionState.Disconnected );
                
                _logout_light();
                
                m_connection_cntr = 0;
            }
            /// <summary>
            /// DateTime.MaxValue marks that no heartbeat request has been sent.
            /// </summary>
            private DateTime m_last_heart_beat_request = DateTime.MaxValue; // request time

            private readonly object loginControlLocker = new object();
            /// <summary>
            /// Detaches under the lock so only one caller gets the session, and returns when none
            /// is attached. It then stops the timer, logs out and stops the session, tracing each
            /// failure separately so every step is attempted.
            /// </summary>
            private void _logout_light()
            {
                ISession _sess;
                lock(this)
                    _sess = m_session.detach();
                if(object.ReferenceEquals(null, _sess))
                        return;
                try
                {
                    if (!ReferenceEquals(null, m_heart_beat)) LMAX.Common.Utils.Dispose(m_heart_beat, CheckConnectionTimeOutSec * 1000);
                }
                catch (Exception) { }
                try
                {
                    _sess.Logout(delegate { }, Utils.FailureCallback("logout"));
                }
                catch(Exception error)
                {
                    Trace.TraceError(error.ToString());
                }
                try
                {
                    _sess.Stop();
                }
                catch (Exception error)
                {
                    Trace.TraceError(error.ToString());
                }
                // Runs an empty delegate through m_api_calls with DoSync before returning.
                m_api_calls.DoSync(delegate { });
            }
            #endregion


            private readonly IxteTo.ActiveObject.ActiveObject m_api_calls;
            
            // most of all, its used with actual object thread (see TradingTextFileDumper)
            public void Async(TVoidFunc _lamda)
            {
                // Work is dropped after Dispose; a queueing failure is traced instead of thrown.
                if (!disposed)
                    try { m_process_chnl.DoAsync(_lamda); }
                    catch (Exception error)
                    {
                        Trace.TraceError(error.ToString());
                    }
            }

            private readonly IxteTo.ActiveObject.ActiveObject m_process_chnl;
            private readonly IxteTo.ActiveObject.ActiveObject m_connections_calls;
            private readonly Symbology m_symbology;
            private readonly Trading m_trading;

            public ISession Session
            {
                // Returns the wrapper, never the raw session.
                get { ISession session; lock (this ) session = m_session; return session; }
            }

            private System.Threading.Timer m_heart_beat;
            private volatile bool m_last_heart_beat_response = false;

            /// <summary>
            /// Stores the params so AccureLogin works before Login, creates the three active
            /// objects, then builds Symbology and Trading over this instance.
            /// </summary>
            public ServerCoreImpl(LoginParams _params)
            {
               
                Trace.TraceInformation("Start server core creating ...");
                m_last_login_params = _params;
                m_api_calls = new ActiveObjectOnThread(true);
                m_process_chnl = new ActiveObjectOnThread(true);
                m_connections_calls = new ActiveObjectOnThread(true);
                m_symbology = new Symbology(this);
                m_trading = new Trading(this);
                Trace.TraceInformation("Finish server core creating.");
            }
            private volatile bool disposed = false;
        }

    }
}
