/*
 * Background source: None for no image, or Image to show one.
 */
namespace BrameVan.BlindsAreUp.Models;

public enum XBackgroundImageSource
{
    None,
    Image,
}
