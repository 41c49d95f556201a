/*
 * Builds a scrolling summary tab with two stacked sections: the top league standings and the most
 * recent season games. Each section is a heading, a list that does not scroll on its own, and a
 * small caption bound to a "showing" count message on the model. Sections are added one after
 * another by row index, followed by an end spacer, and recent game summaries are refreshed
 * whenever the tab appears.
 */
using System;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views;
using XLib.Drawing;
using XLib.Views;
using XPokerRef;

namespace BrameVan.BlindsAreUp.Features.League.Views.PageViews
{
    public class LeagueSummaryTabView : LeagueBaseTabView
    {
        private LeagueStandingsListView _leagueTableListView;
        private SeasonGamesListView _seasonGamesListView;

        public LeagueSummaryTabView(LeaguePageModel leaguePageModel) : base(leaguePageModel)
        {
            // The whole table scrolls, which is why both inner lists turn off their own scrolling.
            VerticalScrolling = true;

            AddStandingsSection();
            AddGamesSection();

            // Added after both sections, because RowCount is the next free row at this point, so
            // the spacer ends up below everything else.
            SetCellView(RowCount, 0, Theme.ScreenEndSpace());
        }

        private void AddStandingsSection()
        {
            _leagueTableListView = new LeagueStandingsListView();
            // With inner scrolling off, the outer table does the scrolling and the list keeps at
            // least the two-line minimum height set below.
            _leagueTableListView.VerticalScrolling = false;
            _leagueTableListView.MinimumContentHeight = XFont.DefaultFont.Height * 2;   //at least 2 rows tall!

            // Uses the model's LeagueStandingsTop collection rather than the full standings, with
            // the same ordering and row factory as the standings tab.
            var leagueStandingsListViewAdapter = new XListViewAdapter<LeagueStanding>(LeaguePageModel.LeagueStandingsTop,
                _leagueTableListView, s => CreateLeagueStandingsItemView(s));

            leagueStandingsListViewAdapter.ItemComparison = LeagueStanding.SortByPositionThenTiebreakerThenPlayerName;
            leagueStandingsListViewAdapter.KeepListViewSorted = true;

            BindAndRunNow(LeaguePageModel, nameof(LeaguePageModel.LeagueStandingsEmptyListMessage), () => leagueStandingsListViewAdapter.EmptyListMessage = LeaguePageModel.LeagueStandingsEmptyListMessage);


            // Caption text is bound to LeagueStandingsShowingTopCountMessage on the model.
            var showingView = NewShowingCountView();
            showingView.BindToSource(nameof(XTextView.Text), LeaguePageModel, nameof(LeaguePageModel.LeagueStandingsShowingTopCountMessage));

            XTableLayoutView showingOrViewAllTableLayout = new XTableLayoutView();
            showingOrViewAllTableLayout.SetCellView(0, 0, showingView);
            showingOrViewAllTableLayout.SetColumnWidths(new float[] { -2, -1 });

            // Starts at the current RowCount, so this section goes below anything already added,
            // and row++ stacks the heading, list and caption in order.
            var row = RowCount;
            SetCellView(row++, 0, Theme2.Heading("Top League Standings"));
            SetCellView(row++, 0, _leagueTableListView);
            SetCellView(row++, 0, showingOrViewAllTableLayout);
        }

        private void AddGamesSection()
        {
            _seasonGamesListView = new SeasonGamesListView();
            _seasonGamesListView.VerticalScrolling = false;
            _seasonGamesListView.MinimumContentHeight = XFont.DefaultFont.Height * 2;   //at least 2 rows tall!

            var seasonGamesListViewAdapter = new XListViewAdapter<GameHistoryData>(LeaguePageModel.SeasonGamesRecent,
                _seasonGamesListView, game => CreateSeasonGameSummaryItemView(game));

            seasonGamesListViewAdapter.ItemComparison = (a, b) => b.GameStarted.CompareTo(a.GameStarted);
            seasonGamesListViewAdapter.KeepListViewSorted = true;

            // The list shows SeasonGamesRecent, but a re-sort is triggered when the full
            // SeasonGames collection raises CollectionSorted.
            LeaguePageModel.SeasonGames.CollectionSorted += (s, e) => seasonGamesListViewAdapter.Sort();

            BindAndRunNow(LeaguePageModel, nameof(LeaguePageModel.SeasonGamesEmptyListMessage), () => seasonGamesListViewAdapter.EmptyListMessage = LeaguePageModel.SeasonGamesEmptyListMessage);

            // Caption text is bound to SeasonGamesShowingRecentCountMessage on the model.
            var showingView = NewShowingCountView();
            showingView.BindToSource(nameof(XTextView.Text), LeaguePageModel, nameof(LeaguePageModel.SeasonGamesShowingRecentCountMessage));

            XTableLayoutView showingOrViewAllTableLayout = new XTableLayoutView();
            showingOrViewAllTableLayout.SetCellView(0, 0, showingView);
            showingOrViewAllTableLayout.SetColumnWidths(new float[] { -2, -1 });

            // Continues from the rows taken by the standings section, which is why
            // AddStandingsSection must run first.
            var row = RowCount;
            SetCellView(row++, 0, Theme2.HeadingDivider("Recent Season's Games"));
            SetCellView(row++, 0, _seasonGamesListView);
            SetCellView(row++, 0, showingOrViewAllTableLayout);
        }

        /// <summary>
        /// Shared by both captions: indented by Theme.LeftIndent2, with the font scaled to 80%,
        /// e.g. a size of 10 becomes 8.
        /// </summary>
        private XView NewShowingCountView()
        {
            var countView = new XTextView
            {
                Margins = new XThickness(Theme.LeftIndent2, 0),
            };
            countView.FontSize *= 0.8f;
            return countView;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Updates the recent game rows each time the tab is shown.
            _seasonGamesListView?.UpdateGameSummaries();
        }
    }
}
