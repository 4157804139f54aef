/*
 * Holds the orders parsed from a GET Orders response and the nextPage string it carries.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	/// Used to Parse response from GET Orders
	internal class OrdersResponse
	{
		public List<Order> orders { get; set; }
		public string nextPage { get; set; }
	}
}
