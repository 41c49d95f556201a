/*
 * Saves and restores game status as a CSV file in the app's private storage, one row per player
 * entry. Load reads the rows and groups them by PlayerId into PlayerStatus objects, looking each
 * player up in the game's player database. Write emits a fixed header, then for each player the
 * first row comes from the PlayerStatus and later rows come from the individual entries. Load
 * relies on the same grouping, treating the first row it sees for a player as a new entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.IO;
using static XLib.XPlatform;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
    public static class GameStatusFile
    {
        public static string GetFullFilename()
        {
            return Path.Combine(FileSystem.PrivateAppStoragePath, "GameStatusFile.csv");
        }

        public static void Load(GameStatusModel gameStatusModel, out List<PlayerStatus> playerStatuses)
        {
            //
            //  Load from CSV file (one record for each status entry, with multiple
            //  records combined back into a single record for each PlayerStatus).
            //
            playerStatuses = new List<PlayerStatus>();
            try
            {
                string filename = GetFullFilename();
                // A missing file is not an error; the caller gets an empty list.
                if (!File.Exists(filename))
                {
                    return;
                }
                XCsvFile csvFile = XCsvFile.Load(filename, true);
                if (!csvFile.GetHeadingIndex("PlayerId", out int playerIdHeadingIndex, true))
                {
                    XLog.Error("Invalid Game Status (PlayerId is missing)");
                    return;
                }
                Dictionary<int, PlayerStatus> playerStatusByPlayerId = new Dictionary<int, PlayerStatus>();
                // Any exception, such as int.Parse failing on a non-numeric PlayerId, stops the
                // loop and is only logged. Statuses built before that row stay in the output list.
                foreach (List<string> csvLine in csvFile.Lines)
                {
                    int playerId = int.Parse(csvLine[playerIdHeadingIndex]);
                    var player = gameStatusModel.PlayerDatabase.GetPlayer(playerId);
                    if (player is null)
                    {
                        XLog.Error($"Player not found in database: PlayerId={playerId}");
                        continue;
                    }
                    bool isNewEntry;
                    PlayerStatus playerStatus;
                    // Rows for a player already seen are merged into that player's existing
                    // PlayerStatus. For example, three rows for PlayerId 7 give one status, with
                    // isNewEntry true only for the first row.
                    if (playerStatusByPlayerId.TryGetValue(playerId, out playerStatus))
                    {
                        isNewEntry = false;
                    }
                    else
                    {
                        playerStatus = new PlayerStatus(player, gameStatusModel);
                        playerStatusByPlayerId[playerId] = playerStatus;
                        playerStatuses.Add(playerStatus);
                        isNewEntry = true;
                    }
                    playerStatus.ReadFromCsvLine(csvFile, csvLine, isNewEntry);
                    // This runs after every row, each time with a fresh copy of the database's
                    // player list.
                    playerStatus.ResolveEntryPlayerIds(gameStatusModel.PlayerDatabase.Players.SafeCopy());
                }
            }
            catch (Exception ex)
            {
                XLog.Error($"Invalid Game Status ({ex.Message})");
            }
        }

        public static void Write(ReadOnlyCollection<PlayerEntry> statusFileEntries)
        {
            // File.CreateText replaces any existing file.
            using (var streamWriter = File.CreateText(GameStatusFile.GetFullFilename()))
            {
                Write(statusFileEntries, streamWriter);
            }
        }

        public static void Write(ReadOnlyCollection<PlayerEntry> statusFileEntries, StreamWriter streamWriter)
        {
            streamWriter.WriteLine("PlayerStatus,FinishPosition,EntryTimeUtc,EntryType,EntryNum,PlayerId,PlayerDisplayName,KnockedOutByPlayerId,KnockedOutByPlayerName,EntryCount,KnockoutCount,ReceivedEarlyBirdBonusChips,RebuyCount,AddOnCount,BountyChipCount,Seat,SeatTimeUtc");
            // This is used only to record which players already had their first row written.
            Dictionary<int, PlayerStatus> playerStatusByPlayerId = new Dictionary<int, PlayerStatus>();
            foreach (var item in statusFileEntries)
            {
                var playerStatus = item.PlayerStatus;
                // Statuses with no counts produce no rows, so Load will not recreate them.
                if (playerStatus.HasAnyCounts)
                {
                    if (!playerStatusByPlayerId.ContainsKey(playerStatus.PlayerId))
                    {
                        streamWriter.WriteLine(playerStatus.CsvLine);
                        playerStatusByPlayerId[playerStatus.PlayerId] = playerStatus;
                    }
                    else
                    {
                        streamWriter.WriteLine(item.CsvLine);
                    }
                }
            }
        }
    }
}
