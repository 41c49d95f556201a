/*
 * Keeps the list of known players and stores it as a CSV file in the app's private storage. A
 * load, from that file or from a built-in test list, runs on a background task while an async lock
 * is held and IsLoading is true. Callers await WaitForLoadToFinishAsync before relying on Players.
 * Each edit calls Save, which does nothing during a load and otherwise restarts a 500 ms delayed
 * write of the whole list. A pending write is forced when the device pauses. Player ids come from
 * a counter that is reset to the highest id read, so new players get ids above all existing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.IO;
using System.Text;

using XLib;
using XLib.IO;
using XLib.Threading;
using System.Runtime.CompilerServices;

namespace BrameVan.BlindsAreUp.Features.Players.Models
{
	//==========================================================================
	public class PlayerDatabase : XObject
	{
		//--------------------------------------------------------------------------
		public readonly XCollection<Player> Players = new XCollection<Player>();
		public readonly PlayerFilterModel PlayerFilterModel;
		/// <summary>
		/// True only between LoadBeginAsync and LoadEnd. Save checks it so the players being loaded
		/// are not written straight back to the file.
		/// </summary>
		public bool IsLoading { get { return GetBool(false); } private set { Set(value); } }
		public PlayerNameFormat ListPlayerNameFormat { get { return Get(PlayerNameFormat.FirstLastName); } set { Set(value); } }
		public bool SearchIncludesNotes { get { return GetBool(true); } set { Set(value); } }

		//--------------------------------------------------------------------------
		/// <summary>
		/// The app's database: nothing is read until RestoreAsync.
		/// </summary>
		public PlayerDatabase()
		{
			PlayerFilterModel = new PlayerFilterModel(this);
			_delayedSave = new XDelayedTask(DoSave, 500, false);
			// A pending save is flushed when the device pauses, so edits from the last 500 ms are
			// not lost.
			XPlatform.DevicePause += () => _delayedSave.RunNowIfPending(true);
		}

		//--------------------------------------------------------------------------
		public async Task RestoreAsync()
		{
			// LoadAsync cannot be awaited, but it takes the lock before its first await, so the
			// wait that follows covers the whole load.
			LoadAsync();
			await WaitForLoadToFinishAsync();
		}

		//--------------------------------------------------------------------------
		public Player AddNewPlayer()
		{
			Player player = NewPlayer("");
			Players.Add(player);
			Save();
			return player;
		}

		public void DeletePlayer(Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, nameof(player), nameof(DeletePlayer)))
				return;
			player.IsDeleted = true;
			Players.Remove(player);
			Save();
		}

		public void OnPlayerDetailsEdited(Player player)
		{
			Save();
		}

		public async Task UpdateScreenPlayerNameFormatAsync(PlayerNameFormat playerNameFormat)
		{
			await WaitForLoadToFinishAsync();
			ListPlayerNameFormat = playerNameFormat;
			foreach (var player in Players.SafeCopy())
				player.ScreenPlayerNameFormat = playerNameFormat;
			Save();
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Replaces the players with those of a CSV file; returns an error message, or null when
		/// done.
		/// </summary>
		public async Task<string> ImportFromFileAsync(XFileData fileData)
		{
			try
			{
				var csvLines = await XCsvFile.ReadCsvLinesAsync(fileData);
				// The file is parsed completely before the list is touched, so bad headings return
				// an error and leave the players unchanged.
				var players = PlayersFromCsvLines(csvLines, out string error);
				if (players == null)
					return error;
				await WaitForLoadToFinishAsync();
				lock (Players)
					Players.ReplaceAll(players);
				// The id counter moves to the highest imported id, or back to 0 for an empty
				// import, so later ids do not collide with imported ones.
				_lastPlayerId = players.Count == 0 ? 0 : players.Max(p => p.PlayerId);
				Save();
				return null;
			}
			catch (Exception e)
			{
				XLog.Error(e);
				return e.Message;
			}
		}

		/// <summary>
		/// Writes the players as CSV; returns an error message, or null when done.
		/// </summary>
		public async Task<string> ExportToFileAsync(XFileData fileData)
		{
			try
			{
				// Waits for any load so the export reflects the finished list.
				await WaitForLoadToFinishAsync();
				await fileData.WriteTextFileAsync(ToCsvText());
				return null;
			}
			catch (Exception e)
			{
				XLog.Error(e);
				return e.Message;
			}
		}

		//--------------------------------------------------------------------------
		public PlayerDatabase(bool loadTestPlayers)
		{
			PlayerFilterModel = new PlayerFilterModel(this);
			_delayedSave = new XDelayedTask(DoSave, 500, false);
			XPlatform.DevicePause += () => _delayedSave.RunNowIfPending(true);

			if (loadTestPlayers)
				LoadTestPlayersAsync();
			else
				LoadAsync();
			// Checks that a load has begun by the time the constructor returns.
			XLog.Assert(IsLoading);
		}

		//--------------------------------------------------------------------------
		public Player NewPlayer(string playerName)
		{
			// The increment is atomic. Example: after loading ids up to 7, the next new player
			// gets id 8.
			int playerId = Interlocked.Increment(ref _lastPlayerId);
			return new Player(this, playerId) { Nickname = playerName };
		}

		//--------------------------------------------------------------------------
		public void PlayerUpdated(Player player)
		{
			Save();
		}

		//--------------------------------------------------------------------------
		public Player GetPlayer(int playerId)
		{
			lock (Players)
				return Players.FirstOrDefault(p => p.PlayerId == playerId);
		}

		//--------------------------------------------------------------------------
		public async void LoadAsync()
		{
			if (!await LoadBeginAsync())
				return;
			await Task.Run(() =>
			{
				try
				{

					List<Player> players = new List<Player>();

					// The counter restarts at 0 and stays there if no file exists.
					_lastPlayerId = 0;

					string filename = GetFullFilename();
					if (File.Exists(filename))
					{
						var csvLines = XCsvFile.ReadCsvLinesAsync(filename).Result;
						// Bad headings give null, so the list stays empty. Bad player lines were
						// already skipped, and the last error is logged here.
						players = PlayersFromCsvLines(csvLines, out string error) ?? players;
						if (error != null)
							XLog.Error(error);
						_lastPlayerId = players.Count == 0 ? 0 : players.Max(p => p.PlayerId);
					}

					lock (Players)
						Players.ReplaceAll(players);
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
			});

			LoadEnd();
		}
		private async Task<bool> LoadBeginAsync()
		{
			if (_asyncLockLoading.TryLock())
			{
				IsLoading = true;
				// Any pending save is run before the list is replaced, so edits made before the
				// load reach the file first.
				await _delayedSave.RunNowIfPendingAsync();
				return true;
			}

			// A second caller waits for the running load and returns false, so the load is not
			// repeated.
			await WaitForLoadToFinishAsync();
			return false;
		}
		private void LoadEnd()
		{
			IsLoading = false;
			_asyncLockLoading.Unlock();
		}

		//--------------------------------------------------------------------------
		public Task WaitForLoadToFinishAsync()
		{
			bool testing = _asyncLockLoading.IsLocked;
			return _asyncLockLoading.WaitForUnlockAsync();
		}

		//--------------------------------------------------------------------------
		public async void LoadTestPlayersAsync()
		{
			await WaitForLoadToFinishAsync();

			if (!await LoadBeginAsync())
				return;

			await Task.Run(() =>
			{
				try
				{
					// Enable for testing of disk contention
					System.Threading.Tasks.Task.Delay(2000).Wait();

					List<Player> players = new List<Player>();

					_lastPlayerId = 0;

					players.Add(NewPlayer("Phil"));
					players.Add(NewPlayer("Daniel"));
					players.Add(NewPlayer("Patrik"));
					players.Add(NewPlayer("Justin"));
					players.Add(NewPlayer("Sam"));
					players.Add(NewPlayer("Liv"));
					players.Add(NewPlayer("Victoria"));
					players.Add(NewPlayer("Maria"));
					players.Add(NewPlayer("Fatima"));
					players.Add(NewPlayer("Molly"));

					lock (Players)
						Players.ReplaceAll(players);
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
			});

			LoadEnd();
		}

		//--------------------------------------------------------------------------
		public void Save()
		{
			if (!IsLoading)
				_delayedSave.Start();
		}
		private void DoSave()
		{
			try
			{
				// Rewrites the whole file from a snapshot of the players each time.
				File.WriteAllText(GetFullFilename(), ToCsvText());
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
		}

		//--------------------------------------------------------------------------
		private static string GetFullFilename()
		{
			return Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "PlayerDatabase.csv");
		}

		private string ToCsvText()
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Join(",", Player.CsvHeaders.Select(h => XCsvFile.ToCsvFieldString(h))));
			foreach (var player in Players.SafeCopy())
				sb.AppendLine(string.Join(",", player.CsvLine.Select(f => XCsvFile.ToCsvFieldString(f))));
			return sb.ToString();
		}

		/// <summary>
		/// The first line holds the headings. Returns null, with the error, when they are not a
		/// player list; a bad player line is skipped.
		/// </summary>
		private List<Player> PlayersFromCsvLines(List<List<string>> csvLines, out string error)
		{
			error = null;
			// The first line must be a valid heading list, otherwise nothing in the file is used.
			if (csvLines == null || csvLines.Count == 0 || !Player.IsValidCsvHeaderList(csvLines[0]))
			{
				error = "Invalid Player Database file (the headings are missing)";
				return null;
			}
			var players = new List<Player>();
			foreach (var csvLine in csvLines.Skip(1))
			{
				// The heading row is passed with each line so fields are found by heading rather
				// than by position.
				var player = Player.FromCsv(this, csvLines[0], csvLine, out string lineError);
				if (player != null)
					players.Add(player);
				else
					error = lineError;
			}
			return players;
		}

		//----------------------------------------------------------------------------
		int _lastPlayerId;
		XDelayedTask _delayedSave;
		XAsyncLock _asyncLockLoading = new XAsyncLock();
	}
}
