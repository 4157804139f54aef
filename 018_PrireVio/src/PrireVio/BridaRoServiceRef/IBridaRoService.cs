using System;
using System.Linq;
using System.ServiceModel;

namespace PrireVio.BridaRoServiceRef
{
    [ServiceContract(ConfigurationName = "BridaRoServiceRef.IBridaRoService", CallbackContract = typeof(IBridaRoServiceCallback))]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public interface IBridaRoService
    {
        //Client Registration
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/Register", ReplyAction = "http://tempuri.org/IBridaRoService/RegisterResponse")]
        void Register(string clientID);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/UnRegister", ReplyAction = "http://tempuri.org/IBridaRoService/UnRegisterResponse")]
        void UnRegister(string clientID);

        //Functional Layer
        //Connection
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/Connect", ReplyAction = "http://tempuri.org/IBridaRoService/ConnectResponse")]
        bool Connect(ConnectionParams connParams);


        //Advance
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/AccountsList", ReplyAction = "http://tempuri.org/IBridaRoService/AccountsListResponse")]
        string[] AccountsList();

        //Adds
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/PlaceOrder", ReplyAction = "http://tempuri.org/IBridaRoService/PlaceOrderResponse")]
        int PlaceOrder(string symbol, string account, Order order);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/CancelOrder", ReplyAction = "http://tempuri.org/IBridaRoService/CancelOrderResponse")]
        bool CancelOrder(int id);

        //Tickers to hash and hash to ticker
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/AddTicker", ReplyAction = "http://tempuri.org/IBridaRoService/AddTickerResponse")]
        void AddTicker(string hash, string ticker);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/SymbolByHash", ReplyAction = "http://tempuri.org/IBridaRoService/SymbolByHashResponse")]
        Symbol SymbolByHash(string hash);

        //Market subscription
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DataSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DataSubscribeResponse")]
        void DataSubscribe(Symbol symbol);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DataUnsubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DataUnsubscribeResponse")]
        void DataUnsubscribe(Symbol symbol);

        //History
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/HistorySubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/HistorySubscribeResponse")]
        void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo);

        //DOM
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DOMSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DOMSubscribeResponse")]
        void DOMSubscribe(int id, Symbol symbol);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DOMUnsubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DOMUnsubscribeResponse")]
        void DOMUnsubscribe(int id);

        //Searching Symbols
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/SearchSymbols", ReplyAction = "http://tempuri.org/IBridaRoService/SearchSymbolsResponse")]
        void SearchSymbols(string pattern);

        //updates subscription
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/MarketPositionUpdatesSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/MarketPositionUpdatesSubscribeResponse")]
        void MarketPositionUpdatesSubscribe(string account);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OrderUpdatesSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/OrderUpdatesSubscribeResponse")]
        void OrderUpdatesSubscribe(string account);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/BalanceUpdatesSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/BalanceUpdatesSubscribeResponse")]
        void BalanceUpdatesSubscribe(string account);
    }

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public interface IBridaRoServiceCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/BridaRoInfo")]
        void BridaRoInfo(int code, int addressee, string info);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnConnectionState")]
        void OnConnectionState(int state);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnOrderState")]
        void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice, int state);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnRealTime")]
        void OnRealTime(RTTick tick);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnStatusLine")]
        void OnStatusLine(SLData tick);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnHistoryTicks")]
        void OnHistoryTicks(int reqID, HTick[] ticks);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnHistoryBars")]
        void OnHistoryBars(int reqID, HBar[] bars);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnSymbolSearch")]
        void OnSymbolSearch(string pattern, Symbol[] symbols);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnDOM")]
        void OnDOM(int id, DOMData data);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnBalance")]
        void OnBalance(string account, double balance);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnPosition")]
        void OnPosition(string account, string symbol_hash, int quantity, double avg_price);
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IBridaRoService/OnPositionPL")]
        void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
}
