/*
 * Serves market data to a COM host through several supplier interfaces. Advise stores the host's
 * listener sinks. History, real-time, status-line and depth requests then resolve their symbol
 * through a lazily created server proxy and pass a params object to TransactionsPool, which gives
 * one shared transaction to all ids whose params produce the same RequestID text. Each transaction
 * subscribes to the matching proxy feed, converts incoming data into packed arrays or status-line
 * tables, and calls the host sinks, much of it queued through the m_call_backs active object.
 * Proxy connection changes become Status calls for active real-time ids, and a 50 ms timer drives
 * status-line delivery. Unadvise and Dispose tear down the pool before the proxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LMAX.Common;
using FenraDorProxy.interop;
using LMAX.Server.Proxy;
using IxteTo.ActiveObject;
using IxteTo.DataFeeds;
using ConnectionStatus = IxteTo.DataFeeds.ConnectionStatus;
using SDOMRow = FenraDorProxy.interop.SDOMRow;
using SessionInfo = IxteTo.DataFeeds.SSessionInfo;
using SymbolInfo = IxteTo.DataFeeds.SymbolInfo;
using Timer = System.Windows.Forms.Timer;

namespace LMAX.DataFeed
{
    /// <summary>
    /// One instance answers the host through every interface listed here. The sinks, the
    /// transaction pool and the proxy below are therefore shared by all of them, whichever
    /// interface a call comes through.
    /// </summary>
    public class FenraDorImpl : Utils.MarshalByRefObjectInfiniteLifeTime, ItsSupplier, ItsSupplierEx, ItsSymbolListSupplier, ItsSupplierDOM, IDisposable,
                                    FenraDorProxy.interop.IFenraDorIniter
    {
        /// <summary>
        /// Identity strings that the Name, ShortName, Description, Version and Vendor properties
        /// return unchanged.
        /// </summary>
        private const string m_Name = "DORSANIX";
        private const string m_ShortName = "LM";
        private const string m_Description = "DORSANIX DataFeed for BraraVex";
        private const string m_Version = "1.0.0.1";
        private const string m_Vendor = "BraraVex";
        /// <summary>
        /// Field names searched for in the Fields array of AdviseSymbolListTransaction to find the
        /// matching FieldValues entry. If a name is absent, IndexOf yields -1 and GetValue(-1)
        /// throws IndexOutOfRangeException.
        /// </summary>
        private const string SL_SYMBOL = "SYMBOL_NAME";
        private const string SL_CATEGORY = "SEC_TYPE";
        /// <summary>
        /// Status code sent to the main sink, by the deferred work in FindInstrument, when a
        /// requested symbol name resolves to Instrument.Empty.
        /// </summary>
        private const int Status_Unresolved = 3;
        /// <summary>
        /// Error code carried by the COMException thrown from symbol-list capability queries that
        /// are answered as not supported.
        /// </summary>
        private const int SUPPLIERRESULT_NOTSUPPORTED = 1;
        /// <summary>
        /// Value returned unchanged by ProvideStatusLine. It is internal, so other code in the
        /// assembly can read it.
        /// </summary>
        internal const int StatusLineMask = 527291;
        #region static
        /// <summary>
        /// Runs once, before the type is first used. It activates the two helper components before
        /// any instance can create a server proxy.
        /// </summary>
        static FenraDorImpl()
        {
            BugSlayerClientNET.BSClientNET.Activate();
            LMAXServerProxy.Activate();
        }

        /// <summary>
        /// Category names accepted by IsSymbolCategorySupported. They are compared by exact string
        /// match. The third entry is built from the raw enum value 0xFF through the same converter.
        /// </summary>
        private static readonly List<string> supported_categories =
            new List<string>(new[] { SymbolCategory2String.ToString(SymbolCategory.eSC_FOREX), SymbolCategory2String.ToString(SymbolCategory.eSC_CASH), SymbolCategory2String.ToString((SymbolCategory)0xFF) });
     

        #endregion

        #region internal class variables
        /// <summary>
        /// Host listener set by Advise. m_sink receives Status calls and, cast on demand in
        /// StatusLine, status-line tables. m_sink2 is the same object cast to the second listener
        /// interface and receives data, update and complete events.
        /// </summary>
        private ItsSupplierListener m_sink;
        private ItsSupplierListener2 m_sink2;
        /// <summary>
        /// Listener for symbol-list answers. Replaced by AdviseSymbolList and released by
        /// UnadviseSymbolList.
        /// </summary>
        private ItsSymbolListSupplierListener m_sym_list_sink;
        /// <summary>
        /// Logger taken from the host in Initialize. It is written only by do_log_text, which
        /// LogText queues, and released in Unadvise.
        /// </summary>
        private ILogWriter m_log_writer;

        /// <summary>
        /// Backing field of service_inner. Assign through that property so the connection-state
        /// handler is attached to and detached from the proxy.
        /// </summary>
        private LMAXServerProxy m_service;
        /// <summary>
        /// Shares transactions between ids and owns their lifetime. Created once in the
        /// constructor; disposing it is final, because its own disposed flag is never reset.
        /// </summary>
        private readonly TransactionsPool m_transactions;
        /// <summary>
        /// Queue for work posted by AsyncCall and LogText. Created first so that later steps can
        /// post to it.
        /// </summary>
        private readonly ActiveObject m_call_backs;
        /// <summary>
        /// Windows Forms timer, so Tick is raised through the message loop of the thread that
        /// created it. Its only job is to raise OnTimer.
        /// </summary>
        private readonly Timer m_50ms_timer;
        /// <summary>
        /// Last connection status pushed to the host. DataChanged compares it with eCS_CONNECTING
        /// to notice the first data after a reconnect.
        /// </summary>
        private ConnectionStatus m_conn_status = ConnectionStatus.eCS_OFFLINE;
        #endregion

        public FenraDorImpl()
        {
            m_call_backs = new ActiveObjectOnWindowMessages(true);
            m_transactions = new TransactionsPool(this);
            // Enabled at construction, so ticks start at once. The handler returns without work
            // after Dispose, or while no status-line transaction has attached to OnTimer.
            m_50ms_timer = new Timer { Interval = 50, Enabled = true };
            m_50ms_timer.Tick += (sender, args) =>
                                     {
                                         if (disposed) return;
                                         if (null == OnTimer) return;
                                         OnTimer(this, EventArgs.Empty);
                                     };
        }

        #region PV Supplier implementation

        /// <summary>
        /// Override point for a properties dialog. The base version shows nothing and returns
        /// false, and ShowProperties ignores the result.
        /// </summary>
        protected virtual bool ShowPropertiesImpl(bool topmost) { return false; }

        public void ShowProperties(int Datafeed) { ShowPropertiesImpl(false); }

        /// <summary>
        /// Connection-status sinks passed here are not stored; connection status reaches the host
        /// through the sink given to Advise instead.
        /// </summary>
        public void AdviseConnectionsStatus(int Datafeed, object pSink) {}
        public void UnadviseConnectionsStatus(int Datafeed, object pSink) {}

        /// <summary>
        /// Answers 1 only for single-unit resolutions. Real-time mode supports ticks; history mode
        /// supports ticks, minutes and days. Example: history, eR_MINUTE, ResolutionSize 5 gives 0,
        /// while ResolutionSize 1 gives 1. Every other combination leaves pVal at 0.
        /// </summary>
        public void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field,
                              out int pVal)
        {
            pVal = 0;
            if (Utils.IsRTMode(_Mode))
            {
                switch ((Resolution)_Resolution)
                {
                    case Resolution.eR_TICK:
                        pVal = 1 == ResolutionSize ? 1 : 0;
                        break;
                }
            }
            else
            {
                if (!SupportHistory) return;
                switch ((Resolution)_Resolution)
                {
                    case Resolution.eR_TICK:
                    case Resolution.eR_MINUTE:
                    case Resolution.eR_DAY:
                        pVal = 1 == ResolutionSize ? 1 : 0;
                        break;
                }
            }
        }
        /// <summary>
        /// Fixed at true, so the history branches of IsProvide and GetResolutions always report
        /// support.
        /// </summary>
        private bool SupportHistory { get { return true; } }

        /// <summary>
        /// Casts the host object to the logger interface and initializes it. Any exception is
        /// swallowed. If the cast succeeds but Initialize throws, the writer is still kept, and
        /// later log lines are sent to it.
        /// </summary>
        private void InitLog(object pLogger)
        {
            try { m_log_writer = (ILogWriter) pLogger; m_log_writer.Initialize("TSSupplier", m_Name); }
            catch { }
        }

        /// <summary>
        /// Releases any previous sink before storing the new one. The object must implement both
        /// listener interfaces; otherwise the second cast throws InvalidCastException after m_sink
        /// is already assigned.
        /// </summary>
        public void Advise(object pSink)
        {
            Utils.FinalReleaseComRef(ref m_sink);
            Utils.FinalReleaseComRef(ref m_sink2);
            m_sink = (ItsSupplierListener)pSink;
            m_sink2 = (ItsSupplierListener2)pSink;
            OnAdvise();
        }

        /// <summary>
        /// OnUnadvise runs first, so transactions are disposed and the proxy shut down while the
        /// sinks still exist. Only after that are the COM references released.
        /// </summary>
        public void Unadvise()
        {
            OnUnadvise();
            Utils.FinalReleaseComRef(ref m_log_writer);
            Utils.FinalReleaseComRef(ref m_sink);
            Utils.FinalReleaseComRef(ref m_sink2);
        }

        /// <summary>
        /// Formats the message on the caller's thread, so a bad format string throws there. Only
        /// the write to the logger is queued through m_call_backs.
        /// </summary>
        protected void LogText(string s, params object[] _params)
        {
            s = string.Format(s, _params);
            m_call_backs.DoAsync(() => do_log_text(s));
        }

        private void do_log_text(string s)
        {
            // Queued log lines are dropped if no logger was set, or if it was already released by
            // Unadvise.
            if (null != m_log_writer) m_log_writer.LogText(s);
        }

        /// <summary>
        /// Always throws. History and real-time requests are handled by AdviseHistory and
        /// AdviseRealtime.
        /// </summary>
        public void AdviseTransaction(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                      int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                      string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime,
                                      string Sessions, string SessionsTimeZoneInformation,
                                      string ExchangeTimeZoneInformation)
        {
            throw new NotImplementedException("This method is deprecated");
        }

        /// <summary>
        /// Converts both Julian date/time pairs to DateTime and resolves the symbol; FindInstrument
        /// throws COMException when it cannot. It then adds a history transaction under Id.
        /// TransactionId and the other descriptive arguments are not used.
        /// </summary>
        public void AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                  int Category, int ResolutionSize, int Resolution, int Field, int Exchange,
                                  string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime,
                                  string Sessions, string SessionsTimeZoneInformation,
                                  string ExchangeTimeZoneInformation)
        {
            DateTime _from = Utils.JulianDate2DateTime(StartDate, StartTime);
            DateTime _to = Utils.JulianDate2DateTime(FinishDate, FinishTime);
            Instrument instrument = FindInstrument(SymbolName, Id, (int)RequestMode.eRM_History);
            FieldType _field = Utils.DFField2FieldType(Field);
            // When the connection is not set to build trades from ask/bid, a TRADE request is
            // served as BID. This also changes the RequestID text, so it may join an existing BID
            // transaction.
            if (!Service.Connection.Params.BuildTradesFromAskBid && FieldType.TRADE == _field)
                _field = FieldType.BID;
            LogText("Process history transaction {2} [{0}, {1}] 1 {4} for {3}", _from, _to, Id, instrument,
                    (IxteTo.DataFeeds.Resolution)Resolution);
            // Errors from the proxy while creating or subscribing the transaction are rethrown as
            // COMException, so the message crosses the COM boundary.
            try
            {
                m_transactions.AddTransaction(Id, new HistoryTransactionParams(Id, instrument, _field, Resolution, _from, _to, Sessions));
            }
            catch (LMAXException _ex)
            {
                throw new COMException(_ex.Message, 0);
            }
        }

        /// <summary>
        /// Uses the same symbol resolution and TRADE-to-BID mapping as AdviseHistory.
        /// FinishDate/FinishTime become the To limit; once a tick passes it, RTTransaction reports
        /// completion.
        /// </summary>
        public void AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                   int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                   string ExchangeName, int FinishDate, int FinishTime, string Sessions,
                                   string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
        {
            DateTime _to = Utils.JulianDate2DateTime(FinishDate, FinishTime);
            Instrument instrument = FindInstrument(SymbolName, Id, (int)RequestMode.eRM_RealTime);
            FieldType _field = Utils.DFField2FieldType(_Field);
            if (!Service.Connection.Params.BuildTradesFromAskBid && FieldType.TRADE == _field)
                _field = FieldType.BID;
            LogText("Process realtime transaction {0} for {1}", Id, instrument);
            m_transactions.AddTransaction(Id, new RTTransactionParams(instrument, _field, _to));
        }

        /// <summary>
        /// Resolves a symbol name for transaction Id. A lookup that throws becomes a COMException,
        /// preceded by an offline status when no logged-in proxy exists. An unknown name gives
        /// Instrument.Empty. In that case an unresolved status is queued for later and a
        /// COMException with an empty message is thrown at once, so no transaction is created.
        /// </summary>
        private Instrument FindInstrument(string SymbolName, int Id, int _mode)
        {
            Instrument instrument;
            try
            {
                instrument = SymbolFinder.GetByName(SymbolName);
            }
            catch (LMAXException _ex)
            {
                if (null == service_inner || !service_inner.Service.Connection.IsLoggedIn) Status(Id, (RequestMode) _mode, ConnectionStatus.eCS_OFFLINE);
                throw new COMException(_ex.Message, 0);
            }
            if (instrument == Instrument.Empty)
            {
                LogText("Instrument {0} for transaction {1} not found", SymbolName, Id);
                // Runs later on the callback queue. It pumps pending window messages 100 times,
                // with 1 ms sleeps between, before sending Status_Unresolved. It checks disposed
                // before and after the wait, because the object may be disposed meanwhile.
                TVoidFunc _lamda = delegate
                    {
                        if (disposed) return;
                        for (int i = 0; i < 100; i++)
                        {
                            Thread.Sleep(1);
                            Application.DoEvents();
                        }
                        if (disposed) return;
                        int _date, _time;
                        Utils.DateTime2JulianDate(DateTime.UtcNow, out _date, out _time);
                        m_sink.Status(Id, _mode, _date, _time, Status_Unresolved);
                    };
                // Queued rather than sent directly, so the host receives the unresolved status
                // only after this call has already thrown to it.
                AsyncCall(_lamda);
                throw new COMException("", 0);
            }
            return instrument;
        }

        /// <summary>
        /// Removes one id from the pool. The shared transaction is disposed only when no ids remain
        /// on it.
        /// </summary>
        public void UnadviseTransaction(int Id)
        {
            m_transactions.RemoveTransaction(Id);
        }

        public void GetResolutions(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                                   int _Category, int Exchange, string ExchangeName, out object Answer)
        {
            // Matches IsProvide: real time offers only ticks; history offers ticks, minutes and
            // days. The null branch is unreachable while SupportHistory stays true.
            Answer = Utils.IsRTMode(_Mode)
                         ? new uint[] {(uint) Resolution.eR_TICK}
                         : SupportHistory
                               ? new uint[] {(uint) Resolution.eR_TICK, (uint) Resolution.eR_MINUTE, (uint) Resolution.eR_DAY}
                               : null;
        }

        public void GetResolutionSizes(int Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                                       int Category, int Resolution, int Exchange, string ExchangeName, out object Answer)
        {
            // No resolution sizes are listed for any request.
            Answer = null;
        }

        public void GetFields(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category,
                              int ResolutionSize, int _Resolution, int Exchange, string ExchangeName, out object Answer)
        {
            // The same three field codes are offered for every mode, symbol and resolution.
            Answer = new uint[] { 202, 200, 201 };
        }

        /// <summary>
        /// Status-line symbols are always resolved in real-time mode, so an unknown symbol is
        /// reported against eRM_RealTime.
        /// </summary>
        public void AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                     int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                     string ExchangeName, string _Sessions, string SessionsTimeZoneInformation)
        {
            m_transactions.AddTransaction(Id, new StatusLineTransactionParams(FindInstrument(SymbolName, Id, (int)RequestMode.eRM_RealTime)));
        }

        public void UnadviseStatusLine(int Id)
        {
            m_transactions.RemoveTransaction(Id);
        }

        /// <summary>
        /// Reports that adding symbols is provided, although DoAddingSymbols does nothing.
        /// </summary>
        public void IsProvideAddingSymbols(out int pVal)
        {
            pVal = 1;
        }

        #region ItsFDataFeedEx

        public void DoAddingSymbols(int Datafeed, object Portfolio)
        {
        }

        #endregion

        /// <summary>
        /// Both storage capability checks return 1 unconditionally.
        /// </summary>
        public int CanSaveToStorage()
        {
            return 1;
        }
        public int CanReadFromStorage()
        {
            return 1;
        }

        public string Name { get { return m_Name; } }

        public string ShortName { get { return m_ShortName; } }

        public string Description { get { return m_Description; } }

        public string Version { get { return m_Version; } }

        public string Vendor { get { return m_Vendor; } }

        /// <summary>
        /// Reports a single connection. get_ConnectionName still formats a name for any index it
        /// receives.
        /// </summary>
        public int ConnectionsNumber { get { return 1; } }

        public int ProvideStatusLine { get { return StatusLineMask; } }

        public int IsAscDataFeed { get { return 0; } }

        /// <summary>
        /// Only sp_HistoryReverseOrder is answered, with false. Every other property yields null.
        /// </summary>
        public void GetProperty(tagSupplierProperties Property, out object Value)
        {
            Value = null;
            switch (Property)
            {
                case tagSupplierProperties.sp_HistoryReverseOrder:
                    Value = false;
                    break;
            }
        }

        #endregion

        #region proxy methods

        /// <summary>
        /// Login gate for all proxy work. Reading Service creates the proxy on first use. When not
        /// logged in, it logs a hint and throws COMException; callers such as transaction
        /// constructors then fail before subscribing.
        /// </summary>
        private LMAX.Common.ISymbology Symbology
        {
            get
            {
                if (!Service.Connection.IsLoggedIn)
                {
                    LogText("Please login first for perform this action.");
                    throw new COMException("Not logged in",0);
                }
                return Service.Symbology;
            }
        }

        /// <summary>
        /// Reads Symbology only for its login check. The finder itself comes from Service.
        /// </summary>
        private ISymbolFinder SymbolFinder { get { var _symbology = Symbology; return Service.SymbolFinder; } }

        /// <summary>
        /// Creates the proxy lazily through service_inner, so the connection-state handler is
        /// attached as soon as it exists. Virtual, so a derived class can supply the server
        /// differently.
        /// </summary>
        public virtual LMAX.Common.ILMAXServer Service
        {
            get
            {
                if (null == service_inner) service_inner = new LMAXServerProxy();
                return service_inner.Service;
            }
        }

        /// <summary>
        /// Setting null detaches the handler from the current proxy. A non-null value gets the
        /// handler attached. If that proxy is already logged in, a Disconnected→Connected change is
        /// raised at once, so active real-time ids are told they are online.
        /// </summary>
        protected internal LMAXServerProxy service_inner
        {
            get { return m_service; }
            set
            {
                if (object.ReferenceEquals(null, value) && !object.ReferenceEquals(null, m_service))
                    m_service.Service.Connection.ConnectionStateChanged -= this.ConnectionOnConnectionStateChanged;
                m_service = value;
                if (!object.ReferenceEquals(null, m_service))
                    m_service.Service.Connection.ConnectionStateChanged += this.ConnectionOnConnectionStateChanged;
                if (!object.ReferenceEquals(null, m_service) && m_service.Service.Connection.IsLoggedIn)
                    ConnectionOnConnectionStateChanged(ConnectionState.Disconnected, ConnectionState.Connected);
            }
        }

        /// <summary>
        /// Maps proxy connection states to host statuses and logs each change. States not listed
        /// here are ignored and leave m_conn_status unchanged.
        /// </summary>
        public void ConnectionOnConnectionStateChanged(ConnectionState oldState, ConnectionState newState)
        {
            switch (newState)
            {
                case ConnectionState.Connected:
                    fire_connection_status(ConnectionStatus.eCS_ONLINE);
                    LogText("Connection established.");
                    break;
                case ConnectionState.Disconnected:
                    fire_connection_status(ConnectionStatus.eCS_OFFLINE);
                    LogText("Disconnected.");
                    break;
                case ConnectionState.ReConnecting:
                    fire_connection_status(ConnectionStatus.eCS_CONNECTING);
                    LogText("Reconnecting ...");
                    break;
            }
        }

        /// <summary>
        /// Records the status and takes a snapshot of the active real-time ids under the pool's
        /// lock. It then queues one Status call per id, stamped with the current UTC time. Ids
        /// added after the snapshot do not get this status.
        /// </summary>
        private void fire_connection_status(ConnectionStatus _status)
        {
            m_conn_status = _status;
            var _trans = m_transactions.ActiveRT;
            AsyncCall(() =>
                          {
                              int date, time;
                              Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
                              foreach (int _t in _trans)
                                  m_sink.Status(_t, (int)RequestMode.eRM_RealTime, date, time, (int)_status);
                          });
        }

        #endregion


        #region DataFeed Events
        /// <summary>
        /// Called by transactions on whatever thread delivers their data. The first data after a
        /// reconnect moves m_conn_status back to online and tells every active real-time id, before
        /// the data event itself is raised.
        /// </summary>
        private void DataChanged(int Id, object Data)
        {
            if(ConnectionStatus.eCS_CONNECTING == m_conn_status)
            {// enabling updates
                m_conn_status = ConnectionStatus.eCS_ONLINE;
                int date, time;
                Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
                var _trans = m_transactions.ActiveRT;
                foreach (int _t in _trans)
                    m_sink.Status(_t, (int)RequestMode.eRM_RealTime, date, time, (int)ConnectionStatus.eCS_ONLINE);
            }
            m_sink2.OnEvent(Id, tagSupplierEvent.se_DataChanged, Data);
        }

        /// <summary>
        /// Complete and Update forward a bare event for the id to the second sink, with no payload.
        /// </summary>
        private void Complete(int Id)
        {
            m_sink2.OnEvent(Id, tagSupplierEvent.se_Complete, null);
        }

        private void Update(int Id)
        {
            m_sink2.OnEvent(Id, tagSupplierEvent.se_Update, null);
        }

        /// <summary>
        /// Stamps the status with the current UTC time, converted to the host's Julian date and
        /// time integers.
        /// </summary>
        private void Status(int Id, RequestMode mode, ConnectionStatus status)
        {
            int date, time;
            Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
            m_sink.Status(Id, (int)mode, date, time, (int)status);
        }

        /// <summary>
        /// Casts the main sink on every call. A sink that lacks the status-line interface makes
        /// this throw InvalidCastException from inside the timer tick.
        /// </summary>
        private void StatusLine(int id, object[,] status_line)
        {
            ((ItsStatusLineListener)m_sink).StatusLine(id, status_line);
        }

        #endregion

        ///<summary>
        ///Retrieve Connection Name by Index
        ///</summary>
        ///<param name="Index">Connection Index (zero based)</param>
        ///<returns>Returns string with name of connection according to index.</returns>
        public string get_ConnectionName(int Index)
        {
            // Returns the fixed prefix followed by the index, for any index value.
            return "My Connection Name №" + Index;
        }

        #region Advise/Unadvise Methods

        private void OnAdvise()
        {
           
        }
        /// <summary>
        /// Leaves the instance without a proxy. A later read of Service creates a fresh one and
        /// attaches the handler again.
        /// </summary>
        private void OnUnadvise()
        {
            m_transactions.Dispose(); // unsubscribed while the service they subscribed through is there
            dispose_service();
        }
        #endregion

        #region proxy connection control
        /// <summary>
        /// Clears service_inner first, which detaches the connection handler, and disposes the old
        /// proxy only after that. State changes raised while the proxy shuts down therefore no
        /// longer reach this object.
        /// </summary>
        protected void dispose_service()
        {
            LMAXServerProxy _proxy = m_service;
            service_inner = null;
            if (null != _proxy)
                _proxy.Dispose();
        }
        #endregion

        #region OnTimer event

        /// <summary>
        /// Raised every 50 ms by the timer. Each StatusLineTransaction subscribes for its lifetime
        /// and unsubscribes in Dispose.
        /// </summary>
        internal event EventHandler OnTimer;

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Volatile because the timer handler, queued work and AsyncCall, reached from proxy
        /// callback threads, all read it.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// Idempotent. The pool is disposed first. Unadvise then disposes it again, which its own
        /// flag makes a no-op, and shuts down the proxy. The timer and callback queue stop last, so
        /// no new ticks or queued work arrive after that.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            m_transactions.Dispose();
            Unadvise();
            m_50ms_timer.Dispose();
            m_call_backs.Dispose();
        }

        #endregion

        #region initer

        /// <summary>
        /// The host object doubles as the logger.
        /// </summary>
        public void Initialize(object _host)
        {
            InitLog(_host);
        }

        /// <summary>
        /// Same teardown as Dispose.
        /// </summary>
        public void UnInitialize()
        {
            Dispose();
        }

        #endregion

        #region symbol list supplier 
        /// <summary>
        /// Releases any previous symbol-list listener before storing the new one.
        /// </summary>
        public void AdviseSymbolList(object pSink)
        {
            Utils.FinalReleaseComRef(ref m_sym_list_sink);
            m_sym_list_sink = (ItsSymbolListSupplierListener)pSink;
        }

        public void UnadviseSymbolList()
        {
            Utils.FinalReleaseComRef(ref m_sym_list_sink);
        }

        /// <summary>
        /// Writes one session entry per trading day into the fixed session array that begins at
        /// session0, using pointer indexing, then sets sessions_num. Times are minutes from
        /// midnight, truncated to int. Example: open 22:00 and close 21:00 give start 1320 and end
        /// 1260. Because start &gt; end, the start day is taken from Sessions.Prev(day) instead of
        /// day itself.
        /// </summary>
        private static unsafe void FillSessions(ref SymbolInfo _si, Instrument _instr)
        {
            fixed (SessionInfo* si = &_si.session0)
            {
                int i = 0;
                double _start = _instr.Sessions.Open.TotalMinutes;
                double _end = _instr.Sessions.Close.TotalMinutes;
                bool reset = _start > _end;

                foreach (DayOfWeek day in _instr.Sessions.TradingDays)
                {
                    si[i].StartSymbol = (int)_start;
                    si[i].EndSymbol = (int)_end;
                    si[i].StartDay = (int)(reset ? LMAX.Common.Sessions.Prev(day) : day);
                    si[i].EndDay = (int)day;
                    si[i].Reset = 1;
                    i++;
                }
                _si.sessions_num = i;
            }
        }

        /// <summary>
        /// Reads the name pattern and category from the parallel Fields/FieldValues arrays. It then
        /// loads every instrument of the category's asset (this requires login), filters them by
        /// the pattern, and converts each to SymbolInfo with sessions. The result is sent as one
        /// packed array, or as a "No Symbols" status with code -1 when nothing matched.
        /// </summary>
        public void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues)
        {
            string[] fields = (string[])Fields;
            string[] values = (string[])FieldValues;

            string name = (string)values.GetValue(Array.IndexOf(fields, SL_SYMBOL));
            SymbolCategory category = SymbolCategory2String.FromString((string)values.GetValue(Array.IndexOf(fields, SL_CATEGORY)));

            //No wildcards
            SymbolInfo[] symbols =
                FilterSymbols(Symbology.GetByAsset(Utils.Category2Asset(category)), name)
                    .ConvertAll(
                        instr =>
                            {
                                // The lot quantity comes from Utils.MiniLotsQty and is passed as a
                                // double. Price scale is converted to the host's code, and
                                // DateTime.MaxValue is passed for the date argument.
                                SymbolInfo _info = SymbolInfoPack.CreateSymbolInfo(instr.Name,
                                                       Utils.Asset2Category(instr.Asset),
                                                       instr.Root, instr.Description, instr.Exchange, DateTime.MaxValue,
                                                       instr.Currency, Utils.PriceScale2PSCode(instr.PriceScale),
                                                       (double)Utils.MiniLotsQty(instr.Name, instr.BigPointValue, instr.LotSize),
                                                       instr.MinMove);
                                FillSessions(ref _info, instr);
                                return _info;
                            }
                    ).ToArray();

            if (symbols.Length > 0)
                m_sym_list_sink.DataChanged(Id, SymbolInfoPack.SymbolInfo2Bytes(symbols));
            else
                m_sym_list_sink.StatusChanged(Id, -1, "No Symbols");
        }

        /// <summary>
        /// An empty pattern or "*" returns the input list itself, not a copy. Any other pattern
        /// keeps instruments whose upper-cased name or description contains it. Example: "usd"
        /// keeps an instrument named "EUR/USD" and any whose description contains "USD".
        /// </summary>
        private static List<Instrument> FilterSymbols(List<Instrument> list, string pattern)
        {
            if (string.IsNullOrEmpty(pattern) || "*" == pattern) return list;

            List<Instrument> _result = new List<Instrument>(list.Count);
            string _patternUP = pattern.ToUpper();
            _result.AddRange(from instrument in list
                             where instrument.Name.ToUpper().Contains(_patternUP)
                             || instrument.Description.ToUpper().Contains(_patternUP)
                             select instrument);
            return _result;
        }

        /// <summary>
        /// These capability queries return normally, unlike IsShortSymbolNames and unsupported
        /// categories, which throw a COMException with SUPPLIERRESULT_NOTSUPPORTED.
        /// </summary>
        void ItsSymbolListSupplier.UnadviseSymbolListTransaction(int Id) { }

        void ItsSymbolListSupplier.IsAllSymbolsLookupSupported(string Category) { }

        void ItsSymbolListSupplier.IsFilterFieldSupported(string Category, string Field) { }

        void ItsSymbolListSupplier.IsFilterSupported(string Category, object Fields) { }

        void ItsSymbolListSupplier.IsMaskLookupSupported(string Category) { }

        void ItsSymbolListSupplier.IsShortSymbolNames(string _Category)
        {
            throw new COMException("", SUPPLIERRESULT_NOTSUPPORTED);
        }

        /// <summary>
        /// Exact, case-sensitive match against supported_categories. Anything else throws the
        /// not-supported COMException.
        /// </summary>
        void ItsSymbolListSupplier.IsSymbolCategorySupported(string _Category)
        {
            if (-1 == supported_categories.IndexOf(_Category)) throw new COMException("", SUPPLIERRESULT_NOTSUPPORTED);
        }
        #endregion

        /// <summary>
        /// The DOM sink travels inside the params object, which releases its COM reference when the
        /// transaction is disposed. TransactionId is both the pool key and part of RequestID, so
        /// two DOM subscriptions never share a transaction.
        /// </summary>
        public void SubscribeDOM(object pSink, SDOMRequest DOMRequest)
        {
            Trace.TraceInformation("advise DOM {0}", DOMRequest.TransactionId);
            m_transactions.AddTransaction(DOMRequest.TransactionId, new DOMTransactionParams(DOMRequest.TransactionId, FindInstrument(DOMRequest, (int)RequestMode.eRM_RealTime), pSink));
        }

        private Instrument FindInstrument(SDOMRequest request, int _mode)
        {
            return FindInstrument(request.SymbolName, request.TransactionId, _mode);
        }

        public void UnsubscribeDOM(int TransactionId)
        {
            Trace.TraceInformation("unadvise DOM {0}", TransactionId);
            m_transactions.RemoveTransaction(TransactionId);
        }

        /// <summary>
        /// Drops work once disposed. Work already queued still runs, which is why the lambdas check
        /// disposed again themselves.
        /// </summary>
        private void AsyncCall(TVoidFunc _lamda)
        {
            if (disposed) return;
            m_call_backs.DoAsync(_lamda);
        }

        #region transaction params

        /// <summary>
        /// Describes one request. RequestID, which is the ToString text, is the pool's sharing key.
        /// Every ToString override must therefore include each property that makes two requests
        /// differ.
        /// </summary>
        private abstract class TransactionParams
        {
            public abstract ITransaction CreateTransaction(int _id, FenraDorImpl m_host);

            protected TransactionParams(Instrument symbol)
            {
                Symbol = symbol;
            }

            public Instrument Symbol { get; private set; }

            public string RequestID { get { return ToString(); } }

            public override string ToString()
            {
                return string.Format("Symbol: {0}", Symbol);
            }
        }

        private sealed class DOMTransactionParams : TransactionParams, IDisposable
        {
            /// <summary>
            /// The listener owned by these params. It is released once in Dispose, when the
            /// DOMTransaction is disposed.
            /// </summary>
            private readonly ItsDOMListener m_cb;
            private readonly int m_id;
            private volatile bool disposed;

            public ItsDOMListener Sink { get { return m_cb; } }

            public DOMTransactionParams(int _id, Instrument instrument, object sink)
                : base(instrument)
            {
                m_cb = (ItsDOMListener)sink;
                m_id = _id;
            }

            public override ITransaction CreateTransaction(int _id, FenraDorImpl m_host)
            {
                return new DOMTransaction(_id, this, m_host);
            }

            /// <summary>
            /// Puts the id into the key, so each DOM subscription gets its own transaction.
            /// DOMTransaction.Add rejects extra ids.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}, id: {1}", base.ToString(), m_id);
            }

            /// <summary>
            /// Guarded by the flag, so the listener's COM reference is released at most once.
            /// </summary>
            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                Utils.FinalReleaseComRef(m_cb);
            }
        }

        private abstract class SymbolTransactionParams : TransactionParams
        {
            protected SymbolTransactionParams(Instrument symbol, FieldType field)
                : base(symbol)
            {
                Field = field;
            }

            public FieldType Field { get; private set; }

            public override string ToString()
            {
                return string.Format("{0}, Field: {1}", base.ToString(), Field);
            }
        }

        private class RTTransactionParams : SymbolTransactionParams
        {
            public RTTransactionParams(Instrument symbol, FieldType field, DateTime to)
                : base(symbol, field)
            {
                To = to;
            }

            public DateTime To { get; private set; }

            /// <summary>
            /// Formats To with the invariant culture, so the sharing key does not depend on the
            /// thread's culture.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}, To: {1}", base.ToString(), To.ToString(DateTimeFormatInfo.InvariantInfo));
            }

            public override ITransaction CreateTransaction(int _id, FenraDorImpl m_host)
            {
                return new RTTransaction(_id, this, m_host);
            }
        }

        /// <summary>
        /// m_req_id goes into HDataRequest but not into ToString. History requests with identical
        /// symbol, field, range, resolution and session text therefore share one transaction and
        /// one server load.
        /// </summary>
        private class HistoryTransactionParams : SymbolTransactionParams
        {
            private readonly IxteTo.DataFeeds.Sessions m_sessions;
            private readonly int m_req_id;

            public HistoryTransactionParams(int id, Instrument symbol, FieldType field, int _res, DateTime from, DateTime to, string _sessions)
                : base(symbol, field)
            {
                m_req_id = id;
                From = from;
                To = to;
                Resolution = _res;
                // Sessions text from the host is parsed once here. ToString below also handles a
                // null result.
                m_sessions = SessionsParser.Parse(_sessions);
            }

            private DateTime From { get; set; }

            private DateTime To { get; set; }

            private int Resolution { get; set; }

            /// <summary>
            /// Builds a new HDataRequest on every read, so LoadData and StopLoadData each receive
            /// their own instance.
            /// </summary>
            public HDataRequest Request
            {
                get { return new HDataRequest(Symbol, Field, (IxteTo.DataFeeds.Resolution)Resolution, From, To, m_sessions, m_req_id); }
            }

            public bool IsResolutionDay { get { return (int)IxteTo.DataFeeds.Resolution.eR_DAY == Resolution; } }

            public bool IsResolutionTick { get { return (int)IxteTo.DataFeeds.Resolution.eR_TICK == Resolution; } }

            public override string ToString()
            {
                // From and To are formatted with the thread's culture here, and the raw resolution
                // number is used.
                return string.Format("{0}, From: {1}, To: {2}, Resolution: {3}, Sessions: {4}", base.ToString(), From, To, Resolution, m_sessions == null ? null : m_sessions.Text);
            }

            /// <summary>
            /// Tick resolution uses tick transactions. Every other resolution, which here means
            /// minute or day, uses bar transactions.
            /// </summary>
            public override ITransaction CreateTransaction(int _id, FenraDorImpl _host)
            {
                if (IsResolutionTick)
                    return new TickHistoryTransaction(_id, this, _host);
                return new DayMinuteHistoryTransaction(_id, this, _host);
            }

            /// <summary>
            /// Ticks and bars use different range checks from Utils. filter_data uses the result to
            /// drop loaded items outside From..To.
            /// </summary>
            public bool IntervalHit(DateTime time)
            {
                return IsResolutionTick
                           ? Utils.IntervalHitForTicks(From, To, time)
                           : Utils.IntervalHitForMinAndDays(From, To, time);
            }
        }

        /// <summary>
        /// The key is the symbol alone, so every status-line id for one symbol shares one
        /// subscription.
        /// </summary>
        private sealed class StatusLineTransactionParams : TransactionParams
        {
            public StatusLineTransactionParams(Instrument symbol)
                : base(symbol)
            {
            }

            public override ITransaction CreateTransaction(int _id, FenraDorImpl _host)
            {
                return new StatusLineTransaction(_id, this, _host);
            }

            public StatusLineRequest Request { get { return new StatusLineRequest(Symbol); } }
        }

        #endregion

        #region transactions

        /// <summary>
        /// Shared history load for one request. Ids join through Add. Data arrives through
        /// OnHistory, possibly in several parts, and is range-filtered and kept sorted in m_result.
        /// When the part marked complete arrives, the whole set goes to every id in chunks, then
        /// Complete. Ids joining after that are served from m_result by Add.
        /// </summary>
        private abstract class HistoryTransaction<T> : Utils.MarshalByRefObjectInfiniteLifeTime, ITransaction where T : IBarBase
        {
            protected readonly HistoryTransactionParams m_params;
            protected readonly FenraDorImpl m_host;
            private bool m_all_loaded;
            /// <summary>
            /// Static in a generic class, so tick and bar transactions keep separate counts. It is
            /// used only in trace messages.
            /// </summary>
            private static int s_counter;
            private volatile bool disposed;
            private volatile bool m_subscribed;

            protected abstract byte[] make_data(List<T> _tmp);
            protected abstract void do_subscribe();
            protected abstract void do_unsubscribe();

            private readonly List<int> m_ids = new List<int>();
            private Deque<T> m_result = new Deque<T>();
            /// <summary>
            /// Maps each id to its HistoryRequestExecInfo, which records the span already sent to
            /// that id, so a chunk out of order is refused.
            /// </summary>
            private readonly Hashtable m_ReqInfos = new Hashtable();

            protected HistoryTransaction(int _id, HistoryTransactionParams _params, FenraDorImpl _host)
            {
                m_params = _params;
                m_host = _host;
                int _count = Interlocked.Increment(ref s_counter);
                Trace.TraceInformation("HistoryTransaction<{0}> {1} was added. Count is {2}", typeof(T), _id, _count);
                Add(_id);
            }

            /// <summary>
            /// Callback handed to LoadData and StopLoadData. Exceptions are traced and swallowed,
            /// so none propagate back into the proxy.
            /// </summary>
            public void OnHistory(byte[] data, bool _complete)
            {
                try
                {
                    OnHistoryImpl(_complete, data);
                }
                catch (Exception _ex)
                {
                    Trace.TraceError(_ex.ToString());
                }
            }

            /// <summary>
            /// Unpacks outside the lock. Under the lock it records the complete flag, appends the
            /// filtered items and re-sorts everything by time; the assert expects no part after a
            /// complete one. Example: parts [10:02, 10:03] then [10:00, 10:01] end up sorted 10:00
            /// to 10:03.
            /// </summary>
            private void OnHistoryImpl(bool _complete, byte[] _data)
            {
                if (disposed) return;
                T[] _bars = LMAX.Common.Packer.UnPack<T>(_data);
                lock (this)
                {
                    Trace.Assert(!m_all_loaded);
                    m_all_loaded = _complete;
                    IEnumerable<T> _filtered = filter_data(_bars);
                    m_result.AddRange(_filtered);
                    m_result.Sort((_1, _2) => _1.Time.CompareTo(_2.Time));
                }
                check_for_complete();
            }

            private bool data_changed(Deque<T> _tmp)
            {
                // Starts true for an empty result, so Complete still fires when there was nothing
                // to send. Otherwise it turns true only when at least one id accepts a chunk.
                bool _sent = Utils.Empty(_tmp);
                int[] _ids = ids;
                foreach (int _id in _ids)
                    log_h_data(_tmp, _id);
                // Chunks are walked from the last back to the first, so each id receives newer
                // data before older. This descending order is what HistoryRequestExecInfo.Update
                // requires in order to accept each following chunk.
                foreach (List<T> _chunk in Enumerable.Reverse(_tmp.GetChunks()))
                {
                    byte[] _data = make_data(_chunk);
                    foreach (int _id in _ids)
                    {
                        if (Update(_chunk, _id))
                        {
                            m_host.DataChanged(_id, _data);
                            _sent = true;
                        }
                    }
                }
                return _sent;
            }

            /// <summary>
            /// Snapshot under the lock, so the loops below can call into the host without holding
            /// it.
            /// </summary>
            private int[] ids
            {
                get { lock (this) return m_ids.ToArray(); }
            }

            /// <summary>
            /// Creates the tracker for an id on first use, then lets it accept or refuse the chunk,
            /// all under the transaction's lock.
            /// </summary>
            private bool Update(List<T> _tmp, int _id)
            {
                lock (this)
                {
                    if (!m_ReqInfos.ContainsKey(_id))
                        m_ReqInfos[_id] = new HistoryRequestExecInfo<T>(_id);
                    return ((HistoryRequestExecInfo<T>)m_ReqInfos[_id]).Update(_tmp);
                }
            }

            /// <summary>
            /// Single-id version used by Add for ids that join after loading finished. It follows
            /// the same newest-first order.
            /// </summary>
            private void data_changed(Deque<T> _tmp, int _id)
            {
                log_h_data(_tmp, _id);
                foreach (List<T> _chunk in Enumerable.Reverse(_tmp.GetChunks()))
                {
                    if (Update(_chunk, _id))
                        m_host.DataChanged(_id, make_data(_chunk));
                }
            }

            private void log_h_data(Deque<T> _tmp, int _id)
            {
                if (!Utils.Empty(_tmp))
                    m_host.LogText("Send history data ({4} bars) for transaction {2} [{0},{1}] for {3}",
                                   Utils.First(_tmp).Time, _tmp.Last().Time, _id, m_params, _tmp.Count);
                else
                    m_host.LogText("Send history for transaction {0} NO DATA for {1}", _id, m_params);
            }

            /// <summary>
            /// Does nothing until the complete part has arrived. Complete goes to the current ids
            /// only if data_changed reports that something was sent, or that there was no data.
            /// </summary>
            private void check_for_complete()
            {
                if (disposed) return;
                Deque<T> _result;
                lock (this)
                {
                    if (!m_all_loaded) return;
                    _result = m_result;
                }
                if (data_changed(_result))
                    do_complete(string.Empty);
            }

            private void do_complete(string _msg)
            {
                foreach (int _id in ids)
                {
                    m_host.LogText("History transaction {0} complete ({1})", _id, _msg);
                    m_host.Complete(_id);
                }
            }

            /// <summary>
            /// Keeps only items inside the requested range, using IntervalHit for the request's
            /// resolution.
            /// </summary>
            private IEnumerable<T> filter_data(IEnumerable<T> data)
            {
                return data.Where(bar => m_params.IntervalHit(bar.Time));
            }

            public bool IsRT { get { return false; } }

            /// <summary>
            /// Guarded by the flag, so it runs once. It clears the buffered items and stops the
            /// server load with the same callback that started it.
            /// </summary>
            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                int _count = Interlocked.Decrement(ref s_counter);
                Trace.TraceInformation("HistoryTransaction<{0}> {1} was removed. Count is {2}", typeof(T), RequestID, _count);
                m_result.Clear();
                m_result = null;
                do_unsubscribe();
            }

            /// <summary>
            /// Only the first call starts loading. The pool calls Subscribe after every
            /// AddTransaction, including for ids that join an existing transaction. A load failure
            /// completes the current ids with the error message instead of throwing.
            /// </summary>
            public void Subscribe()
            {
                if (m_subscribed) return;
                m_subscribed = true;
                try
                {
                    do_subscribe();
                }
                catch (LMAXException _ex)
                {
                    do_complete(_ex.Message);
                }
            }

            public string RequestID { get { return m_params.RequestID; } }

            /// <summary>
            /// Called by the constructor and by the pool for joining ids. The queued work first
            /// sends an online status. If loading has finished, it then sends buffered data for
            /// this id and Complete. If loading is still running, it stops after the status, and
            /// check_for_complete delivers later.
            /// </summary>
            public void Add(int _id)
            {
                lock (this) m_ids.Add(_id);
                m_host.AsyncCall(() =>
                                     {
                                         if (disposed) return;
                                         m_host.Status(_id, RequestMode.eRM_History, ConnectionStatus.eCS_ONLINE);
                                         Deque<T> _result;
                                         lock (this)
                                         {
                                             if (!m_all_loaded) return;
                                             _result = m_result;
                                         }
                                         if (0 < _result.Count)
                                             data_changed(_result, _id);
                                         m_host.LogText("History transaction {0} complete", _id);
                                         m_host.Complete(_id);
                                     });
            }

            public void Remove(int _id)
            {
                lock (this) m_ids.Remove(_id);
            }

            /// <summary>
            /// True once the last id is removed. The pool then disposes the transaction.
            /// </summary>
            public bool CanBeDisposed
            {
                get { lock (this) return 0 == m_ids.Count; }
            }
        }

        private class TickHistoryTransaction : HistoryTransaction<RTTick>
        {
            public TickHistoryTransaction(int _id, HistoryTransactionParams _params, FenraDorImpl _host)
                : base(_id, _params, _host)
            {
            }

            /// <summary>
            /// Converts each tick with AsSTick(false) before packing.
            /// </summary>
            protected override byte[] make_data(List<RTTick> _tmp)
            {
                return BarsPack.Bars2Bytes(_tmp.Select(tick => tick.AsSTick(false)).ToArray());
            }

            protected override void do_subscribe()
            {
                m_host.Symbology.History.LoadData(m_params.Request, OnHistory);
            }

            protected override void do_unsubscribe()
            {
                m_host.Symbology.History.StopLoadData(m_params.Request, OnHistory);
            }
        }

        private class DayMinuteHistoryTransaction : HistoryTransaction<Bar>
        {
            public DayMinuteHistoryTransaction(int _id, HistoryTransactionParams _params, FenraDorImpl _host)
                : base(_id, _params, _host)
            {
            }

            /// <summary>
            /// Day resolution packs AsSBarEx bars; minute resolution packs AsSBar bars.
            /// </summary>
            protected override byte[] make_data(List<Bar> _tmp)
            {
                if (m_params.IsResolutionDay)
                    return BarsPack.Bars2Bytes(_tmp.ConvertAll(bar => bar.AsSBarEx).ToArray());
                return BarsPack.Bars2Bytes(_tmp.ConvertAll(bar => bar.AsSBar).ToArray());
            }

            protected override void do_subscribe()
            {
                m_host.Symbology.History.LoadData(m_params.Request, OnHistory);
            }

            protected override void do_unsubscribe()
            {
                m_host.Symbology.History.StopLoadData(m_params.Request, OnHistory);
            }
        }

        /// <summary>
        /// Tracks the span already sent to one id. It expects a non-empty list, whose first and
        /// last items give the chunk span. Example: first [10:00, 10:59] is accepted. Next [09:00,
        /// 09:59] is accepted and From moves to 09:00. A later [09:30, 10:30] is refused and
        /// traced.
        /// </summary>
        private class HistoryRequestExecInfo<T> where T : IBarBase
        {
            private bool Inited;
            private int m_id;

            public HistoryRequestExecInfo(int _id)
            {
                m_id = _id;
            }

            public DateTime From { get; set; }

            public DateTime To { get; set; }

            public override string ToString()
            {
                return string.Format("{0}, To: {1}", From, To);
            }

            public bool Update(List<T> _tmp)
            {
                DateTime _from = _tmp[0].Time;
                DateTime _to = _tmp[_tmp.Count - 1].Time;
                if (!Inited)
                {
                    From = _from;
                    To = _to;
                    Inited = true;
                    return true;
                }
                // Accepted only when the chunk ends at or before the earliest time already sent,
                // so data for an id can only extend backward. To is not updated afterwards.
                if (_to <= From)
                {
                    From = _from;
                    return true;
                }
                Trace.TraceInformation("!!!!!!BAD HTBlock ID= {0} [{1} - {2}]     prev [{3} - {4}]", m_id, _from, _to, From, To);
                return false;
            }
        }

        /// <summary>
        /// Subscribes to real-time ticks in its constructor, so the subscription exists before the
        /// pool records the transaction; Subscribe is empty. IsRT is true, so its ids appear in
        /// ActiveRT and receive connection statuses.
        /// </summary>
        private sealed class RTTransaction : Utils.MarshalByRefObjectInfiniteLifeTime, ITransaction
        {
            private readonly RTTransactionParams m_params;
            private readonly FenraDorImpl m_host;
            private readonly RTDataRequest m_my_request;
            private volatile bool disposed;
            private readonly List<int> m_ids = new List<int>();

            public RTTransaction(int _id, RTTransactionParams _params, FenraDorImpl _host)
            {
                m_params = _params;
                m_host = _host;
                m_my_request = new RTDataRequest(m_params.Symbol, m_params.Field);
                m_host.Symbology.RT.SubscribeToRT(m_my_request, OnRT, true);
                Add(_id);
            }

            /// <summary>
            /// Proxy callback. It hands the batch to the callback queue, so packing and sink calls
            /// run there.
            /// </summary>
            public void OnRT(RTTick[] data)
            {
                m_host.AsyncCall(() => OnRTImpl(data));
            }

            private int[] ids { get { return m_ids.ToArray(); } }

            /// <summary>
            /// Empty batches are ignored. Each batch goes to every id as DataChanged followed by
            /// Update. Once the newest tick's timestamp is later than To, each id also gets
            /// Complete, but data keeps flowing until the id is removed.
            /// </summary>
            public void OnRTImpl(RTTick[] data)
            {
                if (disposed) return;
                if (0 == data.Length) return;
                byte[] _bytes = BarsPack.Bars2Bytes(Utils.RTTicks2STicks(data, true));
                bool _complete = m_params.To < data[data.Length - 1].TimeStamp;
                foreach (int _id in ids)
                {
                    m_host.DataChanged(_id, _bytes);
                    m_host.Update(_id);
                    if (_complete)
                    {
                        m_host.LogText("Realtime transaction {0} complete", _id);
                        m_host.Complete(_id);
                    }
                }
            }

            public void Subscribe() { }

            public string RequestID { get { return m_params.RequestID; } }

            /// <summary>
            /// Queues an online status and an Update for the id, then records the id.
            /// </summary>
            public void Add(int _id)
            {
                m_host.AsyncCall(() =>
                                     {
                                         if (disposed) return;
                                         m_host.Status(_id, RequestMode.eRM_RealTime, ConnectionStatus.eCS_ONLINE);
                                         m_host.Update(_id);
                                     });
                m_ids.Add(_id);
            }

            public void Remove(int _id)
            {
                m_ids.Remove(_id);
            }

            public bool CanBeDisposed { get { return 0 == m_ids.Count; } }

            public bool IsRT { get { return true; } }

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                m_host.Symbology.RT.UnSubscribeFromRT(m_my_request, OnRT);
            }
        }

        /// <summary>
        /// Holds exactly one id. Add is rejected, and Remove clears the id, which makes
        /// CanBeDisposed true. IsRT is false, so DOM ids get no connection statuses.
        /// </summary>
        private sealed class DOMTransaction : Utils.MarshalByRefObjectInfiniteLifeTime, ITransaction
        {
            private int? m_id;
            private readonly DOMTransactionParams m_params;
            private readonly FenraDorImpl m_host;
            private readonly DomRequest m_my_request;
            private volatile bool disposed;

            public DOMTransaction(int _id, DOMTransactionParams _params, FenraDorImpl _host)
            {
                m_params = _params;
                m_host = _host;
                m_my_request = new DomRequest(m_params.Symbol);
                m_id = _id;
                m_host.Symbology.RT.SubscribeDOM(m_my_request, OnDOM);
            }

            public void OnDOM(byte[] data)
            {
                // Unpacks on the proxy's thread. Conversion and the sink call run on the callback
                // queue.
                m_host.AsyncCall(() => OnDOMImpl(LMAX.Common.Packer.UnPackDOM(data)));
            }

            /// <summary>
            /// Asks come first, then bids, each level as its own row. data.Depth only sets the
            /// list's initial capacity.
            /// </summary>
            private static SDOMRow[] DOMData2SDOMRow(DOMData data)
            {
                List<SDOMRow> _rows = new List<SDOMRow>(data.Depth);
                FillAsks(data, _rows);
                FillBids(data, _rows);
                return _rows.ToArray();
            }

            /// <summary>
            /// Each ask level becomes an Update row with Flags 7; the first level also sets BestAsk
            /// and ORs in 128. Returns the best price, 0 when there are no levels, or null when
            /// data or Asks is null. The return value is not used.
            /// </summary>
            private static double? FillAsks(DOMData data, ICollection<SDOMRow> _result)
            {
                if (null == data || null == data.Asks) return null;
                double _best = 0;
                for (int i = 0; i < data.Asks.Length; i++)
                {
                    SDOMRow _row = new SDOMRow
                                       {
                                           Operation = EDOMOperation.Update,
                                           Ask = data.Asks[i].Price,
                                           AskSize = (float)data.Asks[i].Volume,
                                           AskTime = data.TimeStamp,
                                           Flags = 7
                                       };
                    if (0 == i)
                    {
                        _row.BestAsk = _best = _row.Ask;
                        _row.Flags |= 128;
                    }
                    _result.Add(_row);
                }
                return _best;
            }

            /// <summary>
            /// Mirrors FillAsks for bids, with Flags 56, and ORs in 256 on the first level, which
            /// also sets BestBid.
            /// </summary>
            private static double? FillBids(DOMData data, ICollection<SDOMRow> _result)
            {
                if (null == data || null == data.Bids) return null;
                double _best = 0;
                for (int i = 0; i < data.Bids.Length; i++)
                {
                    SDOMRow _row = new SDOMRow
                                       {
                                           Operation = EDOMOperation.Update,
                                           Bid = data.Bids[i].Price,
                                           BidSize = (float)data.Bids[i].Volume,
                                           BidTime = data.TimeStamp,
                                           Flags = 56
                                       };
                    if (0 == i)
                    {
                        _row.BestBid = _best = _row.Bid;
                        _row.Flags |= 256;
                    }
                    _result.Add(_row);
                }
                return _best;
            }

            /// <summary>
            /// Sends each snapshot's rows to the DOM listener under the single id. Snapshots that
            /// produce no rows are skipped.
            /// </summary>
            public void OnDOMImpl(IEnumerable<DOMData> data)
            {
                if (disposed) return;
                foreach (DOMData _dom in data)
                {
                    SDOMRow[] _rows = DOMData2SDOMRow(_dom);
                    if (!Utils.Empty((ICollection)_rows))
                        m_params.Sink.UpdateDOM(m_id.Value, _rows);
                }
            }

            public void Subscribe() { }

            public string RequestID { get { return m_params.RequestID; } }

            public void Add(int _id)
            {
                Trace.Assert(false);
                throw new NotSupportedException("this is never been called");
            }

            public void Remove(int _id)
            {
                // Expects the id this transaction was created with. Clearing it lets the pool
                // dispose the transaction.
                Trace.Assert(m_id == _id);
                m_id = null;
            }

            public bool CanBeDisposed { get { return !m_id.HasValue; } }

            public bool IsRT { get { return false; } }

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                m_host.Symbology.RT.UnSubscribeDOM(m_my_request, OnDOM);
                m_params.Dispose();
            }
        }

        /// <summary>
        /// Coalesces updates. OnSL only stores the latest value and a flag under the lock. The 50
        /// ms timer takes it and sends at most one status line per tick to all ids, so several
        /// updates between ticks collapse into the last one.
        /// </summary>
        private sealed class StatusLineTransaction : Utils.MarshalByRefObjectInfiniteLifeTime, ITransaction
        {
            private readonly FenraDorImpl m_host;
            private readonly StatusLineTransactionParams m_params;
            private bool m_new_data;
            private LMAX.Common.StatusLine m_data;
            private volatile bool disposed;

            private int[] ids
            {
                get { lock (this) return m_id.ToArray(); }
            }

            private readonly List<int> m_id = new List<int>();

            public StatusLineTransaction(int _id, StatusLineTransactionParams _params, FenraDorImpl _host)
            {
                m_host = _host;
                m_params = _params;
                Add(_id);
                m_host.Symbology.RT.SubscribeSL(m_params.Request, OnSL);
                // Removed in Dispose. Otherwise the host's event would keep this transaction
                // referenced and still sending after it was released.
                m_host.OnTimer += _OnTimer;
            }

            /// <summary>
            /// Takes and clears the pending value under the lock, then builds and sends it outside
            /// the lock.
            /// </summary>
            private void _OnTimer(object sender, EventArgs e)
            {
                LMAX.Common.StatusLine? _data = null;
                lock (this)
                {
                    if (m_new_data)
                    {
                        m_new_data = false;
                        _data = m_data;
                    }
                }
                if (_data.HasValue)
                    OnSLImpl(_data.Value);
            }

            public void Subscribe() { }

            public void OnSL(LMAX.Common.StatusLine data)
            {
                lock (this)
                {
                    m_new_data = true;
                    m_data = data;
                }
            }

            /// <summary>
            /// Builds a 2×11 table: row 0 holds the field ids and row 1 the values in the same
            /// columns. Time and date are the Julian parts of data.Time; prices are doubles and
            /// sizes are truncated to int. The last column holds data.Time as a DateTime.
            /// </summary>
            private void OnSLImpl(LMAX.Common.StatusLine data)
            {
                int date, time;
                Utils.DateTime2JulianDate(data.Time, out date, out time);
                object[,] _status_line = new object[2, 11];
                _status_line[0, 0] = StatusLineFields.TS_STATUS_LINE_TIME;
                _status_line[0, 1] = StatusLineFields.TS_STATUS_LINE_DATE;
                _status_line[0, 2] = StatusLineFields.TS_STATUS_LINE_HIGH;
                _status_line[0, 3] = StatusLineFields.TS_STATUS_LINE_LOW;
                _status_line[0, 4] = StatusLineFields.TS_STATUS_LINE_PREV;
                _status_line[0, 5] = StatusLineFields.TS_STATUS_LINE_LAST;
                _status_line[0, 6] = StatusLineFields.TS_STATUS_LINE_BID;
                _status_line[0, 7] = StatusLineFields.TS_STATUS_LINE_BID_SIZE;
                _status_line[0, 8] = StatusLineFields.TS_STATUS_LINE_ASK;
                _status_line[0, 9] = StatusLineFields.TS_STATUS_LINE_ASK_SIZE;
                _status_line[0, 10] = StatusLineFields.TS_STATUS_LINE_TIMESTAMP;
                _status_line[1, 0] = time;
                _status_line[1, 1] = date;
                _status_line[1, 2] = (double)data.DailyHigh;
                _status_line[1, 3] = (double)data.DailyLow;
                _status_line[1, 4] = (double)data.PrevClose;
                _status_line[1, 5] = (double)data.Last;
                _status_line[1, 6] = data.BestBid.Price;
                _status_line[1, 7] = (int)data.BestBid.Volume;
                _status_line[1, 8] = data.BestAsk.Price;
                _status_line[1, 9] = (int)data.BestAsk.Volume;
                _status_line[1, 10] = data.Time;
                foreach (int _id in ids)
                    m_host.StatusLine(_id, _status_line);
            }

            public string RequestID { get { return m_params.RequestID; } }

            public void Add(int _id)
            {
                lock (this) m_id.Add(_id);
            }

            public void Remove(int _id)
            {
                lock (this) m_id.Remove(_id);
            }

            public bool CanBeDisposed
            {
                get { lock (this) return 0 == m_id.Count; }
            }

            public bool IsRT { get { return false; } }

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                m_host.OnTimer -= _OnTimer;
                m_host.Symbology.RT.UnSubscribeSL(m_params.Request, OnSL);
            }
        }

        /// <summary>
        /// Keeps two maps: id to transaction, and RequestID to transaction. Ids whose params give
        /// the same RequestID share one transaction, which is disposed when its last id is removed.
        /// </summary>
        private sealed class TransactionsPool : IDisposable
        {
            private readonly FenraDorImpl m_host;
            private volatile bool disposed;
            private readonly Dictionary<int, ITransaction> m_transactions_by_id = new Dictionary<int, ITransaction>();
            private readonly Dictionary<string, ITransaction> m_transactions_by_request = new Dictionary<string, ITransaction>();

            public TransactionsPool(FenraDorImpl m_host)
            {
                this.m_host = m_host;
            }

            /// <summary>
            /// Ids of real-time transactions that still hold ids, collected under the lock into a
            /// new list.
            /// </summary>
            public List<int> ActiveRT
            {
                get
                {
                    lock (this)
                        return m_transactions_by_id.Where(_1 => !_1.Value.CanBeDisposed && _1.Value.IsRT)
                                                   .Select(_1 => _1.Key)
                                                   .ToList();
                }
            }

            /// <summary>
            /// Ids must be unique in the pool: a repeated id fails the assert, and then
            /// Dictionary.Add throws. A matching RequestID joins the existing transaction;
            /// otherwise the params create one. Subscribe runs outside the lock, and proxy errors
            /// from it become a COMException.
            /// </summary>
            public void AddTransaction(int _id, TransactionParams _params)
            {
                ITransaction _trans;
                lock (this)
                {
                    Trace.Assert(!m_transactions_by_id.ContainsKey(_id));
                    if (m_transactions_by_request.TryGetValue(_params.RequestID, out _trans))
                    {
                        _trans.Add(_id);
                    }
                    else
                    {
                        _trans = _params.CreateTransaction(_id, m_host);
                        m_transactions_by_request.Add(_trans.RequestID, _trans);
                    }
                    m_transactions_by_id.Add(_id, _trans);
                }
                try
                {
                    _trans.Subscribe();
                }
                catch (LMAXException _ex)
                {
                    Trace.TraceError(_ex.ToString());
                    throw new COMException(_ex.Message, 0);
                }
            }

            /// <summary>
            /// An unknown id throws KeyNotFoundException, which is traced and swallowed, so
            /// removing an id twice has no effect. The transaction is disposed only once it holds
            /// no ids.
            /// </summary>
            public void RemoveTransaction(int _id)
            {
                try
                {
                    ITransaction _trans;
                    lock (this)
                    {
                        _trans = m_transactions_by_id[_id];
                        m_transactions_by_id.Remove(_id);
                    }
                    _trans.Remove(_id);
                    _check_for_disposed(_id, _trans);
                }
                catch (Exception _ex)
                {
                    Trace.TraceError(_ex.ToString());
                }
            }

            /// <summary>
            /// Removing the id again has no effect if it is already gone. The RequestID entry is
            /// dropped before disposing outside the lock, so a later request with the same key
            /// creates a fresh transaction.
            /// </summary>
            private void _check_for_disposed(int _id, ITransaction _trans)
            {
                if (!_trans.CanBeDisposed) return;
                lock (this)
                {
                    m_transactions_by_id.Remove(_id);
                    m_transactions_by_request.Remove(_trans.RequestID);
                }
                _trans.Dispose();
                Trace.TraceInformation("dispose transaction {0}", _id);
                Utils.CallGC();
            }

            /// <summary>
            /// Empties both maps under the lock, then disposes the collected transactions outside
            /// it, tracing each failure. Values are collected per id, so a shared transaction is
            /// disposed once per id; its own disposed flag turns the repeats into no-ops.
            /// </summary>
            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                ITransaction[] _all;
                lock (this)
                {
                    _all = m_transactions_by_id.Values.ToArray();
                    m_transactions_by_id.Clear();
                    m_transactions_by_request.Clear();
                }
                foreach (ITransaction _trans in _all)
                {
                    try
                    {
                        _trans.Dispose();
                    }
                    catch (Exception _ex)
                    {
                        Trace.TraceError(_ex.ToString());
                    }
                }
                Utils.CallGC();
            }
        }

        /// <summary>
        /// Contract the pool relies on. Subscribe may be called again for each joining id. Add and
        /// Remove manage ids, and CanBeDisposed turns true when none remain. IsRT selects ids that
        /// receive connection statuses.
        /// </summary>
        private interface ITransaction : IDisposable
        {
            void Subscribe();
            string RequestID { get; }
            void Add(int _id);
            void Remove(int _id);
            bool CanBeDisposed { get; }
            bool IsRT { get; }
        }

        #endregion
    }
}
