/*
 * Keeps the seating state for a tournament: tables and their seats, which players sit where, who
 * is waiting for a seat, tentative seat picks, reserved seats and table-balancing warnings, and it
 * persists the related settings. Table and seat count changes go through SetTableSeatCounts, which
 * runs one update at a time and then rebuilds the flat Seats list from the tables. Player moves go
 * through ApplySeating and SetPlayerSeat, which keep SeatedPlayers, UnseatedPlayers and
 * TentativePlayerSeats in step. After most changes NextFreeSeat is drawn again by the balanced
 * random picker, and the status and balancing suggestions are recomputed through delayed tasks.
 * The _loading flag starts true and blocks saves and change handlers until LoadSeatingData or
 * ResetSeating clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Dialogs;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Models;

using static ExtensionMethods;

public class SeatingModel : XObject
{
	/// <summary>
	/// Wires the model to the blinds model and to its own collections. Every property set here
	/// happens while _loading is still true, so OnPropertyChanged neither dispatches handlers nor
	/// schedules a save.
	/// </summary>
	public SeatingModel(XBlindsModel blindsModel, GameStatusModel gameStatusModel) : base()
	{
		BlindsModel = blindsModel;
		_gameStatusModel = gameStatusModel;

		// Shared defaults are copied in first. The display values set after this line then replace
		// whatever the defaults supplied for those four properties.
		SeatingSettings.Defaults.CopyTo(this);

		SeatDisplayAnimationInterval = 100;
		SeatDisplayScrollSpeed = 3;
		SeatDisplayTextSize = 3;
		SeatDisplayOutlineText = false;

		// Seating starts off. UpdateSeatingFlags, reached through the PlayerTrackingMode binding
		// or RestoreState, later works out the real values.
		CanEnableSeating = false;
		SeatingEnabled = false;
		SeatingActive = false;

		// SeatingStatus starts as an empty snapshot rather than null. UpdateSeatingStatusNow
		// replaces it with real counts once seats exist.
		SeatingStatus = new SeatingModelStatus();

		// Any change to the tracking mode recomputes CanEnableSeating and SeatingEnabled.
		Bind(BlindsModel, nameof(BlindsModel.PlayerTrackingMode), OnPlayerTrackingModeChanged);

		CustomTableNames.PropertyChanged += CustomTableNames_PropertyChanged;

		// Table additions and removals attach or detach the per-table IsActive listener and draw a
		// new next free seat.
		Tables.CollectionChanged += OnTablesCollectionChanged;

		// SeatingActive depends on the seated count, so it is recomputed whenever SeatedPlayers
		// changes.
		SeatedPlayers.CollectionChanged += OnSeatedPlayersCollectionChanged;

		// Saving and status rebuilding are not done inline. Each goes through an XDelayedTask with
		// a 200 ms delay, and callers only call Start.
		_delayedSaveState = new XDelayedTask(SaveState, 200, false, true);
		_delayedUpdateSeatingStatus = new XDelayedTask(UpdateSeatingStatusNow, 200, false, true);

		// This binding is set up after _delayedUpdateSeatingStatus exists, because its handler
		// calls Start on that task.
		Bind(BlindsModel, nameof(BlindsModel.Running), UpdateSeatingStatusDelayed);
	}

	#region Fields

	/// <summary>
	/// Source of the player statuses used when loading and when looking players up by id.
	/// </summary>
	private readonly GameStatusModel _gameStatusModel;

	/// <summary>
	/// While true, OnPropertyChanged skips its handlers and saves, and SaveState does nothing. It
	/// is cleared only at the end of LoadSeatingData and in ResetSeating's finally block.
	/// </summary>
	private bool _loading = true;

	private XDelayedTask _delayedSaveState;
	private XDelayedTask _delayedUpdateSeatingStatus;

	public readonly XBlindsModel BlindsModel;
	/// <summary>
	/// A property bag of custom table names, keyed "Table1" to "Table25". Its own change events
	/// schedule a save.
	/// </summary>
	public readonly XObject CustomTableNames = new();

	/// <summary>
	/// Tables in table-number order. New tables are always numbered Tables.Count + 1, so the code
	/// relies on numbers being contiguous from 1.
	/// </summary>
	public readonly XCollection<TableStatus> Tables = new(true);
	/// <summary>
	/// Players in the tournament who have no seat, kept in entry-time order by the comparer passed
	/// here.
	/// </summary>
	public readonly XCollection<PlayerStatus> UnseatedPlayers = new(true, PlayerStatus.SortEntryTimeOrder, true);
	/// <summary>
	/// One SeatStatus for each occupied seat. SetPlayerSeat adds and removes entries, and the count
	/// drives SeatingActive.
	/// </summary>
	public readonly XCollection<SeatStatus> SeatedPlayers = new(true);
	/// <summary>
	/// A flat list of every seat across all tables, ordered by seat id. SyncSeatsFromTables keeps
	/// it in step with each table's own Seats.
	/// </summary>
	protected readonly XCollection<SeatStatus> Seats = new(true, SeatStatus.SortOrderById, true);

	/// <summary>
	/// Maps a PlayerId to the seat picked for that player but not yet applied. A value may be the
	/// shared SeatStatusNoSeat marker, which means the player is to be left unseated.
	/// </summary>
	public readonly Dictionary<int, SeatStatus> TentativePlayerSeats = new();

	/// <summary>
	/// Shared marker for "no seat". It is used in tentative picks and in suggestion dictionaries so
	/// that those never hold null.
	/// </summary>
	public readonly SeatStatusNoSeat SeatStatusNoSeat = new();

	/// <summary>
	/// The count update currently running, or null. It is read and written only under
	/// _lockSetTableSeatCounts so that callers can wait for it.
	/// </summary>
	private Task _taskSetTableSeatCounts;
	/// <summary>
	/// The last table and seat counts that were requested. SetTableSeatCounts compares against
	/// these to skip requests that change nothing.
	/// </summary>
	private int _lastTableCount;
	private int _lastSeatsPerTable;
	private readonly object _lockSetTableSeatCounts = new();

	private bool _inSetTableSeatCounts;

	/// <summary>
	/// Scratch buffers that TableBalancingHelpers resizes and fills on each pick. Instances share
	/// them, so every use is done under lock(_random).
	/// </summary>
	private int[] _tempTablePlayerCounts;
	private int[] _tempTableFreeSeatCounts;
	private int[] _tempAllFreeSeatIds;
	private int[] _tempBalancedFreeSeatIds;

	/// <summary>
	/// Used both as the random source and as the lock object for the scratch buffers above.
	/// </summary>
	private Random _random = new();
	private bool _inGetRandomBalancedFreeSeat;

	/// <summary>
	/// Dialogs are created on first use and reused afterwards.
	/// </summary>
	private SelectSeatDialog _selectSeatDialog;
	private UnseatedPlayersDialog _unseatedPlayersDialog;
	private TableActionDialog _tableActionDialog;
	private BreakTableDialog _breakTableDialog;
	private MakeFinalTableDialog _finalTableDialog;
	private TableBalancingDialog _tableBalancingDialog;

	#endregion
	#region Settings

	#region SeatingOptionOn    - bool                     - default false

	public bool SeatingOptionOn
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion
	#region SeatDisplaySetting - SeatDisplaySetting - default Show

	public SeatDisplaySetting SeatDisplaySetting
	{
		get => Get<SeatDisplaySetting>(SeatDisplaySetting.Off);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayRecentMinutes - int      - default 5

	public int SeatDisplayRecentMinutes
	{
		get => GetInt(0);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayFullScreenBeforeStartOfGame - bool           - default false 

	public bool SeatDisplayFullScreenBeforeStartOfGame
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayReplacePreviousNextBlinds - bool  - default false

	public bool SeatDisplayReplacePreviousNextBlinds
	{
		get => GetBool(false);
		set => Set(value);
	}

	#region SeatDisplayOrder - SeatDisplayOrder - default TableSeat

	public SeatDisplayOrder SeatDisplayOrder
	{
		get => Get<SeatDisplayOrder>(SeatDisplayOrder.TableSeat);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayScrollSpeed - int        - default 3    // 75 * (1.25 ^ [1-7])

	public int SeatDisplayScrollSpeed
	{
		get => GetInt(3);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayTextSize    - int        - default 3    // (50 * 2^[0-3]) * 1.61803398875 ^ [-1 to 2] % of screen height

	public int SeatDisplayTextSize
	{
		get => GetInt(3);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayOutlineText - bool       - default false

	public bool SeatDisplayOutlineText
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion
	#region SeatDisplayAnimationInterval - int  - default 0, typical 100 - 200 ms

	public int SeatDisplayAnimationInterval
	{
		get => GetInt(0);
		set => Set(value);
	}

	#endregion

	#endregion

	#region InitialTableCount             - int                 - default 3
	
	public int InitialTableCount
	{
		get => GetInt(0);
		set => Set(value);
	}

	#endregion
	#region SeatsPerTable                 - int                 - default 9

	public int SeatsPerTable
	{
		get => GetInt(0);
		set => Set(value);
	}

	#endregion
	#region InitialReservedSeats          - List<TableSeat>     - Empty // IDs ('|' separated)

	/// <summary>
	/// An empty default for reserved seats. The property getter itself falls back to null, so
	/// callers null-check.
	/// </summary>
	public static readonly IReadOnlyList<TableSeat> DefaultInitialReservedSeats = Array.Empty<TableSeat>();

	/// <summary>
	/// The reserved seats a reset restores. Storage and reading go through TableSeat id lists that
	/// are bounded by the current table count and seats per table.
	/// </summary>
	public IReadOnlyList<TableSeat> InitialReservedSeats
	{
		get => Get<IReadOnlyList<TableSeat>>(null);
		set => Set(value);
	}

	#endregion
	#region SeatReservedSeats             - List<TableSeat>     - Empty // IDs ('|' separated)

	/// <summary>
	/// The seats reserved right now. Only this class sets it, from the seats' flags or from the
	/// initial list.
	/// </summary>
	public IReadOnlyList<TableSeat> CurrentReservedSeats 
	{
		get => Get<IReadOnlyList<TableSeat>>(null);
		private set => Set(value);
	}

	#endregion
	#region KeepPlayersInReservedSeats    - bool - default true

	public bool KeepPlayersInReservedSeats
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion
	#region EnableTableBalancingWarnings  - bool - default true
	
	public bool EnableTableBalancingWarnings
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion
	#region TableIndexFormat              - TableIndexFormat-defult Numbers

	/// <summary>
	/// A static copy of the format, shared by every instance. RestoreState and
	/// OnTableIndexFormatChanged keep it equal to the instance property.
	/// </summary>
	public static TableIndexFormat GlobalTableIndexFormat = TableIndexFormat.Numbers;

	public TableIndexFormat TableIndexFormat
	{
		get => Get<TableIndexFormat>(TableIndexFormat.Numbers);
		set => Set(value);
	}

	#endregion

	#region CustomTableNames             // "Table [1-25]" = TableName
	
	/// <summary>
	/// Counts how many entries in the CustomTableNames bag are set, using the shared
	/// SeatingSettings helper.
	/// </summary>
	public int CustomTableNamesCount => SeatingSettings.CustomTableNamesCount(CustomTableNames);

	#endregion

	#endregion
	#region Status

	#region CanEnableSeating    - Read Only - true if PlayerTrackingMode == UsePlayerDatabase
	
	public bool CanEnableSeating
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion
	#region SeatingEnabled      - Read Only - true if CanEnableSeating == true && SeatingOptionOn == true

	public bool SeatingEnabled
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion
	#region SeatingActive       - Read Only - SeatingEnabled == true and seats in use

	public bool SeatingActive
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion

	/// <summary>
	/// Tentative picks include "no seat" markers, so this count can be larger than the number of
	/// seats actually held.
	/// </summary>
	public int TentativeSeatCount => TentativePlayerSeats.Count;
	public bool HasTentativeSeats => TentativePlayerSeats.Count > 0;

	/// <summary>
	/// The seat the next random assignment would take. RandomiseNextFreeSeat recomputes it, and it
	/// is null when no free seat could be drawn.
	/// </summary>
	public SeatStatus NextFreeSeat
	{
		get => Get<SeatStatus>(null);
		private set => Set(value);
	}

	public SeatingModelStatus SeatingStatus
	{
		get => Get<SeatingModelStatus>(null);
		private set => Set(value);
	}

	#endregion

	#region ResetSeating()

	/// <summary>
	/// Puts every table and seat back to its starting state. Passing -1 for either argument keeps
	/// the current setting.
	/// </summary>
	public async Task ResetSeating(int newInitialTableCount = -1, int newSeatsPerTable = -1)
	{
		try
		{
			// The counts are set with _loading on so that OnInitialTableCountChanged and
			// OnSeatsPerTableChanged do not start their own resize. The explicit
			// SetTableSeatCounts call below does that work once.
			_loading = true;

			if (newInitialTableCount != -1 && newInitialTableCount != InitialTableCount) InitialTableCount = newInitialTableCount;
			if (newSeatsPerTable != -1 && newSeatsPerTable != SeatsPerTable) SeatsPerTable = newSeatsPerTable;
		}
		catch (Exception e) { XLog.Error(e); }
		finally { _loading = false; }

		try
		{
			// Players are cleared before the resize. Otherwise SetTableSeatCountsInternal would
			// stop removing tables at the first one it sees as occupied.
			ResetTableSeatStatuses();

			await SetTableSeatCounts(InitialTableCount, SeatsPerTable);

			// Reserved flags are applied after the resize so that seats created by it are marked
			// too.
			ResetToInitialReservedSeats();
		}
		catch (Exception e) { XLog.Error(e); }

		// force update of settings
		_delayedSaveState?.Start();
	}

	#endregion

	#region GetSeatingEnabledSummaryText()

	/// <summary>
	/// Active takes priority over enabled, because SeatingActive can only be true when
	/// SeatingEnabled is.
	/// </summary>
	public string GetSeatingEnabledSummaryText()
	{
		return SeatingActive ? "Seating is Active" : (SeatingEnabled ? "Seating is Enabled" : "Seating not enabled");
	}

	#endregion

	#region GetSeatStatus()

	/// <summary>
	/// Finds the seat object for a table/seat pair. Both null and the no-seat value return null
	/// instead of being searched for.
	/// </summary>
	public SeatStatus GetSeatStatus(TableSeat? seat)
	{
		if (seat == null || seat.Value.IsNoSeat) return null;

		return Seats.FirstOrDefault(s => s.Seat == seat);
	}

	/// <summary>
	/// For an unseated player this returns the tentative pick, which may be the SeatStatusNoSeat
	/// marker. For a seated player it returns the matching entry in Seats. It returns null when
	/// neither exists.
	/// </summary>
	public SeatStatus GetSeatStatus(PlayerStatus playerStatus)
	{
		if (playerStatus == null) return null;

		var playerSeat = playerStatus.Seat;
		if (playerSeat.IsNoSeat)
		{
			if (TentativePlayerSeats.TryGetValue(playerStatus.PlayerId, out var seatStatus))
			{
				return seatStatus;
			}
		}
		else
		{
			var seatStatus = Seats.FirstOrDefault(s => s.Seat == playerSeat);
			if (seatStatus != null) return seatStatus;
		}

		return null;
	}

	#endregion

	#region GetPlayerStatus()
	
	public PlayerStatus GetPlayerStatus(int playerStatusId)
	{
		return _gameStatusModel.GetPlayerStatus(playerStatusId);
	}

	#endregion

	#region ResetTableSeatStatuses()

	/// <summary>
	/// Reactivates every table, empties every seat and forgets all seated, unseated and tentative
	/// players. Tables and seats themselves are left in place.
	/// </summary>
	private void ResetTableSeatStatuses()
	{
		foreach (var table in Tables)
		{
			table.IsActive = true;
		}

		foreach (var seat in Seats)
		{
			seat.Reset();
		}

		SeatedPlayers.Clear();
		UnseatedPlayers.Clear();
		ClearTentativeSeats();
		UpdateSeatingStatusDelayed();
	}

	#endregion
	#region SetTableSeatCounts()

	/// <summary>
	/// Runs table and seat count updates one after another. A value of -1 leaves that count
	/// unchanged. When neither count differs from the last request the method returns early,
	/// skipping the redraw and status update at the end.
	/// </summary>
	private async Task SetTableSeatCounts(int newTableCount = -1, int newSeatsPerTable = -1)
	{
		try
		{
			// wait for any table/seat count update already in progress
			Task task;

			// The pending task is only read under the lock. Waiting for it happens outside,
			// because a lock cannot span an await.
			lock (_lockSetTableSeatCounts)
			{
				task = _taskSetTableSeatCounts;
			}

			if (task != null) await task;

			// This is checked again after waiting, because the earlier update may already have
			// applied the same counts.
			lock (_lockSetTableSeatCounts)
			{
				bool changed = false;

				if (newTableCount != -1 && newTableCount != _lastTableCount)
				{
					_lastTableCount = newTableCount;
					changed = true;
				}

				if (newSeatsPerTable != -1 && newSeatsPerTable != _lastSeatsPerTable)
				{
					_lastSeatsPerTable = newSeatsPerTable;
					changed = true;
				}

				if (!changed) return;

				// The task is stored before the lock is released, so a concurrent caller sees it
				// and waits.
				task = _taskSetTableSeatCounts = Task.Run(async () => await SetTableSeatCountsInternal(newTableCount, newSeatsPerTable));
			}

			await task;

			// The task is cleared only after it finishes, so any call made meanwhile waits for it.
			lock (_lockSetTableSeatCounts)
			{
				_taskSetTableSeatCounts = null;
			}

			RandomiseNextFreeSeat();
			UpdateSeatingStatusDelayed();
		}
		catch (Exception e) { XLog.Error(e); }

		// Does the actual resize in the background. Collection changes that the UI observes are
		// sent to the UI thread.
		async Task SetTableSeatCountsInternal(int newTableCount, int newSeatsPerTable)
		{
			try
			{
				_inSetTableSeatCounts = true;

				// set the table and seat counts, adding or removing tables and seats as necessary
				if (newTableCount > 0)
				{
					// safe copy of tables
					var keepTables = Tables.OwnSafeCopy();

					// are we removing any tables?
					if (keepTables.Count >= 1)
					{
						// start at the last table and work up
						for (int n = keepTables.Count - 1; n > 0; n--)
						{
							// The loop runs from the last table down to index 1, so the first
							// table is never removed. For example, with 5 tables, a new count of 3
							// and players at table 4, table 5 is removed and the loop stops at
							// table 4, leaving 4 tables.
							var table = keepTables[n];

							// stop as soon as we find a table with seated players
							if (table.HasOccupiedSeats)
							{
								break;
							}

							// remove high numbered empty tables
							if (table.TableNum > newTableCount)
							{
								keepTables.RemoveAt(n);
							}
						}

						// The tables collection is replaced only when something was actually
						// removed, so an unneeded change event is avoided.
						if (keepTables.Count != Tables.Count)
						{
							await RunOnUIThreadAsync(() => Tables.ReplaceAll(keepTables));
						}
					}

					// New tables get the requested seat count, or the current setting when only
					// the table count changed.
					var seatCount = newSeatsPerTable > 0 ? newSeatsPerTable : SeatsPerTable;

					// Tables are added one at a time. Each one numbers itself from the current
					// count, giving contiguous table numbers.
					while (Tables.Count < newTableCount)
					{
						var tableNum = Tables.Count + 1;

						var newTable = new TableStatus(tableNum);
						await newTable.SetSeatCount(seatCount);

						await RunOnUIThreadAsync(() => Tables.Add(newTable));
					}
				}

				// A new seat count resizes every table. Tables added just above may be given the
				// same count a second time.
				if (newSeatsPerTable > 0)
				{
					var tables = Tables.SafeCopy();

					foreach (var table in tables)
					{
						await RunOnUIThreadAsync(() => table.SetSeatCount(newSeatsPerTable));
					}
				}

				// Seats added or removed on tables are reflected in the flat Seats list before the
				// next free seat is drawn.
				SyncSeatsFromTables();

				RandomiseNextFreeSeat();
			}
			catch (Exception e) { XLog.Error(e); }
			finally
			{
				_inSetTableSeatCounts = false;
			}
		}
	}

	#endregion
	#region SyncSeatsFromTables()

	/// <summary>
	/// Rebuilds Seats from the tables in two passes. First it drops seats whose table is gone or no
	/// longer holds them, then it adds any table seat that is missing. Seats still in place keep
	/// their state.
	/// </summary>
	private void SyncSeatsFromTables()
	{
		// remove any seats that are no longer in tables
		foreach (var seat in Seats.SafeCopy())
		{
			var table = Tables.FirstOrDefault(t => t.TableNum == seat.TableNum);
			if (table == null || !(table.Seats.Contains(seat)))
			{
				Seats.Remove(seat);
			}
		}

		// add any new seats from tables
		foreach (var table in Tables)
		{
			foreach (var seat in table.Seats)
			{
				if (!Seats.Contains(seat)) Seats.Add(seat);
			}
		}
	}

	#endregion
	#region SyncUnseatedPlayers()

	/// <summary>
	/// Brings UnseatedPlayers into line with the game's player statuses. The loop runs off the UI
	/// thread, and each list change is sent back to it.
	/// </summary>
	private async Task SyncUnseatedPlayers()
	{
		await Task.Run(async () =>
		{
			// add any seatless players to the unseated players list
			foreach (var playerStatus in BlindsModel.GameStatus.PlayerStatuses)
			{
				// Only players who are in the tournament or hold a seat are considered.
				if (!playerStatus.IsInTournament && !playerStatus.HasSeat) continue;

				var playerId = playerStatus.PlayerId;

				await RunOnUIThreadAsync(() =>
				{
					// A player is added when no seat object is found, or when one is found (such
					// as a tentative pick) but the player holds no seat. A player who holds a seat
					// is removed.
					if (GetSeatStatus(playerStatus) == null)
					{
						// player does not have a seat, so add them to unseated players (if not already)
						if (!UnseatedPlayers.Contains(playerStatus)) UnseatedPlayers.Add(playerStatus); 
					} 
					else if (!playerStatus.HasSeat)
					{
						// player does not have a seat, so add them to unseated players (if not already)
						if (!UnseatedPlayers.Contains(playerStatus)) UnseatedPlayers.Add(playerStatus);
					}
					else if (playerStatus.HasSeat)
					{
						// player has a seat which is seated, so ensure they are removed from the unseated players (if added previously)
						if (UnseatedPlayers.Contains(playerStatus)) UnseatedPlayers.Remove(playerStatus);
					}
				});

				// Yielding between players keeps one long pass from holding the UI thread for all
				// its updates in a row.
				await Task.Yield();
			}
		});
	}

	#endregion

	/// <summary>
	/// The single place where a player's seat is changed. It records the current and previous seat
	/// on the player, unseats any earlier SeatStatus, seats the player at the new table or files
	/// them as unseated, and then draws the next free seat again.
	/// </summary>
	private async Task SetPlayerSeat(PlayerStatus playerStatus, TableSeat seat, TableSeat previousSeat, DateTime seatTimeUtc)
	{
		try
		{
			// argument validation
			if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), "SetPlayerSeat")) return;
			// Moving to the seat the player already holds does nothing. Passing the no-seat value
			// for both seats is still processed, so an unseated player is re-filed.
			if (seat.IsSeat && seat == previousSeat) return;

			// mark player status with seat attained time
			playerStatus.SetCurrentPreviousSeats(seat, previousSeat, seatTimeUtc);

			var playerId = playerStatus.PlayerId;
			
			// remove any existing seats for this player PlayerId
			var seatStatus = SeatedPlayers.FirstOrDefault(s => s.SeatedPlayerId == playerId);
			// The old seat is found by player id among the seated entries, so it is released even
			// if the player's recorded seat differs.
			if (seatStatus != null)
			{
				seatStatus.UnseatPlayer();
				SeatedPlayers.Remove(seatStatus);
			}

			if (seat.IsSeat)
			{
				// remove player from UnseatedPlayers list
				if (UnseatedPlayers.Contains(playerStatus)) UnseatedPlayers.Remove(playerStatus);

				// A seat on a table beyond the current count grows the table count first. For
				// example, seat 7-2 with 5 tables adds tables 6 and 7 and keeps the seat count.
				var seatTableNum = seat.TableNum;

				// check if we need to add a new table
				if (seatTableNum > Tables.Count) await SetTableSeatCounts(seatTableNum);

				var table = Tables.FirstOrDefault(t => t.TableNum == seatTableNum);
				if (!XLog.AssertNotNull(table, "table", "SetPlayerSeat")) return;

				// tell table to seat player
				var seatedPlayerStatus = table.SetPlayerSeat(playerStatus, seat);

				// add SeatedPlayer collection (if not there already)
				if (seatedPlayerStatus != null)
				{
					// This guards against adding the same seat entry twice. If the assertion
					// fails, the entry is not added.
					if (XLog.Assert(!SeatedPlayers.Contains(seatedPlayerStatus), $"SeatedPlayers already contains seat '{seatedPlayerStatus.Seat}'", "SetPlayerSeat"))
					{
						SeatedPlayers.Add(seatedPlayerStatus);
					}
				}
			}
			else
			{
				// With no new seat, players still in the tournament wait in UnseatedPlayers and
				// anyone else is removed from it.
				if (playerStatus.IsInTournament)
				{
					if (!UnseatedPlayers.Contains(playerStatus)) UnseatedPlayers.Add(playerStatus);
				}
				else
				{
					if (UnseatedPlayers.Contains(playerStatus)) UnseatedPlayers.Remove(playerStatus);
				}
			}

			RandomiseNextFreeSeat();
		}
		catch (Exception e) { XLog.Error(e); }
	}

	#region RandomiseNextFreeSeat()

	/// <summary>
	/// Draws a balanced random free seat from all seats and stores its SeatStatus. The result is
	/// null when the draw returns no seat.
	/// </summary>
	private void RandomiseNextFreeSeat()
	{
		var nextTableSeat = GetRandomBalancedFreeSeat();
		var nextFreeSeat = GetSeatStatus(nextTableSeat);
		NextFreeSeat = nextFreeSeat;
	}

	#endregion

	#region GetFreeSeatCount()

	/// <summary>
	/// Counts free seats that are not tentatively taken, on active tables only, skipping
	/// ignoreTableNumber. Reserved seats are left out unless includeReservedSeats is set.
	/// </summary>
	public int GetFreeSeatCount(bool includeReservedSeats = false, int ignoreTableNumber = -1)
	{
		if (Seats.Count == 0) return 0;

		int count = 0;

		foreach (var seat in Seats)
		{
			if (!seat.Table.IsActive || seat.TableNum == ignoreTableNumber) continue;

			if (seat.IsFreeSeat && !seat.IsTentativeSeat)
			{
				if(includeReservedSeats || !seat.IsReservedSeat) count++;
			}
		}

		return count;
	}
	
	#endregion
	#region GetRandomBalancedFreeSeat()

	public TableSeat GetRandomBalancedFreeSeat()
	{
		// Picks from a copy so that changes to Seats during the pick do not affect it.
		var seats = Seats.SafeCopy();
		return GetRandomBalancedFreeSeat(seats);
	}
	
	#endregion
	#region GetRandomBalancedFreeSeats()

	/// <summary>
	/// Draws up to takenSeatCount distinct balanced seats and returns them in random order. Each
	/// draw passes the earlier picks as ignoreSeats, so balancing takes them into account. The list
	/// is shorter when free seats run out.
	/// </summary>
	public List<SeatStatus> GetRandomBalancedFreeSeats(int takenSeatCount, int ignoreTableNumber = -1)
	{
		var seats = new List<SeatStatus>();
		var freeSeats = Seats.SafeCopy();

		for (var n = 0; n < takenSeatCount; n++)
		{
			var takenTableSeat = GetRandomBalancedFreeSeat(freeSeats, seats, ignoreTableNumber);
			// The no-seat result means nothing is left to draw, so the method returns what it has
			// so far.
			if (takenTableSeat.IsNoSeat) break;

			var takenSeat = GetSeatStatus(takenTableSeat);

			if (!XLog.Assert(takenSeat != null && freeSeats.Contains(takenSeat), $"Error in GetRandomBalancedFreeSeat()", "GetRandomBalancedFreeSeats")) break;

			seats.Add(takenSeat);
		}

		// Shuffles by repeatedly removing a random element. The draw order favours the emptiest
		// tables, and this hides that order.
		var shuffled = new List<SeatStatus>();

		while (seats.Count > 0)
		{
			var index = _random.Next(seats.Count);
			var seat = seats[index];
			seats.Remove(seat);
			shuffled.Add(seat);
		}

		return shuffled;
	}
	
	#endregion
	#region GetRandomSeatsForTable()

	/// <summary>
	/// Returns candidate seat ids for newTable in random order. A minTotalSeats above 1 resizes the
	/// candidate list to that many: it adds ids past the table's current seats or trims the tail.
	/// Passing -1 leaves the candidates unchanged.
	/// </summary>
	public List<TableSeat> GetRandomSeatsForTable(TableStatus newTable, bool includeReservedSeats, int minTotalSeats)
	{
		var existingSeats = newTable.Seats.SafeCopy();
		var existingSeatCount = existingSeats.Count;

		var availableSeatIds = existingSeats
			.Where(s => includeReservedSeats || !s.IsReservedSeat)
			.Select(s => s.Seat)
			.ToList();

		var selectedSeatIds = new List<TableSeat>();

		// are we setting minimum total seats for the new final table?
		if (minTotalSeats > 1)
		{
			// For example, a 9-seat table with minTotalSeats 12 gains the ids for seats 10, 11 and
			// 12, which the table does not hold yet.
			if (minTotalSeats > existingSeatCount)
			{
				// add any extra
				for (int ns = existingSeatCount + 1; ns <= minTotalSeats; ns++)
				{
					availableSeatIds.Add(new TableSeat(newTable.TableNum, ns));
				}
			}
			else if (minTotalSeats < existingSeatCount)
			{
				// ensure that the new table total seats does not exceed minTotalSeats
				while (availableSeatIds.Count > minTotalSeats)
				{
					// Trimming works on the candidate list, which has already dropped reserved
					// seats when those are excluded, so the cut comes from its last entries.
					availableSeatIds.RemoveAt(availableSeatIds.Count - 1);
				}
			}
		}

		// Removing random entries until none remain yields a random permutation of every
		// candidate.
		while (availableSeatIds.Count > 0)
		{
			// pick seats in a random order from the candidates
			int n = _random.Next(availableSeatIds.Count);
			var takenSeatId = availableSeatIds[n];
			availableSeatIds.Remove(takenSeatId);
			selectedSeatIds.Add(takenSeatId);
		}

		return selectedSeatIds;
	}
	
	#endregion
	#region GetRandomBalancedFreeSeat() - helper method

	/// <summary>
	/// Shared empty result for balancing suggestions, so the property never returns null.
	/// </summary>
	public static readonly IReadOnlyList<TableBalancingSuggestion> TableBalancingSuggestionsNone = new List<TableBalancingSuggestion>();

	/// <summary>
	/// Draws one free seat. When the tables are balanced within TableBalancingMaxPlayersDiff, any
	/// free seat on an active table may be chosen; otherwise only seats at the least populated
	/// tables. It returns the no-seat value when nothing is free or on error.
	/// </summary>
	public TableSeat GetRandomBalancedFreeSeat(IReadOnlyList<SeatStatus> freeSeats, IReadOnlyList<SeatStatus> ignoreSeats = null, int ignoreTableNumber = -1)
	{
		// One pick at a time: the model is called from the UI thread and from background work
		// (table changes, loading), and every pick refills the same scratch arrays.
		lock (_random)
		try
		{
			// This flag is set on entry and cleared in the finally block.
			_inGetRandomBalancedFreeSeat = true;

			// Returns false when there is nothing to count. The ref arrays are scratch buffers
			// owned by this instance and are resized or refilled by the helper.
			if (!TableBalancingHelpers.GetPlayerAndFreeSeatCounts(freeSeats, ignoreSeats, ignoreTableNumber, ref _tempTablePlayerCounts, ref _tempTableFreeSeatCounts, ref _tempAllFreeSeatIds, out int maxTableNum))
			{
				return TableSeat.NoSeat;
			}

			// get total free seat count
			var allFreeSeatCount = _tempTableFreeSeatCounts.Sum();

			// we should not be called if there are nowhere to put the player ATM ignoring the player being seated.
			if (allFreeSeatCount == 0) 
			{
				// Even when counts exist, a total of zero free seats means there is nowhere to
				// seat the player.
				return TableSeat.NoSeat;
			}

			// find min and max player counts
			TableBalancingHelpers.GetMinMaxTablePlayerCounts(maxTableNum, ref _tempTablePlayerCounts, out int minPlayerCount, out int maxPlayerCount);

			// With the default difference of 1, counts of 6 and 6 give 6 > 5, so any seat may be
			// chosen. Counts of 4 and 6 give 4 > 5 as false, so only the tables with 4 players are
			// used.
			TableSeat selectedSeat;

			// if table balancing is off or they are balanced
			if (!EnableTableBalancing || minPlayerCount > (maxPlayerCount - TableBalancingMaxPlayersDiff))
			{
				// select a random seat from all free seats
				selectedSeat = SelectFreeSeatFromAllActiveTables(allFreeSeatCount);
			}
			else
			{
				// get randomised list of free seats from the least poulated tables
				selectedSeat = SelectFreeSeatFromLeastPopulatedTables(maxTableNum, allFreeSeatCount, minPlayerCount, maxPlayerCount);
			}

			return selectedSeat;
			
			TableSeat SelectFreeSeatFromAllActiveTables(int allActiveTablesFreeSeatCount)
			{
				// pick a seat at random from all available seats
				var index = _random.Next(0, allActiveTablesFreeSeatCount);

				// Only the first allFreeSeatCount entries of the scratch array are valid. The
				// index is drawn from that range.
				var selectedFreeSeatId = _tempAllFreeSeatIds[index];

				// Ids are positive, so a zero here means the buffer held fewer ids than its count.
				if (!XLog.Assert(selectedFreeSeatId > 0, $"id ({selectedFreeSeatId}) > 0", "GetRandomBalancedFreeSeat")) return TableSeat.NoSeat;

				return TableSeat.FromId(selectedFreeSeatId);
			}

			// Copies the free seat ids of each table whose player count equals the minimum into a
			// second buffer, then picks one at random.
			TableSeat SelectFreeSeatFromLeastPopulatedTables(int maximumTableNumber, int allFreeSeatCount, int minTablePlayerCount, int maxTablePlayerCount)
			{
				// ensure balanced seating array has enough room
				if (_tempBalancedFreeSeatIds == null || _tempBalancedFreeSeatIds.Length < allFreeSeatCount)
				{
					// The buffer only grows. When it is reused, stale ids are zeroed first.
					_tempBalancedFreeSeatIds = new int[allFreeSeatCount];
				}
				else
				{
					// clear any previous results
					for (int i = 0; i < _tempBalancedFreeSeatIds.Length; i++)
					{
						_tempBalancedFreeSeatIds[i] = 0;
					}
				}

				// get the total number of seats in the least populated tables
				int balancedFreeSeatCount = 0;

				int balancedFreeSeatIndex = 0;

				// Table numbers start at 1, so the count arrays are indexed by table number rather
				// than from zero.
				for (var tableNum = 1; tableNum <= maximumTableNumber; tableNum++)
				{
					// table must match min player count
					if (_tempTablePlayerCounts[tableNum] == minTablePlayerCount)
					{
						balancedFreeSeatCount += _tempTableFreeSeatCounts[tableNum];

						// get an ID range for the table spots, so we can more easily find seats
						for (int i = 0; i < allFreeSeatCount; i++)
						{
							// The free seat ids are scanned again for each matching table and
							// filtered by the table number encoded in the id.
							var seatId = _tempAllFreeSeatIds[i];
							int seatTableNum = TableSeat.TableNumFromId(seatId);
							if (seatTableNum != tableNum) continue;

							_tempBalancedFreeSeatIds[balancedFreeSeatIndex++] = seatId;
						}
					}
				}

				// we don't take into account the player seating, which could reduce the balancedFreeSeatCount
				if (balancedFreeSeatCount == 0) return SelectFreeSeatFromAllActiveTables(allFreeSeatCount);

				// The total of per-table free counts must equal the number of ids copied. If it
				// does not, the pick falls back to all free seats.
				if (!XLog.Assert(balancedFreeSeatCount == balancedFreeSeatIndex, $"balancedFreeSeatCount ({balancedFreeSeatCount}) == balancedFreeSeatIndex ({balancedFreeSeatIndex})", "GetRandomBalancedFreeSeat")) return SelectFreeSeatFromAllActiveTables(allFreeSeatCount);

				// pick a seat at random from all available seats in the least filled tables
				var randomBalancedIndex = _random.Next(0, balancedFreeSeatCount);

				var balancedSeatId = _tempBalancedFreeSeatIds[randomBalancedIndex];

				if (!XLog.Assert(balancedSeatId > 0, $"balancedSeatId ({balancedSeatId}) > 0", "GetRandomBalancedFreeSeat")) return TableSeat.NoSeat;

				return TableSeat.FromId(balancedSeatId);
			}
		}
		catch (Exception e)
		{
			XLog.Error(e);
			return TableSeat.NoSeat;
		}
		finally
		{
			_inGetRandomBalancedFreeSeat = false;
		}
	}
	/// <summary>
	/// Gives callers the per-table player and free seat counts for the whole model. It uses the
	/// same lock because it also refills the shared free-seat buffer.
	/// </summary>
	public bool GetPlayerAndFreeSeatCounts(ref int[] tablePlayerCounts, ref int[] tableFreeSeatCounts, out int maxTableNum)
	{
		lock (_random)
		return TableBalancingHelpers.GetPlayerAndFreeSeatCounts(Seats.SafeCopy(), null, -1, ref tablePlayerCounts, ref tableFreeSeatCounts, ref _tempAllFreeSeatIds, out maxTableNum);
	}

	#endregion
	#region GetRandom()

	/// <summary>
	/// Shares the model's random source with callers.
	/// </summary>
	public int GetRandom(int maxValue)
	{
		return _random.Next(maxValue);
	}

	#endregion

	#region AssignTentativeRandomSeat()

	/// <summary>
	/// Gives the player the current NextFreeSeat as a tentative seat, or the no-seat marker when
	/// none is free. SetTentativeSeat then draws a new next seat, so the following assignment draws
	/// again.
	/// </summary>
	public void AssignTentativeRandomSeat(PlayerStatus playerStatus)
	{
		if (XLog.Assert(!TentativePlayerSeats.ContainsKey(playerStatus.PlayerId), "AssignTentativeRandomSeat", "AssignTentativeRandomSeat"))
		{
			SetTentativeSeat(playerStatus, NextFreeSeat ?? SeatStatusNoSeat);
		}
	}

	#endregion
	#region ClearTentativeRandomSeat()

	/// <summary>
	/// Passing null removes the player's tentative seat, if any.
	/// </summary>
	public void ClearTentativeRandomSeat(PlayerStatus playerStatus)
	{
		SetTentativeSeat(playerStatus, null);
	}

	#endregion
	#region SetTentativeSeat()

	/// <summary>
	/// Records, replaces or clears a player's tentative seat. Only real seats are marked with the
	/// tentative player; the no-seat marker is stored in the map but never marked. Each change
	/// raises the change event and draws the next free seat again.
	/// </summary>
	public void SetTentativeSeat(PlayerStatus playerStatus, SeatStatus seatStatus)
	{
		if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), "SetTentativeSeat")) return;

		var playerId = playerStatus.PlayerId;

		TentativePlayerSeats.TryGetValue(playerId, out var oldTentativeSeat);

		// clear tentative seat?
		if (seatStatus == null)
		{
			// Clearing a player who has no tentative seat does nothing and raises no event.
			if (oldTentativeSeat != null)
			{
				// ensure the old SeatStatus has no tentative player associated with it
				oldTentativeSeat.TentativeSeatedPlayerStatus = null;

				// remove playerId from tentative seat allocations
				TentativePlayerSeats.Remove(playerId);
				OnTentativePlayerSeatsCollectionChanged();

				RandomiseNextFreeSeat();
			}
		}
		else if (seatStatus.TentativeSeatedPlayerStatus != playerStatus) // don't re-assign to same seat
		{
			// ensure oldTentativeSeat has no tentative player tracked against it
			if (oldTentativeSeat != null)
			{
				oldTentativeSeat.TentativeSeatedPlayerStatus = null;
			}

			// The shared no-seat marker is not tagged with the player, since many players can hold
			// it at once.
			if (!seatStatus.IsNoSeat)
			{
				seatStatus.TentativeSeatedPlayerStatus = playerStatus;
			}

			// add newly selected seat
			TentativePlayerSeats[playerId] = seatStatus;
			OnTentativePlayerSeatsCollectionChanged();

			RandomiseNextFreeSeat();
		}
	}
	#endregion
	#region GetTentativeSeat()

	public SeatStatus GetTentativeSeat(int playerId)
	{
		return TentativePlayerSeats.TryGetValue(playerId, out var seatStatus) ? seatStatus : null;
	}

	#endregion
	#region ClearTentativeSeats()

	/// <summary>
	/// Releases every tentative seat. The event and the redraw still run when the map was already
	/// empty.
	/// </summary>
	public void ClearTentativeSeats()
	{
		foreach (var seatStatus in TentativePlayerSeats.Values)
		{
			seatStatus.TentativeSeatedPlayerStatus = null;
		}

		TentativePlayerSeats.Clear();
		OnTentativePlayerSeatsCollectionChanged();

		RandomiseNextFreeSeat();
	}

	#endregion

	#region Apply() // that is MOVE PLAYER NOW

	/// <summary>
	/// Makes a move take effect now. It drops the player's tentative seat, then moves the player
	/// from their current seat to newSeat with the given time. A null player skips the move, but
	/// the next free seat and status are still refreshed.
	/// </summary>
	public async Task ApplySeating(PlayerStatus playerStatus, TableSeat newSeat, DateTime seatTimeUtc)
	{
		// remove tentative seat for player (if any)
		if (XLog.AssertNotNull(playerStatus, "playerStatus", "ApplySeating"))
		{
			var playerId = playerStatus.PlayerId;

			if (TentativePlayerSeats.TryGetValue(playerId, out var tentativeSeatStatus))
			{
				tentativeSeatStatus.TentativeSeatedPlayerStatus = null;
				TentativePlayerSeats.Remove(playerId);
				OnTentativePlayerSeatsCollectionChanged();
			}

			// Passing the current seat as the previous one makes SetPlayerSeat return early when
			// newSeat is that same seat.
			await SetPlayerSeat(playerStatus, newSeat, playerStatus.Seat, seatTimeUtc);
		}

		RandomiseNextFreeSeat();
		UpdateSeatingStatusDelayed();
	}

	#endregion
	#region GetSeatingInfoString()

	/// <summary>
	/// Builds a short multi-line summary. The final TrimEnd removes the line break left by the last
	/// AppendLine.
	/// </summary>
	public string GetSeatingInfoString()
	{
		var s = new StringBuilder();

		if (!SeatingEnabled)
		{
			if (!SeatingOptionOn)
			{
				s.AppendLine("Seating not enabled");
			}
			else
			{
				s.AppendLine("Seating not active");
				s.AppendLine("(Player Tracking must be set to use Player Database)");
			}
		}
		else
		{
			s.AppendLine(SeatingActive ? "Seating is active" : "Seating enabled");

			s.AppendLine($"{InitialTableCount} table{(InitialTableCount == 1 ? "" : "s")} x {SeatsPerTable} seats");

			// The reserved count is taken from each table's seats rather than from
			// CurrentReservedSeats.
			int reservedSeatCount = GetReservedSeatCount();

			if (reservedSeatCount > 0)
			{
				s.AppendLine($"{reservedSeatCount} reserved seat{(reservedSeatCount == 1 ? "" : "s")}");
			}
		}

		return s.ToString().TrimEnd();
	}

	#endregion

	#region DoSelectPlayerSeat()

	/// <summary>
	/// Shows the seat picker and applies the result. It returns false when the dialog is cancelled
	/// or fails. With moveNow the seat is taken at once, with the time rounded to the second;
	/// otherwise it is stored as a tentative pick.
	/// </summary>
	public async Task<bool> DoSelectPlayerSeatAsync(PlayerStatus playerStatus, SeatStatus currentSeatStatus, bool moveNow, bool selectNoSeat = false, bool selectRandomSeat = false, bool canSelectCurrentSeat = false)
	{
		try
		{
			// create the select seat dialog if needed
			if (_selectSeatDialog == null) _selectSeatDialog = new SelectSeatDialog(this);

			var newSeat = await _selectSeatDialog.ShowSelectPlayerSeatAsync(playerStatus, currentSeatStatus, moveNow, selectNoSeat, selectRandomSeat, canSelectCurrentSeat);

			if (newSeat == null) return false;

			if (moveNow)
			{
				var seatTimeUtc = XUtils.RoundToSeconds(DateTime.UtcNow);
				await ApplySeating(playerStatus, newSeat.Value, seatTimeUtc);
			}
			else
			{
				// A chosen "no seat" is stored as the shared marker, so the player keeps a
				// tentative entry meaning "leave unseated".
				if ((TableSeat)newSeat == TableSeat.NoSeat)
				{
					SetTentativeSeat(playerStatus, SeatStatusNoSeat);
				}
				else
				{
					// If no SeatStatus matches the chosen seat, null is passed, and
					// SetTentativeSeat clears the player's tentative pick.
					var newSeatStatus = GetSeatStatus(newSeat);
					SetTentativeSeat(playerStatus, newSeatStatus);
				}
			}

			return true;
		}
		catch (Exception e)
		{
			XLog.Error(e);
		}

		return false;
	}

	#endregion

	#region Events

	#endregion

	public event Action<int> RequestShowTable;

	/// <summary>
	/// Lets dialogs ask any listener to bring a table number into view.
	/// </summary>
	public void OnRequestShowTable(int tableNum)
	{
		RequestShowTable?.Invoke(tableNum);
	}

	#region EventHandlers

	#region OnPropertyChanged()

	/// <summary>
	/// Listeners are notified first, even while loading. Only the follow-up handlers and the save
	/// are held back by _loading.
	/// </summary>
	protected override void OnPropertyChanged(string propertyName)
	{
		base.OnPropertyChanged(propertyName);

		if (_loading) return;

		// Named settings schedule a save. Any property not listed, such as
		// SeatDisplayAnimationInterval or the status flags, does not.
		bool save = true;

		switch (propertyName)
		{
			case nameof(SeatingOptionOn):
				OnSeatingOptionOnChanged();
				break;
			case nameof(SeatingEnabled):
				OnSeatingEnabledChanged();
				break;
			case nameof(InitialTableCount):
				OnInitialTableCountChanged();
				break;
			case nameof(SeatsPerTable):
				OnSeatsPerTableChanged();
				break;
			case nameof(EnableTableBalancingWarnings):
				OnEnableTableBalancingWarningsChanged();
				break;
			case nameof(TableIndexFormat):
				OnTableIndexFormatChanged();
				break;
			case nameof(InitialReservedSeats):
			case nameof(CurrentReservedSeats):
			case nameof(KeepPlayersInReservedSeats):
			case nameof(SeatDisplayOrder):
			case nameof(SeatDisplaySetting):
			case nameof(SeatDisplayRecentMinutes):
			case nameof(SeatDisplayFullScreenBeforeStartOfGame):
			case nameof(SeatDisplayReplacePreviousNextBlinds):
			case nameof(SeatDisplayScrollSpeed):
			case nameof(SeatDisplayOutlineText):
			case nameof(SeatDisplayTextSize):
				break;
			default:
				save = false;
				break;
		}

		if (save)
		{
			_delayedSaveState?.Start();
		}
	}

	#endregion
	#region CustomTableNames_PropertyChanged()

	/// <summary>
	/// Custom table name edits schedule a save unless a load is in progress.
	/// </summary>
	private void CustomTableNames_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (_loading) return;

		_delayedSaveState.Start();
	}

	#endregion
	#region OnTablesCollectionChanged()

	/// <summary>
	/// Keeps exactly one IsActive listener on each table in the collection, so removed tables stop
	/// triggering redraws.
	/// </summary>
	private void OnTablesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		if (e.OldItems != null)
		{
			foreach (TableStatus table in e.OldItems)
			{
				table.PropertyChanged -= Table_PropertyChanged;
			}
		}

		if (e.NewItems != null)
		{
			foreach (TableStatus table in e.NewItems)
			{
				table.PropertyChanged += Table_PropertyChanged;
			}
		}

		RandomiseNextFreeSeat();
		UpdateSeatingStatusDelayed();

		// A save is scheduled only when tables were added. Removals alone rely on other saves.
		if (!_loading && e.NewItems != null && e.NewItems.Count > 0) _delayedSaveState.Start();
	}

	/// <summary>
	/// Turning a table on or off changes which seats are free, so the next seat is drawn again and
	/// a save is scheduled. SaveState itself does nothing while loading.
	/// </summary>
	private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(TableStatus.IsActive))
		{
			RandomiseNextFreeSeat();
			UpdateSeatingStatusDelayed();
			_delayedSaveState?.Start();
		}
	}
	#endregion
	#region OnSeatedPlayersCollectionChanged()

	private void OnSeatedPlayersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		UpdateSeatingActive();
	}

	#endregion

	#region OnTentativePlayerSeatsCollectionChanged()

	/// <summary>
	/// Tentative picks also count towards SeatingActive, so this runs after every map change before
	/// external listeners are told.
	/// </summary>
	private void OnTentativePlayerSeatsCollectionChanged()
	{
		UpdateSeatingActive();
		TentativePlayerSeatsCollectionChanged?.Invoke();
	}

	public event Action TentativePlayerSeatsCollectionChanged;

	#endregion

	#region UpdateSeatingActive()

	/// <summary>
	/// Active needs seating enabled and at least one seated player or tentative pick. A tentative
	/// "no seat" marker counts as well.
	/// </summary>
	private void UpdateSeatingActive()
	{
		// seating active property should only be on if game AND seating option on AND we have a mode which supports seating AND we have some seated or unseated players
		SeatingActive = SeatingEnabled && ((SeatedPlayers.Count > 0) || (TentativePlayerSeats.Count > 0));
	}

	#endregion
	#region GetStatusDetails() // called via DelayedAction

	private int GetActiveTableCount()
	{
		int count = 0;

		foreach (var table in Tables)
		{
			if (table.IsActive) count++;
		}

		return count;
	}
	/// <summary>
	/// Sums each table's occupied count, whether or not the table is active.
	/// </summary>
	private int GetOccupiedSeatCount()
	{
		int count = 0;

		foreach (var table in Tables)
		{
			count += table.OccupiedSeatCount;
		}

		return count;
	}

	#endregion

	#region OnReservedSeatChanged()

	/// <summary>
	/// The current reserved list always follows the seat flags. The initial list follows only while
	/// seating is inactive, so edits made before play define the layout a reset returns to.
	/// </summary>
	public void OnReservedSeatChanged(SeatStatus seatStatus)
	{
		SetCurrentReservedSeatsFromSeats();

		if (!SeatingActive) SetInitialReservedSeatsFromSeats();

		RandomiseNextFreeSeat();
	}

	#endregion
	#region GetReservedSeatCount()

	/// <summary>
	/// Counts reserved flags over every table, including inactive ones.
	/// </summary>
	private int GetReservedSeatCount()
	{
		int count = 0;

		foreach (var table in Tables)
		{
			foreach (var seat in table.Seats)
			{
				if (seat.IsReservedSeat) count++;
			}
		}

		return count;
	}

	#endregion
	#region UpdateSeatingStatusDelayed()

	/// <summary>
	/// Schedules a status rebuild through the delayed task instead of running it now.
	/// </summary>
	private void UpdateSeatingStatusDelayed()
	{
		_delayedUpdateSeatingStatus.Start();
	}
	/// <summary>
	/// Takes a new status snapshot and then queues a balancing suggestion update. With no seats
	/// yet, it reschedules itself and tries again after the delay.
	/// </summary>
	private void UpdateSeatingStatusNow()
	{
		if (Seats.Count == 0)
		{
			UpdateSeatingStatusDelayed();
			return;
		}

		SeatingStatus = new()
		{
			TableCount = Tables.Count,
			ActiveTableCount = GetActiveTableCount(),
			OccupiedSeatCount = GetOccupiedSeatCount(),
			FreeSeatCount = GetFreeSeatCount(),
			Seats_Count = Seats.Count,
			SeatedPlayers_Count = SeatedPlayers.Count
		};

		UpdateTableBalancingSuggestionsDelayed();
	}

	#endregion

	#region RestoreState()

	/// <summary>
	/// Loads the seating settings with fallback defaults while _loading is still true, so none of
	/// the setters start handlers or saves. It then works out the seating flags directly and loads
	/// tables and players.
	/// </summary>
	public async Task RestoreState()
	{
		var settings = XPlatform.AppSettings(true);

		// seating state
		SeatingOptionOn = settings.GetBoolean(KeyPath("Seating", nameof(SeatingOptionOn)));

		var seatDisplaySetting = settings.GetString(KeyPath("Seating", nameof(SeatDisplaySetting)));
		// Unknown or missing stored text falls back to Off, and parsing ignores case.
		SeatDisplaySetting = Enum.TryParse(seatDisplaySetting, true, out SeatDisplaySetting seatDisplaySettingEnum)
			? seatDisplaySettingEnum
			: SeatDisplaySetting.Off;

		SeatDisplayRecentMinutes = settings.GetInt(KeyPath("Seating", nameof(SeatDisplayRecentMinutes)), 5);
		SeatDisplayFullScreenBeforeStartOfGame = settings.GetBoolean(KeyPath("Seating", nameof(SeatDisplayFullScreenBeforeStartOfGame)));
		SeatDisplayReplacePreviousNextBlinds = settings.GetBoolean(KeyPath("Seating", nameof(SeatDisplayReplacePreviousNextBlinds)));

		var seatDisplayOrder = settings.GetString(KeyPath("Seating", nameof(SeatDisplayOrder)));
		SeatDisplayOrder = Enum.TryParse(seatDisplayOrder, true, out SeatDisplayOrder seatDisplayOrderEnum)
			? seatDisplayOrderEnum
			: SeatDisplayOrder.TableSeat;

		SeatDisplayScrollSpeed = settings.GetInt(KeyPath("Seating", nameof(SeatDisplayScrollSpeed)), 3);
		SeatDisplayTextSize = settings.GetInt(KeyPath("Seating", nameof(SeatDisplayTextSize)), 3);
		SeatDisplayOutlineText = settings.GetBoolean(KeyPath("Seating", nameof(SeatDisplayOutlineText)), false);

		InitialTableCount = settings.GetInt(KeyPath("Seating", nameof(InitialTableCount)), 3);
		SeatsPerTable = settings.GetInt(KeyPath("Seating", nameof(SeatsPerTable)), 9);
		// The initial reserved ids are read with the current table and seat counts, which is why
		// these two settings are loaded first.
		InitialReservedSeats = TableSeat.FromIdList(settings.GetIntList(KeyPath("Seating", nameof(InitialReservedSeats))), InitialTableCount, SeatsPerTable);
		CurrentReservedSeats = TableSeat.FromIdList(settings.GetIntList(KeyPath("Seating", nameof(CurrentReservedSeats))));
		KeepPlayersInReservedSeats = settings.GetBoolean(KeyPath("Seating", nameof(KeepPlayersInReservedSeats)), true);
		EnableTableBalancingWarnings = settings.GetBoolean(KeyPath("Seating", nameof(EnableTableBalancingWarnings)), true);

		var tableIndexFormat = settings.GetString(KeyPath("Seating", nameof(TableIndexFormat)));
		TableIndexFormat = Enum.TryParse(tableIndexFormat, true, out TableIndexFormat tableIndexFormatEnum)
			? tableIndexFormatEnum
			: TableIndexFormat.Numbers;
		// Keeps the static copy equal to the instance value.
		GlobalTableIndexFormat = TableIndexFormat;

		// OnPropertyChanged ignores changes during loading, so the flag updates are called here by
		// hand.
		OnPlayerTrackingModeChanged();

		OnSeatingOptionOnChanged();

		// Tables and seated players are restored here. This is also where _loading is cleared.
		await LoadSeatingData(settings);

		BlindsModel.BlindSchedule.SeatingSettings.CopyFrom(this);
	}

	#endregion
	#region LoadSeatingData()

	/// <summary>
	/// Rebuilds tables and seats from the last session. It waits for player statuses to load,
	/// restores custom names, resizes the tables, reseats players, reapplies inactive tables and
	/// reserved flags, and finally clears _loading.
	/// </summary>
	private async Task LoadSeatingData(ISettings settings)
	{
		try
		{
			// Player statuses must be loaded before seats can be restored from them.
			await _gameStatusModel.WaitForLoadToFinishAsync();

			// The 25 name slots match the "Table1" to "Table25" keys that SaveState writes.
			for (int n = 1; n <= 25; n++)
			{
				CustomTableNames[$"Table{n}"] = settings.GetString(KeyPath("Seating", $"CustomTableName{n}"));
			}

			// we need to reload any existing tables e.g. from last session
			var restoreTableCount = settings.GetInt(KeyPath("Seating", "CurrentTableCount"), 0);

			// don't let reload reduce tables below initial table count
			if (restoreTableCount < InitialTableCount) restoreTableCount = InitialTableCount;

			// For example, 6 saved tables with an initial count of 3 restores 6. A saved count of
			// 2 is raised to 3.
			await SetTableSeatCounts(restoreTableCount, SeatsPerTable);

			// seat any players already seated e.g. moved to end of early session
			await Task.Run(async () =>
			{
				foreach (var playerStatus in _gameStatusModel.PlayerStatuses)
				{
					// Players with a stored seat are seated again, and tournament players without
					// one go to UnseatedPlayers. Passing no previous seat makes SetPlayerSeat
					// process each one.
					if (playerStatus.Seat.IsSeat || playerStatus.IsInTournament)
					{
						await SetPlayerSeat(playerStatus, playerStatus.Seat, TableSeat.NoSeat, playerStatus.SeatTimeUtc);
					}
				}
			});
			
			// sync seats from the tables
			SyncSeatsFromTables();

			// re-deactivate inactive tables
			var inactiveTableNums = settings.GetIntList(KeyPath("Seating", "InactiveTableNums"));
			// Inactive tables are restored after seating, so players at those tables are still
			// seated first.
			if (inactiveTableNums.Count > 0)
			{
				foreach (var table in Tables)
				{
					if (inactiveTableNums.Contains(table.TableNum)) table.IsActive = false;
				}
			}

			// re-set reserved seats for any loaded seats
			var currentReservedSeats = CurrentReservedSeats;

			// Reserved flags are reapplied from the saved current list, since the resize created
			// the seat objects fresh.
			foreach (var seat in Seats)
			{
				seat.IsReservedSeat = currentReservedSeats != null && currentReservedSeats.Contains(seat.Seat);
			}

			RandomiseNextFreeSeat();
			UpdateSeatingStatusDelayed();

			// Only from here on do property changes trigger handlers and saves.
			_loading = false;
		}
		catch (Exception e) { XLog.Error(e); }
	}

	#endregion

	#region SaveState()

	/// <summary>
	/// Writes every seating setting, the current table count, inactive table numbers and custom
	/// names. It then copies the same values into the blind schedule's seating settings.
	/// </summary>
	private void SaveState()
	{
		if (_loading) return;

		var settings = XPlatform.AppSettings(true);

		// seating state
		settings.SetBoolean(KeyPath("Seating", nameof(SeatingOptionOn)), SeatingOptionOn);

		settings.SetString(KeyPath("Seating", nameof(SeatDisplaySetting)), SeatDisplaySetting.ToString());
		settings.SetInt(KeyPath("Seating", nameof(SeatDisplayRecentMinutes)), SeatDisplayRecentMinutes);
		settings.SetBoolean(KeyPath("Seating", nameof(SeatDisplayFullScreenBeforeStartOfGame)), SeatDisplayFullScreenBeforeStartOfGame);
		settings.SetBoolean(KeyPath("Seating", nameof(SeatDisplayReplacePreviousNextBlinds)), SeatDisplayReplacePreviousNextBlinds);

		settings.SetString(KeyPath("Seating", nameof(SeatDisplayOrder)), SeatDisplayOrder.ToString());
		settings.SetInt(KeyPath("Seating", nameof(SeatDisplayScrollSpeed)), SeatDisplayScrollSpeed);
		settings.SetInt(KeyPath("Seating", nameof(SeatDisplayTextSize)), SeatDisplayTextSize);
		settings.SetBoolean(KeyPath("Seating", nameof(SeatDisplayOutlineText)), SeatDisplayOutlineText);

		settings.SetInt(KeyPath("Seating", nameof(InitialTableCount)), InitialTableCount);
		// The live table count is stored separately from InitialTableCount, so a reload can
		// restore tables added during play.
		settings.SetInt(KeyPath("Seating", "CurrentTableCount"), Tables.Count);
		settings.SetInt(KeyPath("Seating", nameof(SeatsPerTable)), SeatsPerTable);
		settings.SetIntList(KeyPath("Seating", nameof(InitialReservedSeats)), TableSeat.ToIdList(InitialReservedSeats, InitialTableCount, SeatsPerTable));
		settings.SetIntList(KeyPath("Seating", nameof(CurrentReservedSeats)), TableSeat.ToIdList(CurrentReservedSeats));
		settings.SetBoolean(KeyPath("Seating", nameof(KeepPlayersInReservedSeats)), KeepPlayersInReservedSeats);
		settings.SetBoolean(KeyPath("Seating", nameof(EnableTableBalancingWarnings)), EnableTableBalancingWarnings);

		settings.SetString(KeyPath("Seating", nameof(TableIndexFormat)), TableIndexFormat.ToString());

		// Active tables map to 0, and the filter drops those entries. Table numbers start at 1, so
		// no real table is lost.
		var inactiveTableNums = Tables.Select(t => t.IsActive ? 0 : t.TableNum).Where(n => n > 0).ToList();
		settings.SetIntList(KeyPath("Seating", "InactiveTableNums"), inactiveTableNums);

		// Unset names are stored as empty strings, so all 25 keys are always written.
		for (int n = 1; n <= 25; n++)
		{
			settings.SetString(KeyPath("Seating", $"CustomTableName{n}"), CustomTableNames.StringProperty($"Table{n}", ""));
		}

		BlindsModel.BlindSchedule.SeatingSettings.CopyFrom(this);
	}

	#endregion

	#region OnSeatingOptionOnChanged()

	private void OnSeatingOptionOnChanged()
	{
		UpdateSeatingFlags();
	}

	#endregion
	#region OnSeatingEnabledChanged()

	/// <summary>
	/// This is an async void handler. When seating turns on, players are first synced into
	/// UnseatedPlayers, and the active flag and status are updated after that completes.
	/// </summary>
	private async void OnSeatingEnabledChanged()
	{
		// when enabling Seating, sync any existing unseated players
		if (SeatingEnabled)
		{
			await SyncUnseatedPlayers();
		}

		UpdateSeatingActive();
		UpdateSeatingStatusDelayed();
	}

	#endregion
	#region OnInitialTableCountChanged()

	/// <summary>
	/// Resizes to the new initial table count and reapplies the initial reserved seats. Nothing
	/// happens while loading or while seating is active.
	/// </summary>
	private async void OnInitialTableCountChanged()
	{
		if (_loading) return;
		if (SeatingActive) return;

		// when changed, resets the table status and re-adjusts the number of tables to the number of initial tables
		// (asynchronous to prevent blocking the UI while adding/removing tables)
		await SetTableSeatCounts(InitialTableCount);
		ResetToInitialReservedSeats();
	}

	#endregion
	#region OnSeatsPerTableChanged()

	/// <summary>
	/// Passing -1 keeps the table count. Unlike the table count handler, this one is not blocked
	/// while seating is active.
	/// </summary>
	private async void OnSeatsPerTableChanged()
	{
		// when changed, re-adjusts the number of seats at each table
		// (asynchronous to prevent blocking the UI while adding/removing seats)
		if (_loading) return;

		await SetTableSeatCounts(-1, SeatsPerTable);
	}

	#endregion
	#region OnEnableTableBalancingWarningsChanged()

	private void OnEnableTableBalancingWarningsChanged()
	{
		UpdateSeatingStatusDelayed();
	}

	#endregion
	#region OnPlayerTrackingModeChanged()

	private void OnPlayerTrackingModeChanged()
	{
		UpdateSeatingFlags();
	}

	#endregion
	#region OnTableIndexFormatChanged()

	/// <summary>
	/// The static format is set first, then each table's names are refreshed on the UI thread with
	/// a yield between tables.
	/// </summary>
	private async void OnTableIndexFormatChanged()
	{
		GlobalTableIndexFormat = TableIndexFormat;

		foreach (var table in Tables)
		{
			await RunOnUIThreadAsync(table.UpdateTableNames);

			await Task.Yield();
		}
	}

	#endregion

	#region UpdateSeatingFlags()

	/// <summary>
	/// Seating is enabled only when the option is on and player tracking uses the database.
	/// </summary>
	private void UpdateSeatingFlags()
	{
		CanEnableSeating = BlindsModel.PlayerTrackingUsesDatabase;
		SeatingEnabled = SeatingOptionOn && CanEnableSeating;
	}

	#endregion

	#endregion
	#region RULES and helper functions

	/// <summary>
	/// Recognises the two leave-seat button texts that GetSeatingActionText builds.
	/// </summary>
	public static bool IsLeaveActionText(string text)
	{
		// checking the string is maybe not the best way, but this is the location of magic strings and it could always be refactored
		return text.Contains("Leave Seat") || text.Contains("Leave Reserved Seat");
	}
	/// <summary>
	/// A seated player shows their seat, labelled reserved when flagged. An unseated player shows
	/// "Waiting for Seat" when the flag is set, otherwise "Not Seated".
	/// </summary>
	public static string GetSeatingStatusText(TableSeat seat, bool isReservedSeat, bool hasTentativeSeat)
	{
		return seat.IsSeat ? $"{(isReservedSeat?"Reserved Seat":"Seat")}: {seat}" : (hasTentativeSeat ? "Waiting for Seat" : "Not Seated");
	}
	/// <summary>
	/// Collects the player's seat facts and defers to the static overload. With moveNow the
	/// reference seat is the previous seat, unless someone now occupies it; otherwise it is the
	/// player's tentative pick.
	/// </summary>
	public string GetSeatingActionText(PlayerStatus playerStatus, bool selectRandomSeat, bool selectNoSeat, bool moveNow, out TableSeat? selectedSeat, out string buttonText)
	{
		bool isPlayerInTournament = playerStatus.IsInTournament;

		var nextFreeTableSeat = NextFreeSeat?.Seat ?? TableSeat.NoSeat;
		var currentSeat = playerStatus.Seat;
		var currentSeatStatus = GetSeatStatus(currentSeat) ?? SeatStatusNoSeat;
		var isCurrentlyReservedSeat = currentSeatStatus.IsReservedSeat;

		SeatStatus previousSeatStatus;

		if (moveNow)
		{
			// this should not be an occupied seat
			previousSeatStatus = GetSeatStatus(playerStatus.PreviousSeat);
			if (previousSeatStatus != null && previousSeatStatus.IsOccupiedSeat) previousSeatStatus = null;
		}
		else
		{
			previousSeatStatus = GetTentativeSeat(playerStatus.PlayerId); 
		}

		// Also passed on is KeepPlayersInReservedSeats, which decides whether "no seat" can take a
		// player out of a reserved seat.
		return GetSeatingActionText(currentSeat, isCurrentlyReservedSeat, previousSeatStatus?.Seat, nextFreeTableSeat, isPlayerInTournament, selectRandomSeat, selectNoSeat, moveNow, KeepPlayersInReservedSeats, out selectedSeat, out buttonText);
	}

	/// <summary>
	/// Works out the seat a button would apply and its caption. In selectedSeat, null means stay
	/// where you are and the no-seat value means unseat. The result is given only through the out
	/// parameters, and the method returns null.
	/// </summary>
	public static string GetSeatingActionText(TableSeat currentSeat, bool isCurrentlyReservedSeat, TableSeat? previousSeat, TableSeat nextFreeSeat, bool isPlayerInTournament, bool selectNextFreeSeat, bool selectNoSeat, bool moveNow, bool keepPlayersInReservedSeats, out TableSeat? selectedSeat, out string buttonText)
	{
		string GetStayInSeatText() => isCurrentlyReservedSeat ? "Stay in Reserved Seat" : "Stay in Seat";
		string GetLeaveSeatText() => isCurrentlyReservedSeat ? "Leave Reserved Seat" : "Leave Seat";

		// For example, a player in a reserved seat asked to select no seat, with
		// keepPlayersInReservedSeats set and no previous seat, gets a null selection and "Stay in
		// Reserved Seat".
		var playerHasSeat = currentSeat.IsSeat;

		// seat can be NoSeat, set seat or reserved seat
		// if previousSeat = null, then we don't have a previously selected seat so use nextFreeSeat
		if (previousSeat == null)
		{
			// Random selection and immediate moves both take the next free seat for an unseated
			// player, while a seated player keeps their seat.
			if (selectNextFreeSeat || moveNow)
			{
				// player will stay in current seat if seated
				if (playerHasSeat)
				{
					selectedSeat = null;
					buttonText = $"{GetStayInSeatText()}: {currentSeat}";
				}
				else if (nextFreeSeat.IsNoSeat)
				{
					// there are no free seats, so we can only stay unseated
					selectedSeat = TableSeat.NoSeat;
					buttonText = "No Free Seats";
				}
				else
				{
					// we have a free seat, so use it
					selectedSeat = nextFreeSeat;
					buttonText = "Take Next Random Seat: " + nextFreeSeat.ToLongString();
				}
			}
			else if (selectNoSeat)
			{
				if (!playerHasSeat)
				{
					// wasn't seated anywhere, so we stay unseated
					selectedSeat = TableSeat.NoSeat;
					buttonText = "Not Seated";
				}
				else if (isCurrentlyReservedSeat && keepPlayersInReservedSeats)
				{
					// players are kept in reserved seats, so stay in the current seat
					selectedSeat = null;
					buttonText = $"{GetStayInSeatText()}: {currentSeat}";
				}
				else
				{
					// was seated somewhere, so we become unseated
					selectedSeat = TableSeat.NoSeat;
					buttonText = GetLeaveSeatText() + ": " + currentSeat.ToLongString();
				}
			}
			else
			{
				// no seating behaviour we recognise, so tell the user what's happening without allowing interaction
				selectedSeat = null;
				buttonText = GetSeatingStatusText(currentSeat, isCurrentlyReservedSeat, isPlayerInTournament);
			}
		}
		else // we have a previously selected seat so we should prefer this over the defaults
		{
			// A remembered seat takes priority. For a seated player it means stay, leave, or
			// change to that seat.
			if (playerHasSeat)
			{
				if (previousSeat == currentSeat) // same seat - always allow staying in an already selected seat
				{
					selectedSeat = null;
					buttonText = $"{GetStayInSeatText()}: {previousSeat.Value}";
				}
				else if (previousSeat == TableSeat.NoSeat) // leave the current seat
				{
					selectedSeat = TableSeat.NoSeat;
					buttonText = $"{GetLeaveSeatText()}: {currentSeat}";
				}
				else // move from the current seat to the selected seat
				{
					selectedSeat = previousSeat;
					buttonText = $"Change Seat: {currentSeat} => {previousSeat.Value.ToLongString()}";
				}
			}
			else if (previousSeat == TableSeat.NoSeat) // become unseated is always an option
			{
				// An unseated player whose remembered choice is no seat is offered to stay
				// unseated.
				selectedSeat = TableSeat.NoSeat;
				buttonText = "Stay Unseated";
			}
			else if (moveNow) // offer going back into the previous seat
			{
				selectedSeat = previousSeat;
				buttonText = "Return to Seat: " + previousSeat.Value.ToLongString();
			}
			else if (currentSeat == previousSeat) // already at previous seat
			{
				selectedSeat = null;
				buttonText = $"{GetStayInSeatText()}: {previousSeat.Value}";
			}
			else
			{
				selectedSeat = previousSeat;
				buttonText = "Take Selected Seat: " + previousSeat.Value.ToLongString();
			}
		}

		return null;
	}

	#endregion

	#region Reserved Seats

	#region ResetToInitialReservedSeats()

	/// <summary>
	/// Marks exactly the seats listed in InitialReservedSeats as reserved and makes that list
	/// current. A null list clears every reserved flag.
	/// </summary>
	public void ResetToInitialReservedSeats()
	{
		var initialReservedSeats = InitialReservedSeats;

		foreach (var seat in Seats)
		{
			seat.IsReservedSeat = initialReservedSeats != null && initialReservedSeats.Contains(seat.Seat);
		}

		CurrentReservedSeats = initialReservedSeats;
	}

	#endregion
	#region SetInitialReservedSeatsFromSeats()

	/// <summary>
	/// Takes the reserved flags from every seat and stores them, sorted, as the layout a reset
	/// restores.
	/// </summary>
	public void SetInitialReservedSeatsFromSeats()
	{
		// create a list of all reserved seats
		var reservedSeats = new List<TableSeat>();

		// The reserved seats are sorted before they are stored.
		reservedSeats.AddRange(Seats
			.Where(s => s.IsReservedSeat)
			.Select(s => s.Seat)
			.Order());

		InitialReservedSeats = new List<TableSeat>(reservedSeats);
	}

	#endregion
	#region SetCurrentReservedSeatsFromSeats()

	/// <summary>
	/// The same collection as above, stored as the live reserved list that SaveState writes and
	/// LoadSeatingData reapplies.
	/// </summary>
	public void SetCurrentReservedSeatsFromSeats()
	{
		// create a list of all reserved seats
		var reservedSeats = new List<TableSeat>();

		reservedSeats.AddRange(Seats
			.Where(s => s.IsReservedSeat)
			.Select(s => s.Seat)
			.Order());

		CurrentReservedSeats = new List<TableSeat>(reservedSeats);
	}

	#endregion

	#endregion

	#region GetLongTableName()

	/// <summary>
	/// A custom name wins when set. Otherwise the text is the given format, or the localised
	/// "table" word, followed by the table index in the current format.
	/// </summary>
	public string GetLongTableName(int tableNum, string defaultFormat = null)
	{
		string tableName = CustomTableNames.StringProperty($"Table{tableNum}","");
		if (!string.IsNullOrEmpty(tableName)) return tableName;

		defaultFormat ??= Lang.GetString(LangStringId.seating_table);
		return defaultFormat + $" {TableStatus.FormatTableIndex(tableNum)}";
	}

	#endregion

	#region ShowUnseatedActionDialog()

	public async Task ShowUnseatedActionDialogAsync()
	{
		_unseatedPlayersDialog ??= new UnseatedPlayersDialog(this);

		await _unseatedPlayersDialog.ShowAsync();
	}

	#endregion
	#region ShowTableActionDialog()

	/// <summary>
	/// Shows the table menu and performs the chosen action. The result is the new table number for
	/// Add Table and -1 otherwise.
	/// </summary>
	public async Task<int> ShowTableActionDialogAsync(TableStatus table)
	{
		if (_tableActionDialog == null) _tableActionDialog = new TableActionDialog(this);

		var action = await _tableActionDialog.ShowAsync(table);

		return await DoTableAction(action, table);
	}

	#endregion
	#region DoTableAction()

	private async Task<int> DoTableAction(TableAction action, TableStatus table = null)
	{
		// This stays -1 unless the Add Table action returns a number.
		int newTableNum = -1;

		try
		{
			switch (action)
			{
				case TableAction.BreakTable:
				{
					if (!XLog.AssertNotNull(table, "table", "DoTableAction")) return -1;

					await ShowBreakTableDialog(table);
					break;
				}
				case TableAction.MakeFinalTable:
				{
					if (!XLog.AssertNotNull(table, "table", "DoTableAction")) return -1;

					await ShowMakeFinalTableDialog(table);
					break;
				}
				case TableAction.TableBalancing:
				{
					await ShowTableBalancingDialog();
					break;
				}
				case TableAction.ActivateTable:
				{
					if (!XLog.AssertNotNull(table, "table", "DoTableAction")) return -1;

					table.IsActive = true;
					break;
				}
				case TableAction.DeactivateTable:
				{
					if (!XLog.AssertNotNull(table, "table", "DoTableAction")) return -1;

					table.IsActive = false;
					break;
				}
				case TableAction.AddTable:
				{
					newTableNum = await DoAddTable();
					break;
				}
				case TableAction.None:
				{
					// no action
					await Task.Yield();
					break;
				}
				default:
					XLog.Error($"Unsupported TableAction '{action}'");
					break;
			}
		}
		catch (Exception e)
		{
			XLog.Error(e);
		}
		
		return newTableNum;
	}

	#endregion

	#region ShowBreakTableDialog()

	/// <summary>
	/// Opens the break-table dialog for one table and reuses the dialog between calls.
	/// </summary>
	public async Task ShowBreakTableDialog(TableStatus table)
	{
		if (!XLog.AssertNotNull(table, "table", "ShowBreakTableDialog")) return;

		if (_breakTableDialog == null)
		{
			_breakTableDialog = new BreakTableDialog(this);
		}

		// The same short Windows pause that ShowTableBalancingDialog makes before showing its
		// dialog.
		if (XPlatform.IsWindows) await Task.Delay(100);

		await _breakTableDialog.ShowAsync(table);
	}

	#endregion
	#region GetBreakTableSuggestions()

	/// <summary>
	/// Suggests a new seat for each occupied seat at the table being broken. Seats are drawn from
	/// the other tables with balancing. Non-players, and anyone left over when free seats run out,
	/// get the no-seat marker.
	/// </summary>
	public Dictionary<PlayerStatus, SeatStatus> GetBreakTableSuggestions(TableStatus table)
	{
		var suggestions = new Dictionary<PlayerStatus, SeatStatus>();

		if (!XLog.AssertArgumentNotNull(table, "table", "GetBreakTableSuggestions")) return suggestions;

		// One seat is requested for each player at the table, and the table itself is excluded so
		// nobody is moved back to it.
		var takenSeats = GetRandomBalancedFreeSeats(table.PlayerCount, ignoreTableNumber: table.TableNum);

		foreach (var seat in table.Seats)
		{
			if (!seat.IsOccupiedSeat) continue;

			// Non-players do not use up a drawn seat, so the next player still gets the seat at
			// the head of the list.
			if (seat.IsOccupiedByNonPlayer || takenSeats.Count == 0)
			{
				suggestions[seat.SeatedPlayerStatus] = SeatStatusNoSeat;
			}
			else
			{
				var takenSeat = takenSeats[0];
				takenSeats.RemoveAt(0);
				suggestions[seat.SeatedPlayerStatus] = takenSeat;
			}
		}

		return suggestions;
	}

	#endregion
	#region GetUnseatedPlayerMovementSuggestions()

	/// <summary>
	/// Pairs unseated players, in list order, with balanced free seats drawn in one batch. Players
	/// beyond the free seats get the no-seat marker.
	/// </summary>
	public Dictionary<PlayerStatus, SeatStatus> GetUnseatedPlayerMovementSuggestions()
	{
		var suggestions = new Dictionary<PlayerStatus, SeatStatus>();

		if (UnseatedPlayers.Count == 0) return suggestions;

		var freeSeats = GetRandomBalancedFreeSeats(UnseatedPlayers.Count);

		foreach (var unseatedPlayer in UnseatedPlayers)
		{
			if (freeSeats.Count == 0)
			{
				// no seat available
				suggestions[unseatedPlayer] = SeatStatusNoSeat;
			}
			else
			{
				var newSeat = freeSeats[0];
				freeSeats.RemoveAt(0);

				// suggestion
				suggestions[unseatedPlayer] = newSeat;
			}
		}

		return suggestions;
	}

	#endregion
	#region MovePlayers()

	/// <summary>
	/// Applies a set of moves behind a progress box, with the same seat time for all. It can then
	/// deactivate a table, usually the one just emptied.
	/// </summary>
	public async Task MovePlayers(Dictionary<PlayerStatus, SeatStatus> playerMovements, string workingMessageCaption, TableStatus deactivateTable = null)
	{
		try
		{
			// async
			using (var progressBox = new XProgressDialogBox(workingMessageCaption, "Moving players..."))
			{
				// This one-second pause, and the one at the end, keep the progress box on screen.
				await Task.Delay(1000);

				var seatTimeUtc = XUtils.RoundToSeconds(DateTime.UtcNow);

				// move each player
				foreach (var playerStatus in playerMovements.Keys)
				{
					var newSeatStatus = playerMovements[playerStatus];

					await ApplySeating(playerStatus, newSeatStatus.Seat, seatTimeUtc);
				}
				
				// The table is deactivated only after every player has moved, so the moves still
				// see it as active.
				if (deactivateTable != null && deactivateTable.IsActive)
				{
					progressBox.Text = "Deactivating table...";
					deactivateTable.IsActive = false;
				}

				await Task.Delay(1000);
			}
		}
		catch (Exception e) { XLog.Error(e); }
	}

	#endregion

	#region ShowMakeFinalTableDialog()

	/// <summary>
	/// Opens the final-table dialog for the chosen table and reuses the dialog between calls.
	/// </summary>
	public async Task ShowMakeFinalTableDialog(TableStatus table)
	{
		if (!XLog.AssertNotNull(table, "table", "ShowMakeFinalTableDialog")) return;

		if (_finalTableDialog == null)
		{
			_finalTableDialog = new MakeFinalTableDialog(this);
		}

		if (XPlatform.IsWindows) await Task.Delay(100);

		await _finalTableDialog.ShowAsync(table);
	}

	#endregion
	#region GetFinalTableSuggestions()

	/// <summary>
	/// Plans the seating for a final table. seatSuggestions maps seats to players,
	/// unseatedSuggestions holds players still without a seat, and minTableSizeAdjusted reports
	/// whether the player count calls for a different table size.
	/// </summary>
	public void GetFinalTableSuggestions(TableStatus table, bool minimiseChangesIfPossible, bool keepReservedSeats,
		out Dictionary<TableSeat, PlayerStatus> seatSuggestions, out List<PlayerStatus> unseatedSuggestions, out bool minTableSizeAdjusted)
	{
		seatSuggestions = new Dictionary<TableSeat, PlayerStatus>();
		unseatedSuggestions = new List<PlayerStatus>();
		minTableSizeAdjusted = false;

		if (!XLog.AssertArgumentNotNull(table, "table", "GetFinalTableSuggestions")) return;

		// we keep any non-empty seats
		foreach (var seatStatus in SeatedPlayers)
		{
			// The seated entries are walked in list order. This order, followed by
			// UnseatedPlayers, is the order in which candidates receive seats.
			var playerStatus = seatStatus?.SeatedPlayerStatus;

			if (playerStatus != null && playerStatus.IsInTournament)
			{
				// A player kept in a reserved seat keeps their current seat, even if it is not at
				// the final table.
				if (keepReservedSeats && seatStatus.IsReservedSeat)
				{
					// store reserved seat in suggestions
					seatSuggestions[seatStatus.Seat] = playerStatus;
				}
				else
				{
					// store free seat in candidates
					unseatedSuggestions.Add(playerStatus);
				}
			}
		}

		foreach (var playerStatus in UnseatedPlayers)
		{
			// all unseated players are free seat candidates
			if (playerStatus != null && playerStatus.IsInTournament)
			{
				unseatedSuggestions.Add(playerStatus);
			}
		}

		// if both tables are the same size, then we don't want to change the size of the final table
		int maxSeatsOverride = -1, 
			finalTableTotalSeats = table.Seats.Count,
			playerCount = unseatedSuggestions.Count,
			reservedTableSeatCount = table.ReservedSeatCount,
			finalTableFilledSeatCount = finalTableTotalSeats - (keepReservedSeats? reservedTableSeatCount : 0),
			additionalFinalTableSeatsRequiredCount = playerCount - finalTableFilledSeatCount;

		// we should increase seat counts on the final table to at least accommodate the players
		if (additionalFinalTableSeatsRequiredCount > 0 && finalTableTotalSeats+ additionalFinalTableSeatsRequiredCount <= 12)
		{
			// For example, with 9 seats, 2 reserved seats kept and 10 players, 7 seats are
			// fillable and 3 more are needed. Since 9 + 3 = 12 is within the cap of 12, the table
			// may grow to 12.
			minTableSizeAdjusted = true;

			// these suggested players will all take their suggested seat/s - so we want to ensure final table is at least the right table size to accommodate them
			if (minimiseChangesIfPossible)
			{
				maxSeatsOverride = finalTableTotalSeats + additionalFinalTableSeatsRequiredCount;
			}
		}
		// we should reduce the seat count on the final table so we don't have random empty seats
		else if (additionalFinalTableSeatsRequiredCount < 0 && (finalTableTotalSeats + additionalFinalTableSeatsRequiredCount) > 1)
		{
			// For example, with 9 seats, no reserved seats kept and 6 players, the difference is
			// -3 and 9 - 3 = 6 is above 1, so the table may shrink to 6.
			minTableSizeAdjusted = true;

			if (minimiseChangesIfPossible)
			{
				maxSeatsOverride = finalTableFilledSeatCount + additionalFinalTableSeatsRequiredCount;
			}
		}
		
		// we have some players remaining to allocate silently
		// - tables should all be evenly populated if up to max seats (excluding reserved or all seats if filling reserver seats)
		//   to do this, we pick a random free seat from any table and allocate it - repeat until no seats left
		var sampleSeats = GetRandomSeatsForTable(table, !keepReservedSeats, maxSeatsOverride);
		// Without minimiseChangesIfPossible the override stays -1, and the table's own candidate
		// seats are used unchanged.
		foreach (var tableSeat in sampleSeats)
		{
			// Once every candidate has a seat the method stops. Candidates left after the seats
			// run out stay in unseatedSuggestions.
			if (unseatedSuggestions.Count == 0) { return; }

			seatSuggestions[tableSeat] = unseatedSuggestions[0];
			unseatedSuggestions.RemoveAt(0);
		}
	}

	#endregion
	#region MakeFinalTable()

	/// <summary>
	/// Unseats players at every non-empty table, deactivates the other tables, activates the final
	/// table and then applies the planned seats. Steps are spaced with pauses so the progress box
	/// is readable.
	/// </summary>
	public async Task MakeFinalTable(TableStatus finalTable, Dictionary<TableSeat, PlayerStatus> seatSuggestions)
	{
		try
		{
			// async
			using (var progressBox = new XProgressDialogBox($"Final Table - Table {finalTable.TableIndex}", ""))
			{
				// A single seat time is used, so every moved player shares the same timestamp.
				var seatTimeUtc = XUtils.RoundToSeconds(DateTime.UtcNow);

				// break all other tables
				foreach (var table in Tables)
				{
					// break all (other) non-empty tables
					if (!table.IsEmptyTable)
					{
						// The final table is processed too, so players there whose planned seat
						// differs are unseated first.
						progressBox.Text = $"Breaking Table {table.TableIndex}";
						
						// all players to be moved
						await Task.Delay(1000);

						foreach (var seat in table.Seats)
						{
							// Seats without a player are skipped.
							var playerStatus = seat.SeatedPlayerStatus;
							if (playerStatus == null) continue;

							// players already in their suggested final table seat stay where they are
							if (table == finalTable && seatSuggestions.TryGetValue(seat.Seat, out var keepPlayer) && keepPlayer == playerStatus) continue;

							await ApplySeating(playerStatus, TableSeat.NoSeat, seatTimeUtc);
						}
					}

					// Every active table except the final one is deactivated, including empty
					// ones.
					if (table.IsActive && table != finalTable)
					{
						// deactivate after break
						table.IsActive = false;
					}
				}
				
				if (!finalTable.IsActive)
				{
					// activate the new final table
					progressBox.Text = $"Activating Table {finalTable.TableIndex}";

					await Task.Delay(1000);

					finalTable.IsActive = true;
				}

				// now we have broken out the other tables we can reseat the suggested players
				progressBox.Text = "Reseating Players";

				// this allows us to move them to the seat they already have without upsetting other seats
				foreach (var seatId in seatSuggestions.Keys)
				{
					// A player kept in a reserved seat at another table is unseated above and put
					// back here, because that seat is still a key in seatSuggestions.
					var playerToMove = seatSuggestions[seatId];

					// NOTE: ApplySeating() will do nothing if player is already in desired seat
					await ApplySeating(playerToMove, seatId, seatTimeUtc);
				}

				await Task.Delay(1000);
			}
		}
		catch (Exception e) { XLog.Error(e); }
	}

	#endregion

	#region Table Balancing

	#region TableBalancingMaxPlayersDiff

	/// <summary>
	/// Tables within this many players of each other count as balanced, and then any free seat may
	/// be drawn.
	/// </summary>
	public int TableBalancingMaxPlayersDiff = 1;

	#endregion
	#region EnableTableBalancing

	/// <summary>
	/// While this is false, every pick is drawn from all free seats without balancing.
	/// </summary>
	private bool EnableTableBalancing = true;

	#endregion
	#region TableBalancingSuggestions

	/// <summary>
	/// The last computed suggestions, never null. They are set without an immediate notification
	/// and announced after all related flags have been updated.
	/// </summary>
	public IReadOnlyList<TableBalancingSuggestion> TableBalancingSuggestions
	{
		get => Get<IReadOnlyList<TableBalancingSuggestion>>(TableBalancingSuggestionsNone);
		private set => Set(value);
	}

	#endregion
	#region ShowTableBalancingSuggestionsWarning

	public bool ShowTableBalancingSuggestionsWarning
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion
	#region ShowUnseatedPlayersWarning

	public bool ShowUnseatedPlayersWarning
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion
	#region ShowSeatingWarning

	public bool ShowSeatingWarning
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion

	#region UpdateTableBalancingSuggestionsDelayed()

	/// <summary>
	/// Created on first use, with the same 200 ms delay as the other delayed tasks.
	/// </summary>
	private XDelayedTask _delayedUpdateTableBalancingSuggestions;

	public void UpdateTableBalancingSuggestionsDelayed()
	{
		_delayedUpdateTableBalancingSuggestions ??= new(async () => await UpdateTableBalancingSuggestionsInternal(), 200, false, true);
		_delayedUpdateTableBalancingSuggestions.Start();
	}

	#endregion
	#region GetTableBalancingSuggestions()

	/// <summary>
	/// Returns the cached suggestions after one yield. It does not recompute them.
	/// </summary>
	public async Task<IReadOnlyList<TableBalancingSuggestion>> GetTableBalancingSuggestions()
	{
		await Task.Yield();

		return TableBalancingSuggestions;
	}

	#endregion

	#region UpdateTableBalancingSuggestionsInternal()

	/// <summary>
	/// Recomputes the balancing suggestions and the three warning flags. All values are stored
	/// before any notification, so listeners see a consistent set. The suggestions are always
	/// announced, and each flag only when it changed.
	/// </summary>
	private async Task UpdateTableBalancingSuggestionsInternal()
	{
		// Both settings are read once before the await, so the flags are based on the values from
		// the start of the call.
		var isSeatingEnabled = SeatingEnabled;
		var showWarningsEnabled = EnableTableBalancingWarnings;

		var tableBalancingSuggestions = await TableBalancingSuggestion.GetTableBalancingSuggestionsInternal(this);

		// Either warning needs both the warnings setting and seating enabled. The combined warning
		// is on when either one is.
		bool showTableBalancingSuggestionsWarning = showWarningsEnabled && isSeatingEnabled && tableBalancingSuggestions.Count > 0;
		bool showUnseatedPlayersWarning = showWarningsEnabled && isSeatingEnabled && UnseatedPlayers.Count > 0;
		bool showSeatingWarning = showWarningsEnabled && (showTableBalancingSuggestionsWarning  || showUnseatedPlayersWarning);

		SetPropertyWithoutNotify(nameof(TableBalancingSuggestions), tableBalancingSuggestions);
		var suggestionsWarningChanged = SetPropertyWithoutNotify(nameof(ShowTableBalancingSuggestionsWarning), showTableBalancingSuggestionsWarning);
		var unseatedWarningChanged = SetPropertyWithoutNotify(nameof(ShowUnseatedPlayersWarning), showUnseatedPlayersWarning);
		var warningChanged = SetPropertyWithoutNotify(nameof(ShowSeatingWarning), showSeatingWarning);

		NotifyPropertyChanged(nameof(TableBalancingSuggestions));

		if (suggestionsWarningChanged) NotifyPropertyChanged(nameof(ShowTableBalancingSuggestionsWarning));
		if (unseatedWarningChanged) NotifyPropertyChanged(nameof(ShowUnseatedPlayersWarning));
		if (warningChanged) NotifyPropertyChanged(nameof(ShowSeatingWarning));
			
		foreach (var tableStatus in Tables)
		{
			// A table shows a warning only when warnings are on and at least one suggestion names
			// that table.
			tableStatus.ShowSeatingWarning = showSeatingWarning && tableBalancingSuggestions.FirstOrDefault(s => s.TableNum == tableStatus.TableNum) != null;
		}
	}

	#endregion
	#region ShowTableBalancingHelper()

	/// <summary>
	/// Lets the user pick a balancing suggestion and then carries it out. A cancelled dialog does
	/// nothing.
	/// </summary>
	private async Task ShowTableBalancingDialog()
	{
		_tableBalancingDialog ??= new TableBalancingDialog(this);

		if (XPlatform.IsWindows) await Task.Delay(100);  // allows time for drop down to switch to Cancel button

		var suggestion = await _tableBalancingDialog.ShowAsync(null);

		if (suggestion != null)
		{
			if (XPlatform.IsWindows) await Task.Delay(100);
			
			await suggestion.DoAction(this);
		}
	}

	#endregion
	#region DoAddTable()

	/// <summary>
	/// Adds one table and returns its number. It returns -1 when the count would go past 25.
	/// </summary>
	public async Task<int> DoAddTable()
	{
		var newTableCount = Tables.Count + 1;
		if (!XLog.Assert(newTableCount <= 25, "Maximum table count (25) reached.", "DoAddTable")) return -1;

		// Only the table count changes, and the new table gets the current seats per table.
		await SetTableSeatCounts(newTableCount);

		return newTableCount;
	}

	#endregion

	#endregion
}
