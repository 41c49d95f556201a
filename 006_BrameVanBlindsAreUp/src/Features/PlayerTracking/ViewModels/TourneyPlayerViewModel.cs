using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;

/// <summary>
/// The TourneyPlayerViewModel supports the Player Tracking View.
/// It can be configured for one specific tracking operation, or for any action.
/// It handles all the logic for defining which options for Add and Undo are
/// available and their associated checkbox values.
/// </summary>
public class TourneyPlayerViewModel : XObject
{
	#region Fields
	
	
	// The tournament model
	private readonly GameStatusModel _gameStatus;
	
	// One row data object for each Tracking Action: Player, EarlyBird, Bounty, Rebuy, AddOn, KO
	private readonly TourneyPlayerViewRowData _rowPlayers;
	private readonly TourneyPlayerViewRowData _rowEarlyBird;
	private readonly TourneyPlayerViewRowData _rowRebuys;
	private readonly TourneyPlayerViewRowData _rowAddOns;
	private readonly TourneyPlayerViewRowData _rowBounties;
	private readonly TourneyPlayerViewRowData _rowKnockouts;
	
	// The selected player and their status
	private Player _selectedPlayer;
	private PlayerStatus _selectedPlayerStatus;
	
	// True until the first update has been completed
	private bool _firstUpdate;
	
	// Prevent recursive updates
	private bool _updating;
	
	// Mechanism to detect when the KOBY person (knocked-out-by) has changed 
	private PlayerEntry _savePlayerKnockedOut;

	// A collection of player flags, for binding in the Player Flags list
	public readonly XCollection<int> PlayerActiveFlags = new XCollection<int>(true);
	
	// A list of all rows, for easy access as needed
	public readonly List<TourneyPlayerViewRowData> AllRowData = [];
	
	// A collection of all the selected Actions from the user
	public readonly XCollection<PlayerTrackingOp> SelectedActions = new XCollection<PlayerTrackingOp>(true);
	#endregion
	
	
	public TourneyPlayerViewModel(GameStatusModel gameStatus)
	{
		_gameStatus = gameStatus;

		SelectedPlayerEntry = null;
		NoSelectionMessageVisible = false;
		NoSelectionMessage = "Select a player";

		ShowUndoOptionsVisible = false;
		ShowUndoOptionsChecked = false;
		
		ReEntryVisible = false;
		ReEntryEnabled = false;
		ReEntryChecked = false;

		_rowPlayers = CreateRow(PlayerTrackingAction.ActionPlayer); 
		// Only the early-bird row is created with forceFirstUpdateTrue.
		_rowEarlyBird = CreateRow(PlayerTrackingAction.ActionEarlyBird, true);
		_rowBounties = CreateRow(PlayerTrackingAction.ActionBounty);
		_rowRebuys = CreateRow(PlayerTrackingAction.ActionRebuy);
		_rowAddOns = CreateRow(PlayerTrackingAction.ActionAddOn);
		_rowKnockouts = CreateRow(PlayerTrackingAction.ActionKnockout);

		Bind(nameof(ShowPlayerFlags), UpdatePlayerFlags);
		// Flags are bound before OnSelectedPlayerEntryChanged, so for the same property the flag
		// list is refreshed first.
		BindAndRunNow(nameof(SelectedPlayerEntry), UpdatePlayerFlags);
		
		Bind(nameof(ReEntryChecked), OnReEntryCheckedChanged);
		
		// Run now so the display name, message and rows match the null selection from the start.
		BindAndRunNow(nameof(SelectedPlayerEntry), OnSelectedPlayerEntryChanged);
		Bind(nameof(ShowUndoOptionsChecked), UpdateRows);
		Bind(nameof(KnockedOutByPlayer), UpdateBountyTransferMessage); 
		
		// Seating section: refresh when seating is enabled/disabled or the next free seat changes
		Bind(Seating, nameof(SeatingModel.SeatingEnabled), UpdateSeatingSection);
		Bind(Seating, nameof(SeatingModel.NextFreeSeat), UpdateSeatingSection);
	}

	// The seating model, for the View binding (same instance as _gameStatus.Seating)
	public SeatingModel Seating => _gameStatus.Seating;


	#region Public Properties
	
	public PlayerEntry SelectedPlayerEntry
	{
		get => Get<PlayerEntry>(null);
		set => Set(value);
	}


	public bool SelectedPlayerEntryIsWinner => SelectedPlayerEntry is { FinishPosition: 1 };

	public bool IsConfiguredForSingleTrackingOp { get; private set; }
	public bool IsConfiguredForAnyAction => !IsConfiguredForSingleTrackingOp;
	private PlayerTrackingOp? SingleTrackingOp { get; set; }

	public string SelectedPlayerDisplayName { get => GetString(""); private set => Set(value); } 
	public bool ShowPlayerFlags { get => GetBool(); set => Set(value); }
	public bool PlayerFlagsVisible { get => GetBool(); set => Set(value); }
	public bool NoSelectionMessageVisible { get => GetBool(); private set => Set(value); }
	public string NoSelectionMessage { get => GetString(""); private set => Set(value); }
	
	public bool PlayerStatusMessageVisible { get => GetBool(); private set => Set(value); }
	public string PlayerStatusMessage { get => GetString(""); set => Set(value); }
	
	// Seating section. Hidden unless seating is enabled and the latest entry of a player is selected.
	public bool SeatingSectionVisible { get => GetBool(); private set => Set(value); }
	public bool SeatingSectionEnabled { get => GetBool(); private set => Set(value); }
	public bool HasSeatingAction { get => GetBool(); private set => Set(value); }
	public string SeatInfoText { get => GetString(""); set => Set(value); }

	// The status of the selected player's seat
	public SeatStatus GetSelectedPlayerSeatStatus()
		=> Seating.GetSeatStatus(SelectedPlayerEntry?.PlayerStatus);

	// True when the seating action text is a leave-seat action
	public bool SeatingActionIsLeaveSeat => SeatingModel.IsLeaveActionText(SeatInfoText);

	// True when the seating action is "Take Next Random Seat"
	public bool SeatingActionIsTakeNextRandomSeat => SeatInfoText.Contains("Take Next Random Seat");


	public bool ReEntryVisible { get => GetBool(); private set => Set(value); }
	public bool ReEntryEnabled { get => GetBool(); private set => Set(value); }
	public bool ReEntryChecked { get => GetBool(); set => Set(value); }

	// KBY = Knocked out by
	public bool KnockedOutByEnabled { get => GetBool(); private set => Set(value); }
	public Player KnockedOutByPlayer { get => Get<Player>(null); set => Set(value); }
	public string BountyTransferMessage { get => GetString(""); set => Set(value); }

	public bool ShowUndoOptionsVisible { get => GetBool(); private set => Set(value); }
	public bool ShowUndoOptionsChecked { get => GetBool(); set => Set(value); }

	/// <summary>
	/// True when a specific (non-latest) entry is selected, so the user can jump to the latest entry.
	/// </summary>
	public bool GotoLatestEntryVisible { get => GetBool(); private set => Set(value); }

	public void OnGotoLatestEntryClicked() => GotoLatestEntryRequested.Invoke();
	public event Action GotoLatestEntryRequested;

	public bool AddUndoHeadersGoneWhenNotVisible { get => GetBool(); private set => Set(value); }
	public bool ShowHeaderAdd { get => GetBool(); private set => Set(value); }
	public bool ShowHeaderUndo { get => GetBool(); private set => Set(value); }

	public bool ShowEntryAndSeatTimes { get => GetBool(); private set => Set(value); }
	public string EntryAndSeatTimesText { get => GetString(""); private set => Set(value); }

	#endregion

	
	public void ConfigureForTrackingOp(PlayerTrackingOp? trackingOp)  
	{ 
		IsConfiguredForSingleTrackingOp = trackingOp.HasValue;
		SingleTrackingOp = trackingOp;
		// The next UpdateRows counts as the first update again, so the early-bird auto-tick can
		// apply after each reconfiguration.
		_firstUpdate = true;
	}


	public void Update() => OnSelectedPlayerEntryChanged();


	public void UpdateNoSelectionMessage(bool TournamentIsRunning) 
	{ 
		if( TournamentIsRunning )
		{
			NoSelectionMessage = "Select a single player\nor\nTick multiple players\n\nPress and hold a player's name\nto tick/untick all";
			return;
		}

		NoSelectionMessage = "Select a player";
	}


	public List<Player> GetPlayersRemainingInTournament() => _gameStatus.GetPlayersRemainingInTournament();
	public List<Player> GetAllPlayersWhoEnteredTournament() => _gameStatus.GetAllPlayersWhoEnteredTournament();
	public IReadOnlyCollection<PlayerEntry> GetAllEntries() => _gameStatus.PlayerEntries.SafeCopy();

	
	public bool HasSelectedAction(bool isAdd, PlayerTrackingType playerTrackingType) => SelectedActions.Any(op => op.IsAdd == isAdd && op.PlayerTrackingType == playerTrackingType );

	/// <summary>
	/// True when any selected action involves a seat: a player, a knockout or a rebuy.
	/// </summary>
	public bool HasSeatingRelatedAction()
		=> SelectedActions.Any(op
			=> op.PlayerTrackingType == PlayerTrackingType.Player
			|| op.PlayerTrackingType == PlayerTrackingType.Knockout
			|| op.PlayerTrackingType == PlayerTrackingType.Rebuy);

	
	// Call this from any View code that needs to save the PlayerEntries
	public async Task<bool> SavePlayerEntriesAsync() 
	{
		try 
		{ 
			await _gameStatus.SaveGameStatusAsync(); 
			return true; 
		}
		catch(Exception e) 
		{ 
			XLog.Error(e); 
			return false; 
		}
	}
	
	
	public void TogglePlayerFlag(int index)
	{
		Player Player = SelectedPlayerEntry?.PlayerStatus?.GetPlayer();
		
		if( Player == null ) return;
		
		// IsEditing wraps the flag toggle so the Player is marked as being edited while Flags
		// changes.
		Player.IsEditing = true;
		if( Player.Flags.Contains(index) ) 
		{
			Player.Flags.Remove(index);
		}
		else 
		{
			Player.Flags.Add(index);
		}
		Player.IsEditing = false;
	}

	
	
	private void UpdatePlayerFlags()
	{
		PlayerFlagsVisible = (SelectedPlayerEntry != null) && ShowPlayerFlags;

		Player Player = SelectedPlayerEntry?.PlayerStatus?.GetPlayer();
		
		if( Player == null )
		{
			PlayerActiveFlags.Clear();
			return;
		}
		
		// Replace all active player flags with the player's flags
		PlayerActiveFlags.ReplaceAll(Player.Flags.SafeCopy());
	}


	private void OnSelectedPlayerEntryChanged()
	{
		// Use only the first line of the player's display name
		string p = SelectedPlayerEntry?.PlayerStatus?.GetPlayer()?.ScreenDisplayName ?? "";
		// For the name "A\nB" this gives "A". An empty name gives "".
		p = p.Split('\n')[0];
		SelectedPlayerDisplayName = p;      
 
		// Set NoSelectionMessageVisible (but the message itself is set as when the Tournament Status changes)
		NoSelectionMessageVisible = SelectedPlayerEntry == null;

		// Show the undo options only when configured for any action and the latest entry is selected
		ShowUndoOptionsVisible = IsConfiguredForAnyAction && SelectedPlayerEntry != null && SelectedPlayerEntry.IsLatestEntry;

		// For any non-latest entry, offer to jump to the latest entry
		GotoLatestEntryVisible = SelectedPlayerEntry != null && !SelectedPlayerEntry.IsLatestEntry;

		// The rows are rebuilt before the flag and seat-time bindings are moved. UpdateRows does
		// not depend on those bindings.
		UpdateRows();

		// Plumbing to detect changes to Player Flags
		if( _selectedPlayer != null )
			_selectedPlayer.Flags.CollectionChanged -= PlayerFlags_CollectionChanged;

		// Plumbing to detect changes to Player Flags
		_selectedPlayer = SelectedPlayerEntry?.PlayerStatus?.GetPlayer();
		if( _selectedPlayer != null )
			_selectedPlayer.Flags.CollectionChanged += PlayerFlags_CollectionChanged;
	
		// Plumbing to detect when the seat time of the selected player changes
		if (_selectedPlayerStatus != null)
			UnbindFromSource(_selectedPlayerStatus, null);

		_selectedPlayerStatus = SelectedPlayerEntry?.PlayerStatus;
		if (_selectedPlayerStatus != null)
			Bind(_selectedPlayerStatus, nameof(PlayerStatus.SeatTimeUtc), UpdateEntryAndSeatTimeText);

		UpdateEntryAndSeatTimeText();
	}

	/// <summary>
	/// Builds the EntryAndSeatTimes_Section text.
	/// Responsible for getting times off PlayerEntry and PlayerStatus (seat)
	/// and putting into a multi-line string
	/// </summary>
	private void UpdateEntryAndSeatTimeText()
	{
		DateTime entryTimeUtc = SelectedPlayerEntry?.EntryTimeUtc ?? DateTime.MinValue;
		
		// DateTime.MinValue marks an unset entry time. A null SelectedPlayerEntry also falls back
		// to MinValue here, so the EntryType read is only reached when an entry exists.
		if(entryTimeUtc == DateTime.MinValue || SelectedPlayerEntry.EntryType == PlayerEntryType.None)
		{
			ShowEntryAndSeatTimes = false;
			EntryAndSeatTimesText = string.Empty;
			return;
		}
		
		// EntryTimeUtc has a value and the entry is in the tournament
		
		PlayerStatus playerStatus = SelectedPlayerEntry.PlayerStatus;
		
		// Add the entry time to the string
		
		DateTime entryTimeLocal = entryTimeUtc.ToLocalTime();
		
		string s;
		
		// If the PlayerEntry has been established as a rebuy, or rebuys don't add knockouts
		// and the current count of rebuys is greater than zero, show the description as a rebuy.
		if( SelectedPlayerEntry.EntryType == PlayerEntryType.Rebuy || ( playerStatus != null && !playerStatus.RebuysAddKnockouts && playerStatus.RebuyCount > 0 ) )
			s = "Rebuy Time: " + entryTimeLocal.ToLongTimeString();

		else if( SelectedPlayerEntry.EntryType == PlayerEntryType.ReEntry )
			s = "Re-Entry Time: " + entryTimeLocal.ToLongTimeString();

		else	
			s = "Entry Time: " + entryTimeLocal.ToLongTimeString();
		
		
		
		// Add the seat time to the string
		
		DateTime seatedTimeUtc = playerStatus?.SeatTimeUtc ?? DateTime.MinValue;
		
		// DateTime.MinValue marks a seat time that was never set, and then no seat line is added.
		if( seatedTimeUtc != DateTime.MinValue )
		{
			DateTime seatTimeLocal = seatedTimeUtc.ToLocalTime();
			
			if( playerStatus.Seat.IsSeat )
				s += "\nSeated Time: " + seatTimeLocal.ToLongTimeString();
			else
				s += "\nUnseated Time: " + seatTimeLocal.ToLongTimeString();
		}
		
		ShowEntryAndSeatTimes = true;
		EntryAndSeatTimesText = s;
	}


	#region Event Handlers
	
	
	private void PlayerFlags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		UpdatePlayerFlags();
	}

	
	// The Players and Rebuys Add checkboxes are mutually exclusive: ticking one unticks the other
	//
	private void OnAddOptionCheckedChanged(TourneyPlayerViewRowData d)
	{
		// The handlers ignore changes made by the model itself while a pass is running. Only user
		// clicks start a new pass.
		if( _updating )
			return;

		// Players and Rebuys are mutually exclusive, and only the row that was just ticked clears
		// the other. Unticking a row changes nothing else.
		if( d.TrackingType == PlayerTrackingType.Player && _rowPlayers.AddOptionChecked )
			_rowRebuys.AddOptionChecked = false;

		if( d.TrackingType == PlayerTrackingType.Rebuy && _rowRebuys.AddOptionChecked )
			_rowPlayers.AddOptionChecked = false;
		
		UpdateActionOptions();
	}
	
	private void OnUndoOptionCheckedChanged(TourneyPlayerViewRowData d)
	{
		if( _updating )
			return;

		UpdateActionOptions();
	}
	
	#endregion Event Handlers

	
	
	// This is the main worker method, responsible for updating all the Add, Undo, Re-entry and Knock-out options
	// available to the user depending on the logic of the tournament 
	private void UpdateRows()
	{
		// The _updating flag stops the checkbox bindings on each row from calling back into
		// UpdateActionOptions while this pass rewrites row state. It is cleared before the single
		// UpdateActionOptions call at the end, so that call runs once with the final row
		// visibility.
		_updating = true;

		bool showUndo = false;
		bool canAnyOpsBeUndone = false;
		
		// In single-op Undo mode the undo options are always shown; otherwise they follow the user's choice
		bool showUndoOptions = (IsConfiguredForSingleTrackingOp && SingleTrackingOp.Value.IsUndo) ? true : ShowUndoOptionsChecked; 
		
		// Track whether any row can be added, to decide whether to show the Add header
		bool canAnyRowBeAdded = false;
		
		foreach( TourneyPlayerViewRowData tourneyPlayerViewRowData in AllRowData )
		{
			// When the selected entry is not the latest entry, neither add nor undo is offered.
			// GotoLatestEntryVisible lets the user jump to the latest entry.
			if( SelectedPlayerEntry is { IsLatestEntry: false } )
			{
				tourneyPlayerViewRowData.HideRow();
				continue;
			}

			tourneyPlayerViewRowData.Update(SelectedPlayerEntry?.PlayerStatus, SingleTrackingOp, showUndoOptions);
			
			if( tourneyPlayerViewRowData.AddOptionVisible )
				canAnyRowBeAdded = true;

			if( tourneyPlayerViewRowData.UndoOptionVisible )
				showUndo = true;

			if( tourneyPlayerViewRowData.UndoOptionAvailable )
				canAnyOpsBeUndone = true;
		} 
		
		
		// Config the bits of View Model that are not associated with the rows 
		if( IsConfiguredForSingleTrackingOp )
		{
			AddUndoHeadersGoneWhenNotVisible = false; // We show both headers, to be visually consistent
			ShowHeaderAdd = canAnyRowBeAdded;
			ShowHeaderUndo = showUndo;

			// Re-entry is only offered when the single op being configured is adding a knockout.
			// Re-entry is a knockout followed by a new buy-in.
			ReEntryVisible = canAnyRowBeAdded && SingleTrackingOp.HasValue && SingleTrackingOp.Value.IsAdd && SingleTrackingOp.Value.Action == PlayerTrackingAction.ActionKnockout;
			
			ShowUndoOptionsVisible = false; // There's no user option in this mode
		} 
		else
		{
			AddUndoHeadersGoneWhenNotVisible = false; // We show both headers, to be visually consistent
			ShowHeaderAdd = canAnyRowBeAdded;
			ShowHeaderUndo = showUndo; 

			// Re-entry follows the knockout row, because a re-entry needs a knockout to go with
			// it.
			ReEntryVisible = _rowKnockouts.AddOptionVisible;

			ShowUndoOptionsVisible = canAnyOpsBeUndone;
		}
		
		
		_updating = false;
		
		// This runs after the rows are rebuilt because it reads AddOptionVisible and
		// UndoOptionVisible, which Update has just set. _firstUpdate is cleared only afterwards,
		// so the early-bird auto-tick inside this call still sees the first pass.
		UpdateActionOptions(); 
		
		_firstUpdate = false;
	}

	
	// Update the enabled and checked states of the rows, based on the selection, the checkboxes
	// and the tournament logic (whether the tournament has started, rebuys are possible, etc.)
	private void UpdateActionOptions()
	{
		_updating = true;

		// When the user is undoing a row (when ShowUndoOptionsVisible is true and checked) we always uncheck all the AddOptionChecked
		bool IsUndoing = ShowUndoOptionsVisible && ShowUndoOptionsChecked;

		foreach( TourneyPlayerViewRowData tourneyPlayerViewRowData in AllRowData )
		{
			if( IsUndoing )
			{
				tourneyPlayerViewRowData.AddOptionEnabled = false;
				tourneyPlayerViewRowData.AddOptionChecked = false;
			}
			else if( tourneyPlayerViewRowData.AddOptionVisible == false )
			{
				tourneyPlayerViewRowData.AddOptionChecked = false;
			}
			
			if( tourneyPlayerViewRowData.UndoOptionVisible == false )
			{
				tourneyPlayerViewRowData.UndoOptionChecked = false;
			}
		} 

		
		// This block applies only when rebuys add knockouts. In that case a buy-in or rebuy for
		// the selected player must also record the knockout of the entry it replaces.
		if( _gameStatus.RebuysAddKnockouts && SelectedPlayerEntry != null )
		{
			// Update the Knocked-Out-Of row 
			
			// Ensure the Buy-in and Rebuy are not both checked
			if( _rowPlayers.AddOptionChecked )
				_rowRebuys.AddOptionChecked = false;

			if( _rowRebuys.AddOptionChecked )
				_rowPlayers.AddOptionChecked = false;
			
			if( _rowPlayers.AddOptionChecked || _rowRebuys.AddOptionChecked)
			{
				// One of buy-in and rebuy is checked: the knock-out is forced on and re-entry is disabled,
				// but only if the player is still in the tournament.
				if ( SelectedPlayerEntry.IsInTournament ) 
				{
					_rowKnockouts.AddOptionVisible = true;
					_rowKnockouts.AddOptionEnabled = false;
					_rowKnockouts.AddOptionChecked = true;
					
					ReEntryEnabled = false;
					ReEntryChecked = false; 
				}
			}
			else
			{
				// Neither buy-in nor rebuy is checked: if the knock-out was forced on, restore its normal state
				if( IsConfiguredForAnyAction && _rowKnockouts.AddOptionEnabled == false && _rowKnockouts.AddOptionChecked )
				{
					_rowKnockouts.AddOptionVisible = _rowKnockouts.RowTrackingAction.CanAdd(SelectedPlayerEntry.PlayerStatus);
					
					_rowKnockouts.AddOptionEnabled = _rowKnockouts.AddOptionVisible;
					_rowKnockouts.AddOptionChecked = false;
				}
				
			}
		}


		// UPDATE THE ENABLED/CHECKED STATE OF THE RE-ENTRY OPTION 
		if( IsUndoing )
		{
			ReEntryChecked = false;
			ReEntryEnabled = false;
		}
		else if( SelectedPlayerEntry != null ) 
		{
			// A winner cannot re-enter. Re-entry also cannot combine with a rebuy, because a
			// re-entry is a new entry and not a rebuy.
			ReEntryEnabled = !SelectedPlayerEntryIsWinner && !_rowRebuys.AddOptionChecked;
		}


		// To make a re-entry, the Knocked-out-of row must be visible
		// and the user must have ticked re-entry.
		
		if( !_rowKnockouts.AddOptionVisible )
		{
			// Re-entry needs the knockout row. If that row is hidden, a checked re-entry would
			// submit no knockout, so it is cleared.
			ReEntryChecked = false; // There's no visible interface for it
		}
		else if( ReEntryChecked ) 
		{
			// Force the players checkbox and knocked-out-of checkbox.
			_rowPlayers.AddOptionChecked = true;
			_rowPlayers.AddOptionVisible = true;
			_rowPlayers.AddOptionEnabled = false;
			
			// A re-entry means re-entering as a player, not as a rebuy
			_rowRebuys.AddOptionChecked = false;
			_rowRebuys.AddOptionEnabled = false;
			
			// Ensure the knockout-out-of checkbox is ticked
			_rowKnockouts.AddOptionChecked = true;
			_rowKnockouts.AddOptionVisible = true;
			_rowKnockouts.AddOptionEnabled = false;
			
		}
		
		// Update the EarlyBird row
		UpdateEarlyBirdRow();

		// Do the bounty part 
		UpdateBountyRow(IsUndoing);
		
		// Update the knocked-out-by section of the screen
		UpdateKnockedOutBySection();

		// Update the seating section
		UpdateSeatingSection();

		// _updating is cleared before the status message and SelectedActions are rebuilt. Those
		// steps only read state and do not set checkboxes.
		_updating = false;
		
		UpdatePlayerStatusMessage();
		
		// This puts a collection of the selected actions in to the SelectedActions collection, which can be accessed by the View code when processing a player tracking action
		UpdateSelectedActionsCollection();
	}

	private void UpdateEarlyBirdRow()
	{
		if( _rowEarlyBird.AddOptionVisible && _rowEarlyBird.AddOptionEnabled )
		{
			// On the first update, set the earlybird Add Checkbox based on the settings 
			if( _firstUpdate && _gameStatus.StackSizes.EarlyBirdAutoAdd && _gameStatus.TournamentStarted == false )
			{
				_rowEarlyBird.AddOptionChecked = true;
			}
		}
	}

	private void UpdateBountyRow(bool isUndoing)
	{
		if( _gameStatus.PayCalc.ShowBounties )
		{
			// When bounties are linked, the Bounty checkbox follows the linked buy-in, rebuy or add-on checkboxes
			if( _gameStatus.PayCalc.BountiesAreLinked )
			{
				bool isLinkedToBuyIns = _gameStatus.PayCalc.BountiesLinkToBuyIns;
				bool isLinkedToRebuys = _gameStatus.PayCalc.BountiesLinkToRebuys;
				bool isLinkedToAddOns = _gameStatus.PayCalc.BountiesLinkToAddOns;
				
				if( !isUndoing )
				{
					// With linked bounties the bounty row is shown whenever any linked row can be
					// added. The bounty is ticked and locked while a linked row is ticked.
					if( ( _rowPlayers.AddOptionVisible && isLinkedToBuyIns ) || 
						( _rowRebuys.AddOptionVisible  && isLinkedToRebuys ) ||
						( _rowAddOns.AddOptionVisible  && isLinkedToAddOns ) )
					{
						_rowBounties.AddOptionVisible = true;
						
						if( ( _rowPlayers.AddOptionChecked && isLinkedToBuyIns ) || 
							( _rowRebuys.AddOptionChecked  && isLinkedToRebuys ) ||
							( _rowAddOns.AddOptionChecked  && isLinkedToAddOns ) )
						{
							_rowBounties.AddOptionChecked = true;
							_rowBounties.AddOptionEnabled = false;
						}
						else 
						{
							// The bounty is only unticked when it was locked, which means it was
							// forced on by a linked row. A bounty the user ticked by hand is kept.
							if( _rowBounties.AddOptionEnabled == false )
							{
								_rowBounties.AddOptionChecked = false;
								_rowBounties.AddOptionEnabled = true; 
							}
						}
					}
				}

				// If the bounty can be undone in a linked scenario, tick the bounty undo when a linked undo is ticked
				if( _rowBounties.UndoOptionVisible && ( 
						( _rowPlayers.UndoOptionVisible && _gameStatus.PayCalc.BountiesLinkToBuyIns ) || 
						( _rowRebuys.UndoOptionVisible && _gameStatus.PayCalc.BountiesLinkToRebuys ) ||
						( _rowAddOns.UndoOptionVisible && _gameStatus.PayCalc.BountiesLinkToAddOns ) ) )
				{
					// A linked undo ticks the bounty undo but never unticks it, so the user can
					// still undo the bounty on its own.
					if( ( _rowPlayers.UndoOptionChecked && isLinkedToBuyIns ) || 
						( _rowRebuys.UndoOptionChecked  && isLinkedToRebuys) ||
						( _rowAddOns.UndoOptionChecked  && isLinkedToAddOns ) )
					{
						_rowBounties.UndoOptionChecked = true;
					}

					_rowBounties.UndoOptionEnabled = true;
				}
			}
			else
			{
				// If bounties are not linked, we can add bounties if the buy-in or rebuy is checked 
				if( _rowPlayers.AddOptionChecked || _rowRebuys.AddOptionChecked )
				{
					_rowBounties.AddOptionVisible = true;
					_rowBounties.AddOptionEnabled = true;
				}
			}
		}
	}

	private void UpdateKnockedOutBySection()
	{
		// Enable the knocked-out-by section when the knock-out row is visible, checked, and the player is not the winner
		KnockedOutByEnabled = _rowKnockouts.AddOptionVisible && _rowKnockouts.AddOptionChecked && ! SelectedPlayerEntryIsWinner;

		// If there's a context switch, SavePlayerKnockedOut will be different to SelectedPlayerEntry
		if( _savePlayerKnockedOut != SelectedPlayerEntry )
		{
			_savePlayerKnockedOut = SelectedPlayerEntry;
			KnockedOutByPlayer = null;
		}

		UpdateBountyTransferMessage();
	}
	
	private void UpdateBountyTransferMessage() 
	{
		GetBountyTransferInfo(out _, out _, out string message);
		BountyTransferMessage = message;
	}
	
	public void GetBountyTransferInfo(out PlayerStatus bountyFrom, out PlayerStatus bountyTo, out string message)
	{
		// Knockout with a 'Knocked out by' player picked: the bounty goes from the selected player to that player
		if( _gameStatus.ShowBounties && KnockedOutByEnabled && KnockedOutByPlayer != null )
		{
			bountyFrom = SelectedPlayerEntry?.PlayerStatus;
			bountyTo = _gameStatus.GetPlayerStatus(KnockedOutByPlayer);

			if( ! XLog.AssertNotNull(bountyFrom, "bountyFrom", nameof(GetBountyTransferInfo)) ||
			    ! XLog.AssertNotNull(bountyTo, "bountyTo", nameof(GetBountyTransferInfo)) )
			{
				bountyFrom = null;
				bountyTo = null;
				message = null;
				return;
			}

			// The bounty pair is still returned when the selected player holds no bounty chip.
			// Only the message changes, so callers must check BountyChipCount themselves before
			// transferring.
			if( bountyFrom.BountyChipCount <= 0 )
			{
				message = $"{bountyFrom.DisplayName} has no Bounty Chip to give";
				return;
			}
			
			message = $"{bountyFrom.DisplayName} gives Bounty Chip to {bountyTo.DisplayName}";
			return;
		}
		

		// Undo of a knockout: the bounty is returned from the knocked-out-by player to the selected player
		if( _gameStatus.ShowBounties && _rowKnockouts.UndoOptionChecked && SelectedPlayerEntry.KnockedOutByPlayer != null )  
		{
			bountyFrom = _gameStatus.GetPlayerStatus(SelectedPlayerEntry.KnockedOutByPlayer);
			bountyTo = SelectedPlayerEntry?.PlayerStatus;
			
			// Unlike the knockout case, an undo with no chip to return gives no message and leaves
			// both outputs null.
			if( bountyFrom != null && bountyTo != null && bountyFrom.BountyChipCount > 0 )
			{
				message = $"{bountyFrom.DisplayName} returns Bounty Chip to {bountyTo.DisplayName}";
				return;
			}
		}
		
		bountyFrom = null;
		bountyTo = null;
		message = null;
	}
	
	
	private void OnReEntryCheckedChanged()
	{
		if( _updating )
			return;
		
		// When the user unticks re-entry, clear the Buy-In and KO ticks before updating the rest of the screen.
		if( !ReEntryChecked ) {
			// Unticking re-entry clears the Buy-In and KO boxes that re-entry forced on. Without
			// this they would stay ticked and disabled.
			if( _rowPlayers.AddOptionVisible )
				_rowPlayers.AddOptionChecked = false;
			if( _rowKnockouts.AddOptionVisible )
				_rowKnockouts.AddOptionChecked = false;
		}

		// This calls UpdateRows instead of UpdateActionOptions, so the disabled state forced by
		// re-entry is reset from the row logic.
		UpdateRows();
	}


	// Update the PlayerStatusMessage
	private void UpdatePlayerStatusMessage()
	{
		PlayerEntry entry = SelectedPlayerEntry;
		PlayerStatus status = entry?.PlayerStatus;
		if( status == null )
		{
			PlayerStatusMessageVisible = false;
			PlayerStatusMessage = "";
			return;
		}

		PlayerEntryType type = entry.EntryType;
		bool isLatest = entry.IsLatestEntry;

		// When rebuys don't add knockouts, a first entry with rebuys is shown as a rebuy
		if( ! status.RebuysAddKnockouts && type == PlayerEntryType.Entry && status.RebuyCount > 0 )
			type = PlayerEntryType.Rebuy;

		string msg;

		if( type == PlayerEntryType.None )
		{
			msg = "Not in Tournament";
		}
		else if( type == PlayerEntryType.Entry )
		{
			if( ! entry.IsKnockedOut )
				msg = "Playing in Tournament";
			else if( isLatest )
				msg = "Knocked Out of Tournament";
			else
				msg = "First Entry, Knocked Out";
		}
		else if( type == PlayerEntryType.ReEntry )
		{
			if( ! entry.IsKnockedOut )
				msg = "Playing in Tournament (Re-Entry)";
			else
				msg = "Re-Entry, Knocked Out";
		}
		else if( type == PlayerEntryType.Rebuy )
		{
			if( ! entry.IsKnockedOut )
				msg = "Playing in Tournament (Rebuy)";
			else
				msg = "Rebuy, Knocked Out";
		}
		else
		{
			XLog.InternalError($"Invalid Entry Type '{type}'");
			msg = "";
		}

		PlayerStatusMessage = msg;
		PlayerStatusMessageVisible = true;
	}

	// Rebuilds the collection of SelectedActions from the checked Add and Undo options
	private void UpdateSelectedActionsCollection()
	{
		SelectedActions.Clear();
		
		if( SelectedPlayerEntry != null )
		{
			foreach(var rowItem in AllRowData)
			{
				if( rowItem.AddOptionChecked )
					SelectedActions.Add(rowItem.RowTrackingAction.TrackingOpAdd);

				if( rowItem.UndoOptionChecked )
					SelectedActions.Add(rowItem.RowTrackingAction.TrackingOpUndo);
			}
		}
	}

	/// <summary>
	/// Configures the seating section. Hidden unless seating is enabled and the latest
	/// entry of a player is selected. Builds a one-line summary via SeatingModel.
	/// </summary>
	public void UpdateSeatingSection()
	{
		SeatingModel seating = _gameStatus.Seating;
		PlayerEntry entry = SelectedPlayerEntry;
		PlayerStatus player = entry?.PlayerStatus;

		// Only the latest entry of a player offers the seating section
		bool isAdding = entry is { IsLatestEntry: true };

		if( ! seating.SeatingEnabled || player == null || ! isAdding )
		{
			SeatingSectionVisible = false;
			return;
		}
		
		
		
		
		string seatInfo;
		
		// Only the Players, Knockout and Rebuy ops change a seat, matching
		// HasSeatingRelatedAction. Any other single op gets a read-only seat status.
		if( IsConfiguredForSingleTrackingOp && SingleTrackingOp.Value.Action != PlayerTrackingAction.ActionPlayer && SingleTrackingOp.Value.Action != PlayerTrackingAction.ActionKnockout && SingleTrackingOp.Value.Action != PlayerTrackingAction.ActionRebuy )
		{
			// Configured for a single op that doesn't involve a seat: only show the seat status
			
			PlayerStatus playerStatus = player; 
			
			// When the seat has no status, SeatStatusNoSeat is used as a fallback so
			// IsReservedSeat can be read.
			SeatStatus seatStatus = seating.GetSeatStatus(playerStatus.Seat) ?? seating.SeatStatusNoSeat;
			seatInfo = SeatingModel.GetSeatingStatusText(playerStatus.Seat, seatStatus.IsReservedSeat, playerStatus.IsInTournament);

			SeatingSectionEnabled = false;
			HasSeatingAction = false;
		}
		else
		{
			// Non-constrained behaviour
			
			bool hasPlayersAdd = _rowPlayers.AddOptionChecked;
			bool hasPlayersWithKnockoutAdd = _rowPlayers.AddOptionChecked && _rowKnockouts.AddOptionChecked;
			bool hasRebuysAddOnly = _rowRebuys.AddOptionChecked;
			
			bool hasUndoTransaction = _rowPlayers.UndoOptionChecked || _rowKnockouts.AddOptionChecked;
			bool hasKnockoutUndo = _rowKnockouts.UndoOptionChecked;
			
			bool showSeating = hasPlayersAdd || hasPlayersWithKnockoutAdd || hasRebuysAddOnly;

			TableSeat? seatingOp; 
			seating.GetSeatingActionText(player, showSeating, hasUndoTransaction, hasKnockoutUndo, out seatingOp, out seatInfo);
			
			HasSeatingAction = seatingOp.HasValue;

			if( HasSeatingAction )
			{
				// move the ": " to a newline
				seatInfo = seatInfo.Replace(": ", "\n");
			}
			
			SeatingSectionEnabled = true;
		}
		
		
		
		// Load for binding
		SeatInfoText = seatInfo;
		
		SeatingSectionVisible = true;
	}

	/// <summary>
	/// The order of CreateRow calls sets the order of AllRowData, and therefore the order of
	/// SelectedActions.
	/// </summary>
	private TourneyPlayerViewRowData CreateRow(PlayerTrackingAction trackingAction, bool forceFirstUpdateTrue = false) 
	{
		var rowData = new TourneyPlayerViewRowData(_gameStatus, trackingAction, forceFirstUpdateTrue);

		// Each row's checkbox changes route back into this model, so every user tick runs the full
		// option update.
		rowData.Bind(nameof(TourneyPlayerViewRowData.AddOptionChecked), () => OnAddOptionCheckedChanged(rowData));
		rowData.Bind(nameof(TourneyPlayerViewRowData.UndoOptionChecked), () => OnUndoOptionCheckedChanged(rowData));

		AllRowData.Add(rowData);
		return rowData;
	}
	
}
