using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Data;

/// <summary>
/// Reads and writes leagues and their seasons as CSV files in the app's "leagues" folder: one file
/// per league (League_{id}.csv, LeagueData fields) and one per season (League_{id}_Season_{id}.csv:
/// the [Season], [PointsSystem], [Publish] and [Game] sections SeasonData writes).
/// </summary>
public static class LeagueFileOps
{
    public static readonly string FileStoragePath;

    static LeagueFileOps()
    {
        FileStoragePath = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "leagues");
        try
        {
            if (!Directory.Exists(FileStoragePath))
                Directory.CreateDirectory(FileStoragePath);
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
        }
    }

    public static string MakeLeagueFilename(int leagueId)
    {
        return Path.Combine(FileStoragePath, $"League_{leagueId}.csv");
    }

    public static string MakeSeasonFilename(int leagueId, int seasonId)
    {
        return Path.Combine(FileStoragePath, $"League_{leagueId}_Season_{seasonId}.csv");
    }

    /// <summary>
    /// Loads every league file and its season files; a league without a readable season gets a
    /// blank first season. Files that fail to load are logged and skipped.
    /// </summary>
    public static async Task<List<LeagueData>> LoadLeaguesAsync(LeagueManager leagueManager)
    {
        var leagues = new List<LeagueData>();

        foreach (string leagueFile in Directory.GetFiles(FileStoragePath, "League_*.csv"))
        {
            string name = Path.GetFileNameWithoutExtension(leagueFile);
            // League files are "League_{id}"; season files have more parts.
            string[] parts = name.Split('_');
            if (parts.Length != 2 || !int.TryParse(parts[1], out int leagueId))
                continue;

            try
            {
                var league = new LeagueData(leagueManager, leagueId);
                foreach (var fields in await XCsvFile.ReadCsvLinesAsync(leagueFile))
                {
                    if (fields.Count == 0 || fields[0].StartsWith('#'))
                        continue;
                    if (!league.ReadCsvField(fields))
                        XLog.Warning($"Unknown league field '{fields[0]}' in {leagueFile}");
                }

                var seasons = new List<SeasonData>();
                foreach (string seasonFile in Directory.GetFiles(FileStoragePath, $"League_{leagueId}_Season_*.csv"))
                {
                    string[] seasonParts = Path.GetFileNameWithoutExtension(seasonFile).Split('_');
                    if (seasonParts.Length != 4 || !int.TryParse(seasonParts[3], out int seasonId))
                        continue;

                    try
                    {
                        seasons.Add(await LoadSeasonAsync(league, seasonId, seasonFile));
                    }
                    catch (Exception ex)
                    {
                        XLog.Error(ex, $"Failed to load season file {seasonFile}");
                    }
                }

                seasons.Sort((a, b) => a.SeasonId.CompareTo(b.SeasonId));
                if (seasons.Count == 0)
                    seasons.Add(new SeasonData(league, 1, true) { SeasonName = "Season 1" });

                league.Seasons.AddRange(seasons);
                foreach (var season in seasons)
                    season.NeedSave = false;
                league.NeedSave = false;

                leagues.Add(league);
            }
            catch (Exception ex)
            {
                XLog.Error(ex, $"Failed to load league file {leagueFile}");
            }
        }

        leagues.Sort((a, b) => a.LeagueId.CompareTo(b.LeagueId));
        return leagues;
    }

    static async Task<SeasonData> LoadSeasonAsync(LeagueData league, int seasonId, string seasonFile)
    {
        return await ReadSeasonAsync(league, seasonId, await XCsvFile.ReadCsvLinesAsync(seasonFile), seasonFile);
    }

    /// <summary>
    /// Builds a season from the lines of a season file (or of a season section in an export file).
    /// </summary>
    static async Task<SeasonData> ReadSeasonAsync(LeagueData league, int seasonId, List<List<string>> lines, string seasonFile)
    {
        var season = new SeasonData(league, seasonId, false);
        IReadOnlyList<Player> players = league.PlayerDatabase?.Players.SafeCopy() ?? (IReadOnlyList<Player>)Array.Empty<Player>();

        // Each [Publish] or [Game] section runs to the next section header.
        int index = 0;
        while (index < lines.Count)
        {
            var fields = lines[index];
            string key = fields.Count > 0 ? fields[0] : "";

            if (key == "[Publish]" || key == "[Game]")
            {
                int start = index + 1;
                int end = start;
                while (end < lines.Count && !IsSectionHeader(lines[end]))
                    end++;

                if (end > start)
                {
                    if (key == "[Publish]")
                    {
                        var publishSeasonData = new PublishSeasonData(season);
                        publishSeasonData.ReadCsvData(lines, start, end);
                        season.PublishSeasonDataList.Add(publishSeasonData);
                    }
                    else
                    {
                        var game = new GameHistoryData(season);
                        game.ReadGameData(lines, start, end, players);
                        season.Games.Add(game);
                    }
                }

                index = end;
                continue;
            }

            if (key.Length > 0 && !key.StartsWith('#') && key != "[Season]" && !season.ReadCsvField(fields))
                XLog.Warning($"Unknown season field '{key}' in {seasonFile}");

            index++;
        }

        await season.RecalculateStandings();
        return season;
    }

    static bool IsSectionHeader(List<string> fields)
    {
        return fields.Count > 0 && fields[0] is "[Season]" or "[PointsSystem]" or "[Publish]" or "[Game]";
    }

    public static Task SaveLeagueDataAsync(LeagueData league)
    {
        return Task.Run(() =>
        {
            WriteFileSafely(MakeLeagueFilename(league.LeagueId), w => league.WriteCsvFields(w, false));
            league.NeedSave = false;
        });
    }

    public static Task SaveSeasonDataAsync(SeasonData season)
    {
        return Task.Run(() =>
        {
            WriteFileSafely(MakeSeasonFilename(season.ParentLeague.LeagueId, season.SeasonId), season.WriteCsvFields);
            season.NeedSave = false;
        });
    }

    public static Task DeleteSeasonFileAsync(SeasonData season)
    {
        return Task.Run(() =>
        {
            string filename = MakeSeasonFilename(season.ParentLeague.LeagueId, season.SeasonId);
            if (File.Exists(filename))
                File.Delete(filename);
        });
    }

    /// <summary>
    /// Writes the player database followed by the current league and its seasons to the file;
    /// returns an error message, or null when done.
    /// </summary>
    public static string? ExportToFile(LeagueManager leagueManager, XFileData fileData)
    {
        string tempFilename = Path.Combine(FileStoragePath, "export.tmp");
        try
        {
            // The player database writes its own CSV; it is read back so players and league go out
            // in one file.
            string? error;
            using (var tempFileData = XFileData.ForWriting(tempFilename))
                error = leagueManager.PlayerDatabase.ExportToFileAsync(tempFileData).GetAwaiter().GetResult();
            if (error != null)
                return error;

            var sb = new StringBuilder(File.ReadAllText(tempFilename));
            LeagueData? league = leagueManager.CurrentLeague;
            if (league != null)
            {
                using (var ms = new MemoryStream())
                {
                    using (var w = new StreamWriter(ms, new UTF8Encoding(false), leaveOpen: true))
                    {
                        w.WriteLine("[League]");
                        league.WriteCsvFields(w, true);
                        foreach (SeasonData season in league.Seasons.SafeCopy())
                            season.WriteCsvFields(w);
                    }
                    sb.Append(Encoding.UTF8.GetString(ms.ToArray()));
                }
            }

            fileData.WriteTextFileAsync(sb.ToString()).GetAwaiter().GetResult();
            return null;
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
            return ex.Message;
        }
        finally
        {
            if (File.Exists(tempFilename))
                File.Delete(tempFilename);
        }
    }

    /// <summary>
    /// Replaces the player database and all leagues and seasons with those of a file that
    /// ExportToFile wrote: the player database CSV, then "[League]", the league's fields and one
    /// [Season] section per season. Reports each step to progress; returns an error message, or
    /// null when done.
    /// </summary>
    public static async Task<string?> DeleteLeaguesAndImportFromFile(LeagueManager leagueManager, XFileData fileData, IProgress<string>? progress)
    {
        string tempFilename = Path.Combine(FileStoragePath, "import.tmp");
        try
        {
            progress?.Report($"Reading {fileData.FileName}...");
            var lines = await XCsvFile.ReadCsvLinesAsync(fileData);
            int leagueStart = lines.FindIndex(f => f.Count > 0 && f[0] == "[League]");
            if (leagueStart < 0)
                leagueStart = lines.Count;

            // The player lines go through the player database's own import, from a file holding
            // only them.
            progress?.Report("Importing players...");
            File.WriteAllLines(tempFilename, lines.Take(leagueStart).Where(f => f.Count > 0)
                .Select(f => string.Join(",", f.Select(v => XCsvFile.ToCsvFieldString(v)))), new UTF8Encoding(false));
            string? error;
            using (var tempFileData = XFileData.ForReading(tempFilename))
                error = await leagueManager.PlayerDatabase.ImportFromFileAsync(tempFileData);
            if (error != null)
            {
                progress?.Report("ERROR: " + error);
                return error;
            }
            progress?.Report($"Imported {leagueManager.PlayerDatabase.Players.Count} players.");

            // The league's fields run to the first [Season]; each season runs to the next one.
            // Seasons are numbered 1, 2, ... in file order, and the exported current season (its
            // position) is pointed at its new id.
            var leagues = new List<LeagueData>();
            if (leagueStart < lines.Count)
            {
                var league = new LeagueData(leagueManager, 1);
                var seasons = new List<SeasonData>();
                int index = leagueStart + 1;
                while (index < lines.Count && !IsSeasonStart(lines[index]))
                {
                    var fields = lines[index++];
                    if (fields.Count > 0 && !fields[0].StartsWith('#') && !league.ReadCsvField(fields))
                        XLog.Warning($"Unknown league field '{fields[0]}' in {fileData.FileName}");
                }
                while (index < lines.Count)
                {
                    int end = index + 1;
                    while (end < lines.Count && !IsSeasonStart(lines[end]))
                        end++;
                    var season = await ReadSeasonAsync(league, seasons.Count + 1, lines.GetRange(index, end - index), fileData.FileName);
                    seasons.Add(season);
                    progress?.Report($"Imported season '{season.SeasonName}' ({season.Games.Count} games).");
                    index = end;
                }
                if (seasons.Count == 0)
                    seasons.Add(new SeasonData(league, 1, true) { SeasonName = "Season 1" });
                league.CurrentSeasonId = Math.Clamp(league.CurrentSeasonId, 0, seasons.Count - 1) + 1;
                league.Seasons.AddRange(seasons);
                leagues.Add(league);
                progress?.Report($"Imported league '{league.LeagueName}'.");
            }

            progress?.Report("Replacing leagues...");
            foreach (string file in Directory.GetFiles(FileStoragePath, "League_*.csv"))
                File.Delete(file);
            foreach (LeagueData league in leagues)
            {
                await SaveLeagueDataAsync(league);
                foreach (SeasonData season in league.Seasons.SafeCopy())
                    await SaveSeasonDataAsync(season);
            }

            await leagueManager.InitLeaguesAsync(leagues, true, progress);
            progress?.Report("Done.");
            return null;
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
            progress?.Report("ERROR: " + ex.Message);
            return ex.Message;
        }
        finally
        {
            if (File.Exists(tempFilename))
                File.Delete(tempFilename);
        }
    }

    static bool IsSeasonStart(List<string> fields)
    {
        return fields.Count > 0 && fields[0] == "[Season]";
    }

    /// <summary>
    /// Writes to a temporary file first, so a failed write leaves the previous file in place.
    /// </summary>
    static void WriteFileSafely(string filename, Action<StreamWriter> write)
    {
        string tempFilename = filename + ".tmp";
        using (var w = new StreamWriter(tempFilename, false, new UTF8Encoding(false)))
        {
            write(w);
        }
        File.Move(tempFilename, filename, true);
    }
}
