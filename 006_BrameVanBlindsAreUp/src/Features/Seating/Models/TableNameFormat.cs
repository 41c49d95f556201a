/*
 * Enumerates two table-name formats for seating: numeric or alphabetic.
 */
namespace BrameVan.BlindsAreUp.Features.Seating.Models
{
    public enum TableNameFormat
    {
        Numbers,
        Letters,
    }
}
