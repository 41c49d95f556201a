using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;


namespace BrameVan.BlindsAreUp.Models.Chips;

/// <summary>
/// Lists the two chip styles, Classic and Plaque; Classic is the zero default.
/// </summary>
public enum XChipStyle
{
    Classic,
    Plaque,
}
