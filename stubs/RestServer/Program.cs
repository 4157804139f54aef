// Stands in for the forex REST server of 016 RestApi: RestServer.exe <port> serves it on 127.0.0.1 until stopped.
using System;
using System.Threading;

namespace RestServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if(args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: RestServer.exe <port>");
				return 1;
			}
			Server server = new Server(port);
			server.Start();
			Console.WriteLine("REST server on http://127.0.0.1:" + port + "/v1/ (account " + Market.AccountId + "), Ctrl+C stops it");
			new ManualResetEvent(false).WaitOne();
			return 0;
		}
	}
}
