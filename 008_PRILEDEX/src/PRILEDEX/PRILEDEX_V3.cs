/*
 * Declares the COM-facing contract between .NET code and a trading connection. ITS_APIInterface
 * carries the calls a client makes, and each returns an int. ITS_APIEvents carries the callbacks
 * that deliver connection, market data, contract, order and position information. The structs
 * declared here are the values passed both ways, and their field order, types and marshaling
 * attributes fix the binary layout the other side reads. The enums supply the integer codes stored
 * in those fields. Each callback has a matching delegate at the end of the file.
 */
using System;
using System.Runtime.InteropServices;

namespace PRILEDEX
{

    /// <summary>
    /// Each member is a distinct power of two, so members can be OR-ed together; for example DOMAsk
    /// | DOMBidSize is 1 | 16 = 17. The enum has no [Flags] attribute, so ToString on such a
    /// combination prints "17" rather than member names.
    /// </summary>
    public enum E_DOMFlag
    {
        DOMAsk = 1,
        DOMAskSize = 2,
        DOMAskTime = 4,
        DOMBid = 8,
        DOMBidSize = 16, // 0x00000010
        DOMBidTime = 32, // 0x00000020
        DOMRowID = 64, // 0x00000040
        DOMBestAsk = 128, // 0x00000080
        DOMBestBid = 256, // 0x00000100
        DOMLast = 512, // 0x00000200
        DOMLastSize = 1024, // 0x00000400
    }

    /// <summary>
    /// Numbering starts at 1, so default(E_DOMOperation), which is 0, matches no member; an unset
    /// element in an Operation array reads as an undefined value rather than as an insert.
    /// </summary>
    public enum E_DOMOperation
    {
        DOMInsert = 1,
        DOMUpdate = 2,
        DOMDelete = 3,
    }

    /// <summary>
    /// Declared as a dual COM interface that also inherits IDisposable, so any implementation must
    /// supply Dispose alongside every callback. Each callback's parameter list matches one of the
    /// delegates at the end of the file.
    /// </summary>
    [Guid("14094cc8-8ea3-4ab3-8d7d-0a24af006bf5")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITS_APIEvents : IDisposable
    {
        void OnConnected();

        void OnConnectFailed(string strReason);

        void OnDisconnected(bool Unexpected);

        void OnAccountList(string[] Accounts, string[] AccountNames);

        void OnPriceChanged(OECRTDataArr RTData);

        void OnTicksReceived(OECDataInfo DataInfo, OECTickData TickData);

        void OnBarsReceived(OECDataInfo DataInfo, OECBarData BarData);

        void OnError(string strMessage);

        void OnContractData(OECContractData ContractData);

        void OnOrderState(OECOrderStateEvent OrderStateEvent);

        void OnOrderFilled(OECOrderFilledEvent OrderFilledEvent);

        void OnOrderConfirmed(OECOrderConfirmedEvent OrderConfirmedEvent);

        void OnAvgPositionChanged(OECAvgPositionChangedEvent AvgPositionChangedEvent);

        /// <summary>
        /// The contract arrives as its own string, separate from the row arrays, so one callback
        /// carries rows for a single contract only.
        /// </summary>
        void OnDOMChanged(string Contr, OECDOMRowArr DOMData);

        void OnContractStatus(string Contr, string FullName, bool bReady);
    }

    /// <summary>
    /// Every method reports only an int. Struct arguments are passed by value, so the callee gets a
    /// copy and changes made to it do not reach the caller's variable.
    /// </summary>
    [Guid("a98657a2-ac01-4445-b946-9b6cb81bc79b")]
    public interface ITS_APIInterface
    {
        int Initialize(OECConnectParams ConnectParams);

        int UnInitialize();

        int RequestAccountList();

        int Connect();

        int Disconnect();

        int IsContractReady(string strContract);

        int Subscribe(OECDataInfo SubscrInfo);

        int Unsubscribe(OECDataInfo SubscrInfo);

        int RequestHistory(OECHistoryRequestParams HistoryRequestParams);

        int RequestSymbolList();

        int RequestContractList(OECContractData ContractData);

        int PlaceOrder(string strContract, OECOrderParams OrderParams);

        /// <summary>
        /// Takes a whole OECOrderCollParams, meaning an array of order parameter sets plus a
        /// collection type, for one contract string. The single-order form is PlaceOrder.
        /// </summary>
        int PlaceOrderColl(string strContract, OECOrderCollParams OrderCollParams);

        int CancelOrder(int IntOrderID);

        int RequestPositionInfo(string strContract);

        int SendCurrentPrices();

        int StartReplay(OECReplayType ReplayType);

        int SetReconnectPeriod(int ReconnectPeriod);

        int IsRemoteHostingEnabled();

        int IsConnectionClosed();
    }

    /// <summary>
    /// Sequential layout with Pack = 1 places fields in declaration order with no padding, so
    /// reordering, inserting or retyping a field changes the bytes the other side expects. Strings
    /// are explicitly marshaled as BSTR, which overrides the CharSet default.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("f433c5af-7134-495d-ab73-16bce1e236d0")]
    public struct OECAvgPositionChangedEvent
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Contract;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Account;

        /// <summary>
        /// MarshalAs(UnmanagedType.I4) on an int restates the default 4-byte marshaling, so int
        /// fields with and without it cross the same way.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int m_Size;

        public double m_OpenPL;

        public double m_AvgOpenFillPrice;

        public double m_AccountNetLiq;

        public double m_AccountCash;

        public double m_AccountOpenPL;

        public double m_PurchasingPower;

        public double m_TotalMargin;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Currency;
    }

    /// <summary>
    /// The arrays are read position by position: bar i is m_Time[i], m_Open[i], m_High[i] and so
    /// on, so all arrays must have the same length. Volumes are doubles while tick counts are ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("f467d29f-cf58-4222-82bf-acaddaa8e4e6")]
    public struct OECBarData
    {
        public DateTime[] m_Time;

        public double[] m_Open;

        public double[] m_High;

        public double[] m_Low;

        public double[] m_Close;

        public double[] m_Volume;

        public double[] m_UpVolume;

        public double[] m_DownVolume;

        public int[] m_Ticks;

        public int[] m_UpTicks;

        public int[] m_DownTicks;
    }

    /// <summary>
    /// Passed to ITS_APIInterface.Initialize. Like the other structs, it goes by value, so editing
    /// the caller's copy after the call does not alter what was passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("658bdc0a-aeab-4767-90aa-f1ef66208917")]
    public struct OECConnectParams
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Server;

        public int m_numPort;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Login;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Password;

        public bool m_bAllowRemoting;
    }

    /// <summary>
    /// Members take the implicit values 0 through 5, and m_Type stores that integer, so inserting
    /// or reordering members would change the meaning of stored values.
    /// </summary>
    [ComVisible(true)]
    [Guid("d2a86fd4-71a9-4715-b5f7-234673f49712")]
    public enum OECContractType
    {
        BaseContract,
        FutureContract,
        OptionContract,
        ForexContract,
        EquityContract,
        IndexContract,
    }

    /// <summary>
    /// Used in both directions: as the argument to RequestContractList and as the payload of the
    /// OnContractData callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("b3f9cd84-7442-43c1-87c6-216cec03e81f")]
    [ComVisible(true)]
    public struct OECContractData
    {
        public OECContractType m_Type;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Symbol;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_BaseSymbol;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Description;

        public DateTime m_ExpDate;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Exchange;

        public int m_PriceScale;

        public double m_TickSize;

        public double m_ContrSize;

        /// <summary>
        /// The strike is a 4-byte float while the other prices are 8-byte doubles, and with Pack =
        /// 1 that size sets the offset of m_bPut and m_ID.
        /// </summary>
        public float m_Strike;

        public bool m_bPut;

        [MarshalAs(UnmanagedType.I4)]
        public int m_ID;
    }

    /// <summary>
    /// Holds one array per field instead of an array of row structs. Element i of each array
    /// belongs to the same row, so every array must have the same length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("2ddef49f-c6b5-4ea3-857b-98cb0d29bf49")]
    public struct OECDOMRowArr
    {
        public int[] Id;

        /// <summary>
        /// Only this array and Operation name an explicit SafeArray element type; the remaining
        /// arrays use default array marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        public string[] MarketMaker;

        public double[] Ask;

        public float[] AskSize;

        public double[] BestAsk;

        public DateTime[] AskTime;

        public double[] Bid;

        public float[] BidSize;

        public double[] BestBid;

        public DateTime[] BidTime;

        public double[] Last;

        public float[] LastSize;

        /// <summary>
        /// Each enum element crosses as a 4-byte VT_I4 integer, which matches the enum's default
        /// int underlying type.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)]
        public E_DOMOperation[] Operation;

        /// <summary>
        /// Stored as plain ints rather than E_DOMFlag, so an element such as 17 needs a cast and
        /// bit tests against E_DOMFlag members, for example (f &amp; (int)E_DOMFlag.DOMBidSize) !=
        /// 0.
        /// </summary>
        public int[] Flags;

        public short[] bDepthL2;
    }

    /// <summary>
    /// Passed to Subscribe and Unsubscribe and returned in OnTicksReceived and OnBarsReceived. It
    /// carries both a history type and a subscription type, each stored as its enum's integer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("32e81240-c348-4d0f-a1d1-cc40120d9a8d")]
    [ComVisible(true)]
    public struct OECDataInfo
    {
        public OECHistoryType m_Type;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Contract;

        public DateTime m_StartRange;

        public DateTime m_EndRange;

        public bool m_bUpdatable;

        [MarshalAs(UnmanagedType.I4)]
        public int m_ID;

        [MarshalAs(UnmanagedType.I4)]
        public int m_Interv;

        public OECSubscrType m_SubscrType;

        [MarshalAs(UnmanagedType.I4)]
        public int m_Field;
    }

    /// <summary>
    /// Passed to RequestHistory. m_Type selects one of the nine OECHistoryType values, and the two
    /// DateTime fields bound the request.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("978db005-f123-4587-b454-9c878b43298c")]
    public struct OECHistoryRequestParams
    {
        public int m_ID;

        public OECHistoryType m_Type;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Contract;

        public DateTime m_StartTime;

        public DateTime m_FinishTime;
    }

    /// <summary>
    /// Values run 0 to 8 in three groups of three, each ordered tick, minute, day. The groups are
    /// plain, ask and bid, so value equals group times three plus resolution; for example,
    /// BidMinuteHistory is 2 * 3 + 1 = 7.
    /// </summary>
    [ComVisible(true)]
    [Guid("f8bf709a-3b98-43d7-9946-eb47f6b0f9d5")]
    public enum OECHistoryType
    {
        TickHistory,
        MinuteHistory,
        DayHistory,
        AskTickHistory,
        AskMinuteHistory,
        AskDayHistory,
        BidTickHistory,
        BidMinuteHistory,
        BidDayHistory,
    }

    /// <summary>
    /// Embedded by value inside OECOrderParams, so its three fields are part of that struct's
    /// packed layout rather than a separate reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("8d48ae6f-01a9-4048-8ce9-2951e635dced")]
    [ComVisible(true)]
    public struct OECOrderAddParams
    {
        /// <summary>
        /// Despite the field name, the type is OECOrderTIF, so the field holds one enum value, not
        /// a bit combination.
        /// </summary>
        public OECOrderTIF m_Flags;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Account;

        public DateTime m_Expiry;
    }

    /// <summary>
    /// Embedded whole in the confirmed, filled and state event structs, so a change here shifts the
    /// layout of all three.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("8b36b9c5-c8a8-4fa2-8d1d-9f6a0b233938")]
    public struct OECOrderBaseData
    {
        [MarshalAs(UnmanagedType.I4)]
        public int m_IntOrderID;

        [MarshalAs(UnmanagedType.I4)]
        public int m_BrokerOrderID;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Contract;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Account;

        [MarshalAs(UnmanagedType.I4)]
        public int m_FilledQuantity;

        [MarshalAs(UnmanagedType.I4)]
        public int m_TotalQuantity;

        public double m_AvgPrice;

        public bool m_IsEntry;

        public bool m_IsBuy;

        public OECOrderType m_Type;

        public double m_Price;

        public double m_Price2;

        public OECOrderTIF m_Flags;

        public DateTime m_Expiry;
    }

    /// <summary>
    /// The array holds full OECOrderParams values, and m_CollType tells whether the set is an
    /// OrderBatch or an OCOBatch.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("22e403e2-cd79-4eda-8d4b-44fb5ca4649c")]
    public struct OECOrderCollParams
    {
        public OECOrderCollType m_CollType;

        public OECOrderParams[] m_Params;
    }

    [ComVisible(true)]
    [Guid("51a1e03a-f201-4675-b2f8-49a96fc6e503")]
    public enum OECOrderCollType
    {
        OrderBatch,
        OCOBatch,
    }

    /// <summary>
    /// Adds only m_OldOrderID to the shared base data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("02e9dfe4-7d8f-4119-a186-8425dc4821c6")]
    public struct OECOrderConfirmedEvent
    {
        public OECOrderBaseData m_BaseData;

        [MarshalAs(UnmanagedType.I4)]
        public int m_OldOrderID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("621ad5c7-d039-4b5a-a709-09815b16ce47")]
    [ComVisible(true)]
    public struct OECOrderFill
    {
        public bool m_Active;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Comments;

        public double m_Commission;

        public double m_Price;

        public int m_Quantity;

        public DateTime m_Timestamp;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("e8b40bdd-4053-4f6e-9c74-c0f26ec4e961")]
    public struct OECOrderFilledEvent
    {
        public OECOrderBaseData m_BaseData;

        public OECOrderFill m_OrderFill;
    }

    /// <summary>
    /// m_AddParams is a nested struct stored inline, so its TIF, account and expiry are laid out
    /// between m_Quantity and m_bEntry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("d4bfb85c-0b32-40fd-9142-b67543f4adca")]
    public struct OECOrderParams
    {
        [MarshalAs(UnmanagedType.I4)]
        public int m_IntOrderID;

        public OECOrderType m_Type;

        public bool m_bBuy;

        public double m_Price1;

        public double m_Price2;

        [MarshalAs(UnmanagedType.I4)]
        public int m_Quantity;

        public OECOrderAddParams m_AddParams;

        public bool m_bEntry;

        public bool m_bModify;
    }

    /// <summary>
    /// OrderNone is 0, so a default-initialized state field reads as OrderNone.
    /// </summary>
    [ComVisible(true)]
    [Guid("53db4a0b-ff8a-4a5d-9116-ce528b93689f")]
    public enum OECOrderState
    {
        OrderNone,
        OrderSent,
        OrderAccepted,
        OrderHeld,
        OrderWorking,
        OrderCompleted,
        OrderCancelled,
        OrderRejected,
        OrderUnknown,
    }

    /// <summary>
    /// Carries both the new and the previous state, so a handler can see the transition without
    /// keeping its own record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ComVisible(true)]
    [Guid("83620cbc-72ea-4ba4-96b1-4f2ca2b34572")]
    public struct OECOrderStateEvent
    {
        public OECOrderBaseData m_BaseData;

        public OECOrderState m_OrderState;

        public OECOrderState m_OldOrderState;

        [MarshalAs(UnmanagedType.BStr)]
        public string m_Text;
    }

    /// <summary>
    /// The values are explicit and out of declaration order: OrderDAY is 0, OrderGTC 1, OrderFOK 2,
    /// OrderIOC 3, OrderAON 4 and OrderGTD 5. The numbers matter because they are what is stored,
    /// not the member order.
    /// </summary>
    [Guid("456f95d6-4aa0-420b-a954-8d04bab2f1e2")]
    [ComVisible(true)]
    public enum OECOrderTIF
    {
        OrderDAY,
        OrderGTC,
        OrderIOC = 3,
        OrderFOK = 2,
        OrderAON = 4,
        OrderGTD = 5,
    }

    [ComVisible(true)]
    [Guid("f340be66-1370-47dd-bb61-258c660c26cb")]
    public enum OECOrderType
    {
        MarketOrder,
        LimitOrder,
        StopOrder,
        StopLimitOrder,
    }

    /// <summary>
    /// This struct has no StructLayout, Guid or ComVisible attribute, so it takes the C# struct
    /// defaults: sequential layout with default packing.
    /// </summary>
    public struct OECRTData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string m_ContractID;

        public double m_Last;

        public int m_LastVol;

        public double m_Ask;

        public int m_AskVol;

        public double m_Bid;

        public int m_BidVol;

        public double m_Open;

        public double m_High;

        public double m_Low;

        public double m_Prev;

        public int m_TotalVol;

        public DateTime m_LastTime;

        public int m_OpenInt;

        public DateTime m_LastTimeLocal;

        public double m_Change;

        public double m_ChangePercent;

        public bool m_RTTick;

        public int m_Interval;

        public OECSubscrType m_SubscrType;

        public int m_UpVol;

        public int m_DownVol;

        public int m_UpTicks;

        public int m_DownTicks;
    }

    /// <summary>
    /// Each array mirrors one OECRTData field in the same order, so element i across all arrays
    /// reads as one contract's record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("10b84738-6939-4f00-902c-9c2858a7d7cc")]
    [ComVisible(true)]
    public struct OECRTDataArr
    {
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        public string[] m_ContractID;

        public double[] m_Last;

        public int[] m_LastVol;

        public double[] m_Ask;

        public int[] m_AskVol;

        public double[] m_Bid;

        public int[] m_BidVol;

        public double[] m_Open;

        public double[] m_High;

        public double[] m_Low;

        public double[] m_Prev;

        public int[] m_TotalVol;

        public DateTime[] m_LastTime;

        public int[] m_OpenInt;

        public DateTime[] m_LastTimeLocal;

        public double[] m_Change;

        public double[] m_ChangePercent;

        public bool[] m_RTTick;

        public int[] m_Interval;

        /// <summary>
        /// Declared as int[] where OECRTData uses OECSubscrType, so an element needs a cast such as
        /// (OECSubscrType)m_SubscrType[i].
        /// </summary>
        public int[] m_SubscrType;

        public int[] m_UpVol;

        public int[] m_DownVol;

        public int[] m_UpTicks;

        public int[] m_DownTicks;
    }

    /// <summary>
    /// Numbering starts at 1, so ReplayType_Orders is 2 and ReplayType_All is 3, and
    /// default(OECReplayType), which is 0, matches no member.
    /// </summary>
    [ComVisible(true)]
    [Guid("c7384e93-70a8-4d88-b9fd-199543166bcb")]
    public enum OECReplayType
    {
        ReplayType_PnL = 1,
        ReplayType_Orders,
        ReplayType_All,
    }

    /// <summary>
    /// Members take the implicit values 0 to 4. SubscrType_Status is 0, so it is also the value of
    /// an unset m_SubscrType.
    /// </summary>
    [ComVisible(true)]
    [Guid("9d224b5a-49d8-48d4-ad09-0dca35966573")]
    public enum OECSubscrType
    {
        SubscrType_Status,
        SubscrType_Tick,
        SubscrType_Minute,
        SubscrType_DOM,
        SubscrType_TickFromStatus,
    }

    /// <summary>
    /// Three arrays indexed together: tick i is m_Time[i], m_Price[i] and m_Size[i].
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("1abc9b99-ae96-4403-bb73-1421f11e4f38")]
    [ComVisible(true)]
    public struct OECTickData
    {
        public DateTime[] m_Time;

        public double[] m_Price;

        public int[] m_Size;
    }

    /// <summary>
    /// Each delegate has the same parameter list as the ITS_APIEvents callback of the same base
    /// name, so a method written for one fits the other.
    /// </summary>
    public delegate void OnAccountListDelegate(string[] Accounts, string[] AccountNames);

    public delegate void OnAvgPositionChangedDelegate(OECAvgPositionChangedEvent AvgPositionChangedEvent);

    public delegate void OnBarsReceivedDelegate(OECDataInfo DataInfo, OECBarData BarData);

    public delegate void OnConnectFailedDelegate(string strReason);

    public delegate void OnConnectedDelegate();

    public delegate void OnContractDataDelegate(OECContractData ContractData);

    public delegate void OnContractStatusDelegate(string Contr, string FullName, bool bReady);

    public delegate void OnDOMChangedDelegate(string Contr, OECDOMRowArr DOMData);

    public delegate void OnDisconnectedDelegate(bool Unexpected);

    public delegate void OnErrorDelegate(string strMessage);

    public delegate void OnOrderConfirmedDelegate(OECOrderConfirmedEvent OrderConfirmedEvent);

    public delegate void OnOrderFilledDelegate(OECOrderFilledEvent OrderFilledEvent);

    public delegate void OnOrderStateDelegate(OECOrderStateEvent OrderStateEvent);

    public delegate void OnPriceChangedDelegate(OECRTDataArr RTData);

    public delegate void OnTicksReceivedDelegate(OECDataInfo DataInfo, OECTickData TickData);
}
