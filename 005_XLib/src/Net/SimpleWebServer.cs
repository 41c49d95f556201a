using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using XLib.Net.NetCoreServer;

namespace XLib.Net
{
	/// <summary>
	/// A small HTTP server: each request goes first to RequestHandler, and where that returns null,
	/// to the content added with AddContent / AddAllContentUnderResourcePath, else 404.
	/// </summary>
	public class SimpleWebServer
	{
		public enum ServerState
		{
			Stopped,
			Starting,
			Running,
			Stopping,
		}

		readonly object _lock = new object();
		readonly Dictionary<string, (byte[] Content, string ContentType)> _content = new Dictionary<string, (byte[], string)>(StringComparer.OrdinalIgnoreCase);
		readonly IPAddress? _address;
		Server? _server;

		/// <summary>
		/// address null listens on XNetSettings.LocalAddress, or on every interface when that is
		/// null too.
		/// </summary>
		public SimpleWebServer(int port, IPAddress? address = null)
		{
			Port = port;
			_address = address;
		}

		public int Port { get; }

		public ServerState State { get; private set; } = ServerState.Stopped;

		public event Action? StateChanged;

		/// <summary>
		/// Answers a request, or returns null to leave it to the server's content.
		/// </summary>
		public Func<SimpleWebSession, HttpRequest, HttpResponse?>? RequestHandler { get; set; }

		/// <summary>
		/// Serves content at the url path, e.g. "/index.html".
		/// </summary>
		public void AddContent(string urlPath, byte[] content, string contentType)
		{
			if (!urlPath.StartsWith("/"))
				urlPath = "/" + urlPath;
			lock (_content)
				_content[urlPath] = (content, contentType);
		}

		/// <summary>
		/// Serves every embedded resource of the assembly whose name holds ".{resourcePath}." under
		/// the url path that follows it; "index.html" is also served at "/".
		/// </summary>
		public void AddAllContentUnderResourcePath(Assembly assembly, string resourcePath)
		{
			string marker = "." + resourcePath.Trim('.', '/', '\\').Replace('/', '.').Replace('\\', '.') + ".";

			foreach (var resourceName in XResourceUtils.AssemblyResourceList(assembly))
			{
				int index = resourceName.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
				if (index < 0)
					continue;

				string fileName = resourceName.Substring(index + marker.Length);
				byte[]? bytes;
				using (var stream = assembly.GetManifestResourceStream(resourceName))
				{
					if (stream == null)
						continue;
					using (var ms = new System.IO.MemoryStream())
					{
						stream.CopyTo(ms);
						bytes = ms.ToArray();
					}
				}

				// Resource names keep only the last '.' of a file name as its extension, so folders
				// show as dots: "css.site.css" is served at "/css/site.css".
				int extDot = fileName.LastIndexOf('.');
				string urlPath = extDot > 0
					? fileName.Substring(0, extDot).Replace('.', '/') + fileName.Substring(extDot)
					: fileName;

				string contentType = GetContentType(fileName);
				AddContent(urlPath, bytes, contentType);
				if (string.Equals(fileName, "index.html", StringComparison.OrdinalIgnoreCase))
					AddContent("/", bytes, contentType);
			}
		}

		/// <summary>
		/// Starts listening; a port that can't be had throws, and the state returns to Stopped.
		/// </summary>
		public void Start()
		{
			lock (_lock)
			{
				if (_server != null)
					return;

				SetState(ServerState.Starting);
				var server = new Server(this, _address ?? XNetSettings.LocalAddress ?? IPAddress.Any, Port);
				try
				{
					server.Start();
				}
				catch
				{
					SetState(ServerState.Stopped);
					throw;
				}
				_server = server;
				SetState(ServerState.Running);
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (_server == null)
					return;

				SetState(ServerState.Stopping);
				try
				{
					_server.Stop();
				}
				finally
				{
					_server = null;
					SetState(ServerState.Stopped);
				}
			}
		}

		/// <summary>
		/// "http://address:port" for this device: XNetSettings.LocalAddress when set, else the
		/// device's local network IPv4 address (never a public internet one); null if there is none.
		/// </summary>
		public static string? GetServerAddress(int port)
		{
			var address = XNetSettings.LocalAddress ?? GetLocalNetworkAddress();
			if (address == null)
				return null;
			return $"http://{address}:{port}";
		}

		static IPAddress? GetLocalNetworkAddress()
		{
			try
			{
				var addresses = NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					.SelectMany(n => n.GetIPProperties().UnicastAddresses)
					.Select(u => u.Address)
					.Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
					.ToList();

				return addresses.FirstOrDefault(IsPrivate);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return null;
			}
		}

		static bool IsPrivate(IPAddress address)
		{
			var b = address.GetAddressBytes();
			return b[0] == 10
				|| (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
				|| (b[0] == 192 && b[1] == 168)
				|| (b[0] == 169 && b[1] == 254);
		}

		static string GetContentType(string fileName)
		{
			switch (System.IO.Path.GetExtension(fileName).ToLowerInvariant())
			{
				case ".html":
				case ".htm": return "text/html; charset=UTF-8";
				case ".css": return "text/css; charset=UTF-8";
				case ".js": return "application/javascript; charset=UTF-8";
				case ".json": return "application/json; charset=UTF-8";
				case ".txt": return "text/plain; charset=UTF-8";
				case ".svg": return "image/svg+xml";
				case ".png": return "image/png";
				case ".jpg":
				case ".jpeg": return "image/jpeg";
				case ".gif": return "image/gif";
				case ".ico": return "image/x-icon";
				case ".woff": return "font/woff";
				case ".woff2": return "font/woff2";
				default: return "application/octet-stream";
			}
		}

		void SetState(ServerState state)
		{
			if (State == state)
				return;
			State = state;
			StateChanged?.Invoke();
		}

		/// <summary>
		/// Called by a session for each request it reads.
		/// </summary>
		internal HttpResponse HandleRequest(SimpleWebSession session, HttpRequest request)
		{
			var handler = RequestHandler;
			if (handler != null)
			{
				var response = handler(session, request);
				if (response != null)
					return response;
			}

			string path = request.Url;
			if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(path, UriKind.Absolute, out var uri))
				path = uri.AbsolutePath;
			int query = path.IndexOfAny(new[] { '?', '#' });
			if (query >= 0)
				path = path.Substring(0, query);
			path = Uri.UnescapeDataString(path);

			if (request.Method == "GET" || request.Method == "HEAD")
			{
				lock (_content)
				{
					if (_content.TryGetValue(path, out var item))
						return session.Response.MakeGetResponse(item.Content, item.ContentType);
				}
			}

			return session.Response.MakeErrorResponse(404, "Not Found: " + path, "text/plain; charset=UTF-8");
		}

		class Server : HttpServer
		{
			readonly SimpleWebServer _owner;

			public Server(SimpleWebServer owner, IPAddress address, int port) : base(address, port)
			{
				_owner = owner;
			}

			protected override HttpSession CreateSession()
			{
				return new SimpleWebSession(this, _owner);
			}
		}
	}
}
