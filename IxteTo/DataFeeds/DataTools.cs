using System;

namespace IxteTo.DataFeeds
{
    public static class BarStatusTool
    {
        // where a trade stands against the quote
        public static BarStatus Check(double price, double bid, double ask)
        {
            if (bid <= 0 || ask <= 0)
                return BarStatus.eBS_BAR_INSIDE;
            if (price == ask)
                return BarStatus.eBS_BAR_TRADE_ASK;
            if (price == bid)
                return BarStatus.eBS_BAR_TRADE_BID;
            if (price > ask)
                return BarStatus.eBS_BAR_TRADE_ABOVE_ASK;
            if (price < bid)
                return BarStatus.eBS_BAR_TRADE_BELOW_BID;
            return BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID;
        }
    }

    // status line fields mask, on the StatusLineFields bits
    public static class SSLDataMask
    {
        public const int Date = (int)StatusLineFields.TS_STATUS_LINE_DATE;
        public const int Time = (int)StatusLineFields.TS_STATUS_LINE_TIME;
        public const int Open = (int)StatusLineFields.TS_STATUS_LINE_OPEN;
        public const int High = (int)StatusLineFields.TS_STATUS_LINE_HIGH;
        public const int Low = (int)StatusLineFields.TS_STATUS_LINE_LOW;
        public const int Close = (int)StatusLineFields.TS_STATUS_LINE_CLOSE;
        public const int TotalVolume = (int)StatusLineFields.TS_STATUS_LINE_TOTAL_VOLUME;
        public const int Ask = (int)StatusLineFields.TS_STATUS_LINE_ASK;
        public const int Bid = (int)StatusLineFields.TS_STATUS_LINE_BID;
        public const int Prev = (int)StatusLineFields.TS_STATUS_LINE_PREV;
        public const int OpenInterest = (int)StatusLineFields.TS_STATUS_LINE_OPEN_INTEREST;
        public const int Last = (int)StatusLineFields.TS_STATUS_LINE_LAST;
        public const int Ask_Size = (int)StatusLineFields.TS_STATUS_LINE_ASK_SIZE;
        public const int Bid_Size = (int)StatusLineFields.TS_STATUS_LINE_BID_SIZE;
        public const int Change = (int)StatusLineFields.TS_STATUS_LINE_CHANGE;
        public const int Percent_Change = (int)StatusLineFields.TS_STATUS_LINE_PERCENT_CHANGE;
        public const int Last_Size = (int)StatusLineFields.TS_STATUS_LINE_LAST_SIZE;
        public const int Status = (int)StatusLineFields.TS_STATUS_LINE_TIMESTAMP;
    }

    // the host's sessions string
    [Serializable]
    public sealed class Sessions
    {
        public Sessions(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public static class SessionsParser
    {
        public static Sessions Parse(string _sessions)
        {
            return string.IsNullOrEmpty(_sessions) ? null : new Sessions(_sessions);
        }
    }

    public static class SymbolCategory2String
    {
        public static string ToString(SymbolCategory _category)
        {
            return _category.ToString();
        }

        public static SymbolCategory FromString(string _category)
        {
            return (SymbolCategory)Enum.Parse(typeof(SymbolCategory), _category);
        }
    }

    public static class DataSource
    {
        public const int kResolution_ticks = 1;
        public const int kResolution_min = 2;
    }
}
