// Stand-in for the LMAX .NET API (Com.Lmax.Api), written from its callers in 005, 012 and 014:
// the entry point, the session interface, the requests and the call-back delegates. There is no
// network: the session talks to an in-process market (Market.cs) where prices move, orders fill,
// positions and balances follow and history files are generated from the request.
using System;
using System.Collections.Generic;
using System.IO;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;

namespace Com.Lmax.Api
{
    public enum ProductType { Demo, Live }

    public enum TimeInForce { FillOrKill, ImmediateOrCancel, GoodForDay, GoodUntilCancelled }

    public delegate void OnLogin(ISession session);
    public delegate void OnSuccess();
    public delegate void OnFailure(FailureResponse failureResponse);
    public delegate void OnInstructionResponse(string instructionId);
    public delegate void OnSearchResponse(List<Com.Lmax.Api.OrderBook.Instrument> instruments, bool hasMoreResults);
    public delegate void OnUriResponse(Uri uri, BinaryReader reader);
    public delegate void OnException(Exception exception);
    public delegate void OnSessionDisconnected();
    public delegate void OnHeartbeatReceivedEvent(string token);
    public delegate void OnHistoricMarketDataEvent(string instructionId, List<Uri> uris);
    public delegate void OnOrderBookEvent(OrderBookEvent orderBookEvent);
    public delegate void OnOrderBookStatusEvent(OrderBookStatusEvent orderBookStatusEvent);
    public delegate void OnPositionEvent(PositionEvent positionEvent);
    public delegate void OnExecutionEvent(Execution execution);
    public delegate void OnOrderEvent(Com.Lmax.Api.Order.Order order);
    public delegate void OnRejectionEvent(InstructionRejectedEvent instructionRejected);
    public delegate void OnAccountStateEvent(AccountStateEvent accountState);

    public sealed class FailureResponse
    {
        public FailureResponse(bool isSystemFailure, string message) { IsSystemFailure = isSystemFailure; Message = message; }
        public bool IsSystemFailure { get; private set; }
        public string Message { get; private set; }
        public override string ToString() { return (IsSystemFailure ? "system failure: " : "failure: ") + Message; }
    }

    public interface ISubscriptionRequest { }

    public sealed class HeartbeatRequest
    {
        public HeartbeatRequest(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public sealed class LmaxApiOptions
    {
        public LmaxApiOptions(string productName) { ProductName = productName; }
        public string ProductName { get; private set; }
        public int DefaultConnectionLimit { get; set; }
        public TimeSpan DefaultResponceTimeOut { get; set; }
    }

    public sealed class LoginRequest
    {
        public LoginRequest(string username, string password, ProductType productType)
        {
            Username = username; Password = password; ProductType = productType;
        }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public ProductType ProductType { get; private set; }
    }

    public sealed class LmaxApi
    {
        private readonly string m_url;
        private readonly LmaxApiOptions m_options;

        public LmaxApi(string url, LmaxApiOptions options) { m_url = url; m_options = options; }

        /// <summary>Calls back synchronously: the session on a known user and password, else the failure.</summary>
        public void Login(LoginRequest loginRequest, OnLogin loginCallback, OnFailure failureCallback)
        {
            Market market = Market.For(m_url);
            Market.UserAccount account = market.Authenticate(loginRequest.Username, loginRequest.Password);
            if (null == account)
            {
                failureCallback(new FailureResponse(false, "Authentication failed for user " + loginRequest.Username));
                return;
            }
            loginCallback(new Session(market, account, m_options));
        }
    }

    public interface ISession
    {
        AccountDetails AccountDetails { get; }
        string Id { get; }
        string UserAgent { get; }

        event OnOrderBookEvent MarketDataChanged;
        event OnOrderBookStatusEvent OrderBookStatusChanged;
        event OnException EventStreamFailed;
        event OnSessionDisconnected EventStreamSessionDisconnected;
        event OnPositionEvent PositionChanged;
        event OnExecutionEvent OrderExecuted;
        event OnOrderEvent OrderChanged;
        event OnRejectionEvent InstructionRejected;
        event OnAccountStateEvent AccountStateUpdated;
        event OnHistoricMarketDataEvent HistoricMarketDataReceived;
        event OnHeartbeatReceivedEvent HeartbeatReceived;

        void Subscribe(ISubscriptionRequest subscriptionRequest, OnSuccess successCallback, OnFailure failureCallback);
        void PlaceMarketOrder(MarketOrderSpecification marketOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void PlaceLimitOrder(LimitOrderSpecification limitOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void PlaceClosingOrder(ClosingOrderSpecification closingOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void PlaceStopOrder(StopOrderSpecification stopOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void CancelOrder(CancelOrderRequest cancelOrderRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void AmendStops(AmendStopLossProfitRequest amendStopLossProfitRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void RequestAccountState(AccountStateRequest accountStateRequest, OnSuccess successCallback, OnFailure failureCallback);
        void RequestHistoricMarketData(IHistoricMarketDataRequest historicMarketDataRequest, OnSuccess successCallback, OnFailure failureCallback);
        void RequestHeartbeat(HeartbeatRequest heartbeatRequest, OnSuccess successCallback, OnFailure failureCallback);
        void SearchInstruments(SearchRequest searchRequest, OnSearchResponse searchCallback, OnFailure onFailure);
        void OpenUri(Uri uri, OnUriResponse uriCallback, OnFailure onFailure);
        void Start();
        void Stop();
        void Logout(OnSuccess successCallback, OnFailure onFailure);
    }
}
