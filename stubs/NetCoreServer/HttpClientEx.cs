// Stands in for the outside NetCoreServer package's HttpClientEx (XLib.Net.NetCoreServer): connects
// over TCP to one endpoint and sends HTTP/1.1 requests, returning the server's responses.
using System.Net;
using System.Net.Sockets;

namespace XLib.Net.NetCoreServer
{
    public class HttpClientEx : IDisposable
    {
        static readonly TimeSpan _defaultTimeout = TimeSpan.FromMinutes(1);

        TcpClient? _client;
        Stream? _reader;
        readonly SemaphoreSlim _lock = new(1, 1);

        public IPEndPoint Endpoint { get; }
        public HttpRequest Request { get; } = new();
        public bool IsConnected => _client?.Connected ?? false;

        public HttpClientEx(IPEndPoint endpoint)
        {
            Endpoint = endpoint;
        }

        public HttpClientEx(IPAddress address, int port) : this(new IPEndPoint(address, port))
        {
        }

        /// <summary>
        /// Builds a new request for each call, so the Request property stays empty; NetCoreServer's
        /// client builds these into its own Request instead.
        /// </summary>
        public Task<HttpResponse> SendGetRequest(string url, TimeSpan? timeout = null)
        {
            return SendRequest(new HttpRequest().MakeGetRequest(url), timeout);
        }

        public Task<HttpResponse> SendPostRequest(string url, string content, TimeSpan? timeout = null)
        {
            return SendRequest(new HttpRequest().MakePostRequest(url, content), timeout);
        }

        /// <summary>
        /// Sends the request (connecting first if needed) and waits for the response; throws
        /// TimeoutException when none comes within the timeout.
        /// </summary>
        public async Task<HttpResponse> SendRequest(HttpRequest request, TimeSpan? timeout = null)
        {
            using var cancel = new CancellationTokenSource(timeout ?? _defaultTimeout);
            try
            {
                await _lock.WaitAsync(cancel.Token);
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException("No response from " + Endpoint);
            }
            try
            {
                if (!IsConnected)
                {
                    Disconnect();
                    var client = new TcpClient(Endpoint.AddressFamily);
                    await client.ConnectAsync(Endpoint, cancel.Token);
                    _client = client;
                    _reader = new BufferedStream(client.GetStream());
                }

                var stream = _client!.GetStream();
                var bytes = request.ToBytes(Endpoint.ToString());
                await stream.WriteAsync(bytes, cancel.Token);
                await stream.FlushAsync(cancel.Token);

                var response = await HttpResponse.ReadAsync(_reader!, cancel.Token);
                if (response == null)
                    throw new IOException("Connection closed before a response");
                return response;
            }
            catch (OperationCanceledException)
            {
                Disconnect();
                throw new TimeoutException("No response from " + Endpoint);
            }
            finally
            {
                _lock.Release();
            }
        }

        public bool Disconnect()
        {
            var client = _client;
            if (client == null)
                return false;
            _client = null;
            _reader = null;
            client.Dispose();
            return true;
        }

        public void Dispose()
        {
            Disconnect();
            GC.SuppressFinalize(this);
        }
    }
}
