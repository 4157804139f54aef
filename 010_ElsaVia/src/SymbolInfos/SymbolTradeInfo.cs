/*
 * Holds a symbol's name, description, exchange, category, minimum tick and base price as one
 * value.
 */
using ElsaVia.fenviviaBase;
using IxteTo.DataFeeds;

namespace ElsaVia.SymbolInfos
{
    public struct SymbolTradeInfo
    {
        public string m_Symbol;
        public string m_Description;
        public string m_Exchange;

        public SymbolCategory m_Category;
        public double m_MinTick;
        public double m_BasePrice;
    }

   
}
