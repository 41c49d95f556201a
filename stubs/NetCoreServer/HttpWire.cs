// Part of the stand-in for the outside NetCoreServer package: reading HTTP/1.1 message heads and
// Content-Length bodies from a stream.
using System.Text;

namespace XLib.Net.NetCoreServer
{
    internal static class HttpWire
    {
        const int MaxHeadLength = 64 * 1024;

        public static byte[] Join(byte[] a, byte[] b)
        {
            var result = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, result, 0, a.Length);
            Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
            return result;
        }

        /// <summary>
        /// Reads the start line and header lines up to the blank line; null at end of stream before
        /// any byte.
        /// </summary>
        public static async Task<List<string>?> ReadHeadAsync(Stream stream, CancellationToken token)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                int n = await stream.ReadAsync(one, 0, 1, token);
                if (n == 0)
                {
                    if (bytes.Count == 0)
                        return null;
                    throw new EndOfStreamException("Connection closed inside an HTTP header");
                }
                bytes.Add(one[0]);
                int c = bytes.Count;
                if (c >= 4 && bytes[c - 4] == '\r' && bytes[c - 3] == '\n' && bytes[c - 2] == '\r' && bytes[c - 1] == '\n')
                    break;
                if (c > MaxHeadLength)
                    throw new InvalidDataException("HTTP header too long");
            }

            string text = Encoding.ASCII.GetString(bytes.ToArray(), 0, bytes.Count - 4);
            return text.Split("\r\n").ToList();
        }

        public static IEnumerable<(string Name, string Value)> ParseHeaders(List<string> head)
        {
            for (int i = 1; i < head.Count; i++)
            {
                int colon = head[i].IndexOf(':');
                if (colon > 0)
                    yield return (head[i].Substring(0, colon).Trim(), head[i].Substring(colon + 1).Trim());
            }
        }

        public static async Task<byte[]> ReadBodyAsync(Stream stream, string? contentLength, CancellationToken token)
        {
            if (string.IsNullOrEmpty(contentLength) || !int.TryParse(contentLength, out int length) || length <= 0)
                return Array.Empty<byte>();

            var body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = await stream.ReadAsync(body, read, length - read, token);
                if (n == 0)
                    throw new EndOfStreamException("Connection closed inside an HTTP body");
                read += n;
            }
            return body;
        }
    }
}
