/*
 * Tracks one order's parameters, fill progress and a modify workflow that changes a live order by
 * cancelling it and placing a replacement. ModifyOrder snapshots the current parameters, applies
 * the new price and/or quantity, and asks the caller to cancel. Later broker updates fed through
 * OnOrderState are dispatched by mode. While premodified, the cancel's outcome asks for the
 * changed order to be placed. While modified, the replacement's outcome returns the order to
 * default mode, or resends the snapshot if it failed. RestoreOldOrder and Convert2Market also work
 * from that snapshot.
 */
using System;
using ATPluginInterfaceInterop;
using LMAX.Common;

namespace LMAX.TradingPlugin
{
    public class SActiveOrder
    {
        private MTPA_SOrder3 m_order3;
        /// <summary>
        /// Snapshot of m_order3 taken before a modify or a market conversion.
        /// </summary>
        private MTPA_SOrder3 m_order3old;
        private MTPA_OrdrsStatus m_state;
        private int filled_qty;
        private double m_avg_price;
        private string m_Broker_Symbol;
        private string m_Account;
        /// <summary>
        /// Default, premodified (cancel requested) or modified (replacement placed).
        /// </summary>
        private eOrderMode m_omode;
        private int m_mc_id;
        private string m_broker_id;
        private long m_instrument_id;

        public enum eOrderMode
        {
            eOMDefult,
            eOMPremodified,
            eOMModified,
        }

        public enum eModeAction
        {
            eOMNone,
            eOMPlace,
            eOMCancel,
            eOASkip,
        }

        /// <summary>
        /// True in either modify mode; while it holds, ModifyOrder refuses a second change.
        /// </summary>
        public bool is_modified
        {
            get
            {
                switch (m_omode)
                {
                    case eOrderMode.eOMModified:
                    case eOrderMode.eOMPremodified:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// fFields is a flag set: the price flag copies both limit and stop prices, and the
        /// quantity flag copies quantity. Any other bit changes nothing, yet cancellation is still
        /// requested.
        /// </summary>
        public eModeAction ModifyOrder(SActiveOrder order, MTPA_ModifiableOrderFields fFields)
        {
            if (is_modified)
                return eModeAction.eOMNone;
            m_omode = eOrderMode.eOMPremodified;
            m_order3old = m_order3;
            if ((MTPA_ModifiableOrderFields.MTPA_MODIFY_PRICE & fFields) != 0)
            {
                m_order3.LimitPrice = order.m_order3.LimitPrice;
                m_order3.StopPrice = order.m_order3.StopPrice;
            }
            if ((MTPA_ModifiableOrderFields.MTPA_MODIFY_QUANTITY & fFields) != 0)
                m_order3.Quantity = order.m_order3.Quantity;
            return eModeAction.eOMCancel;
        }

        /// <summary>
        /// Handles the broker's answer to the cancel. Cancelled or failed means placing the changed
        /// order from the initial state. Filled subtracts what is filled from the changed quantity.
        /// Example: a changed quantity of 10 with 4 filled places a replacement for 6, while 10
        /// filled keeps the final state and leaves modify mode. Any other state changes nothing and
        /// returns eOMNone.
        /// </summary>
        private eModeAction OnPremodifiedState(MTPA_OrdrsStatus state)
        {
            switch (state)
            {
                case MTPA_OrdrsStatus.MTPA_ORS_CANCELLED:
                    m_state = MTPA_OrdrsStatus.MTPA_ORS_INITIAL;
                    m_omode = eOrderMode.eOMModified;
                    return eModeAction.eOMPlace;

                case MTPA_OrdrsStatus.MTPA_ORS_FILLED:
                    {
                        int left_qty = m_order3.Quantity - Filled;
                        if (left_qty > 0)
                        {
                            m_state = MTPA_OrdrsStatus.MTPA_ORS_INITIAL;
                            m_omode = eOrderMode.eOMModified;
                            m_order3.Quantity = left_qty;
                            return eModeAction.eOMPlace;
                        }
                        m_state = state;
                        m_omode = eOrderMode.eOMDefult;
                    }
                    break;

                case MTPA_OrdrsStatus.MTPA_ORS_FAILED:
                    m_state = MTPA_OrdrsStatus.MTPA_ORS_INITIAL;
                    m_omode = eOrderMode.eOMModified;
                    return eModeAction.eOMPlace;
            }
            return eModeAction.eOMNone;
        }

        /// <summary>
        /// Returns to the parameters snapshotted before the last modify or market conversion, in
        /// default mode and submitted state.
        /// </summary>
        public void RestoreOldOrder()
        {
            m_omode = eOrderMode.eOMDefult;
            m_state = MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED;
            m_order3 = m_order3old;
        }

        /// <summary>
        /// Handles updates for the placed replacement. If it failed, the snapshot is restored and
        /// placed again. Partial fills keep the mode and leave m_state untouched. Any other state
        /// is recorded and ends the modify.
        /// </summary>
        private eModeAction OnModifiedState(MTPA_OrdrsStatus state)
        {
            switch (state)
            {
                case MTPA_OrdrsStatus.MTPA_ORS_FAILED:
                    m_order3 = m_order3old;
                    m_state = MTPA_OrdrsStatus.MTPA_ORS_INITIAL;
                    return eModeAction.eOMPlace;

                case MTPA_OrdrsStatus.MTPA_ORS_PARTIALLY_FILLED:
                    break;

                default:
                    m_omode = eOrderMode.eOMDefult;
                    m_state = state;
                    break;
            }
            return eModeAction.eOMNone;
        }

        private eModeAction OnDefaultState(MTPA_OrdrsStatus state)
        {
            m_state = state;
            return eModeAction.eOMNone;
        }

        /// <summary>
        /// Fill quantity, average price and both broker ids are refreshed on every update; the fill
        /// quantity is truncated to int. Only in default mode are the parameters also overwritten
        /// from the update, so a modify keeps its locally changed values.
        /// </summary>
        public eModeAction OnOrderState(Order order)
        {
            filled_qty = (int)order.FilledQuantity;
            avg_price = order.FilledPriceD;
            m_broker_id = order.OrderId;
            BrokerSpecificID = order.BrokerOrderId;
            switch (m_omode)
            {
                case eOrderMode.eOMDefult:
                    m_order3 = OrderUtils.SOrder3FromOrder(order);
                    return OnDefaultState(order.State);

                case eOrderMode.eOMModified:
                    return OnModifiedState(order.State);

                case eOrderMode.eOMPremodified:
                    return OnPremodifiedState(order.State);
            }
            return eModeAction.eOMNone;
        }

        /// <summary>
        /// Builds an order from a broker update; the symbol name is resolved through the plugin.
        /// </summary>
        public SActiveOrder(int mc_id, Order order, TradingPlugin _pl)
        {
            m_mc_id = mc_id;
            m_broker_id = order.OrderId;
            m_omode = eOrderMode.eOMDefult;
            m_order3 = OrderUtils.SOrder3FromOrder(order);
            m_state = order.State;
            filled_qty = (int)order.FilledQuantity; ;
            avg_price = order.FilledPriceD;
            m_Broker_Symbol = _pl.BrokerSymbol(order.InstrumentId);
            m_Account = order.AccountId.ToString();
            m_instrument_id = order.InstrumentId;
            BrokerSpecificID = order.BrokerOrderId;
        }

        /// <summary>
        /// Builds a locally created order with id 0 and an empty broker id until OnNewActiveOrder
        /// assigns them.
        /// </summary>
        public SActiveOrder(MTPA_SOrder3 order3, string broker_symbol, string account, long instr_id)
        {
            m_mc_id = 0;
            m_broker_id = "";
            m_omode = eOrderMode.eOMDefult;
            m_order3 = OrderUtils.NormalizeOrder3(order3);
            m_state = MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED;
            filled_qty = 0;
            avg_price = 0;
            m_Broker_Symbol = broker_symbol;
            m_Account = account;
            m_instrument_id = instr_id;
        }

        public MTPA_SOrder3 Order3
        {
            get { return m_order3; }
            set { m_order3 = OrderUtils.NormalizeOrder3(value); }
        }

        public OrderPlaceParams OrderPlaceParams
        {
            // long.Parse throws if the stored account string is not numeric; AccID below does the
            // same.
            get { return OrderUtils.ParamsFromOrder(long.Parse(m_Account), m_instrument_id, m_order3); }
        }

        /// <summary>
        /// Skips the cancel step and enters modified mode directly. A later failed update therefore
        /// restores the snapshot and places it again.
        /// </summary>
        public void Convert2Market()
        {
            m_order3old = m_order3;
            m_order3.Category = MTPA_OrdrCtgry.MTPA_OT_MARKET;
            m_omode = eOrderMode.eOMModified;
        }

        /// <summary>
        /// Only leaves modify mode; the parameters and the snapshot are left as they are.
        /// </summary>
        public void CancelModify()
        {
            m_omode = eOrderMode.eOMDefult;
        }

        public static bool IsFinalState(MTPA_OrdrsStatus state)
        {
            switch (state)
            {
                case MTPA_OrdrsStatus.MTPA_ORS_FILLED:
                case MTPA_OrdrsStatus.MTPA_ORS_CANCELLED:
                case MTPA_OrdrsStatus.MTPA_ORS_FAILED:
                    return true;

                default:
                    return false;
            }
        }

        public bool is_final
        {
            get { return IsFinalState(m_state); }
        }

        public bool IsStopOrder()
        {
            return MTPA_OrdrCtgry.MTPA_OT_STOP == m_order3.Category;
        }

        public bool IsSupportedOrder()
        {
            switch (m_order3.Category)
            {
                case MTPA_OrdrCtgry.MTPA_OT_LIMIT:
                case MTPA_OrdrCtgry.MTPA_OT_MARKET:
                case MTPA_OrdrCtgry.MTPA_OT_STOP:
                    return true;
            }
            return false;
        }

        public int MC_ID
        {
            set { m_mc_id = value; }
            get { return m_mc_id; }
        }

        public string BrokerID
        {
            set { m_broker_id = value; }
            get { return m_broker_id; }
        }

        public string Symbol
        {
            get { return m_Broker_Symbol; }
        }

        public long SymbolID
        {
            get { return m_instrument_id; }
        }

        public string Account
        {
            get { return m_Account; }
        }

        public long AccID
        {
            get { return long.Parse(m_Account); }
        }

        public MTPA_OrdrsStatus State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public int Filled
        {
            get { return filled_qty; }
        }

        public double FilledPriceD
        {
            get { return avg_price; }
        }

        /// <summary>
        /// Values within 1e-10 of zero are ignored, so an update with no fill price keeps the last
        /// average. Example: 1.2345 followed by 0 stays 1.2345.
        /// </summary>
        private double avg_price
        {
            get { return m_avg_price; }
            set
            {
                if (Math.Abs(value - 0) > 0.0000000001)
                    m_avg_price = value;
            }
        }

        /// <summary>
        /// Holds the update's BrokerOrderId, while BrokerID holds its OrderId.
        /// </summary>
        public string BrokerSpecificID { get; private set; }
    }
}
