/*
 * Holds the settings of one data request, namely id, instrument, sink, exchange and resolution,
 * and routes everything sent for it to the SupplierSink under that id. The real-time and history
 * subclasses add their own send helpers and time range, and Add2Pool hands each object to the pool
 * method for its kind. The base class also caches the last tick time, last trade, bid and ask bars
 * and total volume, which callers set and read through its accessors.
 */
using System;
using IxteTo.DataFeeds;
using kwTallaLio64ProxyInterop;
using ElsaVia.fenviviaBase;
namespace ElsaVia
{
    /// <summary>
    /// Subclasses set IsRTTransaction and Add2Pool, which decide how the pool treats a request.
    /// </summary>
    abstract class TransactionParams
    {
        private readonly int _id;
        private readonly Instrument _symbol;
        protected readonly SupplierSink Sink;
        private readonly Exchange _exchange;

        private readonly Resolution _resolution;

        /// <summary>
        /// Reload flags are only stored here; callers set and read them through NeedTickReoload and
        /// NeedMinuteReoload.
        /// </summary>
        private bool _tick_reload;
        private bool _minute_reload;
        private bool _isssl;
        private bool _isdom;
        #region CACHE TICK TIME
        private DateTime _last_tick_time;
        public DateTime GetLastTickTime
        {
            get { return this._last_tick_time; }
        }
        #endregion
        #region CACHE LAST TRADE,BID,ASK
        private SBar _last_trade;
        private SBar _last_bid;
        private SBar _last_ask;
        public SBar GetLastTradeBar
        {
            get { return this._last_trade; }
        }
        public SBar GetLastBidBar
        {
            get { return this._last_bid; }
        }
        public SBar GetLastAskBar
        {
            get { return this._last_ask; }
        }

       
        #endregion

        private float _last_totalvolume;
        public float GetLastTotalVolume
        {
            get { return this._last_totalvolume; }
        }


        protected readonly ConnectionManager Connector;

        public abstract void Add2Pool(TransactionsPool pool);
        public abstract bool IsRTTransaction
        {
            get;
        }

        /// <summary>
        /// The exchange's subscribetype_ fixes the data kind for good: 2 marks a status-line
        /// request, 3 a DOM request, and any other value neither.
        /// </summary>
        protected TransactionParams(int id, Instrument symbol, SupplierSink sink, Exchange exchange, Resolution resolution)
        {
            _id = id;
            _symbol = symbol;
            Sink = sink;
            _exchange = exchange;
            _resolution = resolution;
            _isssl = _exchange.subscribetype_ == 2 ? true : false;
            _isdom = _exchange.subscribetype_ == 3 ? true : false;
        }

        public override string ToString()
        {
            return string.Format("ID[{0}], Symbol[{1}].", _id, _symbol);
        }
        public int id
        {
            get
            {
                return _id;
            }
        }
        public Instrument Symbol
        {
            get
            {
                return _symbol;
            }
        }
        public Field Field
        {
            get { return _symbol.FieldOrign; }
        }


        /// <summary>
        /// Stamps the status with the current UTC time; the overload below takes a caller-supplied
        /// time.
        /// </summary>
        protected void SendStatus(RequestMode _mode, ConnectionStatus _status)
        {
            Sink.SendStatus(id, _mode, _status, DateTime.UtcNow);
            
        }
        protected void SendStatus(RequestMode _mode, ConnectionStatus _status, DateTime _dt)
        {
            Sink.SendStatus(id, _mode, _status, _dt);
            
        }
        public void SendTransactionComplete()
        {
            Sink.Complete(id);

        }
        /// <summary>
        /// An error is reported the same way as a normal completion.
        /// </summary>
        public void SendTransactionError()
        {
            SendTransactionComplete();
        }
        public Exchange Exchange
        {
            get { return _exchange; }
        }
        public Resolution Resolution
        {
            get { return _resolution; }
        }


        public bool IsMinuteBar
        {
            get
            {
                if (this.Resolution != IxteTo.DataFeeds.Resolution.eR_MINUTE)
                {
                    return false;

                }
                else return true;
            }
        }
        public bool IsSSLData
        {
            get
            {
                return _isssl;
            }
        }
        public bool IsDomData
        {
            get
            {
                return _isdom;
            }
        }
        public bool NeedTickReoload
        {
            get
            {
                return _tick_reload;
            }
            set
            {
                _tick_reload = value;
            }
        }

        public bool NeedMinuteReoload
        {
            get
            {
                return _minute_reload;
            }
            set
            {
                _minute_reload = value;
            }
               
        }
        /// <summary>
        /// Gives tick 'T', minute 'N' and day 'D'; any other resolution also falls back to 'T'.
        /// </summary>
        public char ResolutionAsChar
        {
            get
            {
                switch (Resolution)
                {
                    case Resolution.eR_TICK:
                        return 'T';
                    case Resolution.eR_MINUTE:
                        return 'N';
                    case Resolution.eR_DAY:
                        return 'D';
                    default:
                        return 'T';
                }
            }
        }

        public void SetLastTickTime(DateTime _status)
        {
            _last_tick_time = _status;
        }
        public void SetLastTradeBar(SBar _status)
        {
            _last_trade = _status;
        }
        public void SetLastBidBar(SBar _status)
        {
            _last_bid = _status;
        }
        public void SetLastAskBar(SBar _status)
        {
            _last_ask = _status;
        }
        public void SetLastTotalVolume(float _status)
        {
            _last_totalvolume = _status;
        }
    }

    internal class RTTransactionParams : TransactionParams
    {
        private readonly DateTime m_to;
        private readonly short m_refresh;
        /// <summary>
        /// To and refresh are stored as given, without checks.
        /// </summary>
        public RTTransactionParams(int id, Instrument symbol, SupplierSink sink,
          DateTime to, Resolution res, Exchange exchange, short refresh)
            : base(id, symbol, sink, exchange, res)
        {
            m_to = to;
            m_refresh = refresh;
        }

        public override void Add2Pool(TransactionsPool _pool)
        {
            _pool.AddRTTransaction(this);
        }

        public void SendStatus(ConnectionStatus _status)
        {
            SendStatus(RequestMode.eRM_RealTime, _status);
        }
        /// <summary>
        /// Each data packet is followed by an Update_OnEvent for this id.
        /// </summary>
        public void SendRTData(byte[] _data)
        {
            Sink.DataChanged(id, _data);
            Update_OnEvent();
        }
        /// <summary>
        /// The byte status line is followed by Update; the object overload below makes no update
        /// call.
        /// </summary>
        public void SendSSLine(byte[] _data, int _mask)
        {
            Sink.StatusLine(id, _data, _mask);
            Update();
        }
        public void SendSSLine(object _data)
        {
            Sink.StatusLine(id, _data);
        }
        public void SendDOM(SDOMRow[] _data)
        {
            Sink.UpdateDOM(id, _data);
        }
        public void Update()
        {
            Sink.Update(id);
        }
        public void Update_OnEvent()
        {
            Sink.Update_OnEvent(id);
        }
        public override bool IsRTTransaction
        {
            get { return true; }
        }
        public DateTime To
        {
            get { return m_to; }
        }
        public short Refresh
        {
            get { return m_refresh; }
        }
    }

    internal class HTransactionParams : TransactionParams
    {
        /// <summary>
        /// For intraday resolutions, To is clamped to the exchange day close converted to UTC. If
        /// the close is 21:00 UTC and 23:00 is requested, To becomes 21:00, while an earlier To is
        /// kept. Day requests keep To unchanged, and From is never adjusted.
        /// </summary>
        public HTransactionParams(int id, Instrument symbol, Resolution resol, DateTime from, DateTime to, SupplierSink lstnr, Exchange exchange)
            : base(id, symbol, lstnr, exchange, resol)
        {
            if (resol != Resolution.eR_DAY)
            {
                _to = (exchange.DateTimeExchange2UTC(exchange.DayCloseLocal) < to) ? exchange.DateTimeExchange2UTC(exchange.DayCloseLocal) : to;

            }
            else
                _to = to;


            _from = from;
        }
        public override string ToString()
        {
            return string.Format("{0} {1}, FromExchTZ: {2}, ToExchTZ: {3}.", base.ToString(), Resolution, FromExchangeTimeZone, ToExchangeTimeZone);
        }
        public DateTime To
        {
            get { return _to; }
            // The setter bypasses the clamp that the constructor applies.
            set { _to = value; }
        }
        public DateTime From
        {
            get { return _from; }
            set { _from = value; }
        }
        /// <summary>
        /// Both ends are inclusive, and the argument must be in UTC like From and To.
        /// </summary>
        public bool IsHitInInterval(DateTime utcDate)
        {
            return (this.From <= utcDate) && (utcDate <= To);
        }

        /// <summary>
        /// Converts the stored UTC bounds back to exchange-local time for display.
        /// </summary>
        public DateTime ToExchangeTimeZone
        {
            get
            {
                return Exchange.DateTimeUTC2Exchange(_to);
            }
        }
        public DateTime FromExchangeTimeZone
        {
            get
            {
                return Exchange.DateTimeUTC2Exchange(_from);
            }
        }
        public override void Add2Pool(TransactionsPool pool)
        {
            pool.AddHTransaction(this);
        }

        /// <summary>
        /// Data goes to the sink under this request's id; SendHDataFinish completes the request
        /// separately.
        /// </summary>
        public void SendHData(byte[] data)
        {
            Sink.DataChanged(id, data);
        }

        public void SendStatus(ConnectionStatus status)
        {
            SendStatus(RequestMode.eRM_History, status);
        }

        public void SendHDataFinish()
        {
            Sink.Complete(id);
        }
        public override bool IsRTTransaction
        {
            get { return false; }
        }

        private DateTime _from;
        private DateTime _to;
    }

}
