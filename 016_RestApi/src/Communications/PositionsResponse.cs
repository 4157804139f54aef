/*
 * Holds the positions parsed from GET positions; this whole object is what
 * AccountPositionsCallback receives.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	/// Used to Parse response from GET Accounts/{accountId}/positions
	public class PositionsResponse
	{
		public List<Position> positions { get; set; }
	};
}
