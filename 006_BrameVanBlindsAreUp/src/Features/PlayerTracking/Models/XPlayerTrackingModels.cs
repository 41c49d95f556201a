/*
 * Enums for the kind of player entry, whether tracking uses bare counts or a player database, and
 * which items are tracked.
 */
namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

public enum PlayerEntryType
{
    None,
    Entry,
    ReEntry,
    Rebuy,
}

public enum PlayerTrackingMode
{
    NumbersOnly,
    PlayerDatabase,
}

public enum PlayerTrackingType
{
    Player,
    Knockout, // for Knockout tourneys
    Rebuy,
    AddOn,
    Bounty,
    EarlyBird,
    Extra,
}
