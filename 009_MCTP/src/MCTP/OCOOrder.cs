/*
 * Holds one order of an OCO group: the MTPA_SOrder3 it was built from, the account, the broker
 * symbol and an opaque extra parameter, along with mutable tracking fields such as state, type,
 * matched and remaining quantity, group ID and sequence number. Price, Price2, Qty and EntryType
 * are read from whichever SOrder3 is current, so a call to setSOrder3 or setModify changes them at
 * once. Instances sort by SN through CompareTo.
 */
using System;
using ATPluginInterfaceInterop;
using Cubic.CSTC;
using Fenvivia;
namespace MCTP
{
    public class OCOOrder : IComparable
    {
        private int MCOrderID_;
        public int MCOrderID
        {
            get { return MCOrderID_; }
            set { MCOrderID_ = value; }
        }
        int MCTraderID_;
        private MTPA_SOrder3 order_;
        string account_ = string.Empty;
        public string Account { get { return account_; } }
        public string BrokerSymbolName_ = string.Empty;
        public string BrokerSymbolName { get { return BrokerSymbolName_; } }
        private object AddionalParam_ = string.Empty;
        public object AddionalParams { get { return AddionalParam_; } }
        SMARTOCO_OrderState State_ = SMARTOCO_OrderState.Create;
        public SMARTOCO_OrderState State { get { return State_; } }
        private bool isRealSend_;
        private SMARTOCO_OrderType OrderType_ ;
        public SMARTOCO_OrderType Type { get { return OrderType_; } }
        public int MCTraderID { get { return MCTraderID_; } }
        public int MatchQty = 0;
        /// <summary>
        /// Starts at the order's full quantity in the constructor; nothing in this class lowers it.
        /// </summary>
        public int leaveQty = 0;
        public MTPA_SOrder3 SOrder3 { get { return order_; } }
        public bool isRealSend { get { return isRealSend_; } }
        /// <summary>
        /// The sort key used by CompareTo.
        /// </summary>
        public int SN = 0;
        public bool isModifyChg = false,isLastOrderInGroup=false,isConnvertToMarket=false;
        public int OCOGroupID;
        public bool isNeedModify = false;
       
        public MTPA_ModifiableOrderFields ModifyFields;
        /// <summary>
        /// Stop and StopLimit orders report their stop price and all other categories report their
        /// limit price. For example, a StopLimit with stop 100 and limit 101 gives 100.
        /// </summary>
        public double Price { get { return SOrder3.Category == MTPA_OrdrCtgry.Stop || SOrder3.Category == MTPA_OrdrCtgry.StopLimit ? SOrder3.StopPrice : SOrder3.LimitPrice; } }

        /// <summary>
        /// Only a StopLimit has a second price, its limit. Every other category gives 0.
        /// </summary>
        public double Price2 { get { return SOrder3.Category == MTPA_OrdrCtgry.StopLimit ? SOrder3.LimitPrice :0; } }
        public int Qty { get { return SOrder3.Quantity; } }

        /// <summary>
        /// Any order type other than MTPA_OrdrTypeNew counts as a cover.
        /// </summary>
        public OrderEntryType EntryType { get { return SOrder3.Type == MTPA_OrdrType.MTPA_OrdrTypeNew ? OrderEntryType.oeNew : OrderEntryType.oeCover; } }

        public OCOOrder(int mcTraderID, MTPA_SOrder3 order, string acc, string symbol, object addionalParam)
        {
            MCTraderID_ = mcTraderID;
            order_ = order;
            leaveQty = order.Quantity;
            account_ = acc;
            BrokerSymbolName_ = symbol;
            AddionalParam_ = addionalParam;
        }
        public void setSend(bool isSend)
        {
            isRealSend_ = isSend;
        }
        /// <summary>
        /// Moving to Send clears isRealSend_, so setSend(true) must come after setState(Send) for
        /// the flag to stay set.
        /// </summary>
        public void setState(SMARTOCO_OrderState state)
        {
            State_ = state;
            if (state == SMARTOCO_OrderState.Send)
                isRealSend_ = false;
        }
        public void setType(SMARTOCO_OrderType type)
        {
            OrderType_ = type;
        }
        public void setSOrder3(MTPA_SOrder3 order)
        {
            order_ = order;
        }
        /// <summary>
        /// Replaces the order and records which fields changed, and raises isNeedModify. Nothing
        /// here lowers that flag again.
        /// </summary>
        public void setModify(MTPA_SOrder3 order, MTPA_ModifiableOrderFields fields)
        {
            isNeedModify = true;
            order_ = order;
            this.ModifyFields = fields;
        }
        /// <summary>
        /// Orders by SN ascending. obj must be an OCOOrder, because the as-cast yields null for any
        /// other type and reading SN then throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.SN.CompareTo((obj as OCOOrder).SN);
        }
    }
}
