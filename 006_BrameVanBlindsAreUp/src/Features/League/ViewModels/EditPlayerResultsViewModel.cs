/*
 * Backs an editor for one player's entry in a recorded tournament, exposing its values as bindable
 * properties stored through the XObject Get and Set helpers. ShowPlayerEntry sets the game and the
 * entry, then ShowSelectedPlayerEntry refreshes every displayed property from them, clearing each
 * one when no entry is selected. Bindings keep derived text in step: a FinishPosition change
 * refreshes the position title and the prize, and a RebuyCount change refreshes the subtitle. Most
 * Show methods dereference ParentGameData with !, so an entry must be shown together with its
 * game.
 */
using System.Collections.ObjectModel;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.ViewModels;

public class EditPlayerResultsViewModel : XObject
{

	private readonly PlayerDatabase PlayerDatabase;
	private GameHistoryData? ParentGameData;

	/// <summary>
	/// With no entry selected yet, ShowSelectedPlayerEntry sets every property to its blank value
	/// before the change handlers are bound.
	/// </summary>
	public EditPlayerResultsViewModel(PlayerDatabase? playerDatabase)
	{
		PlayerDatabase = playerDatabase;
		ShowSelectedPlayerEntry();
		Bind("FinishPosition", OnFinishPositionChanged);
		Bind("RebuyCount", ShowPlayerTitleSubTitle);
	}

	/// <summary>
	/// Set only through ShowPlayerEntry; editable values such as FinishPosition are read from this
	/// entry, and no code in this class writes them back to it.
	/// </summary>
	public PlayerEntry SelectedPlayerEntry
	{
		get;
		private set;
	}

	public string PlayerTitle
	{
		get { return GetString("", "PlayerTitle"); }
		private set { Set(value, "PlayerTitle"); }
	}

	public string PlayerSubTitle
	{
		get { return GetString("", "PlayerSubTitle"); }
		private set { Set(value, "PlayerSubTitle"); }
	}

	public int FinishPosition
	{
		get { return GetInt(0, "FinishPosition"); }
		set { Set(value, "FinishPosition"); }
	}

	public int MinFinishPosition
	{
		get { return GetInt(0, "MinFinishPosition"); }
		private set { Set(value, "MinFinishPosition"); }
	}

	public int MaxFinishPosition
	{
		get { return GetInt(0, "MaxFinishPosition"); }
		private set { Set(value, "MaxFinishPosition"); }
	}

	public bool RebuyCountVisible
	{
		get { return GetBool(false, "RebuyCountVisible"); }
		private set { Set(value, "RebuyCountVisible"); }
	}

	public int RebuyCount
	{
		get { return GetInt(0, "RebuyCount"); }
		private set { Set(value, "RebuyCount"); }
	}

	public int BountyChipCount
	{
		get { return GetInt(0, "BountyChipCount"); }
		private set { Set(value, "BountyChipCount"); }
	}

	public int AddOnCount
	{
		get { return GetInt(0, "AddOnCount"); }
		private set { Set(value, "AddOnCount"); }
	}

	public bool EarlyBird
	{
		get { return GetBool(false, "EarlyBird"); }
		private set { Set(value, "EarlyBird"); }
	}

	public string Knockouts
	{
		get { return GetString("", "Knockouts"); }
		private set { Set(value, "Knockouts"); }
	}

	public Player? KnockedOutByPlayer
	{
		get { return Get<Player?>(null, "KnockedOutByPlayer"); }
		set { Set(value, "KnockedOutByPlayer"); }
	}

	public string FinishPositionTitle
	{
		get { return GetString("", "FinishPositionTitle"); }
		private set { Set(value, "FinishPositionTitle"); }
	}

	public string PrizeLabel
	{
		get { return GetString("", "PrizeLabel"); }
		private set { Set(value, "PrizeLabel"); }
	}

	public XDecimal<DecimalParams2> PrizeAmount
	{
		get { return Get(default(XDecimal<DecimalParams2>), "PrizeAmount"); }
		private set { Set(value, "PrizeAmount"); }
	}

	/// <summary>
	/// Show the details of a player's entry in the current tournament.
	/// </summary>
	public void ShowPlayerEntry(GameHistoryData? gameData, PlayerEntry? playerEntry)
	{
		ParentGameData = gameData;
		SelectedPlayerEntry = playerEntry;
		ShowSelectedPlayerEntry();
	}

	/// <summary>
	/// Lists distinct players across the game's entries and skips entries with no resolvable
	/// player, so a player with several entries appears once. Needs ParentGameData to be set.
	/// </summary>
	public List<Player> GetPlayersInTournament()
	{
		var players = new List<Player>();
		foreach(var eachEntry in ParentGameData!.PlayerEntries)
		{
			var player = eachEntry.PlayerStatus.GetPlayerOrNull();
			if((player != null) && !players.Contains(player))
				players.Add(player);
		}
		return players;
	}

	/// <summary>
	/// Gets the minimum and maximum finish possible finish positions.
	/// </summary>
	public static (int, int) GetMinMaxFinishPositions(ReadOnlyCollection<PlayerEntry> entries, PlayerEntry entry)
	{
		PlayerEntry selected = entry;
		if (selected.PlayerStatus.TotalEntryCount == 1)
		{
			return (1, entries.Count);
		}
		PlayerEntry? previousEntry = entries.FirstOrDefault((PlayerEntry e) => (e.PlayerStatus == selected.PlayerStatus) && (e.EntryIndex == selected.EntryIndex - 1));

		PlayerEntry? nextEntry = entries.FirstOrDefault((PlayerEntry e) => e.PlayerStatus == selected.PlayerStatus && e.EntryIndex == selected.EntryIndex + 1);
		int minPosition = ((nextEntry == null) ? 1 : (nextEntry.FinishPosition + 1));
		int maxPosition = ((previousEntry == null) ? entries.Count : (previousEntry.FinishPosition - 1));
		return (minPosition, maxPosition);
	}

	private void OnFinishPositionChanged()
	{
		ShowFinishPositionTitle();
		ShowPrizeAmount();
	}

	private void ShowSelectedPlayerEntry()
	{
		// Only a selected entry needs ParentGameData; with none selected, each Show method clears
		// its own property.
		if ((SelectedPlayerEntry != null) && !XLog.AssertNotNull(ParentGameData, "ParentGameData", "ShowSelectedPlayerEntry"))
			return;
		ShowPlayerTitleSubTitle();
		ShowPlayerFinishPosition();
		ShowRebuyCount();
		ShowAddOnCount();
		ShowBountyChipCount();
		ShowEarlyBird();
		ShowKnockouts();
		ShowKnockedOutByPlayer();
		ShowFinishPositionTitle();
		ShowPrizeAmount();
	}

	/// <summary>
	/// Reads RebuyCount before ShowRebuyCount refreshes it within ShowSelectedPlayerEntry; the
	/// RebuyCount binding reruns this method to pick up the new value.
	/// </summary>
	private void ShowPlayerTitleSubTitle()
	{
		PlayerEntry? playerEntry = SelectedPlayerEntry;
		if (playerEntry == null)
		{
			PlayerTitle = "";
			PlayerSubTitle = "";
			return;
		}
		// An id with no matching player still shows the entry's display name, with the missing id
		// in the subtitle.
		Player? player = PlayerDatabase.GetPlayer(playerEntry!.PlayerStatus.PlayerId);
		if (player == null)
		{
			PlayerTitle = playerEntry!.DisplayName;
			PlayerSubTitle = $"Player not found for Id = {playerEntry.PlayerStatus.PlayerId}";
			return;
		}
		string screenName;
		string otherScreenName;
		player.GetScreenNames(out screenName, out otherScreenName);
		// The title is the screen name, with an entry number when AppendEntryNumIfNeeded adds one.
		// The subtitle names rebuy and re-entry entries, or marks an original entry as rebought
		// when the player's RebuysAddKnockouts is off and RebuyCount is above zero.
		playerEntry.AppendEntryNumIfNeeded(ref screenName);
		PlayerTitle = screenName;
		PlayerEntryType entryType = playerEntry!.EntryType;
		if ((entryType == PlayerEntryType.Rebuy) || (entryType == PlayerEntryType.ReEntry))
		{
			PlayerSubTitle = playerEntry.EntryTypeDisplayString;
		}
		else if (!playerEntry!.PlayerStatus.RebuysAddKnockouts && (playerEntry.EntryType == PlayerEntryType.Entry) && (RebuyCount > 0))
		{
			PlayerSubTitle = PlayerEntry.GetEntryTypeDisplayString(PlayerEntryType.Rebuy);
		}
		else
		{
			PlayerSubTitle = "";
		}
	}

	private void ShowPlayerFinishPosition()
	{
		if (SelectedPlayerEntry == null)
		{
			MinFinishPosition = 0;
			MaxFinishPosition = 0;
			FinishPosition = 0;
			return;
		}
		// The range comes from the other entries of the same player, found in a copy of the game's
		// entries.
		var (min, max) = GetMinMaxFinishPositions(ParentGameData!.PlayerEntries.SafeCopy(), SelectedPlayerEntry);
		MinFinishPosition = min;
		MaxFinishPosition = max;
		FinishPosition = SelectedPlayerEntry!.FinishPosition;
	}

	private void ShowRebuyCount()
	{
		// The rebuy count is hidden and set to zero when the game's RebuysAddKnockouts is set.
		if ((SelectedPlayerEntry == null) || ParentGameData!.RebuysAddKnockouts)
		{
			RebuyCountVisible = false;
			RebuyCount = 0;
		}
		else
		{
			RebuyCountVisible = true;
			RebuyCount = SelectedPlayerEntry.PlayerStatus.RebuyCount;
		}
	}

	private void ShowAddOnCount()
	{
		if (SelectedPlayerEntry == null)
		{
			AddOnCount = 0;
		}
		else
		{
			AddOnCount = SelectedPlayerEntry.PlayerStatus.AddOnCount;
		}
	}

	private void ShowBountyChipCount()
	{
		if (SelectedPlayerEntry == null)
		{
			BountyChipCount = 0;
		}
		else
		{
			BountyChipCount = SelectedPlayerEntry.PlayerStatus.BountyChipCount;
		}
	}

	private void ShowEarlyBird()
	{
		if (SelectedPlayerEntry == null)
		{
			EarlyBird = false;
		}
		else
		{
			EarlyBird = SelectedPlayerEntry.PlayerStatus.ReceivedEarlyBirdBonusChips;
		}
	}

	private void ShowKnockouts()
	{
		if (SelectedPlayerEntry == null)
		{
			Knockouts = "";
			return;
		}
		List<PlayerEntry> playersKnockedOutByThisPlayer = SelectedPlayerEntry!.GetPlayersKnockedOutByThisPlayer(ParentGameData!.PlayerEntries.SafeCopy());
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		foreach (PlayerEntry item in playersKnockedOutByThisPlayer)
		{
			stringBuilder.AppendLine(item.DisplayName);
		}
		// One display name per line; Trim drops the trailing line break, and a player with no
		// knock-outs shows "(none)".
		string str = stringBuilder.ToString().Trim();
		if (str.Length == 0)
			str = "(none)";
		Knockouts = str;
	}

	private void ShowKnockedOutByPlayer()
	{
		KnockedOutByPlayer = SelectedPlayerEntry?.KnockedOutByPlayer;
	}

	private void ShowFinishPositionTitle()
	{
		if (SelectedPlayerEntry == null)
		{
			FinishPositionTitle = "Finish Position";
			return;
		}
		FinishPositionTitle = "Finish Position " + FinishPosition.ToString();
	}

	private void ShowPrizeAmount()
	{
		// With no entry the prize is zero; otherwise the game looks up the prize for the current
		// FinishPosition.
		XDecimal<DecimalParams2> prize = 0;
		int prizeNumber = 0;
		if (SelectedPlayerEntry != null)
		{
			prize = ParentGameData!.GetPrizeForPosition(FinishPosition);
		}
		PrizeLabel = ((prizeNumber == 0) ? "Prize" : ("Prize " + prizeNumber.ToString()));
		PrizeAmount = prize;
	}
}
