/*
 * Formats the fields of an interop symbol-info record as one line of labelled values.
 */
using ATCenterProxy.interop;

namespace PowerLanguage
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The three double fields use the "0.########" format, which shows at most eight decimals
        /// and drops trailing zeros: 0.25 prints as 0.25 and 1.0 prints as 1.
        /// </summary>
        public static string toString(this MTPA_MCSymbolInfo2 si)
        {
            return string.Format("Name: {0}, Root: {1}, Description: {2}, Exchange: {3}, BPV: {4}, MinMove: {5}, PriceScale: {6}, StrikePrice: {7}, CallPut: {8}, Expiry: {9}, Category: {10}",
                                 si.SymbolName,
                                 si.SymbolRoot,
                                 si.SymbolDescription,
                                 si.SymbolExchange,
                                 si.BigPointValue.ToString("0.########"),
                                 si.MinMove,
                                 si.PriceScale.ToString("0.########"),
                                 si.StrikePrice.ToString("0.########"),
                                 si.PutOrCall.ToString(),
                                 si.SymbolExpiry,
                                 si.SymbolCategory);
        }
    }
}
