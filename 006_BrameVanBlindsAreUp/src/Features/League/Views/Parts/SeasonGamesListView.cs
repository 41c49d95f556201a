/*
 * A list for season game rows whose items respond to presses but cannot be selected.
 * UpdateGameSummaries asks each row to rebuild its summary text.
 */
using System;

using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class SeasonGamesListView : XListView
    {
        public SeasonGamesListView()
        {
            EnableItemSelection = false;
            EnableItemPress = true;

            SpaceBetweenItems = 3;
        }


        public void UpdateGameSummaries()
        {
            try
            {
                // The foreach casts every child to SeasonGamesItemView; a child of another type
                // throws, the remaining rows are skipped, and the error is logged.
                foreach (SeasonGamesItemView itemView in this.ChildViews)
                {
                    itemView.UpdateGameSummary();
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }
    }
}
