/*
 * Connects a trading platform's COM data-supplier interfaces to a duplex WCF service and moves
 * quotes, history, status-line updates, market depth and symbol searches between them. Calls from
 * the platform become request objects on an input queue. A worker thread takes them off once the
 * connection state allows and forwards them to the service client. Service callbacks put results
 * on an output queue, and a second worker turns them into tick, bar, status-line or DOM packets
 * for the platform's listeners. A third thread runs a connection state machine that starts only
 * after the first request sets a flag; the service reports each state change back through
 * OnConnectionState. Advise must come first, since it stores the sink and creates the proxy,
 * client and threads; Unadvise stops the threads, unregisters the client and releases the COM
 * references.
 */
#region Using
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows.Forms;
using BugSlayerClientNET;
using BridaRoDataFeedInterop;
using CynoDor.BridaRoServiceRef;
using IxteTo;
using PrireVio;
using Common = IxteTo.Common;
using DataFeeds = IxteTo.DataFeeds;
#endregion

namespace CynoDor
{
    /// <summary>
    /// Реализация функциональности источника данных.
    /// </summary>
    [System.ServiceModel.CallbackBehavior(MaxItemsInObjectGraph = 1048576)]
    [ComVisible(true)]
    [Guid("d4c75521-013d-499a-99a1-5bc1beffc3c1")]
    [ProgId("GARNEVEX.BridaRoDFImpl.BridaRoDF.2")]
    [ComSourceInterfaces(typeof (ItsSupplier))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class BridaRoDataFeed : ItsSupplier, ItsSupplierDOM, IBridaRoServiceCallback
    {
        #region App Specifics
        /// <summary>
        /// Name, ShortName, Description and Vendor return these constants directly; the Version
        /// property reads the executing assembly's version instead.
        /// </summary>
        private const string m_Name = "BridaRo";
        private const string m_ShortName = "WB";
        private const string m_Description = "BridaRo Datafeed.";
        private const string m_Version = "1.0.0.1";
        private const string m_Vendor = "IxteTo";
        #endregion

        #region Fields
        /// <summary>
        /// Maps a DOM transaction id to the platform listener that receives its depth rows.
        /// SubscribeDOM fills it, UnsubscribeDOM empties it, and the output thread reads it when
        /// DOMDataEx items arrive. Dictionary.Add throws on a duplicate id.
        /// </summary>
        private Dictionary<int, ItsDOMListener> m_DOM_listeners = new Dictionary<int, ItsDOMListener>();
        #endregion

        #region [ItsSupplier specific methods]
        /// <summary>
        /// Stores the listener before queueing the request, so it is already registered when the
        /// first depth update comes back. The "DOM" argument becomes the request's DomRequest
        /// string, which input_loop checks to choose DOMSubscribe over DataSubscribe. The cast
        /// throws InvalidCastException if pSink is not an ItsDOMListener.
        /// </summary>
        public void SubscribeDOM(object pSink, SDOMRequest DOMRequest)
        {
            NeedStartConnect();
            m_DOM_listeners.Add(DOMRequest.TransactionId, (ItsDOMListener)pSink);
            RealTimeRequest req = new RealTimeRequest(DOMRequest.TransactionId, DOMRequest.SymbolName, DOMRequest.Description, (DataFeeds.SymbolCategory)DOMRequest.Category, DOMRequest.ExchangeName, "DOM");
            m_inputQueue.Enqueue(req);
        }
        public void UnsubscribeDOM(int TransactionId)
        {
            // Only the id and the "DOM" marker matter here, because the removal branch in
            // input_loop passes just the id to DOMUnsubscribe; the symbol fields stay empty.
            RealTimeRequest req = new RealTimeRequest(TransactionId, "", "", (DataFeeds.SymbolCategory)0, "", "DOM");
            req.bAdvise = false;
            m_inputQueue.Enqueue(req);
            // The listener is removed at once, before the queued removal reaches the service, and
            // Remove simply returns false for an unknown id.
            m_DOM_listeners.Remove(TransactionId);
        }

        /// <summary>
        /// Number of depth levels copied per update: the output loop reads Levels[0] to Levels[4]
        /// into a five-row array.
        /// </summary>
        private static int BridaRoDOMDepth = 5;
        /// <summary>
        /// Fills one depth row as a full override at position idx. A side's value is copied and
        /// flagged only when it is positive, so a zero price or size is sent as missing, not as
        /// zero. Example: idx 0, Ask 101.5, Bid 0, AskSize 3 gives Flags = DO_ASK | DO_ASK_LEVEL1 |
        /// DO_ASK_SIZE with BestAsk 101.5, and the bid fields stay unflagged.
        /// </summary>
        private void DOMLevel_2_SDOMRow(ref SDOMRow row, DOMLevel dom_lvl, int idx)
        {
            row.Id = idx;
            row.MarketMaker = "";
            row.Operation = EDOMOperation.DO_OVERRIDE;
            row.bDepthL2 = 0;
            row.Flags = 0;

            if (dom_lvl.Ask > 0.0)
            {
                row.Flags |= (int)EDOMRowFields.DO_ASK;
                row.Ask = dom_lvl.Ask;
                // Only the first level also carries the best-price fields and the level-1 flags.
                if (idx == 0)
                {
                    row.Flags |= (int)EDOMRowFields.DO_ASK_LEVEL1;
                    row.BestAsk = dom_lvl.Ask;
                }
            }
            if (dom_lvl.Bid > 0.0)
            {
                row.Flags |= (int)EDOMRowFields.DO_BID;
                row.Bid = dom_lvl.Bid;
                if (idx == 0)
                {
                    row.Flags |= (int)EDOMRowFields.DO_BID_LEVEL1;
                    row.BestBid = dom_lvl.Bid;
                }
            }
            if (dom_lvl.AskSize > 0)
            {
                row.Flags |= (int)EDOMRowFields.DO_ASK_SIZE;
                row.AskSize = dom_lvl.AskSize;
            }
            if (dom_lvl.BidSize > 0)
            {
                row.Flags |= (int)EDOMRowFields.DO_BID_SIZE;
                row.BidSize = dom_lvl.BidSize;
            }
        }

        #endregion
        #region Client side

        /// <summary>
        /// Shared run flag for all three worker loops; it is volatile so each loop sees shut_down
        /// clear it without a lock.
        /// </summary>
        private volatile bool bThreadActive = true;
        /// <summary>
        /// Creates new Thread objects on each call, so threads can be started again after
        /// shut_down. All three are background threads, so they do not keep the process alive. Any
        /// exception during creation or start is swallowed.
        /// </summary>
        private void start_threads()
        {
            try
            {
                m_connectControlThread = new Thread(connect_control_loop);
                m_connectControlThread.IsBackground = true;

                m_inputThread = new Thread(input_loop);
                m_inputThread.IsBackground = true;

                m_outputThread = new Thread(output_loop);
                m_outputThread.IsBackground = true;

                // Set before the threads start, because a previous shut_down left it false and the
                // loops would otherwise return at once.
                bThreadActive = true;
                if (!m_connectControlThread.IsAlive)
                    m_connectControlThread.Start();

                if (!m_inputThread.IsAlive)
                    m_inputThread.Start();

                if (!m_outputThread.IsAlive)
                    m_outputThread.Start();

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Order matters. The state change makes input_loop stop dequeuing, and the cleared flag
        /// ends every loop. The null pushed into each queue is ignored by both loops, so its only
        /// job is to let a waiting Dequeue return so the loop can recheck bThreadActive. Join runs
        /// only when the thread state is exactly Running.
        /// </summary>
        private void shut_down()
        {
            try
            {
                m_connectionState = Common.EConnectionStates.ST_NOT_INITIALIZED;
                bThreadActive = false;

                if (null != m_connectControlThread && m_connectControlThread.ThreadState == System.Threading.ThreadState.Running)
                    m_connectControlThread.Join();

                // A null item does nothing in input_loop, so it only frees a Dequeue that may be
                // waiting for an item.
                m_inputQueue.Enqueue(null);
                if (m_inputThread.ThreadState == System.Threading.ThreadState.Running)
                    m_inputThread.Join();

                m_outputQueue.Enqueue(null);
                if (m_outputThread.ThreadState == System.Threading.ThreadState.Running)
                    m_outputThread.Join();

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Polls every 100 ms and does nothing until StartConnection is set. NOT_CONNECTED reports
        /// offline and moves to CONNECT_PENDING. CONNECT_PENDING moves to CONNECTING and calls
        /// try_connect. The TCP-only and HTTP-only states keep calling try_connect on every pass.
        /// CONNECTED only reports. No case matches CONNECTING, so the loop idles there until
        /// OnConnectionState or the catch block sets another state.
        /// </summary>
        private void connect_control_loop()
        {
            // These ServicePointManager settings are process-wide, so they also apply to other
            // HTTP connections made in the same process.
            System.Net.ServicePointManager.MaxServicePoints = 10;
            System.Net.ServicePointManager.MaxServicePointIdleTime = 10000;
            System.Net.ServicePointManager.UseNagleAlgorithm = true;
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.CheckCertificateRevocationList = true;
            System.Net.ServicePointManager.DefaultConnectionLimit = 2;

            m_connectionState = Common.EConnectionStates.ST_NOT_CONNECTED;

            // prev_state records the last state already reported, so status and log messages go
            // out only on a transition, not on every 100 ms pass.
            Common.EConnectionStates prev_state = m_connectionState;
            while (bThreadActive)
            {
                if (StartConnection)
                {
                    try
                    {
                        int date = 0;
                        int time = 0;
                        Common.EConnectionStates next_state = m_connectionState;
                        switch (m_connectionState)
                        {
                            case Common.EConnectionStates.ST_NOT_CONNECTED:
                                // No failure is logged on the first pass, where prev_state is
                                // still NOT_CONNECTED; a later fall back from another state logs
                                // it.
                                if (prev_state != Common.EConnectionStates.ST_NOT_CONNECTED)
                                { m_logger.LogText(Resource.ConnectionFailed); }
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
                                OnFeedStatus(DataFeeds.ConnectionStatus.eCS_OFFLINE);
                                // Sets prev_state as well as the current state, so the next pass
                                // sees CONNECT_PENDING as already reported and goes straight to
                                // connecting.
                                prev_state = next_state = m_connectionState = Common.EConnectionStates.ST_CONNECT_PENDING;
                                break;
                            case Common.EConnectionStates.ST_CONNECT_PENDING:
                                // CONNECTING is set before the attempt, so the catch block can
                                // tell that this attempt threw and put the state back to
                                // NOT_CONNECTED for another try.
                                m_connectionState = Common.EConnectionStates.ST_CONNECTING;
                                try_connect(ref prev_state);
                                break;
                            // Partial availability is reported once on entry as PARTLY_CONNECTED.
                            // After that, try_connect is called every 100 ms until the service
                            // reports a different state.
                            case Common.EConnectionStates.ST_TCP_AVAILABLE:
                                if (prev_state != m_connectionState)
                                {
                                    OnFeedStatus(DataFeeds.ConnectionStatus.PARTLY_CONNECTED);
                                    m_logger.LogText(string.Format("TCP Services are available only!"));
                                }
                                try_connect(ref prev_state);
                                break;
                            // HTTP-only availability is reported to the platform as online, unlike
                            // the TCP-only case.
                            case Common.EConnectionStates.ST_HTTP_AVAILABLE:
                                if (prev_state != m_connectionState)
                                {
                                    OnFeedStatus(DataFeeds.ConnectionStatus.eCS_ONLINE);
                                    m_logger.LogText(string.Format("HTTP services are available only!"));
                                }
                                try_connect(ref prev_state);
                                break;
                            case Common.EConnectionStates.ST_CONNECTED:
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
                                if (prev_state != Common.EConnectionStates.ST_CONNECTED)
                                {
                                    OnFeedStatus(DataFeeds.ConnectionStatus.eCS_ONLINE);
                                    m_logger.LogText(Resource.ConnectionOK);
                                }
                                // Keeping prev_state at CONNECTED means that a later fall back to
                                // NOT_CONNECTED logs the failure message.
                                prev_state = m_connectionState;
                                break;
                            // shut_down sets this state; offline is then reported on each pass for
                            // as long as the loop is still running.
                            case Common.EConnectionStates.ST_NOT_INITIALIZED:
                                OnFeedStatus(DataFeeds.ConnectionStatus.eCS_OFFLINE);
                                break;
                        }
                    }
                    catch (System.Exception) 
                    {
                        // an attempt that throws, e.g. with the service gone, failed: the next one starts over
                        if (m_connectionState == Common.EConnectionStates.ST_CONNECTING)
                            m_connectionState = Common.EConnectionStates.ST_NOT_CONNECTED;
                    }
                }
                // This interval sets both the polling rate and how soon the loop notices that
                // bThreadActive was cleared.
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Stamps the current UTC time as Julian date and time and passes the status code to the
        /// connections listener. If no listener is advised, the status is dropped.
        /// </summary>
        private void OnFeedStatus(DataFeeds.ConnectionStatus status)
        {
            int date = 0;
            int time = 0;

            Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
            if (null != m_conn_status_sink)
                m_conn_status_sink.Status(date, time, 0, (int)status);
        }
        /// <summary>
        /// Проверка и установка соединения.
        /// </summary>
        private void try_connect(ref Common.EConnectionStates prev_state)
        {
            // Читаем настройки соединения
            ConnectionParams connParams = new ConnectionParams();
            // If the stored settings cannot be read, the settings dialog opens modally on this
            // connection thread and blocks it until closed. The state then returns to
            // NOT_CONNECTED, so the next pass reports offline and tries again with the new values.
            if (!read_connection_params(ref connParams))
            {
                ShowProperties(0);  // internal settings are invalid, so we need to show settings window
                m_connectionState = Common.EConnectionStates.ST_NOT_CONNECTED;
                return;
            }

            // prev_state is passed by ref and updated here, so repeated attempts in the same state
            // log the connecting message only once.
            if (m_connectionState != prev_state)
            {
                m_logger.LogText(string.Format(Resource.Connecting, connParams.IP, connParams.Port.ToString(), connParams.HttpIP, connParams.HttpPort.ToString()));
            }
            prev_state = m_connectionState;
            // The outcome of this call is not read here; the resulting state reaches
            // m_connectionState through the OnConnectionState callback.
            m_client.Connect(connParams);
        }
        /// <summary>
        /// Reads four settings in a fixed order: TCP address, TCP port, HTTP address, HTTP port. A
        /// port that does not parse as 0 to 65535 falls back to a default, so "70000" or "" gives
        /// 5333 for TCP and 8333 for HTTP. Addresses are copied unchecked. It returns false only
        /// when ReadSettings fails.
        /// </summary>
        private bool read_connection_params(ref ConnectionParams connParams)
        {
            string[] values = null;
            bool bRead = Utils.ReadSettings(new string[]{
                Utils.PropName_TCPAddress,
                Utils.PropName_TCPPort,
                Utils.PropName_HttpAddress,
                Utils.PropName_HttpPort
            }, ref values);
            if (!bRead)
                return false;

            connParams.IP = values[0];
            ushort port;
            connParams.Port = ushort.TryParse(values[1], out port) ? port : (ushort)5333;
            connParams.HttpIP = values[2];
            connParams.HttpPort = ushort.TryParse(values[3], out port) ? port : (ushort)8333;
            return true;
        }
        #endregion

        #region Thread functions
        private Thread m_connectControlThread;
        private Thread m_inputThread;
        private Thread m_outputThread;
        #endregion

        #region Connection control.
        // Соединение устанавливается когда запрашиваются первые данные. В не зависимости от того, успешно ли
        // запрашиваются данные, соединение продолжается. Соединение обрывается при закрытии платформы.
        private volatile bool StartConnection;
        /// <summary>
        /// Called by SubscribeDOM, search_symbols, AdviseTransaction and AdviseStatusLine; nothing
        /// in this class sets the flag back to false.
        /// </summary>
        private void NeedStartConnect()
        {
            StartConnection = true;
        }
        #endregion
        #region Queues
        /// <summary>
        /// Both queues are created with a capacity argument of 10000. The input queue carries
        /// HistoryRequest, RealTimeRequest and SearchRequest objects; the output queue carries the
        /// results put there by the service callbacks.
        /// </summary>
        private Common.BlockingQueue m_inputQueue = new Common.BlockingQueue(10000);
        private Common.BlockingQueue m_outputQueue = new Common.BlockingQueue(10000);
        #endregion

        #region Input requests
        /// <summary>
        /// Waits in 500 ms steps until some transport is available, then handles one request per
        /// pass. A request that needs a transport that is not up goes back to the tail of the
        /// queue: history and search need HTTP, real-time needs TCP. Example: in TCP_AVAILABLE a
        /// HistoryRequest is requeued, while a RealTimeRequest behind it is sent. Per-item
        /// exceptions are swallowed so the loop keeps running.
        /// </summary>
        private void input_loop()
        {
            Object newItem = null;
            while (bThreadActive)
            {
                // In pending or connecting states the requests stay queued and are kept in their
                // order.
                if (m_connectionState != Common.EConnectionStates.ST_CONNECTED && m_connectionState != Common.EConnectionStates.ST_TCP_AVAILABLE && m_connectionState != Common.EConnectionStates.ST_HTTP_AVAILABLE)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // Message processing
                try
                {
                    newItem = null;
                    // If Dequeue throws, newItem stays null and the pass does nothing.
                    newItem = m_inputQueue.Dequeue();
                }
                catch (Exception)
                {
                }
                if (null != newItem)
                {
                    try
                    {
                        // Requests are told apart by exact runtime type, so a subclass of these
                        // request types would match no branch and be dropped.
                        if (newItem.GetType() == typeof(HistoryRequest))
                        {
                            HistoryRequest hreq = newItem as HistoryRequest;
                            if (m_connectionState == Common.EConnectionStates.ST_TCP_AVAILABLE)
                            { // requests are available only by HTTP
                                m_inputQueue.Enqueue(hreq);
                                continue;
                            }

                            // The resolution name is split on '_' and its second part is logged,
                            // so eR_MINUTE shows as "MINUTE" and Custom_Day as "Day".
                            m_logger.LogText(string.Format("Request history <{4} {5}> data for {0}-{1}-{2} (id={3}) from {6} to {7}", hreq.Symbol, hreq.Exchange, hreq.Description, hreq.Id,
                                 hreq.ResolutionSize, hreq.Resolution.ToString().Split(new char[] { '_' })[1], hreq.From.ToString(), hreq.To.ToString()));

                            Symbol sym = new Symbol();
                            sym.Name = hreq.Symbol;
                            sym.Exchange = hreq.Exchange;
                            sym.Description = hreq.Description;

                            // Send 'Progress' message
                            int date = 0;
                            int time = 0;
                            Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
                            // The progress message (kind 0, start 1) is sent before the request
                            // goes out, so the platform shows progress while the service works.
                            m_sink.Status((int)hreq.Id, /* progress message */0, date, time, /* start progress */1);

                            // This call starts the request only; the result comes back later
                            // through OnHistoryTicks or OnHistoryBars and is finished by
                            // output_loop.
                            m_client.HistorySubscribe(sym, hreq.Id, (int)hreq.Resolution, hreq.ResolutionSize, hreq.From, hreq.To, hreq.SessionsTimeZoneInformation);
                        }
                        else if (newItem.GetType() == typeof(RealTimeRequest))
                        {
                            RealTimeRequest rreq = newItem as RealTimeRequest;
                            if (m_connectionState == Common.EConnectionStates.ST_HTTP_AVAILABLE)
                            { // requests are available only by TCP
                                m_inputQueue.Enqueue(rreq);
                                continue;
                            }
                            Symbol sym = new Symbol();
                            sym.Name = rreq.Symbol;
                            sym.Exchange = rreq.Exchange;
                            sym.Description = rreq.Description;
                            if (rreq.bAdvise)
                            { // add new RT data request
                                // A non-empty DomRequest marks requests built by SubscribeDOM with
                                // "DOM"; those go to the depth subscription instead of quotes.
                                if (rreq.DomRequest.Length > 0)
                                { // DOM request.
                                    m_logger.LogText(string.Format("Subscribe DOM for {0}-{1}-{2} (id={3})", rreq.Symbol, rreq.Exchange, rreq.Description, rreq.Id));
                                    m_client.DOMSubscribe(rreq.Id, sym);
                                }
                                else
                                { // RT Quotes request
                                    m_logger.LogText(string.Format("Request real time data for {0}-{1}-{2} (id={3})", rreq.Symbol, rreq.Exchange, rreq.Description, rreq.Id));

                                    // Send 'RT detailed' progress message
                                    int date = 0;
                                    int time = 0;
                                    Utils.DateTime2JulianDate(DateTime.UtcNow, out date, out time);
                                    // Same status call as for history, but with kind 1 for
                                    // real-time detail progress.
                                    m_sink.Status((int)rreq.Id, /* RT detailed progress message */1, date, time, /* start progress */1);

                                    lock (m_rt_requests) // the output thread and the caller's unadvise read the requests too
                                    if (m_rt_requests.ContainsKey(rreq.HashString()))
                                        m_rt_requests[rreq.HashString()].Add(rreq);
                                    else
                                    {
                                        // The first request for a symbol hash opens the list and
                                        // subscribes once at the service. Later requests for the
                                        // same hash only join the list, so one service
                                        // subscription feeds several platform ids.
                                        List<RealTimeRequest> rt_rreqs = new List<RealTimeRequest>();
                                        rt_rreqs.Add(rreq);
                                        m_rt_requests.Add(rreq.HashString(), rt_rreqs);
                                        m_client.DataSubscribe(sym);
                                    }
                                }
                            }
                            else
                            { // remove existing RT data request
                                if (rreq.DomRequest.Length > 0)
                                { // remove DOM request
                                    m_logger.LogText(string.Format("Unsubscribe DOM for {0}-{1}-{2} (id={3})", rreq.Symbol, rreq.Exchange, rreq.Description, rreq.Id));
                                    // DOM removal goes to the service by id alone; the listener
                                    // entry was already removed by UnsubscribeDOM.
                                    m_client.DOMUnsubscribe(rreq.Id);
                                }
                                else
                                { // RT Quotes request
                                    m_logger.LogText(string.Format("Stop real time data for {0}-{1}-{2} (id={3})", rreq.Symbol, rreq.Exchange, rreq.Description, rreq.Id));
                                    lock (m_rt_requests)
                                    if (m_rt_requests.ContainsKey(rreq.HashString()))
                                    {
                                        // The service subscription is dropped only when the
                                        // leaving request is the last one for the hash, and then
                                        // the key is removed too. List.Remove matches by Equals;
                                        // unadvise_real_time queues the same object it found in
                                        // the list, so the match holds by reference.
                                        if (m_rt_requests[rreq.HashString()].Count == 1)
                                        {
                                            m_client.DataUnsubscribe(sym);
                                            string key = rreq.HashString();
                                            m_rt_requests[key].Remove(rreq);
                                            m_rt_requests.Remove(key);
                                        }
                                        else
                                            m_rt_requests[rreq.HashString()].Remove(rreq);
                                    }
                                }
                            }
                        }
                        else if (newItem.GetType() == typeof(SearchRequest))
                        {
                            SearchRequest sreq = newItem as SearchRequest;
                            if (m_connectionState == Common.EConnectionStates.ST_TCP_AVAILABLE)
                            { // requests are available only by HTTP
                                m_inputQueue.Enqueue(sreq);
                                continue;
                            }
                            // Search results come back through OnSymbolSearch, which queues them
                            // for output_loop.
                            m_client.SearchSymbols(sreq.m_pattern);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion

        #region Output
        /// <summary>
        /// Takes results off the output queue and dispatches them by exact type to the supplier
        /// sink, the DOM listener or the open add-symbols dialog. Unlike input_loop it does not
        /// check the connection state. Exceptions are swallowed per item, so one bad item only
        /// drops itself.
        /// </summary>
        private void output_loop()
        {
            Object newItem = null;
            while (bThreadActive)
            {
                // Message processing
                try
                {
                    newItem = null;
                    newItem = m_outputQueue.Dequeue();
                }
                catch (Exception)
                {
                }
                if (null != newItem)
                {
                    try
                    {
                        if (newItem.GetType() == typeof(RealTimeData))
                        {
                            RealTimeData data = newItem as RealTimeData;
                            List<RealTimeRequest> rt_reqs;
                            lock (m_rt_requests)
                                rt_reqs = m_rt_requests[data.m_symbol_hash].Where(req => req.Field == data.m_field || req.bStatusLine).ToList();
                            if (null != rt_reqs)
                            {
                                foreach (RealTimeRequest rt_req in rt_reqs)
                                {
                                    if (rt_req.bStatusLine)
                                    {
                                        DataFeeds.SStatusLine sl = new DataFeeds.SStatusLine();
                                        sl.Date = data.m_tickData.Date;
                                        sl.Time = data.m_tickData.Time;
                                        int dwFlags = 0;
                                        dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_DATE;
                                        dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_TIME;
                                        // Only ask and bid ticks add a price to the status line;
                                        // other fields such as trades update just its date and
                                        // time.
                                        switch (data.m_field)
                                        {
                                            case DataFeeds.Field.eF_ASK:
                                                sl.Ask = data.m_tickData.Price;
                                                dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_ASK;
                                                break;
                                            case DataFeeds.Field.eF_BID:
                                                sl.Bid = data.m_tickData.Price;
                                                dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_BID;
                                                break;
                                        }
                                        m_sink.StatusLine((int)rt_req.Id, DataFeeds.BarsPack.StatusLine2Bytes(sl), dwFlags);
                                    }
                                    else
                                    {
                                        // Each chart request gets a one-tick packet and an Update.
                                        // Once the current UTC time reaches the request's To time,
                                        // the request is also completed.
                                        m_sink.DataChanged((int)rt_req.Id, DataFeeds.BarsPack.Bars2Bytes((new DataFeeds.STick[] { data.m_tickData })));
                                        m_sink.Update(rt_req.Id);
                                        if (DateTime.UtcNow >= rt_req.To)
                                        {
                                            m_sink.Complete(rt_req.Id);
                                        }
                                    }
                                }
                            }
                        }
                        else if (newItem.GetType() == typeof(SLData))
                        {
                            SLData data = newItem as SLData;
                            List<RealTimeRequest> rt_reqs;
                            lock (m_rt_requests)
                                rt_reqs = m_rt_requests[data.SymbolHash].Where(req => req.bStatusLine).ToList<RealTimeRequest>();
                            if (null != rt_reqs)
                            {
                                foreach (RealTimeRequest rt_req in rt_reqs)
                                {
                                    int udate = 0;
                                    int utime = 0;

                                    Utils.DateTime2JulianDate(DateTime.UtcNow, out udate, out utime);

                                    DataFeeds.SStatusLine sl = new DataFeeds.SStatusLine();
                                    sl.Date = udate;
                                    sl.Time = utime;
                                    int dwFlags = 0;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_DATE;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_TIME;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_OPEN;
                                    sl.Open = data.Open;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_HIGH;
                                    sl.High = data.High;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_LOW;
                                    sl.Low = data.Low;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_LAST;
                                    sl.Last = data.Last;
                                    dwFlags |= (int)DataFeeds.StatusLineFields.TS_STATUS_LINE_TOTAL_VOLUME;
                                    sl.TotalVolume = data.Volume;
                                    m_sink.StatusLine((int)rt_req.Id, DataFeeds.BarsPack.StatusLine2Bytes(sl), dwFlags);
                                }
                            }
                        }
                        else if (newItem.GetType() == typeof(HistoryTickData))
                        {
                            HistoryTickData data = newItem as HistoryTickData;
                            // An empty history reply sends no data but still completes the
                            // request, so the platform does not wait for it.
                            if (data.m_ticks.Count > 0)
                            {
                                m_logger.LogText(string.Format("Sending {0} ticks from {1} to {2} on Request = {3}", data.m_ticks.Count,
                                 data.m_ticks.First().Time, data.m_ticks.Last().Time, data.m_reqID));
                                List<DataFeeds.STick> stick_bars = data.m_ticks.Select(Converters.HTick2STick).ToList();
                                m_sink.DataChanged((int)data.m_reqID, DataFeeds.BarsPack.Bars2Bytes(stick_bars.ToArray()));
                            }
                            m_logger.LogText(string.Format("History tick request complete = {0}", data.m_reqID));
                            m_sink.Complete((int)data.m_reqID);
                        }
                        else if (newItem.GetType() == typeof(HistoryBarData))
                        {
                            HistoryBarData data = newItem as HistoryBarData;
                            if (data.m_bars.Count > 0)
                            {
                                m_logger.LogText(string.Format("Sending {0} bars from {1} to {2} on Request = {3}", data.m_bars.Count,
                                    data.m_bars.First().Time, data.m_bars.Last().Time, data.m_reqID));
                                // Day-resolution ids recorded by AdviseTransaction get extended
                                // bars (SBarEx); every other bar request gets plain SBar packets.
                                if (m_daily_requests.Contains(data.m_reqID))
                                {
                                    List<DataFeeds.SBarEx> sbarex_bars = data.m_bars.Select(Converters.HBar2SBarEx).ToList();
                                    m_sink.DataChanged((int)data.m_reqID, DataFeeds.BarsPack.Bars2Bytes(sbarex_bars.ToArray()));
                                }
                                else
                                {
                                    List<DataFeeds.SBar> sbar_bars = data.m_bars.Select(Converters.HBar2SBar).ToList();
                                    m_sink.DataChanged((int)data.m_reqID, DataFeeds.BarsPack.Bars2Bytes(sbar_bars.ToArray()));
                                }
                            }
                            m_logger.LogText(string.Format("History bar request complete = {0}", data.m_reqID));
                            m_sink.Complete((int)data.m_reqID);
                        }
                        else if (newItem.GetType() == typeof(SymbolsData))
                        {
                            // Search results go only to an add-symbols dialog that is currently
                            // open; with none open they are dropped.
                            if (null != m_add_symbols_dlg)
                                m_add_symbols_dlg.OnSearch(newItem as SymbolsData);
                        }
                        else if (newItem.GetType() == typeof(DOMDataEx))
                        {
                            DOMDataEx dom_data = newItem as DOMDataEx;
                            SDOMRow[] rows = new SDOMRow[5];
                            // If UnsubscribeDOM already removed this id, the indexer throws
                            // KeyNotFoundException and the catch drops the update.
                            ItsDOMListener to_sink = m_DOM_listeners[dom_data.ID];
                            for (int i = 0; i < BridaRoDOMDepth; ++i)
                            {
                                DOMLevel dom_lvl = dom_data.Data.Levels[i];
                                SDOMRow row = new SDOMRow();
                                DOMLevel_2_SDOMRow(ref row, dom_lvl, i);
                                // The last trade price comes once per snapshot and is copied onto
                                // every depth row.
                                if (dom_data.Data.Last > 0.0)
                                {
                                    row.Flags |= (int)EDOMRowFields.DO_LAST;
                                    row.Last = dom_data.Data.Last;
                                }
                                rows[i] = row;
                            }
                            to_sink.UpdateDOM(dom_data.ID, rows);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion
        #region ItsSupplier implementation
        public void IsProvideAddingSymbols(out int pVal)
        {
            // Reports to the platform that this feed offers the add-symbols dialog.
            pVal = 1;
        }
        /// <summary>
        /// Shows the add-symbols dialog modally, wired to the search, advise and unadvise helpers.
        /// The finally block unadvises the dialog and clears the field, so the output loop stops
        /// sending search results to it. It then releases the portfolio COM reference.
        /// </summary>
        public void DoAddingSymbols(int Datafeed, object Portfolio)
        {
            var qmPortfolio = (IqmAddingSymbol)Portfolio;
            try
            {
                m_add_symbols_dlg = new BridaRoAddSymbols(Datafeed, qmPortfolio, search_symbols, advise_async, unadvise_async);
                m_add_symbols_dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                m_add_symbols_dlg.Unadvise();
                m_add_symbols_dlg = null;
                Utils.ReleaseComRef<IqmAddingSymbol>(ref qmPortfolio);
            }
        }
        private void search_symbols(string pattern)
        {
            NeedStartConnect();
            m_inputQueue.Enqueue(new SearchRequest(pattern));
        }
        /// <summary>
        /// Runs advise_impl on a thread-pool thread through the delegate's BeginInvoke, so the
        /// dialog does not wait for the client and threads to be built.
        /// </summary>
        private void advise_async()
        {
            async_task func = this.advise_impl;
            func.BeginInvoke(null, null);
        }
        private void unadvise_async()
        {
            // Same pattern for teardown: unadvise_impl runs without blocking the dialog.
            async_task func = this.unadvise_impl;
            func.BeginInvoke(null, null);
        }

        /// <summary>
        /// Also called by try_connect on the connection thread when the settings cannot be read;
        /// the using block disposes the dialog after it closes.
        /// </summary>
        public void ShowProperties(int datafeed)
        {
            using (BridaRoSettings dialog = new BridaRoSettings())
                dialog.ShowDialog();
        }
        /// <summary>
        /// Releases any listener advised earlier before storing the new one, so only one
        /// connections listener is held at a time.
        /// </summary>
        public void AdviseConnectionsStatus(int datafeed, object pSink)
        {
            // if another sink is advised - release COM object
            Utils.ReleaseComRef<ItsConnectionsListener>(ref m_conn_status_sink);

            m_conn_status_sink = (ItsConnectionsListener)pSink;

        }
        public void UnadviseConnectionsStatus(int datafeed, object pSink)
        {
            // release COM object
            Utils.ReleaseComRef<ItsConnectionsListener>(ref m_conn_status_sink);

            m_conn_status_sink = null;
        }
        /// <summary>
        /// Real-time mode answers 0 at once for any resolution other than tick. Otherwise it
        /// answers 1 for 1-second, for 1, 3, 5, 15 and 30 minutes, and for 1 day under either day
        /// resolution. Any other size, such as 10 minutes, finds no matching case and keeps the
        /// initial 0.
        /// </summary>
        public void IsProvide(int mode, int symbol, int category, int resolutionSize, int resolution,
                               int field, out int pVal)
        {
            pVal = 0;
            if (Utils.IsRTMode(mode))
            {
                if (resolution != (int)DataFeeds.Resolution.eR_TICK)
                    return;
            }

            switch ((DataFeeds.Resolution)resolution)
            {
                case (DataFeeds.Resolution.eR_SECOND):  // seconds
                    pVal = (resolutionSize == 1 ? 1 : 0); // 1 second only
                    break;
                case (DataFeeds.Resolution.eR_MINUTE):  // minutes
                    switch (resolutionSize)
                    {
                        case 2: case 4:
                            pVal = (0); // <-- we don't provide such frames
                            break;
                        case 1: case 3: case 5:
                        case 15: case 30:
                            pVal = (1); // <-- we provide such frames
                            break;
                    }
                    break;
                case (DataFeeds.Resolution.Custom_Day):  // days
                case (DataFeeds.Resolution.eR_DAY):
                    pVal = (resolutionSize == 1 ? 1 : 0); // 1 day only
                    break;
            }
        }
        public void Advise(object pSink)
        {
            // Releases any previous supplier sink first, then stores the new one and builds the
            // client and threads synchronously through advise_impl.
            Utils.ReleaseComRef<ItsSupplierListener>(ref m_sink);

            m_sink = (ItsSupplierListener)pSink;

            advise_impl();
        }
        /// <summary>
        /// Teardown comes before the sink is released, so the worker threads stop calling m_sink
        /// before release_COM frees it.
        /// </summary>
        public void Unadvise()
        {
            unadvise_impl();

            Utils.ReleaseComRef<ItsSupplierListener>(ref m_sink);

            release_COM();
        }
        public void AdviseTransaction(int id, int datafeed, int symbol,
                                      string symbolName, string description, int category,
                                      int resolutionSize, int resolution, int field,
                                      int exchange, string exchangeName, int startDate, int startTime,
                                      int finishDate, int finishTime, string sessions,
                                      string sessionsTimeZoneInformation,
                                      string exchangeTimeZoneInformation)
        {
            NeedStartConnect();
            // Converts the platform's Julian date and time pairs to DateTime;
            // Utils.IsHistoryRequest then decides between a history request and a real-time one.
            DateTime from = Utils.JulianDate2DateTime(startDate, startTime);
            DateTime to = Utils.JulianDate2DateTime(finishDate, finishTime);
            if (Utils.IsHistoryRequest(from, to))
            {
                HistoryRequest request = new HistoryRequest(id, symbolName, description, (DataFeeds.SymbolCategory)category, exchangeName,
                     from, to,
                     (DataFeeds.Resolution)resolution, resolutionSize, sessions, sessionsTimeZoneInformation);
                // Day-resolution ids are recorded before queueing, so output_loop already finds
                // them when the bars arrive and sends SBarEx packets.
                if (request.Resolution == DataFeeds.Resolution.eR_DAY)
                    m_daily_requests.Add(id);
                m_inputQueue.Enqueue(request);
            }
            else
            {
                RealTimeRequest request = new RealTimeRequest(id, symbolName, description, (DataFeeds.SymbolCategory)category, exchangeName, (DataFeeds.Field)field, from, to);
                // An Update is sent for a real-time request as soon as it is accepted, before the
                // request is even queued.
                m_sink.Update(request.Id);
                request.bAdvise = true;
                m_inputQueue.Enqueue(request);
            }
        }
        public void UnadviseTransaction(int id)
        {
            // Only queues the removal; Update and Complete are then reported at once, without
            // waiting for the input thread to process it.
            unadvise_real_time(id);

            m_sink.Update(id);
            m_sink.Complete(id);
        }
        public void GetResolutions(int mode, int datafeed, int symbol, string symbolName,
                                   string description, int category, int exchange,
                                   string exchangeName, out object answer)
        {
            // Real-time mode offers only tick resolution; otherwise seconds, minutes and both day
            // kinds are offered.
            if (Utils.IsRTMode(mode))
            {
                answer = new uint[] { (uint)DataFeeds.Resolution.eR_TICK };
                return;
            }
            answer = new uint[] {(uint) DataFeeds.Resolution.eR_SECOND,
                                 (uint) DataFeeds.Resolution.eR_MINUTE,
                                 (uint) DataFeeds.Resolution.Custom_Day,
                                 (uint) DataFeeds.Resolution.eR_DAY};
        }
        public void GetResolutionSizes(int mode, int datafeed, int symbol, string symbolName,
                                       string description, int category, int resolution,
                                       int exchange, string exchangeName, out object answer)
        {
            // The answer's shape depends on the case: real-time mode and Custom_Day give a boxed
            // int 1, minutes give a uint array, day gives a one-element array, and seconds or
            // anything unknown leave null.
            answer = null;
            if (Utils.IsRTMode(mode))
            {
                answer = ((int)1);
                return;
            }
            DataFeeds.Resolution res = (DataFeeds.Resolution)resolution;
            switch (res)
            {
                case (DataFeeds.Resolution.eR_SECOND):  // seconds
                    break;
                case (DataFeeds.Resolution.eR_MINUTE):  // minutes
                    answer = (new uint[] { 1, 3, 5, 15, 30 });
                    break;
                case (DataFeeds.Resolution.Custom_Day):  // days
                    answer = 1;
                    break;
                case (DataFeeds.Resolution.eR_DAY):
                    answer = (new uint[] { 1 });
                    break;
            }
        }
        public void GetFields(int mode, int datafeed, int symbol, string symbolName,
                              string description, int category, int resolutionSize, int resolution,
                              int exchange, string exchangeName, out object answer)
        {
            // The same three fields are offered whatever the mode, symbol or resolution.
            answer = (new uint[] { (uint)DataFeeds.Field.eF_ASK, (uint)DataFeeds.Field.eF_BID, (uint)DataFeeds.Field.eF_TRADE });
        }
        public void AdviseStatusLine(int id, int datafeed, int symbol,
                                     string symbolName, string description, int category,
                                     int resolutionSize, int resolution, int field,
                                     int exchange, string exchangeName, string sessions, string sessionsTimeZoneInformation)
        {
            NeedStartConnect();
            // A status-line request covers the current instant only, with both From and To set to
            // now; bStatusLine makes output_loop send it status lines instead of tick packets.
            RealTimeRequest request = new RealTimeRequest(id, symbolName, description, (DataFeeds.SymbolCategory)category, exchangeName, (DataFeeds.Field)field,
                                                          DateTime.UtcNow, DateTime.UtcNow);
            request.bStatusLine = true;
            m_inputQueue.Enqueue(request);
                  
        }
        public void UnadviseStatusLine(int id)
        {
            // Status-line requests share m_rt_requests with chart requests, so the same lookup by
            // id removes them.
            unadvise_real_time(id);

            m_sink.Update(id);
            m_sink.Complete(id);
        }

        public int CanSaveToStorage()
        {
            return 1;
        }
        public int CanReadFromStorage()
        {
            return 1;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string ShortName
        {
            get { return m_ShortName; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string Version
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string Vendor
        {
            get { return m_Vendor; }
        }

        public int ConnectionsNumber
        {
            get { return 1; }
        }

        public int ProvideStatusLine
        {
            get { return 0; }
        }

        public int IsAscDataFeed
        {
            get { return 0; }
        }

        public string get_ConnectionName(int Index)
        {
            return "BridaRo connection " + Index.ToString();
        }

        /// <summary>
        /// Final-releases the two listeners only when they are real COM objects; managed listeners
        /// are left to the garbage collector.
        /// </summary>
        private void release_COM()
        {
            if (!Object.ReferenceEquals(null, m_sink) && Marshal.IsComObject(m_sink))
                Marshal.FinalReleaseComObject(m_sink);

            if (!Object.ReferenceEquals(null, m_conn_status_sink) && Marshal.IsComObject(m_conn_status_sink))
                Marshal.FinalReleaseComObject(m_conn_status_sink);
        }
        #endregion

        #region Service
        /// <summary>
        /// Delegate type used by advise_async and unadvise_async to call the impl functions through
        /// BeginInvoke.
        /// </summary>
        private delegate void async_task();
        #endregion

        #region Feed specifics
        readonly Logger m_logger = new Logger("BridaRo");

        // связь с источником данных
        private ItsSupplierListener m_sink;
        // связь с источником данных, для изменения состояния на панели управления 
        private ItsConnectionsListener m_conn_status_sink;

        /// <summary>
        /// Written by the connection loop, try_connect, shut_down and OnConnectionState, and read
        /// by input_loop; volatile so each thread reads the latest value.
        /// </summary>
        public volatile Common.EConnectionStates m_connectionState = Common.EConnectionStates.ST_NOT_CONNECTED;

        /// <summary>
        /// Groups active real-time and status-line requests by symbol hash; the hash also keys
        /// incoming ticks. It is read and written under a lock on itself by the input and output
        /// threads and by unadvise_real_time.
        /// </summary>
        private Dictionary<string, List<RealTimeRequest>> m_rt_requests = new Dictionary<string, List<RealTimeRequest>>();
        /// <summary>
        /// Ids of day-resolution history requests; output_loop checks it to choose SBarEx over
        /// SBar.
        /// </summary>
        private List<int> m_daily_requests = new List<int>();
        #endregion

        #region Dialogs
        private BridaRoAddSymbols m_add_symbols_dlg;
        #endregion

        #region Async channel
        private string m_client_id;

        private IBridaRoService m_client;
        private IBridaRoProxy m_proxy;

        /// <summary>
        /// Builds an unsecured NetTcpBinding endpoint from the configured address and lets the
        /// shared configuration adjust both. This instance is passed as the callback target, so
        /// service pushes arrive on the IBridaRoServiceCallback methods below. It registers with an
        /// id made from "DataFeed" and the current tick count, and returns that id for UnRegister.
        /// </summary>
        private string construct_client(ref IBridaRoService client)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            var IBridaRoServiceContract = new ContractDescription("IBridaRoService");
            ServiceEndpoint ep = new ServiceEndpoint(IBridaRoServiceContract, binding,
                                                new EndpointAddress(IxteTo.WCFConfiguration.ServiceAddress));
            IxteTo.WCFConfiguration.ClientConfig(ref binding, ref ep);

            InstanceContext callback = new InstanceContext(this);
            client = new BridaRoServiceRef.BridaRoServiceClient(callback, binding, ep.Address);

            //call WCF service
            string cl_id = "DataFeed" + DateTime.Now.Ticks.ToString();
            client.Register(cl_id);
            return cl_id;
        }
        private void destroy_client(string client_id, ref IBridaRoService client)
        {
            // With no client, nothing is sent; otherwise the client is unregistered and the
            // reference cleared.
            if (null != client)
            {
                client.UnRegister(client_id);
                client = null;
            }
        }

        /// <summary>
        /// Creates the server host only once; the HTTP namespace check runs before the host is
        /// created and advised.
        /// </summary>
        private void advise_server_proxy()
        {
            if (m_proxy == null)
            {
                HttpNamespaceManger.Utils.CheckHttpRegistered();
                m_proxy = new BridaRoServerHost();
                m_proxy.Advise();
            }
        }

        /// <summary>
        /// Searches every symbol list under the lock for the first request with this id, then
        /// queues that same object with bAdvise false. This lets the input thread's list removal
        /// match it by reference. An unknown id queues nothing.
        /// </summary>
        private void unadvise_real_time(int id)
        {
            try
            {
                RealTimeRequest del_request = null;
                lock (m_rt_requests)
                foreach (var rt_req in m_rt_requests)
                {
                    foreach (var request in rt_req.Value)
                    {
                        if (request.Id == id)
                        {
                            del_request = request;
                            break;
                        }
                    }
                    if (del_request != null)
                        break;
                }
                if (del_request != null)
                {
                    del_request.bAdvise = false;
                    m_inputQueue.Enqueue(del_request);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Impl functions
        /// <summary>
        /// Order matters: threads start last because try_connect and input_loop use m_client, which
        /// construct_client sets just before.
        /// </summary>
        private void advise_impl()
        {
            BSClient.Activate();
            need_log_prices();
            advise_server_proxy();
            m_client_id = construct_client(ref m_client);
            start_threads();
        }
        private void unadvise_impl()
        {
            // Threads are stopped before the client is unregistered, so no worker is using it when
            // it goes away.
            shut_down();
            destroy_client(m_client_id, ref m_client);
            // The proxy is unadvised and released under a lock shared by all instances, and only
            // if advise_server_proxy created one.
            lock (m_proxy_locker)
            {
                if (m_proxy != null)
                {
                    m_proxy.Unadvise();
                    Utils.ReleaseComRef<IBridaRoProxy>(ref m_proxy);
                }
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// When set, OnRealTime traces every incoming price.
        /// </summary>
        bool m_log_prices = false;
        private void need_log_prices()
        {
            try
            {
                string[] val = null;
                Utils.ReadSettings(new string[]{
                    Utils.PropName_LogBrokerPrices
                }, ref val);
                // Logging is on only for the value "yes" in any letter case; a read failure or
                // missing value leaves the previous setting in place.
                m_log_prices = (val[0].ToLower()== "yes");
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region IBridaRoServiceCallback implementation
        /// <summary>
        /// Static, so every instance of this class locks the same object.
        /// </summary>
        private static object m_proxy_locker = new object();
        /// <summary>
        /// Messages for addressee 1 are ignored. "CL" logs a lost connection and reports partly
        /// connected, and "CR" logs a restored one and reports online. Because the else belongs to
        /// the "CR" test, "CL" and every other message are also logged as raw text.
        /// </summary>
        public void BridaRoInfo(int code, int addressee, string message)
        {
            if (addressee == 1)
                return;
            if (message == "CL")
            {
                m_logger.LogText(Resource.ConnectionLost);
                OnFeedStatus(DataFeeds.ConnectionStatus.PARTLY_CONNECTED);
            }
            if (message == "CR")
            {
                m_logger.LogText(Resource.ConnectionRestored);
                OnFeedStatus(DataFeeds.ConnectionStatus.eCS_ONLINE);
            }
            else
            {
                m_logger.LogText(message);
            }   
        }
        public void OnConnectionState(int state)
        {
            // The service's integer is cast straight to the connection-state enum; the connection
            // and input loops act on it from their next pass.
            m_connectionState = (Common.EConnectionStates)state;
        }
        /// <summary>
        /// Order, balance and position callbacks belong to the callback contract and have empty
        /// bodies here.
        /// </summary>
        public void OnOrderState(string account, string symbol, int id,
                                         int q, int qFilled, int type,
                                         double limitPrice, double stopPrice,
                                         double executionPrice, int state)
        {
        }
        /// <summary>
        /// Ticks with a negative field are skipped. Valid ones are stamped with the receipt time in
        /// UTC, not a service time, and queued with their symbol hash, which output_loop uses to
        /// find matching requests.
        /// </summary>
        public void OnRealTime(BridaRoServiceRef.RTTick tick)
        {
            // skipping NonValid ticks
            if (tick.Field < 0)
                return;

            if (m_log_prices)
                Trace.TraceInformation("!!! BridaRo !!! {0} price for {1} = {2}.", ((DataFeeds.Field)tick.Field).ToString(), tick.SymbolHash, tick.Price);

            DataFeeds.STick st;
            st = new DataFeeds.STick();
            st.Price = tick.Price;
            st.Volume = tick.Volume;
            Utils.DateTime2JulianDate(DateTime.UtcNow, out st.Date, out st.Time);
            st.Status = 11; // Regular.

            m_outputQueue.Enqueue(new RealTimeData(tick.SymbolHash, st, (DataFeeds.Field)tick.Field));
        }
        /// <summary>
        /// Status-line snapshots are queued unchanged; output_loop fills in time and flags.
        /// </summary>
        public void OnStatusLine(SLData data)
        {
            m_outputQueue.Enqueue(data);
        }
        public void OnHistoryTicks(int reqId, HTick[] ticks)
        {
            // The arrays are copied into lists and queued with the request id; output_loop sends
            // them and completes the request.
            m_outputQueue.Enqueue(new HistoryTickData(reqId, new List<HTick>(ticks)));
        }
        public void OnHistoryBars(int reqId, HBar[] bars)
        {
            m_outputQueue.Enqueue(new HistoryBarData(reqId, new List<HBar>(bars)));
        }
        public void OnSymbolSearch(string pattern, Symbol[] symbols)
        {
            m_outputQueue.Enqueue(new SymbolsData(pattern, symbols));
        }
        public void OnDOM(int id, DOMData data)
        {
            // The depth snapshot is wrapped with its transaction id, which output_loop uses to
            // find the listener.
            m_outputQueue.Enqueue(new DOMDataEx(id, data));
        }
        public void OnBalance(string account, double balance)
        {
        }
        public void OnPosition(string account, string symbol_hash, int quantity, double avg_price)
        {
        }
        public void OnPositionPL(string account, string symbol_hash, double openPL, string currency)
        {
        }
        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        public BridaRoDataFeed()
        {
        }
    }
}
