/*
 * Position data source with profile, account and symbol filters and a write-only UseMapping
 * switch.
 */
using System;

namespace PowerLanguage.TradeManager
{
    public interface  IPositions : IDataSource<Position>
    {
        IListFilter<string> ProfileFltr { get; }
        IListFilter<string> AccountFltr { get; }
        IListFilter<string> SymbolFltr { get; }

        Boolean UseMapping { set; }
    }
}
