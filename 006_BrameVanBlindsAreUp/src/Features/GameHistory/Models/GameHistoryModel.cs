using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.GameHistory.Models;

public class GameHistoryModel : XObject
{
	private readonly object _lockFileReadWrite = new();
	private readonly XSafeFlag _flagUpdatingGameHistoryFiles = new();
	public readonly XCollection<GameHistoryFile> GameHistoryFiles = new(true);
	public static int MaxGameFiles = 50;
	public static readonly string FileStoragePath;
	private readonly XBlindsModel _blindsModel;
	private readonly XDelayedTask _delayedUpdateNow;
	private volatile bool _inUpdate;

	static GameHistoryModel()
	{
		FileStoragePath = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "games");
		try
		{
			// Create the 'games' folder
			if (!Directory.Exists(FileStoragePath))
				Directory.CreateDirectory(FileStoragePath);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	public event Action UpdateFinished;

	public GameHistoryModel(XBlindsModel blindsModel)
	{
		_blindsModel = blindsModel;
		ErrorMessage = "";
		ErrorException = null;

		_delayedUpdateNow = new XDelayedTask(UpdateNow, 500, restartTimerOnStart: false);
		_blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
	}

	public string ErrorMessage { get => GetString(""); private set => Set(value); }
	public Exception ErrorException { get => Get<Exception>(null); set => Set(value); }

	public void BeginUpdateGameHistoryFiles()
	{
		Task.Run(UpdateGameHistoryFilesAsync);
	}

	public async Task UpdateGameHistoryFilesAsync()
	{
		// Only one scan runs at a time; a call made while a scan is in progress returns at once
		// without scanning.
		if (!_flagUpdatingGameHistoryFiles.AssignTrue())
			return;

		await Task.Run(() =>
		{
			ErrorMessage = "";
			ErrorException = null;

			try
			{
				// Create the 'games' folder
				if (!Directory.Exists(FileStoragePath))
					Directory.CreateDirectory(FileStoragePath);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				ErrorMessage = "Failed to create 'games' folder.\nPath: " + FileStoragePath +
					"\nError: " + ex.Message;
				ErrorException = ex;
				// Returning here only leaves the lambda, so the flag is still cleared and
				// UpdateFinished still fires.
				return;
			}

			try
			{
				// Read all files in the directory that match the pattern "Game-yyyy-MM-dd-HH-mm.csv"
				string[] filenames = Directory.GetFiles(FileStoragePath, "Game-????-??-??-??-??.csv");
				IReadOnlyCollection<GameHistoryFile> currentFiles = GameHistoryFiles.SafeCopy();
				// Saved filenames only carry minutes, so the start time is rounded before
				// comparing it to each file's parsed time.
				DateTime currentStartTime = XUtils.RoundToMinutes(_blindsModel.TournamentStartLocalDateTime);

				// Remove filenames from the collection that no longer exist
				foreach (var file in currentFiles)
				{
					// The running game's file is rewritten on each update, so its tracking mode is
					// re-read; other known files keep their cached mode.
					if (!filenames.Contains(file.PathAndFilename))
					{
						GameHistoryFiles.Remove(file);
					}
					else if (file.TournamentStartDateTime == currentStartTime)
					{
						// If this is the currently running game, refresh its tracking mode
						file.RefreshTrackingMode();  // changes the game history file models, no other data
					}
				}

				// Add new filenames to the collection, creating GameHistoryFile objects
				foreach (var filename in filenames)
				{
					GameHistoryFile existingFile = currentFiles.FirstOrDefault(f => f.PathAndFilename == filename);
					if (existingFile == null)
					{
						// Names that fit the wildcard pattern but do not parse as a date are
						// skipped and logged.
						if (ParseFilename(filename, out DateTime startTime))
						{
							var gameHistoryFile = new GameHistoryFile(filename, startTime);
							gameHistoryFile.RefreshTrackingMode();  // changes the game history file models, no other data
							GameHistoryFiles.Add(gameHistoryFile);
						}
					}
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				ErrorMessage = "Failed to read 'games' files.\nPath: " + FileStoragePath +
					"\nError: " + ex.Message;
				ErrorException = ex;
				return;
			}
		});

		_flagUpdatingGameHistoryFiles.AssignFalse();
		PostToUIThread(() => UpdateFinished?.Invoke());
	}

	public static string MakeFilename(DateTime tournamentStartTime)
	{
		// Any two games started in the same minute share one file, so the later one overwrites the
		// earlier. Example: a 14:05:40 start on 3 March 2024 gives Game-2024-03-03-14-05.csv.
		return $"Game-{tournamentStartTime:yyyy}-{tournamentStartTime:MM}-{tournamentStartTime:dd}-{tournamentStartTime:HH}-{tournamentStartTime:mm}.csv";
	}

	public static bool ParseFilename(string filename, out DateTime tournamentStartTime)
	{
		try
		{
			filename = Path.GetFileNameWithoutExtension(filename);
			// Removing the prefix leaves "yyyy-MM-dd-HH-mm" for ParseExact; AssumeLocal matches
			// the local start times used to build the name.
			filename = filename.Replace("Game-", "");
			tournamentStartTime = DateTime.ParseExact(filename, "yyyy-MM-dd-HH-mm", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal);
			return true;
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
			tournamentStartTime = DateTime.MinValue;
			return false;
		}
	}

	private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			case nameof(XBlindsModel.Running):
			case nameof(XBlindsModel.CurrentLevel):
				// Level and running-state changes write at once and cancel any pending delayed
				// write, so the older delayed call does not run after them.
				UpdateNowTimerAction();
				break;
		}
	}

	public void UpdateDelayed()
	{
		_delayedUpdateNow.Start();
	}

	private void UpdateNow()
	{
		bool isTimerAction = false;
		UpdateNow(isTimerAction);
	}

	private void UpdateNowTimerAction()
	{
		_delayedUpdateNow.Cancel();
		bool isTimerAction = true;
		UpdateNow(isTimerAction);
	}

	private void UpdateNow(bool isTimerAction)
	{
		if (_inUpdate)
		{
			// A call arriving during a write retries every 250 ms until the current one finishes,
			// so writes never overlap.
			PostToBackgroundThreadDelayed(() => UpdateNow(isTimerAction), 250);
			return;
		}
		if (PostIfNotOnBackgroundThread(() => UpdateNow(isTimerAction)))
			return;

		// We are on the background thread

		try
		{
			_inUpdate = true;

			// Log the game into a file if:
			// 1. we are being called as a result of a timer action, and
			// 2. we are running the tournament or the game has a winner, and
			// 3. we are using a player database, and there is at least one player with status,
			//    OR we are using number-only tracking, and _blindsModel.PayoutCalculatorModel.Players is non-zero.

			if (isTimerAction)
			{
				// Only timer-driven writes need tracked players; calls through UpdateDelayed write
				// regardless.
				if (_blindsModel.PlayerTrackingUsesDatabase && !_blindsModel.GameStatus.HasAnyPlayerStatusCounts)
					return;
				if (!_blindsModel.PlayerTrackingUsesDatabase && _blindsModel.PayoutCalculatorModel.Players == 0)
					return;
			}

			DateTime tournamentStartTime = _blindsModel.TournamentStartLocalDateTime;
			// With no start time and no winner there is nothing worth saving.
			if (tournamentStartTime == DateTime.MinValue  &&
				!_blindsModel.GameStatus.HasWinner)
			{
				return;
			}

			if (tournamentStartTime == DateTime.MinValue)
				tournamentStartTime = DateTime.Now; // for files when you use timers and don't press Start

			string pathAndFilename = Path.Combine(FileStoragePath, MakeFilename(tournamentStartTime));

			// Checked before writing, because the write itself creates the file.
			bool filenameIsNew = !File.Exists(pathAndFilename);
			lock (_lockFileReadWrite)
			{
				GameHistoryFile.WriteCurrentGameToFile(pathAndFilename, tournamentStartTime, _blindsModel);
			}

			if (filenameIsNew)
			{
				// Pruning and rescanning happen only when a new game file appears; rewriting an
				// existing one keeps the count unchanged.
				DeleteOldGameHistoryFiles();
				// The list is only rescanned once it has been loaded before; an empty list is
				// presumably filled by its own first scan.
				if (GameHistoryFiles.Count > 0)
					BeginUpdateGameHistoryFiles();  // call this after the file is created or deleted

				PostToBackgroundThread(() =>
					XPlatform.FileSystem.UpdateMediaBrowser(pathAndFilename));
			}
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
		finally
		{
			_inUpdate = false;
		}
	}

	private void DeleteOldGameHistoryFiles()
	{
		try
		{
			List<string> files = new(Directory.GetFiles(FileStoragePath, "Game-????-??-??-??-??.csv"));
			// The fixed-width date in the name makes ordinal order match chronological order, so
			// the oldest files come first and are deleted until 50 remain.
			files.Sort();
			while (files.Count > MaxGameFiles)
			{
				File.Delete(files[0]);
				files.RemoveAt(0);
			}
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	public async Task DeleteFileAsync(GameHistoryFile gameHistoryFile)
	{
		try
		{
			File.Delete(gameHistoryFile.PathAndFilename);

			// Update the game history files
			await UpdateGameHistoryFilesAsync();
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}
}
