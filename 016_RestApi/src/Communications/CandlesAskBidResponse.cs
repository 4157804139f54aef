/*
 * Holds a parsed GET CandlesAskBid response: the instrument, its granularity and the list of
 * ask/bid candles returned.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
    // Used to Parse response from GET CandlesAskBid
    internal class CandlesAskBidResponse
    {
        public string instrument { get; set; }
        public string granularity { get; set; }
        public List<CandleAskBid> candles { get; set; }
    }
}
