/*
 * Enums for seating: order and visibility of seat listings, table balancing steps, actions on a
 * table, and whether tables are indexed by numbers or letters.
 */
using System.Xml.Serialization;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;


namespace BrameVan.BlindsAreUp.Features.Seating.Models;

public enum SeatDisplayOrder
{
    TableSeat,
    PlayerName,
}

public enum SeatDisplaySetting
{
    Off,
    All,
    Recent,
}

public enum TableBalancingAction
{
    None,
    SeatUnseatedPlayers,
    AddTableForUnseated,
    MovePlayer,
    BreakTable,
    FinalTable,
}

public enum TableAction
{
    None,
    BreakTable,
    MakeFinalTable,
    TableBalancing,
    ActivateTable,
    DeactivateTable,
    AddTable,
}

public enum TableIndexFormat
{
    Numbers,
    Letters,
}
