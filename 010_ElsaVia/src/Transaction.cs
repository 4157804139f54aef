/*
 * Delivers market data for one data request to the sink held in its parameters. The generic base
 * exposes the request settings and decides whether the session needs an explicit close.
 * RTTransaction buffers single ticks and bars in locked lists, and a flush loop drains them every
 * Refresh_Period, while whole arrays and DOM rows are forwarded at once. HTransaction forwards
 * each historical array and marks the request complete straight after it.
 */
using System;
using System.Collections.Generic;
using IxteTo.DataFeeds;
using Resolution = IxteTo.DataFeeds.Resolution;
using System.Timers;
using System.Threading;
using ElsaVia.fenviviaBase;
using kwTallaLio64ProxyInterop;
namespace ElsaVia
{
    /// <summary>
    /// Exposes the typed parameter object to subclasses and the untyped one to ITransaction
    /// callers; completion and error both end up as Sink.Complete for this id.
    /// </summary>
    abstract class Transaction<TParams> : ITransaction where TParams : TransactionParams
    {
        protected readonly TParams m_params;
        public TransactionParams TransParams { get { return m_params; } }
        protected readonly ConnectionManager Connector;
        public Instrument Symbol { get { return m_params.Symbol; } }
        public bool IsRTTransaction { get { return m_params.IsRTTransaction; } }
        public int Id { get { return m_params.id; } }
        public Field Field
        {
            get { return m_params.Field; }
        }
        public void OnCloseSession()
        {
            m_params.SendTransactionComplete();
        }
        public void OnError()
        {
            m_params.SendTransactionError();
        }
        public abstract void Dispose();
        public bool IsMinuteBar { get { return this.m_params.IsMinuteBar; } }
        public bool IsSSLData
        {
            get { return m_params.IsSSLData; }
        }

        private bool m_needclosesession = true;
        public bool NeedCloseSession
        {
            get
            {
                return m_needclosesession;
            }

        }
        /// <summary>
        /// Only a real-time, non-status-line request whose subscription close is later than the
        /// exchange session close skips the close-session handling.
        /// </summary>
        protected Transaction(TParams _params)
        {
            m_params = _params;
            if(_params.IsRTTransaction && !_params.IsSSLData &&  _params.Exchange.SubscribeCloseLocal >  _params.Exchange.SessionCloseLocal)
            {
                this.m_needclosesession = false;
            
            }
        }
        

    }

    internal class RTTransaction : Transaction<RTTransactionParams>, IRTDataSink
    {
        /// <summary>
        /// Buffered data is drained by the flush loop, and whole arrays passed to OnRTData bypass
        /// the cache entirely.
        /// </summary>
        private System.Timers.Timer m_timer;
        private System.Timers.Timer m_BarTimer;
        private System.Timers.Timer m_StatusLineTimer;
        int Refresh_Period;
        private readonly List<STick> m_cached_ticks = new List<STick>();
        private readonly List<SBar> m_CachedBars = new List<SBar>();
        private SStatusLinePair SStatusLinePair;
        /// <summary>
        /// These flags keep a second flush from starting while the previous one is still sending.
        /// </summary>
        bool ticklock_;
        bool barlock_;
        bool ssllock_;
        int Rest = 1;
        System.Threading.Thread m_ThreadFlush;
        private object m_ssl;
        private bool IsStop = false;

        public RTTransaction(RTTransactionParams _params)
            : base(_params)
        {
        }

        /// <summary>
        /// Polls until Dispose sets IsStop. Status-line requests flush m_ssl; all others flush
        /// ticks, then bars. Exceptions are swallowed so that one failed pass does not end the
        /// loop.
        /// </summary>
        private void TFlushData()
        {
            while (!IsStop)
            {
                try
                {
                    if (m_params.IsSSLData)
                    {
                        TStatusLineFlushData();
                    }
                    else
                    {
                        TTickFlushData();
                        TBarFlushData();
                    }

                }
                catch (Exception )
                {
                }
                Thread.Sleep(Refresh_Period);
            }
        }

        #region  Tick QUOTE
        /// <summary>
        /// Copies and clears the tick cache under the lock, then sends outside it, so producers
        /// calling OnRTData are not blocked by the sink. Ticks taken out are not put back if
        /// sending throws. The flag is reset on every exit path, including the empty-cache return.
        /// </summary>
        private void TTickFlushData()
        {
            STick[] ticks;
            if (this.ticklock_ == false)
            {
                ticklock_ = true;
                lock (this.m_cached_ticks)
                {
                    if (this.m_cached_ticks.Count == 0)
                    {
                        ticklock_ = false;
                        return;
                    }
                  ticks = this.m_cached_ticks.ToArray();

                    this.m_cached_ticks.Clear();
                }
				
				
                try
                {
                    m_params.SendRTData(BarsPack.Bars2Bytes(ticks));
                }
                catch (Exception )
                {
                    ticklock_ = false;
                }
                ticklock_ = false;
            }


        }
        #endregion
        #region  BAR QUOTE
        /// <summary>
        /// Same snapshot-then-send pattern as the tick flush, except that each bar goes out as its
        /// own one-bar packet, in arrival order.
        /// </summary>
        private void TBarFlushData()
        {
            SBar[] bars;

            if (this.barlock_ == false)
            {
                barlock_ = true;
                lock (m_CachedBars)
                {

                    if (this.m_CachedBars.Count == 0)
                    {
                        barlock_ = false;
                        return;
                    }

                    bars = this.m_CachedBars.ToArray();

                    this.m_CachedBars.Clear();
                }
                try
                {
                    for (int i = 0; i < bars.Length; i++)
                    {
                        m_params.SendRTData(BarsPack.Bars2Bytes(new SBar[] { bars[i] }));
                    }
                }
                catch (Exception )
                {

                    barlock_ = false;
                }

                barlock_ = false;

            }
        }
        #endregion
        #region  SSLine

        /// <summary>
        /// Resends whatever object m_ssl holds on every pass; it does not check whether the value
        /// has changed.
        /// </summary>
        private void TStatusLineFlushData()
        {
            object _ssline;

            _ssline = this.m_ssl;

            try
            {
                m_params.SendSSLine(_ssline);
            }
            catch (Exception )
            {
            }
        }
        #endregion
        #region  OLD  TICK
        /// <summary>
        /// Drains the tick cache once and then sleeps for Refresh_Period on the calling thread.
        /// </summary>
        private void FlushTickData()
        {
            STick[] ticks;
            lock (this.m_cached_ticks)
            {
                if (this.m_cached_ticks.Count == 0)
                {
                    ticklock_ = false;
                    return;
                }
                ticks = this.m_cached_ticks.ToArray();
                this.m_cached_ticks.Clear();
            }

            try
            {

                m_params.SendRTData(BarsPack.Bars2Bytes(ticks));

            }
            catch (Exception )
            {
                ticklock_ = false;
            }
            Thread.Sleep(Refresh_Period);

        }
        /// <summary>
        /// Same drain-and-send as FlushTickData, but without the flag handling or the sleep.
        /// </summary>
        private void FlushTickDataImpl()
        {
            STick[] ticks;
            lock (this.m_cached_ticks)
            {
                if (this.m_cached_ticks.Count == 0)
                {
                    return;
                }
                ticks = this.m_cached_ticks.ToArray();
                this.m_cached_ticks.Clear();

            }

            try
            {

                m_params.SendRTData(BarsPack.Bars2Bytes(ticks));

            }
            catch (Exception )
            {
            }

        }
        #endregion
        #region  
        /// <summary>
        /// Bars with Status 2 are skipped unless they are last in the batch. For statuses
        /// [2,2,1,2], only index 2 (status 1) and index 3 (the last) are sent.
        /// </summary>
        private void FlushBarData()
        {
            SBar[] bars;
            int i;
            if (this.barlock_ == false)
            {
                barlock_ = true;
                lock (m_CachedBars)
                {
                    if (this.m_CachedBars.Count == 0)
                    {
                        barlock_ = false;
                        return;
                    }
                    bars = this.m_CachedBars.ToArray();

                    this.m_CachedBars.Clear();
                }
                try
                {
                    int _M = 2;
                    for (i = 0; i < bars.Length; i++)
                    {
                        if (bars[i].Status != _M)
                        {
                            m_params.SendRTData(BarsPack.Bars2Bytes(new SBar[] { bars[i] }));
                        }
                        else if (bars[i].Status == _M && i == bars.Length - 1)
                        {
                            m_params.SendRTData(BarsPack.Bars2Bytes(new SBar[] { bars[i] }));

                        }

                    }
                }
                catch (Exception )
                {

                    barlock_ = false;
                }

                barlock_ = false;

            }
        }
        #endregion

        #region  STATUSLINE
        /// <summary>
        /// Sends the most recent status line with its mask, then clears it, so each stored pair
        /// goes out at most once.
        /// </summary>
        private void FlushStatusLineData()
        {
            if (SStatusLinePair == null)
                return;
            try
            {
                m_params.SendSSLine(BarsPack.StatusLine2Bytes(SStatusLinePair.SStatusLine), (int)SStatusLinePair.Mask);

            }
            catch (Exception )
            {
            }
            SStatusLinePair = null;
        }
        #endregion
        /// <summary>
        /// Setting IsStop ends the flush loop after its current sleep; cached data that has not
        /// been flushed is not sent.
        /// </summary>
        public override void Dispose()
        {
            lock (this.m_cached_ticks)
            {
                IsStop = true;
            }
        }

        /// <summary>
        /// Single ticks are queued and wait for the next flush pass.
        /// </summary>
        public void OnRTData(STick _tick)
        {
            lock (this.m_cached_ticks)
            {

                m_cached_ticks.Add(_tick);
            }
        }
	
        /// <summary>
        /// Tick arrays are sent immediately as one packet; an empty array is ignored and send
        /// errors are swallowed.
        /// </summary>
        public void OnRTData(STick[] _ticks)
        {
               if (_ticks.Length == 0)
               {
                return;
               }
    
                    try
                    {
                        m_params.SendRTData(BarsPack.Bars2Bytes(_ticks));
                }
                    catch (Exception )
                    {
                    }
          
       
        }
	
        public void OnRTData(SBar[] _bar)
        {
            if (_bar.Length == 0)
            {
                return;
            }
            try
            {
                m_params.SendRTData(BarsPack.Bars2Bytes(_bar));
            }
            catch (Exception )
            {
            }


        }

        /// <summary>
        /// Single bars are queued for TBarFlushData.
        /// </summary>
        public void OnRTData(SBar _bar)
        {
            lock (this.m_CachedBars)
            {

                m_CachedBars.Add(_bar);
            }
        }

        #region  STATUSLINE

        /// <summary>
        /// Replaces any pair still pending, so only the latest status line per flush survives.
        /// </summary>
        public void OnStatusLine(SStatusLine _ssline, int _mask)
        {
            SStatusLinePair = new SStatusLinePair(_ssline, _mask);
        }
        #endregion


        #region  STATUSLINE2 

        /// <summary>
        /// Forwards straight to the sink, without caching and without the Update call that the byte
        /// overload makes.
        /// </summary>
        public void OnStatusLine(object _ssline)
        {
            m_params.SendSSLine(_ssline);
        }
        #endregion


        public void OnDOMData(SDOMRow[] _domdata)
        {
            m_params.SendDOM(_domdata);
        }
    }
    internal class SStatusLinePair
    {
        public SStatusLine SStatusLine;
        public int Mask;
        public SStatusLinePair(SStatusLine sStatusLine, int mask)
        {
            this.SStatusLine = sStatusLine;
            this.Mask = mask;
        }
    }
    /// <summary>
    /// Announces the request as online as soon as it is built.
    /// </summary>
    internal class HTransaction : Transaction<HTransactionParams>, IHDataSink
    {
        public HTransaction(HTransactionParams _params)
		    :base(_params)
	    {
            m_params.SendStatus(ConnectionStatus.eCS_ONLINE);
        }


        /// <summary>
        /// Each batch is sent and then immediately completed, so the request ends after the first
        /// array delivered.
        /// </summary>
        public void OnHData(STick[] _bar)
        {
            m_params.SendHData(BarsPack.Bars2Bytes(_bar));
            m_params.SendHDataFinish();
        }

        public void OnHData(SBar[] _bar)
        {
            m_params.SendHData(BarsPack.Bars2Bytes(_bar));
            m_params.SendHDataFinish();
        }

        public void OnHData(SBarEx[] _bar)
        {
            m_params.SendHData(BarsPack.Bars2Bytes(_bar));
            m_params.SendHDataFinish();
        }


        public override void Dispose()
        {
        }
    }
}
