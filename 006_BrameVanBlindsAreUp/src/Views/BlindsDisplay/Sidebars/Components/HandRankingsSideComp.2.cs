/*
 * Text component showing the ten poker hand ranks, one per line, from Royal Flush down to High
 * Card. The text is fixed, so Update has nothing to refresh. A click opens the display settings
 * page and clears full screen on the blinds model.
 */
using XPoker.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public class HandRankingsSideComp : TextSideComp
    {
        /// <summary>
        /// The hand names are joined by newlines into one string, so each rank takes its own line.
        /// </summary>
        public HandRankingsSideComp(XPagesViewModel controlsViewModel)
            : base(
                  SidebarComponentType.HandRankings,
                  controlsViewModel,
                  "Royal Flush\n" +
                  "Straight Flush\n" +
                  "Four of a Kind\n" +
                  "Full House\n" +
                  "Flush\n" +
                  "Straight\n" +
                  "Three of a Kind\n" +
                  "Two Pair\n" +
                  "Pair\n" +
                  "High Card",
                  null,
                  false
                  )
        {
            BorderAbove = true;
        }

        protected override void Update()
        {
            // No updates to be done.
        }

        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();

            // Allow editing of the display settings.
            _controlsViewModel.NavigateTo(XPageViewType.DisplaySettings, true);
            // Clears FullScreen after navigating, the same steps the chip set component takes on a
            // click.
            _blindsModel.FullScreen = false;

            return true;
        }
    }
}
