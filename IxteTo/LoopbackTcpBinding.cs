using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace IxteTo
{
    // the BridaRo service's net.tcp binding (127.0.0.1, no security) with a duplex-session transport of its own: Mono's net.tcp
    // channel sleeps 50 ms before each message it reads, so a connection carries at most 20 messages a second and the replies
    // queue behind the quote call-backs; this transport reads each length-prefixed message as soon as it arrives
    public class LoopbackTcpBinding : NetTcpBinding
    {
        public LoopbackTcpBinding() : base(SecurityMode.None)
        {
        }

        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection elements = base.CreateBindingElements();
            elements.Remove<TcpTransportBindingElement>();
            elements.Add(new Transport());
            return elements;
        }

        class Transport : TransportBindingElement
        {
            public override string Scheme { get { return "net.tcp"; } }
            public override BindingElement Clone() { return new Transport(); }
            public override bool CanBuildChannelFactory<T>(BindingContext context) { return typeof(T) == typeof(IDuplexSessionChannel); }
            public override bool CanBuildChannelListener<T>(BindingContext context) { return typeof(T) == typeof(IDuplexSessionChannel); }

            public override IChannelFactory<T> BuildChannelFactory<T>(BindingContext context)
            {
                return (IChannelFactory<T>)(object)new Factory(context);
            }

            public override IChannelListener<T> BuildChannelListener<T>(BindingContext context)
            {
                return (IChannelListener<T>)(object)new Listener(context);
            }
        }

        static MessageEncoder Encoder(BindingContext context)
        {
            MessageEncodingBindingElement encoding = context.BindingParameters.Find<MessageEncodingBindingElement>()
                ?? context.Binding.Elements.Find<MessageEncodingBindingElement>();
            return encoding.CreateMessageEncoderFactory().Encoder;
        }

        // Begin/End pairs run the synchronous call on a thread of its own (a read or an accept waits for the other side and
        // would hold a pool thread that the service and the plug-ins need)
        static IAsyncResult Begin<R>(Func<R> call, AsyncCallback callback, object state)
        {
            Task<R> task = Task.Factory.StartNew(_ => call(), state, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        static IAsyncResult Begin(Action call, AsyncCallback callback, object state)
        {
            return Begin<object>(() => { call(); return null; }, callback, state);
        }

        static R End<R>(IAsyncResult result)
        {
            return ((Task<R>)result).GetAwaiter().GetResult();
        }

        class Factory : ChannelFactoryBase<IDuplexSessionChannel>
        {
            readonly MessageEncoder m_encoder;

            public Factory(BindingContext context) : base(context.Binding)
            {
                m_encoder = Encoder(context);
            }

            protected override IDuplexSessionChannel OnCreateChannel(EndpointAddress address, Uri via)
            {
                return new Channel(this, m_encoder, null, address, via);
            }

            protected override void OnOpen(TimeSpan timeout) { }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => { }, callback, state); }
            protected override void OnEndOpen(IAsyncResult result) { End<object>(result); }
        }

        class Listener : ChannelListenerBase<IDuplexSessionChannel>
        {
            readonly MessageEncoder m_encoder;
            readonly Uri m_uri;
            TcpListener m_listener;

            public Listener(BindingContext context) : base(context.Binding)
            {
                m_encoder = Encoder(context);
                m_uri = context.ListenUriBaseAddress;
            }

            public override Uri Uri { get { return m_uri; } }

            protected override void OnOpen(TimeSpan timeout)
            {
                m_listener = new TcpListener(IPAddress.Loopback, m_uri.Port);
                m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_listener.Start();
            }

            protected override void OnClose(TimeSpan timeout) { m_listener.Stop(); }
            protected override void OnAbort() { m_listener.Stop(); }

            // null once the listener is closed
            protected override IDuplexSessionChannel OnAcceptChannel(TimeSpan timeout)
            {
                try { return new Channel(this, m_encoder, m_listener.AcceptTcpClient(), new EndpointAddress(m_uri), m_uri); }
                catch (Exception) when (State != CommunicationState.Opened) { return null; }
            }

            protected override bool OnWaitForChannel(TimeSpan timeout) { return m_listener.Server.Poll((int)Math.Min(int.MaxValue, timeout.Ticks / 10), SelectMode.SelectRead); }
            protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => OnAcceptChannel(timeout), callback, state); }
            protected override IDuplexSessionChannel OnEndAcceptChannel(IAsyncResult result) { return End<IDuplexSessionChannel>(result); }
            protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => OnWaitForChannel(timeout), callback, state); }
            protected override bool OnEndWaitForChannel(IAsyncResult result) { return End<bool>(result); }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => OnOpen(timeout), callback, state); }
            protected override void OnEndOpen(IAsyncResult result) { End<object>(result); }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => OnClose(timeout), callback, state); }
            protected override void OnEndClose(IAsyncResult result) { End<object>(result); }
        }

        // one TCP connection; each message goes as its 4-byte length and the encoder's bytes
        class Channel : ChannelBase, IDuplexSessionChannel, IDuplexSession
        {
            readonly MessageEncoder m_encoder;
            readonly EndpointAddress m_remote;
            readonly Uri m_via;
            readonly bool m_service_side;
            readonly string m_id = Guid.NewGuid().ToString();
            TcpClient m_client;
            Stream m_stream;
            bool m_ended;

            public Channel(ChannelManagerBase manager, MessageEncoder encoder, TcpClient client, EndpointAddress remote, Uri via) : base(manager)
            {
                m_encoder = encoder;
                m_client = client;
                m_remote = remote;
                m_via = via;
                m_service_side = client != null;
            }

            public EndpointAddress LocalAddress { get { return m_service_side ? m_remote : null; } }
            public EndpointAddress RemoteAddress { get { return m_remote; } }
            public Uri Via { get { return m_via; } }
            public IDuplexSession Session { get { return this; } }
            public string Id { get { return m_id; } }

            protected override void OnOpen(TimeSpan timeout)
            {
                if (m_client == null)
                    m_client = new TcpClient(m_via.Host, m_via.Port);
                m_client.NoDelay = true;
                m_stream = m_client.GetStream();
            }

            protected override void OnClose(TimeSpan timeout) { m_client?.Close(); }
            protected override void OnAbort() { m_client?.Close(); }

            public void Send(Message message) { Send(message, DefaultSendTimeout); }

            public void Send(Message message, TimeSpan timeout)
            {
                ThrowIfDisposedOrNotOpen();
                if (!m_service_side && message.Headers.To == null)
                    message.Headers.To = m_remote.Uri;
                MemoryStream buffer = new MemoryStream();
                buffer.Position = 4;
                m_encoder.WriteMessage(message, buffer);
                byte[] bytes = buffer.GetBuffer();
                BitConverter.GetBytes((int)buffer.Length - 4).CopyTo(bytes, 0);
                lock (m_stream)
                    m_stream.Write(bytes, 0, (int)buffer.Length);
            }

            // false when the other side has closed the connection (the session ends); an ended channel throws
            public bool TryReceive(TimeSpan timeout, out Message message)
            {
                ThrowIfDisposedOrNotOpen();
                if (m_ended)
                    throw new CommunicationException("The session has ended.");
                message = null;
                byte[] size = Read(4);
                byte[] bytes = size == null ? null : Read(BitConverter.ToInt32(size, 0));
                if (bytes == null)
                    return !(m_ended = true);
                message = m_encoder.ReadMessage(new MemoryStream(bytes), int.MaxValue);
                return true;
            }

            byte[] Read(int count)
            {
                byte[] bytes = new byte[count];
                try
                {
                    for (int done = 0, n; done < count; done += n)
                        if ((n = m_stream.Read(bytes, done, count - done)) == 0)
                            return null;
                }
                catch (IOException) { return null; }
                catch (ObjectDisposedException) { return null; }
                return bytes;
            }

            public Message Receive() { return Receive(DefaultReceiveTimeout); }

            public Message Receive(TimeSpan timeout)
            {
                Message message;
                if (!TryReceive(timeout, out message))
                    throw new CommunicationException("The session has ended.");
                return message;
            }

            public bool WaitForMessage(TimeSpan timeout) { return m_client.Client.Poll((int)Math.Min(int.MaxValue, timeout.Ticks / 10), SelectMode.SelectRead); }

            public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state) { return Begin(() => Send(message), callback, state); }
            public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => Send(message, timeout), callback, state); }
            public void EndSend(IAsyncResult result) { End<object>(result); }
            public IAsyncResult BeginReceive(AsyncCallback callback, object state) { return Begin(() => Receive(), callback, state); }
            public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => Receive(timeout), callback, state); }
            public Message EndReceive(IAsyncResult result) { return End<Message>(result); }

            public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return Begin(() => { Message m; bool got = TryReceive(timeout, out m); return Tuple.Create(got, m); }, callback, state);
            }

            public bool EndTryReceive(IAsyncResult result, out Message message)
            {
                Tuple<bool, Message> got = End<Tuple<bool, Message>>(result);
                message = got.Item2;
                return got.Item1;
            }

            public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => WaitForMessage(timeout), callback, state); }
            public bool EndWaitForMessage(IAsyncResult result) { return End<bool>(result); }

            public void CloseOutputSession() { CloseOutputSession(DefaultCloseTimeout); }
            public void CloseOutputSession(TimeSpan timeout) { m_client.Client.Shutdown(SocketShutdown.Send); }
            public IAsyncResult BeginCloseOutputSession(AsyncCallback callback, object state) { return Begin(() => CloseOutputSession(), callback, state); }
            public IAsyncResult BeginCloseOutputSession(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => CloseOutputSession(timeout), callback, state); }
            public void EndCloseOutputSession(IAsyncResult result) { End<object>(result); }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => OnOpen(timeout), callback, state); }
            protected override void OnEndOpen(IAsyncResult result) { End<object>(result); }
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return Begin(() => OnClose(timeout), callback, state); }
            protected override void OnEndClose(IAsyncResult result) { End<object>(result); }
        }
    }
}
