/*
 * Provides a string-keyed store that strategies use to share data. An abstract base gives each
 * portfolio strategy a store of its own, and a collection holds the strategies together with one
 * common store. The collection's accessors throw once it is disposed, and the disposed flags make
 * each Dispose do its work only once.
 */
using System;
using System.Collections.Generic;

namespace PowerLanguage.Strategy.implementation
{
    public sealed class PortfolioData : IPortfolioData
    {
        private readonly Dictionary<string, object> m_impl = new Dictionary<string, object>();
        private volatile bool disposed;

        public object this[string key]
        {
            get
            {
                // A missing key reads as null instead of throwing, so a stored null and an absent
                // key look the same; ContainsKey tells them apart.
                return ContainsKey(key) ? m_impl[key] : null;
            }
            set
            {
                // Adds a new key or overwrites an existing value.
                m_impl[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            return m_impl.ContainsKey(key);
        }

        public void Dispose()
        {
            // Repeated calls return early, so the contents are cleared only on the first call.
            if (disposed) return;
            disposed = true;
            m_impl.Clear();
        }
    }

    public abstract class PortfolioStrategyBase : IPortfolioStrategy
    {
        public abstract IStrategy[] Signals { get; }
        public abstract bool Paused { get; set; }
        public abstract double RiskCapital { get; }
        public abstract void ForceClosePosition();
        public abstract string Status { set; }

        public abstract int EntryContracts { get; set; }

        public abstract bool AllowEntries { get; set; }

        public abstract bool AllowEntriesLong { get; set; }

        public abstract bool AllowEntriesShort { get; set; }

        readonly PortfolioData m_my_data = new PortfolioData();
        public IPortfolioData PortfolioData{get { return m_my_data;}}

        /// <summary>
        /// An override that skips this base call leaves the strategy's own data uncleared.
        /// </summary>
        public virtual void Dispose()
        {
            m_my_data.Dispose();
        }
    }

    public class PortfolioStrategiesColl : IPortfolio
    {
        private volatile bool disposed;

        protected readonly ROListDisposable<IPortfolioStrategy> m_strategies = new ROListDisposable<IPortfolioStrategy>();

        protected readonly PortfolioData m_data = new PortfolioData();

        protected PortfolioStrategiesColl()
        {
        }

        public IROList<IPortfolioStrategy> PortfolioStrategies
        {
            get
            {
                check_for_disposed();
                return m_strategies;
            }
        }

        public IPortfolioData CommonPortfolioData
        {
            get
            {
                check_for_disposed();
                return m_data;
            }
        }

        public IPortfolioData MyPortfolioData
        {
            // Always throws; each strategy's own store is reached through
            // PortfolioStrategyBase.PortfolioData instead.
            get { throw new NotSupportedException("this clas doesn't support MyPortfolioData property!"); }
        }

        private void check_for_disposed()
        {
            if (disposed) throw new ObjectDisposedException("IPortfolio");
        }

        public ATCenterProxy.interop.MTPA_MCSymbolCurrency PortfolioCurrency { get; protected set; }

        public void Dispose()
        {
            if(disposed)return;
            disposed = true;
            m_strategies.Dispose();
            m_data.Dispose();
        }
    }
}
