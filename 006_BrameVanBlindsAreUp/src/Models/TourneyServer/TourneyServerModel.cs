using System;
using System.ComponentModel;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Drawing.QRCoder;
using QRCodeGenerator = QRCoder.QRCodeGenerator;
using XLib.Net;
using XLib.Net.NetCoreServer;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    /// <summary>
    /// Model for the Server Tab. Creates the TourneyServer when needed.
    /// This model bridges the local <see cref="XBlindsModel" /> to the Server and also
    /// retrieves the latest network state to show to the user.
    /// The model stores its properties so the Server will run upon app opening (it doesn't 
    /// save the server state).
    /// </summary>
    public class TourneyServerModel : XObject
    {
        /// <summary>
        /// Model of the blinds timer that the server reads from and whose IsServerRunning flag this
        /// class keeps in step.
        /// </summary>
        XBlindsModel _blindsModel;
        TourneyWebServer _tourneyWebServer;
        /// <summary>
        /// Starts true so the property setters run by LoadState neither save settings nor start the
        /// server; the constructor clears it once the bindings exist.
        /// </summary>
        bool _loading = true;
        XDelayedTask _delayedRefreshStatus;

        public TourneyServerModel(XBlindsModel model)
        {
            _blindsModel = model;

            IsRunning = false;
            // LoadState runs before the Bind calls, so restoring EnableTourneyServer does not fire
            // OnEnableTourneyServerChanged; a saved "enabled" is acted on later by
            // RefreshStatusNow.
            LoadState();
            ClearError();
            // ServerAddressString is still empty here, so this only produces a null image; the
            // null assignment below is set right after.
            UpdateServerAddressQRCodeImageAsync();
            ServerAddressQRCodeImage = null;
            RemoteControlFeatureAvailable = AppConfig.UserHasFeatureServerRemoteControl;

            Bind("IsRunning", UpdateServerConfig);
            Bind("EnablePlayerWebPage", UpdateServerConfig);
            Bind("EnableTourneyServer", OnEnableTourneyServerChanged);
            Bind("ServerAddressString", UpdateServerAddressQRCodeImageAsync);

            // From here on, property changes are saved and reacted to.
            _loading = false;

            // Network changes go through the one-second delay, so a burst of events ends in one
            // refresh.
            XPlatform.NetworkAvailabilityChanged += RefreshStatusDelayed;
            AppConfig.SubscriptionLevel.Changed += SubscriptionLevel_Changed;

            // This first refresh is what starts the server when EnableTourneyServer was restored
            // as true and the network is up.
            RefreshStatusDelayed();
            UpdateServerConfig();
        }            

        //
        // Public properties
        //
      
        /// <summary>
        /// True if the Server section is expanded.
        /// </summary>
        public bool ServerSectionExpanded
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True if we should put a 'Server' button in the BlindsForm window, which toggles 'enableTourneyServer'.
        /// </summary>
        public bool EnableTourneyServer
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// Bound to the state of the Enable Server checkbox
        /// </summary>
        public bool CanEnableTourneyServer
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True if the server is running
        /// </summary>
        public bool IsRunning
        {
            get => GetBool(false);
            private set => Set(value);
        }

        /// <summary>
        /// The text of the error string, if one has occurred.
        /// </summary>
        public string ErrorStatusString
        {
            get => GetString("");
            set => Set(value);
        }

        /// <summary>
        /// True if the error text is showing.
        /// </summary>
        public bool HasError
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// The server status string.
        /// </summary>
        public string ServerStatusString
        {
            get => GetString("");
            set => Set(value);
        }

        /// <summary>
        /// The current semi-public server address.
        /// If the network is not available, this will be null.
        /// </summary>
        public string ServerAddressString
        {
            get => GetString("");
            set => Set(value);
        }

        /// <summary>
        /// QRcode of current server.
        /// </summary>
        public XBitmap ServerAddressQRCodeImage
        {
            get => Get<XBitmap>(null);
            set => Set(value);
        }        

        /// <summary>
        /// True if the Players section is expanded.
        /// </summary>
        public bool PlayersSectionExpanded
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True to show the Player Web Page.
        /// </summary>
        public bool EnablePlayerWebPage
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True to enable the 'View Address In Browser' button.
        /// </summary>
        public bool EnableViewInBrowser
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True if the Remote Control section is expanded.
        /// </summary>
        public bool RemoteControlSectionExpanded
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True if the user has the feature.
        /// </summary>
        public bool RemoteControlFeatureAvailable
        {
            get => GetBool(false);
            set => Set(value);
        }

        //
        // Button logic
        //

        public void OnViewInBrowser()
        {
            if (IsRunning)
                XPlatform.TryOpenWithDefaultApp(ServerAddressString);
        }

        /// <summary>
        /// async void because it is a button handler; exceptions from the clipboard call are not
        /// returned to a caller.
        /// </summary>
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

            // The check on the shown image only confirms that an address exists; a separate
            // 8-pixel-per-module code is built for the clipboard, smaller than the 20-pixel one on
            // screen.
            if (IsRunning && ServerAddressQRCodeImage != null)
            {
                var qrCode = GetQRCode(ServerAddressString, 8);
                await XPlatform.Native.SetClipboardImageAsync(qrCode);
                XPlatform.NotificationMessage("QR Code copied to Clipboard");
            }
        }

        void OnEnableTourneyServerChanged()
        {
            // Ignores the change while loading or inside RefreshStatusNow, which sets _loading as
            // a re-entry guard.
            if (_loading)
                return;

            // Starting or stopping the server may block, so it runs off the UI thread.
            PostToBackgroundThread(() =>
            {
                if (EnableTourneyServer)
                    StartServer();
                else
                    StopServer();
            });
        }

        /// <summary>
        /// Asks for a status update that is done slightly delayed.
        /// </summary>
        public void RefreshStatusDelayed()
        {
            // One XDelayedTask is reused, so repeated calls restart the same 1000 ms delay instead
            // of queuing several refreshes.
            if (_delayedRefreshStatus == null)
                _delayedRefreshStatus = new XDelayedTask(RefreshStatusNow, 1000);
            _delayedRefreshStatus.Start();
        }

        /// <summary>
        /// Forces a status update of the current state of the network and the server
        /// </summary>
        public void RefreshStatusNow()
        {
            // Re-entry guard: StartServer and StopServer call back into this method, and server
            // State events arrive while it runs; those nested calls return at once.
            if (_loading)
                return;

            _loading = true;
            // A refresh that runs now makes any pending delayed one redundant.
            _delayedRefreshStatus?.Cancel();

            try
            {
                var networkIsAvailable = XPlatform.IsNetworkAvailable();

                // Losing the network stops and drops the server; it is only started again here
                // once the network returns and the server is still enabled.
                if (!networkIsAvailable)
                    StopServer();
                else if (networkIsAvailable && EnableTourneyServer)
                    if (_tourneyWebServer == null)
                        StartServer();

                // Both flags come from the server's own State, not from the model's cached
                // IsRunning.
                IsRunning = _tourneyWebServer != null && _tourneyWebServer.State == SimpleWebServer.ServerState.Running;
                // The checkbox is disabled only while the server is in a state other than Running
                // or Stopped, that is, between the two.
                CanEnableTourneyServer =
                    _tourneyWebServer == null ||
                    _tourneyWebServer.State == SimpleWebServer.ServerState.Running ||
                    _tourneyWebServer.State == SimpleWebServer.ServerState.Stopped;

                if (!networkIsAvailable)
                    ServerStatusString = "Network not available";
                else if (_tourneyWebServer == null)
                    ServerStatusString = "Not Running";
                else
                    ServerStatusString = _tourneyWebServer.State.ToString();

                // Null when offline or stopped; the binding then rebuilds the QR code as null.
                ServerAddressString = networkIsAvailable && IsRunning ? TourneyWebServer.GetServerAddress() : null;
                UpdateServerConfig();
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                // Always cleared, so one failing refresh does not block every later refresh.
                _loading = false;
            }
        }

        //
        // Private methods
        //

        void ClearError()
        {
            SetError(null);
        }

        void SetError(string errorString)
        {
            // Both values are set before either is announced, so a listener never sees text
            // without the HasError flag, or the flag without the text.
            SetPropertyWithoutNotify("ErrorStatusString", errorString);
            SetPropertyWithoutNotify("HasError", !string.IsNullOrEmpty(errorString));
            NotifyPropertyChanged("ErrorStatusString");
            NotifyPropertyChanged("HasError");
        }

        /// <summary>
        /// The server object is created once and reused until StopServer discards it.
        /// </summary>
        void StartServer()
        {
            // Create our web server object
            if (_tourneyWebServer == null)
            {
                _tourneyWebServer = new TourneyWebServer(_blindsModel);
                _tourneyWebServer.PropertyChanged += _tourneyWebServer_PropertyChanged;
            }

            // Any earlier error is cleared here, so an error shown afterwards comes only from this
            // start attempt.
            ClearError();
            
            // Try to start the server
            if (!_tourneyWebServer.IsRunning)
            {
                try
                {
                    _tourneyWebServer.Start();
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                    // A failed start is shown to the user; the server object is kept, and the
                    // refresh below reports its state.
                    SetError(ex.Message);
                }
            }

            // Retrieves status; network, server, etc.
            RefreshStatusNow();
        }

        void StopServer()
        {
            ClearError();

            // Stop the running server
            if (_tourneyWebServer != null)
            {
                // Unsubscribing first stops the stopped server's State events from reaching this
                // model after it has been dropped.
                _tourneyWebServer.PropertyChanged -= _tourneyWebServer_PropertyChanged;
                if (_tourneyWebServer.IsRunning)
                    _tourneyWebServer.Stop();
                // Set to null so the next start builds a new TourneyWebServer.
                _tourneyWebServer = null;

                // Updates our status; network, server, etc.
                RefreshStatusNow();
            }
        }

        /// <summary>
        /// Notified from web server of changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _tourneyWebServer_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Drops events from a server instance that has already been replaced.
            if (_tourneyWebServer != sender)
                return;

            switch (e.PropertyName)
            {
                case "State":
                    RefreshStatusNow();
                    break;

                case "IsRunning":
                    IsRunning = _tourneyWebServer.IsRunning;
                    break;
            }
        }

        async void UpdateServerAddressQRCodeImageAsync()
        {
            // The address is captured before the await, so the result below can be matched against
            // the address it was built from.
            var address = ServerAddressString;

            XBitmap qrCodeImage = null;

            if (!string.IsNullOrEmpty(address))
            {
                // QR rendering at 20 pixels per module runs off the calling thread.
                await Task.Run(() =>
                {
                    qrCodeImage = GetQRCode(address, 20);
                });
            }

            // Did address or image change?
            if (ServerAddressString == address)
                ServerAddressQRCodeImage = qrCodeImage;
        }

        XBitmap GetQRCode(string address, int pixelsPerModule)
        {
            return QRCodeHelper.GetQRCode(
                
                address, 
                pixelsPerModule, 
                System.Drawing.Color.DarkGreen,
                System.Drawing.Color.White,
                QRCodeGenerator.ECCLevel.Q, 
                false, 
                false, 
                QRCodeGenerator.EciMode.Default
            );
        }

        void SubscriptionLevel_Changed()
        {
            RemoteControlFeatureAvailable = AppConfig.UserHasFeatureServerRemoteControl;
            // The feature change is applied right away; the saved section-expanded state is left
            // as it is.
            UpdateServerConfig();
        }

        /// <summary>
        /// Pushes model state out to the blinds model and the web server; safe to call when no
        /// server exists.
        /// </summary>
        void UpdateServerConfig()
        {
            // Update our local model that Server is running.
            _blindsModel.IsServerRunning = IsRunning;

            // Update the web server state.
            if (_tourneyWebServer != null)
            {
                _tourneyWebServer.EnablePlayerWebPage = EnablePlayerWebPage;
            }

            // Compute dependent states
            EnableViewInBrowser = IsRunning && EnablePlayerWebPage;
        }

        #region Property Changes and Saving

        /// <summary>
        /// Called when one of our properties changes.
        /// </summary>
        /// <param name="property">The property name.</param>
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);

            switch (property)
            {
                case nameof(EnableTourneyServer):
                case nameof(EnablePlayerWebPage):
                case nameof(ServerSectionExpanded):
                case nameof(PlayersSectionExpanded):
                case nameof(RemoteControlSectionExpanded):
                    // Only user-driven changes are saved, not values restored by LoadState.
                    if (!_loading)
                        SaveState();
                    break;
            }
        }

        void LoadState()
        {
            var settings = XPlatform.AppSettings(true);
            EnableTourneyServer = settings.GetBoolean("TourneyServer.EnableTourneyServer", false);
            // The player web page defaults to on; the server itself defaults to off.
            EnablePlayerWebPage = settings.GetBoolean("TourneyServer.EnablePlayerWebPage", true);

            // The Remote Control section starts expanded only for users who have the feature,
            // unless a saved value exists.
            var defaultRemoteControlSectionExpanded = AppConfig.UserHasFeatureServerRemoteControl;

            ServerSectionExpanded = settings.GetBoolean("TourneyServerPage.ServerSectionExpanded", true);
            PlayersSectionExpanded = settings.GetBoolean("TourneyServerPage.PlayersSectionExpanded", true);
            RemoteControlSectionExpanded = settings.GetBoolean("TourneyServerPage.RemoteControlSectionExpanded", defaultRemoteControlSectionExpanded);
        }

        void SaveState()
        {
            var settings = XPlatform.AppSettings(true);
            settings.SetBoolean("TourneyServer.EnableTourneyServer", EnableTourneyServer);
            settings.SetBoolean("TourneyServer.EnablePlayerWebPage", EnablePlayerWebPage);
            settings.SetBoolean("TourneyServerPage.ServerSectionExpanded", ServerSectionExpanded);
            settings.SetBoolean("TourneyServerPage.PlayersSectionExpanded", PlayersSectionExpanded);
            settings.SetBoolean("TourneyServerPage.RemoteControlSectionExpanded", RemoteControlSectionExpanded);
        }

        #endregion
    }
}
