// Stands in for the OEC vendor API's client (OEC.API.OECClient) that 008_PRILEDEX calls: a session with the in-process
// broker and market of Market.cs. Connect captures the caller's SynchronizationContext and every event is posted there
// (answers to requests arrive after the request returns); Disconnect raises OnDisconnected before it returns.
using System;
using System.Collections.Generic;
using System.Threading;
using OEC.Data;

namespace OEC.API
{
    public delegate void OnLoginCompleteEvent();
    public delegate void OnDisconnectedEvent(bool Unexpected);
    public delegate void OnLoginFailedEvent(FailReason Reason);
    public delegate void OnPriceChangedEvent(Contract Contract, Price Price);
    public delegate void OnTicksReceivedEvent(Subscription Subscription, Ticks Ticks);
    public delegate void OnBarsReceivedEvent(Subscription Subscription, Bar[] Bars);
    public delegate void OnHistoryReceivedEvent(Subscription Subscription, Bar[] Bars);
    public delegate void OnErrorEvent(Exception ex);
    public delegate void OnContractsChangedEvent(BaseContract BaseContract);
    public delegate void OnSymbolLookupEvent(SymbolLookupCriteria Criteria, ContractList Contracts);
    public delegate void OnOrderFilledEvent(Order Order, Fill Fill);
    public delegate void OnOrderStateChangedEvent(Order Order, OrderState OldOrderState);
    public delegate void OnCommandUpdatedEvent(Order Order, Command Command);
    public delegate void OnPositionChangedEvent(Account Account, Position Position);
    public delegate void OnBalanceChangedEvent(Account Account, Currency Currency);
    public delegate void OnDOMChangedEvent(Contract Contract);
    public delegate void OnUserMessageEvent(User User, string Message);
    public delegate void OnUserStatusChangedEvent(User User);

    public class OECClient
    {
        static OECClient global;
        SynchronizationContext context;
        Timer marketTimer;
        bool connected;
        readonly HashSet<Contract> quotes = new HashSet<Contract>();
        readonly HashSet<Contract> depth = new HashSet<Contract>();
        readonly List<Subscription> live = new List<Subscription>();
        static readonly OrderList NoOrders = new OrderList();
        static readonly ContractGroupList NoGroups = new ContractGroupList();

        public event OnLoginCompleteEvent OnLoginComplete;
        public event OnDisconnectedEvent OnDisconnected;
        public event OnLoginFailedEvent OnLoginFailed;
        public event OnPriceChangedEvent OnPriceChanged;
        public event OnTicksReceivedEvent OnTicksReceived;
        public event OnBarsReceivedEvent OnBarsReceived;
        public event OnHistoryReceivedEvent OnHistoryReceived;
        public event OnErrorEvent OnError;
        public event OnContractsChangedEvent OnContractsChanged;
        public event OnSymbolLookupEvent OnSymbolLookupReceived;
        public event OnOrderFilledEvent OnOrderFilled;
        public event OnOrderStateChangedEvent OnOrderStateChanged;
        public event OnCommandUpdatedEvent OnCommandUpdated;
        public event OnPositionChangedEvent OnAvgPositionChanged;
        public event OnBalanceChangedEvent OnBalanceChanged;
        public event OnDOMChangedEvent OnDOMChanged;
        public event OnUserMessageEvent OnUserMessage;
        public event OnUserStatusChangedEvent OnUserStatusChanged;

        public static OECClient CreateInstance(bool remoting)
        {
            global = new OECClient();
            return global;
        }

        public static OECClient Global { get { return global; } }

        public string UUID { get; set; }

        /// <summary>This API runs in the caller's process; no other process hosts it.</summary>
        public bool RemoteHostingEnabled { get { return false; } }

        public bool ConnectionClosed { get { return !connected; } }

        public bool CompleteConnected { get { return connected; } }

        public AccountList Accounts { get; } = new AccountList();

        public OrderList Orders { get { return Accounts.Count > 0 ? Accounts[0].OrderBook : NoOrders; } }

        public ContractGroupList ContractGroups { get { return connected ? Market.Instance.Groups : NoGroups; } }

        public void SetLoggingConfig(LoggingConfiguration config)
        {
            Log.Config = config;
        }

        public void Connect(string host, int port, string user, string password, bool useSSL)
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            Log.Write("Connect " + host + ":" + port + " user " + user);
            Post(delegate
            {
                Account account = Market.Instance.Login(user, password);
                if (account == null)
                {
                    Log.Write("Login failed: " + user);
                    if (OnLoginFailed != null) OnLoginFailed(FailReason.InvalidUserOrPassword);
                    return;
                }
                Accounts.Clear();
                Accounts.Add(account);
                connected = true;
                Market.Instance.Attach(this);
                marketTimer = new Timer(_ => Post(Market.Instance.Step), null, Market.StepMilliseconds, Market.StepMilliseconds);
                if (OnLoginComplete != null) OnLoginComplete();
            });
        }

        public void Disconnect()
        {
            if (!connected) return;
            connected = false;
            marketTimer.Dispose();
            Market.Instance.Detach(this);
            lock (Market.Instance.Sync)
            {
                quotes.Clear();
                depth.Clear();
                live.Clear();
            }
            Accounts.Clear();
            Log.Write("Disconnect");
            if (OnDisconnected != null) OnDisconnected(false);
        }

        public void Subscribe(Contract contract)
        {
            lock (Market.Instance.Sync) quotes.Add(contract);
            Post(delegate { if (OnPriceChanged != null) OnPriceChanged(contract, contract.CurrentPrice); });
        }

        public void Unsubscribe(Contract contract)
        {
            lock (Market.Instance.Sync) quotes.Remove(contract);
        }

        public void SubscribeDOM(Contract contract)
        {
            lock (Market.Instance.Sync) depth.Add(contract);
            Post(delegate { if (OnDOMChanged != null) OnDOMChanged(contract); });
        }

        public void UnsubscribeDOM(Contract contract)
        {
            lock (Market.Instance.Sync) depth.Remove(contract);
        }

        public Subscription SubscribeTicks(Contract contract, DateTime start)
        {
            return AddLive(Market.Instance.NewSubscription(contract, SubscriptionType.Ticks, start, DateTime.MaxValue, TimeSpan.Zero, true));
        }

        public Subscription SubscribeBars(Contract contract, DateTime start, TimeSpan interval)
        {
            return AddLive(Market.Instance.NewSubscription(contract, SubscriptionType.Bars, start, DateTime.MaxValue, interval, true));
        }

        Subscription AddLive(Subscription s)
        {
            lock (Market.Instance.Sync) live.Add(s);
            return s;
        }

        public void CancelSubscription(Subscription subscription)
        {
            lock (Market.Instance.Sync) live.Remove(subscription);
        }

        /// <summary>History between two times: ticks, bars of <paramref name="count"/> minutes, or daily bars.</summary>
        public Subscription RequestBars(Contract contract, DateTime start, DateTime end, SubscriptionType type, int count)
        {
            TimeSpan interval = type == SubscriptionType.DailyBars ? TimeSpan.FromDays(1) : TimeSpan.FromMinutes(Math.Max(count, 1));
            Subscription s = Market.Instance.NewSubscription(contract, type, start, end, interval, false);
            Post(delegate
            {
                if (type == SubscriptionType.Ticks)
                {
                    Ticks ticks = Market.Instance.HistoryTicks(contract, start, end);
                    if (OnTicksReceived != null) OnTicksReceived(s, ticks);
                }
                else
                {
                    Bar[] bars = Market.Instance.HistoryBars(contract, start, end, interval);
                    if (OnBarsReceived != null) OnBarsReceived(s, bars);
                }
            });
            return s;
        }

        public void SymbolLookup(SymbolLookupCriteria criteria)
        {
            ContractList found = Market.Instance.Lookup(criteria);
            Post(delegate { if (OnSymbolLookupReceived != null) OnSymbolLookupReceived(criteria, found); });
        }

        public void RequestContracts(BaseContract baseContract)
        {
            Post(delegate { if (OnContractsChanged != null) OnContractsChanged(baseContract); });
        }

        public OrderDraft CreateDraft()
        {
            return new OrderDraft();
        }

        public ModifyOrderDraft CreateDraft(Order order)
        {
            if (order.IsFinalState) throw new InvalidOperationException("Order " + order.ID + " is " + order.CurrentState);
            return new ModifyOrderDraft { Order = order, Quantity = order.Quantity, Type = order.Type, Price = order.Price, Price2 = order.Price2 };
        }

        public Order SendOrder(OrderDraft draft)
        {
            return Market.Instance.Send(draft, null);
        }

        public Order[] SendOCOOrders(OrderDraft[] drafts)
        {
            List<Order> group = new List<Order>();
            foreach (OrderDraft d in drafts) Market.Instance.Send(d, group);
            return group.ToArray();
        }

        public Order ModifyOrder(ModifyOrderDraft draft)
        {
            Market.Instance.Request(draft.Order, CommandType.Modify, draft);
            return draft.Order;
        }

        public void CancelOrder(Order order)
        {
            Market.Instance.Request(order, CommandType.Cancel, null);
        }

        internal void Post(Action action)
        {
            SynchronizationContext c = context;
            if (c != null) c.Post(_ => action(), null);
        }

        /// <summary>Called by the market, under its lock, after each move of a contract's price.</summary>
        internal void OnMarket(Contract contract, Market.Trade trade)
        {
            if (quotes.Contains(contract))
                Post(delegate { if (OnPriceChanged != null) OnPriceChanged(contract, contract.CurrentPrice); });
            if (depth.Contains(contract))
                Post(delegate { if (OnDOMChanged != null) OnDOMChanged(contract); });
            if (trade == null) return;
            foreach (Subscription s in live)
            {
                if (s.Contract != contract) continue;
                if (s.Type == SubscriptionType.Ticks)
                {
                    Ticks ticks = new Ticks { Timestamps = new[] { trade.Time }, Prices = new[] { trade.Price }, Volumes = new[] { trade.Volume } };
                    Post(delegate { if (OnTicksReceived != null) OnTicksReceived(s, ticks); });
                    continue;
                }
                DateTime start = new DateTime(trade.Time.Ticks - trade.Time.Ticks % s.Interval.Ticks, trade.Time.Kind);
                Bar b = s.CurrentBar;
                if (b == null || b.Timestamp != start)
                    s.CurrentBar = b = new Bar { Timestamp = start, Open = trade.Price, High = trade.Price, Low = trade.Price, Close = trade.Price };
                else if (trade.Price > b.Close) { b.UpVolume += trade.Volume; b.UpTicks++; }
                else if (trade.Price < b.Close) { b.DownVolume += trade.Volume; b.DownTicks++; }
                b.High = Math.Max(b.High, trade.Price);
                b.Low = Math.Min(b.Low, trade.Price);
                b.Close = trade.Price;
                b.Volume += trade.Volume;
                Bar[] bars = { b.Copy() };
                Post(delegate { if (OnBarsReceived != null) OnBarsReceived(s, bars); });
            }
        }

        // Order events are counted until delivered: the market leaves the order alone meanwhile (see Market.Work).
        void PostOrderEvent(Order order, Action action)
        {
            Interlocked.Increment(ref order.Undelivered);
            Post(delegate
            {
                try { action(); }
                finally { Interlocked.Decrement(ref order.Undelivered); }
            });
        }

        internal void RaiseOrderState(Order order, OrderState old)
        {
            PostOrderEvent(order, delegate { if (OnOrderStateChanged != null) OnOrderStateChanged(order, old); });
        }

        internal void RaiseCommand(Order order, Command command)
        {
            PostOrderEvent(order, delegate { if (OnCommandUpdated != null) OnCommandUpdated(order, command); });
        }

        internal void RaiseFill(Order order, Fill fill, Position position)
        {
            PostOrderEvent(order, delegate
            {
                if (OnOrderFilled != null) OnOrderFilled(order, fill);
                if (OnAvgPositionChanged != null) OnAvgPositionChanged(order.Account, position);
                if (OnBalanceChanged != null) OnBalanceChanged(order.Account, order.Account.TotalBalance.Currency);
            });
        }
    }
}
