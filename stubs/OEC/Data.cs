// Stands in for the OEC vendor API's value types (OEC.Data), the members 008_PRILEDEX calls. OrderType, OrderFlags
// and OrderState carry the values of the host's OECOrderType, OECOrderTIF and OECOrderState, which the caller casts across.
using System.Collections.Generic;

namespace OEC.Data
{
    public enum ContractKind { Undefined, Future, Option, Forex, Stock, Index, Commodity }

    public enum FailReason { None, ConnectivityChange, InvalidUserOrPassword }

    public enum SubscriptionType { Ticks, Bars, DailyBars }

    public enum OrderSide { Buy, Sell, BuyToCover }

    public enum OrderType { Market = 0, Limit = 1, Stop = 2, StopLimit = 3 }

    public enum OrderFlags { Day = 0, GTC = 1, FOK = 2, IOC = 3, AON = 4, GTD = 5 }

    public enum OrderState { None = 0, Sent = 1, Accepted = 2, Held = 3, Working = 4, Filled = 5, Cancelled = 6, Rejected = 7, Unknown = 8, PendingModification = 9 }

    [System.Flags]
    public enum OrderParts { Undefined = 0, Account = 1, Contract = 2, Quantity = 4, Price = 8, Price2 = 16 }

    public enum CommandType { Modify, Cancel }

    public enum CommandState { Sending, Success, Failed }

    public enum SymbolLookupMode { NameWePrefer }

    /// <summary>Contract kinds of a lookup; an empty list asks for every kind.</summary>
    public class ContractKindList : List<ContractKind>
    {
        public bool Has(ContractKind kind) { return Count == 0 || Contains(kind); }
    }
}
