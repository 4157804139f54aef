/*
 * Fetches historical tick, minute or day bars for one transaction and hands them to a data sink.
 * Subcsribe attaches a handler to the MPSC control's Response event and asks RequestsManager to
 * create a Request subclass matched to the resolution. Each Request fetches pages backward from To
 * toward From. For every page it tries the shared memory cache, then local files, then FTP, then
 * the server. Each answer reaches RequestsManager.OnData and then Request.Data, which parses the
 * lines and either asks for an earlier page or marks the request Processed. Once it is processed,
 * DealWithAllDataProcessed passes the accumulated bars, oldest first, to the subclass's SendData,
 * or calls OnError on the sink when no bars were collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;

namespace ElsaVia
{
    internal abstract partial class HSubscriber<TBar> : Subscriber
    {
        /// <summary>
        /// The sink is set by the first Subcsribe and cleared by UnSubcsribe.
        /// DealWithAllDataProcessed reads it under a lock, so delivery is skipped once it has been
        /// cleared.
        /// </summary>
        private IHDataSink _dataSink;
        /// <summary>
        /// Holds the one active Request for this subscriber. It serializes request creation,
        /// incoming data and completion checks.
        /// </summary>
        private readonly RequestsManager _requestManager;
        /// <summary>
        /// Static, so it is shared by every HSubscriber built on the same TBar. It is written only
        /// when a failed response's State text contains "143".
        /// </summary>
        private static string _lastRequestString;

        /// <summary>
        /// Process-wide dictionary from Utils. Keys are either request strings (server answers
        /// cached in OnResponce) or local file paths (file and FTP contents cached by
        /// Request.AddCache).
        /// </summary>
        private static Dictionary<string, string> Cache { get { return Utils.Cache; } }
        /// <summary>
        /// Receives the final bars ordered oldest first. RequestsManager.SendData reverses the
        /// newest-first list that Request builds before calling this, and only calls it when at
        /// least one bar exists.
        /// </summary>
        protected abstract void SendData(IHDataSink sink, TBar[] bars);

        protected HSubscriber(TransactionParams transactionParams, MPSCLib.AxMPSC mpsc, ConnectionManager connectionManager)
            : base(mpsc, connectionManager, transactionParams)
        {
            // The manager gets this subscriber so the Requests it creates can call back into
            // SendDataToRequestMananger and DealWithAllDataProcessed.
            _requestManager = new RequestsManager(this, mpsc, connectionManager.Logger);
        }

        /// <summary>
        /// Only the first call takes effect; later calls return at once while a sink is held. The
        /// argument is cast to IHDataSink, so any other sink type throws InvalidCastException
        /// before anything is sent.
        /// </summary>
        public override void Subcsribe(IDataSink dataSink)
        {
            if (!ReferenceEquals(null, _dataSink)) {
                return;
            }
            lock (dataSink) {
                _dataSink = (IHDataSink) dataSink;
                // Subscribing and sending the first request happen under the sink's lock. Cache
                // and file answers arrive synchronously inside this call, so bars can be delivered
                // before Subcsribe returns.
                DoSubscribe();
            }
        }

        /// <summary>
        /// The argument is ignored; the single held sink is cleared and the response handler
        /// removed. Pages still in flight then find no sink and deliver nothing.
        /// </summary>
        public override bool UnSubcsribe(IDataSink sink)
        {
            lock (_dataSink) {
                _dataSink = null;
                DoUnsubscribe();
            }
            return true;
        }

        /// <summary>
        /// Nothing is tracked across subscriptions, so this only reports success.
        /// </summary>
        public override bool UnSubcsribeAll()
        {
            return true;
        }

        private void DoUnsubscribe()
        {
            MPSC.Ocx.Response-=new Cube.Client.MPSNet.MPSResponseEventHandler(OnResponce);
        }

        /// <summary>
        /// The handler is attached before the request goes out, so a response raised during
        /// SendRequest is seen. TransParams must be an HTransactionParams or the cast throws.
        /// </summary>
        private void DoSubscribe()
        {
            MPSC.Ocx.Response+=new Cube.Client.MPSNet.MPSResponseEventHandler(OnResponce);
            _requestManager.SendRequest((HTransactionParams) TransParams);
        }

        /// <summary>
        /// Adapts the control's event to the item-based handler, which SendRequestImpl also calls
        /// directly with its synchronous result.
        /// </summary>
        private void OnResponce(object sender, Cube.Client.MPSNet.MPSResponseEventArgs e)
        {
            OnResponce(e.ResponseItem);
        }

        /// <summary>
        /// Central handler for one server response: decode, log any failure, cache a success,
        /// forward to the manager, then check for completion. A null item is logged and dropped, so
        /// the current Request stays unprocessed and no completion follows from it.
        /// </summary>
        private void OnResponce(Cube.Client.MPSNet.MPSResponseItem resp)
        {
            if (resp==null)
            {
                Connector.Logger.LogText("OnResponce resp is null");
                return;
            }

            try
            {
                // parse the result
                bool responseSuccess = ReferenceEquals(null, resp) ? false : resp.IsSuccess;
                // Data is decoded only on success. A failure leaves data null, which
                // RequestsManager.OnData replaces with a synthetic "nodata" line so paging can
                // still move on or finish.
                string data = responseSuccess ? Utils.ASCIIBytes2String(((Cube.Client.MPSNet.MPSDataObjBase)resp).Data) : null;
                // The RequestID is narrowed to uint so OnData can compare it with Request.Id. A
                // response whose id no longer matches the current page is treated like a failure.
                uint id = ReferenceEquals(null, resp) ? 0 : (uint)resp.RequestID;
                string error = !responseSuccess && !ReferenceEquals(null, resp) ? resp.ErrorMessage : "查詢逾時";
                string state = !ReferenceEquals(null, resp) ? resp.State.ToString() : "143";
                if (!responseSuccess) {
                    Connector.Logger.LogText("Error:\"" + error + "\". ResponseItem.RequestID = " + id + "; ResponseItem.State:\"" + state + "\"");
                    // On this state the current request string is remembered in the shared static
                    // field; the response is still forwarded below.
                    if (state.Contains("143")) {
                        _lastRequestString = _requestManager.Request.RequestString;
                    }
                }

                // add cache
                try {
                    // Only successful answers are cached, keyed by the request string that
                    // produced them. Strings containing "905=D" are skipped. ContainsKey guards
                    // Add against duplicate-key exceptions, and any other cache error is logged
                    // without stopping delivery.
                    if (responseSuccess && Cache != null && _requestManager.Request != null
                        && !Cache.ContainsKey(_requestManager.Request.RequestString)
                        && !ReferenceEquals(_requestManager.Request, null) && !_requestManager.Request.RequestString.Contains("905=D"))
                        Cache.Add(_requestManager.Request.RequestString, data);
                }
                catch (Exception cacheError) {
                    Connector.Logger.LogText("Error:\"" + cacheError.ToString());
                }

                // sendtomanager
                SendDataToRequestMananger(data, id);

                // dealwithalldataprocessed
                DealWithAllDataProcessed();
            }
            catch (Exception ex)
            {
                Connector.Logger.LogText(string.Format("OnResponce Error:{0}\"{1}", ex.ToString(), ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Shared entry point for server, cache, file and FTP data. An exception thrown while
        /// parsing, or while issuing the next page from inside OnData, is logged together with the
        /// id and raw data rather than propagated.
        /// </summary>
        private void SendDataToRequestMananger(string data, uint id) {
            try {
                _requestManager.OnData(id, data);
            }
            catch (Exception e) {
                Connector.Logger.LogText("Error:\"" + e + "\". ResponseItem.RequestID = " + id + "; ResponseItem.Data:\"" + data + "\"");
            }
        }

        /// <summary>
        /// Acts only when the current Request reports Processed. RequestsManager.SendData sets
        /// Request to null, so IsAllProcessed is false on any later call and the result is
        /// delivered once. The sink is copied under its lock, and delivery is skipped if
        /// UnSubcsribe has already cleared it.
        /// </summary>
        private void DealWithAllDataProcessed() {
            if (_requestManager.IsAllProcessed) {
                IHDataSink tmp;
                lock (_dataSink) {
                    tmp = _dataSink;
                }
                if (!ReferenceEquals(null, tmp)) {
                    _requestManager.SendData(tmp, SendData);
                }
            }
        }

        private static string GetSymbolName(TransactionParams transactionParams) {
            return transactionParams.Symbol.Name;
        }

        /// <summary>
        /// True when From falls exactly on the exchange's opening time for From's own date,
        /// compared by time of day only.
        /// </summary>
        private static bool IsExchangeStartingTime(HTransactionParams transParams) {
            return transParams.From.TimeOfDay == transParams.Exchange.UTCOpen(transParams.From).TimeOfDay;
        }

        private static Request CreateTickRequest(HTransactionParams transactionParams,
            HSubscriber<TBar> subscriber, MPSCLib.AxMPSC mpsc, Logger logger) {
            return TickRequest.Create(subscriber, transactionParams, mpsc, logger);
        }

        private static Request CreateMinuteIntervalRequest(HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC mpsc, Logger logger
            ) {
            return MinuteIntervalRequest.Create(subscriber, transactionParams, mpsc, logger);
        }

        private static Request CreateDayBarsBackRequest(HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC mpsc, Logger logger) {
            return DayBarsBackRequest.Create(subscriber, transactionParams, mpsc, logger);
        }

        /// <summary>
        /// A To of exactly midnight is pulled back one second, so 00:00:00 becomes 23:59:59 of the
        /// previous day. This changes the shared transactionParams object itself. Day, minute and
        /// tick map to their Request types; any other resolution throws NotSupportedException,
        /// which RequestsManager.SendRequest catches.
        /// </summary>
        private static Request CreateRequest(HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC mpsc, Logger logger) {
            if (IsTheZeroTimeOfTheDay(transactionParams)) {
                transactionParams.To = transactionParams.To.AddSeconds(-1);
            }

            switch (transactionParams.Resolution) {
                case IxteTo.DataFeeds.Resolution.eR_DAY:
                    return CreateDayBarsBackRequest(subscriber, transactionParams, mpsc, logger);
                case IxteTo.DataFeeds.Resolution.eR_MINUTE:
                    return CreateMinuteIntervalRequest(subscriber, transactionParams, mpsc, logger);
                case IxteTo.DataFeeds.Resolution.eR_TICK:
                    return CreateTickRequest(transactionParams, subscriber, mpsc, logger);
            }
            throw new NotSupportedException("Unsupported resolution request " + transactionParams.Resolution);
        }

        /// <summary>
        /// Checks hour, minute and second only, so a To with milliseconds past midnight still
        /// counts as midnight.
        /// </summary>
        private static bool IsTheZeroTimeOfTheDay(HTransactionParams transactionParams) {
            return transactionParams.To.Hour == 0 && transactionParams.To.Minute == 0 && transactionParams.To.Second == 0;
        }

        /// <summary>
        /// Owns the current Request and locks on itself in SendRequest, OnData and IsAllProcessed.
        /// The locks are monitors, so the same thread can re-enter when a synchronous cache or file
        /// answer calls OnData from inside SendRequest.
        /// </summary>
        private class RequestsManager
        {
            private Request _request;
            private readonly MPSCLib.AxMPSC _ocx;
            private readonly Logger _logger;
            private readonly HSubscriber<TBar> _subscriber;

            /// <summary>
            /// Matches the signature of HSubscriber.SendData, which DealWithAllDataProcessed passes
            /// in.
            /// </summary>
            public delegate void Sender(IHDataSink sink, TBar[] bars);

            public RequestsManager(HSubscriber<TBar> subscriber, MPSCLib.AxMPSC ocx, Logger logger)
            {
                _ocx = ocx;
                _logger = logger;
                _subscriber = subscriber;
            }

            /// <summary>
            /// If creating the request fails, the exception text is shown in a message box and
            /// nothing is sent, so the sink receives neither bars nor OnError. Otherwise the first
            /// page is sent while the lock is held.
            /// </summary>
            public void SendRequest(HTransactionParams transactionParams) {
                lock (this) {
                    try {
                        Request = CreateRequest(_subscriber, transactionParams, _ocx, _logger);
                    }
                    catch (Exception ex) {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                    return;
                    }
                    Request.SendRequest();
                }
            }

            /// <summary>
            /// Data that matches the current request id and is non-null goes straight to
            /// Request.Data. Anything else (null data, wrong id) becomes a one-line "nodata"
            /// answer. By default it carries date 00010101 and time 235959, which RequestData
            /// treats as before From and so ends paging.
            /// </summary>
            public void OnData(UInt32 requestID, string data) {
                lock (this) {
                    if (!ReferenceEquals(null, Request) && requestID == Request.Id && !ReferenceEquals(null, data)) {
                        Request.Data = data;
                    }
                    else {
                        // fenvivia disconnect will failed to response twice
                        data = string.Format("{0:yyyyMMdd}\t235959\tnodata\t\r\n", DateTime.MinValue);
                        if (!ReferenceEquals(null, Request)) {
                            // fix overnight symbol (ex: SBND fenvivia.ini disable 02-06:05) -start
                            string[] tmpTransParams = Request.RequestString.Split('\t');
                            // Request strings end with a tab, so the last split element is empty
                            // and the "902=" field is second from last. Splitting "902=yyyy/MM/dd
                            // HH:mm:ss-HH:mm:ss" on '=', ' ' and '-' gives the date at index 1 and
                            // the start time at index 2. That builds "yyyyMMdd\tHHmmss\tnodata".
                            // RequestData then steps back one second from this page's start and
                            // requests the page before it.
                            if (tmpTransParams[tmpTransParams.Length - 2].Substring(0, 3) == "902") {
                                string[] tmpTransTimes = tmpTransParams[tmpTransParams.Length - 2].Split(new char[] { '=', ' ', '-' });
                                if (tmpTransTimes.Length > 2) {
                                    data = string.Format("{0}\t{1}\tnodata\t\r\n", tmpTransTimes[1].Replace("/", ""), tmpTransTimes[2].Replace(":", ""));
                                }
                            }
                            // fix overnight symbol -end
                            Request.Data = data;                   
                        }
                    }
                }
            }

            /// <summary>
            /// False while no request exists. This covers the time after SendData has taken the
            /// bars, so completion is reported only once.
            /// </summary>
            public bool IsAllProcessed
            {
                get
                {
                    bool processed;
                    lock (this) {
                        processed = !ReferenceEquals(null, Request) && Request.Processed;
                    }
                    return processed;
                }
            }

            public Request Request
            {
                get { return _request; }
                set { _request = value; }
            }

            /// <summary>
            /// Reads Bars, which trims against From, then drops the request. The newest-first list
            /// is reversed so the sink gets bars oldest first. A null or empty result is reported
            /// through sink.OnError instead.
            /// </summary>
            public void SendData(IHDataSink sink, Sender sender) {
                List<TBar> bars = Request.Bars;
                Request = null;
                if (!ReferenceEquals(null, bars) && 0 < bars.Count) {
                    bars.Reverse();
                    sender(sink, bars.ToArray());
                }
                else {
                    sink.OnError();
                }
            }
        }

        private abstract partial class Request
        {
            /// <summary>
            /// Request runs one paged fetch. SendRequestImpl sends a page whose upper bound is
            /// CurrentTop. Data parses each answer and either stops or calls SendRequestImpl again
            /// with an earlier top, while raw lines pile up in _datas until MergeData turns them
            /// into _bars.
            /// </summary>
            private const string FTPFileName = "FTP.ini";

            private readonly MPSCLib.AxMPSC _mpsc;
            private readonly Logger _logger;
            private UInt32 _id;
            /// <summary>
            /// Parsed bars for the whole range, newest first, trimmed to To and From in MergeBars.
            /// </summary>
            private List<KeyValuePair<DateTime, TBar>> _bars;
            /// <summary>
            /// Raw response lines from every page, each page reversed to newest first and appended.
            /// Because pages move backward in time, the whole list stays newest first.
            /// </summary>
            private List<string> _datas;
            private bool _processed;
            protected readonly BarsExtractor<TBar> BarExtractor;
            protected readonly HTransactionParams TransParams;
            private readonly HSubscriber<TBar> _subscriber;
            /// <summary>
            /// Request string of the page just handled. If the next page's string is equal, paging
            /// has made no progress and RequestData jumps to CurrentTopPriorDay or stops.
            /// </summary>
            protected string LastRequestString;
            /// <summary>
            /// Passed to the extractors. It changes price scaling in ParseUtils.ExtractPrice and,
            /// for ticks, whether zero-volume lines are rejected. It is set for memory-cache hits
            /// keyed by request string and for the server path.
            /// </summary>
            protected bool IsFromServer = false;

            private static string ServiceString { get { return "Quot:poop"; } }
            public abstract string RequestString { get; }
            protected abstract bool IsAllDataRecieved(int recievedBarsBack);
            /// <summary>
            /// Upper bound of the page currently requested, set by SendRequestImpl. It feeds the
            /// date in RequestString and the FromTime and EndTime properties.
            /// </summary>
            protected DateTime CurrentTop = DateTime.MinValue;
            /// <summary>
            /// Starts as a marker date ten days ahead, which SendRequest replaces for multi-day
            /// ranges. Each forced jump moves it back 24 hours, and it becomes DateTime.MaxValue
            /// once it reaches From's date. MaxValue makes the CurrentTopPriorDay &lt; CurrentTop
            /// test in RequestData fail, so paging stops.
            /// </summary>
            protected DateTime CurrentTopPriorDay = System.DateTime.Now.AddDays(10).Date;
            public static string FTPListFileName { get { return ConnectionParams._get_dir_name() + @"\Databases\" + FTPFileName; } }
            private Dictionary<string, string> m_FTPsymbollist = new Dictionary<string, string>();
            /// <summary>
            /// Reads the symbol-map file, skipping empty lines and lines starting with ';'. Each
            /// other line is split on '=' or tab with empty parts dropped, so "ABC=XYZ" maps ABC to
            /// XYZ. A line with one part or a repeated key throws; the catch shows a message box
            /// and keeps the entries read so far. A missing file yields an empty map.
            /// </summary>
            private Dictionary<string, string> FTPSymbols()
            {
                Dictionary<string, string> list = new Dictionary<string, string>();
                try
                {
                    if (System.IO.File.Exists(FTPListFileName))
                    {
                        string[] ftplist = System.IO.File.ReadAllLines(FTPListFileName);
                        if (ftplist != null)
                        {
                            foreach (var item in ftplist)
                            {
                                if (!string.IsNullOrEmpty(item) && item[0] != ';')
                                {
                                    string[] temp = item.Split(new char[] { '=', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                                    list.Add(temp[0], temp[1]);
                                }
                            }
                        }
                    }
                    return list;
                }
                catch (Exception) {
                    System.Windows.Forms.MessageBox.Show("FPT.ini format error");
                    return list;
                }
               
            }

            /// <summary>
            /// If the factory throws, the error is shown and BarExtractor stays null. The factory's
            /// result is cast to BarsExtractor&lt;TBar&gt;, which fails when TBar does not match
            /// the bar type of the resolution.
            /// </summary>
            protected Request(HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger) {
                _logger = logger;
                _mpsc = ocx;
                TransParams = transactionParams;
                _subscriber = subscriber;
                try
                {
                    BarExtractor = (BarsExtractor<TBar>)BarsExtractorFactory.Create(TransParams);
                }
                catch (Exception e) {
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                }
            }

            /// <summary>
            /// Reloads the FTP symbol map on every call, then sends the first page from To. When To
            /// is exactly midnight in exchange time, the first page starts one second earlier so it
            /// stays on the previous exchange day.
            /// </summary>
            public void SendRequest() {
                m_FTPsymbollist = FTPSymbols();
                
                if (CurrentTopPriorDay == System.DateTime.Now.AddDays(10).Date)
                {
                // Only for ranges whose From and To fall on different exchange dates. The
                // forced-jump target becomes one second before exchange midnight starting To's
                // date, converted to UTC.
                if (TransParams.FromExchangeTimeZone.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo)
                    != TransParams.ToExchangeTimeZone.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo))
                     { CurrentTopPriorDay = TransParams.Exchange.DateTimeExchange2UTC(new DateTime(TransParams.ToExchangeTimeZone.Year, TransParams.ToExchangeTimeZone.Month, TransParams.ToExchangeTimeZone.Day, 0, 0, 0)).AddSeconds(-1); }
                }
                // This is to pick up the bars for the ending at midnight of the the day, but fenvivia records include on the next day
                if (TransParams.ToExchangeTimeZone.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo) == "00:00:00")
                    SendRequestImpl(TransParams.To.AddSeconds(-1));
                else
                    {
                        SendRequestImpl(TransParams.To);
                    }               
            }

            public DateTime FromTime {
                get { return GetFromTime(CurrentTop); }
            }

            /// <summary>
            /// Start of the page whose top is firstBarDateTime. If that top falls on a later
            /// exchange date than From, the page starts at midnight of the top's own date, taken as
            /// exchange time and converted to UTC. Otherwise it starts at From. Each page therefore
            /// covers at most one day.
            /// </summary>
            public DateTime GetFromTime(DateTime firstBarDateTime) {
                DateTime time = TransParams.Exchange.DateTimeUTC2Exchange(firstBarDateTime);
                return time.Date > TransParams.FromExchangeTimeZone.Date ? TransParams.Exchange.DateTimeExchange2UTC(firstBarDateTime.Date) : TransParams.From;
            }

            public DateTime EndTime {
                get { return GetEndTime(CurrentTop); }
            }

            /// <summary>
            /// The page end is To while To is still later than the top in exchange time; otherwise
            /// it is the top itself. In effect it is the earlier of the two.
            /// </summary>
            public DateTime GetEndTime(DateTime firstBarDateTime) {
                return TransParams.ToExchangeTimeZone > TransParams.Exchange.DateTimeUTC2Exchange(firstBarDateTime) ? TransParams.To : firstBarDateTime;
            }
            /// <summary>
            /// Local daily file path derived from RequestString; unsupported symbols give "". The
            /// "902=yyyy/MM/dd" field is looked for third and then second from the end. Substrings
            /// (4,4), (9,2) and (12,2) pick yyyy, MM and dd, giving root + category char + fifth
            /// char of the third tab field + yyyyMMdd + ".txt" in a fixed subfolder.
            /// </summary>
            public string fileName
            {
                get
                {
                        string[] tmpTransParams = RequestString.Split('\t');
                        if (tmpTransParams[0] == "Unsupported Symbol")
                            return "";
                        string filename;
                        if (tmpTransParams[tmpTransParams.Length - 3].Substring(0, 3) == "902")
                        {
                            filename = ConnectionParams._get_dir_name() + "\\FENVIVIA\\" + TransParams.Symbol.CubeHSymbolRoot + TransParams.Symbol.CategoryAsChar + tmpTransParams[2].Substring(4, 1) + tmpTransParams[tmpTransParams.Length - 3].Substring(4, 4) + tmpTransParams[tmpTransParams.Length - 3].Substring(9, 2) + tmpTransParams[tmpTransParams.Length - 3].Substring(12, 2) + ".txt";
                        }
                        else if (tmpTransParams[tmpTransParams.Length - 2].Substring(0, 3) == "902")
                        {
                            filename = ConnectionParams._get_dir_name() + "\\FENVIVIA\\" + TransParams.Symbol.CubeHSymbolRoot + TransParams.Symbol.CategoryAsChar + tmpTransParams[2].Substring(4, 1) + tmpTransParams[tmpTransParams.Length - 2].Substring(4, 4) + tmpTransParams[tmpTransParams.Length - 2].Substring(9, 2) + tmpTransParams[tmpTransParams.Length - 2].Substring(12, 2) + ".txt";
                        }
                        else
                        {
                            filename = "";
                        }
                        return filename;
                }
            }
            /// <summary>
            /// Upper-cased file name without folder or extension, so its last eight characters are
            /// the yyyyMMdd that the FTP checks parse.
            /// </summary>
            private string httpFileName
            {
                get
                {
                    string filename = fileName.ToUpper().Substring(fileName.LastIndexOf(@"\") + 1).Replace(".TXT", "");
                    return filename;
                }
            }
            /// <summary>
            /// Monthly variant of fileName. It uses Symbol.Name instead of CubeHSymbolRoot and only
            /// yyyyMM from the "902=" field.
            /// </summary>
            public string fileNameMonth
            {
                get
                {
                    string[] tmpTransParams = RequestString.Split('\t');
                    if (tmpTransParams[0] == "Unsupported Symbol")
                        return "";
                    string filename;
                    if (tmpTransParams[tmpTransParams.Length - 3].Substring(0, 3) == "902")
                    {
                        filename = ConnectionParams._get_dir_name() + "\\FENVIVIA\\" + TransParams.Symbol.Name + TransParams.Symbol.CategoryAsChar + tmpTransParams[2].Substring(4, 1) + tmpTransParams[tmpTransParams.Length - 3].Substring(4, 4) + tmpTransParams[tmpTransParams.Length - 3].Substring(9, 2) + ".txt";
                    }
                    else if (tmpTransParams[tmpTransParams.Length - 2].Substring(0, 3) == "902")
                    {
                        filename = ConnectionParams._get_dir_name() + "\\FENVIVIA\\" + TransParams.Symbol.Name + TransParams.Symbol.CategoryAsChar + tmpTransParams[2].Substring(4, 1) + tmpTransParams[tmpTransParams.Length - 2].Substring(4, 4) + tmpTransParams[tmpTransParams.Length - 2].Substring(9, 2) + ".txt";
                    }
                    else
                    {
                        filename = "";
                    }
                    return filename;
                }
            }
            /// <summary>
            /// A non-null value is split into lines and checked by RequestData. When that says
            /// stop, all accumulated lines are merged into bars and the request is marked
            /// Processed. Otherwise the next, earlier page is sent at once, possibly answered
            /// synchronously. A null value or any exception also marks it Processed so the
            /// subscriber still gets a result.
            /// </summary>
            public string Data {
                //Set response data
                set {
                    try
                    {
                        if (!ReferenceEquals(null, value))
                        {
                            DateTime firstDateTime;
                            string[] data = GetLines(value);
                            if (RequestData(data, out firstDateTime))
                            {
                                firstDateTime = MergeData(_datas);
                                Processed = true;
                            }
                            else
                            {
                                LastRequestString = RequestString;
                                SendRequestImpl(firstDateTime);
                            }
                        }
                        else
                        {
                            Processed = true;
                        }
                        LastRequestString = RequestString;
                    }
                    catch (Exception ex) {
                        _logger.LogText(ex.ToString());
                        Processed = true;
                    }
                 }
           }

            /// <summary>
            /// Each read trims _bars against From in place and builds a new list of values; it is
            /// null while no bars exist.
            /// </summary>
            public List<TBar> Bars {
                get {
                    return FilterFromEnd();
                }
            }

            /// <summary>
            /// Setting true logs the bar count; the getter lets IsAllProcessed decide when to
            /// deliver.
            /// </summary>
            public bool Processed
            {
                get { return _processed; }
                private set
                {
                    _processed = value;
                    if (_processed) {
                        var count = !ReferenceEquals(null, Bars) ? Bars.Count : 0;
                        _logger.LogText(string.Format("Connection {0}, Request [{1}] processed. Total data size is {2} bars.", TransParams.Symbol.ConnectionID, Id, count));
                    }
                }
            }

            public UInt32 Id {
                get { return _id; }
            }

            /// <summary>
            /// Splits on both CR and LF and drops empties, so "a\r\n\r\nb" gives two lines.
            /// </summary>
            private static string[] GetLines(string serverData) {
                char[] separators = {'\r', '\n'};
                return !ReferenceEquals(null, serverData) ? serverData.Split(separators, StringSplitOptions.RemoveEmptyEntries) : null;
            }



            /// <summary>
            /// Returns true to stop paging, or false with firstDateTime set to the next page's top.
            /// A single "nodata" line is handled apart: its yyyyMMdd and HHmmss fields become an
            /// exchange time, which is converted to UTC and moved back one second. Paging continues
            /// only while that is still after From.
            /// </summary>
            private bool RequestData(ICollection<string> data, out DateTime firstDateTime) {
                firstDateTime = DateTime.MinValue;
                char[] ch = {'\t', ','};
                if (data.Count == 1)
                {
                    foreach (string dat in data)
                    {
                        if (dat.Contains("nodata"))
                        {
                            string[] content = dat.Split(ch);
                            if (content[2] == "nodata")
                            {
                                firstDateTime = new DateTime(ParseUtils.Toint(content[0].Substring(0, 4)), ParseUtils.Toint(content[0].Substring(4, 2)), ParseUtils.Toint(content[0].Substring(6, 2)), ParseUtils.Toint(content[1].Substring(0, 2)), ParseUtils.Toint(content[1].Substring(2, 2)), ParseUtils.Toint(content[1].Substring(4, 2)));
                                firstDateTime = TransParams.Exchange.DateTimeExchange2UTC(firstDateTime).AddSeconds(-1);
                                if (firstDateTime > TransParams.From)
                                {
                                    // Each empty page moves the forced-jump target back one day,
                                    // or to MaxValue once it reaches From's date.
                                    DateTime temp = TransParams.Exchange.DateTimeUTC2Exchange(CurrentTopPriorDay);
                                    if (temp.Date == TransParams.From.Date) { CurrentTopPriorDay = DateTime.MaxValue; }
                                    else { CurrentTopPriorDay = CurrentTopPriorDay.AddHours(-24); }
                                    return false;
                                }
                                else
                                    return true;
                                
                            }
                        }
                    }

                }
                // Every other answer goes through the extractor to read timestamps. An empty line
                // array throws here, and Data catches that and treats the request as finished.
                var strList = new List<string>(data);
                var dt = BarExtractor.ExtractDateSTickPair(strList[0], TransParams);
                var fromTime = dt.Key;
                dt = BarExtractor.ExtractDateSTickPair(strList[strList.Count - 1], TransParams);
                var toTime = dt.Key;
                // Pages may arrive oldest first or newest first. Comparing the first and last
                // line's times and reversing when they rise keeps each page newest first before it
                // is appended.
                if (fromTime < toTime)
                {
                    strList.Reverse();
                }
                // The first page replaces the empty list and later pages are appended, so the
                // oldest line overall stays last.
                if (ReferenceEquals(null , _datas) || _datas.Count == 0)
                {
                    _datas = strList;
                }
                else if (!ReferenceEquals(null , strList))
                {
                    _datas.AddRange(strList);
                }
                if (!ReferenceEquals(null, _datas) && 0 < _datas.Count)
                {
                    // Paging stops once the oldest line collected reaches From in exchange time.
                    // Otherwise that line's time, rounded by Utils.RoundUp2Seconds, becomes the
                    // next top.
                    dt = BarExtractor.ExtractDateSTickPair(_datas[_datas.Count - 1], TransParams);
                    var tmpLastTime = dt.Key;
                    if (tmpLastTime <= TransParams.FromExchangeTimeZone) 
                        return true;
                    firstDateTime = Utils.RoundUp2Seconds(tmpLastTime);
                    DateTime templastTime = TransParams.Exchange.DateTimeUTC2Exchange(firstDateTime);
                    // A top landing exactly on exchange midnight moves forward one second so it
                    // stays on the day whose data is still missing.
                    if (templastTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo) == "00:00:00") firstDateTime = firstDateTime.AddSeconds(+1);
                    
                    // When the next page's string equals the last one, the top did not move.
                    // Paging jumps to CurrentTopPriorDay if that is earlier than the current top,
                    // stepping the marker back another day; otherwise it stops.
                    if (IsRepetelyRequestingTheSameData()) 
                    {
                        if (CurrentTopPriorDay < CurrentTop)
                        {
                            firstDateTime = CurrentTopPriorDay;
                            DateTime temp = TransParams.Exchange.DateTimeUTC2Exchange(CurrentTopPriorDay);
                            if (temp.Date == TransParams.From.Date) { CurrentTopPriorDay = DateTime.MaxValue; } else { CurrentTopPriorDay = CurrentTopPriorDay.AddHours(-24); }
                        }
                        else {
                            return true;
                        }
                    }
                    return false;
                }
                return true;

            }

            /// <summary>
            /// Parses all accumulated raw lines into pairs, puts them newest first (first key not
            /// later than last means ascending, so reverse), then adds them to _bars through
            /// MergeBars.
            /// </summary>
            private DateTime MergeData(List<string> value)
            {
                DateTime firstDateTime = DateTime.MinValue;
                if (value != null && value.Count > 0) { string[] strValue = value.ToArray(); List<KeyValuePair<DateTime, TBar>> list = BarExtractor.ExtractDateBarPairList(strValue, this.TransParams, IsFromServer); if (list.Count > 0) { var item = list[0]; if (item.Key <= list[list.Count - 1].Key) list.Reverse(); MergeBars(list, out firstDateTime); } }            
                return firstDateTime;
            }
            /// <summary>
            /// Same as MergeData, except that after ordering newest first it removes the last,
            /// oldest pair before merging.
            /// </summary>
            private DateTime MergeDayData(List<string> value)
            {
                DateTime firstDateTime = DateTime.MinValue;
                if (value != null && value.Count > 0) { string[] strValue = value.ToArray(); List<KeyValuePair<DateTime, TBar>> list = BarExtractor.ExtractDateBarPairList(strValue, this.TransParams, IsFromServer); if (list.Count > 0) { var item = list[0]; if (item.Key <= list[list.Count - 1].Key) list.Reverse(); list.RemoveRange(list.Count - 1, 1); MergeBars(list, out firstDateTime); } }
                return firstDateTime;
            }
            /// <summary>
            /// Adds parsed pairs to _bars trimmed to the requested range. A leading pair keyed
            /// DateTime.MinValue (a line the extractor rejected as malformed) is removed first, and
            /// pairs newer than To are cut by FilterFromBegin. It returns true when the oldest bar
            /// reaches From or IsAllDataRecieved says enough bars arrived.
            /// </summary>
            private bool MergeBars(List<KeyValuePair<DateTime, TBar>> list, out DateTime firstDateTime) {
                firstDateTime = DateTime.MinValue;
                if (!ContinueToProcess(list))
                {
                    return true;
                }
                var item = list[0];
                if (item.Key == DateTime.MinValue)
                    list.RemoveAt(0);
                list = FilterFromBegin(TransParams.To, list, TransParams);
                var recievedBarsBack = !ReferenceEquals(null, list) ? list.Count : 0;

                if (ReferenceEquals(null, _bars) || _bars.Count == 0)
                {
                    _bars = list;
                }
                else if (!ReferenceEquals(null, list)) {
                    _bars.AddRange(list);
                }
                if (!ReferenceEquals(null, _bars) && 0 < _bars.Count) {
                    DateTime tmpLastTime = _bars[_bars.Count - 1].Key;

                    // The subclass's IsAllDataRecieved sees this batch's count after trimming to
                    // To. Either way _bars is then cut at From.
                    if (tmpLastTime <= TransParams.FromExchangeTimeZone || IsAllDataRecieved(recievedBarsBack)) {
                        FilterFromEnd(TransParams.From, _bars);
                        return true;
                    }
                    firstDateTime = Utils.RoundUp2Seconds(tmpLastTime);
                    FilterFromEnd(TransParams.From, _bars);
                    if (IsRepetelyRequestingTheSameData()) 
                    {
                        return true;                        
                    }
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Equality of strings rather than times. Two tops that render the same date and time
            /// range count as a repeat.
            /// </summary>
            private bool IsRepetelyRequestingTheSameData() {
                return LastRequestString == RequestString;
            }
            private bool IsRepetelyRequestingTheSameData(DateTime arg) {
                
                return arg == CurrentTop;
            }

            /// <summary>
            /// Expects a newest-first list and edits it in place. With keys 10:03, 10:02, 10:01,
            /// 10:00, 09:59 and end 10:00, the last index at or after the end is 3, so only 09:59
            /// is removed. When no key reaches the end and the first is earlier, every bar is too
            /// old and the list is cleared.
            /// </summary>
            private static List<KeyValuePair<DateTime, TBar>> FilterFromEnd(DateTime endDateTime, List<KeyValuePair<DateTime, TBar>> list) {
                if (ReferenceEquals(null, list))
                {
                    return null;
                }

                int lastIndex = list.FindLastIndex(item => endDateTime <= item.Key);
                if (0 < list.Count) {
                    if (0 <= lastIndex) {
                        ++lastIndex;
                        list.RemoveRange(lastIndex, list.Count - lastIndex);
                    }
                    else if (list[0].Key < endDateTime) { // fix no bars issue                
                        list.Clear();  
                    }
                }
                return list;
            }

            /// <summary>
            /// Expects a newest-first list and edits it in place. With keys 10:03, 10:02, 10:01 and
            /// begin 10:01:30, the first key at or before begin is index 2, so 10:03 and 10:02 are
            /// removed. When no key is at or before begin and the last is later, all bars are too
            /// new and the list is cleared.
            /// </summary>
            private static List<KeyValuePair<DateTime, TBar>> FilterFromBegin(DateTime beginDateTime, List<KeyValuePair<DateTime, TBar>> list, HTransactionParams transparams) {
                if (ReferenceEquals(null, list)) {
                    return null;
                }
                int firstIndex = list.FindIndex(item => beginDateTime >= item.Key);
                if (0 < list.Count) {
                    if (0 < firstIndex)
                    {
                        list.RemoveRange(0, firstIndex);
                    }  
                    if (-1 == firstIndex ) {
                        if (list[list.Count - 1].Key > beginDateTime){
                            list.Clear();
                        }
                    }
               }
                return list;
            }

            /// <summary>
            /// Trims the stored bars against From and drops the timestamps, keeping newest-first
            /// order.
            /// </summary>
            private List<TBar> FilterFromEnd() {
                List<KeyValuePair<DateTime, TBar>> list = FilterFromEnd(TransParams.From, _bars);
                return ReferenceEquals(null, list) ? null : list.ConvertAll(item => item.Value);
            }

            /// <summary>
            /// Starts a page with a fresh id and CurrentTop, then tries sources in order: cache by
            /// request string, cache by file path, encrypted daily file, plain daily "U" file,
            /// encrypted and plain monthly files, FTP, and finally the server. Every source ends in
            /// SendDataToRequestMananger with this id and a completion check. That can re-enter
            /// Data and issue the next page before this call returns.
            /// </summary>
            protected virtual void SendRequestImpl(DateTime dateTime) {
                _id = Utils.IDGenerator.ID;
                CurrentTop = dateTime;
                _processed = false;
                _logger.LogText(string.Format("Connection {0}, For H transaction[{1}] send request[{2}]: {3}", _mpsc.id, TransParams.id, _id, RequestString));
                string results;
                Cube.Client.MPSNet.MPSResponseItem resp;
                // Encrypt
                string[] arrAccount = Subscriber.ConnectionParams.Account.Split(new char[] { '-' });
                string DriveLetter;
                DriveLetter = GetVolumeSerial("C");
                string admintext = arrAccount[0];
                admintext = admintext.ToLower() + DriveLetter;
                // The XOR key used for local encrypted files is built from the lower-cased account
                // followed by Pws.
                admintext = Subscriber.ConnectionParams.Account.ToLower() + Subscriber.ConnectionParams.Pws;
                byte[] password = EncryptUtil.StringToBytes(admintext);
                
                
                #region  already get from memory
                // Entries under a request string come only from successful server answers, so data
                // read from them is flagged as server data for price scaling.
                if (Cache.ContainsKey(RequestString))
                {                    
                    IsFromServer = true;
                    Cache.TryGetValue(RequestString, out results);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }
                // Entries under a file path come from AddCache, holding decrypted file or FTP
                // text; IsFromServer keeps its earlier value.
                if (Cache.ContainsKey(this.fileName))
                {
                    Cache.TryGetValue(this.fileName, out results);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }
                #endregion
                #region local files
                // Encrypted daily file: decrypted with the XOR key and cached under the file path
                // so later pages for the same date skip the disk.
                if (System.IO.File.Exists(fileName))
                {
                    _logger.LogText(string.Format("自本機檔案回補，檔名: {0}", fileName));
                    var content = System.IO.File.ReadAllBytes(fileName);
                    var resultBytes = EncryptUtil.XorDecrypt(password, content);
                    results = EncryptUtil.BytesToString(resultBytes);
                    AddCache(results);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }
                // Plain-text daily file with "U" before the extension: the path is upper-cased and
                // ".TXT" becomes "U.TXT", so "x.txt" is looked up as "XU.TXT".
                if (System.IO.File.Exists(fileName.ToUpper().Replace(".TXT", "U.TXT")))
                {
                    _logger.LogText(string.Format("自本地檔案回補，檔名: {0}", fileName.ToUpper().Replace(".TXT", "U.TXT")));
                    results = System.IO.File.ReadAllText(fileName.ToUpper().Replace(".TXT", "U.TXT"));
                    AddCache(results);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }
                // Monthly files are fed through without being cached.
                if (System.IO.File.Exists(fileNameMonth))
                {
                    _logger.LogText(string.Format("自本機檔案回補，檔名: {0}", fileNameMonth));
                    var content = System.IO.File.ReadAllBytes(fileNameMonth);
                    var resultBytes = EncryptUtil.XorDecrypt(password, content);
                    results = EncryptUtil.BytesToString(resultBytes);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }
                if (System.IO.File.Exists(fileNameMonth.ToUpper().Replace(".TXT", "U.TXT")))
                {
                    _logger.LogText(string.Format("自本地檔案回補，檔名: {0}", fileNameMonth.ToUpper().Replace(".TXT", "U.TXT")));
                    results = System.IO.File.ReadAllText(fileNameMonth.ToUpper().Replace(".TXT", "U.TXT"));
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }
                #endregion

                #region Download older data from ftp

                string DownloadDrive = "";
                // From here the account name alone, lower-cased, is passed with Pws to
                // Utils.GetFtpFile.
                admintext = Subscriber.ConnectionParams.Account.ToLower();
                string searchfilename;
                // For connection 2, the symbol root minus its last character is looked up in the
                // FTP map. When found, that part of the file name is replaced with the mapped name
                // before searching.
                if (TransParams.Symbol.ConnectionID == 2 && m_FTPsymbollist.ContainsKey(TransParams.Symbol.CubeHSymbolRoot.Substring(0, TransParams.Symbol.CubeHSymbolRoot.Length - 1)))
                {
                    searchfilename = httpFileName.Replace(TransParams.Symbol.CubeHSymbolRoot.Substring(0, TransParams.Symbol.CubeHSymbolRoot.Length - 1), m_FTPsymbollist[TransParams.Symbol.CubeHSymbolRoot.Substring(0, TransParams.Symbol.CubeHSymbolRoot.Length - 1)]);
                }
                else
                    searchfilename = httpFileName;
                // Connection 1 uses FTP only for files dated more than 28 days before today,
                // parsed from the name's last eight characters, and only when the name is long
                // enough. The symbol name must not contain "TXF1-". The && chain runs left to
                // right, so GetFtpFile is called before the name test.
                if (TransParams.Symbol.ConnectionID == 1 && searchfilename.Length >= 8 && long.Parse(searchfilename.Substring(searchfilename.Length - 8)) < long.Parse(DateTime.Now.AddDays(-28).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo)) && Utils.GetFtpFile(DownloadDrive, admintext, Subscriber.ConnectionParams.Pws, searchfilename, out results) && !TransParams.Symbol.Name.Contains("TXF1-"))
                {
                    _logger.LogText(string.Format("自遠端檔案回補: {0}", searchfilename));
                    AddCache(results);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }

                // Connection 2 uses FTP for files dated more than two days before today. Both
                // sides of the Status test give the same two days.
                if (TransParams.Symbol.ConnectionID == 2 && searchfilename.Length >= 8 && long.Parse(searchfilename.Substring(searchfilename.Length - 8)) < long.Parse(DateTime.Now.AddDays(-(TransParams.Symbol.Status == 2990 ? 2 : 2)).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo)) && Utils.GetFtpFile(DownloadDrive, admintext, Subscriber.ConnectionParams.Pws, searchfilename, out results))
                {
                    _logger.LogText(string.Format("自遠端檔案回補: {0}", searchfilename));
                    AddCache(results);
                    _subscriber.SendDataToRequestMananger(results, _id);
                    _subscriber.DealWithAllDataProcessed();
                    return;
                }

                #endregion
                #region result from server
                IsFromServer = true;
                // Synchronous call to the control. The returned item goes to OnResponce below,
                // whatever the event handler also receives.
                resp = _mpsc.Request(ServiceString, _id, RequestString, 10000);
                
                // On connection 2, for symbol "CL1" and a top older than five days, a null answer
                // with id 0 is pushed first. OnData turns it into a "nodata" line for this page
                // before the server response is handled.
                if (DateTime.UtcNow.AddDays(-5) > CurrentTop && _mpsc.id == 2)
                {
                    if (TransParams.Symbol.Name == "CL1")
                    {
                        _subscriber.SendDataToRequestMananger(null, 0);
                        _subscriber.DealWithAllDataProcessed();
                    }
                }
                if (ReferenceEquals(resp, null))
                {
                    _logger.LogText(string.Format("Connection {0}, For H transaction[{1}] send request[{2}]: {3} - 查詢逾時", _mpsc.id, TransParams.id, _id, RequestString));
                }
                // A null item is logged again in OnResponce, which then returns without touching
                // the request.
                _subscriber.OnResponce(resp);
                #endregion


            }


            /// <summary>
            /// Caches the text under the file path only if absent. The add that makes the shared
            /// cache exceed 100 entries clears the whole dictionary, server-response entries
            /// included.
            /// </summary>
            protected void AddCache(string data)
            {
                if (!Cache.ContainsKey(this.fileName))
                {
                    Cache.Add(this.fileName, data);
                    if (Cache.Count > 100)
                        Cache.Clear();
                }
            }
            /// <summary>
            /// Feeds each existing file in the list to the manager under this request's Id, one
            /// completion check per file. The XOR key here is account + pws + the C: volume serial,
            /// which differs from the key used in SendRequestImpl.
            /// </summary>
            protected void CoverFromFiles(string[] filesPath)
            {
                if (filesPath != null)
                {
                    string DriveLetter;
                    DriveLetter = GetVolumeSerial("C");
                    string admintext = Subscriber.ConnectionParams.Account + Subscriber.ConnectionParams.pws + DriveLetter;
                    byte[] password = EncryptUtil.StringToBytes(admintext);

                    foreach (string filePath in filesPath)
                        if (System.IO.File.Exists(filePath))
                        {
                            var content = System.IO.File.ReadAllBytes(filePath);
                            var resultBytes = EncryptUtil.XorDecrypt(password, content);
                            var result = EncryptUtil.BytesToString(resultBytes);
                            _subscriber.SendDataToRequestMananger(result, this.Id);
                            _subscriber.DealWithAllDataProcessed();                            
                        }
                }
            }
            /// <summary>
            /// Hook for MergeBars; returning false skips merging that batch. TickRequest overrides
            /// it.
            /// </summary>
            protected virtual bool ContinueToProcess(List<KeyValuePair<DateTime, TBar>> list) {
                return true;
            }
            /// <summary>
            /// Reads VolumeSerialNumber of the given drive through a WMI Win32_LogicalDisk object;
            /// a null or empty letter means C. Any failure, including a missing drive, returns "".
            /// </summary>
            public string GetVolumeSerial(string strDriveLetter)
            {
                try
                {
                    if (strDriveLetter == "" || strDriveLetter == null) { strDriveLetter = "C"; }
                    System.Management.ManagementObject disk = new System.Management.ManagementObject(@"win32_logicaldisk.deviceid=""" + strDriveLetter + @":""");
                    disk.Get();
                    return disk["VolumeSerialNumber"].ToString();
                }
                catch (Exception)
                {

                    return "";
                }
            }
            /// <summary>
            /// Turns text lines into (time, bar) pairs. Subclasses parse one line in
            /// ExtractDateBarPair(string). The longer overload adds validity and price rescaling,
            /// and ExtractDateBarPairList prepares, filters and deduplicates whole lists. Content
            /// and Bar fields are overwritten on each line, so one instance handles one line at a
            /// time.
            /// </summary>
            protected abstract class BarsExtractor<TExtractedBar> : IBarsExtractor
            {
                protected const IxteTo.DataFeeds.BarStatus BarStatusTemplate = (IxteTo.DataFeeds.BarStatus.eBS_BAR_CLOSE | IxteTo.DataFeeds.BarStatus.eBS_HISTORICAL_DATA);
                /// <summary>
                /// Starting status for every parsed bar. Only tick extraction adds further
                /// BarStatusTool flags to it.
                /// </summary>
                protected const int InitialBarStatus = 12;
                /// <summary>
                /// A new comparer on each access, ordering pairs by time ascending and ignoring
                /// values.
                /// </summary>
                public Comparer<KeyValuePair<DateTime, TExtractedBar>> Comparer {
                    get { return new BarsComparer(); }
                }

                protected abstract KeyValuePair<DateTime, TExtractedBar> ExtractDateBarPair(string data);
                protected static readonly char[] BarFieldsDelimiter = new[] { '\t', ',' };
                /// <summary>
                /// A line counts as malformed with fewer than three non-empty tab or comma fields
                /// ("yyyyMMdd\tHHmmss" has two) or any "nodata" text. Malformed lines parse to a
                /// default pair keyed DateTime.MinValue.
                /// </summary>
                protected static bool IsNotCorrect(string data)
                {
                    var contents = data.Split(BarFieldsDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    return contents.Length < 3 || data.Contains("nodata");
                }
                /// <summary>
                /// Base behaviour accepts every line and reports eR_VALUE; the tick, minute and day
                /// subclasses override it.
                /// </summary>
                protected virtual KeyValuePair<DateTime, TExtractedBar> ExtractDateBarPair(string data, TransactionParams transparams, bool isfromserver, out bool isVaild, out IxteTo.DataFeeds.Resolution resolution)
                {
                    isVaild = true;
                    resolution = IxteTo.DataFeeds.Resolution.eR_VALUE;
                    return ExtractDateBarPair(data);
                }

                /// <summary>
                /// Used by RequestData to order raw lines: only the parsed time is kept, with the
                /// unchanged line as value.
                /// </summary>
                public KeyValuePair<DateTime, string> ExtractDateSTickPair(string data, TransactionParams transparams)
                {
                    return new KeyValuePair<DateTime, string>(ExtractDateBarPair(data).Key, data);
                }
                /// <summary>
                /// Day requests are built from minute lines via Subscriber.Minute2Day, except
                /// connection 1 symbols with a native day string that are not built from ticks.
                /// Minute requests use Subscriber.Tick2Minute when the symbol builds minutes from
                /// ticks or lacks a minute string. Lines that throw while parsing are skipped by
                /// the empty catch.
                /// </summary>
                public List<KeyValuePair<DateTime, TExtractedBar>> ExtractDateBarPairList(ICollection<string> data, TransactionParams transparams, bool isfromserver)
                {
                    if (!ReferenceEquals(null, data))
                    {
                        bool isVaild;
                        bool ticksdesc = false;
                        bool rangetime = false;
                        DateTime temp;
                        DateTime DataHRangeStart = DateTime.Now; //轉換次檔所需資料的起始時間
                        DateTime DataHRangeEnd = DateTime.Now;   //轉換次檔所需資料的結束時間

                        IxteTo.DataFeeds.Resolution dataresolution;
                        int tickcount = 0;
                        ICollection<String> TmpData;
                        // Starting at the largest time means any first pair is accepted. After the
                        // second pair, ticksdesc records whether times rise through the input.
                        DateTime lasttick = new DateTime(9999, 12, 31, 23, 59, 59);
                        float totaldelta = 0;
                        float lastvolume = 0;
                        float vol = 0;
                        float totalvol = 0;
                        string tmpCategory;
                        tmpCategory = transparams.Symbol.CubeSymbolName;
                        if (transparams.Resolution == IxteTo.DataFeeds.Resolution.eR_DAY && !(transparams.Symbol.ConnectionID == 1 && !transparams.Symbol.IsMinFromTick && transparams.Symbol.CubeHDString != "Unsupported Symbol"))
                        { TmpData = Subscriber.Minute2Day(data, transparams); }
                        else if (transparams.Resolution == IxteTo.DataFeeds.Resolution.eR_MINUTE && (transparams.Symbol.IsMinFromTick || transparams.Symbol.CubeHMString == "Unsupported Symbol"))
                        { TmpData = Subscriber.Tick2Minute(data, Subscriber.ConnectionParams.IsTWMinute, transparams, isfromserver); }
                        else { TmpData = data; }

                        data = null;
                        List<KeyValuePair<DateTime, TExtractedBar>> list = new List<KeyValuePair<DateTime, TExtractedBar>>(TmpData.Count);
                        foreach (string d in TmpData)
                        {
                            try
                            {
                                if (rangetime)
                                {
                                    ParseUtils.ExtractDateTime(d, out temp);
                                    if (temp < DataHRangeStart || temp > DataHRangeEnd)
                                    {
                                        continue;
                                    }
                                }
                                if (0 < d.Length)
                                {
                                    var pair = ExtractDateBarPair(d, transparams, isfromserver, out isVaild, out dataresolution);
                                    if (isVaild)
                                    {
                                        if (ExtractedPairShouldBeDisgarded(pair))
                                        {
                                            continue;
                                        }

                                        tickcount += 1;

                                        // For tick lines with more than four fields, field 4 and
                                        // field 1 become the volume pair that the repeat filter
                                        // below compares.
                                        if (dataresolution == IxteTo.DataFeeds.Resolution.eR_TICK)
                                        {
                                            string[] tmptickcontent = d.Trim(new char[] { ' ', '\r' }).Split(BarFieldsDelimiter, StringSplitOptions.RemoveEmptyEntries);
                                            if (tmptickcontent.Length > 4) { vol = ParseUtils.Tofloat(tmptickcontent[4]); totalvol = ParseUtils.Tofloat(tmptickcontent[1]); }
                                        }
                                        // The first two valid pairs are always kept and set the
                                        // comparison baseline.
                                        if (tickcount < 3)
                                        {
                                            if (tickcount == 2 && lasttick < pair.Key) { ticksdesc = true; }
                                            lasttick = pair.Key;
                                            totaldelta = vol;
                                            lastvolume = totalvol;
                                            list.Add(pair);
                                        }
                                        else
                                        {
                                            
                                            // Falling-time input: pairs later than the last one
                                            // seen are dropped to keep the order. Category "001"
                                            // drops a repeat when its nonzero volume is not above
                                            // the previous one; others drop it when it is not
                                            // below. Both require the field-1 value to be
                                            // unchanged. The last time is updated before these
                                            // repeat checks, even for a pair that is then dropped.
                                            if (!ticksdesc && pair.Key <= lasttick)
                                            {
                                                lasttick = pair.Key;
                                                if (tmpCategory == "001" && vol != 0 && vol <= totaldelta && totalvol == lastvolume) { continue; }
                                                else if (vol != 0 && vol >= totaldelta && totalvol == lastvolume) { continue; } //taiwan index has up tick just like upbar
                                                totaldelta = vol;
                                                lastvolume = totalvol;
                                                totaldelta = vol;
                                                list.Add(pair);
                                            }

                                            // Rising-time input gets the mirror rule: only pairs
                                            // at or after the last time pass, with the same repeat
                                            // filter.
                                            if (ticksdesc && pair.Key >= lasttick)
                                            {
                                                lasttick = pair.Key;
                                                if (tmpCategory == "001" && vol != 0 && vol <= totaldelta && totalvol == lastvolume) { continue; }
                                                else if (vol != 0 && vol >= totaldelta && totalvol == lastvolume) { continue; } //taiwan index has up tick just like upbar
                                                totaldelta = vol;
                                                lastvolume = totalvol;
                                                list.Add(pair);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                        return list;
                    }
                    return null;
                }

                private static bool ExtractedPairShouldBeDisgarded(KeyValuePair<DateTime, TExtractedBar> pair) {
                    return ReferenceEquals(pair.Key, null) || ReferenceEquals(pair.Value, null);
                }

                private class BarsComparer : Comparer<KeyValuePair<DateTime, TExtractedBar>> {
                    public override int Compare(KeyValuePair<DateTime, TExtractedBar> x, KeyValuePair<DateTime, TExtractedBar> y) {
                        if (x.Key < y.Key) {
                            return -1;
                        }
                        if (x.Key > y.Key) {
                            return 1;
                        }
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Tick lines hold date, time, price, volume, total volume, bid and ask in fields 0 to
            /// 6. Missing bid and ask fall back to price, and missing price or volume read as zero.
            /// </summary>
            private class TickBarsExtractor : BarsExtractor<IxteTo.DataFeeds.STick>
            {
                private readonly TransactionParams _transParams;
                protected string[] Content;
                private bool _falseindexclose;
                private bool pricezero;
                public TickBarsExtractor(TransactionParams transParams)
                {
                    _transParams = transParams;
                }

                /// <summary>
                /// Rejects ticks with zero price, and ticks with zero volume unless they came from
                /// the server. Accepted prices are rescaled by ParseUtils.ExtractPrice using the
                /// symbol's TPP settings.
                /// </summary>
                protected override KeyValuePair<DateTime, IxteTo.DataFeeds.STick> ExtractDateBarPair(string data, TransactionParams transparams, bool isfromserver, out bool isVaild, out IxteTo.DataFeeds.Resolution resolution)
                {
                    resolution = IxteTo.DataFeeds.Resolution.eR_TICK;
                    var tmp = ExtractDateBarPair(data);
                    if (tmp.Value.Price == 0)
                    {
                        isVaild = false;
                        return tmp;
                    }
                    if (!isfromserver && tmp.Value.Volume == 0)
                    {
                        isVaild = false;
                        return tmp;
                    }
                    isVaild = true;
                    IxteTo.DataFeeds.STick itick = tmp.Value;
                    itick.Price = ParseUtils.ExtractPrice(itick.Price.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    return new KeyValuePair<DateTime, IxteTo.DataFeeds.STick>(tmp.Key, itick);
                }

                protected override KeyValuePair<DateTime, IxteTo.DataFeeds.STick> ExtractDateBarPair(string data)
                {
                    data = data.Trim(new char[] { ' ', '\r' });
                    pricezero = false;
                    if (IsNotCorrect(data))
                    {
                        return new KeyValuePair<DateTime, IxteTo.DataFeeds.STick>();
                    }
                    Content = data.Split(BarFieldsDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    // For TAISE stocks and indexes, a 090000 line of a symbol whose extName is " "
                    // gets a zero price, so the overload above rejects it. Times above 132959 and
                    // below 134500 are clamped, so "133500" becomes "132959". A non-numeric time
                    // throws, and the list loop skips that line.
                    if (_transParams.Exchange.ExchangeName == "TAISE" && (_transParams.Symbol.CategoryAsChar == 'S' || _transParams.Symbol.CategoryAsChar == 'I'))
                    {
                        if (Content[1] == "090000" && _transParams.Symbol.extName == " ")
                            pricezero = true;

                        // Some stupid misreported time is here ,ugly but fix
                        if (long.Parse(Content[1]) > 132959 && long.Parse(Content[1]) < 134500)
                            Content[1] = "132959";
                        if (long.Parse(Content[1]) < 132959)
                            _falseindexclose = false;
                        if (_falseindexclose && _transParams.Symbol.CategoryAsChar == 'I') { pricezero = true; }
                    }

                    //fenvivia data bug of 134500 time
                    if (_transParams.Exchange.ExchangeName == "TAIFEX" && (_transParams.Symbol.CategoryAsChar == 'F' || _transParams.Symbol.CategoryAsChar == 'O'))
                    {
                        // Any TAIFEX futures or options time after 134459 is clamped, so both
                        // "134500" and "150000" become "134459".
                        if (long.Parse(Content[1]) > 134459)
                            Content[1] = "134459";
                    }
                    var dateTime = ParseUtils.ExtractDateTime(Content[0], Content[1], _transParams.Exchange);
                    IxteTo.DataFeeds.STick dataItem = new IxteTo.DataFeeds.STick();
                    Utils.DateTime2JulianDate(dateTime, out dataItem.Date, out dataItem.Time);
                    dataItem.Status = InitialBarStatus;
                    if (Content.Length >= 4)
                    {
                        dataItem.Price = pricezero ? 0 : this.GetPrice();
                        dataItem.Volume = GetVolume();
                    }

                    else if (Content.Length == 3)
                    {
                        dataItem.Price = this.GetPrice();
                        dataItem.Volume = 0;
                    }
                    else
                    {
                        dataItem.Price = 0;
                        dataItem.Volume = 0;
                    }
                    // Status flags use the parsed price even when pricezero forced the stored
                    // price to zero; bid and ask fall back to that price when absent.
                    dataItem.Status |= (int)IxteTo.DataFeeds.BarStatusTool.Check(this.GetPrice(), this.GetBidPrice(), this.GetAskPrice());

                    return new KeyValuePair<DateTime, IxteTo.DataFeeds.STick>(dateTime, dataItem);
                }

                protected virtual double GetPrice()
                {
                    if (Content.Length > 2)
                    {
                        return ParseUtils.Todouble(Content[2]);
                    }
                    else
                    {
                        return 0;
                    }
                }

                protected virtual float GetVolume()
                {
                    if (Content.Length > 3)
                    {
                        return ParseUtils.Tofloat(Content[3]);
                    }
                    else
                    {
                        return 0;
                    }
                }

                protected virtual float GetTotalVolume()
                {
                    if (Content.Length > 4)
                    {
                        return ParseUtils.Tofloat(Content[4]);
                    }
                    else
                    {
                        return 0;
                    }
                }

                protected virtual double GetBidPrice()
                {
                    if (Content.Length > 5)
                    {
                        return ParseUtils.Todouble(Content[5]);
                    }
                    else
                    {
                        return this.GetPrice();
                    }
                }

                protected virtual double GetAskPrice()
                {
                    if (Content.Length > 6)
                    {
                        return ParseUtils.Todouble(Content[6]);
                    }
                    else
                    {
                        return this.GetPrice();
                    }
                }
            }

            /// <summary>
            /// Index ticks scale volumes by 10000, so a field of "1.5" becomes 15000.
            /// </summary>
            private class TickBarsExtractorIndex : TickBarsExtractor {

                public TickBarsExtractorIndex(TransactionParams transParams)
                    : base(transParams) {
                }
                protected override float GetVolume() {
                    if (base.Content.Length > 3) {
                        return ParseUtils.Tofloat(base.Content[3])*10000;
                    }
                    else {
                        return 0;
                    }
                }
                protected override float GetTotalVolume() {
                    if (base.Content.Length > 4) {
                        return ParseUtils.Tofloat(base.Content[4]) * 10000;
                    }
                    else {
                        return 0;
                    }
                }
 
            }

            /// <summary>
            /// Same 10000 scaling as TickBarsExtractorIndex; the factory picks it for names
            /// containing "TWSE" without '-'.
            /// </summary>
            private class TickBarsExtractorIndexTWSE : TickBarsExtractor
            {

                public TickBarsExtractorIndexTWSE(TransactionParams transParams)
                    : base(transParams)
                {
                }
                protected override float GetVolume()
                {
                    if (base.Content.Length > 3)
                    {
                        return ParseUtils.Tofloat(base.Content[3])*10000;
                    }
                    else
                    {
                        return 0;
                    }
                }
                protected override float GetTotalVolume()
                {
                    if (base.Content.Length > 4)
                    {
                        return ParseUtils.Tofloat(base.Content[4]) * 10000;
                    }
                    else
                    {
                        return 0;
                    }
                }

            }
            /// <summary>
            /// Scales price and both volumes by 100000000, so a price field of "0.5" becomes
            /// 50000000.
            /// </summary>
            private class TickBarsExtractorIndexSTA : TickBarsExtractor {

                public TickBarsExtractorIndexSTA(TransactionParams transParams)
                    : base(transParams) {
                }
                protected override double GetPrice()
                {
                    if (base.Content.Length > 2)
                    {
                        return ParseUtils.Tofloat(base.Content[2]) * 100000000;
                    }
                    else
                    {
                        return 0;
                    }
                }
                protected override float GetVolume() {
                    if (base.Content.Length > 3) {
                        return ParseUtils.Tofloat(base.Content[3]) *100000000;
                    }
                    else {
                        return 0;
                    }
                }

                protected override float GetTotalVolume() {
                    if (base.Content.Length > 4) {
                        return ParseUtils.Tofloat(base.Content[4]) * 100000000;
                    }
                    else {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Builds one bar per line in fixed steps: initialise, OHLC, total volume, other
            /// volumes, ticks. Subclasses change field positions and which optional fields exist.
            /// </summary>
            private abstract class MinuteBarsExtractor : BarsExtractor<IxteTo.DataFeeds.SBar>
            {
                protected string[] Content;
                protected IxteTo.DataFeeds.SBar Bar;
                private DateTime _dateTimeOfBar;
                private bool pricezero;
                private readonly TransactionParams _transParams;

                protected MinuteBarsExtractor(TransactionParams transParams)
                {
                    _transParams = transParams;
                }

                /// <summary>
                /// A zero close, from a missing field or the 09:00 rule, marks the bar invalid.
                /// Otherwise all four prices are rescaled by ParseUtils.ExtractPrice.
                /// </summary>
                protected override KeyValuePair<DateTime, IxteTo.DataFeeds.SBar> ExtractDateBarPair(string data, TransactionParams transparams, bool isfromserver, out bool isVaild, out IxteTo.DataFeeds.Resolution resolution)
                {
                    resolution = IxteTo.DataFeeds.Resolution.eR_MINUTE;
                    var tmp = ExtractDateBarPair(data);
                    if (tmp.Value.Close == 0)
                    {
                        isVaild = false;
                        return tmp;
                    }
                    
                    isVaild = true;
                    IxteTo.DataFeeds.SBar ibar = tmp.Value;
                    ibar.Close = ParseUtils.ExtractPrice(ibar.Close.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    ibar.Open = ParseUtils.ExtractPrice(ibar.Open.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    ibar.High = ParseUtils.ExtractPrice(ibar.High.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    ibar.Low = ParseUtils.ExtractPrice(ibar.Low.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    return new KeyValuePair<DateTime, IxteTo.DataFeeds.SBar>(tmp.Key, ibar);
                }

                protected override KeyValuePair<DateTime, IxteTo.DataFeeds.SBar> ExtractDateBarPair(string data)
                {
                    data = data.Trim(new char[] { ' ', '\r' });
                    if (IsNotCorrect(data))
                    {
                        return new KeyValuePair<DateTime, IxteTo.DataFeeds.SBar>();
                    }
                    InitializeBar(data);
                    SetOpenHighLowClose();
                    SetTotalVolume();
                    SetOtherVolumes();
                    SetTicks();
                    return new KeyValuePair<DateTime, IxteTo.DataFeeds.SBar>(_dateTimeOfBar, Bar);
                }

                private void InitializeBar(string data)
                {
                    Content = data.Split(BarFieldsDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    // For symbols that Utils.IsTaiwanIndexRelated accepts, the 090000 bar gets a
                    // zero close and is then rejected as invalid.
                    this.pricezero = (Utils.IsTaiwanIndexRelated(_transParams.Exchange.ExchangeName, _transParams.Symbol.CategoryAsChar, _transParams.Symbol.extName) && Content[1] == "090000") ? true : false;
                    _dateTimeOfBar = ParseUtils.ExtractDateTime(Content[0], Content[1], _transParams.Exchange);
                    Bar = new IxteTo.DataFeeds.SBar();
                    Utils.DateTime2JulianDate(_dateTimeOfBar, out Bar.Date, out Bar.Time);
                    Bar.Status = InitialBarStatus;
                }

                protected virtual void SetOpenHighLowClose()
                {
                    // Fields beyond the line's length read as zero; default positions are 2 to 5
                    // for open, high, low and close.
                    Bar.Open = (Content.Length > this.GetOpenIndex()) ? ParseUtils.Todouble(Content[this.GetOpenIndex()]) : 0;
                    Bar.High = (Content.Length > this.GetHighIndex()) ? ParseUtils.Todouble(Content[this.GetHighIndex()]) : 0;
                    Bar.Low = (Content.Length > this.GetLowIndex()) ? ParseUtils.Todouble(Content[this.GetLowIndex()]) : 0;
                    Bar.Close = Content.Length > this.GetCloseIndex() && !pricezero ? ParseUtils.Todouble(Content[this.GetCloseIndex()]) : 0;
                 }

                protected virtual int GetOpenIndex()
                {
                    return 2;
                }

                protected virtual int GetHighIndex()
                {
                    return 3;
                }

                protected virtual int GetLowIndex()
                {
                    return 4;
                }

                protected virtual int GetCloseIndex()
                {
                    return 5;
                }

                private void SetTotalVolume()
                {
                    Bar.TotalVolume = this.GetTotalVolume();
                }

                protected abstract void SetTicks();

                protected abstract void SetOtherVolumes();

                protected virtual float GetTotalVolume()
                {
                    if (Content.Length <= GetTotalVolumeIndex())
                    {
                        return 0;
                    }
                    return ParseUtils.Tofloat(Content[GetTotalVolumeIndex()]);
                }

                protected abstract int GetTotalVolumeIndex();
            }

            /// <summary>
            /// Layout: fields 2 to 5 OHLC; 6 to 8 up, down and unchanged volume; 9 total volume; 10
            /// to 13 up, down, unchanged and total ticks.
            /// </summary>
            private class MinuteBarsExtractorStandard : MinuteBarsExtractor
            {
                public MinuteBarsExtractorStandard(TransactionParams transParams)
                    : base(transParams)
                {
                }

                protected override void SetTicks()
                {
                    Bar.UpTicks = Content.Length > GetUpTicksIndex() ? ParseUtils.Tofloat(Content[GetUpTicksIndex()]) : 0;
                    Bar.DownTicks = Content.Length > GetDownTicksIndex() ? ParseUtils.Tofloat(Content[GetDownTicksIndex()]) : 0;
                    Bar.UnchangedTicks = Content.Length > GetUnchangedTicksIndex() ? ParseUtils.Tofloat(Content[GetUnchangedTicksIndex()]) : 0;
                    Bar.TotalTicks = Content.Length > GetTotalTicksIndex() ? ParseUtils.Tofloat(Content[GetTotalTicksIndex()]) : 0;
                }

                protected override void SetOtherVolumes()
                {
                    Bar.UpVolume = Content.Length > GetUpVolumeIndex() ? ParseUtils.Tofloat(Content[GetUpVolumeIndex()]) : 0;
                    Bar.DownVolume = Content.Length > GetDownVolumeIndex() ? ParseUtils.Tofloat(Content[GetDownVolumeIndex()]) : 0;
                    Bar.UnchangedVolume = Content.Length > GetUnchangedVolumeIndex() ? ParseUtils.Tofloat(Content[GetUnchangedVolumeIndex()]) : 0;
                }

                protected virtual int GetUpTicksIndex()
                {
                    return 10;
                }

                protected virtual int GetDownTicksIndex()
                {
                    return 11;
                }

                protected virtual int GetUnchangedTicksIndex()
                {
                    return 12;
                }

                protected virtual int GetTotalTicksIndex()
                {
                    return 13;
                }

                protected virtual int GetUpVolumeIndex()
                {
                    return 6;
                }

                protected virtual int GetDownVolumeIndex()
                {
                    return 7;
                }

                protected virtual int GetUnchangedVolumeIndex()
                {
                    return 8;
                }

                protected override int GetTotalVolumeIndex()
                {
                    return 9;
                }
            }

            /// <summary>
            /// Total volume only is scaled by 10000; the up, down and unchanged volumes stay as
            /// read.
            /// </summary>
            private class MinuteBarsExtractorStandardIndexTWSE : MinuteBarsExtractorStandard
            {
                public MinuteBarsExtractorStandardIndexTWSE(TransactionParams transParams)
                    : base(transParams)
                {
                }
                protected override float GetTotalVolume()
                {
                    return base.GetTotalVolume() * 10000;
                }
            }
            /// <summary>
            /// Same 10000 scaling of total volume, chosen for index symbols that do not meet the
            /// TWSE name test.
            /// </summary>
            private class MinuteBarsExtractorStandardIndex : MinuteBarsExtractorStandard {
                public MinuteBarsExtractorStandardIndex(TransactionParams transParams)
                    : base(transParams) {
                }

                protected override float GetTotalVolume() {
                    return base.GetTotalVolume() * 10000;
                }
            }

            /// <summary>
            /// One value per line: field 2 fills open, high, low and close, and field 3 is total
            /// volume. Lines with fewer than four fields get a zero close and are rejected; tick
            /// and split-volume fields are left unset.
            /// </summary>
            private class MinuteBarsExtractorOrder : MinuteBarsExtractor
            {
                public MinuteBarsExtractorOrder(TransactionParams transParams)
                    : base(transParams)
                {
                }

                protected override int GetOpenIndex()
                {
                    return this.GetCloseIndex();
                }

                protected override int GetHighIndex()
                {
                    return this.GetCloseIndex();
                }

                protected override int GetLowIndex()
                {
                    return this.GetCloseIndex();
                }

                protected override int GetCloseIndex()
                {
                    return 2;
                }

                protected override void SetOpenHighLowClose()
                {
                    if (Content.Length >= 4)
                    {
                        Bar.Open = Bar.High = Bar.Low = Bar.Close = ParseUtils.Todouble(Content[this.GetCloseIndex()]);
                    }
                    else
                    {
                        Bar.Open = Bar.High = Bar.Low = Bar.Close = 0;
                    }
                }

                protected override void SetOtherVolumes()
                {
                    // nothing to do
                }

                protected override void SetTicks()
                {
                    // nothing to do
                }

                protected override int GetTotalVolumeIndex()
                {
                    return 3;
                }
            }

            /// <summary>
            /// Adds the 10000 scaling of total volume for the index order extNames.
            /// </summary>
            private class MinuteBarsExtractorOrderIndex : MinuteBarsExtractorOrder
            {
                public MinuteBarsExtractorOrderIndex(TransactionParams transParams)
                    : base(transParams)
                {
                }

                protected override float GetTotalVolume()
                {
                    return base.GetTotalVolume() * 10000;
                }

            }

            /// <summary>
            /// Day bars take their time from the line or from _time, the exchange close time on
            /// To's date formatted as HH:mm:ss.
            /// </summary>
            private abstract class DayBarsExtractor : BarsExtractor<IxteTo.DataFeeds.SBarEx>
            {
                private readonly string _time;
                private readonly Exchange _exchange;
                protected string[] Content;
                protected IxteTo.DataFeeds.SBarEx Bar;
                private DateTime _dateTimeOfBar;

                protected DayBarsExtractor(HTransactionParams transactionParams)
                {
                    _exchange = transactionParams.Exchange;
                    var dt = transactionParams.Exchange.DateTimeUTC2Exchange(transactionParams.Exchange.UTCClose(transactionParams.To));
                    _time = dt.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                }

                protected override KeyValuePair<DateTime, IxteTo.DataFeeds.SBarEx> ExtractDateBarPair(string data, TransactionParams transparams, bool isfromserver, out bool isVaild, out IxteTo.DataFeeds.Resolution resolution)
                {
                    resolution = IxteTo.DataFeeds.Resolution.eR_DAY;
                    var tmp = ExtractDateBarPair(data);
                    if (tmp.Value.Close == 0)
                    {
                        isVaild = false;
                        return tmp;
                    }
                 
                    isVaild = true;
                    IxteTo.DataFeeds.SBarEx ibarex = tmp.Value;
                    ibarex.Close = ParseUtils.ExtractPrice(ibarex.Close.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    ibarex.Open = ParseUtils.ExtractPrice(ibarex.Open.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    ibarex.High = ParseUtils.ExtractPrice(ibarex.High.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                    ibarex.Low = ParseUtils.ExtractPrice(ibarex.Low.ToString(), transparams.Symbol.TPP, transparams.Symbol.TPPLength, isfromserver);
                   
                    return new KeyValuePair<DateTime, IxteTo.DataFeeds.SBarEx>(tmp.Key, ibarex);
                }

                protected override KeyValuePair<DateTime, IxteTo.DataFeeds.SBarEx> ExtractDateBarPair(string data)
                {
                    data = data.Trim(new char[] { ' ', '\r' });
                    if (IsNotCorrect(data))
                    {
                        return new KeyValuePair<DateTime, IxteTo.DataFeeds.SBarEx>();
                    }
                    InitializeBar(data);
                    SetOpenHighLowClose();
                    SetOpenInterest();
                    SetTotalVolume();
                    SetOtherVolumes();
                    SetTicks();
                    return new KeyValuePair<DateTime, IxteTo.DataFeeds.SBarEx>(_dateTimeOfBar, Bar);
                }

                private void InitializeBar(string data)
                {
                    Content = data.Split(BarFieldsDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    // With at least 14 fields and field 13 equal to the sum of fields 10, 11 and
                    // 12 (3 + 4 + 5 = 12), field 1 is read as the bar time. Otherwise the date is
                    // paired with the close time.
                    if (Content.Length >= 14)
                    {
                        if (ParseUtils.Toint(Content[13]) == ParseUtils.Toint(Content[10]) + ParseUtils.Toint(Content[11]) + ParseUtils.Toint(Content[12]))
                        {
                            _dateTimeOfBar = ParseUtils.ExtractDateTime(Content[0], Content[1], _exchange);
                        }
                        else
                        { _dateTimeOfBar = ParseUtils.ExtractDateTime(Content[0], _time, _exchange); }
                    }
                    else
                    { _dateTimeOfBar = ParseUtils.ExtractDateTime(Content[0], _time, _exchange); }

                    Bar = new IxteTo.DataFeeds.SBarEx();
                    Utils.DateTime2JulianDate(_dateTimeOfBar, out Bar.Date, out Bar.Time);
                    Bar.Status = InitialBarStatus;
                }

                protected abstract void SetTicks();

                protected abstract void SetOtherVolumes();

                protected abstract void SetOpenInterest();

                protected abstract void SetOpenHighLowClose();

                protected abstract void SetTotalVolume();
            }

            /// <summary>
            /// Layout: fields 1 to 4 OHLC; 5 to 7 up, down and unchanged volume; 8 total volume; 9
            /// to 12 ticks; 13 open interest.
            /// </summary>
            private class DayBarsExtractorStandard : DayBarsExtractor
            {
                public DayBarsExtractorStandard(HTransactionParams transactionParams)
                    : base(transactionParams)
                {
                }

                protected override void SetOpenHighLowClose()
                {
                    Bar.Open = Content.Length > 1 ? ParseUtils.Todouble(Content[1]) : 0;
                    Bar.High = Content.Length > 2 ? ParseUtils.Todouble(Content[2]) : 0;
                    Bar.Low = Content.Length > 3 ? ParseUtils.Todouble(Content[3]) : 0;
                    Bar.Close = Content.Length > 4 ? ParseUtils.Todouble(Content[4]) : 0;
                }

                protected override void SetTotalVolume()
                {
                    Bar.TotalVolume = this.GetTotalVolume();
                }

                protected virtual float GetTotalVolume()
                {
                    if (Content.Length <= GetTotalVolumeIndex())
                    {
                        return 0;
                    }
                    return ParseUtils.Tofloat(Content[GetTotalVolumeIndex()]);
                }

                protected override void SetTicks()
                {
                    Bar.UpTicks = Content.Length > GetUpTicksIndex() ? ParseUtils.Tofloat(Content[GetUpTicksIndex()]) : 0;
                    Bar.DownTicks = Content.Length > GetDownTicksIndex() ? ParseUtils.Tofloat(Content[GetDownTicksIndex()]) : 0;
                    Bar.UnchangedTicks = Content.Length > GetUnchangedTicksIndex() ? ParseUtils.Tofloat(Content[GetUnchangedTicksIndex()]) : 0;
                    Bar.TotalTicks = Content.Length > GetTotalTicksIndex() ? ParseUtils.Tofloat(Content[GetTotalTicksIndex()]) : 0;
                }

                protected override void SetOtherVolumes()
                {
                    Bar.UpVolume = Content.Length > GetUpVolumeIndex() ? ParseUtils.Tofloat(Content[GetUpVolumeIndex()]) : 0;
                    Bar.DownVolume = Content.Length > GetDownVolumeIndex() ? ParseUtils.Tofloat(Content[GetDownVolumeIndex()]) : 0;
                    Bar.UnchangedVolume = Content.Length > GetUnchangedVolumeIndex() ? ParseUtils.Tofloat(Content[GetUnchangedVolumeIndex()]) : 0;
                }

                protected override void SetOpenInterest()
                {
                    Bar.OpenInterest = Content.Length > 13 ? ParseUtils.Tofloat(Content[13]) : 0;
                }

                protected virtual int GetUpTicksIndex()
                {
                    return 9;
                }

                protected virtual int GetDownTicksIndex()
                {
                    return 10;
                }

                protected virtual int GetUnchangedTicksIndex()
                {
                    return 11;
                }

                protected virtual int GetTotalTicksIndex()
                {
                    return 12;
                }

                protected virtual int GetUpVolumeIndex()
                {
                    return 5;
                }

                protected virtual int GetDownVolumeIndex()
                {
                    return 6;
                }

                protected virtual int GetUnchangedVolumeIndex()
                {
                    return 7;
                }

                protected virtual int GetTotalVolumeIndex()
                {
                    return 8;
                }
            }
            /// <summary>
            /// Multiplies the standard total volume by 10000 for TWSE-named index symbols.
            /// </summary>
            private class DayBarsExtractorStandardIndexTWSE : DayBarsExtractorStandard
            {
                public DayBarsExtractorStandardIndexTWSE(HTransactionParams transactionParams)
                    : base(transactionParams)
                {
                }

                protected override float GetTotalVolume()
                {
                    return base.GetTotalVolume() * 10000;
                }
            }
            /// <summary>
            /// Multiplies the standard total volume by 10000 for other index symbols.
            /// </summary>
            private class DayBarsExtractorStandardIndex : DayBarsExtractorStandard {
                public DayBarsExtractorStandardIndex(HTransactionParams transactionParams)
                    : base(transactionParams) {
                }

                protected override float GetTotalVolume() {
                    return base.GetTotalVolume() * 10000;
                }
            }

            /// <summary>
            /// One value per line: field 1 fills OHLC and field 2 is total volume, with ticks,
            /// split volumes and open interest zeroed. IsNotCorrect guarantees at least three
            /// fields, so field 1 exists.
            /// </summary>
            private class DayBarsExtractorOrder : DayBarsExtractor
            {
                public DayBarsExtractorOrder(HTransactionParams transactionParams)
                    : base(transactionParams)
                {
                }

                protected override void SetOpenHighLowClose()
                {
                    Bar.Open = Bar.High = Bar.Low = Bar.Close = ParseUtils.Todouble(Content[1]);
                }

                protected override void SetTotalVolume()
                {
                    Bar.TotalVolume = this.GetTotalVolume();
                }

                protected virtual float GetTotalVolume()
                {
                    if (Content.Length > GetTotalVolumeIndex())
                    {
                        return ParseUtils.Tofloat(Content[GetTotalVolumeIndex()]);
                    }
                    return 0;
                }

                protected override void SetTicks()
                {
                    Bar.UpTicks = 0;
                    Bar.DownTicks = 0;
                    Bar.UnchangedTicks = 0;
                    Bar.TotalTicks = 0;
                }

                protected override void SetOtherVolumes()
                {
                    Bar.UpVolume = 0;
                    Bar.DownVolume = 0;
                    Bar.UnchangedVolume = 0;
                }

                protected override void SetOpenInterest()
                {
                    Bar.OpenInterest = 0;
                }

                protected virtual int GetTotalVolumeIndex()
                {
                    return 2;
                }
            }

            /// <summary>
            /// Adds the 10000 total-volume scaling to the order layout for index symbols.
            /// </summary>
            private class DayBarsExtractorOrderIndex : DayBarsExtractorOrder
            {
                public DayBarsExtractorOrderIndex(HTransactionParams transactionParams)
                    : base(transactionParams)
                {
                }

                protected override float GetTotalVolume()
                {
                    return base.GetTotalVolume() * 10000;
                }
            }

            /// <summary>
            /// Price is field 1 divided by field 2, so 10 and 4 give 2.5; total volume moves to
            /// field 3.
            /// </summary>
            private class DayBarsExtractorOrderRatio : DayBarsExtractorOrder
            {
                public DayBarsExtractorOrderRatio(HTransactionParams transactionParams)
                    : base(transactionParams)
                {
                }

                protected override void SetOpenHighLowClose()
                {
                    Bar.Open = Bar.High = Bar.Low = Bar.Close = ParseUtils.Todouble(Content[1]) / ParseUtils.Todouble(Content[2]);
                }

                protected override int GetTotalVolumeIndex()
                {
                    return 3;
                }
            }

            /// <summary>
            /// Ratio layout with total volume scaled by 10000 for index symbols.
            /// </summary>
            private class DayBarsExtractorOrderRatioIndex : DayBarsExtractorOrderRatio
            {
                public DayBarsExtractorOrderRatioIndex(HTransactionParams transactionParams)
                    : base(transactionParams)
                {
                }

                protected override float GetTotalVolume()
                {
                    return base.GetTotalVolume() * 10000;
                }
            }

            /// <summary>
            /// Picks the extractor by resolution, then by Symbol.Status and extName. Tick, minute
            /// and day give STick, SBar and SBarEx extractors; unknown resolutions or statuses
            /// throw NotSupportedException.
            /// </summary>
            private static class BarsExtractorFactory
            {
                public static IBarsExtractor Create(HTransactionParams transactionParams)
                {
                    switch (transactionParams.Resolution)
                    {
                        case IxteTo.DataFeeds.Resolution.eR_TICK:
                            return CreateTickBarsExtractor(transactionParams);
                        case IxteTo.DataFeeds.Resolution.eR_MINUTE:
                            return CreateMinuteBarsExtractor(transactionParams);
                        case IxteTo.DataFeeds.Resolution.eR_DAY:
                            return CreateDayBarsExtractor(transactionParams);
                    }
                    throw new NotSupportedException("Unsupported BarsExtractor for the resolution:" + transactionParams.Resolution);
                }

                /// <summary>
                /// Index ticks: extName "STA" comes first, then names containing "TWSE" without
                /// '-', then the generic index scaling. Futures, options and stocks use the plain
                /// layout.
                /// </summary>
                private static IBarsExtractor CreateTickBarsExtractor(TransactionParams transactionParams)
                {
                    switch (transactionParams.Symbol.Status)
                    {
                        case (short)CategorySTATUS.INDEX:
                            if (transactionParams.Symbol.extName == "STA") {
                                return new TickBarsExtractorIndexSTA(transactionParams);
                            }

                            if (transactionParams.Symbol.Name.Contains("TWSE") && !transactionParams.Symbol.Name.Contains("-")) {
                                return new TickBarsExtractorIndexTWSE(transactionParams);
                            }
                            return new TickBarsExtractorIndex(transactionParams);
                        case (short)CategorySTATUS.FUTURE:
                        case (short)CategorySTATUS.OPTION:
                        case (short)CategorySTATUS.STOCK:
                            return new TickBarsExtractor(transactionParams);
                        default:
                            throw new NotSupportedException(
                                string.Format("Unsupported TickBarsExtractor for the category: {0}", transactionParams.Symbol.Status));
                    }
                }

                /// <summary>
                /// Index extNames BO, BV, AO, AV, TO, TV, BR, AR and TR use the order layout with
                /// index scaling; other indexes use the standard layout. Futures always use
                /// standard. Options and stocks use the order layout for BO, BV, AO and AV,
                /// otherwise standard.
                /// </summary>
                private static IBarsExtractor CreateMinuteBarsExtractor(TransactionParams transactionParams)
                {
                    switch (transactionParams.Symbol.Status)
                    {
                        case (short)CategorySTATUS.INDEX:
                            switch (transactionParams.Symbol.extName)
                            {
                                case " ": break;
                                case "BO":
                                case "BV":
                                case "AO":
                                case "AV":
                                case "TO":
                                case "TV":
                                case "BR":
                                case "AR":
                                case "TR":
                                    return new MinuteBarsExtractorOrderIndex(transactionParams);
                                default:
                                    break;
                            }
                            if (transactionParams.Symbol.Name.Contains("TWSE") && !transactionParams.Symbol.Name.Contains("-"))
                            {
                                return new MinuteBarsExtractorStandardIndexTWSE(transactionParams);
                            }
                            return new MinuteBarsExtractorStandardIndex(transactionParams);
                        case (short)CategorySTATUS.FUTURE:
                            switch (transactionParams.Symbol.extName)
                            {
                                case " ":
                                default:
                                    break;
                            }
                            return new MinuteBarsExtractorStandard(transactionParams);
                        case (short)CategorySTATUS.OPTION:
                        case (short)CategorySTATUS.STOCK:
                            switch (transactionParams.Symbol.extName)
                            {
                                case " ":
                                    break;
                                case "BO":
                                case "BV":
                                case "AO":
                                case "AV":
                                    return new MinuteBarsExtractorOrder(transactionParams);
                                default:
                                    break;
                            }
                            return new MinuteBarsExtractorStandard(transactionParams);
                        default:
                            throw new NotSupportedException(
                                string.Format("Unsupported MinuteBarsExtractor for the category: {0}",
                                              transactionParams.Symbol.Status));
                    }
                }

                /// <summary>
                /// As for minutes, but the ratio names BR, AR and TR (BR and AR for options and
                /// stocks) get the ratio layout. The other order names get the plain order layout.
                /// </summary>
                private static IBarsExtractor CreateDayBarsExtractor(HTransactionParams transactionParams)
                {
                    switch (transactionParams.Symbol.Status)
                    {
                        case (short)CategorySTATUS.INDEX:
                            switch (transactionParams.Symbol.extName)
                            {
                                case " ":
                                    break;
                                case "BO":
                                case "BV":
                                case "AO":
                                case "AV":
                                case "TO":
                                case "TV":
                                    return new DayBarsExtractorOrderIndex(transactionParams);
                                case "BR":
                                case "AR":
                                case "TR":
                                    return new DayBarsExtractorOrderRatioIndex(transactionParams);
                                default:
                                    break;
                            }
                            if (transactionParams.Symbol.Name.Contains("TWSE") && !transactionParams.Symbol.Name.Contains("-"))
                            {
                                return new DayBarsExtractorStandardIndexTWSE(transactionParams);
                            }
                            return new DayBarsExtractorStandardIndex(transactionParams);
                        case (short)CategorySTATUS.FUTURE:
                            switch (transactionParams.Symbol.extName)
                            {
                                case " ":
                                    break;
                            }
                            return new DayBarsExtractorStandard(transactionParams);
                        case (short)CategorySTATUS.OPTION:
                        case (short)CategorySTATUS.STOCK:
                            switch (transactionParams.Symbol.extName)
                            {
                                case " ":
                                    break;
                                case "BO":
                                case "BV":
                                case "AO":
                                case "AV":
                                    return new DayBarsExtractorOrder(transactionParams);
                                case "BR":
                                case "AR":
                                    return new DayBarsExtractorOrderRatio(transactionParams);
                                default:
                                    break;
                            }
                            return new DayBarsExtractorStandard(transactionParams);
                        default:
                            throw new NotSupportedException(
                                string.Format("Unsupported DayBarsExtractor for the category: {0}", transactionParams.Symbol.Status));
                    }
                }
            }
        }

        /// <summary>
        /// Used for day resolution. It counts bars received against the expected number of bars in
        /// the range to decide when to stop.
        /// </summary>
        private class DayBarsBackRequest : Request
        {
            private int _cumulatedBars;

            private DayBarsBackRequest(
                HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger)
                : base(subscriber, transactionParams, ocx, logger)
            {
            }

            /// <summary>
            /// Day ranges add one day before truncating, so 2 days 23:59:59 gives 3. Minute ranges
            /// add one minute, so 09:00 to 13:30 gives 271.
            /// </summary>
            private int TotalBarsBack {
                get {
                    int totalCount;
                    TimeSpan barsTimeSpan = TransParams.To - TransParams.From;
                    switch (TransParams.Resolution) {
                        case IxteTo.DataFeeds.Resolution.eR_DAY:
                            barsTimeSpan = barsTimeSpan.Add(new TimeSpan(1, 0, 0, 0)); // add one day
                            totalCount = (int)barsTimeSpan.TotalDays;
                            break;
                        case IxteTo.DataFeeds.Resolution.eR_MINUTE:
                            barsTimeSpan = barsTimeSpan.Add(new TimeSpan(0, 1, 0)); // add one minute
                            totalCount = (int)barsTimeSpan.TotalMinutes;
                            break;
                        default:
                            throw new NotSupportedException(string.Format("Unsupported resolution {0}  to bars back", TransParams.Resolution));
                    }
                    return totalCount;
                }
            }

            /// <summary>
            /// For non-2 connections with a native day string, the request asks for TotalBarsBack
            /// bars ("903=") ending at CurrentTop's exchange date. Otherwise it asks for the minute
            /// string over that day's time window, and the extractor rolls the minutes into days.
            /// </summary>
            public override string RequestString {
                get {
                    string requestString;
                    if (TransParams.Symbol.ConnectionID != 2 && !TransParams.Symbol.IsMinFromTick && TransParams.Symbol.CubeHDString != "Unsupported Symbol")
                    {
                        return string.Concat(new object[] {
                            TransParams.Symbol.CubeHDString, "\t903=", TotalBarsBack, "\t902=", TransParams.Exchange.DateTimeUTC2Exchange(CurrentTop).ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo), "\t"
                        });
                    }

                    DateTime realFromTime = TransParams.Exchange.DateTimeUTC2Exchange(this.FromTime);
                    DateTime realToTime = TransParams.Exchange.DateTimeUTC2Exchange(EndTime);

                    string toTime, fromTime;

                    DateTime finaltoTime = new DateTime(realToTime.Year, realToTime.Month, realToTime.Day, 13, 30, 0);
                    DateTime finalfromTime = new DateTime(realToTime.Year, realToTime.Month, realToTime.Day, 9, 00, 0);
                    // On TAISE stocks and indexes, a window ending exactly at 13:30 becomes 09:00
                    // to 13:31, so the last minute bar is inside the range.
                    if (TransParams.Exchange.ExchangeName == "TAISE" && realToTime == finaltoTime) {
                        if (TransParams.Symbol.CategoryAsChar == 'S' || TransParams.Symbol.CategoryAsChar == 'I')
                        {
                            toTime = finaltoTime.AddMinutes(1).ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                            fromTime = finalfromTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        }
                    else { toTime = realToTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); fromTime = realFromTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
                    }
                    else { toTime = realToTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); fromTime = realFromTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
                    requestString = TransParams.Symbol.CubeHMString + "\t902=" + (TransParams.Exchange.DateTimeUTC2Exchange(CurrentTop)).ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo) + " " + fromTime + "-" + toTime + "\t";
                    

                    return requestString;
                }
            }

            /// <summary>
            /// Adds each batch's count after trimming to To; paging stops once the total reaches
            /// TotalBarsBack.
            /// </summary>
            protected override bool IsAllDataRecieved(int recievedBars) {
                _cumulatedBars += recievedBars;
                return TotalBarsBack <= _cumulatedBars;
            }

            public static DayBarsBackRequest Create(HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger) {
                return new DayBarsBackRequest(subscriber, transactionParams, ocx, logger);
            }
        }

        /// <summary>
        /// Pages minute data one exchange day at a time. _currentFromTime keeps the start of the
        /// last page sent to detect no progress.
        /// </summary>
        private class MinuteIntervalRequest : Request {
            private DateTime _currentFromTime = DateTime.MinValue;
            private MinuteIntervalRequest(
                HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger)
                : base(subscriber, transactionParams, ocx, logger)
            {
            }

            public override string RequestString {
                get {
                    string requestString;
                    string realFromTime = TransParams.Exchange.DateTimeUTC2Exchange(FromTime).ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    string realToTime = TransParams.Exchange.DateTimeUTC2Exchange(EndTime).ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    DateTime RealDateTimeTo = TransParams.Exchange.DateTimeUTC2Exchange(EndTime);
                    DateTime finaltoTime = new DateTime(RealDateTimeTo.Year, RealDateTimeTo.Month, RealDateTimeTo.Day, 13, 30, 0);
                    DateTime finalfromTime = new DateTime(RealDateTimeTo.Year, RealDateTimeTo.Month, RealDateTimeTo.Day, 09, 00, 0);
                    string toTime, fromTime;
                    // Same TAISE 13:30 rule as the day request, widening the window to 09:00 to
                    // 13:31.
                    if (TransParams.Exchange.ExchangeName == "TAISE" && RealDateTimeTo == finaltoTime) {
                        if (TransParams.Symbol.CategoryAsChar == 'S' || TransParams.Symbol.CategoryAsChar == 'I') {
                            toTime = finaltoTime.AddMinutes(1).ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                            fromTime = finalfromTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        }
                        else { toTime = RealDateTimeTo.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); fromTime = realFromTime; }
                    }
                    else { toTime = RealDateTimeTo.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); fromTime = realFromTime; }
                    // Symbols that build minutes from ticks, or have no minute string, request
                    // tick data for the window; the extractor then builds minutes with
                    // Tick2Minute.
                    if (TransParams.Symbol.IsMinFromTick || TransParams.Symbol.CubeHMString == "Unsupported Symbol")
                    {
                        requestString = string.Concat(new[] {
                            TransParams.Symbol.CubeHTString, "\t902=", TransParams.Exchange.DateTimeUTC2Exchange(CurrentTop).ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo), " ", fromTime, "-", toTime, "\t"
                        });
                    }
                    else
                    {
                        requestString = TransParams.Symbol.CubeHMString + "\t902=" + (TransParams.Exchange.DateTimeUTC2Exchange(CurrentTop)).ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo) + " " + fromTime + "-" + toTime + "\t";
                    }
                    return requestString;
                }
            }

            /// <summary>
            /// If the new top would give the same page start as the last page, the top jumps to
            /// that start. A start at midnight moves back one second, so 00:00:00 becomes 23:59:59
            /// and the next page covers the previous day.
            /// </summary>
            protected override void SendRequestImpl(DateTime firstBarDateTime) {
                if (_currentFromTime != DateTime.MinValue && _currentFromTime == GetFromTime(firstBarDateTime)) {
                    firstBarDateTime = _currentFromTime;
                    if (TimeSpan.Zero == firstBarDateTime.TimeOfDay) {
                        firstBarDateTime = firstBarDateTime.AddSeconds(-1);
                    }
                }
                base.SendRequestImpl(firstBarDateTime);
                _currentFromTime = FromTime;
            }

            /// <summary>
            /// Stops on an empty batch once the last page started at or before From.
            /// </summary>
            protected override bool IsAllDataRecieved(int recievedBars) {
                return recievedBars == 0 && TransParams.From>=_currentFromTime;
            }

            public static MinuteIntervalRequest Create(
                HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger) {
                    return new MinuteIntervalRequest(subscriber, transactionParams, ocx, logger);
            }
        }

        /// <summary>
        /// Pages tick data by day; _currentDate starts at To and drops one day each time a page is
        /// sent.
        /// </summary>
        private class TickRequest : Request {
            private DateTime _currentDate;
            private DateTime _fromDate;

            private TickRequest(
                HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger)
                : base(subscriber, transactionParams, ocx, logger) {
                _fromDate = TransParams.From;
                _currentDate = TransParams.To;
            }

            public static TickRequest Create(HSubscriber<TBar> subscriber, HTransactionParams transactionParams, MPSCLib.AxMPSC ocx, Logger logger) {
                return new TickRequest(subscriber, transactionParams, ocx, logger);
            }

            public override string RequestString {
                get {
                    string requestString;
                    DateTime realFromTime = TransParams.Exchange.DateTimeUTC2Exchange(FromTime);
                    DateTime RealDateTimeTo = TransParams.Exchange.DateTimeUTC2Exchange(EndTime);
                    DateTime finaltoTime = new DateTime(RealDateTimeTo.Year, RealDateTimeTo.Month, RealDateTimeTo.Day, 13, 30, 0);
                    string toTime, fromTime;
                    // The 13:31 extension for TAISE stocks and indexes applies to the end only;
                    // the start keeps the page's own from time.
                    if (TransParams.Exchange.ExchangeName == "TAISE" && RealDateTimeTo == finaltoTime) {
                        if (TransParams.Symbol.CategoryAsChar == 'S' || TransParams.Symbol.CategoryAsChar == 'I')
                        {
                            toTime = finaltoTime.AddMinutes(1).ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        }
                        else { toTime = RealDateTimeTo.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
                    }
                    else { toTime = RealDateTimeTo.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
                    fromTime = realFromTime.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    requestString = TransParams.Symbol.CubeHTString + "\t902=" + (TransParams.Exchange.DateTimeUTC2Exchange(CurrentTop)).ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo) + " " + fromTime + "-" + toTime + "\t";
                    return requestString;
                }
            }

            protected override void SendRequestImpl(DateTime firstBarDateTime) {
                base.SendRequestImpl(firstBarDateTime);
                _currentDate = _currentDate.AddDays(-1);
            }

            /// <summary>
            /// Stops on an empty batch once the day counter has passed back to From or earlier.
            /// </summary>
            protected override bool IsAllDataRecieved(int recievedBars) {
                return recievedBars == 0 && TransParams.From>=_currentDate;
            }

            /// <summary>
            /// Skips merging only when the extractor returned no list at all; an empty list still
            /// counts toward the stop test.
            /// </summary>
            protected override bool ContinueToProcess(List<KeyValuePair<DateTime, TBar>> list) {
                return !ReferenceEquals(list, null);
            }

        }

    }
}
