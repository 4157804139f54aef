/*
 * Tracks live orders for the session. An order placed through Add is kept provisionally in
 * m_placed_orders, keyed by instruction id, until the session reports it through OrderChanged or
 * OrderExecuted. The provisional entry is then dropped without an event, and the reported order is
 * added in its place. A rejection, whether from the session or from a failed placement, turns the
 * matching order into a rejected copy that is raised as changed and then removed. Session events
 * are hooked on Connected and unhooked on Disconnected, when the collection is also cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using LMAX.Common;
using Com.Lmax.Api;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Reject;

using Order = LMAX.Common.Order;
using CollectionItems = LMAX.Common.BaseCollectionItems<LMAX.Common.Order>;

namespace LMAX.Server
{
	sealed internal class Orders : CollectionItems, LMAX.Common.IOrders
	{
		private readonly ICore m_ctx;

		public Orders(ICore _ctx) : base(_ctx, true)
		{
			m_ctx = _ctx;
			m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
		}
		void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
		{
			switch (_new_state)
			{
			case ConnectionState.Connected:
				m_ctx.Session.OrderChanged += new OnOrderEvent(_OrderChanged);
				m_ctx.Session.OrderExecuted += new OnExecutionEvent(_OrderExecuted);
				m_ctx.Session.InstructionRejected += new OnRejectionEvent(_InstructionRejected);
				break;
			case ConnectionState.Disconnected:
				m_ctx.Session.OrderChanged -= new OnOrderEvent(_OrderChanged);
				m_ctx.Session.OrderExecuted -= new OnExecutionEvent(_OrderExecuted);
				m_ctx.Session.InstructionRejected -= new OnRejectionEvent(_InstructionRejected);
				_removed_all();
				break;
			}
		}

		void _InstructionRejected(InstructionRejectedEvent _ev)
		{
			if (!OnRejected(_ev.InstructionId, _ev.InstrumentId, _ev.Reason))
			{
				// A rejection that matches no known order is dropped silently for these two
				// reasons and traced for any other.
				if (_ev.Reason == "UNKNOWN_ORDER")
				{
					return;
				}
				if (_ev.Reason == "NO_QUANTITY_TO_CANCEL")
				{
					return;
				}
				Trace.TraceError(_ev.ToString());
			}
		}
		bool FindOrderByIntID(string id, long instrumentId, out Order _item)
		{
			return TryGetByID(order => order.InstructionId == id && order.InstrumentId == instrumentId, out _item);
		}
		private readonly Dictionary<string, Order> m_placed_orders = new Dictionary<string, Order>();
		void erase_placed_order(Order _order)
		{
			Order _placed_order = null;
			lock (m_placed_orders)
			{
				if (m_placed_orders.TryGetValue(_order.InstructionId, out _placed_order))
				{
					m_placed_orders.Remove(_order.InstructionId);
				}
			}
			if (null != _placed_order)
			{
				// Reuses _order as the out variable to find the provisional order in the
				// collection by instruction and instrument id.
				if(FindOrderByIntID(_placed_order.InstructionId, _placed_order.InstrumentId, out _order))
				{
					_removed_no_fire(new Order[]{_order});
				}
			}
		}
		void _OrderExecuted(Execution execution)
		{
			Order _order = new Order(execution);
			erase_placed_order(_order);
			_added(new Order[] { _order });
			// The execution's order is added first, then removed at once if the execution left it
			// in a final state.
			if (execution.Order.IsFinalState())
			{
				_removed(new Order[] { _order });
			}
		}
		void _OrderChanged(Com.Lmax.Api.Order.Order order)
		{
			try
			{
				Order _order = new Order(order);
				erase_placed_order(_order);
				if (!_order.IsFinalState)
				{
					_added(new Order[] { _order });
				}
			}
			catch (Exception _e)
			{
				Trace.TraceError(_e.ToString());
			}
		}
		protected override Order _update(Order entity)
		{
			return m_entities[entity.ID].Clone().Merge(entity); // the order already raised stays as it was raised
		}
		public override void Dispose()
		{
			if (disposed) return;
			disposed = true;
			m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
			base.Dispose();
		}

		public void Add(OrderPlaceParams _params, string _order_id)
		{
			Order _entity = new Order(_params, _order_id);
			lock (m_placed_orders)
			{
				// Dictionary.Add throws if the instruction id is already pending.
				m_placed_orders.Add(_entity.InstructionId, _entity);
			}
			_added(new Order[] { _entity });
		}
		bool OnRejected(string InstructionId, long InstrumentId, string _reason)
		{
			Order _o;
			// Looks in the collection first and falls back to orders still pending in
			// m_placed_orders.
			if(!FindOrderByIntID(InstructionId, InstrumentId, out _o))
				lock (m_placed_orders)
					m_placed_orders.TryGetValue(InstructionId, out _o); // placed, but not yet added on the processing channel
			if(null != _o)
			{
				lock (m_placed_orders)
				{
					m_placed_orders.Remove(InstructionId);
				}
				_o = _o.Clone(); // the placed order may still wait to be raised as added
				_o.OnReject(_reason);
				_changed(new Order[] { _o });
				_removed(new Order[] { _o });
				return true;
			}
			return false;
		}
		public void Remove(OrderPlaceParams _params, string _order_id, string _reason)
		{
			// Trading calls this when placement throws; the exception message becomes the
			// rejection reason.
			OnRejected(_order_id, _params.InstrumentID, _reason);
		}
	}
}
