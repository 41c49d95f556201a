/*
 * Connection kinds for the tourney server, plus client request types, of which Connect is the only
 * one.
 */
using System.Text.Json;

namespace BrameVan.BlindsAreUp.Models;

public enum TourneyServerConnectionType
{
    None,
    RemoteControl,
}

public enum TourneyClientRequestType
{
    Connect,
}
