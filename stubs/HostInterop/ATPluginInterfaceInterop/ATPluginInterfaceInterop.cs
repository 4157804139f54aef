// Stands in for the host platform's trading-plug-in interop (ATPluginInterfaceInterop): the interfaces a
// broker plug-in implements, the host's call-back interfaces, the order and symbol structs and the enums.
// Only the members that the trading plug-ins (009_MCTP, 014_LMAXTradingPlugin, 018_PrireVio) implement or
// call are declared. Where plug-ins spell one host value differently, each spelling carries the same value.
using System;
using System.Runtime.InteropServices;

namespace ATPluginInterfaceInterop
{
    #region enums

    public enum MTPA_OrdrActn
    {
        MTOA_Buy = 1, MTPA_BUY = 1,
        MTOA_Sell = 2,
    }

    public enum MTPA_OrdrCtgry
    {
        MTPA_ORDER_UNKNOWN = -1,
        MTOC_Market = 0, MTPA_OT_MARKET = 0, MTPA_ORDER_MARKET = 0,
        MTOC_Limit = 1, MTPA_OT_LIMIT = 1, MTPA_ORDER_LIMIT = 1,
        MTOC_Stop = 2, MTPA_OT_STOP = 2, MTPA_ORDER_STOP = 2, Stop = 2,
        StopLimit = 3, MTPA_ORDER_STOP_LIMIT = 3,
        MTPA_ORDER_MIT = 4,
        MP_OC_ICEBERG = 5,
    }

    public enum MTPA_OrdrType
    {
        MTOT_Entry = 0, MTPA_ORDER_TYPE_OPEN = 0, MTPA_OrdrTypeNew = 0,
    }

    public enum MTPA_OrdrTimeInForce
    {
        MTIF_TIF_DAY = 0, MTPA_DAY = 0,
        MTIF_TIF_GTC = 1,
        MTIF_TIF_GTD = 2,
        MTIF_TIF_IOC = 3,
        MTIF_TIF_FOK = 4,
    }

    // get_SupportedTIFs hands these back as the MTPA_OrdrTimeInForce values
    public enum MTPA_ActionDurations
    {
        MP_ACDRN_DAY = 0,
        MP_ACDRN_GOOD_UNTIL_CANCELED = 1,
        MP_ACDRN_GOOD_TILL_DATE = 2,
        MP_ACDRN_FILL_OR_KILL = 4,
    }

    public enum MTPA_OrdrsStatus
    {
        MTPA_ORS_INITIAL = 0,
        MTPA_ORS_SUBMITTED = 1, MTPA_OS_PENDING = 1,
        MTPA_ORS_PARTIALLY_FILLED = 2,
        MTPA_ORS_FILLED = 3, MTPA_WAS_FILLED = 3,
        MTPA_ORS_FAILED = 4, MP_OS_REJECTED = 4, MTPA_WAS_REJECTED = 4,
        MTPA_ORS_CANCELLED = 5, MP_OS_CANCELED = 5, MTPA_WAS_CANCELLED = 5,
        MP_OS_CHANGED = 6,
    }

    public enum MTPA_OrdrsProcessingBasis
    {
        MP_OPB_BROKER_CLIENT = 0,
        MTPA_ONE_ORDER_ONE_MESSAGE = 1,
    }

    [Flags]
    public enum MTPA_ModifiableOrderFields
    {
        MP_MOF_PRICE = 1, MTPA_MODIFY_PRICE = 1, MTPA_MODIFIABLE_ORDER_PRICE = 1,
        MP_MOF_QUANTITY = 2, MTPA_MODIFY_QUANTITY = 2, MTPA_MODIFIABLE_ORDER_QUANTITY = 2,
        MP_MOF_ACTION = 4,
        MP_MOF_FIELDS = 8,
    }

    public enum MTPA_UpdatableItems
    {
        MP_UPDT_ORDERS = 0, MTPA_UPDATABLE_ORDER = 0,
        MP_UPDT_MARKETPOSITIONS = 1, MTPA_UPDATABLE_MARKET_POSITION = 1,
        MP_UPDT_ACCOUNTS = 2, MTPA_UPDATABLE_POSITON = 2,
    }

    public enum MTPA_ConnectionState
    {
        CS_DISCONNECTED = 0, CONNECTION_STATE_CLOSED = 0,
        CS_CONNECTED = 1, CONNECTION_STATE_OPEN = 1,
        CS_RECONNECTING = 2, CONNECTION_STATE_OPENING = 2,
    }

    public enum MTPA_MessageType
    {
        MP_MT_INFO = 0, MTPA_MESSAGE_TYPE_INFORMATION = 0,
        MP_MT_WARNING = 1, MTPA_MESSAGE_TYPE_WARNING = 1,
        MP_MT_ERROR = 2, MTPA_MESSAGE_TYPE_ERROR = 2,
    }

    public enum MTPA_ErrorCodes
    {
        MP_EC_SUCCESS = 0, MTPA_ERROR_CODE_NO_ERROR = 0,
        MP_EC_FAILED = 1, MTPA_ERROR_CODE_UNEXPECTED = 1,
        MTPA_ERROR_CODE_NETWORK_NOT_CONNECTED = 2,
    }

    public enum ErrorProcessingActions
    {
        MTPA_ERROR_PROCESSING_ACTION_NONE = 0,
    }

    public enum MTPA_AccountAttribites
    {
        MP_AA_BALANCE = 0, MTPA_ACCOUNT_CASH_BAL = 0,
        MP_AA_AVAILABLE_FOR_TRADE = 1,
        MP_AA_AVAILABLE_FOR_TRADE2 = 2,
        MP_AA_FLOATING_PL = 3,
        MP_AA_MARGIN = 4,
        MP_AA_MARGIN_UTIL = 5,
    }

    public enum MTPA_PositionAttribites
    {
        MTPA_POSITION_QTY = 0,
        MTPA_POSITION_AVGPRICE = 1,
        PA_FLOATING_PL = 2, MTPA_POSITION_OPENPL = 2,
    }

    public enum MTPA_TraderProperties
    {
        MP_TPRT_ACCOUNT = 0, MTPA_TRADER_PROP_ACCOUNT = 0,
    }

    public enum MTPA_RTPriceType
    {
        MTPA_RTT_LAST = 0, MTPA_RT_QUOTE_LAST_PRICE = 0,
        MTPA_RTT_BUY = 1, MTPA_RT_QUOTE_BID_PRICE = 1,
        MTPA_RTT_SELL = 2, MTPA_RT_QUOTE_ASK_PRICE = 2,
    }

    public enum MTPA_MCSymbolCategories
    {
        MTPA_MCSYMBOL_FUTURES = 0,
        MTPA_MCSYMBOL_STOCKS = 1,
        MTPA_SC_INDEX = 2,
        MTPA_SC_CURRENCY_SPOT = 3,
        MTPA_SC_AGRICULTURAL = 4,
    }

    [Flags]
    public enum MTPA_SymbolFields
    {
        MTPA_SYMBOL_DELIVERYDATE = 1,
        MTPA_SYMBOL_EXPIRYDATE = 2,
        MTPA_SYMBOL_IMPVOL = 4,
        MTPA_SYMBOL_RIGHT = 8,
        MTPA_SYMBOL_STRIKE = 16,
        MTPA_SF_ALL = 31,
    }

    #endregion

    #region structs

    // the old order struct: only passed through the old PlaceOrder/ModifyOrder, which the plug-ins refuse
    [StructLayout(LayoutKind.Sequential)]
    public struct MTPA_SOrder
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MTPA_SOrder3
    {
        public MTPA_OrdrActn Action;
        public MTPA_OrdrCtgry Category;
        public MTPA_OrdrType Type;
        public MTPA_OrdrTimeInForce TIFType;
        public DateTime TIFGTDDate;
        public int Quantity;
        public double LimitPrice;
        public double StopPrice;
        public int FromEntryID;
        public int ReplacedOrderID;
        public long tag;
        public int OCOGroupID; // 0: the order is in no OCO group
    }

    // the old symbol struct: only passed through the old symbology and properties-window calls
    [StructLayout(LayoutKind.Sequential)]
    public struct MTPA_MCSymbolInfo
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MTPA_MCSymbolInfo2
    {
        public string SymbolName;
        public string SymbolRoot;
        public string SymbolDescription;
        public string SymbolExchange;
        public MTPA_MCSymbolCategories SymbolCategory;
        public double BigPointValue;
        public int MinMove;
        public double PriceScale;
        public int PutOrCall;
        public double StrikePrice;
        public DateTime SymbolExpiry;
        public MTPA_SymbolFields UnsupportedFields;
    }

    #endregion

    #region host side

    public interface MTPA_HOST_ITradingPlugin
    {
        object ConnectionParams { get; set; }
        object TraderAdditionalParams { get; set; }
        object Plugin { get; }
    }

    public interface MTPA_HOST_ITradingPluginEvents
    {
        void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message);
        void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price);
    }

    public interface MTPA_HOST_ITradingPluginEvents3
    {
        void OnConnectionState(MTPA_ConnectionState State, string Message);
        void OnMessage(ErrorProcessingActions Action, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message);
        void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message);
        void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus State,
            int FilledContracts, double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string Message);
        void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value);
        void OnAccountUpdatesEx(string Account, string Name, string Value);
        void OnMarketPosition(string BrokerSymbolName, string Account, int Contracts, double AvgPrice);
        void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value);
        void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value, string Currency);
    }

    #endregion

    #region plug-in side

    public interface MTPA_ITradingPlugin
    {
        void Initialize(MTPA_HOST_ITradingPluginEvents Host);
        void Uninitialize();
        void Connect(object ConnectionParams);
        void Disconnect();
        bool IsConnected { get; }
        void CreateTrader(string BrokerSymbolName, int TraderID);
        void DeleteTrader(int TraderID);
        int PlaceOrder(int TraderId, string BrokerSymbolName, object AdditionalParams, MTPA_SOrder Order);
        void CancelOrder(int TraderId, int OrderID);
    }

    public interface MTPA_ITradingPlugin3
    {
        int PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order);
        void RequestUpdates(MTPA_UpdatableItems UpdateCategory);
    }

    public interface MTPA_ITradingPluginInfo
    {
        MTPA_OrdrsProcessingBasis OrdresProcessingBasis { get; }
        string PropertyWindowCLSID { get; }
    }

    public interface MTPA_ITradingPluginInfo2
    {
        int[] get_SupportedTIFs(MTPA_OrdrCtgry OrderCategory);
    }

    // no member of its own is implemented or called by the plug-ins
    public interface MTPA_ITradingPluginInfo3
    {
    }

    public interface MTPA_ITradingPluginSymbology
    {
        string get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbolInfo);
        void RequestMarketPosition(string BrokerSymbolName);
        void SubscribeToRT(string BrokerSymbolName);
        void UnsubscribeFromRT(string BrokerSymbolName);
    }

    public interface MTPA_ITradingPluginSymbology3
    {
        MTPA_MCSymbolInfo2 get_MCSymbolInfo(string BrokerSymbolName);
        string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo);
    }

    public interface MTPA_ITPSerializable
    {
        byte[] SerializeConnectionParams(object Val);
        object DeSerializeConnectionParams(byte[] Stream);
        byte[] SerializeTraderAdditionalParams(object Val);
        object DeSerializeTraderAdditionalParams(byte[] Stream);
    }

    public interface MTPA_ITraderPropertiesInfo
    {
        string[] Accounts { get; }
        string[] AccountNames { get; }
        object get_Property(int TraderId, object AdditionalParams, MTPA_TraderProperties Property);
    }

    public interface MTPA_ITradingPluginOrdersModify
    {
        MTPA_ModifiableOrderFields ModifiableFields { get; }
        void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams,
            MTPA_SOrder Order, MTPA_ModifiableOrderFields Fields);
    }

    public interface MTPA_ITradingPluginOrders3Modify
    {
        void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams,
            MTPA_SOrder3 Order, MTPA_ModifiableOrderFields Fields);
    }

    public interface MTPA_ITradingPluginPropertiesWindow
    {
        bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo);
        bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo);
    }

    public interface MTPA_ITradingPluginPropertiesWindow2
    {
        bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo);
        bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo);
    }

    #endregion
}
