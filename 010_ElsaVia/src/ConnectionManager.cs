/*
 * Manages two quote-server channels, each wrapped in an AxMPSC control, and folds their states
 * into one aggregate connection status that is reported to COM listener sinks and to EConnChange
 * subscribers. Connect dials a channel; the control's Connected event sends a logon request, and
 * the logon reply sets the channel online, downloads symbol lists and may warn about expiry. When
 * a channel drops without an explicit Disconnect, its status setter starts a 10-second timer that
 * keeps calling reconnect, moving to the next server address each time, until the channel is
 * online again or reconnection is turned off. Going offline and reconnecting successfully can
 * raise email, sound and SMS alerts, limited to a configured time-of-day window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Cube.Client.MPSNet;
using Cube.KFCLib;


namespace ElsaVia
{
    /// <summary>
    /// Status fields are guarded by lock(this) and the sink list by its own lock. The reconnect
    /// flags are volatile because timer callbacks read them from thread-pool threads.
    /// </summary>
    internal class ConnectionManager : IConnectionManager, IDisposable
    {
        #region construction

        /// <summary>
        /// Stores the collaborators, marks all three statuses offline, hooks the control events and
        /// the OS network-availability event, then starts a background thread that writes a startup
        /// banner once the logger exists. The symbol dictionary passed in is kept by reference and
        /// replaces the field's own empty initializer, so entries added by UpdateDictionary land in
        /// the caller's dictionary.
        /// </summary>
        public ConnectionManager(ElsaViaImpl _master, MPSCLib.AxMPSC _mpcs1, MPSCLib.AxMPSC _mpcs2, Logger _logger, Dictionary<string, string> _symbollist, CCycleQueueSM _queuesubscription, CCycleQueueSM _queuequote)
        {
            m_mpsc1 = _mpcs1;
            m_mpsc2 = _mpcs2;
            m_logger = _logger;
            m_master = _master;
            MQueueSubscription = _queuesubscription;
            MQueueQuote = _queuequote;
            Status = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
            Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
            Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
            _subsribe2events();
            m_symbollistfromserver = _symbollist;
            // Losing network availability closes both channels through ReSetConnection, which
            // leaves reconnection enabled, so the Closed handlers start the retry timers.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(AvailabilityChanged);
            
            
            // Checks up to three times, one second apart, whether the logger exists, and gives up
            // silently after about three seconds. On the first success it logs the assembly's
            // Comments and FileVersion, the refresh and minute-bar settings and the alert
            // configuration, then stops checking.
            var th = new Thread(() =>
            {
                bool waiting = true;
                for (int i = 0; waiting && i < 3; i++)
                {
                    Thread.Sleep(1000);
                    if (m_logger.Exist())
                    {
                        waiting = false;
                        m_logger.LogText(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).Comments + " 版本: " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString());
                        m_logger.LogText(string.Format("畫面更新速度={0}, 台灣分線={1}, TICK組分線={2}", m_master.ConnectionSettings.refresh, m_master.ConnectionSettings.IsTWMinute, m_master.ConnectionSettings.IsMinFromTick));

                        // The alert summary gets the pause-threshold prefix only when at least one
                        // alert channel is enabled, then one clause is appended per enabled
                        // channel; with none enabled an empty line is logged.
                        var x = "";
                        if (m_master.ConnectionSettings.IsEmail || m_master.ConnectionSettings.IsSound || m_master.ConnectionSettings.IsSMS)
                        {
                            x = string.Format("行情暫停 {0} 秒發出警示：", m_master.ConnectionSettings.notifytime);
                        }
                        if (m_master.ConnectionSettings.IsEmail)
                        {
                            x += string.Format("寄送Email至 {0}", m_master.ConnectionSettings.mailid);
                        }

                        if (m_master.ConnectionSettings.IsSound)
                        {
                            x += string.Format("播放 {0} 聲音檔", m_master.ConnectionSettings.soundpath);
                        }
                        if (m_master.ConnectionSettings.IsSMS)
                        {
                            x += string.Format("發送簡訊至 {0} ", m_master.ConnectionSettings.smsnumber);
                        }
                        m_logger.LogText(x);

                    }
                }

            });
            // Background thread, so it does not keep the process alive at shutdown.
            th.IsBackground = true;
            th.Start();


        }
        #endregion

        #region IConnectionManager properties
        /// <summary>
        /// Calls request_server_time, which sets m_server_date to DateTime.UtcNow, before reading
        /// it. A server-time reply parsed by _on_server_date can only show through if it is stored
        /// between those two steps.
        /// </summary>
        public DateTime ServerDate
        {
            get
            {
                request_server_time();
                return DateTime.MinValue != m_server_date ? m_server_date : DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Server time from channel 1's last successful logon reply. DateTime.MinValue means it was
        /// never set, and the getter then falls back to the local UTC clock.
        /// </summary>
        public DateTime ServerDate1
        {
            get
            {
                return DateTime.MinValue != m_server_date1 ? m_server_date1 : DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Same as ServerDate1, for channel 2.
        /// </summary>
        public DateTime ServerDate2
        {
            get
            {
                return DateTime.MinValue != m_server_date2 ? m_server_date2 : DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Reconnect counter for channel 1; ChangeIp passes it as the address index and then
        /// increments it.
        /// </summary>
        public int Ccount1
        {
            get
            {
                return reconnected_num1;
            }
        }
        public int Ccount2
        {
            get
            {
                return reconnected_num2;
            }
        }
        /// <summary>
        /// Static, so the counters are shared by every ConnectionManager in the process and outlive
        /// any single instance. Both start at 1 and grow by one on each reconnect attempt.
        /// </summary>
        private static int reconnected_num1 = 1;
        private static int reconnected_num2 = 1;
        public Dictionary<fenviviaBase.Instrument, int> m_SymbolOpenBarTime = new Dictionary<fenviviaBase.Instrument, int>();
        /// <summary>
        /// Maps the three known states to log text. Any other enum value throws ArgumentException,
        /// which would propagate out of the status setters that call this.
        /// </summary>
        private static string ConnectionStatus2String(IxteTo.DataFeeds.ConnectionStatus _val)
        {
            switch (_val)
            {
                case IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING:
                    return "Connecting ...";
                case IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE:
                    return "Online.";
                case IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE:
                    return "Offline.";
                default:
                    throw new ArgumentException("Unknown ConnectionStatus:" + _val);
            }
        }
        /// <summary>
        /// True only when the aggregate status is online, which the channel setters produce when at
        /// least one channel is online.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE == Status;
            }
        }
        /// <summary>
        /// Aggregate status, assigned by the Status1 and Status2 setters from the two channel
        /// states.
        /// </summary>
        private IxteTo.DataFeeds.ConnectionStatus Status
        {
            get
            {
                lock (this)
                {
                    return m_conn_status;
                }
            }
            // The old value is swapped under lock(this). Logging, alerts and sink notification run
            // outside the lock so listener callbacks do not hold it.
            set
            {
                IxteTo.DataFeeds.ConnectionStatus prev_status;
                lock (this)
                {
                    prev_status = m_conn_status;
                    m_conn_status = value;
                }
                // Only a real transition logs, raises EConnChange with channel 0 and may send
                // alerts.
                if (prev_status != value)
                {
                    Logger.LogText(ConnectionStatus2String(value));
                    bool _val = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE == value;
                    // ao is the delegate behind EConnChange. It receives whether the aggregate is
                    // online and channel number 0; the channel setters pass 1 or 2 instead.
                    ao.Invoke(_val, 0);
                    // Alerts fire only on a transition to offline, and only while the current
                    // clock time falls inside a configured validsession range or when no range is
                    // configured.
                    if (IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == value && SetTimerToAlertValid(DateTime.Now))
                    {
                        // x builds the log line from the master's current settings, while the
                        // alerts themselves are sent with m_params as last assigned by Connect or
                        // reconnect.
                        var x = "";
                        if (m_master.ConnectionSettings.IsEmail || m_master.ConnectionSettings.IsSound || m_master.ConnectionSettings.IsSMS)
                        {
                            x = "行情斷線：";
                        }
                        if (m_master.ConnectionSettings.IsEmail)
                        {
                            x += string.Format("寄送Email至 {0}", m_master.ConnectionSettings.mailid);
                            Utils.SendEmail(m_params.mailid, m_params.mailpw, m_params.mailip, m_params.mailport, m_params.IsSSL, 1, "MC行情斷線：", string.Format("行情於 {0} 斷線", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
                        }

                        if (m_master.ConnectionSettings.IsSound)
                        {
                            x += string.Format("播放 {0} 聲音檔", m_master.ConnectionSettings.soundpath);
                            Utils.PlayWAV(m_params.soundpath, false);
                        }
                        if (m_master.ConnectionSettings.IsSMS)
                        {
                            x += string.Format("發送簡訊至 {0} ", m_master.ConnectionSettings.smsnumber);
                            Utils.SendSMS(m_params.smsid, m_params.smspw, m_params.smsnumber, string.Format("行情於 {0} 斷線", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
                        }
                        m_logger.LogText(x);

                    }

                }


                // Sinks are notified on every assignment, including one that leaves the status
                // unchanged, for example when a channel setter recomputes an aggregate that was
                // already online.
                _on_status_change();
            }
        }
        /// <summary>
        /// Per-channel status for connection 1. Its setter drives reconnection and recomputes the
        /// aggregate Status.
        /// </summary>
        private IxteTo.DataFeeds.ConnectionStatus Status1
        {
            get
            {
                lock (this)
                {
                    return m_conn_status1;
                }
            }
            set
            {
                IxteTo.DataFeeds.ConnectionStatus prev_status;
                lock (this)
                {
                    prev_status = m_conn_status1;
                    m_conn_status1 = value;
                }
                if (prev_status != value)
                {
                    Logger.LogText("Connection 1, " + ConnectionStatus2String(value));
                    // Going offline records the disconnect time and starts the reconnect timer
                    // unless Disconnect set m_dont_reconnect1. An offline transition does not
                    // raise EConnChange for the channel; the aggregate setter reports it.
                    if (IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == value)
                    {
                        if (!m_dont_reconnect1)
                        {
                            m_disconnectTime1 = DateTime.Now;
                            _start_reconnect(m_mpsc1);
                        }
                    }
                    else
                    {
                        // Connecting or online raises EConnChange with channel 1 and a flag that
                        // is true only for online.
                        bool _val = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE == value;
                        ao.Invoke(_val, 1);
                    }

                    // Aggregate rule: online if either channel is online, else connecting if
                    // either is connecting, else offline. Example: channel 1 offline and channel 2
                    // connecting gives connecting; both offline gives offline.
                    if (Status1 == IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE ||
                        Status2 == IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE
                    )
                    {
                        Status = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE;
                    }
                    else if (Status1 == IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING ||
                        Status2 == IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING
                    )
                    {
                        Status = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                    }
                    else if (IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == Status1 &&
                        IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == Status2
                        )
                    {
                        Status = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of Status1 for connection 2, reporting channel 2 to EConnChange and checking
        /// m_dont_reconnect2.
        /// </summary>
        private IxteTo.DataFeeds.ConnectionStatus Status2
        {
            get
            {
                lock (this)
                {
                    return m_conn_status2;
                }
            }
            set
            {
                IxteTo.DataFeeds.ConnectionStatus prev_status;
                lock (this)
                {
                    prev_status = m_conn_status2;
                    m_conn_status2 = value;
                }
                if (prev_status != value)
                {
                    Logger.LogText("Connection 2, " + ConnectionStatus2String(value));
                    // Same reconnect and notification rules as Status1, using the channel 2 timer,
                    // flag and disconnect time.
                    if (IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == value)
                    {
                        if (!m_dont_reconnect2)
                        {
                            m_disconnectTime2 = DateTime.Now;
                            _start_reconnect(m_mpsc2);
                        }
                    } 
                    else
                    {
                        bool _val = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE == value;
                        ao.Invoke(_val, 2);
                    }

                    // Same aggregate rule as in Status1. Each setter recomputes it, so the channel
                    // that changes last determines the aggregate.
                    if (Status1 == IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE ||
                        Status2 == IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE
                    )
                    {
                        Status = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE;
                    }
                    else if (Status1 == IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING ||
                        Status2 == IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING
                    )
                    {
                        Status = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                    }
                    else if (IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == Status1 &&
                        IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE == Status2
                        )
                    {
                        Status = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                }
            }
        }
        public Logger Logger
        {
            get
            {
                return m_logger;
            }
        }
        /// <summary>
        /// When true, logon uses the DOM logon strings and forced-logoff system messages are
        /// ignored.
        /// </summary>
        public bool DOMconnection = false;
        #endregion


        #region internals

        /// <summary>
        /// Queues handed in by the constructor and exposed publicly; this class only holds them.
        /// </summary>
        public CCycleQueueSM MQueueSubscription;
        public CCycleQueueSM MQueueQuote;
        /// <summary>
        /// DateTime.MinValue is the not-received marker for all three server times.
        /// </summary>
        private DateTime m_server_date = DateTime.MinValue;
        private DateTime m_server_date1 = DateTime.MinValue;
        private DateTime m_server_date2 = DateTime.MinValue;
        /// <summary>
        /// Cleared once symbol lists have been requested, or once logon was refused, so later
        /// logons on the channel skip the download.
        /// </summary>
        public bool NeedRequestSymbol1 = true;
        public bool NeedRequestSymbol2 = true;
        /// <summary>
        /// Holds account|pws from the last logon rejected with a credential error code.
        /// Connect(int) refuses to dial while the settings still hold that pair, and any successful
        /// logon clears it.
        /// </summary>
        private string m_error_account = "";
        /// <summary>
        /// Custom accessors update ao without a lock. Each builds the combined delegate,
        /// compare-and-swaps it in, and retries if another thread replaced ao between the read and
        /// the swap.
        /// </summary>
        public event TConnectionChange EConnChange
        {
            add
            {
                TConnectionChange Tem = ao;
                TConnectionChange Com;
                do
                {
                    Com = Tem;
                    TConnectionChange newCom = (TConnectionChange)Delegate.Combine(Com,
                        value);
                    // CompareExchange returns the value it found. If that differs from the
                    // snapshot Com, another add or remove won, and the loop rebuilds from the
                    // newer delegate.
                    Tem = System.Threading.Interlocked.CompareExchange(ref ao, newCom, Com);
                } while ((object)Tem != (object)Com);
            }
            remove
            {
                TConnectionChange Tem = ao;
                TConnectionChange Com;
                do
                {
                    Com = Tem;
                    TConnectionChange newCom = (TConnectionChange)Delegate.Remove(Com,
                        value);
                    Tem = System.Threading.Interlocked.CompareExchange(ref ao, newCom, Com);
                } while ((object)Tem != (object)Com);
            }
        }

        #region Reconnect
        /// <summary>
        /// Regaining the network is only logged, because the running reconnect timers redial on
        /// their own; losing it closes both channels.
        /// </summary>
        private void AvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                m_logger.LogText("已連線至網際網路");
            }
            else
            {
                ReSetConnection(1);
                ReSetConnection(2);
            }      
        }
        /// <summary>
        /// Starts the 10-second retry timer for the channel identified by the control's id; ids
        /// other than 1 and 2 are ignored. A timer that is already enabled is left alone, so
        /// repeated offline transitions do not start a second one.
        /// </summary>
        private void _start_reconnect(MPSCLib.AxMPSC _mpsc)
        {
            switch (_mpsc.id)
            {
                case 1:
                    if (m_ReconnectTimer1 == null)
                    {
                        // System.Timers.Timer repeats by default, so Elapsed fires every 10
                        // seconds on a thread-pool thread until the handler stops it.
                        m_ReconnectTimer1 = new System.Timers.Timer(10000);
                    }
                    if (!m_ReconnectTimer1.Enabled)
                    {
                        // Each tick ends the timer once the channel is online and sends
                        // reconnect-success alerts inside the valid window. It also ends the
                        // timer, without retrying, if Disconnect has disabled reconnection.
                        // Otherwise it tries reconnect again.
                        m_ReconnectTimer1.Elapsed += (object e, System.Timers.ElapsedEventArgs s) =>
                        {
                            if (Status1 == IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE)
                            {
                                // The field is set to null after disposal so the next offline
                                // transition creates a fresh timer carrying a single handler.
                                m_ReconnectTimer1.Stop();
                                m_ReconnectTimer1.Dispose();
                                m_ReconnectTimer1 = null;
                                // Success alerts quote both the stored disconnect time and the
                                // current time, in invariant yyyy/MM/dd HH:mm:ss format.
                                if ((SetTimerToAlertValid(DateTime.Now) && (m_params.IsEmail || m_params.IsSound || m_params.IsSMS)))
                                {
                                    m_logger.LogText("Connection 1, 送出斷線重連成功通知");

                                    if (m_params.IsEmail)
                                    {
                                        Utils.SendEmail(m_params.mailid, m_params.mailpw, m_params.mailip, m_params.mailport, m_params.IsSSL, 1, "MC行情斷線重連成功：", string.Format("Connection 1 在 {0} 斷線，已於 {1} 重連成功", m_disconnectTime1.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
                                    }

                                    if (m_params.IsSound) 
                                    {
                                        Utils.PlayWAV(m_params.soundpath, false);
                                    }
                                        if (m_params.IsSMS)
                                    {
                                        Utils.SendSMS(m_params.smsid, m_params.smspw, m_params.smsnumber, string.Format("Connection 1 在 {0} 斷線，已於 {1} 重連成功", m_disconnectTime1.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
                                    }
                                }
                            }
                            else if (m_dont_reconnect1)
                            {
                                m_ReconnectTimer1.Stop();
                                m_ReconnectTimer1.Dispose();
                                m_ReconnectTimer1 = null;
                            }
                            else
                            {
                                reconnect(_mpsc.id);
                            }
                        };
                        m_ReconnectTimer1.Start();
                    }
                    break;
                case 2:
                    // Same lifecycle as the channel 1 timer, using Status2, m_dont_reconnect2 and
                    // m_disconnectTime2.
                    if (m_ReconnectTimer2 == null)
                    {
                        m_ReconnectTimer2 = new System.Timers.Timer(10000);
                    }
                    if (!m_ReconnectTimer2.Enabled)
                    {
                        m_ReconnectTimer2.Elapsed += (object e, System.Timers.ElapsedEventArgs s) =>
                        {
                            if (Status2 == IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE)
                            {
                                m_ReconnectTimer2.Stop();
                                m_ReconnectTimer2.Dispose();
                                m_ReconnectTimer2 = null;
                                // Channel 2 success alerts pass 2 to SendEmail where channel 1
                                // passes 1.
                                if (SetTimerToAlertValid(DateTime.Now) && (m_params.IsEmail || m_params.IsSound || m_params.IsSMS))
                                {
                                    m_logger.LogText("Connection 2, 送出斷線重連成功通知");

                                    if (m_params.IsEmail)
                                    {
                                        Utils.SendEmail(m_params.mailid, m_params.mailpw, m_params.mailip, m_params.mailport, m_params.IsSSL, 2, "MC行情斷線重連成功：", string.Format("Connection 2 在 {0} 斷線，已於 {1} 重連成功", m_disconnectTime2.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
                                    }
                                    if (m_params.IsSound)
                                    {
                                        Utils.PlayWAV(m_params.soundpath, false);
                                    }
                                    if (m_params.IsSMS)
                                    {
                                        Utils.SendSMS(m_params.smsid, m_params.smspw, m_params.smsnumber, string.Format("Connection 2 在 {0} 斷線，已於 {1} 重連成功", m_disconnectTime2.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)));
                                    }
                                }
                            } 
                            else if (m_dont_reconnect2)
                            {
                                m_ReconnectTimer2.Stop();
                                m_ReconnectTimer2.Dispose();
                                m_ReconnectTimer2 = null;
                            }
                            else
                            {
                                reconnect(_mpsc.id);
                            }
                        };
                        m_ReconnectTimer2.Start();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Moves a channel to its next server address. Vender2IpPort writes the channel's ip, port
        /// and client from the vendor address list using the current reconnect counter, and then
        /// the static counter is incremented. Example: on channel 1's first reconnect, counter 1
        /// selects the address and then becomes 2, so the next attempt asks for index 2.
        /// </summary>
        private void ChangeIp(int _id)
        {
            if (1 == _id)
            {
                int x = reconnected_num1;
                ConnectionParams.Vender2IpPort(m_params.VenderAddresses, _id, x, out m_params.ip1, out m_params.port1, out m_params.client1);
                x++;
                reconnected_num1 = x;
            }
            if (2 == _id)
            {
                int x = reconnected_num2;
                ConnectionParams.Vender2IpPort(m_params.VenderAddresses, _id, x, out m_params.ip2, out m_params.port2, out m_params.client2);
                x++;
                reconnected_num2 = x;
            }
        }
        /// <summary>
        /// One retry attempt, run from the reconnect timer under lock(this). It redials only when
        /// the control reports not connected and reconnection is still allowed. It reloads
        /// settings, refreshes the access ID when kwaylogoncheck is set, switches address through
        /// ChangeIp, then connects with a 10000 timeout.
        /// </summary>
        private void reconnect(int _id)
        {
            lock (this)
            {
                // A configured sound file plays on every attempt, whether or not this tick
                // actually redials.
                if (m_params.soundpath != "") 
                {
                    Utils.PlayWAV(m_params.soundpath, false);
                }
                if (_id == m_mpsc1.id)
                {
                    if (!m_mpsc1.Ocx.IsConnect && !m_dont_reconnect1)
                    {
                        m_params = m_master.ConnectionSettings;
                        if (m_params.kwaylogoncheck)
                        {
                            m_params.GetAccessID();
                        }
                        ChangeIp(_id);
                        m_dont_reconnect1 = false;
                        // Setting connecting before Connect lets the aggregate show connecting
                        // while the dial is in progress.
                        Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                        Logger.LogText("Connection 1, Re" + ConnectionStatus2String(IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING) + m_params.Ip1);
                        // Unlike Connect(int), a false return here does not mark the channel
                        // offline; the timer simply tries again on its next tick.
                        m_mpsc1.Ocx.Connect(m_params.Ip1, (int)m_params.Port1, 10000);
                    }
                } 
                else if (_id == m_mpsc2.id)
                {
                    if (!m_mpsc2.Ocx.IsConnect && !m_dont_reconnect2)
                    {
                        m_params = m_master.ConnectionSettings;
                        if (m_params.kwaylogoncheck)
                        {
                            m_params.GetAccessID();
                        }
                        ChangeIp(_id);
                        m_dont_reconnect2 = false;
                        Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                        Logger.LogText("Connection 2, Re" + ConnectionStatus2String(IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING) + m_params.Ip2);
                        m_mpsc2.Ocx.Connect(m_params.Ip2, (int)m_params.Port2, 10000);
                    }
                }
            }
        }

        private System.Timers.Timer m_ReconnectTimer1, m_ReconnectTimer2, m_CheckConnectTimer1, m_CheckConnectTimer2;
        #endregion

        #region main logic

        /// <summary>
        /// called from ElsaVia.AdviseConnections
        /// </summary>
        /// <param name="_sink"></param>
        public void AddSink(brireDexProxyInterop.ItsConnectionsListener _sink)
        {
            // Sinks are COM listeners; adding the same sink twice throws ArgumentException.
            lock (m_conSinks)
            {
                if (-1 != m_conSinks.IndexOf(_sink))
                {
                    throw (new ArgumentException("Sink have been already advised."));
                }
                m_conSinks.Add(_sink);
            }
            // The new sink immediately receives the current aggregate status, outside the list
            // lock.
            _on_status_change(_sink);
        }
        /// <summary>
        /// called from ElsaVia.UnadviseConnections
        /// </summary>
        /// <param name="_sink"></param>
        public void RemoveSink(brireDexProxyInterop.ItsConnectionsListener _sink)
        {
            // Throws ArgumentException for a sink that was never added. Otherwise it releases the
            // sink's COM reference before removing it from the list.
            int idx;
            lock (m_conSinks)
            {
                idx = m_conSinks.IndexOf(_sink);
                if (0 > idx)
                {
                    throw (new ArgumentException("Sink haven't been advised."));
                }
                Utils.ReleaseComRef(m_conSinks[idx]);
                m_conSinks.RemoveAt(idx);
            }
        }
        /// <summary>
        /// Dials one channel using settings freshly read from the master. It returns without
        /// dialing if the current account and password pair was last rejected by the server, or if
        /// the channel's control already reports connected.
        /// </summary>
        public void Connect(int _id)
        {
            lock (this)
            {
                m_params = m_master.ConnectionSettings;

                // Example: after a logon refused with code S02, m_error_account holds that pair,
                // and every Connect(int) returns here until the settings carry a different account
                // or password.
                if ((string.Format("{0}|{1}", m_params.account, m_params.pws) == m_error_account))
                {
                    return;
                }

                if (_id == 1)
                {
                    if (m_mpsc1.Ocx.IsConnect)
                    {
                        return;
                    }
                    if (m_params.kwaylogoncheck)
                    {
                        m_params.GetAccessID();
                    }
                    // Clearing the flag re-enables automatic reconnection after an earlier
                    // Disconnect.
                    m_dont_reconnect1 = false;
                    Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                    Logger.LogText("Connection 1, " + ConnectionStatus2String(IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING) + m_params.Ip1);
                    // A false return from Connect marks the channel offline, which starts the
                    // reconnect timer because reconnection was just enabled.
                    if (!m_mpsc1.Ocx.Connect(m_params.Ip1, (int)m_params.Port1, 10000))
                    {
                        Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                }

                if (_id == 2)
                {
                    if (m_mpsc2.Ocx.IsConnect)
                    {
                        return;
                    }
                    if (m_params.kwaylogoncheck)
                    {
                        m_params.GetAccessID();
                    }
                    m_dont_reconnect2 = false;
                    Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                    Logger.LogText("Connection 2, " + ConnectionStatus2String(IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING) + m_params.Ip2);
                    if (!m_mpsc2.Ocx.Connect(m_params.Ip2, (int)m_params.Port2, 10000))
                    {
                        Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }  
                }
            }
        }
        /// <summary>
        /// Dials each channel that is not already connected. It skips the rejected-credential check
        /// and the access ID refresh that Connect(int) performs.
        /// </summary>
        public void Connect()
        {
            lock(this)
            {
                if (!m_mpsc1.Ocx.IsConnect)
                {
                    m_params = m_master.ConnectionSettings;
                    m_dont_reconnect1 = false;
                    Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                    if(!m_mpsc1.Ocx.Connect(m_params.Ip1, (int)m_params.Port1, 10000)) {
                        Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                }
                if (!m_mpsc2.Ocx.IsConnect)
                {
                    m_params = m_master.ConnectionSettings;
                    m_dont_reconnect2 = false;
                    Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_CONNECTING;
                    if (!m_mpsc2.Ocx.Connect(m_params.Ip2, (int)m_params.Port2, 10000))
                    {
                        Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                }
            }
        }
        /// <summary>
        /// Closes a channel's control without touching m_dont_reconnect, so the Closed handler
        /// marks it offline and the reconnect timer takes over. Any id other than 1 or 2 resets
        /// both channels.
        /// </summary>
        public void ReSetConnection(int _id)
        {
            lock (this)
            {
                if (1 == _id)
                {
                    if (m_mpsc1.Ocx.IsConnect)
                    {
                        m_mpsc1.Ocx.Close();
                    }
                }
                else if (2 == _id)
                {
                    if (m_mpsc2.Ocx.IsConnect)
                    {
                        m_mpsc2.Ocx.Close();
                    }
                }
                else
                {
                    if (m_mpsc1.Ocx.IsConnect)
                    {
                        m_mpsc1.Ocx.Close();
                    }
                    if (m_mpsc2.Ocx.IsConnect)
                    {
                        m_mpsc2.Ocx.Close();
                    }
                }
                
            }
        }
        /// <summary>
        /// called from ElsaVia.Disconnect
        /// </summary>
        public void Disconnect(int _id)
        {
            // Order matters here. The no-reconnect flag is set before the status goes offline and
            // before Close, so neither this offline transition nor the one from the Closed event
            // starts a reconnect timer, and any running timer stops on its next tick.
            lock (this)
            {
                if (1 == _id)
                {
                    m_dont_reconnect1 = true;
                    Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;

                    if (m_mpsc1.Ocx.IsConnect)
                    {
                        m_mpsc1.Ocx.Close();
                    }
                }
                else if (2 == _id)
                {
                    m_dont_reconnect2 = true;
                    Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    if (m_mpsc2.Ocx.IsConnect)
                    {
                        m_mpsc2.Ocx.Close();
                    }
                }
                else
                {
                    // With an id other than 1 or 2, both channels are disabled and the aggregate
                    // Status is set offline directly. The per-channel statuses change only when
                    // the Closed events arrive.
                    m_dont_reconnect1 = true;
                    m_dont_reconnect2 = true;
                    Status = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;

                    if (m_mpsc1.Ocx.IsConnect)
                    {
                        m_mpsc1.Ocx.Close();
                    }

                    if (m_mpsc2.Ocx.IsConnect)
                    {
                        m_mpsc2.Ocx.Close();
                    }
                }
                
            }
        }
        /// <summary>
        /// Downloads one symbol category synchronously through the channel's control, with a 5000
        /// timeout and a request body setting 901 to the category, then writes a successful reply
        /// to the category's cache file. Channel 1 clears NeedRequestSymbol1 whether or not the
        /// request succeeded.
        /// </summary>
        public void RequestSymbolList(int _id,string _catgory)
        {
            uint requestid = 0;
            lock(this)
            {
                if (_id == 1)
                {
                    Cube.Client.MPSNet.MPSResponseItem r1 = m_mpsc1.Request("Quot:Symbol", requestid, string.Format("901={0}", _catgory), 5000);
                    NeedRequestSymbol1 = false;
                    if (r1.IsSuccess)
                    {
                        lock (this)
                        {
                            UpdateSymbolList(_catgory, r1.DataString);
                        }

                    }
                }

                if (_id == 2)
                {
                    Cube.Client.MPSNet.MPSResponseItem r2 = m_mpsc2.Request("Quot:Symbol", requestid, string.Format("901={0}", _catgory), 5000);
                    if (r2.IsSuccess)
                    {
                        lock (this)
                        {
                            UpdateSymbolList(_catgory, r2.DataString);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Replaces a category's cache file with the raw reply text. The file is named Symbol, plus
        /// the category, plus .txt, in the ConnectionParams directory; category S gives
        /// SymbolS.txt.
        /// </summary>
        public void UpdateSymbolList(string _catgory, string _data)
        {
            string filename;
            lock (this)
            {
                filename = string.Format("{0}{1}{2}{3}", ConnectionParams._get_dir_name(), "\\Symbol", _catgory, ".txt");
                // The file is deleted before writing, so a failed write leaves no file, which
                // NeedDownloadSymbolList treats as needing a download.
                if (File.Exists(filename)) { File.Delete(filename); }
                File.WriteAllText(filename, _data);
            }
        }
        /// <summary>
        /// True when the category's cache file is missing or was last written on a different local
        /// calendar day. As long as writes succeed, each category is therefore fetched at most once
        /// per day.
        /// </summary>
        public bool NeedDownloadSymbolList(string _catgory)
        {
            lock (this)
            {
                var filename = string.Format("{0}{1}{2}{3}", ConnectionParams._get_dir_name(), "\\Symbol", _catgory, ".txt");
                if (!File.Exists(filename))
                {
                    return true;
                }
                var filedate = File.GetLastWriteTime(filename);
                // Comparing the formatted yyyy/MM/dd strings compares dates only and ignores the
                // time of day.
                if (filedate.ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo) != DateTime.Now.ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Rebuilds the symbol dictionary from the cached SymbolR.txt; nothing happens when that
        /// file does not exist.
        /// </summary>
        public void UpdateDictionary()
        {
            string filename = string.Format("{0}{1}{2}{3}", ConnectionParams._get_dir_name(), "\\Symbol", "R", ".txt");
            if (File.Exists(filename))
            {
                string _data = File.ReadAllText(filename);
                UpdateDictionary(_data);
            }
        }

        /// <summary>
        /// Parses category R symbol text into m_symbollistfromserver. Each line is tab-separated:
        /// the first field supplies a value kept as dot, the second supplies the prefix and code
        /// used in keys, and every field whose last dot-separated part is a four-character integer
        /// is a contract. Each contract is stored under a running index key and under its own
        /// fourth dot segment, both mapping to the contract text and dot.
        /// </summary>
        public void UpdateDictionary(string _data)
        {
            var values = _data.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var _item in values)
            {
                string lineofsymbol = _item.Trim(new char[] { '\r' });
                var sb = lineofsymbol.Split(new char[] { '\t' });
                var tradeunit = sb[1].Split(new char[] { '.' });
                // dot is the third |-separated part of the first field when there are exactly
                // three parts, otherwise 1. It is then forced to 1 when its text starts with 1 or
                // when it is zero. Example: a first field ending in |0.5 keeps 0.5, while |10 or
                // |100 becomes 1.
                var dot = sb[0].Split(new char[] { '|' }).Length == 3 ? double.Parse(sb[0].Split(new char[] { '|' })[2]) : 1;
                dot = dot.ToString().StartsWith("1") ? 1 : dot;
                dot = dot == 0 ? 1 : dot;
                // jj is the running contract index within the line, starting at 1; oi receives the
                // integer parses.
                int jj = 1;
                int oi = 0;

                foreach (var item in sb)
                {
                    // The comparison is by text, so the first field is skipped, and so is any
                    // later field identical to it.
                    if (item != sb[0])
                    {
                        var i = item.Trim();
                        var ii = i.Split(new char[] { '.' });
                        // Only fields whose final dot segment is a four-character integer count as
                        // contracts. Other fields are ignored and do not advance jj.
                        if (0 < item.Length && int.TryParse(ii[ii.Length - 1], out oi) && ii[ii.Length - 1].Length == 4)
                        {
                            // The index key is prefix.code.jj. Example: if the second field splits
                            // into F, x, GC and more, the first contract is keyed F.GC.1. An
                            // existing key is replaced instead of throwing.
                            KeyValuePair<string, string> n = new KeyValuePair<string, string>(string.Format("{0}.{1}.{2}", tradeunit[0], tradeunit[2], jj), string.Format("{0}|{1}", i, dot));
                            if (!m_symbollistfromserver.ContainsKey(n.Key))
                            {
                                m_symbollistfromserver.Add(n.Key, n.Value);
                            }
                            else
                            {
                                m_symbollistfromserver.Remove(n.Key);
                                m_symbollistfromserver.Add(n.Key, n.Value);
                            }

                            // Whether jj advances depends on the product code, so a contract can
                            // share its index with the next one. Example for GC: a contract ending
                            // 2302 has an even last digit, so jj goes from 1 to 2. A following
                            // 2303 is stored at 2 but is odd, so the contract after it also gets 2
                            // and overwrites that entry.
                            switch (tradeunit[2])
                            {
                                case "GC"://國際金 ex國際金02   202302
                                case "ZG"://微黃金
                                case "YG"://小黃金
                                case "XG"://迷你金
                                    if (int.TryParse(i.Substring(i.Length - 1), out oi))
                                    {
                                        if (oi % 2 == 0)
                                        {
                                            jj++;
                                        }
                                    }
                                    break;
                                // For this group the last two digits decide: an odd value below
                                // 10, or exactly 12, advances jj. Example: a contract ending 2303
                                // gives 3 and advances; one ending 2304 gives 4 and does not.
                                case "SV"://白金
                                case "ZI"://微白銀
                                case "YI"://小白銀
                                case "HG"://電銅
                                    if (int.TryParse(i.Substring(i.Length - 2), out oi))
                                    {
                                        if (oi < 10 && oi % 2 == 1)
                                        {
                                            jj++;
                                        }
                                        if (oi == 12)
                                        {
                                            jj++;
                                        }
                                    }
                                    break;
                                // Advances jj only when the last two digits are a multiple of 3,
                                // such as 03, 06, 09 or 12.
                                case "EN"://EN能源
                                    if (int.TryParse(i.Substring(i.Length - 2), out oi))
                                    {
                                        if (oi % 3 == 0)
                                        {
                                            jj++;
                                        }
                                    }
                                    break;
                                case "HI"://恒生1106 已轉換為08
                                case "MCH"://小恒生ex恒生1105
                                    if (int.TryParse(i.Substring(i.Length - 2), out oi))
                                    {
                                        if (oi != 1105)
                                        {
                                            jj++;
                                        }
                                    }

                                    break;
                                // Any other product code advances jj after every contract, giving
                                // indexes 1, 2, 3 in line order.
                                default:
                                    jj++;
                                    break;
                            }

                            // The second key uses the contract's fourth dot segment instead of the
                            // index, so a contract needs at least four segments. With fewer,
                            // IndexOutOfRangeException ends the parse of the remaining text.
                            n = new KeyValuePair<string, string>(string.Format("{0}.{1}.{2}", tradeunit[0], tradeunit[2], ii[3]), string.Format("{0}|{1}", i, dot));

                            if (!m_symbollistfromserver.ContainsKey(n.Key))
                            {
                                m_symbollistfromserver.Add(n.Key, n.Value);
                            }
                            else
                            {
                                m_symbollistfromserver.Remove(n.Key);
                                m_symbollistfromserver.Add(n.Key, n.Value);
                            }
                        }
                    }
                }
            }
        }
        #region check connection
        /// <summary>
        /// Volatile because reconnect timer callbacks on thread-pool threads read them. Disconnect
        /// sets them; Connect and reconnect clear them.
        /// </summary>
        private volatile bool m_dont_reconnect1 = false;
        private volatile bool m_dont_reconnect2 = false;

        /// <summary>
        /// Runs when channel 1's control reports the socket connected. It sends the signon request,
        /// whose reply arrives in _on_responce_impl under LogonID.
        /// </summary>
        private void _on_connect1(object sender, System.EventArgs e)
        {
            Logger.LogText(string.Format("Connection 1, Logon ... ({0})", m_params.LogString1));
            if (DOMconnection)
            {
                // While kwaylogoncheck is on and the logon string is empty, it keeps requesting an
                // access ID, stopping early with a log line once Account is empty. The request is
                // then sent with whatever string is present.
                while(m_params.kwaylogoncheck && m_params.LogonStringDOM1 == "")
                {
                    Logger.LogText("Connection 1, LogonDOM String Empty");
                    m_params.GetAccessID();
                    if (m_params.Account == "")
                    {
                        Logger.LogText("Account is null");
                        break;
                    }
                }
                m_mpsc1.Request("Logon:Signon", LogonID, m_params.LogonStringDOM1);
            }
            else
            {
                while (m_params.kwaylogoncheck && m_params.LogonString1 == "")
                {
                    Logger.LogText("Connection 1, Logon String Empty");
                    m_params.GetAccessID();
                    if (m_params.Account == "")
                    {
                        Logger.LogText("Account is null");
                        break;
                    }
                }
                m_mpsc1.Request("Logon:Signon", LogonID, m_params.LogonString1);
            }
            




        }
        /// <summary>
        /// Channel 2 counterpart of _on_connect1, using the second logon strings.
        /// </summary>
        private void _on_connect2(object sender, System.EventArgs e)
        {
            Logger.LogText(string.Format("Connection 2, Logon ... ({0})", m_params.LogString2));
            if (DOMconnection)
            {
                while (m_params.kwaylogoncheck && m_params.LogonStringDOM2 == "")
                {
                    Logger.LogText("Connection 2, LogonDOM String Empty");
                    m_params.GetAccessID();
                    if (m_params.Account == "")
                    {
                        Logger.LogText("Account is null");
                        break;
                    }
                }
                m_mpsc2.Request("Logon:Signon", LogonID, m_params.LogonStringDOM2);
            }
            else
            {
                while (m_params.kwaylogoncheck && m_params.LogonString2 == "")
                {
                    Logger.LogText("Connection 2, Logon String Empty");
                    m_params.GetAccessID();
                    if (m_params.Account == "")
                    {
                        Logger.LogText("Account is null");
                        break;
                    }
                }
                m_mpsc2.Request("Logon:Signon", LogonID, m_params.LogonString2);
            }
        }
        /// <summary>
        /// The control's Closed event marks the channel offline, which starts the reconnect timer
        /// unless Disconnect disabled it.
        /// </summary>
        private void _on_close1(Object sender, MPSClosedEventArgs e)
        {
            Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
        }
        private void _on_close2(Object sender, MPSClosedEventArgs e)
        {
            Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
        }
        /// <summary>
        /// Static readonly initializers run in declaration order, so the three IDs are drawn from
        /// Utils.IDGenerator once per process, in this order.
        /// </summary>
        private static readonly uint LogonID = Utils.IDGenerator.ID;
        private static readonly uint ServerTimeID = Utils.IDGenerator.ID;
        private static readonly uint RequestSymbolID = Utils.IDGenerator.ID;
        /// <summary>
        /// Dispatches replies from either channel by request ID. id is the channel number, 1 or 2,
        /// added by the wrapper handlers. The branches are independent ifs, so a reply matching
        /// several IDs runs each matching branch.
        /// </summary>
        private void _on_responce_impl(int id, Cube.Client.MPSNet.MPSResponseItem resp)
        {
            if (ServerTimeID == resp.RequestID)
            {
                _on_server_date(resp);
            }
            if (LogonID == resp.RequestID)
            {

                if (resp.IsSuccess)
                {
                    m_error_account = "";
                    // Successful logon data is tab-separated key=value text, with keys matched by
                    // lower-case prefix. cookie keeps everything after its first seven characters,
                    // the length of cookie=.
                    string[] x1 = resp.DataString.Split(new char[] { '\t' });
                    string id_ = null, date = null, time = null, date1 = null, cookie = null;

                    foreach (string b in x1)
                    {
                        if (b.ToLower().StartsWith("id"))
                        {
                            id_ = b.Split(new char[] { '=' })[1];
                        }
                        else if (b.ToLower().StartsWith("date"))
                        {
                            date = b.Split(new char[] { '=' })[1];
                        }
                        else if (b.ToLower().StartsWith("time"))
                        {
                            time = b.Split(new char[] { '=' })[1];
                        }
                        else if (b.ToLower().StartsWith("expirationdate"))
                        {
                            date1 = b.Split(new char[] { '=' })[1];
                        }
                        else if (b.ToLower().StartsWith("cookie"))
                        {
                            cookie = b.Substring(7, b.Length - 7);
                        }
                    }

                    // A success reply without an id is treated as a rejected logon: symbol
                    // downloads are cancelled for the channel, and Disconnect disables its
                    // reconnection.
                    if (string.IsNullOrEmpty(id_))
                    {
                        Logger.LogText(string.Format("Connection {0}, Logon failed. Error message：使用者帳號不得為空白！", id));
                        if (1 == id)
                        {
                            NeedRequestSymbol1 = false;
                        }
                        else
                        {
                            NeedRequestSymbol2 = false;
                        }
                        this.Disconnect(id);
                        if (1 == id)
                        {
                            Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                        }
                        else if (2 == id)
                        {
                            Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                        }
                    }
                    else
                    {
                        // The logged expiry comes from the reply when present, otherwise from
                        // settings, using RFexpirationdate for channel 2.
                        if (date1 != null)
                        {
                            Logger.LogText(string.Format("Connection {0}, Logon success. Expiration Date1 = {1}.", id, date1));
                        }
                        else if (m_params.expirationdate != null)
                        {
                            if (1 == id)
                            {
                                Logger.LogText(string.Format("Connection {0}, Logon success. Expiration Date = {1}.", id, m_params.expirationdate));
                            }
                            else
                            {
                                Logger.LogText(string.Format("Connection {0}, Logon success. RFExpiration Date = {1}.", id, m_params.RFexpirationdate));
                            }
                        }
                        else
                        {
                            Logger.LogText(string.Format("Connection {0}, Logon success.", id));
                        }


                        if (1 == id)
                        {
                            if (date != null && time != null)
                            {
                                // ParseUtils.ExtractDateTime fills the channel's server time from
                                // the reply's date and time fields, which ServerDate1 and
                                // ServerDate2 then expose.
                                ParseUtils.ExtractDateTime(date, time, out m_server_date1);
                            }
                            // Expiry notice, channel 1 only. When the server date plus ten days is
                            // later than the expiry date (taken from the reply, else from
                            // settings), a topmost message box warns that the service is ending.
                            // Example: an expiry seven days after the server date triggers it; one
                            // fifteen days after does not.
                            if (!string.IsNullOrEmpty(date) && !string.IsNullOrEmpty(date1) && Convert.ToDateTime(date).AddDays(10) > Convert.ToDateTime(date1))
                            {
                                TopMostMessageBox.Show("國內行情服務到期通知\n\n" + "您的行情服務將於  " + date1 + "  到期\n【請盡速訂購續約，以免影響交易】" + "\n\n" + m_params.contactcompanyinfo, m_params.contactcompany, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else if (!string.IsNullOrEmpty(date) && !string.IsNullOrEmpty(m_params.expirationdate))
                            {
                                var thedate = Convert.ToDateTime(date);
                                if (thedate.AddDays(10) > Convert.ToDateTime(m_params.expirationdate))
                                {
                                    TopMostMessageBox.Show("國內行情服務到期通知\n\n" + "您的行情服務將於  " + m_params.expirationdate + "  到期\n【請盡速訂購續約，以免影響交易】" + "\n\n" + m_params.contactcompanyinfo, m_params.contactcompany, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                        }
                        else
                        {
                            if (date != null && time != null)
                            {
                                ParseUtils.ExtractDateTime(date, time, out m_server_date2);
                            }
                        }

                        if (date != null)
                        {
                            // Any reply carrying a date writes the account details and that date
                            // to the registry through CodeLib.SaveAccountInfo2Reg.
                            CodeLib.SaveAccountInfo2Reg(m_params.RegPath, m_params.key, m_params.account, m_params.pws, date);
                        }

                        // Channel 1 downloads categories S, I, F and O only where today's cache
                        // file is missing. Channel 2 always requests R while its flag is set.
                        if (1 == id && NeedRequestSymbol1)
                        {
                            if (NeedDownloadSymbolList("S"))
                            {
                                RequestSymbolList(1, "S");
                            }
                            if (NeedDownloadSymbolList("I"))
                            {
                                RequestSymbolList(1, "I");
                            }
                            if (NeedDownloadSymbolList("F"))
                            {
                                RequestSymbolList(1, "F");
                            }
                            if (NeedDownloadSymbolList("O"))
                            {
                                RequestSymbolList(1, "O");
                            }
                        }
                        if (2 == id && NeedRequestSymbol2)
                        {
                            RequestSymbolList(2, "R");
                        }

                        // Setting online last lets the reconnect timer see the channel as online
                        // on its next tick and send any success alert.
                        if (1 == id)
                        {
                            Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE;
                        } 
                        else if (2 == id)
                        {
                            Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_ONLINE;
                        }
                    }
                }
                else
                {
                    // Failure text is split on square brackets, so a message starting with [S02]
                    // yields S02 as the first token.
                    string[] sb = resp.ErrorMessage.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                    // These four codes mark the credentials as refused: the pair is remembered in
                    // m_error_account, symbol downloads are cancelled and the channel's
                    // reconnection is disabled. Other failures only mark the channel offline, so
                    // the reconnect timer keeps retrying.
                    if (sb[0] == "D01" || sb[0] == "S02" || sb[0] == "S04" || sb[0] == "S07")
                    {
                        Logger.LogText(string.Format("Connection {0}, Logon failed. Error message: {1}", id, resp.ErrorMessage));
                        m_error_account = string.Format("{0}|{1}", m_params.account, m_params.pws);
                        if (1 == id)
                        {
                            NeedRequestSymbol1 = false;
                        }
                        else
                        {
                            NeedRequestSymbol2 = false;
                        }
                        this.Disconnect(id);
                    }
                    
                    // Every failed logon ends with the channel offline; for the four refused
                    // codes, Disconnect has already done this.
                    if (1 == id)
                    {
                        Status1 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                    else if (2 == id)
                    {
                        Status2 = IxteTo.DataFeeds.ConnectionStatus.eCS_OFFLINE;
                    }
                }
            }
            // Asynchronous symbol replies carry RequestSymbolID times 10 plus a category number: 1
            // for S, 2 for I, 3 for F, 4 for O, 5 for R. Example: with RequestSymbolID 7, a reply
            // ID of 73 writes SymbolF.txt.
            if (RequestSymbolID * 10 + 1 == resp.RequestID)
            {
                NeedRequestSymbol1 = false;
                if (resp.IsSuccess)
                {
                    lock (this)
                    {
                        UpdateSymbolList("S", resp.DataString);
                    }
                }
            }
            if (RequestSymbolID * 10 + 2 == resp.RequestID)
            {
                NeedRequestSymbol1 = false;
                if (resp.IsSuccess)
                {
                    lock (this)
                    {
                        UpdateSymbolList("I", resp.DataString);
                    }
                }
            }
            if (RequestSymbolID * 10 + 3 == resp.RequestID)
            {
                NeedRequestSymbol1 = false;
                if (resp.IsSuccess)
                {
                    lock (this)
                    {
                        UpdateSymbolList("F", resp.DataString);
                    }
                }
            }
            if (RequestSymbolID * 10 + 4 == resp.RequestID)
            {
                NeedRequestSymbol1 = false;
                if (resp.IsSuccess)
                {
                    lock (this)
                    {
                        UpdateSymbolList("O", resp.DataString);
                    }
                }
            }
            // Category R also refreshes the in-memory symbol dictionary from the same text.
            if (RequestSymbolID * 10 + 5 == resp.RequestID)
            {
                if (resp.IsSuccess)
                {
                    lock (this)
                    {
                        UpdateSymbolList("R", resp.DataString);
                        UpdateDictionary(resp.DataString);
                    }
                }
            }



        }
        /// <summary>
        /// The event wrappers tag each reply with its channel number before passing it to the
        /// shared handler.
        /// </summary>
        private void _on_responce1(Object sender, MPSResponseEventArgs e)
        {
            _on_responce_impl(1, e.ResponseItem);
        }
        private void _on_responce1(Cube.Client.MPSNet.MPSResponseItem resp)
        {
            _on_responce_impl(1, resp);
        }
        private void _on_responce2(Object sender, MPSResponseEventArgs e)
        {
            _on_responce_impl(2, e.ResponseItem);
        }
        private void _on_responce2(Cube.Client.MPSNet.MPSResponseItem resp)
        {
            _on_responce_impl(2, resp);
        }
        #endregion

        #region request
        /// <summary>
        /// Parses a server-time reply into m_server_date using the master's exchange; a failed
        /// reply leaves the field unchanged.
        /// </summary>
        private void _on_server_date(Cube.Client.MPSNet.MPSResponseItem resp)
        {
            if (resp.IsSuccess)
            {
                lock (this)
                {
                    m_server_date = ParseUtils.ExtractSysDateTime(resp.DataString, m_master.Exchange);
                }
            }
        }
        /// <summary>
        /// Sets m_server_date from the local UTC clock; ServerDate calls this before every read.
        /// </summary>
        private void request_server_time()
        {
            m_server_date = DateTime.UtcNow;
        }
        #endregion

        #region sys_message
        /// <summary>
        /// The event wrapper forwards the message item to the typed overload.
        /// </summary>
        private void _on_sys_message1(object sender, MPSSysMessageEventArgs e)
        {
            _on_sys_message1(e.SysMessageItem);
        }
        /// <summary>
        /// Message ID 10 is handled as a forced logoff. Unless DOMconnection is set, both channels
        /// are disconnected with reconnection disabled, then the event is logged and shown in a
        /// topmost message box. Other IDs are ignored.
        /// </summary>
        private void _on_sys_message1(Cube.Client.MPSNet.MPSSysMessageItem SysMessage)
        {
            uint res = SysMessage.MessageID;
            switch (res)
            {
                // Force the client disconnect from the quote host.
                case 10://WS_FORCE_LOGOFF:
                    if (!DOMconnection)
                    {
                        this.Disconnect(1);
                        this.Disconnect(2);

                        Logger.LogText(string.Format("Connection 1, {0}重複登入，已斷線。", m_params.account));
                        TopMostMessageBox.Show(string.Format("您的帳號 {0} 已重複登入，目前連線已中斷", m_params.account), m_params.contactcompany, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;
            }
        }
        private void _on_sys_message2(object sender, MPSSysMessageEventArgs e)
        {

            _on_sys_message2(e.SysMessageItem);
        }
        /// <summary>
        /// Same forced-logoff handling as channel 1, differing only in the logged channel number.
        /// </summary>
        private void _on_sys_message2(Cube.Client.MPSNet.MPSSysMessageItem SysMessage)
        {
            uint res = SysMessage.MessageID;
            switch (res)
            {
                // Force the client disconnect from the quote host.
                case 10://WS_FORCE_LOGOFF:
                    if (!DOMconnection)
                    {
                        this.Disconnect(1);
                        this.Disconnect(2);

                        Logger.LogText(string.Format("Connection 2, {0}重複登入，已斷線。", m_params.account));
                        TopMostMessageBox.Show(string.Format("您的帳號 {0} 已重複登入，目前連線已中斷", m_params.account), m_params.contactcompany, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;
            }
        }
        #endregion


        /// <summary>
        /// Hooks Closed, Connected, SysMessage and Response on each control that is not null; the
        /// constructor calls this once.
        /// </summary>
        private void _subsribe2events()
        {
            if(m_mpsc1!=null)
            {
                m_mpsc1.Ocx.Closed += new Cube.Client.MPSNet.MPSClosedEventHandler(_on_close1);
                m_mpsc1.Ocx.Connected += new System.EventHandler(_on_connect1);
                m_mpsc1.Ocx.SysMessage += new Cube.Client.MPSNet.MPSSysMessageEventHandler(_on_sys_message1);
                m_mpsc1.Ocx.Response += new Cube.Client.MPSNet.MPSResponseEventHandler(_on_responce1);
            }
            if(m_mpsc2!=null)
            {
                m_mpsc2.Ocx.Closed += new Cube.Client.MPSNet.MPSClosedEventHandler(_on_close2);
                m_mpsc2.Ocx.Connected += new System.EventHandler(_on_connect2);
                m_mpsc2.Ocx.SysMessage += new Cube.Client.MPSNet.MPSSysMessageEventHandler(_on_sys_message2);
                m_mpsc2.Ocx.Response += new Cube.Client.MPSNet.MPSResponseEventHandler(_on_responce2);
            }
        }
        /// <summary>
        /// Removes the same handlers. Delegate equality compares target and method, so the new
        /// delegate instances unhook the originals. Dispose does not call this; UnsubsribeAll does.
        /// </summary>
        private void _unsubsribe_from_events()
        {
            if(m_mpsc1!=null)
            {
                m_mpsc1.Ocx.Closed -= new Cube.Client.MPSNet.MPSClosedEventHandler(_on_close1);
                m_mpsc1.Ocx.Connected -= new System.EventHandler(_on_connect1);
                m_mpsc1.Ocx.SysMessage -= new Cube.Client.MPSNet.MPSSysMessageEventHandler(_on_sys_message1);
                m_mpsc1.Ocx.Response -= new Cube.Client.MPSNet.MPSResponseEventHandler(_on_responce1);
            }
            if(m_mpsc2!=null)
            {
                m_mpsc2.Ocx.Closed -= new Cube.Client.MPSNet.MPSClosedEventHandler(_on_close2);
                m_mpsc2.Ocx.Connected -= new System.EventHandler(_on_connect2);
                m_mpsc2.Ocx.SysMessage -= new Cube.Client.MPSNet.MPSSysMessageEventHandler(_on_sys_message2);
                m_mpsc2.Ocx.Response -= new Cube.Client.MPSNet.MPSResponseEventHandler(_on_responce2);
            }
        }
        /// <summary>
        /// Sends the aggregate status to one sink, with the current UTC time converted by
        /// Utils.DateTime2JulianDate into a Julian day and a time value. The third argument is
        /// always 0.
        /// </summary>
        private void _on_status_change(brireDexProxyInterop.ItsConnectionsListener
    _sink)
        {
            DateTime now = DateTime.UtcNow;
            int julian_day, time;
            Utils.DateTime2JulianDate(now, out julian_day, out time);
            int conn_status;
            lock (this)
            {
                conn_status = (int)m_conn_status;
            }
            _sink.Status(julian_day, time, 0, conn_status);
        }
        /// <summary>
        /// Notifies every sink. The list is copied under lock(this), so the COM calls run without
        /// holding a lock.
        /// </summary>
        private void _on_status_change()
        {
            DateTime now = DateTime.UtcNow;
            int julian_day, time;
            Utils.DateTime2JulianDate(now, out julian_day, out time);
            brireDexProxyInterop.ItsConnectionsListener[] sinks;
            int conn_status;
            lock (this)
            {
                conn_status = (int)m_conn_status;
                sinks = m_conSinks.ToArray();
            }
            foreach (brireDexProxyInterop.ItsConnectionsListener _sink in sinks)
            {
                _sink.Status(julian_day, time, 0, conn_status);
            }
        }
        #endregion
        #endregion

        #region ConfigOptionResponder
        /// <summary>
        /// Reads the refresh setting from m_params, which has a value only after Connect or
        /// reconnect has assigned it.
        /// </summary>
        public short RefreshPeriod
        {
            get
            {
                return m_params.refresh;
            }
        }
        #endregion

        #region IDecryptionKeyResponder
        /// <summary>
        /// Always reports files as unencrypted.
        /// </summary>
        public bool IsFileEncrypt
        {
            get
            {
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Returns m_params as last assigned from the master's ConnectionSettings by Connect or
        /// reconnect.
        /// </summary>
        public ConnectionParams ConnParams
        {
            get
            {
                return m_params;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all sink COM references; the control event handlers stay attached until
        /// UnsubsribeAll is called.
        /// </summary>
        public void Dispose()
        {
            _release_all_sinks();
        }

        #endregion
        #region internal data
        private readonly MPSCLib.AxMPSC m_mpsc1;
        private readonly MPSCLib.AxMPSC m_mpsc2;
        /// <summary>
        /// Assigned from the master's ConnectionSettings by Connect and reconnect; the alert, logon
        /// and expiry code reads it afterwards.
        /// </summary>
        private ConnectionParams m_params;
        /// <summary>
        /// Aggregate and per-channel statuses, read and written under lock(this) through the Status
        /// properties and in _on_status_change.
        /// </summary>
        private IxteTo.DataFeeds.ConnectionStatus m_conn_status;
        private IxteTo.DataFeeds.ConnectionStatus m_conn_status1;
        private IxteTo.DataFeeds.ConnectionStatus m_conn_status2;
        private readonly Logger m_logger;
        // sinks are manipulated from COM thread through IConnectionPoint methods
        private readonly List<brireDexProxyInterop.ItsConnectionsListener> m_conSinks = new List<brireDexProxyInterop.ItsConnectionsListener>();
        private readonly ElsaViaImpl m_master;
        /// <summary>
        /// The constructor replaces this initializer with the caller's dictionary.
        /// </summary>
        private readonly Dictionary<string, string> m_symbollistfromserver = new Dictionary<string, string>();
        /// <summary>
        /// Delegate behind EConnChange, changed only through its compare-and-swap accessors.
        /// </summary>
        private TConnectionChange ao;
        /// <summary>
        /// Detaches the control event handlers; the owner calls this separately from Dispose.
        /// </summary>
        public void UnsubsribeAll()
        {
            _unsubsribe_from_events();
        }
        #endregion internal data
        /// <summary>
        /// Releases every sink's COM reference under the list lock and empties the list, so later
        /// status changes notify no sink.
        /// </summary>
        private void _release_all_sinks()
        {
            lock (m_conSinks)
            {
                foreach (brireDexProxyInterop.ItsConnectionsListener sink in m_conSinks)
                {
                    Utils.ReleaseComRef(sink);
                }
                m_conSinks.Clear();
            }
        }

        #region 檢查連線是否在有效時段內
        /// <summary>
        /// Decides whether a time falls inside the monitored session. validsession is a
        /// semicolon-separated list of start-end ranges of Hmm values, such as 845-1345;1500-2359.
        /// The time is formatted with Hmm, so 9:05 becomes 905 and 13:30 becomes 1330. With that
        /// setting, 13:30 matches the first range and returns true, while 14:30 (1430) matches
        /// neither and returns false.
        /// </summary>
        private bool SetTimerToAlertValid(DateTime _Time)
        {
            try
            {
                // An empty or blank setting means no restriction, so every time is valid.
                if (m_params.validsession.Trim() == "")
                {
                    return true;
                }
                var i = m_params.validsession.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var twse in i)
                {
                    var m = twse.Split(new char[] { '-' });
                    // Ranges are inclusive at both ends and compared as integers, which works
                    // because Hmm drops the leading zero of the hour.
                    if (int.Parse(m[0]) <= int.Parse(string.Format("{0:Hmm}", _Time)) && int.Parse(m[1]) >= int.Parse(string.Format("{0:Hmm}", _Time)))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse failure, such as a range without a dash, is logged and treated as
                // inside the window, so alerts still go out.
                m_logger.LogText(string.Format("行情監控時段檢查異常 {0}", e.Message));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Set when a channel goes offline with reconnection allowed, and quoted in the
        /// reconnect-success alerts.
        /// </summary>
        private DateTime m_disconnectTime1;
        private DateTime m_disconnectTime2;
        #endregion
    }
}
