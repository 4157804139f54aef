/*
 * Wraps a ddfplus real-time client and its historical request classes behind a COM-visible API. It
 * also runs HTTP symbol-list lookups and reports all results through events. Connect must run
 * first, because CheckCreated creates the client, hashtables, timer, log file and exchange maps
 * that most other methods dereference. Subscribe and Unsubscribe only edit m_Symbols;
 * SendRTRequests then pushes the whole comma-joined list to the client in one step. Incoming
 * quotes are buffered in m_RTData under rt_lock and flushed to OnPriceChanged by a 160 ms timer,
 * at 400 entries, or when the oldest is over 5 seconds old. Symbol-list requests are tracked in
 * two hashtables under sl_lock, and the Disconnecting event tells their callbacks to stop reading.
 */
using System;
using System.Timers;
using System.Runtime.InteropServices;
using ddfplus;
using ddfplus.Historical.Client;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Threading;
using System.Collections;

namespace belrato
{
    /// <summary>
    /// COM registration: the events of this class are exposed to COM clients through the two source
    /// interfaces, and ClassInterfaceType.None means no class interface is generated, so clients
    /// reach it through IBC_APIInterface.
    /// </summary>
    [Guid("589A8DE6-F62B-4282-BBAA-F36FC8517F0D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IBC_APIEvents), typeof(IBC_APIHTEvents2))]
    [ComVisible(true)]
    public class BELRATOClass : IBC_APIInterface
    {
        /// <summary>
        /// Integer result codes returned to COM callers; most public methods return one of these
        /// two values.
        /// </summary>
        const int RES_OK = 1;
        const int RES_FAIL = 0;
        /// <summary>
        /// A symbol equal to this value makes RequestSymbolList skip the lookup by name and issue
        /// only the exchange request.
        /// </summary>
        const string SYMLIST_ALL = "*";

        /// <summary>
        /// Created in CheckCreated and dropped in Disconnect; its Symbols string is the live
        /// subscription list.
        /// </summary>
        private ddfplus.Client m_client;
        /// <summary>
        /// Maps each symbol (with any leading '@' removed) to itself; UpdateSymbols joins the
        /// values. _client_NewQuote can also add symbols during the first 40 seconds after a
        /// Connected status.
        /// </summary>
        private Hashtable m_Symbols;
        /// <summary>
        /// Copied into Request.Timeout of each historical request assembled after it is set.
        /// </summary>
        private UInt16 m_HistoryTimeout;
        /// <summary>
        /// UTC time of the last Connected status; _client_NewQuote measures its 40-second window
        /// from it.
        /// </summary>
        private DateTime m_ConnOKTime;
        /// <summary>
        /// Set by Subscribe, Unsubscribe and the disconnect statuses; SendRTRequests clears it and
        /// pushes the list only when it is set.
        /// </summary>
        private bool m_bNeedUpdate;
        /// <summary>
        /// TransID to Request for historical requests still running; entries are removed on
        /// completion, abort or CancelHistoryRequest.
        /// </summary>
        private Hashtable m_HistoryRequests;
        /// <summary>
        /// Pending quotes awaiting delivery; only the first m_CurRTIndex entries are valid, and the
        /// array grows in steps of 30.
        /// </summary>
        private BCRTData[] m_RTData;
        /// <summary>
        /// Scratch record filled from each quote before it is stored into m_RTData at m_CurRTIndex.
        /// </summary>
        private BCRTData m_CurRTData;
        private int m_CurRTIndex;
        private System.Timers.Timer m_RTTimer;
        /// <summary>
        /// Null when every one of the 30 open attempts in CheckCreated fails, in which case Log
        /// writes nothing.
        /// </summary>
        private StreamWriter m_LogFile;
        /// <summary>
        /// Pending lookups by name, keyed by the lookup string; the values are SymListRequestState
        /// objects shared with the async callbacks.
        /// </summary>
        private Hashtable m_SymListRequests;
        /// <summary>
        /// Pending lookups by exchange, keyed by the exchange name the caller passed.
        /// </summary>
        private Hashtable m_ExchListRequests;
        /// <summary>
        /// Caller exchange names to exchange codes, filled only for AddExchange entries whose flag
        /// is true.
        /// </summary>
        private Hashtable m_MCExchToBCExchMap;
        /// <summary>
        /// Exchange codes back to caller exchange names, filled for every AddExchange entry.
        /// </summary>
        private Hashtable m_BCExchToMCExchMap;

        //----------------------------------------------------------------
        // event declaration
        //----------------------------------------------------------------
        //
        // Occurs when a connection to the datafeed service was successfully established
        //
        public event OnConnectionReadyDelegate OnConnectionReady;

        //
        // This event occurs when a connection to datafeed service could not be established.
        //
        public event OnConnectionErrorDelegate OnConnectionError;

        //
        // This event occurs when the connection to datafeed service has been lost.
        //
        public event OnConnectionLostDelegate OnConnectionLost;

        //
        // This event occurs after a call to Disconnect() has completed to indicate that
        // all datafeed connections have been stopped
        //
        public event OnDisconnectedDelegate OnDisconnected;

        //
        // This event occurs when an error is encountered in either the real-time or historical data API.
        //
        public event OnErrorDelegate OnError;

        //
        // This event occurs when a new ticker is received from the datafeed service
        //
        public event OnPriceChangedDelegate OnPriceChanged;

        //
        // This event occurs during processing of a RequestTicks() call with the array of ticks received thus far
        //
        public event OnTicksReceivedDelegate OnTicksReceived;

        //
        // This event occurs during processing of a RequestMinutes() call with the array of minutes received thus far
        //
        public event OnMinutesReceivedDelegate OnMinutesReceived;

        //
        // This event occurs during processing of a RequestDays() call with the array of days received thus far
        //
        public event OnDaysReceivedDelegate OnDaysReceived;

        //
        // This event occurs when a RequestTicks(), RequestMinutes(),or RequestDays() call has been canceled
        //
        public event OnHistoryRequestCanceledDelegate OnHistoryRequestCanceled;

        //
        // This event occurs when a RequestTicks(), RequestMinutes(), or RequestDays() call has completed
        //
        public event OnHistoryRequestCompletedDelegate OnHistoryRequestCompleted;
        
        //
        // This event occures when a new symbol list has been received
        //
        public event OnSymbolListDelegate OnSymbolList;

		/// <summary>
		/// Set by StartDisconnect and Disconnect and reset by Connect; the symbol-list callbacks
		/// poll it with WaitOne(1) to decide whether to keep reading.
		/// </summary>
		public ManualResetEvent Disconnecting = new ManualResetEvent(false);
		/// <summary>
		/// Serializes the symbol-list callbacks, Disconnect and CallGC.
		/// </summary>
		private Object sl_lock = new Object();
		/// <summary>
		/// Guards m_RTData, m_CurRTIndex and m_CurRTData between the quote handler and the timer
		/// flush.
		/// </summary>
		private Object rt_lock = new Object();

        //
        // Constructor
        //
        public BELRATOClass()
        {
            // Most state stays null here; CheckCreated, reached through Connect, creates it, so
            // Subscribe and the request methods need Connect to have run first.
            m_client = null;
            // Default history timeout of 30, used until the caller sets another value.
            SetHistoryTimeout(30);
            m_bNeedUpdate = false;
            m_HistoryRequests = null;
            m_Symbols = null;
            m_RTData = null;
            m_RTTimer = null;
            m_CurRTIndex = 0;
        }

        /// <summary>
        /// Runs on every CheckCreated call; the Hashtable indexer overwrites existing keys, so
        /// repeated calls leave the same entries and raise no duplicate-key error.
        /// </summary>
        private void AddExchanges()
        {
            AddExchange("CME", "XCME", true);
            AddExchange("GLOBEX", "GBLX", true);
            AddExchange("CXMI", "CXMI", false);
            AddExchange("NYSE", "XNYS", true);
            AddExchange("NASDAQ", "XNAS", true);
            AddExchange("AMEX", "XASE", true);
            AddExchange("CFE", "XCBF", true);
            AddExchange("WCE", "XWCE", true);
            AddExchange("NYMEX", "XNYM", true);
        }

        /// <summary>
        /// With ConvReqName false only the reverse mapping is stored. For example, after ("CXMI",
        /// "CXMI", false), GetBCExchangeName("CXMI") returns "CXMI" unchanged, so the exchange
        /// request uses the "exchange=" filter.
        /// </summary>
        private void AddExchange(string MCExch, string BCExch, bool ConvReqName)
        {
            if (ConvReqName)
            {
                m_MCExchToBCExchMap[MCExch] = BCExch;
            }
            m_BCExchToMCExchMap[BCExch] = MCExch;
        }

        /// <summary>
        /// Flushes the buffered quotes in one OnPriceChanged call. When there is no handler or no
        /// quote, the index is still reset to 0, so the next quote overwrites slot 0.
        /// </summary>
        private void UpdateRT()
        {
            lock (rt_lock)
            {
                // Trims the buffer to the valid entries. For example, an array of length 60
                // holding 12 quotes becomes length 12, so the handler receives exactly those 12.
                Array.Resize(ref m_RTData, m_CurRTIndex);
                if ((m_RTData.Length > 0) && (null != OnPriceChanged))
                {
                    // Exceptions from the handler are swallowed so the buffer is still emptied and
                    // the index reset, both under the lock.
                    try
                    {
                        OnPriceChanged(m_RTData);
                    }
                    catch (Exception)
                    {
                    }
                    // After delivery the array is emptied, so _client_NewQuote grows it again from
                    // length 0 in steps of 30.
                    Array.Resize(ref m_RTData, 0);
                }
                m_CurRTIndex = 0;
            }
        }

        /// <summary>
        /// Re-entry flag for OnTimedEvent; being static, it is shared by every instance of the
        /// class.
        /// </summary>
        static bool bInTimer = false;

        // Specify what you want to happen when the Elapsed event is 
        // raised.
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on thread-pool threads, so a tick that arrives
            // while the previous flush is still running returns at once.
            if (bInTimer)
            {
                return;
            }
            bInTimer = true;
            UpdateRT();
            bInTimer = false;
        }

        /// <summary>
        /// The timer exists only after CheckCreated; before that, starting and stopping it does
        /// nothing.
        /// </summary>
        private void StartRTTimer()
        {
            if (null != m_RTTimer)
            {
                m_RTTimer.Enabled = true;
            }
        }

        private void StopRTTimer()
        {
            if (null != m_RTTimer)
            {
                m_RTTimer.Enabled = false;
            }
        }

        //
        // Initializes the API and connects it to the datafeed server
        //
        public int Connect(string strServer, UInt16 numPort, string strLogin, string strPassword)
        {
            // Returns RES_OK once settings are applied, without waiting for the connection. The
            // actual outcome arrives later through _client_StatusChangeEventHandler as
            // OnConnectionReady, OnConnectionError and the other connection events.
            int ret = RES_FAIL;

            // Also creates the log file, collections, timer and exchange maps on the first call.
            if (!CheckCreated())
            {
                return ret;
            }

            StartRTTimer();
            // Clears the flag left by a previous disconnect so new symbol-list callbacks keep
            // reading.
            Disconnecting.Reset();

            // These Connection settings are static on the library, not on m_client, and
            // AssembleRequest later copies the user name and password from them.
            ddfplus.Connection.Username = strLogin;
            ddfplus.Connection.Password = strPassword;
            // An empty server selects automatic mode, in which numPort is ignored.
            if (strServer.Length > 0)
            {
                ddfplus.Connection.Server = strServer;
                ddfplus.Connection.Port = numPort;
                ddfplus.Connection.Mode = ConnectionMode.Forced;
            }
            else
            {
                ddfplus.Connection.Mode = ConnectionMode.Automatic;
            }
            // Removing before adding keeps a single handler registered when Connect is called more
            // than once.
            ddfplus.Connection.StatusChange -= new ddfplus.Connection.StatusChangeEventHandler(_client_StatusChangeEventHandler);
            ddfplus.Connection.StatusChange += new ddfplus.Connection.StatusChangeEventHandler(_client_StatusChangeEventHandler);

            ret = RES_OK;

            return ret;
        }

        /// <summary>
        /// Null or empty makes AssembleRequest call Connection.RefreshUserInfo instead of setting a
        /// server and credentials on the request.
        /// </summary>
        private string m_sHistoryServer;

        //
        // Allows user to specify a server to be used for historical data
		// after this call completes.  Call with null string to reset to default.
        //
		public int SetHistoryServer(string strServer)
		{
            // Takes effect only for requests assembled after this call; requests already running
            // keep their server.
            m_sHistoryServer = strServer;
			return RES_OK;
		}

        //
        // Sets the amount of time the API waits for a response from
        // the server before the timeout event is fired.
        // Example: BELRATO1.SetHistoryTimeout(30);
        //
		public int SetHistoryTimeout(UInt16 Timeout)
		{
            // Not validated; every later request gets this value in its Timeout property.
            m_HistoryTimeout = Timeout;
			return RES_OK;
		}

		public void CallGC()
		{
			// Holding sl_lock makes the collection wait for any symbol-list callback in progress
			// and blocks new callbacks until finalizers have run.
			lock( sl_lock ) {
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Aborts every symbol-list request and drops both tables. Lookups by exchange get up to 5
		/// seconds to signal allDone before being aborted, and a log line marks any that did not.
		/// The next CheckCreated recreates the tables.
		/// </summary>
		private void ClearSymReqs()
		{
			if( null != m_SymListRequests ) {
				foreach( SymListRequestState state in m_SymListRequests.Values ) {
					try {
						state.request.Abort();
					}
					catch( Exception e ) {
						Log( e.Message );
					}
				}
				// Setting the tables to null makes ReadCallBack return at its first check for any
				// read still in flight.
				m_SymListRequests.Clear();
				m_SymListRequests = null;
			}
			if( null != m_ExchListRequests ) {
				foreach( SymListRequestState state in m_ExchListRequests.Values ) {
					try {
						if( !state.allDone.WaitOne( 5000 ) ) {
							Log( "!!!!!!!!ACTIVE_READ" );
						}
						state.request.Abort();
					}
					catch( Exception e ) {
						Log( e.Message );
					}
				}
				m_ExchListRequests.Clear();
				m_ExchListRequests = null;
			}
		}

		/// <summary>
		/// Signals the callbacks to stop, then polls each pending request's allDone for 1 ms.
		/// RES_FAIL means at least one request has not signalled yet; RES_OK means all have, or
		/// none exist. Nothing is removed or aborted here.
		/// </summary>
		public int StartDisconnect()
		{
			Log( "Disconnecting.." );
			Disconnecting.Set();

			if( null != m_SymListRequests ) {
				foreach( SymListRequestState state in m_SymListRequests.Values ) {
					if( !state.allDone.WaitOne( 1 ) ) {
						return RES_FAIL;
					}
				}
			}
			if( null != m_ExchListRequests ) {
				foreach( SymListRequestState state in m_ExchListRequests.Values ) {
					if( !state.allDone.WaitOne( 1 ) ) {
						return RES_FAIL;
					}
				}
			}

			return RES_OK;
		}

        //
        // Stops the API and closes all connections
        //
		public int Disconnect()
		{
			// Set before taking sl_lock, so a callback that runs next sees the stop flag.
			Disconnecting.Set();
            lock (sl_lock) {
                // Historical requests are only forgotten here, not cancelled. m_Symbols is
                // emptied, so the caller has to subscribe again after reconnecting.
                StopRTTimer();
                if (null != m_HistoryRequests)
                {
                    m_HistoryRequests.Clear();
                }
                if (null != m_Symbols)
                {
                    m_Symbols.Clear();
                }
                ClearSymReqs();
                if (null != m_client)
                {
                    // Clears the subscription on the client before dropping the reference, because
                    // SetSymbols does nothing once m_client is null.
                    SetSymbols("");
					m_client = null;
                }
            }

            return RES_OK;
		}

        /// <summary>
        /// Null guard so Disconnect and UpdateSymbols do not touch a dropped client.
        /// </summary>
        private void SetSymbols(string sSymbols)
        {
            if (m_client != null)
            {
                m_client.Symbols = sSymbols;
            }
        }

        /// <summary>
        /// Joins the symbols with commas, for example {"ESZ4", "CLM07"} to "ESZ4,CLM07", in
        /// Hashtable order, which is unspecified. It dereferences m_client and m_Symbols directly,
        /// so Connect must have run.
        /// </summary>
        private bool UpdateSymbols()
        {
            string symbolString = "";

            foreach (string symbol in m_Symbols.Values)
            {
                if (symbolString.Length > 0)
                {
                    symbolString += ",";
                }
                symbolString += symbol;
            }

            // Quote and error handlers are attached only on the change from an empty to a
            // non-empty list, and detached when the new list is empty. Replacing one non-empty
            // list with another leaves the handlers as they are.
            if ((0 == m_client.Symbols.Length) && (symbolString.Length > 0))
            {
                m_client.NewQuote += new ddfplus.Client.NewQuoteEventHandler(_client_NewQuote);
                m_client.Error += new ddfplus.Client.ErrorEventHandler(_client_ErrorEventHandler);
            }
            else if (symbolString.Length == 0)
            {
                m_client.Error -= new ddfplus.Client.ErrorEventHandler(_client_ErrorEventHandler);
                m_client.NewQuote -= new ddfplus.Client.NewQuoteEventHandler(_client_NewQuote);
            }

            SetSymbols(symbolString);
            
            return true;
        }

        private static string GetReqSymbol(string Symb, ref bool bContFut)
        {
            bContFut = false;
            string strSymb = Symb;
            if ((strSymb.Length > 0) && ('@' == strSymb[0]))
            {
                strSymb = strSymb.Substring(1);
                bContFut = true;
            }
            return strSymb;
        }

        //
        // Requests real-time data for the specified symbol to be added to the list of real-time data to be received from the datafeed service
        //
        public int Subscribe(string strContract)
        {
            // A symbol already present returns RES_FAIL. "@CLM07" and "CLM07" share one key
            // because the prefix is stripped.
            int ret = RES_FAIL;

            bool IsCont = false;
            string strSymb = GetReqSymbol(strContract, ref IsCont);

            if (!m_Symbols.Contains(strSymb))
            {
                m_Symbols[strSymb] = strSymb;
                // Nothing reaches the server until SendRTRequests runs.
                m_bNeedUpdate = true;
                ret = RES_OK;
            }

            return ret;
        }

        // Requests real-time data for the specified symbol to be removed from the list of real-time data to be received from the datafeed service
        //
        public int Unsubscribe(string strContract)
        {
            // Returns RES_FAIL when the symbol is not subscribed; the same '@' stripping applies
            // as in Subscribe.
            int ret = RES_FAIL;

            bool IsCont = false;
            string strSymb = GetReqSymbol(strContract, ref IsCont);

            if (m_Symbols.Contains(strSymb))
            {
                m_Symbols.Remove(strSymb);
                m_bNeedUpdate = true;
                ret = RES_OK;
            }

            return ret;
        }

        // Invokes a batch of asynchronous requests to the datafeed service
        //
        public int SendRTRequests()
        {
            // Many Subscribe or Unsubscribe calls therefore result in a single symbol-list update;
            // the method always returns RES_OK.
            if (m_bNeedUpdate)
            {
                m_bNeedUpdate = false;
                UpdateSymbols();
            }
            return RES_OK;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the HTTP response is ready, then starts the first
        /// chunked read into state.bufferRead, which must hold at least 1048576 bytes.
        /// </summary>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
			lock( sl_lock ) {
				try {
					// если делаем дисконнект, то уже не нужно продолжать в данный момент
					if( m_SymListRequests.Count == 0 && m_ExchListRequests.Count == 0 ) {
						return;
					}
					// While disconnecting, the request is marked done instead of being read, so
					// StartDisconnect and ClearSymReqs stop waiting for it.
					if( Disconnecting.WaitOne( 1 ) ) {
						( (SymListRequestState)asynchronousResult.AsyncState ).allDone.Set();
						return;
					}

					SymListRequestState state = (SymListRequestState)asynchronousResult.AsyncState;
					HttpWebRequest request = state.request;
					WebResponse webResponse = request.GetResponse();
					state.responseStream = webResponse.GetResponseStream();
					// A reset allDone marks a read in progress; StartDisconnect treats such a
					// request as not finished.
					state.allDone.Reset();
					state.responseStream.BeginRead(state.bufferRead, 0, 1048576, new AsyncCallback(ReadCallBack), state);
				}
				catch( WebException e ) {
					( (SymListRequestState)asynchronousResult.AsyncState ).allDone.Set();
					// Setting allDone above keeps waiters from blocking on a request that failed
					// before reading.
					Log( "RespCallback WebException raised! " + e.Message );
				}
				catch( Exception ) {
				}
			}
        }

        /// <summary>
        /// A missing attribute yields an empty string rather than null.
        /// </summary>
        private static string GetAttrAsStr(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
            {
                return node.Attributes[name].Value;
            }
            return "";
        }

        /// <summary>
        /// Takes only the first character, for example "Z" gives 'Z'; a missing or empty attribute
        /// gives def_val.
        /// </summary>
        private static char GetAttrAsChar(XmlNode node, string name, char def_val)
        {
            XmlAttribute attr = node.Attributes[name];
            if ((attr != null) && attr.Value.Length > 0)
            {
                return attr.Value[0];
            }
            return def_val;
        }
        
		/// <summary>
		/// Invariant culture makes "1.5" parse the same on every locale. A missing attribute gives
		/// 0, and malformed text throws FormatException, which ReadCallBack catches.
		/// </summary>
		private static double GetAttrAsDouble(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
            {
                return double.Parse(node.Attributes[name].Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// Same rules as GetAttrAsDouble: invariant culture, 0 when missing, and an exception on
        /// malformed text.
        /// </summary>
        private static int GetAttrAsInt(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
            {
                return int.Parse(node.Attributes[name].Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// A parsed date outside 2000-01-01 to 2078-01-01 becomes DateTime(0), so "1999-12-31"
        /// gives 0001-01-01. A missing attribute gives the current local time instead.
        /// </summary>
        private static System.DateTime GetAttrAsDate(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
            {
                System.DateTime date = System.DateTime.Parse(node.Attributes[name].Value, System.Globalization.CultureInfo.InvariantCulture);
                if ((date < new System.DateTime(2000, 1, 1)) || (date > new System.DateTime(2078, 1, 1)))
                {
                    date = new System.DateTime(0);
                }
                return date;
            }
            return System.DateTime.Now;
        }

        /// <summary>
        /// Tries the channel name first, then the MIC. For example, ("GBLX", "") gives "GLOBEX" and
        /// ("", "XNYS") gives "NYSE"; with no match the channel name is returned unchanged.
        /// </summary>
        private string GetMCExchangeName(string Exchange, string strExchangeMic)
        {
            string strExchangeName = Exchange;
            if (m_BCExchToMCExchMap.ContainsKey(Exchange))
            {
                strExchangeName = (string)m_BCExchToMCExchMap[Exchange];
            }
            else if (m_BCExchToMCExchMap.ContainsKey(strExchangeMic))
            {
                strExchangeName = (string)m_BCExchToMCExchMap[strExchangeMic];
            }
            return strExchangeName;
        }

        /// <summary>
        /// Forward lookup used to build exchange filters: "CME" gives "XCME", while "CXMI" and
        /// unknown names come back unchanged.
        /// </summary>
        private string GetBCExchangeName(string Exchange)
        {
            string strExchangeName = Exchange;
            if (m_MCExchToBCExchMap.ContainsKey(Exchange))
            {
                strExchangeName = (string)m_MCExchToBCExchMap[Exchange];
            }
            return strExchangeName;
        }

        /// <summary>
        /// Handles each chunk of a symbol-list response. Text is accumulated in state.requestData,
        /// and every complete run of instrument elements is parsed out as it arrives. The tail
        /// after the last "/&gt;" is kept for the next chunk. The next read is then started, or
        /// completion is signalled when a read returns 0.
        /// </summary>
        private void ReadCallBack(IAsyncResult asyncResult)
        {
			lock( sl_lock ) {
				if( null == m_SymListRequests && null == m_ExchListRequests ) {
					return;
				}
				if( m_SymListRequests.Count == 0 && m_ExchListRequests.Count == 0 ) {
					return;
				}
				Log( "ReadCallBack: " + Thread.CurrentThread.ManagedThreadId );
				try {
					SymListRequestState state = (SymListRequestState)asyncResult.AsyncState;
					Stream responseStream = state.responseStream;

					int read = 0;
					try {
						// A failed EndRead leaves read at 0, so it is handled like end of stream.
						read = responseStream.EndRead( asyncResult );
					}
					catch( Exception ) {
                    
					}

					Log( "ReadCallBack: " + Thread.CurrentThread.ManagedThreadId + " read= " + read );
					if( read > 0 ) {
						// For example, a chunk ending in '.../><instrument sym' yields a parsed
						// batch that ends at that '/>', and the partial '<instrument sym' stays in
						// requestData to be completed by the next chunk.
						state.requestData.Append( Encoding.ASCII.GetString( state.bufferRead, 0, read ) );

						string respStr = state.requestData.ToString();
						int firstBracket = respStr.IndexOf( "<instrument " );
						int secondBracket = respStr.LastIndexOf( "/>" );
						if( -1 != firstBracket && -1 != secondBracket ) {
							Log( "MSG= " + respStr );
							state.requestData = new StringBuilder( "" );
							state.requestData.Append( respStr.Substring( secondBracket + 2 ) );
							Log( "OST= " + state.requestData.ToString() );
							// The parsed span runs from the first "<instrument " through the last
							// "/>" plus one more character when one exists. For example, with "/>"
							// at index 50 in a 100-character string, it ends at index 52;
							// otherwise it runs to the end of the text.
							respStr = ( secondBracket + 3 < respStr.Length ) ? respStr.Substring( firstBracket, secondBracket - firstBracket + 3 ) : respStr.Substring( firstBracket );
							Log( "DATA= " + respStr );

							XmlDocument xmlDoc = new XmlDocument();
							try {
								// Wrapping in a root element turns the sibling fragments into one
								// XML document. If parsing still fails, xmlDoc stays empty and the
								// event below fires with an empty array.
								respStr = "<instruments>" + respStr + "</instruments>";
								xmlDoc.LoadXml( respStr );
							}
							catch( Exception e ) {
								Log( "SL LOAD XML EXC= " + e.Message );
							}
							XmlNodeList instrNodes = xmlDoc.GetElementsByTagName( "instrument" );
							BCContractData[] outData = new BCContractData[instrNodes.Count];
							int count = 0;
							foreach( XmlNode node in instrNodes ) {
								// Instruments without symbol_ddf are skipped and not counted.
								if( node.Attributes["symbol_ddf"] != null ) {
									string req = GetAttrAsStr(node, "guid") + 
										" base_code= " + GetAttrAsStr(node, "base_code") + 
										" symbol_ddf= " + node.Attributes["symbol_ddf"].Value + 
                                        " exchange= " + GetAttrAsStr(node, "exchange_channel") +
                                        " exchangemic= " + GetAttrAsStr(node, "exchange") +
                                        " mc_exch= " + GetMCExchangeName(GetAttrAsStr(node, "exchange_channel"), GetAttrAsStr(node, "exchange"));
									Log( req );

									BCContractData contrData = new BCContractData();
									// Any attribute that fails to parse stops filling this record,
									// but the record is still added with the fields set so far.
									try {
										contrData.m_Symbol = GetAttrAsStr(node, "symbol_ddf");
										contrData.m_Description = GetAttrAsStr(node, "symbol_description");
										contrData.m_ExchangeCode = GetMCExchangeName(GetAttrAsStr(node, "exchange_channel"), GetAttrAsStr(node, "exchange"));
										contrData.m_ExpMonth = GetAttrAsChar(node, "symbol_ddf_expire_month", (char)0);
										contrData.m_PointValue = GetAttrAsDouble(node, "point_value");
										contrData.m_TickIncr = GetAttrAsInt(node, "tick_increment");
										contrData.m_UnitCode = GetAttrAsInt(node, "unit_code");
										contrData.m_ExpDate = GetAttrAsDate(node, "symbol_expire");
									}
									catch( Exception ) {
									}

									// In an exchange listing, a symbol is skipped when a pending
									// lookup by name for that exact symbol has already delivered
									// at least one result, so it is not reported twice.
									if( ( 0 == state.symbol.Length ) && 
										( m_SymListRequests.ContainsKey( contrData.m_Symbol ) ) && 
										( ( (SymListRequestState)m_SymListRequests[contrData.m_Symbol] ).count > 0 ) ) {
										continue;
									}

									// state.count accumulates across chunks; while it is 0 the
									// event receives an empty array.
									state.count++;
									outData[count++] = contrData;
								}
							}

							Array.Resize( ref outData, count );
							if( null != OnSymbolList ) {
								OnSymbolList( 
									state.symbol, 
									state.exchange, 
									( state.count > 0 ) ? outData : new BCContractData[0] );
							}
						}
                
						// Continue reading data until responseStream is closed.
						if( null != OnSymbolList ) {
							// Reading continues only while an OnSymbolList handler is attached.
							// When disconnecting, allDone is set instead of starting another read.
							if( !Disconnecting.WaitOne( 1 ) ) {
								state.allDone.Reset();
								responseStream.BeginRead( state.bufferRead, 0, 1048576, new AsyncCallback( ReadCallBack ), state );
							}
							else {
								Log( "DISCONNECTED" );
								// Setting ReadTimeout to 1 shortens any later blocking read on
								// this stream.
								responseStream.ReadTimeout = 1;
								state.allDone.Set();
								Log( "DISCONNECTED FIN" );
							}
						}
					}
					else {
						// Completion is signalled only when more than one character of text is
						// left over. Exchange listings then get a final OnSymbolList call with an
						// empty array as an end marker.
						if( state.requestData.Length > 1 ) {
							state.completed = true;
							if( ( state.symbol.Length == 0 ) && ( null != OnSymbolList ) ) {
								OnSymbolList( state.symbol, state.exchange, new BCContractData[0] );
							}
							state.allDone.Set();
						}
						responseStream.Close();
						// Requests with a symbol are keyed by symbol; the others are keyed by
						// exchange, matching how they were added.
						if( state.symbol.Length > 0 ) m_SymListRequests.Remove( state.symbol );
						else m_ExchListRequests.Remove( state.exchange );
					}
				}
				catch( WebException e ) {
					Log( "ReadCallBack WebException raised! " + e.Message );
				}
				catch( Exception ) {
				}
				Log( "ReadCallBackEND: " + Thread.CurrentThread.ManagedThreadId );
			}
        }

        /// <summary>
        /// While a lookup for the same string is pending, a repeat call does nothing and still
        /// returns RES_OK. It needs m_SymListRequests, so Connect must have run.
        /// </summary>
        private int RequestSymbolListByName(string strSymbol, string strExchange)
        {
            int ret = RES_FAIL;
            try
            {
                if (!m_SymListRequests.ContainsKey(strSymbol))
                {
                    SymListRequestState state = new SymListRequestState();
                    // The state is stored before the request starts, so RespCallback finds a
                    // non-empty table when it runs.
                    m_SymListRequests[strSymbol] = state;
                    HttpWebRequest request =
                        (HttpWebRequest)WebRequest.Create("http://extras.ddfplus.com/instruments/?lookup=" + Uri.EscapeDataString(strSymbol));
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                    state.request = request;
                    state.symbol = strSymbol;
                    // The exchange is stored only so it can be passed back in OnSymbolList.
                    state.exchange = strExchange;
                    request.BeginGetResponse(new AsyncCallback(RespCallback), state);
                }
                ret = RES_OK;
            }
            catch (WebException e)
            {
                Log("RequestSymbolList WebException raised! " + e.Message);
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Filter choice: a name mapped to a different code starting with 'X' uses the MIC filter.
        /// For example, "NYSE" gives "exchangemic=XNYS", while "CXMI" or "PLAT" give
        /// "exchange=CXMI" or "exchange=PLAT".
        /// </summary>
        private int RequestSymbolListByExchange(string strExchange)
        {
            int ret = RES_FAIL;
            try
            {
                if (!m_ExchListRequests.ContainsKey(strExchange))
                {
                    SymListRequestState state = new SymListRequestState();
                    m_ExchListRequests[strExchange] = state;
                    string strBCExch = GetBCExchangeName(strExchange);
                    // The first character is read only when the mapped code differs from the
                    // input, so an unmapped name is never indexed here.
                    string ExchFilter = ((strBCExch != strExchange) && (strBCExch[0] == 'X')) ? "exchangemic=" : "exchange=";
                    ExchFilter = ExchFilter + strBCExch;
                    Log("RequestSymbolListByExchange: " + ExchFilter);
                    HttpWebRequest request =
                        (HttpWebRequest)WebRequest.Create("http://extras.ddfplus.com/instruments/?" + ExchFilter);
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                    state.request = request;
                    state.exchange = strExchange;
                    request.BeginGetResponse(new AsyncCallback(RespCallback), state);
                }
                ret = RES_OK;
            }
            catch (WebException e)
            {
                Log("RequestSymbolList WebException raised! " + e.Message);
            }
            catch (Exception)
            {
            }
            return ret;
        }

		//
		// Requests the specified symbol list from the datafeed service
		// Example: BELRATO1.RequestSymbolList("CLM07", "")    -> Will result in a list of symbols whose name contains "CLM07"
		//		    BELRATO1.RequestSymbolList("", "ECBOT")    -> Will result in a list of all the symbols trading on the CBOT exchange
		//		    BELRATO1.RequestSymbolList("", "*")        -> Will result in a list of all the symbols available on datafeed
		// NOTE:  This function sends an asynchronous request and the results will be delivered through the 
		//        OnSymbolList event.  The Exchange argument specifies which group of symbols to download.
		//        If the Symbol argument is not an empty string then the Exchange argument will determine the criteria
		//        that the symbol will be searched against and all symbols that match the search criteria will be retrieved.
		//        In addition no wildcards are supported in the Symbol argument (use the Exchange argument for wildcards)
		//        The Exchange argument may contain the following specific values to trigger downloading of the corrisponding
		//        symbol list:
		//			PLAT    - subscribed symbol list on the datafeed platform for this user
		//			EMAIL   - subscribed symbol list via email distribution for this user
		//			MANAGE  - list of symbols that can be subscribed to, used by management application
		//			DESKTOP - desktop related list of symbols
		//			ALL/*   - all known symbols to the datafeed service (over 110,000 symbols in this list)
        //
        public int RequestSymbolList(string strSymbol, string strExchange)
        {
            int ret = RES_FAIL;

			Log("RequestSymbolList Symbol= " + strSymbol + " Exchange= " + strExchange);

            // Only "*" skips the lookup by name; an empty symbol still issues one, alongside any
            // exchange request.
            if (SYMLIST_ALL != strSymbol)
            {
                RequestSymbolListByName(strSymbol, strExchange);
            }
            if (strExchange.Length > 0)
            {
                RequestSymbolListByExchange(strExchange);
            }
            // Always returns RES_OK; failures inside the two helpers are logged or ignored.
            ret = RES_OK;
            return ret;
        }

        /// <summary>
        /// Builds an unstarted request. A leading '@' selects the nearby minute request, or the
        /// "dailynearest" end-of-day variant, while tick requests ignore the prefix. The server,
        /// timeout, date range and download options are then filled in.
        /// </summary>
        private ddfplus.Historical.Client.Request AssembleRequest(long TransID, string Symb, EHistoryRequestType HTType, DateTime StartTime, DateTime FinishTime)
        {
            ddfplus.Historical.Client.Request pRequest = null;

            bool IsCont = false;
            string strSymb = GetReqSymbol(Symb, ref IsCont);

            if (EHistoryRequestType.HT_Minute == HTType)
            {
                if (IsCont)
                {
                    CBC_HistoryNearbyMinuteRequest pMinReq = new CBC_HistoryNearbyMinuteRequest();
                    pMinReq.SetTransID(TransID);
                    pRequest = pMinReq;
                }
                if (null == pRequest)
                {   // nearby data isn't available if this request isn't for contmonth
                    CBC_HistoryMinuteRequest pMinReq = new CBC_HistoryMinuteRequest();
                    pMinReq.SetTransID(TransID);
                    pRequest = pMinReq;
                }
                
            }
            else if (EHistoryRequestType.HT_Tick == HTType)
            {
                CBC_HistoryTickRequest pTickReq = new CBC_HistoryTickRequest();
                pTickReq.SetTransID(TransID);
                pRequest = pTickReq;
            }
            else
            {
                // Enum.Parse is case-insensitive here and picks the member by name, so
                // "dailynearest" and "daily" must exist in EODData.
                ddfplus.Historical.Client.EODData eodData = (ddfplus.Historical.Client.EODData)Enum.Parse(typeof(ddfplus.Historical.Client.EODData), IsCont ? "dailynearest" : "daily", true);
                CBC_HistoryEODRequest pDayReq = new CBC_HistoryEODRequest(eodData);
                pDayReq.SetTransID(TransID);
                pRequest = pDayReq;
            }

            string strHistServer = m_sHistoryServer;
            if (string.IsNullOrEmpty(strHistServer))
            {
                // With no server set by SetHistoryServer, the request keeps its default server,
                // and user information is refreshed on the static Connection.
                ddfplus.Connection.RefreshUserInfo();
            }
            else
            {
                // With a custom server, the credentials given to Connect are copied into the
                // request.
                pRequest.Username = ddfplus.Connection.Username;
                pRequest.Password = ddfplus.Connection.Password;
                pRequest.Server = strHistServer;
            }

            pRequest.Symbol = strSymb;
            // Minute bars are requested at an interval of 1; tick requests get an empty session
            // filter.
            if (pRequest is NearbyMinuteRequest)
            {
                ((NearbyMinuteRequest)pRequest).Interval = 1;
            }
            else if (pRequest is MinuteRequest)
            {
                ((MinuteRequest)pRequest).Interval = 1;
            }
            else if (pRequest is TickRequest)
            {
                ((TickRequest)pRequest).SessionFilter = "";
            }

            pRequest.Timeout = m_HistoryTimeout;
            pRequest.Start = StartTime;
            pRequest.End = FinishTime;
            // Binary download with gzip and deflate, ascending order and normalized timestamps.
            // MaxRecords 0 and ServerBufferSize 0 are passed through unchanged, and BatchSize
            // 10000 is counted in records.
            pRequest.DownloadFormat = ddfplus.Historical.Client.DownloadFormat.Binary;
            pRequest.ServerBufferSize = 0;
            pRequest.GZip = true;
            pRequest.Deflate = true;
            pRequest.MaxRecords = 0;
            pRequest.SortOrder = ddfplus.Historical.Client.SortOrder.Ascending;
            pRequest.Properties["normalizetimestamps"] = true;
            pRequest.BatchUnits = ddfplus.Historical.Client.BatchUnits.Records;
            pRequest.BatchSize = 10000;
          
            return pRequest;
        }

        /// <summary>
        /// Attaches the status handler and one record handler chosen by request type before calling
        /// BeginResponse, so events raised once the request starts already have a handler. It then
        /// records the request under TransID; reusing a TransID replaces the stored entry.
        /// </summary>
        private int StartHistoryRequest(long TransID, ddfplus.Historical.Client.Request request)
        {
            if (null != request)
            {
                request.StatusChange += new ddfplus.Historical.Client.Request.StatusChangeEventHandler(_history_client_OnStatusChange);

                // Nearby and latest-minute requests share the intraday handler, which forwards to
                // the minute handler, so their results arrive through OnMinutesReceived.
                if (request is EODRequest)
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewEODRecord);
                }
                else if (request is NearbyMinuteRequest)
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewIntradayRecord);
                }
                else if (request is MinuteRequest)
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewMinute);
                }
                else if (request is TickRequest)
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewTick);
                }
                else if (request is LatestMinutesRequest)
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewIntradayRecord);
                }
                request.BeginResponse();

                m_HistoryRequests[TransID] = request;
                return RES_OK;
            }
            return RES_FAIL;
        }
        
        //
        // Requests tick data for the specified symbol, denoted by TransID, using the specified start and finish time.
        // Example: BELRATO1.RequestTicks(20, "CLM07", StartTime, FinishTime);
        // NOTE:  This function sends an asynchronous request and the results will be delivered through the 
        //        OnTicksReceived event.  The TransID serves as the mechanism to allow multiple concurrent
        //        requests to be processed at the same time.
        //
        public int RequestTicks(long TransID, string strContract, DateTime StartTime, DateTime FinishTime)
        {
            // TransID comes back in every OnTicksReceived, completion and cancel event, so
            // concurrent requests can be told apart.
            ddfplus.Historical.Client.Request pRequest = AssembleRequest(TransID, strContract, EHistoryRequestType.HT_Tick, StartTime, FinishTime);
            return StartHistoryRequest(TransID, pRequest);
        }

        //
        // Requests minute data for the specified symbol, denoted by TransID, using the specified start and finish time.
        // Example: BELRATO1.RequestMinutes(21, "CLM07", StartTime, FinishTime);
        // NOTE:  This function sends an asynchronous request and the results will be delivered through the 
        //        OnMinutesReceived event.  The TransID serves as the mechanism to allow multiple concurrent
        //        requests to be processed at the same time.
        //
        public int RequestMinutes(long TransID, string strContract, DateTime StartTime, DateTime FinishTime)
        {
            // Uses the nearby minute request when strContract starts with '@'.
            ddfplus.Historical.Client.Request pRequest = AssembleRequest(TransID, strContract, EHistoryRequestType.HT_Minute, StartTime, FinishTime);
            return StartHistoryRequest(TransID, pRequest);
        }

        //
        // Requests end-of-day data for the specified symbol, denoted by TransID, using the specified start and finish time.
        // Example: BELRATO1.RequestDays(22, "CLM07", StartTime, FinishTime);
        // NOTE:  This function sends an asynchronous request and the results will be delivered through the 
        //        OnDaysReceived event.  The TransID serves as the mechanism to allow multiple concurrent
        //        requests to be processed at the same time.
        //
        public int RequestDays(long TransID, string strContract, DateTime StartTime, DateTime FinishTime)
        {
            // Uses the "dailynearest" end-of-day data when strContract starts with '@'.
            ddfplus.Historical.Client.Request pRequest = AssembleRequest(TransID, strContract, EHistoryRequestType.HT_Day, StartTime, FinishTime);
            return StartHistoryRequest(TransID, pRequest);
        }

        //
        // Cancels an outstanding asynchronous request for tick, minute, or end-of-day data.  
        // NOTE:  A OnHistoryRequestCanceled event will be fired upon this call completing.
        //
        public int CancelHistoryRequest(long TransID)
        {
            // An unknown TransID is ignored, and the result is RES_OK in both cases.
            int ret = RES_OK;

            if (m_HistoryRequests.Contains(TransID))
            {
                ddfplus.Historical.Client.Request request = (ddfplus.Historical.Client.Request)m_HistoryRequests[TransID];
                // The entry is removed here, so a later status event for this request finds no
                // entry to remove.
                request.Cancel();
                m_HistoryRequests.Remove(TransID);
                ret = RES_OK;
            }

            return ret;
        }
        //
        // Cleanup during destructor, before release.
        //
        public int OnDestroy()
        {
            int ret = RES_FAIL;
            // Runs a blocking full collection under sl_lock and always returns RES_OK.
            CallGC();
            ret = RES_OK;
            return ret;
        }

        /// <summary>
        /// Maps connection status changes to the public events. On Disconnected and Closed, the
        /// pending quotes are flushed and m_Symbols is emptied with m_bNeedUpdate set. The next
        /// SendRTRequests then sends only symbols subscribed again, or re-added by quotes in the
        /// first 40 seconds after reconnecting.
        /// </summary>
        void _client_StatusChangeEventHandler(object sender, ddfplus.Net.StatusChangeEventArgs e)
        {
            ddfplus.Net.Status newStatus = e.NewStatus;
            if ( newStatus == ddfplus.Net.Status.Connected )
            {
                // Starts the 40-second window in which _client_NewQuote adds quoted symbols to
                // m_Symbols.
                m_ConnOKTime = DateTime.UtcNow;
                if (null != OnConnectionReady)
                {
                    OnConnectionReady();
                }
            }
            else if (newStatus == ddfplus.Net.Status.Disconnected)
            {
                UpdateRT();
                m_bNeedUpdate = true;
                if (null != m_Symbols)
                {
                    m_Symbols.Clear();
                }
                if (null != OnDisconnected)
                {
                    OnDisconnected();
                }
            }
            else if ( newStatus == ddfplus.Net.Status.Aborted)
            {
                // An aborted connection flushes the pending quotes but keeps m_Symbols and the
                // need-update flag as they are.
                UpdateRT();
                if (null != OnConnectionError)
                {
                    OnConnectionError();
                }
            }
            else if ( newStatus == ddfplus.Net.Status.Closed )
            {
                UpdateRT();
                m_bNeedUpdate = true;
                if (null != m_Symbols)
                {
                    m_Symbols.Clear();
                }
                if ( null != OnConnectionLost )
                {
                    OnConnectionLost();
                }
            }
        }

        void _client_NewQuote(object sender, ddfplus.Client.NewQuoteEventArgs e)
        {
            lock (rt_lock)
            try
            {
                // Quotes are buffered only when a "combined" session exists and an OnPriceChanged
                // handler is attached. Any exception is swallowed so the client's event thread
                // keeps running.
                ddfplus.Quote q = e.Quote;
                ddfplus.Session s = ((q != null) ? q.Sessions["combined"] : null);
                DateTime Now = DateTime.UtcNow;

                if (q != null)
                {
                    // Within 40 seconds of Connected, every quoted symbol joins m_Symbols, so a
                    // later SendRTRequests keeps it in the list.
                    if (m_ConnOKTime.AddSeconds(40) > Now)
                    {
                        if (!m_Symbols.Contains(q.Symbol))
                        {
                            m_Symbols[q.Symbol] = q.Symbol;
                        }
                    }
                    else if (m_ConnOKTime > Now)
                    {
                        m_ConnOKTime = Now;
                    }

                    if ((null != s) && (null != OnPriceChanged))
                    {
                        // Copy the data to our private structure
                        m_CurRTData.m_Symbol = q.Symbol;
                        m_CurRTData.m_Element = q.Element;
                        m_CurRTData.m_Last = s.Last;
                        m_CurRTData.m_LastVol = s.LastSize;
                        m_CurRTData.m_Ask = q.Ask;
                        m_CurRTData.m_AskVol = q.AskSize;
                        m_CurRTData.m_Bid = q.Bid;
                        m_CurRTData.m_BidVol = q.BidSize;
                        m_CurRTData.m_Open = s.Open1;
                        m_CurRTData.m_High = s.High;
                        m_CurRTData.m_Low = s.Low;
                        m_CurRTData.m_Prev = s.Previous;
                        m_CurRTData.m_TotalVol = s.Volume;
                        m_CurRTData.m_LastTime = q.Timestamp;
                        m_CurRTData.m_ExchangeCode = q.Exchange;
                        m_CurRTData.m_LastTimeLocal = Now;
                        if (m_RTData.Length <= m_CurRTIndex)
                        {
                            // Grows by 30 slots, for example from length 30 at index 30 to length
                            // 60. If the index is still beyond that size, the array is grown to
                            // index + 1.
                            int NewSize = m_RTData.Length + 30;
                            if (NewSize <= m_CurRTIndex)
                            {
                                NewSize = m_CurRTIndex + 1;
                            }
                            Array.Resize(ref m_RTData, NewSize);
                        }
                        if (m_RTData.Length > m_CurRTIndex)
                        {
                            m_RTData.SetValue(m_CurRTData, m_CurRTIndex);
                            m_CurRTIndex++;
                        }
                    }
                }

                // Flushes once 400 quotes are buffered, or when the oldest buffered quote is more
                // than 5 seconds old. UpdateRT takes rt_lock again, which works because Monitor
                // locks are re-entrant on the same thread.
                if (m_CurRTIndex > 399)
                {
                    UpdateRT();
                }
                else if (m_CurRTIndex > 0)
                {
                    DateTime PrevLastTime = m_RTData[0].m_LastTimeLocal;
                    if (PrevLastTime.AddSeconds(5) < Now)
                    {
                        UpdateRT();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        void _client_ErrorEventHandler(object sender, ddfplus.Client.ErrorEventArgs e)
        {
            // Forwards the string form of the event arguments as the error text.
            string strMessage = e.ToString();
            if (null != OnError)
            {
                OnError(strMessage);
            }
        }

        void _client_NewBookQuote(object sender, ddfplus.Client.NewBookQuoteEventArgs e)
        {
        }

        void _client_NewTimestamp(object sender, ddfplus.Client.NewTimestampEventArgs e)
        {

        }
        
        /// <summary>
        /// Ignores a TransID that has already been removed, for example by CancelHistoryRequest or
        /// Disconnect.
        /// </summary>
        private void OnRemoveHistoryRequest(long TransID)
        {
            if (null != m_HistoryRequests)
            {
                m_HistoryRequests.Remove(TransID);
            }
        }

        private void SendHTCompleted(long TransID, string symbol)
        {
            if (null != OnHistoryRequestCompleted)
            {
                OnHistoryRequestCompleted(TransID, symbol);
            }
        }

        private void SendHTCanceled(long TransID, string symbol)
        {
            if (null != OnHistoryRequestCanceled)
            {
                OnHistoryRequestCanceled(TransID, symbol);
            }
        }

        private void _history_client_OnStatusChange(object sender, ddfplus.Historical.Client.StatusChangeEventArgs e)
        {
            // TransID and symbol are recovered from the request itself when it implements
            // IBC_HistoryRequest; otherwise they default to -1 and "".
            string strContract = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            long TransID = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetTransID() : -1;
            
            // Progress states before any data produce no event.
            if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.RedirectionRequested)
            {
                return;
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.LoginSuccessful)
            {
                return;
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.QuerySent)
            {
                return;
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.DownloadComplete)
            {
                // The entry is removed before the event is raised, so a handler that starts a new
                // request with the same TransID is not removed by this call.
                OnRemoveHistoryRequest(TransID);
                SendHTCompleted(TransID, strContract);
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.StreamClosedIdle)
            {
                // A stream closed while idle is reported as a normal completion, the same as
                // DownloadComplete.
                OnRemoveHistoryRequest(TransID);
                SendHTCompleted(TransID, strContract);
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.StreamAborted)
            {
                // An aborted stream is reported through OnHistoryRequestCanceled; any other state
                // produces no event.
                OnRemoveHistoryRequest(TransID);
                SendHTCanceled(TransID, strContract);
            }
        }

        /// <summary>
        /// Converts one batch of end-of-day records into parallel arrays, so index i of every array
        /// describes the same day. An empty batch raises no event.
        /// </summary>
        private void _history_client_OnNewEODRecord(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            string strContract = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            long TransID = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetTransID() : -1;
            
            int nTotal = e.Records.Count;
            if (nTotal < 1)
            {
                return;
            }

            DateTime[] timeArray = new DateTime[nTotal];
            float[] openArray = new float[nTotal];
            float[] highArray = new float[nTotal];
            float[] lowArray = new float[nTotal];
            float[] closeArray = new float[nTotal];
            int[] volArray = new int[nTotal];
            int[] openIntArray = new int[nTotal];
            int count = 0;

            foreach (ddfplus.Historical.Client.IRecord rec in e.Records)
            {
                // The count check keeps writes inside arrays sized from Records.Count, even if
                // enumeration yields more items than that.
                if (count < nTotal)
                {
                    ddfplus.Historical.Client.IEODRecord todayRec = (ddfplus.Historical.Client.IEODRecord)rec;
                    timeArray[count] = todayRec.Timestamp;
                    openArray[count] = todayRec.Open;
                    highArray[count] = todayRec.High;
                    lowArray[count] = todayRec.Low;
                    closeArray[count] = todayRec.Close;
                    volArray[count] = todayRec.Volume;
                    openIntArray[count] = todayRec.OpenInterest;

                    count++;
                }
            }
            if (null != this.OnDaysReceived)
            {
                this.OnDaysReceived(TransID, strContract, timeArray, openArray, highArray, lowArray, closeArray, volArray, openIntArray);
            }
        }

        /// <summary>
        /// Nearby and latest-minute records are treated as IMinute bars and delivered through
        /// OnMinutesReceived.
        /// </summary>
        private void _history_client_OnNewIntradayRecord(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            _history_client_OnNewMinute(sender, e);
        }

        /// <summary>
        /// Converts one batch of minute bars into parallel arrays for OnMinutesReceived. An empty
        /// batch raises no event.
        /// </summary>
        private void _history_client_OnNewMinute(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            string strContract = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            long TransID = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetTransID() : -1;

            int nTotal = e.Records.Count;
            if (nTotal < 1)
            {
                return;
            }

            DateTime[] dateArray = new DateTime[nTotal];
            float[] openArray = new float[nTotal];
            float[] highArray = new float[nTotal];
            float[] lowArray = new float[nTotal];
            float[] closeArray = new float[nTotal];
            int[] volArray = new int[nTotal];
            int count = 0;

            foreach (ddfplus.Historical.Client.IRecord rec in e.Records)
            {
                if (count < nTotal)
                {
                    ddfplus.Historical.Client.IMinute thisBarRec = (ddfplus.Historical.Client.IMinute)rec;

                    dateArray[count] = thisBarRec.Timestamp;
                    openArray[count] = thisBarRec.Open;
                    highArray[count] = thisBarRec.High;
                    lowArray[count] = thisBarRec.Low;
                    closeArray[count] = thisBarRec.Close;
                    volArray[count] = thisBarRec.Volume;

                    count++;
                }
            }
            if (null != this.OnMinutesReceived)
            {
                this.OnMinutesReceived(TransID, strContract, dateArray, openArray, highArray, lowArray, closeArray, volArray);
            }
        }

        /// <summary>
        /// Converts one batch of ticks into time, price and size arrays for OnTicksReceived. An
        /// empty batch raises no event.
        /// </summary>
        private void _history_client_OnNewTick(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            string strContract = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            long TransID = (sender is IBC_HistoryRequest) ? ((IBC_HistoryRequest)sender).GetTransID() : -1;

            int nTotal = e.Records.Count;
            if (nTotal < 1)
            {
                return;
            }

            DateTime[] timeArray = new DateTime[nTotal];
            float[] priceArray = new float[nTotal];
            int[] volArray = new int[nTotal];
            int count = 0;

            foreach (ddfplus.Historical.Client.IRecord rec in e.Records)
            {
                if (count < nTotal)
                {
                    ddfplus.Historical.Client.ITick thisBarRec = (ddfplus.Historical.Client.ITick)rec;

                    timeArray[count] = thisBarRec.Timestamp;
                    priceArray[count] = thisBarRec.Price;
                    volArray[count] = thisBarRec.Size;
                    count++;
                }
            }
            if (null != this.OnTicksReceived)
            {
                this.OnTicksReceived(TransID, strContract, timeArray, priceArray, volArray);
            }
        }
        
        /// <summary>
        /// Prefixes each line with the local time in the current culture's format, followed by "."
        /// and the milliseconds. Write failures are swallowed, and nothing is written when no log
        /// file is open.
        /// </summary>
        private void Log(string msg)
        {
            try
            {
                System.DateTime Now = DateTime.Now;
                if( m_LogFile != null ) {
					m_LogFile.WriteLine(Now + "." + Now.Millisecond + ": " + msg);
                }
            }
			catch( Exception ) {
			}
        }
        
        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// folder already exists.
        /// </summary>
        private static string EnsurePathExists(string s)
        {
            Directory.CreateDirectory(s);
            return s;
        }

        /// <summary>
        /// Reads a log folder value from a subkey of HKEY_CURRENT_USER\Software. A missing key or
        /// value leaves the folder null, and any exception is swallowed.
        /// </summary>
        private string GetLogFileName(string Name)
        {
            string LostFolder = null;
            RegistryKey root = null;
            try
            {
                using (root = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey bugslayer = root.OpenSubKey("IxteTo\\BugSlayer"))
                    LostFolder = (string)bugslayer.GetValue("BugSlayer\\Log Directory");
            }
            catch (Exception)
            {
            }
            string DefaultFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // A null or empty value falls back to the local application data folder.
            if (LostFolder == null)
            {
                LostFolder = DefaultFolder;
            }
            else if (LostFolder.Length == 0)
            {
                LostFolder = DefaultFolder;
            }
            // Appends the host executable's company, product and product version, then
            // Logs\BELRATO, so each host program gets its own folder.
            LostFolder = LostFolder.TrimEnd('\\') + "\\" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" +
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + "\\" +
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion + "\\Logs\\BELRATO";
            EnsurePathExists(LostFolder);
            // Returns the full path ending in "belrato.log"; CheckCreated appends an attempt
            // number to it.
            string FileName = LostFolder + "\\" + Name + ".log";
            return FileName;
        }

        private bool CheckCreated()
        {
			if( null == m_LogFile ) {
				// Tries belrato.log0 through belrato.log29 and keeps the first file that opens.
				// For example, if belrato.log0 is held open elsewhere, logging goes to
				// belrato.log1.
				for( int i = 0; i < 30; i++ ) {
					string LogName = GetLogFileName( "belrato" );
					try {
						m_LogFile = new StreamWriter( LogName + i );
						m_LogFile.AutoFlush = true;
					}
					catch( Exception ) {
						continue;
					}
					break;
				}
			}
            if (m_client == null)
            {
                m_client = new ddfplus.Client();
            }
            if (m_Symbols == null)
            {
                m_Symbols = new Hashtable();
            }
            if (m_HistoryRequests == null)
            {
                m_HistoryRequests = new Hashtable();
            }
            if (m_RTData == null)
            {
                m_RTData = new BCRTData[0];
            }
            if (null == m_RTTimer)
            {
                m_RTTimer = new System.Timers.Timer();
                m_RTTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                // 20 × 8 = 160 ms between flushes; the timer stays off until StartRTTimer enables
                // it.
                m_RTTimer.Interval = 20 * 8;
                m_CurRTData = new BCRTData();
            }

            if (null == m_SymListRequests)
            {
                m_SymListRequests = new Hashtable();
            }

            if (null == m_ExchListRequests)
            {
                m_ExchListRequests = new Hashtable();
            }

            if (null == m_MCExchToBCExchMap)
            {
                m_MCExchToBCExchMap = new Hashtable();
            }

            if (null == m_BCExchToMCExchMap)
            {
                m_BCExchToMCExchMap = new Hashtable();
            }

            // Runs on every call; overwriting keys leaves both maps unchanged after the first
            // call.
            AddExchanges();

            // m_client was created above if it was null, so this returns true.
            return (m_client != null);
        }
    }
}
