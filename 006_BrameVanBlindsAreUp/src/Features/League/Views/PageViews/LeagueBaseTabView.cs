/*
 * Base table view for the league page tabs. It holds the shared LeaguePageModel and fills the
 * whole parent. It also provides factory methods that build standings and game row views whose
 * clicks and edit actions call back into that model.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.PageViews
{
    public class LeagueBaseTabView : XTableLayoutView
    {
        /* This pageView is designed to work with LeaguePageView and one of the subclassed views - e.g. LeagueStandingsTabView. */


        protected readonly LeaguePageModel LeaguePageModel;


        protected LeagueBaseTabView(LeaguePageModel leaguePageModel)
        {
            // Each row view created below closes over this model, so every tab sends its row
            // clicks to the same page model.
            LeaguePageModel = leaguePageModel;
            FillParent = true;
        }


        public virtual void OnAppearing()
        {
        }

        /// <summary>
        /// Clicking a standings row passes its LeagueStanding to OnSelectPlayer.
        /// </summary>
        protected XView CreateLeagueStandingsItemView(LeagueStanding standing)
        {
            var standingView = new LeagueStandingsItemView(standing);
            standingView.Click += (s, e) => LeaguePageModel.OnSelectPlayer(standing);
            return standingView;
        }


        /// <summary>
        /// The summary and full game rows differ only in the first SeasonGamesItemView argument,
        /// false here and true below; both send edits to OnEditSeasonGame and clicks to
        /// OnSelectGame.
        /// </summary>
        protected XView CreateSeasonGameSummaryItemView(Features.GameHistory.Models.GameHistoryData game)
        {
            var gameView = new SeasonGamesItemView(false, game, () => LeaguePageModel.OnEditSeasonGame(game));
            gameView.Click += (s, e) => LeaguePageModel.OnSelectGame(game);
            return gameView;
        }

        protected XView CreateSeasonGameItemView(Features.GameHistory.Models.GameHistoryData game)
        {
            var gameView = new SeasonGamesItemView(true, game, () => LeaguePageModel.OnEditSeasonGame(game));
            gameView.Click += (s, e) => LeaguePageModel.OnSelectGame(game);
            return gameView;
        }
    }
}
