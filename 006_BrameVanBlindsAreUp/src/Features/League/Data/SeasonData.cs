/*
 * Holds one league season, with its games, points system, standings and publish settings, and
 * turns the games into ranked standings. Collection and property change handlers keep NeedSave and
 * the earliest and latest game dates current as games are added, removed or re-timed.
 * RecalculateStandings runs on a worker task. It rebuilds each player's game results through
 * UpdateStandings, assigns tied positions and optional tiebreaks, then pushes the list into
 * LeagueStandings, with a flag that WaitForRecalcToFinish polls. Knockout queries summarise who
 * knocked out whom as text, and WriteCsvFields and ReadCsvField move season settings to and from a
 * sectioned CSV file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.IO;
using static BrameVan.BlindsAreUp.Features.PlayerTracking.Models.PlayerEntry;


namespace BrameVan.BlindsAreUp.Features.League.Data;

public class SeasonData : XObject
{
    //----- Public Fields -----//

    public readonly LeagueData ParentLeague;
    /// <summary>
    /// Created in the constructor with this season as owner; any property change on it marks the
    /// season as needing a save.
    /// </summary>
    public readonly PointsSystemData PointsSystem;

    public readonly XCollection<PublishSeasonData> PublishSeasonDataList = new XCollection<PublishSeasonData>(true);
    /// <summary>
    /// Given the position, then tiebreaker, then player name comparer, the same order
    /// RecalculateStandings sorts by when a tiebreak is applied.
    /// </summary>
    public readonly XCollection<LeagueStanding> LeagueStandings = new XCollection<LeagueStanding>(true, LeagueStanding.SortByPositionThenTiebreakerThenPlayerName, true );
    public readonly XCollection<GameHistoryData> Games = new XCollection<GameHistoryData>(true);

    public string SeasonName { get => GetString("",  "SeasonName");  set => Set( value, "SeasonName" );  }

    public bool NeedSave { get => GetBool( false, "NeedSave" );  set => Set( value, "NeedSave" );  }

    public DateTime EarliestGameDate {  get => Get<DateTime>( default, "EarliestGameDate" );  set => Set( value, "EarliestGameDate" );  }
    public DateTime LatestGameDate   {  get => Get<DateTime>( default, "LatestGameDate" );    set => Set( value, "LatestGameDate" );    }

    /// <summary>
    /// The setter is private; the value comes from the binding to the league manager set up in the
    /// constructor, and the knockout summaries use it to format player names.
    /// </summary>
    public PlayerNameFormat StatsPlayerNameFormat { get => Get<PlayerNameFormat>( PlayerNameFormat.Nickname, "StatsPlayerNameFormat" );  private set => Set( value, "StatsPlayerNameFormat" );  }

    /// <summary>
    /// Set while RecalculateStandings is running so overlapping calls bail out, and polled by
    /// WaitForRecalcToFinish.
    /// </summary>
    private XSafeFlag _inRecalculateStandings = new XSafeFlag();

    internal int SeasonId;



    //----- Construction -----//

    public SeasonData( LeagueData parentLeague, int seasonId, bool addDefaultPublishData )
    {
        ParentLeague = parentLeague;
        SeasonId = seasonId;

        PointsSystem = new PointsSystemData( this );
        // Points system edits count as season edits, so NeedSave is raised for any of its property
        // changes.
        PointsSystem.PropertyChanged += ( _, _ ) => { NeedSave = true; };

        // Hooking these before any items are added means later adds subscribe each item's own
        // change events and refresh the game dates.
        Games.CollectionChanged += Games_CollectionChanged;
        PublishSeasonDataList.CollectionChanged += PublishSeasonDataList_CollectionChanged;
        // Standings are filled after a background task in RecalculateStandings, so their change
        // notifications are raised on the UI thread for bound views.
        LeagueStandings.NotifyOnUIThread = true;

        BindOneWayToSource( "StatsPlayerNameFormat", parentLeague.LeagueManager, "StatsPlayerNameFormat" );

        if ( addDefaultPublishData )
            AddDefaultPublishData();
    }


    /// <summary>
    /// Builds a brand new season. The constructor is told not to add default publish data; that is
    /// added only when a points system is copied from another season and the publish feature is on.
    /// </summary>
    public static SeasonData NewSeason( LeagueData league, int seasonId, string seasonName, SeasonData copyPointsSystemFromSeason  )
    {
        SeasonData seasonData = new SeasonData( league, seasonId, false );
        seasonData.SeasonName = seasonName;

        if ( copyPointsSystemFromSeason != null )
        {
            seasonData.PointsSystem.CopyFrom( copyPointsSystemFromSeason.PointsSystem );

            if ( AppConfig.EnablePublishFeature )
                seasonData.AddDefaultPublishData();
        }

        // Set last so a freshly created season is always marked for saving, even when nothing was
        // copied.
        seasonData.NeedSave = true;

        return seasonData;
    }


    //----- Public Methods -----//

    public bool ContainsGame( GameHistoryData game )
    {
        // A null game is logged and reported as not contained.
        if ( !XLog.AssertArgumentNotNull( game, nameof(game), nameof(ContainsGame) ) )
            return false;
        // Games are matched by start time only, not by reference, so a different object with the
        // same GameStarted counts as present.
        return Games.Find( g => g.GameStarted == game.GameStarted ) != null;
    }
    /// <summary>
    /// Also matches OriginalGameStarted, so a game whose start time was later edited is still found
    /// by the time it was first recorded.
    /// </summary>
    public bool ContainsGame( DateTime gameStartLocalDateTime ) => Games.Find( g => (g.GameStarted == gameStartLocalDateTime) || (g.OriginalGameStarted == gameStartLocalDateTime) ) != null;

    public GameHistoryData GetLatestGame()
    {
        // Iterates a snapshot so changes to Games during the scan cannot break the loop.
        var games = Games.SafeCopy();

        DateTime latestDateTime = DateTime.MinValue;
        GameHistoryData latestGame = null;
        foreach ( GameHistoryData game in games )
        {
            // Strict greater-than keeps the first of several games with the same start time; with
            // no games the result is null.
            if ( game.GameStarted > latestDateTime)
            {
                latestDateTime = game.GameStarted;
                latestGame = game;
            }
        }

        return latestGame;
    }


    public GameHistoryData GetEarliestGame()
    {
        var games = Games.SafeCopy();

        DateTime earliestDateTime = DateTime.MaxValue;
        GameHistoryData earliestGame = null;
        foreach ( GameHistoryData game in games )
        {
            // Strict less-than keeps the first game found among equal start times; an empty season
            // returns null.
            if ( game.GameStarted < earliestDateTime)
            {
                earliestDateTime = game.GameStarted;
                earliestGame = game;
            }
        }

        return earliestGame;
    }


    public bool GetIsCurrentSeason()
    {
        // Reference comparison: only the exact instance held by the league manager counts as
        // current, not a season with equal data.
        return Object.ReferenceEquals( this, ParentLeague.LeagueManager.CurrentSeason );
    }


    public async Task<bool> WaitForRecalcToFinish()
    {
        bool wasInRecalc = false;
        // Polls ten times and sleeps 100 ms only while the flag is set, so the wait is capped near
        // one second; the result says whether a recalculation was seen at all, not that it
        // finished.
        for ( int i = 0; i < 10; i++ )
        {
            if ( _inRecalculateStandings.IsTrue() )
            {
                wasInRecalc = true;
                await Task.Delay( 100 );
            }
        }
        return wasInRecalc;
    }

    public async Task<bool> RecalculateStandings()
    {
        // When AssignTrue fails, a recalculation is already under way and this call returns false
        // without doing any work.
        if ( !_inRecalculateStandings.AssignTrue() )
            return false;

        var standings = new List<LeagueStanding>();

        await Task.Run( () =>
        {
            try
            {
                // Clear previous standings.
                foreach ( LeagueStanding leagueStanding in LeagueStandings.SafeCopy() )
                {
                    // Existing standing objects may be reused by UpdateStandings, so their old
                    // game results are emptied before the games are replayed into them.
                    leagueStanding.GameResults.Clear();
                }

                var standingsDictionary = new Dictionary<int, LeagueStanding>();

                foreach ( GameHistoryData gameData in Games.SafeCopy() )
                {
                    // A game with no parent season, or a different one (which is logged), is
                    // adopted by this season before it is scored.
                    if ( gameData.ParentSeason == null || !XLog.AssertEqual( gameData.ParentSeason, this, $"Invalid game.ParentSeason!", nameof(RecalculateStandings) ) )
                    {
                        gameData.ParentSeason = this;
                    }

                    UpdateStandings( standingsDictionary, gameData );
                }

                foreach ( var standing in standingsDictionary.Values )
                {
                    standing.CalculateLeaguePointsFromGameResults();
                }

                // Only players that earned a scoring entry in this pass end up in this list, which
                // later replaces the contents of LeagueStandings.
                standings.AddRange( standingsDictionary.Values );

                // DEFAULT: Normal sort
                standings.Sort( LeagueStanding.SortPointsOrder ); // IMPORTANT: Must sort for ops below!

                // Set (final) positions.
                PointsTiebreakerType tiebreakerType = PointsSystem.PointsTiebreakerType;

                bool hasTiebreaker = false;

                bool usePointsTiebreaker = PointsSystem.UsePointsTiebreaker;

                // Assigns competition-style positions on the points-sorted list: points 10, 8, 8,
                // 5 give positions 1, 2, 2, 4, because a tied standing copies the previous
                // position while the next distinct total uses its own index plus one.
                for ( int i = 0; i < standings.Count; i++ )
                {
                    int position = i + 1;
                    var thisStanding = standings[i];
                    if ( i == 0 )
                    {
                        thisStanding.Position = position; // 1 for first (leader) position
                        thisStanding.ClearPointsTieBreakerString(); // Clear previous data
                    }
                    else // This seems confusing but its correct. Because sorted by points descending, if the prev one is different, it means THIS one is the FIRST occurrance of THIS point total
                    {
                        var prevStanding = standings[i - 1];

                        if ( thisStanding.Points != prevStanding.Points )
                        {
                            thisStanding.Position = position; // No Tie, just use existing position.
                            thisStanding.ClearPointsTieBreakerString(); // Clear previous data
                        }
                        else // Tie (points total equal)
                        {
                            hasTiebreaker = true;

                            thisStanding.Position = prevStanding.Position; // Positions are same as prev one.
                            // The first standing of a tied group was placed before the tie was
                            // known, so its tiebreaker string is built here when the second member
                            // arrives; later members find it already set.
                            if ( prevStanding.PointsTieBreakerString == null ) // Prev one is not set yet (only tested once, this handles first one after non tiebreaker has been determined)
                                prevStanding.UpdatePointsTieBreakerString();
                            thisStanding.UpdatePointsTieBreakerString();
                        }
                    }
                }

                // The tiebreak pass runs only when some tie exists and the points system turns
                // tiebreaking on; otherwise tied players keep sharing a position.
                if ( hasTiebreaker && usePointsTiebreaker )
                {
                    // Sorting by position then tiebreaker groups each tie and orders its members,
                    // so neighbours can be compared pairwise below.
                    standings.Sort( LeagueStanding.SortByPositionThenTiebreakerThenPlayerName );

                    // Compare points total, and see if this one is a tie, then fix up ...
                    for ( int i = 1; i < standings.Count; i++ )
                    {
                        var thisStanding = standings[i];
                        var prevStanding = standings[i - 1];

                        if ( thisStanding.Points == prevStanding.Points &&  XLog.AssertNotNull( prevStanding.PointsTieBreakerString, "prevStanding.PointsTieBreakerString", nameof(RecalculateStandings) )
                                                                        &&  XLog.AssertNotNull( thisStanding.PointsTieBreakerString, "thisStanding.PointsTieBreakerString", nameof(RecalculateStandings) ) )
                        {
                            int position = i + 1;

                            // Within a tie, a string comparing lower than the previous one breaks
                            // the tie and takes its own index as position (tied 2, 2 become 2, 3);
                            // an equal string keeps the shared position.
                            int doesThisHaveMoreBestCards = thisStanding.PointsTieBreakerString.CompareTo( prevStanding.PointsTieBreakerString );
                            if ( doesThisHaveMoreBestCards < 0 )
                            {
                                thisStanding.Position = position; // No Tie, just use existing position.
                            }
                            else if ( doesThisHaveMoreBestCards == 0 )
                            {
                                thisStanding.Position = prevStanding.Position; // Still tied with the previous one.
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                // Errors are logged and swallowed inside the task, so whatever standings were
                // gathered are still published and the running flag is still cleared below.
                XLog.Error( ex );
            }
        } );
            
        // Runs back on the caller's context after the worker task; the list is sorted again by the
        // collection's own comparer.
        LeagueStandings.Update( standings );
        LeagueStandings.Sort();

        // Cleared only after the standings are published, so waiters see the flag drop once
        // LeagueStandings is current.
        _inRecalculateStandings.AssignFalse();

        return true;
    }

    /// <summary>
    /// Replays one game into the standings dictionary. It picks which of a player's entries scores,
    /// finds or creates that player's standing, and records points and finish position for the
    /// game.
    /// </summary>
    private void UpdateStandings( Dictionary<int, LeagueStanding> standingsDictionary, GameHistoryData gameData )
    {
        bool isFirstKnockout = PointsSystem.UsePlayersFirstKnockout;

        // Sort player list for game
        var playerEntriesCopy = gameData.PlayerEntries.OwnSafeCopy();
        // The sorted copy sets both the scoring order (gameOrderIndex) and finish positions via
        // IndexOf, so the game's own list is left untouched.
        playerEntriesCopy.Sort( SortTourneyOrder );

        // Counts down each player's entries as they are met in sorted order: a player with
        // TotalEntryCount 3 sees 3, 2 and 1 on the first, second and third entry met.
        var playerEntryCount = new Dictionary<int, int>();

        // Recalculate standings scores.
        int gameOrderIndex = 1;
        foreach ( PlayerEntry entry in playerEntriesCopy )
        {
            int playerID = entry.PlayerStatus.PlayerId;
            int originalEntryCount = entry.PlayerStatus.TotalEntryCount;

            // Calculate current rebuy count (from this game's perspective).
            int rebuyCount;
            if ( !playerEntryCount.ContainsKey( playerID ) )
            {
                // Start of entries this game for this player.
                rebuyCount = playerEntryCount[playerID] = originalEntryCount;
            }
            else
            {
                playerEntryCount[playerID]--;
                rebuyCount = playerEntryCount[playerID];
            }

            // We only enter results for players if needed.
            // IF ... IS_FIRST_ENTRY and USE_FIRST_ENTRY_ONLY ... OR ... IS_LAST_ENTRY and USE_LAST_ENTRY_ONLY ... OR ... BOTH
            if ( isFirstKnockout ) // IS_FIRST_ENTRY and USE_FIRST_ENTRY_ONLY
            {
                // In this mode only the entry met last (count 1) scores; with three entries the
                // first two are zeroed and skipped.
                if ( rebuyCount != 1 )
                {
                    entry.LeaguePoints = 0; // Important for displaying in tourney order... And maybe some stats?
                    continue;
                }
            } else // USE_LAST_ENTRY_ONLY
            {
                // In this mode only the entry met first (count equals the total) scores; a
                // single-entry player has count 1 either way, so scores in both modes.
                if ( rebuyCount != originalEntryCount ) // IS_LAST_ENTRY
                {
                    entry.LeaguePoints = 0; // Important for displaying in tourney order... And maybe some stats?
                    continue;
                }
            }

            // Get player standing.
            if ( !standingsDictionary.TryGetValue( playerID, out LeagueStanding standing ) )
            {
                // Find existing standing?
                standing = LeagueStandings.FirstOrDefault( s => s.PlayerId == playerID );
                // An existing standing object is reused so its identity survives the
                // recalculation; its results were already cleared.
                if ( standing != null )
                {
                    standingsDictionary[playerID] = standing;
                }
                else
                {
                    // Create new standing.
                    Player player = ParentLeague.PlayerDatabase.GetPlayer( playerID );
                    // A player missing from the database is logged and skipped without consuming a
                    // gameOrderIndex, so later entries score one slot higher.
                    if ( player == null )
                    {
                        XLog.Warning( $"Player '{playerID}' not found in database" );
                        continue;
                    }

                    standing = new LeagueStanding( this, player );
                    standingsDictionary[playerID] = standing;
                }
            }

            // ***** Recalculate league points for single standing (well, single game result for the standing) *****

            // The point four our game entry result (for this player).
            int finalFinishPosition = playerEntriesCopy.IndexOf( entry.PlayerStatus.LatestEntry ) + 1; // IMPORTANT: LatestEntry is NOT the POINTS RESULT of this entry! its the final numbers

            // IndexOf returns -1 when LatestEntry is not in the sorted list, giving 0; the entry's
            // stored FinishPosition is then used instead.
            if ( !XLog.Assert( finalFinishPosition != 0, "finalFinishPosition mismatch (LatestEntry not found)", nameof(UpdateStandings) ) )
                finalFinishPosition = entry.PlayerStatus.LatestEntry.FinishPosition;
            // Checks that the sorted order agrees with the stored finish position, logging any
            // mismatch without changing the value used.
            XLog.Assert( finalFinishPosition == entry.PlayerStatus.LatestEntry.FinishPosition, $"finalFinishPosition mismatch ({finalFinishPosition} != {entry.PlayerStatus.LatestEntry.FinishPosition})", nameof(UpdateStandings) );

            // Calculate league points for this game's entry result (for this player).
            float leaguePoints = PointsSystem.GetPoints( gameData, gameOrderIndex );

            // Stored on the entry as well so per-game views can show the points each entry earned.
            entry.LeaguePoints = leaguePoints;

            standing.AddGameResults( gameData, finalFinishPosition, gameOrderIndex, leaguePoints );

            // Advances only after a scoring entry, so skipped rebuys and unknown players do not
            // consume a points slot.
            ++gameOrderIndex;
        }
    }

    // ADDON_COUNT
    public string KnockedOutWhoForAllGames( int playerId, out int count )
    {
        // Counts across a snapshot of every game in the season.
        var games = Games.SafeCopy();

        return KnockedOutWho( playerId, games, out count );
    }
    /// <summary>
    /// Wraps the single game in an array so it shares the multi-game logic.
    /// </summary>
    public string KnockedOutWhoForGame( int playerId, GameHistoryData game, out int count ) => KnockedOutWho( playerId, new[] { game }, out count );

    /// <summary>
    /// Lists the players knocked out by playerId, keyed by the victim's display name. The count is
    /// the total number of knockouts, including repeats of the same victim.
    /// </summary>
    private string KnockedOutWho( int playerId, IReadOnlyCollection< GameHistoryData > gamesToCheck, out int count )
    {
        count = 0;
        var entryDictionary = new Dictionary< string, int >();

        PlayerNameFormat statsPname = StatsPlayerNameFormat;

        foreach ( GameHistoryData game in gamesToCheck )
        {
            foreach ( PlayerEntry entry in game.PlayerEntries )
            {
                Player knockedOutByPlayer = entry.KnockedOutByPlayer;
                if ( knockedOutByPlayer == null )
                    continue;
            
                // Filters on the knocker, so each remaining entry is a victim of playerId.
                if ( knockedOutByPlayer.PlayerId != playerId )
                    continue;

                // sourceName is null if the player is not found, and such entries are skipped
                // because a null dictionary key would throw.
                string sourceName = entry.PlayerStatus.GetPlayer()?.GetDisplayName( statsPname );
                if ( sourceName == null )
                    continue;

                if ( !entryDictionary.ContainsKey( sourceName ) )
                    entryDictionary[sourceName] = 1;
                else
                    entryDictionary[sourceName]++;

                ++count;
            }
        }

        return KnockoutsString( entryDictionary ); 
    }

    // ADDON_COUNT
    public string KnockedOutByForAllGames( int playerId, out int count )
    {
        // Uses a snapshot of the season's games, like the other all-games query.
        var games = Games.SafeCopy();

        return KnockedOutBy( playerId, games, out count );
    }
    public string KnockedOutByForGame( int playerId, GameHistoryData game, out int count ) => KnockedOutBy( playerId, new[] { game }, out count );

    /// <summary>
    /// Mirror of KnockedOutWho: lists who knocked out playerId, keyed by the knocker's display
    /// name, with count holding the total number of times that happened.
    /// </summary>
    private string KnockedOutBy( int playerId, IReadOnlyCollection< GameHistoryData > gamesToCheck, out int count )
    {
        count = 0;
        var entryDictionary = new Dictionary<string, int>();

        PlayerNameFormat statsPname = StatsPlayerNameFormat;

        foreach ( var game in gamesToCheck )
        {
            foreach ( var entry in game.PlayerEntries )
            {
                // Filters on the entry's own player, so only playerId's eliminations are counted,
                // one per entry.
                if ( entry.PlayerStatus.PlayerId != playerId )
                    continue;

                Player knockedOutByPlayer = entry.KnockedOutByPlayer;
                if ( knockedOutByPlayer == null )
                    continue;

                string sourceName = knockedOutByPlayer.GetDisplayName( statsPname );

                if ( !entryDictionary.ContainsKey( sourceName ) )
                    entryDictionary[sourceName] = 1;
                else
                    entryDictionary[sourceName]++;

                ++count;
            }
        }

        return KnockoutsString( entryDictionary );
    }

    /// <summary>
    /// Formats one name per line, most frequent first and then by name, adding " x n" for repeats:
    /// Ann once and Bo three times give "Bo x 3" then "Ann". An empty dictionary gives an empty
    /// string.
    /// </summary>
    private string KnockoutsString( Dictionary<string, int> entryDictionary )
    {
        if ( entryDictionary.Count == 0 )
            return "";

        var sb = new StringBuilder();
        foreach ( var kvp in entryDictionary.OrderByDescending( entry => entry.Value ).ThenBy( entry => entry.Key ) )
        {
            if ( kvp.Value == 1 )
                sb.AppendLine( $"{kvp.Key}" );
            else
                sb.AppendLine( $"{kvp.Key} x {kvp.Value}" );
        }

        // TrimEnd removes the newline added after the last line.
        return sb.ToString().TrimEnd();
    }


    /// <summary>
    /// Only a SeasonName change marks the season dirty here; changes to dates or the name format do
    /// not, and NeedSave itself is excluded.
    /// </summary>
    protected override void OnPropertyChanged( string propertyName )
    {
        if ( propertyName != nameof( NeedSave ) )
        {
            if ( propertyName == nameof( SeasonName ) )
                NeedSave = true;
        }

        base.OnPropertyChanged( propertyName );
    }

    /// <summary>
    /// Unsubscribes removed games and subscribes added ones so date tracking follows membership,
    /// then recomputes the season's date range.
    /// </summary>
    private void Games_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
    {
        NeedSave = true;

        if ( e.OldItems != null )
        {
            foreach ( GameHistoryData item in e.OldItems )
                item.PropertyChanged -= Game_PropertyChanged;
        }
        if ( e.NewItems != null )
        {
            foreach ( GameHistoryData item in e.NewItems )
                item.PropertyChanged += Game_PropertyChanged;
        }

        // Runs for every collection change, so removing the earliest or latest game moves the
        // range too.
        RecalcGameDates();
    }


    private void Game_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
        // Only a change to a game's start time can move the season's date range.
        if ( e.PropertyName == nameof( GameHistoryData.GameStarted ) )
            RecalcGameDates();
    }

    private void RecalcGameDates()
    {
        var earliestGame = GetEarliestGame();
        // Stores the date part only; an empty season gets MinValue for both ends, which
        // CompareReverseDateOrder treats as having no games.
        EarliestGameDate = earliestGame?.GameStarted.Date ?? DateTime.MinValue;

        var latestGame = GetLatestGame();
        LatestGameDate = latestGame?.GameStarted.Date ?? DateTime.MinValue;
    }

    public void AddDefaultPublishData()
    {
        // Passes true to the PublishSeasonData constructor; WriteCsvFields skips entries whose
        // IsDefaultData is set.
        PublishSeasonData publishData = new PublishSeasonData( this, true );
        PublishSeasonDataList.Add( publishData );
    }

    /// <summary>
    /// Keeps PublishSeasonData subscriptions in step with the list and marks the season for saving
    /// on any add or remove.
    /// </summary>
    private void PublishSeasonDataList_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
    {
        NeedSave = true;

        if ( e.OldItems != null )
        {
            foreach ( PublishSeasonData item in e.OldItems )
                item.PropertyChanged -= PublishSeasonData_PropertyChanged;
        }
        if ( e.NewItems != null )
        {
            foreach ( PublishSeasonData item in e.NewItems )
                item.PropertyChanged += PublishSeasonData_PropertyChanged;
        }
    }

    private void PublishSeasonData_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
        // Currently, nothing happens here.
    }


    //----- CSV I/O -----//

    public void WriteCsvFields( StreamWriter writer )
    {
        // Writes section headers in brackets followed by key,value lines; the season name is
        // escaped for commas via XCsvFile.
        writer.WriteLine( "[Season]" );
        writer.WriteLine( $"SeasonName,{XCsvFile.ToCsvFieldString( SeasonName, ',' )}" );

        writer.WriteLine( $"[PointsSystem]" );
        PointsSystem.WriteCsvFields( writer );

        // Write Standings.
        if ( LeagueStandings.Count > 0 )
        {
            // Standings go out as lines starting with '#', e.g. "# Season Standings after 1 game:"
            // with the plural s dropped for exactly one game.
            writer.WriteLine( $"# Season Standings after {Games.Count} game{(Games.Count == 1 ? "" : "s")}:" );

            foreach ( LeagueStanding standing in LeagueStandings )
            {
                // Position is right-aligned in three characters and formatted points in six, so
                // the names line up in a text editor.
                writer.WriteLine( $"# {standing.Position,3}) {standing.PointsFormatted,6}  {standing.PlayerName}" );
            }
        }

        if ( AppConfig.EnablePublishFeature )
        {
            foreach ( PublishSeasonData publishSeasonData in PublishSeasonDataList )
            {
                // Entries with no file type, or flagged as default data, are not written.
                if ( publishSeasonData.PublishSeasonFileType == PublishSeasonFileType.None || publishSeasonData.IsDefaultData )
                    continue;
                writer.WriteLine( $"[Publish]" );
                publishSeasonData.WriteCsvFields( writer );
            }
        }

        // Games are written from a sorted private copy in GameHistoryData's own order, leaving the
        // live collection's order as it is.
        var games = Games.OwnSafeCopy();

        games.Sort();

        foreach ( GameHistoryData game in games )
        {
            writer.WriteLine( $"[Game]" );
            game.WriteGameData( writer );
        }
    }


    public bool ReadCsvField( List< string > fields )
    {
        // An empty or null field list is logged and rejected.
        if ( !XLog.Assert( fields != null && fields.Count > 0, nameof(ReadCsvField), nameof(ReadCsvField) ) )
            return false;

        string name = fields[0];
        // A line with only a name gets a null value rather than an index error.
        string value = fields.Count >= 2 ? fields[1] : null;

        if ( name == "SeasonName" )
        {
            // A missing value falls back to a generated name, e.g. SeasonId 3 becomes "Season 3".
            SetProperty( name, value ?? $"Season {SeasonId}" );
            return true;
        }

        // The points system header, plain or prefixed with '#', is consumed here with nothing to
        // set.
        if ( name == "[PointsSystem]" || name == "# [PointsSystem]" )
        {
            return true;
        }

        if ( PointsSystemData.IsCsvFieldName( name ) )
            return PointsSystem.ReadCsvField( fields );

        // Returns false for any field name this season does not handle.
        return false;
    }

    /// <summary>
    /// Comparison for listing seasons: seasons with no games (MinValue) come first, then the latest
    /// game date newest first, then the name in reverse order, then the larger SeasonId first.
    /// </summary>
    public static int CompareReverseDateOrder( SeasonData a, SeasonData b )
    {
        DateTime aDate = a.LatestGameDate;
        DateTime bDate = b.LatestGameDate;

        // bDate.CompareTo(aDate) reverses the usual order: if a has the later date the result is
        // negative and a sorts ahead of b.
        int result = (aDate == DateTime.MinValue && bDate == DateTime.MinValue) ? 0 :
                    (aDate == DateTime.MinValue) ? -1 :
                    (bDate == DateTime.MinValue) ? 1 :
                    bDate.CompareTo( aDate );

        // Secondary compare by name
        if ( result == 0 )
            result = b.SeasonName.CompareTo( a.SeasonName );

        // Tertiary compare by unique id
        if ( result == 0 )
            result = b.SeasonId.CompareTo( a.SeasonId );

        return result;
    }

}
