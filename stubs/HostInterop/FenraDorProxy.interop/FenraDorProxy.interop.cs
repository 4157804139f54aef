// Stands in for the host platform's data-feed interop (FenraDorProxy.interop) that 011_DORSANIX implements and calls:
// the supplier interfaces the data feed implements, the host's listener interfaces it calls back, the log writer,
// and the event, property and market-depth types. Only the members 011 implements or calls are declared.
using System;
using System.Runtime.InteropServices;

namespace FenraDorProxy.interop
{
    public enum tagSupplierEvent
    {
        se_DataChanged = 0,
        se_Complete = 1,
        se_Update = 2,
    }

    public enum tagSupplierProperties
    {
        sp_HistoryReverseOrder = 0,
    }

    public enum EDOMOperation
    {
        Update = 0,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SDOMRow
    {
        public EDOMOperation Operation;
        public int Flags;
        public double Ask;
        public float AskSize;
        public DateTime AskTime;
        public double BestAsk;
        public double Bid;
        public float BidSize;
        public DateTime BidTime;
        public double BestBid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SDOMRequest
    {
        public int TransactionId;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolName;
    }

    public interface ItsSupplier
    {
        void ShowProperties(int Datafeed);
        void AdviseConnectionsStatus(int Datafeed, object pSink);
        void UnadviseConnectionsStatus(int Datafeed, object pSink);
        void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal);
        void Advise(object pSink);
        void Unadvise();
        void AdviseTransaction(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                               int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                               string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime,
                               string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation);
        void UnadviseTransaction(int Id);
        void GetResolutions(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                            int _Category, int Exchange, string ExchangeName, out object Answer);
        void GetResolutionSizes(int Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                                int Category, int Resolution, int Exchange, string ExchangeName, out object Answer);
        void GetFields(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category,
                       int ResolutionSize, int _Resolution, int Exchange, string ExchangeName, out object Answer);
        void AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                              int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                              string ExchangeName, string _Sessions, string SessionsTimeZoneInformation);
        void UnadviseStatusLine(int Id);
        void IsProvideAddingSymbols(out int pVal);
        void DoAddingSymbols(int Datafeed, object Portfolio);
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
        void GetProperty(tagSupplierProperties Property, out object Value);
        string get_ConnectionName(int Index);
    }

    public interface ItsSupplierEx
    {
        void AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                           int Category, int ResolutionSize, int Resolution, int Field, int Exchange,
                           string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime,
                           string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation);
        void AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                            int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                            string ExchangeName, int FinishDate, int FinishTime, string Sessions,
                            string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation);
    }

    public interface ItsSymbolListSupplier
    {
        void AdviseSymbolList(object pSink);
        void UnadviseSymbolList();
        void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues);
        void UnadviseSymbolListTransaction(int Id);
        void IsAllSymbolsLookupSupported(string Category);
        void IsFilterFieldSupported(string Category, string Field);
        void IsFilterSupported(string Category, object Fields);
        void IsMaskLookupSupported(string Category);
        void IsShortSymbolNames(string _Category);
        void IsSymbolCategorySupported(string _Category);
    }

    public interface ItsSupplierDOM
    {
        void SubscribeDOM(object pSink, SDOMRequest DOMRequest);
        void UnsubscribeDOM(int TransactionId);
    }

    public interface IFenraDorIniter
    {
        void Initialize(object _host);
        void UnInitialize();
    }

    // the host's side

    public interface ItsSupplierListener
    {
        void Status(int Id, int Mode, int Date, int Time, int Status);
    }

    public interface ItsSupplierListener2
    {
        void OnEvent(int Id, tagSupplierEvent Event, object Data);
    }

    public interface ItsStatusLineListener
    {
        void StatusLine(int Id, object Data);
    }

    public interface ItsSymbolListSupplierListener
    {
        void DataChanged(int Id, object Data);
        void StatusChanged(int Id, int Status, string Message);
    }

    public interface ItsDOMListener
    {
        void UpdateDOM(int Id, SDOMRow[] Rows);
    }

    public interface ILogWriter
    {
        void Initialize(string Source, string Name);
        void LogText(string Text);
    }
}
