/*
 * Shows every game in the season as a list kept in newest-first order, using
 * LeaguePageModel.SeasonGames as its source through a list adapter. Selecting a row writes the
 * selection back to the model, and each time the tab appears it refreshes the game summaries.
 */
using System;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.PageViews
{
    public class LeagueGamesTabView : LeagueBaseTabView
    {
        private SeasonGamesListView _seasonGamesListView;

        public LeagueGamesTabView(LeaguePageModel leaguePageModel) : base(leaguePageModel)
        {
            Add(CreateGamesTable());
        }

        private XView CreateGamesTable()
        {
            _seasonGamesListView = new SeasonGamesListView();
            _seasonGamesListView.Padding = new XThickness(0, 3);

            // The adapter mirrors the model's SeasonGames collection into the list view and builds
            // each row with the base class's full game item factory.
            var seasonGamesListViewAdapter = new XListViewAdapter<GameHistoryData>(LeaguePageModel.SeasonGames,
                _seasonGamesListView, game => CreateSeasonGameItemView(game));
            // Comparing b with a reverses the order: for games started at 10:00 and 12:00 the
            // comparison is positive, so the 12:00 game is listed first.
            seasonGamesListViewAdapter.ItemComparison = (a, b) => b.GameStarted.CompareTo(a.GameStarted);
            seasonGamesListViewAdapter.KeepListViewSorted = true;

            LeaguePageModel.SeasonGames.CollectionSorted += (s, e) => seasonGamesListViewAdapter.Sort();

            BindAndRunNow(LeaguePageModel, nameof(LeaguePageModel.SeasonGamesEmptyListMessage), () => seasonGamesListViewAdapter.EmptyListMessage = LeaguePageModel.SeasonGamesEmptyListMessage);

            // Keeps LeaguePageModel.SelectedGame in step with the row chosen in this list.
            seasonGamesListViewAdapter.SelectedItemChanged += () => LeaguePageModel.SelectedGame = seasonGamesListViewAdapter.SelectedItem;

            return _seasonGamesListView;
        }



        public override void OnAppearing()
        {
            base.OnAppearing();
            // Refreshes the summaries shown in the list rows each time the tab becomes visible.
            _seasonGamesListView?.UpdateGameSummaries();
        }
    }
}
