using System;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    public enum SymbolCategory
    {
        eSC_FUTURE		= 0,
        eSC_FUTUREOPTION,
        eSC_STOCK,
        eSC_STOCKOPTION,
        eSC_INDEX,
        eSC_CURROPTION,
        eSC_INDEXOPTION= 8,
        eSC_CASH,
        eSC_BOND,
        eSC_FOREX = 12
    };


    public enum ConnectionStatus
    {
        eCS_OFFLINE		= 0,
        eCS_ONLINE		= 1,
        eCS_CONNECTING	= 2,
        eCS_No_SYMBOL	= 3,
    }

    public enum Resolution
    {
        eR_TICK		= 1,
        eR_MINUTE	= 2,
        eR_HOUR		= 3,
        eR_DAY		= 4,
        eR_WEEK		= 5,
        eR_MONTH	= 6,
        eR_YEAR		= 7,
        eR_VALUE    = 8,
        eR_SECOND	= 9,
        eR_QUARTER	= 10,
        eR_POINTS	= 11
    }

    public enum RequestMode
    {
        eRM_History = 0,
        eRM_RealTime = 1,
    }

    [Flags]
    public enum BarStatus
    {
        eBS_BAR_OPEN			= 0x00000001,
        eBS_BAR_INSIDE			= 0x00000000,
        eBS_BAR_CLOSE			= 0x00000008,

        eBS_REAL_TIME_DATA		= 0x00000002,
        eBS_HISTORICAL_DATA		= 0x00000004,

        eBS_BAR_TIME_WITH_MKS   = 0x00000020
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SSessionInfo
    {
        public int StartSymbol;
        public int EndSymbol;
        public int Reset;
        public int Dribble;
        public int SettlementTime;
        public int StartDay;
        public int EndDay;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STick2
    {
        public Int64    Ticks;
        public double   Price;

        public UInt32   Volume;
        public Int32    Status;
        public UInt32   Stub;
    }

    [Flags]
    public enum StatusLineFields
    {
        TS_STATUS_LINE_DATE			            = 0x00000001,
        TS_STATUS_LINE_TIME			            = 0x00000002,
        TS_STATUS_LINE_OPEN			            = 0x00000004,
        TS_STATUS_LINE_HIGH			            = 0x00000008,
        TS_STATUS_LINE_LOW			            = 0x00000010,
        TS_STATUS_LINE_CLOSE		            = 0x00000020,
        TS_STATUS_LINE_TOTAL_VOLUME	            = 0x00000040,
        TS_STATUS_LINE_ASK			            = 0x00000080,
        TS_STATUS_LINE_BID			            = 0x00000100,
        TS_STATUS_LINE_PREV			            = 0x00000200,
        TS_STATUS_LINE_OPEN_INTEREST	        = 0x00000400,
        TS_STATUS_LINE_LAST				        = 0x00000800,
        TS_STATUS_LINE_ASK_SIZE			        = 0x00001000,
        TS_STATUS_LINE_BID_SIZE			        = 0x00002000,
        TS_STATUS_LINE_LOW_52_WEEK		        = 0x00004000,
        TS_STATUS_LINE_HIGH_52_WEEK		        = 0x00008000,
        TS_STATUS_LINE_CHANGE			        = 0x00010000,
        TS_STATUS_LINE_PERCENT_CHANGE	        = 0x00020000,
        TS_STATUS_LINE_LAST_SIZE		        = 0x00040000,
        TS_STATUS_LINE_TIMESTAMP		        = 0x00080000,

        // internal
        TS_STATUS_LINE_DIRECTON			        = 0x10000000
    }  

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SStatusLine
    {
        public int Date;
        public int Time;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public double Last;
        public Single TotalVolume;
        public double Ask;
        public double Bid;
        public double Prev;
        public Single OpenInterest;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SBarEx2
    {
        public Int64 Ticks;

        public double Open;
        public double High;
        public double Low;
        public double Close;

        public Single   UpVolume;
        public Single   DownVolume;
        public Single   UnchangedVolume;
        public Single   TotalVolume;

        public Single   UpTicks;
        public Single   DownTicks;
        public Single   UnchangedTicks;
        public Single   TotalTicks;

        public Int32    Status;
        public Single   OpenInterest;
    }

    public enum PriceScaleCodes
    {
        BASECODE_A = 'a',
        BASECODE_B = 'b',
        BASECODE_C = 'c',
        BASECODE_D = 'd',
        BASECODE_E = 'e',
        BASECODE_F = 'f',
        BASECODE_G = 'g',
        BASECODE_H = 'h',
        BASECODE_I = 'i',
        BASECODE_J = 'j',
        BASECODE_K = 'k',
        BASECODE_L = 'l',
        BASECODE_M = 'm',
        BASECODE_N = 'n',
        BASECODE_O = 'o',
        BASECODE_P = 'p',
        BASECODE_Q = 'q',
        BASECODE_R = 'r',
        BASECODE_S = 's',
        BASECODE_T = 't',
        BASECODE_U = 'u',
        BASECODE_V = 'v',
        BASECODE_W = 'w',
        BASECODE_X = 'x',
        BASECODE_Y = 'y',
    }

    public enum Field
    {
        eF_BID			= 200,
        eF_TRADE		= 201,
        eF_ASK			= 202,
    }

    [Flags]
    public enum E_DOMFlag
    {
        DOMAsk		    = 0x0001,
        DOMAskSize	    = 0x0002,
        DOMAskTime	    = 0x0004,
        DOMBid		    = 0x0008,
        DOMBidSize	    = 0x0010,
        DOMBidTime 	    = 0x0020,
        DOMRowID	    = 0x00040,
        DOMBestAsk	    = 0x00080,
        DOMBestBid	    = 0x00100,
        DOMLast		    = 0x00200,
        DOMLastSize	    = 0x00400
    }
}
