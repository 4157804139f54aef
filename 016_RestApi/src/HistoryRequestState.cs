using System;
using RestApi.DataTypes;

namespace RestApi
{
	public class HistoryRequestState : RequestState
	{
		public int id; // id in history_requests_list
		
		//! start and end can change meaning if dummy request with too far end datetime
		public DateTime start; // inclusive
		public DateTime end;   // inclusive

		public string granularity;
		public string candle_fmt;

		public HistoryCallback callback;

		public HistoryRequestState() : base()
		{
			callback = null;
		}
	}; //HistoryState
} // namespace
