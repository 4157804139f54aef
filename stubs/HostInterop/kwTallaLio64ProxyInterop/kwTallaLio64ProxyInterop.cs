// Stands in for the host platform's interop (kwTallaLio64ProxyInterop) that 010_ElsaVia calls: the log writer and the
// market-depth row with its operation. Only the members 010 calls or sets are declared.
using System;
using System.Runtime.InteropServices;

namespace kwTallaLio64ProxyInterop
{
    public interface ILogWriter
    {
        void Initialize(string Source, string Name);
        void LogText(string Text);
    }

    public enum EDOMOperation
    {
        New = 0,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SDOMRow
    {
        public int Id;
        public EDOMOperation Operation;
        public int Flags;
        [MarshalAs(UnmanagedType.BStr)]
        public string MarketMaker;
        public double Ask;
        public float AskSize;
        public DateTime AskTime;
        public double BestAsk;
        public double Bid;
        public float BidSize;
        public DateTime BidTime;
        public double BestBid;
        public double Last;
        public float LastSize;
    }
}
