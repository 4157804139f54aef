/*
 * Packed structs with sequential layout and no padding, so field order and type fix each struct's
 * binary size and offsets. Bar.AsSBarEx fills SBarEx2, and RTTick.AsSTick gets an STick2 from
 * Utils.
 */
using System;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{

    /// <summary>
    /// Seven ints with no padding, 28 bytes; reordering fields changes the layout.
    /// </summary>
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

    /// <summary>
    /// With Pack = 1 the struct is 28 bytes: Ticks and Price take 8 each, and the three 4-byte
    /// fields follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STick2
    {
        public Int64    Ticks;
        public double   Price;

        public UInt32   Volume;
        public Int32    Status;
        public UInt32   Stub;
    }

    /// <summary>
    /// With Pack = 1 the struct is 80 bytes. Ticks holds DateTime.Ticks when filled by
    /// Bar.AsSBarEx, and Status precedes OpenInterest in memory.
    /// </summary>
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

}
