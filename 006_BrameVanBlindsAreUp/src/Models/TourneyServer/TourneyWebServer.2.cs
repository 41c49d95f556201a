using System;
using System.Net;
using XLib;
using XLib.Net;
using XLib.Net.NetCoreServer;
using System.Timers;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    public partial class TourneyWebServer : XObject
    {
        /// <summary>
        /// Wraps a SimpleWebServer serving the embedded TourneyServerSite content plus the blinds
        /// JSON and remote-control endpoints, and a UDP-style discovery responder on port 9095.
        /// </summary>
        public TourneyWebServer(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;

            _simpleWebServer = new SimpleWebServer(GetDefaultPort());
            _simpleWebServer.AddAllContentUnderResourcePath(this.GetType().Assembly, "TourneyServerSite");
            _simpleWebServer.RequestHandler = OnReceivedRequest;
           _simpleWebServer.StateChanged += _simpleWebServer_StateChanged;
            IsRunning = false;

            _peerDiscoveryServer = new PeerDiscoveryServer(9095);
            
            _serviceBlindsJson = new ServiceBlindsJson(_blindsModel);
            _serviceRemoteControl = new ServiceRemoteControl(_blindsModel);
            
            _timerRebuildBlindsJson = new Timer();
            // Runs on a thread-pool thread every second while the player page is enabled and the
            // server is running.
            _timerRebuildBlindsJson.Elapsed += (s,e) => _serviceBlindsJson.RebuildBlindsJson();
            _timerRebuildBlindsJson.Interval = 1000;

            // The final argument presumably runs the handler once at bind time; with IsRunning
            // false that just keeps the timer stopped.
            Bind(nameof(EnablePlayerWebPage), OnEnablePlayerWebPageChanged, true);
        }

        #region Observable Properties

        public SimpleWebServer.ServerState State
        { get => Get<SimpleWebServer.ServerState>();
          private set => Set(value);
        }

        public bool IsRunning
        { get => GetBool(false);
          private set => Set(value);
        }

        public bool EnablePlayerWebPage
        { get => GetBool(false);
          set => Set(value);
        }

        #endregion

        #region Startup

        public void Start()
        {
            _simpleWebServer.Start();
        }

        public void Stop()
        {
            _simpleWebServer.Stop();
        }

        #endregion

        public static int GetDefaultPort()
        {
            return 8080;
        }

        public static string GetServerAddress()
        {
            return SimpleWebServer.GetServerAddress(GetDefaultPort());
        }

        #region Private Implementation

        private void _simpleWebServer_StateChanged()
        {
            State = _simpleWebServer.State;
            IsRunning = _simpleWebServer.State == SimpleWebServer.ServerState.Started;

            switch (_simpleWebServer.State)
            {
                case SimpleWebServer.ServerState.Stopped:                
                case SimpleWebServer.ServerState.Started:
                    OnServerRunningChanged();
                    OnEnablePlayerWebPageChanged();
                    break;
            }

            // Discovery follows the web server: it listens only while the server reports Started.
            if (IsRunning && !_peerDiscoveryServer.IsListening)
            {
                _peerDiscoveryServer.StartListening(OnDiscoveryRequest);
            }
            else if (!IsRunning && _peerDiscoveryServer.IsListening)
            {
                _peerDiscoveryServer.StopListening();
            }
        }

        private string OnDiscoveryRequest(string receivedString)
        {
            // Discovery replies carry a fixed "BlindsAreUp!" prefix followed by the schedule name,
            // e.g. "BlindsAreUp!Main Event".
            string result = "BlindsAreUp!" + _blindsModel.BlindSchedule.Name;
            return result;
        }

        private void OnServerRunningChanged()
        {
        }

        private void OnEnablePlayerWebPageChanged()
        {
            if (IsRunning && EnablePlayerWebPage)
            {
                // Rebuilding once immediately means the first requests after enabling do not wait
                // a full timer interval.
                if (!_timerRebuildBlindsJson.Enabled)
                {
                    _serviceBlindsJson.RebuildBlindsJson();
                    _timerRebuildBlindsJson.Start();                    
                }
            } else
            {
                _timerRebuildBlindsJson.Stop();
            }
        }

        #endregion

        #region Request Handling

        public HttpResponse OnReceivedRequest(SimpleWebSession session, HttpRequest request)
        {
            IPEndPoint endPoint = (session.Socket.RemoteEndPoint as IPEndPoint);
            IPAddress clientAddress = endPoint?.Address;

            try
            {
                string url = request.Url.ToLowerInvariant();
                // Absolute-form request targets are reduced to their path so both forms match the
                // routes below.
                if (url.StartsWith("http"))
                {
                    Uri uri = new Uri(request.Url);
                    url = uri.LocalPath.ToLowerInvariant();
                }

                // The blinds JSON is served only while the player page is enabled; otherwise the
                // request falls through to the null result.
                if (url == "/blinds.json" && EnablePlayerWebPage)
                {
                    return _serviceBlindsJson.ProcessRequest(session, request);
                }
                else if (url == "/rc")
                {
                    return _serviceRemoteControl.ProcessRequest(session, request);
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                var errorResponse = session.Response.MakeErrorResponse(500, "Error: " + ex.Message, "text/plain");
                return errorResponse;
            }

            // Null leaves the request to SimpleWebServer, presumably for the static site content
            // added in the constructor.
            return null;
        }

        #endregion
    }


}
