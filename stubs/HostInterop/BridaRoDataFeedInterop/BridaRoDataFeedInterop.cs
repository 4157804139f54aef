// Stands in for the host platform's data-feed COM interop as 019 CynoDor uses it: the supplier interfaces the plug-in
// implements, the listeners the host hands it, and the depth-of-market types. Only the members 019 implements or calls.
using System.Runtime.InteropServices;

namespace BridaRoDataFeedInterop
{
    // the supplier: what the host asks of a data feed
    public interface ItsSupplier
    {
        void IsProvideAddingSymbols(out int pVal);
        void DoAddingSymbols(int Datafeed, object Portfolio);
        void ShowProperties(int datafeed);
        void AdviseConnectionsStatus(int datafeed, object pSink);
        void UnadviseConnectionsStatus(int datafeed, object pSink);
        void IsProvide(int mode, int symbol, int category, int resolutionSize, int resolution, int field, out int pVal);
        void Advise(object pSink);
        void Unadvise();
        void AdviseTransaction(int id, int datafeed, int symbol, string symbolName, string description, int category,
            int resolutionSize, int resolution, int field, int exchange, string exchangeName, int startDate, int startTime,
            int finishDate, int finishTime, string sessions, string sessionsTimeZoneInformation, string exchangeTimeZoneInformation);
        void UnadviseTransaction(int id);
        void GetResolutions(int mode, int datafeed, int symbol, string symbolName, string description, int category,
            int exchange, string exchangeName, out object answer);
        void GetResolutionSizes(int mode, int datafeed, int symbol, string symbolName, string description, int category,
            int resolution, int exchange, string exchangeName, out object answer);
        void GetFields(int mode, int datafeed, int symbol, string symbolName, string description, int category,
            int resolutionSize, int resolution, int exchange, string exchangeName, out object answer);
        void AdviseStatusLine(int id, int datafeed, int symbol, string symbolName, string description, int category,
            int resolutionSize, int resolution, int field, int exchange, string exchangeName, string sessions,
            string sessionsTimeZoneInformation);
        void UnadviseStatusLine(int id);
        int CanSaveToStorage();
        int CanReadFromStorage();
        string Name { get; }
        string ShortName { get; }
        string Description { get; }
        string Version { get; }
        string Vendor { get; }
        int ConnectionsNumber { get; }
        int ProvideStatusLine { get; }
        int IsAscDataFeed { get; }
        string get_ConnectionName(int Index);
    }

    public interface ItsSupplierDOM
    {
        void SubscribeDOM(object pSink, SDOMRequest DOMRequest);
        void UnsubscribeDOM(int TransactionId);
    }

    // the host's sink of one supplier: progress, data (packed bars/ticks), updates, completion, status lines
    public interface ItsSupplierListener
    {
        void Status(int id, int message, int date, int time, int progress);
        void DataChanged(int id, byte[] data);
        void Update(int id);
        void Complete(int id);
        void StatusLine(int id, byte[] data, int flags);
    }

    public interface ItsConnectionsListener
    {
        void Status(int date, int time, int connection, int status);
    }

    public interface ItsDOMListener
    {
        void UpdateDOM(int id, SDOMRow[] rows);
    }

    // the host's portfolio that the add-symbols dialog hands the chosen symbols to
    public interface IqmAddingSymbol
    {
        void AddSymbol(int Datafeed, string SymbolName, string Root, string Description, string Exchange, string SymbolType);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SDOMRequest
    {
        public int TransactionId;
        public string SymbolName;
        public string Description;
        public int Category;
        public string ExchangeName;
    }

    public enum EDOMOperation : int
    {
        DO_OVERRIDE = 0,
        DO_INSERT = 1,
        DO_DELETE = 2,
    }

    // the host's depth flags (the values of IxteTo.DataFeeds.E_DOMFlag)
    public enum EDOMRowFields : int
    {
        DO_ASK = 0x00000001,
        DO_ASK_SIZE = 0x00000002,
        DO_BID = 0x00000008,
        DO_BID_SIZE = 0x00000010,
        DO_ASK_LEVEL1 = 0x00000080,
        DO_BID_LEVEL1 = 0x00000100,
        DO_LAST = 0x00000200,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SDOMRow
    {
        public int Id;
        public string MarketMaker;
        public EDOMOperation Operation;
        public int bDepthL2;
        public int Flags;
        public double Ask;
        public int AskSize;
        public double Bid;
        public int BidSize;
        public double BestAsk;
        public double BestBid;
        public double Last;
    }
}
