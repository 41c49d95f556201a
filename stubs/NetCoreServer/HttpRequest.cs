// Stands in for the outside NetCoreServer package's HttpRequest (XLib.Net.NetCoreServer): an HTTP/1.1
// request as read by HttpSession or written by HttpClientEx.
using System.Text;

namespace XLib.Net.NetCoreServer
{
    public class HttpRequest
    {
        readonly List<(string Name, string Value)> _headers = new();

        public string Method { get; private set; } = "";
        public string Url { get; private set; } = "";
        public string Protocol { get; private set; } = "HTTP/1.1";
        public string Body { get; private set; } = "";
        public byte[] BodyBytes { get; private set; } = Array.Empty<byte>();

        public long Headers => _headers.Count;

        public (string, string) Header(int i) => _headers[i];

        /// <summary>
        /// The first header of that name (case-insensitive), or null.
        /// </summary>
        public string? GetHeader(string name)
        {
            foreach (var h in _headers)
                if (string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase))
                    return h.Value;
            return null;
        }

        public HttpRequest Clear()
        {
            _headers.Clear();
            Method = "";
            Url = "";
            Protocol = "HTTP/1.1";
            Body = "";
            BodyBytes = Array.Empty<byte>();
            return this;
        }

        public HttpRequest SetBegin(string method, string url, string protocol = "HTTP/1.1")
        {
            Clear();
            Method = method;
            Url = url;
            Protocol = protocol;
            return this;
        }

        public HttpRequest SetHeader(string name, string value)
        {
            _headers.Add((name, value));
            return this;
        }

        public HttpRequest SetBody(string body = "")
        {
            return SetBody(Encoding.UTF8.GetBytes(body ?? ""));
        }

        public HttpRequest SetBody(byte[] body)
        {
            BodyBytes = body;
            Body = Encoding.UTF8.GetString(body);
            _headers.RemoveAll(h => string.Equals(h.Name, "Content-Length", StringComparison.OrdinalIgnoreCase));
            _headers.Add(("Content-Length", body.Length.ToString()));
            return this;
        }

        public HttpRequest MakeGetRequest(string url)
        {
            return SetBegin("GET", url).SetBody();
        }

        public HttpRequest MakePostRequest(string url, string content, string contentType = "text/plain; charset=UTF-8")
        {
            SetBegin("POST", url);
            if (!string.IsNullOrEmpty(contentType))
                SetHeader("Content-Type", contentType);
            return SetBody(content);
        }

        internal byte[] ToBytes(string host)
        {
            var sb = new StringBuilder();
            sb.Append(Method).Append(' ').Append(Url).Append(' ').Append(Protocol).Append("\r\n");
            // A Host header is added here when none was set; NetCoreServer's request is sent with
            // only the headers it was given.
            if (GetHeader("Host") == null)
                sb.Append("Host: ").Append(host).Append("\r\n");
            foreach (var h in _headers)
                sb.Append(h.Name).Append(": ").Append(h.Value).Append("\r\n");
            sb.Append("\r\n");
            return HttpWire.Join(Encoding.ASCII.GetBytes(sb.ToString()), BodyBytes);
        }

        /// <summary>
        /// Reads one request from the stream; null when the stream closes before a request starts.
        /// </summary>
        internal static async Task<HttpRequest?> ReadAsync(Stream stream, CancellationToken token)
        {
            var head = await HttpWire.ReadHeadAsync(stream, token);
            if (head == null)
                return null;

            var parts = head[0].Split(' ', 3);
            if (parts.Length < 2)
                throw new InvalidDataException("Invalid HTTP request line: " + head[0]);

            var request = new HttpRequest();
            request.SetBegin(parts[0], parts[1], parts.Length > 2 ? parts[2] : "HTTP/1.1");
            foreach (var (name, value) in HttpWire.ParseHeaders(head))
                request._headers.Add((name, value));

            var body = await HttpWire.ReadBodyAsync(stream, request.GetHeader("Content-Length"), token);
            request.BodyBytes = body;
            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }
    }
}
