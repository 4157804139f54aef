/*
 * Profile contract that exposes its price levels in Values, several single levels, open and close
 * prices, an Empty flag, value totals, a BarsInterval pair and lookups that take a bar index.
 */
using System;
using System.Collections.Generic;

namespace PowerLanguage.VolumeProfile {
    public interface IProfile
    {
        ICollection<ILevel> VA { get; }
        ILevel POC { get; }
        ILevel MinDelta { get; }
        ILevel MaxDelta { get; }
        ICollection<ILevel> Values { get; }
        Price Open { get; }
        Price Close { get; }
        Boolean Empty { get; }
        decimal TotalValue { get; }
        decimal VAValue { get; }
        decimal AboveVAValue { get; }
        decimal BelowVAValue { get; }
        Pair<int> BarsInterval { get; }
        Price HighVAForBar(int bar);
        Price LowVAForBar(int bar);
        Price POCForBar(int bar);
    }
}
