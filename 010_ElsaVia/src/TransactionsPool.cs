/*
 * Keeps a pool of market-data transactions, real-time and history, across two feed connections
 * (IDs 1 and 2) and decides when each one is subscribed, held back or replayed. Add calls take the
 * pool lock and look at the connection flag. When the connection is up, the params are wrapped in
 * a transaction and attached to a Subscriber. When it is down, they are parked in a per-connection
 * delayed table. Live real-time subscriptions are reference-counted per cube symbol, so the feed
 * is asked to stop only when the last user goes away. A connection drop tears down that
 * connection's subscribers. A later restore replays the parked params through their Add2Pool call.
 * Broadcast events from each client are fanned out to the real-time subscribers of the matching
 * connection.
 */
using System;
using System.Collections.Generic;

using IxteTo.DataFeeds;
using ElsaVia.fenviviaBase;

namespace ElsaVia
{
    /// <summary>
    /// Public methods and most internal steps serialize on a lock taken on the pool instance
    /// itself. The connection-change and broadcast handlers do not take that lock for their own
    /// statements.
    /// </summary>
    class TransactionsPool : IDisposable
    {
        /// <summary>
        /// The two feed clients. Connection ID 1 always routes to m_mpsc1, and the other branches
        /// of the ID checks route to m_mpsc2.
        /// </summary>
        private readonly MPSCLib.AxMPSC m_mpsc1;
        private readonly MPSCLib.AxMPSC m_mpsc2;
        private readonly Logger m_logger;
        private readonly Alerter m_alerter;
        private ConnectionManager m_connector = null;
        /// <summary>
        /// Written by the connection-change handler and read by the Add methods. m_connected serves
        /// ID 0, and m_connected1 and m_connected2 serve IDs 1 and 2.
        /// </summary>
        private volatile bool m_connected = false;
        private volatile bool m_connected1 = false;
        private volatile bool m_connected2 = false;
        /// <summary>
        /// Reference count of live feed subscriptions keyed "connectionID|type|cubeName". For
        /// example, two transactions on the same cube symbol give a count of 2, and the feed is
        /// told to stop only when the count falls to 0.
        /// </summary>
        private readonly Dictionary<string, int> m_rt_cubelist = new Dictionary<string, int>();
        /// <summary>
        /// One real-time Subscriber per instrument and connection. Several transactions on the same
        /// instrument share it.
        /// </summary>
        private readonly Dictionary<fenviviaBase.Instrument, Subscriber> m_rt_subscribers1 = new Dictionary<fenviviaBase.Instrument, Subscriber>();
        private readonly Dictionary<fenviviaBase.Instrument, Subscriber> m_rt_subscribers2 = new Dictionary<fenviviaBase.Instrument, Subscriber>();

        /// <summary>
        /// History subscribers keyed by transaction id. Each history transaction gets its own
        /// Subscriber.
        /// </summary>
        private readonly Dictionary<int, Subscriber> m_h_subscribers1 = new Dictionary<int, Subscriber>();
        private readonly Dictionary<int, Subscriber> m_h_subscribers2 = new Dictionary<int, Subscriber>();

        /// <summary>
        /// Every live transaction by id, real-time or history. It is used by RemoveTransaction and
        /// Dispose.
        /// </summary>
        private readonly Dictionary<int, ITransaction> m_transactions = new Dictionary<int, ITransaction>();

        /// <summary>
        /// Params parked per connection so they can be replayed when that connection comes back.
        /// Real-time params stay here even while they are live.
        /// </summary>
        private readonly Dictionary<int, TransactionParams> m_delayed_transactions1 = new Dictionary<int, TransactionParams>();
        private readonly Dictionary<int, TransactionParams> m_delayed_transactions2 = new Dictionary<int, TransactionParams>();
        private bool m_isfirsttick = true;
        
        /// <summary>
        /// Event handlers are attached in the constructor, so the pool starts receiving connection
        /// changes and broadcasts at once. Dispose detaches them.
        /// </summary>
        public TransactionsPool(
            MPSCLib.AxMPSC _mpsc1,
            MPSCLib.AxMPSC _mpsc2,
            ConnectionManager _connector,
            Logger _logger)
        {
            m_mpsc1 = _mpsc1;
            m_mpsc2 = _mpsc2;
            m_connector = _connector;
            m_logger = _logger;
            m_alerter = new Alerter();
            m_alerter.Initialize("TransactionPool", _logger, _connector);

            m_connector.EConnChange += new TConnectionChange(_on_connection_change);
            m_mpsc1.Ocx.Broadcast += new Cube.Client.MPSNet.MPSBroadcastEventHandler(OnBroadCast1);
            m_mpsc2.Ocx.Broadcast += new Cube.Client.MPSNet.MPSBroadcastEventHandler(OnBroadCast2);
        }

        public void Dispose()
        {
            // A null connector marks the pool as already disposed, so a second Dispose returns
            // immediately.
            if (object.ReferenceEquals(null, m_connector))
                return;
            m_connector.EConnChange -= new TConnectionChange(_on_connection_change);
            m_connector = null;

            m_delayed_transactions1.Clear();
            m_delayed_transactions2.Clear();

            foreach (ITransaction tr in m_transactions.Values)
                tr.Dispose();

            UnSubcsribeAll(1);
            UnSubcsribeAll(2);
            m_transactions.Clear();

            m_h_subscribers1.Clear();
            m_h_subscribers2.Clear();
            m_rt_subscribers1.Clear();
            m_rt_subscribers2.Clear();
            
            m_mpsc1.Ocx.Broadcast -= new Cube.Client.MPSNet.MPSBroadcastEventHandler(OnBroadCast1);
            m_mpsc2.Ocx.Broadcast -= new Cube.Client.MPSNet.MPSBroadcastEventHandler(OnBroadCast2);
            m_alerter.Dispose();
        }

        /// <summary>
        /// Real-time params are always parked in the delayed table first, so they can be replayed
        /// after a reconnect. They are also subscribed at once only when their connection flag is
        /// currently true.
        /// </summary>
        public void AddRTTransaction(RTTransactionParams _tparams)
        {
            lock (this)
            {
                // A connection ID outside 0–2 matches no case, and the params are silently
                // ignored.
                switch (_tparams.Symbol.ConnectionID)
                {
                    case 0:
                        if (m_connected)
                        {
                            _add_transaction_delay(_tparams);
                            _add_transaction_rt(_tparams);
                        }
                        else
                        {
                            _add_transaction_delay(_tparams);
                        }
                        break;


                    case 1:
                        if (m_connected1)
                        {
                            _add_transaction_delay(_tparams);
                            _add_transaction_rt(_tparams);
                        }
                        else
                        {
                            _add_transaction_delay(_tparams);
                        }
                        break;

                    case 2:
                        if (m_connected2)
                        {
                            _add_transaction_delay(_tparams);
                            _add_transaction_rt(_tparams);
                        }
                        else
                        {
                            _add_transaction_delay(_tparams);
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// History params are either subscribed now (connection up) or parked for replay
        /// (connection down), never both, unlike the real-time path.
        /// </summary>
        public void AddHTransaction(HTransactionParams _tparams)
        {
            lock (this)
            {
                string cubeSymbol;
                // The minute ('N') and daily ('D') resolutions use their own cube string unless
                // the instrument builds minutes from ticks or that string is the unsupported
                // marker. In those cases they fall back to the tick string. For example, 'N' with
                // IsMinFromTick true uses CubeHTString.
                switch (_tparams.ResolutionAsChar)
                {
                    case 'N':
                        cubeSymbol = !_tparams.Symbol.IsMinFromTick && _tparams.Symbol.CubeHMString != "Unsupported Symbol"
                            ? _tparams.Symbol.CubeHMString 
                            : _tparams.Symbol.CubeHTString;
                        break;
                    case 'D':
                        cubeSymbol = !_tparams.Symbol.IsMinFromTick && _tparams.Symbol.CubeHDString != "Unsupported Symbol"
                            ? _tparams.Symbol.CubeHDString
                            : _tparams.Symbol.CubeHTString;
                        break;
                    case 'T':
                        cubeSymbol = _tparams.Symbol.CubeHTString;
                        break;
                    default:
                        cubeSymbol = "Unsupported Symbol";
                        break;
                }

                // The resolved string only decides whether the request is served.
                // _add_transaction_h receives the params, not this string. An unknown resolution,
                // or a tick fallback that is itself unsupported, returns without any trace.
                if (cubeSymbol == "Unsupported Symbol") return;
                switch (_tparams.Symbol.ConnectionID)
                {
                    case 0:
                        if (m_connected)
                            _add_transaction_h(_tparams);
                        else
                            _add_transaction_delay(_tparams);
                        break;
                    case 1:
                        if (m_connected1)
                            _add_transaction_h(_tparams);
                        else
                            _add_transaction_delay(_tparams);
                        break;

                    case 2:
                        if (m_connected2)
                            _add_transaction_h(_tparams);
                        else
                            _add_transaction_delay(_tparams);
                        break;
                }
            }
        }

        /// <summary>
        /// Removes both the parked copy and the live transaction, so an id that was delayed and
        /// also subscribed is fully dropped. An unknown id does nothing.
        /// </summary>
        public void RemoveTransaction(int _id)
        {
            lock (this)
            {
                TransactionParams parms;
                // The connection ID is read from the stored params rather than from a caller
                // argument. Table 1 is checked before table 2.
                if (m_delayed_transactions1.TryGetValue(_id, out parms))
                    _remove_transaction_delayed(parms.Symbol.ConnectionID, _id);
                else if(m_delayed_transactions2.TryGetValue(_id, out parms))
                    _remove_transaction_delayed(parms.Symbol.ConnectionID, _id);

                _remove_transaction_impl(_id);
            }
        }

        /// <summary>
        /// ID 0 only records the new flag. IDs 1 and 2 also tear down on a drop and replay on any
        /// report of true, including true followed by true.
        /// </summary>
        private void _on_connection_change(bool _new_val, int _connectionID)
        {
            switch (_connectionID)
            {
                case 0:
                    _log_string("On connection change: connected " + m_connected + " -> " + _new_val);
                    m_connected = _new_val;
                    break;

                case 1:
                    _log_string("Connection 1, On connection change: connected " + m_connected1 + " -> " + _new_val);
                    // On a true-to-false change, the feed subscriptions and subscribers for this
                    // connection are discarded. Entries in m_transactions and the delayed tables
                    // are kept, so the restore can rebuild from the parked params.
                    if (m_connected1 && !_new_val)
                    {
                        m_h_subscribers1.Clear();

                        UnSubcsribeAll(1);
                        m_rt_subscribers1.Clear();

                        _log_string("Connection 1, Clear RealTime and History Subscriptions");
                    }

                    m_connected1 = _new_val;
                    // The flag is set before the restore, so the replayed Add2Pool calls see the
                    // connection as up and subscribe instead of parking again.
                    if (_new_val)
                        _on_connection_restore(1);
                    break;

                case 2:
                    _log_string("Connection 2, On connection change: connected " + m_connected2 + " -> " + _new_val);

                    if (m_connected2 && !_new_val)
                    {
                        m_h_subscribers2.Clear();

                        UnSubcsribeAll(2);
                        m_rt_subscribers2.Clear();

                        _log_string("Connection 2, Clear RealTime and History Subscriptions");
                    }

                    m_connected2 = _new_val;
                    if (_new_val)
                        _on_connection_restore(2);
                    break;

            }

        }

        /// <summary>
        /// ID 0 replays both delayed tables. IDs 1 and 2 replay only their own table.
        /// </summary>
        private void _on_connection_restore(int _connectionID)
        {
            TransactionParams[] tparms1 = null;
            TransactionParams[] tparms2 = null;
            // The parked params are copied to arrays under the lock. The replay loop then walks a
            // snapshot, and changes made to the delayed tables while the params are re-added
            // cannot break the enumeration.
            lock (this)
            {
                switch (_connectionID)
                {
                    case 0:
                        tparms1 = new TransactionParams[m_delayed_transactions1.Values.Count];
                        m_delayed_transactions1.Values.CopyTo(tparms1, 0);
                        tparms2 = new TransactionParams[m_delayed_transactions2.Values.Count];
                        m_delayed_transactions2.Values.CopyTo(tparms2, 0);
                        break;

                    case 1:
                        tparms1 = new TransactionParams[m_delayed_transactions1.Values.Count];
                        m_delayed_transactions1.Values.CopyTo(tparms1, 0);
                        break;

                    case 2:
                        tparms2 = new TransactionParams[m_delayed_transactions2.Values.Count];
                        m_delayed_transactions2.Values.CopyTo(tparms2, 0);
                        break;

                }
            }

            // Any other ID leaves both arrays null and matches no case here, so no loop runs.
            switch (_connectionID){
                case 0:
                    foreach (TransactionParams tparm in tparms1)
                    {
                        // 只有交易時間需要盤後補，其他時間只需要補最新的去估算漲跌幅即可
                        if (m_connector.Ccount1 != 1 && tparm.Field == Field.eF_TRADE)
                        {
                            tparm.NeedMinuteReoload = true;
                            tparm.NeedTickReoload = true;
                        }

                        // Each params object re-enters the pool through its own Add2Pool, with the
                        // reload flags possibly set just above.
                        tparm.Add2Pool(this);
                    }
                    foreach (TransactionParams tparm in tparms2)
                    {
                        // 只有交易時間需要盤後補，其他時間只需要補最新的去估算漲跌幅即可
                        if (m_connector.Ccount2 != 1 && tparm.Field == Field.eF_TRADE)
                        {
                            tparm.NeedMinuteReoload = true;
                            tparm.NeedTickReoload = true;
                        }

                        tparm.Add2Pool(this);
                    }
                    break;
                case 1:
                    foreach (TransactionParams tparm in tparms1)
                    {
                        // 只有交易時間需要盤後補，其他時間只需要補最新的去估算漲跌幅即可
                        if (m_connector.Ccount1 != 1 && tparm.Field == Field.eF_TRADE)
                        {
                            tparm.NeedMinuteReoload = true;
                            tparm.NeedTickReoload = true;
                        }

                        tparm.Add2Pool(this);
                    }
                    break;
                case 2:
                    foreach (TransactionParams tparm in tparms2)
                    {
                        // 只有交易時間需要盤後補，其他時間只需要補最新的去估算漲跌幅即可
                        if (m_connector.Ccount2 != 1 && tparm.Field == Field.eF_TRADE)
                        {
                            tparm.NeedMinuteReoload = true;
                            tparm.NeedTickReoload = true;
                        }

                        tparm.Add2Pool(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// For a given id the first params kept win, and later calls with the same id leave the
        /// stored entry unchanged. IDs other than 1 and 2 are not stored.
        /// </summary>
        private void _add_transaction_delay(TransactionParams _trparams)
        {
            switch(_trparams.Symbol.ConnectionID){
                case 1:
                    TransactionParams parms;
                    if (!m_delayed_transactions1.TryGetValue(_trparams.id, out parms))
                    {
                        m_delayed_transactions1.Add(_trparams.id, _trparams);
                    }
                    break;
                case 2:
                    if (!m_delayed_transactions2.TryGetValue(_trparams.id, out parms))
                    {
                        m_delayed_transactions2.Add(_trparams.id, _trparams);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reuses or creates the instrument's Subscriber, wraps the params in a new RTTransaction,
        /// attaches it, and bumps the feed reference count through DoSubscribe.
        /// </summary>
        private void _add_transaction_rt(RTTransactionParams _tparams)
        {
            Subscriber subscriber;
            if (_tparams.Symbol.ConnectionID == 1)
            {
                // Only the first transaction for an instrument creates the Subscriber with these
                // params. Later ones update the subscriber's current params, as below.
                if (!m_rt_subscribers1.TryGetValue(_tparams.Symbol, out subscriber))
                {
                    subscriber = RTSubscriberFactory.Create(m_mpsc1, m_connector, _tparams);
                    m_rt_subscribers1.Add(_tparams.Symbol, subscriber);
                }
                else
                {
                    // 決定用最近的 tparams 裡面的狀態來判決要不要重補分鐘資料
                    if (!_tparams.IsSSLData)
                    {
                        // The reload flags already on the subscriber carry over to the incoming
                        // params before they replace the old ones, so a pending reload requested
                        // earlier is not lost.
                        _tparams.NeedMinuteReoload = subscriber.transParams.NeedMinuteReoload;
                        _tparams.NeedTickReoload = subscriber.transParams.NeedTickReoload;
                        subscriber.transParams = _tparams;  // 修改成為新進來的
                    }
                }
            }
            else
            {
                if (!m_rt_subscribers2.TryGetValue(_tparams.Symbol, out subscriber))
                {
                    subscriber = RTSubscriberFactory.Create(m_mpsc2, m_connector, _tparams);
                    m_rt_subscribers2.Add(_tparams.Symbol, subscriber);
                }
                else
                {
                    // 決定用最近的 tparams 裡面的狀態來判決要不要重補分鐘資料
                    if (!_tparams.IsSSLData)
                    {
                        _tparams.NeedMinuteReoload = subscriber.transParams.NeedMinuteReoload;
                        _tparams.NeedTickReoload = subscriber.transParams.NeedTickReoload;
                        subscriber.transParams = _tparams;  // 修改成為新進來的
                    }
                }
            }
            // 每個transParams上，包一個Transaction
            ITransaction tr = new RTTransaction( _tparams);
            // Every call sends Subscribe(true) and raises the count, even if the instrument
            // already had a Subscriber. This keeps the count equal to the number of attached
            // real-time transactions.
            subscriber.Subcsribe(tr);
            DoSubscribe(_tparams);

            ITransaction tr_tmp;
            // If the id is already registered, the existing entry is kept and the new transaction
            // is not tracked here.
            if (!m_transactions.TryGetValue(_tparams.id, out tr_tmp))
            {
                m_transactions.Add(_tparams.id, tr);
            }
            _log_string(string.Format("Connection {0}, Realtime transaction [{1}] was added.", _tparams.Symbol.ConnectionID, _tparams.id));
        }

        /// <summary>
        /// Decrements the reference count for the params' cube key. The feed gets Subscribe(false)
        /// only when the count reaches zero. If the key is missing, nothing is sent and the log
        /// shows count 0.
        /// </summary>
        private void DoUnsubscribe(TransactionParams _tparams)
        {
            int count = 0;
            String key = _tparams.Symbol.ConnectionID + "|" + _tparams.Symbol.Type + "|" + _tparams.Symbol.CubeSymbolName;
            if (m_rt_cubelist.TryGetValue(key, out count))
            {
                m_rt_cubelist.Remove(key);
                // For example, a count of 2 becomes 1 and is stored back. A count of 1 becomes 0,
                // and the key stays removed while the feed is told to stop.
                if (--count == 0)
                {
                    if (_tparams.Symbol.ConnectionID == 1)
                        m_mpsc1.Subscribe(false, _tparams.Symbol.Type, _tparams.Symbol.CubeSymbolName);
                    else
                        m_mpsc2.Subscribe(false, _tparams.Symbol.Type, _tparams.Symbol.CubeSymbolName);
                }
                else
                {
                    m_rt_cubelist.Add(key, count);
                }        
            }
            _log_string(String.Format("Connection {0}, Symbol: {1}, UnSubscribe: {2}, Type: {3}, count: {4}", _tparams.Symbol.ConnectionID, _tparams.Symbol.Name, _tparams.Symbol.CubeSymbolName, _tparams.Symbol.Type, count));
        }

        /// <summary>
        /// Forces each subscriber's cube key on this connection down to a count of 1, so the
        /// DoUnsubscribe that follows reaches zero and always sends Subscribe(false). It returns
        /// true in every case.
        /// </summary>
        private bool UnSubcsribeAll(int _id)
        {
            lock (this)
            {
                int count;
                if (1 == _id)
                {
                    foreach (Subscriber s in m_rt_subscribers1.Values)
                    {
                        String key = s.transParams.Symbol.ConnectionID + "|" + s.transParams.Symbol.Type + "|" + s.transParams.Symbol.CubeSymbolName;
                        if (m_rt_cubelist.TryGetValue(key, out count))
                        {
                            m_rt_cubelist.Remove(key);
                            // If two subscribers share a key, the first one resets it,
                            // unsubscribes and removes it. The second then finds no key, and
                            // DoUnsubscribe sends nothing more.
                            m_rt_cubelist.Add(key, 1);
                        }
                        DoUnsubscribe(s.transParams);
                    }

                }
                if (2 == _id)
                {
                    foreach (Subscriber s in m_rt_subscribers2.Values)
                    {
                        String key = s.transParams.Symbol.ConnectionID + "|" + s.transParams.Symbol.Type + "|" + s.transParams.Symbol.CubeSymbolName;
                        if (m_rt_cubelist.TryGetValue(key, out count))
                        {
                            m_rt_cubelist.Remove(key);
                            m_rt_cubelist.Add(key, 1);
                        }
                        DoUnsubscribe(s.transParams);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The feed request is sent before the count is updated. A new key starts at 1, and an
        /// existing key is stored back incremented.
        /// </summary>
        private void DoSubscribe(RTTransactionParams _tparams)
        {
            String key = _tparams.Symbol.ConnectionID + "|" + _tparams.Symbol.Type + "|" + _tparams.Symbol.CubeSymbolName;
            int count = 0;
            _log_string(String.Format("Connection {0}, Symbol: {1}, Subscribe: {2}, Type: {3}", _tparams.Symbol.ConnectionID, _tparams.Symbol.Name, _tparams.Symbol.CubeSymbolName, _tparams.Symbol.Type));
            // Any ID other than 1 subscribes on the second client.
            if (_tparams.Symbol.ConnectionID == 1)
                m_mpsc1.Subscribe(true, _tparams.Symbol.Type, _tparams.Symbol.CubeSymbolName);
            else
                m_mpsc2.Subscribe(true, _tparams.Symbol.Type, _tparams.Symbol.CubeSymbolName);
            if (!m_rt_cubelist.TryGetValue(key, out count))
            {
                m_rt_cubelist.Add(key, 1);
            }
            else
            {
                m_rt_cubelist.Remove(key);
                m_rt_cubelist.Add(key, ++count);
            }
        }



        private void OnBroadCast1(object sender, Cube.Client.MPSNet.MPSBroadcastEventArgs e)
        {
            OnBroadCast(1, e.SymbolItem);
        }

        private void OnBroadCast2(object sender, Cube.Client.MPSNet.MPSBroadcastEventArgs e)
        {
            OnBroadCast(2, e.SymbolItem);
        }

        /// <summary>
        /// The broadcast is flattened to "symbol|stype|data", and the same string is appended to
        /// every subscriber on that connection whose instrument claims the symbol and type.
        /// </summary>
        private void OnBroadCast(int id, Cube.Client.MPSNet.MPSSymbolItem item)
        {
            bool first = true;
            string data = string.Format("{0}|{1}|{2}", item.Symbol, item.SType, item.DataString);
            try
            {
                // The dictionary is walked without the pool lock.
                Dictionary<Instrument, Subscriber> subscribers = (id == 1) ? m_rt_subscribers1 : m_rt_subscribers2;
                foreach (KeyValuePair<Instrument, Subscriber> pair in subscribers)
                {
                    if (pair.Key.IsMyData(item.Symbol, item.SType))
                    {
                        pair.Value.Append(data);
                        // Only the first matching subscriber arms the alerter, using its
                        // connection, name and exchange session close. This gives one alert timer
                        // per broadcast rather than one per subscriber.
                        if (first)
                        {
                            first = false;
                            DateTime sessionCloseUTC = pair.Value.transParams.Symbol.Exchange.SessionCloseUTC;
                            m_alerter.SetTimerToAlert(
                                pair.Value.transParams.Symbol.ConnectionID,
                                pair.Value.transParams.Symbol.Name,
                                DateTime.Now,
                                sessionCloseUTC
                            );
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception ends the fan-out for this broadcast and is only logged.
                // Subscribers later in the loop miss this update.
                _log_string(string.Format("{0}|{1}|{2} OnBroadCast {3}", item.Symbol, item.SType, item.DataString, exp.Message));
            }
        }

        /// <summary>
        /// A new Subscriber is created for each history transaction. Dictionary.Add throws if the
        /// id is already in the history table for that connection.
        /// </summary>
        private void _add_transaction_h(HTransactionParams _tparams)
        {
            // 1 . 建立 subscriber object
            Subscriber subscriber;

            if (_tparams.Symbol.ConnectionID == 1)
            {
                subscriber = HSubscribersFactory.Create(_tparams, m_mpsc1, m_connector);
                _log_string(1, String.Format("Add history transaction: {0}", _tparams));
                // Any connection ID other than 1 is stored under connection 2.
                m_h_subscribers1.Add(_tparams.id, subscriber);
            }
            else
            {
                subscriber = HSubscribersFactory.Create(_tparams, m_mpsc2, m_connector);
                _log_string(2, String.Format("Add history transaction: {0}", _tparams));
                m_h_subscribers2.Add(_tparams.id, subscriber);
            }
            ITransaction tr = new HTransaction(_tparams);
            // 2. 把這個transaction加到subscriber裡
            subscriber.Subcsribe(tr);

            // 3. 記錄 transParams 的 id 與 Transaction 的關係

            ITransaction tr_tmp;
            if (!m_transactions.TryGetValue(_tparams.id, out tr_tmp))
            {
                m_transactions.Add(_tparams.id, tr);
            }
            _log_string(string.Format("Connection {0}, History transaction [{1}] was added.", _tparams.Symbol.ConnectionID, _tparams.id));
        }

        /// <summary>
        /// Returns true only when the id was found in the table for the given connection and
        /// removed. Any other connection ID returns false.
        /// </summary>
        private bool _remove_transaction_delayed(int _connectionID, int _id)
        {
            TransactionParams parms;
            switch (_connectionID)
            {
                case 1:
                    if (!m_delayed_transactions1.TryGetValue(_id, out parms))
                        return false;
                    else
                    {
                        bool succ = m_delayed_transactions1.Remove(_id);
                        if (succ)
                        {
                            _log_string(string.Format("Connection {0}, Delayed transaction [{1}] was removed.", parms.Symbol.ConnectionID, _id));
                        }
                        return succ;
                    }

                case 2:
                    if (!m_delayed_transactions2.TryGetValue(_id, out parms))
                        return false;
                    else
                    {
                        bool succ = m_delayed_transactions2.Remove(_id);
                        if (succ)
                        {
                            _log_string(string.Format("Connection {0}, Delayed transaction [{1}] was removed.", parms.Symbol.ConnectionID, _id));
                        }
                        return succ;
                    }
                default:
                    return false;
            }
            

        }

        /// <summary>
        /// The transaction leaves m_transactions before its subscriber is detached and before it is
        /// disposed, so it cannot be found again during teardown.
        /// </summary>
        private void _remove_transaction_impl(int _id)
        {
            ITransaction tr;
            if (!m_transactions.TryGetValue(_id, out tr))
                return;

            _log_string(string.Format("Connection {0}, Transaction [{1}] was removed.", tr.Symbol.ConnectionID, _id));
            m_transactions.Remove(_id);

            // The transaction's own IsRTTransaction flag chooses the cleanup path, because
            // real-time and history subscribers are kept in different tables with different keys.
            if (tr.IsRTTransaction)
                _remove_rt_transaction_impl(tr);
            else
                _remove_h_transaction_impl(tr);
            // Disposal comes last, after the transaction is detached from its subscriber.
            tr.Dispose();
        }

        private void _remove_h_transaction_impl(ITransaction _tr)
        {
            Subscriber sub;
            if (_tr.Symbol.ConnectionID == 1 && m_h_subscribers1.TryGetValue(_tr.Id, out sub))
            {
                sub.UnSubcsribe(_tr);
                m_h_subscribers1.Remove(_tr.Id);
            }
            if (_tr.Symbol.ConnectionID == 2 && m_h_subscribers2.TryGetValue(_tr.Id, out sub))
            {
                sub.UnSubcsribe(_tr);
                m_h_subscribers2.Remove(_tr.Id);
            }
        }

        /// <summary>
        /// Each removal drops one feed reference through DoUnsubscribe, using the subscriber's
        /// current params for the cube key. This matches the one DoSubscribe made when the
        /// transaction was added.
        /// </summary>
        private void _remove_rt_transaction_impl(ITransaction _tr)
        {
            Subscriber sub;
            if (_tr.Symbol.ConnectionID == 1 && m_rt_subscribers1.TryGetValue(_tr.Symbol, out sub))
            {
                // The reference count is decremented before the subscriber is asked to let go. A
                // missing instrument entry skips both steps.
                DoUnsubscribe(sub.transParams);
                // 此物件可以被刪掉時回傳true, 否則回傳false. 
                if (sub.UnSubcsribe(_tr))
                {
                    m_rt_subscribers1.Remove(_tr.Symbol);
                }
            }
            if (_tr.Symbol.ConnectionID == 2 && m_rt_subscribers2.TryGetValue(_tr.Symbol, out sub))
            {
                DoUnsubscribe(sub.transParams);
                // 此物件可以被刪掉時回傳true, 否則回傳false. 
                if (sub.UnSubcsribe(_tr))
                {
                    m_rt_subscribers2.Remove(_tr.Symbol);
                }
            }
        }

        /// <summary>
        /// ID 1 or 2 adds a connection prefix to the message, and any other ID logs the text as it
        /// is.
        /// </summary>
        private void _log_string(int _id, string _str)
        {
            if (_id == 1)
                m_logger.LogText("Connection 1, " + _str);
            else if (_id == 2)
                m_logger.LogText("Connection 2, " + _str);
            else
                m_logger.LogText(_str);
        }

        private void _log_string(string _str)
        {
            _log_string(0, _str);
        }

        /// <summary>
        /// Wraps the RTSubscriber constructor so the real-time path builds subscribers the same way
        /// the history path does through its factory.
        /// </summary>
        static class RTSubscriberFactory
        {
            public static RTSubscriber Create(MPSCLib.AxMPSC mpsc, ConnectionManager connector, TransactionParams transactionParams)
            {
                return new RTSubscriber(mpsc, connector, transactionParams);
            }
        }

        #region properties
        
        /// <summary>
        /// Sum of the sizes of every table, so one real-time transaction that is live and parked is
        /// counted three times: in the transactions, the delayed table and its subscriber. A value
        /// of zero means all tables are empty.
        /// </summary>
        public int Count
        {
            get
            {
                return m_transactions.Count + m_delayed_transactions1.Count + m_delayed_transactions2.Count + m_h_subscribers1.Count + m_h_subscribers2.Count
                    + m_rt_subscribers1.Count + m_rt_subscribers2.Count;
            }
        }
        #endregion
    }



    
}
