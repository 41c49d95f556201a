/*
 * Holds one season's publish settings (output file type, file name, destination and status) as
 * observable XObject properties, and reads and writes them as field-name/value CSV lines. The
 * destination path and last-published time are not written to the CSV. WriteCsvFields stores them
 * through PublishDestinationStore and writes only the PublishId, which ReadCsvData later resolves
 * back through the same store. Outside loading, a change of PublishSeasonFileType makes
 * OnFileTypeChanged save the old type's values and then restore or default the new type's values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Data;

public class PublishSeasonData : XObject
{
    public readonly SeasonData ParentSeason;

    public PublishSeasonData(SeasonData parentSeason, bool forFreshSeason = false)
    {
        ParentSeason = parentSeason;

        Clear();  // will call OnPropertyChanged()

        if (forFreshSeason)
        {
            PublishSeasonFileType = PublishSeasonFileType.Pdf;
            DestinationFileName = GetDefaultDestinationFileName();
        }
        // _loading starts true from its initializer, so Clear and the fresh-season defaults above
        // only track the file type instead of swapping settings; from here on, type changes do
        // swap.
        _loading = false;
    }

    public PublishSeasonFileType PublishSeasonFileType { get => Get(PublishSeasonFileType.None); set => Set(value); }
    public string DestinationFileName { get => GetString(); set => Set(value); }
    public Guid PublishId { get => Get(Guid.Empty); set => Set(value); }

    public string DestinationFilePath { get => GetString(); set => Set(value); }
    public DateTime LastPublished { get => Get<DateTime>(); set => Set(value); }

    public bool IsPublishing { get => GetBool(); set => Set(value); }
    public string? PublishingError { get => GetString(); set => Set(value); }

    /// <summary>
    /// Records the type the current values belong to, which OnFileTypeChanged needs because the
    /// property already holds the new type when the notification arrives.
    /// </summary>
    PublishSeasonFileType _publishSeasonFileType;
    bool _loading = true;
    /// <summary>
    /// Holds per-type snapshots of the four values CopyFileTypeSettingsTo copies, filled when
    /// switching away from a type.
    /// </summary>
    Dictionary<PublishSeasonFileType, XObject> _savedFileTypeSettings = new();

    private void Clear()
    {
        PublishSeasonFileType = PublishSeasonFileType.Pdf;  // call OnPropertyChanged()
        DestinationFileName = GetDefaultDestinationFileName();
        PublishId = Guid.Empty;
        DestinationFilePath = "";
        LastPublished = DateTime.MinValue;
        IsPublishing = false;
        PublishingError = null;
    }

    private void CopyFileTypeSettingsTo(XObject destObject)
    {
        destObject["DestinationFileName"] = DestinationFileName;
        destObject["DestinationFilePath"] = DestinationFilePath;
        destObject["LastPublished"] = LastPublished;
        destObject["PublishingError"] = PublishingError;
    }

    public bool IsDefaultData
    {
        get => PublishSeasonFileType == PublishSeasonFileType.Pdf
            && DestinationFileName == GetDefaultDestinationFileName()
            && DestinationFilePath == "" && LastPublished == DateTime.MinValue;
    }

    public string GetFileTypeFriendlyName() => GetFileTypeFriendlyName(PublishSeasonFileType);
    public static string GetFileTypeFriendlyName(PublishSeasonFileType publishSeasonFileType)
    {
        switch (publishSeasonFileType)
        {
            case PublishSeasonFileType.None: return "None";
            case PublishSeasonFileType.Pdf: return "PDF file";
            case PublishSeasonFileType.Csv: return "CSV file";
            case PublishSeasonFileType.WebPage: return "Web Page";
        }
        return $"{publishSeasonFileType} file";
    }

    public string GetDefaultDestinationFileName()
    {
        var publishSeasonFileType = PublishSeasonFileType;
        switch (publishSeasonFileType)
        {
            case PublishSeasonFileType.None: return "";
            // For league 3, season 7 this gives "SeasonData-L3S7.pdf"; the extension follows the
            // current type, so call this only after the type is set.
            case PublishSeasonFileType.Pdf: return $"SeasonData-L{ParentSeason.ParentLeague.LeagueId}S{ParentSeason.SeasonId}.pdf";
            case PublishSeasonFileType.Csv: return $"SeasonData-L{ParentSeason.ParentLeague.LeagueId}S{ParentSeason.SeasonId}.csv";
            case PublishSeasonFileType.WebPage: return $"SeasonData-L{ParentSeason.ParentLeague.LeagueId}S{ParentSeason.SeasonId}.html";
        }
        return $"{publishSeasonFileType} file";
    }

    public string GetStorageFriendlyName()
    {
        return XStorageTypes.GetFriendlyName(DestinationFilePath);
    }

    public void WriteCsvFields(StreamWriter streamWriter)
    {
        streamWriter.WriteLine($"{nameof(PublishSeasonFileType)},{PublishSeasonFileType}");
        streamWriter.WriteLine($"{nameof(DestinationFileName)},{XCsvFile.ToCsvFieldString(DestinationFileName, ',')}");
        // An empty path writes no PublishId line, so a reload leaves PublishId empty and the path
        // blank.
        if (!String.IsNullOrEmpty(DestinationFilePath))
        {
            var publishDestination = new PublishDestination(this.PublishId);
            publishDestination.DestinationFilePath = this.DestinationFilePath;
            publishDestination.LastPublished = this.LastPublished;
            PublishDestinationStore.Set(publishDestination);
            // The id is copied back from the destination object, so whatever id it holds is the
            // one written and later looked up.
            this.PublishId = publishDestination.PublishId;
            streamWriter.WriteLine($"{nameof(PublishId)},{PublishId}");
        }
    }

    public void ReadCsvData(List<List<string>> csvFileLines, int startLineIndex, int endLineIndex)
    {
        // Clearing first means fields absent from the range keep their defaults; it runs before
        // _loading is set, so any change notification it raises takes the non-loading branch of
        // OnPropertyChanged.
        Clear();

        if (!XLog.AssertArgumentNotNull(csvFileLines, nameof(csvFileLines), nameof(ReadCsvData)))
        {
            return;
        }

        // Bad bounds are logged and clamped: an end past Count becomes Count and a negative start
        // becomes 0. An empty or inverted range, such as start 5 and end 3, returns with only the
        // cleared defaults.
        if (!XLog.Assert(endLineIndex <= csvFileLines.Count, $"end ({endLineIndex}) <= csvFileLines.Count ({csvFileLines.Count})", nameof(ReadCsvData)))
        {
            endLineIndex = csvFileLines.Count;
        }

        if (!XLog.Assert(startLineIndex >= 0, $"start ({startLineIndex}) >= 0", nameof(ReadCsvData)))
        {
            startLineIndex = 0;
        }

        if (!XLog.Assert(startLineIndex < endLineIndex, $"start ({startLineIndex}) < end ({endLineIndex})", nameof(ReadCsvData)))
        {
            return;
        }

        _loading = true;

        try
        {
            for (int index = startLineIndex; index < endLineIndex; index++)
            {
                List<string> csvFields = csvFileLines[index];
                if (!XLog.Assert(csvFields != null && csvFields.Count > 0, nameof(ReadCsvData), nameof(ReadCsvData))) continue;

                var fieldName = csvFields[0];
                if (fieldName.StartsWith('#')) continue;
                var next = csvFields.Count > 1 ? csvFields[1] : "";

                // Each matched case continues the loop, so the warning below is reached only for
                // unrecognised field names; a value that fails to parse is skipped without a
                // warning.
                switch (fieldName)
                {
                    case nameof(PublishSeasonFileType):
                        if (!Enum.TryParse(next, out PublishSeasonFileType publishSeasonFileType)) continue;
                        PublishSeasonFileType = publishSeasonFileType;
                        continue;

                    case nameof(DestinationFileName):
                        DestinationFileName = next;
                        continue;

                    case nameof(PublishId):
                        // An id the store doesn't know is dropped, leaving PublishId empty and the
                        // path blank, so a missing settings entry reads as never published.
                        if (!Guid.TryParse(next, out Guid publishId) || !PublishDestinationStore.Contains(publishId)) continue;
                        this.PublishId = publishId;
                        var publishDestination = PublishDestinationStore.Get(publishId);
                        this.DestinationFilePath = publishDestination.DestinationFilePath;
                        this.LastPublished = publishDestination.LastPublished;
                        continue;
                }
                XLog.Warning("Unsupported Publish field: " + fieldName);
            }
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
        }
        finally
        {
            // This is reset in finally so that an exception, which is only logged, doesn't leave
            // later type changes unable to swap settings.
            _loading = false;
        }
    }

    protected override void OnPropertyChanged(string propertyName)
    {
        base.OnPropertyChanged(propertyName);

        if (_loading)
        {
            if (propertyName == nameof(PublishSeasonFileType))
            {
                _publishSeasonFileType = PublishSeasonFileType;
            }
            return;
        }

        if (propertyName == nameof(PublishSeasonFileType))
        {
            OnFileTypeChanged();
        }
    }

    private void OnFileTypeChanged()
    {
        // None is never saved, and the snapshot for the old type is taken from the current values
        // before they are replaced.
        if (_publishSeasonFileType != PublishSeasonFileType.None)
        {
            if (!_savedFileTypeSettings.TryGetValue(_publishSeasonFileType, out var destObject))
            {
                _savedFileTypeSettings[_publishSeasonFileType] = destObject = new XObject();
            }
            CopyFileTypeSettingsTo(destObject);
        }

        _publishSeasonFileType = PublishSeasonFileType;
        // For example, switching from Pdf to Csv the first time saves the Pdf values, finds no Csv
        // snapshot and falls through to defaults with a .csv file name; switching back restores
        // the saved Pdf values.
        if (_savedFileTypeSettings.TryGetValue(_publishSeasonFileType, out var srcObject))
        {
            CopyPropertiesFrom(srcObject);  // This seems like overkill
            return;
        }

        DestinationFileName = GetDefaultDestinationFileName();
        DestinationFilePath = "";
        LastPublished = DateTime.MinValue;
        PublishingError = "";
    }

    public void SaveChangesDelayed()
    {
        // Marks the parent season as needing save, then asks its league's manager to save the
        // current league and seasons later rather than immediately.
        ParentSeason.NeedSave = true;
        ParentSeason.ParentLeague.LeagueManager.SaveCurrentLeagueAndSeasonsDelayed();
    }
}
