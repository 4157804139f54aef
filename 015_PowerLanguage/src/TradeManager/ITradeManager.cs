/*
 * Trade manager contract that gives trading profiles and shared trading data, and processes events
 * with or without a time limit.
 */
using System;

namespace PowerLanguage.TradeManager
{
    //--------------------------
    // Manager interface
    //--------------------------
    public interface ITradeManager
    {
        ITradingProfile[] TradingProfiles { get; }

        ITradingData TradingData { get; }

        void ProcessEvents(TimeSpan max_time);
        void ProcessEvents();
    }
}
