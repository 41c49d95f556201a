/*
 * Handles remote-control POSTs. ProcessRequest turns away any other method, and any body that is
 * empty or does not parse as XML, then dispatches on the request type; only Connect is handled.
 * ProcessConnect checks the connection type and the client's RSA public key, makes a new AES
 * session key, encrypts it with that key and returns it in an XML TourneyServerResponse. The plain
 * session key is stored per client IP address in a concurrent map, so sessions on different
 * threads can write it. A later Connect from the same address overwrites the earlier entry.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using XLib;
using XLib.Net;
using XLib.Net.NetCoreServer;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    /// <summary>
    /// Serves /rc, where a client (ServerConnection) posts a TourneyClientRequest. A Connect request
    /// gets a new session key, encrypted with the client's RSA public key, so only that client can
    /// read it.
    /// </summary>
    public class ServiceRemoteControl
    {
        readonly XBlindsModel _blindsModel;

        /// <summary>
        /// The session key handed to each connected client.
        /// </summary>
        readonly ConcurrentDictionary<IPAddress, byte[]> _sessionKeys = new ConcurrentDictionary<IPAddress, byte[]>();

        public ServiceRemoteControl(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;
        }

        public HttpResponse ProcessRequest(SimpleWebSession session, HttpRequest request)
        {
            // Any method other than POST gets a 405 before the body is looked at.
            if (request.Method != "POST")
                return session.Response.MakeErrorResponse(405, "Error: POST expected", "text/plain");

            // An empty body and XML that does not deserialize to a TourneyClientRequest both end
            // as null, so both get the same 400 below.
            var clientRequest = string.IsNullOrEmpty(request.Body) ? null :
                XUtils.FromXml(request.Body, typeof(TourneyClientRequest)) as TourneyClientRequest;
            if (clientRequest == null)
                return session.Response.MakeErrorResponse(400, "Error: Invalid request", "text/plain");

            // Request types other than Connect fall through the switch to the 400 for unsupported
            // requests.
            switch (clientRequest.RequestType)
            {
                case TourneyClientRequestType.Connect:
                    return ProcessConnect(session, clientRequest);
            }

            return session.Response.MakeErrorResponse(400, "Error: Unsupported request", "text/plain");
        }

        HttpResponse ProcessConnect(SimpleWebSession session, TourneyClientRequest clientRequest)
        {
            if (clientRequest.ConnectionType != TourneyServerConnectionType.RemoteControl)
                return session.Response.MakeErrorResponse(400, "Error: Unsupported connection type", "text/plain");

            if (string.IsNullOrEmpty(clientRequest.ClientPublicKey))
                return session.Response.MakeErrorResponse(400, "Error: Missing client key", "text/plain");

            // A new key is asked for on every Connect, even when the same client connects again.
            byte[] sessionKey = TourneyServerConfig.NewAesKey();
            byte[] encryptedSessionKey;
            // The provider only loads the client's public key from its XML form, and it is
            // disposed as soon as the session key is encrypted.
            using (var clientPublicKey = new RSACryptoServiceProvider())
            {
                clientPublicKey.FromXmlString(clientRequest.ClientPublicKey);
                encryptedSessionKey = TourneyServerConfig.RSAEncrypt(sessionKey, clientPublicKey);
            }

            // If RemoteEndPoint is not an IPEndPoint, the address is null and nothing is stored,
            // but the encrypted key is still returned to the client.
            var clientAddress = (session.Socket.RemoteEndPoint as IPEndPoint)?.Address;
            if (clientAddress != null)
                _sessionKeys[clientAddress] = sessionKey;

            var serverResponse = new TourneyServerResponse
            {
                ConnectionResponse = new ConnectionResponse
                {
                    EncryptedSessionKey = encryptedSessionKey,
                },
            };

            string xml = serverResponse.ToXml();
            // A null from ToXml becomes a 500 rather than a success response with no body.
            if (xml == null)
                return session.Response.MakeErrorResponse(500, "Error: Unable to build response", "text/plain");

            return session.Response.MakeGetResponse(xml, "application/xml; charset=UTF-8");
        }
    }
}
