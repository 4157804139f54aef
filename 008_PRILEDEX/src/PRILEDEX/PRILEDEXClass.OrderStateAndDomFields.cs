using System;

namespace PRILEDEX
{
	public partial class PRILEDEXClass
	{
        void OnNewOrderState(ref OEC.API.Order Order, OEC.API.Version Ver, OEC.Data.OrderState NewOrderState, OEC.Data.OrderState OldOrderState, string Text)
        {
            OECOrderStateEvent OrderStateEvent = new OECOrderStateEvent();
            if (GetManualOrderBaseData(ref Order, Ver, ref OrderStateEvent.m_BaseData))
            {
                OrderStateEvent.m_OrderState = (OECOrderState)NewOrderState;
                OrderStateEvent.m_OldOrderState = (OECOrderState)OldOrderState;
                OrderStateEvent.m_Text = Text;
                OnOrderState(OrderStateEvent);
            }
        }
	}

    enum E_DOMFields
    {
        DOM_Flags_L2_Operation = E_DOMFlag.DOMRowID,
        DOM_Flags_Ask_Price = E_DOMFlag.DOMAsk,
        DOM_Flags_BestAsk_Source = E_DOMFlag.DOMAskSize,
        DOM_Flags_BestAsk_Time = E_DOMFlag.DOMAskTime,
        DOM_Flags_Bid_Price = E_DOMFlag.DOMBid,
        DOM_Flags_BestBid_Source = E_DOMFlag.DOMBidSize,
        DOM_Flags_BestBid_Time = E_DOMFlag.DOMBidTime,
        DOM_Flags_BestAsk_Price = E_DOMFlag.DOMBestAsk,
        DOM_Flags_BestBid_Price = E_DOMFlag.DOMBestBid,
        DOM_Flags_Last_Price = E_DOMFlag.DOMLast,
        DOM_Flags_Last_Size = E_DOMFlag.DOMLastSize,
    }
}
