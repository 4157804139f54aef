/*
 * Holds a polled GET Prices result: a time value stored as a long, and the list of prices.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	/// Used to Parse response from GET Prices
	internal class PricesResponse
	{
		public long time { get; set; }
		public List<Price> prices { get; set; }
	}
}
