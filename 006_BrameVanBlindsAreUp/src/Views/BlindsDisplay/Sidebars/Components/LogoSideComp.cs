/*
 * App logo tile: an ImageSideComp with the icon resource and a two-line caption, allowing
 * caption-on-right in landscape and turning EnablesSidebarVisibility off.
 */
using XLib;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public class LogoSideComp : ImageSideComp
{
    [Preserve]
    public LogoSideComp(XPagesViewModel controlsViewModel)
    : base(SidebarComponentType.Logo, controlsViewModel,
        "BlindsAreUpIcon-512.png", "powered by\nBlinds Are Up!", 2)
    {
        EnablesSidebarVisibility = false;
        SupportTextOnRight = true;
    }
}
