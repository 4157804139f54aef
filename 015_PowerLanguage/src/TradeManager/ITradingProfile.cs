using ATCenterProxy.interop;
using System;

namespace PowerLanguage.TradeManager
{
    public delegate void TRealtime(double bid, double ask);
    public delegate void TConnection(ETM_ConnectionChanged _state);

    public interface  ITradingProfile
    {
        /// <summary>Gets profile name</summary>
        String Name { get; }

        /// <summary>Gets plugin name</summary>
        String PluginName { get; }

        /// <summary>
        /// Realtime event of profile
        /// </summary>
        event TRealtime RT;

        /// <summary>
        /// Connection event of profile
        /// </summary>
        event TConnection Connection;

        ETM_ConnectionChanged ConnectionState { get; }
        MCSymbolInfo CurrentSymbol { get; set; }
        String CurrentAccount { get; set; }
        String[] Accounts { get; }

        MTPA_ModifiableOrderFields ModifiableFields { get; }

        /// <summary>
        /// Places order
        /// </summary>
        /// <param name="order">Order to place</param>
        /// <returns>Order ID</returns>
        int PlaceOrder(OrderParams order);

        /// <summary>
        /// Place OCO orders
        /// </summary>
        /// <param name="oco_type">OCO type</param>
        /// <param name="orders">Orders to place</param>
        /// <returns>Order IDs</returns>
        int[] PlaceOCOOrders(MTPA_OCOGroupType oco_type, params OrderParams[] orders);

        /// <summary>
        /// Modifies existing order
        /// </summary>
        /// <param name="order_id">Existing order id</param>
        /// <param name="order">New order</param>
        /// <param name="fields_for_modify">Must be minimum set of fields neccesery for the modify (depended on adapter plugin)</param>
        void ModifyOrder(int order_id, OrderParams order, MTPA_ModifiableOrderFields fields_for_modify);

        /// <summary>
        /// Cancels existing order
        /// </summary>
        /// <param name="order_id">Existing order id</param>
        void CancelOrder(int order_id);
    }
}
