/*
 * Carries the side, quantity, price, order category and time-in-force of an order to be placed,
 * separate from any account or instrument. The constructor fixes every value except the quantity,
 * which stays settable, and the four-argument form passes price 0.
 */
using System;
using Com.Lmax.Api;
using Com.Lmax.Api.Order;

namespace LMAX.Common
{
    [Serializable]
    public class OrderPlaceParamsBase
    {
        protected double m_price;
        protected decimal m_conracts;
        protected OrderCategory m_category;
        protected OrderAction m_action;
        private readonly TimeInForce tif;

        public OrderPlaceParamsBase(OrderCategory m_category, OrderAction m_action, decimal m_conracts, TimeInForce tif)
            : this(m_category, m_action, m_conracts, 0, tif)
        { }

        public OrderPlaceParamsBase(OrderCategory m_category, OrderAction m_action, decimal m_conracts, double m_price, TimeInForce tif)
        {
            this.m_price = m_price;
            this.m_conracts = m_conracts;
            this.m_category = m_category;
            this.m_action = m_action;
            // A Market order always gets ImmediateOrCancel whatever tif was passed; other
            // categories keep the given value.
            this.tif = (this.m_category == OrderCategory.Market) ? TimeInForce.ImmediateOrCancel : tif;
        }

        public OrderAction Action
        {
            get
            {
                return m_action;
            }
        }

        public OrderCategory Category
        {
            get
            {
                return m_category;
            }
        }

        public decimal Conracts
        {
            get
            {
                return m_conracts;
            }
            set
            {
                m_conracts = value;
            }
        }

        /// <summary>
        /// Signs the quantity by side: positive for Buy, negated otherwise. For example, Sell with
        /// Conracts 5 yields -5.
        /// </summary>
        public decimal ConractsForPlace
        {
            get { return OrderAction.Buy == Action ? Conracts : -Conracts; }
        }

        public double Price
        {
            get
            {
                return m_price;
            }
        }

        public TimeInForce TIF
        {
            get
            {
                return tif;
            }
        }

        public override string ToString()
        {
            return string.Format("M_price: {0}, M_conracts: {1}, M_category: {2}, M_action: {3}, Tif: {4}", m_price, m_conracts, m_category, m_action, tif);
        }
    }
}
