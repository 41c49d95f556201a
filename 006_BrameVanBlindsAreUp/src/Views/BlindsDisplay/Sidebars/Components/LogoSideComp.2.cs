/*
 * Image component showing the app icon with a "powered by" caption, which may sit beside the icon
 * in landscape.
 */
using XLib.Animation;
using XPoker.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public class LogoSideComp : ImageSideComp
    {
        public LogoSideComp(XPagesViewModel controlsViewModel)
            : base(
                  SidebarComponentType.Logo,
                  controlsViewModel,
                  "BlindsAreUpIcon-512.png",
                  "powered by\n" +
                  "Blinds Are Up!",
                  2)
        {
            EnablesSidebarVisibility = false;
            // Lets ImageSideComp place the caption to the right in landscape.
            SupportTextOnRight = true;
        }
    }
}
