using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace XLib.Net
{
	/// <summary>
	/// Finds PeerDiscoveryServers: sends one UDP datagram to the port (broadcast on the local
	/// network, or to XNetSettings.LocalAddress when set), gathers the replies for ScanDuration or
	/// until cancelled, then raises ScanCompleted.
	/// </summary>
	public class PeerDiscoveryClient
	{
		/// <summary>
		/// The text sent to servers.
		/// </summary>
		public const string DiscoveryRequest = "XLib.Net.PeerDiscovery";

		public PeerDiscoveryClient(int port)
		{
			Port = port;
		}

		public int Port { get; }

		public TimeSpan ScanDuration { get; set; } = TimeSpan.FromSeconds(3);

		/// <summary>
		/// The hosts that answered the last scan.
		/// </summary>
		public readonly XCollection<IPAddress> ActiveHosts = new XCollection<IPAddress>(true);

		/// <summary>
		/// The last reply from each host that has answered.
		/// </summary>
		public readonly ConcurrentDictionary<IPAddress, string> ServerReponseStrings = new ConcurrentDictionary<IPAddress, string>();

		/// <summary>
		/// Raised when a scan ends, cancelled or not, after ActiveHosts is updated; on the scan's
		/// thread.
		/// </summary>
		public event Action? ScanCompleted;

		public async Task ScanForServersAsync(CancellationToken cancellationToken)
		{
			var found = new List<IPAddress>();

			try
			{
				using (var udpClient = new UdpClient(AddressFamily.InterNetwork))
				{
					var target = XNetSettings.LocalAddress;
					if (target == null)
					{
						udpClient.EnableBroadcast = true;
						target = IPAddress.Broadcast;
					}
					udpClient.Client.Bind(new IPEndPoint(XNetSettings.LocalAddress ?? IPAddress.Any, 0));

					byte[] request = Encoding.UTF8.GetBytes(DiscoveryRequest);
					await udpClient.SendAsync(request, request.Length, new IPEndPoint(target, Port));

					using (var scanTime = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
					{
						scanTime.CancelAfter(ScanDuration);
						while (!scanTime.IsCancellationRequested)
						{
							UdpReceiveResult received;
							try
							{
								received = await udpClient.ReceiveAsync(scanTime.Token);
							}
							catch (OperationCanceledException)
							{
								break;
							}
							catch (SocketException)
							{
								// No server on the port (e.g. ICMP port unreachable on loopback).
								continue;
							}

							var host = received.RemoteEndPoint.Address;
							ServerReponseStrings[host] = Encoding.UTF8.GetString(received.Buffer);
							if (!found.Contains(host))
								found.Add(host);
						}
					}
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
			finally
			{
				ActiveHosts.ReplaceAll(found);
				ScanCompleted?.Invoke();
			}
		}
	}
}
