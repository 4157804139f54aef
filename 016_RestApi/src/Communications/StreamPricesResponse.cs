/*
 * Holds only the list of prices parsed from a price response, with no time field.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	/// Used to Parse response from GET Prices
	internal class StreamPricesResponse
	{
		public List<Price> prices { get; set; }
	}
}
