using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using XLib;
using XLib.Threading;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;

namespace BrameVan.BlindsAreUp.Features.League.Models;

#nullable enable
public class LeagueManager : XObject
{
    public static int InitialLeagueId = -1;
    
    
    public readonly PlayerDatabase PlayerDatabase;
    public readonly XCollection<LeagueData> Leagues = new(true);

    public LeagueManager(PlayerDatabase playerDatabase)
    {
        PlayerDatabase = playerDatabase;
        // A blank league and season are set before loading so CurrentLeague and CurrentSeason are
        // non-null while the load runs; the name properties show "(Loading)" until IsInitialised
        // becomes true.
        ResetCurrentLeague();
        IsInitialised = false;
        // The lock is taken before the background load starts so that
        // WaitForInitialiseToFinishAsync called right after construction waits for that first
        // load; InitLeaguesAsync is passed needLock false because the lock is already held here.
        _asyncLock.TryLock();
        Task.Run(() => InitLeaguesAsync(null, false));
    }

    public bool IsInitialised
    {
        get => GetBool();
        private set => Set(value);
    }

    public LeagueData? CurrentLeague
    {
        get => Get<LeagueData?>();
        private set => Set(value);
    }

    public SeasonData? CurrentSeason
    {
        get => Get<SeasonData?>();
        private set => Set(value);
    }

    public string CurrentLeagueName
    {
        get => GetString();
        private set => Set(value);
    }

    public string CurrentSeasonName
    {
        get => GetString();
        private set => Set(value);
    }

    public PlayerNameFormat StatsPlayerNameFormat
    {
        get => Get(PlayerNameFormat.FirstLastName);
        set => Set(value);
    }

    private XAsyncLock _asyncLock = new();
    /// <summary>
    /// Wait for the async lock to be unlocked. This is not safe if called just when
    /// the lock is being acquired, but that is basically only possible at app startup.
    /// </summary>
    public Task WaitForInitialiseToFinishAsync()
    {
        return _asyncLock.WaitForUnlockAsync();
    }

    /// <summary>
    /// Sets the current season of the current league to the given season.
    /// </summary>
    /// <param name="season">The new current season.</param>
    public void SetCurrentSeason(SeasonData season)
    {
        if(!XLog.Assert(CurrentLeague!.Seasons.Contains(season), nameof(SetCurrentSeason), nameof(SetCurrentSeason))) return;
        CurrentSeason = season;
        SaveCurrentLeagueAndSeasonsDelayed();
    }

    /// <summary>
    /// Is it okay to add another season to the current league?
    /// This will be false once the maximum number of seasons per league is reached.
    /// </summary>
    public bool CanAddSeason => CurrentLeague!.Seasons.Count < 10;

    /// <summary>
    /// Check if it is okay to add another season to the current league.
    /// If the maximum number of seasons per league has been reached, display a message box.
    /// </summary>
    /// <returns>True if another season can be added. False if not.</returns>
    public async Task<bool> CheckCanAddSeason()
    {
        if (CanAddSeason) return true;
        await XMessageBox.ShowMessageAsync(
            $"The maximum number of seasons per league ({10}) has been reached.");
        return false;
    }

    /// <summary>
    /// Adds a new season to the current league and sets it as the current season.
    /// </summary>
    /// <returns>The new season that was added.</returns>
    public async Task<SeasonData> AddNewSeasonAsync()
    {
        SeasonData newSeason = CurrentLeague!.AddNewSeason();
        if (!XLog.AssertNotNull(newSeason, nameof(newSeason), nameof(AddNewSeasonAsync))) return null!;
        CurrentSeason = newSeason;
        await SaveCurrentLeagueAndSeasonsAsync();
        return newSeason;
    }

    /// <summary>
    /// Deletes the season from the current league and deletes its file from disk.
    /// If the season was the current season, the current season will be set to
    /// the latest season by Id in the current league.
    /// </summary>
    /// <param name="deleteSeason">The season to delete.</param>
    public async Task DeleteSeasonFromCurrentLeagueAsync(SeasonData deleteSeason)
    {
        LeagueData currentLeague = CurrentLeague!;
        if (deleteSeason == CurrentSeason)
        {
            // deleting the current season - need to choose a new current season
            SeasonData newCurrentSeason = currentLeague.GetLatestSeason(deleteSeason.SeasonId)!;
            if(!XLog.AssertNotNull(newCurrentSeason, nameof(newCurrentSeason), nameof(DeleteSeasonFromCurrentLeagueAsync))) return;
            CurrentSeason = newCurrentSeason;
        }
        currentLeague.DeleteSeason(deleteSeason);
        // The season file is removed before the save so the saved league no longer lists a season
        // whose file still exists.
        await LeagueFileOps.DeleteSeasonFileAsync(deleteSeason);
        await SaveCurrentLeagueAndSeasonsAsync();
    }

    /// <summary>
    /// Deletes the season files of all leagues.
    /// </summary>
    public async Task DeleteAllLeagueAndSeasonFilesAsync()
    {
        // Copies are iterated because each await lets other code change Leagues or Seasons during
        // the loop.
        ReadOnlyCollection<LeagueData> leagues = Leagues.SafeCopy();
        foreach (LeagueData league in leagues)
        {
            ReadOnlyCollection<SeasonData> seasons = league.Seasons.SafeCopy();
            foreach (SeasonData season in seasons)
            {
                await LeagueFileOps.DeleteSeasonFileAsync(season);
            }
        }
    }
    
    protected override void OnPropertyChanged(string propertyName)
    {
        switch (propertyName)
        {
            case nameof(CurrentLeague):
                OnCurrentLeagueChanged();
                break;
            case nameof(CurrentSeason):
                OnCurrentSeasonChanged();
                break;
            case nameof(IsInitialised):
                // IsInitialised changes re-run both handlers so the names move between "(Loading)"
                // and the real names, and the event handlers are attached again.
                OnCurrentLeagueChanged();
                OnCurrentSeasonChanged();
                break;
        }
        base.OnPropertyChanged(propertyName);
    }
    
    /// <summary>
    /// Starts an asynchronous task to load all leagues from disk (if not already loaded).
    /// </summary>
    public async Task InitLeaguesAsync(List<LeagueData>? leagues, bool needLock, IProgress<string>? progress = null)
    {
        if (needLock)
        {
            if (!XLog.Assert(_asyncLock.IsUnlocked, "LeagueManager is already initialising!", nameof(InitLeaguesAsync)))
            {
                await WaitForInitialiseToFinishAsync();
            }
            _asyncLock.TryLock();
        }

        try {
            IsInitialised = false;
            leagues ??= await LeagueFileOps.LoadLeaguesAsync(this);
            // An empty load result is replaced by one blank league with id 1, so the list given to
            // Leagues is never empty after this line.
            if (leagues.Count == 0) leagues.Add(NewBlankLeague(this, 1));
            Leagues.ReplaceAll(leagues);

            if (leagues == null! || leagues.Count == 0)    // no leagues could be loaded
            {
                // reset to a blank league and season
                ResetCurrentLeague(-1);
            }
            else
            {
                // by calling with the value of InitialLeagueId, the league will be set to that league
                // if it is found in the Leagues list; otherwise, the first league in the list will be used
                SetCurrentLeagueAndSeasonInternal(InitialLeagueId);
            }
        }
        catch (Exception ex)
        {
            // by calling with -1 to reset the id - this ensures a blank league and season will be present
            XLog.Error(ex);
            ResetCurrentLeague();
        }
        // Unlock comes before IsInitialised is set, so code resumed from
        // WaitForInitialiseToFinishAsync may briefly still see IsInitialised as false. Setting
        // IsInitialised to true re-runs both change handlers, which refreshes the displayed names.
        _asyncLock.Unlock();
        IsInitialised = true;
    }

    public LeagueData NewBlankLeague(LeagueManager leagueManager, int leagueId)
    {
        LeagueData league = new (leagueManager, leagueId)
        {
            LeagueName = "My Poker League",
            LeagueDescription = ""
        };
        league.Seasons.Add(new SeasonData(league, 1, true)
        {
            SeasonName = "Season 1"
        });
        return league;
    }
    
    private object _lock = new();
    private volatile bool _saving = false;
    private XDelayedTask? _delayedSave;
    public async Task SaveCurrentLeagueAndSeasonsAsync()
    {
        lock (_lock)
        {
            // A save already running is not awaited; this call instead schedules a delayed save
            // and returns at once, so callers awaiting it may return before their changes are
            // written.
            if (_saving)
            {
                SaveCurrentLeagueAndSeasonsDelayed();
                return;
            }
            // A pending delayed save is cancelled because this save covers the same current league
            // and seasons.
            _delayedSave?.Cancel();
            _saving = true;
        }

        try
        {
            if (CurrentLeague!.NeedSave) await LeagueFileOps.SaveLeagueDataAsync(CurrentLeague);
            foreach (SeasonData season in CurrentLeague!.Seasons)
            {
                if (season.NeedSave)
                {
                    // If standings cannot be recalculated, the remaining seasons are skipped and
                    // the whole save is retried after the delay.
                    if (!await season.RecalculateStandings())
                    {
                        SaveCurrentLeagueAndSeasonsDelayed();
                        return;
                    }
                    await LeagueFileOps.SaveSeasonDataAsync(season);
                }
            }
        }
        catch (Exception ex) { XLog.Error(ex); }
        finally { _saving = false; }
    }

    public void SaveCurrentLeagueAndSeasonsDelayed()
    {
        lock (_lock)
        {
            // One delayed task is created and reused; each call starts it again, and it runs a
            // full save after 1000 ms.
            _delayedSave ??= new (async () => await SaveCurrentLeagueAndSeasonsAsync(), 1000, false, true);
            _delayedSave.Start();
        }
    }

    private void ResetCurrentLeague(int leagueId = -1)
    {
        if (leagueId == -1)
        {
            // With -1 the current league's id is kept so the blank replacement takes its place;
            // with no current league it becomes 1.
            leagueId = CurrentLeague != null ? CurrentLeague.LeagueId : 1;
        }
        LeagueData league = NewBlankLeague(this, leagueId);
        // Seasons[0] is the "Season 1" that NewBlankLeague always adds, so the index is always
        // valid here.
        SetCurrentLeagueAndSeasonInternal(league, league.Seasons[0]);
    }

    /// <summary>
    /// Is it okay to add another game to the current season?
    /// </summary>
    public bool CanAddGame => CurrentSeason!.Games.Count < 110;

    /// <summary>
    /// Check if it is okay to add another game to the current season.
    /// If the maximum number of games per season has been reached, display a message box.
    /// </summary>
    /// <returns>True if another game can be added. False if not.</returns>
    public async Task<bool> CheckCanAddGame()
    {
        if (CanAddGame) return true;
        await XMessageBox.ShowMessageAsync(
            $"The maximum number of games per season ({110}) has been reached.");
        return false;
    }
    
    /// <summary>
    /// Adds a game to the current season. 
    /// </summary>
    /// <param name="game">A game to add.</param>
    /// <param name="isNewBlankGame">Skips the normal checks when adding a new game</param>
    /// <returns>True if the game was added successfully, false if not.</returns>
    /// <exception cref="ApplicationException">If the game is already in the season.</exception>
    public async Task<bool> AddGameToCurrentSeasonAsync(GameHistoryData game, bool isNewBlankGame = false)
    {
        if(!XLog.AssertArgumentNotNull(game, nameof(game), nameof(AddGameToCurrentSeasonAsync))) return false;
        SeasonData currentSeason = CurrentSeason!;
        if(!XLog.AssertNotNull(currentSeason, nameof(CurrentSeason), nameof(AddGameToCurrentSeasonAsync))) return false;
        if (!isNewBlankGame)
        {
            // Blank games skip these checks, including the no-winner warning; they are only added
            // from AddBlankGameToCurrentSeasonAsync.
            if (currentSeason.ContainsGame(game)) throw new ApplicationException("Game already in season!");
            if (!game.HasWinner)
            {
                if (!await XMessageBox.ShowMessageAsync(
                    "This game has no winner. You will need to adjust the player finishing order after adding this game.",
                    "Warning: No Winner",
                    XMessageBoxButtons.OkCancel))
                {
                    return false;
                }
                // This runs only after the user confirms with OK; on Cancel the game is not added
                // and the method returns false.
                game.AssignMissingFinishingOrder();
            }
        }
        
        // ParentSeason is set before the game is added so anything reacting to the collection
        // change sees the game's owning season.
        game.ParentSeason = currentSeason;
        currentSeason.Games.Add(game);
        await SaveCurrentLeagueAndSeasonsAsync();
        return true;
    }

    /// <summary>
    /// Deletes the game from the current season.
    /// </summary>
    /// <param name="game">The game to delete.</param>
    /// <exception cref="ApplicationException">If the game not in season.</exception>
    public async Task DeleteGameFromCurrentSeasonAsync(GameHistoryData game)
    {
        if(!XLog.AssertArgumentNotNull(game, nameof(game), nameof(DeleteGameFromCurrentSeasonAsync))) return;
        SeasonData currentSeason = CurrentSeason!;
        if (!XLog.AssertNotNull(currentSeason, nameof(CurrentSeason), nameof(DeleteGameFromCurrentSeasonAsync))) return;
        if (!currentSeason.ContainsGame(game)) throw new ApplicationException("Game is not in season!");
        // ParentSeason is cleared only after the check above confirms the game is in this season.
        game.ParentSeason = null;
        currentSeason.Games.Remove(game);
        await SaveCurrentLeagueAndSeasonsAsync();
    }

    /// <summary>
    /// Adds a new blank game to the current season. This is primarily to allow
    /// the game editor to work even in situations where no game has been set
    /// up - e.g. if the user clicks to add a game on their League Standings in Settings
    /// but the current season is still blank etc.
    /// </summary>
    /// <returns>The new blank game</returns>
    public async Task<GameHistoryData> AddBlankGameToCurrentSeasonAsync()
    {
        GameHistoryData blankGame = GameHistoryData.NewBlankGame();
        // The result is ignored because with isNewBlankGame true the only false returns come from
        // the null checks.
        await AddGameToCurrentSeasonAsync(blankGame, true);
        return blankGame;
    }
    
    private void SetCurrentLeagueAndSeasonInternal(int leagueId = -1) 
    {
        IReadOnlyList<LeagueData> leagues = Leagues.SafeCopy();
        if (leagues.Count == 0)
        {
            ResetCurrentLeague(leagueId);
            return;
        }
        LeagueData league = leagues.FirstOrDefault(l => l.LeagueId == leagueId);
        league ??= leagues[0];
        SeasonData season = league.GetSeason(league.CurrentSeasonId);
        SetCurrentLeagueAndSeasonInternal(league, season);
    }
    
    private void SetCurrentLeagueAndSeasonInternal(LeagueData league, SeasonData season)
    {
        if(!XLog.AssertArgumentNotNull(league, nameof(league), nameof(SetCurrentLeagueAndSeasonInternal))) return;
        if(!XLog.AssertArgumentNotNull(season, nameof(season), nameof(SetCurrentLeagueAndSeasonInternal))) return;
        // Both values are stored before either notification fires. OnCurrentSeasonChanged writes
        // CurrentSeasonId into CurrentLeague, so if CurrentSeason were notified with the old
        // league still set, the id would be written to the wrong league.
        SetPropertyWithoutNotify(nameof(CurrentLeague), league);
        SetPropertyWithoutNotify(nameof(CurrentSeason), season);
        NotifyPropertyChanged(nameof(CurrentLeague));
        NotifyPropertyChanged(nameof(CurrentSeason));
    }

    private LeagueData? _monitorLeague;
    private SeasonData? _monitorSeason;

    private void OnCurrentLeagueChanged()
    {
        // The handler is removed from the previous league first so a replaced league no longer
        // updates the displayed name.
        if (_monitorLeague != null) _monitorLeague.PropertyChanged -= _monitorLeague_PropertyChanged;
        _monitorLeague = CurrentLeague;
        if (_monitorLeague != null) _monitorLeague.PropertyChanged += _monitorLeague_PropertyChanged;
        UpdateLeagueName();
    }

    private void _monitorLeague_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LeagueData.LeagueName))
        {
            UpdateLeagueName();
        }
    }

    private void OnCurrentSeasonChanged()
    {
        if (_monitorSeason != null) _monitorSeason.PropertyChanged -= _monitorSeason_PropertyChanged;
        _monitorSeason = CurrentSeason;
        if (_monitorSeason != null) _monitorSeason.PropertyChanged += _monitorSeason_PropertyChanged;
        UpdateSeasonName();
        
        // keep the league's current season id synchronised with the current season
        if (XLog.Assert(CurrentLeague != null && CurrentSeason != null, nameof(OnCurrentSeasonChanged), nameof(OnCurrentSeasonChanged)))
        {
            // The league stores this id so that a later load restores the same season through
            // GetSeason(CurrentSeasonId).
            CurrentLeague!.CurrentSeasonId = CurrentSeason!.SeasonId;
        }
    }

    private void _monitorSeason_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SeasonData.SeasonName))
        {
            UpdateSeasonName();
        }
    }

    /// <summary>
    /// CurrentLeague is never null once set by the internal setter, so the fallback to null applies
    /// only before the first assignment.
    /// </summary>
    private void UpdateLeagueName() => CurrentLeagueName = IsInitialised ? CurrentLeague?.LeagueName : "(Loading)";
    private void UpdateSeasonName() => CurrentSeasonName = IsInitialised ? CurrentSeason?.SeasonName : "";
}
