/*
 * Picks the granularity of a history request: ticks, minutes or days.
 */
namespace belrato
{
	public enum EHistoryRequestType
	{
		HT_Tick,
		HT_Minute,
		HT_Day
	};
}
