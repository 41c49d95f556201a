// Stands in for the outside NetCoreServer package's HttpServer and HttpSession bases
// (XLib.Net.NetCoreServer): a TCP listener that reads HTTP/1.1 requests on each connection and
// hands them to the session.
using System.Net;
using System.Net.Sockets;

namespace XLib.Net.NetCoreServer
{
    public class HttpServer
    {
        TcpListener? _listener;
        CancellationTokenSource? _cancel;
        readonly List<HttpSession> _sessions = new();

        public IPAddress Address { get; }
        public int Port { get; private set; }
        public bool IsStarted { get; private set; }

        public HttpServer(IPAddress address, int port)
        {
            Address = address;
            Port = port;
        }

        /// <summary>
        /// Starts listening; false if already started. A port that can't be bound throws.
        /// </summary>
        public virtual bool Start()
        {
            if (IsStarted)
                return false;

            OnStarting();
            var listener = new TcpListener(Address, Port);
            listener.Start();
            _listener = listener;
            // Port 0 asks the system for a free port; keep the one it gave.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _cancel = new CancellationTokenSource();
            IsStarted = true;
            _ = AcceptLoopAsync(listener, _cancel.Token);
            OnStarted();
            return true;
        }

        public virtual bool Stop()
        {
            if (!IsStarted)
                return false;

            OnStopping();
            IsStarted = false;
            _cancel?.Cancel();
            _listener?.Stop();
            _listener = null;

            HttpSession[] sessions;
            lock (_sessions)
                sessions = _sessions.ToArray();
            foreach (var session in sessions)
                session.Disconnect();

            OnStopped();
            return true;
        }

        protected virtual HttpSession CreateSession() => new HttpSession(this);

        protected virtual void OnStarting() { }
        protected virtual void OnStarted() { }
        protected virtual void OnStopping() { }
        protected virtual void OnStopped() { }
        protected virtual void OnError(SocketError error) { }

        async Task AcceptLoopAsync(TcpListener listener, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                Socket socket;
                try
                {
                    socket = await listener.AcceptSocketAsync(token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException ex)
                {
                    if (token.IsCancellationRequested)
                        break;
                    OnError(ex.SocketErrorCode);
                    continue;
                }

                var session = CreateSession();
                lock (_sessions)
                    _sessions.Add(session);
                _ = RunSessionAsync(session, socket, token);
            }
        }

        async Task RunSessionAsync(HttpSession session, Socket socket, CancellationToken token)
        {
            try
            {
                await session.RunAsync(socket, token);
            }
            catch (SocketException ex)
            {
                OnError(ex.SocketErrorCode);
            }
            finally
            {
                lock (_sessions)
                    _sessions.Remove(session);
            }
        }
    }

    public class HttpSession
    {
        Socket? _socket;
        NetworkStream? _stream;

        public HttpServer Server { get; }
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// The connection's socket; RemoteEndPoint is the client.
        /// </summary>
        public Socket Socket => _socket ?? throw new InvalidOperationException("Session not connected");

        public bool IsConnected => _socket?.Connected ?? false;

        /// <summary>
        /// A fresh response to fill in for the request being handled.
        /// </summary>
        public HttpResponse Response { get; private set; } = new();

        public HttpSession(HttpServer server)
        {
            Server = server;
        }

        internal async Task RunAsync(Socket socket, CancellationToken token)
        {
            _socket = socket;
            _stream = new NetworkStream(socket, ownsSocket: true);
            var reader = new BufferedStream(_stream);
            OnConnected();
            try
            {
                while (!token.IsCancellationRequested)
                {
                    HttpRequest? request;
                    try
                    {
                        request = await HttpRequest.ReadAsync(reader, token);
                    }
                    catch (Exception ex) when (ex is IOException or InvalidDataException)
                    {
                        OnReceivedRequestError(new HttpRequest(), ex.Message);
                        break;
                    }
                    if (request == null)
                        break;

                    Response = new HttpResponse();
                    OnReceivedRequest(request);

                    if (string.Equals(request.GetHeader("Connection"), "close", StringComparison.OrdinalIgnoreCase))
                        break;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                Disconnect();
                OnDisconnected();
            }
        }

        /// <summary>
        /// Called for each request read; sends a 404 unless overridden.
        /// </summary>
        protected virtual void OnReceivedRequest(HttpRequest request)
        {
            // NetCoreServer's own default OnReceivedRequest does nothing, so a request that a
            // subclass leaves unhandled gets no reply there, whereas this stub answers it with a
            // 404.
            SendResponse(Response.MakeErrorResponse(404, "Not Found"));
        }

        protected virtual void OnReceivedRequestError(HttpRequest request, string error) { }
        protected virtual void OnConnected() { }
        protected virtual void OnDisconnected() { }

        public bool SendResponse(HttpResponse response)
        {
            var stream = _stream;
            if (stream == null)
                return false;
            try
            {
                var bytes = response.ToBytes();
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
                return true;
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException)
            {
                return false;
            }
        }

        public bool SendResponse() => SendResponse(Response);

        /// <summary>
        /// The response is written and flushed on the calling thread before the task is created, so
        /// the task has already finished when it is returned. NetCoreServer's SendResponseAsync
        /// returns a bool right away and leaves the send to run in the background.
        /// </summary>
        public Task<bool> SendResponseAsync(HttpResponse response) => Task.FromResult(SendResponse(response));

        /// <summary>
        /// This Disconnect raises no hook of its own, and OnDisconnected runs only when RunAsync's
        /// loop ends. NetCoreServer's Disconnect raises the disconnect handlers itself.
        /// </summary>
        public bool Disconnect()
        {
            var stream = _stream;
            if (stream == null)
                return false;
            _stream = null;
            try
            {
                _socket?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
            {
            }
            stream.Dispose();
            return true;
        }
    }
}
