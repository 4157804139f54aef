/*
 * Declares the data shapes passed between a trading connection and its clients: order parameters
 * and batches, order events (state change, confirmation, fill), position updates, history and
 * contract requests, subscriptions, and price, tick, bar and depth-of-market payloads. Most types
 * are COM-visible with fixed GUIDs and use sequential layout with Pack = 1 and Unicode, with
 * strings marshalled as BSTR and many ints pinned to 4 bytes. The order events all embed
 * OECOrderBaseData, so they share one set of identity and quantity fields. The bulk payloads store
 * each field as its own array, a column layout, instead of an array of records.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

using CQG.Market.Domain.Data;
using CQG;
using CQG.Trader.Core;


namespace CQG_API
{
    /// <summary>
    /// Mutable tracking record for one internal order id; because it is a class, every holder of a
    /// reference sees the same flags when they change.
    /// </summary>
    public class CIntOrderInfo
    {
        [MarshalAs(UnmanagedType.I4)]
        public int m_IntOrderID; 
        public bool m_CompleteStatus; 
        public DateTime m_CompleteTime; 
        public bool m_Cancelled; 
        /// <summary>
        /// Only the id and the two flags are set; m_CompleteTime keeps default(DateTime), which is
        /// DateTime.MinValue, until something assigns it.
        /// </summary>
        public CIntOrderInfo(int IntOrderID)
        {
            m_IntOrderID = IntOrderID;
            m_CompleteStatus = false;
            m_Cancelled = false;
        }
    };

    /// <summary>
    /// Pairs a contract string with order parameters; as a struct it is copied on assignment, so
    /// editing a copy leaves the original unchanged.
    /// </summary>
    public struct SOrderInfo
    {
        public string m_strContract;
        public OECOrderParams m_OrderParams;
        /// <summary>
        /// new OECOrderParams() is all defaults: id 0, MarketOrder, sell (m_bBuy false), quantity
        /// 0, OrderDAY, null account and DateTime.MinValue expiry.
        /// </summary>
        public SOrderInfo(string sContract)
        {
            m_strContract = sContract;
            m_OrderParams = new OECOrderParams();
        }
        public SOrderInfo(string sContract, OECOrderParams OrderParams)
        {
            m_strContract = sContract;
            m_OrderParams = OrderParams;
        }        
    };

    /// <summary>
    /// Explicit numbers fix the integer a COM client receives for each member, so reordering or
    /// renumbering members would change their meaning for existing clients; the same holds for
    /// every enum here.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("e28c03d9-9059-4295-b7d6-09274449e9d7")]
    public enum OECOrderState
    {
        OrderNone = 0,
        OrderSent = 1,
        OrderAccepted = 2,
        OrderHeld = 3,
        OrderWorking = 4,
        OrderCompleted = 5,
        OrderCancelled = 6,
        OrderRejected = 7,
        OrderUnknown = 8
    };

    [ComVisibleAttribute(true)]
    [GuidAttribute("ec73afad-8ae0-4c0e-b092-07a7f329c29d")]
    public enum OECOrderTIF
    {
        OrderDAY = 0,
        OrderGTC = 1,
        OrderIOC = 2,
        OrderFOK = 3,
        OrderAON = 4,
        OrderGTD = 5
    };

    [ComVisibleAttribute(true)]
    [GuidAttribute("579bf1ff-d0aa-4e3d-ac2a-104b1cfece2e")]
    public enum OECOrderType
    {
        MarketOrder = 0,
        LimitOrder = 1,
        StopOrder = 2,
        StopLimitOrder = 3
    };

    /// <summary>
    /// Tells how the array in OECOrderCollParams is to be treated, as a plain batch (0) or as
    /// OCOBatch (1).
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("f8f84d72-d626-40a5-8050-7b7c971d63a0")]
    public enum OECOrderCollType
    {
        OrderBatch = 0,
        OCOBatch = 1
    };

    /// <summary>
    /// Carries several OECOrderParams under one collection type; PlaceOrderColl takes it together
    /// with a single contract string, so every order in the array refers to that contract.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("481e8ed8-965b-4a0d-81b0-727e4b9a30b8")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECOrderCollParams
    {
        public OECOrderCollType m_CollType;
        public OECOrderParams[] m_Params;
    }

    [ComVisibleAttribute(true)]
    [GuidAttribute("be06d88b-7ce3-4050-b226-d3c628dbda9c")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECOrderAddParams
    {
        /// <summary>
        /// Despite the name, this holds one OECOrderTIF value, not a combination of bits.
        /// </summary>
        public OECOrderTIF m_Flags;
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Account;
        public DateTime m_Expiry;
    }

    /// <summary>
    /// Argument of PlaceOrder; m_AddParams is embedded by value, so its account string and expiry
    /// travel inside this struct.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("d3b419b4-5550-4808-b4d8-0ad6747ff1fb")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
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
    /// Detail of one fill, carried in OECOrderFilledEvent next to the order's base data.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("24ec6dbb-a194-4c13-be8d-a55bea1f4abc")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECOrderFill
    {
        public bool m_Active;
		[MarshalAs(UnmanagedType.BStr)]
        public string m_Comments;
        public double m_Commission;
        public double	m_Price;
        public int	m_Quantity;
        public DateTime m_Timestamp;
    }

    /// <summary>
    /// Common order fields shared by the filled, confirmed and state events, so a consumer can read
    /// the id, contract, account and quantities the same way whatever the event.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("0bfc7fe6-deae-4acc-962b-7d2d225c521e")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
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
        /// <summary>
        /// With m_TotalQuantity this gives the unfilled remainder by subtraction; for example 3
        /// filled of 10 leaves 7.
        /// </summary>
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

    [ComVisibleAttribute(true)]
    [GuidAttribute("0354e8a5-8431-4e15-9b74-1f1dd7d0d2f3")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECOrderFilledEvent
    {
        public OECOrderBaseData	m_BaseData;
        public OECOrderFill m_OrderFill;
    }

    [ComVisibleAttribute(true)]
    [GuidAttribute("949c88f7-6861-4261-b45f-78507f953a66")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECAvgPositionChangedEvent
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Contract;
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Account;
        [MarshalAs(UnmanagedType.I4)]
        public int m_Size;
        public double m_OpenPL;
        public double m_AvgOpenFillPrice;
        public double m_AccountNetLiq;
        public double m_AccountCash;
        public double m_AccountOpenPL;
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Currency;
    }

    [ComVisibleAttribute(true)]
    [GuidAttribute("a897b11f-da95-4a98-86d8-b61879c12f76")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECOrderConfirmedEvent
    {
         /// <summary>
         /// Carries both a current id in m_BaseData and m_OldOrderID, so a consumer holding the
         /// older id can relate the two.
         /// </summary>
         public OECOrderBaseData m_BaseData;
         [MarshalAs(UnmanagedType.I4)] 
         public int m_OldOrderID;
    }

    [ComVisibleAttribute(true)]
    [GuidAttribute("b77299e1-f2a9-4ff6-9b22-786a190e8cec")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECOrderStateEvent
    {
        /// <summary>
        /// Both the new and the previous state are sent, so a consumer can react to the transition
        /// without remembering earlier states.
        /// </summary>
        public OECOrderBaseData m_BaseData;
        public OECOrderState m_OrderState;
        public OECOrderState m_OldOrderState;
        [MarshalAs(UnmanagedType.BStr)]
        public string m_Text;
    }

    /// <summary>
    /// The values run in three groups of three, one group each for trades, ask and bid, with tick,
    /// minute and day in that order; for example AskMinuteHistory = 4 gives 4 / 3 = 1 (ask) and 4 %
    /// 3 = 1 (minute).
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("a3906b20-d569-4f3c-8773-6fc7057a122c")]
    public enum OECHistoryType
    {
        TickHistory	= 0,
        MinuteHistory = 1,
        DayHistory = 2,
        AskTickHistory	= 3,
        AskMinuteHistory = 4,
        AskDayHistory = 5,
        BidTickHistory = 6,
        BidMinuteHistory = 7,
        BidDayHistory = 8
    }

    /// <summary>
    /// Argument of RequestHistory; m_StartTime and m_FinishTime bound the range and m_Type picks
    /// the series from OECHistoryType.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("06cbae6f-0dda-4e32-90ec-dbf80b1eab2c")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECHistoryRequestParams
    {   
        public int m_ID;
        public OECHistoryType m_Type;		
        [MarshalAs(UnmanagedType.BStr)] 	   
        public string m_Contract;		
        public DateTime m_StartTime;	    
        public DateTime	m_FinishTime;	
    } 

    [ComVisibleAttribute(true)]
    [GuidAttribute("7253dff7-5d91-454e-b715-7efbdbd3ea02")]
    public enum OECContractType
    {
        BaseContract = 0,
        FutureContract = 1,
        OptionContract = 2,
        ForexContract = 3,
        EquityContract = 4,
        IndexContract = 5
    };

    /// <summary>
    /// Argument of RequestContractList and payload of OnContractData, so one shape serves as both
    /// the request and the reply.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("a21ff54b-7fe2-4bd1-9fad-34d4383923ad")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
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
        public float m_Strike;
        public bool m_bPut;
        public int m_ID; 
    };

    [ComVisibleAttribute(true)]
    [GuidAttribute("6fbef226-b1f2-4966-88a6-74f218677061")]
    public enum OECSubscrType
    {
        SubscrType_Status = 0,
        SubscrType_Tick = 1, 
        SubscrType_Minute = 2,
        SubscrType_DOM = 3
    };

    /// <summary>
    /// Mixes history fields (m_Type, the range) with subscription fields (m_SubscrType, m_Interv,
    /// m_Field); it is the argument of Subscribe and Unsubscribe and the first parameter of
    /// OnTicksReceived and OnBarsReceived.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("d3bbd14f-593e-45c8-b657-203b9611c495")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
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
    };

    /// <summary>
    /// Snapshot of one contract's prices, with no COM attributes or layout of its own; OECRTDataArr
    /// holds the same fields as arrays, but types m_SubscrType as int[] instead of the enum.
    /// </summary>
    public struct OECRTData
    {
          public int 		m_ContractID;
          public double		m_Last;
          public int 		m_LastVol;
          public double		m_Ask;
          public int 		m_AskVol;
          public double		m_Bid;
          public int 		m_BidVol;
          public double		m_Open;
          public double		m_High;
          public double		m_Low;
          public double		m_Prev;
          public int 		m_TotalVol;
          public DateTime 	m_LastTime;
          public int		m_OpenInt;
          public DateTime	m_LastTimeLocal;
          public double		m_Change;
          public double		m_ChangePercent;
          public bool		m_RTTick;
          public int		m_Interval;
          public OECSubscrType	m_SubscrType;
          public int		m_UpVol;
          public int		m_DownVol;
          public int		m_UpTicks;
          public int		m_DownTicks;
    }

    /// <summary>
    /// Payload of OnPriceChanged; each field is a separate array, so one update can hold values for
    /// several contract ids in m_ContractID.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("36e21940-5a55-46d5-90f4-82be2215fc22")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECRTDataArr
    {
	    public int[] 		m_ContractID;
	    public double[]		m_Last;
	    public int[] 		m_LastVol;
	    public double[]		m_Ask;
	    public int[] 		m_AskVol;
	    public double[]		m_Bid;
	    public int[] 		m_BidVol;
	    public double[]		m_Open;
	    public double[]		m_High;
	    public double[]		m_Low;
	    public double[]		m_Prev;
	    public int[] 		m_TotalVol;
	    public DateTime[] 	m_LastTime;
	    public int[]		m_OpenInt;
	    public DateTime[]	m_LastTimeLocal;
	    public double[]		m_Change;
	    public double[]		m_ChangePercent;
	    public bool[]		m_RTTick;
	    public	int[]		m_Interval;
	    public	int[]		m_SubscrType;
	    public int[]		m_UpVol;
	    public int[]		m_DownVol;
	    public int[]		m_UpTicks;
	    public int[]		m_DownTicks;
    }

    /// <summary>
    /// Tick history as three arrays of time, price and size.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("aaf877fc-789a-4af6-9143-f0e8727e7330")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECTickData 
    {
        public DateTime[] m_Time; 
        public double[] m_Price; 
        public int[] m_Size;       
    }; 

    /// <summary>
    /// Bar history; the volume arrays are double while the tick counts are int.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("d570292b-d43e-477b-b42e-4d2e3e90ee28")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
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
    };

    /// <summary>
    /// Numbering starts at 1, so default(OECReplayType), which is 0, matches no named member;
    /// ReplayType_All = 3 equals PnL (1) OR Orders (2), though the enum has no [Flags] attribute.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("afb2e5b6-7f13-4690-90e7-8043f4269b7b")]
    public enum OECReplayType
    {             
        ReplayType_PnL = 1, 
        ReplayType_Orders = 2, 
        ReplayType_All = 3, 
        ReplayType_ClosedOrders = 4  
    };

    /// <summary>
    /// Each member is a distinct power of two, so members combine with bitwise OR, for example
    /// DOMBid | DOMBidSize = 0x8 | 0x10 = 0x18, and a bit is tested with (flags &amp;
    /// (int)E_DOMFlag.DOMBid) != 0.
    /// </summary>
    public enum E_DOMFlag 
    { 
        DOMAsk = 0x1, 
        DOMAskSize = 0x2, 
        DOMAskTime = 0x4, 
        DOMBid = 0x8, 
        DOMBidSize = 0x10,
        DOMBidTime = 0x20, 
        DOMRowID = 0x40, 
        DOMBestAsk = 0x80, 
        DOMBestBid = 0x100, 
        DOMLast = 0x200, 
        DOMLastSize = 0x400
    };

    public enum E_DOMOperation
    {
	    DOMInsert = 1,
	    DOMUpdate = 2,
	    DOMDelete = 3
    };

    /// <summary>
    /// Depth-of-market payload for OnDOMChanged, which passes the contract id alongside it; prices
    /// are double and sizes float, each held in its own array.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("8bb0a75d-8b0a-43d4-b6d2-0c152d19c2ea")]
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OECDOMRowArr
    {
	    public int[]		Id;                                 
	    /// <summary>
	    /// Marshalled as a SAFEARRAY of BSTR so COM clients receive a string array.
	    /// </summary>
	    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] 	   	   
	    public string[]		MarketMaker;                                 

	    public double[]		Ask;                                 
	    public float[]		AskSize;                                 
	    public double[]		BestAsk;                                 
	    public DateTime[]	AskTime;                                 

	    public double[]		Bid;                                 
	    public float[]		BidSize;                                 
	    public double[]		BestBid;                                 
	    public DateTime[]	BidTime;                                 

	    public double[]		Last;                                 
	    public float[]		LastSize;                                 

		/// <summary>
		/// Marshalled as a SAFEARRAY of VT_I4, so each E_DOMOperation travels as its 4-byte integer
		/// value (1 to 3).
		/// </summary>
		[MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] 	   	   
	    public E_DOMOperation[]	Operation;		// E_DOMOperation
	    /// <summary>
	    /// Kept as int instead of E_DOMFlag[], so a combination of bits such as 0x18 is stored as
	    /// it arrives.
	    /// </summary>
	    public int[]		Flags;              // E_DOMFlag combination                    
	    public short[]		bDepthL2;
    }
}
