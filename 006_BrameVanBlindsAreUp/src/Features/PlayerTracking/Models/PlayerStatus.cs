/*
 * Keeps one player's tournament counts, seat and entry list in step, and mirrors them into
 * CsvLine, a comma-separated row rebuilt after each change. Counts live in XObject properties.
 * AddEntry, AddRebuy and their Remove partners change a count together with the entry list, and
 * RemoveLatestEntry keeps at least one entry once one exists. Saved data arrives two ways: a
 * constructor that looks values up by heading name, and ReadFromCsvLine, called once per row with
 * isNewEntry marking the player's first row. While _loading is set, change notifications are
 * dropped; after that, each change rebuilds CsvLine and then tells GameStatus and
 * PlayerStatusUpdated listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using XLib;
using XLib.IO;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
	/// <summary>
	/// A player's state in the tournament: the counts, the seat and the entries (buy-ins) in entry
	/// order. A status made for the current game belongs to its GameStatusModel; one read from a
	/// saved game has none and holds the name and rebuy setting it was read with.
	/// </summary>
	public class PlayerStatus : XObject, IComparable
	{
		//----------------------------------------------------------------------------
		public readonly Player Player;
		/// <summary>
		/// Null for a status read from a saved game; RebuysAddKnockouts then falls back to
		/// _rebuysAddKnockouts, and no GameStatus is told of changes.
		/// </summary>
		public readonly GameStatusModel GameStatus;
		public readonly XCollection<PlayerEntry> Entries = new XCollection<PlayerEntry>(true);

		/// <summary>
		/// Raised after GameStatus has been told of a change, for both property and entry changes,
		/// and never while loading.
		/// </summary>
		public event Action PlayerStatusUpdated;

		//------------------------------------------------------------------------------
		public PlayerStatus(Player player, GameStatusModel gameStatus)
		{
			Player = player;
			GameStatus = gameStatus;
			// Every status built here starts with one placeholder entry of type None, which the
			// first AddEntry turns into the real first entry instead of appending.
			Entries.Add(new PlayerEntry(this, PlayerEntryType.None, DateTime.MinValue));
			// _loading is still true from its initializer, so these sets raise no notifications;
			// clearing it and calling UpdateCsvLine then builds the first CsvLine.
			EntryCount = 0;
			KnockoutCount = 0;
			RebuyCount = 0;
			AddOnCount = 0;
			ReceivedEarlyBirdBonusChips = false;
			BountyChipCount = 0;
			_loading = false;
			UpdateCsvLine();
		}
		/// <summary>
		/// Chains with a null GameStatus, so the name, id and rebuy setting stored here are what
		/// the fallback properties return when Player is null.
		/// </summary>
		public PlayerStatus(string playerName, int playerId, Player player, bool rebuysAddKnockouts, SeasonData parentSeason)
			: this(player, null)
		{
			_playerName = playerName;
			_playerId = playerId;
			_rebuysAddKnockouts = rebuysAddKnockouts;
			ParentSeason = parentSeason;
		}
		/// <summary>
		/// Values are found by heading name, so column order in the file does not matter. Unlike
		/// the other constructors, this one adds no placeholder entry, so Entries starts empty.
		/// </summary>
		public PlayerStatus(Player player, GameStatusModel gameStatus, XCsvFile csvFile, List<string> csvLine)
		{
			// SYNCHRONIZE with UpdateCsvLineHeading and WriteCsvLine

			_loading = true;

			Player = player;
			GameStatus = gameStatus;
			loadField("EntryCount");
			loadField("KnockoutCount");
			loadField("RebuyCount");
			loadField("AddOnCount");
			loadFieldBool("ReceivedEarlyBirdBonusChips");
			loadField("BountyChipCount");
			_loading = false;
			UpdateCsvLine();

			// A missing heading or unparsable text gives 0. Any exception is logged and also gives
			// 0, so one bad field never stops the load. Example: heading index 4 on a row of three
			// fields throws, is logged, and sets 0.
			void loadField(String fieldName)
			{
				try
				{
					var headingIndex = csvFile.GetHeadingIndex(fieldName);
					if (headingIndex != -1 && int.TryParse(csvLine[headingIndex], out int value))
						SetProperty(fieldName, value);
					else
						SetProperty(fieldName, 0);
				}
				catch (Exception e)
				{
					XLog.Error(e);
					SetProperty(fieldName, 0);
				}
			}
			// Follows the same rules as loadField, with false as the fallback; bool.TryParse
			// accepts "true" or "false" in any letter case.
			void loadFieldBool(String fieldName)
			{
				try
				{
					var headingIndex = csvFile.GetHeadingIndex(fieldName);
					if (headingIndex != -1 && bool.TryParse(csvLine[headingIndex], out bool value))
						SetProperty(fieldName, value);
					else
						SetProperty(fieldName, false);
				}
				catch (Exception e)
				{
					XLog.Error(e);
					SetProperty(fieldName, false);
				}
			}
		}

		//----------------------------------------------------------------------------
		public int EntryCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public int KnockoutCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public int RebuyCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public int AddOnCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public bool ReceivedEarlyBirdBonusChips
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public int BountyChipCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}

		public TableSeat Seat { get => Get(TableSeat.NoSeat); private set => Set(value); }
		public TableSeat PreviousSeat { get => Get(TableSeat.NoSeat); private set => Set(value); }
		public DateTime SeatTimeUtc { get => Get(DateTime.MinValue); private set => Set(value); }
		public SeasonData ParentSeason { get => Get<SeasonData>(null); set => Set(value); }

		//----------------------------------------------------------------------------
		public String CsvLine { get; private set; }

		//----------------------------------------------------------------------------
		public int PlayerId => Player?.PlayerId ?? _playerId;
		public string DisplayName => Player?.DisplayName ?? _playerName;
		public bool RebuysAddKnockouts => GameStatus?.RebuysAddKnockouts ?? _rebuysAddKnockouts;
		/// <summary>
		/// The last entry, or null when Entries is empty.
		/// </summary>
		public PlayerEntry LatestEntry => Entries.SafeCopy().LastOrDefault();

		// When rebuys count as knockouts each rebuy is a new entry, so it counts towards the entries
		// the knockouts are set against.
		public int TotalEntryCount => EntryCount + (RebuysAddKnockouts ? RebuyCount : 0);
		/// <summary>
		/// Example: EntryCount 1 and RebuyCount 2 with rebuys adding knockouts give a total of 3,
		/// so with KnockoutCount 2 the player is still in. With the setting off the total is 1, and
		/// one knockout puts the player out.
		/// </summary>
		public bool IsInTournament => TotalEntryCount > KnockoutCount;
		/// <summary>
		/// A player who never entered has a total of 0 and is neither in the tournament nor knocked
		/// out.
		/// </summary>
		public bool IsKnockedOut => TotalEntryCount > 0 && !IsInTournament;
		public bool NotInTournament => !IsInTournament;
		public bool HasSeat => Seat.IsSeat;
		public bool HasAnyCounts => EntryCount > 0 || KnockoutCount > 0 || RebuyCount > 0 || AddOnCount > 0 || ReceivedEarlyBirdBonusChips || BountyChipCount > 0;

		//----------------------------------------------------------------------------
		public Player GetPlayerOrNull() => Player;
		/// <summary>
		/// Logs an assert when the status has no Player, as with one read from a saved game;
		/// GetPlayerOrNull skips that check.
		/// </summary>
		public Player GetPlayer()
		{
			XLog.AssertNotNull(Player, "Player", nameof(GetPlayer));
			return Player;
		}
		/// <summary>
		/// Both name methods fall back to the name read from the saved game when there is no
		/// Player.
		/// </summary>
		public string GetShortScreenName() => Player?.GetShortScreenName() ?? _playerName;
		public string GetFormattedDisplayName(PlayerNameFormat playerNameFormat) => Player?.GetDisplayName(playerNameFormat) ?? _playerName;

		//----------------------------------------------------------------------------
		public void AddEntry(DateTime eventTime)
		{
			// Example: a new status holds [None]. The first call turns it into [Entry] with
			// EntryCount 1; a second call appends, giving [Entry, ReEntry] with EntryCount 2.
			var latestEntry = LatestEntry;
			if (latestEntry != null && latestEntry.EntryType == PlayerEntryType.None)
			{
				latestEntry.EntryType = PlayerEntryType.Entry;
				latestEntry.EntryTimeUtc = eventTime;
			}
			else
				Entries.Add(new PlayerEntry(this, PlayerEntryType.ReEntry, eventTime));
			EntryCount++;
		}
		/// <summary>
		/// When EntryCount is already 0 the assert fails and nothing changes; otherwise the latest
		/// entry is dropped, whatever its type, or the only one is reset.
		/// </summary>
		public void RemoveEntry()
		{
			if (!XLog.Assert(EntryCount > 0, "EntryCount > 0", nameof(RemoveEntry)))
				return;
			RemoveLatestEntry();
			EntryCount--;
		}
		public void AddRebuy(DateTime eventTime)
		{
			// A rebuy that re-enters a knocked-out player is a new entry; otherwise the player keeps
			// the current entry.
			if (RebuysAddKnockouts)
				Entries.Add(new PlayerEntry(this, PlayerEntryType.Rebuy, eventTime));
			RebuyCount++;
		}
		public void RemoveRebuy()
		{
			if (!XLog.Assert(RebuyCount > 0, "RebuyCount > 0", nameof(RemoveRebuy)))
				return;
			// Only a trailing Rebuy entry is removed; if another entry follows it, just the count
			// drops.
			if (RebuysAddKnockouts && LatestEntry?.EntryType == PlayerEntryType.Rebuy)
				RemoveLatestEntry();
			RebuyCount--;
		}
		/// <summary>
		/// Adds or removes rebuys until there are rebuyCount.
		/// </summary>
		public void SetRebuyCount(int rebuyCount)
		{
			// Added rebuys carry DateTime.MinValue as their time. Example: with RebuyCount 3,
			// SetRebuyCount(1) calls RemoveRebuy twice; a negative target is treated as 0.
			while (RebuyCount < rebuyCount)
				AddRebuy(DateTime.MinValue);
			while (RebuyCount > Math.Max(0, rebuyCount))
				RemoveRebuy();
		}
		/// <summary>
		/// Unlike entries and rebuys, a knockout touches no entry; only the count changes.
		/// </summary>
		public void RemoveKnockout()
		{
			if (!XLog.Assert(KnockoutCount > 0, "KnockoutCount > 0", nameof(RemoveKnockout)))
				return;
			KnockoutCount--;
		}

		/// <summary>
		/// PreviousSeat and SeatTimeUtc are written before Seat, so they already hold the new
		/// values when the Seat change is handled.
		/// </summary>
		public void SetCurrentPreviousSeats(TableSeat seat, TableSeat previousSeat, DateTime seatTimeUtc)
		{
			PreviousSeat = previousSeat;
			SeatTimeUtc = seatTimeUtc;
			Seat = seat;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Reads one row of a game status file. A player's first row also holds the counts and the
		/// seat; every row holds one entry.
		/// </summary>
		public void ReadFromCsvLine(XCsvFile csvFile, List<string> csvLine, bool isNewEntry)
		{
			_loading = true;
			try
			{
				PlayerEntry entry;
				if (isNewEntry)
				{
					// The name is taken from the file only when none was given to the constructor.
					if (string.IsNullOrEmpty(_playerName))
						_playerName = PlayerEntry.ReadString(csvFile, csvLine, "PlayerDisplayName");
					EntryCount = PlayerEntry.ReadInt(csvFile, csvLine, "EntryCount", 0);
					KnockoutCount = PlayerEntry.ReadInt(csvFile, csvLine, "KnockoutCount", 0);
					RebuyCount = PlayerEntry.ReadInt(csvFile, csvLine, "RebuyCount", 0);
					AddOnCount = PlayerEntry.ReadInt(csvFile, csvLine, "AddOnCount", 0);
					// Missing or unparsable text counts as false.
					ReceivedEarlyBirdBonusChips = bool.TryParse(PlayerEntry.ReadString(csvFile, csvLine, "ReceivedEarlyBirdBonusChips"), out bool earlyBird) && earlyBird;
					BountyChipCount = PlayerEntry.ReadInt(csvFile, csvLine, "BountyChipCount", 0);
					// A bad seat field is logged as a warning, not thrown, and Seat keeps whatever
					// FromCsvField returned.
					Seat = TableSeat.FromCsvField(PlayerEntry.ReadString(csvFile, csvLine, "Seat"), out string seatErrors);
					if (seatErrors != null)
						XLog.Warning(seatErrors);
					long seatTicks = PlayerEntry.ReadLong(csvFile, csvLine, "SeatTimeUtc", 0);
					// Seat time is stored as UTC ticks, the way UpdateCsvLine writes it; 0 or a
					// missing value means no time.
					SeatTimeUtc = seatTicks > 0 ? new DateTime(seatTicks, DateTimeKind.Utc) : DateTime.MinValue;
					// The first row fills the existing first entry if there is one, else a new one
					// is added, so reading a first row again does not add a second first entry.
					entry = Entries.SafeCopy().FirstOrDefault() ?? new PlayerEntry(this, PlayerEntryType.None, DateTime.MinValue);
					if (!Entries.Contains(entry))
						Entries.Add(entry);
				}
				else
				{
					// Each later row for the player appends one more entry in file order; it
					// starts as ReEntry before its own fields are read.
					entry = new PlayerEntry(this, PlayerEntryType.ReEntry, DateTime.MinValue);
					Entries.Add(entry);
				}
				entry.ReadFromCsvLine(csvFile, csvLine);
			}
			finally
			{
				// Runs even when a read throws, so the status never stays in loading. Values set
				// while loading raised no notifications; only the CsvLine rebuild here reflects
				// them.
				_loading = false;
				UpdateCsvLine();
			}
		}

		public void ResolveEntryPlayerIds(IEnumerable<Player> players)
		{
			// The players are enumerated once, and the same list is handed to every entry.
			var playerList = players.ToList();
			foreach (var entry in Entries.SafeCopy())
				entry.ResolvePlayerIds(playerList);
		}

		//----------------------------------------------------------------------------
		public static void GetStats(IEnumerable<PlayerStatus> playerStatuses, out int entryCount, out int knockoutCount, out int rebuyCount, out int addOnCount, out int earlyBirdCount, out int bountyCount)
		{
			// Empty input leaves every total at 0.
			entryCount = knockoutCount = rebuyCount = addOnCount = earlyBirdCount = bountyCount = 0;
			foreach (var playerStatus in playerStatuses)
			{
				entryCount += playerStatus.EntryCount;
				knockoutCount += playerStatus.KnockoutCount;
				rebuyCount += playerStatus.RebuyCount;
				addOnCount += playerStatus.AddOnCount;
				// At most one early bird per player.
				if (playerStatus.ReceivedEarlyBirdBonusChips)
					earlyBirdCount++;
				bountyCount += playerStatus.BountyChipCount;
			}
		}

		public static List<PlayerStatus> GetPlayerStatusList(IEnumerable<PlayerEntry> playerEntries)
		{
			// Keeps each status once, in the order first met, skipping null entries and entries
			// without a status; Contains makes this quadratic in the number of players.
			var list = new List<PlayerStatus>();
			foreach (var entry in playerEntries)
				if (entry?.PlayerStatus != null && !list.Contains(entry.PlayerStatus))
					list.Add(entry.PlayerStatus);
			return list;
		}

		/// <summary>
		/// Orders players by when they first entered, then by name.
		/// </summary>
		public static int SortEntryTimeOrder(PlayerStatus a, PlayerStatus b)
		{
			if (ReferenceEquals(a, b)) return 0;
			// Nulls sort after every status.
			if (a == null) return 1;
			if (b == null) return -1;
			// A player with no entries, or only an unentered placeholder, gets DateTime.MinValue
			// and so comes before entered players. Such players are ordered among themselves by
			// name, ignoring case.
			var timeA = a.Entries.SafeCopy().FirstOrDefault()?.EntryTimeUtc ?? DateTime.MinValue;
			var timeB = b.Entries.SafeCopy().FirstOrDefault()?.EntryTimeUtc ?? DateTime.MinValue;
			int c = timeA.CompareTo(timeB);
			if (c != 0) return c;
			return string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase);
		}

		//----------------------------------------------------------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			// While loading, nothing is passed on, not even to the base class. Otherwise
			// UpdateCsvLine runs first, so listeners read the current CsvLine.
			if (_loading)
				return;
			UpdateCsvLine();
			base.OnPropertyChanged(propertyName);
			GameStatus?.PlayerStatusUpdated(this, propertyName);
			PlayerStatusUpdated?.Invoke();
		}

		/// <summary>
		/// Follows the same path as OnPropertyChanged for changes inside a PlayerEntry, minus the
		/// base notification, since no property of this object changed.
		/// </summary>
		internal void OnEntryUpdated(string propertyName)
		{
			if (_loading)
				return;
			UpdateCsvLine();
			GameStatus?.PlayerStatusUpdated(this, propertyName);
			PlayerStatusUpdated?.Invoke();
		}

		//----------------------------------------------------------------------------
		public int CompareTo(Object obj)
		{
			PlayerStatus other;
			// Null or any object that is not a PlayerStatus ranks before this one. Names then
			// compare by culture and with letter case, unlike SortEntryTimeOrder.
			if (obj == null || (other = obj as PlayerStatus) == null)
				return 1;
			return DisplayName.CompareTo(other.DisplayName);
		}

		//============================================================================
		// PRIVATE
		//----------------------------------------------------------------------------
		private bool _loading = true;
		private string _playerName;
		/// <summary>
		/// -1 means no id; it is returned only when there is no Player.
		/// </summary>
		private int _playerId = -1;
		private bool _rebuysAddKnockouts;

		private void RemoveLatestEntry()
		{
			var latestEntry = LatestEntry;
			// Does nothing when Entries is empty.
			if (latestEntry == null)
				return;
			// The first entry stays, back to "not entered", so the player keeps a row in the lists.
			if (Entries.Count > 1)
				Entries.Remove(latestEntry);
			else
			{
				latestEntry.EntryType = PlayerEntryType.None;
				latestEntry.EntryTimeUtc = DateTime.MinValue;
				latestEntry.FinishPosition = 0;
				latestEntry.KnockedOutByPlayer = null;
			}
		}

		//----------------------------------------------------------------------------
		private void UpdateCsvLine()
		{
			// Any call while loading fails this assert; the loading paths call it only after
			// clearing the flag. A missing seat time writes an empty field, which ReadFromCsvLine
			// reads back as DateTime.MinValue.
			XLog.Assert(!_loading);
			// The player's first entry, then the counts and the seat (see GameStatusFile.Write). Column
			// order differs from property order: the early-bird flag comes before rebuys; reading
			// matches by heading name, not position.
			CsvLine = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", 
					Entries.SafeCopy().FirstOrDefault()?.CsvEntryFields, 
					EntryCount, 
					KnockoutCount, 
					ReceivedEarlyBirdBonusChips, 
					RebuyCount, 
					AddOnCount, 
					BountyChipCount,
					Seat.IsSeat ? Seat.CsvField : "",
					SeatTimeUtc == DateTime.MinValue ? "" : SeatTimeUtc.Ticks.ToString());
		}
	}
}
