/*
 * Drives the tourney web server screen. It loads saved toggles and section states, then starts or
 * stops a TourneyWebServer as the enable switch, network availability and the server's own state
 * change. RefreshStatusNow is the hub: it reconciles network, switch and server, then derives
 * IsRunning, the status and address strings and whether the switch may be toggled. Start, stop,
 * server events and the delayed refresh all end in it. A _loading flag suppresses saving and
 * switch handling while settings load, and also keeps RefreshStatusNow from re-entering itself.
 * Address changes regenerate a QR code on a worker thread, and UpdateServerConfig pushes running
 * and player-page state outward.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using XLib;
using XLib.Drawing;
using XLib.Drawing.QRCoder;
using XLib.Net;
using XLib.Net.NetCoreServer;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    public partial class TourneyServerModel : XObject
    {
        public TourneyServerModel(XBlindsModel blindsModel)
        {
            // _loading stays true until the bindings are set up, so LoadState's property
            // assignments neither write settings back nor start the server through
            // OnEnableTourneyServerChanged.
            _loading = true;
            _blindsModel = blindsModel;
            IsRunning = false;
            LoadState();
            ClearError();

            UpdateServerAddressQRCodeImageAsync();
            ServerAddressQRCodeImage = null;
            RemoteControlFeatureAvailable = AppConfig.UserHasFeatureServerRemoteControl;

            // Bindings are attached only after LoadState has assigned the saved values.
            Bind(nameof(IsRunning), UpdateServerConfig);
            Bind(nameof(EnablePlayerWebPage), UpdateServerConfig);
            Bind(nameof(EnableTourneyServer), OnEnableTourneyServerChanged);
            Bind(nameof(ServerAddressString), UpdateServerAddressQRCodeImageAsync);

            _loading = false;

            XPlatform.NetworkAvailabilityChanged += RefreshStatusDelayed;
            AppConfig.SubscriptionLevel.Changed += SubscriptionLevel_Changed;

            // If EnableTourneyServer was saved as true, this refresh is what starts the server,
            // because the switch handler ignored the change during load.
            RefreshStatusDelayed();
            UpdateServerConfig();
        }

        #region Observable Properties

        public bool ServerSectionExpanded
        { get => GetBool(false);
          set => Set(value);
        }

        public bool EnableTourneyServer
        { get => GetBool(false);
          set => Set(value);
        }

        /// <summary>
        /// Write-only. RefreshStatusNow sets it false while the server is in any state other than
        /// Started or Stopped, so the switch can't be toggled mid-transition.
        /// </summary>
        public bool CanEnableTourneyServer
        { set => Set(value);
        }

        public bool IsRunning
        { get => GetBool(false);
          private set => Set(value);
        }

        public string ErrorStatusString
        { get => GetString();
        }

        public bool HasError
        { get => GetBool();
        }

        public string ServerStatusString
        { get => GetString();
          set => Set(value);
        }

        public string ServerAddressString
        { get => GetString();
          set => Set(value);
        }

        public XBitmap ServerAddressQRCodeImage
        { get => Get<XBitmap>();
          set => Set(value);
        }

        public bool PlayersSectionExpanded
        { get => GetBool(false);
          set => Set(value);
        }

        public bool EnablePlayerWebPage
        { get => GetBool(false);
          set => Set(value);
        }

        /// <summary>
        /// Write-only. UpdateServerConfig sets it true only when the server is running and the
        /// player web page is enabled.
        /// </summary>
        public bool EnableViewInBrowser
        { set => Set(value);
        }        

        public bool RemoteControlSectionExpanded
        { get => GetBool(false);
          set => Set(value);
        }

        public bool RemoteControlFeatureAvailable
        { set => Set(value);
        }

        #endregion

        #region Actions

        public void OnViewInBrowser()
        {
            if (IsRunning)
            {
                XPlatform.TryOpenWithDefaultApp(ServerAddressString);
            }
        }

        public async void OnCopyAddress()
        {
            if (!XPlatform.Native.SupportsClipboard)
            {
                XPlatform.NotificationMessage("Clipboard not supported");
                return;
            }

            if (IsRunning)
            {
                await XPlatform.Native.SetClipboardTextAsync(ServerAddressString);
                XPlatform.NotificationMessage("Address copied to Clipboard");
            }
        }

        public async void OnCopyQRCode()
        {
            if (!XPlatform.Native.SupportsClipboard)
            {
                XPlatform.NotificationMessage("Clipboard not supported");
                return;
            }

            // The displayed image is checked only as a sign that an address exists. A separate
            // image with smaller modules (8 against 20 on screen) is generated for the clipboard.
            if (IsRunning && ServerAddressQRCodeImage != null)
            {
                XBitmap qrCodeImage = GetQRCode(ServerAddressString, 8);
                await XPlatform.Native.SetClipboardImageAsync(qrCodeImage);
                XPlatform.NotificationMessage("QR Code copied to Clipboard");
            }
        }

        private void OnEnableTourneyServerChanged()
        {
            if (_loading) return;
            
            // Start and stop run on a background thread, and both finish by calling
            // RefreshStatusNow to publish the new state.
            PostToBackgroundThread(() =>
            {
                if (EnableTourneyServer) {
                    StartServer();
                } else {
                    StopServer();
                }
            });
        }

        #endregion

        #region Server Status

        public void RefreshStatusDelayed()
        {
            // The delayed task is created once and reused, so repeated network-change events don't
            // create new tasks.
            if (_delayedRefreshStatus == null)
            {
                _delayedRefreshStatus = new XDelayedTask(RefreshStatusNow, 1000);
            }
            _delayedRefreshStatus.Start();
        }

        public void RefreshStatusNow()
        {
            // _loading doubles as a re-entrancy guard. StartServer, StopServer and server State
            // events all call back into this method, and those nested calls return at once while
            // an outer refresh runs.
            if (_loading) return;
            _loading = true;
            // A pending delayed refresh is cancelled because this call does the same work now.
            _delayedRefreshStatus?.Cancel();

            try
            {
                bool networkAvailable = XPlatform.IsNetworkAvailable();

                // With no network the server is stopped regardless of the switch. Once the network
                // returns, a refresh restarts it only if the switch is on and no server object
                // exists.
                if (!networkAvailable)
                {
                    StopServer();
                }
                else if (networkAvailable && EnableTourneyServer && _tourneyWebServer == null)
                {
                    StartServer();
                }

                // This is derived after any start or stop, so it reflects the state actually
                // reached. For example, a Start that threw leaves the object non-null but not
                // Started, so IsRunning is false.
                IsRunning = _tourneyWebServer != null && _tourneyWebServer.State == SimpleWebServer.ServerState.Started;
                CanEnableTourneyServer = (_tourneyWebServer == null ||
                    _tourneyWebServer.State == SimpleWebServer.ServerState.Started ||
                    _tourneyWebServer.State == SimpleWebServer.ServerState.Stopped);

                if (!networkAvailable)
                {
                    ServerStatusString = "Network not available";
                }
                else if (_tourneyWebServer == null)
                {
                    ServerStatusString = "Not Running";
                } else if (_tourneyWebServer != null)
                {
                    ServerStatusString = _tourneyWebServer.State.ToString();
                }

                // A null address while not running makes the bound QR update clear the image.
                ServerAddressString = networkAvailable && IsRunning ? TourneyWebServer.GetServerAddress() : null;

                UpdateServerConfig();
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                _loading = false;
            }
        }

        #endregion

        #region Private Implementation

        private void ClearError()
        {
            SetError(null);
        }

        /// <summary>
        /// Both values are stored silently and then announced, so a listener reacting to either one
        /// already sees the matching other. HasError is true only for a non-empty message.
        /// </summary>
        private void SetError(string error)
        {
            SetPropertyWithoutNotify(nameof(ErrorStatusString), error);
            SetPropertyWithoutNotify(nameof(HasError), !string.IsNullOrEmpty(error));
            NotifyPropertyChanged(nameof(ErrorStatusString));
            NotifyPropertyChanged(nameof(HasError));
        }

        private void StartServer()
        {
            // The server object is created lazily and kept after a failed Start, so a later start
            // reuses it.
            if (_tourneyWebServer == null)
            {
                _tourneyWebServer = new TourneyWebServer(_blindsModel);
                _tourneyWebServer.PropertyChanged += _tourneyWebServer_PropertyChanged;                
            }

            ClearError();

            if (!_tourneyWebServer.IsRunning)
            {
                try
                {
                    _tourneyWebServer.Start();
                }
                catch (Exception ex)
                {
                    // A start failure is logged and shown through ErrorStatusString instead of
                    // propagating to the background-thread caller.
                    XLog.Error(ex);
                    SetError(ex.Message);
                }
            }

            // When reached from inside RefreshStatusNow, this call returns at once and the outer
            // refresh derives the status.
            RefreshStatusNow();
        }

        private void StopServer()
        {
            ClearError();

            if (_tourneyWebServer != null)
            {
                // Unsubscribing before Stop keeps the server's shutdown state changes from calling
                // RefreshStatusNow for an object that is being discarded.
                _tourneyWebServer.PropertyChanged -= _tourneyWebServer_PropertyChanged;

                if (_tourneyWebServer.IsRunning) {
                    _tourneyWebServer.Stop();
                }
                _tourneyWebServer = null;
                RefreshStatusNow();
            }
        }

        private void _tourneyWebServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from a server instance that has already been replaced or discarded are
            // ignored.
            if (_tourneyWebServer != sender) return;
            switch (e.PropertyName)
            {
                case nameof(TourneyWebServer.State):
                    RefreshStatusNow();
                    break;
                case nameof(TourneyWebServer.IsRunning):
                    IsRunning = _tourneyWebServer.IsRunning;
                    break;
            }
        }

        private async void UpdateServerAddressQRCodeImageAsync()
        {
            // The address is captured before the QR code is built on a worker thread, so a change
            // made in the meantime can be detected below.
            string serverAddressString = ServerAddressString;
            XBitmap qrCodeImage = null;

            if (!string.IsNullOrEmpty(serverAddressString))
            {
                await Task.Run(() => {
                    qrCodeImage = GetQRCode(serverAddressString, 20);
                });
            }

            //Avoid race conditions
            if (ServerAddressString == serverAddressString)
            {
                // An empty address skips generation and assigns null here, which clears the
                // displayed image.
                ServerAddressQRCodeImage = qrCodeImage;
            }

        }

        private XBitmap GetQRCode(string serverAddressString, int moduleSize)
        {
            // The code is drawn dark green on white with error-correction level Q. moduleSize sets
            // the pixels per QR module, so callers pass 20 for display and 8 for the clipboard.
            XBitmap result = QRCodeHelper.GetQRCode(serverAddressString, moduleSize, Color.DarkGreen, Color.White, QRCodeGenerator.ECCLevel.Q);
            return result;
        }

        private void SubscriptionLevel_Changed()
        {
            // A subscription change can grant or revoke the remote-control feature, so
            // availability is read again and the config pushed again.
            RemoteControlFeatureAvailable = AppConfig.UserHasFeatureServerRemoteControl;
            UpdateServerConfig();
        }

        private void UpdateServerConfig()
        {
            // The blinds model learns whether the server runs, and an existing server receives the
            // player-page switch.
            _blindsModel.IsServerRunning = IsRunning;
            if (_tourneyWebServer != null)
            {
                _tourneyWebServer.EnablePlayerWebPage = EnablePlayerWebPage;
            }
            EnableViewInBrowser = IsRunning && EnablePlayerWebPage;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Only the two switches and the three section-expanded flags are persisted, and never
            // while loading.
            switch (propertyName)
            {
                case nameof(EnableTourneyServer):
                case nameof(EnablePlayerWebPage):
                case nameof(ServerSectionExpanded):
                case nameof(PlayersSectionExpanded):
                case nameof(RemoteControlSectionExpanded):
                    if (!_loading) {
                        SaveState();
                    }
                    break;
            }
        }

        private void LoadState()
        {
            ISettings settings = XPlatform.AppSettings();

            EnableTourneyServer = settings.GetBoolean("TourneyServer.EnableTourneyServer", false);
            EnablePlayerWebPage = settings.GetBoolean("TourneyServer.EnablePlayerWebPage", true);
            // The remote-control section starts expanded by default only for users who have that
            // feature.
            bool defaultItemExpanded = AppConfig.UserHasFeatureServerRemoteControl;

            ServerSectionExpanded = settings.GetBoolean("TourneyServerPage.ServerSectionExpanded", true);
            PlayersSectionExpanded = settings.GetBoolean("TourneyServerPage.PlayersSectionExpanded", true);
            RemoteControlSectionExpanded = settings.GetBoolean("TourneyServerPage.RemoteControlSectionExpanded", defaultItemExpanded);
        }

        /// <summary>
        /// Writes the same five keys that LoadState reads.
        /// </summary>
        private void SaveState()
        {
            ISettings settings = XPlatform.AppSettings();

            settings.SetBoolean("TourneyServer.EnableTourneyServer", EnableTourneyServer);
            settings.SetBoolean("TourneyServer.EnablePlayerWebPage", EnablePlayerWebPage);
            
            settings.SetBoolean("TourneyServerPage.ServerSectionExpanded", ServerSectionExpanded);
            settings.SetBoolean("TourneyServerPage.PlayersSectionExpanded", PlayersSectionExpanded);
            settings.SetBoolean("TourneyServerPage.RemoteControlSectionExpanded", RemoteControlSectionExpanded);
        }

        #endregion
    }
}
