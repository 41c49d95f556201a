/*
 * Discovers tournament servers on the local network and manages one connection to one of them.
 * StartScanForServers starts a cancellable discovery scan. When the discovery client raises
 * ScanCompleted, Scanner_ScanComplete adds newly found hosts and refreshes titles and online
 * status. It also drops servers unseen for 60 seconds, then resets the scan state on the UI
 * thread. Connect and Disconnect await the matching ServerConnection call and record the outcome
 * in ConnectedServer, ConnectedAs, IsConnected and the status strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLib;
using XLib.Net;
using static BrameVan.BlindsAreUp.Models.TourneyClient.ServerConnection;

namespace BrameVan.BlindsAreUp.Models.TourneyClient
{
    public class TourneyWebClient : XObject
    {
        private PeerDiscoveryClient _peerDiscoveryClient;
        private CancellationTokenSource _scanCancellationTokenSource;

        /// <summary>
        /// May only use this in the UI thread, or with UI thread locking.
        /// </summary>
        public readonly XCollection<ServerConnection> TourneyServers = new XCollection<ServerConnection>(false);

        public TourneyWebClient()
        {
            _peerDiscoveryClient = new PeerDiscoveryClient(9095);
            _peerDiscoveryClient.ScanCompleted += Scanner_ScanComplete;
        }

        protected override bool NotifyPropertyChangesOnUIThread => true;
        
        // TOURNAMENT INFO CLIENT ===============================================================================
        
        public bool IsScanning { get => GetBool(); set => Set(value); }
        public string ScanStatusString { get => GetString(); set => Set(value); }

        public ServerConnection ConnectedServer { get => Get<ServerConnection>(); set => Set(value); }
        public bool IsConnected { get => GetBool(); set => Set(value); }
        public TourneyServerConnectionType ConnectedAs { get => Get<TourneyServerConnectionType>(TourneyServerConnectionType.None); set => Set(value); }
        public string ConnectionStatusString { get => GetString(); set => Set(value); }
        public bool HasErrorStatus { get => GetBool(); set => Set(value); }
        
        
        public void StartScanForServers()
        {
            // Prevents a second scan while one is running; IsScanning is cleared only in
            // Scanner_ScanComplete.
            if (IsScanning) return;
            StartScan();
        }
        
        public void CancelScanForServers()
        {
            if (!IsScanning) return;
            // This only requests cancellation; IsScanning stays true until the completion handler
            // runs.
            _scanCancellationTokenSource?.Cancel();
        }

        private void StartScan()
        {
            // Without a network only the status text changes: IsScanning stays false and no token
            // source is created.
            if (!XPlatform.IsNetworkAvailable())
            {
                ScanStatusString = "Network not available.";
                return;
            }

            IsScanning = true;
            ScanStatusString = "Scanning...";

            _scanCancellationTokenSource = new CancellationTokenSource();
            // Completion is handled through the ScanCompleted event rather than by awaiting this
            // call.
            _peerDiscoveryClient.ScanForServersAsync(_scanCancellationTokenSource.Token);
        }

        /// <summary>
        /// Accepts only strings starting with "BlindsAreUp!". The rest becomes the title, cut to 80
        /// characters, so "BlindsAreUp!Friday Game" yields "Friday Game". Any other input gives
        /// false and a null title.
        /// </summary>
        private bool SplitServerResponseString(string input, out string tournamentTitle)
        {
            if (String.IsNullOrWhiteSpace(input) || !input.StartsWith("BlindsAreUp!"))
            {
                tournamentTitle = null;
                return false;
            }

            tournamentTitle = input.Substring("BlindsAreUp!".Length);
            if (tournamentTitle.Length > 80) tournamentTitle = tournamentTitle.Substring(0, 80);
            return true;
        }

        private void AddNewFoundServers()
        {
            var scanner = _peerDiscoveryClient;
            var collectionServers = TourneyServers.SafeCopy();
            foreach (var activeHost in scanner.ActiveHosts)
            {
                var existingCollectionServer = collectionServers.FirstOrDefault(collectionServer => collectionServer.IPAddress.Equals(activeHost));
                if (existingCollectionServer == null)
                {
                    string tournamentTitle = "?";
                    // The title stays "?" only when the host has no response entry. A response
                    // without the prefix sets the title to null through the out parameter.
                    if (scanner.ServerReponseStrings.TryGetValue(activeHost, out var serverResponseStr))
                    {
                        SplitServerResponseString(serverResponseStr, out tournamentTitle);
                    }

                    // CanConnect is not set here; the status pass in Scanner_ScanComplete sets it
                    // to true because LastSeen is within 5 seconds.
                    var serverConnection = new ServerConnection(activeHost)
                    {
                        TournamentTitle = tournamentTitle,
                        LastSeen = DateTime.UtcNow,
                        ConnectionStatusString = "Online",
                    };
                    TourneyServers.Add(serverConnection);
                }
            }
        }

        private void Scanner_ScanComplete()
        {
            AddNewFoundServers();

            // A server seen within the last 5 seconds counts as online, one seen 5 to 60 seconds
            // ago as offline, and older ones are removed. The connected server is never removed,
            // only shown as Offline.
            var usageThresholdTime = DateTime.UtcNow.AddSeconds(-5);
            var removeThresholdTime = DateTime.UtcNow.AddSeconds(-60);

            var collectionServers = TourneyServers.SafeCopy();

            var scanner = _peerDiscoveryClient;
            var activeHosts = scanner.ActiveHosts.SafeCopy();

            foreach (var collectionServer in collectionServers)
            {
                if (activeHosts.Contains(collectionServer.IPAddress))
                {
                    collectionServer.LastSeen = DateTime.UtcNow;

                    // A missing response for an active host is logged through the assertion. If
                    // the response lacks the prefix, the previous title is kept.
                    if (XLog.Assert(scanner.ServerReponseStrings.TryGetValue(collectionServer.IPAddress, out var serverResponseStr), "Scanner_ScanComplete")
                        && SplitServerResponseString(serverResponseStr, out var tournamentTitle))
                    {
                        collectionServer.TournamentTitle = tournamentTitle;
                    }
                }

                if (collectionServer == ConnectedServer)
                {
                    if (collectionServer.LastSeen > usageThresholdTime)
                    {
                        collectionServer.ConnectionStatusString = "Connected";
                        collectionServer.ConnectionStatusColor = System.Drawing.Color.Green;
                    }
                    else
                    {
                        collectionServer.ConnectionStatusString = "Offline";
                        collectionServer.ConnectionStatusColor = System.Drawing.Color.DarkRed;
                    }
                }
                else
                {
                    if (collectionServer.LastSeen > usageThresholdTime)
                    {
                        collectionServer.ConnectionStatusString = "Online";
                        collectionServer.ConnectionStatusColor = System.Drawing.Color.Green;
                        collectionServer.CanConnect = true;
                    }
                    else if (collectionServer.LastSeen > removeThresholdTime)
                    {
                        collectionServer.ConnectionStatusString = "Offline";
                        collectionServer.ConnectionStatusColor = System.Drawing.Color.DarkRed;
                        collectionServer.CanConnect = false;
                    }
                    else if (collectionServer.LastSeen <= removeThresholdTime)
                    {
                        TourneyServers.Remove(collectionServer);
                    }
                }
            }

            // The token source is read before it is cleared, so the message can tell a cancelled
            // scan from a completed one.
            XObject.RunOnUIThreadAndWait(() =>
            {
                var cancelledOrComplete = _scanCancellationTokenSource.IsCancellationRequested ? "cancelled" : "completed";
                _scanCancellationTokenSource = null;
                ScanStatusString = $"Scan {cancelledOrComplete}. Found {TourneyServers.Count} servers.";
                IsScanning = false;
            });
        }

        public async Task Connect(ServerConnection server, TourneyServerConnectionType connectionType)
        {
            // The results of these assertions are not checked, so the connection attempt goes
            // ahead after them.
            XLog.Assert(!IsConnected, "Connect");
            XLog.Assert(ConnectedAs == TourneyServerConnectionType.None, "Connect");
            XLog.Assert(server.CanConnect, "Connect");

            ConnectionStatusString = "Connecting...";
            HasErrorStatus = false;

            // On failure ConnectedServer and ConnectedAs stay unchanged and only the status text
            // and error flag are set.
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
            // Only a missing ConnectedServer stops the disconnect; the assertions after it do not.
            if (!XLog.AssertNotNull(ConnectedServer, "ConnectedServer", "Disconnect"))
            {
                return;
            }

            XLog.Assert(IsConnected, "Disconnect");
            XLog.Assert(ConnectedServer.CanDisconnect, "Disconnect");

            ConnectionStatusString = "Disconnecting...";
            HasErrorStatus = false;

            await ConnectedServer.Disconnect();

            // Connection state is cleared only after the server's disconnect has been awaited.
            ConnectedServer = null;
            ConnectedAs = TourneyServerConnectionType.None;

            IsConnected = false;
            ConnectionStatusString = "";
        }
    }
}
