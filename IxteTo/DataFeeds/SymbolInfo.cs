/*
 * Describes one instrument as a fixed-size block of memory with no references, so the whole struct
 * can be copied as raw bytes: text fields are inline sbyte buffers, and the session data sits in
 * fourteen inline slots.
 */
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    /// <summary>
    /// Pack = 1 removes padding, so each offset is the sum of the sizes before it; e.g. strike
    /// starts at byte 186 (32+80+10+32+32).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SymbolInfo
    {
        public fixed sbyte root[32];
        public fixed sbyte description[80];
        public fixed sbyte secType[10];
        public fixed sbyte expiry[32];
        public fixed sbyte interval[32];
        public double strike;
        public fixed sbyte option_type[16];
        public fixed sbyte exchange[32];
        public fixed sbyte currency[10];
        public fixed sbyte symbol_name[32];
        public fixed sbyte market_name[32];
        /// <summary>
        /// A fixed buffer cannot have a struct element type, so the session slots are spelled out
        /// as separate fields.
        /// </summary>
        public SSessionInfo session0;
        public SSessionInfo session1;
        public SSessionInfo session2;
        public SSessionInfo session3;
        public SSessionInfo session4;
        public SSessionInfo session5;
        public SSessionInfo session6;
        public SSessionInfo session7;
        public SSessionInfo session8;
        public SSessionInfo session9;
        public SSessionInfo session10;
        public SSessionInfo session11;
        public SSessionInfo session12;
        public SSessionInfo session13;
        public int sessions_num;
        public int priceScale;
        public double pointValue;
        public double minMovement;
        public int dailyLimit;
        public fixed sbyte scusip[15];
        public fixed sbyte country[16];
    }
}
