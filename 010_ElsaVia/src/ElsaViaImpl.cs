using System;
using System.Collections.Generic;
using brireDexProxyInterop;
using ElsaVia.fenviviaBase;
using ElsaVia.SymbolInfos;
using IxteTo.DataFeeds;

namespace ElsaVia
{
    /// <summary>
    /// The data feed the host creates: two MPS quote connections (1: the Taiwan exchanges, 2: international futures),
    /// their history and real-time transactions, status lines, market depth and symbol lookup.
    /// </summary>
    public class ElsaViaImpl : ItsSupplier, ItsSupplierConnections, ItsSymbolListSupplier, ItsSupplierDOM, IDisposable
    {
        private const string m_Name = "ElsaVia";
        /// <summary>Taipei, no daylight saving: the time zone of the default exchange.</summary>
        private const string m_DefaultTimeZone = "-480,0,0,0,0,0:0:0.0,0,0,0,0,0:0:0.0";
        /// <summary>Monday to Friday 08:45-13:45 (minutes from Sunday 00:00).</summary>
        private const string m_DefaultSessions = "5:1965,2265,0,0,1;3405,3705,0,0,1;4845,5145,0,0,1;6285,6585,0,0,1;7725,8025,0,0,1;";

        private MPSCLib.AxMPSC m_mpsc1;
        private MPSCLib.AxMPSC m_mpsc2;
        private Logger m_logger;
        private readonly Dictionary<string, string> m_symbols = new Dictionary<string, string>();
        private ConnectionManager m_connector;
        private TransactionsPool m_pool;
        private ItsSupplierListener m_sink;
        private ItsSupplierListener2 m_sink2;
        private ItsSymbolListSupplierListener m_sym_list_sink;

        public ConnectionParams ConnectionSettings;
        internal Exchange Exchange;

        public ElsaViaImpl()
            : this(null)
        {
        }

        /// <param name="hostLogger">the host's ILogWriter</param>
        public ElsaViaImpl(object hostLogger)
        {
            m_mpsc1 = new MPSCLib.AxMPSC(1);
            m_mpsc2 = new MPSCLib.AxMPSC(2);
            m_logger = new Logger();
            m_logger.Initialize(m_Name, hostLogger);
            ConnectionSettings = ConnectionParams.LoadFromStorage();
            Exchange = new SessionExchange("TAIFEX", DateTime.UtcNow, DateTime.UtcNow.AddDays(1), m_DefaultTimeZone, new TradingSessions(m_DefaultSessions), 1);
            m_connector = new ConnectionManager(this, m_mpsc1, m_mpsc2, m_logger, m_symbols, null, null);
            m_pool = new TransactionsPool(m_mpsc1, m_mpsc2, m_connector, m_logger);
        }

        #region ItsSupplier
        public string Name { get { return m_Name; } }

        public int ConnectionsNumber { get { return 2; } }

        public void ShowProperties(int Datafeed)
        {
            Settings dialog = new Settings(ConnectionSettings);
            dialog.ShowDialog();
            dialog.Dispose();
            if (dialog.Params != ConnectionSettings)
            {
                ConnectionParams.SaveToStorage(dialog.Params);
                ConnectionSettings = dialog.Params;
                m_connector.ReSetConnection(0);
            }
        }

        public void AdviseConnectionsStatus(int Datafeed, object pSink)
        {
            m_connector.AddSink((ItsConnectionsListener)pSink);
        }

        public void UnadviseConnectionsStatus(int Datafeed, object pSink)
        {
            m_connector.RemoveSink((ItsConnectionsListener)pSink);
        }

        public void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal)
        {
            switch ((Resolution)_Resolution)
            {
                case Resolution.eR_TICK:
                case Resolution.eR_MINUTE:
                case Resolution.eR_DAY:
                    pVal = 1;
                    break;
                default:
                    pVal = 0;
                    break;
            }
        }

        public void GetResolutions(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                                   int _Category, int Exchange, string ExchangeName, out object Answer)
        {
            Answer = new uint[] { (uint)Resolution.eR_TICK, (uint)Resolution.eR_MINUTE, (uint)Resolution.eR_DAY };
        }

        public void Advise(object pSink)
        {
            m_sink = (ItsSupplierListener)pSink;
            m_sink2 = (ItsSupplierListener2)pSink;
            m_connector.Connect();
        }

        public void Unadvise()
        {
            Dispose();
        }

        public void Connect(int Datafeed)
        {
            m_connector.Connect(Datafeed);
        }

        public void Disconnect(int Datafeed)
        {
            m_connector.Disconnect(Datafeed);
        }

        /// <summary>
        /// History when the transaction ends before now (bars to its end), real time otherwise. The dates are the
        /// host's julian dates (UTC), the sessions and time zone the host's strings.
        /// </summary>
        public void AdviseTransaction(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                      int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                      string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime,
                                      string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
        {
            DateTime from = Utils.JulianDate2DateTime(StartDate, StartTime);
            DateTime to = Utils.JulianDate2DateTime(FinishDate, FinishTime);
            DateTime now = DateTime.UtcNow;
            Exchange exchange = new SessionExchange(ExchangeName, from, to, ExchangeTimeZoneInformation, new TradingSessions(Sessions), 1);
            Instrument symbol = FindInstrument(SymbolName, _Category, (Field)_Field, exchange);
            SupplierSink sink = new SupplierSink(m_sink, m_sink2, Channel(symbol));
            if (to <= now)
                new HTransactionParams(Id, symbol, (Resolution)_Resolution, from, to, sink, exchange).Add2Pool(m_pool);
            else
                new RTTransactionParams(Id, symbol, sink, to, (Resolution)_Resolution, exchange, ConnectionSettings.refresh).Add2Pool(m_pool);
        }

        public void UnadviseTransaction(int Id)
        {
            m_pool.RemoveTransaction(Id);
        }

        public void AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                     int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                     string ExchangeName, string _Sessions, string SessionsTimeZoneInformation)
        {
            DateTime now = DateTime.UtcNow;
            Exchange exchange = new SessionExchange(ExchangeName, now, now.AddDays(1), SessionsTimeZoneInformation, new TradingSessions(_Sessions), 2);
            Instrument symbol = FindInstrument(SymbolName, _Category, Field.eF_TRADE, exchange);
            new RTTransactionParams(Id, symbol, new SupplierSink((ItsStatusLineListener)m_sink, Channel(symbol)), now.AddDays(1),
                Resolution.eR_TICK, exchange, ConnectionSettings.refresh).Add2Pool(m_pool);
        }

        public void UnadviseStatusLine(int Id)
        {
            m_pool.RemoveTransaction(Id);
        }
        #endregion

        #region ItsSupplierDOM
        /// <summary>Five levels of bids and asks as the bid/ask broadcasts come.</summary>
        public void SubscribeDOM(object pSink, int TransactionId, string SymbolName, int Category, string ExchangeName,
                                 string Sessions, string ExchangeTimeZoneInformation)
        {
            DateTime now = DateTime.UtcNow;
            Exchange exchange = new SessionExchange(ExchangeName, now, now.AddDays(1), ExchangeTimeZoneInformation, new TradingSessions(Sessions), 3);
            Instrument symbol = FindInstrument(SymbolName, Category, Field.eF_BID, exchange);
            new RTTransactionParams(TransactionId, symbol, new SupplierSink((ItsDOMListener)pSink, Channel(symbol)), now.AddDays(1),
                Resolution.eR_TICK, exchange, ConnectionSettings.refresh).Add2Pool(m_pool);
        }

        public void UnsubscribeDOM(int TransactionId)
        {
            m_pool.RemoveTransaction(TransactionId);
        }
        #endregion

        #region ItsSymbolListSupplier
        public void AdviseSymbolList(object pSink)
        {
            m_sym_list_sink = (ItsSymbolListSupplierListener)pSink;
        }

        public void UnadviseSymbolList()
        {
            m_sym_list_sink = null;
        }

        /// <summary>Fields "Symbol", "Exchange" (none: any), "Category" (a SymbolCategory name): the matches in the downloaded lists.</summary>
        public void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues)
        {
            string[] fields = (string[])Fields;
            string[] values = (string[])FieldValues;
            int exchange = Array.IndexOf(fields, "Exchange");
            SymbolCategory category = SymbolCategory2String.FromString(values[Array.IndexOf(fields, "Category")]);
            SymbolInfo[] found = new SupplierSymbols(ConnectionSettings.client1, category)
                .Find(values[Array.IndexOf(fields, "Symbol")], exchange < 0 ? "EMPTY_VALUE" : values[exchange], category);
            if (found != null && found.Length > 0)
                m_sym_list_sink.DataChanged(Id, SymbolInfoPack.SymbolInfo2Bytes(found));
            else
                m_sym_list_sink.StatusChanged(Id, -1, "No Symbols");
        }

        public void UnadviseSymbolListTransaction(int Id)
        {
        }
        #endregion

        private Instrument FindInstrument(string name, int category, Field field, Exchange exchange)
        {
            lock (m_symbols)
                return Instrument.FromTSData(name, (SymbolCategory)category, field, exchange, new Dictionary<string, string>(m_symbols),
                    ConnectionSettings.IsMinFromTick, ConnectionSettings.client1);
        }

        private ICallBackChannell Channel(Instrument symbol)
        {
            return symbol.ConnectionID == 1 ? m_mpsc1 : m_mpsc2;
        }

        /// <summary>Disconnects first: the connection manager's status change goes to the pool, which must still be there.</summary>
        public void Dispose()
        {
            if (m_pool == null)
                return;
            m_connector.Disconnect(0);
            m_pool.Dispose();
            m_pool = null;
            m_connector.UnsubsribeAll();
            m_connector.Dispose();
            m_mpsc1.Dispose();
            m_mpsc2.Dispose();
            m_logger.Dispose();
            m_sink = null;
            m_sink2 = null;
        }
    }
}
