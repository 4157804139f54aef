/*
 * Wraps a single RTTick, the unit carried in price lists and by PriceCallback.
 */
using System;

namespace RestApi.DataTypes
{
	/// Data Type for Price
	public class Price
	{
		public RTTick tick { get; set; }	/// Data type of the price stream result
	}
}
