/*
 * Declares the callbacks for historical-data requests: connection state changes, errors, batches
 * of ticks, minutes or days, and cancel and completion notices, each data or notice callback
 * tagged with an Int64 TransID and the symbol. Two dual COM interfaces carry the same methods,
 * except that only IBC_APIHTEvents2 adds an OI array to OnDaysReceived, which is the form
 * OnDaysReceivedDelegate matches. Each delegate mirrors one interface method's parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace belrato
{
	/// <summary>
	/// Tick data comes as three arrays of time, price and size, passed side by side rather than as
	/// one array of records.
	/// </summary>
	public delegate void OnTicksReceivedDelegate(Int64		TransID,
		                                         String		strSymbol,
	    	                                     DateTime[]	TickTime,
				                                 float[]	TickPrice,
			                                     Int32[]	TickSize);

	/// <summary>
	/// Minute data is split into a time array and one array each for open, high, low, close and
	/// volume.
	/// </summary>
	public delegate void OnMinutesReceivedDelegate(Int64		TransID,
		                                           String		strSymbol,
	    	                                       DateTime[]	MinuteTime,
				                                   float[]		Open,
					                               float[]		High,
						                           float[]		Low,
							                       float[]		Close,
								                   Int32[]		Volume);

	/// <summary>
	/// Same shape as the minute delegate plus a trailing OI array, so it matches
	/// IBC_APIHTEvents2.OnDaysReceived but not IBC_APIHTEvents.OnDaysReceived.
	/// </summary>
	public delegate void OnDaysReceivedDelegate(Int64		TransID,
		                                        String		strSymbol,
	    	                                    DateTime[]	DayTime,
				                                float[]		Open,
					                            float[]		High,
						                        float[]		Low,
							                    float[]		Close,
								                Int32[]		Volume,
									            Int32[]		OI);

	public delegate void OnHistoryRequestCanceledDelegate(Int64		TransID,
		                                                  String	strSymbol);

	public delegate void OnHistoryRequestCompletedDelegate(Int64	TransID,
		                                                   String	strSymbol);

	[ComVisible(true), Guid("854a0f09-3982-46a1-9549-5d6265e9dd4d"), 
	 InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBC_APIHTEvents : IDisposable
	{
		void OnConnectionReady();
		void OnConnectionError();
		void OnConnectionLost();
		void OnDisconnected();
		void OnError(String strError);

		void OnTicksReceived(Int64		TransID,
			                 String		strSymbol,
			                 DateTime[]	TickTime,
			                 float[]	TickPrice,
			                 Int32[]	TickSize);

		void OnMinutesReceived(Int64		TransID,
			                   String		strSymbol,
			                   DateTime[]	MinuteTime,
			                   float[]		Open,
			                   float[]		High,
			                   float[]		Low,
			                   float[]		Close,
			                   Int32[]		Volume);

		/// <summary>
		/// Takes no OI array, so a method of type OnDaysReceivedDelegate cannot be bound to this
		/// member directly.
		/// </summary>
		void OnDaysReceived(Int64		TransID,
			                String		strSymbol,
			                DateTime[]	DayTime,
			                float[]		Open,
			                float[]		High,
			                float[]		Low,
			                float[]		Close,
			                Int32[]		Volume);

		void OnHistoryRequestCanceled(Int64		TransID,
			                          String	strSymbol);

        void OnHistoryRequestCompleted(Int64	TransID,
			                           String	strSymbol);
    }

	/// <summary>
	/// Separate interface with its own GUID, so COM treats it as distinct from IBC_APIHTEvents even
	/// though most members match.
	/// </summary>
	[ComVisible(true), Guid("14e08681-5102-472d-93db-909dc2a2961c"),
	 InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBC_APIHTEvents2 : IDisposable
	{
		void OnConnectionReady();
		void OnConnectionError();
		void OnConnectionLost();
		void OnDisconnected();
		void OnError(String strError);

		void OnTicksReceived(Int64		TransID,
			String		strSymbol,
			DateTime[]	TickTime,
			float[]	TickPrice,
			Int32[]	TickSize);

		void OnMinutesReceived(Int64		TransID,
			String		strSymbol,
			DateTime[]	MinuteTime,
			float[]		Open,
			float[]		High,
			float[]		Low,
			float[]		Close,
			Int32[]		Volume);

		/// <summary>
		/// The OI array here is the only member signature that differs from IBC_APIHTEvents.
		/// </summary>
		void OnDaysReceived(Int64		TransID,
			String		strSymbol,
			DateTime[]	DayTime,
			float[]		Open,
			float[]		High,
			float[]		Low,
			float[]		Close,
			Int32[]		Volume,
			Int32[]		OI);

		void OnHistoryRequestCanceled(Int64		TransID,
			String	strSymbol);

		void OnHistoryRequestCompleted(Int64	TransID,
			String	strSymbol);
	}
}
