/*
 * Declares a WCF duplex service contract: clients call these operations, and the service reaches
 * them through the IBridaRoCallbacks contract named in the attribute. Several operations return
 * void, so any results they produce can only reach the client over that callback channel.
 */
using System;
using System.ServiceModel;

namespace DalbeVia
{
    /// <summary>
    /// Setting CallbackContract makes the contract duplex, so it must be hosted on a binding that
    /// supports callbacks, such as NetTcpBinding or WSDualHttpBinding.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IBridaRoCallbacks))]
    public interface IBridaRoService
    {
        [OperationContract]
        void Register(string clientID);

        [OperationContract]
        void UnRegister(string clientID);

        [OperationContract]
        bool Connect(ConnectionParams connParams);

        [OperationContract]
        string[] AccountsList();

        /// <summary>
        /// Returns an int, the same type CancelOrder takes as its id.
        /// </summary>
        [OperationContract]
        int PlaceOrder(
            string symbol,
            string account,
            Order order
        );

        [OperationContract]
        bool CancelOrder(int id);

        [OperationContract]
        void AddTicker(string hash, string ticker);

        [OperationContract]
        Symbol SymbolByHash(string hash);

        [OperationContract]
        void DataSubscribe(Symbol symbol);

        [OperationContract]
        void DataUnsubscribe(Symbol symbol);

        [OperationContract]
        void HistorySubscribe(
            Symbol symbol,
            int id,
            int res,
            int resSize,
            DateTime from,
            DateTime to,
            string sessTZinfo);

        /// <summary>
        /// The caller supplies the id, and DOMUnsubscribe takes only that id, not the symbol.
        /// </summary>
        [OperationContract]
        void DOMSubscribe(int id, Symbol symbol);

        [OperationContract]
        void DOMUnsubscribe(int id);

        [OperationContract]
        void SearchSymbols(string pattern);

        [OperationContract]
        void MarketPositionUpdatesSubscribe(string account);

        [OperationContract]
        void OrderUpdatesSubscribe(string account);

        [OperationContract]
        void BalanceUpdatesSubscribe(string account);
    }
}
