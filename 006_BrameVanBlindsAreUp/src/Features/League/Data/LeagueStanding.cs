/*
 * Tracks one player's standing in a season. AddGameResults stores per-game results, and
 * CalculateLeaguePointsFromGameResults totals them into Points. The Points binding then refreshes
 * PointsFormatted through the season's points system. Tie-break strings are built from the stored
 * results and cached in PointsTieBreakerString, which SortByPositionThenTiebreakerThenPlayerName
 * reads. The cached string does not follow later result changes until UpdatePointsTieBreakerString
 * runs again. SortPointsOrder orders by points alone, while the other comparer relies on Position
 * having been set by the caller.
 */
using System.Text;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Data;

public class LeagueStanding : XObject
{
	/// <summary>
	/// One game's outcome for this player. FinalFinishPosition picks the prize,
	/// FinishPositionForPoints feeds the tie-break counts, and each points calculation rewrites
	/// PointsCountTowardsTotal.
	/// </summary>
	public class PlayerGameResult
	{
		public GameHistoryData Game;
		public int FinalFinishPosition;
		public int FinishPositionForPoints;
		public float Points;
		public bool PointsCountTowardsTotal;
		public XDecimal<DecimalParams2> Prize;
		public PlayerStatus? PlayerStatus;
	}

	public readonly SeasonData ParentSeason;

	public readonly Player Player;

	public readonly int PlayerId;

	/// <summary>
	/// Keyed by game, so adding a result for the same game again replaces the earlier one.
	/// </summary>
	public readonly Dictionary<GameHistoryData, PlayerGameResult> GameResults = new();

	public LeagueStanding(SeasonData parentSeason, Player player)
	{
		// If either argument is null, a placeholder player and name are used, PlayerId stays 0 and
		// no bindings are made.
		if (!XLog.AssertArgumentNotNull(parentSeason, "parentSeason", ".ctor")
			|| !XLog.AssertArgumentNotNull(player, "player", ".ctor"))
		{
			ParentSeason = parentSeason;
			Player = new Player(null, 0);
			PlayerName = "(Unknown player)";
			return;
		}

		ParentSeason = parentSeason;
		Player = player;
		PlayerId = player.PlayerId;

		Points = 0;

		// Reformat the points whenever they change
		BindBackgroundThread("Points", OnPointsChanged);

		// Keep PlayerName in step with the player's display name
		Bind(Player, "DisplayName", this, "PlayerName");
	}

	public string PlayerName
	{
		get => GetString("", "PlayerName");
		private set => Set(value);
	}

	public string PlayerNameForStats
	{
		get
		{
			return Player.GetDisplayName(ParentSeason.StatsPlayerNameFormat);
		}
	}

	public float Points
	{
		get => GetFloat(0f, "Points");
		set => Set(value);
	}

	public string PointsFormatted
	{
		get => GetString("", "PointsFormatted");
		private set => Set(value);
	}

	public string? PointsTieBreakerString { get; private set; }

	public int Position
	{
		get => GetInt(0, "Position");
		set => Set(value);
	}
	
	public void AddGameResults(GameHistoryData game, int finalFinishPosition, int finishPositionForPoints, float points)
	{
		PlayerGameResult gameResults = new()
		{
			Game = game,
			FinalFinishPosition = finalFinishPosition,
			FinishPositionForPoints = finishPositionForPoints,
			Points = points,
			PointsCountTowardsTotal = true,
			Prize = game.GetPrizeForPosition(finalFinishPosition),
			PlayerStatus = game.PlayerEntries.FirstOrDefault(g => g.PlayerStatus.PlayerId == PlayerId)?.PlayerStatus,
		};
		// A result is stored only when the game has an entry for this PlayerId; otherwise the
		// assert fails and nothing is added.
		if (!XLog.AssertNotNull(gameResults.PlayerStatus, "gameResults.PlayerStatus", nameof(AddGameResults)))
			return;
		GameResults[game] = gameResults;
	}

	public void CalculateLeaguePointsFromGameResults()
	{
		float total = 0f;

		if (ParentSeason.PointsSystem.UsePlayersBestResults)
		{
			// Only the player's best N results count towards the total

			var bestN = ParentSeason.PointsSystem.NumberOfPlayersBestResults;
			// Sorted by points, highest first. For example, points 10, 8, 5 and 3 with N = 2 give
			// a total of 18, and the 5 and 3 results are flagged as not counting.
			List<PlayerGameResult> list = GameResults.Values.ToList();
			list.Sort((a, b) => b.Points.CompareTo(a.Points));
			for (int index = 0; index < list.Count; index++)
			{
				PlayerGameResult gr = list[index];
				if (index < bestN)
				{
					total += gr.Points;
					gr.PointsCountTowardsTotal = true;
				}
				else
				{
					gr.PointsCountTowardsTotal = false;
				}
			}
		}
		else
		{
			// Simple case - just add up the points for the results and we're done

			foreach (PlayerGameResult gr in GameResults.Values)
			{
				total += gr.Points;
				gr.PointsCountTowardsTotal = true;
			}
		}

		// Setting Points triggers OnPointsChanged through the binding made in the constructor,
		// which refreshes PointsFormatted.
		Points = total;
	}

	private void OnPointsChanged()
	{
		PointsFormatted = ParentSeason.PointsSystem.FormatPoints(Points);
	}

	public void ClearPointsTieBreakerString()
	{
		PointsTieBreakerString = null;
	}

	public void UpdatePointsTieBreakerString()
	{
		PointsTieBreakerString = GetPointsTieBreakerString();
	}

	public string GetPointsTieBreakerString()
	{
		switch (ParentSeason.PointsSystem.PointsTiebreakerType)
		{
			case PointsTiebreakerType.FinishPositions: return GetPointsTieBreakerString_FinishPositions();
			case PointsTiebreakerType.FewestGamesThenFinishPositions: return GetPointsTieBreakerString_FewestGames() + ":" + GetPointsTieBreakerString_FinishPositions();
		}

		XLog.Error($"Unsupported tiebreaker method: {ParentSeason.PointsSystem.PointsTiebreakerType}");
		return "";
	}

	/// <summary>
	/// Produces one zero-padded count per position, from 1 to the worst position seen, with gaps
	/// written as 000. For example, points positions 1, 1 and 3 give 002,000,001.
	/// </summary>
	private string GetPointsTieBreakerString_FinishPositions()
	{
		Dictionary<int, int> counts = new();

		foreach (PlayerGameResult gr in GameResults.Values)
		{
			// Count how often the player finished in each position used for points
			int position = gr.FinishPositionForPoints;

			counts.TryGetValue(position, out int count);
			count++;
			counts[position] = count;
		}

		StringBuilder sb = new();

		int maxPosition = counts.Keys.Max();
		for (int i = 1; i <= maxPosition; i++)
		{
			counts.TryGetValue(i, out int val);
			if (i > 1)
				sb.Append(',');
			sb.Append(val.ToString("000"));
		}

		return sb.ToString();
	}

	/// <summary>
	/// Inverts the game count so that fewer games give a larger string: 5 games give 994 and 7 give
	/// 992. Combined with the finish counts, a full string reads like 994:002,000,001.
	/// </summary>
	private string GetPointsTieBreakerString_FewestGames()
	{
		int gameCount = GameResults.Count;
		if (gameCount < 1000)
			return (999 - gameCount).ToString("000");

		XLog.Error($"Too many games ({gameCount}) in tiebreaker method!");
		return "000";
	}
	
	public static int SortPointsOrder(LeagueStanding a, LeagueStanding b)
	{
		// Handle descending order (Points)
		float pointsA = a.Points;
		float pointsB = b.Points;
		if (pointsA != pointsB)
		{
			// A and B are deliberately swapped here so we get order descending by points (ie, 10 -> 0)
			return pointsB.CompareTo(pointsA);
		}

		// Equal points fall back to ascending player name.
		return a.PlayerName.CompareTo(b.PlayerName);
	}

	public static int SortByPositionThenTiebreakerThenPlayerName(LeagueStanding a, LeagueStanding b)
	{
		// Default handling is to order by position ascending (ie, 1 -> N), and then by name
		int result = a.Position.CompareTo(b.Position);

		// Handle positions being the same
		if (result == 0)
		{
			// If we have extra points tie-breaker sorting
			string pointsTieBreakerA = a.PointsTieBreakerString ?? "";
			string pointsTieBreakerB = b.PointsTieBreakerString ?? "";

			// B is compared with A so the larger tie-break string, meaning more good finishes or
			// fewer games, sorts first. A null string counts as empty and so sorts after any
			// filled one.
			result = pointsTieBreakerB.CompareTo(pointsTieBreakerA);
			if (result == 0)
			{
				// Static order by name
				result = a.PlayerName.CompareTo(b.PlayerName);
			}
		}

		return result;
	}
}
