using System;

// The names that this part's files and 015_PowerLanguage use and that no file of the part declares, with the members they
// use. The host's trading center implements them; nothing here is created with new.
namespace ATCenterProxy.interop
{
    public interface ITC_AccountList { }
    public interface ITC_ActiveATMsList { }
    public interface ITC_AlertList { }
    public interface ITC_OrderList { }
    public interface ITC_OpenPositionList { }
    public interface ITC_LogList { }
    public interface ITC_ItemContent { }
    public interface ITC_ListLikeFilterContent { }
    public interface ITC_LogListFilter { }
    public interface ITC_OrderListFilter { }
    public interface ITC_ItemsChanged_Event { }
    public interface ITC_ListItemsChanged_Event { }
    public interface ITC_ATMStrategiesStorage { }
    public interface ITS_DataChanged { }
    public interface ITC_ATMStrategyItem { }
    public interface ITC_OrderItemEx { }
    public interface CmdBase { }
    public interface CProfile { }

    public interface CATMSStorage { }
    public interface CAccountsColl { }
    public interface CActiveATMsColl { }
    public interface CAlertsColl { }
    public interface CListLikeFilterInt { }
    public interface CListLikeFilterMaskInt { }
    public interface CListLikeFilterStrings { }
    public interface CListLikeFilterSymbols { }
    public interface CLogsColl { }
    public interface COrdersColl { }
    public interface CPositionsColl { }
    public interface CPositionsHistoryColl { }

    public enum ETM_ATMStrategyType { }
    public enum ETM_ChangeTypeOfEvent { }
    public enum ETM_DataSourceTypes { }
    public enum ETM_TurnATOptions { }
    public enum ETM_Commands { }
    public enum EATM_OffsetType { }
    public struct ATM_Offset { }

    public interface ITC_OrderItem
    {
        object Birthday { get; }
        object Deathday { get; }
        long OrderTicket { get; }
        object BrokerOrderID { get; }
        string OCOGroupID { get; }
        ETM_OrderCategory Category { get; }
        ETM_OrderState State { get; }
        ETM_OrderAction Action { get; }
        int QuantityTotal { get; }
        object QuantityFilled { get; }
        object StopPrice { get; }
        object LimitPrice { get; }
        object AvgFillPrice { get; }
        ETM_OrderTIF TIF { get; }
        object TIFDate { get; }
        string OrderTicketEx { get; }
    }

    public interface ITC_LogItem
    {
        DateTime Time { get; }
        long ID { get; }
        string Symbol { get; }
        string Broker { get; }
        string Message { get; }
        ETM_MessageCategory Category { get; }
        string Source { get; }
    }

    public enum ETM_MessageCategory { ETM_Information, ETM_Warning, ETM_Error }
    public enum ETM_OrderAction { ETM_OrderActionBuy, ETM_OrderActionSell }
    public enum ETM_OrderState
    {
        ETM_OrderStateNull, ETM_OrderStateShared, ETM_OrderStateSimulate, ETM_OrderStateSent, ETM_OrderStateCanceled,
        ETM_OrderStateFilled, ETM_OrderStateRejected, ETM_OrderStatePreCanceled, ETM_OrderStatePartiallyFilled,
        ETM_OrderStatePreModified, ETM_OrderStateIgnore
    }
    public enum ETM_OrderCategory
    {
        ETM_OrderCategoryUnknown, ETM_OrderCategoryMarket, ETM_OrderCategoryLimit, ETM_OrderCategoryStop,
        ETM_OrderCategoryStopLimit, ETM_OrderCategoryMarketRange
    }
    public enum ETM_OrderTIF
    {
        ETM_OrderTIFUnknown, ETM_OrderTIFNone, ETM_OrderTIFDay, ETM_OrderTIFGTC, ETM_OrderTIFGTD, ETM_OrderTIFIOC,
        ETM_OrderTIFFOK, ETM_OrderTIFAON
    }
    public enum ETM_ConnectionChanged { }
    public enum ETM_FilterOrdersStates { }

    public enum MTPA_OrdrActn { MTOA_Buy, MTOA_Sell }
    public enum MTPA_OrdrCtgry { MTOC_Market, MTOC_Limit, MTOC_Stop, MTOC_StopLimit }
    public enum MTPA_OrdrTimeInForce { MTIF_TIF_DAY, MTIF_TIF_GTC, MTIF_TIF_GTD, MTIF_TIF_IOC, MTIF_TIF_FOK }
    public enum MTPA_MCSymbolCategories { }
    public enum MTPA_MCSymbolCurrency { }
    public enum MTPA_MCPutOrCall { }
    public enum MTPA_ModifiableOrderFields { }
    public enum MTPA_OCOGroupType { }

    public struct MTPA_SOrder3
    {
        public MTPA_OrdrActn Action;
        public MTPA_OrdrCtgry Category;
        public double LimitPrice;
        public double StopPrice;
        public int Quantity;
        public DateTime TIFGTDDate;
        public MTPA_OrdrTimeInForce TIFType;
    }

    public struct MTPA_MCSymbolInfo2
    {
        public string SymbolName;
        public string SymbolRoot;
        public string SymbolDescription;
        public string SymbolExchange;
        public double BigPointValue;
        public int MinMove;
        public double PriceScale;
        public double StrikePrice;
        public MTPA_MCPutOrCall PutOrCall;
        public DateTime SymbolExpiry;
        public MTPA_MCSymbolCategories SymbolCategory;
        public MTPA_MCSymbolCurrency SymbolCurrency;
    }
}
