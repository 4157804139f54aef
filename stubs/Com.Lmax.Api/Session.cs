// Stand-in for the LMAX .NET API session (Com.Lmax.Api.ISession): requests go to the in-process
// market (Market.cs); events are queued and delivered by Start(), which blocks the calling thread
// until Stop(), as the real session's event loop does. Each kind of event flows only after its
// subscription; subscribing to orders or positions first sends the current ones.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;
using ApiOrder = Com.Lmax.Api.Order.Order;

namespace Com.Lmax.Api
{
    internal sealed class Session : ISession
    {
        private readonly Market m_market;
        private readonly LmaxApiOptions m_options;
        private readonly BlockingCollection<Action> m_events = new BlockingCollection<Action>();
        private readonly HashSet<Type> m_subscriptions = new HashSet<Type>();
        private readonly HashSet<long> m_books = new HashSet<long>();
        private readonly string m_id = Guid.NewGuid().ToString("N");
        private volatile bool m_stopped, m_logged_out;

        public Session(Market market, Market.UserAccount account, LmaxApiOptions options)
        {
            m_market = market;
            Account = account;
            m_options = options;
            m_market.Attach(this);
        }

        internal Market.UserAccount Account { get; private set; }

        internal long[] Books { get { lock (m_books) return m_books.ToArray(); } }

        public AccountDetails AccountDetails { get { return new AccountDetails(Account.Id, Account.Username, Account.Currency); } }
        public string Id { get { return m_id; } }
        public string UserAgent { get { return null == m_options ? "" : m_options.ProductName; } }

        public event OnOrderBookEvent MarketDataChanged;
        public event OnOrderBookStatusEvent OrderBookStatusChanged;
        public event OnException EventStreamFailed;
        public event OnSessionDisconnected EventStreamSessionDisconnected;
        public event OnPositionEvent PositionChanged;
        public event OnExecutionEvent OrderExecuted;
        public event OnOrderEvent OrderChanged;
        public event OnRejectionEvent InstructionRejected;
        public event OnAccountStateEvent AccountStateUpdated;
        public event OnHistoricMarketDataEvent HistoricMarketDataReceived;
        public event OnHeartbeatReceivedEvent HeartbeatReceived;

        #region event delivery

        private bool Subscribed<T>() { lock (m_subscriptions) return m_subscriptions.Contains(typeof(T)); }

        private void Post(Action a)
        {
            if (!m_logged_out)
                m_events.Add(a);
        }

        internal void Raise(OrderBookEvent e) { Post(() => { var h = MarketDataChanged; if (null != h) h(e); }); }
        internal void Raise(Execution e) { if (Subscribed<ExecutionSubscriptionRequest>()) Post(() => { var h = OrderExecuted; if (null != h) h(e); }); }
        internal void Raise(ApiOrder o) { if (Subscribed<OrderSubscriptionRequest>()) Post(() => { var h = OrderChanged; if (null != h) h(o); }); }
        internal void Raise(PositionEvent p) { if (Subscribed<PositionSubscriptionRequest>()) Post(() => { var h = PositionChanged; if (null != h) h(p); }); }
        internal void Raise(AccountStateEvent s) { if (Subscribed<AccountSubscriptionRequest>()) Post(() => { var h = AccountStateUpdated; if (null != h) h(s); }); }
        private void Raise(InstructionRejectedEvent r) { Post(() => { var h = InstructionRejected; if (null != h) h(r); }); }

        /// <summary>Delivers the queued events on the calling thread until Stop().</summary>
        public void Start()
        {
            m_stopped = false;
            while (!m_stopped)
            {
                Action a;
                if (!m_events.TryTake(out a, 100))
                    continue;
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    var h = EventStreamFailed;
                    if (null != h) h(e);
                }
            }
        }

        public void Stop()
        {
            m_stopped = true;
        }

        public void Logout(OnSuccess successCallback, OnFailure onFailure)
        {
            if (!LoggedIn(onFailure)) return;
            m_logged_out = true;
            m_market.Detach(this);
            successCallback();
        }

        private bool LoggedIn(OnFailure onFailure)
        {
            if (m_logged_out)
                onFailure(new FailureResponse(true, "session " + m_id + " is logged out"));
            return !m_logged_out;
        }

        #endregion

        public void Subscribe(ISubscriptionRequest subscriptionRequest, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            var book = subscriptionRequest as OrderBookSubscriptionRequest;
            if (null != book)
            {
                if (!m_market.Exists(book.InstrumentId))
                {
                    failureCallback(new FailureResponse(false, "unknown instrument " + book.InstrumentId));
                    return;
                }
                lock (m_books) m_books.Add(book.InstrumentId);
                successCallback();
                Post(() => { var h = OrderBookStatusChanged; if (null != h) h(new OrderBookStatusEvent(book.InstrumentId, "Opened")); });
                return;
            }
            lock (m_subscriptions) m_subscriptions.Add(subscriptionRequest.GetType());
            successCallback();
            if (subscriptionRequest is OrderSubscriptionRequest)
                foreach (var o in m_market.WorkingOrders(Account)) Raise(o);
            if (subscriptionRequest is PositionSubscriptionRequest)
                foreach (var p in m_market.Positions(Account)) Raise(p);
        }

        private void Place(ApiOrder o, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            instructionCallback(o.InstructionId);
            string reason = m_market.Place(this, o);
            if (null != reason)
                Raise(new InstructionRejectedEvent(o.InstructionId, Account.Id, o.InstrumentId, reason));
        }

        public void PlaceMarketOrder(MarketOrderSpecification s, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(new ApiOrder { InstructionId = s.InstructionId, InstrumentId = s.InstrumentId, OrderType = OrderType.Market, Quantity = s.Quantity, TimeInForce = s.TimeInForce },
                instructionCallback, failureCallback);
        }

        public void PlaceLimitOrder(LimitOrderSpecification s, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(new ApiOrder { InstructionId = s.InstructionId, InstrumentId = s.InstrumentId, OrderType = OrderType.Limit, Quantity = s.Quantity, TimeInForce = s.TimeInForce, LimitPrice = s.Price },
                instructionCallback, failureCallback);
        }

        public void PlaceStopOrder(StopOrderSpecification s, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(new ApiOrder { InstructionId = s.InstructionId, InstrumentId = s.InstrumentId, OrderType = OrderType.Stop, Quantity = s.Quantity, TimeInForce = s.TimeInForce, StopPrice = s.StopPrice },
                instructionCallback, failureCallback);
        }

        public void PlaceClosingOrder(ClosingOrderSpecification s, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(new ApiOrder { InstructionId = s.InstructionId, OriginalInstructionId = s.OriginalInstructionId, InstrumentId = s.InstrumentId, OrderType = OrderType.MarketClose,
                Quantity = s.Quantity, TimeInForce = TimeInForce.ImmediateOrCancel }, instructionCallback, failureCallback);
        }

        public void CancelOrder(CancelOrderRequest r, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            instructionCallback(r.InstructionId);
            string reason = m_market.Cancel(this, r.OriginalInstructionId, r.InstrumentId);
            if (null != reason)
                Raise(new InstructionRejectedEvent(r.InstructionId, Account.Id, r.InstrumentId, reason));
        }

        public void AmendStops(AmendStopLossProfitRequest r, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            instructionCallback(r.InstructionId);
            string reason = m_market.AmendStops(this, r);
            if (null != reason)
                Raise(new InstructionRejectedEvent(r.InstructionId, Account.Id, r.InstrumentId, reason));
        }

        public void RequestAccountState(AccountStateRequest accountStateRequest, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            successCallback();
            Raise(m_market.State(Account, Market.NowMs));
        }

        public void RequestHistoricMarketData(IHistoricMarketDataRequest request, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            if (!m_market.Exists(request.InstrumentId) || request.From > request.To)
            {
                failureCallback(new FailureResponse(false, string.Format("bad history request for {0} [{1}, {2}]", request.InstrumentId, request.From, request.To)));
                return;
            }
            successCallback();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var uris = new List<Uri> { m_market.History(request) };
                if (Subscribed<HistoricMarketDataSubscriptionRequest>())
                    Post(() => { var h = HistoricMarketDataReceived; if (null != h) h(request.InstructionId.ToString(System.Globalization.CultureInfo.InvariantCulture), uris); });
            });
        }

        public void RequestHeartbeat(HeartbeatRequest heartbeatRequest, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!LoggedIn(failureCallback)) return;
            successCallback();
            Post(() => { var h = HeartbeatReceived; if (null != h) h(heartbeatRequest.Token); });
        }

        public void SearchInstruments(SearchRequest searchRequest, OnSearchResponse searchCallback, OnFailure onFailure)
        {
            if (!LoggedIn(onFailure)) return;
            bool more;
            var found = m_market.Search(searchRequest.QueryString, searchRequest.OffsetInstrumentId, out more);
            searchCallback(found, more);
        }

        public void OpenUri(Uri uri, OnUriResponse uriCallback, OnFailure onFailure)
        {
            if (!LoggedIn(onFailure)) return;
            if (!uri.IsFile || !File.Exists(uri.LocalPath))
            {
                onFailure(new FailureResponse(false, "no such resource " + uri));
                return;
            }
            using (var reader = new BinaryReader(File.OpenRead(uri.LocalPath)))
                uriCallback(uri, reader);
        }
    }
}
