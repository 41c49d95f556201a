/*
 * Mirrors the league manager's current season into lists the league page can bind to: the full
 * standings and games, the top five of each, and the count and empty-list messages.
 * OnCurrentLeagueSeasonChanged runs at construction and whenever the manager's initialised flag or
 * current season changes. It moves the event subscriptions to the new season and rebuilds both
 * lists, and after that the season's own collection events rebuild them again. The public handlers
 * set up the stats report or edit page and then navigate through the shared pages view model.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using XLib;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.League.Stats;
using BrameVan.BlindsAreUp.Features.League.Stats.Reports;

namespace BrameVan.BlindsAreUp.ViewModels.Pages;

public class LeaguePageModel : BasePageModel
{
	private readonly XPagesViewModel _pagesViewModel;

	public readonly LeagueManager LeagueManager;

	public bool IsInitialised
	{
		get => GetBool(false);
		private set => Set(value);
	}

	private SeasonData? _season;

	/// <summary>
	/// Both standings lists are built with the position, tiebreaker and player-name comparer, and
	/// the Sort calls in LeagueStandings_CollectionSorted rely on it.
	/// </summary>
	public readonly XCollection<LeagueStanding> LeagueStandings = new(true, LeagueStanding.SortByPositionThenTiebreakerThenPlayerName);
	public readonly XCollection<GameHistoryData> SeasonGames = new(true);

	public readonly XCollection<LeagueStanding> LeagueStandingsTop = new(true, LeagueStanding.SortByPositionThenTiebreakerThenPlayerName);
	public readonly XCollection<GameHistoryData> SeasonGamesRecent = new(true);

	public GameHistoryData? SelectedGame { get => Get((GameHistoryData?)null); set => Set(value); }

	public string LeagueStandingsShowingTopCountMessage { get => GetString(""); set => Set(value); }
	public string SeasonGamesShowingRecentCountMessage { get => GetString(""); set => Set(value); }

	public string LeagueStandingsEmptyListMessage { get => GetString(""); set => Set(value); }
	public string SeasonGamesEmptyListMessage { get => GetString(""); set => Set(value); }


	public StatsReport? StatsReport { get; private set; }
	public ReportConfig? StatsReportConfig { get; private set; }


	/// <summary>
	/// Stores the report and a config scoped to the season. OnSelectPlayer and OnSelectGame call
	/// the player and game overloads just before navigating to the StatsReport page.
	/// </summary>
	public void ConfigureStatsReportPage(StatsReport report, SeasonData season)
	{
		StatsReport = report;
		StatsReportConfig = new ReportConfig(season);
	}

	public void ConfigureStatsReportPage(StatsReport report, SeasonData season, Player? player)
	{
		StatsReport = report;
		StatsReportConfig = new ReportConfig(season, player);
	}

	public void ConfigureStatsReportPage(StatsReport report, SeasonData season, GameHistoryData? game)
	{
		StatsReport = report;
		StatsReportConfig = new ReportConfig(season, game);
	}


	public int SubPage { get => Get(0); set => Set(value); }


	public LeaguePageModel(XPagesViewModel viewModel)
	{
		_pagesViewModel = viewModel;
		LeagueManager = _pagesViewModel.LeagueManager;

		BindToSource(nameof(IsInitialised), LeagueManager, nameof(IsInitialised));

		SubPage = 0;

		// Both changes go to one handler, and the direct call afterwards fills the lists from
		// whatever state the manager already has.
		Bind(LeagueManager, nameof(LeagueManager.IsInitialised), OnCurrentLeagueSeasonChanged);
		Bind(LeagueManager, nameof(LeagueManager.CurrentSeason), OnCurrentLeagueSeasonChanged);
		OnCurrentLeagueSeasonChanged();
	}


	private void OnCurrentLeagueSeasonChanged()
	{
		// While the manager is still loading, the method returns before touching _season, so the
		// subscriptions stay on the previous season until initialisation finishes.
		if (!LeagueManager.IsInitialised)
		{
			LeagueStandingsEmptyListMessage = "Loading...";
			LeagueStandings.Clear();

			SeasonGamesEmptyListMessage = "Loading...";
			return;
		}

		LeagueStandingsEmptyListMessage = "Add Game Results to start this Season";
		SeasonGamesEmptyListMessage = "Add Game Results to start this Season";


		// Unhook from the outgoing season first, so its later changes no longer rebuild this page
		// and reselecting the same season does not attach its handlers twice.
		if (_season != null)
		{
			_season.LeagueStandings.CollectionChanged -= LeagueStandings_CollectionChanged;
			_season.LeagueStandings.CollectionSorted -= LeagueStandings_CollectionSorted;
			_season.Games.CollectionChanged -= Games_CollectionChanged;
		}


		_season = LeagueManager.CurrentSeason;


		if (_season != null)
		{
			_season.LeagueStandings.CollectionChanged += LeagueStandings_CollectionChanged;
			_season.LeagueStandings.CollectionSorted += LeagueStandings_CollectionSorted;
			_season.Games.CollectionChanged += Games_CollectionChanged;
		}

		OnCurrentLeagueStandingsChanged();
		OnSeasonGamesChanged();
	}

	private void LeagueStandings_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		OnCurrentLeagueStandingsChanged();
	}

	private void LeagueStandings_CollectionSorted(object? sender, EventArgs e)
	{
		// A sort of the source only reorders its items, so the local lists are re-sorted with
		// their own comparer instead of being rebuilt.
		LeagueStandings.Sort();
		LeagueStandingsTop.Sort();
	}

	private void Games_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		OnSeasonGamesChanged();
	}

	private void OnCurrentLeagueStandingsChanged()
	{
		if (_season == null)
		{
			LeagueStandings.Clear();
			LeagueStandingsTop.Clear();
			LeagueStandingsShowingTopCountMessage = "";
			return;
		}

		var allStandings = _season.LeagueStandings.OwnSafeCopy();
		LeagueStandings.Update(allStandings);

		// LeagueStandings already holds the full list, so the remainder is trimmed to five for the
		// top list. With 8 standings, RemoveRange(5, 3) leaves 5 and the message reads "Showing
		// top 5 of 8 players".
		if (allStandings.Count > 5)
		{
			allStandings.RemoveRange(5, allStandings.Count - 5);
		}

		LeagueStandingsTop.Update(allStandings);


		if (LeagueStandingsTop.Count == 0)
		{
			LeagueStandingsShowingTopCountMessage = "";
		}
		else
		{
			LeagueStandingsShowingTopCountMessage = $"Showing top {LeagueStandingsTop.Count} of {LeagueStandings.Count} players";
		}
	}

	private void OnSeasonGamesChanged()
	{
		if (_season == null)
		{
			SelectedGame = null;
			SeasonGames.Clear();
			SeasonGamesRecent.Clear();
			SeasonGamesShowingRecentCountMessage = "";
			return;
		}
		
		var allGames = _season.Games.OwnSafeCopy();

		// A selection that is no longer among the season's games is cleared.
		if (!allGames.Contains(SelectedGame))
		{
			SelectedGame = null;
		}

		// Sorting and then reversing puts the games in descending order of their default
		// comparison, which the message below calls latest. With 12 games the recent list keeps
		// the first 5 and reads "Showing latest 5 of 12 games".
		allGames.Sort();
		allGames.Reverse();

		SeasonGames.ReplaceAll(allGames);

		if (allGames.Count > 5)
		{
			allGames.RemoveRange(5, allGames.Count - 5);
		}

		SeasonGamesRecent.ReplaceAll(allGames);


		if (SeasonGamesRecent.Count == 0)
		{
			SeasonGamesShowingRecentCountMessage = "";
		}
		else
		{
			SeasonGamesShowingRecentCountMessage = $"Showing latest {SeasonGamesRecent.Count} of {SeasonGames.Count} games";
		}
	}


	public void OnManageLeagueAndSeason()
	{
		_pagesViewModel.NavigateTo(XPageViewType.ManageLeague);
	}

	public void OnSelectPlayer(LeagueStanding standing)
	{
		ConfigureStatsReportPage(StatsReportsForPlayer.PlayerStats, standing.ParentSeason, standing.Player);
		_pagesViewModel.NavigateTo(XPageViewType.StatsReport);
	}

	public void OnSelectGame(GameHistoryData game)
	{
		ConfigureStatsReportPage(StatsReportsForGame.GameStats, game.ParentSeason, game);
		_pagesViewModel.NavigateTo(XPageViewType.StatsReport);
	}

	public void OnEditSeasonGame(GameHistoryData game)
	{
		// The selection is set at once, while starting the edit and navigating are posted to the
		// UI thread.
		SelectedGame = game;
		PostToUIThread(() =>
		{
			_pagesViewModel.EditGameResultsPageModel.StartEditingGame(game);
			_pagesViewModel.NavigateTo(XPageViewType.EditGameResults);
		});
	}

	public async Task OnAddGameAsync(GameHistoryData game)
	{
		await LeagueManager.AddGameToCurrentSeasonAsync(game);
	}

	public async Task OnAddBlankGameAsync()
	{
		var newGame = await LeagueManager.AddBlankGameToCurrentSeasonAsync();
		// A null result means no game was added, so the editor opens only for a game that was
		// created.
		if (newGame != null)
		{
			OnEditSeasonGame(newGame);
		}
	}
}
