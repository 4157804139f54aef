// Stands in for the remote BridaRo trading and data server of 017 SolneRex:
// BridaRoServer.exe <tcpPort> <httpPort> serves its streams (TCP) and requests (HTTP /T3OPEN/) on 127.0.0.1 until stopped.
using System;
using System.Threading;

namespace BridaRoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int tcp, http;
            if (args.Length < 2 || !int.TryParse(args[0], out tcp) || !int.TryParse(args[1], out http))
            {
                Console.Error.WriteLine("usage: BridaRoServer.exe <tcpPort> <httpPort>   (017's defaults: 5333 8333)");
                return 1;
            }
            Server server = new Server(tcp, http, new Market());
            server.Start();
            Console.WriteLine("BridaRo server: TCP 127.0.0.1:{0}, HTTP http://127.0.0.1:{1}/T3OPEN/ (accounts {2}), Ctrl+C stops it",
                server.TcpPort, server.HttpPort, string.Join(";", Market.Accounts));
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
