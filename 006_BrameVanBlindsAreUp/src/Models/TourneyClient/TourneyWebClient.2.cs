/*
 * Finds tournament servers on the local network through a peer discovery client, lists them with
 * status and title, and tracks one connection. A scan is started without awaiting it. When the
 * client reports completion, new hosts are added, last-seen times mark each server Online or
 * Offline or drop it, and the scan flags are reset on the UI thread. IsScanning and the
 * cancellation source hold the scan state between calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Net;
using System.Linq;
using System.Collections.Generic;

using XLib;
using XLib.Net;
using BrameVan.BlindsAreUp.Models.SaveLoad;

namespace BrameVan.BlindsAreUp.Models.TourneyClient
{
	/// <summary>
	/// Discovers and connects to tournament servers on the local network.
	/// </summary>
	public partial class TourneyWebClient : XObject
	{
		public TourneyWebClient()
		{
			TourneyServers = new XCollection<ServerConnection>();
			_peerDiscoveryClient = new PeerDiscoveryClient(9095);
			_peerDiscoveryClient.ScanCompleted += new Action(Scanner_ScanComplete);
		}

		protected override bool NotifyPropertyChangesOnUIThread => true;

		#region Properties

		public bool IsScanning
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		public string ScanStatusString
		{
			set { Set(value); }
		}

		public ServerConnection ConnectedServer
		{
			get { return Get<ServerConnection>(); }
			set { Set(value); }
		}

		public bool IsConnected
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		public TourneyServerConnectionType ConnectedAs
		{
			get { return Get(TourneyServerConnectionType.None); }
			set { Set(value); }
		}

		public string ConnectionStatusString
		{
			set { Set(value); }
		}

		public bool HasErrorStatus
		{
			set { Set(value); }
		}

		#endregion

		#region Scanning

		public void StartScanForServers()
		{
			if (IsScanning)
				return;
			StartScan();
		}

		public void CancelScanForServers()
		{
			if (!IsScanning)
				return;
			// Only asks for cancellation; IsScanning and the token source are cleared in
			// Scanner_ScanComplete.
			_scanCancellationTokenSource?.Cancel();
		}

		void StartScan()
		{
			if (!XPlatform.IsNetworkAvailable())
			{
				ScanStatusString = "Network not available.";
				return;
			}

			IsScanning = true;
			ScanStatusString = "Scanning...";
			_scanCancellationTokenSource = new CancellationTokenSource();
			// Not awaited; the outcome comes back through the ScanCompleted handler.
			_peerDiscoveryClient.ScanForServersAsync(_scanCancellationTokenSource.Token);
		}

		/// <summary>
		/// The tournament title will be appended to the heartbeat server response.
		/// Split it to get the tournament title.
		/// Truncate to 80 characters.
		/// </summary>
		bool SplitServerResponseString(string serverResponseString, out string tourneyTitle)
		{
			// "BlindsAreUp!Friday Game" gives "Friday Game"; a bare "BlindsAreUp!" gives an empty
			// title and true; a null, blank or differently prefixed string gives null and false.
			if (string.IsNullOrWhiteSpace(serverResponseString) || !serverResponseString.StartsWith("BlindsAreUp!"))
			{
				tourneyTitle = null;
				return false;
			}
			tourneyTitle = serverResponseString.Substring("BlindsAreUp!".Length);
			if (tourneyTitle.Length > 80)
				tourneyTitle = tourneyTitle.Substring(0, 80);
			return true;
		}

		/// <summary>
		/// Runs on background thread with result.
		/// </summary>
		void Scanner_ScanComplete()
		{
			// New hosts are added first, so this pass sees them; their fresh LastSeen makes them
			// Online with CanConnect true.
			AddNewFoundServers();

			// Despite its name, this is five seconds ago. A server last seen 30 s ago is Offline
			// with CanConnect false; at 90 s it is removed.
			var nowPlusPadding = DateTime.UtcNow.AddSeconds(-5);
			var removeThreshold = DateTime.UtcNow.AddSeconds(-60);

			// Looping over a copy lets servers be removed from TourneyServers during the loop.
			var servers = TourneyServers.SafeCopy();
			var activeHosts = _peerDiscoveryClient.ActiveHosts.SafeCopy();
			foreach(var server in servers)
			{
				if (activeHosts.Contains(server.IPAddress))
				{
					// The title is replaced only when a response string exists and has the app
					// prefix; otherwise the old title stays.
					server.LastSeen = DateTime.UtcNow;
					// Response string includes the app header and tournament title
					if (XLog.Assert(_peerDiscoveryClient.ServerReponseStrings.TryGetValue(server.IPAddress, out var fullServerReponseString)) &&
						SplitServerResponseString(fullServerReponseString, out var serversTourneyTitle))
					{
						server.TournamentTitle = serversTourneyTitle;
					}
				}
				// The connected server is never removed and its CanConnect is left alone; the same
				// 5-second rule picks Connected or Offline.
				if (server == ConnectedServer)
				{
					if (server.LastSeen > nowPlusPadding)
					{
						server.ConnectionStatusString = "Connected";
						server.ConnectionStatusColor = Color.Green;
					}
					else
					{
						server.ConnectionStatusString = "Offline";
						server.ConnectionStatusColor = Color.DarkRed;
					}
				}
				else if (server.LastSeen > nowPlusPadding)
				{
					server.ConnectionStatusString = "Online";
					server.ConnectionStatusColor = Color.Green;
					server.CanConnect = true;
				}
				else if (server.LastSeen > removeThreshold)
				{
					server.ConnectionStatusString = "Offline";
					server.ConnectionStatusColor = Color.DarkRed;
					server.CanConnect = false;
				}
				else if (server.LastSeen <= removeThreshold)
				{
					TourneyServers.Remove(server);
				}
			}
			RunOnUIThreadAndWait(() =>
			{
				var completeOrCancelled = _scanCancellationTokenSource.IsCancellationRequested ? "cancelled" : "completed";
				_scanCancellationTokenSource = null; // This must be done here so UI thread thinks scan is over.

				ScanStatusString = $"Scan {completeOrCancelled}. Found {TourneyServers.Count} servers.";
				IsScanning = false;
			});
		}

		private void AddNewFoundServers()
		{
			var servers = TourneyServers.SafeCopy();
			var activeHosts = _peerDiscoveryClient.ActiveHosts;
			foreach (var activeHost in activeHosts)
			{
				if (servers.Find((ServerConnection collectionServer) => { return collectionServer.IPAddress.Equals(activeHost); }) is null)
				{
					// "?" stays only when the host has no response string; a string that fails the
					// prefix check sets the title to null through the out parameter.
					var serversTourneyTitle = "?";
					if (_peerDiscoveryClient.ServerReponseStrings.TryGetValue(activeHost, out var fullServerReponseString))
						SplitServerResponseString(fullServerReponseString, out serversTourneyTitle);

					var server = new ServerConnection(activeHost)
					{
						TournamentTitle = serversTourneyTitle,
						LastSeen = DateTime.UtcNow,
						ConnectionStatusString = "Online"
					};
					TourneyServers.Add(server);
				}
			}
		}

		#endregion

		#region Connecting

		public async Task Connect(ServerConnection server, TourneyServerConnectionType connectionType)
		{
			XLog.Assert(!IsConnected);
			XLog.Assert(ConnectedAs == TourneyServerConnectionType.None);
			XLog.Assert(server.CanConnect);

			ConnectionStatusString = "Connecting...";
			HasErrorStatus = false;

			// On failure, ConnectedServer, ConnectedAs and IsConnected keep their values; only the
			// status text and error flag change.
			if (await server.Connect(connectionType))
			{
				ConnectedServer = server;
				ConnectedAs = connectionType;
				IsConnected = true;
				ConnectionStatusString = "Connected";
			}
			else
			{
				ConnectionStatusString = "Failed to connect";
				HasErrorStatus = true;
			}
		}

		public async Task Disconnect()
		{
			if (!XLog.AssertNotNull(ConnectedServer))
				return;
			XLog.Assert(IsConnected);
			XLog.Assert(ConnectedServer.CanDisconnect);

			ConnectionStatusString = "Disconnecting...";
			HasErrorStatus = false;
			// State is cleared only after the server's Disconnect completes; until then
			// ConnectedServer still refers to the old server.
			await ConnectedServer.Disconnect();
			ConnectedServer = null;
			ConnectedAs = TourneyServerConnectionType.None;
			IsConnected = false;
			ConnectionStatusString = "";
		}

		#endregion
	}
}
