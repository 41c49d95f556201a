/*
 * A list for league standing rows whose items respond to presses but cannot be selected, with 3
 * units of space between items.
 */
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class LeagueStandingsListView : XListView
    {
        public LeagueStandingsListView()
        {
            EnableItemSelection = false;
            EnableItemPress = true;

            SpaceBetweenItems = 3;
        }
    }
}
