/*
 * Describes a tradable instrument; only displayName is a property and carries the grid label,
 * while instrument, pip and maxTradeUnits are plain fields.
 */
using System;
using System.ComponentModel;

namespace RestApi.DataTypes
{
	/// Data Type for Instrument
	public class Instrument
	{
        public string instrument;
        [DisplayName("Instrument")]
		public string displayName { get; set; }
        public string pip;
        public int maxTradeUnits;
    };
}
