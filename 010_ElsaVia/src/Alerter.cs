/*
 * Watches a quote feed for stalls. Each update is queued as an "id|symbol|trigger|sessionClose"
 * string, and the queue's worker thread runs OnProcess for it. OnProcess re-arms two timers: one
 * raises stale-quote alerts by email, sound or SMS, and the other pings two hosts and resets the
 * connection if both fail. Every new update pushes both timers back, so they only fire when
 * updates stop arriving. Initialize must run before SetTimerToAlert, because it sets the logger,
 * connector and parameters and starts the worker thread.
 */
using System;
using System.Threading;
using System.Net.NetworkInformation;


namespace ElsaVia
{
    /// <summary>
    /// Runs the timer work on the queue thread inherited from ThreadQueueBase; the timer callbacks
    /// themselves run on thread-pool threads.
    /// </summary>
    class Alerter :ThreadQueueBase < string >, IDisposable
    {
        private Logger m_logger;
        private ConnectionParams m_params;
        private ConnectionManager m_connector;
        private System.Threading.Timer m_SendAlertTimer;
        private System.Threading.Timer m_CheckConnectTimer;
        /// <summary>
        /// Due time of the alert timer, recomputed on every processed update from notifytime or the
        /// session close.
        /// </summary>
        private TimeSpan m_tsSendAlertTimer = new TimeSpan(0, 0, 10);
        /// <summary>
        /// The connection check fires one minute after the most recent update.
        /// </summary>
        private TimeSpan m_tsCheckConnectTimer = new TimeSpan(00, 01, 0);
        private DateTime m_trigerSendAlertTimer;
        private string m_strSendAlertTimer;
        /// <summary>
        /// Shared by both callbacks and overwritten on each update, so a callback that fires
        /// reports the latest id, symbol and trigger time.
        /// </summary>
        private AlerterParams param = default(AlerterParams);
        #region  初始化
        /// <summary>
        /// Takes the parameters from the connector when it has them, otherwise loads them from
        /// storage, then starts the worker thread that drains the queue.
        /// </summary>
        public void Initialize(string _name, Logger _logger, ConnectionManager _connector)
        {
            this.m_logger = _logger;
            this.m_connector = _connector;
            if (_connector.ConnParams != null)
            {
                this.m_params = _connector.ConnParams;
            }
            else
            {
                this.m_params = ConnectionParams.LoadFromStorage();
                this.m_logger.LogText("LoadFromStorage");
            }
           
            this.Name = _name;
            System.GC.KeepAlive(m_SendAlertTimer);
            System.GC.KeepAlive(m_CheckConnectTimer);
            //Create Thread
            StartThread();
        }
        #endregion  初始化
       
        /// <summary>
        /// Parses one queued update and restarts both countdowns, so silence is measured from the
        /// last update received.
        /// </summary>
        protected override void OnProcess(string _str)
        {

            string[] _DataLine = _str.Split('|');
            // A message with fewer than four fields is dropped without touching the timers.
            if (_DataLine.Length > 3)
            {
                param._id = ParseUtils.Toint(_DataLine[0]);
                param._lastSymbol = _DataLine[1];
                param._triggerDT = ParseUtils.Todatetime(_DataLine[2]);
                param._sessionCloseTime = ParseUtils.Todatetime(_DataLine[3]);
            }
            else return;
           

            // Clamps the threshold to at least one second: a stored 0 becomes a 1 s alert delay.
            if (this.m_params.notifytime < 1)
                this.m_params.notifytime = 1;

            // An unknown close time, or one less than 10 s away in UTC, pushes the alert out by
            // almost a day so a normal session end does not raise an alarm.
            if (param._sessionCloseTime == DateTime.MinValue || param._sessionCloseTime.AddSeconds(-10) < System.DateTime.UtcNow)
            {
                m_tsSendAlertTimer = new TimeSpan(23, 59, 59);
            }
            else
                m_tsSendAlertTimer = new TimeSpan(0, 0, (int)this.m_params.notifytime);

            m_trigerSendAlertTimer = param._triggerDT;
            m_strSendAlertTimer = param._lastSymbol;

            // Runs when no update arrived within the due time. It logs once if any channel is
            // enabled, then sends on each enabled channel, and logs any failure instead of
            // throwing.
            TimerCallback sendAlert_callback = delegate(object status)
            {
                try
                {
                 // Checked at fire time, so an alert falling outside every configured window is
                 // skipped.
                 if (   SetTimerToAlertValid(DateTime.Now))
                 {
                   
                     if (this.m_params .IsEmail || m_params.IsSound || m_params.IsSMS)
                         m_logger.LogText(string.Format("Connection {0}, 最後收到 {1} 行情時間為{2}，行情已暫停超出使用者設定界限({3}秒)", param._id, m_strSendAlertTimer, m_trigerSendAlertTimer, this.m_params.notifytime));
                     if (this.m_params .IsEmail)
                     Utils.SendEmail(m_params, param._id, m_strSendAlertTimer, m_trigerSendAlertTimer);

                     if (m_params.IsSound)
                        Utils.PlayWAV(m_params.soundpath, false);
                     if (m_params.IsSMS)
                     Utils.SendSMS(m_params, param._id, m_strSendAlertTimer, m_trigerSendAlertTimer);

                 }
                }
                catch (Exception e)
                {
                    m_logger.LogText(string.Format("Connection {0}, 行情監控異常 {1}", param._id, e.Message));
                }
            };

            // Creates the timer on the first update and only changes its due time afterwards, so
            // each new update restarts the countdown.
            lock (this)
            {
                if (m_SendAlertTimer == null)
                {
                    m_logger.LogText(string.Format("Connection {0}, 啟動警示設定為{1}秒", param._id, this.m_params.notifytime));
                    m_SendAlertTimer = new System.Threading.Timer(sendAlert_callback, true, m_tsSendAlertTimer, new TimeSpan(23, 59, 59));
                }
                else
                {
                    this.m_SendAlertTimer.Change(m_tsSendAlertTimer, new TimeSpan(23, 59, 59));
                }
            }

            // After a minute without updates, pings both hosts with a 5-second timeout each; the
            // connection is reset only when neither host replies.
            TimerCallback checkConnect_callback = delegate(object status)
            {
                try
                {
                  if(  SetTimerToAlertValid(System.DateTime.Now ))
                  {

                      string host1, host2;
                      // The hosts can be overridden by registry values under RegPath; otherwise
                      // built-in defaults are used.
                      if (!Utils.LoadFromRegString(m_params.RegPath, "PingHost1", out host1)) host1 = "www.google.com";
                      if (!Utils.LoadFromRegString(m_params.RegPath, "PingHost2", out host2)) host2 = "168.95.1.1";
                      Ping pingAsk = new Ping();
                      PingReply reply = pingAsk.Send(host1, 5000);
                      Ping pingTp = new Ping();
                      PingReply reply2 = pingTp.Send(host2, 5000);
                      if (reply.Status != System.Net.NetworkInformation.IPStatus.Success && reply2.Status != System.Net.NetworkInformation.IPStatus.Success)
                      {
                          m_logger.LogText("網路連線可能異常");
                          m_connector.ReSetConnection(0);
                      }
                  }
                }
                catch (Exception )
                {
                    // Any exception while reading settings or pinging is also treated as lost
                    // connectivity and resets the connection.
                    m_logger.LogText("網路連線可能異常，即將重新連線");
                    m_connector.ReSetConnection(0);
                }
            };

            lock (this)
            {
                if (m_CheckConnectTimer == null)
                {
                    // After the first check, the timer repeats every 24 hours unless a new update
                    // moves it again.
                    m_CheckConnectTimer = new System.Threading.Timer(checkConnect_callback, true, m_tsCheckConnectTimer, new TimeSpan(24, 00, 00));
                }
                else
                {
                    this.m_CheckConnectTimer.Change(m_tsCheckConnectTimer, new TimeSpan(24, 00, 00));
                }
            }
        }
        /// <summary>
        /// Returns true when the given local time falls inside any window in validsession, written
        /// as "start-end" pairs of H·mm integers separated by ';'. For 14:05 the current value is
        /// 1405, which passes "900-1500". A blank setting allows every time. A malformed entry, or
        /// a null setting, is logged and returns false.
        /// </summary>
        private bool SetTimerToAlertValid(DateTime _Time)
        {
            try
            {
                if (m_params.validsession.Trim() == "")
                    return true;
                string[] Alertsession = m_params.validsession.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in Alertsession)
                {
                    // Both bounds are inclusive, and the comparison is numeric, so 9:30 becomes
                    // 930 rather than "0930".
                    if (int.Parse(line.Split('-')[0]) <= int.Parse(string.Format("{0:Hmm}", _Time)) && int.Parse(line.Split('-')[1]) >= int.Parse(string.Format("{0:Hmm}", _Time)))
                        return true;
                }
                return false;
            }
            catch (Exception e)
            {
                m_logger.LogText(string.Format("行情監控時段檢查異常 {0}", e.Message));
                return false;
            }
        }
        public void SetTimerToAlert(int _id, string _lastSymbol, DateTime _triggerDT, DateTime _sessionCloseTime)
        {

            // Encodes the update in the same field order OnProcess splits on, with times formatted
            // as yyyyMMddHHmmss.
            Append(string.Format("{0}|{1}|{2:yyyyMMddHHmmss}|{3:yyyyMMddHHmmss}", _id, _lastSymbol, _triggerDT, _sessionCloseTime));
        }
        /// <summary>
        /// Stops the worker thread and ignores any exception from doing so.
        /// </summary>
        public void Dispose()
        {
            try
            {
                EndThread();
            }
            catch (Exception) { }

        }
    }
}
