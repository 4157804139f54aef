/*
 * Bridges a COM host to the OEC API client. It connects, caches contracts, manages market-data
 * subscriptions, places and tracks orders, and turns API callbacks into the host's events. Price,
 * tick, bar and DOM callbacks become host structures. Real-time quotes are appended under rt_lock
 * to a buffer of parallel arrays. A 50 ms WinForms timer (OnTimedEvent) flushes that buffer and
 * also drives contract requests, deferred replays, queued position requests and delayed final
 * order statuses. Contract tables and the two order maps are static hashtables shared
 * process-wide. The host must call Initialize before Connect; login completion then publishes
 * accounts, requests contracts, relinks orders and schedules a replay.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;

using OEC.API;
using OEC.Data;

///<summary>
/// <para>Пространство имен PRILEDEX - реализующий COM-интерфейс взаимодействия с внешней торговой платформой TradingSolution.</para>
///</summary>
namespace PRILEDEX
{
    [ComVisible(true)]
    [Guid("cdd7e2e7-b92d-4095-825a-7d0c0951346f")]
    [ClassInterface(ClassInterfaceType.None)] 
    [ComSourceInterfacesAttribute(typeof(ITS_APIEvents))]
    /// <summary>
    /// <para>Класс PRILEDEXClass реализует COM-интерфейс ITS_APIInterface и наследует классы делегатов ITS_APIEvents.</para>
    /// </summary>
	public partial class PRILEDEXClass: ITS_APIInterface
	{
		/// <summary>
		/// Zero doubles as "no price chosen yet" in the OCO selection of PlaceOrderColl, and as the
		/// fallback ask/bid when no quote is cached for the contract.
		/// </summary>
		private const double INVALID_PRICE = 0;
		private const int INVALID_ORDER_ID = -1;
		private const int INVALID_INDEX_ID = -1;
		private const double NO_PRICE = -1;
		private const int INVALID_REQUEST_ID = -1;
		private const int RES_OK = 1;
		private const int RES_FAIL = 0;

		/// <summary>
		/// Counted in timer ticks, not seconds: CheckNeedReplay decrements ReplayTimeout once per
		/// tick, so a replay waits about 5 × 50 ms unless the host has already asked for the
		/// account list.
		/// </summary>
		private const int REPLAY_TIMEOUT = 5;

		/// <summary>
		/// Passing "*" to RequestContracts switches it from a text symbol lookup to enumerating the
		/// base contracts of one kind.
		/// </summary>
		private const string SYMLIST_ALL = "*";
		/// <summary>
		/// GetServerUUID chooses one of these two client UUIDs from the host process's product
		/// name, and CheckCreated assigns the result to the client.
		/// </summary>
		private const string UUID_SERVER_API = "6e3be9da-04d3-4b5a-8958-1769e7f1d8fb";
		private const string UUID_SERVER_API_NET = "ef22c066-3698-4759-a1ca-05809e582a34";
		
		/// <summary>
		/// Initial size and growth step of the real-time buffer. CreateRTArr allocates 1000 slots,
		/// ExpRTArr grows by 1000 each time, and UpdateRT shrinks the buffer back to 1000 once it
		/// has grown beyond 5000.
		/// </summary>
		private const long UPDATE_TICK_COUNT = 1000;

		public static string UUID_DEFINE_OECOrderType = "F18717C0-6A7D-4CE0-A028-FED769B5156E";
		
		/// <summary>
		/// Host-facing events declared by ITS_APIEvents; they are raised from the API callbacks and
		/// from the timer path below.
		/// </summary>
		public event OnConnectedDelegate OnConnected;
        public event OnConnectFailedDelegate OnConnectFailed;
		public event OnDisconnectedDelegate OnDisconnected;
		public event OnAccountListDelegate OnAccountList;

        public event OnPriceChangedDelegate OnPriceChanged;
		public event OnTicksReceivedDelegate OnTicksReceived;
        public event OnBarsReceivedDelegate OnBarsReceived;
        public event OnErrorDelegate OnError;
        public event OnContractDataDelegate OnContractData;
        public event OnOrderStateDelegate OnOrderState;
        public event OnOrderFilledDelegate OnOrderFilled;
        
        public event OnAvgPositionChangedDelegate OnAvgPositionChanged;
        public event OnDOMChangedDelegate OnDOMChanged;
        public event OnContractStatusDelegate OnContractStatus;
		
        // Разделяемые данные:
        private OECConnectParams ConnParams;

		/// <summary>
		/// <para>Объект OECClient для доступа к функциональности API.</para>
		/// </summary>
		private OECClient oecClient1;
        /// <summary>
        /// Contract caches per kind, keyed by the contract's ToString() text with the API Contract
        /// as value. OnRecvContract fills them; GetContractByString and IsContractReady read them.
        /// Being static, they are shared by every instance in the process.
        /// </summary>
        private static System.Collections.Hashtable oecFutureContractList = null;
        private static System.Collections.Hashtable oecOptionContractList = null;
        private static System.Collections.Hashtable oecForexContractList = null;
        private static System.Collections.Hashtable oecEquityContractList = null;
        private static System.Collections.Hashtable oecIndexContractList = null;
        /// <summary>
        /// Symbols already sent to lookup by IsContractReady, so each unknown symbol is looked up
        /// once per connection; the set is cleared on disconnect.
        /// </summary>
        private static System.Collections.Hashtable oecLookupContractList = null;
        /// <summary>
        /// Symbols for which an undefined-kind lookup came back empty; GetContractByString stops
        /// issuing new lookups for them.
        /// </summary>
        private static System.Collections.Hashtable NullContractList = null;

        /// <summary>
        /// Maps an API Order object to its CIntOrderInfo (host order ID plus completion
        /// bookkeeping). IntOrderList holds the reverse mapping, and the code adds, replaces and
        /// removes entries in the two tables in pairs.
        /// </summary>
        private static System.Collections.Hashtable IntOrderIDList = null;
        /// <summary>
        /// Host order ID to API Order, used by PlaceOrder and CancelOrder to find the live order
        /// for a host ID.
        /// </summary>
        private static System.Collections.Hashtable IntOrderList = null;
        /// <summary>
        /// Account name to the last currency name seen for it, used when a balance or replay event
        /// carries no currency.
        /// </summary>
        private static System.Collections.Hashtable AccountCurrencyList = null;

        /// <summary>
        /// Last status quote per contract string. ConvertOrderParams and PlaceOrderColl compare
        /// order prices with its ask/bid, and SendCurrentPrices re-sends it.
        /// </summary>
        private System.Collections.Hashtable CurPrices;
        /// <summary>
        /// Last quote snapshot per contract taken in the DOM callback; comparing total volume with
        /// it decides whether a DOM update also carries a last-trade size.
        /// </summary>
        private System.Collections.Hashtable CurDOMPrices;
        /// <summary>
        /// Contracts whose live tick subscription has delivered data. While a contract is listed
        /// here, price-changed callbacks skip the extra TickFromStatus record.
        /// </summary>
        private System.Collections.Hashtable SubscrRTContr;
        /// <summary>
        /// API subscription ID to the host's history request ID; history callbacks with IDs not in
        /// this table are ignored.
        /// </summary>
        private static System.Collections.Hashtable HistReqIDs;

		private bool bOptListRequested = false; // Признак того, что список Option-контрактов был запрошен.
		/// <summary>
		/// True when this process's client is not remote-hosted, i.e. it made the connection
		/// itself. Only then does Disconnect call the client's Disconnect.
		/// </summary>
		private bool bFirstClient = false;
        /// <summary>
        /// Set at the end of login processing and cleared on disconnect; it gates replays and the
        /// on-demand lookups in IsContractReady.
        /// </summary>
        private bool bLoginCompleted = false;
        /// <summary>
        /// Contracts queued by RequestPositionInfo, keyed by contract string; UpdateMP answers them
        /// on the next timer tick and empties the table.
        /// </summary>
        private System.Collections.Hashtable MPReqs = null;

        /// <summary>
        /// Until this is true, each timer tick only retries RequestContrInfo and does no flushing,
        /// replay or order processing.
        /// </summary>
        private bool ContrInfoRequested = false;
        /// <summary>
        /// This flag and the next one are set by StartReplay and consumed by CheckNeedReplay.
        /// </summary>
        private bool bNeedReplayPnL = false;
        private bool bNeedReplayOrders = false;
		/// <summary>
		/// Once the host has asked for accounts, CheckNeedReplay skips its countdown.
		/// </summary>
		private bool bAccountListRequested = false;
		/// <summary>
		/// Remaining timer ticks before a pending replay may run.
		/// </summary>
		private long ReplayTimeout = 0;

		/// <summary>
		/// True from the start of the client's Connect call until login succeeds, fails or the
		/// connection drops. While set, Connect returns RES_OK without rehooking and
		/// IsConnectionClosed reports not closed.
		/// </summary>
		private bool bConnecting = false;

        /// <summary>
        /// Returns the .NET UUID when the host executable's product name contains ".NET" and the
        /// login does not start with a fixed prefix; otherwise it returns the default UUID. A null
        /// product name counts as empty. ConnParams must already be set by Initialize.
        /// </summary>
        string GetServerUUID()
		{
            if ((Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName ?? "").Contains(".NET") && 
                !ConnParams.m_Login.StartsWith("MultiCharts"))
            {
                Log(".NET Ver");
                return UUID_SERVER_API_NET;
            }
			return UUID_SERVER_API;
		}

        // Массив с буфером для данных о получаемых котировках
        private OECRTDataArr m_RTData;
        /// <summary>
        /// Number of records written into m_RTData since the last flush; it is also the slot where
        /// UpdateRT writes the empty-ID terminator.
        /// </summary>
        private int m_CurRTIndex = 0;
        /// <summary>
        /// WinForms timer: its Tick runs OnTimedEvent through the message loop of the thread that
        /// created it, and it is enabled only between Connect and Disconnect.
        /// </summary>
        private System.Windows.Forms.Timer m_RTTimer = null;

        /// <summary>
        /// Replaces the buffer with Count empty slots in every parallel array, discarding the
        /// previous contents. It returns false if allocation throws, and the old buffer reference
        /// is already overwritten by then. CheckCreated, UpdateRT and ExpRTArr all use it.
        /// </summary>
        bool CreateRTArr(long Count)
        {
            try
            {
                m_RTData = new OECRTDataArr();
                m_RTData.m_ContractID = new string[Count];
                m_RTData.m_Ask = new double[Count];
                m_RTData.m_Bid = new double[Count];
                m_RTData.m_Last = new double[Count];
                m_RTData.m_AskVol = new int[Count];
                m_RTData.m_BidVol = new int[Count];
                m_RTData.m_LastVol = new int[Count];
                m_RTData.m_Change = new double[Count];
                m_RTData.m_ChangePercent = new double[Count];
                m_RTData.m_Open = new double[Count];
                m_RTData.m_High = new double[Count];
                m_RTData.m_Low = new double[Count];
                m_RTData.m_Prev = new double[Count];
                m_RTData.m_RTTick = new bool[Count];
                m_RTData.m_TotalVol = new int[Count];
                m_RTData.m_LastTime = new DateTime[Count];
                m_RTData.m_LastTimeLocal = new DateTime[Count];
                m_RTData.m_OpenInt = new int[Count];
                m_RTData.m_Interval = new int[Count];
                m_RTData.m_SubscrType = new int[Count];
                m_RTData.m_UpVol = new int[Count];
                m_RTData.m_DownVol = new int[Count];
                m_RTData.m_UpTicks = new int[Count];
                m_RTData.m_DownTicks = new int[Count];
                return true;
            }
            catch (Exception)
            { 
            }
            return false;
        }

		/// <summary>
		/// Serialises AddRTTick and UpdateRT so a flush never sees a half-written record or a
		/// buffer that is being replaced.
		/// </summary>
		private object rt_lock = new object();

        /// <summary>
        /// Lazy, repeatable setup before connecting: it opens the proxy log, creates any missing
        /// tables, allocates a fresh real-time buffer, creates the timer and the API client, and
        /// configures API logging. The result is only whether a client object exists.
        /// </summary>
        bool CheckCreated()
        {
			if (m_LogFile == null)
			{
				// Tries up to six file names with suffixes 0 to 5. If "...\oecserverproxy.log0"
				// cannot be opened (for example, another writer holds it), it moves on to
				// "...log1". If all six fail, m_LogFile stays null and Log silently drops
				// messages.
				for (int cnt = 0; cnt < 6; cnt++)
				{
					string sLogFileName = GetLogFileName("oecserverproxy");
					try
					{
						m_LogFile = new System.IO.StreamWriter(sLogFileName + cnt);
						m_LogFile.AutoFlush = true;
					}
					catch (Exception)
					{
						continue;
					}
					break;
				}
			}

            if (oecFutureContractList == null)
            {
                oecFutureContractList = new System.Collections.Hashtable();
            }
            if (oecOptionContractList == null)
            {
                oecOptionContractList = new System.Collections.Hashtable();
            }
            if (oecForexContractList == null)
            {
                oecForexContractList = new System.Collections.Hashtable();
            }
            if (oecEquityContractList == null)
            {
                oecEquityContractList = new System.Collections.Hashtable();
            }
            if (oecIndexContractList == null)
            {
                oecIndexContractList = new System.Collections.Hashtable();
            }
            if (oecLookupContractList == null)
            {
                oecLookupContractList = new System.Collections.Hashtable();
            }
            if (IntOrderIDList == null)
            {
                IntOrderIDList = new System.Collections.Hashtable();
            }
            if (IntOrderList == null)
            {
                IntOrderList = new System.Collections.Hashtable();
            }
            if (NullContractList == null)
            {
                NullContractList = new System.Collections.Hashtable();
            }
            if (MPReqs == null)
            {
                MPReqs = new System.Collections.Hashtable();
            }
            if (CurPrices == null)
            {
                CurPrices = new System.Collections.Hashtable();
            }
            if (CurDOMPrices == null)
            {
                CurDOMPrices = new System.Collections.Hashtable();
            }
            if (SubscrRTContr == null)
            {
                SubscrRTContr = new System.Collections.Hashtable();
            }
            if (HistReqIDs == null)
            {
                HistReqIDs = new System.Collections.Hashtable();
            }
            if (m_RTSubscriptions == null)
            {
                m_RTSubscriptions = new System.Collections.Hashtable();
            }
            if (m_WaitSubscriptions == null)
            {
                m_WaitSubscriptions = new System.Collections.Hashtable();
            }
            if (AccountCurrencyList == null)
            {
                AccountCurrencyList = new System.Collections.Hashtable();
            }
            // Runs on every call, so each Connect starts with a new 1000-slot buffer.
            CreateRTArr(UPDATE_TICK_COUNT);
            if (m_RTTimer == null)
            {
                m_RTTimer = new System.Windows.Forms.Timer();
                // 50 ms between ticks; the Tick handler itself is attached in Connect, not here.
                m_RTTimer.Interval = 50;
            }
            try
            {
                if (oecClient1 == null)
                {
                    oecClient1 = OEC.API.OECClient.CreateInstance(false);
                    string uuid = GetServerUUID();
                    if (uuid.Length > 0) 
                    { 
                        oecClient1.UUID = GetServerUUID(); 
                    }
                }
                if (oecClient1 != null)
                {
                    // RemoteHostingEnabled means the connection is hosted in another process, so
                    // this instance is not the first client and must not disconnect it.
                    bFirstClient = !oecClient1.RemoteHostingEnabled;
                    // Logging                
                    OEC.API.OECClient client = OEC.API.OECClient.Global;
                    OEC.API.LoggingConfiguration config = new OEC.API.LoggingConfiguration();
                    config.Level = OEC.API.LogLevel.ToFile;
                    config.DataFeedLoggingInterval = TimeSpan.FromSeconds(1);
                    config.DataFeedLogIndexNumber = 2000;
                    client.SetLoggingConfig(config);
					OEC.Log.Start(GetLogFileName("oecserverproxy"));
                }
            }
            catch (System.Exception)
            {
            }
            // Exceptions from client creation or logging setup are swallowed; failure shows up
            // only as a null client.
            return (oecClient1 != null);
        }


        /// <summary>
        /// Flushes buffered quotes to the host. It writes an empty contract ID after the last
        /// record as a terminator and raises OnPriceChanged with the whole arrays. For example,
        /// three buffered ticks fill slots 0 to 2 and slot 3 gets "". The index is then reset, and
        /// slots beyond the terminator keep stale data that the terminator hides.
        /// </summary>
        void UpdateRT()
        {
			lock (rt_lock)
			{
				if (m_CurRTIndex > 0)
                {               
                    m_RTData.m_ContractID[m_CurRTIndex] = "";
                    OnPriceChanged(m_RTData);
                    m_CurRTIndex = 0;
                    
                    // After a burst has grown the buffer past 5000 slots, it is reallocated at
                    // 1000. This happens only after the flush, so no buffered record is lost.
                    if (GetRTArrLength() > 5000)
                    { 
                        CreateRTArr(UPDATE_TICK_COUNT); 
                    }
                }
			}
        }

        /// <summary>
        /// Newest order-state timestamp already processed; UpdateOrderStates only looks at states
        /// stamped at or after it.
        /// </summary>
        static System.DateTime m_LastOrderStateTime = new DateTime(0);
        /// <summary>
        /// UTC time of the last periodic order-state rescan. It stays zero until login sets it.
        /// </summary>
        static System.DateTime m_LastUpdateOrderStates = new DateTime(0);

        /// <summary>
        /// Reruns UpdateOrderStates at most once every 30 seconds after login has set the start
        /// time. Because login stores a time 60 s ahead, a login at T allows the first rescan here
        /// only after T+90 s.
        /// </summary>
        void CheckUpdateOrderStates()
        {
            if (m_LastUpdateOrderStates.Ticks > 0)
            {             
                DateTime dt = DateTime.UtcNow;
                if (m_LastUpdateOrderStates.AddSeconds(30) < dt)
                {
                    UpdateOrderStates();
                    m_LastUpdateOrderStates = dt;
                }
            }
        }
		/// <summary>
		/// Static re-entrancy guard shared by all instances: a tick that arrives while another is
		/// still running returns at once.
		/// </summary>
		static bool bInTimer = false;
		/// <summary>
		/// Before contract info has been requested, a tick only tries that request. Afterwards each
		/// tick runs, in order: deferred replay, queued position answers, quote flush, and delayed
		/// final order statuses. Exceptions are swallowed and the guard is cleared after the catch,
		/// so one failing step does not stop later ticks.
		/// </summary>
		void OnTimedEvent(object source, EventArgs e)
		{
            if (bInTimer) return;
			bInTimer = true;
            try
            {
                if (!ContrInfoRequested)
                {
                    RequestContrInfo();
                }               
                else
                {
                    CheckNeedReplay();
                    UpdateMP();
                    UpdateRT();
                    SendCompleteStatus();
                }
            }
            catch (Exception)
            {
            }            
            bInTimer = false;
		}
        #region COM SERVER
        /// <summary>
        /// COM activation needs this public parameterless constructor; all real setup is deferred
        /// to CheckCreated.
        /// </summary>
        public PRILEDEXClass()
        { 
        }

        /// <summary>
        /// Only stores the connection parameters. It must be called before Connect, because
        /// GetServerUUID and the client's Connect call read them.
        /// </summary>
        public int Initialize(OECConnectParams ConnectParams)
        {
            int ret = RES_FAIL;
            ConnParams = ConnectParams;    
            ret = RES_OK;
            return ret;
        }

        /// <summary>
        /// Drops the client reference and forces a full collection without calling Disconnect or
        /// unhooking handlers. A later Connect then creates a new client through CheckCreated.
        /// </summary>
        public int UnInitialize()
        {
            int ret = RES_FAIL;
            oecClient1 = null;        
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            ret = RES_OK;
            return ret;
        }

		/// <summary>
		/// Sends the host two parallel arrays, both filled with account names, and then an account
		/// and position snapshot for each account through the position-changed path with no
		/// position. When there is no client or there are no accounts, it returns RES_FAIL and
		/// raises nothing.
		/// </summary>
		int UpdateAccountList(bool bOnLoginComplete)
		{
			int ret = RES_FAIL;
			if (oecClient1 != null && oecClient1.Accounts.Count > 0)
			{
				string[] AccCodeList = new string[oecClient1.Accounts.Count];
				string[] AccNameList = new string[oecClient1.Accounts.Count];
				int ind = 0;
				foreach ( Account acc in oecClient1.Accounts )
				{
					AccCodeList[ind] = acc.Name;
					AccNameList[ind] = acc.Name;
					ind++;
				}                       
				OnAccountList(AccNameList, AccCodeList);    
				foreach ( Account acc in oecClient1.Accounts )
				{                   
					oecClient1_OnAvgPositionChanged(acc, null);
				}
				ret = RES_OK;
			}          
			return ret;
		}

		/// <summary>
		/// The flag is set even when the list could not be sent, and it lets CheckNeedReplay skip
		/// its countdown.
		/// </summary>
		public int RequestAccountList()
		{
			int ret = UpdateAccountList(false);
			bAccountListRequested = true;
			return ret;
		}

        /// <summary>
        /// Resolves the account by name through the client's Accounts indexer and stores it in the
        /// draft; a null result gives RES_FAIL.
        /// </summary>
        private int GetAccountByName(String AName, ref OrderDraft draft)
        {
            int ret = RES_FAIL;
			draft.Account = oecClient1.Accounts[AName];
			if (draft.Account != null)
			{
				ret = RES_OK;
			}
            return ret;
        }

		/// <summary>
		/// DirectoryInfo.Create creates every missing directory in the path and does nothing if it
		/// already exists.
		/// </summary>
		private static string EnsurePathExists(string s)
		{

			DirectoryInfo fi = new DirectoryInfo(s);
			fi.Create();
			return s;
		}
		System.IO.StreamWriter m_LogFile = null;

		/// <summary>
		/// Builds root\Company\Product\Version\Logs\OECServerProxy\Name.log from the host
		/// executable's version info and creates the directory. The root is a registry value under
		/// the current user's Software key, or LocalApplicationData when the value is absent, empty
		/// or unreadable. A root of "C:\L\" loses its trailing backslash first.
		/// </summary>
		private string GetLogFileName(string Name)
		{
			string strLogRoot = null;
			try
			{
				using (RegistryKey SoftwareKey = Registry.CurrentUser.OpenSubKey("Software", true))
				using (RegistryKey IxteTo = SoftwareKey.OpenSubKey(@"IxteTo\BugSlayer"))
					strLogRoot = (string)(IxteTo.GetValue(@"BugSlayer\Log Directory"));
			}
			catch (Exception)
			{
			}
			String Default = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);            
			if (strLogRoot == null)
				strLogRoot = Default;
			else if (strLogRoot.Length == 0)
				strLogRoot = Default;
			// Removing the trailing backslash
			strLogRoot = strLogRoot.TrimEnd('\\');
			String logFileDirectory =
				strLogRoot + @"\" +
				Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + @"\" +
				Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + @"\" +
				Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion + @"\Logs\OECServerProxy";
			// Ensure path exists
			EnsurePathExists(logFileDirectory);
			string res = logFileDirectory + "\\" + Name + ".log";
			return res;
		}

        /// <summary>
        /// Creates the client if needed, then hooks the timer and every API handler before
        /// connecting so early callbacks are not missed. A remote-hosted client is already logged
        /// in, so login processing runs at once. Otherwise a connection is opened only if none
        /// exists, and the login result arrives later via OnLoginComplete or OnLoginFailed.
        /// </summary>
        public int Connect()
        {
            int ret = RES_FAIL;
			if (!CheckCreated()) return RES_FAIL;
			// A repeated Connect while a login is pending returns success without adding a second
			// set of handlers.
			if (bConnecting)
			{
				return RES_OK;
			}
			if (m_RTTimer != null)
			{
				m_RTTimer.Tick += new EventHandler(this.OnTimedEvent);
                m_RTTimer.Enabled = true;
			}
            oecClient1.OnLoginComplete += new OEC.API.OnLoginCompleteEvent(oecClient1_OnLoginComplete);
            oecClient1.OnDisconnected += new OEC.API.OnDisconnectedEvent(oecClient1_OnDisconnected);
            oecClient1.OnLoginFailed += new OEC.API.OnLoginFailedEvent(oecClient1_OnLoginFailed);
            oecClient1.OnPriceChanged += new OEC.API.OnPriceChangedEvent(oecClient1_OnPriceChanged);
            oecClient1.OnTicksReceived += new OEC.API.OnTicksReceivedEvent(oecClient1_OnTicksReceived);
            oecClient1.OnBarsReceived += new OEC.API.OnBarsReceivedEvent(oecClient1_OnBarsReceived);
            oecClient1.OnHistoryReceived += new OEC.API.OnHistoryReceivedEvent(oecClient1_OnHistoryReceived);
            oecClient1.OnError += new OEC.API.OnErrorEvent(oecClient1_OnError);
            oecClient1.OnContractsChanged += new OEC.API.OnContractsChangedEvent(oecClient1_OnContractsChanged);
            oecClient1.OnSymbolLookupReceived += new OEC.API.OnSymbolLookupEvent(oecClient1_OnSymbolLookupEvent);
            oecClient1.OnOrderFilled += new OEC.API.OnOrderFilledEvent(oecClient1_OnOrderFilled);
            oecClient1.OnOrderStateChanged += new OEC.API.OnOrderStateChangedEvent(oecClient1_OnOrderStateChanged);        
            oecClient1.OnCommandUpdated += new OEC.API.OnCommandUpdatedEvent(oecClient1_OnCommandUpdated);
            oecClient1.OnAvgPositionChanged += new OEC.API.OnPositionChangedEvent(oecClient1_OnAvgPositionChanged);
            oecClient1.OnBalanceChanged += new OEC.API.OnBalanceChangedEvent(oecClient1_OnBalanceChanged);
            oecClient1.OnDOMChanged += new OEC.API.OnDOMChangedEvent(oecClient1_OnDOMChanged);
            oecClient1.OnUserMessage += new OEC.API.OnUserMessageEvent(oecClient1_OnUserMessage);
            oecClient1.OnUserStatusChanged += new OEC.API.OnUserStatusChangedEvent(oecClient1_OnUserStatusChanged);

            try
            {
                // In another process the connection already exists, so login handling runs
                // synchronously here.
                if (oecClient1.RemoteHostingEnabled)
                {                    
                    oecClient1_OnLoginComplete();
                }
                else if (RES_FAIL == IsConnected())
                {
					bConnecting = true;
					Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> CONNECT START");

                    // The login outcome is delivered through the hooked login events; bConnecting
                    // stays true until one of them runs.
                    oecClient1.Connect(ConnParams.m_Server,
                        ConnParams.m_numPort, 
                        ConnParams.m_Login,
                        ConnParams.m_Password,
                        false);

					Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> CONNECT FINISH");				
                }
                ret = RES_OK;
            }
            catch (System.Exception e)
            {
                if (OnError != null)
                {
                    OnError("Connect failed: " + e.Message);
                }
				Log("=============== CONNECT ERR: " + e.Message);
				// On failure, disconnect handling runs (host OnDisconnected plus the
				// remoting-closed error) and the client is dropped, so the next Connect builds a
				// fresh one.
				oecClient1_OnDisconnected(true);
				oecClient1 = null;
			}
			return ret;
		}

		/// <summary>
		/// Only tick and minute entries hold API Subscription handles that need cancelling; status
		/// and DOM entries store the contract string and are skipped. A failure on one entry does
		/// not stop the others.
		/// </summary>
		void CancelRTSubscriptions()
		{
			foreach(string skey in m_RTSubscriptions.Keys)
			{
				SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);
				if (RES_OK == GetSubscrInfoByKey(skey, ref subscr_info))
				{
					try
                    {
                        if (subscr_info.IsSubscriptionReq())
                        {
                            oecClient1.CancelSubscription((OEC.API.Subscription)(subscr_info.m_ReqObj));
                        }
					}
					catch (Exception)
					{}
				}
			}
		}

        /// <summary>
        /// Stops the timer first so no flush, replay or order processing runs during teardown. It
        /// returns RES_FAIL only when there is no client. The data handlers are unhooked before the
        /// client disconnect, while the login, error and disconnect handlers come off last. That
        /// way a disconnect notification raised by the client's Disconnect still reaches
        /// oecClient1_OnDisconnected.
        /// </summary>
        public int Disconnect()
        {
			bConnecting = false;
			bAccountListRequested = false;
			if (m_RTTimer != null)
			{
				m_RTTimer.Enabled = false;
				m_RTTimer.Tick -= new EventHandler(this.OnTimedEvent);
			}
            if (oecClient1 == null)
            {
				return RES_FAIL;
            }

			Log("Disconnect Start");
            // Removal works with new delegate instances because delegates with the same target and
            // method compare equal.
            oecClient1.OnPriceChanged -= new OEC.API.OnPriceChangedEvent(oecClient1_OnPriceChanged);
            oecClient1.OnTicksReceived -= new OEC.API.OnTicksReceivedEvent(oecClient1_OnTicksReceived);
            oecClient1.OnBarsReceived -= new OEC.API.OnBarsReceivedEvent(oecClient1_OnBarsReceived);
            oecClient1.OnHistoryReceived -= new OEC.API.OnHistoryReceivedEvent(oecClient1_OnHistoryReceived);
            oecClient1.OnContractsChanged -= new OEC.API.OnContractsChangedEvent(oecClient1_OnContractsChanged);
            oecClient1.OnSymbolLookupReceived -= new OEC.API.OnSymbolLookupEvent(oecClient1_OnSymbolLookupEvent);
            oecClient1.OnOrderFilled -= new OEC.API.OnOrderFilledEvent(oecClient1_OnOrderFilled);
            oecClient1.OnOrderStateChanged -= new OEC.API.OnOrderStateChangedEvent(oecClient1_OnOrderStateChanged);
            oecClient1.OnCommandUpdated -= new OEC.API.OnCommandUpdatedEvent(oecClient1_OnCommandUpdated);
            oecClient1.OnAvgPositionChanged -= new OEC.API.OnPositionChangedEvent(oecClient1_OnAvgPositionChanged);
            oecClient1.OnBalanceChanged -= new OEC.API.OnBalanceChangedEvent(oecClient1_OnBalanceChanged);
            oecClient1.OnDOMChanged -= new OEC.API.OnDOMChangedEvent(oecClient1_OnDOMChanged);
            oecClient1.OnUserMessage -= new OEC.API.OnUserMessageEvent(oecClient1_OnUserMessage);
            oecClient1.OnUserStatusChanged -= new OEC.API.OnUserStatusChangedEvent(oecClient1_OnUserStatusChanged);

			CancelRTSubscriptions();
            // Only the process that owns the connection closes it; a remote-hosted instance just
            // detaches.
            if (bFirstClient)
            {
            	try
	            {
					oecClient1.Disconnect();
	            }
	            catch (System.Exception e)
	            {
	                if (OnError != null)
	                {
	                    OnError("Disconnect failed: " + e.Message);
	                }
	            }
				System.Threading.Thread.Sleep(1000);
				bFirstClient = false;
            }
			oecClient1.OnLoginComplete -= new OEC.API.OnLoginCompleteEvent(oecClient1_OnLoginComplete);
			oecClient1.OnLoginFailed -= new OEC.API.OnLoginFailedEvent(oecClient1_OnLoginFailed);
			oecClient1.OnError -= new OEC.API.OnErrorEvent(oecClient1_OnError);
			oecClient1.OnDisconnected -= new OEC.API.OnDisconnectedEvent(oecClient1_OnDisconnected);

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
			Log("Disconnect Finish");
			return RES_OK;
        }
           

        /// <summary>
        /// Looks the string up in the future, forex, equity, index and option caches in that order,
        /// then among every account's open positions. If it is still unknown and not recorded as
        /// having no match, it starts an asynchronous undefined-kind lookup. The caller gets
        /// RES_FAIL now and may succeed once OnSymbolLookupEvent has filled a cache.
        /// </summary>
        public int GetContractByString(string strContract, ref OEC.API.Contract c)
        {
            int ret = RES_FAIL;
            if (oecClient1 == null)
            { 
                return RES_FAIL; 
            }
            c = (OEC.API.Contract)oecFutureContractList[strContract];
            if (c == null)
            {
                c = (OEC.API.Contract)oecForexContractList[strContract];
            }
            if (c == null)
            {
                c = (OEC.API.Contract)oecEquityContractList[strContract];
            }
            if (c == null)
            {
                c = (OEC.API.Contract)oecIndexContractList[strContract];
            }
            if (c == null)
            {
                c = (OEC.API.Contract)oecOptionContractList[strContract];
            }
            if (c == null)
            {               
                foreach (Account acc in oecClient1.Accounts)
                {
                    foreach (Position pos in acc.AvgPositions)
                    {
                        if (pos.Contract.ToString() == strContract)
                        {
                            c = pos.Contract;
                            break;
                        }
                    }
                    if (c != null) break;
                }
            }

            if(c == null && ! NullContractList.ContainsKey(strContract))
            {                
                RequestContracts(ContractKind.Undefined, strContract);
            }
            

            if (c != null)
            {
                ret = RES_OK;
            }

            return ret;
        }

		/// <summary>
		/// The key is "contract&lt;TAB&gt;type&lt;TAB&gt;interval", with the enum written as its
		/// name. For example, contract "ABC", tick type and interval 0 give
		/// "ABC\tSubscrType_Tick\t0". Both overloads must produce identical text for the same
		/// subscription.
		/// </summary>
		private string GetSubscrKey(OECDataInfo SubscrInfo)
		{
			return SubscrInfo.m_Contract + "\t" + SubscrInfo.m_SubscrType + "\t" + SubscrInfo.m_Interv;
		}

		private string GetSubscrKey(string strContract, OECSubscrType SubscrType, int Interv)
		{
			return strContract + "\t" + SubscrType + "\t" + Interv;
		}

		/// <summary>
		/// Pairs a host subscription request with its API handle: a Subscription object for tick
		/// and minute data, or the contract string for status and DOM.
		/// </summary>
		private struct SSubscriptionInfo
		{
			public OECDataInfo m_SubscrInfo;
			public object m_ReqObj;
			/// <summary>
			/// The key argument is not stored; this constructor only gives a default value to pass
			/// by ref into GetSubscrInfoByKey.
			/// </summary>
			public SSubscriptionInfo(string skey)
			{
				m_SubscrInfo.m_bUpdatable = false;
				m_SubscrInfo.m_Contract = "";
				m_SubscrInfo.m_ID = 0;
				m_SubscrInfo.m_Interv = 0;
				m_SubscrInfo.m_Type = OECHistoryType.TickHistory;
				m_SubscrInfo.m_StartRange = m_SubscrInfo.m_EndRange = DateTime.Now;
				m_SubscrInfo.m_SubscrType = OECSubscrType.SubscrType_Tick;
				m_SubscrInfo.m_Field = 0;
				m_ReqObj = null;
			}
			public SSubscriptionInfo(OECDataInfo SubscrInfo)
			{
				m_SubscrInfo = SubscrInfo;
				m_ReqObj = null;
			}
			public SSubscriptionInfo(OECDataInfo SubscrInfo, object ReqObj)
			{
				m_SubscrInfo = SubscrInfo;
				m_ReqObj = ReqObj;
			}
			/// <summary>
			/// True for the two kinds whose handle is an API Subscription that must be released
			/// with CancelSubscription.
			/// </summary>
			public bool IsSubscriptionReq()
			{
				return (OECSubscrType.SubscrType_Tick == m_SubscrInfo.m_SubscrType
					||  OECSubscrType.SubscrType_Minute == m_SubscrInfo.m_SubscrType);
			}
		}

		/// <summary>
		/// Active subscriptions by key. m_WaitSubscriptions holds requests for contracts not yet
		/// known, which OnRecvContract retries when the contract arrives.
		/// </summary>
		public System.Collections.Hashtable m_RTSubscriptions = null;
		public System.Collections.Hashtable m_WaitSubscriptions = null; 

		/// <summary>
		/// RES_OK only when the key exists and holds a non-null handle; on a miss subscr_info keeps
		/// whatever the caller passed in.
		/// </summary>
		private int GetSubscrInfoByKey(string SubscrKey, ref SSubscriptionInfo subscr_info)
		{
			int ret = RES_FAIL;
			if (m_RTSubscriptions.ContainsKey(SubscrKey))
			{
				subscr_info = (SSubscriptionInfo)(m_RTSubscriptions[SubscrKey]);
				if (subscr_info.m_ReqObj != null)
				{
					ret = RES_OK;
				}
			}
			return ret;
		}

		/// <summary>
		/// Uses interval 0, so it matches only tick subscriptions that the host registered with
		/// interval 0.
		/// </summary>
		private string GetTicksSubscrKey(string strContract)
		{
			return GetSubscrKey(strContract, OECSubscrType.SubscrType_Tick, 0);
		}

		/// <summary>
		/// Uses interval 1, so only minute subscriptions registered with interval 1 are found here
		/// and handled by the live bar callback.
		/// </summary>
		private string GetMinutesSubscrKey(string strContract)
		{
			return GetSubscrKey(strContract, OECSubscrType.SubscrType_Minute, 1);
		}

		/// <summary>
		/// Returns the live tick subscription for a contract string, or null. The tick callback
		/// uses it to accept only updates from the current subscription.
		/// </summary>
		private OEC.API.Subscription GetTicksSubscription(string strContract)
		{
			OEC.API.Subscription ret = null;
			string skey = GetTicksSubscrKey(strContract);
			SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);

			if (RES_OK == GetSubscrInfoByKey(skey, ref subscr_info))
			{
				ret = (OEC.API.Subscription)(subscr_info.m_ReqObj);
			}
			return ret;
		}

		private OEC.API.Subscription GetMinutesSubscription(string strContract)
		{
			OEC.API.Subscription ret = null;
			string skey = GetMinutesSubscrKey(strContract);
			SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);

			if (RES_OK == GetSubscrInfoByKey(skey, ref subscr_info))
			{
				ret = (OEC.API.Subscription)(subscr_info.m_ReqObj);
			}
			return ret;
		}

        /// <summary>
        /// If the contract is not yet known, the request is parked in m_WaitSubscriptions and
        /// RES_FAIL is returned; OnRecvContract retries it when the contract arrives. Otherwise any
        /// existing subscription with the same key is cancelled first, so a repeated Subscribe does
        /// not leave a second API subscription running. Tick and minute requests start from the
        /// current UTC time.
        /// </summary>
        public int Subscribe(OECDataInfo SubscrInfo)
        {
            int ret = RES_FAIL;
            OEC.API.Contract c = null;

            ret = GetContractByString(SubscrInfo.m_Contract, ref c);

		   	string skey = GetSubscrKey(SubscrInfo);
			if (RES_OK == ret)
            {
				Log("Subscribe: Key= " + skey);
				try
				{
					Unsubscribe(SubscrInfo);
					object sobj = null;
					switch (SubscrInfo.m_SubscrType)
					{
						case OECSubscrType.SubscrType_Status:
							oecClient1.Subscribe(c);					
							sobj = SubscrInfo.m_Contract;
							break;
						case OECSubscrType.SubscrType_Tick:
							sobj = oecClient1.SubscribeTicks(c, DateTime.UtcNow);
							break;
						case OECSubscrType.SubscrType_Minute:
							TimeSpan barsInterval = new TimeSpan(0, 1, 0);
							sobj = oecClient1.SubscribeBars(c, DateTime.UtcNow, barsInterval);
							break;					
						case OECSubscrType.SubscrType_DOM:
							oecClient1.SubscribeDOM(c);
							sobj = SubscrInfo.m_Contract;
							break;

					}
					// Only requests that produced a handle are recorded as active, so Unsubscribe
					// and CancelRTSubscriptions can find them.
					if (sobj != null)
					{
						m_RTSubscriptions[skey] = new SSubscriptionInfo(SubscrInfo, sobj);
						ret = RES_OK;
					}
				}
				catch (System.Exception e)
				{
					if (OnError != null)
					{
						OnError("Subscribe failed: " + e.Message);
					}
				}
			}
			else
			{
				m_WaitSubscriptions[skey] = new SSubscriptionInfo(SubscrInfo);
			}

            return ret;
        }

        /// <summary>
        /// Returns RES_FAIL when the contract or a stored handle for the key is missing. The entry
        /// is removed only after the API call returns; if it throws, the entry stays and OnError is
        /// raised.
        /// </summary>
        public int Unsubscribe(OECDataInfo SubscrInfo)
        {
            int ret = RES_FAIL;
            OEC.API.Contract c = null;

			ret = GetContractByString(SubscrInfo.m_Contract, ref c);

            if (RES_OK == ret)
            {
            	string skey = GetSubscrKey(SubscrInfo);
				SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);
				if (RES_OK != GetSubscrInfoByKey(skey, ref subscr_info))
				{
					return RES_FAIL;
				}
				Log("Unsubscribe: Key= " + skey);
				try
				{
					switch (SubscrInfo.m_SubscrType)
					{
						case OECSubscrType.SubscrType_Status:
							oecClient1.Unsubscribe(c);
							break;
						case OECSubscrType.SubscrType_Tick:
						case OECSubscrType.SubscrType_Minute:
							oecClient1.CancelSubscription((OEC.API.Subscription)(subscr_info.m_ReqObj));
							break;					
						case OECSubscrType.SubscrType_DOM:
							oecClient1.UnsubscribeDOM(c);
							break;

					}
					m_RTSubscriptions.Remove(skey);
				}
				catch (System.Exception e)
				{
					if (OnError != null)
					{
						OnError("Unsubscribe failed: " + e.Message);
					}
				}
			}
			return ret;
        }

		/// <summary>
		/// Needs a client and a host contract-data handler. It requests every future and forex base
		/// contract, plus options only after an option symbol has been seen. Results arrive later
		/// through OnContractsChanged.
		/// </summary>
		public int RequestSymbolList()
		{
			int ret = RES_FAIL;
			if (oecClient1 == null || OnContractData == null)
			{
				return RES_FAIL;
			}
			RequestAllContracts();
			ret = RES_OK;
			return ret;
		}

		/// <summary>
		/// Sends the host every contract already cached for the kind, reusing one OECContractData
		/// value for each record. Types other than the five listed send nothing.
		/// </summary>
		private void UpdateContractData(OECContractType ContractType)
		{
			OECContractData ContractData = new OECContractData();
			ContractData.m_Type = ContractType;
			System.Collections.Hashtable cur_list = null;
			switch (ContractType)
			{
				case OECContractType.FutureContract:
					cur_list = oecFutureContractList;
					break;
				case OECContractType.OptionContract:
					cur_list = oecOptionContractList;
					break;
				case OECContractType.ForexContract:
					cur_list = oecForexContractList;
					break;
				case OECContractType.EquityContract:
					cur_list = oecEquityContractList;
					break;
				case OECContractType.IndexContract:
					cur_list = oecIndexContractList;
					break;
			}
			if (cur_list != null)
			{
				OEC.API.Contract c;
				foreach(System.Collections.DictionaryEntry Entry in cur_list)
				{
					c = (OEC.API.Contract)Entry.Value;
					GetContrData(ref c, ref ContractData);
					OnContractData(ContractData);
				}
			}

		}

		/// <summary>
		/// Cached contracts go to the host first; the return value reports only whether a new
		/// request was sent.
		/// </summary>
		public int RequestFutureSymbolList(string strSymbol)
		{
			UpdateContractData(OECContractType.FutureContract);
			return RequestFutureContracts(strSymbol) ? RES_OK : RES_FAIL;
		}

		public int RequestOptionSymbolList(string strSymbol)
		{
			UpdateContractData(OECContractType.OptionContract);
			return RequestOptionContracts(strSymbol) ? RES_OK : RES_FAIL;
		}

		public int RequestForexSymbolList(string strSymbol)
		{
			UpdateContractData(OECContractType.ForexContract);
			return RequestForexContracts(strSymbol) ? RES_OK : RES_FAIL;
		}

		public int RequestEquitySymbolList(string strSymbol)
		{
			UpdateContractData(OECContractType.EquityContract);
			return RequestEquityContracts(strSymbol) ? RES_OK : RES_FAIL;
		}

		public int RequestIndexSymbolList(string strSymbol)
		{
			UpdateContractData(OECContractType.IndexContract);
			return RequestIndexContracts(strSymbol) ? RES_OK : RES_FAIL;
		}

		/// <summary>
		/// <para>Выполняет запрос исторических данных тиков или баров.</para>
        /// <para>INVALID_REQUEST_ID - запрос не был отправлен на сервер данных по причине ошибки.</para>
		/// </summary>
		/// <param name="HistoryRequestParams">Структура типа OECHistoryRequestParams, в которой указаны параметры запроса, такие как, 
        /// символ инструмента, тип исторических данных, начало и конец периода..</param>
		/// <returns>Идентификатор запроса.</returns>
		public int RequestHistory(OECHistoryRequestParams HistoryRequestParams)
		{
            int ret = INVALID_REQUEST_ID;
            switch (HistoryRequestParams.m_Type)
            {
                case OECHistoryType.TickHistory:
                    ret = RequestTicks(HistoryRequestParams.m_Contract, HistoryRequestParams.m_StartTime, HistoryRequestParams.m_FinishTime);
                    break;
                case OECHistoryType.MinuteHistory:
                    ret = RequestBars(HistoryRequestParams.m_Contract, HistoryRequestParams.m_StartTime, HistoryRequestParams.m_FinishTime, 1);
                    break;
				case OECHistoryType.DayHistory:
					ret = RequestDays(HistoryRequestParams.m_Contract, HistoryRequestParams.m_StartTime, HistoryRequestParams.m_FinishTime);
					break;
            }
            if(INVALID_REQUEST_ID != ret)
            {
                HistReqIDs[ret] = HistoryRequestParams.m_ID;
            }

			return ret;
		}

		/// <summary>
		/// Tick history uses RequestBars with SubscriptionType.Ticks and interval 0. An exception
		/// runs disconnect handling, which raises the host's OnDisconnected, before OnError.
		/// </summary>
		private int RequestTicks(string strContract, DateTime StartTime, DateTime FinishTime)
        {
            Log("RequestTicks Contr= " + strContract + " Start= " + StartTime + " Finish= " + FinishTime);
            int ret = INVALID_REQUEST_ID;
            OEC.API.Contract c = null;

			if (RES_OK == GetContractByString(strContract, ref c))
            {
                try
                {
                    OEC.API.Subscription subscr = oecClient1.RequestBars(c, StartTime, FinishTime, SubscriptionType.Ticks, 0);
                    Log("RequestTicks ID= " + subscr.ID);
                    ret = subscr.ID;
                }
                catch (System.Exception e)
                {
					oecClient1_OnDisconnected(true);
                    if (OnError != null) OnError("RequestTicks failed: " + e.Message);
                }
            }

            return ret;
		}

		/// <summary>
		/// Bar history with Interv as the bar length; the failure path matches RequestTicks.
		/// </summary>
		private int RequestBars(string strContract, DateTime StartTime, DateTime FinishTime, int Interv)
		{
			Log("RequestBars Contr= " + strContract + " Start= " + StartTime + " Finish= " + FinishTime + " Interv= " + Interv);
			int ret = INVALID_REQUEST_ID;
			OEC.API.Contract c = null;

			if (RES_OK == GetContractByString(strContract, ref c))
			{
				try
				{
					OEC.API.Subscription subscr = oecClient1.RequestBars(c, StartTime, FinishTime, SubscriptionType.Bars, Interv);
					Log("RequestBars ID= " + subscr.ID);
					ret = subscr.ID;
				}
				catch (System.Exception e)
				{
					oecClient1_OnDisconnected(true);
					if (OnError != null) OnError("RequestBars failed: " + e.Message);
				}
			}
			return ret;
		}

		/// <summary>
		/// Daily history passes 1440 (the minutes in a day) as the interval, together with
		/// SubscriptionType.DailyBars.
		/// </summary>
		private int RequestDays(string strContract, DateTime StartTime, DateTime FinishTime)
		{
			Log("RequestDays Contr= " + strContract + " Start= " + StartTime + " Finish= " + FinishTime);
			int ret = INVALID_REQUEST_ID;
			OEC.API.Contract c = null;
			if (RES_OK == GetContractByString(strContract, ref c))
			{
				try
				{
                    OEC.API.Subscription subscr = oecClient1.RequestBars(c, StartTime, FinishTime, SubscriptionType.DailyBars, 1440);
					Log("RequestDays ID= " + subscr.ID);
					ret = subscr.ID;
				}
				catch (System.Exception e)
				{
					oecClient1_OnDisconnected(true);
					if (OnError != null) OnError("RequestHistory failed: " + e.Message);
				}
			}
			return ret;
		}

        /// <summary>
        /// Checks the caches and always reports the result through OnContractStatus. After login,
        /// the first symbol containing " C" or " P" triggers a single option-list request. An
        /// unknown symbol after login starts equity, index and undefined-kind lookups once, then is
        /// recorded in oecLookupContractList so later calls do not repeat them.
        /// </summary>
        public int IsContractReady(string strContract)
        {
            if (bLoginCompleted && ! bOptListRequested)
			{
				if ((strContract.Contains(" C") || strContract.Contains(" P")))
				{
					RequestOptionContracts(strContract);
					bOptListRequested = true;
				}			
            }
			int ret = ((oecFutureContractList[strContract] != null)
					||	(oecForexContractList[strContract] != null)
					||  (oecEquityContractList[strContract] != null)
					||  (oecIndexContractList[strContract] != null)
					||	(oecOptionContractList[strContract] != null)
                    ) ? RES_OK : RES_FAIL;
            if (RES_OK != ret && bLoginCompleted && oecLookupContractList[strContract] == null)                
            {
                oecLookupContractList[strContract] = strContract;
                RequestEquityContracts(strContract);
                RequestIndexContracts(strContract);
                Log("Request Contr List: " + strContract);
                OECContractData ContractData = new OECContractData();
                ContractData.m_Symbol = strContract;
                ContractData.m_Type = OECContractType.BaseContract;
                RequestContractList(ContractData);
            }
            OnContractStatus(strContract, strContract, RES_OK == ret);
            return ret;
        }

		/// <summary>
		/// Works only while fully connected. BaseContract maps to an undefined-kind lookup; types
		/// outside the listed cases return RES_FAIL.
		/// </summary>
		public int RequestContractList(OECContractData ContractData)
		{
			int ret = RES_FAIL;
			if (RES_OK == IsConnected())
			{
				Log(">>> Request ContrList: " + ContractData.m_Symbol);
				switch (ContractData.m_Type)
                {
                    case OECContractType.FutureContract:
						ret = RequestFutureContracts(ContractData.m_Symbol) ? RES_OK : RES_FAIL;
						break;
					case OECContractType.OptionContract:
						ret = RequestOptionContracts(ContractData.m_Symbol) ? RES_OK : RES_FAIL;
                        break;
					case OECContractType.ForexContract:
						ret = RequestForexContracts(ContractData.m_Symbol) ? RES_OK : RES_FAIL;
                        break;
					case OECContractType.EquityContract:
						ret = RequestEquityContracts(ContractData.m_Symbol) ? RES_OK : RES_FAIL;
                        break;
					case OECContractType.IndexContract:
						ret = RequestIndexContracts(ContractData.m_Symbol) ? RES_OK : RES_FAIL;
                        break;
                    case OECContractType.BaseContract:
                        ret = RequestContract(ContractData.m_Symbol) ? RES_OK : RES_FAIL;
                        break;
				}
			}
			return ret;
		}

        /// <summary>
        /// Fills a new-order draft from host parameters. Comments carries the host order ID as
        /// text, which GetIntOrderID parses back for orders missing from the maps. Flags and type
        /// are cast numerically from host values. The draft counts as valid only when
        /// GetInvalidParts reports Undefined.
        /// </summary>
        int GetOrderDraftByParams(string strContract, OECOrderParams OrderParams, ref OrderDraft draft)
        {
            int ret = RES_FAIL;
            OEC.API.Contract c = null;
            ret = GetContractByString(strContract, ref c);
            if (RES_OK == ret)
            {
                ret = GetAccountByName(OrderParams.m_AddParams.m_Account, ref draft);
            }

            if (RES_OK == ret)
            {
	            draft.Contract = c;
				draft.Flags = (OrderFlags)OrderParams.m_AddParams.m_Flags;

				draft.Side = OrderParams.m_bBuy ? OrderSide.Buy : OrderSide.Sell;
				draft.Quantity = OrderParams.m_Quantity;

				draft.ClearExtData();
				draft.Type = (OrderType)OrderParams.m_Type;
	            draft.Start = OEC.API.Version.MinimumStart;
		        draft.End = OEC.API.Version.MaximumEnd;
				draft.Price = OrderParams.m_Price1;
		        draft.Price2 = OrderParams.m_Price2;
		        draft.Comments = OrderParams.m_IntOrderID.ToString();
                OrderParts parts = draft.GetInvalidParts();
                ret = (OrderParts.Undefined == parts)? RES_OK : RES_FAIL;
            }
            return ret;
        }

        /// <summary>
        /// Only quantity, type and prices change in a modification; account, side and contract stay
        /// those of the existing order. The contract lookup serves only as an existence check.
        /// </summary>
        int ModyfyOrderDraftByParams(string strContract, OECOrderParams OrderParams, ref ModifyOrderDraft draft)
        {
            int ret = RES_FAIL;
            OEC.API.Contract c = null;
            ret = GetContractByString(strContract, ref c);
            if (RES_OK == ret)
            {            
                draft.Quantity = OrderParams.m_Quantity;
                draft.Type = (OrderType)OrderParams.m_Type;
                draft.Price = OrderParams.m_Price1;
                draft.Price2 = OrderParams.m_Price2;
                OrderParts parts = draft.GetInvalidParts();
                ret = (OrderParts.Undefined == parts) ? RES_OK : RES_FAIL;
            }
            return ret;
        }

        int GetVerOrderID(ref OEC.API.Order ord)
        { 
            return ord.TicketNumber + 1000;
        }

        /// <summary>
        /// Turns a stop or stop-limit order into a market order when the current quote has already
        /// reached the stop. A buy qualifies at or below the ask, a sell at or above the bid. For
        /// example, a buy stop at 101.00 with ask 101.25 becomes a market order with Price1 0.
        /// Without a cached quote with positive ask and bid it returns false and changes nothing.
        /// </summary>
        bool ConvertOrderParams(string strContract, ref OECOrderParams NewOrderParams)
        {
            bool ret = false;
            if (CurPrices.ContainsKey(strContract))
            {
                OECRTData RTData = (OECRTData)CurPrices[strContract];
                if (RTData.m_Ask <= 0 || RTData.m_Bid <= 0)
                {
                    return false;
                }
                if (OECOrderType.StopLimitOrder == NewOrderParams.m_Type
                || OECOrderType.StopOrder == NewOrderParams.m_Type)
                {
                    if (NewOrderParams.m_bBuy)
                    {
                        if (NewOrderParams.m_Price1 <= RTData.m_Ask)
                        {
                            NewOrderParams.m_Type = OECOrderType.MarketOrder;
                            NewOrderParams.m_Price1 = 0;
                            ret = true;

                        }
                    }
                    else
                    {
                        if (NewOrderParams.m_Price1 >= RTData.m_Bid)
                        {
                            NewOrderParams.m_Type = OECOrderType.MarketOrder;
                            NewOrderParams.m_Price1 = 0;
                            ret = true;
                        }
                    }
                }
                if (ret) Log("Conv: Ask= " + RTData.m_Ask + " Bid= " + RTData.m_Bid);
            }
            return ret;
        }

        /// <summary>
        /// A host ID that matches a live order (by host ID, or as a broker ID in the client's
        /// orders) modifies that order using the unconverted parameters. A modify request with no
        /// live order fails without sending. Otherwise a new order is sent with converted
        /// parameters and recorded in both order maps.
        /// </summary>
        public int PlaceOrder(string strContract, OECOrderParams OrderParams)
        {
			Log("PlaceOrder: Price1= " + OrderParams.m_Price1 + " Price2= " + OrderParams.m_Price2 + " Qty= " + OrderParams.m_Quantity + " IntID= " + OrderParams.m_IntOrderID);

			int ret = RES_FAIL;
			int IntOrderID = OrderParams.m_IntOrderID;
            OECOrderParams NewOrderParams = OrderParams;

            // The converted copy is used only for a new order; the modify path below uses the
            // original OrderParams.
            ConvertOrderParams(strContract, ref NewOrderParams);            

            ModifyOrderDraft dr_modif = null; 
            OEC.API.Order ord = null;

			if (IntOrderList.ContainsKey(IntOrderID))
			{
				ord = (OEC.API.Order)IntOrderList[IntOrderID];
			}
			else if (oecClient1.Orders.ContainsKey(IntOrderID))
			{
				ord = oecClient1.Orders[IntOrderID];
			}

			Log("PlaceOrderConv: Price1= " + NewOrderParams.m_Price1 + " Price2= " + NewOrderParams.m_Price2 + " Qty= " + NewOrderParams.m_Quantity + " IntID= " + NewOrderParams.m_IntOrderID);

			try
			{
				if (ord != null)
				{
					Log("ModifyStart");
					// Any failure to create a modify draft is ignored; the call then falls through
					// to the m_bModify rejection or the new-order path.
					dr_modif = oecClient1.CreateDraft(ord);
				}
			}
			catch (Exception)
			{}

			if (dr_modif != null)
            {
                try
                {
                    int res = ModyfyOrderDraftByParams(strContract, OrderParams, ref dr_modif);
                    if (RES_OK == res)
                    {
						OEC.API.Order ord2 = oecClient1.ModifyOrder(dr_modif);
						if (ord2 != null)
						{
							Log("ModifyOrder OK " + ord2);
							ret = RES_OK;
						}
                    }
                }
                catch (System.Exception e)
                {
                    Log("ModifyOrder exception " + e);
                }
                return ret;
            }
			else if (OrderParams.m_bModify)
			{
				Log("Modify Cancelled order!!!!!! " + OrderParams.m_IntOrderID);
				return RES_FAIL;
			}
			try
            {
                OrderDraft draft = oecClient1.CreateDraft();
                int res = GetOrderDraftByParams(strContract, NewOrderParams, ref draft);
                if (RES_OK == res)
                {
					Log("SendOrder Start");
					OEC.API.Order order = oecClient1.SendOrder(draft);

					if (order != null)
					{
						Log("SendOrder OK " + order);
						IntOrderIDList[order] = new CIntOrderInfo(IntOrderID);
						IntOrderList[IntOrderID] = order;

						Log("SendOrder IntOrderID= " + IntOrderID + " IsFinalState= " + order.IsFinalState);
						ret = RES_OK;
					}
                }
            }
            catch (System.Exception e)
            {
				Log("PlaceOrder exception " + e);
                if (OnError != null) OnError("SendOrder failed: " + e.Message);
            }
			return ret;
        }

		/// <summary>
		/// Sends a synthetic Working and then Cancelled state for a collection member that will not
		/// be sent, so the host can close it. Broker ID -1 and zero fills mark it as never placed.
		/// </summary>
		private int SendCanceledStatus(string strContract, OECOrderParams OrderParams)
		{
			OECOrderStateEvent OrderStateEvent = new OECOrderStateEvent();
			OrderStateEvent.m_BaseData.m_IntOrderID = OrderParams.m_IntOrderID;
			OrderStateEvent.m_BaseData.m_BrokerOrderID = -1;
            OrderStateEvent.m_BaseData.m_Contract = strContract;
            OrderStateEvent.m_BaseData.m_FilledQuantity = 0;
			OrderStateEvent.m_BaseData.m_TotalQuantity = OrderParams.m_Quantity;
			OrderStateEvent.m_BaseData.m_AvgPrice = 0;
			OrderStateEvent.m_Text = "";
			OrderStateEvent.m_OldOrderState = OECOrderState.OrderNone;
            OrderStateEvent.m_OrderState = OECOrderState.OrderWorking;
            OnOrderState(OrderStateEvent);
			OrderStateEvent.m_OrderState = OECOrderState.OrderCancelled;
			OnOrderState(OrderStateEvent);
			return RES_OK;
		}

        /// <summary>
        /// A single order is placed as given. Otherwise the first exit order, then the first entry
        /// order, whose stop has already been reached is sent alone as a market order, and every
        /// other member is cancelled. If none qualifies, one buy and one sell are chosen as an OCO
        /// pair, the rest are cancelled, and a lone surviving side is sent by itself.
        /// </summary>
        public int PlaceOrderColl(string strContract, OECOrderCollParams OrderCollParams)
        {
            int ret = RES_FAIL;
            OECOrderParams OrderParams = new OECOrderParams();
			OrderParams.m_IntOrderID = INVALID_ORDER_ID;
            if (1 == OrderCollParams.m_Params.Length)
            {
                OrderParams = OrderCollParams.m_Params[0];
            }
            else
            {
				int i;
				for (i = 0; i < OrderCollParams.m_Params.Length; i++)
				{
					if (!OrderCollParams.m_Params[i].m_bEntry)
					{
						OrderParams = OrderCollParams.m_Params[i];
						// Conversion is tried on a copy; when it does not apply, the ID is reset
						// to -1 so the loop keeps looking and the check below sees that nothing
						// was found.
						if (ConvertOrderParams(strContract, ref OrderParams))
						{
							break;
						}
						OrderParams.m_IntOrderID = INVALID_ORDER_ID;

					}
				}
                if (INVALID_ORDER_ID == OrderParams.m_IntOrderID)
                {
					for (i = 0; i < OrderCollParams.m_Params.Length; i++)
					{
						if (OrderCollParams.m_Params[i].m_bEntry)
                        {
							OrderParams = OrderCollParams.m_Params[i];
							if (ConvertOrderParams(strContract, ref OrderParams))
							{
								break;
							}
							OrderParams.m_IntOrderID = INVALID_ORDER_ID;
                        }
                    }
                }
            }
			// Every other member gets a cancelled status, then PlaceOrder runs, which applies the
			// conversion again.
			if (INVALID_ORDER_ID != OrderParams.m_IntOrderID)
			{
				for (int j = 0; j < OrderCollParams.m_Params.Length; j++)
				{
					if( OrderParams.m_IntOrderID != OrderCollParams.m_Params[j].m_IntOrderID)
						SendCanceledStatus(strContract, OrderCollParams.m_Params[j]);
				}
				ret = PlaceOrder(strContract, OrderParams);
				return ret;
			}

			OECOrderParams OCO_OrderParams_Buy = new OECOrderParams();
			OECOrderParams OCO_OrderParams_Sell = new OECOrderParams();

			OCO_OrderParams_Buy.m_IntOrderID = OCO_OrderParams_Sell.m_IntOrderID = INVALID_ORDER_ID;
			OCO_OrderParams_Buy.m_Price1 = OCO_OrderParams_Sell.m_Price1 = INVALID_PRICE;
			OCO_OrderParams_Buy.m_bEntry = OCO_OrderParams_Sell.m_bEntry = true;

			int OCO_Index_Buy = INVALID_INDEX_ID, OCO_Index_Sell = INVALID_INDEX_ID;
			OECRTData RTData = new OECRTData();
			RTData.m_Ask = RTData.m_Bid = INVALID_PRICE;
			// Selection example with ask 100.50: a buy entry at 101.00 is taken first (distance
			// 0.50); a buy exit at 100.75 replaces it (distance 0.25). An exit also replaces an
			// entry regardless of distance.
			if (CurPrices.ContainsKey(strContract))
			{
				RTData = (OECRTData)CurPrices[strContract];
            }
			for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
			{
				if (OrderCollParams.m_Params[i].m_bBuy)
				{
					if (INVALID_PRICE == OCO_OrderParams_Buy.m_Price1
						||	Math.Abs(OrderCollParams.m_Params[i].m_Price1 - RTData.m_Ask) < Math.Abs(OCO_OrderParams_Buy.m_Price1 - RTData.m_Ask)
						||  !OrderCollParams.m_Params[i].m_bEntry && OCO_OrderParams_Buy.m_bEntry)
					{
						OCO_OrderParams_Buy = OrderCollParams.m_Params[i];
						OCO_Index_Buy = i;
					}
				}
				else
				{
                    if (INVALID_PRICE == OCO_OrderParams_Sell.m_Price1
                        || Math.Abs(OrderCollParams.m_Params[i].m_Price1 - RTData.m_Bid) < Math.Abs(OCO_OrderParams_Sell.m_Price1 - RTData.m_Bid)
						||  !OrderCollParams.m_Params[i].m_bEntry && OCO_OrderParams_Sell.m_bEntry)
                    {
                        OCO_OrderParams_Sell = OrderCollParams.m_Params[i];
						OCO_Index_Sell = i;
                    }
				}
			}

			// Both sides were chosen but with different order types. The entry side is dropped,
			// sell first, so an exit is placed alone; if both are exits, both stay.
			if (OCO_Index_Buy != INVALID_INDEX_ID && OCO_Index_Sell != INVALID_INDEX_ID 
				&& OCO_OrderParams_Sell.m_Type != OCO_OrderParams_Buy.m_Type
				&& OCO_OrderParams_Sell.m_bBuy != OCO_OrderParams_Buy.m_bBuy)
			{
				if (OCO_OrderParams_Sell.m_bEntry)
				{
					OCO_Index_Sell = INVALID_INDEX_ID;
				}
				else
				if (OCO_OrderParams_Buy.m_bEntry)
				{
					OCO_Index_Buy = INVALID_INDEX_ID;
				}
			}

			for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
			{
				if (i != OCO_Index_Buy && i != OCO_Index_Sell)
				{
					SendCanceledStatus(strContract, OrderCollParams.m_Params[i]);
				}
			}

				
			// -1 here is INVALID_INDEX_ID: exactly one side survived, so it goes through the
			// single-order path.
			if (-1 == OCO_Index_Buy && -1 != OCO_Index_Sell)
			{
				ret = PlaceOrder(strContract, OCO_OrderParams_Sell);
				return ret;
			}
			if (-1 == OCO_Index_Sell && -1 != OCO_Index_Buy)
			{
				ret = PlaceOrder(strContract, OCO_OrderParams_Buy);
				return ret;
			}

			try
            {
                OrderDraft draft_buy, draft_sell;
				draft_buy = oecClient1.CreateDraft();
				draft_sell = oecClient1.CreateDraft();
				int res_buy = GetOrderDraftByParams(strContract, OCO_OrderParams_Buy, ref draft_buy);
				int res_sell = GetOrderDraftByParams(strContract, OCO_OrderParams_Sell, ref draft_sell);
				if (RES_OK == res_buy && RES_OK == res_sell)
                {
                    OrderDraft[] drafts = new OrderDraft[2]{ draft_buy, draft_sell };
                    OEC.API.Order[] orders = oecClient1.SendOCOOrders(drafts);

					// orders[0] is mapped to the buy member and orders[1] to the sell member,
					// matching the order of the drafts array.
					IntOrderIDList[orders[0]] = new CIntOrderInfo(OrderCollParams.m_Params[OCO_Index_Buy].m_IntOrderID);
					IntOrderList[OrderCollParams.m_Params[OCO_Index_Buy].m_IntOrderID] = orders[0];

					IntOrderIDList[orders[1]] = new CIntOrderInfo(OrderCollParams.m_Params[OCO_Index_Sell].m_IntOrderID);
					IntOrderList[OrderCollParams.m_Params[OCO_Index_Sell].m_IntOrderID] = orders[1];

                    ret = RES_OK;
                }
            }
            catch (System.Exception e)
            {
				if (OnError != null) OnError("SendOCOOrders failed: " + e.Message);
            }
			return ret;
        }

        /// <summary>
        /// Finds the order the same way PlaceOrder does. RES_OK only means a cancel request was
        /// sent; the final state arrives later through the order-state and command callbacks.
        /// </summary>
        public int CancelOrder(int IntOrderID)
        {
            int ret = RES_FAIL;
	        try
	        {
				OEC.API.Order ord = null;
				if (IntOrderList.ContainsKey(IntOrderID))
				{
					ord = (OEC.API.Order)IntOrderList[IntOrderID];
				}
				else if (oecClient1.Orders.ContainsKey(IntOrderID))
				{
					ord = oecClient1.Orders[IntOrderID];
				}
				if (ord != null)
				{
					oecClient1.CancelOrder(ord);
					Log("CancelOrder " + ord);
					ret = RES_OK;
				}
				else
				{
					Log("CancelOrder not found " + ord);
				}
	        }
	        catch (System.Exception e)
	        {
				Log("CancelOrder exception " + e);
	        }
	        return ret;
        }

        /// <summary>
        /// Without a host account request, a replay waits out ReplayTimeout. After StartReplay sets
        /// it to 5, ticks 1 to 5 count it down and tick 6 replays. Each flag is cleared before its
        /// replay runs, so an exception inside Replay is not retried on every tick.
        /// </summary>
        void CheckNeedReplay()
        {
			if (!bAccountListRequested && ReplayTimeout > 0)
			{
				--ReplayTimeout;
				return;
			}
            if (bLoginCompleted)
            {
                if (bNeedReplayPnL)
                {
                    bNeedReplayPnL = false;
                    Replay(OECReplayType.ReplayType_PnL);
                }
                if (bNeedReplayOrders)
                {
                    bNeedReplayOrders = false;
                    Replay(OECReplayType.ReplayType_Orders);
                }
            }
        }

        /// <summary>
        /// Answers queued position requests for every account. An account with no position in the
        /// contract gets a zero-size, zero-P&amp;L record with account values, so the host still
        /// receives an answer for flat positions.
        /// </summary>
        void UpdateMP()
        { 
            foreach(OEC.API.Contract c in MPReqs.Values)
            {
                foreach (Account acc in oecClient1.Accounts)
                { 
                    Position pos = acc.AvgPositions[c];
                    if (pos != null)
                    {
                        oecClient1_OnAvgPositionChanged(acc, pos);                    
                    }
                    else
                    {
                        OECAvgPositionChangedEvent pos_event = new OECAvgPositionChangedEvent();
                        pos_event.m_Account = acc.ToString();
                        pos_event.m_Contract = c.ToString();
                        pos_event.m_Size = 0;
                        pos_event.m_OpenPL = 0;
                        InitAccountValue(ref pos_event, acc);
                        OnAvgPositionChanged(pos_event);
                    }
                }
            }
            MPReqs.Clear();
        }

        /// <summary>
        /// Publishes each account's balance snapshot with the given currency, then each of its
        /// average positions.
        /// </summary>
        void RefreshMP(Currency currency)
        { 
            foreach (Account acc in oecClient1.Accounts)
            { 
                OnAccountChanged(acc, null, currency);
                foreach(Position pos in acc.AvgPositions)
                {
                    oecClient1_OnAvgPositionChanged(acc, pos);                    
                }
            }
        }


		/// <summary>
		/// Queues the contract so UpdateMP answers on the next timer tick; repeated requests for
		/// the same contract collapse into one entry.
		/// </summary>
		public int RequestPositionInfo(string strContract)
		{
			int ret = RES_FAIL;
			OEC.API.Contract c = null;
			ret = GetContractByString(strContract, ref c);
			if (RES_OK == ret)
			{
				MPReqs[strContract] = c;
			}
			return ret;
		}

		/// <summary>
		/// Returns false when not fully connected or for an empty symbol. A real symbol starts an
		/// asynchronous lookup for up to 50 names, answered in OnSymbolLookupEvent; Index also runs
		/// a second lookup that includes stocks. "*" instead asks for the contracts of each base
		/// contract of the kind, answered in OnContractsChanged.
		/// </summary>
		private bool RequestContracts(ContractKind ContrKind, string strSymbol)
        {
			bool bRequested = false;

			if (RES_OK != IsConnected())
			{
				return false;
			}

			if (strSymbol.Length == 0)
			{
				return false;
			}
		
                // Within the "*" branch strSymbol is always "*". The two first-character passes
                // therefore only pick base contracts with '*' at that position, and the final pass
                // requests every other base contract of the kind; added_cont_groups keeps any base
                // contract from being requested twice.
                if (SYMLIST_ALL != strSymbol)
                {
				// Первый запрос (по основной строке поиска)
				SymbolLookupCriteria lookup_criteria1 = new SymbolLookupCriteria();
				SymbolLookupCriteria lookup_criteria2 = new SymbolLookupCriteria();
                lookup_criteria2.DesiredResultCount = lookup_criteria1.DesiredResultCount = 50;
				lookup_criteria2.SearchText = lookup_criteria1.SearchText = strSymbol;
				lookup_criteria2.ContractGroup = lookup_criteria1.ContractGroup = null;
				lookup_criteria2.Exchange = lookup_criteria1.Exchange = null;

				lookup_criteria2.Mode = lookup_criteria1.Mode = SymbolLookupMode.NameWePrefer;
                // An Undefined kind adds no kind filter, so the lookup spans all kinds.
                if (ContrKind != OEC.Data.ContractKind.Undefined)
                {
                    lookup_criteria1.ContractKinds.Add(ContrKind);
                    lookup_criteria2.ContractKinds.Add(ContrKind);
                    if (ContractKind.Index == ContrKind)
                    {                    
                        lookup_criteria2.ContractKinds.Add(ContractKind.Stock);
                    }
                }
				try
				{
                    oecClient1.SymbolLookup(lookup_criteria1);
                    if (ContractKind.Index == ContrKind)
                    {
                        oecClient1.SymbolLookup(lookup_criteria2);                    
                    }
					bRequested = true;
				}
				catch (Exception)
				{
				}
			}
			else
			{
				// Запрос всех контрактов указанного типа
				System.Collections.Hashtable added_cont_groups = new System.Collections.Hashtable();
				if (strSymbol.Length > 0)
				{
					if (ContrKind == ContractKind.Option)
					{
						foreach (ContractGroup cont_groups in oecClient1.ContractGroups)
						{
							foreach (OEC.API.BaseContract bc in cont_groups.BaseContracts)
							{
								if (bc.ContractKind == ContrKind
									&& bc.ToString().Length > 1
									&& bc.ToString()[1] == strSymbol[0])
								{
									oecClient1.RequestContracts(bc);
									added_cont_groups[bc.ToString()] = bc;
									bRequested = true;
								}
							}
						}
					}
                    foreach (ContractGroup cont_groups in oecClient1.ContractGroups)
				    {
					    foreach (OEC.API.BaseContract bc in cont_groups.BaseContracts)
					    {
                            if (bc.ContractKind == ContrKind
								&& added_cont_groups[bc.ToString()] == null
                                && bc.ToString().Length > 0
                                && bc.ToString()[0] == strSymbol[0])
					        {
								bRequested = true;

								// Запрос деривативных данных о контракте
					            oecClient1.RequestContracts(bc);
								added_cont_groups[bc.ToString()] = bc;
					        }
					    }
				    }
                }
                
                foreach (ContractGroup cont_groups in oecClient1.ContractGroups)
				{
					foreach (OEC.API.BaseContract bc in cont_groups.BaseContracts)
					{
                        if (bc.ContractKind == ContrKind
							&& added_cont_groups[bc.ToString()] == null)
						{
							bRequested = true;

							// Запрос деривативных данных о контракте
							oecClient1.RequestContracts(bc);
						}
					}
				}
			}

			return bRequested;
		}

        /// <summary>
        /// This wrapper and the four below fix the kind for RequestContracts and turn any exception
        /// into false.
        /// </summary>
        private bool RequestFutureContracts(string strSymbol)
        {
			bool bRequested = false;
			try
			{
                bRequested = RequestContracts(ContractKind.Future, strSymbol);
            }
			catch (Exception)
			{}
			return bRequested;
        }

        private bool RequestOptionContracts(string strSymbol)
        {
			bool bRequested = false;
			try
			{
                bRequested = RequestContracts(ContractKind.Option, strSymbol);
			}
			catch (Exception)
			{}
			return bRequested;
		}

		private bool RequestForexContracts(string strSymbol)
		{
			bool bRequested = false;
			try
			{
				bRequested = RequestContracts(ContractKind.Forex, strSymbol);
			}
			catch (Exception)
			{}
			return bRequested;
		}

		private bool RequestEquityContracts(string strSymbol)
		{
			bool bRequested = false;
			try
			{
				bRequested = RequestContracts(ContractKind.Stock, strSymbol);
			}
			catch (Exception)
			{}
			return bRequested;
		}

		private bool RequestIndexContracts(string strSymbol)
		{
			bool bRequested = false;
			try
			{
				bRequested = RequestContracts(ContractKind.Index, strSymbol);
			}
			catch (Exception)
			{}
			return bRequested;
		}

        private bool RequestContract(string strSymbol)
		{
			bool bRequested = false;
			try
			{
                bRequested = RequestContracts(ContractKind.Undefined, strSymbol);
			}
			catch (Exception)
			{}
			return bRequested;
		}

		/// <summary>
		/// Options are included only after IsContractReady has seen an option-looking symbol.
		/// </summary>
		private void RequestAllContracts()
		{
			RequestFutureContracts(SYMLIST_ALL);
			RequestForexContracts(SYMLIST_ALL);
            if (bOptListRequested)
            {
            	RequestOptionContracts(SYMLIST_ALL);
            }
		}

		/// <summary>
		/// Clearing the future cache first makes OnRecvContract treat every returned future as new.
		/// The host then receives its BaseContract record again and waiting subscriptions are
		/// retried.
		/// </summary>
		private void RequestAllFutures()
		{
			oecFutureContractList.Clear();
			RequestFutureContracts(SYMLIST_ALL);
		}



		/// <summary>
		/// Does nothing until the client has contract groups. Once it sends the initial requests,
		/// the timer switches to normal processing; it is also called directly during login.
		/// </summary>
		private void RequestContrInfo()
		{
			if (oecClient1 == null)
			{
				return;
			}
			if (oecClient1.ContractGroups.Count == 0)
			{
				return;
			}
			ContrInfoRequested = true;
			RequestAllFutures();
			RequestForexContracts(SYMLIST_ALL);
            if (bOptListRequested)
            {
                RequestOptionContracts(SYMLIST_ALL);
            }
		}

        /// <summary>
        /// Order of login work: tell the host it is connected, publish accounts, request contracts,
        /// and relink order objects to the new session. The periodic rescan is then pushed 60 s
        /// ahead before one immediate scan for final states. Logged-in is set last and a full
        /// replay is scheduled for the timer to run after its countdown.
        /// </summary>
        void OnLoginComplete()
        {
			if (OnConnected != null)
			{
				OnConnected();
			}
			Log(">>>>>>>>>>>>>>> OnLoginComplete Start");

			UpdateAccountList(true);
            RequestContrInfo();
            UpdateOrderObjs();
            m_LastUpdateOrderStates = DateTime.UtcNow;
            m_LastUpdateOrderStates = m_LastUpdateOrderStates.AddSeconds(60); 

            UpdateOrderStates();
			
            bLoginCompleted = true;
            StartReplay(OECReplayType.ReplayType_All);

			Log(">>>>>>>>>>>>>>> OnLoginComplete Finish");
        }

		/// <summary>
		/// bConnecting is cleared even if login processing throws.
		/// </summary>
		void oecClient1_OnLoginComplete()
		{
			try
			{
				OnLoginComplete();
			}
			catch(Exception)
			{
            }
            bConnecting = false;
		}

		/// <summary>
		/// FailReason.None is treated as a successful login. ConnectivityChange runs login
		/// processing and also reports the reason to the host. Any other reason tears down the
		/// connection and reports the failure.
		/// </summary>
		void oecClient1_OnLoginFailed(OEC.Data.FailReason Reason)
		{
			Log(">>>>>>>>>>>>>>> OnLoginFailed: " + Reason);
			bConnecting = false;
			switch (Reason)
			{
				case FailReason.None:
					OnLoginComplete();
					break;
				case FailReason.ConnectivityChange:
					OnLoginComplete();
					if(OnConnectFailed != null)
						OnConnectFailed(Reason.ToString());
					break;
				default:
					Disconnect(); // takes off the handlers that Connect added, so that a retry adds them once
					if (OnConnectFailed != null)
						OnConnectFailed(Reason.ToString());
					break;
			}
		}

		/// <summary>
		/// Clears the per-connection lookup and tick-fed sets so they are rebuilt after
		/// reconnecting, raises the host's disconnect event, then raises the remoting-closed error
		/// text.
		/// </summary>
		void oecClient1_OnDisconnected(bool Unexpected)
		{
			Log(">>>>>>>>>>>>>>> OnDisconnected: Unexpected= " + Unexpected);
			bConnecting = false;
			bLoginCompleted = false;
            oecLookupContractList.Clear();
            SubscrRTContr.Clear();
            if (OnDisconnected != null) OnDisconnected(Unexpected);
            OnRemotingClosed();
        }


        /// <summary>
        /// Copies the quote into the host record, marked as a status snapshot rather than a
        /// real-time tick, with up/down statistics zeroed. The previous close is derived as Last −
        /// Change: last 105 with change +2 gives 103. A null price leaves RTData unchanged.
        /// </summary>
        void GetRTData(ref OEC.API.Price cur_price, ref OECRTData RTData)
        {            
            if (cur_price == null)
            {
                return;
            }
            RTData.m_Last = cur_price.LastPrice;
            RTData.m_LastVol = cur_price.LastVol;

            RTData.m_Ask = cur_price.AskPrice;

            RTData.m_AskVol = cur_price.AskVol;

            RTData.m_Bid = cur_price.BidPrice;

            RTData.m_BidVol = cur_price.BidVol;
            RTData.m_Open = cur_price.OpenPrice;
            RTData.m_High = cur_price.HighPrice;
            RTData.m_Low = cur_price.LowPrice;
            RTData.m_Prev = (cur_price.LastPrice - cur_price.Change);
            RTData.m_TotalVol = cur_price.TotalVol;
            RTData.m_LastTime = cur_price.LastDateTime;
            RTData.m_OpenInt = cur_price.OpenInterest;
            RTData.m_Change = cur_price.Change;
            RTData.m_ChangePercent = cur_price.ChangePercent;
            RTData.m_RTTick = false;
            RTData.m_Interval = 0;
            RTData.m_SubscrType = OECSubscrType.SubscrType_Status;
            RTData.m_UpVol = 0;
            RTData.m_DownVol = 0;
            RTData.m_UpTicks = 0;
            RTData.m_DownTicks = 0;
        }

        /// <summary>
        /// Re-queues every cached status quote into the real-time buffer; the host receives them on
        /// the next flush.
        /// </summary>
        public int SendCurrentPrices()
        {
            foreach (OECRTData RTData in CurPrices.Values)
            {
                OECRTData data = RTData;
                AddRTTick(ref data);
            }
            return RES_OK;
        }

        /// <summary>
        /// Returns RES_OK without storing the period.
        /// </summary>
        public int SetReconnectPeriod(int ReconnectPeriod)
        {
            return RES_OK;
        }

        /// <summary>
        /// RES_OK means the connection is hosted elsewhere, not by this process.
        /// </summary>
        public int IsRemoteHostingEnabled()
        {
            if (bFirstClient)
            {
                return RES_FAIL;
            }
            return RES_OK;
        }

        void OnRemotingClosed()
        {
            OnError("REMOTING APPLICATION CLOSED");
        }

        /// <summary>
        /// No client counts as closed, and a pending login as open. For a remote-hosted instance,
        /// losing remote hosting or an exception while checking it counts as closed and raises the
        /// remoting-closed error. Otherwise the client's ConnectionClosed flag decides.
        /// </summary>
        public int IsConnectionClosed()
        {
            if (oecClient1 == null)
            {
                return RES_OK;
            }
            if (bConnecting)
            {
                return RES_FAIL;
            }
            try
            {
                if (RES_OK == IsRemoteHostingEnabled())
                {
                    if (!oecClient1.RemoteHostingEnabled)
                    {
                        OnRemotingClosed();
                        return RES_OK;
                    }
                }
            }
            catch (System.Exception)
            {
                OnRemotingClosed();
                return RES_OK;
            }
            if (oecClient1.ConnectionClosed)
            {
                return RES_OK;
            }
            return RES_FAIL;
        }

		/// <summary>
		/// Connected only with a client that is not closed and reports CompleteConnected.
		/// </summary>
		int IsConnected()
		{
            if (oecClient1 == null)
            {
                return RES_FAIL;
            }
            if (RES_OK == IsConnectionClosed())
            {
                return RES_FAIL;
            }
			if (!oecClient1.CompleteConnected)
			{
				return RES_FAIL;
			}
			return RES_OK;
		}
        
        /// <summary>
        /// All parallel arrays have the same length, so the contract-ID column gives the buffer
        /// size.
        /// </summary>
        private int GetRTArrLength()
        { 
            return m_RTData.m_ContractID.Length;
        }

        /// <summary>
        /// Grows the buffer by 1000 while keeping the first Len records; 1000 slots become 2000
        /// with slots 0 to 999 copied. The slot at the old length gets a terminator. On allocation
        /// failure it returns false.
        /// </summary>
        private bool ExpRTArr()
        { 
            OECRTDataArr OldRTArr = m_RTData;
            int Len = GetRTArrLength();
            if (!CreateRTArr(Len + UPDATE_TICK_COUNT))
            {
                return false;
            }
            Log("ExpRTArr len= " + GetRTArrLength());
            for (int i = 0; i < Len; i++)
            {
                m_RTData.m_ContractID[i] = OldRTArr.m_ContractID[i];
                m_RTData.m_Ask[i] = OldRTArr.m_Ask[i];
                m_RTData.m_Bid[i] = OldRTArr.m_Bid[i];
                m_RTData.m_Last[i] = OldRTArr.m_Last[i];
                m_RTData.m_AskVol[i] = OldRTArr.m_AskVol[i];
                m_RTData.m_BidVol[i] = OldRTArr.m_BidVol[i];
                m_RTData.m_LastVol[i] = OldRTArr.m_LastVol[i];
                m_RTData.m_Change[i] = OldRTArr.m_Change[i];
                m_RTData.m_ChangePercent[i] = OldRTArr.m_ChangePercent[i];
                m_RTData.m_Open[i] = OldRTArr.m_Open[i];
                m_RTData.m_High[i] = OldRTArr.m_High[i];
                m_RTData.m_Low[i] = OldRTArr.m_Low[i];
                m_RTData.m_Prev[i] = OldRTArr.m_Prev[i];
                m_RTData.m_RTTick[i] = OldRTArr.m_RTTick[i];
                m_RTData.m_TotalVol[i] = OldRTArr.m_TotalVol[i];
                m_RTData.m_LastTime[i] = OldRTArr.m_LastTime[i];
                m_RTData.m_LastTimeLocal[i] = OldRTArr.m_LastTimeLocal[i];
                m_RTData.m_OpenInt[i] = OldRTArr.m_OpenInt[i];
                m_RTData.m_Interval[i] = OldRTArr.m_Interval[i];
                m_RTData.m_SubscrType[i] = OldRTArr.m_SubscrType[i];
                m_RTData.m_UpVol[i] = OldRTArr.m_UpVol[i];
                m_RTData.m_DownVol[i] = OldRTArr.m_DownVol[i];
                m_RTData.m_UpTicks[i] = OldRTArr.m_UpTicks[i];
                m_RTData.m_DownTicks[i] = OldRTArr.m_DownTicks[i];
            }
            m_RTData.m_ContractID[Len] = "";
            return true;
        }

        /// <summary>
        /// Appends one record under the lock. Growth happens once the index reaches the last slot,
        /// so a slot always remains for UpdateRT's terminator: with 1000 slots, writes go to 0 to
        /// 998 and the next append grows first. If growth fails, the record is dropped.
        /// </summary>
        void AddRTTick(ref OECRTData RTData)
        {
            lock (rt_lock)
			{
				if (m_CurRTIndex >= GetRTArrLength() - 1)
				{
					if (!ExpRTArr())
                        return;
				}

				m_RTData.m_ContractID[m_CurRTIndex] = RTData.m_ContractID;
				m_RTData.m_Ask[m_CurRTIndex] = RTData.m_Ask;
				m_RTData.m_Bid[m_CurRTIndex] = RTData.m_Bid;
				m_RTData.m_Last[m_CurRTIndex] = RTData.m_Last;
				m_RTData.m_AskVol[m_CurRTIndex] = RTData.m_AskVol;
				m_RTData.m_BidVol[m_CurRTIndex] = RTData.m_BidVol;
				m_RTData.m_LastVol[m_CurRTIndex] = RTData.m_LastVol;
				m_RTData.m_Change[m_CurRTIndex] = RTData.m_Change;
				m_RTData.m_ChangePercent[m_CurRTIndex] = RTData.m_ChangePercent;
				m_RTData.m_Open[m_CurRTIndex] = RTData.m_Open;
				m_RTData.m_High[m_CurRTIndex] = RTData.m_High;
				m_RTData.m_Low[m_CurRTIndex] = RTData.m_Low;
				m_RTData.m_Prev[m_CurRTIndex] = RTData.m_Prev;
				m_RTData.m_RTTick[m_CurRTIndex] = RTData.m_RTTick;
				m_RTData.m_TotalVol[m_CurRTIndex] = RTData.m_TotalVol;
				m_RTData.m_LastTime[m_CurRTIndex] = RTData.m_LastTime;
				m_RTData.m_LastTimeLocal[m_CurRTIndex] = RTData.m_LastTimeLocal;
				m_RTData.m_OpenInt[m_CurRTIndex] = RTData.m_OpenInt;
				m_RTData.m_Interval[m_CurRTIndex] = RTData.m_Interval;
				m_RTData.m_SubscrType[m_CurRTIndex] = (int)RTData.m_SubscrType;
				m_RTData.m_UpVol[m_CurRTIndex] = RTData.m_UpVol;
				m_RTData.m_DownVol[m_CurRTIndex] = RTData.m_DownVol;
				m_RTData.m_UpTicks[m_CurRTIndex] = RTData.m_UpTicks;
				m_RTData.m_DownTicks[m_CurRTIndex] = RTData.m_DownTicks;

				m_CurRTIndex++;
			}
        }

        void ResetDOMRow(ref OECDOMRowArr rows, int r)
        {
            rows.Ask[r] = 0;
            rows.AskSize[r] = 0;
            rows.Bid[r] = 0;
            rows.BidSize[r] = 0;
            rows.MarketMaker[r] = "";
            rows.bDepthL2[r] = 0;
        }

		/// <summary>
		/// Decimal places from the tick size's text: 0.25 gives "0.25", length 4 − 2 = 2. A tick
		/// size of 1 or more returns its integer value.
		/// </summary>
		private int GetNumDigits(double MinTick)
		{
			if (MinTick >= 1) return (int)MinTick;
			int NumDigits = MinTick.ToString().Length - 2; // (0.01).ToString()="0.01"
            return NumDigits;
		}
		/// <summary>
		/// Rounds n to nd decimal places by scaling, Math.Round, and scaling back: 1.23456 with nd
		/// 2 becomes 123.456, then 123, then 1.23. Math.Round rounds exact halves to even.
		/// </summary>
		private double _Round(double n, int nd)
		{
			double divider = Math.Pow(10, nd);
			double res = Math.Round(n * divider)/divider;
            return res;
		}

		/// <summary>
		/// Normalises prices so that the equality tests between DOM levels and the stepped ladder
		/// prices are not upset by floating-point residue.
		/// </summary>
		private double GetPrice(double price, int num_digs)
		{
			double dnew = _Round(price, num_digs);
			return dnew;
		}

        /// <summary>
        /// Fills contract ID, local receive time (UTC) and the contract's current price; the
        /// overload below does the same for callers without a ref variable.
        /// </summary>
        private void GetRTData(ref OEC.API.Contract Contract, ref OECRTData RTData)
        {
            RTData.m_ContractID = Contract.ToString();

			RTData.m_LastTimeLocal = DateTime.UtcNow;

            OEC.API.Price cur_price = Contract.CurrentPrice;

            GetRTData(ref cur_price, ref RTData);
		}

        void GetRTData(OEC.API.Contract Contract, ref OECRTData RTData)
        {
            RTData.m_ContractID = Contract.ToString();

			RTData.m_LastTimeLocal = DateTime.UtcNow;

			OEC.API.Price cur_price = Contract.CurrentPrice;

            GetRTData(ref cur_price, ref RTData);
        }

        /// <summary>
        /// Rebuilds a price ladder of at most 10 rows from the DOM. The row count is the wider of
        /// the ask and bid spans in ticks, plus one. For example, tick 0.25 with asks 100.00 to
        /// 100.75 spans 3 ticks, giving 4 rows. Row i shows ask StartAsk + i ticks and bid StartBid
        /// − i ticks. Levels at a row's price add their sizes, and rows with no size on either side
        /// are sent as deletes. Exceptions are swallowed.
        /// </summary>
        void oecClient1_OnDOMChanged(OEC.API.Contract Contract)
        {
            try
            {
                OECRTData RTData = new OECRTData();
                GetRTData(ref Contract, ref RTData);

                bool bZeroVolUpd = false;
                if (CurDOMPrices.ContainsKey(RTData.m_ContractID))
                {
                    // A change in total volume since the previous DOM callback means a trade
                    // happened, so the update rows below also carry the last-trade size.
                    bZeroVolUpd = ((OECRTData)CurDOMPrices[RTData.m_ContractID]).m_TotalVol != RTData.m_TotalVol;
                    
                }
                CurDOMPrices[RTData.m_ContractID] = RTData;
                double MinTick = Contract.TickSize;
                int NumDigits = GetNumDigits(MinTick);

                double TotalTicks = (Contract.DOM.AskLevels.Length > 0) ?
                        Math.Abs(GetPrice(Contract.DOM.AskLevels[Contract.DOM.AskLevels.Length - 1], NumDigits) -
                        GetPrice(Contract.DOM.AskLevels[0], NumDigits)) / MinTick : 0;

                TotalTicks = Math.Max(TotalTicks, (Contract.DOM.BidLevels.Length > 0) ?
                        Math.Abs(GetPrice(Contract.DOM.BidLevels[Contract.DOM.BidLevels.Length - 1], NumDigits) -
                        GetPrice(Contract.DOM.BidLevels[0], NumDigits)) / MinTick : 0);

                TotalTicks = Math.Round(TotalTicks);

                // Capped at 10 rows.
                int TotalRows = Math.Min(((int)TotalTicks) + 1, 10);

				if (TotalRows < 1)
				{
					return;
				}

                OECDOMRowArr rows = new OECDOMRowArr();
                rows.Id = new int[TotalRows];
                rows.MarketMaker = new string[TotalRows];
                rows.Ask = new double[TotalRows];
                rows.AskSize = new float[TotalRows];
                rows.BestAsk = new double[TotalRows];
                rows.AskTime = new DateTime[TotalRows];
                rows.Bid = new double[TotalRows];
                rows.BidSize = new float[TotalRows];
                rows.BestBid = new double[TotalRows];
                rows.BidTime = new DateTime[TotalRows];
                rows.Last = new double[TotalRows];
                rows.LastSize = new float[TotalRows];
                rows.Operation = new E_DOMOperation[TotalRows];
                rows.Flags = new int[TotalRows];
                rows.bDepthL2 = new short[TotalRows];

                // -1 marks an empty side; that side's columns then stay at zero because its index
                // never passes the length check.
                double StartAskPrice = (Contract.DOM.AskLevels.Length > 0) ? GetPrice(Contract.DOM.AskLevels[0], NumDigits) : -1;
                double StartBidPrice = (Contract.DOM.BidLevels.Length > 0) ? GetPrice(Contract.DOM.BidLevels[0], NumDigits) : -1;
                int IndexAsk = 0, IndexBid = 0;

                for (int i = 0; i < TotalRows; i++)
                {
                    // Zero flags means the row has not been started; when a row is revisited for a
                    // duplicate price level its flags are non-zero, so sizes already added are
                    // kept.
                    if (rows.Flags[i] == 0)
                    {
                        ResetDOMRow(ref rows, i);
                        rows.Id[i] = i;
                        rows.Flags[i] = (int)E_DOMFields.DOM_Flags_L2_Operation;
                    }
					bool NextAsk = false, NextBid = false;
                    if (IndexAsk < Contract.DOM.AskLevels.Length)
                    {
                        rows.Ask[i] = StartAskPrice;
                        rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_Ask_Price;
                        if (GetPrice(Contract.DOM.AskLevels[IndexAsk], NumDigits) == StartAskPrice)
                        {
                            rows.AskSize[i] += (int)Contract.DOM.AskSizes[IndexAsk];
                            if (Contract.DOM.AskExchanges[IndexAsk] != null)
                            {
                                rows.MarketMaker[i] = Contract.DOM.AskExchanges[IndexAsk];
                            }
                            rows.AskTime[i] = Contract.DOM.LastUpdate;
                            rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_BestAsk_Source | (int)E_DOMFields.DOM_Flags_BestAsk_Time;
                            IndexAsk++;
							NextAsk = true;
						}
                    }
                    if (IndexBid < Contract.DOM.BidLevels.Length)
                    {
                        rows.Bid[i] = StartBidPrice;
                        rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_Bid_Price;
                        if (GetPrice(Contract.DOM.BidLevels[IndexBid], NumDigits) == StartBidPrice)
                        {
                            rows.BidSize[i] += (int)Contract.DOM.BidSizes[IndexBid];
                            if (Contract.DOM.BidExchanges[IndexBid] != null)
                            {
                                rows.MarketMaker[i] = Contract.DOM.BidExchanges[IndexBid];
                            }
                            rows.BidTime[i] = Contract.DOM.LastUpdate;
                            rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_BestBid_Source | (int)E_DOMFields.DOM_Flags_BestBid_Time;
                            IndexBid++;
							NextBid = true;
						}
                    }

                    // A row with size on either side is an update, otherwise a delete.
                    rows.Operation[i] = (E_DOMOperation)((0 != rows.AskSize[i] || 0 != rows.BidSize[i]) ? (int)E_DOMOperation.DOMUpdate : (int)E_DOMOperation.DOMDelete);

                    if (E_DOMOperation.DOMUpdate == rows.Operation[i])
                    {
						rows.BestAsk[i] = GetPrice(RTData.m_Ask, NumDigits);
                        if (rows.BestAsk[i] > 0)
                        {
                            rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_BestAsk_Price;
                        }
						rows.BestBid[i] = GetPrice(RTData.m_Bid, NumDigits);
                        if (rows.BestBid[i] > 0)
                        {
                            rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_BestBid_Price;
                        }
						rows.Last[i] = GetPrice(RTData.m_Last, NumDigits);
                        if (rows.Last[i] > 0)
                        {
                            rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_Last_Price;
                        }
                        if (bZeroVolUpd)
						{
                            rows.LastSize[i] = RTData.m_LastVol;
                            rows.Flags[i] |= (int)E_DOMFields.DOM_Flags_Last_Size;
						}
                    }
                    // If the next level repeats the price just used, i-- makes the loop revisit
                    // this row and add that level's size to it. The row price only advances when
                    // no duplicate follows.
                    if (NextAsk && IndexAsk < Contract.DOM.AskLevels.Length &&
                            GetPrice(Contract.DOM.AskLevels[IndexAsk], NumDigits) == StartAskPrice)
                    {
                        i--;
                    }
                    else if (NextBid && IndexBid < Contract.DOM.BidLevels.Length &&
                        GetPrice(Contract.DOM.BidLevels[IndexBid], NumDigits) == StartBidPrice)
					{
						i--;
					}
					else
					{
						StartAskPrice += MinTick;
                        StartAskPrice = GetPrice(StartAskPrice, NumDigits);

						StartBidPrice -= MinTick;
                        StartBidPrice = GetPrice(StartBidPrice, NumDigits);
					}
                }

                OnDOMChanged(Contract.ToString(), rows);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// A balance change republishes every account and position with the changed currency.
        /// </summary>
        void oecClient1_OnBalanceChanged(Account Account, Currency Currency)
        {
            RefreshMP(Currency);
        }

        /// <summary>
        /// Only status records update the CurPrices cache; every record, tick or bar, goes into the
        /// real-time buffer.
        /// </summary>
        void OnRTTick(ref OECRTData RTData)
        {
            if (OECSubscrType.SubscrType_Status == RTData.m_SubscrType)
            {
                CurPrices[RTData.m_ContractID] = RTData;
            }
			AddRTTick(ref RTData);
        }

		/// <summary>
		/// Runs only when the host listens for prices. It buffers a status snapshot and, for
		/// contracts without a live tick feed, a second copy typed TickFromStatus.
		/// </summary>
		void oecClient1_OnPriceChanged(OEC.API.Contract Contract, OEC.API.Price Price)
		{
			if (OnPriceChanged != null)
			{
				OECRTData RTData = new OECRTData();
				GetRTData(ref Contract, ref RTData);
                OnRTTick(ref RTData);
				if (!SubscrRTContr.ContainsKey(RTData.m_ContractID))
				{
					RTData.m_SubscrType = OECSubscrType.SubscrType_TickFromStatus;
                    OnRTTick(ref RTData);
				}
			}
		}

		/// <summary>
		/// Non-updatable data is tick history: it is answered only for IDs in HistReqIDs, with the
		/// host's ID and 32-bit volumes. Updatable data is handled only when it comes from the
		/// current tick subscription and holds exactly one tick. A status snapshot stamped with the
		/// tick time goes first, the contract is marked tick-fed, and then the tick is sent as a
		/// real-time record.
		/// </summary>
		void oecClient1_OnTicksReceived(OEC.API.Subscription Subscr, OEC.API.Ticks Ticks)
        {         
			if (OnTicksReceived == null || Ticks == null || Subscr == null)
			{
				return;
			}
			if (!Subscr.Updatable)
			{
				Log("OnTicksReceived ID= " + Subscr.ID);
			}
			if (!Subscr.Updatable)
			{
				if (!HistReqIDs.ContainsKey(Subscr.ID))
				{
					return;
				}
				OECDataInfo HistoryInfo = new OECDataInfo();
				HistoryInfo.m_Type = OECHistoryType.TickHistory;
				HistoryInfo.m_Contract = Subscr.Contract.ToString();
				HistoryInfo.m_bUpdatable = Subscr.Updatable;
				OECTickData RTData = new OECTickData();
				RTData.m_Time = Ticks.Timestamps;
				int nlen = Ticks.Prices.GetLength(0);
				RTData.m_Price = new double[nlen];
				RTData.m_Size = new int[nlen];
				Log("OnTicksReceived Contr= " + HistoryInfo.m_Contract + " count= " + nlen);
				for (int i = 0; i < nlen; i++)
				{
					RTData.m_Price[i] = Ticks.Prices[i];
					RTData.m_Size[i] = (int)Ticks.Volumes32[i];
				}
				HistoryInfo.m_StartRange = Subscr.Start;
				HistoryInfo.m_EndRange = Subscr.End;
				HistoryInfo.m_ID = (int)HistReqIDs[Subscr.ID];
				OnTicksReceived(HistoryInfo, RTData);
			}
			else
			{
				string skey = Subscr.Contract.ToString();
				OEC.API.Subscription tick_subscr = GetTicksSubscription(skey);
				if (tick_subscr != null
					&& Subscr.ID == tick_subscr.ID
					&& 1 == Ticks.Timestamps.Length)
				{
					OECRTData RTData = new OECRTData();
					GetRTData(Subscr.Contract, ref RTData);
					RTData.m_SubscrType = OECSubscrType.SubscrType_Status;
					SubscrRTContr[skey] = skey;
					// The shortest of the three arrays bounds the loop, so arrays of unequal
					// length cannot be read past their end.
					int TicksLen = System.Math.Min(System.Math.Min(Ticks.Timestamps.Length, Ticks.Prices.Length), Ticks.Volumes.Length);
					if (TicksLen > 0)
					{
						RTData.m_LastTime = Ticks.Timestamps[0];
					}
					OnRTTick(ref RTData);
					for (int Index = 0; Index < TicksLen; Index++)
					{
						RTData.m_RTTick = true;
						RTData.m_LastTime = Ticks.Timestamps[Index];
						RTData.m_Last = Ticks.Prices[Index];
						RTData.m_LastVol = Ticks.Volumes[Index];
						RTData.m_SubscrType = OECSubscrType.SubscrType_Tick;
                        OnRTTick(ref RTData);
					}
				}
			}
		}

		/// <summary>
		/// Converts history bars into the host's column arrays with up/down volume and tick counts
		/// zeroed. Bars for IDs not in HistReqIDs are ignored.
		/// </summary>
		void OnBarsHistory(ref OEC.API.Subscription Subscr, ref OEC.API.Bar[] Bars, OECHistoryType HistType)
		{
			if (OnBarsReceived == null || Bars == null || Subscr == null)
			{
				return;
			}
			Log("OnBarsHistory ID= " + Subscr.ID);
			if (!HistReqIDs.ContainsKey(Subscr.ID))
			{
				return;
			}
			OECDataInfo HistoryInfo = new OECDataInfo();
			HistoryInfo.m_Type = HistType;
			OECBarData RTData = new OECBarData();
			HistoryInfo.m_Contract = Subscr.Contract.ToString();
			HistoryInfo.m_bUpdatable = false;
		    
			Log("OnBarsHistory Contr= " + HistoryInfo.m_Contract + " count= " + Bars.Length);
			RTData.m_Time = new DateTime[Bars.Length];
			RTData.m_Open = new double[Bars.Length];
			RTData.m_High = new double[Bars.Length];
			RTData.m_Low = new double[Bars.Length];
			RTData.m_Close = new double[Bars.Length];
			RTData.m_Volume = new double[Bars.Length];
            RTData.m_UpVolume = new double[Bars.Length];
            RTData.m_DownVolume = new double[Bars.Length];
            RTData.m_Ticks = new int[Bars.Length];
            RTData.m_UpTicks = new int[Bars.Length];
            RTData.m_DownTicks = new int[Bars.Length];

			for (int i = 0; i < Bars.Length; i++)
			{
				RTData.m_Time[i] = Bars[i].Timestamp;
				RTData.m_Open[i] = Bars[i].Open;
				RTData.m_High[i] = Bars[i].High;
				RTData.m_Low[i] = Bars[i].Low;
				RTData.m_Close[i] = Bars[i].Close;
				RTData.m_Volume[i] = Bars[i].Volume;
                RTData.m_UpVolume[i] = 0;
                RTData.m_DownVolume[i] = 0;
                RTData.m_Ticks[i] = 0;
                RTData.m_UpTicks[i] = 0;
                RTData.m_DownTicks[i] = 0;
			}
			HistoryInfo.m_StartRange = Subscr.Start;
			HistoryInfo.m_EndRange = Subscr.End;
			HistoryInfo.m_ID = (int)HistReqIDs[Subscr.ID];
			OnBarsReceived(HistoryInfo, RTData);	
        }

		/// <summary>
		/// Non-updatable daily bars go to the day-history path and other history to minute history.
		/// Live bars are used only from the stored 1-minute subscription, one bar per update. Each
		/// is sent with its timestamp plus one minute, so a bar stamped at 10:00 is reported at
		/// 10:01.
		/// </summary>
		void oecClient1_OnBarsReceived(OEC.API.Subscription Subscr, OEC.API.Bar[] Bars)
		{
			if (!Subscr.Updatable)
			{
				if (SubscriptionType.DailyBars == Subscr.Type) 
				{
					oecClient1_OnHistoryReceived(Subscr, Bars);
					return;
				}
				if (OnBarsReceived != null && Bars != null)
				{
					OnBarsHistory(ref Subscr, ref Bars, OECHistoryType.MinuteHistory);
				}
			}
			else
			{
				string skey = Subscr.Contract.ToString();
				OEC.API.Subscription bar_subscr = GetMinutesSubscription(skey);

				if (bar_subscr != null
					&& Subscr.ID == bar_subscr.ID
					&& 1 == Bars.Length)
				{
					TimeSpan barsInterval = new TimeSpan(0, 1, 0);
					for (int Index = 0; Index < Bars.Length; Index++)
					{
						OECRTData RTData = new OECRTData();
						RTData.m_ContractID = skey;
						RTData.m_LastTimeLocal = DateTime.UtcNow;
						RTData.m_LastTime = Bars[Index].Timestamp + barsInterval;
						RTData.m_Open = Bars[Index].Open;
						RTData.m_High = Bars[Index].High;
						RTData.m_Low = Bars[Index].Low;
						RTData.m_Last = Bars[Index].Close;
						RTData.m_TotalVol = (int)(Bars[Index].Volume64);
						RTData.m_RTTick = true;
						// TimeSpan.Minutes is the minutes component, which equals the interval for
						// the 1-minute subscriptions stored here.
						RTData.m_Interval = bar_subscr.Interval.Minutes;
						RTData.m_SubscrType = OECSubscrType.SubscrType_Minute;
                        RTData.m_UpVol = (int)Bars[Index].UpVolume;
                        RTData.m_DownVol = (int)Bars[Index].DownVolume;
                        RTData.m_UpTicks = (int)Bars[Index].UpTicks;
                        RTData.m_DownTicks = (int)Bars[Index].DownTicks;
						OnRTTick(ref RTData);
					}
				}
			}		
		}

        /// <summary>
        /// Daily history arrives here and is reported to the host as DayHistory.
        /// </summary>
        void oecClient1_OnHistoryReceived(OEC.API.Subscription Subscr, OEC.API.Bar[] Bars)
        {
            if (OnBarsReceived != null && Bars != null)
            {
                OnBarsHistory(ref Subscr, ref Bars, OECHistoryType.DayHistory);
            }
        }

        /// <summary>
        /// Only errors whose text contains "subscription limit" (in any case, via ToUpper) reach
        /// the host; all other API errors are dropped.
        /// </summary>
        void oecClient1_OnError(Exception ex)
        {
            string shortagemsg = ex.Message.ToUpper();
            bool bShortageMsg = shortagemsg.Contains(@"SUBSCRIPTION LIMIT");
            if (bShortageMsg)
            {
                if (OnError != null)
				OnError(ex.Message);
            }
        }

        void oecClient1_OnUserMessage(User User, string Message)
        {
        }

        void oecClient1_OnUserStatusChanged(User Status)
        {        
        }


        /// <summary>
        /// Each received contract is sent to the host as a typed record plus a ready status. A
        /// contract new to the cache is added, also sent as a BaseContract record, and any waiting
        /// subscription for it is retried. The wait table is enumerated through a clone because
        /// successful retries remove entries from it.
        /// </summary>
        void OnRecvContract(ref OEC.API.Contract c, OECContractData ContractData, OECContractType Type, ref System.Collections.Hashtable ContrList)
        {
            ContractData.m_Type = Type;
            OnContractData(ContractData);
            string strContr = c.ToString();
            OnContractStatus(strContr, strContr, true);
            if (ContrList[c.ToString()] == null)
            {
                ContrList.Add(c.ToString(), c);                
                ContractData.m_Type = OECContractType.BaseContract;
                OnContractData(ContractData);
                
                System.Collections.Hashtable clone = (System.Collections.Hashtable)m_WaitSubscriptions.Clone();
				foreach (string skey in clone.Keys)
				{
					SSubscriptionInfo subscr_info = (SSubscriptionInfo)m_WaitSubscriptions[skey];
					if (c.ToString() == subscr_info.m_SubscrInfo.m_Contract
						&& RES_OK == Subscribe(subscr_info.m_SubscrInfo))
					{
						m_WaitSubscriptions.Remove(skey);
					}
				}
            }
        }


        void GetContrData(ref OEC.API.Contract c, ref OECContractData ContractData)
        {
            ContractData.m_Symbol = c.Symbol;
            ContractData.m_BaseSymbol = c.BaseSymbol;
            int NdxSep = ContractData.m_BaseSymbol.IndexOf(":");
            if (-1 != NdxSep)
            {
                ContractData.m_BaseSymbol = ContractData.m_BaseSymbol.Substring(0, NdxSep);            
            }
            ContractData.m_Description = c.Name;
            ContractData.m_ExpDate = c.ExpirationDate;
            ContractData.m_Exchange = c.Exchange.ToString();
            if (ContractData.m_Exchange == "<none>")
                ContractData.m_Exchange = "UNDEF";
            ContractData.m_PriceScale = c.PriceFormat;
            ContractData.m_TickSize = c.TickSize;
            ContractData.m_ContrSize = c.ContractSize;
            ContractData.m_Strike = c.Strike;
            ContractData.m_bPut = c.Put;
        }

        /// <summary>
        /// Kinds without their own host type, Commodity included, are reported as futures.
        /// </summary>
        OECContractType GetContractType(ContractKind ck)
        {
            switch (ck)
            {
                case ContractKind.Future:
                    return OECContractType.FutureContract;
                case ContractKind.Option:
                    return OECContractType.OptionContract;
                case ContractKind.Forex:
                    return OECContractType.ForexContract;
                case ContractKind.Stock:
                    return OECContractType.EquityContract;
                case ContractKind.Index:
                    return OECContractType.IndexContract;
                default:
                    return OECContractType.FutureContract;
            }
        }

        /// <summary>
        /// An empty result for an undefined-kind lookup sends the host a not-found record (ID -1)
        /// under each of six kinds and records the symbol in NullContractList, which ends further
        /// lookups from GetContractByString. Otherwise each contract is routed by its base
        /// contract's kind into the matching cache; other kinds are ignored.
        /// </summary>
        void oecClient1_OnSymbolLookupEvent(SymbolLookupCriteria Criteria, ContractList ContrList)
        {
            if (0 == ContrList.Count && Criteria.ContractKinds.Has(ContractKind.Undefined))
            {
                OECContractData ContractData = new OECContractData();
                ContractData.m_BaseSymbol = ContractData.m_Symbol = Criteria.SearchText;
                ContractData.m_ID = INVALID_INDEX_ID;
                ContractKindList kind_list = new ContractKindList();
                kind_list.Add(ContractKind.Stock);
                kind_list.Add(ContractKind.Index);
                kind_list.Add(ContractKind.Future);
                kind_list.Add(ContractKind.Option);
                kind_list.Add(ContractKind.Commodity);
                kind_list.Add(ContractKind.Forex);

                foreach (ContractKind kind in kind_list)
                {
                    ContractData.m_Type = GetContractType(kind);
                    OnContractData(ContractData);
                }
                NullContractList[ContractData.m_Symbol] = ContractData;
            }
            else
            {
                Log("OnSymbolLookupEvent: " + Criteria.SearchText + " count= " + ContrList.Count);
                OECContractData ContractData = new OECContractData();
                foreach (OEC.API.Contract c in ContrList.Values)
                {
                    OEC.API.Contract current = c;
                    GetContrData(ref current, ref ContractData);
                    switch (c.BaseContract.ContractKind)
                    {
                        case ContractKind.Future:
                            OnRecvContract(ref current, ContractData, OECContractType.FutureContract, ref oecFutureContractList);
                            break;
                        case ContractKind.Option:
                            OnRecvContract(ref current, ContractData, OECContractType.OptionContract, ref oecOptionContractList);
                            break;
                        case ContractKind.Forex:
                            OnRecvContract(ref current, ContractData, OECContractType.ForexContract, ref oecForexContractList);
                            break;
                        case ContractKind.Stock:
                            OnRecvContract(ref current, ContractData, OECContractType.EquityContract, ref oecEquityContractList);
                            break;
                        case ContractKind.Index:
                            OnRecvContract(ref current, ContractData, OECContractType.IndexContract, ref oecIndexContractList);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Answers RequestContracts for one base contract; every contract in it is routed by the
        /// base contract's kind.
        /// </summary>
        void oecClient1_OnContractsChanged(OEC.API.BaseContract bc)
        {
            OECContractData ContractData = new OECContractData();
            foreach (OEC.API.Contract c in bc.Contracts.Values)
            {
                OEC.API.Contract current = c;
                GetContrData(ref current, ref ContractData);
                switch (bc.ContractKind)
                {
                    case ContractKind.Future:
                        OnRecvContract(ref current, ContractData, OECContractType.FutureContract, ref oecFutureContractList);
                        break;
                    case ContractKind.Option:
                        OnRecvContract(ref current, ContractData, OECContractType.OptionContract, ref oecOptionContractList);
                        break;
                    case ContractKind.Forex:
                        OnRecvContract(ref current, ContractData, OECContractType.ForexContract, ref oecForexContractList);
                        break;
                    case ContractKind.Stock:
                        OnRecvContract(ref current, ContractData, OECContractType.EquityContract, ref oecEquityContractList);
                        break;
                    case ContractKind.Index:
                        OnRecvContract(ref current, ContractData, OECContractType.IndexContract, ref oecIndexContractList);
                        break;
                }
            }
        }

        /// <summary>
        /// Works only for orders already in IntOrderIDList. A market order (type value 0) with no
        /// version reports its average fill price as both prices. BuyToCover counts as a buy and
        /// every order is flagged as an entry. Type and flags are cast numerically through long.
        /// </summary>
        private bool GetOrderBaseData(ref OEC.API.Order Order, OEC.API.Version Ver, ref OECOrderBaseData OrdBaseData)
        {
            bool ret = false;
            
                if (IntOrderIDList.ContainsKey(Order))
                {
                    OrdBaseData.m_IntOrderID = ((CIntOrderInfo)(IntOrderIDList[Order])).m_IntOrderID;
                    OrdBaseData.m_BrokerOrderID = Order.ID;

                    OrdBaseData.m_Contract = Order.Contract.ToString();
                    OrdBaseData.m_Account = Order.Account.ToString();
                    OrdBaseData.m_FilledQuantity = Order.Fills.TotalQuantity;
                    OrdBaseData.m_AvgPrice = Order.Fills.AvgPrice;
                    OrdBaseData.m_TotalQuantity = Order.Quantity;
                    OrdBaseData.m_IsEntry = true;
                    OrdBaseData.m_IsBuy = (Order.Side == OrderSide.Buy || OrderSide.BuyToCover == Order.Side);

                    OrdBaseData.m_Type = (OECOrderType)((int)(long)Order.Type);
                    if (null == Ver)
                    {
                        if (0 == (int)OrdBaseData.m_Type)
                        {
                            OrdBaseData.m_Price = Order.Fills.AvgPrice;
                            OrdBaseData.m_Price2 = Order.Fills.AvgPrice;
                        }
                        else
                        {
                            OrdBaseData.m_Price = Order.Price;
                            OrdBaseData.m_Price2 = Order.Price2;
                        }
                    }
                    else
                    {
                        OrdBaseData.m_Price = Ver.Price;
                        OrdBaseData.m_Price2 = Ver.Price2;
                    }

                    OrdBaseData.m_Flags = (OECOrderTIF)((int)(long)Order.Flags);               

                    ret = true;
                }
            
            return ret;
        }

		/// <summary>
		/// Reads the host ID that GetOrderDraftByParams wrote into Comments. Text that is not a
		/// number, or is 0, falls back to the broker ID: "57" gives 57, "" gives Order.ID.
		/// </summary>
		private int GetIntOrderID(ref OEC.API.Order Order)
        {
            int ret = 0;
            int.TryParse(Order.Comments, out ret);
            if (0 == ret)
            {
                ret = Order.ID;
            }
			return ret;
		}

        /// <summary>
        /// First relinks the object through CheckOrderObj and uses the tracked data if that
        /// succeeds. An untracked order with a negative ID is not reported. Any other untracked
        /// order is described from its own fields and registered in both maps under its parsed host
        /// ID.
        /// </summary>
        private bool GetManualOrderBaseData(ref OEC.API.Order Order, OEC.API.Version Ver, ref OECOrderBaseData OrdBaseData)
        {
			CheckOrderObj(ref Order);
			if (GetOrderBaseData(ref Order, Ver, ref OrdBaseData))
			{			
				return true;
			}
            if (Order.ID < 0)
            {
                return false;
            }        
			OrdBaseData.m_IntOrderID = GetIntOrderID(ref Order);
			OrdBaseData.m_BrokerOrderID = Order.ID;

			OrdBaseData.m_Contract = Order.Contract.ToString();
			OrdBaseData.m_Account = Order.Account.ToString();
			OrdBaseData.m_FilledQuantity = Order.Fills.TotalQuantity;
			OrdBaseData.m_AvgPrice = Order.Fills.AvgPrice;
			OrdBaseData.m_TotalQuantity = Order.Quantity;
			OrdBaseData.m_IsEntry = true;
			OrdBaseData.m_IsBuy = (Order.Side == OrderSide.Buy || OrderSide.BuyToCover == Order.Side);

			OrdBaseData.m_Type = (OECOrderType)((int)(long)Order.Type);
			if (null == Ver)
			{
				if (0 == (int)OrdBaseData.m_Type)
				{
					OrdBaseData.m_Price = Order.Fills.AvgPrice;
					OrdBaseData.m_Price2 = Order.Fills.AvgPrice;
				}
				else
				{
					OrdBaseData.m_Price = Order.Price;
					OrdBaseData.m_Price2 = Order.Price2;
				}
			}
			else
			{
				OrdBaseData.m_Price = Ver.Price;
				OrdBaseData.m_Price2 = Ver.Price2;
			}

			OrdBaseData.m_Flags = (OECOrderTIF)((int)(long)Order.Flags);

			IntOrderIDList[Order] = new CIntOrderInfo(OrdBaseData.m_IntOrderID);
			IntOrderList[OrdBaseData.m_IntOrderID] = Order;

			return true;
        }

        /// <summary>
        /// A modification being sent is reported as PendingModification. A failed modify or cancel
        /// on an order that is not final is reported as Accepted, with the failure comment as text.
        /// </summary>
        void oecClient1_OnCommandUpdated(OEC.API.Order Order, Command Command)
        {                
            LogOrderEvent(Order, "OnCommandUpdated", "Command= " + Command + " Type= " + Command.Type + " State= " + Command.State);
            if (CommandType.Modify == Command.Type)
            {
                switch (Command.State)
                {
                    case CommandState.Sending:
                        OnNewOrderState(ref Order, null, OrderState.PendingModification, OrderState.PendingModification, "");
                        break;
                    case CommandState.Success:
                        break;
                    case CommandState.Failed:
                        if (Order.IsFinalState) break;
                        OnNewOrderState(ref Order, null, OrderState.Accepted, OrderState.PendingModification, Command.ResultComments);
                        break;
                }
            }
            if (CommandType.Cancel == Command.Type)
            {
                switch (Command.State)
                {
                    case CommandState.Failed:
                        if (Order.IsFinalState) break;
                        OnNewOrderState(ref Order, null, OrderState.Accepted, OrderState.PendingModification, Command.ResultComments);
                        break;
                }
            }
        }

        /// <summary>
        /// Reports the fill for any order the proxy can identify, then updates its completion
        /// bookkeeping; a full fill marks it complete, which stops the delayed synthetic final
        /// status.
        /// </summary>
        void oecClient1_OnOrderFilled(OEC.API.Order Order, Fill Fill)
        {
            LogOrderEvent(Order, "OnOrderFilled", "FillPrice= " + Fill.Price + " FillQty= " + Fill.Quantity);
            OECOrderFilledEvent OrdFillEvent = new OECOrderFilledEvent();
            if (GetManualOrderBaseData(ref Order, null, ref OrdFillEvent.m_BaseData))
            {
                OrdFillEvent.m_OrderFill.m_Active = Fill.Active;
                OrdFillEvent.m_OrderFill.m_Comments = Fill.Comments;
                OrdFillEvent.m_OrderFill.m_Commission= Fill.Commission;
                OrdFillEvent.m_OrderFill.m_Price = Fill.Price;
                OrdFillEvent.m_OrderFill.m_Quantity = Fill.Quantity;
                OrdFillEvent.m_OrderFill.m_Timestamp = Fill.Timestamp;
                OnOrderFilled(OrdFillEvent);
                UpdateCompleteTime(ref Order, true, false);
			}
        }


        /// <summary>
        /// Moves the state watermark forward to this order's newest state time, never backward.
        /// </summary>
        void UpdateLastOrderStateTime(ref OEC.API.Order Order)
        { 
            if(Order.States != null && Order.States.Count > 0)
            {
                DateTime ordDate = Order.States.Current.Timestamp;
                if(ordDate > m_LastOrderStateTime)
                { 
                    m_LastOrderStateTime = ordDate;
                }
            }
        }

        /// <summary>
        /// A P&amp;L replay republishes balances and positions with the cached or first-balance
        /// currency. An order replay reports each order that is not final with its current state as
        /// both new and old state.
        /// </summary>
        void Replay(OECReplayType ReplayType)
        {        
            if (OECReplayType.ReplayType_PnL == ReplayType || OECReplayType.ReplayType_All == ReplayType)
            {
                RefreshMP(null);
            }
            if (OECReplayType.ReplayType_Orders == ReplayType || OECReplayType.ReplayType_All == ReplayType)
            {
                foreach (OEC.API.Order Order in oecClient1.Orders.Values)
                {
                    OEC.API.Order CurOrder = Order;
                    if (!CurOrder.IsFinalState)
                    {
                        OnManualOrderState(ref CurOrder, Order.CurrentState, Order.CurrentState);                    
                    }
                }
            }          
        }

		/// <summary>
		/// Only schedules the replay; CheckNeedReplay runs it on the timer after the countdown.
		/// </summary>
		public int StartReplay(OECReplayType ReplayType)
        {
			ReplayTimeout = REPLAY_TIMEOUT;
            if (OECReplayType.ReplayType_PnL == ReplayType || OECReplayType.ReplayType_All == ReplayType)
            {
                bNeedReplayPnL = true;
            }
            if (OECReplayType.ReplayType_Orders == ReplayType || OECReplayType.ReplayType_All == ReplayType)
            {
                bNeedReplayOrders = true;
            }
			return RES_OK;
		}

        /// <summary>
        /// After a reconnect the client hands out new Order objects. Each tracked old object is
        /// rekeyed to the new one with the same broker ID in both maps. A tracked order with no
        /// counterpart that has not been completed gets a completion time, so SendCompleteStatus
        /// finalises it. The loop walks a clone because it rewrites IntOrderIDList.
        /// </summary>
        void UpdateOrderObjs()
        {
            try
            {                
				System.Collections.Hashtable clone = (System.Collections.Hashtable)IntOrderIDList.Clone();
                foreach (OEC.API.Order o1 in clone.Keys)
                {
                    CIntOrderInfo info = (CIntOrderInfo)IntOrderIDList[o1];
                    int IntOrderID = info.m_IntOrderID;
                    bool bExists = false;
                    foreach (OEC.API.Order o2 in oecClient1.Orders.Values)
                    {
                        if (o1.ID == o2.ID)
                        {
                            IntOrderIDList.Remove(o1);
                            IntOrderList.Remove(IntOrderID);
                            IntOrderIDList[o2] = info;
                            IntOrderList[IntOrderID] = o2;
                            bExists = true;
                            break;
                        }
                    }
                    if (!bExists)
                    {
                        if (!info.m_CompleteStatus)
                        {
                            OEC.API.Order Order = o1;

                            Log("-- SET COMPLETE TIME ID= " + Order.ID + " IsFinal= " + Order.IsFinalState);
                            SetCompleteTime(ref Order);
                        }
                    }
                }
			
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// For each order, the first Filled or Cancelled state at or after the watermark sets a
        /// completion time if none exists yet. The watermark then advances to the newest such state
        /// whose time was actually set.
        /// </summary>
        void UpdateOrderStates()
        { 
			DateTime maxdate = new DateTime(0);
            foreach (OEC.API.Order Order in oecClient1.Orders.Values)
            {
                foreach (State state in Order.States.Values)
                {
                    if (state.Timestamp >= m_LastOrderStateTime)
                    {
                        OEC.API.Order draft_order = Order;

                        if (OrderState.Filled == state.OrderState || OrderState.Cancelled == state.OrderState)
                        {
                            if (SetCompleteTime(ref draft_order))
                            {
                                if (state.Timestamp > maxdate)
                                {
                                    maxdate = state.Timestamp;
                                }
                            }
                            break;
                        }
                    }
                }
            }
			if (maxdate > m_LastOrderStateTime) {
				m_LastOrderStateTime = maxdate;
			}
        }

        /// <summary>
        /// States are cast numerically between the API and host enums, so both must use the same
        /// values.
        /// </summary>
        void OnManualOrderState(ref OEC.API.Order Order, OrderState NewOrderState, OrderState OldOrderState)
        {
            OECOrderStateEvent OrderStateEvent = new OECOrderStateEvent();
            if (GetManualOrderBaseData(ref Order, null, ref OrderStateEvent.m_BaseData))
            {
                OrderStateEvent.m_OrderState = (OECOrderState)NewOrderState;
                OrderStateEvent.m_OldOrderState = (OECOrderState)OldOrderState;
                OrderStateEvent.m_Text = "";
                if (Order.States.Count > 0)
                {
                    OrderStateEvent.m_Text = Order.States.Current.Comments;
                }
                OnOrderState(OrderStateEvent);
            }
        }
        
		/// <summary>
		/// Per-order bookkeeping: the host ID; whether the order is complete (fully filled, or its
		/// final status was sent); the UTC time it reached a final state, with zero meaning not
		/// yet; and whether it was cancelled, which shortens the wait.
		/// </summary>
		public class CIntOrderInfo
		{
			public CIntOrderInfo(int IntOrderID)
			{
				m_IntOrderID = IntOrderID;
				m_CompleteStatus = false;
				m_Cancelled = false;
			}

			/// <summary>
			/// Marshalled as a 4-byte integer when passed through COM.
			/// </summary>
			[MarshalAs(UnmanagedType.I4)]
			public int m_IntOrderID;

			public bool m_CompleteStatus;

			public DateTime m_CompleteTime;

			public bool m_Cancelled;
		}

        /// <summary>
        /// A completion time in the future is clamped to now. After 1 s for cancelled orders or 10
        /// s otherwise, the host gets one final state: Filled if the quantity is fully filled, else
        /// Cancelled. The order is then removed from both maps. A cancel at T is thus reported on
        /// the first tick after T+1 s. Orders already flagged complete are neither reported nor
        /// removed here.
        /// </summary>
        void SendCompleteStatus()
        {
			DateTime dt = DateTime.UtcNow;

			System.Collections.Hashtable remove_order_objs = new System.Collections.Hashtable();
			foreach(OEC.API.Order o in IntOrderIDList.Keys)
			{
				CIntOrderInfo info = (CIntOrderInfo)IntOrderIDList[o];
				double WaitSeconds = info.m_Cancelled ? 1 : 10;
				if(!info.m_CompleteStatus && info.m_CompleteTime > dt)
				{
					info.m_CompleteTime = dt;
				}
                else if (!info.m_CompleteStatus && info.m_CompleteTime.Ticks > 0 &&
                     dt > info.m_CompleteTime.AddSeconds(WaitSeconds))
				{
					LogOrderEvent(o, "SendFinalStatus", "CompleteTime= " + info.m_CompleteTime.Ticks);
					remove_order_objs[o] = info.m_IntOrderID;
					info.m_CompleteStatus = true;
                    OEC.API.Order ChangedOrder = o;
                    OrderState NewState = (ChangedOrder.Quantity == ChangedOrder.Fills.TotalQuantity ? OrderState.Filled : OrderState.Cancelled);
                    OnNewOrderState(ref ChangedOrder, null, NewState, NewState, "");
				}
			}

			// Removal happens after the loop because a Hashtable cannot be changed while it is
			// being enumerated.
			foreach(OEC.API.Order o in remove_order_objs.Keys)
			{
				IntOrderIDList.Remove(o);
			}
			foreach(int key in remove_order_objs.Values)
			{
				IntOrderList.Remove(key);
			}
        }

		/// <summary>
		/// An unknown object with the broker ID of a tracked order takes over that entry in both
		/// maps. Otherwise an order that is not final is registered under the ID parsed from its
		/// comments. Returns true only when the object was relinked or registered, so an already
		/// tracked object yields false.
		/// </summary>
		bool CheckOrderObj(ref OEC.API.Order Order)
		{
			bool bOk = false;
			if (!IntOrderIDList.ContainsKey(Order))
			{
				LogOrderEvent(Order, "CheckOrderObj", "UnknownOrder");
				foreach(OEC.API.Order o in IntOrderIDList.Keys)
				{
					if (o.ID == Order.ID)
					{
						LogOrderEvent(o, "FindPrevOrderObj", "");
						CIntOrderInfo info = (CIntOrderInfo)IntOrderIDList[o];
						int IntOrderID = info.m_IntOrderID;
						IntOrderIDList.Remove(o);
						IntOrderList.Remove(IntOrderID);
						IntOrderIDList[Order] = info;
						IntOrderList[IntOrderID] = Order;
						bOk = true;
						break;
					}
				}
				if (!bOk && !Order.IsFinalState)
				{
					LogOrderEvent(Order, "FindPrevSessOrderObj", "");
                    int IntOrderID = GetIntOrderID(ref Order);
					IntOrderIDList[Order] = new CIntOrderInfo(IntOrderID);
					IntOrderList[IntOrderID] = Order;
					bOk = true;
				}
			}
			return bOk;
		}

        /// <summary>
        /// With bUpdate false (the order just became Filled or Cancelled), the completion time is
        /// set to now and a cancel is flagged. With bUpdate true (a fill), the time is refreshed
        /// only if already set, restarting the wait, and a full fill marks the order complete.
        /// Returns whether the time was set.
        /// </summary>
        bool UpdateCompleteTime(ref OEC.API.Order Order, bool bUpdate, bool bCancelled)
        {
            bool ret = false;   
            LogOrderEvent(Order, "UpdateCompleteTime", "bUpdate= " + bUpdate + " bCancelled= " + bCancelled);
			CheckOrderObj(ref Order);
			if (IntOrderIDList.ContainsKey(Order))
			{
				UpdateLastOrderStateTime(ref Order);
				CIntOrderInfo info = (CIntOrderInfo)(IntOrderIDList[Order]);
				if (!bUpdate || info.m_CompleteTime.Ticks > 0)
				{
					info.m_CompleteTime = DateTime.UtcNow;
					if (bCancelled)
					{
						info.m_Cancelled = true;
					}
					ret = true;
				}
				if (bUpdate && Order.Quantity == Order.Fills.TotalQuantity)
				{
					info.m_CompleteStatus = true;
				}
				Log("CompleteStatus= " + info.m_CompleteStatus + " CompleteTime= " + info.m_CompleteTime.Ticks);
			}
            return ret;
        }

        /// <summary>
        /// Sets the completion time only if none exists yet; true when it did.
        /// </summary>
        bool SetCompleteTime(ref OEC.API.Order Order)
        {
            bool ret = false;      
            if (IntOrderIDList.ContainsKey(Order))
            {
            	CIntOrderInfo info = (CIntOrderInfo)(IntOrderIDList[Order]);
				if (info.m_CompleteTime.Ticks == 0)
				{
					info.m_CompleteTime = DateTime.UtcNow;
					ret = true;
				}
            }
            return ret;
        }

        /// <summary>
        /// Filled and Cancelled are not forwarded here; SendCompleteStatus reports them once the
        /// wait has passed. All other states go to the host at once.
        /// </summary>
        void oecClient1_OnOrderStateChanged(OEC.API.Order Order, OrderState OldOrderState)
        {
            LogOrderEvent(Order, "OnOrderStateChanged", "OldOrderState= " + OldOrderState);
            if (OrderState.Filled == Order.CurrentState || OrderState.Cancelled == Order.CurrentState)
            {
                UpdateCompleteTime(ref Order, false, OrderState.Cancelled == Order.CurrentState);
            }
            else
            {
                OnNewOrderState(ref Order, null, Order.CurrentState, OldOrderState, "");
            }
        }

        /// <summary>
        /// Cash is net liquidating value minus settled P&amp;L, and the reported net liquidating
        /// value adds open P&amp;L back. For example, NLV 10000, settled 200 and open 150 give cash
        /// 9800 and net liq 9950.
        /// </summary>
        void InitAccountValue(ref OECAvgPositionChangedEvent pos_event, Account Account)
        {
            pos_event.m_AccountCash = Account.TotalBalance.NetLiquidatingValue - Account.TotalBalance.SettlePnL;
            pos_event.m_AccountNetLiq = pos_event.m_AccountCash + Account.TotalBalance.OpenPnL;
            pos_event.m_AccountOpenPL = Account.TotalBalance.OpenPnL;
        }

		/// <summary>
		/// Removes asterisks from both ends of the name: "USD*" becomes "USD".
		/// </summary>
		private string GetCurrencyName(string cur_text)
		{
			string ret = cur_text;
			ret = ret.Trim('*');
			return ret;
		}

        /// <summary>
        /// Sends up to two records. The account-level one (empty contract) goes only when a
        /// currency is known: the given one, else the cached one, else the first balance's. The
        /// position-level one follows, with empty contract and zero size when there is no position.
        /// </summary>
        void OnAccountChanged(Account Account, Position ContractPosition, Currency Currency)
        {
            OECAvgPositionChangedEvent pos_event = new OECAvgPositionChangedEvent();
            pos_event.m_Account = Account.ToString();
            pos_event.m_Contract = "";
            pos_event.m_Currency = "";
            
            InitAccountValue(ref pos_event, Account);

            if (Currency != null)
            {
                pos_event.m_Currency = GetCurrencyName(Currency.Name);
                AccountCurrencyList[pos_event.m_Account] = pos_event.m_Currency;
            }
            else 
            {
                if (AccountCurrencyList.ContainsKey(pos_event.m_Account))
                {
                    pos_event.m_Currency = (string)AccountCurrencyList[pos_event.m_Account];
                }
                else if (Account.Balances.Count > 0 && Account.Balances.First.Currency != null)
                {
                    pos_event.m_Currency = GetCurrencyName(Account.Balances.First.Currency.Name);
                }
            }
            if (pos_event.m_Currency.Length > 0)
            {
                OnAvgPositionChanged(pos_event);
            }

            pos_event.m_Contract = ContractPosition != null ? ContractPosition.Contract.ToString() : "";
            pos_event.m_Size = ContractPosition != null ? ContractPosition.Net.Volume : 0;
            pos_event.m_OpenPL = ContractPosition != null ? ContractPosition.CurrencyOTE : 0;
            pos_event.m_Currency = ContractPosition != null ? GetCurrencyName(ContractPosition.Contract.Currency.Name) : "";
            // The price is read only for a non-zero size, which implies a position. A detailed
            // open position then overrides it: long 100 and short 102 average to 101; otherwise
            // the side with a positive price is used.
            pos_event.m_AvgOpenFillPrice = pos_event.m_Size != 0 ? ContractPosition.Net.Price : 0;
            // For futures m_AvgOpenFillPrice = 0. We generate value for this field.
            if ( ContractPosition != null)
            {
                Position pos = Account.DetailedPositions.GetOpenPosition(ContractPosition.Contract);
                if (pos != null)
                {
                    if (pos.Short.Price > 0 && pos.Long.Price > 0)
                    {
                        pos_event.m_AvgOpenFillPrice = (pos.Short.Price + pos.Long.Price) / 2;
                    }
                    else if (pos.Short.Price > 0)
                    {
                       pos_event.m_AvgOpenFillPrice = pos.Short.Price;
                    }
                    else if (pos.Long.Price > 0)
                    {
                        pos_event.m_AvgOpenFillPrice = pos.Long.Price;
                    }
                }
            }
            OnAvgPositionChanged(pos_event);
        }

        /// <summary>
        /// Uses the account's total-balance currency, so every position event also refreshes the
        /// cached currency.
        /// </summary>
        void oecClient1_OnAvgPositionChanged(Account Account, Position ContractPosition)
        {
            OnAccountChanged(Account, ContractPosition, Account.TotalBalance.Currency);
        }

        /// <summary>
        /// Prefixes each line with the UTC time; any write failure, including a log file that never
        /// opened, is ignored.
        /// </summary>
        private void Log(string msg)
        {
			try
			{
				m_LogFile.WriteLine(DateTime.UtcNow + ": " + msg);
			}
			catch (Exception)
			{}
        }

        /// <summary>
        /// One line per order event with broker ID, current state, the order text, extra details
        /// and the comments that carry the host ID.
        /// </summary>
        private void LogOrderEvent(OEC.API.Order Order, string EventName, string sAddInfo)
        {
			Log(EventName + ": ID= " + Order.ID + " CurState= " + Order.CurrentState + " " + Order + ". " + sAddInfo + " Comments= " + Order.Comments);
        }

        #endregion
	}

}
