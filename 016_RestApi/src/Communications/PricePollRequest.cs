/*
 * Holds only a list of strings, in the public field prices.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	internal class PricePollRequest
	{
		public List<string> prices;
	}
}
