/*
 * Keeps a list of per-tournament CSV history files in an app-private "games" folder in step with
 * the disk, and writes the current tournament's file from the blinds model. A write happens when
 * the model reports a change to Running or CurrentLevel (immediately), or when Update is called
 * (after a 200 ms delay). Every write goes through UpdateNow, which skips unless database tracking
 * is on and a start time is set, and serializes file writes with a lock. When a write creates a
 * new file, the folder is pruned to the ten newest files and the list may be rescanned. Rescan
 * failures are logged and exposed through ErrorMessage and ErrorException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

public class GameHistoryModel : XObject
{
    /// <summary>
    /// Set once in the static constructor. The folder is created there, and again by a rescan if it
    /// has gone missing.
    /// </summary>
    public static readonly string FileStoragePath;

    readonly object _lockFileReadWrite = new object();
    /// <summary>
    /// Marks a rescan as running so that overlapping calls do not scan at the same time.
    /// </summary>
    readonly XSafeFlag _flagUpdatingGameHistoryFiles = new XSafeFlag();
    readonly XBlindsModel _blindsModel;
    /// <summary>
    /// Runs UpdateNow after 200 ms once Update starts it. A property-change write cancels it,
    /// because that write happens immediately instead.
    /// </summary>
    readonly XDelayedTask _delayedUpdateNow;

    public XCollection<GameHistoryFile> GameHistoryFiles { get; } = new XCollection<GameHistoryFile>(true);

    static GameHistoryModel()
    {
        FileStoragePath = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "games");
        try
        {
            if (!Directory.Exists(FileStoragePath))
                Directory.CreateDirectory(FileStoragePath);
        }
        catch (Exception error)
        {
            XLog.Error(error);
        }
    }

    public GameHistoryModel(XBlindsModel blindsModel)
    {
        _blindsModel = blindsModel;
        ErrorMessage = "";
        ErrorException = null;
        _delayedUpdateNow = new XDelayedTask(UpdateNow, 200, false);
        _delayedUpdateNow.RestartTimerOnStart = false;
        _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
    }

    private string ErrorMessage
    {
        set => Set(value);
    }

    public Exception ErrorException
    {
        set => Set(value);
    }

    public void BeginUpdateGameHistoryFilesAsync()
    {
        Task.Run(UpdateGameHistoryFilesAsync);
    }

    public async Task UpdateGameHistoryFilesAsync()
    {
        if (!_flagUpdatingGameHistoryFiles.AssignTrue())
            return;

        await Task.Run(() =>
        {
            ErrorMessage = "";
            ErrorException = null;
            try
            {
                if (!Directory.Exists(FileStoragePath))
                    Directory.CreateDirectory(FileStoragePath);
            }
            catch (Exception error)
            {
                XLog.Error(error);
                ErrorMessage = "Failed to create 'games' folder.\nPath: " + FileStoragePath + "\nError: " + error.Message;
                ErrorException = error;
                return;
            }

            // delete removed files from list
            try
            {
                // Each ? matches one character, so only names shaped like MakeFilename output are
                // listed. GetFiles returns full paths, so they compare equal to the
                // PathAndFilename values that UpdateNow builds with Path.Combine.
                var newFiles = Directory.GetFiles(FileStoragePath, "Game-????-??-??-??-??.csv");
                // Looping over this copy lets Remove change the live collection safely. The copy
                // also acts as the set of already-known files when new files are added below.
                var copyOldList = GameHistoryFiles.SafeCopy();

                foreach (var file in copyOldList)
                {
                    if (!newFiles.Contains(file.PathAndFilename))
                    {
                        GameHistoryFiles.Remove(file);
                    }
                }

                // add new files to list
                foreach (var filename in newFiles)
                {
                    if (copyOldList.Find(f => f.PathAndFilename == filename) == null)
                    {
                        // A name that fits the wildcard but is not a valid date is logged by
                        // ParseFilename and left out of the list.
                        if (ParseFilename(filename, out var tournamentStartDateTime))
                        {
                            GameHistoryFiles.Add(new GameHistoryFile(filename, tournamentStartDateTime));
                        }
                    }
                }
            }
            catch (Exception error)
            {
                XLog.Error(error);
                ErrorMessage = "Failed to read 'games' files.\nPath: " + FileStoragePath + "\nError: " + error.Message;
                ErrorException = error;
            }
        });

        _flagUpdatingGameHistoryFiles.AssignFalse();
    }

    public static string MakeFilename(DateTime tournamentStartDateTime)
    {
        // The fields are zero-padded and use a 24-hour clock, so minute 5 of hour 14 ends in
        // -14-05. Sorting the names as text therefore orders them by start time, which
        // DeleteOldGameHistoryFiles relies on.
        return $"Game-{tournamentStartDateTime:yyyy}-{tournamentStartDateTime:MM}-{tournamentStartDateTime:dd}-{tournamentStartDateTime:HH}-{tournamentStartDateTime:mm}.csv";
    }

    public static bool ParseFilename(string filename, out DateTime tournamentStartDateTime)
    {
        try
        {
            var name = Path.GetFileNameWithoutExtension(filename);
            name = name.Replace("Game-", "");
            // Any name that is not exactly in this form throws, and the catch below turns that
            // into a false return.
            tournamentStartDateTime = DateTime.ParseExact(name, "yyyy-MM-dd-HH-mm", System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception error)
        {
            XLog.Error(error);
            tournamentStartDateTime = DateTime.MinValue;
            return false;
        }
    }

    void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch(e.PropertyName)
        {
        // Only these two properties trigger a write, and they bypass the delay.
        case nameof(_blindsModel.Running):
        case nameof(_blindsModel.CurrentLevel):
            UpdateNowTimerAction();
            break;
        }
    }

    public void Update()
    {
        _delayedUpdateNow.Start();
    }

    void UpdateNow()
    {
        UpdateNow(false);
    }

    void UpdateNowTimerAction()
    {
        // Any pending delayed write is dropped because the immediate write below replaces it.
        _delayedUpdateNow.Cancel();
        UpdateNow(true);
    }

    void UpdateNow(bool isTimerAction)
    {
        // When this returns true, the same call has been posted to run again elsewhere, so this
        // run stops.
        if (PostIfNotOnBackgroundThread(() => UpdateNow(isTimerAction)))
            return;

        if (!_blindsModel.PlayerTrackingUsesDatabase)
            return;

        var tournamentStartDateTime = _blindsModel.TournamentStartLocalDateTime;
        if (tournamentStartDateTime == DateTime.MinValue)
            return;

        // A write triggered by a property change is skipped until some player status counts exist.
        // A write requested through Update runs without this check.
        if (isTimerAction && !_blindsModel.GameStatus.HasAnyPlayerStatusCounts)
            return;

        try
        {
            var pathAndFilename = Path.Combine(FileStoragePath, MakeFilename(tournamentStartDateTime));
            // Checked before writing, because the write creates the file.
            var isNewFile = !File.Exists(pathAndFilename);
            lock(_lockFileReadWrite)
            {
                GameHistoryFile.Write(pathAndFilename, tournamentStartDateTime, _blindsModel);
            }
            if (isNewFile)
            {
                DeleteOldGameHistoryFiles();

                // A rescan is started only if the list already holds entries. An empty list is
                // left for an explicit scan to fill.
                if (GameHistoryFiles.Count > 0)
                {
                    BeginUpdateGameHistoryFilesAsync();
                }

                // let the media browser see the new file
                XPlatform.FileSystem.UpdateMediaBrowser(pathAndFilename);
            }
        }
        catch (Exception error)
        {
            XLog.Error(error);
        }
    }

    void DeleteOldGameHistoryFiles()
    {
        try
        {
            // list all files in game folder
            var files = new List<string>(Directory.GetFiles(FileStoragePath, "Game-????-??-??-??-??.csv"));

            // sort
            files.Sort();

            // delete any extra files
            while(files.Count > 10)
            {
                File.Delete(files[0]);
                files.RemoveAt(0);
            }
        }
        catch (Exception error)
        {
            XLog.Error(error);
        }
    }
}
