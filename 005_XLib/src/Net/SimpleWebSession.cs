using System;
using XLib.Net.NetCoreServer;

namespace XLib.Net
{
	/// <summary>
	/// One client connection of a SimpleWebServer; hands each request to the server and sends back
	/// its response.
	/// </summary>
	public class SimpleWebSession : HttpSession
	{
		readonly SimpleWebServer _webServer;

		public SimpleWebSession(HttpServer server, SimpleWebServer webServer) : base(server)
		{
			_webServer = webServer;
		}

		public SimpleWebServer WebServer => _webServer;

		protected override void OnReceivedRequest(HttpRequest request)
		{
			HttpResponse response;
			try
			{
				response = _webServer.HandleRequest(this, request);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				response = Response.MakeErrorResponse(500, "Error: " + ex.Message, "text/plain; charset=UTF-8");
			}
			SendResponse(response);
		}
	}
}
