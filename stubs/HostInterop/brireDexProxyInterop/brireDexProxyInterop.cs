// Stands in for the host platform's data-feed interop (brireDexProxyInterop) that 010_ElsaVia implements and calls:
// the supplier interfaces ElsaViaImpl implements, the host's listener interfaces it calls back and the supplier event.
// Only the members 010 implements or calls are declared.
namespace brireDexProxyInterop
{
    public enum tagSupplierEvent
    {
        SE_DATACHG = 0,
        SE_COMPLETE = 1,
        SE_PULSE = 2,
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
        void AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                              int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                              string ExchangeName, string _Sessions, string SessionsTimeZoneInformation);
        void UnadviseStatusLine(int Id);
        string Name { get; }
        int ConnectionsNumber { get; }
    }

    /// <summary>Connect or disconnect one connection (1 or 2) of a multi-connection supplier.</summary>
    public interface ItsSupplierConnections
    {
        void Connect(int Datafeed);
        void Disconnect(int Datafeed);
    }

    public interface ItsSymbolListSupplier
    {
        void AdviseSymbolList(object pSink);
        void UnadviseSymbolList();
        void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues);
        void UnadviseSymbolListTransaction(int Id);
    }

    public interface ItsSupplierDOM
    {
        void SubscribeDOM(object pSink, int TransactionId, string SymbolName, int Category, string ExchangeName,
                          string Sessions, string ExchangeTimeZoneInformation);
        void UnsubscribeDOM(int TransactionId);
    }

    // the host's side

    public interface ItsConnectionsListener
    {
        void Status(int Date, int Time, int Reserved, int Status);
    }

    public interface ItsSupplierListener
    {
        void Status(int Id, int Mode, int Date, int Time, int Status);
        void Update(int Id);
        void StatusLine(int Id, object Data, int Mask);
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
        void UpdateDOM(int Id, kwTallaLio64ProxyInterop.SDOMRow[] Rows);
    }
}
