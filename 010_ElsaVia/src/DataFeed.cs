/*
 * Declares the contracts through which connection state and market data flow. An
 * IConnectionManager reports connects and drops by raising EConnChange with a TConnectionChange
 * that carries the new state and a connection id. Data consumers implement IDataSink, which names
 * the field and instrument they want and receives session-close and error notices. IRTDataSink
 * adds live tick, bar, status-line and depth callbacks, IHDataSink adds history arrays, and
 * ITransaction adds an id, parameters and disposal. Small value structs carry parameters, and
 * SymbolType gives a numeric code for each symbol and record kind.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ElsaVia;
using ElsaVia.fenviviaBase;
using ElsaVia.SymbolInfos;
using Microsoft.Win32;
using IxteTo.DataFeeds;
using Error = System.Exception;

namespace ElsaVia
{
    #region Support Types
    
    public delegate void TConnectionChange(bool _connected, int _connectionID);    
      
    #endregion

    public interface IConnectionManager
    {
        void Connect();
        void Connect(int _id);
        bool IsConnected { get; }
        event TConnectionChange EConnChange;
    }

    #region DataFeedBase
    
    #region Data Transaction
    internal interface ICallBackChannell
    {
        void Post(Utils.DCall _delegate);
    }

    internal interface IDataSink
    {
        Field Field { get; }
        Instrument Symbol { get; }
        void OnCloseSession();
        void OnError();
        bool IsMinuteBar { get; }
        bool IsSSLData { get; }
        bool NeedCloseSession { get; }
    }

    /// <summary>
    /// Redeclares Symbol and so hides IDataSink.Symbol; one public property on an implementing
    /// class satisfies both, while explicit implementations would need two.
    /// </summary>
    internal interface ITransaction : IDataSink, IDisposable
    {
        Instrument Symbol { get; }
        bool IsRTTransaction { get; }
        int Id { get; }
        TransactionParams TransParams { get; }
    }

    internal interface IRTDataSink : IDataSink
    {
        void OnRTData(STick _tick);
        void OnRTData(STick[] _ticks);
        void OnRTData(SBar _bar);
        void OnRTData(SBar[] _bar);
        void OnStatusLine(SStatusLine _ssline, int _mask);
        /// <summary>
        /// Sits beside the typed overload that takes an SStatusLine and a mask, so every
        /// implementer has to provide both.
        /// </summary>
        void OnStatusLine(object _ssline);
        void OnDOMData(kwTallaLio64ProxyInterop.SDOMRow[] _domdata);
    }

    internal interface IHDataSink : IDataSink
    {
        void OnHData(STick[] _bar);
        void OnHData(SBar[] _bar);
        void OnHData(SBarEx[] _bar);
    }

 
    #endregion
   
    #endregion

    internal struct SMSSenderParams
    {
        public String ID_;
        public String PW_;
        public String Numbers_;
        public String Message_;
    }

    internal struct AlerterParams
    {
        public int _id;
        public String _lastSymbol;
        public DateTime _triggerDT;
        public DateTime _sessionCloseTime;
    }

    public enum ServerServiceType
    {
        MCDHistory = 0,
        QuotPoop = 1
    }
}

namespace ElsaVia.fenviviaBase
{
    /// <summary>
    /// Codes group by thousands: 1xxx stock, 2xxx index, 3xxx future and 4xxx option, and each
    /// group's status code ends in 990.
    /// </summary>
    internal enum SymbolType
    {
        StockRT = 1010,
        StockFixed = 1020,
        StockBA = 1050,
        StockStatus = 1990,
        IndexPrice = 2000,
        IndexOrder = 2010,
        IndexStatus = 2990,
        FutureRT = 3010,
        FutureBA = 3090,
        FutureOrder = 3040,
        FutureStatus = 3990,
        OptionRT = 4010,
        OptionBA = 4090,
        OptionOrder = 4040,
        OptionStatus = 4990,
    }
}
