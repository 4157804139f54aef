/*
 * One candle of the trade (midpoint) format, as listed by CandlesTradeResponse.
 */
using System;

namespace RestApi.DataTypes
{
	/// Data Type for Trade Candle
	public class CandleTrade
	{
		public DateTime time;	/// Start time of the candle
		public double openMid { get; set; }	/// Open midpoint price
		public double highMid { get; set; }	/// High midpoint price
		public double lowMid { get; set; }	/// Low midpoint price
		public double closeMid { get; set; }	/// Close midpoint price
		public int volume { get; set; }	/// Number of ticks in the candle
		public bool complete { get; set; }	/// False while the candle is still forming
	}
}
