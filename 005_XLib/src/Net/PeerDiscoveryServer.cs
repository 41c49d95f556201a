using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace XLib.Net
{
	/// <summary>
	/// Answers PeerDiscoveryClient scans: listens for UDP datagrams on the port and replies to each
	/// sender with what the request handler returns for the received text.
	/// </summary>
	public class PeerDiscoveryServer
	{
		readonly object _lock = new object();
		UdpClient? _udpClient;
		CancellationTokenSource? _cancel;

		public PeerDiscoveryServer(int port)
		{
			Port = port;
		}

		public int Port { get; }

		public bool IsListening { get; private set; }

		/// <summary>
		/// Listens on XNetSettings.LocalAddress, or on every interface when that is null. A handler
		/// that returns null sends no reply.
		/// </summary>
		public void StartListening(Func<string, string?> onRequest)
		{
			lock (_lock)
			{
				if (IsListening)
					return;

				var udpClient = new UdpClient(AddressFamily.InterNetwork);
				udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				udpClient.Client.Bind(new IPEndPoint(XNetSettings.LocalAddress ?? IPAddress.Any, Port));

				_udpClient = udpClient;
				_cancel = new CancellationTokenSource();
				IsListening = true;
				_ = ListenAsync(udpClient, onRequest, _cancel.Token);
			}
		}

		public void StopListening()
		{
			lock (_lock)
			{
				if (!IsListening)
					return;

				IsListening = false;
				_cancel?.Cancel();
				_udpClient?.Dispose();
				_udpClient = null;
				_cancel = null;
			}
		}

		async Task ListenAsync(UdpClient udpClient, Func<string, string?> onRequest, CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				UdpReceiveResult received;
				try
				{
					received = await udpClient.ReceiveAsync(token);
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
					// A reply that could not be delivered shows up here on some systems; keep
					// listening.
					if (token.IsCancellationRequested)
						break;
					XLog.Warning("PeerDiscoveryServer: " + ex.Message);
					continue;
				}

				try
				{
					string request = Encoding.UTF8.GetString(received.Buffer);
					string? reply = onRequest(request);
					if (reply != null)
					{
						byte[] bytes = Encoding.UTF8.GetBytes(reply);
						await udpClient.SendAsync(bytes, bytes.Length, received.RemoteEndPoint);
					}
				}
				catch (ObjectDisposedException)
				{
					break;
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}
		}
	}
}
