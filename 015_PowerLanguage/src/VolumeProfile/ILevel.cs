/*
 * Price level contract with total, ask-traded and bid-traded values that can be compared for
 * equality.
 */
using System;

namespace PowerLanguage.VolumeProfile {
    public interface ILevel : IEquatable<ILevel>
    {
        Price Price { get; }
        decimal TotalValue { get; }        
        decimal AskTradedValue { get; }
        decimal BidTradedValue { get; }
    }
}
