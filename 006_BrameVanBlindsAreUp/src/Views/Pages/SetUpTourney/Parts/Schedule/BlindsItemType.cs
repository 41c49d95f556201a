/*
 * Kinds of blinds schedule rows, a playing level or a break, with None as zero.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;

public enum BlindsItemType
{
    None,

    Level,
    Break,
}
