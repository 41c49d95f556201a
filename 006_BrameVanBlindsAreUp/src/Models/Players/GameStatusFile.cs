/*
 * Saves tournament player entries to a CSV file in private app storage and reads them back. Write
 * overwrites the file with a fixed header and each entry's CsvLine. Load finds the PlayerId column
 * by its heading, matches each row to a player in the game's player database and builds
 * PlayerEntry objects from that player and the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XLib.IO;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Players
{
    public static class GameStatusFile
    {
        public static string GetFullFilename()
        {
            return Path.Combine(XLib.XPlatform.FileSystem.PrivateAppStoragePath, "GameStatusFile.csv");
        }

        /// <summary>
        /// Returns an empty list when the file or the PlayerId column is missing. Rows whose id is
        /// not in the database are logged and skipped. An exception, for example a non-numeric id
        /// in int.Parse, is logged and the entries parsed so far are returned.
        /// </summary>
        public static List<PlayerEntry> Load(GameStatusModel gameStatus)
        {
            List<PlayerEntry> playerEntries = new List<PlayerEntry>();
            try
            {
                string fullFilename = GetFullFilename();
                if (!File.Exists(fullFilename))
                {
                    return playerEntries;
                }

                var csvFile = XCsvFile.Load(fullFilename);
                if (!csvFile.GetHeadingIndex(nameof(PlayerEntry.PlayerId), out int csvIndexOfPlayerId, severeReportingErrorIfMissing: true))
                {
                    XLog.Error("Invalid Game Status (PlayerId is missing)");
                    return playerEntries;
                }

                foreach (var values in csvFile.Lines)
                {
                    int playerId = int.Parse(values[csvIndexOfPlayerId]);

                    var player = gameStatus.PlayerDatabase.GetPlayer(playerId);
                    if (player == null)
                    {
                        XLog.Error($"Player not found in database: PlayerId={playerId}");
                    }
                    else
                    {
                        PlayerEntry playerEntry = new PlayerEntry(player, gameStatus, csvFile, values);
                        playerEntries.Add(playerEntry);
                    }
                }
            }
            catch (Exception e)
            {
                XLog.Error("Invalid Game Status (" + e.Message + ")");
            }

            return playerEntries;
        }

        /// <summary>
        /// File.CreateText replaces any existing file. Exceptions are not caught here, unlike in
        /// Load.
        /// </summary>
        public static void Write(List<PlayerEntry> playerEntries)
        {
            using (StreamWriter outputFile = File.CreateText(GetFullFilename()))
            {
                // The column order must match the order in which PlayerEntry builds CsvLine; Load
                // finds only PlayerId by its name.
                outputFile.WriteLine("PlayerId,PlayerNickname,EntryCount,KnockoutCount,ReceivedEarlyBirdBonusChips,RebuyCount,AddOnCount,BountyChipCount");

                foreach (var entry in playerEntries)
                {
                    outputFile.WriteLine(entry.CsvLine);
                }
            }
        }
    }
}
