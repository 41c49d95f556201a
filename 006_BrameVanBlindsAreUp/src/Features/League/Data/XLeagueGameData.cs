/*
 * Chooses how league points are awarded and how ties in points are broken.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;

namespace BrameVan.BlindsAreUp.Features.League.Data;

public enum PointsSystemType
{
    PointsList,
    PointsFormula,
}

public enum PointsTiebreakerType
{
    /// <summary>
    /// Default is an alias of FinishPositions, so both have the value zero.
    /// </summary>
    Default = FinishPositions,

    FinishPositions = 0,
    FewestGamesThenFinishPositions,
}
