/*
 * Holds the trades parsed from a GET Trades response, along with the nextPage string that the
 * response carries.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace RestApi.Communications
{
    /// Used to Parse response from GET Trades
    internal class TradesResponse
    {
        public List<TradeData> trades { get; set; }
        public string nextPage { get; set; }

    }
};
