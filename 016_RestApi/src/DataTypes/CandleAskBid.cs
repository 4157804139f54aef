/*
 * One candle of the bid/ask format, as listed by CandlesAskBidResponse.
 */
using System;

namespace RestApi.DataTypes
{
	/// Data Type for Bid/Ask Candle
	public class CandleAskBid
	{
		public DateTime time;	/// Start time of the candle
		public double openBid { get; set; }	/// Open bid price
		public double openAsk { get; set; }	/// Open ask price
		public double highBid { get; set; }	/// High bid price
		public double highAsk { get; set; }	/// High ask price
		public double lowBid { get; set; }	/// Low bid price
		public double lowAsk { get; set; }	/// Low ask price
		public double closeBid { get; set; }	/// Close bid price
		public double closeAsk { get; set; }	/// Close ask price
		public int volume { get; set; }	/// Number of ticks in the candle
		public bool complete { get; set; }	/// False while the candle is still forming
	}
}
