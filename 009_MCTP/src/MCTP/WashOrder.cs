/*
 * Represents one order handed to WashMachine: the MC and AP trader and order IDs, the SNewOrder to
 * resend when the price triggers, the broker symbol and account, and its wash state. The
 * constructor derives BrokerSymbolKey in the same exchange_symbol format WashMachine uses for its
 * price cache, which is how chkOrderPrice matches prices to orders. MCOrderID and APOrderID stay
 * writable because WashMachine rekeys and reissues orders.
 */
using ATPluginInterfaceInterop;
using Cubic.CSTC;
using Cubic.CSTC.TW;
using Fenvivia;
namespace MCTP
{
    public class WashOrder
    {
        int MCTrderID_;
        public int MCTrderID { get { return MCTrderID_; } }
        int APTrderID_;
        public int APTrderID { get { return APTrderID_; } }
        int MCOrderID_;
        public int MCOrderID { get { return MCOrderID_; } set { MCOrderID_ = value; } }
        int APOrderID_;
        public int APOrderID { get { return APOrderID_; } set { APOrderID_ = value; } }
        public SNewOrder SOrder;
        public int Limit2MktSecs;     //秒數
        public string BrokerSymbolName;
        public string BrokerSymbolKey;
        public string Acccount;
        public bool CancelByMC = false;      //用來記錄是用下單機刪除還是由行情機制

        public WashOrderStatus washOrderState = WashOrderStatus.None;
        public bool IsMCCancelRequest = false;
        public bool IsMcSendNewRequest = false;

        public bool CancelSend = false;

        public bool isSetMarlet = false;

        public WashOrder(int mcTraderID, int aptraderID, int mcOrderID, int aporderID, SNewOrder sorder, string SymbolName,string account)
        {
            MCTrderID_ = mcTraderID;
            APTrderID_ = aptraderID;
            MCOrderID_ = mcOrderID;
            APOrderID_ = aporderID;
            SOrder = sorder;
            BrokerSymbolName = SymbolName;
            Acccount = account;
            MTPA_MCSymbolInfo2 sym = new MTPA_MCSymbolInfo2();
            MCTPTools.MakeMCSymbolInfo2(ref sym, BrokerSymbolName);
            BrokerSymbolKey = string.Format("{0}_{1}", sym.SymbolExchange, sym.SymbolName);
        }
        public void StateChange(WashOrderStatus newState)
        {
            washOrderState = newState;
        }
        /// <summary>
        /// Assigning a market-type order jumps the state to Submitted and raises isSetMarlet. Other
        /// types keep the current state.
        /// </summary>
        public void setSOrder(SNewOrder sorder)
        {
            SOrder = sorder;
            if (SOrder.PType_ == OrderPType.ptMKT)
            {
                washOrderState = WashOrderStatus.Submitted;
                isSetMarlet = true;
            }
        }
        private delegate void DisableOrderStateChage(WashOrderStatus newState);
    }
}
