/*
 * Edits the results of one finished game. It loads a GameHistoryData into bindable properties,
 * writes user edits back into it, keeps the prize pool figures current, and adds, removes or
 * reorders player entries. The constructor shows an empty state and registers change handlers, and
 * StartEditingGame then loads a game. The _loading flag is raised while values are pushed into
 * properties, so the handlers skip those changes and only user edits reach GameData. Add and
 * delete toggle PlayerActionsEnabled to refuse overlapping calls. Both route through
 * ShowPlayerEntries, which renumbers finish positions, replaces the game's entries, recalculates
 * season standings, schedules a save and refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.ViewModels;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.Views;
using XPokerRef.Models;
using System.Threading.Tasks;

#pragma warning disable XPokerRef
namespace BrameVan.BlindsAreUp.ViewModels.Pages.League;

public class EditGameResultsPageModel : BasePageModel {
	#region Construction, Finalization
	/// <summary>
	/// GameData is still null here, so the Show methods set defaults: a title with no date, a
	/// MinValue date, and money and count properties removed. _loading is still true from its
	/// initializer, so nothing written here reaches a handler's write-back path.
	/// </summary>
	public EditGameResultsPageModel(XPagesViewModel a) {
		_pagesViewModel = a;
		PlayerDatabase = a.BlindsModel.PlayerDatabase;

		PlayerResultsViewModel = new EditPlayerResultsViewModel(PlayerDatabase);

		// Update all displayed values
		UpdatePageTitle();
		ShowGameStarted();
		ShowMoneyAmounts();
		ShowStatusCounts();
		RecalcAllocatedPrizePool();

		// Handlers are registered only after the initial values are shown, so those first
		// assignments never trigger them.
		Bind(nameof(EditGameStartDate), OnEditGameStartDateTimeChanged);
		Bind(nameof(EditGameTitle), OnEditGameTitleChanged);
		Bind(nameof(SelectedPlayerEntry), ShowSelectedPlayerEntry);
		foreach (var propName in MoneyAmountProperties)
			Bind(propName, OnMoneyAmountChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.FinishPosition), OnPlayerFinishPositionChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.RebuyCount), OnPlayerRebuyCountChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.BountyChipCount), OnPlayerStatusCountsChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.AddOnCount), OnPlayerStatusCountsChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.EarlyBird), OnPlayerStatusCountsChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.KnockedOutByPlayer), OnPlayerKnockedOutByPlayerChanged);
		Bind(PlayerResultsViewModel, nameof(PlayerResultsViewModel.PrizeAmount), OnPlayerPrizeAmountChanged);
		EditPlayerEntries.CollectionChanged += EditPlayerEntries_CollectionChanged;

		// From here on, changes to the bound properties count as user edits and are written back
		// to GameData.
		_loading = false;
		ShowSelectedPlayerEntry();
	}
	#endregion

	#region Properties
	/// <summary>
	/// Stays null until StartEditingGame, so handlers that write back check it first and only log
	/// when it is missing.
	/// </summary>
	public GameHistoryData? GameData {
		get; 
		private set; 
	}

	public string PageTitle {
		get => GetString();
		private set => Set(value);
	}

	public DateTime EditGameStartDate {
		get => Get<DateTime>();
		set => Set(value);
	}

	public string EditGameTitle {
		get => GetString();
		set => Set(value);
	}

	public XDecimal2 BuyinAmount {
		get => Get<XDecimal2>();
		set => Set(value);
	}

	public XDecimal2 RebuyAmount {
		get => Get<XDecimal2>();
		set => Set(value);
	}

	public XDecimal2 AddOnAmount {
		get => Get<XDecimal2>();
		set => Set(value);
	}

	public XDecimal2 BountyAmount {
		get => Get<XDecimal2>();
		set => Set(value);
	}

	public bool SubtractBounties {
		get => GetBool();
		set => Set(value);
	}

	public XDecimal2 ExtraAmount {
		get => Get<XDecimal2>();
		set => Set(value);
	}

	public int ExtrasCount {
		get => GetInt();
		set => Set(value);
	}

	public XDecimal2 TableFees {
		get => Get<XDecimal2>();
		set => Set(value);
	}

	public string EmptyPlayerEntriesMessage {
		get => GetString();
		set => Set(value);
	}

	public PlayerEntry? SelectedPlayerEntry {
		get => Get<PlayerEntry?>();
		set => Set(value);
	}

	public bool PlayerEntryVisible {
		get => GetBool();
		private set => Set(value);
	}

	public string NoEntrySelectedMessage {
		get => GetString();
		set => Set(value);
	}

	public bool PlayerActionsEnabled {
		get => GetBool();
		private set => Set(value);
	}

	public bool CanDeletePlayerEntry {
		get => GetBool();
		private set => Set(value);
	}

	public bool SupportAddRebuy {
		get => GetBool();
		private set => Set(value);
	}

	public bool CanAddRebuy {
		get => GetBool();
		private set => Set(value);
	}

	public int EntryCount {
		get => GetInt();
		private set => Set(value);
	}

	public int RebuyCount {
		get => GetInt();
		private set => Set(value);
	}

	public int AddOnCount {
		get => GetInt();
		private set => Set(value);
	}

	public int BountyCount {
		get => GetInt();
		private set => Set(value);
	}

	public XDecimal2 TotalBuyinsAmount {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 TotalRebuysAmount {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 TotalAddOnsAmount {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 TotalBountiesAmount {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 TotalExtrasAmount {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 AvailablePrizePool {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 AllocatedPrizePool {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	public XDecimal2 AvailableAllocatedPrizePoolDifference {
		get => Get<XDecimal2>();
		private set => Set(value);
	}

	/// <summary>
	/// Holds the fields of the selected entry; the handlers registered in the constructor copy its
	/// changes into that entry's PlayerStatus or into GameData.
	/// </summary>
	public readonly EditPlayerResultsViewModel PlayerResultsViewModel;
	public readonly PlayerDatabase PlayerDatabase;

	/// <summary>
	/// Raised after a finish-position edit has re-sorted the entries and recalculated standings.
	/// </summary>
	public event Action? EntryOrderChanged;

	public readonly XCollection<PlayerEntry> EditPlayerEntries = new(true, PlayerEntry.SortTourneyOrder, true);

	/// <summary>
	/// These names must exist on both this model and GameData, because values are copied by name in
	/// both directions, by ShowMoneyAmounts and OnMoneyAmountChanged.
	/// </summary>
	public static string[] MoneyAmountProperties = [
		nameof(BuyinAmount), 
		nameof(RebuyAmount), 
		nameof(AddOnAmount), 
		nameof(BountyAmount), 
		nameof(SubtractBounties), 
		nameof(ExtraAmount), 
		nameof(ExtrasCount), 
		nameof(TableFees), 
	];

	/// <summary>
	/// These counts are only read from GameData and never written back; they change when player
	/// status edits make GameData recount.
	/// </summary>
	public static string[] StatusCountProperties = [
		nameof(EntryCount), 
		nameof(RebuyCount), 
		nameof(AddOnCount), 
		nameof(BountyCount), 
	];
	#endregion

	#region Operations
	/// <summary>
	/// GameData is assigned first because every display method reads it. Player actions stay
	/// disabled until loading finishes, even when loading fails and the catch logs the exception.
	/// </summary>
	public void StartEditingGame(GameHistoryData gameData) {
		GameData = gameData;
		_loading = true;
		try {
			PlayerActionsEnabled = false;
			UpdatePageTitle();
			ShowGameStarted();
			ShowMoneyAmounts();
			ShowStatusCounts();
			RecalcAllocatedPrizePool();

			// A null game clears the title, the message and the list, and then returns; the
			// finally block still clears _loading and re-enables player actions.
			if(!XLog.AssertNotNull(GameData, nameof(GameData), nameof(StartEditingGame))) {
				EditGameTitle = "";
				EmptyPlayerEntriesMessage = "";
				EditPlayerEntries.Clear();
				return;
			}

			EditGameTitle = GameData.GameTitle;
			EditPlayerEntries.Update(GameData.PlayerEntries.SafeCopy());
			EmptyPlayerEntriesMessage = "No Players!";
			SelectedPlayerEntry = null;
			// Whether rebuys count as knockouts comes from the game, and it decides whether a
			// rebuy can be added at all.
			SupportAddRebuy = GameData.RebuysAddKnockouts;
		}catch(Exception ex) {
			XLog.Error(ex);
		}finally {
			_loading = false;
			PlayerActionsEnabled = true;
		}

		// Must happen outside the above try
		try {
			if(EditPlayerEntries.Count > 0) {
				// Selects the first entry after a 100 ms delay, posted to the UI thread. By then
				// _loading is false, so the selection change fills the player editor.
				PostToUIThreadDelayed(() => {
					SelectedPlayerEntry = EditPlayerEntries[0];
				}, 100);
			}
		}catch(Exception ex) {
			XLog.Error(ex);
		}
	}

	public void EndEditingGame() {
	}

	/// <summary>
	/// Removes the game from the current season through the league manager, then leaves the page.
	/// </summary>
	public async Task DeleteGameFromSeasonAsync() {
		await _pagesViewModel.LeagueManager.DeleteGameFromCurrentSeasonAsync(GameData);
		_pagesViewModel.NavigateBack();
	}

	/// <summary>
	/// Adds a new entry for the player, or a re-entry or rebuy when the player already has one, and
	/// returns the entry. It returns null when the argument check fails, when actions are already
	/// disabled, or when an exception occurs; the exception is logged and shown to the user.
	/// </summary>
	public async Task<PlayerEntry?> AddPlayerEntryAsync(Player player, bool rebuy = false) {
		if(!XLog.AssertArgumentNotNull(player, nameof(player), nameof(AddPlayerEntryAsync)))
			return null;
		if(!XLog.Assert(PlayerActionsEnabled, nameof(PlayerActionsEnabled) + " (" + nameof(AddPlayerEntryAsync) + ")", nameof(AddPlayerEntryAsync)))
			return null;
		PlayerActionsEnabled = false;
		try {
			#pragma warning disable XPokerDesigner
			// Waits for any running standings recalculation before reading and changing the
			// entries.
			await GameData!.ParentSeason!.WaitForRecalcToFinish();
			var playerEntries = EditPlayerEntries.OwnSafeCopy();
			var playerEntry = playerEntries.FirstOrDefault(entry=>entry.PlayerStatus.PlayerId == player.PlayerId);
			var inserterIndex = playerEntries.IndexOf(SelectedPlayerEntry!);
			var index = -1;
			PlayerEntry newEntry;
			if(playerEntry is not null) {
				var status = playerEntry.PlayerStatus;
				// Each added entry is counted as already knocked out. For example, a player with 1
				// entry and KnockoutCount 0 (still in) gets 1, and after AddEntry the count is 2
				// for 2 entries. A rebuy raises the count only when rebuys count as knockouts.
				if(rebuy) {
					if(status.IsInTournament && GameData!.RebuysAddKnockouts)
						status.KnockoutCount++;
					status.AddRebuy(DateTime.MinValue);
					if(GameData!.RebuysAddKnockouts) {
						status.LatestEntry!.EntryType = PlayerEntryType.Rebuy;
						status.KnockoutCount++;
					}
				}else {
					if(status.IsInTournament)
						status.KnockoutCount++;
					status.AddEntry(DateTime.MinValue);
					status.KnockoutCount++;
				}
				newEntry = status.LatestEntry!;
				// The entry goes just after the selected entry, but never after the player's
				// existing entry in list order. If the selection is not found, inserterIndex is -1
				// and the target becomes 0.
				index = Math.Min(inserterIndex+1, playerEntries.IndexOf(playerEntry));
			}else {
				// A first-time player gets a fresh status with one entry, already marked as
				// knocked out.
				var status = new PlayerStatus(player.DisplayName, player.PlayerId, player, GameData!.RebuysAddKnockouts, GameData!.ParentSeason);
				status.AddEntry(DateTime.MinValue);
				status.KnockoutCount = 1;
				newEntry = status.LatestEntry!;
				index = inserterIndex+1;
			}
			// An index past the end of the list appends the entry instead.
			if(index >= 0 && index < playerEntries.Count)
				playerEntries.Insert(index, newEntry);
			else
				playerEntries.Add(newEntry);

			// List order becomes finish order: ShowPlayerEntries numbers positions 1..n in this
			// order.
			await ShowPlayerEntries(playerEntries);

			return newEntry;
			#pragma warning restore XPokerDesigner
		}catch(Exception ex) {
			XLog.Error(ex);
			await XMessageBox.ShowErrorMessageAsync(ex);
		}finally {
			PlayerActionsEnabled = true;
		}
		return null;
	}

	/// <summary>
	/// Returns the entry now at the deleted entry's index, clamped into the shorter list, so the
	/// caller can move the selection to a neighbour. For example, deleting index 3 of 4 entries
	/// returns index 2; an empty result returns null.
	/// </summary>
	public async Task<PlayerEntry?> DeletePlayerEntryAsync(PlayerEntry playerEntry) {
		if(!XLog.AssertArgumentNotNull(playerEntry, nameof(playerEntry), nameof(DeletePlayerEntryAsync)))
			return null;
		if(!XLog.Assert(PlayerActionsEnabled, nameof(PlayerActionsEnabled) + " (" + nameof(DeletePlayerEntryAsync) + ")", nameof(DeletePlayerEntryAsync)))
			return null;
		// The index is looked up before actions are disabled, so a missing entry returns early and
		// leaves PlayerActionsEnabled untouched.
		var playerEntries = EditPlayerEntries.SafeCopy();
		var index = playerEntries.IndexOf(playerEntry);
		if(!XLog.Assert(index != -1, "index != -1", nameof(DeletePlayerEntryAsync)))
			return null;
		PlayerActionsEnabled = false;
		try {
			// Statuses are collected from the list before the entry is removed, so this player's
			// status is still among them when the list is rebuilt.
			var playerStatusList = PlayerStatus.GetPlayerStatusList(playerEntries);
			var status = playerEntry.PlayerStatus;
			var type = playerEntry.EntryType;
			if(type == PlayerEntryType.Entry || type == PlayerEntryType.ReEntry)
				status.RemoveEntry();
			else if(type == PlayerEntryType.Rebuy)
				status.RemoveRebuy();
			// Keeps the knockout count no higher than the remaining entries.
			if(status.TotalEntryCount < status.KnockoutCount)
				status.RemoveKnockout();
			#pragma warning disable XPokerDesigner
			// The list is rebuilt from every status, and only entries that have entered the
			// tournament are kept.
			var newEntries = PlayerEntry.GetPlayerEntryList(playerStatusList, true).Where(entry=>entry.HasEnteredTournament).ToList();
			await ShowPlayerEntries(newEntries);

			if(index < 0)
				index = 0;
			if(index >= newEntries.Count)
				index = newEntries.Count - 1;
			if(index >= 0 && index < newEntries.Count)
				return newEntries[index];
			else
				return null;
			#pragma warning restore XPokerDesigner
		}catch(Exception ex){
			XLog.Error(ex);
			return null;
		}finally{
			PlayerActionsEnabled = true;
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// The order matters. Positions are renumbered before GameData stores the entries, standings
	/// are recalculated before the save is scheduled, and the visible list is updated last. The
	/// reentrancy check only logs.
	/// </summary>
	private async Task ShowPlayerEntries(IReadOnlyList<PlayerEntry> playerEntries) {
		XLog.Assert(!_inShowPlayerEntries, $"!{nameof(_inShowPlayerEntries)}", nameof(ShowPlayerEntries));
		_inShowPlayerEntries = true;
		try {
			RenumberFinishPositions(playerEntries);
			#pragma warning disable XPokerDesigner
			GameData!.ReplaceEntries(playerEntries);
			GameData!.LastUpdated = DateTime.Now;
			await GameData.ParentSeason!.RecalculateStandings();
			SaveSeasonDelayed();
			EditPlayerEntries.Update(playerEntries);
			#pragma warning restore XPokerDesigner
		}finally {
			_inShowPlayerEntries = false;
		}
	}

	/// <summary>
	/// Assigns 1, 2, 3, … in list order, so earlier entries finish better.
	/// </summary>
	private void RenumberFinishPositions(IReadOnlyList<PlayerEntry> playerEntries) {
		var finishPos = 1;
		foreach(var playerEntry in playerEntries) {
			playerEntry.FinishPosition = finishPos;
			finishPos++;
		}
	}

	private void UpdatePageTitle() {
		if(GameData is null)
			PageTitle = "Edit Game Results";
		else
			PageTitle = "Edit Game Results - " + GameData.GameStarted.ToShortDateString();
	}

	/// <summary>
	/// Only the date is shown; OnEditGameStartDateTimeChanged adds back the stored time of day.
	/// </summary>
	private void ShowGameStarted() {
		if(GameData is null)
			EditGameStartDate = DateTime.MinValue.Date;
		else {
			var gameStarted = GameData.GameStarted;
			EditGameStartDate = gameStarted.Date;
		}
	}

	/// <summary>
	/// Without a game, the properties are removed rather than zeroed.
	/// </summary>
	void ShowMoneyAmounts() {
		foreach(var prop in MoneyAmountProperties) {
			if(GameData is null)
				RemoveProperty(prop);
			else {
				var value = GameData.GetProperty(prop);
				SetProperty(prop, value);
			}
		}
	}

	/// <summary>
	/// The counts feed the money totals, so those totals are recomputed each time.
	/// </summary>
	void ShowStatusCounts() {
		foreach(var prop in StatusCountProperties) {
			if(GameData is null)
				RemoveProperty(prop);
			else {
				var value = GameData.GetProperty(prop);
				SetProperty(prop, value);
			}
		}
		RecalcTotalAmounts();
	}

	/// <summary>
	/// For example, a buy-in of 20 with 10 entries gives 200. The bounty total is negated when
	/// SubtractBounties is set.
	/// </summary>
	void RecalcTotalAmounts() {
		TotalBuyinsAmount = BuyinAmount * EntryCount;
		TotalRebuysAmount = RebuyAmount * RebuyCount;
		TotalAddOnsAmount = AddOnAmount * AddOnCount;
		TotalBountiesAmount = BountyAmount * BountyCount * (SubtractBounties ? -1 : 1);
		TotalExtrasAmount = ExtraAmount * ExtrasCount;
		RecalcAvailablePrizePool();
	}

	/// <summary>
	/// For example, 200 buy-ins + 40 rebuys + 30 add-ons + 0 extras − 10 fees = 260. With
	/// SubtractBounties and 8 bounties of 5, the −40 total gives 220. Without SubtractBounties,
	/// bounties are left out of the pool entirely.
	/// </summary>
	private void RecalcAvailablePrizePool() {
		XDecimal2 pool =
			TotalBuyinsAmount
			+ TotalRebuysAmount
			+ TotalAddOnsAmount
			+ TotalExtrasAmount
			- TableFees;
		if(SubtractBounties)
			pool += TotalBountiesAmount;
		AvailablePrizePool = pool;
		// A positive difference means part of the pool has not yet been given out as prizes.
		AvailableAllocatedPrizePoolDifference = AvailablePrizePool - AllocatedPrizePool;
	}

	/// <summary>
	/// Sums the prize list and stores the total back into GameData.PrizePool; with no game, the
	/// allocated pool is 0.
	/// </summary>
	private void RecalcAllocatedPrizePool() {
		XDecimal2 pool = 0;
		try {
			if(GameData is not null) {
				pool = GameData.PrizeList.Sum();
				GameData.PrizePool = pool;
			}
		}catch(Exception ex) {
			XLog.Error(ex);
		}
		AllocatedPrizePool = pool;
		AvailableAllocatedPrizePoolDifference = AvailablePrizePool - AllocatedPrizePool;
	}

	private void EditPlayerEntries_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
		// Only the prompt depends on emptiness; the counts are refreshed only outside loading.
		NoEntrySelectedMessage = EditPlayerEntries.Count == 0 ? "Add an Entry\nto get started" : "Select or Add\nan Entry";
		if(!_loading)
			ShowStatusCounts();
	}

	/// <summary>
	/// Raises _loading while the editor is filled, so the player handlers ignore those values, and
	/// always leaves _loading false afterwards. Delete and rebuy are offered only on a player's
	/// latest entry.
	/// </summary>
	public void ShowSelectedPlayerEntry() {
		_loading = true;
		var playerEntry = SelectedPlayerEntry;
		PlayerResultsViewModel.ShowPlayerEntry(GameData, playerEntry);
		PlayerEntryVisible = playerEntry is not null;
		CanDeletePlayerEntry = playerEntry is not null && playerEntry.IsLatestEntry;
		CanAddRebuy = playerEntry is not null && playerEntry.IsLatestEntry;
		_loading = false;
	}

	/// <summary>
	/// Marks the season dirty and asks the league manager for a deferred save. Without a game or
	/// season, it logs and does nothing.
	/// </summary>
	void SaveSeasonDelayed() {
		if(!XLog.AssertNotNull(GameData, nameof(GameData), "SaveSeasonDelayed"))
			return;
		#pragma warning disable XPokerDesigner
		if(!XLog.AssertNotNull(GameData.ParentSeason, "GameData.ParentSeason", "SaveSeasonDelayed"))
			return;
		GameData.ParentSeason.NeedSave = true;
		_pagesViewModel.LeagueManager.SaveCurrentLeagueAndSeasonsDelayed();
		#pragma warning restore XPokerDesigner
	}

	/// <summary>
	/// OriginalGameStarted is recorded only once, while it is still MinValue. The new date keeps
	/// the old time of day, so a 19:30 game moved to another day stays at 19:30. Season games are
	/// re-sorted because date order may change.
	/// </summary>
	void OnEditGameStartDateTimeChanged() {
		if(_loading)
			return;
		#pragma warning disable XPokerDesigner
		if(!XLog.AssertNotNull(GameData?.ParentSeason, "GameData?.ParentSeason", nameof(OnEditGameStartDateTimeChanged)))
			return;
		if(GameData!.OriginalGameStarted == DateTime.MinValue)
			GameData.OriginalGameStarted = GameData.GameStarted;
		GameData.GameStarted = EditGameStartDate.Date + GameData.GameStarted.TimeOfDay;
		GameData.LastUpdated = DateTime.Now;
		_pagesViewModel.LeaguePageModel!.SeasonGames.Sort();
		UpdatePageTitle();
		#pragma warning restore XPokerDesigner
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}

	void OnEditGameTitleChanged() {
		if(_loading)
			return;
		#pragma warning disable XPokerDesigner
		if(!XLog.AssertNotNull(GameData?.ParentSeason, "GameData?.ParentSeason", nameof(OnEditGameTitleChanged)))
			return;
		GameData!.GameTitle = EditGameTitle;
		#pragma warning restore XPokerDesigner
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}

	/// <summary>
	/// Copies every money property back, not just the changed one, and then recomputes all totals.
	/// </summary>
	void OnMoneyAmountChanged() {
		if(_loading)
			return;
		if(!XLog.AssertNotNull(GameData, nameof(GameData), "OnMoneyAmountChanged"))
			return;
		foreach(var prop in MoneyAmountProperties) {
			var value = GetProperty(prop);
			GameData.SetProperty(prop, value);
		}
		RecalcTotalAmounts();
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}

	/// <summary>
	/// async void, so every failure is caught and logged here. The requested position is clamped to
	/// the range allowed for this entry. If it ends up unchanged, the old value is posted back to
	/// the editor, which undoes an out-of-range input.
	/// </summary>
	async void OnPlayerFinishPositionChanged() {
		if(_loading)
			return;
		try {
			var playerEntries = EditPlayerEntries.SafeCopy();
			var playerEntry = SelectedPlayerEntry;
			if(!XLog.AssertNotNull(playerEntry, nameof(playerEntry), nameof(OnPlayerFinishPositionChanged)))
				return;
			if(!XLog.Assert(playerEntries.Contains(playerEntry), nameof(playerEntry), nameof(OnPlayerFinishPositionChanged)))
				return;
			var oldFinishPos = playerEntry.FinishPosition;
			var newFinishPos = PlayerResultsViewModel.FinishPosition;
			var range = EditPlayerResultsViewModel.GetMinMaxFinishPositions(playerEntries, playerEntry!);
			var minFinishPos = range.Item1;
			var maxFinishPos = range.Item2;
			if(newFinishPos > maxFinishPos)
				newFinishPos = maxFinishPos;
			if(newFinishPos < minFinishPos)
				newFinishPos = minFinishPos;
			if(oldFinishPos == newFinishPos) {
				PostToUIThread(() => {
					PlayerResultsViewModel.FinishPosition = oldFinishPos;
				});
				return;
			}
			if(!XLog.Assert(newFinishPos >= 1, nameof(newFinishPos)+" >= 1", nameof(OnPlayerFinishPositionChanged)))
				newFinishPos = 1;
			if(!XLog.Assert(newFinishPos <= playerEntries.Count, nameof(newFinishPos)+" <= "+nameof(playerEntries)+".Count", nameof(OnPlayerFinishPositionChanged)))
				newFinishPos = playerEntries.Count;
			// The moved entry takes the new position, and the others fill the remaining ones in
			// order, skipping it. For example, moving position 1 to 3 among 4 gives old 2→1, old
			// 3→2, old 4→4. This assumes positions are unique, so only one entry matches
			// oldFinishPos.
			var ord = 1;
			for(var i = 0; i < playerEntries.Count; i++) {
				var pe = playerEntries[i];
				if(pe.FinishPosition == oldFinishPos) {
					pe.FinishPosition = newFinishPos;
				}else {
					if(ord == newFinishPos)
						ord++;
					pe.FinishPosition = ord;
					ord++;
				}
			}
			// Both lists are re-sorted by the new positions, and prizes are reassigned because
			// they follow finish position.
			EditPlayerEntries.Sort();
			#pragma warning disable XPokerDesigner
			GameData!.PlayerEntries.Sort();
			GameData!.UpdatePlayerEntryPrizeAmounts();
			GameData!.LastUpdated = DateTime.Now;
			await GameData.ParentSeason!.RecalculateStandings();
			#pragma warning restore XPokerDesigner
			EntryOrderChanged?.Invoke();
			GameData!.NotifyPlayerEntriesOrderChanged();
			// Mark the season as needing to be saved
			SaveSeasonDelayed();
			// Shows the clamped position when it differs from what was typed.
			if(PlayerResultsViewModel.FinishPosition != newFinishPos)
				PostToUIThread(() => {
					PlayerResultsViewModel.FinishPosition = newFinishPos;
				});
		}catch(Exception ex) {
			XLog.Error(ex);
		}
	}

	/// <summary>
	/// Applies the new rebuy count to the player's status, then has GameData recount the totals and
	/// shows the results.
	/// </summary>
	void OnPlayerRebuyCountChanged() {
		if(_loading)
			return;
		var playerEntry = SelectedPlayerEntry;
		if(!XLog.AssertNotNull(playerEntry, nameof(playerEntry), nameof(OnPlayerRebuyCountChanged)))
			return;
		#pragma warning disable XPokerDesigner
		var status = playerEntry!.PlayerStatus;
		#pragma warning restore XPokerDesigner
		status.SetRebuyCount(PlayerResultsViewModel.RebuyCount);
		GameData!.UpdateStatusCounts();
		ShowStatusCounts();
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}

	/// <summary>
	/// Serves three editor fields and copies all three on every change.
	/// </summary>
	void OnPlayerStatusCountsChanged() {
		if(_loading)
			return;
		var playerEntry = SelectedPlayerEntry;
		if(!XLog.AssertNotNull(playerEntry, nameof(playerEntry), nameof(OnPlayerStatusCountsChanged)))
			return;
		#pragma warning disable XPokerDesigner
		var status = playerEntry!.PlayerStatus;
		#pragma warning restore XPokerDesigner
		status.BountyChipCount = PlayerResultsViewModel.BountyChipCount;
		status.AddOnCount = PlayerResultsViewModel.AddOnCount;
		status.ReceivedEarlyBirdBonusChips = PlayerResultsViewModel.EarlyBird;
		GameData!.UpdateStatusCounts();
		ShowStatusCounts();
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}

	/// <summary>
	/// Affects only this entry, so no totals are recomputed.
	/// </summary>
	void OnPlayerKnockedOutByPlayerChanged() {
		if(_loading)
			return;
		var playerEntry = SelectedPlayerEntry;
		if(!XLog.AssertNotNull(playerEntry, nameof(playerEntry), nameof(OnPlayerKnockedOutByPlayerChanged)))
			return;
		playerEntry!.KnockedOutByPlayer = PlayerResultsViewModel.KnockedOutByPlayer;
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}

	/// <summary>
	/// Prizes are stored by finish position, not by player: position p uses PrizeList[p−1]. The
	/// list is padded with zeros when too short, so position 5 with 3 prizes adds two zeros and
	/// then sets index 4.
	/// </summary>
	void OnPlayerPrizeAmountChanged() {
		if(_loading)
			return;
		var playerEntry = SelectedPlayerEntry;
		if(!XLog.AssertNotNull(playerEntry, nameof(playerEntry), nameof(OnPlayerPrizeAmountChanged)))
			return;
		var finishPos = PlayerResultsViewModel.FinishPosition;
		var prizeAmount = PlayerResultsViewModel.PrizeAmount;
		if(!XLog.Assert(finishPos >= 1, $"Invalid finish position {finishPos}", nameof(OnPlayerPrizeAmountChanged)))
			return;
		if(GameData!.PrizeList.Count < finishPos) {	// Make sure the prize list is at least as long as the finish position
			do {
				GameData.PrizeList.Add(0);
			}while(GameData.PrizeList.Count < finishPos);
		}
		GameData.PrizeList[finishPos-1] = prizeAmount;
		// Pushes the prize list to the entries, then refreshes the allocated pool and its
		// difference.
		GameData.UpdatePlayerEntryPrizeAmounts();
		RecalcAllocatedPrizePool();
		// Mark the season as needing to be saved
		SaveSeasonDelayed();
	}
	#endregion

	#region Private Data
	readonly XPagesViewModel _pagesViewModel;
	/// <summary>
	/// Starts true, so handlers ignore values set during construction.
	/// </summary>
	bool _loading = true;
	/// <summary>
	/// Marks that ShowPlayerEntries is running; a reentry is only logged, not prevented.
	/// </summary>
	bool _inShowPlayerEntries = false;
	#endregion
}
