/*
 * Static helpers that turn instrument data and market-data field types into the host's MTPA symbol
 * and price-type structures. The instrument conversion takes its category from the asset-class
 * mapping, so an unknown asset class throws there too. DefaultMCSymbol builds placeholder info
 * from a name alone, with unit values and no exchange.
 */
using System;
using ATPluginInterfaceInterop;
using LMAX.Common;

namespace LMAX.TradingPlugin
{
    public struct SymbolUtils
    {
        /// <summary>
        /// COMMODITY and RATE both map to the agricultural category. Any other string, null
        /// included, throws.
        /// </summary>
        public static MTPA_MCSymbolCategories GetCategoryFromAsset(string Asset)
        {
            switch (Asset)
            {
                case "COMMODITY": return MTPA_MCSymbolCategories.MTPA_SC_AGRICULTURAL;
                case "INDEX": return MTPA_MCSymbolCategories.MTPA_SC_INDEX;
                case "CURRENCY": return MTPA_MCSymbolCategories.MTPA_SC_CURRENCY_SPOT;
                case "RATE": return MTPA_MCSymbolCategories.MTPA_SC_AGRICULTURAL;
            }
            throw new Exception("Unsupported Symbol Category");
        }

        /// <summary>
        /// The big point value comes from Utils.MiniLotsQty, applied to the instrument name, point
        /// value and lot size. Option fields are zero, expiry is the default DateTime, and every
        /// field is flagged unsupported.
        /// </summary>
        public static MTPA_MCSymbolInfo2 MTPA_MCSymbolInfo2FromInstrument(Instrument instr)
        {
            MTPA_MCSymbolInfo2 info =new MTPA_MCSymbolInfo2();
            info.SymbolName = instr.Name;
            info.SymbolRoot = instr.Root;
            info.BigPointValue = (double)Utils.MiniLotsQty(instr.Name, instr.BigPointValue, instr.LotSize);
            info.MinMove = instr.MinMove;
            info.PriceScale = (double)instr.PriceScale;
            info.PutOrCall = 0; //N/A for LMAX
            info.StrikePrice = 0; //N/A for LMAX
            info.SymbolCategory = GetCategoryFromAsset(instr.Asset);
            info.SymbolDescription = instr.Description;
            info.SymbolExchange = instr.Exchange;
            info.SymbolExpiry = new DateTime();
            info.UnsupportedFields = MTPA_SymbolFields.MTPA_SF_ALL;
            return info;
        }

        /// <summary>
        /// Ask maps to sell, bid to buy and trade to last. Any other field type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static MTPA_RTPriceType MCTickType(FieldType type)
        {
            switch(type)
            {
                case FieldType.ASK: return MTPA_RTPriceType.MTPA_RTT_SELL;
                case FieldType.BID: return MTPA_RTPriceType.MTPA_RTT_BUY;
                case FieldType.TRADE: return MTPA_RTPriceType.MTPA_RTT_LAST;
            }
            throw new ArgumentOutOfRangeException("type");
        }

        /// <summary>
        /// Unit point value, move and scale, with the currency-spot category; every field is
        /// flagged unsupported.
        /// </summary>
        public static MTPA_MCSymbolInfo2 DefaultMCSymbol(string name)
        {
            MTPA_MCSymbolInfo2 info = new MTPA_MCSymbolInfo2();
            info.SymbolName = name;
            info.SymbolRoot = name;
            info.BigPointValue = 1;
            info.MinMove = 1;
            info.PriceScale = 1;
            info.PutOrCall = 0;
            info.StrikePrice = 0;
            info.SymbolCategory = MTPA_MCSymbolCategories.MTPA_SC_CURRENCY_SPOT;
            info.SymbolDescription = name;
            info.SymbolExchange = "";
            info.SymbolExpiry = new DateTime();
            info.UnsupportedFields = MTPA_SymbolFields.MTPA_SF_ALL;
            return info;
        }
    }
}
