using System;
using System.ComponentModel;

namespace RestApi.DataTypes
{
	/// Data Type for Position
	public class Position
	{
		/// long/short
		[DisplayName("Side")]
		public string side { get; set; }

        /// Instrument name
        [DisplayName("Instrument")]
        public string instrument { get; set; }

        /// Units
        [DisplayName("Units")]
		public int units { get; set; }

		/// Average price
		[DisplayName("Average Price")]
		public double avgPrice { get; set; }
    };
}
