using System;

namespace PowerLanguage
{
    /// <summary>
    /// Option Type
    /// </summary>
    public enum OptionType
    {
        Call,
        Put
    }

    /// <summary>
    /// Plot alignment within area
    /// </summary>
    public enum PlotAlignment
    {
        Left,
        Center,
        Right,
    }

    /// <summary>
    /// Plot format
    /// </summary>
    public enum PlotFormat
    {
        SameAsInstrument,
        Number,
        Currency,
        Percentage,
        Date,
        Time,
        Text,
    }

    /// <summary>
    /// Reversal kagi type
    /// </summary>
    public enum KagiReversalType
    {
        FIXEDPRICE,
        PERCENT,
    }
    /// <summary>
    /// Kagi options
    /// </summary>
    public enum KagiOptions
    {
        REVERSAL_VALUE = 1093,
        REVERSAL_TYPE = 1094,
        REVERSAL_PERCENT = 1095,
    }

    public enum PointAndFigureOptions
    {
        BOXSIZE = 1087,
        REVERSAL = 1088,
        BASIS = 1089,    
    }

    public enum LineBreakOptions {
        LINE_BREAK_COUNT = 1092,
    }

    /// <summary>
    /// Point and figure basis
    /// </summary>
    public enum PointAndFigureBasis
    {
        Close = 0,
        HighLow = 1,
    }

    /// <summary>
    /// Renko box size type
    /// </summary>
    public enum RenkoBoxSizeType
    {
        FIXEDPRICE,
        PERCENT,
    }

    /// <summary>
    /// Renko options
    /// </summary>
    public enum RenkoOptions
    {
        BOXSIZE = 1091,
        SHOW_FANTOM_BAR = 1106,
        SHOW_WICK = 1107,
        SHOW_REAL_OPEN = 1108,
        BOXSIZE_TYPE = 1109,
    }

    /// <summary>
    /// Order category
    /// </summary>
    public enum OrderCategory
    {
        Market,
        Limit,
        Stop,
        StopLimit
    }

    /// <summary>
    /// Request quote fields
    /// </summary>
    public enum RequestQuoteField
    {
        Bid = 200,
        Trade = 201,
        Ask = 202,
    }

    /// <summary>
    /// Request timezone
    /// </summary>
    public enum RequestTimeZone
    {
        Local,
        GMT,
        Exchange
    }
}
