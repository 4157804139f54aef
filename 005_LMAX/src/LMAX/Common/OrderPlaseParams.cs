/*
 * Adds account and instrument ids to the base order parameters. Its overloads default
 * time-in-force to GoodForDay and price to 0, and a helper reports whether an API order has
 * reached a final state.
 */
using System;
using Com.Lmax.Api;
using Com.Lmax.Api.Order;

namespace LMAX.Common
{
    [Serializable]
    public sealed class OrderPlaceParams : OrderPlaceParamsBase
    {
        private readonly long m_account_id;
        private readonly long m_instrument_id;

        /// <summary>
        /// The int quantity widens to decimal in the base, and a Market category still ends up
        /// ImmediateOrCancel there.
        /// </summary>
        public OrderPlaceParams(long m_account_id, long m_instrument_id, OrderCategory m_category, OrderAction m_action, int m_conracts)
            : this(m_account_id, m_instrument_id, m_category, m_action, m_conracts, TimeInForce.GoodForDay)
        { }

        public OrderPlaceParams(long m_account_id, long m_instrument_id, OrderCategory m_category, OrderAction m_action, int m_conracts, TimeInForce tif)
            : this(m_account_id, m_instrument_id, m_category, m_action, m_conracts, 0, tif)
        { }

        public OrderPlaceParams(long m_account_id, long m_instrument_id, OrderCategory m_category, OrderAction m_action, int m_conracts, double m_price)
            : this(m_account_id, m_instrument_id, m_category, m_action, m_conracts, m_price, TimeInForce.GoodForDay)
        { }

        public OrderPlaceParams(long m_account_id, long m_instrument_id, OrderCategory m_category, OrderAction m_action, int m_conracts, double m_price, TimeInForce tif)
            : base(m_category, m_action, m_conracts, m_price, tif)
        {
            this.m_account_id = m_account_id;
            this.m_instrument_id = m_instrument_id;
        }

        public long InstrumentID
        {
            get { return m_instrument_id; }
        }

        public long AccountID
        {
            get { return m_account_id; }
        }

        public override string ToString()
        {
            return string.Format("{0}, M_account_id: {1}, M_instrument_id: {2}", base.ToString(), m_account_id, m_instrument_id);
        }
    }

    public static class OrderExt
    {
        /// <summary>
        /// Absolute values make the test work for quantities of either sign. For example, Quantity
        /// 10 with 7 filled and 3 cancelled gives 10 &lt;= 10, which is final, while 7 filled and 0
        /// cancelled gives 10 &lt;= 7, which is not.
        /// </summary>
        public static bool IsFinalState(this Com.Lmax.Api.Order.Order order)
        {
            return Math.Abs(order.Quantity) <= Math.Abs(order.FilledQuantity + order.CancelledQuantity); // why CancelledQuantity -- because with IOC or FOK cancelled part may occurs
        }
    }
}
