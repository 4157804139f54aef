// Stands in for the mail server of 010_ElsaVia's alerts: `SmtpServer.exe <port>` accepts SMTP on 127.0.0.1 and prints
// each message (sender, recipients, headers and body, encoded words and base64 bodies decoded) instead of delivering it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmtpServer
{
    public class Server
    {
        readonly TcpListener _listener;
        public Action<string> Output = Console.WriteLine;
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public Server(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
            using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                string from = "", line;
                var to = new List<string>();
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                    if (verb == "MAIL") from = line.Substring(line.IndexOf(':') + 1).Trim();
                    if (verb == "RCPT") to.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var text = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            text.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        Output(string.Format("mail from {0} to {1}:{2}{3}", from, string.Join(", ", to), Environment.NewLine, Decode(text.ToString())));
                        to.Clear();
                    }
                    writer.WriteLine(verb == "DATA" ? "250 queued" : "250 ok");
                }
            }
        }

        /// <summary>The message as it reads: =?charset?B|Q?...?= words and a base64 body decoded.</summary>
        static string Decode(string message)
        {
            int split = message.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = split < 0 ? message : message.Substring(0, split), body = split < 0 ? "" : message.Substring(split + 4);
            head = Regex.Replace(head, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m => m.Groups[2].Value.ToUpperInvariant() == "B"
                ? Encoding.GetEncoding(m.Groups[1].Value).GetString(Convert.FromBase64String(m.Groups[3].Value))
                : Encoding.GetEncoding(m.Groups[1].Value).GetString(QuotedPrintable(m.Groups[3].Value.Replace('_', ' '))));
            head = Regex.Replace(head, @"\r\n[ \t]+", " ");
            Match charset = Regex.Match(head, @"charset=""?([^"";\s]+)", RegexOptions.IgnoreCase);
            Encoding enc = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.UTF8;
            if (Regex.IsMatch(head, @"Content-Transfer-Encoding:\s*base64", RegexOptions.IgnoreCase))
                body = enc.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", "")));
            else if (Regex.IsMatch(head, @"Content-Transfer-Encoding:\s*quoted-printable", RegexOptions.IgnoreCase))
                body = enc.GetString(QuotedPrintable(Regex.Replace(body, "=\r\n", "")));
            return head + Environment.NewLine + Environment.NewLine + body;
        }

        static byte[] QuotedPrintable(string text)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length)
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.Add((byte)text[i]);
            }
            return bytes.ToArray();
        }

        static int Main(string[] args)
        {
            int port;
            if (args.Length == 0 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("usage: SmtpServer.exe <port>");
                return 1;
            }
            var server = new Server(port);
            Console.WriteLine("SMTP stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
