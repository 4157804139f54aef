// Stands in for the OEC vendor API's objects (OEC.API): contracts and prices, subscriptions and history, accounts,
// balances and positions, orders, drafts, fills, commands and states; the members 008_PRILEDEX calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OEC.Data;

namespace OEC
{
    /// <summary>The API's own log file.</summary>
    public static class Log
    {
        static StreamWriter writer;
        internal static API.LoggingConfiguration Config;

        public static void Start(string fileName)
        {
            lock (typeof(Log))
            {
                if (writer != null) writer.Dispose();
                writer = null;
                try { writer = new StreamWriter(fileName, true) { AutoFlush = true }; }
                catch (Exception) { }
            }
        }

        internal static void Write(string text)
        {
            lock (typeof(Log))
            {
                if (writer != null && (Config == null || Config.Level != API.LogLevel.None))
                    writer.WriteLine(DateTime.UtcNow.ToString("o") + " " + text);
            }
        }
    }
}

namespace OEC.API
{
    public enum LogLevel { None, ToFile }

    public class LoggingConfiguration
    {
        public LogLevel Level { get; set; }
        public TimeSpan DataFeedLoggingInterval { get; set; }
        public int DataFeedLogIndexNumber { get; set; }
    }

    public class Currency
    {
        public string Name { get; internal set; }
        public override string ToString() { return Name; }
    }

    public class Exchange
    {
        public string Name { get; internal set; }
        public override string ToString() { return Name; }
    }

    public class User { }

    public class ContractGroup
    {
        public string Name { get; internal set; }
        public List<BaseContract> BaseContracts { get; } = new List<BaseContract>();
        public override string ToString() { return Name; }
    }

    public class ContractGroupList : List<ContractGroup> { }

    /// <summary>Contracts by their key (<c>Contract.ToString()</c>).</summary>
    public class ContractList : Dictionary<string, Contract> { }

    public class BaseContract
    {
        public string Symbol { get; internal set; }
        public string Name { get; internal set; }
        public ContractKind ContractKind { get; internal set; }
        public ContractList Contracts { get; } = new ContractList();
        public override string ToString() { return Symbol; }
    }

    public class Contract
    {
        internal string Key;
        internal double BasePrice;
        public string Symbol { get { return Key; } }
        public string BaseSymbol { get { return BaseContract.Symbol; } }
        public string Name { get; internal set; }
        public BaseContract BaseContract { get; internal set; }
        public DateTime ExpirationDate { get; internal set; }
        public Exchange Exchange { get; internal set; }
        public Currency Currency { get; internal set; }
        public int PriceFormat { get; internal set; }
        public double TickSize { get; internal set; }
        public double ContractSize { get; internal set; }
        public float Strike { get; internal set; }
        public bool Put { get; internal set; }
        public Price CurrentPrice { get; } = new Price();
        public DOM DOM { get; } = new DOM();
        public override string ToString() { return Key; }

        internal double Round(double price)
        {
            return Math.Round(Math.Round(price / TickSize) * TickSize, Math.Max(PriceFormat, 0));
        }
    }

    public class Price
    {
        public double LastPrice { get; internal set; }
        public int LastVol { get; internal set; }
        public double AskPrice { get; internal set; }
        public int AskVol { get; internal set; }
        public double BidPrice { get; internal set; }
        public int BidVol { get; internal set; }
        public double OpenPrice { get; internal set; }
        public double HighPrice { get; internal set; }
        public double LowPrice { get; internal set; }
        public double Change { get; internal set; }
        public double ChangePercent { get; internal set; }
        public int TotalVol { get; internal set; }
        public DateTime LastDateTime { get; internal set; }
        public int OpenInterest { get; internal set; }
    }

    /// <summary>Depth of market: price levels from the best outwards.</summary>
    public class DOM
    {
        public double[] AskLevels { get; internal set; } = new double[0];
        public int[] AskSizes { get; internal set; } = new int[0];
        public string[] AskExchanges { get; internal set; } = new string[0];
        public double[] BidLevels { get; internal set; } = new double[0];
        public int[] BidSizes { get; internal set; } = new int[0];
        public string[] BidExchanges { get; internal set; } = new string[0];
        public DateTime LastUpdate { get; internal set; }
    }

    public class SymbolLookupCriteria
    {
        public int DesiredResultCount { get; set; }
        public string SearchText { get; set; }
        public ContractGroup ContractGroup { get; set; }
        public Exchange Exchange { get; set; }
        public SymbolLookupMode Mode { get; set; }
        public ContractKindList ContractKinds { get; } = new ContractKindList();
    }

    public class Subscription
    {
        public int ID { get; internal set; }
        public Contract Contract { get; internal set; }
        public SubscriptionType Type { get; internal set; }
        public DateTime Start { get; internal set; }
        public DateTime End { get; internal set; }
        public TimeSpan Interval { get; internal set; }
        public bool Updatable { get; internal set; }
        internal Bar CurrentBar;
    }

    public class Ticks
    {
        public DateTime[] Timestamps { get; internal set; }
        public double[] Prices { get; internal set; }
        public int[] Volumes { get; internal set; }
        public int[] Volumes32 { get { return Volumes; } }
    }

    public class Bar
    {
        public DateTime Timestamp { get; internal set; }
        public double Open { get; internal set; }
        public double High { get; internal set; }
        public double Low { get; internal set; }
        public double Close { get; internal set; }
        public long Volume { get; internal set; }
        public long Volume64 { get { return Volume; } }
        public long UpVolume { get; internal set; }
        public long DownVolume { get; internal set; }
        public int UpTicks { get; internal set; }
        public int DownTicks { get; internal set; }
        internal Bar Copy() { return (Bar)MemberwiseClone(); }
    }

    public class Account
    {
        internal double Cash;
        internal readonly OrderList OrderBook = new OrderList();
        public string Name { get; internal set; }
        public Balance TotalBalance { get; }
        public BalanceList Balances { get; } = new BalanceList();
        public PositionList AvgPositions { get; } = new PositionList();
        public PositionList DetailedPositions { get { return AvgPositions; } }

        internal Account(string name, double cash, Currency currency)
        {
            Name = name;
            Cash = cash;
            TotalBalance = new Balance(this, currency);
            Balances.Add(TotalBalance);
        }

        public override string ToString() { return Name; }
    }

    public class AccountList : List<Account>
    {
        public Account this[string name] { get { return Find(a => a.Name == name); } }
    }

    /// <summary>Cash, and the open P/L of the positions marked to the last price.</summary>
    public class Balance
    {
        readonly Account account;
        internal Balance(Account account, Currency currency) { this.account = account; Currency = currency; }
        public Currency Currency { get; }
        public double OpenPnL { get { return account.AvgPositions.Sum(p => p.CurrencyOTE); } }
        public double SettlePnL { get { return OpenPnL; } }
        public double NetLiquidatingValue { get { return account.Cash + OpenPnL; } }
    }

    public class BalanceList : List<Balance>
    {
        public Balance First { get { return this[0]; } }
    }

    public class PositionSide
    {
        public int Volume { get; internal set; }
        public double Price { get; internal set; }
    }

    public class Position
    {
        public Contract Contract { get; internal set; }
        public PositionSide Net { get; } = new PositionSide();
        public PositionSide Long { get { return Net.Volume > 0 ? Net : new PositionSide(); } }
        public PositionSide Short { get { return Net.Volume < 0 ? Net : new PositionSide(); } }
        public double CurrencyOTE
        {
            get { return Net.Volume == 0 ? 0 : (Contract.CurrentPrice.LastPrice - Net.Price) * Net.Volume * Contract.ContractSize; }
        }
    }

    public class PositionList : List<Position>
    {
        public Position this[Contract contract] { get { return Find(p => p.Contract == contract); } }
        public Position GetOpenPosition(Contract contract) { return this[contract]; }
    }

    public class Version
    {
        public static readonly DateTime MinimumStart = DateTime.MinValue;
        public static readonly DateTime MaximumEnd = DateTime.MaxValue;
        public double Price { get; internal set; }
        public double Price2 { get; internal set; }
    }

    public class Fill
    {
        public bool Active { get; internal set; }
        public string Comments { get; internal set; }
        public double Commission { get; internal set; }
        public double Price { get; internal set; }
        public int Quantity { get; internal set; }
        public DateTime Timestamp { get; internal set; }
    }

    public class FillList : List<Fill>
    {
        public int TotalQuantity { get { return this.Where(f => f.Active).Sum(f => f.Quantity); } }
        public double AvgPrice
        {
            get { int q = TotalQuantity; return q == 0 ? 0 : this.Where(f => f.Active).Sum(f => f.Price * f.Quantity) / q; }
        }
    }

    public class State
    {
        public OrderState OrderState { get; internal set; }
        public DateTime Timestamp { get; internal set; }
        public string Comments { get; internal set; }
    }

    public class StateList : List<State>
    {
        public State Current { get { return this[Count - 1]; } }
        public IEnumerable<State> Values { get { return this; } }
    }

    public class Command
    {
        public CommandType Type { get; internal set; }
        public CommandState State { get; internal set; }
        public string ResultComments { get; internal set; }
        internal ModifyOrderDraft Draft;
        public override string ToString() { return Type + " " + State; }
    }

    public class Order
    {
        internal List<Order> OcoGroup;
        internal Command Pending;
        internal bool Triggered;
        internal int Undelivered;
        public int ID { get; internal set; }
        public int TicketNumber { get; internal set; }
        public Account Account { get; internal set; }
        public Contract Contract { get; internal set; }
        public OrderSide Side { get; internal set; }
        public OrderType Type { get; internal set; }
        public OrderFlags Flags { get; internal set; }
        public int Quantity { get; internal set; }
        public double Price { get; internal set; }
        public double Price2 { get; internal set; }
        public string Comments { get; internal set; }
        public FillList Fills { get; } = new FillList();
        public StateList States { get; } = new StateList();
        public OrderState CurrentState { get { return States.Count > 0 ? States.Current.OrderState : OrderState.None; } }
        public bool IsFinalState
        {
            get { OrderState s = CurrentState; return s == OrderState.Filled || s == OrderState.Cancelled || s == OrderState.Rejected; }
        }
        public override string ToString()
        {
            return "#" + ID + " " + Side + " " + Quantity + " " + Contract + " " + Type + (Type == OrderType.Market ? "" : " " + Price);
        }
    }

    public class OrderList : Dictionary<int, Order> { }

    public class ModifyOrderDraft
    {
        internal Order Order;
        public int Quantity { get; set; }
        public OrderType Type { get; set; }
        public double Price { get; set; }
        public double Price2 { get; set; }

        public virtual OrderParts GetInvalidParts()
        {
            OrderParts parts = OrderParts.Undefined;
            if (Quantity <= 0) parts |= OrderParts.Quantity;
            if (Type != OrderType.Market && Price <= 0) parts |= OrderParts.Price;
            if (Type == OrderType.StopLimit && Price2 <= 0) parts |= OrderParts.Price2;
            return parts;
        }
    }

    public class OrderDraft : ModifyOrderDraft
    {
        public Account Account { get; set; }
        public Contract Contract { get; set; }
        public OrderSide Side { get; set; }
        public OrderFlags Flags { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Comments { get; set; }

        /// <summary>Drafts here carry no extended (exchange-specific) data, so there is nothing to clear.</summary>
        public void ClearExtData() { }

        public override OrderParts GetInvalidParts()
        {
            OrderParts parts = base.GetInvalidParts();
            if (Account == null) parts |= OrderParts.Account;
            if (Contract == null) parts |= OrderParts.Contract;
            return parts;
        }
    }
}
