/*
 * A heartbeat timestamp, wrapped together with a need_reconnect flag for the receiver.
 */
using System;

namespace RestApi.DataTypes
{
	// Heartbeat related items
	public class HeartbeatData
	{
		public DateTime time;
	}

	public class Heartbeat
	{
		public HeartbeatData heartbeat;
		public bool need_reconnect;
	}
}
