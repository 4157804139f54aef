/*
 * Wraps a broker API that is reached two ways: HTTP GET requests for one-shot calls, and
 * persistent TCP socket connections for streamed data. The one-shot calls are the connection
 * check, history, symbol search, accounts, and order placement and cancellation. The streams are
 * quotes, time and sales, depth, balance, positions and the order book. Each TCP subscription
 * lives in m_subscribtions under a string key with a reference count, and every change to that
 * dictionary happens under m_subcribes_lock. A connection-loss callback stops the services,
 * retries in the background until connect_impl reports Online, then restarts them. Streamed text
 * is split into CRLF lines and pipe fields, parsed with a dot-decimal format, cached in static
 * snapshots and passed to the advised callbacks. Stop and stop-limit orders are held locally under
 * synthetic ids and sent through PlaceOrder once a quote crosses their stop price.
 */
#define TRACE

using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using IxteTo;
using IxteTo.Common;
using IxteTo.Broker;
using IxteTo.DataFeeds;

namespace SolneRex
{
    /// <summary>
    /// Provides connection and the whole API for BridaRo broker
    /// </summary>
    public class BridaRoWrapper
    {
        /// <summary>
        /// Timeouts in milliseconds, passed straight to WebRequest.Timeout by make_request; -1
        /// makes the request wait until the server answers or the connection fails.
        /// </summary>
        private const int timeout10 = 10000;        // 10 sec
        private const int timeout30 = 30000;        // 30 sec
        private const int timeoutInfinite = -1;     // Infinite

        /// <summary>
        /// Field positions in one quote line from OnRealTime: the item comes first, then the nine
        /// fields in the order of the schema sent by SubscribeRealTime, so ask is field 1 and
        /// trade_volume is field 9. OnRealTime accepts only lines with exactly ten fields.
        /// </summary>
        private const int m_symbol_idx = 0;
        private const int m_ask_idx = 1;
        private const int m_bid_idx = 2;
        private const int m_askVol_idx = 3;
        private const int m_bidVol_idx = 4;
        private const int m_dOpen_idx = 5;
        private const int m_dHigh_idx = 6;
        private const int m_dLow_idx = 7;
        private const int m_dLast_idx = 8;
        private const int m_dVolume_idx = 9;
        /// <summary>
        /// Field positions in a time-and-sales line handled by OnRealTimeEx, which accepts only
        /// lines with exactly four fields; index 1 here points into that stream, not into the quote
        /// line.
        /// </summary>
        private const int m_trade_idx = 1;        // the RT last data property index in real-time update string
        private const int m_trade_vol_idx = 2;    // the quantity of last tick
        private const int m_trade_time_idx = 3;   // the time of RT last data

        /// <summary>
        /// Number of depth levels. OnDOM reads four fields per level starting at field 1, so level
        /// 2's ask is field 2*4+1 = 9, the five levels fill fields 1 to 20, and the last price is
        /// field 21.
        /// </summary>
        private const int DOMdepth = 5;
        /// <summary>
        /// Base for synthetic ids of locally held stop orders. The first one is this value plus 1,
        /// and CancelOrder sends every id above this value to OrdersWithStopControl instead of the
        /// broker.
        /// </summary>
        private const int StopOrders_FromID = 1000000000;
        /// <summary>
        /// Hours between GMT and CET. They default to winter values and are replaced once in
        /// get_timezone_offset. cet_offset falls back to GMT_2_CET when m_cet could not be found.
        /// </summary>
        private int GMT_2_CET = 1;
        private int CET_2_GMT = -1;
        private TimeZoneInfo m_cet;
        /// <summary>
        /// Separate locks for the history caches, symbol search and the subscription dictionary;
        /// the last one also guards the connection-loss flag transitions.
        /// </summary>
        private object m_HData_locker = new object();
        private object m_search_locker = new object();
        private object m_subcribes_lock = new object();

        /// <summary>
        /// Both maps are filled from the order-book stream in OnOrderData and keyed by the numeric
        /// order id. CancelOrder reads them to send the id text exactly as the broker sent it,
        /// together with the stored execution time. An id never seen on the stream has no execution
        /// time, and CancelOrder's lookup then throws into its own catch.
        /// </summary>
        private Dictionary<int, string> ExecTimeByOrderID = new Dictionary<int, string>();
        private Dictionary<int, string> StrIDByOrderID = new Dictionary<int, string>();

        /// <summary>
        /// One subscription: a primary TCP connection, an optional second one used only by
        /// real-time quotes for time and sales, and a reference count. Because this is a struct,
        /// values read from the dictionary are copies, so any count change must be written back.
        /// </summary>
        private struct SubscribeValue
        {
            public TcpSocketConnection m_subscribe;
            public TcpSocketConnection m_subscribeEx;
            public int m_count;
            public SubscribeValue(TcpSocketConnection subscribe, int count)
            {
                m_subscribe = subscribe;
                m_count = count;
                m_subscribeEx = null;
            }

            public SubscribeValue(TcpSocketConnection subscribe, TcpSocketConnection subscribeEx, int count)
            {
                m_subscribe = subscribe;
                m_count = count;
                m_subscribeEx = subscribeEx;
            }
        }
        
        /// <summary>
        /// Keys come from subscribe_key, so quote, depth, balance, position and order-book
        /// subscriptions all share this one dictionary.
        /// </summary>
        private Dictionary<string, SubscribeValue> m_subscribtions = new Dictionary<string, SubscribeValue>();
        
        /// <summary>
        /// The history caches are static, so all wrapper instances share them. Ticks are keyed by
        /// get_hash, and bars by that hash plus the frequency string.
        /// </summary>
        private OnTickHistory m_on_history_ticks;
        private static Dictionary<string, List<TickData>>  m_last_tickRequest_data = new Dictionary<string, List<TickData>>();
        private OnBarHistory m_on_history_bars;
        private static Dictionary<string, List<BarData>> m_last_BarRequest_data = new Dictionary<string, List<BarData>>();
        private OnSymbolSearch m_on_symbol;
        private string m_tcp_host = "localhost";
        private int m_tcp_port = 5333;
        private string m_http_host = "localhost";
        private int m_http_port = 8333;
        /// <summary>
        /// Set by connection_loss and cleared by restore_connection or Disconnect. While it is set,
        /// the subscribe methods still register entries but send nothing, and clearing it also ends
        /// the retry loop in restore_connection.
        /// </summary>
        private volatile bool m_connectLossDetected = false;
        private OnRealTimeImpl m_on_realtime;
        private OnStatusLineImpl m_on_status_line;
        private OnDomImpl m_on_dom;
        private OnBalanceUpdate m_balance_updates;        
        /// <summary>
        /// Single value shared by all accounts. OnBalance reports it in place of a zero sum, so a
        /// zero update repeats the last non-zero total.
        /// </summary>
        private double last_non_null_balance;
        private OnPosition m_position_updates;
        private OnOrderState m_fire_order_state;
        private PositionControl m_positions = new PositionControl();
        private OrdersWithStopControl m_orders_with_stop;
        private bool m_log_server = false;
        private bool m_log_prices = false;
        private bool m_log_answers = false;
        private OnMessage m_fromBridaRo_message;
        /// <summary>
        /// Decremented by each direct PlaceOrder call and used as that call's id until the broker
        /// returns a real one. Failed orders therefore get distinct negative ids: -1, then -2, and
        /// so on.
        /// </summary>
        private static int invalid_id = 0;
        /// <summary>
        /// Parses and formats every price with "." as the decimal separator, so "1.25" reads the
        /// same whatever the machine culture is.
        /// </summary>
        private static NumberFormatInfo m_format = new NumberFormatInfo(); // decimal separator holder
        /// <summary>
        /// Maps a dot-joined symbol hash to its ticker. AddTicker, OnPositionsData and OnOrderData
        /// fill it, and each of them keeps the first ticker stored for a hash.
        /// </summary>
        private Dictionary<string, string> TickersByHash = new Dictionary<string, string>();
        /// <summary>
        /// Static per-symbol and per-depth-id snapshots, created on first sight of a key and never
        /// removed, holding the latest parsed values between stream updates.
        /// </summary>
        private static Dictionary<string, StatusLineSnapshot> m_sl_snapshots = new Dictionary<string, StatusLineSnapshot>();
        private static Dictionary<string, RealTimeSnapshot> m_rt_snapshots = new Dictionary<string, RealTimeSnapshot>();      
        private static Dictionary<int, DOMSnapshot> m_DOM_snapshots = new Dictionary<int, DOMSnapshot>();
        
        /// <summary>
        /// Latest depth for one DOM subscription. The five levels are pre-created with -1 in every
        /// value, so Update can always index levels 0 to 4 directly. Last stays -1 until a last
        /// price parses.
        /// </summary>
        private class DOMSnapshot
        {
            public List<DOMlvl> m_DOMlvls = new List<DOMlvl>(DOMdepth);
            public double Last = -1;

            public DOMSnapshot()
            {
                m_DOMlvls.Add(new DOMlvl(0, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(1, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(2, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(3, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(4, -1, -1, -1, -1));
            }

            public void Update(int lvl, double ask, double bid, int volAsk, int volBid)
            {
                m_DOMlvls[lvl].Update(ask, bid, volAsk, volBid);
            }
        }

        /// <summary>
        /// Action strings from the order-book stream. OnOrderData derives the side from the buy
        /// list only: a match gives 1, and anything else gives 2.
        /// </summary>
        private static ArrayList m_OrderBuyActions = new ArrayList { "BUY", "BUY_INTRADAY" };
        private static ArrayList m_OrderSellActions = new ArrayList { "SELL", "SELL_INTRADAY" };

        /// <summary>
        /// Activates the logging client and reads the log settings. A failure is asserted and the
        /// constructor carries on. The stop-order control gets delegates back to
        /// UnsubscribeRealTime and PlaceOrder, so a triggered stop order goes through the normal
        /// market or limit path. The timezone offset is computed here once.
        /// </summary>
        public BridaRoWrapper()
        {
            try
            {
                // for BugSlayer logging
                BugSlayerClientNET.BSClient.Activate();
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }

            need_log();

            m_orders_with_stop = new OrdersWithStopControl(new Unsubscriber(UnsubscribeRealTime), new OrderPlacer(PlaceOrder));
            get_timezone_offset();
        }

        /// <summary>
        /// Each setting turns on only when its value is "yes", in any letter case. An exception
        /// stops the reading, and a flag already set before it stays set.
        /// </summary>
        private void need_log()
        {
            try
            {
                string[] props = null;
                Utils.ReadSettings(new string[] { Utils.PropName_LogBrokerPrices }, ref props);
                m_log_prices = "yes" == props[0].ToLower();

                props = null;
                Utils.ReadSettings(new string[] { Utils.PropName_LogAnswers }, ref props);
                m_log_answers = "yes" == props[0].ToLower();
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message); 
            }
        }

        /// <summary>
        /// Connects to posted host:port and checks http_host:http_port.
        /// </summary>
        /// <param name="IP">host ip</param>
        /// <param name="port">tcp port number</param>
        /// <param name="httpIP">http host ip</param>
        /// <param name="httpPort">http port number</param>
        public EConnectionStates Connect(string IP, int port, string httpIP, int httpPort)
        {
            // Stores the hosts and ports first, because connect_impl and every later request read
            // them from the fields.
            apply(IP, port, httpIP, httpPort);
            return connect_impl();
        }

        /// <summary>
        /// Opens a temporary TCP connection only to test reachability and disposes it straight
        /// away, then checks HTTP. Both up gives Online, TCP only gives HostOnline, HTTP only gives
        /// NewsOnline, and neither gives ConnectionFailure. An exception also leaves
        /// ConnectionFailure. restore_connection calls this repeatedly.
        /// </summary>
        private EConnectionStates connect_impl()
        {
            Trace.TraceInformation("Connect to {0}:{1}. Http requests to {2}:{3}", m_tcp_host, m_tcp_port, m_http_host, m_http_port);
            TcpSocketConnection tcp = new TcpSocketConnection(m_tcp_host, m_tcp_port, null, new OnConnectionLoss(connection_loss));
            EConnectionStates state = EConnectionStates.ConnectionFailure;
            try
            {
                bool tcp_check = tcp.CheckConnect();
                tcp.Dispose();
                bool http_check = CheckConnect();
                state = tcp_check ?
                    http_check ? 
                    EConnectionStates.Online : EConnectionStates.HostOnline : 
                    http_check ? EConnectionStates.NewsOnline : EConnectionStates.ConnectionFailure;
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
            Trace.TraceInformation("Connection result = {0}", state);
            return state;
        }
        /// <summary>
        /// Closes connections
        /// </summary>
        public void Disconnect()
        {
            Trace.TraceInformation("Disconnect");
            // Runs under the subscription lock so no subscribe or restore step can change the
            // dictionary while it is walked and cleared.
            lock (m_subcribes_lock)
            {
                foreach (KeyValuePair<string, SubscribeValue> pair in m_subscribtions)
                {
                    // The connection's loss callback is deactivated before the unsubscribe and
                    // Dispose, so that closing the socket here does not go through
                    // connection_loss.
                    pair.Value.m_subscribe.connect_loss_inactivate();
                    pair.Value.m_subscribe.Send("function=unsubscribe");
                    pair.Value.m_subscribe.Dispose();
                    // Only real-time quote entries carry the second time-and-sales connection;
                    // every other entry has null here.
                    if (pair.Value.m_subscribeEx != null)
                    {
                        pair.Value.m_subscribeEx.connect_loss_inactivate();
                        pair.Value.m_subscribeEx.Send("function=unsubscribe_time_sales");
                        pair.Value.m_subscribeEx.Dispose();
                    }
                }

                m_subscribtions.Clear();
                // Clearing the flag also stops a running restore_connection loop after its current
                // attempt, since the loop only continues while the flag is set.
                m_connectLossDetected = false;
            }
        }

        /// <summary>
        /// Applies settings to the wrapper
        /// </summary>
        /// <param name="IP">host ip</param>
        /// <param name="port">tcp port number</param>
        /// <param name="httpIP">http host ip</param>
        /// <param name="httpPort">http port number</param>
        private void apply(string IP, int port, string httpIP, int httpPort)
        {
            m_tcp_host = IP;
            m_tcp_port = port; 
            m_http_host = httpIP;
            m_http_port = httpPort;
            // m_format is static, so this separator setting applies to every instance.
            m_format.NumberDecimalSeparator = "."; 
        }

        /// <summary>
        /// Advises informational callback
        /// </summary>
        /// <param name="callback">Called on each information message, sent from broker.</param>
        public void AdviseInfoChannel(OnMessage callback)
        {
            // PlaceOrder, CancelOrder and connection_loss call this callback without a null check,
            // so it must be advised before they run. The stop-order control gets the same callback
            // for its own notices.
            m_fromBridaRo_message = callback;
            m_orders_with_stop.AdviseInfoChannel(callback);
        }

        //*****************************************************************************
        // Hystorical data
        //*****************************************************************************
        /// <summary>
        /// Makes request to BridaRo HTTP API
        /// </summary>
        /// <param name="_servise">API type</param>
        /// <param name="timeout">time to wait response, -1 wait until response or error</param>
        /// <returns>Answer splitted to lines</returns>
        private string[] make_request(string _servise, int timeout)
        {
            // Overload with no query parameters, used by the status check and the account request.
            return make_request(_servise, timeout, null);
        }
        /// <summary>
        /// Makes request to BridaRo HTTP API
        /// </summary>
        /// <param name="_servise">API type</param>
        /// <param name="timeout">time to wait response, -1 wait until response or error</param>
        /// <param name="_params">aditional parameters for request</param>
        /// <returns>Answer splitted to lines</returns>
        private string[] make_request(string _servise, int timeout, params KeyValuePair<string, string>[] _params)
        {
            StringBuilder request = new StringBuilder("http://" + m_http_host + ":" + m_http_port + "/T3OPEN/" + _servise);
            if (null != _params && 0 < _params.Length)
            {
                request.Append("?");
                string ampersand = "";
                foreach (KeyValuePair<string, string> p in _params)
                {
                    request.Append(ampersand);
                    request.Append(p.Key);
                    request.Append("=");
                    request.Append(Uri.EscapeDataString(p.Value ?? ""));
                    ampersand = "&";
                }
            }
            
            try
            {
                Trace.TraceInformation("toAPI (http): {0}", request);
                WebRequest webrequest = WebRequest.Create(request.ToString());
                webrequest.Timeout = timeout; // HTTP request timeout
                webrequest.Method = "GET";    // Method GET
                WebResponse webResponse = webrequest.GetResponse();
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string answer = streamReader.ReadToEnd();
                    if (m_log_answers)
                    {
                        Trace.TraceInformation("fromAPI (http): {0}", answer);
                    }
                    
                    // Splitting on both CR and LF and dropping empty entries gives the same lines
                    // whether the server ends them with CRLF or with LF alone.
                    return answer.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (WebException)
            {
                return new string[0];
            }
            catch (Exception)
            {
                // if server does not response then web-wrapper will return empty answer, so it is ok to catch all 
                return new string[0];
            }
        }

        /// <summary>
        /// Use http-request to check http-server state.
        /// </summary>
        /// <returns>true if server send "OK" in answer.</returns>
        private bool CheckConnect()
        {
            try
            {
                // Healthy only when the first answer line contains "outcome=OK"; an empty or
                // failed answer counts as down.
                string[] lines = make_request("http_server_status", timeout10);
                if (0 == lines.Length)
                {
                    return false;
                }
                return lines[0].Contains("outcome=OK");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Detects the GMT/CET offset, taking daylight saving time into account.
        /// </summary>
        private void get_timezone_offset()
        {
            // Tries the Windows zone id first and then the IANA id, so the lookup works on either
            // kind of system. The offset is fixed from whether daylight saving applies at this
            // moment: 2 in summer, 1 otherwise.
            try
            {
                TimeZoneInfo cet;
                try { cet = TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time"); }
                catch (TimeZoneNotFoundException) { cet = TimeZoneInfo.FindSystemTimeZoneById("Europe/Budapest"); }
                m_cet = cet;
                GMT_2_CET = cet.IsDaylightSavingTime(DateTime.Now) ? 2 : 1;
                CET_2_GMT = -GMT_2_CET;
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
        }

        // GMT/CET offset in hours at the given CET time
        private int cet_offset(DateTime cet_time)
        {
            // Gives the real offset for the given date rather than for today: 2 for a summer time
            // and 1 for a winter one. It uses the fixed field only when the zone lookup failed.
            return null == m_cet ? GMT_2_CET : (int)m_cet.GetUtcOffset(cet_time).TotalHours;
        }

        /// <summary>
        /// Returns the frequency text for the history request and how many days back its start date
        /// goes. For minutes, size 5 gives "5M" and -30 days, while sizes 2 and 4, and any unlisted
        /// size, keep 0 so the request starts today. Hours always give "60M" with -90 days, and
        /// days give "1D" with -7300 days.
        /// </summary>
        private string get_resolution(Resolution resolution, int size, out int days_back)
        {
            days_back = 0;
            switch (resolution)
            {
                case Resolution.eR_MINUTE:
                    {
                        switch (size)
                        {
                            case 1:
                                days_back = -3;
                                break;
                            case 2:
                                break;
                            case 3:
                                days_back = -5;
                                break;
                            case 4:
                                break;
                            case 5:
                                days_back = -30;
                                break;
                            case 15:
                                days_back = -30;
                                break;
                            case 30:
                                days_back = -90;
                                break;
                        }
                        return size.ToString() + "M";
                    }
                case Resolution.eR_HOUR:
                    {
                        days_back = -90;
                        return "60M";
                    }
                case Resolution.eR_DAY:
                    {
                        days_back = -7300;
                        return "1D";
                    }
                default:
                    {
                        // Any other resolution is sent as its enum name followed by the size.
                        return resolution.ToString() + size.ToString();
                    }
            }
        }

        private string get_hash(string symbol, string exchange, string id)
        {
            // Plain concatenation with no separator; the history caches use it as their key.
            return symbol + exchange + id;
        }
        /// <summary>
        /// Set hadler that will process ticks requested from broker
        /// </summary>
        /// <param name="callback">Called on each tick</param>
        public void AdviseOnHistoryTick(OnTickHistory callback)
        {
            m_on_history_ticks = callback;
        }

        /// <summary>
        /// Set hadler that will process bars requested from broker
        /// </summary>
        /// <param name="callback">Called on each bar</param>
        public void AdviseOnHistoryBar(OnBarHistory callback)
        {
            m_on_history_bars = callback;
        }

        /// <summary>
        /// Requests bars or ticks history from broker
        /// </summary>
        public void RequestHistory(string symbol, string exchange, string id,
            int reqId, Resolution res, int size,
            DateTime from, DateTime to, string sessTZinfo)
        {
            // The whole request runs under m_HData_locker, so two requests cannot refill or read
            // the same cache at the same time.
            Trace.TraceInformation("BridaRo Request History for {0}-{1}-{2}. Request number = {3}.", symbol, exchange, id, reqId);
            string hash = get_hash(symbol, exchange, id);
            lock (m_HData_locker)
            {
                if (Resolution.eR_TICK == res)
                {
                    if (!m_last_tickRequest_data.ContainsKey(hash))
                    {
                        m_last_tickRequest_data.Add(hash, new List<TickData>());
                    }
                    // The tick cache is refetched when it is empty or when its newest tick is
                    // older than the requested end. Otherwise the cached ticks are reused.
                    if (0 >= m_last_tickRequest_data[hash].Count ||
                        m_last_tickRequest_data[hash][m_last_tickRequest_data[hash].Count - 1].Time < to)
                    {
                        try
                        {
                            // Tick history is always asked from today's date, whatever from and to
                            // are.
                            string[] ticks = make_request("get_history", timeoutInfinite,
                                new KeyValuePair<string, string>("item", id),
                                new KeyValuePair<string, string>("frequency", "TBT"),
                                new KeyValuePair<string, string>("dataDa", DateTime.Now.AddDays(0).ToString("yyyyMMdd"))
                            );
                            // parse_ticks clears the cache before filling it, so a refetch
                            // replaces the cached ticks. An empty answer leaves the cache empty.
                            parse_ticks(hash, ticks);
                        }
                        catch (Exception) { }
                    }
                    // Filters the cache inclusively on both ends. The callback gets the list even
                    // when it is empty, so every reqId gets an answer.
                    List<TickData> result = m_last_tickRequest_data[hash].FindAll(
                        delegate(TickData elem)
                        {
                            return from <= elem.Time && elem.Time <= to;
                        }
                    );
                    if (null != m_on_history_ticks)
                    {
                        m_on_history_ticks(reqId, result);
                    }
                }
                else
                {
                    int days_back = 0;
                    string frequency = get_resolution(res, size, out days_back);
                    // Bars of different frequencies for the same symbol are cached separately,
                    // because the key includes the frequency text.
                    string mixed_hash = hash + frequency;
                    bool need_request = true;
                    if (m_last_BarRequest_data.ContainsKey(mixed_hash))
                    {
                        List<BarData> buff = m_last_BarRequest_data[mixed_hash];
                        // The refetch is skipped only when the newest cached bar reaches the
                        // requested end time.
                        if (0 < buff.Count && buff[buff.Count - 1].Time >= to)
                        {
                            need_request = false;
                        }
                    }
                    else
                    {
                        m_last_BarRequest_data.Add(mixed_hash, new List<BarData>());
                    }
                    if (need_request)
                    {
                        try
                        {
                            // The start date is today shifted by days_back; for example, 15-minute
                            // bars start 30 days before today.
                            string[] bars = make_request("get_history", timeoutInfinite,
                                new KeyValuePair<string, string>("item", id),
                                new KeyValuePair<string, string>("frequency", frequency),
                                new KeyValuePair<string, string>("dataDa", DateTime.Now.AddDays(days_back).ToString("yyyyMMdd"))
                                );
                            parse_bars(mixed_hash, bars);
                        }
                        catch (Exception) { }
                    }
                    Trace.TraceInformation("Request answer Count = {0} ({1}).", 
                        m_last_BarRequest_data[mixed_hash].Count, reqId);
                    List<BarData> result = m_last_BarRequest_data[mixed_hash].FindAll(
                        delegate(BarData elem)
                        {
                            return from <= elem.Time && elem.Time <= to;
                        }
                    );

                    if (null != m_on_history_bars)
                    {
                        m_on_history_bars(reqId, result);
                    }
                }                
            }
            Trace.TraceInformation("End request {0}.", reqId);
        }

        // parse yyyyMMdd||hhmmss|... string into time & data of struct tick
        private  void parse_ticks(string hash, string[] data) 
        {
            // Fills the tick cache from "element=" lines. The split stops at the first '=', so '='
            // may appear inside the values. Fields are time, price and volume. The time parse
            // result is not checked, so a tick with an unreadable time is stored with DateTime's
            // default value. Other parse errors drop only that line.
            m_last_tickRequest_data[hash].Clear();
            foreach (string reply in data)
            {
                try
                {
                    string[] element = reply.Split(new char[] { '=' }, 2);
                    if ("element" == element[0])
                    {
                        string[] values = element[1].Split(new char[] { '|' });
                        DateTime date;
                        get_time_yyyyMMddHHmmss(values[0], out date); 
                        double price = double.Parse(values[1], m_format);
                        int vol = int.Parse(values[2]);
                        m_last_tickRequest_data[hash].Add(new TickData(date, price, vol));
                    }
                }
                catch (Exception) { } // wrond string  
            }
        }
        // parse yyyyMMdd||hhmmss|Open|High|Low|Close|Volume string into time & data of struct tick
        private void parse_bars(string hash, string[] data) 
        {
            // Fills the bar cache from "element=" lines with time, open, high, low, close and
            // volume. A bar whose time does not parse is skipped, and any other parse error drops
            // only that line.
            m_last_BarRequest_data[hash].Clear();
            foreach (string reply in data) 
            {
                try 
                {
                    string[] element = reply.Split(new char[] { '=' }, 2);
                    if ("element" == element[0]) 
                    {
                        string[] values = element[1].Split(new char[] { '|' });
                        DateTime date;
                        if (!get_time_yyyyMMddHHmmss(values[0], out date)) 
                        {
                            continue;
                        }
                        double open = double.Parse(values[1], m_format);
                        double high = double.Parse(values[2], m_format);
                        double low = double.Parse(values[3], m_format);
                        double close = double.Parse(values[4], m_format);
                        int vol = int.Parse(values[5]);
                        m_last_BarRequest_data[hash].Add(new BarData(date, open, high, low, close, vol));   
                    }
                }
                catch (Exception) { } // wrond string
            }
        }

        /// <summary>
        /// Reads yyyyMMdd and, when the text is longer, HHmmss at offsets 8, 10 and 12, then
        /// converts the CET time to GMT using that moment's offset. For example, 14:30:00 on a
        /// summer date becomes 12:30. Date-only text gets the offset as its hour, so a winter date
        /// gives 01:00 minus 1, which is midnight GMT. Failure returns false and a default time.
        /// </summary>
        private bool get_time_yyyyMMddHHmmss(string from_str, out DateTime time)
        {
            int year = 0;
            int month = 0;
            int day = 0;
            int hours = 0;
            int minuts = 0;
            int secs = 0;
            try
            {
                year = int.Parse(from_str.Substring(0, 4));
                month = int.Parse(from_str.Substring(4, 2));
                day = int.Parse(from_str.Substring(6, 2));
                if (from_str.Length > 8)
                {
                    hours = int.Parse(from_str.Substring(8, 2));
                    minuts = int.Parse(from_str.Substring(10, 2));
                    secs = int.Parse(from_str.Substring(12, 2));
                }
                else
                {
                    hours = cet_offset(new DateTime(year, month, day));
                }
            }
            catch (Exception)
            {
                time = new DateTime();
                return false;
            }
            time = new DateTime(year, month, day, hours, minuts, secs);
            time = time.AddHours(-cet_offset(time));
            return true;
        }

        /// <summary>
        /// Set hadler that will process symbol search results
        /// </summary>
        /// <param name="callback">Called on each search answer</param>
        public void AdviseOnSearch(OnSymbolSearch callback)
        {
            m_on_symbol = callback;
        }

        /// <summary>
        /// Searches by name pattern (tipoRicerca N) and answers through m_on_symbol, which is
        /// called without a null check. Any exception, including one from the callback, is asserted
        /// and not rethrown. The lock keeps searches one at a time.
        /// </summary>
        public void SearchSymbols(string pattern)
        {
            try
            {
                string[] symbols;
                List<SymbolData> symbols_result;
                lock (m_search_locker)
                {
                    symbols = make_request("search", timeoutInfinite,
                        new KeyValuePair<string, string>("tipoRicerca", "N"),
                        new KeyValuePair<string, string>("pattern", pattern)
                    );
                    parse_symbols(symbols, out symbols_result);
                    m_on_symbol(pattern, symbols_result.ToArray());
                }
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
        }

        /// <summary>
        /// Builds symbols from "element=" lines. Field 0 is the market and field 4 is the name, and
        /// the hash is fields 0, 1 and 2 joined by dots, followed by ";" and field 3. Lines with
        /// fewer than five fields throw and are skipped.
        /// </summary>
        private void parse_symbols(string[] data, out List<SymbolData> result)
        {
            result = new List<SymbolData>();
            foreach (string reply in data)
            {
                try
                {
                    string[] element = reply.Split(new char[] { '=' }, 2);
                    if ("element" == element[0])
                    {
                        string[] values = element[1].Split(new char[] { '|' });
                        string name = values[4];
                        string market = values[0];
                        string symbolHash = market + "." + values[1] + "." + values[2] + ";" + values[3];
                        string type = extract_type(ref name, values[3]);
                        result.Add(new SymbolData(name, symbolHash, market, type));
                    }
                }
                catch (Exception)
                {
                    // wrond string
                }
            }
        }

        /// <summary>
        /// Classifies a symbol as a future when its description contains "FUTURE", or when its name
        /// is longer than two characters and ends in a digit followed by 'F'. Only in that second
        /// case is the trailing 'F' removed, so "XYZ4F" becomes "XYZ4" and is typed "Futures".
        /// "ABF" stays a stock.
        /// </summary>
        private string extract_type(ref string name, string description)
        {
            bool is_future = description.IndexOf("FUTURE") >= 0;
            bool is_fut = is_future || name.Length > 2 && '0' <= name[name.Length - 2] && name[name.Length - 2] <= '9' && name[name.Length - 1] == 'F';
            if (is_fut && !is_future)
            {
                name = name.Substring(0, name.Length - 1);
            }
            if (!is_fut)
            {
                return "Stocks";
            }
            return "Futures";
        }

        /// <summary>
        /// Only the first ticker for a hash is kept. check_ticker appends 'F' to a ticker ending in
        /// a digit, reversing the trim in extract_type: "XYZ4" is stored as "XYZ4F".
        /// </summary>
        public void AddTicker(string hash, string ticker)
        {
            if (!TickersByHash.ContainsKey(hash))
            {
                string ticker_fix = ticker;
                check_ticker(ref ticker_fix);
                TickersByHash.Add(hash, ticker_fix);
            }
        }

        /// <summary>
        /// Looks a symbol up again by its stored ticker. The hash needs at least three
        /// dot-separated parts, and its first two parts are sent as borsa and mercato with search
        /// type S. Returns the first match, or a default SymbolData when the hash is unknown,
        /// nothing matches or the request fails.
        /// </summary>
        public SymbolData SymbolByHash(string symbolHash)
        {
            try
            {
                string[] hash_split = symbolHash.Split(new char[] { '.' });
                if (hash_split.Length > 2
                    && TickersByHash.ContainsKey(symbolHash))
                {
                    string[] symbolsByHash = make_request("search", timeout30,
                        new KeyValuePair<string, string>("tipoRicerca", "S"),
                        new KeyValuePair<string, string>("pattern", TickersByHash[symbolHash]),
                        new KeyValuePair<string, string>("borsa", hash_split[0]),
                        new KeyValuePair<string, string>("mercato", hash_split[1])
                    );
                    List<SymbolData> symbols_result;
                    parse_symbols(symbolsByHash, out symbols_result);
                    if (symbols_result.Count > 0)
                    {
                        return symbols_result[0];
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
            return new SymbolData();
        }
        /// <summary>
        /// Call request for account names
        /// </summary>
        /// <returns>asked account names</returns>
        public string[] GetAccountNames()
        {
            // Needs a first line starting "outcome=OK". The prefix is stripped and the rest split
            // on ';' with empties dropped, so "outcome=OK|conti=A1;B2;" gives A1 and B2. Any other
            // answer gives an empty array.
            try
            {
                string[] accounts_answer = make_request("get_conti", timeout30);
                if (0 == accounts_answer.Length || !accounts_answer[0].StartsWith("outcome=OK"))
                {
                    return new string[0];
                }
                string[] account_names = accounts_answer[0].Replace("outcome=OK|conti=", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                return account_names;
            }
            catch (Exception exc)
            { 
                Trace.Assert(false, exc.Message);
            }
            return new string[0];
        }

        /// <summary>
        /// Trys to place an order (limit, stop-limit, market or stop-market).
        /// Use limitPrice = 0 for stop or market orders.
        /// Use stopPrice = 0 for limit or market orders.
        /// Set limitPrice = 0 and stopPrice = 0 for market order.
        /// Use limitPrice = 0 and stopPrice > 0 for stop-market order.
        /// Use limitPrice > 0 and stopPrice > 0 for stop-limit order.
        /// Use limitPrice > 0 and stopPrice = 0 for limit order.
        /// </summary>
        /// <param name="symbolHash">ticker and exchange information</param>
        /// <param name="account">Trader account</param>
        /// <param name="isBuy">true - buy; false - sell</param>
        /// <param name="quantity">trade quantity</param>
        /// <param name="limitPrice">order limit price</param>
        /// <param name="stopPrice">order stop price</param>
        /// <returns>id of request</returns>
        public int PlaceOrder(string symbolHash, string account,
                bool isBuy,
                int quantity, double limitPrice, double stopPrice)
        {
            // Any positive stop price keeps the order locally and returns a synthetic id.
            // Triggered stop orders come back here with stop 0, so they always take the direct
            // path below.
            if (stopPrice > 0)
            {
                return add_order_with_stop(symbolHash, account, isBuy, quantity, limitPrice, stopPrice);
            }
            // ELSE
            int id = --invalid_id;
            string errors = "";
            try
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("item", symbolHash));
                parameters.Add(new KeyValuePair<string, string>("action", isBuy ? "BUY" : "SELL"));
                parameters.Add(new KeyValuePair<string, string>("qr", quantity.ToString()));
                parameters.Add(new KeyValuePair<string, string>("tipoQ", ""));
                // The price is sent only for a limit order, and the price type is LIM when a limit
                // is given and MEG otherwise.
                if (limitPrice > 0)
                {
                    parameters.Add(new KeyValuePair<string, string>("prezzo", limitPrice.ToString(m_format)));
                }
                parameters.Add(new KeyValuePair<string, string>("tipoPrezzo", limitPrice > 0 ? "LIM" : "MEG"));

                string[] order_answer = make_request("generic_order", timeout30, parameters.ToArray());
                
                // A success line is split into at most three pipe parts, and the id is the value
                // after '=' in the second part: "outcome=OK|x=123|..." gives 123. An empty answer
                // makes this index throw into the outer catch, and the negative id stays.
                if (order_answer[0].StartsWith("outcome=OK"))
                {
                    string[] success = order_answer[0].Split(new char[] { '|' }, 3);
                    try
                    {
                        id = int.Parse(success[1].Split(new char[]{'='}, 2)[1]);
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (order_answer[0].StartsWith("outcome=KO"))
                {
                    // For a rejection, everything after the first pipe is kept as the broker's
                    // error text for the GUI message.
                    errors = order_answer[0].Split(new char[] { '|' }, 2)[1];
                }
            }
            catch (Exception) 
            {
            }
            // Any id still negative is reported as a failure with the broker's text when there is
            // one; otherwise the accepted id is reported.
            if (id < 0)
            {
                m_fromBridaRo_message(EMessageCodes.BrokerFailure, 
                    EMessageAddressee.GUIOnly, 
                    "BridaRo. Place order error. " + (errors.Length > 0 ? string.Format("From BridaRo: {0}", errors) : ""));
            }
            else
            {
                m_fromBridaRo_message(EMessageCodes.Info, 
                    EMessageAddressee.GUIOnly, 
                    string.Format("BridaRo. Order have been accepted. Returned id = {0}", id));
            }
            return id;
        }

        /// <summary>
        /// Tries to cancel order with given id. Result of cancelation will be reposted by "OnOrderState" callback.
        /// </summary>
        /// <param name="ordID">System order ID</param>
        public bool CancelOrder(int ordID)
        {
            // Returns true only when the broker answers outcome=OK, or for any id in the synthetic
            // range. RemoveOrder ignores unknown ids, so the synthetic case returns true even when
            // nothing was removed. Every outcome is also reported on the info channel.
            try
            {
                if (ordID > StopOrders_FromID)
                {
                    m_orders_with_stop.RemoveOrder(ordID);
                    return true;
                }
                // Uses the id text as it arrived on the order-book stream when it is known, and
                // the plain integer text otherwise.
                string cancel_id = StrIDByOrderID.ContainsKey(ordID) ? StrIDByOrderID[ordID] : ordID.ToString();
                string[] cancel_answer = make_request("cancel_order", timeout30,
                    new KeyValuePair<string, string>("numOrdine", cancel_id),
                    new KeyValuePair<string, string>("di", ExecTimeByOrderID[ordID])
                );
                if (cancel_answer[0].StartsWith("outcome=OK"))
                {
                    m_fromBridaRo_message(EMessageCodes.Info, EMessageAddressee.GUIOnly,
                        string.Format("BridaRo. Order {0} have been cancelled.", ordID));
                    return true;
                }
                else if (cancel_answer[0].StartsWith("outcome=KO"))
                {
                    m_fromBridaRo_message(EMessageCodes.BrokerFailure, EMessageAddressee.GUIOnly,
                        string.Format("BridaRo. Cancel {0} order error. ", ordID) 
                        + string.Format("From BridaRo: {0}", cancel_answer[0].Split(new char[] {'|'}, 2)[1]));
                }
                else
                {
                    m_fromBridaRo_message(EMessageCodes.BrokerFailure, EMessageAddressee.GUIOnly,
                        string.Format("BridaRo. Cancel {0} order error. There was no answer received for cancel_order http-request.", ordID));
                }
            }
            catch (Exception exc)
            {
                m_fromBridaRo_message(EMessageCodes.BrokerFailure, EMessageAddressee.GUIOnly,
                        string.Format("BridaRo. Cancel {0} order error. Exception occured: {1}", ordID, exc.Message));
            }
            return false;
        }

        /// <summary>
        /// Signatures match PlaceOrder and UnsubscribeRealTime, so OrdersWithStopControl can place
        /// triggered orders and drop quote subscriptions through them.
        /// </summary>
        private delegate int OrderPlacer(string symbolHash,
                                  string account,
                                  bool isBuy,
                                  int quantity, double limitPrice, double stopPrice);

        private delegate void Unsubscriber(string ticker, string exch, string hash);

        /// <summary>
        /// Every TCP connection reports loss here. Under the lock, only the first report acts until
        /// the flag is cleared again: it stops the services, starts restore_connection on a pool
        /// thread, and broadcasts NewsStop with "CL".
        /// </summary>
        private void connection_loss()
        {
            Trace.TraceInformation("Connection lost!");
            lock (m_subcribes_lock)
            {
                if (!m_connectLossDetected)
                {
                    m_connectLossDetected = true;
                    stop_services();
                    try_connection_restore startDelegate = new try_connection_restore(restore_connection);
                    startDelegate.BeginInvoke(null, null);
                    m_fromBridaRo_message(EMessageCodes.NewsStop, EMessageAddressee.AllAppSessions, "CL");
                }
            }
        }
        private delegate void try_connection_restore();

        /// <summary>
        /// Waits five seconds before each attempt and stops once connect_impl returns Online or
        /// Disconnect clears the flag. It then clears the flag under the lock, broadcasts NewsOK
        /// with "CR" and restarts every registered connection.
        /// </summary>
        private void restore_connection() 
        {
            do
            {
                System.Threading.Thread.Sleep(5000);
                Trace.TraceInformation("Try restore connection!");
            }
            while (EConnectionStates.Online != connect_impl() && m_connectLossDetected);
            lock (m_subcribes_lock)
            {
                m_connectLossDetected = false;
                m_fromBridaRo_message(EMessageCodes.NewsOK, EMessageAddressee.AllAppSessions, "CR");
                restart_services();
            }
        }

        /// <summary>
        /// Stops only the primary connection of each subscription; restart_services below restarts
        /// both connections. An exception is asserted and ends the loop.
        /// </summary>
        private void stop_services()
        {
            try
            {
                foreach (KeyValuePair<string, SubscribeValue> subscr in m_subscribtions)
                {
                    subscr.Value.m_subscribe.StopService();
                }
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }

        }

        private void restart_services()
        {
            try
            {
                foreach (KeyValuePair<string, SubscribeValue> subscr in m_subscribtions)
                {
                    subscr.Value.m_subscribe.RestartService();
                    if (subscr.Value.m_subscribeEx != null)
                        subscr.Value.m_subscribeEx.RestartService();
                }
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
        }

        /// <summary>
        /// Advises callbacks on real-time updates
        /// </summary>
        /// <param name="on_rt">real-time price callback</param>
        /// <param name="on_sl">status line callback</param>
        public void AdviseRT(OnRealTimeImpl on_rt, OnStatusLineImpl on_sl)
        {
            // Each callback is set only while its field is still null, so after the first non-null
            // value later calls cannot replace it.
            if (null == m_on_realtime)
            {
                m_on_realtime = on_rt;
            }
            if (null == m_on_status_line)
            {
                m_on_status_line = on_sl;
            }
        }

        /// <summary>
        /// One message may hold several CRLF-separated quote lines, and each line must have exactly
        /// ten fields. Ask and bid are handled the same way: a parsed value is stored, sent to the
        /// callback with volume 0, and passed to the position P/L and stop-order checks. When
        /// parsing fails, the stored value is sent again instead, if it is positive.
        /// </summary>
        private void OnRealTime(string data)
        {
            if (m_log_answers && m_log_prices)
            {
                Trace.TraceInformation("fromAPI (TCP): {0}", data);
            }
            try
            {
                string[] realtimes = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string realtime in realtimes)
                {
                    string[] rt_data = realtime.Split(new char[] { '|' }, StringSplitOptions.None);
                    if (10 == rt_data.Length)
                    {
                        double ask = 0;
                        double bid = 0;
                        string symbol = rt_data[0];
                        // Snapshots are created on the first line for a symbol and keep the last
                        // good ask and bid for later fallbacks and for CheckRealTime.
                        if (!m_rt_snapshots.ContainsKey(symbol))
                        {
                            m_rt_snapshots.Add(symbol, new RealTimeSnapshot());
                        }
                        RealTimeSnapshot snapshot = m_rt_snapshots[symbol];
                        try
                        {
                            ask = double.Parse(rt_data[m_ask_idx], m_format);
                            snapshot.Ask = ask;
                            if (null != m_on_realtime)
                            {
                                m_on_realtime(symbol, snapshot.Ask, 0, 0xca); // best ask
                            }
                            m_positions.onRTtick(symbol, true, snapshot.Ask);
                            m_orders_with_stop.OnRTtick(symbol, true, snapshot.Ask);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                if (snapshot.Ask > 0)
                                {
                                    if (null != m_on_realtime)
                                    {
                                        m_on_realtime(symbol, snapshot.Ask, 0, 0xca); // best ask
                                    }
                                    m_positions.onRTtick(symbol, true, snapshot.Ask);
                                    m_orders_with_stop.OnRTtick(symbol, true, snapshot.Ask);
                                }
                            }
                            catch (Exception) { }
                        }
                        try
                        {
                            bid = double.Parse(rt_data[m_bid_idx], m_format);
                            snapshot.Bid = bid;
                            if (null != m_on_realtime)
                            {
                                m_on_realtime(symbol, snapshot.Bid, 0, 0xc8); // best bid
                            }
                            m_positions.onRTtick(symbol, false, snapshot.Bid);
                            m_orders_with_stop.OnRTtick(symbol, false, snapshot.Bid);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                if (snapshot.Bid > 0)
                                {
                                    if (m_on_realtime != null)
                                    {
                                        m_on_realtime(symbol, snapshot.Bid, 0, 0xc8); // best bid
                                    }
                                    m_positions.onRTtick(symbol, false, snapshot.Bid);
                                    m_orders_with_stop.OnRTtick(symbol, false, snapshot.Bid);
                                }

                            }
                            catch (Exception) { }
                        }
                        // Day values that fail to parse stay 0. The status-line callback fires
                        // only when CheckValues returns true, and it gets the snapshot's values
                        // rather than the raw parsed ones.
                        double open = 0;
                        double high = 0;
                        double low = 0;
                        double last = 0;
                        int volume = 0;
                        if (!m_sl_snapshots.ContainsKey(symbol))
                        {
                            m_sl_snapshots.Add(symbol, new StatusLineSnapshot());
                        }
                        StatusLineSnapshot sl_snapshot = m_sl_snapshots[symbol];

                        try { open = double.Parse(rt_data[m_dOpen_idx], m_format); }
                        catch (Exception) { }
                        try { high = double.Parse(rt_data[m_dHigh_idx], m_format); }
                        catch (Exception) { }
                        try { low = double.Parse(rt_data[m_dLow_idx], m_format); }
                        catch (Exception) { }
                        try { last = double.Parse(rt_data[m_dLast_idx], m_format); }
                        catch (Exception) { }
                        try { volume = int.Parse(rt_data[m_dVolume_idx], m_format); }
                        catch (Exception) { }

                        if (sl_snapshot.CheckValues(open, high, low, last, volume) 
                            && null != m_on_status_line)
                        {
                            m_on_status_line(symbol, sl_snapshot.Open, sl_snapshot.High, sl_snapshot.Low, sl_snapshot.Last, sl_snapshot.Volume);
                        }
                    }
                }
            }
            catch (Exception exc) 
            {
                Trace.Assert(false, exc.Message);
            }
        }

        /// <summary>
        /// Handles time-and-sales lines with exactly four fields, sending the trade price and
        /// volume to the callback with its own code. A snapshot is created for the symbol but not
        /// updated here. Parse errors drop only that line.
        /// </summary>
        private void OnRealTimeEx(string data)
        {
            if (m_log_answers && m_log_prices)
            {
                Trace.TraceInformation("fromAPI (TCP): {0}", data);
            }
            string[] realtimes = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string rt in realtimes)
            {
                string[] minidata = rt.Split(new char[] { '|' }, StringSplitOptions.None);
                if (minidata.Length == 4)
                {
                    string symbol = minidata[0];
                    if (!m_rt_snapshots.ContainsKey(symbol))
                    {
                        m_rt_snapshots.Add(symbol, new RealTimeSnapshot());
                    }
                    RealTimeSnapshot minisnapshot = m_rt_snapshots[symbol];
                    try
                    {
                        double trade = double.Parse(minidata[m_trade_idx], m_format);
                        int trade_volume = int.Parse(minidata[m_trade_vol_idx]);
                        if (m_on_realtime != null)
                        {
                            m_on_realtime(symbol, trade, trade_volume, 0xc9); // best last
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        public void AdviseDOM(OnDomImpl on_dom)
        {
            m_on_dom = on_dom;
        }

        /// <summary>
        /// id is the DOM subscription id bound to the connection in SubscribeDOM, and lines with at
        /// least 22 fields are handled. Each level's fields keep -1 when they do not parse, and
        /// Last keeps its previous value. The callback gets the snapshot's own level list, which
        /// later updates change in place.
        /// </summary>
        private void OnDOM(int id, string data)
        {
            if (m_log_answers)
            {
                Trace.TraceInformation("fromAPI (TCP): {0}", data);
            }
            try
            {
                string[] domLevels = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string dom in domLevels)
                {
                    string[] dom_data = dom.Split(new char[] { '|' }, StringSplitOptions.None);
                    if (dom_data.Length >= 22)
                    {
                        try {
                            if (!m_DOM_snapshots.ContainsKey(id))
                            {
                                m_DOM_snapshots.Add(id, new DOMSnapshot());
                            }
                            DOMSnapshot snapshot = m_DOM_snapshots[id];
                            for (int lvl = 0; lvl < DOMdepth; lvl++)
                            {
                                double ask = -1;
                                double bid = -1;
                                int volAsk = -1;
                                int volBid = -1;
                                try { ask = double.Parse(dom_data[lvl * 4 + 1], m_format); }
                                catch (Exception) { }
                                try { bid = double.Parse(dom_data[lvl * 4 + 2], m_format); }
                                catch (Exception) { }
                                try { volAsk = int.Parse(dom_data[lvl * 4 + 3], m_format); }
                                catch (Exception) { }
                                try { volBid = int.Parse(dom_data[lvl * 4 + 4], m_format); }
                                catch (Exception) { }
                                snapshot.Update(lvl, ask, bid, volAsk, volBid);
                            }
                            try
                            {
                                snapshot.Last = double.Parse(dom_data[21], m_format);
                            }
                            catch (Exception) { }
                            m_on_dom(id, snapshot.m_DOMlvls, snapshot.Last);
                        }
                        catch (System.Exception exc)
                        {
                            Trace.Assert(false, exc.Message);
                        }
                    }
                }
            }
            catch (Exception exc) 
            {
                Trace.Assert(false, exc.Message);
            }
        }

        public void AdviseBalanceUpadates(OnBalanceUpdate updates)
        {
            m_balance_updates = updates;
        }

        /// <summary>
        /// Lines with at least four fields give account, then two amounts, where an empty field
        /// counts as 0. Their sum is reported unless it is zero. For example, 100.5 + 0 reports
        /// 100.5, and a later 0 + 0 reports 100.5 again. Before any non-zero sum, 0 is reported.
        /// m_balance_updates is called without a null check.
        /// </summary>
        private void OnBalance(string balanceStr)
        {
            if (m_log_answers)
            {
                Trace.TraceInformation("fromAPI (TCP): {0}", balanceStr);
            }
            try
            {
                string[] balances = balanceStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string s_balance in balances)
                {
                    string[] b_data = s_balance.Split(new char[] { '|' }, StringSplitOptions.None);
                    if (b_data.Length >= 4)
                    {
                        string account = b_data[0];
                        double op_balance = b_data[1] == string.Empty || b_data[1].Length == 0 ? 0 : double.Parse(b_data[1], m_format);
                        double acc_balance = b_data[2] == string.Empty || b_data[2].Length == 0 ? 0 : double.Parse(b_data[2], m_format);
                        double balance = op_balance + acc_balance;

                        if (balance != 0.0f)
                        {
                            last_non_null_balance = balance;
                        }

                        m_balance_updates(account, last_non_null_balance);
                    }
                }
            }
            catch (Exception exc) 
            {
                Trace.Assert(false, string.Format("OnBalance exception: {0}.\nCallback string = {1}", exc.Message, balanceStr));
            }
        }

        public void AdvisePositionsUpadates(OnPosition updates)
        {
            m_position_updates = updates;
        }

        /// <summary>
        /// Lines with at least 14 fields give the account in field 0, the symbol hash from fields 3
        /// to 5 and the ticker in field 13. The price comes from field 9 and the quantity from
        /// field 6, each -1 when it does not parse. The callback is called without a null check.
        /// </summary>
        private void OnPositionsData(string posStr)
        {
            if (m_log_answers)
            {
                Trace.TraceInformation("fromAPI (TCP): {0}", posStr);
            }
            try
            {
                string[] positions = posStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string s_position in positions)
                {
                    string[] p_data = s_position.Split(new char[] { '|' }, StringSplitOptions.None);
                    if (p_data.Length >= 14)
                    {
                        string account = p_data[0];
                        string hash = p_data[3] + "." + p_data[4] + "." + p_data[5];
                        if (!TickersByHash.ContainsKey(hash))
                        {
                            TickersByHash.Add(hash, p_data[13]);
                        }
                        double price = -1;
                        try
                        {
                            price = double.Parse(p_data[9], m_format);
                        }
                        catch (Exception)
                        {
                        }
                        // A DELETE in field 2 reports quantity 0, and then drops the tracked
                        // position and its quote subscription.
                        if (p_data[2] == "DELETE")
                        {
                            m_position_updates(account, hash, 0, price);
                            remove_position(TickersByHash[hash], hash.Split(new char[] { '.' })[0], hash);
                            continue;
                        }
                        // else
                        int qty = -1;
                        try
                        {
                            qty = int.Parse(p_data[6], m_format);
                        }
                        catch (Exception)
                        {
                        }
                        m_position_updates(account, hash, qty, price);
                        // The exchange passed on is the first part of the hash. A position seen
                        // for the first time also subscribes to quotes so its P/L can be computed,
                        // and field 8 is kept as its currency.
                        update_position(TickersByHash[hash], hash.Split(new char[] { '.' })[0], hash, account, qty, price, p_data[8]);
                    }
                }
            }
            catch(Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
        }

        public void AdviseOrderStates(OnOrderState order_states)
        {
            m_fire_order_state = order_states;
            m_orders_with_stop.AdviseOrderStates(order_states);
        }

        /// <summary>
        /// Lines with at least 24 fields are handled, and a line is skipped when its id (field 3)
        /// or its total quantity (field 12) does not parse. The id text is stored before the "DEL"
        /// check, and the execution time after it. Filled quantity (14), limit (17) and stop (18)
        /// default to 0, and field 23 holds the state.
        /// </summary>
        private void OnOrderData(string ordStr)
        {
            if (m_log_answers)
            {
                Trace.TraceInformation("fromAPI (TCP): {0}", ordStr);
            }
            try
            {
                string[] orders = ordStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string s_order in orders)
                {
                    string[] o_data = s_order.Split(new char[] { '|' }, StringSplitOptions.None);
                    if (o_data.Length >= 24)
                    {
                        string account = o_data[0];
                        int ext_id = 0;
                        try
                        {
                            ext_id = int.Parse(o_data[3], m_format);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        StrIDByOrderID[ext_id] = o_data[3];
                        string symbolHash = o_data[5] + "." + o_data[6] + "." + o_data[7];
                        // Orders also supply tickers (field 8) for hashes built from fields 5 to
                        // 7, and only the first ticker for a hash is kept.
                        if (!TickersByHash.ContainsKey(symbolHash))
                        {
                            TickersByHash.Add(symbolHash, o_data[8]);
                        }
                        if (o_data[11] == "DEL") // cancelled
                        {
                            continue;
                        }
                        int side = m_OrderBuyActions.Contains(o_data[11]) ? 1 : 2;
                        if (ExecTimeByOrderID.ContainsKey(ext_id))
                        {
                            ExecTimeByOrderID[ext_id] = o_data[10];
                        }
                        else
                        {
                            ExecTimeByOrderID.Add(ext_id, o_data[10]);
                        }
                        int total_q = 0;
                        try
                        {
                            total_q = int.Parse(o_data[12], m_format);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        int filled_q = 0;
                        try
                        {
                            filled_q = int.Parse(o_data[14], m_format);
                        }
                        catch (Exception)
                        {
                        }
                        double limit = 0;
                        try
                        {
                            limit = double.Parse(o_data[17], m_format);
                        }
                        catch (Exception)
                        {
                        }
                        double stop = 0;
                        try
                        {
                            stop = double.Parse(o_data[18], m_format);
                        }
                        catch (Exception)
                        {
                        }
                        EOrderState state = ToOrderState(o_data[23]);
                        Trace.TraceInformation("m_fire_order_state({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9})",
                            account, symbolHash, ext_id, total_q, filled_q, side, limit, 0, stop, state);

                        // Drops a Filled state that still shows less filled than ordered; see
                        // ignore_dublicated_filled_state.
                        if (ignore_dublicated_filled_state(state, total_q, filled_q))
                        {
                            Trace.TraceInformation("State ignored! (dublicate fill message)");
                            continue;
                        }

                        m_fire_order_state(account, symbolHash, ext_id,
                            total_q, filled_q, side, limit, 0, stop, (int)state);

                    }
                }
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
        }

        /// <summary>
        /// Maps the six broker state strings. Anything else is asserted and returned as Unknown.
        /// </summary>
        private EOrderState ToOrderState(string state)
        {
            if (state == "IN_CANCELLAZIONE")
            {
                return EOrderState.WaitingCancel;
            }
            if (state == "CANCELLATO")
            {
                return EOrderState.Cancelled;
            }
            if (state == "IMMESSO")
            {
                return EOrderState.Active;
            }
            if (state == "P_ESEGUITO")
            {
                return EOrderState.PartlyFilled;
            }
            if (state == "ESEGUITO")
            {
                return EOrderState.Filled;
            }
            if (state == "INESEGUITO")
            {
                return EOrderState.BrokerDenied;
            }
            Trace.Assert(false, string.Format("Unknown order state {0}", state));
            return EOrderState.Unknown;
        }


        /// <summary>
        /// True for a Filled state whose filled quantity is below the total. Total 10 with 6 filled
        /// is dropped, while total 10 with 10 filled passes.
        /// </summary>
        private bool ignore_dublicated_filled_state(EOrderState state, int qTotal, int qFilled)
        {
            return state == EOrderState.Filled && qFilled < qTotal;
        }


        /// <summary>
        /// Registers the stop order with the local control and subscribes to quotes for its symbol,
        /// using the part of the hash before the first dot as the exchange. It then checks the
        /// current snapshot on a pool thread, so a price already past the stop triggers without
        /// waiting for the next tick. A hash with no known ticker throws, is reported, and returns
        /// 0.
        /// </summary>
        private int add_order_with_stop(string hash, string account, 
            bool is_buy, int quantity, double limitPrice, double stopPrice)
        {
            int new_order_id = 0;
            try
            {
                new_order_id = 
                    m_orders_with_stop.AddOrder(hash, TickersByHash[hash], account, 
                        is_buy, quantity, limitPrice, stopPrice);
                SubscribeRealTime(TickersByHash[hash], hash.Split(new char[] { '.' }, 2)[0], hash);
                check_rt call_checkRT = new check_rt(CheckRealTime);
                call_checkRT.BeginInvoke(hash, is_buy, null, null);
            }
            catch (Exception exc)
            {
                m_fromBridaRo_message(EMessageCodes.Info, EMessageAddressee.GUIOnly, 
                    string.Format("add_order_with_stop raises exception: {0}.", exc.Message));
            }
            return new_order_id;
        }

        private delegate void check_rt(string hash, bool is_buy);
        /// <summary>
        /// A buy stop is checked against the cached ask and a sell stop against the cached bid, the
        /// same sides OrdersWithStopControl.OnRTtick triggers on. Nothing happens until a quote for
        /// the hash has arrived.
        /// </summary>
        private void CheckRealTime(string hash, bool is_buy)
        {
            if (m_rt_snapshots.ContainsKey(hash))
            {
                m_orders_with_stop.OnRTtick(hash, is_buy, is_buy ? m_rt_snapshots[hash].Ask : m_rt_snapshots[hash].Bid);
            }
        }

        /// <summary>
        /// A key that already exists only gets its count raised, so repeated subscribers share one
        /// pair of connections. A new entry opens a quote connection and a time-and-sales
        /// connection with count 1. It is stored even while the connection is lost, but the
        /// subscribe messages are then not sent. The schema order matches the quote index
        /// constants.
        /// </summary>
        public void SubscribeRealTime(string symbol, string exchange, string id)
        {
            Trace.TraceInformation("Subscribe to {0}-{1}-{2}", symbol, exchange, id);
            lock (m_subcribes_lock)
            {
                string key = subscribe_key(symbol, exchange, id);
                if (check_subscribtions(key))
                {
                    return;
                }
                // ELSE
                SubscribeValue subscribe = 
                    new SubscribeValue(
                        new TcpSocketConnection(m_tcp_host, m_tcp_port, new OnData(OnRealTime), new OnConnectionLoss(connection_loss)),
                        new TcpSocketConnection(m_tcp_host, m_tcp_port, new OnData(OnRealTimeEx), new OnConnectionLoss(connection_loss)),
                        1);
                m_subscribtions.Add(key, subscribe);
                if (m_connectLossDetected)
                {
                    return;
                }
                subscribe.m_subscribe.Send("function=subscribe|item=" + id + "|schema=ask;bid;ask_size;bid_size;open_price;day_high;day_low;last_price;trade_volume");
                subscribe.m_subscribeEx.Send("function=subscribe_time_sales|item=" + id); 
            }
        }

        /// <summary>
        /// Requests to stop sending updates in real-time mode
        /// </summary>
        /// <param name="symbol">BridaRo ticker for symbol</param>
        /// <param name="exchange">BridaRo exchange code for symbol</param>
        /// <param name="id">BridaRo id for symbol</param>
        public void UnsubscribeRealTime(string symbol, string exchange, string id)
        {
            // Lowers the count, and only when it reaches zero does it unsubscribe, dispose both
            // connections and remove the entry. Every real-time entry has both connections, so the
            // second one is never null here. Exceptions are logged, not rethrown.
            Trace.TraceInformation("UnSubscribe from {0}-{1}-{2}", symbol, exchange, id);
            try
            {
                lock (m_subcribes_lock)
                {
                    string key = subscribe_key(symbol, exchange, id);
                    SubscribeValue subscribe;
                    if (check_subscribtions_ex(key, out subscribe))
                    {
                        subscribe.m_subscribe.connect_loss_inactivate();
                        subscribe.m_subscribe.Send("function=unsubscribe");
                        subscribe.m_subscribe.Dispose();
                        subscribe.m_subscribeEx.connect_loss_inactivate();
                        subscribe.m_subscribeEx.Send("function=unsubscribe_time_sales");
                        subscribe.m_subscribeEx.Dispose();
                        m_subscribtions.Remove(key);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError("UnsubscribeRealTime exception: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Keyed as "subscribeDOM" plus the id, with the same counting as quote subscriptions. The
        /// connection carries the id so OnDOM knows which snapshot to fill. The schema is 21 fields
        /// after the item, 22 in all, which is the minimum OnDOM accepts.
        /// </summary>
        public void SubscribeDOM(int id, string symbolHash)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "DOM", id.ToString());
                if (check_subscribtions(key))
                {
                    return;
                }
                // ELSE
                SubscribeValue subscribe = new SubscribeValue(
                        new TcpSocketConnection(m_tcp_host, m_tcp_port, new OnDataByID(OnDOM), id, new OnConnectionLoss(connection_loss)),
                        1);
                m_subscribtions.Add(key, subscribe);
                if (m_connectLossDetected)
                {
                    return;
                }
                subscribe.m_subscribe.Send(
                                "function=subscribe|item=" + symbolHash
                                + "|schema=ask;bid;ask_size;bid_size;best_ask2;best_bid2;best_asiz2;best_bsiz2;best_ask3;best_bid3;best_asiz3;best_bsiz3;best_ask4;best_bid4;best_asiz4;best_bsiz4;best_ask5;best_bid5;best_asiz5;best_bsiz5;last_price;"
                            );
            }
        }

        /// <summary>
        /// Same zero-count rule as UnsubscribeRealTime, for the single depth connection.
        /// </summary>
        public void UnsubscribeDOM(int id)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "DOM", id.ToString());
                SubscribeValue subscribe;
                if (check_subscribtions_ex(key, out subscribe))
                {
                    subscribe.m_subscribe.Send("function=unsubscribe");
                    subscribe.m_subscribe.Dispose();
                    m_subscribtions.Remove(key);
                }
            }
        }

        /// <summary>
        /// Balance, position and order-book subscriptions are not counted. Subscribing again
        /// disposes the old connection and makes a new one, so each account has one connection per
        /// stream.
        /// </summary>
        public void SubscribeBalanceUpdates(string account)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "Balance", account);
                remove_sub_if_exist(key);
                SubscribeValue subscribe =
                        new SubscribeValue(
                            new TcpSocketConnection(m_tcp_host, m_tcp_port, new OnData(OnBalance), new OnConnectionLoss(connection_loss)), 
                            1);
                m_subscribtions.Add(key, subscribe);
                if (m_connectLossDetected)
                {
                    return;
                }
                subscribe.m_subscribe.Send("function=subscribe_portfolio_balance|item=" + account);
            }
        }

        public void SubscribePositionUpdates(string account)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "Positions", account);
                remove_sub_if_exist(key);
                SubscribeValue subscribe =
                        new SubscribeValue(
                            new TcpSocketConnection(m_tcp_host, m_tcp_port, new OnData(OnPositionsData), new OnConnectionLoss(connection_loss)), 
                            1);
                m_subscribtions.Add(key, subscribe);
                if (m_connectLossDetected)
                {
                    return;
                }
                subscribe.m_subscribe.Send("function=subscribe_portfolio|item=" + account);
            }
        }

        public void SubscribeOrderStates(string account)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "OrdStatus", account);
                remove_sub_if_exist(key);
                SubscribeValue subscribe =
                        new SubscribeValue(
                            new TcpSocketConnection(m_tcp_host, m_tcp_port, new OnData(OnOrderData), new OnConnectionLoss(connection_loss)), 
                            1);
                m_subscribtions.Add(key, subscribe);
                if (m_connectLossDetected)
                {
                    return;
                }
                subscribe.m_subscribe.Send("function=subscribe_orderbook|item=" + account);
            }
        }

        /// <summary>
        /// Raises the count on an existing key and writes the copied struct back, which the change
        /// needs because SubscribeValue is a value type. Returns whether the key was there.
        /// </summary>
        private bool check_subscribtions(string key)
        {
            if (m_subscribtions.ContainsKey(key))
            {
                SubscribeValue value;
                m_subscribtions.TryGetValue(key, out value);
                value.m_count = value.m_count + 1;
                m_subscribtions[key] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lowers the count. When it reaches zero, the value is returned with true and not written
        /// back, so the caller must remove the entry. A count of 2 becomes 1 stored with false
        /// returned. A missing key returns false with a default value.
        /// </summary>
        private bool check_subscribtions_ex(string key, out SubscribeValue value)
        {
            if (m_subscribtions.ContainsKey(key))
            {
                m_subscribtions.TryGetValue(key, out value);
                if ((value.m_count = value.m_count - 1) == 0)
                {
                    return true;
                }
                m_subscribtions[key] = value;
            }
            value = new SubscribeValue();
            return false;
        }

        /// <summary>
        /// Disposes only the primary connection, sends no unsubscribe message and removes the
        /// entry. It is used only for single-connection entries.
        /// </summary>
        private void remove_sub_if_exist(string key)
        {
            if (m_subscribtions.ContainsKey(key))
            {
                m_subscribtions[key].m_subscribe.Dispose();
                m_subscribtions.Remove(key);
            }
        }

        private string subscribe_key(string symbol, string exchange, string id)
        {
            // Prefix plus plain concatenation: a depth id of 42 gives "subscribeDOM42", and a
            // balance stream gives "subscribeBalance" plus the account.
            return "subscribe" + symbol + exchange + id;
        }

        private void check_ticker(ref string ticker)
        {
            // Appends 'F' when the ticker ends in a digit. An empty ticker throws here.
            char last = ticker[ticker.Length - 1];
            if ('0' <= last && last <= '9')
            {
                ticker = ticker + "F";
            }
        }

        public void AdviseOpenPLCallback(OnPositionPL callback)
        {
            m_positions.AdvisePositionsPL(callback);
        }

        private void update_position(string ticker, string exch, string hash, 
            string account, int quantity, double avgPrice, string currency)
        {
            // Quotes are subscribed only when the position is new, so each tracked position holds
            // exactly one reference on the subscription count.
            if (m_positions.UpdatePosition(hash, account, quantity, avgPrice, currency))
            {
                SubscribeRealTime(ticker, exch, hash);
            }
        }

        private void remove_position(string ticker, string exch, string hash)
        {
            // Unsubscribes only when a tracked position was actually removed, which keeps the
            // count matched with update_position.
            if (m_positions.RemovePosition(hash))
            {
                UnsubscribeRealTime(ticker, exch, hash);
            }
        }

        private struct Position
        {
            public string Account;
            public int Count;
            public double AvgPrice;
            public string Currency;
            public Position(string account, int count, double avgPrice, string currency)
            {
                Account = account;
                AvgPrice = avgPrice;
                Count = count;
                Currency = currency;
            }
        }

        /// <summary>
        /// Open positions keyed by symbol hash, with P/L recomputed on every quote. A long position
        /// is valued on the bid and a short one on the ask, and a zero count reacts to both sides.
        /// P/L is count times (price - average): long 10 at 5.0 with bid 5.3 gives 3.0, and short
        /// -10 at 5.0 with ask 5.3 gives -3.0. The P/L callback is called without a null check.
        /// </summary>
        private class PositionControl : Dictionary<string, Position>
        {
            private OnPositionPL m_position_updatePL;
            public void onRTtick(string hash, bool is_ask, double price)
            {
                if (ContainsKey(hash))
                {
                    Position pos = this[hash];
                    if ((pos.Count > 0 && is_ask) || (pos.Count < 0 && !is_ask))
                    {
                        return;
                    }
                    double pl = pos.Count * (price - pos.AvgPrice);
                    fire_position_pl(hash, pl);
                }
            }

            /// <summary>
            /// Replaces an existing entry and returns false. It returns true only when the hash is
            /// added for the first time.
            /// </summary>
            public bool UpdatePosition(string hash, string account, int count, double avg_price, string currency)
            {
                if (ContainsKey(hash))
                {
                    this[hash] = new Position(account, count, avg_price, currency);
                    return false;
                }
                // ELSE
                Add(hash, new Position(account, count, avg_price, currency));
                return true;
            }

            public bool RemovePosition(string hash) 
            {
                if (ContainsKey(hash))
                {
                    Remove(hash);
                    return true;
                }
                return false;
            }

            public void AdvisePositionsPL(OnPositionPL updatePL)
            {
                m_position_updatePL = updatePL;
            }

            private void fire_position_pl(string hash, double pl)
            {
                m_position_updatePL(this[hash].Account, hash, pl, this[hash].Currency);
            }
        }

        private class OrderWithStop
        {
            public string Ticker;
            public string SymbolHash;
            public string Account;
            public bool IsBuy;
            public int Quantity;
            public double PriceLimit;
            public double PriceStop;
            public OrderWithStop(string hash, string ticker, string account,
                bool isBuy,
                int q, double priceL, double priceS)
            {
                Ticker = ticker;
                SymbolHash = hash;
                Account = account;
                IsBuy = isBuy;
                Quantity = q;
                PriceLimit = priceL;
                PriceStop = priceS;
            }
        }

        /// <summary>
        /// Stop orders held locally under synthetic ids. Adding, removing and tick checks lock on
        /// the dictionary itself. State notices run on pool threads, one at a time under
        /// m_fireStateLock, and an entry is removed only inside fire_state_impl.
        /// </summary>
        private class OrdersWithStopControl : Dictionary<int, OrderWithStop> 
        {
            private Unsubscriber m_unsubscriber;
            private OrderPlacer m_order_placer;
            private OnOrderState m_onOrderState;
            private OnMessage m_onMessage;
            private int orderID = 0;
            private object m_fireStateLock = new object();

            public OrdersWithStopControl(Unsubscriber caller1, OrderPlacer caller2)
            {
                m_unsubscriber = caller1;
                m_order_placer = caller2;
            }

            public void AdviseOrderStates(OnOrderState order_states)
            {
                m_onOrderState = order_states;

            }
            public void AdviseInfoChannel(OnMessage callback)
            {
                m_onMessage = callback;
            }

            public void OnRTtick(string hash, bool is_ask, double price)
            {
                lock (this)
                {
                    // Non-positive prices are ignored, so an empty or zero quote never triggers a
                    // stop.
                    if (price <= 0)
                    {
                        return;
                    }
                    // Matching orders are copied first, because a triggered order is removed from
                    // this dictionary while the loop is still running.
                    var result = (from ord in this
                                  where ord.Value.SymbolHash == hash
                                  select ord).ToDictionary(elem => elem.Key, elem => elem.Value);
                    foreach (var data in result)
                    {
                        // A buy stop triggers when the ask reaches or exceeds the stop price, and
                        // a sell stop when the bid reaches or falls below it. Ticks from the other
                        // side are ignored.
                        if ((data.Value.IsBuy && is_ask && price >= data.Value.PriceStop)
                            || (!data.Value.IsBuy && !is_ask && price <= data.Value.PriceStop))
                        {
                            if (null != m_onMessage)
                            {
                                m_onMessage(EMessageCodes.Info, EMessageAddressee.GUIOnly,
                                    string.Format("Stop price for order {0} have been triggered, order goes to market. StopPrice = {1}, Price = {2}.", 
                                    data.Key, data.Value.PriceStop, price));
                            }

                            // Sent with stop 0, so PlaceOrder places it directly: as a limit order
                            // when PriceLimit is positive, otherwise at market. The broker's new
                            // id is only reported in a message.
                            int id_new = m_order_placer(data.Value.SymbolHash, data.Value.Account, data.Value.IsBuy, 
                                data.Value.Quantity, data.Value.PriceLimit, 0);
                            if (null != m_onMessage)
                            {
                                m_onMessage(EMessageCodes.Info, EMessageAddressee.GUIOnly,
                                    string.Format("Synthetic Order ID = {0} have been changed to BridaRo ID = {1}", data.Key, id_new));
                            }

                            m_unsubscriber(data.Value.Ticker, data.Value.SymbolHash.Split(new char[] { '.' }, 2)[0], data.Value.SymbolHash);
                            // The synthetic order is reported as BrokerDenied and removed. With
                            // timeout 0, this waits until the notice has been sent and the entry
                            // is gone.
                            fire_order_state(data.Key, EOrderState.BrokerDenied, 0, true);
                        }
                    }
                }
            }

            /// <summary>
            /// The id is the base plus an incremented counter, so the first order gets base + 1.
            /// The Active notice is sent on a pool thread after 100 ms and is not waited for, so
            /// the caller gets the id before the notice.
            /// </summary>
            public int AddOrder(string hash, string ticker, string account, 
                bool is_buy, int quantity, double limitPrice, double stopPrice)
            {
                lock (this)
                {
                    orderID++;
                    this.Add(StopOrders_FromID + orderID, 
                        new OrderWithStop(hash, ticker, account, is_buy, quantity, limitPrice, stopPrice));
                    if (null != m_onMessage)
                    {
                        m_onMessage(EMessageCodes.Info, EMessageAddressee.GUIOnly,
                            string.Format("{0} order accepted. Symbol: {1}, id: {2}.", 
                                limitPrice > 0 ? "StopLimit" : "Stop",
                                ticker, StopOrders_FromID + orderID));
                    }

                    fire_order_state(StopOrders_FromID + orderID, EOrderState.Active, 100, false);

                    return StopOrders_FromID + orderID;
                }
            }

            /// <summary>
            /// Does nothing for an unknown id. Otherwise it drops the quote subscription, reports
            /// the cancellation, and waits until the Cancelled notice has been sent and the entry
            /// removed.
            /// </summary>
            public void RemoveOrder(int id)
            {
                lock (this)
                {
                    if (ContainsKey(id))
                    {
                        OrderWithStop order = this[id];
                        m_unsubscriber(order.Ticker, order.SymbolHash.Split(new char[] { '.' }, 2)[0], order.SymbolHash);
                        if (null != m_onMessage)
                        {
                            m_onMessage(EMessageCodes.Info, EMessageAddressee.GUIOnly,
                                string.Format("{0} order cancelled. Symbol: {1}, id: {2}.",
                                    order.PriceLimit > 0 ? "StopLimit" : "Stop",
                                    order.Ticker, id));
                        }

                        fire_order_state(id, EOrderState.Cancelled, 0, true);
                    }
                }
            }

            private delegate void fire_state(int id, EOrderState state, int timeout, bool need_remove);

            /// <summary>
            /// Runs fire_state_impl on a pool thread and blocks until it finishes only when timeout
            /// is 0.
            /// </summary>
            private void fire_order_state(int id, EOrderState state, int timeout, bool need_remove)
            {
                fire_state caller = new fire_state(fire_state_impl);
                IAsyncResult result = caller.BeginInvoke(id, state, timeout, need_remove, null, null);
                if (0 == timeout)
                {
                    result.AsyncWaitHandle.WaitOne();
                }
            }
            /// <summary>
            /// Sleeps for the given milliseconds, then reports the order with filled quantity 0 and
            /// side 1 for buy, 2 for sell. Removes the entry when asked. Reading this[id] throws if
            /// the id is already gone.
            /// </summary>
            private void fire_state_impl(int id, EOrderState state, int timeout, bool need_remove)
            {
                lock (m_fireStateLock)
                {
                    System.Threading.Thread.Sleep(timeout);
                    OrderWithStop order = this[id];
                    if (null != m_onOrderState)
                    {
                        m_onOrderState(order.Account, order.SymbolHash,
                           id, order.Quantity, 0, order.IsBuy ? 1 : 2,
                           order.PriceLimit, order.PriceStop, 0, (int)state);
                    }
                    if (need_remove)
                    {
                        Remove(id);
                    }
                }
            }
        }
    }
}
