/*
 * Writes a small CSV of name/value rows saying which app version generated a season file, when it
 * was generated in local and UTC time, and for which file, league and season. It then stamps the
 * publish time and saves the league. All the work runs on a background task, and any exception is
 * logged and returned as the error message. A null return therefore means both the file write and
 * the league save completed.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.Models;

public class GenerateCsv : GenerateBase
{
    public override async Task<string?> Generate(PublishSeasonData publishSeasonData, string? saveTo = null)
    {
        string? error = null;

        // The lambda captures the error variable, which stays null unless the try block throws.
        await Task.Run(() =>
        {
            try
            {
                LeagueData league = publishSeasonData.ParentSeason!.ParentLeague!;
                SeasonData season = publishSeasonData.ParentSeason!;
                DateTime localTime = DateTime.Now;
                DateTime utcTime = localTime.ToUniversalTime();

                List<List<string>> table = new List<List<string>>
                {
                    new List<string> { "GeneratedBy", "Blinds Are Up! v" + XPlatform.Application.AppVersion },
                    new List<string> { "GeneratedDateTimeLocal", $"{localTime.ToShortDateString()} {localTime.ToLongTimeString()}" }, 
                    new List<string> { "GeneratedDateTimeUtc", XUtils.ToIsoDateTime(utcTime, true, true) }, 
                    new List<string> { "FileName", publishSeasonData.DestinationFileName! }, 
                    new List<string> { "LeagueName", league.LeagueName! },
                    new List<string> { "SeasonName", season.SeasonName! }
                };

                // When saveTo is given, it replaces the destination path; the publishing model
                // passes a temporary file path here.
                using (Stream stream = XPlatform.FileSystem.OpenForWriting(saveTo ?? publishSeasonData.DestinationFilePath))
                {
                    using (StreamWriter setWriter = new StreamWriter(stream))
                    {
                        XCsvFile.WriteCsvFile(setWriter, table);
                    }
                }

                publishSeasonData.LastPublished = localTime;
                // LastPublished and LastGenerated both take the same localTime value, so the two
                // read identically.
                _lastGenerated = localTime;
                season.NeedSave = true;

                // Save the league and its seasons...
                league.LeagueManager.SaveCurrentLeagueAndSeasonsAsync().Wait();
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                error = ex.Message;
            }
        });

        return error;
    }
}
