using System;
using System.Collections.Generic;
using System.Linq;

using XLib;
using XLib.IO;
using BrameVan.BlindsAreUp.Features.Players.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
	/// <summary>
	/// One buy-in of a player in the tournament: the first entry, a re-entry or (when rebuys count
	/// as knockouts) a rebuy. A PlayerStatus holds a player's entries in entry order; an entry of
	/// type None stands for a player that has not bought in yet.
	/// </summary>
	public class PlayerEntry : XObject
	{
		//----------------------------------------------------------------------------
		public readonly PlayerStatus PlayerStatus;

		//----------------------------------------------------------------------------
		public PlayerEntry(PlayerStatus playerStatus, PlayerEntryType entryType, DateTime entryTimeUtc)
		{
			PlayerStatus = playerStatus;
			EntryType = entryType;
			EntryTimeUtc = entryTimeUtc;
		}

		//----------------------------------------------------------------------------
		public PlayerEntryType EntryType { get => Get(PlayerEntryType.None); set => Set(value); }
		public DateTime EntryTimeUtc { get => Get(DateTime.MinValue); set => Set(value); }
		public int FinishPosition { get => GetInt(0); set => Set(value); }
		public Player KnockedOutByPlayer { get => Get<Player>(null); set => Set(value); }
		public XDecimal<DecimalParams2> PrizeAmount { get => Get(new XDecimal<DecimalParams2>()); set => Set(value); }
		public float LeaguePoints { get => Get(0f); set => Set(value); }
		public string LeaguePointsFormatted => LeaguePoints == 0 ? "" : LeaguePoints.ToString("0.##");

		//----------------------------------------------------------------------------
		public Player Player => PlayerStatus.GetPlayerOrNull();
		public string DisplayName => PlayerStatus.DisplayName;

		public int EntryIndex => PlayerStatus.Entries.IndexOf(this);
		public bool IsFirstEntry => EntryIndex == 0;
		public bool IsLatestEntry => PlayerStatus.LatestEntry == this;
		public bool HasEnteredTournament => EntryType != PlayerEntryType.None;
		// Entries are knocked out in entry order, so the first KnockoutCount entries are out.
		public bool IsKnockedOut => HasEnteredTournament && EntryIndex < PlayerStatus.KnockoutCount;
		public bool IsInTournament => HasEnteredTournament && !IsKnockedOut;

		public int KnockedOutByPlayerId => KnockedOutByPlayer?.PlayerId ?? _knockedOutByPlayerId;
		public string KnockedOutByPlayerDisplayName => KnockedOutByPlayer?.DisplayName ?? _knockedOutByPlayerName;

		// The player's counts, read through the entry by list and stats views.
		public int EntryCount => PlayerStatus.EntryCount;
		public int KnockoutCount => PlayerStatus.KnockoutCount;
		public int RebuyCount => PlayerStatus.RebuyCount;
		public int AddOnCount => PlayerStatus.AddOnCount;
		public bool ReceivedEarlyBirdBonusChips => PlayerStatus.ReceivedEarlyBirdBonusChips;
		public int BountyChipCount => PlayerStatus.BountyChipCount;

		//----------------------------------------------------------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// The player's status line holds the first entry, so it is rebuilt and saved too.
			PlayerStatus?.OnEntryUpdated(propertyName);
		}

		//----------------------------------------------------------------------------
		public string EntryTypeDisplayString => GetEntryTypeDisplayString(EntryType);

		public static string GetEntryTypeDisplayString(PlayerEntryType entryType)
		{
			switch (entryType)
			{
				case PlayerEntryType.Entry: return "Entry";
				case PlayerEntryType.ReEntry: return "Re-entry";
				case PlayerEntryType.Rebuy: return "Rebuy";
				default: return "";
			}
		}

		/// <summary>
		/// A player with more than one entry gets the entry number added, e.g. "Sam #2".
		/// </summary>
		public void AppendEntryNumIfNeeded(ref string name)
		{
			if (PlayerStatus.Entries.Count > 1)
				name += " #" + (EntryIndex + 1).ToString();
		}

		/// <summary>
		/// " #2" for a player's second entry, "" while the player has only one.
		/// </summary>
		public string GetEntryNumStringIfNeeded()
		{
			string text = "";
			AppendEntryNumIfNeeded(ref text);
			return text;
		}

		public List<PlayerEntry> GetPlayersKnockedOutByThisPlayer(IEnumerable<PlayerEntry> allGameEntries)
		{
			int playerId = PlayerStatus.PlayerId;
			return allGameEntries.Where(e => e != null && e.IsKnockedOut && e.KnockedOutByPlayerId == playerId).ToList();
		}

		public static List<PlayerEntry> GetPlayerEntryList(IEnumerable<PlayerStatus> playerStatuses, bool sortTourneyOrder)
		{
			var list = new List<PlayerEntry>();
			foreach (var playerStatus in playerStatuses)
				list.AddRange(playerStatus.Entries.SafeCopy());
			if (sortTourneyOrder)
				list.Sort(SortTourneyOrder);
			return list;
		}

		/// <summary>
		/// Standings order: entries still playing first, then finished entries by finish position
		/// (1st place first), then players that have not entered; ties by name and entry number.
		/// </summary>
		public static int SortTourneyOrder(PlayerEntry a, PlayerEntry b)
		{
			if (ReferenceEquals(a, b)) return 0;
			if (a == null) return 1;
			if (b == null) return -1;
			int c = b.HasEnteredTournament.CompareTo(a.HasEnteredTournament);
			if (c != 0) return c;
			int posA = a.IsKnockedOut || a.FinishPosition > 0 ? Math.Max(1, a.FinishPosition) : 0;
			int posB = b.IsKnockedOut || b.FinishPosition > 0 ? Math.Max(1, b.FinishPosition) : 0;
			c = posA.CompareTo(posB);
			if (c != 0) return c;
			c = string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase);
			if (c != 0) return c;
			return a.EntryIndex.CompareTo(b.EntryIndex);
		}

		//----------------------------------------------------------------------------
		// CSV (see GameStatusFile): Status, FinishPosition, EntryTimeUtc, EntryType, EntryNum,
		// PlayerId, PlayerDisplayName, KnockedOutByPlayerId, KnockedOutByPlayerName.
		public string CsvLine => CsvEntryFields + ",,,,,,,,";

		internal string CsvEntryFields =>
			string.Join(",",
				IsKnockedOut ? "Finished" : "Playing",
				FinishPosition.ToString(),
				EntryTimeUtc.Ticks.ToString(),
				EntryType.ToString(),
				(EntryIndex + 1).ToString(),
				PlayerStatus.PlayerId.ToString(),
				Quote(DisplayName),
				KnockedOutByPlayerId.ToString(),
				Quote(KnockedOutByPlayerDisplayName ?? ""));

		internal void ReadFromCsvLine(XCsvFile csvFile, List<string> csvLine)
		{
			FinishPosition = ReadInt(csvFile, csvLine, "FinishPosition", 0);
			long ticks = ReadLong(csvFile, csvLine, "EntryTimeUtc", 0);
			EntryTimeUtc = ticks > 0 ? new DateTime(ticks, DateTimeKind.Utc) : DateTime.MinValue;
			if (Enum.TryParse(ReadString(csvFile, csvLine, "EntryType"), out PlayerEntryType entryType))
				EntryType = entryType;
			_knockedOutByPlayerId = ReadInt(csvFile, csvLine, "KnockedOutByPlayerId", -1);
			_knockedOutByPlayerName = ReadString(csvFile, csvLine, "KnockedOutByPlayerName");
		}

		internal void ResolvePlayerIds(IEnumerable<Player> players)
		{
			if (KnockedOutByPlayer == null && _knockedOutByPlayerId > 0)
				KnockedOutByPlayer = players.FirstOrDefault(p => p.PlayerId == _knockedOutByPlayerId);
		}

		internal static string Quote(string text)
		{
			return "\"" + (text ?? "").Replace("\"", "\"\"") + "\"";
		}

		internal static string ReadString(XCsvFile csvFile, List<string> csvLine, string heading)
		{
			int index = csvFile.GetHeadingIndex(heading);
			return index >= 0 && index < csvLine.Count ? csvLine[index] : "";
		}
		internal static int ReadInt(XCsvFile csvFile, List<string> csvLine, string heading, int defaultValue)
		{
			return int.TryParse(ReadString(csvFile, csvLine, heading), out int value) ? value : defaultValue;
		}
		internal static long ReadLong(XCsvFile csvFile, List<string> csvLine, string heading, long defaultValue)
		{
			return long.TryParse(ReadString(csvFile, csvLine, heading), out long value) ? value : defaultValue;
		}

		//============================================================================
		// PRIVATE
		//----------------------------------------------------------------------------
		private int _knockedOutByPlayerId = -1;
		private string _knockedOutByPlayerName = "";
	}
}
