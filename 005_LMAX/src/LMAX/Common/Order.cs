using System;
using Com.Lmax.Api;

namespace LMAX.Common
{
    /// <summary>
    /// An order as the core keeps it: built when it is placed, then from the api's order and
    /// execution events. Quantities are absolute; the side is in Action.
    /// </summary>
    [Serializable]
    public sealed class Order : IEntity<Order>
    {
        private readonly string m_instruction_id;
        private readonly long m_instrument_id;
        private readonly long m_account_id;
        private readonly OrderCategory m_category;
        private readonly OrderAction m_action;
        private decimal m_quantity;
        private readonly TimeInForce m_tif;
        private string m_broker_order_id = string.Empty;
        private decimal? m_price;
        private decimal m_filled_quantity;
        private decimal m_cancelled_quantity;
        private double m_filled_price;
        private string m_reject_reason;

        public Order(OrderPlaceParams _params, string _instruction_id)
        {
            m_instruction_id = _instruction_id;
            m_instrument_id = _params.InstrumentID;
            m_account_id = _params.AccountID;
            m_category = _params.Category;
            m_action = _params.Action;
            m_quantity = _params.Conracts;
            m_tif = _params.TIF;
            if (OrderCategory.Market != m_category)
                m_price = (decimal)_params.Price;
        }

        public Order(Com.Lmax.Api.Order.Order _order)
        {
            m_instruction_id = _order.InstructionId;
            m_instrument_id = _order.InstrumentId;
            m_account_id = _order.AccountId;
            m_category = Utils.OrderType2Category(_order.OrderType);
            m_action = 0 > _order.Quantity ? OrderAction.Sell : OrderAction.Buy;
            m_quantity = Math.Abs(_order.Quantity);
            m_tif = _order.TimeInForce;
            m_broker_order_id = _order.OrderId ?? string.Empty;
            m_price = _order.LimitPrice ?? _order.StopPrice;
            m_filled_quantity = Math.Abs(_order.FilledQuantity);
            m_cancelled_quantity = Math.Abs(_order.CancelledQuantity);
        }

        public Order(Com.Lmax.Api.Order.Execution _execution)
            : this(_execution.Order)
        {
            if (0 != _execution.Quantity)
                m_filled_price = (double)_execution.Price;
        }

        public string InstructionId { get { return m_instruction_id; } }
        public long InstrumentId { get { return m_instrument_id; } }
        public long AccountId { get { return m_account_id; } }
        public string OrderId { get { return Utils.OrderID2String(m_instruction_id, m_instrument_id); } }
        public string BrokerOrderId { get { return m_broker_order_id; } }
        public decimal Quantity
        {
            get { return m_quantity; }
            set { m_quantity = value; }
        }
        public decimal FilledQuantity
        {
            get { return m_filled_quantity; }
            set { m_filled_quantity = value; }
        }
        public decimal CancelledQuantity { get { return m_cancelled_quantity; } }
        public OrderCategory Category { get { return m_category; } }
        public OrderAction Action { get { return m_action; } }
        public decimal? Price { get { return m_price; } }
        public double FilledPriceD { get { return m_filled_price; } }
        public TimeInForce TIF { get { return m_tif; } }
        public string RejectReason { get { return m_reject_reason; } }

        public bool IsRejected { get { return null != m_reject_reason; } }

        // the order's state as the trading plug-in hands it to the host (the plug-in rescales Quantity and FilledQuantity)
        public ATPluginInterfaceInterop.MTPA_OrdrsStatus State
        {
            get
            {
                if (IsRejected) return ATPluginInterfaceInterop.MTPA_OrdrsStatus.MTPA_ORS_FAILED;
                if (0 < m_cancelled_quantity) return ATPluginInterfaceInterop.MTPA_OrdrsStatus.MTPA_ORS_CANCELLED;
                if (0 < m_filled_quantity && m_quantity <= m_filled_quantity) return ATPluginInterfaceInterop.MTPA_OrdrsStatus.MTPA_ORS_FILLED;
                if (0 < m_filled_quantity) return ATPluginInterfaceInterop.MTPA_OrdrsStatus.MTPA_ORS_PARTIALLY_FILLED;
                return ATPluginInterfaceInterop.MTPA_OrdrsStatus.MTPA_ORS_SUBMITTED;
            }
        }

        public bool IsFinalState
        {
            get { return IsRejected || m_quantity <= m_filled_quantity + m_cancelled_quantity; }
        }

        public string ID { get { return OrderId; } }

        public void OnReject(string _reason)
        {
            m_reject_reason = _reason;
        }

        public Order Merge(Order entity)
        {
            if (!string.IsNullOrEmpty(entity.m_broker_order_id))
                m_broker_order_id = entity.m_broker_order_id;
            if (entity.m_price.HasValue)
                m_price = entity.m_price;
            if (0 != entity.m_filled_price)
                m_filled_price = entity.m_filled_price;
            if (null != entity.m_reject_reason)
                m_reject_reason = entity.m_reject_reason;
            m_filled_quantity = Math.Max(m_filled_quantity, entity.m_filled_quantity);
            m_cancelled_quantity = Math.Max(m_cancelled_quantity, entity.m_cancelled_quantity);
            return this;
        }

        public int CompareTo(Order other)
        {
            return ID.CompareTo(other.ID);
        }

        public Order Clone()
        {
            return (Order)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public bool Equals(Order obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.ID == ID && obj.m_account_id == m_account_id && obj.m_broker_order_id == m_broker_order_id &&
                obj.m_quantity == m_quantity && obj.m_filled_quantity == m_filled_quantity && obj.m_cancelled_quantity == m_cancelled_quantity &&
                obj.m_price == m_price && obj.m_filled_price == m_filled_price && obj.m_reject_reason == m_reject_reason;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (Order)) return false;
            return Equals((Order) obj);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public static bool operator ==(Order left, Order right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Order left, Order right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("Order {0} [{1}]: {2} {3} {4} @ {5}, filled {6} @ {7}, cancelled {8}, reject: {9}",
                                 ID, m_broker_order_id, m_action, m_quantity, m_category, m_price, m_filled_quantity, m_filled_price, m_cancelled_quantity, m_reject_reason);
        }
    } // class Order
}
