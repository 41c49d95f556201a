using System;
using System.Net;
using XLib;
using XLib.Net;
using NetCoreServer = XLib.Net.NetCoreServer;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    /// <summary>
    /// Manages the web server that serves up current tourney state
    /// </summary>
	public partial class TourneyWebServer : XObject
    {
        XBlindsModel _blindsModel;
        SimpleWebServer _simpleWebServer;
        PeerDiscoveryServer _peerDiscoveryServer;
        ServiceBlindsJson _serviceBlindsJson;
        ServiceRemoteControl _serviceRemoteControl;
        System.Timers.Timer _timerRebuildBlindsJson;

        public TourneyWebServer(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;

            // Build our web server
            int port = 8080;
            // Port 8080 must match GetServerAddress and the client's ServerConnection.Port.
            _simpleWebServer = new SimpleWebServer(port, null);
            _simpleWebServer.AddAllContentUnderResourcePath(GetType().Assembly, "TourneyServerSite");
            _simpleWebServer.RequestHandler = OnReceivedRequest;
            _simpleWebServer.StateChanged += _simpleWebServer_StateChanged;
            IsRunning = false;

            // Start our "discovery" server.
            // This is presently used to discover the presence of a server.
            _peerDiscoveryServer = new PeerDiscoveryServer(9095);

            _serviceBlindsJson = new ServiceBlindsJson(_blindsModel);
            _serviceRemoteControl = new ServiceRemoteControl(_blindsModel);

            // The timer is not started here; OnEnablePlayerWebPageChanged starts it only while the
            // server runs with the page enabled.
            _timerRebuildBlindsJson = new System.Timers.Timer();
            // Elapsed fires on a thread-pool thread, so RebuildBlindsJson can run at the same time
            // as request handling.
            _timerRebuildBlindsJson.Elapsed += (s, e) => _serviceBlindsJson.RebuildBlindsJson();
            _timerRebuildBlindsJson.Interval = 1000;

            // Bind to local properties
            BindAndRunNow(nameof(EnablePlayerWebPage), OnEnablePlayerWebPageChanged);
        }

        /// <summary>
        /// The current server state
        /// </summary>
        public SimpleWebServer.ServerState State
        {
            get => Get<SimpleWebServer.ServerState>(SimpleWebServer.ServerState.Stopped);
            private set => Set(value);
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
        /// Set to true to send the blind structure.
        /// </summary>
        public bool EnablePlayerWebPage
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// Starts the server
        /// </summary>
        public void Start()
        {
            _simpleWebServer.Start();
        }

        /// <summary>
        /// Stops the server
        /// </summary>
        public void Stop()
        {
            _simpleWebServer.Stop();
        }

        /// <summary>
        /// Retrieves the hosts current network address. This is 'semi public', as the internet IP
        /// is not returned (potential user privacy).
        /// </summary>
        /// <returns></returns>
        static public string GetServerAddress()
        {
            return SimpleWebServer.GetServerAddress(8080);
        }

        //
        // Private
        //

        void _simpleWebServer_StateChanged()
        {
            State = _simpleWebServer.State;
            IsRunning = _simpleWebServer.State == SimpleWebServer.ServerState.Running;

            switch (_simpleWebServer.State)
            {
                // Transitional states are skipped; the timer is re-evaluated only once the server
                // has settled.
                case SimpleWebServer.ServerState.Stopped:
                case SimpleWebServer.ServerState.Running:
                    OnServerRunningChanged();
                    OnEnablePlayerWebPageChanged();
                    break;
            }

            if (IsRunning && !_peerDiscoveryServer.IsListening)
                _peerDiscoveryServer.StartListening(OnDiscoveryRequest);
            else if (!IsRunning && _peerDiscoveryServer.IsListening)
                _peerDiscoveryServer.StopListening();
        }

        string OnDiscoveryRequest(string receivedString)
        {
            // Response is the blinds schedule name.
            return "BlindsAreUp!" + _blindsModel.BlindSchedule.Name;
        }

        void OnServerRunningChanged()
        {
        }

        /// <summary>
        /// Bound to remote query for web browser state.
        /// </summary>
        void OnEnablePlayerWebPageChanged()
        {
            // The timer runs only while the server runs and the page is enabled; it stops in every
            // other case.
            if (IsRunning && EnablePlayerWebPage)
            {
                // Starting an already running timer would trigger an extra immediate rebuild, so
                // it is skipped.
                if (!_timerRebuildBlindsJson.Enabled)
                {
                    // To allow us to detect quick blind level changes, lets pre-compute
                    // the blinds structure before somebody asks for it.
                    _serviceBlindsJson.RebuildBlindsJson();

                    // Now start the timer to rebuild the blinds when they change.
                    _timerRebuildBlindsJson.Start();
                }
            }
            else
                _timerRebuildBlindsJson.Stop();
        }

        public NetCoreServer.HttpResponse? OnReceivedRequest(SimpleWebSession session, NetCoreServer.HttpRequest request)
        {
            // Read before the try block.
            var clientAddress = ((IPEndPoint)session.Socket.RemoteEndPoint!)?.Address;

            try
            {
                var url = request.Url.ToLowerInvariant();
                // Absolute-form request URLs are reduced to their path so the comparisons below
                // match both forms.
                if (url.StartsWith("http"))
                    url = new Uri(request.Url).LocalPath.ToLowerInvariant();

                if (url == "/blinds.json") 
                {
                    // When the page is disabled, /blinds.json falls through to null instead of
                    // returning data.
                    if (EnablePlayerWebPage)
                        return _serviceBlindsJson.ProcessRequest(session, request);
                }

                if (url == "/rc")
                    return _serviceRemoteControl.ProcessRequest(session, request);
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                // The body starts with "Error:", the prefix the client's SetError looks for.
                return session.Response.MakeErrorResponse(500, "Error: " + ex.Message, "text/plain");
            }        
            
            // Null leaves the request to the SimpleWebServer, which serves the embedded site
            // content.
            return null;
        }
    }
}
