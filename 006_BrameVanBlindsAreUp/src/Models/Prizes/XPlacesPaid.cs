/*
 * Options for how many places are paid: a top percentage of entrants, or a custom setting.
 */
using System.Reflection.Metadata;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;


namespace BrameVan.BlindsAreUp.Models.Prizes;

public enum XPlacesPaid
{
    Top10pct,
    Top15pct,
    Top20pct,
    Top25pct,

    Custom,
}
