/*
 * Shows the full league standings table. It binds LeaguePageModel.LeagueStandings to a list view
 * through an adapter and keeps the rows sorted. The empty list message comes from the model, and
 * row clicks go through the base class to select a player.
 */
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using XLib.Drawing;
using XLib.Views;
using XPokerRef;

namespace BrameVan.BlindsAreUp.Features.League.Views.PageViews
{
    public class LeagueStandingsTabView : LeagueBaseTabView
    {
        private XListViewAdapter<LeagueStanding> _leagueStandingsListViewAdapter;

        public LeagueStandingsTabView(LeaguePageModel leaguePageModel) : base(leaguePageModel)
        {
            Add(CreateLeagueTable());
        }

        private XView CreateLeagueTable()
        {
            var leagueTableListView = new LeagueStandingsListView();
            leagueTableListView.Padding = new XThickness(0, 3);

            // Rows are built by the base factory, so clicking one calls OnSelectPlayer on the
            // model.
            _leagueStandingsListViewAdapter = new XListViewAdapter<LeagueStanding>(LeaguePageModel.LeagueStandings,
                leagueTableListView, s => CreateLeagueStandingsItemView(s));
            // Ordered by position, then tiebreaker, then player name, so tied positions still
            // appear in a fixed order.
            _leagueStandingsListViewAdapter.ItemComparison = LeagueStanding.SortByPositionThenTiebreakerThenPlayerName;
            _leagueStandingsListViewAdapter.KeepListViewSorted = true;

            BindAndRunNow(LeaguePageModel, nameof(LeaguePageModel.LeagueStandingsEmptyListMessage), () => _leagueStandingsListViewAdapter.EmptyListMessage = LeaguePageModel.LeagueStandingsEmptyListMessage);

            return leagueTableListView;
        }





    }
}
