/*
 * Defines the enums and fixed-layout records shared across the data-feed boundary: bar
 * resolutions, request modes, depth and status-line bit masks, connection states, symbol
 * categories, price scale codes, quote fields, bar status flags, and tick, bar and status-line
 * structs. The structs use sequential layout with Pack=1, so each field directly follows the
 * previous one with no padding. Their byte offsets therefore depend only on field order and type
 * sizes. The mask enums hold single bits meant to be combined with OR and tested with AND.
 */
using System;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    /// <summary>
    /// Values run from 1 to 12 with no zero member, so a default Resolution is 0 and matches no
    /// named value.
    /// </summary>
    public enum Resolution : int
	{
		eR_TICK       = 1,      
		eR_MINUTE     = 2,      
		eR_HOUR       = 3,      
		eR_DAY        = 4,      
		eR_WEEK       = 5,      
		eR_MONTH      = 6,      
		eR_YEAR       = 7,      
		eR_VALUE      = 8,      
		eR_SECOND     = 9,  
        eR_QUARTER    = 10,   
        eR_POINTS     = 11,
        Custom_Day    = 12,     // 019: a frame of days besides the daily one
	};

    // Defines supported request methods
	public enum RequestMode : int
	{ 
		/// <summary>
		/// eRM_History is 0, so a RequestMode left at its default means a history request.
		/// </summary>
		eRM_History   = 0,
		eRM_RealTime  = 1,
	};

	public enum E_DOMFlag : int
	{ 
        /// <summary>
        /// Each value is a single bit, so a set of depth columns is their OR; for example, DOMAsk |
        /// DOMBid is 0x9, and adding DOMLast gives 0x209.
        /// </summary>
        DOMAsk     = 0x00000001,
        DOMAskSize = 0x00000002,
        DOMAskTime = 0x00000004,
        DOMBid     = 0x00000008,
        DOMBidSize = 0x00000010,
        DOMBidTime = 0x00000020,
        DOMRowID   = 0x00000040,
        DOMBestAsk = 0x00000080,
        DOMBestBid = 0x00000100,
        DOMLast    = 0x00000200,
        DOMLastSize= 0x00000400,
    };

  
	
	public enum ConnectionStatus : int
	{
		/// <summary>
		/// eCS_OFFLINE is 0, the value of an unset ConnectionStatus.
		/// </summary>
		eCS_OFFLINE     = 0,       
		eCS_ONLINE      = 1,       
		eCS_CONNECTING  = 2,      
        eCS_No_SYMBOL  = 3,
        PARTLY_CONNECTED = 4    // 019: only some of the server's services are reachable
	}

    [Flags]
    public enum StatusLineFields : int
    {
        /// <summary>
        /// Bits combine to name a set of status-line fields; Open, High, Low and Close together
        /// give 0x4 | 0x8 | 0x10 | 0x20 = 0x3C.
        /// </summary>
        TS_STATUS_LINE_DATE         = 0x00000001,
        TS_STATUS_LINE_TIME         = 0x00000002,
        TS_STATUS_LINE_OPEN         = 0x00000004,
        TS_STATUS_LINE_HIGH         = 0x00000008,
        TS_STATUS_LINE_LOW          = 0x00000010,
        TS_STATUS_LINE_CLOSE        = 0x00000020,
        TS_STATUS_LINE_TOTAL_VOLUME = 0x00000040,
        TS_STATUS_LINE_ASK          = 0x00000080,
        TS_STATUS_LINE_BID          = 0x00000100,
        TS_STATUS_LINE_PREV         = 0x00000200,
        TS_STATUS_LINE_OPEN_INTEREST= 0x00000400,
        TS_STATUS_LINE_LAST         = 0x00000800,
        TS_STATUS_LINE_ASK_SIZE     = 0x00001000,
        TS_STATUS_LINE_BID_SIZE     = 0x00002000,
        TS_STATUS_LINE_LOW_52_WEEK  = 0x00004000,
        TS_STATUS_LINE_HIGH_52_WEEK = 0x00008000,
        TS_STATUS_LINE_CHANGE       = 0x00010000,
        TS_STATUS_LINE_PERCENT_CHANGE= 0x00020000,
        TS_STATUS_LINE_LAST_SIZE    = 0x00040000, // size at last price
        TS_STATUS_LINE_TIMESTAMP    = 0x00080000, // Microsecond based time stamp
        /// <summary>
        /// Sits at bit 28, well above the others, leaving 0x00100000 through 0x08000000 unassigned.
        /// </summary>
        TS_STATUS_LINE_DIRECTON     = 0x10000000, // current tick direction: 1 => uptick; 2 => downtick; 0 no new data;
        
    };

    public enum SymbolCategory : int
    {
        /// <summary>
        /// The numbers 6, 7 and 11 have no member, so casting them yields an unnamed
        /// SymbolCategory.
        /// </summary>
        eSC_FUTURE        = 0,    
        eSC_FUTUREOPTION  = 1,    
        eSC_STOCK         = 2,    
        eSC_STOCKOPTION   = 3,    
        eSC_INDEX         = 4,    
        eSC_CURROPTION    = 5,    
        eSC_INDEXOPTION   = 8,
        eSC_CASH          = 9,  
        eSC_BOND          = 10, 
        eSC_FOREX         = 12,	
    };

    // The order of these codes should not be changed. 
    public enum PriceScaleCodes : int
    {
        /// <summary>
        /// Starts at the character code of 'a', and each later member adds one, so BASECODE_B
        /// equals 'b' and BASECODE_Y equals 'y'.
        /// </summary>
        BASECODE_A = 'a',            /* 1 */
        BASECODE_B,                  /* 2 */
        BASECODE_C,                  /* 3 */
        BASECODE_D,                  /* 4 */
        BASECODE_E,                  /* 5 */
        BASECODE_F,                  /* 6 */
        BASECODE_G,                  /* 7 */
        BASECODE_H,                  /* 8 */
        BASECODE_I,                  /* 9 */
        BASECODE_J,                  /* 10 */
        BASECODE_K,                  /* 11 */
        BASECODE_L,                  /* 12 */
        BASECODE_M,                  /* 13 */
        BASECODE_N,                  /* 14 */
        BASECODE_O,                  /* 15 */
        BASECODE_P,                  /* 16 */
        BASECODE_Q,                  /* 17 */
        BASECODE_R,                  /* 18 */
        BASECODE_S,                  /* 19 */
        BASECODE_T,                  /* 20 */
        BASECODE_U,                  /* 21 */
        BASECODE_V,                  /* 22 */
        BASECODE_W,                   /* 23 */
        BASECODE_X,                   /* 24 */
        BASECODE_Y,                  /* 25 */
    }

    public enum Field : int
    {
        /// <summary>
        /// The three quote fields are consecutive, from 0xC8 to 0xCA (200 to 202). The history
        /// field is 0, so default(Field) equals it.
        /// </summary>
        eF_BID = 0xC8,
        eF_TRADE = 0xC9,
        eF_ASK = 0xCA,
        InstrumentPropertyHistoricalData = 0,   // 019: the field of a history request
    };

    [Flags]
    public enum BarStatus : int
    {
        eBS_BAR_OPEN = 0x00000001,
        /// <summary>
        /// Being 0, this member is contained in every value, so HasFlag with it is always true. The
        /// other members are distinct bits that can be ORed; for example, eBS_BAR_CLOSE |
        /// eBS_COMPLETE is 0x48.
        /// </summary>
        eBS_BAR_INSIDE = 0x00000000,
        eBS_BAR_CLOSE = 0x00000008,
        eBS_REAL_TIME_DATA = 0x00000002,
        eBS_HISTORICAL_DATA = 0x00000004,
        eBS_BAR_TIME_WITH_MKS = 0x00000020,
        eBS_BAR_TREND_UP = 0x00010000,
        eBS_BAR_TREND_DOWN = 0x00020000,
        eBS_BAR_TRADE_ASK  = 0x00000800,
        eBS_BAR_TRADE_BID  = 0x00001000,
        eBS_BAR_TRADE_ABOVE_ASK = 0x00002000,
        eBS_BAR_TRADE_BELOW_BID = 0x00004000,
        eBS_BAR_TRADE_BETWEEN_ASK_BID=0x00008000,
        eBS_COMPLETE = 0x00000040,
        eBS_FORMING = 0x00000080,
        eBS_DERIVED_DATA = 0x00000100,
        eBS_UPDATE = 0x00000200,
    }

    // keep this packed in 8 bytes divisable fields
    [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct STick
	{
		/// <summary>
		/// The record is 4 + 4 + 8 + 4 + 4 = 24 bytes, with Price at offset 8.
		/// </summary>
		public int  Date;                   
		public int  Time;                   
		public double Price;                 
		public Single Volume;  
        public int Status;
	};
    [StructLayout(LayoutKind.Sequential, Pack = 1)] // need packing at 1 to avoid tick attributes getting re-aligned - was causing hange when launching the app
    public struct SBarEx
    {
        /// <summary>
        /// The packed size is 80 bytes: two ints, then four doubles from offset 8, eight singles
        /// from offset 40, Status at 72 and OpenInterest at 76.
        /// </summary>
        public int Date;                  
        public int Time;                
        public double Open;               
        public double High;  
        public double Low;
        public double Close;
        public Single UpVolume;    
        public Single DownVolume;     
        public Single UnchangedVolume;
        public Single TotalVolume;
        public Single UpTicks;            
        public Single DownTicks;        
        public Single UnchangedTicks;
        public float TotalTicks;  
        public int Status;
        public float OpenInterest;        
    }
	
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct SStatusLine
	{
		/// <summary>
		/// With Pack=1, Ask starts at offset 52, straight after TotalVolume, instead of the 56 that
		/// default alignment would give; the whole record is 80 bytes.
		/// </summary>
		public int  Date;                  
		public int  Time;              
		public double Open;              
		public double High;             
		public double Low;           
		public double Close;            
        public double Last;
        public Single TotalVolume;	 
		public double Ask;              
		public double Bid;              
		public double Prev;              
        public float OpenInterest;	    
	};

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SStatusLineEX
    {
        /// <summary>
        /// Repeats SStatusLine's twelve fields in the same order, so its first 80 bytes line up
        /// with that record. The extra fields follow, with Last_Size at 80 and Change at 92, and
        /// Low_52_Week ends the 124-byte record.
        /// </summary>
        public int  Date;                  
		public int  Time;              
		public double Open;              
		public double High;             
		public double Low;           
		public double Close;            
        public double Last;
        public Single TotalVolume;	 
		public double Ask;              
		public double Bid;              
		public double Prev;              
        public float OpenInterest;	    

        public Single Last_Size;
        public Single Ask_Size;
        public Single Bid_Size;

        public double Change, Percent_Change;

        public double High_52_Week;
        public double Low_52_Week;
    };
    
    
}
