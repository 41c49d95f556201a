/*
 * Tracks one client connection to a tournament server at a given IP address on port 8080, keeping
 * its state in properties stored through the XObject Set/Get calls under their own names. Connect
 * runs the handshake in ConnectInternal: it posts an XML Connect request carrying the client's RSA
 * public key to "/rc", then decrypts the session key in the reply with the client's private key.
 * Connect and Disconnect update IsConnected, CanConnect and CanDisconnect around their work and
 * clear the error state first. Failures end up in ErrorString and HasError through SetError, which
 * returns false so callers can return it directly. Equality and hashing use only the IP address.
 */
using System;
using System.Net; 
using System.Threading.Tasks;
using System.Drawing;
using XLib;
using XLib.Types.ValueConverters;
using XLib.Net.NetCoreServer;

namespace BrameVan.BlindsAreUp.Models.TourneyClient
{
    public partial class ServerConnection : XObject
    {
        /// <summary>
        /// Starts disconnected with both CanConnect and CanDisconnect false, so outside code has to
        /// set CanConnect before a connection is offered.
        /// </summary>
        public ServerConnection(IPAddress ipAddress)
        {
            this.Port = 8080;
            this.IPAddress = ipAddress;
            this.IsConnected = false;
            this.CanConnect = false;
            this.CanDisconnect = false;
            this.ConnectionStatusColor = Color.Black;
            this.ClearError();
        }

        public IPEndPoint IPEndPoint
        {
            // A new endpoint is built on every read, so it always reflects the current IPAddress
            // and Port.
            get { return new IPEndPoint(this.IPAddress, this.Port); }
        }

        public string BaseUrl
        {
            get { return string.Format("http://{0}:{1}", this.IPAddress, this.Port); }
        }

        public string TournamentTitle
        {
            // Reads as an empty string until a title has been set.
            get { return this.GetString("", "TournamentTitle"); }
            set { this.Set(value, "TournamentTitle"); }
        }

        public DateTime LastSeen
        {
            // DateTime.MinValue means the value has never been set.
            get { return this.Get(DateTime.MinValue, "LastSeen"); }
            set { this.Set(value, "LastSeen"); }
        }

        public string ConnectionStatusString
        {
            set { this.Set(value, "ConnectionStatusString"); }
        }

        public Color ConnectionStatusColor
        {
            set { this.Set(value, "ConnectionStatusColor"); }
        }

        public bool IsConnected
        {
            get { return this.GetBool(false, "IsConnected"); }
            // The private setter means only Connect and Disconnect change this flag.
            private set { this.Set(value, "IsConnected"); }
        }

        public bool CanConnect
        {
            get { return this.GetBool(false, "CanConnect"); }
            // Unlike the other two flags, this setter is public so outside code can enable
            // connecting.
            set { this.Set(value, "CanConnect"); }
        }

        public bool CanDisconnect
        {
            get { return this.GetBool(false, "CanDisconnect"); }
            private set { this.Set(value, "CanDisconnect"); }
        }

        bool HasError
        {
            set { this.Set(value, "HasError"); }
        }

        string ErrorString
        {
            set { this.Set(value, "ErrorString"); }
        }

        //-------------------------------------------------------------------------
        // Object overrides
        //-------------------------------------------------------------------------

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Two connections are equal when their addresses match, whatever their Port or
            // TournamentTitle.
            return this.IPAddress.Equals(((ServerConnection)obj).IPAddress);
        }

        public override int GetHashCode()
        {
            // Hashes the address only, to stay consistent with Equals.
            return this.IPAddress.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[{0}:{1} '{2}']", this.IPAddress, this.Port, this.TournamentTitle);
        }

        //-------------------------------------------------------------------------
        // Connect / disconnect
        //-------------------------------------------------------------------------

        public async Task<bool> Connect(TourneyServerConnectionType connectionType)
        {
            this.ClearError();
            // Precondition: Connect must not be called while already connected.
            XLog.Assert(!this.IsConnected);
            this.CanConnect = false;
            // ConnectInternal reports failure by returning false instead of throwing, and it has
            // already set the error text.
            var ok = await this.ConnectInternal(connectionType);
            
            // Force a minimum connection delay for UI purposes
            await Task.Delay(1000);

            if (ok)
            {
                this.IsConnected = true;
                this.CanDisconnect = true;
                this.ConnectionStatusString = "Connected";
            }
            else
            {
                // A failed attempt discards any session key that ConnectInternal may have set
                // before failing.
                this.SessionKey = null;
                this.CanConnect = true;
                this.ConnectionStatusString = "Connection failed";
            }
            return ok;
        }

        async Task<bool> ConnectInternal(TourneyServerConnectionType connectionType)
        {
            try
            {
                this.CanConnect = false;
                this.ConnectionStatusString = "Connecting...";

                // The using block disposes the client, and the finally below disconnects it even
                // on the early SetError returns.
                using (var httpClient = new HttpClientEx(this.IPEndPoint))
                {
                    var url = this.BaseUrl + "/rc";
                    try
                    {
                        var pubkx = await TourneyServerConfig.GetClientRSAPublicKeyXml();
                        // With no public key the handshake cannot start; SetError records the
                        // message and yields false.
                        if (pubkx == null) return this.SetError("Unable to create secure connection (RSA failure).");

                        // Send connection request with our public encryption key
                        var clientRequest = new TourneyClientRequest(TourneyClientRequestType.Connect);
                        clientRequest.ConnectionType = connectionType;
                        clientRequest.ClientPublicKey = await TourneyServerConfig.GetClientRSAPublicKeyXml();
                        var requestXml = clientRequest.ToXml();
                        var response = await httpClient.SendPostRequest(url, requestXml);
                        // For a non-200 status, the SetError overload picks the most specific
                        // message the response offers.
                        if (response.Status != 200) return this.SetError(response, "Failed to connect.");

                        // Parse response, looking for the encrypted session key
                        if (!response.Body.StartsWith("<TourneyServerResponse>"))
                            throw new ApplicationException("Invalid server response (invalid format)");
                        // The "as" cast turns a result of the wrong type into null, which the next
                        // check reports.
                        var serverResponse = XUtils.FromXml(response.Body, typeof(TourneyServerResponse)) as TourneyServerResponse;
                        if (serverResponse == null)
                            throw new ApplicationException("Invalid server response (unable to deserialize)");
                        if (serverResponse.ConnectionResponse == null)
                            throw new ApplicationException("Invalid server response (no connection response)");
                        if (serverResponse.ConnectionResponse.EncryptedSessionKey == null)
                            throw new ApplicationException("Invalid server response (missing session key)");
                        var privateKey = await TourneyServerConfig.GetClientRSAPrivateKey();
                        // The server encrypted the session key with the public key sent above, so
                        // only the matching private key can recover it.
                        this.SessionKey = TourneyServerConfig.RSADecrypt(serverResponse.ConnectionResponse.EncryptedSessionKey, privateKey);
                        if (this.SessionKey == null) throw new ApplicationException("Invalid server response (invalid encrypted session key)");

                        // All done
                        return true;
                    }
                    finally
                    {
                        // Runs on success, early return and exception alike.
                        httpClient.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                var exInfo = ex.Message ?? "Unknown error";
                // Keeps the message at 50 characters or fewer: a 60-character message becomes its
                // first 47 characters plus "...", which is 50.
                if (exInfo.Length > 50) exInfo = exInfo.Substring(0, 47) + "...";
                return this.SetError("Failed to connect to server ('" + exInfo + "')");
            }
        }

        /// <summary>
        /// Sends nothing to the server; it waits one second and then resets the flags so connecting
        /// is offered again.
        /// </summary>
        public async Task Disconnect()
        {
            this.ClearError();
            this.CanDisconnect = false;
            this.ConnectionStatusString = "Disconnecting...";

            await Task.Delay(1000);

            // Done
            this.IsConnected = false;
            this.CanConnect = true;
            this.ConnectionStatusString = "Disconnected";
        }

        //-------------------------------------------------------------------------
        // Error handling
        //-------------------------------------------------------------------------
        
        void ClearError()
        {
            // Resets the error text to empty together with the flag, so the two stay consistent.
            this.ErrorString = "";
            this.HasError = false;
        }

        bool SetError(string errorMessage)
        {
            this.ErrorString = errorMessage;
            this.HasError = true;
            // Always returns false so failure paths can write "return this.SetError(...)".
            return false;
        }

        bool SetError(HttpResponse httpResponseMessage, string defaultMessage)
        {
            // Order of preference: no response uses the default; a body starting with "Error:" in
            // any case is shown whole; otherwise the status phrase, and the default when that
            // phrase is empty.
            if (httpResponseMessage == null) SetError(defaultMessage);
            else if (httpResponseMessage.Body != null && httpResponseMessage.Body.StartsWith("Error:", StringComparison.OrdinalIgnoreCase)) SetError(httpResponseMessage.Body);
            else if (!string.IsNullOrEmpty(httpResponseMessage.StatusPhrase)) SetError(httpResponseMessage.StatusPhrase);
            else SetError(defaultMessage);
            // Returns false in every branch, like the single-message overload.
            return false;
        }
    }
}
