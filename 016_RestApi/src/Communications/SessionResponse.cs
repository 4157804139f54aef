/*
 * Holds the session id, as a long, parsed from a POST Session response.
 */
using RestApi.Communications;
using RestApi.DataTypes;

namespace RestApi.Communications
{
	/// Used to Parse response from POST Session REST call
	internal class SessionResponse
	{
		public long sessionId { get; set; }
	}
}
