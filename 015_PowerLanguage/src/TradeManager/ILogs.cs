/*
 * Log data source with list filters on profile, symbol, source and message category, plus a
 * date-time interval filter.
 */
using ATCenterProxy.interop;
using System;

namespace PowerLanguage.TradeManager
{
    public interface  ILogs : IDataSource<Log>
    {
        IListFilter<String> ProfileFltr { get; }
        IListFilter<String> SymbolFltr { get; }
        IListFilter<String> SourceFltr { get; }
        IListFilter<ETM_MessageCategory> CategoryFltr { get; }
        IDateTimeFilter IntervalFltr { get; }
    }
}
