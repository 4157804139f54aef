/*
 * Holds the state of one asynchronous HTTP symbol-list fetch: the request, its response stream, a
 * read buffer, the accumulated text and an event that starts unsignalled.
 */
namespace belrato {
	using System.Threading;
	using System.Text;
	using System.IO;

	public class SymListRequestState
	{
		// State information for the callback
		public StringBuilder requestData;
		public byte[] bufferRead;

		/// <summary>
		/// 1048576 bytes is 1 MiB, and the constructor allocates this much for each instance.
		/// </summary>
		public const int BUFFER_SIZE = 1048576;

		public System.Net.HttpWebRequest request;
		public Stream responseStream;
		public ManualResetEvent allDone = new ManualResetEvent( false );

		public string symbol;
		public string exchange;
		public int count;
		public bool completed;
		  
		public SymListRequestState() {
			bufferRead = new byte[BUFFER_SIZE];
			requestData = new StringBuilder("");
			request = null;
			responseStream = null;	
			symbol = "";
			exchange = "";
			count = 0;
			completed = false;
		}
   }
}
