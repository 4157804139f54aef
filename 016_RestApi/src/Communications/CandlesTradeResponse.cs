/*
 * Holds a parsed GET CandlesTrade response: the instrument, its granularity and the list of trade
 * candles returned.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
    /// Used to Parse response from GET CandlesTrade
    internal class CandlesTradeResponse
    {
        public string instrument { get; set; }
        public string granularity { get; set; }
        public List<CandleTrade> candles { get; set; }
    }
}
