/*
 * Chooses a generator by the season's file type and has it write into a Temp folder under public
 * app storage. When publishing, it then copies that file to the real destination and saves the
 * league. Failures are reported through PublishingError on the season data rather than thrown.
 * Generate returns the temporary path only on success.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.Models;

public class PublishLeagueModel
{
    /// <summary>
    /// One generator instance is kept per file type, so each generator's LastGenerated value
    /// survives between calls.
    /// </summary>
    private readonly GenerateCsv GenerateCsv = new GenerateCsv();
    private readonly GenerateWebPage GenerateWebPage = new GenerateWebPage();

    public readonly LeagueManager LeagueManager;

    public PublishLeagueModel(LeagueManager? leagueManager)
    {
        LeagueManager = leagueManager!;
    }

    public async Task WaitForInitAsync()
    {
        await LeagueManager.PlayerDatabase.WaitForLoadToFinishAsync();
        await LeagueManager.WaitForInitialiseToFinishAsync();
    }

    /// <summary>
    /// Returns the temporary path of the generated file, or null when the argument is null, the
    /// file type has no generator, generation fails or the copy fails. With publish set to false
    /// nothing is copied, so the caller gets only a preview file.
    /// </summary>
    public async Task<string?> Generate(PublishSeasonData publishSeasonData, bool publish)
    {
        GenerateBase? generateBase;
        string? _destFileName;
        string? _appPathGenerated;
        string? error;

        if (!XLog.AssertArgumentNotNull(publishSeasonData, nameof(publishSeasonData), "Generate"))
            return null;

        generateBase = GetGenerateClass(publishSeasonData.PublishSeasonFileType);

        if (generateBase == null)
        {
            // Show error
            publishSeasonData.PublishingError = $"{publishSeasonData.PublishSeasonFileType} not yet supported.";
            return null;
        }

        // NOTE: All files are generated into a temporary folder in public app storage first,
        //   then copied to the destination.

        _destFileName = (!String.IsNullOrWhiteSpace(publishSeasonData.DestinationFileName))
            ? publishSeasonData.DestinationFileName
            : publishSeasonData.GetDefaultDestinationFileName();

        string _publicAppPathTemp = Path.Combine(XPlatform.FileSystem.PublicAppStoragePath, "Temp");
        if (!Directory.Exists(_publicAppPathTemp))
            Directory.CreateDirectory(_publicAppPathTemp);

        // For example, the destination name Season.csv becomes
        // PublicAppStoragePath/Temp/Season.csv. Any earlier file at that path is deleted first, so
        // a stale result cannot survive a failed run.
        _appPathGenerated = Path.Combine(_publicAppPathTemp, _destFileName);
        if (File.Exists(_appPathGenerated))
            File.Delete(_appPathGenerated);

        // Store this for the error reporting (we may still have an exception sometime later and want to show it)...
        PublishSeasonData _psd = publishSeasonData;

        error = await generateBase.Generate(publishSeasonData, _appPathGenerated);

        // This is assigned even when the error is null, which clears any error left from an
        // earlier attempt.
        _psd.PublishingError = error!;

        if (publishSeasonData.PublishingError != null)
        {
            // A partial file from a failed generation is removed so it is neither returned nor
            // copied.
            if (File.Exists(_appPathGenerated))
                File.Delete(_appPathGenerated);
            return null;
        }

        if (publish)
        {
            try
            {
                await Task.Run(() =>
                {
                    using (Stream destStream = XPlatform.FileSystem.OpenForWriting(publishSeasonData.DestinationFilePath))
                    {
                        using (Stream sourceStream = File.OpenRead(_appPathGenerated))
                        {
                            sourceStream.CopyTo(destStream);
                        }
                    }
                });

                // This is when the user sees the date finalised on the card, so we use it here (there will be a 
                // slight variance in the final read from the actual access date, but not by much).
                publishSeasonData.LastPublished = generateBase!.LastGenerated;
                // The season is marked as needing a save before the save runs, so the new
                // LastPublished value is written.
                LeagueData leagueData = publishSeasonData.ParentSeason!.ParentLeague!;
                publishSeasonData.ParentSeason!.NeedSave = true;
                await leagueData.LeagueManager.SaveCurrentLeagueAndSeasonsAsync();
            }
            catch (Exception e)
            {
                XLog.Error(e);
                // Copy and save failures are reported through PublishingError, and the temporary
                // file is left in place.
                publishSeasonData.PublishingError = e.Message;
                return null;
            }
        }

        return _appPathGenerated;
    }

    private GenerateBase? GetGenerateClass(PublishSeasonFileType pst)
    {
        switch (pst)
        {
            case PublishSeasonFileType.Csv:
                return GenerateCsv;

            case PublishSeasonFileType.WebPage:
                return GenerateWebPage;
        }

        {
            // Any other type, such as None, is logged as not supported and yields null, which
            // Generate reports as an unsupported file type.
            XLog.NotSupported($"{pst} in PublishLeagueModel.GetGenerateClass()");
            return null;
        }
    }
}
