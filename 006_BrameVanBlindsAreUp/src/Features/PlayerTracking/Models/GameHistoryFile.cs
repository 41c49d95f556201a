/*
 * Loads and saves a tournament's game status as CSV, where the first cell of each row names what
 * the row holds and rows starting with "#" are comments. GetDataAsync clears the given Data,
 * routes scalar rows to its typed setters and prize rows to AddPrize, and gathers the PlayerStatus
 * heading row and the Finished/Playing rows for a second pass. That pass merges rows by player id
 * into PlayerStatus objects, copies their totals into Data and appends every entry. Write emits
 * the same row names, so its output can be read back by GetDataAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
    public partial class GameHistoryFile
    {
        public readonly string PathAndFilename;
        public readonly DateTime TournamentStartDateTime;

        public GameHistoryFile( string pathAndFilename, DateTime tournamentStartDateTime )
        {
            PathAndFilename = pathAndFilename;
            TournamentStartDateTime = tournamentStartDateTime;
        }

        public async Task GetDataAsync( Data data )
        {
            // Clearing comes first, so a failed load leaves only what was parsed before the
            // exception, plus Error.
            data.Clear();

            try
            {
                var csvLines = await XCsvFile.ReadCsvLinesAsync( PathAndFilename, ',' );

                List<string> csvStatusHeadings = null;
                var csvStatuses = new List<List<string>>();

                foreach ( var csvLine in csvLines )
                {
                    // Null or empty rows are skipped instead of aborting the whole load.
                    if ( !XLog.Assert( csvLine != null && csvLine.Count > 0 ) ) continue;
                    var command = csvLine[0];
                    // Skips the comment rows that Write emits, such as the version banner and
                    // section titles.
                    if ( command.StartsWith( "#" ) ) continue;

                    switch ( command )
                    {
                        case "PlayerStatus":
                            // If the file has more than one heading row, the last one wins.
                            csvStatusHeadings = csvLine;
                            break;

                        case "Finished":
                        case "Playing":
                            csvStatuses.Add( csvLine );
                            break;

                        case "GameStarted":
                        case "LastUpdated":
                            data.SetFieldDateTime(csvLine);
                            break;

                        case "GameTitle":
                        case "LastBlinds":
                            data.SetFieldString( csvLine );
                            break;

                        case "PrizePool":
                        case "ExtrasCount":
                        case "TotalChipsInPlay":
                        case "LastLevel":
                            data.SetFieldInt( csvLine );
                            break;

                        // Prize1 to Prize9 are matched here; rows Prize10 and above written by
                        // Write are matched in the default case.
                        case "Prize1":
                        case "Prize2":
                        case "Prize3":
                        case "Prize4":
                        case "Prize5":
                        case "Prize6":
                        case "Prize7":
                        case "Prize8":
                        case "Prize9":
                            data.AddPrize( csvLine );
                            break;

                        default:
                            // Substring(5) drops the "Prize" prefix: "Prize12" yields "12", which
                            // parses and is added, while a name such as "PrizeX" fails to parse
                            // and is ignored. "PrizePool" never reaches here because it is matched
                            // above.
                            if ( command.StartsWith( "Prize" ) && int.TryParse( command.Substring( 5 ), out _ ) )
                                data.AddPrize( csvLine );
                            break;
                    }
                }

                // If there was a player status heading found in the file, then we can get the players various statuses.
                if ( csvStatusHeadings != null )
                {
                    var playerStatuses = new Dictionary<int, PlayerStatus>();
                    var playerStatusList = new List<PlayerStatus>();
                    // The heading row keeps its leading "PlayerStatus" cell, and each status row
                    // keeps its leading "Finished"/"Playing" cell, so column indices from the
                    // headings line up with the status rows.
                    var csvFile = new XCsvFile( csvStatusHeadings, csvStatuses );

                    // A missing required column throws, and the outer catch turns that into
                    // data.Error.
                    if ( !csvFile.GetHeadingIndex( "PlayerId", out var idIndex, required: true ) )
                        throw new ApplicationException( "Invalid Game Status File (PlayerId is missing)" );

                    if ( !csvFile.GetHeadingIndex( "PlayerDisplayName", out var nameIndex, required: true ) )
                        throw new ApplicationException( "Invalid Game Status File (PlayerDisplayName is missing)" );

                    // read each status,
                    foreach ( var csvStatus in csvStatuses )
                    {
                        // get the key for this status. Table is keyed by ID.
                        var pid = int.Parse( csvStatus[idIndex] );
                        var pname = csvStatus[nameIndex];

                        // try to get existing status; create new one if necessary.
                        bool isNewStatus;
                        // Several rows with the same id are merged into one PlayerStatus;
                        // isNewStatus tells ReadFromCsv whether this is the player's first row.
                        if ( !playerStatuses.TryGetValue( pid, out var playerStatus ) )
                        {
                            playerStatus = new PlayerStatus( pname, pid );
                            playerStatuses[pid] = playerStatus;
                            // The list keeps players in their order of first appearance for
                            // GetStats.
                            playerStatusList.Add( playerStatus );
                            isNewStatus = true;
                        }
                        else
                        {
                            isNewStatus = false;
                        }

                        // Update status from the status line from the file
                        playerStatus.ReadFromCsv( csvFile, csvStatus, isNewStatus );
                        ++data.EntryCount;
                    }

                    // get various statistics over the player statuses.
                    PlayerStatus.GetStats( playerStatusList,
                                           out var totalEntryCount,
                                           out var totalKOCount,
                                           out var totalRebuyCount,
                                           out var totalAddOnCount,
                                           out var totalEarlyBirdCount,
                                           out var totalBountyCount );

                    // update the data from the player status data.
                    data.EntryCount = totalEntryCount;
                    data.KnockoutCount = totalKOCount;
                    data.RebuyCount = totalRebuyCount;
                    data.AddOnCount = totalAddOnCount;
                    data.EarlyBirdCount = totalEarlyBirdCount;
                    data.BountyCount = totalBountyCount;

                    // add all player entries to history data entries
                    foreach ( var playerStatus in playerStatuses.Values )
                        data.PlayerEntries.AddRange(playerStatus.Entries);
                }
            }
                
            catch ( Exception e ) 
            {
                XLog.Error( e );
                // Errors are reported through data.Error rather than thrown, so callers must check
                // it after awaiting.
                data.Error = e.Message;
            }
        }

        public static void Write( string pathAndFilename, DateTime tournamentStartLocalDateTime, XBlindsModel blindsModel )
        {
            try
            {
                // CreateText replaces any existing file at this path.
                using ( var status = File.CreateText( pathAndFilename ) )
                {
                    // Both timestamps below use the "yyyy-MM-dd HH:mm" form in local time, and
                    // GetDataAsync reads them back through SetFieldDateTime.
                    var now = DateTime.Now; // local date time

                    status.WriteLine( $@"# BlindsAreUp! v{XPlatform.Application.AppVersion} Game Status File" );
                    status.WriteLine( $"# Game started {tournamentStartLocalDateTime.ToLongDateStringWithDayOfWeek()} {tournamentStartLocalDateTime.ToShortTimeString()}" );
                    // Free text is passed through ToCsvFieldString with the same ',' separator
                    // that GetDataAsync reads with.
                    status.WriteLine( $"GameTitle,{XCsvFile.ToCsvFieldString( blindsModel.BlindSchedule.Name, ',' )}" );
                    status.WriteLine( $"GameStarted,{tournamentStartLocalDateTime:yyyy}-{tournamentStartLocalDateTime:MM}-{tournamentStartLocalDateTime:dd} {tournamentStartLocalDateTime:HH}:{tournamentStartLocalDateTime:mm}" );
                    status.WriteLine( $"LastUpdated,{now:yyyy}-{now:MM}-{now:dd} {now:HH}:{now:mm}" );
                    status.WriteLine( $"LastLevel,{blindsModel.CurrentLevel}" );
                    status.WriteLine( $"LastBlinds,{XCsvFile.ToCsvFieldString( blindsModel.getCurrentBlind().getBlindsTextSingleLine(), ',' )}" );
                    status.WriteLine( $"TotalChipsInPlay,{blindsModel.GameStatus.TotalChipsInPlay}" );
                    status.WriteLine( $"ExtrasCount,{blindsModel.PayoutCalculatorModel.Extras}" );
                    status.WriteLine( $"# Prizes");
                    status.WriteLine( $"PrizePool,{blindsModel.PayoutCalculatorModel.PrizePool}" );
                    var prizeArraySize = blindsModel.PayoutCalculatorModel.PrizeArray.Length;
                    // Prize rows are numbered from one. An array of 12 values writes Prize1 to
                    // Prize12, and the last three are matched by the default case when read.
                    for ( var i = 0; i < prizeArraySize; ++i )
                        status.WriteLine( $"Prize{i + 1},{blindsModel.PayoutCalculatorModel.PrizeArray[i]}" );

                    status.WriteLine( $"# Player Entries" );
                    // Player rows go to the same open writer, so this must run inside the using
                    // block before the file is closed.
                    GameStatusFile.Write( blindsModel.GameStatus.PlayerEntries.SafeCopy(), status );
                }
            }
            catch ( Exception e )
            {
                // Failures are only logged, and the file may be left partly written.
                XLog.Error( e );
            }
        }
    }
}
