/*
 * Response message whose connection part carries an encrypted session key as bytes and the server
 * public key as a string; ToXml renders it as compact XML, or null on failure.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrameVan.BlindsAreUp.Models;

[RequiresUnreferencedCode("Members from serialized types may be trimmed if not referenced directly")]
public class TourneyServerResponse
{
    public ConnectionResponse? ConnectionResponse;

    public TourneyServerResponse()
    {
    }

    public string? ToXml()
    {
        return TourneyServerConfig.ToXml(this);
    }
}

public class ConnectionResponse
{
    public byte[]? EncryptedSessionKey;
    public string? ServerPublicKey;

    public ConnectionResponse()
    {
    }
}
