/*
 * Keeps the instrument list of a trading session and serves real-time and historical market data
 * for those instruments. After each connect, Symbology loads the instruments on a thread-pool
 * thread by paging through the session's instrument search. Its lookup methods block until that
 * load has finished. RTPool keeps one RTSubscriber per instrument and sends the session's order
 * book request for it once. Each RTSubscriber turns order book events into bid, ask, trade, depth
 * and status-line callbacks. HistoryData groups history requests by hash and caps the number of
 * running transactions; each transaction downloads gzip files from the URLs the session returns
 * and passes the bars to its sinks in URL order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Com.Lmax.Api;
using Com.Lmax.Api.OrderBook;
using LMAX.Common;
using IxteTo.ActiveObject;
using ICSharpCode.SharpZipLib.GZip;
using Instrument = LMAX.Common.Instrument;

namespace LMAX.Server
{
#pragma warning disable 420

	/// <summary>
	/// Work with symbols and their real tick
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	sealed class Symbology : BaseCollectionItems<Instrument>, ISymbology
	{
		/// <summary>
		/// Created lazily under the instance lock on first access, so the view's constructor, which
		/// subscribes to symbology and real-time data, runs only when someone asks for the view.
		/// Dispose disposes it only if it was created.
		/// </summary>
		public IMarketViewData	MarketView
		{
			get
			{
				lock ( this )
					if ( null == m_mv ) m_mv = new MarketViewImpl ( m_ctx );
				return m_mv;
			}
		}

		public IRealTimeData	RT
		{
			get
			{
				return m_rt;
			}
		}

		public IHistoryData		History
		{
			get
			{
				return m_history;
			}
		}

		public event EventHandler SymbolsLoaded;

		public bool				IsLoaded
		{
			get
			{
				return m_symbols_loaded;
			}
		}

		/// <summary>
		/// The real-time pool and the history store are created at once. Each of them subscribes to
		/// connection changes by itself, so all three react independently to a connect or
		/// disconnect.
		/// </summary>
		public Symbology ( ICore _ctx )
			: base ( _ctx, true )
		{
			m_ctx = _ctx;
			m_ctx.ConnectionStateChanged += _ctx_ConnectionStateChanged;
			m_rt = new RTPool ( _ctx );
			m_history = new HistoryData ( _ctx );
		}

		void _ctx_ConnectionStateChanged ( ConnectionState _old_state, ConnectionState _new_state )
		{
			switch ( _new_state )
			{
			case ConnectionState.Connected:
				_on_connected ();
				break;
			case ConnectionState.Disconnected:
				_on_disconnected ();
				break;
			}
		}

		void _on_disconnected ()
		{
			_removed_all ();
		}

		/// <summary>
		/// Clearing the loaded flag makes every lookup block again until the reload ends. Clearing
		/// the bad-id set lets a missing id be reported and trigger a reload once more after this
		/// connect.
		/// </summary>
		void _on_connected ()
		{
			m_symbols_loaded	= false;
			m_bad_symbols.Clear ();
			reload_symbols ();
		}

		/// <summary>
		/// Ids that GetByID has already reported as missing; each id triggers one warning dump and
		/// one reload until the next connect clears the set.
		/// </summary>
		readonly HashSet<string> m_bad_symbols = new HashSet<string>();

		/// <summary>
		/// A call while a load is still queued or running does nothing; m_symbols_loading is
		/// cleared by _get_symbols on every path.
		/// </summary>
		public void reload_symbols ()
		{
			if ( !m_symbols_loading )
			{
				m_symbols_loading = true;
				ThreadPool.QueueUserWorkItem ( _dummy => _get_symbols () );
			}
		}

		private void _get_symbols ()
		{
			try
			{
				// The search starts with an empty request string and id 0, and collects every page
				// into this list before anything is added to the collection.
				var data = new List<Instrument>();
				_request_instruments ( "", data );
				m_symbols_loading = false;

				// the instruments are added on the processing channel: wait for them before telling they are loaded
				var added = new ManualResetEvent ( false );
				_added ( data.ToArray () );
				m_ctx.Async ( () => added.Set () );
				// The wait gives up after 10 seconds, and m_symbols_loaded is set either way, so
				// waiting lookups continue even if the add has not run yet.
				added.WaitOne ( 10000 );

				m_symbols_loaded = true;

				// The event is raised on this worker thread; MarketViewImpl listens to it to
				// rebuild its quote list.
				if ( !ReferenceEquals ( null, SymbolsLoaded ) ) SymbolsLoaded ( this, EventArgs.Empty );
			}
			catch ( NotLoggedException _exception )
			{
				// A not-logged-in failure is not retried: loading stops with the loaded flag still
				// false, so blocked lookups end with their own timeout exception.
				Trace.TraceError ( _exception.ToString () );
				m_symbols_loading = false;
			}
			catch ( Exception _exception )
			{
				// Any other failure queues a new load at once, and this repeats until a load
				// succeeds or a NotLoggedException stops it.
				Trace.TraceError ( _exception.ToString () );
				m_symbols_loading = false;
				reload_symbols ();
			}
		}

		protected override void _request_entities ( TItemsChanged<Instrument> _sink )
		{
			// Blocks, or throws, until the instrument load has finished, so the sink is not handed
			// a partial list.
			_check_for_symbols_loaded ();
			base._request_entities ( _sink );
		}

		public override void Dispose ()
		{
			// Dispose order: the history store, then the market view if it was ever created, then
			// the real-time pool, and finally the connection handler is detached before the base
			// collection is disposed.
			if ( disposed ) return;
			disposed = true;

			m_history.Dispose ();

			if ( !ReferenceEquals ( null, m_mv ) )
				m_mv.Dispose ();

			m_rt.Dispose ();

			m_ctx.ConnectionStateChanged -= _ctx_ConnectionStateChanged;

			base.Dispose ();
		}

		#region -= MarketView =-


		/// <summary>
		/// Control issue data about markets 
		/// </summary>
		sealed class MarketViewImpl : BaseCollectionItems<MarketViewData>, IMarketViewData
		{
			/// <summary>
			/// Holds one MarketViewData per loaded instrument, kept current by BID_ASK real-time
			/// subscriptions. If the symbols are already loaded when the view is created, it builds
			/// at once, because the SymbolsLoaded event it listens to has already fired.
			/// </summary>
			public MarketViewImpl ( ICore _ctx )
				: base ( _ctx, false, 100, false )
			{
				m_ctx = _ctx;

				m_ctx.ConnectionStateChanged += _ConnectionStateChanged;

				m_ctx.Symbology.SymbolsLoaded += _SymbolsLoaded;
				if ( m_ctx.Symbology.IsLoaded )
					_on_connected ();
			}

			void _SymbolsLoaded ( object sender, EventArgs e )
			{
				_on_connected ();
			}

			private void _ConnectionStateChanged ( ConnectionState _old_state, ConnectionState _new_state )
			{
				switch ( _new_state )
				{
				// Connect is ignored here because the symbology reload that follows a connect
				// raises SymbolsLoaded, and that event rebuilds the view.
				case ConnectionState.Connected:
					break;
				case ConnectionState.Disconnected:
					_on_disconnected ();
					break;
				}
			}

			void _on_connected ()
			{
				// Any earlier subscriptions and items are torn down first, so repeated loads do
				// not stack duplicate sinks or items.
				_on_disconnected ();
				foreach ( var instrument in m_ctx.Symbology.Items )
				{
					m_my_requests.Add ( new RTDataRequest ( instrument, FieldType.BID_ASK ) );
					_added ( new MarketViewData ( instrument.MyID, null, null ) );
				}

				foreach ( var req in m_my_requests )
				{
					try
					{
						// Passing dont_fire false replays the last known quotes at once. Passing
						// high_priority false queues the order book request on the pool's
						// subscribe channel. A failure for one instrument is logged and the
						// remaining subscriptions still go ahead.
						m_ctx.Symbology.RT.SubscribeToRT ( req, OnRT, false, false );
					}
					catch ( Exception _exception )
					{
						Trace.TraceError ( _exception.ToString () );
					}
				}
			}

			private readonly ICore m_ctx;

			readonly List<RTDataRequest>	m_my_requests = new List<RTDataRequest>();

			private void OnRT ( RTTick[] data )
			{
				// Ticks arrive on the market data thread; they are posted to the core's async
				// channel so the collection is changed only there.
				m_ctx.Async ( () => OnRTImpl ( data ) );
			}
			
			private void OnRTImpl ( IEnumerable<RTTick> data )
			{
				foreach ( var tick in data )
				{
					try
					{
						// Finds the view item by the tick's instrument id, applies the tick, and
						// reports the returned item as changed; an unknown id ends in the assert
						// below.
						_changed ( GetByID(tick.InstrumentID.ToString()).Update (tick) );
					}
					catch ( Exception _exception )
					{
						Trace.Assert ( false, _exception.ToString () );
					}
				}
			}

			void _on_disconnected ()
			{
				// Each sink is removed separately, and failures are logged, so one bad request
				// does not leave the others subscribed.
				foreach ( var req in m_my_requests )
				{
					try
					{
						m_ctx.Symbology.RT.UnSubscribeFromRT ( req, OnRT );
					}
					catch ( Exception _exception )
					{
						Trace.TraceError ( _exception.ToString () );
					}
				}
				m_my_requests.Clear ();

				_removed_all ();
			}

			public override void Dispose ()
			{
				if ( disposed ) return;
				disposed = true;

				m_ctx.Symbology.SymbolsLoaded	-= _SymbolsLoaded;
				m_ctx.ConnectionStateChanged	-= _ConnectionStateChanged;

				base.Dispose ();
			}
		}


		#endregion


		/// <summary>
		/// Exact, case-sensitive match against each pattern; an empty pattern array matches
		/// nothing.
		/// </summary>
		static bool ContainStr ( string _tst, string[] _patterns )
		{
			foreach ( string _pattern in _patterns )
				if ( _tst == _pattern ) return true;
			return false;
		}

		#region ISymbologyDataProvider Members

		public List<Instrument> GetByAsset ( string[] _asset_class )
		{
			// Waits for the load, then scans every instrument under the instance lock; the result
			// is a new list, and it is empty when no asset class matches.
			_check_for_symbols_loaded ();
			List<Instrument> result = new List<Instrument>();
			lock ( this )
			{
				foreach ( Instrument symbol in m_entities.Values )
				{
					if ( ContainStr ( symbol.Asset, _asset_class ) )
						result.Add ( symbol );
				}
			}

			return result;
		}

		public Instrument GetByName ( string _name )
		{
			// Linear scan that returns the first instrument with exactly this name, or
			// Instrument.Empty rather than null when there is no match.
			_check_for_symbols_loaded ();
			lock ( this )
			{
				foreach ( Instrument symbol in m_entities.Values )
				{
					if ( symbol.Name == _name )
						return symbol;
				}
			}

			return Instrument.Empty;
		}

		public override Instrument [ ] Items
		{
			get
			{
				_check_for_symbols_loaded();
				return base.Items;
			}
		}

		public override Instrument GetByID ( string _id )
		{
			_check_for_symbols_loaded();
			try
			{
				// The base lookup throws for an unknown id, and the handler below turns that into
				// a null result.
				return base.GetByID ( _id );
			}
			catch ( Exception )
			{
				// если инструмент отсутствует то возвращаем null
				if ( !m_bad_symbols.Contains ( _id ) )
				{
					// The first miss for an id logs every known name and id, remembers the id so
					// later misses stay quiet, and requests a reload in case the list is stale.
					var instruments = new StringBuilder();
					foreach ( var instrument in Items )
						instruments.AppendFormat ( "{0} [{1}]\n", instrument.Name, instrument.MyID );

					Trace.TraceWarning ( "!!!ALARMA!!! ID [{0}] not founded. Instruments:\n{1}", _id, instruments );
					m_bad_symbols.Add ( _id );
					reload_symbols ();
				}
			}
			return null;
		}

		public override bool TryGetByID ( string _id, out Instrument _result )
		{
			_check_for_symbols_loaded();
			return base.TryGetByID ( _id, out _result );
		}

		public override bool TryGetByID ( Predicate<Instrument> _finder, out Instrument _result )
		{
			_check_for_symbols_loaded();
			return base.TryGetByID(_finder, out _result);
		}

		public override bool IsExist ( string _id )
		{
			_check_for_symbols_loaded();
			return base.IsExist ( _id );
		}

		#endregion

		#region private methods

		private void _check_for_symbols_loaded ()
		{
			// Loops while the symbols are not loaded and the object is not disposed, for at most
			// 10000 passes unless a load is in progress, in which case it keeps waiting. Each pass
			// pumps Windows messages and sleeps 1 ms, so a UI-thread caller stays responsive.
			for ( int i = 0; ( i < 10000 || m_symbols_loading ) && !m_symbols_loaded && !disposed; ++i )
			{
				Application.DoEvents ();
				Thread.Sleep(1);
			}

			// Also throws after Dispose, because the loop exits early then.
			if ( !m_symbols_loaded )
				throw new ApplicationException ( "can't wait symbols loaded" );
				
		}

		private void _request_instruments ( string _request, ICollection<Instrument> _instruments )
		{
			_request_instruments ( _request, 0, _instruments );
		}

		/// <summary>
		/// Pages through the search results: the first call uses id 0, and each callback with more
		/// results asks again starting from the id of the last instrument it received. For example,
		/// pages ending at ids 120 and 240 lead to requests with ids 120 and then 240.
		/// </summary>
		private void _request_instruments ( string _request, long _id, ICollection<Instrument> _instruments )
		{
			m_ctx.Session.SearchInstruments (
				new SearchRequest ( _request, _id ),
				( instruments, hasMoreResults ) =>
				{
					foreach ( var instrument in instruments )
					    _instruments.Add ( new Instrument ( instrument ) );

					if ( hasMoreResults )
					    _request_instruments ( _request, instruments[instruments.Count - 1].Id, _instruments );
				},
				Utils.FailureCallback ( "recieve instruments" )
			);
		}

		#endregion

		readonly ICore			m_ctx;
		readonly RTPool			m_rt;
		readonly HistoryData	m_history;

		/// <summary>
		/// Both flags are written by the loading thread and read by callers that wait in
		/// _check_for_symbols_loaded, which is why they are volatile.
		/// </summary>
		private volatile bool		m_symbols_loaded;
		private volatile bool		m_symbols_loading;
		private MarketViewImpl	m_mv;

		/// <summary>
		/// Allow delete only NotLoggedExcetion
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		sealed class RTPool : LMAX.Common.Utils.MarshalByRefObjectInfiniteLifeTime, IRealTimeData
		{
			/// <summary>
			/// m_subcribe_channel is a dedicated active-object thread that runs low-priority order
			/// book requests. The constructor subscribes to connection changes so that market data
			/// is attached and resubscribed on each connect.
			/// </summary>
			public RTPool ( ICore _ctx )
			{
				m_ctx				= _ctx;
				m_subcribe_channel	= new ActiveObjectOnThread ( true );
				m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
			}

			/// <summary>
			/// Throws for an instrument the symbology does not know. Otherwise it gets or creates
			/// the pooled subscriber under the pool lock and wraps it in a helper whose Dispose
			/// sends the order book request: directly for high priority, or through the subscribe
			/// channel otherwise.
			/// </summary>
			SubscribeHelper access_item ( Instrument _instr, bool _high_priority )
			{
				if ( !m_ctx.Symbology.Exists ( _instr.ID ) )
					throw new UnknownSymbolException ( _instr.Name );

				RTSubscriber item;

				lock ( m_pool )
				{
					if ( !m_pool.TryGetValue ( _instr, out item ) )
					{
						item = new RTSubscriber ( m_ctx, _instr );
						m_pool.Add ( _instr, item );
					}

					return new SubscribeHelper ( item, _high_priority ? null : m_subcribe_channel );
				}
			}

			void ReSubscribe ()
			{
				// The subscribers are copied under the pool lock and resubscribed outside it, so
				// session calls never run while the pool is locked.
				RTSubscriber [ ] ss;

				lock ( m_pool )
				{
					ss = new RTSubscriber [ m_pool.Values.Count ];
					m_pool.Values.CopyTo ( ss, 0 );
				}

				foreach ( var s in ss )
				{
					s.ReSubscribe ();
				}
			}

			public void SubscribeToRT ( RTDataRequest _request, TOnRealTime _sink )
			{
				SubscribeToRT ( _request, _sink, false );
			}

			public void SubscribeToRT ( RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state )
			{
				SubscribeToRT ( _request, _sink, _dont_fire_cur_state, true );
			}

			public void SubscribeToRT ( RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state, bool _high_priority )
			{
				// The sink is attached inside the using block and the helper's Dispose subscribes
				// afterwards. That Dispose, and so the session subscription, runs even when the
				// field type throws below.
				using ( var item = access_item ( _request.Instrument, _high_priority ) )
				{
					switch ( _request.Field )
					{
					case FieldType.BID_ASK:
						item.Item.SubscribeOnAskBid ( _sink, _dont_fire_cur_state );
						break;
					case FieldType.TRADE:
						item.Item.SubscribeTrade ( _sink, _dont_fire_cur_state );
						break;
					case FieldType.ASK:
						item.Item.SubscribeOnAsk ( _sink, _dont_fire_cur_state );
						break;
					case FieldType.BID:
						item.Item.SubscribeOnBid ( _sink, _dont_fire_cur_state );
						break;
					default:
						throw new UnsupportedFiledTypeException ( _request.Field );
					}
				}
			}

			public void UnSubscribeFromRT ( RTDataRequest _request, TOnRealTime _sink )
			{
				// The indexer throws when the instrument has no pooled subscriber; unknown field
				// types remove nothing, but the dispose check still runs.
				var item = get_item ( _request.Instrument );
				switch ( _request.Field )
				{
				case FieldType.ASK:
					item.OnAsk -= _sink;
					break;
				case FieldType.BID:
					item.OnBid -= _sink;
					break;
				case FieldType.BID_ASK:
					item.OnAskBid -= _sink;
					break;
				case FieldType.TRADE:
					item.OnTrade -= _sink;
					break;
				default:
					break;
				}

				_check_for_dispose ( item );
			}

			void _check_for_dispose ( RTSubscriber _item )
			{
				// The check is repeated under the pool lock. A subscriber that has lost its last
				// sink is removed from the pool and disposed, and a later subscription for the
				// same instrument creates a new one.
				if ( !_item.HaveSubscribers )
				{
					lock ( m_pool )
					{
						if ( !_item.HaveSubscribers )
						{
							m_pool.Remove ( _item.Instrument );
							_item.Dispose ();
						}
					}
				}
			}

			RTSubscriber get_item ( Instrument instrument )
			{
				lock ( m_pool )
				{
					return m_pool [ instrument ];
				}
			}

			bool try_get_item ( Instrument instrument, out RTSubscriber _result )
			{
				lock ( m_pool )
				{
					return m_pool.TryGetValue ( instrument, out _result );
				}
			}

			public void SubscribeDOM ( DomRequest _request, TOnDOM _sink )
			{
				// Depth and status-line subscriptions always use high priority. Attaching the
				// handler replays the last stored value synchronously on the caller's thread.
				using ( var item = access_item ( _request.Instrument, true ) )
				{
					item.Item.OnDOM += _sink;
				}
			}

			public void UnSubscribeDOM ( DomRequest _request, TOnDOM _sink )
			{
				var item = get_item ( _request.Instrument );

				item.OnDOM -= _sink;

				_check_for_dispose ( item );
			}

			public void SubscribeSL ( StatusLineRequest _request, TOnStatusLine _sink )
			{
				using ( var item = access_item ( _request.Instrument, true ) )
				{
					item.Item.OnStatusLine += _sink;
				}
			}

			public void UnSubscribeSL ( StatusLineRequest _request, TOnStatusLine _sink )
			{
				var item = get_item ( _request.Instrument );

				item.OnStatusLine -= _sink;

				_check_for_dispose ( item );
			}

			#region IDisposable Members

			public void Dispose ()
			{
				if ( disposed ) return;
				disposed = true;

				m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
				// The market data handler is attached only while connected, so it is detached here
				// only in that state.
				if ( m_ctx.State == ConnectionState.Connected )
					m_ctx.Session.MarketDataChanged -= _MarketDataChanged;

				lock ( m_pool )
				{
					foreach ( var item in m_pool.Values )
					{
						item.Dispose ();
					}
					m_pool.Clear ();
				}

				m_subcribe_channel.Dispose ();
			}

			#endregion

			void _MarketDataChanged ( OrderBookEvent onOrderBookEvent )
			{
				// Looks up the pool with an Instrument built from the event's instrument id;
				// events for instruments without a subscriber are dropped.
				RTSubscriber item;
				if ( try_get_item ( new Instrument ( onOrderBookEvent.InstrumentId ), out item ) )
					item.MarketDataChanged ( onOrderBookEvent );
			}

			void _ConnectionStateChanged ( ConnectionState _old_state, ConnectionState _new_state )
			{
				switch ( _new_state )
				{
				case ConnectionState.Connected:
					// On each connect the handler is attached again and every subscriber that had
					// subscribed before sends its order book request again.
					m_ctx.Session.MarketDataChanged += _MarketDataChanged;
					ReSubscribe ();
					break;
				case ConnectionState.Disconnected:
					m_ctx.Session.MarketDataChanged -= _MarketDataChanged;
					break;
				}
			}

			/// <summary>
			/// Per-instrument fan-out of order book events to ask, bid, ask/bid, trade, depth and
			/// status-line sinks. It also keeps the last value of each kind so new sinks can be
			/// replayed the current state.
			/// </summary>
			sealed class RTSubscriber : IDisposable
			{
				public RTSubscriber ( ICore _ctx, Instrument _symbol )
				{
					m_ctx				= _ctx;
					m_symbol			= _symbol;
					Trace.Assert ( !String.IsNullOrEmpty ( m_symbol.Name ) );
				}

				public void Subscribe ( ActiveObject _channel )
				{
					// m_subscribed makes the session request go out once per subscriber; later
					// helpers for the same instrument skip it. A null channel means the request
					// runs synchronously on the caller.
					if ( !m_subscribed )
					{
						m_subscribed	= true;
						if ( null == _channel ) _do_subscribe ();
						else _channel.DoAsync ( _do_subscribe );
					}
				}

				public void ReSubscribe ()
				{
					// Only subscribers that subscribed before repeat the request, and the request
					// runs synchronously on the caller.
					if ( m_subscribed )
					{
						_do_subscribe ();
					}
				}

				void _do_subscribe ()
				{
					// A disposed subscriber sends nothing. The success callback is empty, and a
					// thrown exception is only logged.
					if ( !disposed )
					{
						try
						{
							Trace.Assert(!String.IsNullOrEmpty(m_symbol.Name));
							Trace.TraceInformation ( "Subscribe for {0} ...", m_symbol );

							m_ctx.Session.Subscribe(
								new OrderBookSubscriptionRequest(m_symbol.MyID),
								() =>
								{
								},
								Utils.FailureCallback ( String.Format ( "Request data for {0} failed", m_symbol.Name ) )
							);
							
						}
						catch ( Exception _exception )
						{
							Trace.TraceError ( _exception.ToString () );
						}
					}
				}

				public Instrument	Instrument { get { return m_symbol; } }

				public bool	HaveSubscribers
				{
					get
					{
						// True while any of the six delegate fields has a target; it is read under
						// the same lock the add, remove and Subscribe methods use.
						lock ( this )
							return null != OnAskEvent || null != OnBidEvent || null != OnAskBidEvent || null != m_on_dom_event || null != OnTradeEvent || null != m_on_sl_event;
					}
				}
																
				static void _fire_impl ( TOnDOM _delegate, params DOMData [ ] _ticks )
				{
					if ( ReferenceEquals ( null, _delegate ) ) return;
					// Packs the depth once and calls each target separately, so an exception in
					// one sink is logged and the rest still receive the data.
					var d = Packer.PackDOM ( _ticks );
					foreach ( TOnDOM _del in _delegate.GetInvocationList () )
					{
						try
						{
							_del ( d );
						}
						catch ( Exception _exception )
						{
							Trace.TraceError ( _exception.ToString () );
						}
					}
				}

				static void _fire_impl ( TOnRealTime _delegate, params RTTick [ ] _ticks )
				{
					if ( ReferenceEquals ( null, _delegate ) ) return;
					// Every target receives the same tick array; each call is guarded so that one
					// failing sink does not stop the others.
					foreach ( TOnRealTime _del in _delegate.GetInvocationList () )
					{
						try
						{
							_del ( _ticks );
						}
						catch ( Exception _exception )
						{
							Trace.TraceError ( _exception.ToString () );
						}
					}
				}

				static void _fire_impl ( TOnStatusLine _delegate, StatusLine _sl )
				{
					if ( ReferenceEquals ( null, _delegate ) ) return;
					foreach ( TOnStatusLine _del in _delegate.GetInvocationList () )
					{
						try
						{
							_del ( _sl );
						}
						catch ( Exception _exception )
						{
							Trace.TraceError ( _exception.ToString () );
						}
					}
				}

				/// <summary>
				/// Delegates implement ICloneable. The copy lets MarketDataChanged take a snapshot
				/// under the lock and invoke it after the lock is released.
				/// </summary>
				private static T CloneDelegate< T > ( T _inp ) where T : class, ICloneable
				{
					if ( !ReferenceEquals ( null, _inp ) )
						return (T) _inp.Clone ();
					else
						return default(T);
				}

				void _refire ( TOnDOM _delegate )
				{
					DOMData dom;
					lock ( this )
						dom = m_last_dom;
					// Replays synchronously, and only when a depth snapshot has already arrived.
					if ( null != dom )
					{
						_delegate ( Packer.PackDOM ( dom ) );
					}
				}

				void _refire ( TOnStatusLine _delegate )
				{
					StatusLine? sl;
					lock ( this )
						sl = m_last_sl;
					if ( sl.HasValue )
					{
						_delegate ( sl.Value );
					}
				}

				void _refire ( TOnRealTime _delegate, params RTTick?[] _last )
				{
					// Replays on the core's async channel: each non-null tick is sent as its own
					// one-element array, so an ask/bid replay sends ask first, then bid. An
					// exception stops the remaining replays and is logged as a warning.
					TOnRealTime _cloned_delegate = CloneDelegate(_delegate);
					m_ctx.Async(() =>
					{
						try
						{
							foreach (var tick in _last)
								if (tick.HasValue)
									_cloned_delegate(new RTTick[] { tick.Value });
						}
						catch (Exception _exception)
						{
							Trace.TraceWarning(_exception.ToString());
						}
					});
				}

				#region -= livepoll event =-
				/// <summary>
				/// Update information from backend
				/// </summary>
				/// <param name="onOrderBookEvent">Information from backend</param>
				[SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
				internal void MarketDataChanged ( OrderBookEvent onOrderBookEvent )
				{
					// Under the lock it compares the best bid and ask with the last ones, decides
					// the trade, stores the latest depth and status line, and snapshots the sinks;
					// all callbacks then run outside the lock. For example, with the bid unchanged
					// and a new ask, ticks holds only the ask, OnAsk and OnAskBid fire, and OnBid
					// does not.
					TOnRealTime _on_ask = null;
					TOnRealTime _on_bid = null;
					TOnRealTime _on_avg = null;
					TOnRealTime _on_trd = null;
					RTTick? _on_ask_v = null;
					RTTick? _on_bid_v = null;
					RTTick [ ] _on_tick_v = null;

					var ticks = new List<RTTick> ( 2 );

					TOnDOM			_on_dom;
					TOnStatusLine	_on_sl;
					StatusLine		_sl;

					lock ( this )
					{
						// The first price in each list is taken as the top of book, stamped with
						// the event time and the instrument's MyID.
						if ( 0 < onOrderBookEvent.BidPrices.Count ) 
						{
							var bid = new RTTick ( FieldType.BID, onOrderBookEvent.BidPrices.First (), onOrderBookEvent.Timestamp, m_symbol.MyID );

							// Only the price data is compared, so an event that repeats the same
							// price with a new timestamp produces no tick.
							if ( CheckForChanged ( m_last_bid, bid ) )
							{
								ticks.Add ( bid );
								_on_bid = CloneDelegate ( OnBidEvent );
								_on_bid_v = m_last_bid = bid;
							}
						}

						if ( 0 < onOrderBookEvent.AskPrices.Count )
						{
							var ask = new RTTick ( FieldType.ASK, onOrderBookEvent.AskPrices.First (), onOrderBookEvent.Timestamp, m_symbol.MyID );

							if ( CheckForChanged ( m_last_ask, ask ) )
							{
								ticks.Add ( ask );
								_on_ask = CloneDelegate ( OnAskEvent );
								_on_ask_v = m_last_ask = ask;
							}
						}

						// The trade comes either from the event's last traded price, with volume
						// 0, or, when the setting is on, from the quote ticks that changed in this
						// event.
						if (!m_ctx.Settings.BuildTradesFromAskBid)
						{
							if ( onOrderBookEvent.HasLastTradedPrice )
							{
								var trade = new RTTick ( FieldType.TRADE, onOrderBookEvent.Timestamp, (double) onOrderBookEvent.LastTradedPrice, 0, m_symbol.MyID );

								if ( CheckForChanged ( m_last_trade, trade ) )
								{
									_on_trd = CloneDelegate ( OnTradeEvent );
									m_last_trade = trade;
									_on_tick_v = new RTTick[] { trade };
								}
							}
						}
						else
						{
							if (ticks.Count > 0)
							{
								_on_trd = CloneDelegate ( OnTradeEvent );

								// Both ticks carry the same event timestamp, so this sort does not
								// fix their order. m_last_trade becomes the last element, and
								// every changed quote is sent to the trade sinks.
								ticks.Sort ( ( _1, _2 ) => _1.Time.CompareTo ( _2.Time ) );

								m_last_trade = ticks[ticks.Count-1];
								_on_tick_v = ticks.ToArray();
							}
						}


						if ( 0 < ticks.Count )
						{
							_on_avg = CloneDelegate ( OnAskBidEvent );
						}

						// The depth and status line are stored on every event, whether or not
						// prices changed, so that replays to new sinks show the latest book.
						m_last_dom = new DOMData ( onOrderBookEvent );
						m_last_sl = new StatusLine ( onOrderBookEvent );

						_on_dom	= CloneDelegate ( m_on_dom_event );
						_on_sl	= CloneDelegate ( m_on_sl_event );
					}

					if ( null != _on_bid )
						_fire_impl ( _on_bid, _on_bid_v.Value );
					if ( null != _on_ask )
						_fire_impl ( _on_ask, _on_ask_v.Value );
					if ( null != _on_avg )
						_fire_impl ( _on_avg, ticks.ToArray () );

					// Depth and status-line sinks are called on every event; _fire_impl returns at
					// once when the snapshot is null.
					_fire_impl ( _on_dom, new DOMData ( onOrderBookEvent ) );
					_sl = new StatusLine ( onOrderBookEvent );
					_fire_impl ( _on_sl, _sl );

					if ( null != _on_trd ) _fire_impl ( _on_trd, _on_tick_v );

					// проверяем время последнего тика, если тик имеет время, которое отстает от локального более чем на 5 секунд, записывам в лог это предупреждение
					if ( DateTime.Now - _sl.Time.ToLocalTime () >= TimeSpan.FromSeconds ( 5 ) )
					{
						// The lag warning is throttled to once per 30 seconds. m_last_logging_time
						// starts at construction time, so the first warning appears no sooner than
						// 30 seconds after the subscriber was created.
						if ( DateTime.Now - m_last_logging_time >= TimeSpan.FromSeconds ( 30 ) )
						{
							m_last_logging_time = DateTime.Now;
							Trace.TraceWarning ( "!!! Отстает реалтайм !!! Время тика - {0}, локальное время - {1}", _sl.Time.ToLocalTime (), DateTime.Now );
						}
					}

				}

				private readonly ICore m_ctx;
				private readonly Instrument m_symbol;
				private volatile bool m_subscribed;
				private volatile bool disposed;

				private static bool CheckForChanged ( RTTick? _prev, RTTick _el )
				{
					// With no previous tick, any new tick counts as changed.
					return !_prev.HasValue || _prev.Value.Data != _el.Data;
				}

				private DOMData m_last_dom;
				private StatusLine? m_last_sl;

				private RTTick? m_last_ask, m_last_bid, m_last_trade;
				private DateTime m_last_logging_time = DateTime.Now;

				/// <summary>
				/// Explicit add and remove under lock(this) keep the delegate field consistent with
				/// HaveSubscribers and the snapshots in MarketDataChanged. UnSubscribeFromRT uses
				/// these removers, while subscribing goes through SubscribeOn* so it can replay.
				/// </summary>
				internal event TOnRealTime OnAsk
				{
					add
					{
						lock ( this )
						{
							OnAskEvent = ( TOnRealTime ) Delegate.Combine ( OnAskEvent, value );
						}
					}
					remove
					{
						lock ( this )
						{
							OnAskEvent = ( TOnRealTime ) Delegate.Remove ( OnAskEvent, value );
						}
					}
				}
				private TOnRealTime OnAskEvent;

				/// <summary>
				/// Adds the sink and, unless _dont_fire is set, replays the last ask
				/// asynchronously; nothing is sent when no ask has been seen yet.
				/// </summary>
				internal void SubscribeOnAsk ( TOnRealTime _value, bool _dont_fire )
				{
					lock ( this )
						OnAskEvent = ( TOnRealTime ) Delegate.Combine ( OnAskEvent, _value );
					if ( !_dont_fire )
						_refire ( _value, m_last_ask );
				}

				internal event TOnRealTime OnBid
				{
					add
					{
						lock ( this )
						{
							OnBidEvent = ( TOnRealTime ) Delegate.Combine ( OnBidEvent, value );
						}
					}
					remove
					{
						lock ( this )
						{
							OnBidEvent = ( TOnRealTime ) Delegate.Remove ( OnBidEvent, value );
						}
					}
				}
				private TOnRealTime OnBidEvent;

				internal void SubscribeOnBid ( TOnRealTime _value, bool _dont_fire )
				{
					lock ( this )
						OnBidEvent = ( TOnRealTime ) Delegate.Combine ( OnBidEvent, _value );
					if ( !_dont_fire )
						_refire ( _value, m_last_bid );
				}

				internal event TOnRealTime OnAskBid
				{
					add
					{
						lock ( this )
						{
							OnAskBidEvent = ( TOnRealTime ) Delegate.Combine ( OnAskBidEvent, value );
						}
					}
					remove
					{
						lock ( this )
						{
							OnAskBidEvent = ( TOnRealTime ) Delegate.Remove ( OnAskBidEvent, value );
						}
					}
				}
				private TOnRealTime OnAskBidEvent;

				/// <summary>
				/// An ask/bid subscriber receives the last ask and then the last bid as two
				/// separate replays.
				/// </summary>
				internal void SubscribeOnAskBid ( TOnRealTime _value, bool _dont_fire )
				{
					lock ( this )
						OnAskBidEvent = ( TOnRealTime ) Delegate.Combine ( OnAskBidEvent, _value );
					if ( !_dont_fire )
						_refire ( _value, m_last_ask, m_last_bid );
				}

				internal event TOnRealTime OnTrade
				{
					add
					{
						lock ( this )
						{
							OnTradeEvent = ( TOnRealTime ) Delegate.Combine ( OnTradeEvent, value );
						}
					}
					remove
					{
						lock ( this )
						{
							OnTradeEvent = ( TOnRealTime ) Delegate.Remove ( OnTradeEvent, value );
						}
					}
				}
				private TOnRealTime OnTradeEvent;

				internal void SubscribeTrade ( TOnRealTime _value, bool _dont_fire )
				{
					lock ( this )
						OnTradeEvent = ( TOnRealTime ) Delegate.Combine ( OnTradeEvent, _value );
					if ( !_dont_fire )
						_refire ( _value, m_last_trade );
				}

				# endregion livepoll event  
				#region Set-Get DOM value
				/// <summary>
				/// Adding a handler always replays the stored depth synchronously; unlike the tick
				/// subscriptions, there is no option to skip it.
				/// </summary>
				public event TOnDOM OnDOM
				{
					add
					{
						lock ( this )
							m_on_dom_event = ( TOnDOM ) Delegate.Combine ( m_on_dom_event, value );
						_refire ( value );
					}
					remove
					{
						lock ( this )
							m_on_dom_event = ( TOnDOM ) Delegate.Remove ( m_on_dom_event, value );
					}
				}

				public event TOnStatusLine OnStatusLine
				{
					add
					{
						lock ( this )
							m_on_sl_event = ( TOnStatusLine ) Delegate.Combine ( m_on_sl_event, value );
						_refire ( value );
					}
					remove
					{
						lock ( this )
							m_on_sl_event = ( TOnStatusLine ) Delegate.Remove ( m_on_sl_event, value );
					}
				}

				private TOnDOM m_on_dom_event = null;
				private TOnStatusLine m_on_sl_event = null;

				#endregion

				#region IDisposable Members

				/// <summary>
				/// Only sets the flag, which stops any queued or later _do_subscribe from sending;
				/// attached sinks are left in place.
				/// </summary>
				public void Dispose ()
				{
					if ( disposed ) return;
					disposed = true;
				}

				#endregion
			}
			
			/// <summary>
			/// Defers the order book request to Dispose, so the caller's using block attaches the
			/// sink first and the request follows it.
			/// </summary>
			sealed class SubscribeHelper : IDisposable
			{
				public SubscribeHelper ( RTSubscriber m_subscr, ActiveObject m_channel )
				{
					this.m_subscr		= m_subscr;
					this.m_channel		= m_channel;
				}
				
				public RTSubscriber	Item { get { return m_subscr; } }

				#region IDisposable Members

				public void Dispose ()
				{
					if ( disposed ) return;
					disposed = true;

					m_subscr.Subscribe ( m_channel );

					// unregister SubscribeHelper from finalization queue
					GC.SuppressFinalize ( this );
				}

				#endregion

				private readonly RTSubscriber	m_subscr;
				private readonly ActiveObject	m_channel;
				private volatile bool			disposed;
			}

			private readonly ICore m_ctx;

			private readonly ActiveObject m_subcribe_channel;

			private volatile bool disposed;

			/// <summary>
			/// Pooled subscribers keyed by instrument; this dictionary also serves as the pool
			/// lock.
			/// </summary>
			private readonly Dictionary<Instrument,RTSubscriber> m_pool	= new Dictionary<Instrument, RTSubscriber>();
		}

		/// <summary>
		/// Runs history requests as transactions grouped by request hash in m_pool. No more than
		/// ten transactions are active at once; any others wait in the delayed list until the
		/// 5-second timer retries them.
		/// </summary>
		private sealed class HistoryData : LMAX.Common.Utils.MarshalByRefObjectInfiniteLifeTime, IHistoryData
		{
			/// <summary>
			/// Allow delete only MarketException's and NotLoggedException's
			/// </summary>
			[SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
			private interface IHistoryTransaction : IDisposable
			{
				/// <summary>
				/// The untyped view that lets HistoryData keep bar and tick transactions in the
				/// same lists.
				/// </summary>
				ICore Core { get; }

				string HashRequest { get; }
				bool IsSubRequest ( HDataRequest _params );
				bool CanAddSink ( HDataRequest _req );
				void AddSink ( MulticastDelegate _sink );
				void RemoveSink ( MulticastDelegate _sink );
				bool CanBeDisposed { get; }
				HDataRequest Params { get; }

				void DoRequest ();

				void DoRecoverAfterConnectionLost ();
			}

			/// <summary>
			/// Allow delete only MarketException's and NotLoggedException's
			/// </summary>
			[SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
			[SuppressMessage ( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity" )]
			[SuppressMessage ( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
			sealed class HistoryTransaction< T > : IHistoryTransaction where T : IBarBase
			{
				#region -= HistoryLoader class =-
				/// <summary>
				/// Downloads one history URL, or reads it from the temp-directory cache, unzips its
				/// gzip text, parses each line into bars, and keeps the valid bars until the parent
				/// transaction asks for them.
				/// </summary>
				sealed class HistoryLoader : IDisposable
				{
					#region private
					private static readonly object s_file_cache_locker = new object();

					/// <summary>
					/// A cancelled download is retried while the incremented count stays at or
					/// below 3: the 1st through 3rd cancellations retry, and the 4th gives up, so
					/// there are at most four attempts.
					/// </summary>
					private const int		c_requests_limit		= 3;
					/// <summary>
					/// Used as both the first delay and the period of the stall-check timer, and
					/// half of it as the wait when that timer is disposed.
					/// </summary>
					private const int		c_time_out_ms			= 10000;

					private readonly System.Uri		m_url;

					private readonly WebClient		m_downloader	= new WebClient ();
					private readonly Deque<T>		m_data			= new Deque<T> ();
					private readonly HistoryTransaction<T>	m_parent;

					private volatile bool m_complete;
					private System.Threading.Timer	m_re_downloader;
					private volatile int	m_request_count;
					private int				m_proggress_last_prcnt;
					private DateTime		m_proggress_last_updt;

					/// <summary>
					/// Lazily yields the bars that fall within the request interval in chunks of
					/// 100000, marked false, followed by a final chunk marked true that may be
					/// empty. For example, 250000 hits give 100000, 100000, then 50000. The
					/// instance lock is held while the caller consumes the chunks, so sink calls
					/// run under it.
					/// </summary>
					private IEnumerable<KeyValuePair<bool, T[]>> FilteredData ( HDataRequest _req )
					{
						var _result = new List<T> ();
						lock ( this )
						{
							foreach ( var bar in m_data )
							{
								if ( _req.IntervalHit ( bar.Time ) )
									_result.Add ( bar );
								if ( 100000 <= _result.Count )
								{
									var _d = _result.ToArray ();
									_result.Clear ();
									yield return new KeyValuePair<bool, T[]> ( false, _d );
								}
							}
						}
						yield return new KeyValuePair<bool, T[]> ( true, _result.ToArray () );
					}

					volatile bool disposed;
					#endregion
					#region ctor
					public HistoryLoader ( System.Uri m_url, HistoryTransaction<T> m_parent )
					{
						this.m_url		= m_url;
						this.m_parent	= m_parent;

						// The session id is sent as the Cookie header and the session's user agent
						// string is passed on.
						m_downloader.Headers.Add ( "Cookie", m_parent.m_ctx.Session.Id );
						m_downloader.Headers.Add ( "user-agent", m_parent.m_ctx.Session.UserAgent );
						m_downloader.DownloadDataCompleted	+= _downloader_DownloadDataCompleted;
						m_downloader.DownloadProgressChanged += _downloader_DownloadProgressChanged;
					}

					void _downloader_DownloadProgressChanged ( object sender, DownloadProgressChangedEventArgs e )
					{
						// The time of the last progress event feeds the stall check in
						// _start_guardian; a log line is written only when the percentage changes.
						m_proggress_last_updt = DateTime.Now;
						if ( m_proggress_last_prcnt != e.ProgressPercentage )
							Trace.TraceInformation ( "download from {0} progress: {1}%", m_url, e.ProgressPercentage );
						m_proggress_last_prcnt = e.ProgressPercentage;
					}
					#endregion

					#region public
					public bool	IsComplete
					{
						get
						{
							return m_complete;
						}
					}

					public void LoadAsync ()
					{
						// All downloading and parsing for one transaction runs on that
						// transaction's transport thread.
						m_parent.DoAsync ( run_download );
					}

					void run_download ()
					{
						if ( disposed ) return;

						// A cache hit processes the file and skips the download and the stall
						// timer entirely.
						if ( _check_cache () ) return;

						_stop_guardian ();
						Trace.TraceInformation ( string.Format ( "start download from {0} for parent {1}", m_url, m_parent.Params ) );
						m_downloader.DownloadDataAsync ( m_url );
						_start_guardian ();
					}

					private bool _check_cache ()
					{
						// The cache is bypassed when caching is off or the request runs up to now,
						// since such data can still change. An empty cached file is ignored, and
						// errors are logged before falling back to a download.
						if ( !m_parent.Core.Params.CacheDownloadedFiles || m_parent.m_params.ToIsNow ) return false;

						try
						{
							lock ( s_file_cache_locker )
							{
								var fi = new FileInfo ( CachePath );	
								if ( fi.Exists )
								{
									var f = File.ReadAllBytes ( fi.FullName );
									if ( 0 < f.Length )
									{
										Trace.TraceInformation ( "File {0} in cache founded: {1}", m_url, fi.FullName );
										run_process_data ( f );
										return true;
									}
								}
							}
						}
						catch ( Exception _exception )
						{
							Trace.TraceError ( _exception.ToString () );
						}

						return false;
					}

					void run_process_data ( byte [] _content )
					{
						// The bytes are copied and processed later on the transport thread, so the
						// caller's buffer can be reused or written to the cache at once.
						var _cloned = _content.ToArray ();
						m_parent.DoAsync ( () => process_data ( _cloned ) );
					}

					string CachePath
					{
						get
						{
							// The cache file path is the URL's host and path under the temp
							// directory, so the same URL maps to the same file. Reading the
							// property also creates the directory.
							string cache_file_name = string.Format ( "{0}/{1}/{2}", Path.GetTempPath (), m_url.Host, m_url.AbsolutePath );
							var fi = new FileInfo ( cache_file_name );
							if ( !String.IsNullOrEmpty ( fi.DirectoryName ) )
								Directory.CreateDirectory ( fi.DirectoryName );
							return fi.FullName;
						}
					}

					public Uri	Uri { get { return m_url; } }

					private void _start_guardian ()
					{
						_stop_guardian ();
						m_proggress_last_updt = DateTime.Now;
						m_proggress_last_prcnt = 0;
						// Every 10 seconds the timer checks for progress; after a minute without
						// any, it cancels the download. The cancellation then arrives in the
						// completed handler and counts toward the retry limit.
						m_re_downloader = new System.Threading.Timer ( _dummy =>
						{
							if ( disposed ) return;

							if ( DateTime.Now - m_proggress_last_updt < TimeSpan.FromMinutes ( 1 ) )
								return;

							m_downloader.CancelAsync ();
						}, null, c_time_out_ms, c_time_out_ms );
					}
										
					private void _stop_guardian ()
					{
						LMAX.Common.Utils.Dispose ( m_re_downloader, c_time_out_ms/2 );
					}

					/// <summary>
					/// On success it processes and caches the result but does not mark the loader
					/// complete; process_data does that. On error it marks completion with no data
					/// so later URLs are not held back. On cancellation it retries or gives up
					/// after the limit.
					/// </summary>
					[SuppressMessage ( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity" )]
					void _downloader_DownloadDataCompleted ( object sender, DownloadDataCompletedEventArgs e )
					{
						if ( !e.Cancelled )
						{
							if ( null == e.Error )
							{
								if ( m_complete ) return;
								Trace.TraceInformation ( string.Format ( "download from {0} complete", m_url ) );
								
								run_process_data(e.Result);

								// cache result into temp dir
								if ( m_parent.Core.Params.CacheDownloadedFiles )
								{
									lock ( s_file_cache_locker )
									{
										try
										{
											// Cache write failures are ignored; the downloaded
											// data has already been queued for processing.
											File.WriteAllBytes ( CachePath, e.Result );
										}
										catch
										{
										}
									}
								}

								return;
							}
							else
							{
								Trace.TraceWarning ( "download from {0} failed: {1}", m_url, e.Error );
							}
							m_complete = true;
							m_parent.OnDataLoaded ();
						}
						else
						{
							Trace.TraceWarning ( "download from {0} was cancelled", m_url );
							if ( c_requests_limit >= ++m_request_count )
							{
								LoadAsync ();
							}
							else
							{
								Trace.TraceWarning ( "download from {0} was finished unsuccessfully after {1} attempt(s).", m_url, m_request_count );
								m_complete = true;
								m_parent.OnDataLoaded ();
							}
						}
					}
					
					/// <summary>
					/// Sends each chunk of filtered bars to the sink. The complete flag is true
					/// only for the final chunk of the final loader, so a sink sees exactly one
					/// completion per transaction.
					/// </summary>
					public void SendData ( bool is_last, TOnHistory _sink, HDataRequest _params )
					{
						var _filtered_data = FilteredData ( _params );
						bool sent_last = false;
						int tot_sent = 0;
						foreach ( var pair in _filtered_data )
						{
							_sink ( Packer.Pack ( pair.Value ), pair.Key && is_last );
							tot_sent += pair.Value.Length;
							sent_last = true;
						}
						if ( is_last && !sent_last )
							_sink ( Packer.Pack ( new T[0] ), true );
						if ( sent_last )
						{
							Trace.TraceInformation ( "Sent {0} bars for request {1}", tot_sent, _params );
						}
						else if ( is_last )
						{
							Trace.TraceInformation ( "Sent NO DATA for request {0}", _params );
						}

					}

					void process_data ( byte [] _bytes )
					{
						if ( disposed ) return;
						try
						{
							// Reads the gzip stream as text line by line under the instance lock,
							// passing each line together with the line before it to the parser.
							using ( var _gz = new GZipInputStream ( new MemoryStream ( _bytes, false ) ) )
							using ( var _rdr = new StreamReader ( _gz ) )
							{
								string prev_line;
								lock ( this )
								{
									prev_line = null;

									while ( !_rdr.EndOfStream )
									{
										var _line = _rdr.ReadLine ();
										Accept ( _line, prev_line );
										prev_line = _line;
									}
								}
							}

							Trace.TraceInformation ( "{0} bars loaded from {1}", m_data.Count, m_url );
							m_complete = true;

							m_parent.OnDataLoaded ();
						}
						catch ( Exception _exception )
						{
							Trace.Fail ( _exception.ToString() );
							// A failed parse still marks the loader complete once and notifies the
							// parent, so data from later URLs can still be delivered.
							if ( !m_complete )
							{
								m_complete = true;
								m_parent.OnDataLoaded ();
							}
						}
					}

					void Accept ( string _line, string _prev_line )
					{
						try
						{
							T [ ] _bars;
							// A single line may yield several bars; invalid bars are logged and
							// skipped. Any exception thrown for a line is swallowed so that the
							// rest of the file is still read.
							if ( m_parent.MakeDataFromString ( _line, _prev_line, out _bars ) )
							{
								foreach ( var _bar in _bars )
								{
									if ( _bar.Valid )
									{
										m_data.Add ( _bar );
									}
									else
									{
										Trace.TraceInformation ( "skip bad bar: {1}( {0} )", _line, _bar );
									}
								}
							}
						}
						catch ( Exception ) {}
					}

					#region IDisposable Members
					public void Dispose ()
					{
						// Stops the timer, detaches both handlers before cancelling, so the
						// cancellation does not trigger a retry, then disposes the web client.
						if ( disposed ) return;
						disposed = true;

						_stop_guardian ();
						m_downloader.DownloadProgressChanged -= _downloader_DownloadProgressChanged;
						m_downloader.DownloadDataCompleted	-= _downloader_DownloadDataCompleted;
						m_downloader.CancelAsync ();
						m_downloader.Dispose ();
					}
					#endregion
					#endregion

				}
				#endregion

				/// <summary>
				/// One history request shared by all sinks whose requests it covers. It asks the
				/// session for data URLs under its own id, starts one loader per URL, and delivers
				/// each loader's bars in URL order. It subscribes to URL replies at once; every
				/// transaction receives every reply and keeps only the one that matches its id.
				/// </summary>
				public HistoryTransaction ( HDataRequest _params, TOnHistory _sink, HistoryData _parent, LMAX.Common.Utils.TMakeFromStringBar<T> _creator )
				{
					m_parent		= _parent;
					m_sinks.Add ( _sink );
					m_creator		= _creator;
					m_ctx			= m_parent.m_ctx;
					m_params		= _params;
					m_ctx.Session.HistoricMarketDataReceived += _HistoricMarketDataReceived;
				}

				#region -= public =-
				public ICore Core { get { return m_ctx; } }

				public void DoRequest ()
				{
					Trace.TraceInformation ( "DoRequest for {0}", m_params );

					// When ten transactions are already active, the parent stores this one as
					// delayed, and its timer calls DoRequest again later.
					if ( !m_parent.try_do_request ( this ) ) return;

					_do_send_url_request ( 0 );
				}

				private void DoAsync ( TVoidFunc _func )
				{
					if ( disposed ) return;

					// The transport thread is started on first use.
					if ( !m_transport.IsActive )
					{
						m_transport.Start ();
					}

					m_transport.DoAsync ( _func );
				}

				private void _do_send_url_request ( int iter )
				{
					DoAsync ( () => _send_url_request ( iter ) );
				}

				// WARNING! not rentrancy function
				[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
				private void _send_url_request(int iter)
				{
					if ( disposed ) return;

					// A failed request is retried only while connected, after a 100 ms pause, up
					// to 500 attempts, roughly 50 seconds. After that an empty URL reply is
					// simulated, so the sinks receive an empty completed result and the
					// transaction disposes itself.
					if ( iter < 500 )
					{
						try
						{
							m_ctx.Session.RequestHistoricMarketData (
								m_params.MakeRequest ( id ),
								() => { },
								Utils.FailureCallback ( m_params.ToString () )
							);

							Trace.TraceInformation ( "Request urls for {0} successed", m_params );
						}
						catch (Exception _exception)
						{
							if (m_ctx.State == ConnectionState.Connected)
							{
								Trace.TraceError("Error during request: {0}", _exception);
								Thread.Sleep(100);

								_do_send_url_request(iter + 1);
							}
						}
					}
					else
					{
						Trace.TraceError ( "Request urls for {0} failed {1} times. Emulate no data.", m_params, iter );
						_HistoricMarketDataReceived ( id.ToString ( CultureInfo.InvariantCulture ), new List<Uri>() );
					}
				}

				void _HistoricMarketDataReceived ( string instructionId, List<System.Uri> uris )
				{
					// The reply may arrive on a session thread, so the list is copied and handled
					// on the transport thread.
					List<Uri> _cloned = uris.ToList ();
					DoAsync ( () => _HistoricMarketDataReceivedImpl ( instructionId, _cloned ) );
				}

				void _HistoricMarketDataReceivedImpl ( String	instructionId, List<System.Uri>	uris )
				{
					if ( disposed ) return;
					if ( id.ToString ( CultureInfo.InvariantCulture ) != instructionId )
						return;

					// When there are no URLs, every sink gets an empty completed packet and the
					// transaction is disposed through the core's async channel.
					if ( 0 == uris.Count )
					{
						fire ( Packer.Pack (new T[0]), true );
						m_ctx.Async ( Dispose );
						return;
					}

					lock ( this )
					{
						// The URL order is reversed before one loader is created per URL. All
						// loaders start downloading together, but OnDataLoaded delivers their data
						// strictly in this order.
						uris.Reverse ();
						var prev = (Uri) null;
						foreach ( var uri in uris )
						{
							Debug.Assert ( prev != uri );
							m_loaders.Add ( new HistoryLoader ( uri, this ) );
							prev = uri;
						}

						foreach ( var loader in m_loaders )
						{
							loader.LoadAsync ();
						}
					}
				}

				/// <summary>
				/// Returns the URLs with later repeats removed, keeping first-seen order; for
				/// example a, b, a, c gives a, b, c.
				/// </summary>
				List<Uri> filter_dublicates ( List<Uri> uris )
				{
					if ( 0 == uris.Count ) return uris;
					var _result = new List<Uri> ( uris.Count );
					var p = uris[0];
					_result.Add ( p );
					for ( int i = 1; i < uris.Count; ++i )
					{
						var c = uris[i];
						if ( !_result.Contains ( c ) )
							_result.Add ( c );
					}

					return _result;
				}

				void fire ( byte [] _packed_data, bool _complete )
				{
					// Uses a snapshot of the sinks; an exception from one sink is logged and the
					// others are still called.
					foreach ( var _sink in Sinks )
					{
						try
						{
							_sink ( _packed_data, _complete );
						}
						catch ( Exception _exception )
						{
							Trace.TraceError ( _exception.ToString () );
						}
					}
				}

				void fire ( TOnHistory _sink )
				{
					if ( disposed )
					{
						lock ( this )
						{
							if ( LMAX.Common.Utils.Empty ( m_loaders ) )
								_sink ( Packer.Pack ( new T[0] ), true );
						}
					}

					lock ( this )
					{
						// Catches up a sink that joins late with the loaders already delivered to
						// the others. For example, with three loaders and m_cur_loaded_idx at 2,
						// loaders 0 and 1 are sent with is_last false, and loader 2 later reaches
						// this sink through the normal fire.
						for ( int i = 0; i < m_cur_loaded_idx; ++i )
						{
							var _ld = m_loaders[i];
							if ( _ld.IsComplete )
							{
								try
								{
									_ld.SendData ( m_loaders.Count == i + 1, _sink, m_params );
								}
								catch ( Exception _exception )
								{
									Trace.TraceError ( _exception.ToString () );
								}
							}
						}
					}
				}

				void OnDataLoaded ()
				{
					Trace.TraceInformation ( "OnDataLoaded for {0}", m_params );

					if ( disposed ) return;
					bool last = false;
					lock ( this )
					{
						// Delivers consecutive completed loaders starting from the first
						// undelivered one and stops at the first incomplete loader. For example,
						// if B finishes before A, nothing is sent; when A finishes, A and B are
						// sent and the loop waits on C.
						for ( ; m_cur_loaded_idx < m_loaders.Count; ++m_cur_loaded_idx )
						{
							var _ldr = m_loaders[m_cur_loaded_idx];
							if ( _ldr.IsComplete )
							{
								last = m_loaders.Count == m_cur_loaded_idx + 1;
								_ldr.SendData ( last, fire, m_params );
							}
							else
							{
								return;
							}
						}
					}

					// Once the final loader has been delivered, the transaction disposes itself
					// through the core's async channel.
					if ( last ) m_ctx.Async ( Dispose );
				}

				/// <summary>
				/// Leaves the parent's active list first, which frees a slot for delayed requests,
				/// then stops the loaders and the transport.
				/// </summary>
				[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
				public void Dispose ()
				{
					if ( disposed ) return;
					disposed = true;

					m_parent.request_finished ( this );

					stop_work ();

					m_transport.Dispose ();
				}

				public void DoRecoverAfterConnectionLost ()
				{
					if ( disposed ) return;

					DoAsync ( DoRecoverAfterConnectionLostImpl );
				}

				[SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
				private void DoRecoverAfterConnectionLostImpl ()
				{
					// After a reconnect, a transaction that never got its URLs asks for them
					// again. Otherwise each incomplete loader from the first undelivered one
					// onward is replaced by a fresh loader for the same URI; old loaders are
					// disposed and new ones started outside the lock.
					Trace.TraceInformation ( "DoRecoverAfterConnectionLostImpl for {0}", m_params );

					if ( disposed ) return;
					var _old_loaders = new List<HistoryLoader> ();
					var _new_loaders = new List<HistoryLoader> ();
					lock ( this )
					{
						if ( m_loaders.Count == 0 )
						{
							// try to reserve (resend request)
							_do_send_url_request ( 0 );
						}
						else
						{
							for ( int i = m_cur_loaded_idx; i < m_loaders.Count; ++i )
							{
								var _ldr = m_loaders[i];
								if ( !_ldr.IsComplete )
								{
									var _new_ldr = new HistoryLoader ( _ldr.Uri, this );
									m_loaders[i] = _new_ldr;
									_old_loaders.Add ( _ldr );
									_new_loaders.Add ( _new_ldr );
								}
							}
						}
					}

					foreach ( var _ldr in _old_loaders ) _ldr.Dispose ();
					foreach ( var _ldr in _new_loaders ) _ldr.LoadAsync ();
				}
				#endregion

				#region -= private methods =-
				void stop_work ()
				{
					// Detaching the reply handler first means no new loaders can be created while
					// the existing ones are cleared and disposed outside the lock.
					m_ctx.Session.HistoricMarketDataReceived -= _HistoricMarketDataReceived;

					HistoryLoader[] _loaders;
					lock ( this )
					{
						_loaders = m_loaders.ToArray ();
						m_loaders.Clear ();
						m_cur_loaded_idx = 0;
					}

					foreach ( var _ldr in _loaders )
					{
						_ldr.Dispose ();
					}
				}

				bool MakeDataFromString ( string _line, string _prev_line, out T [ ] _bars )
				{
					return m_creator ( _line, _prev_line, m_params, out _bars );
				}
				#endregion
				#region polymorphism emulation
				/// <summary>
				/// Taken once per transaction and sent as the request's instruction id; replies
				/// carrying any other id are ignored.
				/// </summary>
				private readonly long id = Utils.RequestIDGen;

				public string HashRequest // hash-name of function
				{
					get
					{
						return m_params.Hash;
					}
				}

				public bool IsSubRequest ( HDataRequest _params )
				{
					return m_params.IsSubInterval ( _params );
				}

				public bool CanAddSink ( HDataRequest _req )
				{
					if ( disposed ) return false;
					// A sink may join only a live transaction whose request and new request both
					// end before now and use the same session text; two null session texts count
					// as equal.
					if ( m_params.ToIsNow
						|| _req.ToIsNow
						|| m_params.Sessions?.Text != _req.Sessions?.Text
						) return false;
					return true;
				}

				public void AddSink ( MulticastDelegate _sink )
				{
					var _del = (TOnHistory) _sink;
					lock ( m_sinks )
					{
						Trace.Assert ( !m_sinks.Contains ( _del ) );
						m_sinks.Add ( _del );
					}
					// The new sink immediately receives whatever has already been delivered to the
					// other sinks.
					fire ( _del );
				}

				TOnHistory[] Sinks
				{
					get
					{
						lock ( m_sinks )
							return m_sinks.ToArray ();
					}
				}

				public bool CanBeDisposed
				{
					get
					{
						// True once every sink has been removed; HistoryData uses this to purge
						// and dispose the transaction.
						lock ( m_sinks )
							return LMAX.Common.Utils.Empty ( m_sinks );
					}
				}

				public HDataRequest Params
				{
					get { return m_params; }
				}

				public void RemoveSink ( MulticastDelegate _sink )
				{
					lock ( m_sinks )
						m_sinks.Remove ( (TOnHistory) _sink );
				}
				#endregion

				#region -= private fields =-
				private readonly HDataRequest	m_params;
				private readonly ICore			m_ctx;
				private readonly HistoryData	m_parent;
				private readonly LMAX.Common.Utils.TMakeFromStringBar<T> m_creator;

				private readonly List<HistoryLoader>	m_loaders = new List<HistoryLoader>();
				private readonly List<TOnHistory>	m_sinks = new List<TOnHistory>();
				private readonly ActiveObject		m_transport = new ActiveObjectOnThread ( false );
				/// <summary>
				/// Number of leading loaders whose data has already been delivered to all sinks.
				/// </summary>
				private int					m_cur_loaded_idx;
				
				volatile bool				disposed;
				#endregion

			}

			/// <summary>
			/// Allow delete only MarketException's and NotLoggedException's
			/// </summary>
			[SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
			public void LoadData ( HDataRequest _params, TOnHistory _sink )
			{
				// Transactions that no longer have sinks are purged both before and after the new
				// request, and IsTickRequest selects tick or bar parsing.
				_check_items_for_dispose ();

				if ( _params.IsTickRequest ) // request for RTTick
					LoadDataImpl<RTTick> ( _params, _sink, LMAX.Common.Utils.MakeFromStringTick );
				else
					LoadDataImpl<Bar> ( _params, _sink, LMAX.Common.Utils.MakeFromStringBar );

				_check_items_for_dispose ();
			}

			void _check_items_for_dispose ()
			{
				var to_dispose = new List<IHistoryTransaction> ();

				// Under the lock it removes sinkless transactions from their hash lists and from
				// the delayed list, and drops hash keys whose list has become empty; the disposals
				// run outside the lock.
				lock ( this )
				{
					var remove_keys = new List<string> ();
					foreach ( var pair in m_pool )
					{
						var _list_tr = pair.Value;

						for ( int i = 0; i < _list_tr.Count; )
						{
							var tran = _list_tr[i];
							if ( tran.CanBeDisposed )
							{
								_list_tr.RemoveAt ( i );
								to_dispose.Add ( tran );
								m_delayed_transactions.Remove ( tran );
							}
							else
							{
								++i;
							}
						}

						if ( 0 == _list_tr.Count )
						{
							remove_keys.Add ( pair.Key );
						}
					}

					foreach ( var _key in remove_keys )
					{
						m_pool.Remove ( _key );
					}

					if ( 0 < remove_keys.Count )
						Trace.TraceInformation ( "{0} transactions finished. {1} remains", remove_keys.Count, m_pool.Count );
					else if ( 0 < m_pool.Count )
						Trace.TraceInformation ( "{0} transactions still remains", m_pool.Count );
					
				}

				foreach ( var _tran in to_dispose )
					_tran.Dispose ();

				// A collection is forced only when something was disposed and the managed heap
				// holds at least 524288000 bytes, that is 500 MiB.
				if ( 0 < to_dispose.Count && 524288000L <= GC.GetTotalMemory ( false ) )
					LMAX.Common.Utils.CallGC ();
			}

			public void StopLoadData ( HDataRequest _params, TOnHistory _sink )
			{
				Trace.TraceInformation ( "HData StopLoadData: {0}", _params );
				lock ( this )
				{
					List<IHistoryTransaction> fnd;
					if ( m_pool.TryGetValue ( _params.Hash, out fnd ) )
					{
						// The sink is removed from every transaction in the same hash group that
						// matches the request; empty transactions are purged afterwards.
						foreach ( var _tran in fnd.Where ( _tran => _tran.IsSubRequest ( _params ) ) )
						{
							_tran.RemoveSink ( _sink );
						}
					}
				}

				_check_items_for_dispose ();
			}

			/// <summary>
			/// Rejects unknown instruments. Otherwise the first matching transaction that accepts
			/// the sink gets it; if none does, a new transaction joins the hash group or starts a
			/// new group. DoRequest runs while the lock is still held, which is fine because
			/// try_do_request takes the same reentrant lock.
			/// </summary>
			[SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
			private void LoadDataImpl< T > ( HDataRequest _params, TOnHistory _sink, LMAX.Common.Utils.TMakeFromStringBar< T > _creator ) 
				where T : IBarBase
			{
				if ( !m_ctx.Symbology.Exists ( _params.Instrument.ID ) )
					throw new UnknownSymbolException ( _params.Instrument.Name );

				Trace.TraceInformation ( "HData request: {0}", _params );

				lock ( this )
				{
					List<IHistoryTransaction> fnd;
					if ( m_pool.TryGetValue ( _params.Hash, out fnd ) )
					{
						foreach ( var _fnd in fnd.Where ( _tran => _tran.IsSubRequest ( _params ) ).Where ( _fnd => _fnd.CanAddSink ( _params ) ) )
						{
							Trace.TraceInformation ( "Request params {0} hit in existing {1}", _params, _fnd.Params );
							_fnd.AddSink ( _sink );
							return;
						}

						var _tran = new HistoryTransaction< T > ( _params, _sink, this, _creator );
						_add_to_pool ( _tran );
						return;
					}

					var _tran_new = new HistoryTransaction< T > ( _params, _sink, this, _creator );
					m_pool[_tran_new.HashRequest] = new List<IHistoryTransaction>();
					_add_to_pool ( _tran_new );
				}
			}

			private void _add_to_pool ( IHistoryTransaction _item )
			{
				m_pool[_item.HashRequest].Add ( _item );
				_item.DoRequest ();
			}

			bool try_do_request ( IHistoryTransaction _item )
			{
				lock ( this )
				{
					// A transaction over the limit is parked in m_delayed_transactions, and the
					// timer passes it back through DoRequest later.
					if ( !CanAddRequest )
					{
						Trace.TraceInformation ( "DoRequest delay for {0}", _item.Params );
						m_delayed_transactions.Add ( _item );
						return false;
					}

					m_active_transactions.Add ( _item );
					return true;
				}
			}

			void request_finished ( IHistoryTransaction _item )
			{
				Trace.TraceInformation ( "request_finished for {0}", _item.Params );

				lock ( this )
				{
					m_active_transactions.Remove ( _item );
				}
			}
			
			bool CanAddRequest
			{
				get
				{
					// Up to ten transactions run at once; an eleventh waits until one disposes and
					// the timer fires.
					lock ( this )
						return 10 > m_active_transactions.Count;
				}
			}

			readonly Dictionary< string, List< IHistoryTransaction > >	m_pool = new Dictionary<string, List<IHistoryTransaction>>();
			readonly List< IHistoryTransaction >						m_delayed_transactions = new List<IHistoryTransaction>();
			readonly List< IHistoryTransaction >						m_active_transactions = new List<IHistoryTransaction>();
			readonly ICore		m_ctx;
			readonly System.Threading.Timer		m_delay_loader;
			volatile bool		disposed;

			public HistoryData ( ICore _ctx )
			{
				m_ctx		= _ctx;
				// The delay timer first fires after 5 seconds and then every 5 seconds.
				m_delay_loader = new System.Threading.Timer ( _d => _check_delay_loaders (), null, 5000, 5000 );
				m_ctx.ConnectionStateChanged	+= _ConnectionStateChanged;
			}

			void _ConnectionStateChanged ( ConnectionState _old_state, ConnectionState _new_state )
			{
				if ( disposed ) return;

				switch ( _new_state )
				{
				case ConnectionState.Connected:
					lock ( this )
					{
						// On reconnect every active transaction recovers its URLs or loaders;
						// delayed ones keep waiting for the timer.
						foreach ( IHistoryTransaction _tran in m_active_transactions )
						{
							_tran.DoRecoverAfterConnectionLost ();
						}
					}
					break;
				}
			}

			void _check_delay_loaders ()
			{
				if ( disposed ) return;
				// The timer thread only posts the work; the actual retry runs on the core's async
				// channel.
				m_ctx.Async ( _check_delay_loaders_impl );
			}

			void _check_delay_loaders_impl ()
			{
				// WARNING! CALL ISN'T REENTRANCY
				if ( !CanAddRequest ) return;

				// All delayed transactions are taken and retried; those still over the limit go
				// back to the delayed list. For example, with 8 active and 5 delayed, 2 start and
				// 3 are delayed again.
				IHistoryTransaction [ ] _requests;
				lock ( this )
				{
					_requests = m_delayed_transactions.ToArray ();
					m_delayed_transactions.Clear ();
				}

				foreach ( var _item in _requests )
				{
					_item.DoRequest ();
				}
			}

			#region IDisposable Members

			public void Dispose ()
			{
				// Stops reacting to connections and the timer, then disposes every pooled
				// transaction under the lock and empties all three lists.
				if ( disposed ) return;
				disposed = true;

				m_ctx.ConnectionStateChanged	-= _ConnectionStateChanged;
				LMAX.Common.Utils.Dispose ( m_delay_loader, 1000 );

				lock ( this )
				{
					m_delayed_transactions.Clear ();
					m_active_transactions.Clear ();
					foreach ( var _list in m_pool.Values )
					{
						foreach ( var _item in _list )
						{
							_item.Dispose ();
						}
					}
					m_pool.Clear ();
				}
			}

			#endregion
		}
	}
#pragma warning restore 420
}
