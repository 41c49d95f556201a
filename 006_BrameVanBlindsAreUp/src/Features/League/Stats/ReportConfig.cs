/*
 * Holds the scope of one stats report, which is a season optionally narrowed to one player or one
 * game, and derives file names and cell text from that scope. Each constructor asserts its
 * arguments through XLog and sets at most one of Player or Game besides Season.
 */
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Stats;

public class ReportConfig
{

	public SeasonData Season
	{
		get;
		private set;
	}

	public Player? Player
	{
		get;
		private set;
	}

	public GameHistoryData? Game
	{
		get;
		private set;
	}

	public ReportConfig(SeasonData season)
	{
		XLib.XLog.AssertArgumentNotNull(season, "season", ".ctor");
		Season = season;
	}

	public ReportConfig(SeasonData season, Player player)
	{
		XLog.AssertArgumentNotNull(season, "season", ".ctor");
		XLog.AssertArgumentNotNull(player, "player", ".ctor");

		Season = season;
		Player = player;
	}

	public ReportConfig(SeasonData season, GameHistoryData game)
	{
		XLog.AssertArgumentNotNull(season, "season", ".ctor");
		XLog.AssertArgumentNotNull(game, "game", ".ctor");

		Season = season;
		Game = game;
	}

	/// <summary>
	/// Starts with the season name, spaces turned to underscores, then appends the game date part,
	/// the player part and the suffix, each only when present; for example season "Winter League"
	/// with suffix "Stats" gives "Winter_League-Stats". Returns "" when the Season assertion fails.
	/// </summary>
	public string GetDefaultFilename(string suffix)
	{
		if (!XLog.AssertNotNull(Season, "ReportConfig.Season", "GetDefaultFilename"))
			return "";
		string s = Season.SeasonName.Replace(" ", "_");
		if (Game != null)
		{
			s += "-Game_" + XLib.XUtils.ToYMD(Game.GameStarted);
		}
		if (Player != null)
		{
			s += "-Player_" + Player.DisplayName.Replace(" ", "_");
		}
		if (!string.IsNullOrWhiteSpace(suffix))
		{
			s += "-" + suffix;
		}
		return s;
	}

	/// <summary>
	/// Zero becomes an empty cell; values with a fraction use the "N2" format and whole values
	/// "N0".
	/// </summary>
	public string ToStringIfNonZero(XDecimal<DecimalParams2> value)
	{
		if(value == 0L)
			return "";
		else if(value.HasFraction)
			return value.ToString("N2");
		else
			return value.ToString("N0");
	}
}
