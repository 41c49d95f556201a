/*
 * Request message holding a request type, a connection type and an optional client public key
 * string, which ToXml turns into compact XML text or null.
 */
namespace BrameVan.BlindsAreUp.Models;

public class TourneyClientRequest
{
    public TourneyClientRequestType RequestType;

    public TourneyServerConnectionType ConnectionType;

    public string? ClientPublicKey;

    public TourneyClientRequest() { }

    public TourneyClientRequest(TourneyClientRequestType rt)
    {
        this.RequestType = rt;
    }

    public string? ToXml()
    {
        return TourneyServerConfig.ToXml(this);
    }
}
