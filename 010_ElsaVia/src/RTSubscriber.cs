using System;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IxteTo.Charting.PriceData;
using IxteTo.DataFeeds;
using Cube.Client.MPSNet;
using ElsaVia.fenviviaBase;
using brireDexProxyInterop;
using kwTallaLio64ProxyInterop;

namespace ElsaVia
{
	/// <summary>
	/// Summary description for RTSubscriber.
	/// </summary>
	internal class RTSubscriber : Subscriber
	{
		#region Constants
		private const int oneHundredMillion = 100000000;
		private const double OneOfTenThousand = 0.0001;
		public const int IndexAmountBase = 10000;
		#endregion

		#region Data Members

		private readonly List<IRTDataSink> _sinks;
		private SBar _last_trade;				// Last trade minute bar
		private SBar _last_bid;					// Last bid minute bar
		private SBar _last_ask;					// Last ask minute bar
		private STick _last_trade_tick;			// The last trade tick
		private STick _last_bid_tick;			// The last bid tick
		private STick _last_ask_tick;			// The last ask tick
		private DateTime _last_tick_time;		// Last tick datetime part
		private int _count_trade;				// Count for trade bars
		private int _count_bid;				// Count for bid bars
		private int _count_ask;				// Count for ask bars
		private bool _index_first_minutebar;	// Is this the first time for index update
		private Dictionary< uint, Field > _request_list;	// All cached requests and their fields
		private bool _is_first_tick = true;					// Is this the first tick: Used for download daystick. DayTick only need to apply once when subscribe
		private bool _is_first_minutebar = true;			// Is this the first time for Minute: Only used this to whether log info
		private bool _is_index_close_first_tick;			// After session close then time update, first update will be discarded(Only for Taiwanese index)
		private SStatusLineEX ssl;								// SStatusLine for current runtime data
		private float _last_tick_totalvolume;					// The totalvolume of last trade

		private int Refresh_Period= 250; //每次重新整理時間
		private int Rest = 1;

		private int DoGetLastMinuteTimes = 0; 
		private int MaxGetLastMinuteTimes = 3; 
		#endregion

		#region Timers
		private System.Threading.Timer m_AskCloseMinuteBarTimer;
		private System.Threading.Timer m_BidCloseMinuteBarTimer;
		private System.Threading.Timer m_TradeCloseMinuteBarTimer;
		private System.Threading.Timer m_TradeCloseSessionTimer;
		private System.TimeSpan m_tsCloseMinuteBar = new TimeSpan( 0,3,0 );	  // Close and Update for every 3 minutes
		private System.TimeSpan m_tsCloseSession = new TimeSpan(0,0,10);			 // Close Trade Session Timespan
		#endregion
		
		private DateTime sessionOpenTime;			// This time is treated as the settlement time of a symbol
		private DateTime sessionCloseTime;			// This time is treated as the settlement time of a symbol
		private DateTime sessionOpenTimeNext;		// Because TW index will update real time, so the open time of last session is treated as the close of next, to make sure the update of minutebar can work.
		private bool _containMinute;				// Whether this subscriber will calculate and notifies MinuteBar

		private DateTime SimServerDate = DateTime.UtcNow;	// For Fenvivia Only: According with ElsaVia to Create File in Reg

		#region Queues & Caches


		List<STick> m_cached_ticks = new List<STick>();
		List<SBar> m_CachedBars = new List<SBar>();
		
		protected Queue<STick> _ticksQueue = new Queue<STick>();
		protected Queue<SBar> _barsQueue = new Queue<SBar>();
		private object m_ssl;
		#endregion
		private Thread m_ThreadFlush;
		private bool IsStop = false;

		private bool ticklock_ = false;
		private bool flushlock_ = false;
		private DateTime flushdt_ = DateTime.MaxValue;

		private bool ssllock_ = false;
		#region Constructors
		public RTSubscriber( MPSCLib.AxMPSC mpsc, ConnectionManager connector, TransactionParams transactionParams ) : base( mpsc, connector, transactionParams )
		{
			_sinks = new List<IRTDataSink>();

			_request_list = new Dictionary< uint, Field >();

			double nResfresh = Convert.ToDouble(connector.ConnParams.refresh >= 1 && connector.ConnParams.refresh <= 1000 ? connector.ConnParams.refresh : 250);
			Refresh_Period = (int)nResfresh;
			if( ( transactionParams.Symbol ).CategoryAsChar == 'I' )
			{
				_index_first_minutebar = true;  // This is the first time for minutebar update
			}

			if (1 == transactionParams.Symbol.ConnectionID)
			{
				SimServerDate = connector.ServerDate1;
			}
			else
			{
				SimServerDate = connector.ServerDate2;
			}

			GC.KeepAlive(m_TradeCloseSessionTimer);
			GC.KeepAlive(m_AskCloseMinuteBarTimer);
			GC.KeepAlive(m_BidCloseMinuteBarTimer);
			GC.KeepAlive(m_TradeCloseMinuteBarTimer);

			m_ThreadFlush = new Thread(new ThreadStart(FlushSink));
			m_ThreadFlush.IsBackground = true;
			m_ThreadFlush.Start(); 
		}
		#endregion

		#region Cache
		private STick[] CacheHandle(string action, STick tick)
		{
			Queue<STick> temp = null;
			Monitor.Enter(temp = _ticksQueue);		
			try
			{
				switch (action.ToUpper())
				{
					case "SET":
						_ticksQueue.Enqueue(tick);
						break;
					case "GET":
						int stack = _ticksQueue.Count;
						STick[] tickSticks = new STick[stack];
						for (int i = 0; i < stack; i++)
						{
							tickSticks[i] = _ticksQueue.Dequeue();
						}
						return tickSticks;
				}
				return null;
			}
			finally { Monitor.Exit(temp); }		
		}

		private SBar[] CacheHandle(string action, SBar bar)
		{
			Queue<SBar> temp = null;
			Monitor.Enter(temp = _barsQueue);		
			try
			{
				switch (action.ToUpper())
				{
					case "SET":
						_barsQueue.Enqueue(bar);
						break;
					case "GET":
						int stack = _barsQueue.Count;
						SBar[] barSticks = new SBar[stack];
						for (int i = 0; i < stack; i++)
						{
							barSticks[i] = _barsQueue.Dequeue();
						}
						return barSticks;
				}
				return null;
			}
			finally { Monitor.Exit(temp); }		
		}

		private void FlushSink() {
			while (!IsStop) {
				FlushData();
				Thread.Sleep(Refresh_Period);
			}
		}

		private void FlushData()
		{
			STick[] _ticks = CacheHandle("GET", new STick());
			SBar[] _bars = CacheHandle("GET", new SBar());

			if (_ticks.Length > 0 || _bars.Length > 0)
			{
				UpdateRTSink(_ticks, _bars);
			}
		}

		private void UpdateRTSink( STick[] _ticks, SBar[] _bars)
		{
			IRTDataSink[] _tmpsinks;
			Monitor.Enter(_sinks);	
			try
			{
				_tmpsinks = _sinks.ToArray();

				foreach( IRTDataSink s in _tmpsinks )
				{
					if (s.Symbol.ConnectionID == MPSC.id && !s.IsSSLData)
					{
						if (s.IsMinuteBar)
						{
							if(_bars.Length>0)
								s.OnRTData( _bars );
						}
						else
						{
							if (_ticks.Length > 0) 
								s.OnRTData( _ticks );
						}
					}
				}
			}
			finally { Monitor.Exit(_sinks); }
		}
		#endregion

		#region Abstract Subscriber Implementation

		public override void Subcsribe( IDataSink sink )
		{
			IRTDataSink _sink;
			Monitor.Enter(_sinks);
			try
			{
				_sink = (IRTDataSink)sink;
				// Skip if already subscribed
				if ( 0 <= _sinks.IndexOf( _sink ) )
				{
					Connector.Logger.LogText( string.Format( "{0} Already subscribed", _sink.Symbol ) );
					return;
				}

				_sinks.Add( _sink );

				if (
					!TransParams.IsSSLData && 
					!TransParams.IsDomData && 
					sessionCloseTime < TransParams.Exchange.SessionCloseUTC
					)
				{
					sessionCloseTime = TransParams.Exchange.SessionCloseUTC;
					sessionOpenTime = TransParams.Exchange.SessionOpenUTC;
					sessionOpenTimeNext = TransParams.Exchange.UTCOpenNext( sessionCloseTime );
					SetTimerToCloseSession();
				}

				if (TransParams.IsSSLData)
				{
					IsStop = true;
					m_ThreadFlush.Abort(); 
				}
				_containMinute = _containMinute ? _containMinute : !TransParams.IsSSLData && _sink.IsMinuteBar;
				if( ++_count == 1 )
				{
					DoSubscribe();
					Name = TransParams.Symbol.ToString();
					StartThread();
				}
			}
			finally { System.Threading.Monitor.Exit(_sinks); }
		}

		public override bool UnSubcsribe( IDataSink sink )
		{
			Monitor.Enter(_sinks);
			try
			{
				if ( !_sinks.Remove( (IRTDataSink)sink ) )
					return false;

				if( --_count == 0 )
				{
					EndThread();
					return true;
				}
				return false;
			}
			finally { System.Threading.Monitor.Exit(_sinks); }
		}

		public override bool UnSubcsribeAll()
		{
			Monitor.Enter(this);
			try
			{
				while (_count != 0)
				{
					_count = --_count;

					Connector.Logger.LogText(
						string.Format("Connection {0}, Symbol: {1}, UnSubscribeAll: {2}, Type: {3}, count: {4}",
													TransParams.Symbol.ConnectionID,
													TransParams.Symbol.Name, TransParams.Symbol.CubeSymbolName,
													TransParams.Symbol.Type, _count));
				}
				EndThread();
				return true;
			}
			finally { System.Threading.Monitor.Exit(this); }
		}

		#endregion

		#region Runtime Subscribe

		protected override void OnProcess( string item )
		{
			if (ConnectionParams.ticklog)
			{
				Connector.Logger.LogText(
					string.Format(@"@{2:HH:mm:ss:ffffff}@TickLog@Symbol: {0} Resoultion:{1} Data:{3}",
						TransParams.Symbol, TransParams.Resolution, DateTime.Now, item));
			}

			switch (TransParams.Exchange.subscribetype_)
			{
				case 3: OnRuntimeTickDOM( item ); break;
				case 2: OnRuntimeTickSSL( item ); break;
				default: OnRuntimeTick( item ); break;
			}
		}

		protected virtual bool IsMyData( MPSSymbolItem item )
		{
			return TransParams.Symbol.IsMyData( item.Symbol, item.SType );
		}

		private void OnRuntimeTick(string value)
		{
			DateTime _sys_utc = DateTime.UtcNow;
			DateTime _time;

			string[] _tmp = value.Split(new char[] { '|' });

			if (_tmp.Length == 3)
			{
				if (_is_index_close_first_tick == false)
				{
					if (Utils.IsTaiwanIndexRelated(TransParams.Exchange.ExchangeName, TransParams.Symbol.CategoryAsChar, TransParams.Symbol.extName))
					{
						if (_tmp[2].Substring(0, 6) == "133000"
							|| _tmp[2].Substring(0, 6) == "133100")
						{
							_is_index_close_first_tick = true;
							return;
						}
					}
				}

				// Tick Data
				STick _trade_tick;
				STick _bid_tick;
				STick _ask_tick;
				STick _bid_1_tick, _bid_2_tick, _bid_3_tick, _bid_4_tick, _bid_5_tick;
				STick _ask_1_tick, _ask_2_tick, _ask_3_tick, _ask_4_tick, _ask_5_tick;
				
				// only for two-in-one
				float _totalvolume = 0;

				if (TransParams.Symbol.Name == "TWSE-STA" && _tmp[2].Substring(0, 6) == "143000")
				{
					return;
				}

				if (Utils.IsTickField(ParseUtils.Toshort(_tmp[1])) && TransParams.Field == Field.eF_TRADE) // Trade Field
				{
					_trade_tick = TickRTBarExtractorFactory.Create(TransParams).ExtractTrade(_tmp[2], _sys_utc, BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_REAL_TIME_DATA, out _bid_tick, out _ask_tick, out _totalvolume);
					UpdateQueue(TransParams.Symbol.Name, _trade_tick, _bid_tick, _ask_tick);
					// fix trade time
					_time = Utils.JulianDate2DateTime(_trade_tick.Date, _trade_tick.Time);
					_time = TransParams.Exchange.Fix2SessionTimeUTC(_time);
					Utils.DateTime2JulianDate(_time, out _trade_tick.Date, out _trade_tick.Time);
					_bid_tick.Date = _ask_tick.Date = _trade_tick.Date; _bid_tick.Time = _ask_tick.Time = _trade_tick.Time;

					// Required when subscribing/reconnect
					if (TransParams.NeedTickReoload)
					{
						Connector.Logger.LogText(string.Format("[{0}]TickReload{1}", transParams.id,transParams.Symbol.Name));
						TransParams.NeedTickReoload = false;
						_last_tick_time = TransParams.GetLastTickTime;
						if (_time - _last_tick_time < TimeSpan.Zero)
						{
							SendTickRequest(_last_tick_time, _time);
						}
						else
						{
							SendTickRequest(_time.AddSeconds(-10), _time);
						}
					}

					// Required when subscribing/reconnect
					if (TransParams.NeedMinuteReoload && TransParams.GetLastTradeBar.Time != 0)
					{
                        _last_trade = TransParams.GetLastTradeBar;
                    }

					// 20150504 原本分K在reload時會沒有值
					if (
						ConnectionParams.IsTWMinute &&
						_containMinute &&
						(Utils.NotUsed(_last_trade) && _trade_tick.Price != 0) 
					){
						STick t = _trade_tick; t.Time = Utils.DateTime2SBarJulian(_time, sessionOpenTime, sessionCloseTime, ConnectionParams.IsTWMinute ? 1 : 0);
						default_minute_bar(out _last_trade, t, 0);

						DateTime startUTC = TransParams.Exchange.DateTimeExchange2UTC(TransParams.Exchange.SubscribeOpenLocal).AddMinutes(1.00);
						while( startUTC < Utils.JulianDate2DateTime(_last_trade.Date, _last_trade.Time) && TransParams.Symbol.extName == " ")
						{
							DoMinuteRequest(startUTC, TransParams.Field, BarStatus.eBS_REAL_TIME_DATA);
							startUTC = startUTC.AddMinutes(1.00);
						}
					}

					if (_trade_tick.Price != 0)
					{
						// every new trade
						if ( (_totalvolume == 1) || ( _totalvolume > transParams.GetLastTotalVolume))
						{
							_last_tick_time = _time;
							TransParams.SetLastTickTime(_last_tick_time);
							ForEachOnRTData(_trade_tick, Field.eF_TRADE,_totalvolume);
						}
					}
				}

				if (Utils.IsBidAskField(ParseUtils.Toshort(_tmp[1])) && TransParams.Field == Field.eF_TRADE) // Only BidAsk Field
				{
					TickRTBarExtractorFactory.Create(TransParams).ExtractBidAsk(_tmp[2], _sys_utc, BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_REAL_TIME_DATA, out _bid_1_tick, out _bid_2_tick, out _bid_3_tick, out _bid_4_tick, out _bid_5_tick, out _ask_1_tick, out _ask_2_tick, out _ask_3_tick, out _ask_4_tick, out _ask_5_tick,out _trade_tick);
					switch(TransParams.Symbol.extName)
					{
						case "B1": _trade_tick = _bid_1_tick; break;
						case "B2": _trade_tick = _bid_2_tick; break;
						case "B3": _trade_tick = _bid_3_tick; break;
						case "B4": _trade_tick = _bid_4_tick; break;
						case "B5": _trade_tick = _bid_5_tick; break;
						case "A1": _trade_tick = _ask_1_tick; break;
						case "A2": _trade_tick = _ask_2_tick; break;
						case "A3": _trade_tick = _ask_3_tick; break;
						case "A4": _trade_tick = _ask_4_tick; break;
						case "A5": _trade_tick = _ask_5_tick; break;
						default: _trade_tick = _bid_1_tick; break;
					}

					// fix trade time
					_time = Utils.JulianDate2DateTime(_trade_tick.Date, _trade_tick.Time);
					_time = TransParams.Exchange.Fix2SessionTimeUTC(_time);
					Utils.DateTime2JulianDate(_time, out _trade_tick.Date, out _trade_tick.Time);

					// Required when subscribing/reconnect
					if (TransParams.NeedMinuteReoload && TransParams.GetLastTradeBar.Time != 0)
					{
						_last_trade = TransParams.GetLastTradeBar;
					}

					if ( _containMinute && Utils.NotUsed( _last_trade ) && _trade_tick.Price != 0 )
					{
						default_minute_bar( out _last_trade, _trade_tick, 0 );
					}
					if (_trade_tick.Price != 0)
					{
						_last_tick_time = _time;
						TransParams.SetLastTickTime(_last_tick_time); 
						ForEachOnRTData(_trade_tick,Field.eF_TRADE);
					}
				}

				if( Utils.IsBidAskField( ParseUtils.Toshort( _tmp[1] ) ) && TransParams.Field != Field.eF_TRADE ) // Only Trade Field
				{
					TickRTBarExtractorFactory.Create(TransParams).ExtractBidAsk(_tmp[2], _sys_utc, BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_REAL_TIME_DATA, out _bid_1_tick, out _bid_2_tick, out _bid_3_tick, out _bid_4_tick, out _bid_5_tick, out _ask_1_tick, out _ask_2_tick, out _ask_3_tick, out _ask_4_tick, out _ask_5_tick,out _trade_tick);
					_bid_tick = _bid_1_tick;
					_ask_tick = _ask_1_tick;
					UpdateQueue(TransParams.Symbol.Name, _trade_tick, _bid_tick, _ask_tick);

					// fix trade time
					_time = Utils.JulianDate2DateTime( _bid_tick.Date, _bid_tick.Time );
					_time = TransParams.Exchange.Fix2SessionTimeUTC( _time );
					Utils.DateTime2JulianDate( _time, out _bid_tick.Date, out _bid_tick.Time );
					_ask_tick.Date = _bid_tick.Date; _ask_tick.Time = _bid_tick.Time;

					// Required when subscribing/reconnect
					if( TransParams.NeedTickReoload )
					{
						TransParams.NeedTickReoload = false;
						_last_tick_time = TransParams.GetLastTickTime;
						if (_time - _last_tick_time < TimeSpan.Zero)
                        {
                            SendTickRequest(_last_tick_time, _time);
                        }
                        else
                        {
						    SendTickRequest( _time.AddSeconds( -10 ), _time );
                        }
					}

					// Required when subscribing/reconnect
					if( TransParams.NeedMinuteReoload ) {
						if (TransParams.GetLastBidBar.Time != 0)
							_last_bid = TransParams.GetLastBidBar;
						if (TransParams.GetLastAskBar.Time != 0)
							_last_ask = TransParams.GetLastAskBar;
					}

					if( _containMinute && Utils.NotUsed( _last_bid ) && _bid_tick.Price != 0 ) {
						default_minute_bar( out _last_bid, _bid_tick, 0 );
					}

					if( _containMinute && Utils.NotUsed( _last_ask ) && _ask_tick.Price != 0 ) {
						default_minute_bar( out _last_ask, _ask_tick, 0 );
					}
					
					if( TransParams.Symbol.haveBidAsk )
					{
						if( TransParams.Field == Field.eF_BID && _bid_tick.Price != 0 )
						{
							ForEachOnRTData( _bid_tick, Field.eF_BID );
						}
						if( TransParams.Symbol.haveBidAsk && TransParams.Field == Field.eF_ASK && _ask_tick.Price != 0 )
						{
							ForEachOnRTData( _ask_tick, Field.eF_ASK );
						}
					}
				}
				
				transParams.SetLastTotalVolume(_totalvolume);
			}
		}

		private void OnRuntimeTickSSL(string value)
		{
			DateTime _sys_utc = DateTime.UtcNow;
			DateTime _time;

			string[] _tmp = value.Split(new char[] { '|' });

			if (_tmp.Length == 3)
			{
				// Get open data of today's if this is the first time to receive tick
				if (_is_first_tick)
				{
					_is_first_tick = false;
					DoDayRequest();
				}

				// Tick Data
				STick _trade_tick;
				STick _bid_tick;
				STick _ask_tick;
				// only for two-in-one
				float _totalvolume = 0;
				
				if (Utils.IsTickField(ParseUtils.Toshort(_tmp[1])) && TransParams.Field == Field.eF_TRADE) // Trade Field
				{
					_trade_tick = TickRTBarExtractorFactory.Create(TransParams).ExtractTrade(_tmp[2], _sys_utc, BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_REAL_TIME_DATA, out _bid_tick, out _ask_tick, out _totalvolume);
					UpdateQueue(TransParams.Symbol.Name, _trade_tick, _bid_tick, _ask_tick);
					// fix trade time
					_time = Utils.JulianDate2DateTime(_trade_tick.Date, _trade_tick.Time);
					Utils.DateTime2JulianDate(_time, out _trade_tick.Date, out _trade_tick.Time);
					_bid_tick.Date = _ask_tick.Date = _trade_tick.Date; _bid_tick.Time = _ask_tick.Time = _trade_tick.Time;

					// 期貨指數用此判斷是否送出SSL
					if ( transParams.Symbol.extName != " " || (_trade_tick.Price != 0 && _totalvolume > transParams.GetLastTotalVolume))
						{
							_last_tick_time = _time;
						TransParams.SetLastTickTime(_last_tick_time);
						SendSSL(UpdateSSLine(_trade_tick, _bid_tick, _ask_tick, _totalvolume));
					}
				}
				transParams.SetLastTotalVolume(_totalvolume);
			}
		}

		private void OnRuntimeTickDOM(string value)
		{
			DateTime _sys_utc = DateTime.UtcNow;
			// only for two-in-one
			float _totalvolume = 0;

			STick _trade_tick;
			STick _bid_1_tick;
			STick _bid_2_tick;
			STick _bid_3_tick;
			STick _bid_4_tick;
			STick _bid_5_tick;
			STick _ask_1_tick;
			STick _ask_2_tick;
			STick _ask_3_tick;
			STick _ask_4_tick;
			STick _ask_5_tick;

			string[] _tmp = value.Split(new char[] { '|' });

			if (Utils.IsTickField(ParseUtils.Toshort(_tmp[1])))
			{
				// Trade Tick
				_trade_tick = TickRTBarExtractorFactory.Create(TransParams).ExtractTrade(_tmp[2], _sys_utc, BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_REAL_TIME_DATA, out _bid_1_tick, out _ask_1_tick, out _totalvolume);
				UpdateQueue(TransParams.Symbol.Name, _trade_tick, _bid_1_tick, _ask_1_tick);

				SDOMRow[] _dom_data = new SDOMRow[1];
				SetDOM(_trade_tick, _ask_1_tick, _bid_1_tick, ref _dom_data);
				ForEachOnDOMData(_dom_data);
			}

			if (Utils.IsBidAskField(ParseUtils.Toshort(_tmp[1])) && TransParams.Field != Field.eF_TRADE)
			{
				TickRTBarExtractorFactory.Create(TransParams).ExtractBidAsk(_tmp[2], _sys_utc, BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_REAL_TIME_DATA, out _bid_1_tick, out _bid_2_tick, out _bid_3_tick, out _bid_4_tick, out _bid_5_tick, out _ask_1_tick, out _ask_2_tick, out _ask_3_tick, out _ask_4_tick, out _ask_5_tick,out _trade_tick);
                UpdateQueue(TransParams.Symbol.Name, _trade_tick, _bid_1_tick, _ask_1_tick);
                SDOMRow[] _dom_data = new SDOMRow[5];
				SetDOM(_trade_tick, _ask_1_tick, _ask_2_tick, _ask_3_tick, _ask_4_tick, _ask_5_tick, _bid_1_tick, _bid_2_tick, _bid_3_tick, _bid_4_tick, _bid_5_tick, ref _dom_data);
				ForEachOnDOMData(_dom_data);
			}
		}
		#endregion

		#region Event Listener

		protected virtual bool ShouldBeDisgarded(DateTime barUTCTime)
		{
			if( TransParams.Symbol.extName == " ")
            {
                if ( TransParams.Symbol.Status == InstrumentStatus.Late )
                {
                    return barUTCTime < TransParams.Exchange.UTCOpen( TransParams.Exchange.DateTimeUTC2Exchange( barUTCTime ) ).AddMinutes( 1 );
                }
            }
			return false;
		}

		private void ForEachOnCloseSession()
		{
			IDataSink[] _tmpsinks;
			Monitor.Enter(_sinks);	
			try		// Because subscribers may be changed, so for each sink to check here
			{
				_tmpsinks = _sinks.ToArray();
			}
			finally { Monitor.Exit(_sinks); }

			if (_tmpsinks != null)
			{
				foreach (IDataSink s in _tmpsinks)
				{
					if (s.NeedCloseSession)
					{
						if (s.Symbol.Exchange.SessionCloseUTC < DateTime.UtcNow)
						{
							s.OnCloseSession();
						}
					}
				}
			}

			// Initialize
			Initialize();
			sessionCloseTime = TransParams.Exchange.SessionCloseUTC;
			sessionOpenTime = TransParams.Exchange.SessionOpenUTC;
			sessionOpenTimeNext = TransParams.Exchange.UTCOpenNext(sessionCloseTime);
			SetTimerToCloseSession();
		}

		private SBar NewSBar()
		{
			return new SBar();
		}

		private STick NewSTick()
		{
			return new STick();
		}

		private void Initialize()
		{
			TransParams.Exchange.ReOpenSession();
			// init state
			TransParams.SetLastTickTime(default(DateTime));
			TransParams.SetLastAskBar(default(SBar));
			TransParams.SetLastBidBar(default(SBar));
			TransParams.SetLastTickTime(default(DateTime));
			TransParams.SetLastTotalVolume(0.00F);
			TransParams.SetLastTradeBar(default(SBar));
			
			_last_trade = NewSBar();					// Last trade minute bar
			_last_bid = NewSBar();						// Last bid minute bar
			_last_ask = NewSBar();						// Last ask minute bar

			_last_trade_tick = NewSTick();				// The last trade tick
			_last_bid_tick = NewSTick();			// The last bid tick
			_last_ask_tick = NewSTick();			// The last ask tick
			_last_tick_time = default( DateTime );		// Last tick datetime part
			_count_trade = 0;							// Count for trade bars
			_count_bid = 0;								// Count for bid bars
			_count_ask = 0;								// Count for ask bars
			_index_first_minutebar = false;				// Is this the first time for index update

			_is_first_tick = true;
			_is_first_minutebar = true;
			_is_index_close_first_tick = false;
			_last_tick_totalvolume = 0;
			SimServerDate = DateTime.UtcNow;


			IsStop = false;
			ticklock_ = false;
			flushlock_ = false;
			flushdt_ = DateTime.MaxValue;
			ssllock_ = false;
		}

		private void UpdateQueue(string _symbol, STick _trade, STick _bid, STick _ask)
		{
			new Thread(() =>
			{
				if (Connector.MQueueQuote != null)
				{
					if (_trade.Price > 0)
					{
						Connector.MQueueQuote.Add(Utils.Big5String2Bytes(string.Format("{0}|T|{1}", _symbol, _trade.Price)));
					}
					if (_bid.Price > 0)
					{
						Connector.MQueueQuote.Add(Utils.Big5String2Bytes(string.Format("{0}|B|{1}", _symbol, _bid.Price)));
					}
					if (_ask.Price > 0)
					{
						Connector.MQueueQuote.Add(Utils.Big5String2Bytes(string.Format("{0}|A|{1}", _symbol, _ask.Price)));
					}
				}
			}) { IsBackground = true }.Start();
		}

		private bool SetDOM(STick trade, STick ask1, STick ask2, STick ask3, STick ask4, STick ask5, STick bid1, STick bid2, STick bid3, STick bid4, STick bid5, ref SDOMRow[] DOMData)
		{
			for (int i = 0; i < DOMData.Length; i++)
			{
				STick _ask = new STick();
				STick _bid = new STick();
				switch (i)
				{
					case 1: _ask = ask2; _bid = bid2; break;
					case 2: _ask = ask3; _bid = bid3; break;
					case 3: _ask = ask4; _bid = bid4; break;
					case 4: _ask = ask5; _bid = bid5; break;
					default: _ask = ask1; _bid = bid1; break;
				}

				DOMData[i].Id = i;
				DOMData[i].BestAsk = ask1.Price;
				DOMData[i].BestBid = bid1.Price;
				DOMData[i].MarketMaker = "";
				DOMData[i].Operation = EDOMOperation.New;
				DOMData[i].BidTime = DOMData[i].AskTime = Utils.JulianDate2DateTime(_ask.Date, _ask.Time);
				DOMData[i].Ask = _ask.Price;
				DOMData[i].AskSize = _ask.Volume;
				DOMData[i].Bid = _bid.Price;
				DOMData[i].BidSize = _bid.Volume;
				
				if (trade.Price != 0)
				{
					DOMData[i].Last = trade.Price;
					DOMData[i].LastSize = trade.Volume;
					DOMData[i].Flags = 2047;
				}
				else
				{
					DOMData[i].Flags = 511;
				}
			}

			return true;
		}

		private bool SetDOM(STick trade, STick ask1, STick bid1, ref SDOMRow[] DOMData)
		{
			DOMData[0].Id = 0;
			DOMData[0].BestAsk = ask1.Price;
			DOMData[0].BestBid = bid1.Price;
			DOMData[0].MarketMaker = "";
			DOMData[0].Operation = EDOMOperation.New;
			DOMData[0].BidTime = DOMData[0].AskTime = Utils.JulianDate2DateTime(ask1.Date, ask1.Time);
			DOMData[0].Ask = ask1.Price;
			DOMData[0].AskSize = ask1.Volume;
			DOMData[0].Bid = bid1.Price;
			DOMData[0].BidSize = bid1.Volume;
			if (trade.Price != 0)
			{
				DOMData[0].Last = trade.Price;
				DOMData[0].LastSize = trade.Volume;
				DOMData[0].Flags = 2047;
			}
			else
			{
				DOMData[0].Flags = 511;
			}

			return true;
		}

		private void ForEachOnRTData(STick tick, Field field)
		{
			ForEachOnRTData(tick, field, 0);
		}

		private void ForEachOnRTData(STick tick, Field field,float totalvolume)
		{
			DateTime _rt = Utils.JulianDate2DateTime(tick.Date, tick.Time);

			#region Market Time Filter
			// Taiwan: To filter the data during non-market time (13:15-15:45)
			// Because if these data are posted to SBFutures, these data 
			// cannot be removed due they are belong to last day's futures
			if (TransParams.Symbol.ConnectionID == 1)
			{
				if (Utils.JulianDate2DateTime(tick.Date, tick.Time) >= sessionOpenTime
					&& Utils.JulianDate2DateTime(tick.Date, tick.Time) <= sessionCloseTime)
				{
					if (TransParams.Symbol.Type == InstrumentType.Index
						&& TransParams.Symbol.extName == " "
						&& Utils.JulianDate2DateTime(tick.Date, tick.Time) == sessionOpenTime)	// To filter the open tick
					{
						_last_trade = new SBar();
						return;
					}
				}
				else
				{
					_last_trade = new SBar();
					return;
				}
			}
			#endregion

			STick _bar_tick = tick;

			#region fix twse-sta and twf-gbt
			if(TransParams.Symbol.Name== "TWSE-STA" )
				tick.Price = tick.Price * oneHundredMillion;
			#endregion
			_bar_tick.Time = Utils.DateTime2SBarJulian( _rt, sessionOpenTime, sessionCloseTime, ConnectionParams.IsTWMinute ? 1 : 0 );

			#region Whether going to create Minutebar
			SBar _minutebar = new SBar();
			if (_containMinute)
			{
				_minutebar = make_minute_bar(_bar_tick, field, totalvolume);

			}
			#endregion

			UpdateRTSink(field, tick, _minutebar);
		}

        private void UpdateRTSink(Field field, STick tick, SBar _minutebar)
        {
            if (tick.Price != 0 && tick.Volume != 0)
            {
                CacheHandle("SET", tick);
            }
            if (_minutebar.Close != 0 && _minutebar.TotalVolume != 0)
            {
                CacheHandle("SET", _minutebar);
            }
        }

        private void UpdateRTSink(Field field, STick tick)
        {         
            CacheHandle("SET", tick);
        }

        private void UpdateRTSink(Field field, SBar _minutebar)
        {
            CacheHandle("SET", _minutebar);
        }

		private void ForEachOnSSLData(SStatusLineEX ssldata)
		{
			IRTDataSink[] _tmpsinks;
			Monitor.Enter(_sinks);	
			try
			{
				_tmpsinks = _sinks.ToArray();
			}
			finally { Monitor.Exit(_sinks); }

			foreach( IRTDataSink sink in _tmpsinks )
				sink.OnStatusLine( ssldata );
		}

		private void ForEachOnDOMData(SDOMRow[] domdata)
		{
			IRTDataSink[] _tmpsinks;
			Monitor.Enter(_sinks);	
			try
			{
				_tmpsinks = _sinks.ToArray();
			}
			finally { Monitor.Exit(_sinks); }
			foreach (IRTDataSink sink in _tmpsinks)
			{
				sink.OnDOMData(domdata);
			}
		}

		private SStatusLineEX UpdateSSLine(STick trade, STick bid, STick ask, float totalvolume)
		{
			SStatusLineEX _ssline = ssl;

			_ssline.Date = trade.Date;
			_ssline.Time = trade.Time;
			if (_ssline.Open == 0)
				_ssline.Open = trade.Price;
			if (_ssline.Prev == 0)
				_ssline.Prev = _ssline.Open;
			_ssline.High = trade.Price > _ssline.High ? trade.Price : _ssline.High;
			_ssline.Low = trade.Price < _ssline.Low || _ssline.Low == 0 ? trade.Price : _ssline.Low;
			_ssline.Ask = ask.Price;
			_ssline.Bid = bid.Price;
			_ssline.Close = trade.Price;
			_ssline.Last = _ssline.Close;
			_ssline.TotalVolume = totalvolume > _ssline.TotalVolume ? totalvolume : _ssline.TotalVolume;
			_ssline.Ask_Size = ask.Volume;
			_ssline.Bid_Size = bid.Volume;
			_ssline.Last_Size = trade.Volume;
			_ssline.Change = _ssline.Close - _ssline.Prev;
			_ssline.Percent_Change = _ssline.Change / _ssline.Prev;
			return _ssline;
		}

		/// <summary>
		/// Build a minute bar holding only the price of the given tick.
		/// </summary>
		/// <param name="_minute_bar">The created minute bar</param>
		/// <param name="_tick">Tick providing date and price</param>
		/// <param name="_time">Bar time; 0 to derive it from the tick time</param>
		private void default_minute_bar(out SBar _minute_bar, STick _tick, int _time)
		{
			_minute_bar = new SBar();
			_minute_bar.Date = _tick.Date;
			_minute_bar.Time = _time == 0
				? Utils.DateTime2SBarJulian(Utils.JulianDate2DateTime(_tick.Date, _tick.Time), sessionOpenTime, sessionCloseTime, ConnectionParams.IsTWMinute ? 1 : 0)
				: _time;
			_minute_bar.Open = _tick.Price;
			_minute_bar.Close = _tick.Price;
			_minute_bar.High = _tick.Price;
			_minute_bar.Low = _tick.Price;
			_minute_bar.UpTicks = 0;
			_minute_bar.UpVolume = 0;
			_minute_bar.DownTicks = 0;
			_minute_bar.DownVolume = 0;
			_minute_bar.UnchangedTicks = 0;
			_minute_bar.UnchangedVolume = 0;
			_minute_bar.TotalTicks = 0;
			_minute_bar.TotalVolume = 0;
			_minute_bar.Status = 3;
		}

		/// <summary>
		/// Generated minute bar based on each trade update.
		/// </summary>
		/// <param name="_tick">Protocol 200: Latest trade</param>
		/// <param name="_totalvolume">Protocol 209: Total daily volume</param>
		/// <param name="_field">Field: Possible values are Field.eF_TRADE,Field.eF_BID,Field.eF_ASK</param>
		/// <returns>Notify listeners the SBar in the same minute</returns>
		private SBar make_minute_bar(STick _tick, Field _field, float _totalvolume)
		{
			if (_totalvolume != 0 && _last_tick_totalvolume != 0)
			{
				if (_totalvolume > _last_tick_totalvolume)
				{
					_tick.Volume = _totalvolume - _last_tick_totalvolume;
				}
			}

			SBar _temp_last;
			int _temp_count;
			switch (_field)
			{
				case Field.eF_BID:
					// Only Bid to compatible with LiveQuote, no bid&ask data of index!
					if (TransParams.NeedMinuteReoload && TransParams.GetLastBidBar.Time != 0)
						_last_bid = TransParams.GetLastBidBar;
					_temp_last = _last_bid;
					_temp_count = _count_bid;
					break;
				case Field.eF_ASK:
					// Only Ask to compatible with LiveQuote, no bid&ask data of index!
					if (TransParams.NeedMinuteReoload && TransParams.GetLastAskBar.Time != 0)
						_last_ask = TransParams.GetLastAskBar;
					_temp_last = _last_ask;
					_temp_count = _count_ask;
					break;
				default:
					if (TransParams.NeedMinuteReoload && TransParams.GetLastTradeBar.Time != 0)
						_last_trade = TransParams.GetLastTradeBar;
					_temp_last = _last_trade;
					_temp_count = _count_trade;
					break;
			}

			// Whether a new minute bar created or searched from history or first closed minutebar
			if (_tick.Time != _temp_last.Time)
			{
				SBar _bar = new SBar();
				//For Normal : Open- 903,905|Close 905
				//For TSE : Open- 901,902,903,905|Close 905
				//For TWSE Only : Open- 958|Close 959
				default_minute_bar(out _bar, _tick, _tick.Time);

				_bar.UnchangedTicks = 1;
				_bar.UnchangedVolume = _tick.Volume;
				_bar.TotalTicks = 1;
				_bar.TotalVolume = _tick.Volume;

				if (_tick.Time == 19800)// &Price different in last minute TSE/TWSE
				{
					if (TransParams.Symbol.Name == "TWSE")
					{
						_bar.Open = _temp_last.Close;
						_bar.Close = _temp_last.Close;
						_bar.High = _temp_last.Close;
						_bar.Low = _temp_last.Close;

						_bar = UpdateMinuteBar(_bar, _tick);

						_bar.UnchangedTicks = 1;
						_bar.UnchangedVolume = _tick.Volume;
						_bar.TotalTicks = 1;
						_bar.TotalVolume = _tick.Volume;
					}
				}

				if (TransParams.NeedMinuteReoload)
				{
					TransParams.NeedMinuteReoload = false;
						int minuteDiff = (_bar.Time - _temp_last.Time) / 60;
						DateTime _temp_dt = Utils.JulianDate2DateTime(_temp_last.Date, _temp_last.Time);
						DoMinuteRequest(_temp_dt, _field, BarStatus.eBS_HISTORICAL_DATA);

						if (minuteDiff > 0)  //#ORIGINAL: When to Reload minutebars, the mechansim CAN NOT get current minutebar 
						{
							for (int i = 1; i < minuteDiff; i++)
							{
								_temp_dt = Utils.JulianDate2DateTime(_temp_last.Date, _temp_last.Time + (i * 60));
								DoMinuteRequest(_temp_dt, _field, BarStatus.eBS_REAL_TIME_DATA);
							}
					}
				}
				else
				{
					if (_is_first_minutebar)
					{
						DateTime _temp_dt = Utils.JulianDate2DateTime(_temp_last.Date, _temp_last.Time);
						Connector.Logger.LogText(string.Format("【{0}】【{1}】FirstBarRequest BarTime is 【{2}】",
							transParams.id, transParams.Symbol.Name, _temp_dt));
						_is_first_minutebar = false;
					}
						CloseMinuteBar(_temp_last, _field);
				}

				// Increase the minute bar count
				_temp_count = ++_temp_count;

				_temp_last = _bar;
			}
			else
			{
				_temp_last = UpdateMinuteBar(_temp_last, _tick);
			}
			SetTimerToCloseMinuteBar(_temp_last, _field);

			switch (_field)
			{
				case Field.eF_BID:
					_last_bid = _temp_last;
					TransParams.SetLastBidBar(_last_bid); 
					_count_bid = _temp_count;
					break;
				case Field.eF_ASK:
					_last_ask = _temp_last;
					TransParams.SetLastAskBar(_last_ask); 
					_count_ask = _temp_count;
					break;
				default:
					_last_trade = _temp_last;
					TransParams.SetLastTradeBar(_last_trade); 
					_count_trade = _temp_count;
					break;
			}
			_last_tick_totalvolume = _totalvolume;

			return _temp_last;
		}

		/// <summary>
		/// Set a timer to close the minutebar after 100 seconds if no new tick refreshed, otherwise
		/// it will be closed by [make_minute_bar]
		/// </summary>
		/// <param name="lastPrice">A half-full minutebar</param>
		/// <param name="field"></param>
		private void SetTimerToCloseMinuteBar(SBar lastPrice, Field field)
		{
			
			// Create a timer if there is no new minutebar created
			// If a new minutebar created by make_minute_bar, change timer and restart counting
			m_tsCloseMinuteBar = new TimeSpan(0,0,100);

			TimerCallback callback = new TimerCallback(
				delegate(object status) {
					try
					{
						Monitor.Enter(this);
						try
						{
							Field _field = (Field)status;
							switch (_field)
							{									
								case Field.eF_ASK:
									CloseMinuteBar(_last_ask, Field.eF_ASK);
									break;
								case Field.eF_BID:
									CloseMinuteBar(_last_bid, Field.eF_BID);
									break;
								case Field.eF_TRADE:
									CloseMinuteBar(_last_trade, Field.eF_TRADE);
									break;
							}
						}
						finally { Monitor.Exit(this); }
						Connector.Logger.LogText(String.Format("Connection {0}, Symbol:{1}, Force to Close MinuteBar.",
							TransParams.Symbol.ConnectionID, TransParams.Symbol.Name));
					}
					catch (Exception ex)
					{
						Connector.Logger.LogText(String.Format("Connection {0}, Symbol:{1}, Close MinuteBar error: {2}.",
							TransParams.Symbol.ConnectionID, TransParams.Symbol.Name,ex.Message));
					}
				});

			Monitor.Enter(this);	
			try
			{
				switch (field)
				{
					case Field.eF_ASK:
						_last_ask = lastPrice;
						if (m_AskCloseMinuteBarTimer == null)
							m_AskCloseMinuteBarTimer = new Timer(callback, Field.eF_ASK, m_tsCloseMinuteBar, TimeSpan.Zero);
						else
							m_AskCloseMinuteBarTimer.Change(m_tsCloseMinuteBar, TimeSpan.Zero);
					break;
					case Field.eF_BID:
						_last_bid = lastPrice;
						if (m_BidCloseMinuteBarTimer == null)
							m_BidCloseMinuteBarTimer = new Timer(callback, Field.eF_BID, m_tsCloseMinuteBar, TimeSpan.Zero);
						else
							m_BidCloseMinuteBarTimer.Change(m_tsCloseMinuteBar, TimeSpan.Zero);
					break;
					case Field.eF_TRADE:
						_last_trade = lastPrice;
						if (m_TradeCloseMinuteBarTimer == null)
						{
							Connector.Logger.LogText(String.Format("Connection {0}, Symbol:{1}, Initial Close MinuteBar Timer.",
							TransParams.Symbol.ConnectionID, TransParams.Symbol.Name));
							m_TradeCloseMinuteBarTimer = new Timer(callback, Field.eF_TRADE, m_tsCloseMinuteBar, TimeSpan.Zero);
						}
						else
							m_TradeCloseMinuteBarTimer.Change(m_tsCloseMinuteBar, TimeSpan.Zero);
					break;
				}
			}
			finally { Monitor.Exit(this); }
		}

		/// <summary>
		/// After open session, there is a timer to close trade session 5 minutes before the next session start.
		/// NOTE: This method can't be invoked at Market-Time
		/// </summary>
		private void SetTimerToCloseSession()
		{

			//--------------------------------------------
			// Timer to close the session 5 minutes before session open time:
			// 1) [First Open] If session close time is not coincident with next session open time, set timespan to 5 minutes before session open time
			// 2) [Second Open] Set timespan to 5 minutes before next session open time
			//	# for symbol at 24-hour exchange: during market-time, sessionOpenTimeNext = sessionCloseTime, it can not be set.
			//--------------------------------------------
			Connector.Logger.LogText(
            string.Format("sessionOpenTime:【{0}】 DateTime.UtcNow:【{1}】",
                          sessionOpenTime,DateTime.UtcNow));
			if (sessionOpenTime.AddSeconds(-300) > DateTime.UtcNow)
			{
				m_tsCloseSession = sessionOpenTime.AddSeconds(-300) - DateTime.UtcNow;
			}
			else if (sessionOpenTimeNext == sessionCloseTime)
			{
				m_tsCloseSession = sessionOpenTimeNext - DateTime.UtcNow;
			}
			else
			{
				// 5 minutes : use TimeSpan constructor
				if (sessionOpenTimeNext.AddSeconds(-300) > DateTime.UtcNow)
				{
					m_tsCloseSession = sessionOpenTimeNext.AddSeconds(-300) - DateTime.UtcNow;
				}
				else
				{
					m_tsCloseSession = new TimeSpan(0, 0, 300);
				}
			}
			Connector.Logger.LogText(String.Format("Connection {0}, Estimate Close Session... Symbol:{1} at {2:yyyy/M/d HH:mm:ss}, Next Session Open on {3:yyyy/M/d HH:mm:ss}.",
				TransParams.Symbol.ConnectionID, TransParams.Symbol.Name, TransParams.Exchange.DateTimeUTC2Exchange(DateTime.UtcNow + m_tsCloseSession), TransParams.Exchange.DateTimeUTC2Exchange(sessionOpenTimeNext)));
			TimerCallback callback = new TimerCallback( 
				delegate(object status) {
					try	{
						Monitor.Enter(this);
						try
						{
							Connector.Logger.LogText(String.Format("Connection {0}, On Close Session... Symbol:{1}.",
							TransParams.Symbol.ConnectionID, TransParams.Symbol.Name));
							ForEachOnCloseSession();
							//同步回去ElsaVia,讓ElsaVia設定新的時間.
							CodeLib.SaveAccountInfo2Reg(ConnectionParams.RegPath, ConnectionParams.key, ConnectionParams.Account, ConnectionParams.Pws, SimServerDate.AddDays(2).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
							Connector.Logger.LogText(String.Format("Connection {0}, Close Session Success... Symbol:{1}.",
								TransParams.Symbol.ConnectionID, TransParams.Symbol.Name));
						}
						finally { Monitor.Exit(this); }
					}
					catch (Exception ex)  {
						Connector.Logger.LogText(String.Format("Connection {0}, Symbol:{1}, Close Session error: {2}.",
						TransParams.Symbol.ConnectionID, TransParams.Symbol.Name,ex.Message));
					}
				});

			Monitor.Enter(this);	
			try
			{
				if (m_TradeCloseSessionTimer == null)
				{
					try
					{
						m_TradeCloseSessionTimer = new Timer(callback, true, m_tsCloseSession, TimeSpan.Zero);
					}
					catch (Exception)
					{
						Connector.Logger.LogText(String.Format("SetTimerToCloseSession m_tsCloseSession {0}  m_TradeCloseSessionTimer {1}", m_tsCloseSession, m_TradeCloseSessionTimer));
					}
				}
				else
				{
					try
					{
						m_TradeCloseSessionTimer.Change(m_tsCloseSession, TimeSpan.Zero);
					}
					catch (Exception)
					{
						Connector.Logger.LogText(String.Format("SetTimerToCloseSession m_tsCloseSession {0}  m_TradeCloseSessionTimer {1}", m_tsCloseSession, m_TradeCloseSessionTimer));
					}
				}
			}
			finally { Monitor.Exit(this); }
		}

		/// <remarks>Mark the minutebar and the last_* field as complete, after that pass it to listeners.</remarks>
		/// <param name="price"></param>
		/// <param name="field"></param>
		private void CloseMinuteBar(SBar price, Field field)
		{
			
			DateTime _temp_dt= Utils.JulianDate2DateTime(price.Date, price.Time);

			// Pass it when data is valid and before sessionClose time
			if (price.Close != 0 && 
				price.Open != 0 &&
				price.High != 0 && 
				price.Low != 0 && 
				_temp_dt > TransParams.Exchange.SessionOpenUTC && 
				_temp_dt < TransParams.Exchange.SessionCloseUTC)
			{
				//----------------------------------------
				// Set status as complete, so FChart can identify 
				// the minutebar belongs to the past
				//----------------------------------------
				SBar _last = price;
				switch (field)
				{									
					case Field.eF_ASK:
						_last_ask.Status = (int)BarStatus.eBS_COMPLETE;
						_last = _last_ask;
						break;
					case Field.eF_BID:
						_last_bid.Status = (int)BarStatus.eBS_COMPLETE;
						_last = _last_bid;
						break;
					case Field.eF_TRADE:
						_last_trade.Status = (int)BarStatus.eBS_COMPLETE;
						_last = _last_trade;
						break;
				}

				if( _last.Time == price.Time && price.Status == (int)BarStatus.eBS_COMPLETE ) {
					return;
				}
				price.Status = (int)BarStatus.eBS_COMPLETE;
				
				UpdateRTSink(field, price);
			}
		}

		/// <remarks>Update the close, high, low, tick accumlated, minutage volume.</remarks>
        private SBar UpdateMinuteBar(SBar _last_price, STick _tick)   //updateMinuteBar
		{
			_last_price.Date = _tick.Date;
			_last_price.Time = _tick.Time;
			if (_tick.Price > _last_price.Close)        //latest tick price > last-time-close => the price between last-minutebar, up+
			{
				_last_price.High = _tick.Price > _last_price.High ? _tick.Price : _last_price.High;
				_last_price.UpVolume = _last_price.UpVolume + _tick.Volume;
				_last_price.UpTicks = _last_price.UpTicks + 1;
			}
			else if (_tick.Price < _last_price.Close)
			{
				_last_price.Low = _tick.Price < _last_price.Low ? _tick.Price : _last_price.Low;
				_last_price.DownVolume = _last_price.DownVolume + _tick.Volume;
				_last_price.DownTicks = _last_price.DownTicks + 1;
			}
			else
			{
				_last_price.UnchangedVolume = _last_price.UnchangedVolume + _tick.Volume;
				_last_price.UnchangedTicks = _last_price.UnchangedTicks + 1;
			}
			_last_price.Close = _tick.Price;
			_last_price.TotalVolume = _last_price.TotalVolume + _tick.Volume;
			_last_price.TotalTicks = _last_price.TotalTicks + 1;
			_last_price.Status = (int)BarStatus.eBS_FORMING;

			return _last_price;
		}

		#endregion

		#region Queries

		private void DoUnsubscribe()
		{
			Connector.Logger.LogText(
				string.Format("Connection {0}, Symbol: {1}, UnSubscribe: {2}, Type: {3}, count: {4}",
					TransParams.Symbol.ConnectionID,
					TransParams.Symbol.Name, TransParams.Symbol.CubeSymbolName,
					TransParams.Symbol.Type, _count));
			MPSC.Subscribe(false, TransParams.Symbol.Type, TransParams.Symbol.CubeSymbolName);
		}

		private void DoSubscribe()
		{
			Connector.Logger.LogText(
				string.Format("Connection {0}, Symbol: {1}, Subscribe: {2}, Type: {3}, count: {4}",
					TransParams.Symbol.ConnectionID,
					TransParams.Symbol.Name, TransParams.Symbol.CubeSymbolName,
					TransParams.Symbol.Type, _count));
		}

		private void DoMinuteRequest(DateTime _dt, Field _field, BarStatus _status)
		{
			// LiveRunTime Subscriber, exclude index, Don't Get Last Minute, 
			// It cannot got wrong minute bar data because before it's the last trading time.
			// Only SendTick2MinuteRequest is OK for the moment.
			SendTick2MinuteRequest(_dt, _field, _status);
		}
		
		private void SendMinuteRequestImpl(DateTime _dt, Field _field, BarStatus _status)
		{
			uint request_id = Utils.IDGenerator.ID;
			string request_type = "Quot:poop";  // Historical K Line: The query period is begin at the time which you gave you, and end at before backward one min. 
			//				         e.g. Request data of 08:30 (0830-) will return the data starting from 08:29:59~08:29:00
			string request;

			request = string.Format("{0}\t902={1}\t", TransParams.Symbol.CubeHMString, TransParams.Exchange.DateTimeUTC2Exchange(_dt).ToString("yyyy/MM/dd HH:mm:ss-HH:mm:ss", DateTimeFormatInfo.InvariantInfo));

			Connector.Logger.LogText(string.Format("Connection {0}: DoMinuteRequest {1}, {2}, {3}, {4}", TransParams.Symbol.ConnectionID, TransParams.Exchange.DateTimeUTC2Exchange(_dt), TransParams.Symbol.Name, _field, request));
			MPSResponseItem resp;
			resp = MPSC.Request(request_type, request_id, request, 2000);		// Blocking operation
			if (resp != null && resp.IsSuccess) {
				Field resp_field;
				if (!_request_list.TryGetValue(request_id, out resp_field))
				{
					_request_list.Add(request_id,_field);
				}
				OnResponce(resp, _status);
			}
		}

		private void SendTick2MinuteRequest(DateTime _dt, Field _field, BarStatus _status)
		{
			SBar _bar = SendTick2MinuteRequest( _dt , _field);
			if (_bar.TotalVolume != 0)
			{
				if (BarStatus.eBS_HISTORICAL_DATA == _status)
				{
					_bar.Status = (int)BarStatus.eBS_DERIVED_DATA;
				}
				else if (BarStatus.eBS_REAL_TIME_DATA == _status)
				{
					_bar.Status = (int)BarStatus.eBS_UPDATE;
					switch (_field)
					{
						case Field.eF_BID:
							if (_bar.Time == _last_bid.Time && _bar.Date == _last_bid.Date) { _bar.Status = (int)BarStatus.eBS_FORMING; }
							break;
						case Field.eF_ASK:
							if (_bar.Time == _last_ask.Time && _bar.Date == _last_ask.Date) { _bar.Status = (int)BarStatus.eBS_FORMING; }
							break;
						default:
							if (_bar.Time == _last_trade.Time && _bar.Date == _last_trade.Date) { _bar.Status = (int)BarStatus.eBS_FORMING; }
							break;
					}
				}
				UpdateRTSink(_field, _bar);
			}
		}

		private SBar SendTick2MinuteRequest(DateTime _dt, Field _field)
		{
			SBar _bar = new SBar();
			_bar.TotalVolume = 0;
			if (TransParams.Symbol.CubeHTString == "Unsupported Symbol")
			{
				return _bar;
			}			
			uint request_id = Utils.IDGenerator.ID;
			string request_type = "Quot:poop";  
			string request;

			// Real-Time K Line: The query period is begin at the time which you gave you, so it will be the tick volume of one point.
			// e.g. Request data of 08:30 (0830-) will return the data starting from 08:30:00~08:30:59

			// TW Futures&Options request time is at 13:45:00 (at close second) cannot capture ticks of 13:44 (close minute, not queryable)
			// In fact, as soon as 13:45:00 reached, it's neither index or futures/options has any tick data.
			// So, to capture ticks of close minute, diff it 1 minute and sub 1 second.
			// e.g. 08:44:00 += 60  =  08:45:00  -=  1  =  08:44:59  =  13:44:59
			if (ConnectionParams.IsTWMinute)
			{
				DateTime dt = new DateTime(_dt.Year, _dt.Month, _dt.Day, _dt.Hour, _dt.Minute, _dt.Second).AddMinutes(-1);
				if (dt == sessionOpenTime)			// TSE/TWSE is added 01
				{
					request = string.Format("{0}\t902={1}:00-{2}:00\t",
					TransParams.Symbol.CubeHTString, TransParams.Exchange.DateTimeUTC2Exchange(_dt).AddMinutes(-1).ToString("yyyy/MM/dd HH:mm", DateTimeFormatInfo.InvariantInfo),
					TransParams.Exchange.DateTimeUTC2Exchange(_dt).ToString("HH:mm", DateTimeFormatInfo.InvariantInfo)
					);
				}
				else
				{
					request = string.Format("{0}\t902={1}:01-{2}:00\t",
					TransParams.Symbol.CubeHTString, TransParams.Exchange.DateTimeUTC2Exchange(_dt).AddMinutes(-1).ToString("yyyy/MM/dd HH:mm", DateTimeFormatInfo.InvariantInfo),
					TransParams.Exchange.DateTimeUTC2Exchange(_dt).ToString("HH:mm", DateTimeFormatInfo.InvariantInfo)
					);
				}
			}
			else
			{
				request = string.Format("{0}\t902={1}:00-{2}:59\t",
					TransParams.Symbol.CubeHTString, TransParams.Exchange.DateTimeUTC2Exchange(_dt).AddMinutes(-1).ToString("yyyy/MM/dd HH:mm", DateTimeFormatInfo.InvariantInfo),
					TransParams.Exchange.DateTimeUTC2Exchange(_dt).AddMinutes(-1).ToString("HH:mm", DateTimeFormatInfo.InvariantInfo)
					);
			}

			MPSResponseItem resp;
			resp = MPSC.Request(request_type, request_id, request, 2000);		// Blocking operation
			if (resp != null && resp.IsSuccess) {
				string[] _lines = GetLines(resp.DataString);
				ICollection<string> col = Tick2Minute(_lines, ConnectionParams.IsTWMinute, TransParams, true);
                
				string[] resultBar = new string[col.Count];
				col.CopyTo(resultBar, 0);
                Connector.Logger.LogText(string.Format("【{0}】【{1}】 resultBar【{2}】", TransParams.id, transParams.Symbol.Name, resultBar[0]));
				_bar = ExtractData2SBar(resultBar[0]);
				return _bar;
			}
            return _bar;
		}

		private void DoDayRequest()
		{
			if (TransParams.Symbol.CubeHDString != "Unsupported Symbol")
			{
				new Thread(
						delegate()
						{
							SendDayRequestImpl();
						})
						{ IsBackground = true }.Start();
			}
		}

		private void SendDayRequestImpl()
		{
			uint request_id = Utils.IDGenerator.ID;
			string request_type = "Quot:poop";
			string request = string.Format("901={0}\t011={1}\t{2}", TransParams.Symbol.CategoryAsChar, TransParams.Symbol.CubeHSymbolName,
				//200 現價
				//201 漲幅
				//202 漲跌幅度
				//203 委賣價(市價)
				//204 委賣價格(市價)
				//205 委買價(市價)
				//206 委買量(市價)
				//207 總委賣量(現貨)
				//208 總委買量(現貨)
				//209 總量或總成交量
				//210 總成交額
				//213 今開
				//214 均價
				"200\t201\t202\t203\t204\t205\t206\t207\t208\t209\t210\t213\t214\t"
				);

			MPSResponseItem resp;
			resp = MPSC.Request(request_type, request_id, request, 2000);		// Blocking operation
			SStatusLineEX _ssline = new SStatusLineEX();
			if (resp != null && resp.IsSuccess)
			{
				_ssline = ExtractData2SSL(resp.DataString, _ssline, TransParams.Symbol.CategoryAsChar, false);
				SendSSL(_ssline);
			}
            else
            {
                Connector.Logger.LogText("Connection " + MPSC.id + "," + TransParams.Symbol.Name + " 無當日線資料");
            }
			return;
		}

		private void SendSSL(SStatusLineEX _ssline)
		{
			if(ConnectionParams.IsUptStatusLine)
			{
			object sslobj = new object[2, 18] {
					{
					SSLDataMask.Date, SSLDataMask.Time, SSLDataMask.Open,
					SSLDataMask.High, SSLDataMask.Low, SSLDataMask.Close,
					SSLDataMask.Last, SSLDataMask.Last_Size, SSLDataMask.TotalVolume,
					SSLDataMask.Ask, SSLDataMask.Ask_Size, SSLDataMask.Bid,
					SSLDataMask.Bid_Size, SSLDataMask.Prev, SSLDataMask.Change,
					SSLDataMask.Percent_Change, SSLDataMask.OpenInterest, SSLDataMask.Status
				},
				{
					_ssline.Date, _ssline.Time, _ssline.Open,
					_ssline.High, _ssline.Low, _ssline.Close,
					_ssline.Last, (int)_ssline.Last_Size, (double)_ssline.TotalVolume,
					_ssline.Ask, (int)_ssline.Ask_Size, _ssline.Bid,
					(int)_ssline.Bid_Size, _ssline.Prev, _ssline.Change,
					_ssline.Percent_Change, (double)_ssline.OpenInterest, Utils.JulianDate2DateTime(_ssline.Date,_ssline.Time)
				}
			};
			ssl = _ssline;

			IRTDataSink[] _tmpsinks;
			Monitor.Enter(_sinks);
			try
			{
				_tmpsinks = _sinks.ToArray();
				foreach (IRTDataSink s in _tmpsinks)
				{
					if (s.IsSSLData)
					{
						if (s.Symbol.ConnectionID == MPSC.id)
						{
							s.OnStatusLine(sslobj);
						}
					}
				}
			}
			finally { Monitor.Exit(_sinks); }
			}
		}

		private int MakeMask(SStatusLine _ssline)
		{
			int mask = 0x00000000;
			if (_ssline.Date != ssl.Date) { mask |= SSLDataMask.Date;}
			if (_ssline.Time != ssl.Time) { mask |= SSLDataMask.Time;}
			if (_ssline.Open != ssl.Open) { mask |= SSLDataMask.Open;}
			if (_ssline.High != ssl.High) { mask |= SSLDataMask.High;}
			if (_ssline.Low != ssl.Low && _ssline.Low != 0) { mask |= SSLDataMask.Low;}
			if (_ssline.Close != ssl.Close) { mask |= SSLDataMask.Close;
			// Fix: Last changed with close
			mask |= SSLDataMask.Last; } 
			if (_ssline.TotalVolume != ssl.TotalVolume) { mask |= SSLDataMask.TotalVolume;}
			if (_ssline.Ask != ssl.Ask) { mask |= SSLDataMask.Ask;}
			if (_ssline.Bid != ssl.Bid) { mask |= SSLDataMask.Bid;}
			if (_ssline.Prev != ssl.Prev) { mask |= SSLDataMask.Prev;}
			if (_ssline.OpenInterest != ssl.OpenInterest) { mask |= SSLDataMask.OpenInterest;}
			return mask;
		}

		private void OnResponce(MPSResponseItem resp, BarStatus respStatus)
		{
			OnResponseImpl(resp, respStatus);
		}

		public void OnResponseImpl(MPSResponseItem resp, BarStatus respStatus)
		{
			if (!resp.IsSuccess)
			{
				Connector.Logger.LogText("發生錯誤:\"" + resp.ErrorMessage + "\". ResponseItem.RequestID = " + resp.RequestID + "; ResponseItem.State:\"" + resp.State + "\"");
			}
			SBar _temp_price = new SBar(); // Index

			if (resp.IsSuccess)
			{
				_temp_price = ExtractData2SBar(resp.DataString);
				if (BarStatus.eBS_HISTORICAL_DATA == respStatus) { _temp_price.Status = 12; }
				else if (BarStatus.eBS_REAL_TIME_DATA == respStatus) { _temp_price.Status = 11; }
			}
			Field _field;
			if (!_request_list.TryGetValue(resp.RequestID, out _field))
			{
				Connector.Logger.LogText("Error:\" 無法取得要求ID\". ResponseItem.RequestID = " + resp.RequestID + "; ResponseItem.Data:\"" + _temp_price + "\"");
				return;
			}

			UpdateRTSink(_field, _temp_price);
			_request_list.Remove(resp.RequestID);
		}

		private SStatusLineEX SimulateSSL(DateTime _dt)
		{
			SStatusLineEX _ssl = new SStatusLineEX();

			_ssl.Date = 0;
			_ssl.Time = 0;
			_ssl.Open = 0;
			_ssl.High = 0;
			_ssl.Low = 0;
			_ssl.Close = 0;
			_ssl.Last = _ssl.Close;
			_ssl.OpenInterest = 0;
			_ssl.TotalVolume = 0;
			_ssl.Prev = 0;
			_ssl.Bid = 0;
			_ssl.Ask = 0;

			return _ssl;
		}

		private SBar ExtractData2SBar(string _data)
		{
			string[] _tmp = _data.Split(new char[] { '\t' });
			SBar _bar = new SBar();
			DateTime _jtime = ParseUtils.ExtractDateTime(_tmp[0], _tmp[1], TransParams.Exchange);
                
			Utils.DateTime2JulianDate( _jtime, out _bar.Date, out _bar.Time );
			if (Utils.IsTaiwanIndexRelatedSpecialData(TransParams.Symbol.Exchange.ExchangeName, TransParams.Symbol.CategoryAsChar,TransParams.Symbol.extName) || 
				TransParams.Symbol.extName!=" ")		//Only for Price
			{
				// Other Index's Only build bar with only close price and volume(for sometimes that data are unreliable)
				_bar.Open = _bar.High = _bar.Low = _bar.Close = ParseUtils.Todouble(_tmp[2]);
				_bar.TotalVolume = ParseUtils.Tofloat(_tmp[3]);
			}
			else
			{
				_bar.Open = ParseUtils.Todouble(_tmp[2]);
				_bar.High = ParseUtils.Todouble(_tmp[3]);
				_bar.Low = ParseUtils.Todouble(_tmp[4]);
				_bar.Close = ParseUtils.Todouble(_tmp[5]);
				_bar.TotalVolume = ParseUtils.Tofloat(_tmp[9]);
			}

			//Record Number of bar trading
			if (TransParams.Symbol.CategoryAsChar == 'I')
			{
				// Taiwanese index PV. data are 10000 times higher to normal index
				_bar.TotalVolume = _bar.TotalVolume * IndexAmountBase;
				_bar.TotalTicks = 1;
				if (_bar.TotalVolume > 0)
				{
					_bar.UpVolume = _bar.TotalVolume;
					_bar.UnchangedVolume = _bar.DownVolume = 0;
					_bar.UpTicks = _bar.TotalTicks;
					_bar.UnchangedTicks = _bar.DownTicks = 0;
				}
				else if (_bar.TotalVolume < 0)
				{

					_bar.DownVolume = -_bar.TotalVolume;
					_bar.UnchangedVolume = _bar.UpVolume = 0;
					_bar.DownTicks = _bar.TotalTicks;
					_bar.UnchangedTicks = _bar.UpTicks = 0;
				}
				else
				{
					_bar.UnchangedVolume = _bar.UpVolume = _bar.DownVolume = 0;
					_bar.UnchangedTicks = _bar.TotalTicks;
					_bar.UpTicks = _bar.DownTicks = 0;
				}
			}
			else
			{
				// Normal Symbols(non-Taiwanese index)
				_bar.UpVolume = ParseUtils.Tofloat(_tmp[6]);
				_bar.DownVolume = ParseUtils.Tofloat(_tmp[7]);
				_bar.UnchangedVolume = ParseUtils.Tofloat(_tmp[8]);
				_bar.UpTicks = ParseUtils.Tofloat(_tmp[10]);
				_bar.DownTicks = ParseUtils.Tofloat(_tmp[11]);
				_bar.UnchangedTicks = ParseUtils.Tofloat(_tmp[12]);
				_bar.TotalTicks = ParseUtils.Tofloat(_tmp[13]);
			}

			return _bar;
		}

		private SStatusLineEX ExtractData2SSL(string _data, SStatusLineEX result, Char _category_char, bool _is_last)
		{
			string[] _tmp = _data.Split(new char[] { '\t' });
			DateTime _jtime = ParseUtils.ExtractDateTime(DateTime.Now.ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo), _tmp[0], TransParams.Exchange);

			Utils.DateTime2JulianDate( _jtime, out result.Date, out result.Time );
			if (!_is_last)
			{
				result.Open = ParseUtils.Todouble(_tmp[5]);
				result.High = ParseUtils.Todouble(_tmp[7]);

				if (ParseUtils.Todouble(_tmp[8]) != 0)
					result.Low = ParseUtils.Todouble(_tmp[8]);
				result.Close = ParseUtils.Todouble(_tmp[6]);
				result.Last = result.Close;
				result.Prev = result.Close - ParseUtils.Todouble(_tmp[3]);
				result.OpenInterest = 0;

				if (_category_char != 'I')
				{
					result.Ask = ParseUtils.Todouble(_tmp[11]);
					result.Bid = ParseUtils.Todouble(_tmp[12]);
					result.TotalVolume = ParseUtils.Tofloat(_tmp[9]);
				}
				else
				{
					result.Bid = result.Ask = 0;
					result.TotalVolume = ParseUtils.Tofloat(_tmp[10]);
					result.TotalVolume = result.TotalVolume * IndexAmountBase;
				}
			}

			result.High = Math.Max(result.High, ssl.High);
			result.Low = ssl.Low != 0 ? Math.Min(result.Low, ssl.Low) : result.Low;
			return result;
		}

		private void SendTickRequest(DateTime _startutc, DateTime _endutc)
		{
			Connector.Logger.LogText(string.Format("Connection {0}: Reconnected SendTickRequest {1}-{2}, {3}, {4}", TransParams.Symbol.ConnectionID, TransParams.Exchange.DateTimeUTC2Exchange(_startutc).ToString("yyyy/MM/dd HH:mm:ss",DateTimeFormatInfo.InvariantInfo), TransParams.Exchange.DateTimeUTC2Exchange(_endutc).ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), TransParams.Symbol.Name, TransParams.Field));
			if (TransParams.Symbol.CubeHTString == "Unsupported Symbol")
			{
				return;
			}

			uint request_id = Utils.IDGenerator.ID;
			string request_type = "Quot:poop";
			string request = string.Format("{0}\t902={1}-{2}\t",
				TransParams.Symbol.CubeHTString,
				TransParams.Exchange.DateTimeUTC2Exchange(_startutc).ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo),				// At _lastadd
				TransParams.Exchange.DateTimeUTC2Exchange(_endutc).ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo)
				);

			MPSResponseItem resp;
			resp = MPSC.Request(request_type, request_id, request, 2000);		// Blocking operation
			if (resp != null && resp.IsSuccess) {
				IRTDataSink[] _tmpsinks;
			    Monitor.Enter(_sinks);
			    try
			    {
				    _tmpsinks = _sinks.ToArray();
			    }
			    finally { Monitor.Exit(_sinks); }

			    string[] _lines = GetLines(resp.DataString);
			    STick _temp_tick = new STick();
				float totalvolume = 0;
			    foreach (string s in _lines) {
				    string[] _tmp2 = s.Split(new char[] { '\t' });
                    System.DateTime _jtime = ParseUtils.ExtractDateTime(_tmp2[0], _tmp2[1], TransParams.Exchange);

				    Utils.DateTime2JulianDate( _jtime, out _temp_tick.Date, out _temp_tick.Time );
				    _temp_tick.Price = ParseUtils.Todouble(_tmp2[2]);

				    // for Index, historical tick data has to times 10000 to be consistence
				    _temp_tick.Volume = TransParams.Symbol.CategoryAsChar == 'I'
														? ParseUtils.Tofloat(_tmp2[3]) * oneHundredMillion  // factor 1
														: ParseUtils.Tofloat(_tmp2[3]); // factor 2

				    _temp_tick.Status = 10;
					//0901|20130219,0901,7054,1036,21,28457.3\r\n
					if (_tmp2.Length >4)
					{
						 totalvolume = TransParams.Symbol.CategoryAsChar == 'I'
														? ParseUtils.Tofloat(_tmp2[4]) * oneHundredMillion  // factor 1
														: ParseUtils.Tofloat(_tmp2[4]); // factor 2
					}

					if (totalvolume == 0 || 
						totalvolume > transParams.GetLastTotalVolume)
					{
						transParams.SetLastTotalVolume(totalvolume);
						#region Post data
						CacheHandle("SET", _temp_tick);
						#endregion
					}
					
			    }
			}
		}

		private static string[] GetLines (string serverData)
        {
			char[] del = new char[] { '\r', '\n' };
            if (!object.ReferenceEquals(serverData, null))
            {
				string[] result = serverData.Split(del, StringSplitOptions.RemoveEmptyEntries);

                // Every data are received with reverse sequence except GetMessage call
                Array.Reverse(result);

                return result;
            }
            return null;
        }
		#endregion

		#region	Extractor Classes
		private abstract class TickRTBarExtractor
		{
			protected readonly TransactionParams TransParams;
			protected string[] Content;
			private STick _result;

			protected TickRTBarExtractor(TransactionParams transactionParams)
			{
				TransParams = transactionParams;
			}

			private static char[] StringDelimiters
			{
				get { return new char[] { '\t' }; }
			}

			public STick ExtractTrade(string data, DateTime utcdateTime, BarStatus barStatus, out STick bid, out STick ask, out float totalvolume)
			{
				// for Index are all Index2 but Options are not.
				bool IsIndex2 = TransParams.Symbol.Type == InstrumentType.Index && TransParams.Symbol.ConnectionID == 1;

				Content = data.Split(StringDelimiters);
				_result = new STick();

				GetDateTime(utcdateTime, out _result.Date, out _result.Time);
				_result.Status = (int)( barStatus );
				_result.Price = GetPrice();
				_result.Volume = IsIndex2 ?
										GetVolume() * IndexAmountBase : // factor 3
										GetVolume();

				bid = ask = _result;
				bid.Price = GetBidPrice();
				ask.Price = GetAskPrice();
				bid.Volume = IsIndex2 ? GetBidVolume() * IndexAmountBase : GetBidVolume();
				ask.Volume = IsIndex2 ? GetAskVolume() * IndexAmountBase : GetAskVolume();

				totalvolume = IsIndex2 ?
										GetTotalVolume() * IndexAmountBase : // factor 4
										GetTotalVolume(); // factor 4

				_result.Status |= (int)BarStatusTool.Check( GetPrice(), GetBidPrice(), GetAskPrice() );
				return _result;
			}

			public STick ExtractTrade(string data, DateTime utcdateTime, BarStatus barStatus, out float totalvolume)
			{
				bool IsIndex2 = TransParams.Symbol.Type == InstrumentType.Index && TransParams.Symbol.ConnectionID == 1;

				Content = data.Split(StringDelimiters);
				_result = new STick();

				GetDateTime(utcdateTime, out _result.Date, out _result.Time);
				_result.Status = (int)(barStatus);
				_result.Price = GetPrice();
				_result.Volume = IsIndex2 ?
										GetVolume() * IndexAmountBase : // factor 3
										GetVolume();

				totalvolume = IsIndex2 ?
										GetTotalVolume() * IndexAmountBase : // factor 4
										GetTotalVolume(); // factor 4

				_result.Status |= 32768;
				return _result;
			}

			protected virtual void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
			{
				DateTime _temp_dt = ParseUtils.ExtractDateTime(Content[0], utcdateTime, TransParams.Exchange);

				Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
			}

			protected virtual double GetPrice()
			{
				return ParseUtils.ExtractPrice(Content[GetPriceIndex()], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
			}

			protected virtual double GetBidPrice()
			{
				return ParseUtils.ExtractPrice(Content[GetBidPriceIndex()], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
			}

			protected virtual double GetAskPrice()
			{
				return ParseUtils.ExtractPrice(Content[GetAskPriceIndex()], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
			}

			protected virtual float GetVolume()
			{
				return ParseUtils.Tofloat(Content[GetVolumeIndex()]);
			}

			protected virtual float GetBidVolume()
			{
				return ParseUtils.Tofloat(Content[GetBidVolumeIndex()]);
			}

			protected virtual float GetAskVolume()
			{
				return ParseUtils.Tofloat(Content[GetAskVolumeIndex()]);
			}

			protected virtual float GetTotalVolume()
			{
				return ParseUtils.Tofloat(Content[GetTotalVolumeIndex()]);
			}

			// FIELDS

			protected virtual int GetPriceIndex()
			{
				return 1;
			}

			protected virtual int GetBidPriceIndex()
			{
				return 10;
			}

			protected virtual int GetAskPriceIndex()
			{
				return 11;
			}

			protected virtual int GetVolumeIndex()
			{
				return 2;
			}

			protected virtual int GetBidVolumeIndex()
			{
				return 12;
			}

			protected virtual int GetAskVolumeIndex()
			{
				return 13;
			}

			protected virtual int GetTotalVolumeIndex()
			{
				return 3;
			}

			public virtual void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out STick bid, out STick ask)
			{
				String[] _tmp = data.Split(new char[] { '\t' });

				bid = new STick();
				ask = new STick();
				STick _base = new STick();

				Utils.DateTime2JulianDate( ParseUtils.ExtractDateTime(DateTime.Now, dateTime, TransParams.Exchange), out ask.Date, out ask.Time );
				bid.Date = ask.Date; bid.Time = ask.Time;

				_base.Status = (int) barStatus;
				bid.Status = ask.Status = _base.Status;

				bid.Price = ParseUtils.ExtractPrice(_tmp[0], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				ask.Price = ParseUtils.ExtractPrice(_tmp[5], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				bid.Volume = ParseUtils.Tofloat(_tmp[10]);
				ask.Volume = ParseUtils.Tofloat(_tmp[15]);
			}

			// for DOM
			public virtual void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out STick bid1, out STick bid2, out STick bid3, out STick bid4, out STick bid5, out STick ask1, out STick ask2, out STick ask3, out STick ask4, out STick ask5, out STick trade)
			{
				String[] _tmp = data.Split(new char[] { '\t' });

				bid1 = new STick();
				bid2 = new STick();
				bid3 = new STick();
				bid4 = new STick();
				bid5 = new STick();
				ask1 = new STick();
				ask2 = new STick();
				ask3 = new STick();
				ask4 = new STick();
				ask5 = new STick();
				trade = new STick();

				Utils.DateTime2JulianDate(ParseUtils.ExtractDateTime(DateTime.Now, dateTime, TransParams.Exchange), out ask1.Date, out ask1.Time);
				bid1.Date = bid2.Date = bid3.Date = bid4.Date = bid5.Date = ask2.Date = ask3.Date = ask4.Date = ask5.Date = ask1.Date;
				bid1.Time = bid2.Time = bid3.Time = bid4.Time = bid5.Time = ask2.Time = ask3.Time = ask4.Time = ask5.Time = trade.Time = ask1.Time;

				bid5.Status = ask5.Status = bid4.Status = ask4.Status = bid3.Status = ask3.Status = bid2.Status = ask2.Status = bid1.Status = ask1.Status = trade.Status = (int)barStatus;

				bid1.Price = ParseUtils.ExtractPrice(_tmp[0], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				ask1.Price = ParseUtils.ExtractPrice(_tmp[5], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				bid1.Volume = ParseUtils.Tofloat(_tmp[10]);
				ask1.Volume = ParseUtils.Tofloat(_tmp[15]);
				bid2.Price = ParseUtils.ExtractPrice(_tmp[1], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				ask2.Price = ParseUtils.ExtractPrice(_tmp[6], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				bid2.Volume = ParseUtils.Tofloat(_tmp[11]);
				ask2.Volume = ParseUtils.Tofloat(_tmp[16]);
				bid3.Price = ParseUtils.ExtractPrice(_tmp[2], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				ask3.Price = ParseUtils.ExtractPrice(_tmp[7], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				bid3.Volume = ParseUtils.Tofloat(_tmp[12]);
				ask3.Volume = ParseUtils.Tofloat(_tmp[17]);
				bid4.Price = ParseUtils.ExtractPrice(_tmp[3], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				ask4.Price = ParseUtils.ExtractPrice(_tmp[8], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				bid4.Volume = ParseUtils.Tofloat(_tmp[13]);
				ask4.Volume = ParseUtils.Tofloat(_tmp[18]);
				bid5.Price = ParseUtils.ExtractPrice(_tmp[4], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				ask5.Price = ParseUtils.ExtractPrice(_tmp[9], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				bid5.Volume = ParseUtils.Tofloat(_tmp[14]);
				ask5.Volume = ParseUtils.Tofloat(_tmp[19]);

				trade.Price = ParseUtils.ExtractPrice(_tmp[20], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength);
				if (_tmp.Length > 21)
					float.TryParse(_tmp[21],out trade.Volume);

			}

		}  // abstract class TickRTBarExtractor

		private static class TickRTBarExtractorFactory
		{
			public static TickRTBarExtractor Create(TransactionParams transactionParams)
			{
				switch (transactionParams.Symbol.Type)
				{
					case InstrumentType.Index:
						switch (transactionParams.Symbol.extName)
						{
							case "BO":
								return new TickRTBarExtractorIndexPriceBO(transactionParams);
							case "BV":
								return new TickRTBarExtractorIndexPriceBV(transactionParams);
							case "BR":
								return new TickRTBarExtractorIndexPriceBR(transactionParams);
							case "AO":
								return new TickRTBarExtractorIndexPriceAO(transactionParams);
							case "AV":
								return new TickRTBarExtractorIndexPriceAV(transactionParams);
							case "AR":
								return new TickRTBarExtractorIndexPriceAR(transactionParams);
							case "TO":
								return new TickRTBarExtractorIndexPriceTO(transactionParams);
							case "TV":
								return new TickRTBarExtractorIndexPriceTV(transactionParams);
							case "TR":
								return new TickRTBarExtractorIndexPriceTR(transactionParams);
							case "UL":
								return new TickRTBarExtractorIndexPriceUL(transactionParams);
							case "UP":
								return new TickRTBarExtractorIndexPriceUP(transactionParams);
							case "FT":
								return new TickRTBarExtractorIndexPriceFT(transactionParams);
							case "DN":
								return new TickRTBarExtractorIndexPriceDN(transactionParams);
							case "DL":
								return new TickRTBarExtractorIndexPriceDL(transactionParams);
							case "STV":
								return new TickRTBarExtractorIndexPriceSTV(transactionParams);
							case "STO":
								return new TickRTBarExtractorIndexPriceSTO(transactionParams);
							case "STA":
								return new TickRTBarExtractorIndexPriceSTA(transactionParams);
							default:
								return new TickRTBarExtractorIndexPrice(transactionParams);
						}
					case InstrumentType.Index2:
						switch (transactionParams.Symbol.extName)
						{
							case "BOLU":
								return new TickRTBarExtractorIndexPriceBOLU(transactionParams);
							case "AOLU":
								return new TickRTBarExtractorIndexPriceAOLU(transactionParams);
							case "BVLU":
								return new TickRTBarExtractorIndexPriceBVLU(transactionParams);
							case "AVLU":
								return new TickRTBarExtractorIndexPriceAVLU(transactionParams);
							case "BOLD":
								return new TickRTBarExtractorIndexPriceBOLD(transactionParams);
							case "AOLD":
								return new TickRTBarExtractorIndexPriceAOLD(transactionParams);
							case "BVLD":
								return new TickRTBarExtractorIndexPriceBVLD(transactionParams);
							case "AVLD":
								return new TickRTBarExtractorIndexPriceAVLD(transactionParams);
							case "SBO":
								return new TickRTBarExtractorIndexPriceSBO(transactionParams);
							case "SAO":
								return new TickRTBarExtractorIndexPriceSAO(transactionParams);
							case "SBV":
								return new TickRTBarExtractorIndexPriceSBV(transactionParams);
							case "SAV":
								return new TickRTBarExtractorIndexPriceSAV(transactionParams);
							case "SBOLU":
								return new TickRTBarExtractorIndexPriceSBOLU(transactionParams);
							case "SAOLU":
								return new TickRTBarExtractorIndexPriceSAOLU(transactionParams);
							case "SBVLU":
								return new TickRTBarExtractorIndexPriceSBVLU(transactionParams);
							case "SAVLU":
								return new TickRTBarExtractorIndexPriceSAVLU(transactionParams);
							case "SBOLD":
								return new TickRTBarExtractorIndexPriceSBOLD(transactionParams);
							case "SAOLD":
								return new TickRTBarExtractorIndexPriceSAOLD(transactionParams);
							case "SBVLD":
								return new TickRTBarExtractorIndexPriceSBVLD(transactionParams);
							case "SAVLD":
								return new TickRTBarExtractorIndexPriceSAVLD(transactionParams);
							default:
								return new TickRTBarExtractorIndexPrice(transactionParams);
						}
					case InstrumentType.Future:
						switch (transactionParams.Symbol.extName)
						{
							case "TB":
								return new TickRTBarExtractorFutureRTTB(transactionParams);
							case "TA":
								return new TickRTBarExtractorFutureRTTA(transactionParams);
							case "UV":
								return new TickRTBarExtractorFutureRTUV(transactionParams);
							case "DV":
								return new TickRTBarExtractorFutureRTDV(transactionParams);
							default:
								return new TickRTBarExtractorFutureRT(transactionParams);
						}
					case InstrumentType.FutureIndex:
					case (short)SymbolType.FutureBA:
						return new TickRTBarExtractorFutureRT(transactionParams);
					case InstrumentType.FuturesOrder:
						switch (transactionParams.Symbol.extName)
						{
							case "BO":
								return new TickRTBarExtractorFutureOrderBO(transactionParams);
							case "BV":
								return new TickRTBarExtractorFutureOrderBV(transactionParams);
							case "AO":
								return new TickRTBarExtractorFutureOrderAO(transactionParams);
							case "AV":
								return new TickRTBarExtractorFutureOrderAV(transactionParams);
						}
						throw new NotSupportedException("There is no match symbol.");
					case InstrumentType.FuturesOrder2: // Next
						switch (transactionParams.Symbol.extName)
						{
							case "BO":
								return new TickRTBarExtractorFutureOrderBO(transactionParams);
							case "BV":
								return new TickRTBarExtractorFutureOrderBV(transactionParams);
							case "AO":
								return new TickRTBarExtractorFutureOrderAO(transactionParams);
							case "AV":
								return new TickRTBarExtractorFutureOrderAV(transactionParams);
						}
						throw new NotSupportedException("There is no match symbol.");
					case InstrumentType.Future2: // Next
						switch (transactionParams.Symbol.extName)
						{
							case "TB":
								return new TickRTBarExtractorFutureRTTB(transactionParams);
							case "TA":
								return new TickRTBarExtractorFutureRTTA(transactionParams);
							case "UV":
								return new TickRTBarExtractorFutureRTUV(transactionParams);
							case "DV":
								return new TickRTBarExtractorFutureRTDV(transactionParams);
							default:
								return new TickRTBarExtractorFutureRT(transactionParams);
						}
					case InstrumentType.Option:
					case (short)SymbolType.OptionBA:
						return new TickRTBarExtractorOptionRT(transactionParams);
					case InstrumentType.Stock:
					case (short)SymbolType.StockBA:
						return new TickRTBarExtractorStockRT(transactionParams);
					case InstrumentType.Stock2: // Warrant
						return new TickRTBarExtractorStockRT(transactionParams);
					case InstrumentType.Stock3: // ETF
						return new TickRTBarExtractorStockRT(transactionParams);
					default:
						throw new NotSupportedException("There is no match symbol.");
				}
			}

			#region TickRTBarExtractorIndex

			private class TickRTBarExtractorIndexPrice : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPrice(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 1;
				}

				protected override int GetBidPriceIndex()
				{
					return 1;
				}

				protected override int GetAskPriceIndex()
				{
					return 1;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBO : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 8;
				}

				protected override int GetBidPriceIndex()
				{
					return 8;
				}

				protected override int GetAskPriceIndex()
				{
					return 8;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBV : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 10;
				}

				protected override int GetBidPriceIndex()
				{
					return 10;
				}

				protected override int GetAskPriceIndex()
				{
					return 10;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBR : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBR(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override double GetPrice()
				{
					return ParseUtils.Todouble(Content[GetBVIndex()]) / ParseUtils.Todouble(Content[GetBOIndex()]);
				}

				protected override double GetBidPrice()
				{
					return ParseUtils.Todouble(Content[GetBVIndex()]) / ParseUtils.Todouble(Content[GetBOIndex()]);
				}

				protected override double GetAskPrice()
				{
					return ParseUtils.Todouble(Content[GetBVIndex()]) / ParseUtils.Todouble(Content[GetBOIndex()]);
				}

				private static int GetBOIndex()
				{
					return 8;
				}

				private int GetBVIndex()
				{
					return 10;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAO : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 9;
				}

				protected override int GetBidPriceIndex()
				{
					return 9;
				}

				protected override int GetAskPriceIndex()
				{
					return 9;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAV : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 11;
				}

				protected override int GetBidPriceIndex()
				{
					return 11;
				}

				protected override int GetAskPriceIndex()
				{
					return 11;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAR : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAR(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override double GetPrice()
				{
					return ParseUtils.Todouble(Content[GetAVIndex()]) / ParseUtils.Todouble(Content[GetAOIndex()]);
				}

				protected override double GetBidPrice()
				{
					return ParseUtils.Todouble(Content[GetAVIndex()]) / ParseUtils.Todouble(Content[GetAOIndex()]);
				}

				protected override double GetAskPrice()
				{
					return ParseUtils.Todouble(Content[GetAVIndex()]) / ParseUtils.Todouble(Content[GetAOIndex()]);
				}

				private static int GetAOIndex()
				{
					return 9;
				}

				private int GetAVIndex()
				{
					return 11;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceTO : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceTO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 12;
				}

				protected override int GetBidPriceIndex()
				{
					return 12;
				}

				protected override int GetAskPriceIndex()
				{
					return 12;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceTV : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceTV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 3;
				}

				protected override int GetBidPriceIndex()
				{
					return 3;
				}

				protected override int GetAskPriceIndex()
				{
					return 3;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceTR : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceTR(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override double GetPrice()
				{
					return ParseUtils.Todouble(Content[GetTVIndex()]) / ParseUtils.Todouble(Content[GetTOIndex()]);
				}

				protected override double GetBidPrice()
				{
					return ParseUtils.Todouble(Content[GetTVIndex()]) / ParseUtils.Todouble(Content[GetTOIndex()]);
				}

				protected override double GetAskPrice()
				{
					return ParseUtils.Todouble(Content[GetTVIndex()]) / ParseUtils.Todouble(Content[GetTOIndex()]);
				}

				private static int GetTOIndex()
				{
					return 12;
				}

				private int GetTVIndex()
				{
					return 3;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceUL : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceUL(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 19;
				}

				protected override int GetBidPriceIndex()
				{
					return 19;
				}

				protected override int GetAskPriceIndex()
				{
					return 19;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceUP : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceUP(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 18;
				}

				protected override int GetBidPriceIndex()
				{
					return 18;
				}

				protected override int GetAskPriceIndex()
				{
					return 18;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceFT : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceFT(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 17;
				}

				protected override int GetBidPriceIndex()
				{
					return 17;
				}

				protected override int GetAskPriceIndex()
				{
					return 17;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceDN : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceDN(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 16;
				}

				protected override int GetBidPriceIndex()
				{
					return 16;
				}

				protected override int GetAskPriceIndex()
				{
					return 16;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceDL : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceDL(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 15;
				}

				protected override int GetBidPriceIndex()
				{
					return 15;
				}

				protected override int GetAskPriceIndex()
				{
					return 15;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSTV : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSTV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 22;
				}

				protected override int GetBidPriceIndex()
				{
					return 22;
				}

				protected override int GetAskPriceIndex()
				{
					return 22;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			// TCADEI042S (上櫃指數-當筆價量)
			private class TickRTBarExtractorIndexPriceSTO : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSTO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 20;
				}

				protected override int GetBidPriceIndex()
				{
					return 20;
				}

				protected override int GetAskPriceIndex()
				{
					return 20;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			// TCADEVOLIDXS-量加權指數報價(33203)
			private class TickRTBarExtractorIndexPriceSTA : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSTA(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override double GetPrice()
				{
					if (Content.Length > GetPriceIndex())
					{
						return ParseUtils.ExtractPrice(Content[GetPriceIndex()], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength) * OneOfTenThousand;
					}
					return 0;
				}

				protected override double GetBidPrice()
				{
					if (Content.Length > GetBidPriceIndex())
					{
						return ParseUtils.ExtractPrice(Content[GetBidPriceIndex()], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength) * oneHundredMillion;
					}
					return 0;
				}

				protected override double GetAskPrice()
				{
					if (Content.Length > GetAskPriceIndex())
					{
						return ParseUtils.ExtractPrice(Content[GetAskPriceIndex()], TransParams.Symbol.TPP, TransParams.Symbol.TPPLength) * oneHundredMillion;
					}
					return 0;
				}

				protected override int GetPriceIndex()
				{
					return 21;
				}

				protected override int GetBidPriceIndex()
				{
					return 21;
				}

				protected override int GetAskPriceIndex()
				{
					return 21;
				}

				protected override int GetVolumeIndex()
				{
					return 4;
				}

				protected override int GetBidVolumeIndex()
				{
					return 4;
				}

				protected override int GetAskVolumeIndex()
				{
					return 4;
				}

				protected override int GetTotalVolumeIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBOLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBOLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 4;
				}

				protected override int GetBidPriceIndex()
				{
					return 4;
				}

				protected override int GetAskPriceIndex()
				{
					return 4;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAOLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAOLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 5;
				}

				protected override int GetBidPriceIndex()
				{
					return 5;
				}

				protected override int GetAskPriceIndex()
				{
					return 5;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBVLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBVLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 6;
				}

				protected override int GetBidPriceIndex()
				{
					return 6;
				}

				protected override int GetAskPriceIndex()
				{
					return 6;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAVLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAVLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 7;
				}

				protected override int GetBidPriceIndex()
				{
					return 7;
				}

				protected override int GetAskPriceIndex()
				{
					return 7;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBOLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBOLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 8;
				}

				protected override int GetBidPriceIndex()
				{
					return 8;
				}

				protected override int GetAskPriceIndex()
				{
					return 8;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAOLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAOLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 9;
				}

				protected override int GetBidPriceIndex()
				{
					return 9;
				}

				protected override int GetAskPriceIndex()
				{
					return 9;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceBVLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceBVLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 10;
				}

				protected override int GetBidPriceIndex()
				{
					return 10;
				}

				protected override int GetAskPriceIndex()
				{
					return 10;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceAVLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceAVLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 11;
				}

				protected override int GetBidPriceIndex()
				{
					return 11;
				}

				protected override int GetAskPriceIndex()
				{
					return 11;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSBO : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSBO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 12;
				}

				protected override int GetBidPriceIndex()
				{
					return 12;
				}

				protected override int GetAskPriceIndex()
				{
					return 12;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSAO : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSAO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 13;
				}

				protected override int GetBidPriceIndex()
				{
					return 13;
				}

				protected override int GetAskPriceIndex()
				{
					return 13;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSBV : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSBV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 14;
				}

				protected override int GetBidPriceIndex()
				{
					return 14;
				}

				protected override int GetAskPriceIndex()
				{
					return 14;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSAV : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSAV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 15;
				}

				protected override int GetBidPriceIndex()
				{
					return 15;
				}

				protected override int GetAskPriceIndex()
				{
					return 15;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSBOLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSBOLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 16;
				}

				protected override int GetBidPriceIndex()
				{
					return 16;
				}

				protected override int GetAskPriceIndex()
				{
					return 16;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSAOLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSAOLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 17;
				}

				protected override int GetBidPriceIndex()
				{
					return 17;
				}

				protected override int GetAskPriceIndex()
				{
					return 17;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSBVLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSBVLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 18;
				}

				protected override int GetBidPriceIndex()
				{
					return 18;
				}

				protected override int GetAskPriceIndex()
				{
					return 18;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSAVLU : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSAVLU(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 19;
				}

				protected override int GetBidPriceIndex()
				{
					return 19;
				}

				protected override int GetAskPriceIndex()
				{
					return 19;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSBOLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSBOLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 20;
				}

				protected override int GetBidPriceIndex()
				{
					return 20;
				}

				protected override int GetAskPriceIndex()
				{
					return 20;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSAOLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSAOLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 21;
				}

				protected override int GetBidPriceIndex()
				{
					return 21;
				}

				protected override int GetAskPriceIndex()
				{
					return 21;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSBVLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSBVLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 22;
				}

				protected override int GetBidPriceIndex()
				{
					return 22;
				}

				protected override int GetAskPriceIndex()
				{
					return 22;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			private class TickRTBarExtractorIndexPriceSAVLD : TickRTBarExtractor
			{
				public TickRTBarExtractorIndexPriceSAVLD(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime _temp_dt = ParseUtils.ExtractDateTime(DateTime.Now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1; // factor 1
				}

				protected override float GetTotalVolume()
				{
					return 1; // factor 1
				}

				protected override int GetPriceIndex()
				{
					return 23;
				}

				protected override int GetBidPriceIndex()
				{
					return 23;
				}

				protected override int GetAskPriceIndex()
				{
					return 23;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Index.");
				}
			}

			#endregion

			#region TickRTBarExtractorFuture

			private class TickRTBarExtractorFutureRT : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureRT(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}
				// for Protocol 913 (東西盤)
			}

			private class TickRTBarExtractorFutureOrderBO : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureOrderBO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime now = DateTime.Now;
					DateTime _temp_dt = ParseUtils.ExtractDateTime(now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1;
				}

				protected override float GetBidVolume()
				{
					return 1;
				}

				protected override float GetAskVolume()
				{
					return 1;
				}

				protected override float GetTotalVolume()
				{
					return 1;
				}
				protected override int GetPriceIndex()
				{
					return 0;
				}

				protected override int GetBidPriceIndex()
				{
					return 0;
				}

				protected override int GetAskPriceIndex()
				{
					return 0;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureOrderBV : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureOrderBV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime now = DateTime.Now;
					DateTime _temp_dt = ParseUtils.ExtractDateTime(now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1;
				}

				protected override float GetBidVolume()
				{
					return 1;
				}

				protected override float GetAskVolume()
				{
					return 1;
				}

				protected override float GetTotalVolume()
				{
					return 1;
				}

				protected override int GetPriceIndex()
				{
					return 1;
				}

				protected override int GetBidPriceIndex()
				{
					return 1;
				}

				protected override int GetAskPriceIndex()
				{
					return 1;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureOrderAO : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureOrderAO(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime now = DateTime.Now;
					DateTime _temp_dt = ParseUtils.ExtractDateTime(now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1;
				}

				protected override float GetBidVolume()
				{
					return 1;
				}

				protected override float GetAskVolume()
				{
					return 1;
				}

				protected override float GetTotalVolume()
				{
					return 1;
				}
				protected override int GetPriceIndex()
				{
					return 2;
				}

				protected override int GetBidPriceIndex()
				{
					return 2;
				}

				protected override int GetAskPriceIndex()
				{
					return 2;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureOrderAV : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureOrderAV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override void GetDateTime(DateTime utcdateTime, out int jd, out int jt)
				{
					DateTime now = DateTime.Now;
					DateTime _temp_dt = ParseUtils.ExtractDateTime(now, utcdateTime, TransParams.Exchange);

					Utils.DateTime2JulianDate(_temp_dt, out jd, out jt);
				}

				protected override float GetVolume()
				{
					return 1;
				}

				protected override float GetBidVolume()
				{
					return 1;
				}

				protected override float GetAskVolume()
				{
					return 1;
				}

				protected override float GetTotalVolume()
				{
					return 1;
				}

				protected override int GetPriceIndex()
				{
					return 3;
				}

				protected override int GetBidPriceIndex()
				{
					return 3;
				}

				protected override int GetAskPriceIndex()
				{
					return 3;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureRTTB : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureRTTB(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 16;
				}

				protected override int GetBidPriceIndex()
				{
					return 16;
				}

				protected override int GetAskPriceIndex()
				{
					return 16;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureRTTA : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureRTTA(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 17;
				}

				protected override int GetBidPriceIndex()
				{
					return 17;
				}

				protected override int GetAskPriceIndex()
				{
					return 17;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureRTUV : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureRTUV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 9;
				}

				protected override int GetBidPriceIndex()
				{
					return 9;
				}

				protected override int GetAskPriceIndex()
				{
					return 9;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}

			private class TickRTBarExtractorFutureRTDV : TickRTBarExtractor
			{
				public TickRTBarExtractorFutureRTDV(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}

				protected override int GetPriceIndex()
				{
					return 8;
				}

				protected override int GetBidPriceIndex()
				{
					return 8;
				}

				protected override int GetAskPriceIndex()
				{
					return 8;
				}

				public override void ExtractBidAsk(String data, DateTime dateTime, BarStatus barStatus, out  STick bid, out  STick ask)
				{
					throw new NotSupportedException("There is no bid or ask for Future Order.");
				}
			}
			#endregion

			#region TickRTBarExtractorSecurity

			private class TickRTBarExtractorStockRT : TickRTBarExtractor
			{
				public TickRTBarExtractorStockRT(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}
			}
			#endregion

			#region TickRTBarExtractorOption

			private class TickRTBarExtractorOptionRT : TickRTBarExtractor
			{
				public TickRTBarExtractorOptionRT(TransactionParams transactionParams)
					: base(transactionParams)
				{
				}
			}
			#endregion
		}
		#endregion
	}
}
