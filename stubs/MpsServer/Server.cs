// Stands in for the MPS quote server: the wire protocol of 001's MPSClient, seen from the server.
// Frame: FF, type, state, len0^len1^len2, 24-bit little-endian length, payload. State bit 1: the
// payload is XOR-encoded with the session key (byte ^ (i % 256) ^ key[i % 16]); bit 2: it is an
// int32 length followed by a zlib stream (payloads over 2048 bytes). On accept the server sends
// the 16-byte key in a plain handshake frame (type 1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zlib;

namespace MpsServer
{
    public class Server
    {
        public const byte PT_HEARTBEAT = 0, PT_HANDSHAKEKEY = 1, PT_SYSMESSAGE = 2, PT_SUBSCRIBE = 3,
            PT_BROADCAST = 4, PT_PUBLISH = 5, PT_REQUEST = 6, PT_RESPONSE = 7;

        public static readonly Encoding Text = GetEncoding();
        private readonly TcpListener _listener;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Timer _pulse;
        private volatile bool _running;

        public Server(int port, IDictionary<string, string> accounts)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            Market = new Market(accounts);
            _pulse = new Timer(delegate { Pulse(); }, null, -1, -1);
        }

        public Market Market { get; private set; }
        /// <summary>A client that sends nothing (not even a heartbeat) for this long is dropped.</summary>
        public int IdleSeconds { get; set; } = 90;
        public Action<string> Log { get; set; } = delegate { };
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private static Encoding GetEncoding()
        {
            try { return Encoding.GetEncoding(950); }
            catch { return Encoding.ASCII; }
        }

        public void Start()
        {
            _running = true;
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "mps-accept" }.Start();
            _pulse.Change(250, 250);
        }

        public void Stop()
        {
            _running = false;
            _pulse.Change(-1, -1);
            _listener.Stop();
            foreach (Session s in Sessions())
                s.Close("server stopped");
        }

        /// <summary>Sends a system message to every client; returns how many got it.</summary>
        public int SysMessage(uint id, string text)
        {
            byte[] data = Text.GetBytes(text);
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(id);
            bw.Write(data.Length);
            bw.Write(data);
            Session[] all = Sessions();
            foreach (Session s in all)
                s.Send(PT_SYSMESSAGE, ms.ToArray());
            return all.Length;
        }

        public IEnumerable<string> Describe()
        {
            return Sessions().Select(s => s.ToString());
        }

        internal Session[] Sessions()
        {
            lock (_sessions)
                return _sessions.ToArray();
        }

        internal void Remove(Session s)
        {
            lock (_sessions)
                _sessions.Remove(s);
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                Socket socket;
                try { socket = _listener.AcceptSocket(); }
                catch { break; }
                var session = new Session(this, socket);
                lock (_sessions)
                    _sessions.Add(session);
                session.Start();
            }
        }

        /// <summary>Every 250 ms: broadcasts for new trades of the subscribed quote types (1000-4999;
        /// other types carry only what clients publish), idle check.</summary>
        private void Pulse()
        {
            DateTime now = Market.Now;
            foreach (Session s in Sessions())
            {
                if ((DateTime.UtcNow - s.LastReceived).TotalSeconds > IdleSeconds)
                {
                    s.Close("idle for more than " + IdleSeconds + " s");
                    continue;
                }
                foreach (var sub in s.Subscriptions().Where(sub => sub.Key >= 1000 && sub.Key < 5000))
                {
                    string data = Market.Broadcast(sub.Key, sub.Value, now, s.LastSent(sub));
                    if (data != null)
                        s.Send(PT_BROADCAST, Broadcast(sub.Key, sub.Value, Text.GetBytes(data)));
                }
            }
        }

        internal static byte[] Broadcast(ushort stype, string symbol, byte[] data)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(stype);
            bw.Write(Fixed(symbol, 20));
            bw.Write(data.Length);
            bw.Write(data);
            return ms.ToArray();
        }

        internal static byte[] Fixed(string s, int len)
        {
            byte[] b = new byte[len];
            byte[] t = Text.GetBytes(s);
            Array.Copy(t, b, Math.Min(len, t.Length));
            return b;
        }

        internal static string FixedString(BinaryReader br, int len)
        {
            string s = Text.GetString(br.ReadBytes(len));
            int z = s.IndexOf('\0');
            return z >= 0 ? s.Substring(0, z) : s;
        }

        /// <summary>Publish: handed on as a broadcast to every client subscribed to the symbol.</summary>
        internal void Publish(ushort stype, string symbol, byte[] data)
        {
            foreach (Session s in Sessions())
                if (s.IsSubscribed(stype, symbol))
                    s.Send(PT_BROADCAST, Broadcast(stype, symbol, data));
        }

        internal static byte[] Encode(byte[] payload, byte[] key, out byte state)
        {
            state = 0;
            if (payload.Length == 0)
                return payload;
            if (payload.Length > 2048)
            {
                var ms = new MemoryStream();
                var bw = new BinaryWriter(ms);
                bw.Write(payload.Length);
                bw.Write(ZlibStream.CompressBuffer(payload));
                payload = ms.ToArray();
                state |= 2;
            }
            else
                payload = (byte[])payload.Clone();
            Xor(payload, key);
            state |= 1;
            return payload;
        }

        internal static byte[] Decode(byte[] payload, byte state, byte[] key)
        {
            if ((state & 1) != 0)
                Xor(payload, key);
            if ((state & 2) != 0)
            {
                byte[] z = new byte[payload.Length - 4];
                Array.Copy(payload, 4, z, 0, z.Length);
                payload = ZlibStream.UncompressBuffer(z);
            }
            return payload;
        }

        private static void Xor(byte[] b, byte[] key)
        {
            for (int i = 0; i < b.Length; i++)
                b[i] = (byte)(b[i] ^ (i % 0x100) ^ key[i % 16]);
        }
    }

    /// <summary>One connected client.</summary>
    internal class Session
    {
        private readonly Server _server;
        private readonly Socket _socket;
        private readonly byte[] _key = new byte[16];
        private readonly Dictionary<KeyValuePair<ushort, string>, long[]> _subs = new Dictionary<KeyValuePair<ushort, string>, long[]>();
        private readonly object _sendLock = new object();
        private readonly string _peer;
        private volatile bool _closed;

        public Session(Server server, Socket socket)
        {
            _server = server;
            _socket = socket;
            _peer = socket.RemoteEndPoint.ToString();
            new Random().NextBytes(_key);
            LastReceived = DateTime.UtcNow;
        }

        public DateTime LastReceived { get; private set; }
        public string Account { get; set; }

        public override string ToString()
        {
            lock (_subs)
                return _peer + " account=" + (Account ?? "-") + " subscriptions=" + string.Join(",", _subs.Keys.Select(k => k.Value + "/" + k.Key));
        }

        public void Start()
        {
            _server.Log("client " + _peer + " connected");
            SendRaw(Server.PT_HANDSHAKEKEY, 0, _key);
            new Thread(ReadLoop) { IsBackground = true, Name = "mps-client" }.Start();
        }

        public void Close(string why)
        {
            if (_closed)
                return;
            _closed = true;
            _server.Remove(this);
            try { _socket.Shutdown(SocketShutdown.Both); } catch { }
            _socket.Close();
            _server.Log("client " + _peer + " closed: " + why);
        }

        public KeyValuePair<ushort, string>[] Subscriptions()
        {
            lock (_subs)
                return _subs.Keys.ToArray();
        }

        public bool IsSubscribed(ushort stype, string symbol)
        {
            lock (_subs)
                return _subs.ContainsKey(new KeyValuePair<ushort, string>(stype, symbol));
        }

        /// <summary>The per-subscription memory of the last trade sent.</summary>
        public long[] LastSent(KeyValuePair<ushort, string> sub)
        {
            lock (_subs)
            {
                long[] last;
                return _subs.TryGetValue(sub, out last) ? last : new long[1];
            }
        }

        public void Send(byte type, byte[] payload)
        {
            byte state;
            byte[] body = Server.Encode(payload, _key, out state);
            SendRaw(type, state, body);
        }

        private void SendRaw(byte type, byte state, byte[] body)
        {
            byte[] frame = new byte[7 + body.Length];
            frame[0] = 0xFF;
            frame[1] = type;
            frame[2] = state;
            frame[4] = (byte)(body.Length & 0xFF);
            frame[5] = (byte)((body.Length >> 8) & 0xFF);
            frame[6] = (byte)((body.Length >> 16) & 0xFF);
            frame[3] = (byte)(frame[4] ^ frame[5] ^ frame[6]);
            Array.Copy(body, 0, frame, 7, body.Length);
            try
            {
                lock (_sendLock)
                    _socket.Send(frame);
            }
            catch (Exception)
            {
                Close("send failed");
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = _socket.Receive(buffer, got, count - got, SocketFlags.None);
                if (n <= 0)
                    return false;
                got += n;
            }
            return true;
        }

        private void ReadLoop()
        {
            byte[] head = new byte[7];
            try
            {
                while (!_closed)
                {
                    if (!ReadExactly(head, 1))
                        break;
                    if (head[0] != 0xFF)
                        continue;
                    if (!ReadExactly(head, 6))
                        break;
                    byte type = head[0], state = head[1];
                    if (head[2] != (byte)(head[3] ^ head[4] ^ head[5]) || type > Server.PT_RESPONSE || state > 3)
                        continue;
                    byte[] body = new byte[head[3] | (head[4] << 8) | (head[5] << 16)];
                    if (!ReadExactly(body, body.Length))
                        break;
                    LastReceived = DateTime.UtcNow;
                    OnPacket(type, Server.Decode(body, state, _key));
                }
            }
            catch (Exception)
            {
            }
            Close("client went away");
        }

        private void OnPacket(byte type, byte[] data)
        {
            var br = new BinaryReader(new MemoryStream(data));
            switch (type)
            {
                case Server.PT_SUBSCRIBE:
                    br.ReadByte();
                    int count = br.ReadByte();
                    for (int i = 0; i < count; i++)
                    {
                        bool on = br.ReadByte() != 0;
                        var key = new KeyValuePair<ushort, string>(br.ReadUInt16(), Server.FixedString(br, 20));
                        lock (_subs)
                        {
                            if (on && !_subs.ContainsKey(key))
                                _subs.Add(key, new long[1]);
                            else if (!on)
                                _subs.Remove(key);
                        }
                        _server.Log("client " + _peer + (on ? " subscribes " : " unsubscribes ") + key.Value + "/" + key.Key);
                    }
                    break;
                case Server.PT_PUBLISH:
                    {
                        ushort stype = br.ReadUInt16();
                        string symbol = Server.FixedString(br, 20);
                        _server.Publish(stype, symbol, br.ReadBytes(br.ReadInt32()));
                    }
                    break;
                case Server.PT_REQUEST:
                    {
                        Server.FixedString(br, 16);
                        string program = Server.FixedString(br, 24);
                        uint id = br.ReadUInt32();
                        br.ReadUInt32();
                        string input = Server.Text.GetString(br.ReadBytes((int)br.ReadUInt32()));
                        ThreadPool.QueueUserWorkItem(delegate { Answer(program, id, input); });
                    }
                    break;
            }
        }

        private void Answer(string program, uint id, string input)
        {
            string error = null, answer;
            try
            {
                answer = _server.Market.Request(this, program, input, out error);
            }
            catch (Exception ex)
            {
                answer = null;
                error = "[E99]" + ex.Message;
            }
            byte[] data = Server.Text.GetBytes(error ?? answer);
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write((byte)(error == null ? 0 : 1));
            bw.Write(id);
            bw.Write(data.Length);
            bw.Write(data);
            _server.Log("client " + _peer + " " + program + " [" + input.Replace("\t", " ") + "] -> " + (error ?? data.Length + " bytes"));
            Send(Server.PT_RESPONSE, ms.ToArray());
        }
    }
}
