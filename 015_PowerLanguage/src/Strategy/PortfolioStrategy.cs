/*
 * Defines the portfolio contracts: a portfolio lists its strategies and currency and exposes a
 * common and an own named-object store through IPortfolioData. Each portfolio strategy carries its
 * signals, risk capital, entry switches and data store, and can be paused or force-closed.
 */
using System;
using ATCenterProxy.interop;

namespace PowerLanguage.Strategy
{
    public interface IPortfolio
    {
        IROList<IPortfolioStrategy> PortfolioStrategies { get; }
        IPortfolioData CommonPortfolioData { get; }
        IPortfolioData MyPortfolioData { get; }
        MTPA_MCSymbolCurrency PortfolioCurrency { get; }
    }

    public interface IPortfolioData
    {
        /// <summary>
        /// The indexer reads or writes an object by name; ContainsKey tests whether a name is
        /// present before it is read.
        /// </summary>
        Object this[string name] { get; set; }
        bool ContainsKey(string name);
    }

    public interface IPortfolioStrategy : IDisposable
    {
        /// <summary>
        /// Strategies associated with the current portfolio
        /// </summary>
        IStrategy[] Signals { get; }

        bool Paused { get; set; }

        
        double RiskCapital { get; }
        void ForceClosePosition();

        /// <summary>
        /// Status is write-only, so callers cannot read it back through this interface.
        /// </summary>
        string Status { set; }

        int EntryContracts { get; set; }
        bool AllowEntries { get; set; }
        bool AllowEntriesLong { get; set; }
        bool AllowEntriesShort { get; set; }
        IPortfolioData PortfolioData { get; }
    }
}
