/*
 * Keeps one TCP client connection that sends UTF-8 text lines and passes received data to a
 * callback only in whole CRLF-terminated lines. The socket connects lazily the first time it is
 * used through the TcpSocket property, and that also starts an asynchronous receive loop that
 * re-arms itself after each read. Incoming bytes are decoded and buffered until a CRLF arrives,
 * then go either to the ID callback (tagged with m_id) or to the plain callback. A zero-byte read
 * or a socket error calls the connection-loss callback. RestartService swaps in a fresh socket and
 * resends the last request.
 */
namespace SolneRex {
    using System;
    using System.Net.Sockets;
    using System.Text;
    
    internal class TcpSocketConnection : IDisposable {
        //private numbers
        private const int MTcpBufferSize = 4096;
        private readonly byte[] m_tcp_buffer = new byte[MTcpBufferSize];
        private Socket m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private readonly string m_host;
        private readonly int m_port;
        private StringBuilder m_recieved_data = new StringBuilder();
        private readonly Decoder m_utf8 = Encoding.UTF8.GetDecoder(); // keeps a character split across reads
        /// <summary>
        /// Sized by GetMaxCharCount for a full buffer, so decoding any single read always fits.
        /// </summary>
        private readonly char[] m_chars = new char[Encoding.UTF8.GetMaxCharCount(MTcpBufferSize)];

        private OnData m_on_data_event = null;
        private OnDataByID m_on_data_byID = null;
        private OnConnectionLoss m_connection_loss = null;

        /// <summary>
        /// Stays -1 for the constructor without an ID, which makes process_data use the plain
        /// callback.
        /// </summary>
        private readonly int m_id = -1;
        /// <summary>
        /// The last string passed to Send, which RestartService sends again on the new socket.
        /// </summary>
        private string this_connection_request = "";
        private volatile bool disposed = false;

        public TcpSocketConnection(string host, int port, OnData on_data_event, OnConnectionLoss callback)
        { //без ID
            m_host = host;
            m_port = port;

            m_on_data_event = on_data_event;
            m_connection_loss = callback;
        }

        /// <summary>
        /// Only a non-negative id makes process_data call on_data_event; with a negative id the
        /// plain callback is null, so received data is not delivered.
        /// </summary>
        public TcpSocketConnection(string host, int port, OnDataByID on_data_event, int id, OnConnectionLoss callback)
        {
            m_host = host;
            m_port = port;

            m_on_data_byID = on_data_event;

            m_id = id;

            m_connection_loss = callback;
        }

        /// <summary>
        /// The buffer and decoder are reset before sending, so no partial line or split character
        /// from the old socket leaks into the new stream.
        /// </summary>
        public void RestartService()
        {
            Socket old_socket = m_socket;
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_recieved_data = new StringBuilder(); // a line the old socket left unfinished
            m_utf8.Reset();
            try
            {
                // Send goes through TcpSocket, which connects the new socket and starts its
                // receive loop before writing.
                Send(this_connection_request);
            }
            finally
            {
                // Runs even if connecting fails; the old socket's pending callback then sees a
                // different AsyncState and returns.
                old_socket.Close();
            }
        }

        public void StopService()
        {
            try
            {
                m_socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {

            }
            m_socket.Close();
        }

        /// <summary>
        /// Each access connects if needed, so callers never connect explicitly.
        /// </summary>
        private Socket TcpSocket
        {
            get
            {
                if (disposed)
                {
                    System.Diagnostics.Trace.TraceInformation("TcpSocketConnection. Object already disposed!");
                    throw new ObjectDisposedException("TcpSocketConnection");
                }

                if (!m_socket.Connected)
                {
                    m_socket.Connect(m_host, m_port);
                    // By now the socket is connected, so start_receive's own use of TcpSocket does
                    // not connect again.
                    start_receive();
                }

                return m_socket;
            }
        }

        /// <summary>
        /// Returns false on any connect failure instead of throwing, and starts the receive loop
        /// only after a fresh connect.
        /// </summary>
        public bool CheckConnect() {
            bool status = false;

            try
            {
                if (m_socket.Connected)
                    status = true;
                else
                {
                    m_socket.Connect(m_host, m_port);

                    if (m_socket.Connected)
                    {
                        status = true;
                        start_receive();
                    }
                }
            }
            catch (Exception)
            {

            }

            return status;
        }
        
        public void Dispose() {
            // The loss callback is cleared first, so closing the socket below cannot report a
            // connection loss.
            connect_loss_inactivate();

            if (disposed) 
                return;

            disposed = true;
            
            try {
                m_socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception) {

            }
            m_socket.Close();
        }
        
        private void start_receive() {
            if (check_connection_loss()) 
                return;

            // The socket is passed as state so the callback can tell whether it belongs to the
            // current socket.
            TcpSocket.BeginReceive(m_tcp_buffer, 0, m_tcp_buffer.Length, SocketFlags.None, 
                new AsyncCallback(tcp_recieve_callback), m_socket);
        }
        
        private void tcp_recieve_callback(IAsyncResult ar) 
        {
            try 
            {
                if (ar.AsyncState != m_socket) // a socket closed by RestartService
                    return;
                if (check_connection_loss()) 
                    return;

                int count = m_socket.EndReceive(ar);
                // Zero bytes means the peer closed the stream; raising SocketException sends it to
                // lost_impl like other socket errors.
                if (count == 0)
                    throw new SocketException();

                process_data(count);
                start_receive();
            }
            catch (SocketException) {
                lost_impl();
            }
            catch (ObjectDisposedException) {
            }
            catch (ArgumentException)
            {
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Assert(false, ex.ToString());
            }
        }
        
        private bool check_connection_loss() {
            if (!m_socket.Connected)
            {
                lost_impl();
                return true;
            }
            return false;
        }
        
        private void lost_impl() {
            if (m_connection_loss != null)
                m_connection_loss();
        }
        
        public void connect_loss_inactivate() {
            m_connection_loss = null;
        }
        
        private void process_data(int bytes) {

            m_recieved_data.Append(m_chars, 0, m_utf8.GetChars(m_tcp_buffer, 0, bytes, m_chars, 0));
            System.Diagnostics.Trace.Assert(bytes <= MTcpBufferSize, "Message buffer overflow." );
            string data_received = m_recieved_data.ToString();
            // For buffered "A\r\nB", LastIndexOf gives 1, so end is 3: "A\r\n" is delivered and
            // "B" is kept. With no CRLF, end is 1 and everything stays buffered.
            int end = data_received.LastIndexOf("\r\n", StringComparison.Ordinal) + 2; // whole lines only, the rest waits for the next read
            if (end < 2)
                return;
            string data_completed = data_received.Substring(0, end);

            if (m_id >= 0 & m_on_data_byID != null)
                m_on_data_byID(m_id, data_completed);

            else if (m_on_data_event != null)
                m_on_data_event(data_completed);

            m_recieved_data = new StringBuilder(data_received.Substring(end));
        }
        
        public void Send(string s) {
            if (!TcpSocket.Connected)
            {
                System.Diagnostics.Trace.TraceInformation("!!! Disconnected. Message is not sent: " + s);
                return;
            }

            // Recorded only once the socket is connected, so a message that is not sent is never
            // replayed.
            this_connection_request = s; //сохраняем последний запрос для переустановки связи с сервером
            try
            {
                System.Diagnostics.Trace.TraceInformation("toAPI (TCP): {0}", s);
                // The CRLF appended here is the same line ending that process_data splits on when
                // receiving.
                TcpSocket.Send(System.Text.Encoding.UTF8.GetBytes(s + "\r\n"));
            }
            catch (Exception)
            {
            }
        }
    }
}
