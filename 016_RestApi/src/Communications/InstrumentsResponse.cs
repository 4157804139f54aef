/*
 * Holds the list of instruments parsed from a GET Instruments response, with nothing else.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
    // Used to Parse response from GET Instruments
    internal class InstrumentsResponse
    {
        public List<Instrument> instruments { get; set; }
    }
}
