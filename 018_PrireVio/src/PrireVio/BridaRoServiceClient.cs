/*
 * Acts as a typed WCF duplex proxy to the BridaRo service. Every method passes its arguments
 * unchanged to Channel and returns the service's answer. The void subscribe and search calls get
 * their data later through the IBridaRoServiceCallback implementation held in the
 * InstanceContext. That callback object must therefore stay alive as long as subscriptions are
 * active.
 */
using System;
using System.ServiceModel;
using PrireVio.BridaRoServiceRef;

namespace PrireVio
{
    /// <summary>
    /// Deriving from DuplexClientBase and also implementing IBridaRoService lets callers use the
    /// proxy itself as the contract.
    /// </summary>
    internal class BridaRoServiceClient : DuplexClientBase<IBridaRoService>, IBridaRoService
    {
        /// <summary>
        /// Takes the binding and address from the application configuration entry named for the
        /// contract.
        /// </summary>
        public BridaRoServiceClient(InstanceContext callbackCntx)
            : base(callbackCntx)
        {
        }

        /// <summary>
        /// Uses the given binding and address, with no configuration lookup.
        /// </summary>
        public BridaRoServiceClient(InstanceContext callbackCntx, System.ServiceModel.Channels.Binding binding, EndpointAddress address)
            : base(callbackCntx, binding, address)
        {
        }

        //Client Registration
        public void Register(string clientID)
        {
            // Each operation has a reply action and is not one-way, so every call blocks until the
            // service answers; service and channel errors surface as exceptions here.
            Channel.Register(clientID);
        }

        public void UnRegister(string clientID)
        {
            Channel.UnRegister(clientID);
        }

        //Connection
        public bool Connect(ConnectionParams connParams)
        {
            return Channel.Connect(connParams);
        }

        //Orders
        public int PlaceOrder(string symbol, string account, Order order)
        {
            // The int returned is the id that CancelOrder expects; order progress arrives through
            // OnOrderState, which also carries an int id.
            return Channel.PlaceOrder(symbol, account, order);
        }

        public bool CancelOrder(int id)
        {
            return Channel.CancelOrder(id);
        }

        public string[] AccountsList()
        {
            return Channel.AccountsList();
        }

        //Tickers to hash and hash to ticker
        public void AddTicker(string hash, string ticker)
        {
            Channel.AddTicker(hash, ticker);
        }

        public Symbol SymbolByHash(string hash)
        {
            return Channel.SymbolByHash(hash);
        }

        //Market subscription
        public void DataSubscribe(Symbol symbol)
        {
            // Returns before any data flows; ticks arrive through the real-time and status-line
            // callbacks.
            Channel.DataSubscribe(symbol);
        }

        public void DataUnsubscribe(Symbol symbol)
        {
            Channel.DataUnsubscribe(symbol);
        }

        //History
        public void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo)
        {
            // Bars or ticks come back through OnHistoryBars or OnHistoryTicks, each tagged with a
            // request id, so a caller can match replies to requests.
            Channel.HistorySubscribe(symbol, id, res, resSize, from, to, sessTZinfo);
        }

        //DOM
        public void DOMSubscribe(int id, Symbol symbol)
        {
            // The same id is used by DOMUnsubscribe and carried by each OnDOM callback.
            Channel.DOMSubscribe(id, symbol);
        }

        public void DOMUnsubscribe(int id)
        {
            Channel.DOMUnsubscribe(id);
        }

        //Searching Symbols
        public void SearchSymbols(string pattern)
        {
            // Matches come back through OnSymbolSearch together with the pattern, so several
            // searches can be in flight at once.
            Channel.SearchSymbols(pattern);
        }

        //updates subscription
        public void MarketPositionUpdatesSubscribe(string account)
        {
            Channel.MarketPositionUpdatesSubscribe(account);
        }

        public void OrderUpdatesSubscribe(string account)
        {
            Channel.OrderUpdatesSubscribe(account);
        }

        public void BalanceUpdatesSubscribe(string account)
        {
            Channel.BalanceUpdatesSubscribe(account);
        }
    }
}
