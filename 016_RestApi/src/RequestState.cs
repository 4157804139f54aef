/*
 * Wraps one asynchronous HTTP request together with its response, stream, read buffer, accumulated
 * text and progress flags. The request field must be set before Start; otherwise Start returns
 * false. Start allocates the buffer, begins getting the response with this object passed as async
 * state, and records the UTC start time. IsTimeouted compares that time against the request's
 * Timeout. Stop aborts the request, releases everything and marks the state completed.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using RestApi.DataTypes;

namespace RestApi
{
	public class RequestState
	{
		// max buffer size
		public const int BUFFER_SIZE = 1048576;

		// store curr string as it may contain non-json results
		public StringBuilder requestData;

		// buffer to read response
		public byte[] bufferRead;

		// request itself
		public HttpWebRequest request;
		public HttpWebResponse response;
		public Stream responseStream;

		public string symbol; // "1" or "EUR_USD"
		public int count;

		public bool InProcess;
		public bool completed;

		public string request_str; // empty for Positions

		public DateTime dtStart;

		// constructor
		public RequestState()
		{
			bufferRead = null;
			requestData = new StringBuilder("");
			request = null;
			responseStream = null;
			symbol = "";
			request_str = "";
			count = 0;

			completed = false;
			InProcess = false;
		}

		public string GetKey()
		{
			return symbol + ";";
		}

		public bool IsTimeouted()
		{
			if(request != null && InProcess && !completed)
			{
				DateTime dtCurr = DateTime.UtcNow;

				// The request is timed out once more than request.Timeout milliseconds have
				// passed. For example, with a start at 10:00:00 and a Timeout of 5000, it counts
				// as timed out after 10:00:05. A start time later than now also counts as timed
				// out.
				if((dtStart.AddMilliseconds(request.Timeout) < dtCurr) || (dtStart > dtCurr))
				{
					return true;
				}
			}

			return false;
		}

		public bool IsCompleted()
		{
			return completed;
		}

		public bool Start(AsyncCallback callback, ref string err)
		{
			bool res = false;

			try
			{
				if(request != null)
				{
					// curr
					completed=false;

					// post new request
					bufferRead = new Byte[BUFFER_SIZE];

					request.BeginGetResponse(callback, this);

					dtStart = DateTime.UtcNow;
					InProcess = true;

					// OK
					res = true;
				}
			}
			catch (System.Net.WebException e)
			{
				completed=true;
				err = e.Message;
			}
			catch(Exception e)
			{
				completed=true;
				err = e.Message;
			}

			return res;
		}

		public bool Stop()
		{
			try
			{
				if(request != null)
					request.Abort();
				if(responseStream != null)
				{
					responseStream.Close();
					responseStream = null;
				}
				requestData.Remove(0, requestData.Length);

				bufferRead = null;

				if(response != null)
					response.Close();
				request = null;
			}
			catch(Exception) {}

			// Clearing InProcess here keeps IsTimeouted false until the next Start.
			dtStart = new DateTime();
			InProcess = false;
			completed = true;

			return true;
		}
	} //class

} //namespace
