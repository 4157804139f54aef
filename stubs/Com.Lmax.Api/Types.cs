// Stand-in for the LMAX .NET API (Com.Lmax.Api): the request and event types of its sub-namespaces,
// with the members that 005, 012 and 014 call. The market in Market.cs builds and reads them.
using System;
using System.Collections.Generic;

namespace Com.Lmax.Api.Account
{
    public sealed class AccountDetails
    {
        public AccountDetails(long accountId, string username, string currency) { AccountId = accountId; Username = username; Currency = currency; }
        public long AccountId { get; private set; }
        public string Username { get; private set; }
        public string Currency { get; private set; }
    }

    public sealed class AccountStateEvent
    {
        public AccountStateEvent(long accountId, decimal balance, decimal availableFunds, decimal availableToWithdraw, decimal unrealisedProfitAndLoss, decimal margin)
        {
            AccountId = accountId; Balance = balance; AvailableFunds = availableFunds; AvailableToWithdraw = availableToWithdraw;
            UnrealisedProfitAndLoss = unrealisedProfitAndLoss; Margin = margin;
        }
        public long AccountId { get; private set; }
        public decimal Balance { get; private set; }
        public decimal AvailableFunds { get; private set; }
        public decimal AvailableToWithdraw { get; private set; }
        public decimal UnrealisedProfitAndLoss { get; private set; }
        public decimal Margin { get; private set; }
        public override string ToString() { return string.Format("AccountState {0}: balance {1}, unrealised {2}, margin {3}", AccountId, Balance, UnrealisedProfitAndLoss, Margin); }
    }

    public sealed class AccountStateRequest { }

    public sealed class AccountSubscriptionRequest : ISubscriptionRequest { }
}

namespace Com.Lmax.Api.Order
{
    public enum OrderType
    {
        Market, Limit, Stop, MarketClose, LimitClose, StopClose,
        MarketWithProtection, MarketWithProtectionClose, PeggedToMid, PeggedToMove, PeggedToPrimary,
    }

    /// <summary>Quantities are signed: positive buys, negative sells.</summary>
    public sealed class Order
    {
        public string InstructionId { get; internal set; }
        public string OriginalInstructionId { get; internal set; }
        public string OrderId { get; internal set; }
        public long InstrumentId { get; internal set; }
        public long AccountId { get; internal set; }
        public OrderType OrderType { get; internal set; }
        public TimeInForce TimeInForce { get; internal set; }
        public decimal Quantity { get; internal set; }
        public decimal FilledQuantity { get; internal set; }
        public decimal CancelledQuantity { get; internal set; }
        public decimal? LimitPrice { get; internal set; }
        public decimal? StopPrice { get; internal set; }
        public decimal? StopLossOffset { get; internal set; }
        public decimal? StopProfitOffset { get; internal set; }

        internal Order Copy() { return (Order)MemberwiseClone(); }

        public override string ToString()
        {
            return string.Format("Order {0} ({1}) {2} {3} qty {4} filled {5} cancelled {6} limit {7} stop {8}",
                OrderId, InstructionId, OrderType, InstrumentId, Quantity, FilledQuantity, CancelledQuantity, LimitPrice, StopPrice);
        }
    }

    public sealed class Execution
    {
        internal Execution(long executionId, decimal price, decimal quantity, decimal cancelledQuantity, Order order)
        {
            ExecutionId = executionId; Price = price; Quantity = quantity; CancelledQuantity = cancelledQuantity; Order = order;
        }
        public long ExecutionId { get; private set; }
        public decimal Price { get; private set; }
        public decimal Quantity { get; private set; }
        public decimal CancelledQuantity { get; private set; }
        public Order Order { get; private set; }
        public override string ToString() { return string.Format("Execution {0}: {1} @ {2}, cancelled {3}; {4}", ExecutionId, Quantity, Price, CancelledQuantity, Order); }
    }

    public sealed class MarketOrderSpecification
    {
        public MarketOrderSpecification(string instructionId, long instrumentId, decimal quantity, TimeInForce timeInForce)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; Quantity = quantity; TimeInForce = timeInForce;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public decimal Quantity { get; private set; }
        public TimeInForce TimeInForce { get; private set; }
    }

    public sealed class LimitOrderSpecification
    {
        public LimitOrderSpecification(string instructionId, long instrumentId, decimal price, decimal quantity, TimeInForce timeInForce)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; Price = price; Quantity = quantity; TimeInForce = timeInForce;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public decimal Price { get; private set; }
        public decimal Quantity { get; private set; }
        public TimeInForce TimeInForce { get; private set; }
    }

    public sealed class StopOrderSpecification
    {
        public StopOrderSpecification(string instructionId, long instrumentId, decimal stopPrice, decimal quantity, TimeInForce timeInForce)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; StopPrice = stopPrice; Quantity = quantity; TimeInForce = timeInForce;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public decimal StopPrice { get; private set; }
        public decimal Quantity { get; private set; }
        public TimeInForce TimeInForce { get; private set; }
    }

    /// <summary>Closes (part of) the position an earlier order opened, at the market.</summary>
    public sealed class ClosingOrderSpecification
    {
        public ClosingOrderSpecification(string instructionId, long instrumentId, string originalInstructionId, decimal quantity)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; OriginalInstructionId = originalInstructionId; Quantity = quantity;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public string OriginalInstructionId { get; private set; }
        public decimal Quantity { get; private set; }
    }

    public sealed class AmendStopLossProfitRequest
    {
        public AmendStopLossProfitRequest(long instrumentId, string instructionId, string originalInstructionId, decimal? stopLossOffset, decimal? stopProfitOffset)
        {
            InstrumentId = instrumentId; InstructionId = instructionId; OriginalInstructionId = originalInstructionId;
            StopLossOffset = stopLossOffset; StopProfitOffset = stopProfitOffset;
        }
        public long InstrumentId { get; private set; }
        public string InstructionId { get; private set; }
        public string OriginalInstructionId { get; private set; }
        public decimal? StopLossOffset { get; private set; }
        public decimal? StopProfitOffset { get; private set; }
    }

    public sealed class CancelOrderRequest
    {
        public CancelOrderRequest(string instructionId, long instrumentId, string originalInstructionId)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; OriginalInstructionId = originalInstructionId;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public string OriginalInstructionId { get; private set; }
    }

    public sealed class OrderSubscriptionRequest : ISubscriptionRequest { }

    public sealed class ExecutionSubscriptionRequest : ISubscriptionRequest { }
}

namespace Com.Lmax.Api.Reject
{
    public sealed class InstructionRejectedEvent
    {
        public InstructionRejectedEvent(string instructionId, long accountId, long instrumentId, string reason)
        {
            InstructionId = instructionId; AccountId = accountId; InstrumentId = instrumentId; Reason = reason;
        }
        public string InstructionId { get; private set; }
        public long AccountId { get; private set; }
        public long InstrumentId { get; private set; }
        public string Reason { get; private set; }
        public override string ToString() { return string.Format("InstructionRejected {0} (instrument {1}): {2}", InstructionId, InstrumentId, Reason); }
    }
}

namespace Com.Lmax.Api.Position
{
    public sealed class PositionEvent
    {
        public PositionEvent(long accountId, long instrumentId, decimal openQuantity, decimal openCost, decimal cumulativeCost)
        {
            AccountId = accountId; InstrumentId = instrumentId; OpenQuantity = openQuantity; OpenCost = openCost; CumulativeCost = cumulativeCost;
        }
        public long AccountId { get; private set; }
        public long InstrumentId { get; private set; }
        public decimal OpenQuantity { get; private set; }
        /// <summary>OpenQuantity * average price * the contract's unit price.</summary>
        public decimal OpenCost { get; private set; }
        public decimal CumulativeCost { get; private set; }
        public override string ToString() { return string.Format("Position {0}/{1}: {2}, cost {3}", AccountId, InstrumentId, OpenQuantity, OpenCost); }
    }

    public sealed class PositionSubscriptionRequest : ISubscriptionRequest { }
}

namespace Com.Lmax.Api.OrderBook
{
    public sealed class UnderlyingInfo
    {
        public UnderlyingInfo(string symbol, string assetClass) { Symbol = symbol; AssetClass = assetClass; }
        public string Symbol { get; private set; }
        public string AssetClass { get; private set; }
    }

    public sealed class ContractInfo
    {
        public ContractInfo(decimal contractSize, decimal unitPrice, string currency) { ContractSize = contractSize; UnitPrice = unitPrice; Currency = currency; }
        public decimal ContractSize { get; private set; }
        /// <summary>Value of a price move of 1.0 on one contract.</summary>
        public decimal UnitPrice { get; private set; }
        public string Currency { get; private set; }
    }

    public sealed class OrderBookInfo
    {
        public OrderBookInfo(decimal priceIncrement) { PriceIncrement = priceIncrement; }
        public decimal PriceIncrement { get; private set; }
    }

    public sealed class CalendarInfo
    {
        public CalendarInfo(DateTime? expiryTime, TimeSpan open, TimeSpan close, List<DayOfWeek> tradingDays, string timeZone)
        {
            ExpiryTime = expiryTime; Open = open; Close = close; TradingDays = tradingDays; TimeZone = timeZone;
        }
        public DateTime? ExpiryTime { get; private set; }
        public TimeSpan Open { get; private set; }
        public TimeSpan Close { get; private set; }
        public List<DayOfWeek> TradingDays { get; private set; }
        /// <summary>An IANA id: "Europe/London" or "America/New_York".</summary>
        public string TimeZone { get; private set; }
    }

    public sealed class Instrument
    {
        public Instrument(long id, string name, UnderlyingInfo underlying, ContractInfo contract, OrderBookInfo orderBook, CalendarInfo calendar)
        {
            Id = id; Name = name; Underlying = underlying; Contract = contract; OrderBook = orderBook; Calendar = calendar;
        }
        public long Id { get; private set; }
        public string Name { get; private set; }
        public UnderlyingInfo Underlying { get; private set; }
        public ContractInfo Contract { get; private set; }
        public OrderBookInfo OrderBook { get; private set; }
        public CalendarInfo Calendar { get; private set; }
        public override string ToString() { return Id + " " + Name; }
    }

    public sealed class PricePoint
    {
        public PricePoint(decimal quantity, decimal price) { Quantity = quantity; Price = price; }
        public decimal Quantity { get; private set; }
        public decimal Price { get; private set; }
        public override string ToString() { return Quantity + "@" + Price; }
    }

    public sealed class OrderBookEvent
    {
        public long InstrumentId { get; internal set; }
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Timestamp { get; internal set; }
        public List<PricePoint> BidPrices { get; internal set; }
        public List<PricePoint> AskPrices { get; internal set; }
        public bool HasLastTradedPrice { get; internal set; }
        public decimal LastTradedPrice { get; internal set; }
        public bool HasMarketClosePrice { get; internal set; }
        public decimal MktClosePrice { get; internal set; }
        public bool HasDailyHighestTradedPrice { get; internal set; }
        public decimal DailyHighestTradedPrice { get; internal set; }
        public bool HasDailyLowestTradedPrice { get; internal set; }
        public decimal DailyLowestTradedPrice { get; internal set; }
    }

    public sealed class OrderBookStatusEvent
    {
        public OrderBookStatusEvent(long instrumentId, string status) { InstrumentId = instrumentId; Status = status; }
        public long InstrumentId { get; private set; }
        public string Status { get; private set; }
    }

    public sealed class OrderBookSubscriptionRequest : ISubscriptionRequest
    {
        public OrderBookSubscriptionRequest(long instrumentId) { InstrumentId = instrumentId; }
        public long InstrumentId { get; private set; }
    }

    /// <summary>Finds instruments whose name or symbol contains the query (all for ""), after the given id.</summary>
    public sealed class SearchRequest
    {
        public SearchRequest(string queryString, long offsetInstrumentId) { QueryString = queryString; OffsetInstrumentId = offsetInstrumentId; }
        public string QueryString { get; private set; }
        public long OffsetInstrumentId { get; private set; }
    }
}

namespace Com.Lmax.Api.MarketData
{
    public enum Format { Serializable }

    public enum Option { Bid, Ask }

    public enum Resolution { One_Second, One_Minute, One_Day }

    public interface IHistoricMarketDataRequest
    {
        long InstructionId { get; }
        long InstrumentId { get; }
        DateTime From { get; }
        DateTime To { get; }
        Format Format { get; }
    }

    /// <summary>Ticks: lines "time_ms,bid,bidQty,ask,askQty".</summary>
    public sealed class TopOfBookHistoricMarketDataRequest : IHistoricMarketDataRequest
    {
        public TopOfBookHistoricMarketDataRequest(long instructionId, long instrumentId, DateTime from, DateTime to, Format format)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; From = from; To = to; Format = format;
        }
        public long InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public DateTime From { get; private set; }
        public DateTime To { get; private set; }
        public Format Format { get; private set; }
    }

    /// <summary>Bars: lines "time_ms,open,high,low,close,upVol,downVol,unchVol,upTicks,downTicks,unchTicks".</summary>
    public sealed class AggregateHistoricMarketDataRequest : IHistoricMarketDataRequest
    {
        public AggregateHistoricMarketDataRequest(long instructionId, long instrumentId, DateTime from, DateTime to, Resolution resolution, Format format, params Option[] options)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; From = from; To = to; Resolution = resolution; Format = format; Options = options;
        }
        public long InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public DateTime From { get; private set; }
        public DateTime To { get; private set; }
        public Resolution Resolution { get; private set; }
        public Format Format { get; private set; }
        public Option[] Options { get; private set; }
    }

    public sealed class HistoricMarketDataSubscriptionRequest : ISubscriptionRequest { }
}
