/*
 * Maintains open positions and keeps each one priced from real-time quotes. Session position
 * events are hooked on connect. Until symbology is loaded they are queued, and SymbolsLoaded
 * subscribes to positions and replays the queue. Each event becomes a Position that is added, or
 * removed when it is flat and already present. The collection's own Added and Deleted events group
 * positions per instrument in PositionsByInstrument, which subscribes to quotes for the
 * instrument's first position and unsubscribes after its last. Each tick updates the cached bid
 * and ask and re-evaluates that instrument's positions, raising changed where one reports a
 * change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Com.Lmax.Api;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;

using LMAX.Common;
using static LMAX.Common.Utils;
using CollectionItems = LMAX.Common.BaseCollectionItems<LMAX.Common.Position>;

namespace LMAX.Server
{
	sealed internal class Positions : CollectionItems, LMAX.Common.IPositions
	{
		private readonly ICore m_ctx;
		public Positions(ICore _ctx) : base(_ctx, true)
		{
			m_ctx = _ctx;

			m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
			m_ctx.Symbology.SymbolsLoaded += new EventHandler(_SymbolsLoaded);

			Added += Positions_Added;
			Deleted += Positions_Deleted;
		}
		void _SymbolsLoaded(object sender, EventArgs e)
		{
			m_ctx.Session.Subscribe(new PositionSubscriptionRequest(), delegate() {}, Utils.FailureCallback("Position Subscription"));
			_fire_delayed_events();
		}
		void _fire_delayed_events()
		{
			PositionEvent[] _delayed_updates;
			lock (m_delayed_updates)
			{
				// Snapshots and clears under the lock, then replays outside it; the nested
				// _fire_delayed_events call inside _PositionChanged then finds an empty queue.
				_delayed_updates = m_delayed_updates.ToArray();
				m_delayed_updates.Clear();
			}
			foreach (PositionEvent _ev in _delayed_updates)
				_PositionChanged(_ev);
		}
		private readonly Dictionary<long, PositionsByInstrument> m_positions_by_instrument = new Dictionary<long, PositionsByInstrument>();
		void Positions_Deleted(Position[] _items)
		{
			foreach (Position _e in _items)
			{
				PositionsByInstrument _by_instr;
				lock (m_positions_by_instrument)
				{
					// Indexes directly, so the instrument must already have an entry from an
					// earlier Added.
					_by_instr = m_positions_by_instrument[_e.InstrumentID];
				}
				_by_instr.Remove(_e);
			}
		}
		void Positions_Added(Position[] _items)
		{
			foreach (Position _e in _items)
			{
				PositionsByInstrument _by_instr;
				lock (m_positions_by_instrument)
				{
					_by_instr = m_positions_by_instrument.GetOrInsert(_e.InstrumentID, () => new PositionsByInstrument(m_ctx, this));
				}
				_by_instr.Add(_e);
			}
		}
		sealed private class PositionsByInstrument
		{
			private readonly ICore m_ctx;
			private readonly Positions m_master;
			public PositionsByInstrument(ICore _ctx, Positions _master)
			{
				m_ctx = _ctx;
				m_master = _master;
			}
			private readonly Dictionary<string, Position> m_positions = new Dictionary<string, Position>();
			public void Add(Position _pos)
			{
				lock (this)
				{
					// The first position for an instrument starts the quote subscription; Remove
					// stops it when the count returns to zero.
					if (0 == m_positions.Count)
					{
						_subscribe(_pos.Instrument);
					}
					m_positions.Add(_pos.ID, _pos);
				}
				// Prices the new position at once with the last known quotes, which stay null
				// until the first tick arrives.
				OnRT(_pos);
			}
			public void Remove(Position _pos)
			{
				lock (this)
				{
					m_positions.Remove(_pos.ID);
					if (0 == m_positions.Count)
					{
						_unsubscribe();
					}
				}
			}
			Instrument m_cur_instrument;
			private void _subscribe(Instrument instr)
			{
				m_cur_instrument = instr;
				m_ctx.Symbology.RT.SubscribeToRT(new RTDataRequest(m_cur_instrument, FieldType.BID), OnRT);
				m_ctx.Symbology.RT.SubscribeToRT(new RTDataRequest(m_cur_instrument, FieldType.BID_ASK), OnRT);
			}
			double? m_ask = null;
			double? m_bid = null;
			private void OnRT(Position _pos)
			{
				if (_pos.OnRT(m_bid,m_ask))
				{
					m_master._changed(new Position[] { _pos });
				}
			}
			private void OnRT(RTTick[] data)
			{
				foreach (RTTick _tick in data)
				{
					if (FieldType.ASK == _tick.Data.Field)
					{
						m_ask = _tick.Data.Price;
					}
					if (FieldType.BID == _tick.Data.Field)
					{
						m_bid = _tick.Data.Price;
					}
					if (FieldType.BID_ASK == _tick.Data.Field)
					{
						// BID_ASK only fills sides that have no value yet. For example, with the
						// bid already at 1.10 and the ask null, a BID_ASK tick at 1.12 leaves the
						// bid at 1.10 and sets the ask to 1.12.
						if (!m_bid.HasValue)
						{
							m_bid = _tick.Data.Price;
						}
						if (!m_ask.HasValue)
						{
							m_ask = _tick.Data.Price;
						}
					}
				}
				lock (this)
				{
					foreach (Position _pos in m_positions.Values)
					{
						OnRT(_pos);
					}
				}
			}
			private void _unsubscribe()
			{
				if (null != m_cur_instrument)
				{
					m_ctx.Symbology.RT.UnSubscribeFromRT(new RTDataRequest(m_cur_instrument, FieldType.BID), OnRT);
					m_ctx.Symbology.RT.UnSubscribeFromRT(new RTDataRequest(m_cur_instrument, FieldType.BID_ASK), OnRT);
				}
				m_cur_instrument = null;
			}
		}
		private void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
		{
			switch (_new_state)
			{
			case ConnectionState.Connected:
				_on_connected();
				break;
			case ConnectionState.Disconnected:
				_on_disconnected();
				break;
			default:
				break;
			}
		}
		void _on_disconnected()
		{
			m_ctx.Session.PositionChanged -= new OnPositionEvent(_PositionChanged);
			_removed_all();
		}
		private readonly List<PositionEvent> m_delayed_updates = new List<PositionEvent>();
		void _PositionChanged(PositionEvent position)
		{
			if (!m_ctx.Symbology.IsLoaded)
			{
				lock (m_delayed_updates)
				{
					m_delayed_updates.Add(position);
				}
				return;
			}
			// Queued events are replayed before the current one, so updates are applied in arrival
			// order.
			_fire_delayed_events();
			try
			{
				Instrument _instr = m_ctx.Symbology.GetByID(position.InstrumentId.ToString());
				if (object.ReferenceEquals(null, _instr))
				{
					// Events for instruments unknown to symbology are dropped.
					return;
				}
				Position _ret = new Position(_instr, position.AccountId, position.OpenQuantity, LMAX.Common.Utils.AvgPrice(position, _instr), null);
				if (_ret.IsFlat)
				{
					// A flat position that was never stored is ignored.
					if (IsExist(_ret.ID))
					{
						_removed(new Position[] { _ret });
					}
				}
				else
				{
					_added(new Position[]{_ret});
				}
			}
			catch (Exception)
			{
				Trace.TraceWarning("!!!ALARMA!!! _PositionChanged: position.InstrumentId = {0}", position.InstrumentId.ToString());
				// On failure the event is re-queued and retried on the next position event or the
				// next symbols load.
				lock (m_delayed_updates)
				{
					m_delayed_updates.Add(position);
				}
			}
		}
		protected override Position _update(Position entity)
		{
			Position found;
			if (m_entities.TryGetValue(entity.ID, out found))
			{
				// Merges into the stored instance instead of replacing it.
				return found.Merge(entity);
			}
			return base._update(entity);
		}
		void _on_connected()
		{
			m_ctx.Session.PositionChanged += new OnPositionEvent(_PositionChanged);
		}
		public override void Dispose()
		{
			if (disposed) return;
			disposed = true;
			Added -= Positions_Added;
			Deleted -= Positions_Deleted;
			m_ctx.Symbology.SymbolsLoaded -= new EventHandler(_SymbolsLoaded);
			m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
			base.Dispose();
		}
	}
}
