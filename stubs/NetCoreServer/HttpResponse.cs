// Stands in for the outside NetCoreServer package's HttpResponse (XLib.Net.NetCoreServer): an HTTP/1.1
// response as built by a session or read by HttpClientEx.
using System.Text;

namespace XLib.Net.NetCoreServer
{
    public class HttpResponse
    {
        readonly List<(string Name, string Value)> _headers = new();

        public int Status { get; private set; }
        public string StatusPhrase { get; private set; } = "";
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

        public HttpResponse Clear()
        {
            _headers.Clear();
            Status = 0;
            StatusPhrase = "";
            Protocol = "HTTP/1.1";
            Body = "";
            BodyBytes = Array.Empty<byte>();
            return this;
        }

        public HttpResponse SetBegin(int status, string protocol = "HTTP/1.1")
        {
            Clear();
            Status = status;
            StatusPhrase = GetStatusPhrase(status);
            Protocol = protocol;
            return this;
        }

        public HttpResponse SetContentType(string contentType)
        {
            return SetHeader("Content-Type", contentType);
        }

        public HttpResponse SetHeader(string name, string value)
        {
            _headers.Add((name, value));
            return this;
        }

        public HttpResponse SetBody(string body = "")
        {
            return SetBody(Encoding.UTF8.GetBytes(body ?? ""));
        }

        public HttpResponse SetBody(byte[] body)
        {
            BodyBytes = body;
            Body = Encoding.UTF8.GetString(body);
            _headers.RemoveAll(h => string.Equals(h.Name, "Content-Length", StringComparison.OrdinalIgnoreCase));
            _headers.Add(("Content-Length", body.Length.ToString()));
            return this;
        }

        public HttpResponse MakeOkResponse(int status = 200)
        {
            return SetBegin(status).SetBody();
        }

        public HttpResponse MakeErrorResponse(int status, string content = "", string contentType = "text/plain; charset=UTF-8")
        {
            SetBegin(status);
            if (!string.IsNullOrEmpty(contentType))
                SetContentType(contentType);
            return SetBody(content);
        }

        public HttpResponse MakeErrorResponse(string content = "", string contentType = "text/plain; charset=UTF-8")
        {
            return MakeErrorResponse(500, content, contentType);
        }

        public HttpResponse MakeGetResponse(string content = "", string contentType = "text/plain; charset=UTF-8")
        {
            return MakeGetResponse(Encoding.UTF8.GetBytes(content ?? ""), contentType);
        }

        public HttpResponse MakeGetResponse(byte[] content, string contentType = "text/plain; charset=UTF-8")
        {
            SetBegin(200);
            if (!string.IsNullOrEmpty(contentType))
                SetContentType(contentType);
            return SetBody(content);
        }

        internal byte[] ToBytes()
        {
            var sb = new StringBuilder();
            sb.Append(Protocol).Append(' ').Append(Status).Append(' ').Append(StatusPhrase).Append("\r\n");
            foreach (var h in _headers)
                sb.Append(h.Name).Append(": ").Append(h.Value).Append("\r\n");
            if (GetHeader("Content-Length") == null)
                sb.Append("Content-Length: ").Append(BodyBytes.Length).Append("\r\n");
            sb.Append("\r\n");
            return HttpWire.Join(Encoding.ASCII.GetBytes(sb.ToString()), BodyBytes);
        }

        /// <summary>
        /// Reads one response from the stream; null when the stream closes before a response starts.
        /// </summary>
        internal static async Task<HttpResponse?> ReadAsync(Stream stream, CancellationToken token)
        {
            var head = await HttpWire.ReadHeadAsync(stream, token);
            if (head == null)
                return null;

            var parts = head[0].Split(' ', 3);
            if (parts.Length < 2 || !int.TryParse(parts[1], out int status))
                throw new InvalidDataException("Invalid HTTP status line: " + head[0]);

            var response = new HttpResponse();
            response.SetBegin(status, parts[0]);
            response.StatusPhrase = parts.Length > 2 ? parts[2] : "";
            foreach (var (name, value) in HttpWire.ParseHeaders(head))
                response._headers.Add((name, value));

            var body = await HttpWire.ReadBodyAsync(stream, response.GetHeader("Content-Length"), token);
            response.BodyBytes = body;
            response.Body = Encoding.UTF8.GetString(body);
            return response;
        }

        /// <summary>
        /// Only these codes get a phrase here, and any other, such as 202 or 429, gives "Unknown";
        /// NetCoreServer's response knows the standard phrase for far more codes.
        /// </summary>
        static string GetStatusPhrase(int status) => status switch
        {
            200 => "OK",
            201 => "Created",
            204 => "No Content",
            301 => "Moved Permanently",
            302 => "Found",
            304 => "Not Modified",
            400 => "Bad Request",
            401 => "Unauthorized",
            403 => "Forbidden",
            404 => "Not Found",
            405 => "Method Not Allowed",
            408 => "Request Timeout",
            500 => "Internal Server Error",
            501 => "Not Implemented",
            503 => "Service Unavailable",
            _ => "Unknown",
        };
    }
}
