/*
 * Keeps the plugin's live orders, keyed by an integer id, and remembers the broker ids of recently
 * closed orders so that late state updates for them can be skipped. Orders enter through
 * OnNewActiveOrder, with either a given id or a freshly drawn one, or through OnAOState when a
 * broker update names an unknown order. OnAOState also routes updates for known orders into
 * SActiveOrder.OnOrderState and hands the resulting action back to the caller. FinalizeOrder drops
 * an order from the table and time-stamps its broker id, and IsFinalizedOrder checks for a stamp
 * and prunes those older than 30 seconds. Every member locks the active-order dictionary, which
 * also guards the finalized map.
 */
using ATPluginInterfaceInterop;
using System.Collections.Generic;
using LMAX.Common;

namespace LMAX.TradingPlugin
{
    class OrderTable
    {
        /// <summary>
        /// Plugin passed into each SActiveOrder that OnAOState builds from a broker update.
        /// </summary>
        private readonly TradingPlugin m_master;
        private readonly Dictionary<int, SActiveOrder> m_active_orders = new Dictionary<int, SActiveOrder>();
        /// <summary>
        /// Broker order id mapped to the time it was finalized; old entries are pruned only inside
        /// IsFinalizedOrder.
        /// </summary>
        private readonly Dictionary<string, System.DateTime> m_finalized_orders = new Dictionary<string, System.DateTime>();
        /// <summary>
        /// Thirty seconds: how long a finalized broker id keeps causing updates to be skipped.
        /// </summary>
        private System.TimeSpan finalize_interval = new System.TimeSpan(0, 0, 30);

        public OrderTable(TradingPlugin m_master)
        {
            this.m_master = m_master;
        }

        /// <summary>
        /// SActiveOrder is a class, so the id and broker id are written onto the caller's own
        /// object. That object then replaces any entry already stored under mc_id.
        /// </summary>
        public void OnNewActiveOrder(int mc_id, string brok_id, SActiveOrder _ao)
        {
            lock (m_active_orders)
            {
                var ao = _ao;
                ao.MC_ID = mc_id;
                ao.BrokerID = brok_id;
                m_active_orders[mc_id] = ao;
            }
        }

        /// <summary>
        /// Returns null when no order is stored under mc_id.
        /// </summary>
        public SActiveOrder ActiveOrder(int mc_id)
        {
            lock (m_active_orders)
            {
                SActiveOrder ao;
                if (m_active_orders.TryGetValue(mc_id, out ao))
                {
                    return ao;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the overload above, but the key comes from OrderUtils.Get_NextMC_ID and is
        /// returned to the caller.
        /// </summary>
        public int OnNewActiveOrder(string brok_id, SActiveOrder _ao)
        {
            lock (m_active_orders)
            {
                var ao = _ao;
                ao.MC_ID = OrderUtils.Get_NextMC_ID();
                ao.BrokerID = brok_id;
                m_active_orders[ao.MC_ID] = ao;
                return ao.MC_ID;
            }
        }

        /// <summary>
        /// Linear scan by broker id; when nothing matches, a fresh id is returned without adding an
        /// entry for it.
        /// </summary>
        public int GetMCID(string id)
        {
            lock (m_active_orders)
            {
                foreach (var ao in m_active_orders)
                    if (ao.Value.BrokerID == id)
                        return ao.Value.MC_ID;
                return OrderUtils.Get_NextMC_ID();
            }
        }

        /// <summary>
        /// Finds the stored order by the id carried on _ao and applies the requested fields to it;
        /// an unknown id yields eOMNone.
        /// </summary>
        public SActiveOrder.eModeAction ModifyOrder(SActiveOrder _ao, MTPA_ModifiableOrderFields fFields)
        {
            var action = SActiveOrder.eModeAction.eOMNone;
            lock (m_active_orders)
                if (m_active_orders.TryGetValue(_ao.MC_ID, out var ao))
                {
                    action = ao.ModifyOrder(_ao, fFields);
                    m_active_orders[ao.MC_ID] = ao;
                }
            return action;
        }

        /// <summary>
        /// The lock is re-entrant, so OnAOState can call this while already holding it. The match
        /// test runs over every old entry, including expired ones. Example: an id stamped 40 s ago
        /// is past the 30 s cutoff, so this call still returns true for it but drops it from the
        /// map.
        /// </summary>
        public bool IsFinalizedOrder(string BrokerID)
        {
            lock (m_active_orders)
            {
                var finalized = System.DateTime.Now - finalize_interval;
                var orders = new Dictionary<string, System.DateTime>(m_finalized_orders);
                m_finalized_orders.Clear();
                var res = false;
                foreach (var ao in orders)
                {
                    if (ao.Value > finalized)
                        m_finalized_orders.Add(ao.Key, ao.Value);
                    if (ao.Key == BrokerID)
                        res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// Returns the order's id and the action the caller must take, or -1 with eOASkip for an
        /// order that was just finalized.
        /// </summary>
        public int OnAOState(Order _order, out SActiveOrder.eModeAction action)
        {
            var mc_id = -1;
            lock (m_active_orders)
            {
                if (IsFinalizedOrder(_order.OrderId))
                {
                    action = SActiveOrder.eModeAction.eOASkip;
                    return mc_id;
                }
                foreach (var ao in m_active_orders)
                    if (ao.Value.BrokerID == _order.OrderId)
                    {
                        mc_id = ao.Key;
                        break;
                    }
                // An unknown broker id becomes a new entry built from the update, and no action is
                // requested.
                if (mc_id < 0)
                {
                    mc_id = OrderUtils.Get_NextMC_ID();
                    m_active_orders[mc_id] = new SActiveOrder(mc_id, _order, m_master);
                    action = SActiveOrder.eModeAction.eOMNone;
                }
                else
                {
                    // A known order applies the update through its own modify-mode logic.
                    var ao = m_active_orders[mc_id];
                    action = ao.OnOrderState(_order);
                    m_active_orders[mc_id] = ao;
                }
            }
            return mc_id;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id. Throws ArgumentException if the broker id
        /// is already stamped. The stamp is added before removal, so the skip window opens as the
        /// order leaves the table.
        /// </summary>
        public bool FinalizeOrder(int mc_id)
        {
            lock (m_active_orders)
            {
                var ao = m_active_orders[mc_id];
                m_finalized_orders.Add(ao.BrokerID, System.DateTime.Now);
                return m_active_orders.Remove(mc_id);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id.
        /// </summary>
        public bool is_modified_mc_order(int id)
        {
            lock (m_active_orders)
            {
                return m_active_orders[id].is_modified;
            }
        }

        /// <summary>
        /// Overwrites the entry under id with the given object and marks it submitted.
        /// </summary>
        public void ReplaceAO(int id, SActiveOrder _ao)
        {
            lock (m_active_orders)
            {
                var ao = _ao;
                ao.State = MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED;
                m_active_orders[id] = ao;
            }
        }

        /// <summary>
        /// Stamps a broker id as finalized without needing an active entry; Add throws if that id
        /// is already stamped.
        /// </summary>
        public void AddFinalizedBroker(string id)
        {
            lock (m_active_orders)
                m_finalized_orders.Add(id, System.DateTime.Now);
        }
    }
}
