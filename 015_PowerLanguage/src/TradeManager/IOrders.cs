/*
 * Order data source that can be filtered by profile, account, symbol, order state, strategy ID and
 * a date-time interval.
 */
using ATCenterProxy.interop;
using System;

namespace PowerLanguage.TradeManager
{
    public interface  IOrders : IDataSource<Order>
    {
        // filters
        IListFilter<String> ProfileFltr { get; }
        IListFilter<String> AccountFltr { get; }
        IListFilter<String> SymbolFltr { get; }
        IListFilter<ETM_FilterOrdersStates> StatesFilter { get; }
        IDateTimeFilter IntervalFltr { get; }
        IListFilter<Int32> StrategyIDFltr { get; }

        /// <summary>
        /// UseMapping is write-only, and the interface offers no way to read it back.
        /// </summary>
        Boolean UseMapping { set; }
        void SuspendFilterApply();
        void ResumeFilterApply();
    }
}
