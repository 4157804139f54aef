// Stands in for the MPS quote server: `MpsServer.exe <port> [id:password ...]` listens on 127.0.0.1.
// Typed commands on standard input: `sysmsg <id> <text>` sends a system message to every client,
// `clients` lists them, `quit` stops.
using System;
using System.Collections.Generic;
using System.Threading;

namespace MpsServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length == 0 || !int.TryParse(args[0], out port) || port <= 0 || port > 32767)
            {
                Console.WriteLine("usage: MpsServer.exe <port 1-32767> [id:password ...]   (default account demo:demo)");
                return 1;
            }
            var accounts = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                int colon = args[i].IndexOf(':');
                if (colon > 0)
                    accounts[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
            }
            if (accounts.Count == 0)
                accounts["demo"] = "demo";
            var server = new Server(port, accounts) { Log = Console.WriteLine };
            server.Start();
            Console.WriteLine("MPS server listening on 127.0.0.1:" + port + ", accounts: " + string.Join(", ", accounts.Keys));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit")
                    break;
                if (words[0] == "sysmsg" && words.Length >= 2)
                    Console.WriteLine("sent to " + server.SysMessage(uint.Parse(words[1]), words.Length > 2 ? words[2] : "") + " client(s)");
                else if (words[0] == "clients")
                    Console.WriteLine(string.Join(Environment.NewLine, server.Describe()));
                else
                    Console.WriteLine("commands: sysmsg <id> <text> | clients | quit");
            }
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
