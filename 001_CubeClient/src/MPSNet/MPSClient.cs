/*
 * Runs a TCP client for a framed binary protocol: after connecting it waits for a handshake packet
 * carrying a 16-byte key, and only then allows subscribe, publish and request calls, each
 * serialized with BinaryWriter and wrapped by MPSPacket.CreateSendPacket. OnSendPacket keeps one
 * BeginSend in flight and queues the rest, while SocketAsync_Send drains that queue and rearms the
 * heartbeat timer. One chain of SocketAsync_Receive callbacks reads a mark byte, a 6-byte header
 * and the body, then hands each packet to OnRecvPacket. Results surface as events through UIInvoke
 * or, for synchronous requests, through per-RequestID wait handles; _Close and _Reset clear all
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ComponentAce.Compression.Libs.ZLib;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// Inherits UIInvoke, so each event below is delivered through BeginInvoke on InvokeControl
    /// when one is set, or directly on the socket or timer thread otherwise.
    /// </summary>
    public class MPSClient : MPSUIInvokeBase
    {
        #region Default Property

        /// <summary>
        /// Idle delay before a heartbeat: after each fully sent packet the timer is armed once for
        /// HeartbeatSecond * 1000 ms (30 gives 30000 ms). It is static, so it applies to every
        /// instance, and a change takes effect at the next completed send.
        /// </summary>
        public static int HeartbeatSecond = 30;
        #endregion

        #region Socket StateObject
        /// <summary>
        /// Carries state through the static socket callbacks. Receiving reuses one instance for the
        /// whole connection; each send creates its own instance holding the packet being written.
        /// </summary>
        internal class StateObject
        {
            // Client socket.
            public Socket workSocket = null;
            /// <summary>
            /// Owning client, used by the static callbacks to dispatch packets and to check that
            /// workSocket is still the current _Socket.
            /// </summary>
            public MPSClient MPSC = null;
            /// <summary>
            /// On receive, the packet whose Context is being filled, or null while a header is
            /// being read; on send, the packet being written.
            /// </summary>
            public MPSPacket packet = null;
            // Header bytes received so far, -1 while waiting for the head mark.
            public int HeaderSeek = -1;
            // Size of receive buffer.
            public const int BUFFER_SIZE = 4096;
            // Receive buffer.
            public byte[] buffer = new byte[BUFFER_SIZE];
        }

        // 在使用非同步方法時必需要 Hold 住的物件
        internal class SocketPacketStateObject
        {
            public MPSClient MPSC = null;
            public MPSPacket Packet = null;
            public SocketPacketStateObject(MPSClient setMPSC, MPSPacket setPacket)
            {
                this.MPSC = setMPSC;
                this.Packet = setPacket;
            }
        }
        #endregion


        #region Internal Method,Field
        /// <summary>
        /// Session key: _Reset swaps in a fresh 16-byte array, OnPacket_HandShakeKey copies the
        /// server's key into it, and it is passed to every STATE_ENCODE send and to RecvFinaly on
        /// each received packet.
        /// </summary>
        private byte[] Encode;

        /// <summary>
        /// Current connection, null when closed. Callbacks compare their own socket with this
        /// reference so that a late callback from an older socket does not act on a newer
        /// connection.
        /// </summary>
        internal Socket _Socket = null;
        /// <summary>
        /// Packets waiting while another send is in flight; OnSendPacketNext takes them in order of
        /// arrival.
        /// </summary>
        private LinkedList<MPSPacket> SendList = null;
        /// <summary>
        /// True while a BeginSend chain is running; it is tested and set under the SendList lock so
        /// concurrent callers cannot start two sends on the socket.
        /// </summary>
        private bool AsyncSending = false;

        /// <summary>
        /// Returns the client to its idle state: new key buffer, empty send queue, empty request
        /// and response maps, and State Normal. It runs from the constructor and after every
        /// _Close, so a synchronous Request still waiting in the old map is no longer signalled and
        /// returns null after its own timeout.
        /// </summary>
        private void _Reset()
        {
            lock (this)
            {
                Encode = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                    , 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; //128 bit key

                _Socket = null;

                SendList = new LinkedList<MPSPacket>();
                RequestIDmap = new Dictionary<uint, AutoResetEvent>();
                ResponseIDmap = new Dictionary<uint, MPSResponseItem>();
                AsyncSending = false;
                State = MPSCState.Normal;
            }
        }

        /// <summary>
        /// One-shot heartbeat timer; created disabled, armed by SocketAsync_Send after each
        /// completed packet and disabled again by _Close.
        /// </summary>
        internal System.Threading.Timer timHeartbeat;

        #endregion
        /// <summary>
        /// Sets defaults (30000 ms timeout, no Caller) and prepares the heartbeat timer and the two
        /// connect events before _Reset builds the shared collections.
        /// </summary>
        public MPSClient()
        {
            // Due time and period of -1 keep the timer off; the instance itself is passed as the
            // callback state for the static Heartbeat.
            timHeartbeat = new Timer(new System.Threading.TimerCallback(Heartbeat), this, -1, -1);
            _Caller = null;
            _evtConnect = new AutoResetEvent(false);
            _evtConnectFail = new AutoResetEvent(false);
            _Timeout = 30000;

            _Reset();
            try
            {
                // Strings are converted with code page 950 when the platform provides it;
                // otherwise ASCII is used.
                _Encoder = System.Text.Encoding.GetEncoding(950);
            }
            catch
            {
                _Encoder = System.Text.Encoding.ASCII;
            }
        }
        /// <summary>
        /// The InvokeControl overloads route events to that control's thread and the Caller
        /// overloads add an interface callback, both after the default constructor has run.
        /// </summary>
        public MPSClient(object InvokeControl)
            : this()
        {
            this.InvokeControl = InvokeControl;
        }

        public MPSClient(IMPSCEvent Caller)
            : this()
        {
            this.Caller = Caller;
        }

        public MPSClient(object InvokeControl, IMPSCEvent Caller)
            : this()
        {
            this.InvokeControl = InvokeControl;
            this.Caller = Caller;
        }

        #region 壓縮解壓縮
        /// <summary>
        /// Compresses with zlib at level 9 and prefixes the result with the input length as a
        /// 4-byte little-endian int, the layout XUncompress expects. Null or empty input returns
        /// false with outputArr null. Example: a 1000-byte input yields 4 bytes holding 1000
        /// followed by the zlib stream.
        /// </summary>
        internal static bool XCompress(byte[] inputArr, out byte[] outputArr)
        {
            outputArr = null;
            if (inputArr == null) return false;
            if (inputArr.Length == 0) return false;

            MemoryStream ms = new MemoryStream();
            ZOutputStream zStream = new ZOutputStream(ms, 9);
            bool ReturnFlag = false;
            try
            {
                zStream.Write(inputArr, 0, inputArr.Length);
                // Finish flushes the remaining deflate data into ms; without it ms.ToArray would
                // return an incomplete stream.
                zStream.Finish();

                byte[] arrCompress = ms.ToArray();
                MemoryStream msIn = new MemoryStream(arrCompress.Length + 8);
                using (BinaryWriter bw = new BinaryWriter(msIn))
                {
                    bw.Write((int)inputArr.Length);
                    bw.Write(arrCompress, 0, arrCompress.Length);
                }
                outputArr = msIn.ToArray();
                ReturnFlag = true;
            }
            finally
            {
                zStream.Close();
                ms.Close();
            }
            return ReturnFlag;
        }
        //Length(4 bytes) + Compress(Array)
        internal static bool XUncompress(byte[] inputArr, out byte[] outputArr)
        {
            outputArr = null;
            if (inputArr == null) return false;
            if (inputArr.Length == 0) return false;

            // Reads the 4-byte little-endian length prefix written by XCompress; the readers are
            // disposed here, and inflation works on a separate stream over the same array.
            int UncompLength;
            using (MemoryStream ms = new MemoryStream(inputArr))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    UncompLength = br.ReadInt32();
                }
            }
            if (UncompLength < 0) return false;
            // Wraps only the bytes after the prefix, so the inflater sees just the zlib stream.
            MemoryStream msredo = new MemoryStream(inputArr, 4, inputArr.Length - 4);
            ZInputStream zIn = new ZInputStream(msredo);
            MemoryStream msOut = new MemoryStream();
            bool ReturnFlag = false;
            try
            {
                byte[] chunk = new byte[4096];
                // rl counts the bytes still owed. Each read asks for at most 4096 and never more
                // than rl, so output stops at exactly the declared length; a declared 10000 is
                // read in pieces of up to 4096, 4096, then 1808.
                int rl = UncompLength;
                while (rl > 0)
                {
                    int readlength = zIn.Read(chunk, 0, Math.Min(chunk.Length, rl));
                    // A stream that ends before the declared length yields false; the finally
                    // block still closes all three streams.
                    if (readlength <= 0) return false;
                    msOut.Write(chunk, 0, readlength);
                    rl -= readlength;
                }
                outputArr = msOut.ToArray();
                ReturnFlag = true;
            }
            finally
            {
                zIn.Close();
                msredo.Close();
                msOut.Close();
            }
            return ReturnFlag;
        }
        #endregion
        /// <summary>
        /// Optional callback interface; each __RaiseUI_* method calls it before the matching .NET
        /// event.
        /// </summary>
        IMPSCEvent _Caller;
        public IMPSCEvent Caller
        {
            get
            {
                return _Caller;
            }
            set
            {
                _Caller = value;
            }
        }

        /// <summary>
        /// Set by OnPacket_HandShakeKey once the key arrives; Connect and Thread_VerifySession wait
        /// on it.
        /// </summary>
        AutoResetEvent _evtConnect;
        /// <summary>
        /// Set when EndConnect fails, so a waiting Connect returns false without waiting out the
        /// timeout.
        /// </summary>
        AutoResetEvent _evtConnectFail;
        int _Timeout;

        /// <summary>
        /// Per-connection counters; doConnect replaces the object on every attempt, so sizes and
        /// counts start from zero for each connection.
        /// </summary>
        public MPSSessionInfo SessionInfo { get; private set; }
        public MPSCState State { get; private set; }

        /// <summary>
        /// Default wait used by the Connect and ConnectAsync overloads that take no timeout; the
        /// setter rejects values outside 1 to 119999 ms.
        /// </summary>
        public int Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _CheckTimeout(value);
                _Timeout = value;
            }
        }

        #region OnEvent

        public event EventHandler Connected;
        public event MPSClosedEventHandler Closed;
        public event MPSBroadcastEventHandler Broadcast;
        public event MPSResponseEventHandler Response;
        public event MPSSysMessageEventHandler SysMessage;

        /// <summary>
        /// Overridable hooks: each Raise* method calls its hook first on the calling thread and
        /// delivers the Caller callback and event only when the hook returns true, so a subclass
        /// can consume or filter notifications.
        /// </summary>
        protected virtual bool OnConnected()
        {
            return true;
        }

        protected virtual bool OnClosed(MPSClosedEventArgs e)
        {
            return true;
        }

        protected virtual bool OnUserClosed()
        {
            return true;
        }

        protected virtual bool OnBroadcast(MPSBroadcastEventArgs e)
        {
            return true;
        }

        protected virtual bool OnResponse(MPSResponseEventArgs e)
        {
            return true;
        }

        protected virtual bool OnSysMessage(MPSSysMessageEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Runs through UIInvoke; Caller is notified before the Connected subscribers.
        /// </summary>
        private void __RaiseUI_Connected()
        {
            if (_Caller != null)
            {
                _Caller.onConnected();
            }
            if (Connected != null)
            {
                Connected(this, EventArgs.Empty);
            }
        }

        private void RaiseConnected()
        {
            // An empty argument array, not null, is passed, so _InvokeBase takes the parameter
            // overload; both paths end in a call with no arguments.
            if (OnConnected()) UIInvoke(new Delegate_RaiseUI_NoParam(__RaiseUI_Connected), new object[0]);
        }

        private void __RaiseUI_Closed(MPSClosedEventArgs e)
        {
            if (_Caller != null)
            {
                _Caller.onClosed(e);
            }
            if (Closed != null)
            {
                Closed(this, e);
            }
        }
        /// <summary>
        /// Wraps the close reason for the hook and listeners; _Close calls this only after the
        /// socket and shared state have been reset.
        /// </summary>
        private void RaiseClosed(MPSCloseState State)
        {
            MPSClosedEventArgs item = new MPSClosedEventArgs(State);

            if (OnClosed(item)) UIInvoke(new Delegate_RaiseUI_Closed(__RaiseUI_Closed), item);
        }

        private void __RaiseUI_Broadcast(MPSBroadcastEventArgs e)
        {
            if (_Caller != null)
            {
                _Caller.onBroadcast(e);
            }
            if (Broadcast != null)
            {
                Broadcast(this, e);
            }
        }
        /// <summary>
        /// Called from the receive callback, so with no InvokeControl the listeners run on the
        /// socket thread and the next receive waits until they return.
        /// </summary>
        private void RaiseBroadcast(MPSSymbolItem item)
        {
            MPSBroadcastEventArgs BI = new MPSBroadcastEventArgs(item);

            if (OnBroadcast(BI)) UIInvoke(new Delegate_RaiseUI_Broadcast(__RaiseUI_Broadcast), BI);
        }

        private void __RaiseUI_Response(MPSResponseEventArgs e)
        {
            if (_Caller != null)
            {
                _Caller.onResponse(e);
            }
            if (Response != null)
            {
                Response(this, e);
            }
        }
        /// <summary>
        /// Reached only for responses that no synchronous Request is waiting on; OnPacket_Response
        /// makes that choice.
        /// </summary>
        private void RaiseResponse(MPSResponseItem item)
        {
            MPSResponseEventArgs RI = new MPSResponseEventArgs(item);
            if (OnResponse(RI)) UIInvoke(new Delegate_RaiseUI_Response(__RaiseUI_Response), RI);
        }

        private void __RaiseUI_SysMessage(MPSSysMessageEventArgs e)
        {
            if (_Caller != null)
            {
                _Caller.onSysMessage(e);
            }
            if (SysMessage != null)
            {
                SysMessage(this, e);
            }
        }
        private void RaiseSysMessage(MPSSysMessageItem item)
        {
            MPSSysMessageEventArgs MI = new MPSSysMessageEventArgs(item);
            if (OnSysMessage(MI)) UIInvoke(new Delegate_RaiseUI_SysMessage(__RaiseUI_SysMessage), MI);
        }

        #endregion

        #region  Connect && Close

        /// <summary>
        /// True from the start of a connect attempt through the handshake and the live session;
        /// Normal and the close states read as false, which is what _CheckConnected tests.
        /// </summary>
        public bool IsConnect
        {
            get
            {
                switch (State)
                {
                    case MPSCState.Connecting:
                    case MPSCState.WaitHandshake:
                    case MPSCState.ConnectDone:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// MustConnected true demands IsConnect and false demands the opposite, so a second Connect
        /// while one is active throws InvalidOperationException.
        /// </summary>
        private void _CheckConnected(bool MustConnected)
        {
            if (MustConnected)
            {
                if (!IsConnect) throw new MPSSessionNotReadyException("必須連線且交握完成,才可服務呼叫");
            }
            else
            {
                if (IsConnect) throw new InvalidOperationException("處於連線狀態,無法呼叫此方法");
            }
        }

        /// <summary>
        /// Stricter than IsConnect: subscribe, publish and request need the finished handshake,
        /// because their packets are encoded with the key it delivers.
        /// </summary>
        private void _CheckIsConnectedDone()
        {
            if (State != MPSCState.ConnectDone) throw new MPSSessionNotReadyException("必須連線且交握完成,才可服務呼叫");
        }
        #region CheckParam
        /// <summary>
        /// Accepts 1 to 119999 ms; 0, negatives and 120000 or more throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void _CheckTimeout(int millisecondsTimeout)
        {
            if (millisecondsTimeout <= 0 || millisecondsTimeout >= 120000) throw new ArgumentOutOfRangeException("Timeout", "必須界於 > 0 , < 120000 (120sec) 間");
        }

        private void _CheckIP(string IP, int Port)
        {
            if (String.IsNullOrEmpty(IP)) throw new ArgumentException("必須要有伺服器 IP 或 Domain", "IP");
            // Valid TCP ports are 1 to 65535 (0xffff); the address is only checked for being
            // non-empty and is resolved later by BeginConnect.
            if (Port <= 0 || Port > 0xffff) throw new ArgumentException("不合法的通訊埠號", "Port");
        }

        #endregion


        #region Thread_VerifySession
        public void ConnectAsync(string IP, int Port)
        {
            ConnectAsync(IP, Port, Timeout);
        }

        /// <summary>
        /// Returns right after starting the connect; success is reported by the Connected event,
        /// and a failure or timeout by Closed. Argument and state errors throw before anything
        /// starts.
        /// </summary>
        public void ConnectAsync(string IP, int Port, int millisecondsVerifyTimeout)
        {

            if (!doConnect(IP, Port, true, millisecondsVerifyTimeout))
            {
                return;
            }
            // A background thread enforces the handshake timeout so the caller is not blocked, and
            // being a background thread it does not keep the process alive.
            System.Threading.Thread VSThread = new Thread(new ParameterizedThreadStart(Thread_VerifySession));
            VSThread.IsBackground = true;
            VSThread.Start(millisecondsVerifyTimeout);
        }

        /// <summary>
        /// Closes with Timout if neither the handshake nor a connect failure signals within the
        /// limit; either signal simply ends the thread, because those paths raise their own events.
        /// </summary>
        private void Thread_VerifySession(object obj)
        {
            int millisecondsVerifyTimeout = (int)obj;

            WaitHandle[] handle = new WaitHandle[2];
            handle[0] = _evtConnect;
            handle[1] = _evtConnectFail;

            switch (WaitHandle.WaitAny(handle, millisecondsVerifyTimeout, false))
            {
                case WaitHandle.WaitTimeout:
                    _Close(MPSCloseState.Timout);
                    break;
                case 0: //evtConnect
                    break;
                case 1: //evtConnectErr
                    break;
            }
        }
        #endregion

        #region ConnectAndVerify

        public bool Connect(string IP, int Port)
        {
            return Connect(IP, Port, Timeout);
        }

        /// <summary>
        /// Blocking connect: starts the asynchronous connect and then waits for the handshake, so
        /// true means the key has arrived and State is ConnectDone. False covers a socket that
        /// could not be started, a failed connect or a timeout; argument and state checks in
        /// doConnect throw instead.
        /// </summary>
        public bool Connect(string IP, int Port, int millisecondsTimeout)
        {
            if (!doConnect(IP, Port, true, millisecondsTimeout))
            {
                return false;
            }


            WaitHandle[] handle = new WaitHandle[2];
            handle[0] = _evtConnect;
            handle[1] = _evtConnectFail;

            // Index 0 is the handshake event and 1 the failure event, matching the array order
            // above; on timeout the pending socket is closed and Closed is raised.
            switch (WaitHandle.WaitAny(handle, millisecondsTimeout, false))
            {
                case WaitHandle.WaitTimeout:
                    _Close(MPSCloseState.Timout);
                    break;
                case 0: //evtConnect
                    return true;
                case 1: //evtConnectErr
                    break;
            }
            return false;
        }
        #endregion

        #region doConnect
        /// <summary>
        /// Shared start of both connect styles: validates state and arguments, resets the events,
        /// then begins a non-blocking connect whose completion runs AsyncConnect. Returns false
        /// only when creating the socket or starting the connect throws.
        /// </summary>
        private bool doConnect(string IP, int Port, bool hadTimeout, int millisecondsTimeout)
        {
            _CheckConnected(false);
            if (hadTimeout) _CheckTimeout(millisecondsTimeout);
            _CheckIP(IP, Port);

            // Clears signals left from an earlier attempt so the coming wait reacts only to this
            // connection.
            _evtConnect.Reset();
            _evtConnectFail.Reset();

            SessionInfo = new MPSSessionInfo();
            try
            {
                // Connect to a remote device.
                State = MPSCState.Connecting;
                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The socket itself is the async state, letting AsyncConnect recognise callbacks
                // that belong to a socket already closed or replaced.
                _Socket.BeginConnect(IP, Port, new AsyncCallback(AsyncConnect), _Socket);
            }
            catch (Exception)
            {
                _Close(MPSCloseState.ConnectingFail);
                return false;
            }
            return true;
        }
        #endregion

        #region AsyncEventHandler
        /// <summary>
        /// Completes the connect on the callback thread. On success it moves to WaitHandshake and
        /// starts the receive loop; the handshake packet that follows finishes the connection.
        /// </summary>
        private void AsyncConnect(IAsyncResult IR)
        {
            Socket CheckSocket = (Socket)IR.AsyncState;

            // A callback for a socket that _Close has already dropped is ignored.
            if (!object.ReferenceEquals(CheckSocket, this._Socket))
            {
                return;
            }
            try
            {
                // Complete the connection.
                _Socket.EndConnect(IR);
            }
            catch
            {
                // Signals first so a blocked Connect wakes and returns false, then closes and
                // raises Closed with ConnectingFail.
                _evtConnectFail.Set();
                _Close(MPSCloseState.ConnectingFail);
                return;
            }

            if (_Socket.Connected)
            {
                State = MPSCState.WaitHandshake;
                MPSClient.StateObject obj = new MPSClient.StateObject();
                obj.workSocket = _Socket;
                obj.MPSC = this;
                obj.packet = null;
                // Every packet starts with a single mark byte, so the loop begins by reading
                // exactly one byte.
                _Socket.BeginReceive(obj.buffer, 0, 1, 0, new AsyncCallback(SocketAsync_Receive), obj);
            }
            else
            {
                _Close(MPSCloseState.InvalidSession);
            }
        }
        #endregion

        #region Close
        /// <summary>
        /// Public close; throws if no connection is active, otherwise raises Closed with UserClose.
        /// </summary>
        public void Close()
        {
            _CheckConnected(true);
            _Close(MPSCloseState.UserClose);
        }

        /// <summary>
        /// 關閉連線的通知
        /// </summary>
        /// <param name="state"></param>
        private void _Close(MPSCloseState state)
        {

            // CloseNotify records whether a socket was actually torn down; only then is Closed
            // raised, so calling _Close on an already closed client raises nothing.
            bool CloseNotify = false;
            lock (this)
            {
                if (_Socket != null)
                {
                    CloseNotify = true;
                    try
                    {
                        // Shutdown errors are ignored because Close and the null assignment in
                        // finally must run regardless; after the null, pending callbacks fail
                        // their ReferenceEquals checks.
                        _Socket.Shutdown(SocketShutdown.Send);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        _Socket.Close();
                        _Socket = null;
                    }
                }
            }

            // Stops the heartbeat timer, then _Reset discards the key, send queue and request
            // maps.
            timHeartbeat.Change(-1, -1);
            _Reset();              //清除所有佇列

            if (CloseNotify)
            {
                switch (state)
                {
                    case MPSCloseState.Offline:
                        State = MPSCState.Close;
                        break;
                    case MPSCloseState.UserClose:
                        State = MPSCState.UserClose;
                        break;
                    case MPSCloseState.InvalidSession:
                    case MPSCloseState.ConnectingFail:
                    case MPSCloseState.Timout:
                        State = MPSCState.ConnectFail;
                        break;
                }
                State = MPSCState.Normal;
                // Closed is raised after State is back to Normal, so handlers see IsConnect false
                // and may call Connect again.
                RaiseClosed(state);
            }
            // State ends at Normal whether or not a socket existed, which re-enables Connect.
            State = MPSCState.Normal;
        }
        #endregion
        #endregion

        #region MPS Subscribe

        /// <summary>
        /// 加入訂閱
        /// </summary>
        /// <param name="IsSubscribe">是否訂閱</param>
        /// <param name="SType">訂閱類型</param>
        /// <param name="Symbol">商品代碼</param>
        public void Subscribe(bool IsSubscribe, ushort SType, string Symbol)
        {
            Subscribe(new MPSSubscribeItem(IsSubscribe, SType, Symbol));
        }

        public void Subscribe(MPSSubscribeItem SI)
        {
            if (SI == null) throw new ArgumentNullException("SI");

            Subscribe(new MPSSubscribeItem[] { SI });
        }

        /// <summary>
        /// 變更訂閱陣列
        /// </summary>
        /// <param name="Items">訂閱項目</param>
        public void Subscribe(MPSSubscribeItem[] Items)
        {
            // Requires a finished handshake; a null array throws, and an empty one sends a packet
            // with a count of zero.
            _CheckIsConnectedDone();
            if (Items == null) throw new ArgumentNullException("Items");

            // The item count is written as one byte, so 255 is the most one packet can hold.
            if (Items.Length >= 256) throw new ArgumentOutOfRangeException("Items", "一次呼叫訂閱項目上限為 255");


            byte[] data = null;
            using (MemoryStream ms = new System.IO.MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Body layout: a leading 0x01 byte, the item count, then per item a subscribe
                    // flag byte (1 on, 0 off), SType, and the symbol in a 20-byte zero-padded
                    // field.
                    bw.Write((byte)0x01);
                    bw.Write((byte)Items.Length);
                    foreach (MPSSubscribeItem SI in Items)
                    {
                        if (SI.IsSubscribe) bw.Write((byte)0x01);
                        else bw.Write((byte)0x00);
                        bw.Write(SI.SType);
                        String2BW(SI.Symbol, 20, bw);
                    }
                }
                data = ms.ToArray();
            }

            if (data != null)
            {
                // Wrapped as an encoded packet with the session key; the counters add the length
                // of Context, which is the byte array OnSendPacket actually sends.
                MPSPacket SendPacket = MPSPacket.CreateSendPacket(MPSPacket.PacketTypeEnum.PT_SUBSCRIBE, MPSPacket.StateEnum.STATE_ENCODE, data, data.Length, Encode);
                SessionInfo.SubscribeSize += (uint)SendPacket.Context.Length;
                SessionInfo.SubscribeCount += 1;
                // The return value is ignored, so a send that cannot start is not reported to the
                // caller.
                OnSendPacket(SendPacket);
            }
        }
        #endregion

        #region Publish Symbol
        /// <summary>
        /// 公告商品通知
        /// </summary>
        public void Publish(string Symbol, ushort SType, string DataString)
        {
            // The text and the current Encoder are handed to MPSSymbolItem, which supplies the
            // Data bytes that are sent.
            Publish(new MPSSymbolItem(Symbol, SType, this.Encoder, DataString));
        }

        /// <summary>
        /// 公告商品通知
        /// </summary>
        public void Publish(string Symbol, ushort SType, byte[] Data)
        {
            Publish(new MPSSymbolItem(Symbol, SType, Data));
        }

        /// <summary>
        /// 公告商品通知
        /// </summary>
        /// <param name="SymbolItem">商品訊息</param>
        public void Publish(MPSSymbolItem SymbolItem)
        {
            _CheckIsConnectedDone();
            if (SymbolItem == null) throw new ArgumentNullException("SymbolItem");

            byte[] data = null;
            using (MemoryStream ms = new System.IO.MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Body layout: SType, the symbol in a 20-byte field, a 4-byte data length,
                    // then the data; OnPacket_Broadcast reads fields in the same order.
                    bw.Write(SymbolItem.SType);
                    String2BW(SymbolItem.Symbol, 20, bw);
                    bw.Write(SymbolItem.Data.Length);
                    bw.Write(SymbolItem.Data);
                }
                data = ms.ToArray();
            }
            if (data != null)
            {
                MPSPacket SendPacket = MPSPacket.CreateSendPacket(MPSPacket.PacketTypeEnum.PT_PUBLISH,
                                                                    MPSPacket.StateEnum.STATE_ENCODE, data, data.Length, Encode);
                // Counted like subscribe: the size of the finished packet and one call.
                SessionInfo.PublishSize += (uint)SendPacket.Context.Length;
                SessionInfo.PublishCount += 1;
                OnSendPacket(SendPacket);
            }
        }
        #endregion

        #region Request and Response

        /// <summary>
        /// 登入查詢集合物件
        /// </summary>
        Dictionary<uint, AutoResetEvent> RequestIDmap = null;

        /// <summary>
        /// 查詢回應集合物件(只有同步才會有)
        /// </summary>
        Dictionary<uint, MPSResponseItem> ResponseIDmap = null;

        /// <summary>
        /// 登錄 Request ID 等待事件
        /// </summary>
        /// <returns></returns>
        private bool _RIDJoin(uint RID, out AutoResetEvent evt)
        {
            // Registers RID for a synchronous wait. Returns false if the ID is already waited on,
            // so two blocking calls cannot share an ID; on success any stored response for the ID
            // is discarded so the waiter sees only a new one.
            bool rch = false;
            evt = null;
            lock (RequestIDmap)
            {
                if (RequestIDmap.TryGetValue(RID, out evt))
                {//使用中
                    rch = false;
                }
                else
                {
                    evt = new AutoResetEvent(false);
                    RequestIDmap.Add(RID, evt);
                    rch = true;
                    try
                    {
                        ResponseIDmap.Remove(RID);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return rch;
        }

        /// <summary>
        /// 清除 Request ID 等待事件
        /// </summary>
        /// <param name="RID"></param>
        private void _RIDLeave(uint RID)
        {
            // Called by the waiter after wake-up or timeout; once the ID is removed, a response
            // for it is raised as a Response event instead.
            lock (RequestIDmap)
            {
                try
                {
                    RequestIDmap.Remove(RID);
                }
                catch (Exception)
                {
                }
            }
        }
        #region Request:AsyncCall

        /// <summary>
        /// 呼叫查詢伺服端程式(Request By Asynchronous Method)
        /// </summary>
        /// <param name="Program">伺服端查詢程式名稱</param>
        /// <param name="RequestID">我端為此筆查詢繫的代表號碼</param>
        /// <param name="InputData">查詢編碼過後的查詢資料(此資料由伺服端程式自行訂定)</param>
        public void Request(string Program, UInt32 RequestID, object InputData)
        {
            // Fire-and-forget form: no wait handle is registered, the call returns after queuing
            // the packet, and the answer arrives through the Response event. Defaults are grade 0
            // and target "*".
            Request(Program, RequestID, InputData, 0, "*", false, 0);
        }

        /// <summary>
        /// 呼叫查詢伺服端程式(Request By Synchronous Method)
        /// </summary>
        /// <param name="Program">伺服端查詢程式名稱</param>
        /// <param name="RequestID">我端為此筆查詢繫的代表號碼</param>
        /// <param name="InputData">查詢編碼過後的查詢資料(此資料由伺服端程式自行訂定)</param>
        /// <param name="millisecondsTimeout">等待回應的時間</param>
        public MPSResponseItem Request(string Program, UInt32 RequestID, object InputData, int millisecondsTimeout)
        {
            // Blocking form: waits up to millisecondsTimeout for the matching response and returns
            // it, or null on timeout.
            return Request(Program, RequestID, InputData, 0, "*", true, millisecondsTimeout);
        }

        /// <summary>
        /// Validates, optionally registers the wait, serializes and sends, then for synchronous
        /// calls blocks on the handle. Returns null for asynchronous calls and for timeouts.
        /// </summary>
        internal MPSResponseItem Request(string Program, UInt32 RequestID, object InputData, UInt32 Grade, string TargetIP, bool hadTimeout, int millisecondsTimeout)
        {
            _CheckIsConnectedDone();
            if (String.IsNullOrEmpty(Program)) throw new ArgumentException("必須有伺服端查詢程式名稱", "Program");
            if (String.IsNullOrEmpty(TargetIP)) throw new ArgumentException("必須有伺服端查詢 IP", "TargetIP");

            AutoResetEvent evt = null;
            // Registration happens before the packet is sent, so a response that arrives quickly
            // still finds the waiter.
            if (hadTimeout)
            {
                _CheckTimeout(millisecondsTimeout);
                if (!_RIDJoin(RequestID, out evt)) throw new InvalidOperationException("在同步方法中不可重覆呼叫正在等待的 RequestID");
            }

            byte[] DataArr = null;
            // Strings are encoded with Encoder and byte arrays are sent as they are; any other
            // type throws ArgumentException.
            if (InputData.GetType() == typeof(String))
            {
                DataArr = this.Encoder.GetBytes((String)InputData);
            }
            else if (InputData.GetType() == typeof(Byte[]))
            {
                DataArr = (byte[])InputData;
            }

            else throw new ArgumentException("必須是字串或是字元陣列", "InputData");



            uint DataSize = 0;
            if (DataArr != null) DataSize = (uint)DataArr.Length;

            byte[] data = null;
            using (MemoryStream ms = new System.IO.MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Body layout: target in 16 bytes, program name in 24, then RequestID, Grade
                    // and data size as 4-byte little-endian values, then the data; text longer
                    // than its field is cut off.
                    String2BW(TargetIP, 16, bw);
                    String2BW(Program, 24, bw);
                    bw.Write(RequestID);
                    bw.Write(Grade);
                    bw.Write(DataSize);
                    bw.Write(DataArr);
                }
                data = ms.ToArray();
            }
            if (data != null)
            {
                MPSPacket SendPacket = MPSPacket.CreateSendPacket(MPSPacket.PacketTypeEnum.PT_REQUEST,
                                            MPSPacket.StateEnum.STATE_ENCODE, data, data.Length, Encode);
                SessionInfo.RequestSize += (uint)SendPacket.Context.Length;
                SessionInfo.RequestCount += 1;
                OnSendPacket(SendPacket);

                // Only the synchronous path waits. On wake the ID is unregistered first and the
                // stored response taken out under its lock; on timeout the ID is just unregistered
                // and null returned.
                if (evt != null)
                {
                    if (evt.WaitOne(millisecondsTimeout, false))
                    {
                        _RIDLeave(RequestID);
                        MPSResponseItem RI = null;
                        lock (ResponseIDmap)
                        {
                            if (ResponseIDmap.TryGetValue(RequestID, out RI))
                            {
                                ResponseIDmap.Remove(RequestID);
                            }
                        }
                        return RI;
                    }
                    _RIDLeave(RequestID);
                }
            }
            return null;
        }
        #endregion
        #endregion

        #region Backgroud Method 1. Heartbeat
        /// <summary>
        /// 心跳包,TimerThread Call
        /// </summary>
        private static void Heartbeat(Object so)
        {
            // Timer callback whose state is the client given to the Timer. It sends an empty
            // PT_HEARTBEAT packet, which OnSendPacket drops when no socket is open.
            MPSClient MPSC = so as MPSClient;
            if (MPSC == null) return;

            MPSC.OnSendPacket(MPSPacket.CreateSendPacket(MPSPacket.PacketTypeEnum.PT_HEARTBEAT, MPSPacket.StateEnum.STATE_NORMAL, null, 0, null));
        }
        #endregion

        #region Socket Connect Receive Send EventHandler
        /// <summary>
        /// Receive loop: each callback starts the next read, so at most one BeginReceive is pending
        /// per connection. HeaderSeek below 0 means waiting for the mark byte, 0 to 5 counts header
        /// bytes, and a non-null packet means the body is being read. Complete packets are
        /// dispatched before the next read starts, so slow handlers delay reception.
        /// </summary>
        private static void SocketAsync_Receive(IAsyncResult ar)
        {
            bool CloseNotify = false;
            StateObject so = (StateObject)ar.AsyncState;
            Socket s = so.workSocket;
            // A socket already disconnected ends the loop and, if it is still current, closes the
            // client as Offline.
            if (!s.Connected)
            {
                CloseNotify = true;
            }
            else
            {
                try
                {
                    int read = s.EndReceive(ar);
                    if (read > 0)
                    {
                        if (so.packet == null)
                        {// HEADER
                            // Packet 頭檢核
                            if (so.HeaderSeek < 0 && read == 1 && so.buffer[0] == 0xff)
                            {//收到頭標號, 進行查詢封包長度
                                // Mark seen: request the 6 header bytes into buffer[0..5].
                                so.HeaderSeek = 0;
                                s.BeginReceive(so.buffer, 0, 6, 0, new AsyncCallback(SocketAsync_Receive), so);
                                return;
                            }
                            else if (so.HeaderSeek >= 0 && (so.HeaderSeek += read) < 6)
                            {//表頭未收齊, 續收其餘
                                // Partial header: keep filling from HeaderSeek. Example: 4 bytes
                                // arrive, HeaderSeek becomes 4, and the next read asks for 2 bytes
                                // at offset 4.
                                s.BeginReceive(so.buffer, so.HeaderSeek, 6 - so.HeaderSeek, 0, new AsyncCallback(SocketAsync_Receive), so);
                                return;
                            }
                            else if (so.HeaderSeek == 6)
                            {
                                // Header complete. Byte 0 is the packet type, 1 the state, 2 a
                                // check byte, and 3 to 5 the body length with the least
                                // significant byte first. Any failed check falls through to a
                                // fresh 1-byte read that looks for the mark again.
                                so.HeaderSeek = -1;
                                // Packet Type 檢核
                                MPSPacket.PacketTypeEnum PacketTypeValue = (MPSPacket.PacketTypeEnum)so.buffer[0];
                                if (PacketTypeValue >= MPSPacket.PacketTypeEnum.PT_CLIENT_MIN
                                     && PacketTypeValue <= MPSPacket.PacketTypeEnum.PT_FORWARD)
                                {

                                    // State 檢核
                                    MPSPacket.StateEnum StateValue = (MPSPacket.StateEnum)so.buffer[1];
                                    // The check byte must equal the XOR of the three length bytes;
                                    // length bytes 0x10, 0x02, 0x00 need check byte 0x12.
                                    if (MPSPacket.StateEnum.STATE_NORMAL <= StateValue && StateValue <= MPSPacket.StateEnum.STATE_COMPRESS_AND_ENCODE &&
                                        so.buffer[2] == (byte)(so.buffer[3] ^ (so.buffer[4] ^ so.buffer[5])))
                                    {
                                        // Builds the 24-bit length from byte 5 down to byte 3; for
                                        // 0x10, 0x02, 0x00 that is 0x000210, or 528 bytes.
                                        int ContextLength = 0;
                                        ContextLength = ContextLength * 256 + so.buffer[5];
                                        ContextLength = ContextLength * 256 + so.buffer[4];
                                        ContextLength = ContextLength * 256 + so.buffer[3];
                                        MPSPacket Pack = MPSPacket.CreateRecvPacket(PacketTypeValue, StateValue);
                                        // An empty body is dispatched at once, and execution then
                                        // falls to the 1-byte read below.
                                        if (ContextLength == 0)
                                        {
                                            so.MPSC.OnRecvPacket(Pack);
                                        }
                                        else
                                        {
                                            //查詢封包的內容長度
                                            Pack.Context = new byte[ContextLength];
                                            Pack.ContextSeek = 0;
                                            so.packet = Pack;

                                            //修正最大長度
                                            int ReadLength = StateObject.BUFFER_SIZE;
                                            // Each read is capped at the 4096-byte buffer and at
                                            // the body size; a 10000-byte body is read in pieces
                                            // of at most 4096, 4096 and 1808 bytes.
                                            if (ReadLength > ContextLength) ReadLength = ContextLength;

                                            s.BeginReceive(so.buffer, 0, ReadLength, 0, new AsyncCallback(SocketAsync_Receive), so);
                                            return;
                                        }
                                    }
                                }
                            }
                            // Resynchronises after a dispatched empty packet, a non-mark byte or a
                            // rejected header by reading one byte and looking for the mark again.
                            s.BeginReceive(so.buffer, 0, 1, 0,
                                new AsyncCallback(SocketAsync_Receive), so);
                        }
                        else
                        { //CONTEXT
                            // Each chunk lands at buffer[0], so it is copied into Context at
                            // ContextSeek before the next read reuses the buffer.
                            Array.Copy(so.buffer, 0, so.packet.Context, so.packet.ContextSeek, read);
                            so.packet.ContextSeek += read;
                            int NeedRecv = so.packet.Context.GetLength(0) - so.packet.ContextSeek;
                            // Body finished: dispatch, clear packet so the next callback parses a
                            // header, and read one byte for the next mark.
                            if (NeedRecv == 0)
                            {
                                so.MPSC.OnRecvPacket(so.packet);
                                so.packet = null;
                                s.BeginReceive(so.buffer, 0, 1, 0, new AsyncCallback(SocketAsync_Receive), so);
                            }
                            else
                            {//修正讀取量
                                if (NeedRecv > StateObject.BUFFER_SIZE) NeedRecv = StateObject.BUFFER_SIZE;
                                s.BeginReceive(so.buffer, 0, NeedRecv, 0, new AsyncCallback(SocketAsync_Receive), so);
                            }
                        }
                    }
                    else
                    {
                        // EndReceive returning 0 means the peer closed its side.
                        CloseNotify = true;
                    }
                }
                catch (SocketException)
                {
                    CloseNotify = true;
                }
                catch (ObjectDisposedException)
                {
                }
            }
            // Only a socket that is still current closes the client; an ObjectDisposedException,
            // raised once _Close has disposed the socket, ends the loop silently.
            if (CloseNotify && object.ReferenceEquals(so.workSocket, so.MPSC._Socket))
            {
                so.MPSC._Close(MPSCloseState.Offline);
            }
        }

        /// <summary>
        /// Completion step of one packet's send chain. Bytes sent advance ContextSeek; a partial
        /// send continues from there, and a finished packet starts the next queued one and rearms
        /// the heartbeat.
        /// </summary>
        private static void SocketAsync_Send(IAsyncResult ar)
        {
            bool CloseNotify = false;
            StateObject so = (StateObject)ar.AsyncState;
            Socket s = so.workSocket;
            if (!s.Connected)
            {
                CloseNotify = true;
            }
            else
            {
                try
                {
                    int read = s.EndSend(ar);
                    if (read > 0)
                    {
                        so.packet.ContextSeek += read;
                        int NeedSend = so.packet.Context.GetLength(0) - so.packet.ContextSeek;
                        if (NeedSend == 0)
                        {
                            so.MPSC.OnSendPacketNext();
                            // One-shot: due HeartbeatSecond seconds from now with period -1, so
                            // the heartbeat fires only after that much time without a completed
                            // send.
                            so.MPSC.timHeartbeat.Change(MPSClient.HeartbeatSecond * 1000, -1);
                        }
                        else
                        {
                            // Sends the remainder from ContextSeek with the same state object, so
                            // progress carries over.
                            s.BeginSend(so.packet.Context, so.packet.ContextSeek, NeedSend, SocketFlags.None,
                                new AsyncCallback(SocketAsync_Send), so);
                        }
                    }
                    else
                    {
                        CloseNotify = true;
                    }
                }
                catch (SocketException)
                {
                    CloseNotify = true;
                }
                catch (ObjectDisposedException)
                {
                }
            }

            //processCloseNotify
            if (CloseNotify && object.ReferenceEquals(so.workSocket, so.MPSC._Socket))
            {
                so.MPSC._Close(MPSCloseState.Offline);
            }
        }

        #endregion

        /// <summary>
        /// Starts sending a packet, or queues it if a send is already running. Returns false when
        /// no socket is open or starting fails, and true when queued or started; completion is
        /// handled by SocketAsync_Send.
        /// </summary>
        internal bool OnSendPacket(MPSPacket packet)
        {
            try
            {
                if (_Socket == null)
                {
                    return false;
                }

                // The flag test and set happen under the SendList lock, so concurrent callers
                // cannot both start a send; the others are appended in call order.
                lock (SendList)
                {
                    if (AsyncSending)
                    {
                        SendList.AddLast(packet);
                        return true;
                    }
                    AsyncSending = true;
                }

                if (packet.Context == null)
                {
                    return false;
                }

                AsyncSending = true;
                StateObject so = new StateObject();
                so.workSocket = this._Socket;
                so.MPSC = this;
                so.packet = packet;
                // The send chain tracks progress in the packet's ContextSeek, so it restarts from
                // 0 for every send.
                packet.ContextSeek = 0;

                _Socket.BeginSend(packet.Context, 0, packet.Context.GetLength(0), SocketFlags.None,
                    new AsyncCallback(SocketAsync_Send), so);

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the flag and takes the oldest queued packet under one lock, then sends it outside
        /// the lock; with an empty queue the client returns to idle.
        /// </summary>
        private void OnSendPacketNext()
        {
            MPSPacket next = null;
            lock (this.SendList)
            {
                AsyncSending = false;
                if (this.SendList.Count > 0)
                {
                    next = this.SendList.First.Value;
                    this.SendList.RemoveFirst();
                }
            }
            if (next != null)
                OnSendPacket(next);
        }

        /// <summary>
        /// Called on the receive thread for each complete packet; RecvFinaly gets the current key
        /// before the context is parsed. The receive loop ignores the boolean result, and unknown
        /// types are dropped.
        /// </summary>
        private bool OnRecvPacket(MPSPacket packet)
        {
            packet.RecvFinaly(Encode);
            switch (packet.PacketType)
            {
                case MPSPacket.PacketTypeEnum.PT_HEARTBEAT:
                    break;//伺服端心跳包,不做任何通知,讓下面的連線維持時間計時器再重新啟始一次.
                case MPSPacket.PacketTypeEnum.PT_HANDSHAKEKEY:
                    return OnPacket_HandShakeKey(packet);
                case MPSPacket.PacketTypeEnum.PT_BROADCAST:
                    return OnPacket_Broadcast(packet);
                case MPSPacket.PacketTypeEnum.PT_RESPONSE:
                    return OnPacket_Response(packet);
                case MPSPacket.PacketTypeEnum.PT_SYSMESSAGE:
                    return OnPacket_SysMessage(packet);
                default:
                    {
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Copies the first 16 context bytes into the existing key array so later encoded sends use
        /// them, then marks the session ready, wakes Connect and raises Connected.
        /// </summary>
        private bool OnPacket_HandShakeKey(MPSPacket packet)
        {
            Array.Copy(packet.Context, 0, Encode, 0, 16);
            State = MPSCState.ConnectDone;
            _evtConnect.Set();
            RaiseConnected();
            return true;
        }

        private bool OnPacket_Broadcast(MPSPacket packet)
        {
            MPSSymbolItem item = null;
            try
            {
                ushort SType;
                string Symbol;
                byte[] data;

                using (MemoryStream ms = new MemoryStream(packet.Context))
                {
                    using (BinaryReader br = new System.IO.BinaryReader(ms))
                    {
                        // Layout: 2-byte SType, 20-byte zero-terminated symbol, 4-byte data
                        // length, then data. Any read that throws drops the packet without
                        // touching counters or raising an event.
                        SType = br.ReadUInt16();
                        Symbol = BR2NullString(br, 20);
                        int dataLen = br.ReadInt32();
                        data = br.ReadBytes(dataLen);
                    }
                }
                item = new MPSSymbolItem(Symbol, SType, data);
            }
            catch (Exception)
            {
                return false;
            }

            SessionInfo.BroadcastSize += (uint)packet.Context.Length;
            SessionInfo.BroadcastCount++;
            RaiseBroadcast(item);
            return true;
        }

        private bool OnPacket_Response(MPSPacket packet)
        {
            MPSResponseItem item = null;
            try
            {
                byte ResponseResult;
                UInt32 RequestID;
                int DataSize;
                byte[] Data;
                using (MemoryStream ms = new MemoryStream(packet.Context))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // Layout: result byte, RequestID, data size, then data. Result 0 builds a
                        // data response; any other value builds an error response whose data is
                        // decoded as text.
                        ResponseResult = br.ReadByte();
                        RequestID = br.ReadUInt32();
                        DataSize = br.ReadInt32();
                        Data = br.ReadBytes(DataSize);
                        if (ResponseResult == 0)
                        {
                            item = new MPSResponseItem(RequestID, Encoder, Data);
                        }
                        else
                        {
                            item = new MPSResponseItem(ResponseResult, RequestID, Encoder, Encoder.GetString(Data));
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            SessionInfo.ResponseSize += (uint)packet.Context.Length;
            SessionInfo.ResponseCount++;

            //如果 RID 有登錄 則代表為同步方法呼叫
            bool Selected = false;
            // Under the RequestIDmap lock: if a synchronous Request waits on this ID, the item is
            // stored first and the handle set afterwards, so the waiter finds it; otherwise the
            // Response event is raised outside the lock.
            lock (RequestIDmap)
            {
                AutoResetEvent evt;
                if (RequestIDmap.TryGetValue(item.RequestID, out evt))
                {
                    lock (ResponseIDmap)
                    {
                        ResponseIDmap.Add(item.RequestID, item);
                        Selected = true;
                    }
                    evt.Set();
                }
            }

            //非同步處理方式(要觸發事件)
            if (!Selected) RaiseResponse(item);
            return true;
        }


        private bool OnPacket_SysMessage(MPSPacket packet)
        {
            MPSSysMessageItem item = null;
            try
            {
                UInt32 SMID;
                int MsgLength;
                byte[] Data;
                using (MemoryStream ms = new MemoryStream(packet.Context))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // Layout: message ID, 4-byte length, then message bytes, which
                        // MPSSysMessageItem receives with Encoder; a parse failure drops the
                        // message.
                        SMID = br.ReadUInt32();
                        MsgLength = br.ReadInt32();
                        Data = br.ReadBytes(MsgLength);
                        item = new MPSSysMessageItem(SMID, Encoder, Data);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            SessionInfo.BroadcastSize += (uint)packet.Context.Length;
            SessionInfo.BroadcastCount++;
            RaiseSysMessage(item);
            return true;
        }
        Encoding _Encoder;
        /// <summary>
        /// Text encoding for symbols, request strings and message text; setting null throws, so
        /// conversions never see a null encoder.
        /// </summary>
        public Encoding Encoder
        {
            get
            {
                return _Encoder;
            }
            set
            {
                if (value == null) throw new NullReferenceException("Encoder 不可以設為 Null");
                _Encoder = value;
            }
        }

        /// <summary>
        /// Reads a fixed-width field of len bytes, decodes it and cuts at the first NUL; "2330"
        /// followed by 16 zero bytes returns "2330". The reader advances by the field width
        /// whatever the text length.
        /// </summary>
        internal string BR2NullString(BinaryReader br, int len)
        {
            byte[] DataArr = br.ReadBytes(len);
            string Data = Encoder.GetString(DataArr);
            int iPos = Data.IndexOf('\0');
            if (iPos >= 0) Data = Data.Substring(0, iPos);
            return Data;
        }
        /// <summary>
        /// Writes str into exactly len bytes: shorter text is padded with zero bytes and longer
        /// text is cut to len. Example: "2330" with len 20 writes 4 bytes then 16 zeros, which
        /// BR2NullString reads back.
        /// </summary>
        internal void String2BW(string str, int len, BinaryWriter bw)
        {
            byte[] strBytes = Encoder.GetBytes(str);
            byte[] outBytes = new byte[len];

            if (strBytes.Length > outBytes.Length)
                Array.Copy(strBytes, outBytes, outBytes.Length);
            else
                Array.Copy(strBytes, outBytes, strBytes.Length);

            bw.Write(outBytes);
        }

        /// <summary>
        /// Signatures for the delegates handed to UIInvoke, one per event argument type.
        /// </summary>
        private delegate void Delegate_RaiseUI_Broadcast(MPSBroadcastEventArgs e);
        private delegate void Delegate_RaiseUI_Closed(MPSClosedEventArgs e);
        private delegate void Delegate_RaiseUI_NoParam();
        private delegate void Delegate_RaiseUI_Response(MPSResponseEventArgs e);
        private delegate void Delegate_RaiseUI_SysMessage(MPSSysMessageEventArgs e);

    }
}
