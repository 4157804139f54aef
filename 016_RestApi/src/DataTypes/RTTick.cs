/*
 * One price tick for an instrument, holding bid, ask and the time, where time is a public field
 * rather than a property.
 */
using System;

namespace RestApi.DataTypes
{
	/// Data Type for Real-time Tick
	public class RTTick
	{
		public DateTime time;	/// Time when the tick occurred (if instrument has been trading)
		public string instrument { get; set; }	/// Instrument name //USD/CAD
		public double bid { get; set; }	/// Bid Price
		public double ask { get; set; }	/// Ask Price
	}
}
