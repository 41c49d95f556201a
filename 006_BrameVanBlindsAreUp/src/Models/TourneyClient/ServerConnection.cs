/*
 * Tracks one client's connection to a tourney server at a given address on fixed port 8080,
 * exposing connection state, status text and errors as observable properties read and written
 * through XObject's Get and Set. Connect clears any error and blocks re-entry, then
 * ConnectInternal posts a Connect request carrying the client's RSA public key to "/rc". It checks
 * and deserializes the reply, decrypts the returned session key with the client's private key and
 * stores it in SessionKey. After a one-second pause Connect sets the flags and status text from
 * the result. Disconnect changes only local state, after a delay, and sends nothing to the server.
 * Both SetError overloads return false, so failure paths can return them directly.
 */
using System;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using XLib;
using XLib.Drawing;
using XLib.Net;
using XLib.Net.NetCoreServer;
using NetCoreServer = XLib.Net.NetCoreServer;
using System.Linq;

namespace BrameVan.BlindsAreUp.Models.TourneyClient
{
    /// <summary>
    /// Encapsulates the state and communication for Client connection to a Server.
    /// </summary>
    public class ServerConnection : XObject
    {
        /// <summary>
        /// Equals and GetHashCode compare only this address, so two connections to the same host
        /// with different titles are equal.
        /// </summary>
        public readonly IPAddress IPAddress;
        public readonly int Port = 8080;
        /// <summary>
        /// Holds the decrypted session key after a successful connect; Connect resets it to null
        /// whenever a connection attempt fails.
        /// </summary>
        public byte[]? SessionKey = null;

        /// <summary>
        /// Every action flag starts false, so nothing here lets the user connect until a caller
        /// sets CanConnect.
        /// </summary>
        public ServerConnection(IPAddress ipAddress)
        {
            IPAddress = ipAddress;
            IsConnected = false;
            CanConnect = false;
            CanDisconnect = false;
            ConnectionStatusColor = Color.Black;

            ClearError();
        }

        /// <summary>
        /// A new endpoint is built from IPAddress and Port on every access.
        /// </summary>
        public IPEndPoint IPEndPoint => new IPEndPoint(IPAddress, Port);

        public string BaseUrl => $"http://{IPAddress}:{Port}";
 
        public string TournamentTitle
        {
            get => GetString("");
            set => Set(value);
        }

        public DateTime LastSeen
        {
            get => Get<DateTime>(default);
            set => Set(value);
        }

        public string ConnectionStatusString
        {
            get => GetString("");
            set => Set(value);
        }

        public Color ConnectionStatusColor
        {
            get => Get<Color>(default);
            set => Set(value);
        }

        // Display States

        /// <summary>
        /// True if we are connected to the server
        /// </summary>
        public bool IsConnected
        {
            get => GetBool(false);
            private set => Set(value);
        }

        /// <summary>
        /// True if we can (and need) to connect to the server.
        /// </summary>
        public bool CanConnect
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// True if we can disconnect from the server.
        /// </summary>
        public bool CanDisconnect
        {
            get => GetBool(false);
            private set => Set(value);
        }

        public bool HasError
        {
            get => GetBool(false);
            private set => Set(value);
        }

        public string ErrorString
        {
            get => GetString("");
            private set => Set(value);
        }

        public override bool Equals(object? obj)
        {
            if (obj is not ServerConnection other)
                return false;
            
            return IPAddress.Equals(other.IPAddress);
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, which keeps lookups in sets and
        /// dictionaries consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return IPAddress.GetHashCode();
        }

        public override string ToString()
        {
            return $"[{IPAddress}:{Port} '{TournamentTitle}']";
        }

        public async Task<bool> Connect(TourneyServerConnectionType connectionType)
        {
            ClearError();

            // Callers must not call Connect while already connected; this is checked by assertion.
            XLog.Assert(!IsConnected, nameof(Connect), nameof(Connect));
            // Clearing CanConnect before the first await stops the UI from starting a second
            // attempt while this one is running.
            CanConnect = false;

            bool ret = await ConnectInternal(connectionType);

            // Give the server a little time.
            await Task.Delay(1000);

            if (ret)
            {
                IsConnected = true;
                CanDisconnect = true;
                ConnectionStatusString = "Connected";
            }
            else
            {
                // A failed attempt drops any session key and re-enables connecting, so the user
                // can retry.
                SessionKey = null;
                CanConnect = true;
                ConnectionStatusString = "Connection failed";
            }

            return ret;
        }

        /// <summary>
        /// Implements the connection logic for the operation specified by <see cref="TourneyServerConnectionType"/>.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        async Task<bool> ConnectInternal(TourneyServerConnectionType connectionType)
        {
            try
            {
                CanConnect = false;
                ConnectionStatusString = "Connecting...";

                using (var httpClient = new NetCoreServer.HttpClientEx(IPEndPoint))
                {
                    string url = BaseUrl + "/rc";

                    try
                    {
                        // Create an encrypted communication blob for the server to send back the 
                        // encrypted security connection key.
                        var publicKeyXml = await TourneyServerConfig.GetClientRSAPublicKeyXml();
                        // A null key means the RSA key material could not be obtained, and the
                        // error is reported without contacting the server.
                        if (publicKeyXml == null)
                            return SetError("Unable to create secure connection (RSA failure).");

                        var clientRequest = new TourneyClientRequest(TourneyClientRequestType.Connect);
                        clientRequest.ConnectionType = connectionType;
                        clientRequest.ClientPublicKey = await TourneyServerConfig.GetClientRSAPublicKeyXml();
                        var request = clientRequest.ToXml();

                        // Send the request to the server
                        var response = await httpClient.SendPostRequest(url, request);

                        // Returning an error means the Server rejected the connection.
                        if (response.Status != 200)
                            return SetError(response, "Failed to connect.");

                        // The body is checked for the expected root element before deserializing,
                        // so a reply that is not XML fails with a specific message.
                        if (!response.Body.StartsWith("<TourneyServerResponse>"))
                            throw new ApplicationException("Invalid server response (invalid format)");

                        // Read the returned tourney server response blob.
                        var serverResponse = XUtils.FromXml(response.Body, typeof(TourneyServerResponse)) as TourneyServerResponse;
                        if (serverResponse == null)
                            throw new ApplicationException("Invalid server response (unable to deserialize)");
                        if (serverResponse.ConnectionResponse == null)
                            throw new ApplicationException("Invalid server response (no connection response)");
                        if (serverResponse.ConnectionResponse.EncryptedSessionKey == null)
                            throw new ApplicationException("Invalid server response (missing session key)");

                        // Okay, we now have the encrypted communication key. Decrypt it (we are the only ones with the private key).
                        var privateKey = await TourneyServerConfig.GetClientRSAPrivateKey();
                        // Only the holder of the client private key can recover the session key; a
                        // null result is treated as an invalid response.
                        SessionKey = TourneyServerConfig.RSADecrypt(serverResponse.ConnectionResponse.EncryptedSessionKey, privateKey);
                        if (SessionKey == null)
                            throw new ApplicationException("Invalid server response (invalid encrypted session key)");

                        // We now have a connected server.
                        return true;
                    }
                    finally
                    {
                        // Runs on both the return and the exception paths, before the outer catch
                        // sees any exception.
                        httpClient.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the block above, including the ApplicationExceptions thrown
                // on bad replies, becomes a false result with error text instead of propagating.
                XLog.Error(ex);

                string errorString = ex.Message ?? "Unknown error";
                // Long messages are cut to 47 characters plus "...", 50 in total; an 80-character
                // message becomes its first 47 characters followed by the dots.
                if (errorString.Length > 50)
                    errorString = errorString.Substring(0, 47) + "...";

                return SetError("Failed to connect to server ('" + errorString + "')");
            }
        }

        /// <summary>
        /// Disconnects our client from the server.
        /// </summary>
        public async Task Disconnect()
        {
            // The order keeps CanDisconnect false while the delay runs, and CanConnect is
            // re-enabled only after IsConnected is cleared.
            ClearError();
            CanDisconnect = false;
            ConnectionStatusString = "Disconnecting...";

            // Simulate the minimum disconnect time.
            await Task.Delay(1000);
            IsConnected = false;
            CanConnect = true;
            ConnectionStatusString = "Disconnected";
        }

        void ClearError()
        {
            ErrorString = "";
            HasError = false;
        }

        /// <summary>
        /// Returns false so that callers can write return SetError(...).
        /// </summary>
        bool SetError(string error)
        {
            ErrorString = error;
            HasError = true;
            return false;
        }

        /// <summary>
        /// Picks the error text in this order: the default when there is no response, the body when
        /// it starts with "Error:" in any letter case, then a non-empty status phrase, and
        /// otherwise the default. The web server's 500 replies use that "Error:" prefix.
        /// </summary>
        bool SetError(NetCoreServer.HttpResponse? response, string defaultError)
        {
            if (response == null)
                SetError(defaultError);
            else if (response.Body != null && response.Body.StartsWith("Error:", StringComparison.OrdinalIgnoreCase))
                SetError(response.Body);
            else if (!string.IsNullOrEmpty(response.StatusPhrase))
                SetError(response.StatusPhrase);
            else
                SetError(defaultError);

            return false;
        }
    }
}
