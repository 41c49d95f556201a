/*
 * Represents one saved game CSV file and its tournament start time, and works out the file's
 * player tracking mode by scanning its text. Reading is handed to GameHistoryData, and a static
 * helper creates or overwrites a file with the current game.
 */
using System.IO;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.GameHistory.Models;

public class GameHistoryFile : XObject
{
	public readonly string PathAndFilename;
	public readonly DateTime TournamentStartDateTime;

	public GameHistoryFile(string pathAndFilename, DateTime tournamentStartDateTime)
	{
		PathAndFilename = pathAndFilename;
		TournamentStartDateTime = tournamentStartDateTime;
	}

	/// <summary>
	/// Reads as NumbersOnly until RefreshTrackingMode has run.
	/// </summary>
	public PlayerTrackingMode TrackingMode { get => Get(PlayerTrackingMode.NumbersOnly); private set => Set(value); }

	public void RefreshTrackingMode()
	{
		try
		{
			string text = XFile.ReadAllTextShareReadWrite(PathAndFilename);
			// Any occurrence of "PlayerStatus," anywhere in the text marks the file as
			// database-tracked.
			bool usesDatabase = text.Contains("PlayerStatus,");
			TrackingMode = usesDatabase ? PlayerTrackingMode.PlayerDatabase : PlayerTrackingMode.NumbersOnly;
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
			// A read failure falls back to PlayerDatabase, not the NumbersOnly default.
			TrackingMode = PlayerTrackingMode.PlayerDatabase;
		}
	}

	public async Task<GameHistoryData> GetGameDataAsync()
	{
		// The overload below fills this empty object from the file.
		GameHistoryData gameData = new(null);
		await GetGameDataAsync(gameData);
		return gameData;
	}

	public async Task GetGameDataAsync(GameHistoryData gameData)
	{
		await gameData.ReadGameDataAsync(PathAndFilename);
	}

	public static void WriteCurrentGameToFile(string pathAndFilename, DateTime tournamentStartTime, XBlindsModel blindsModel)
	{
		try
		{
			using StreamWriter writer = File.CreateText(pathAndFilename);
			// File.CreateText overwrites an existing file, and errors are only logged, so callers
			// get no failure signal.
			GameHistoryData.WriteGameDataForCurrentGame(writer, tournamentStartTime, blindsModel);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}
}
