/*
 * Shows seating in two columns: a list of table names on the left and, on the right, a detail view
 * chosen by what the list has selected. That detail view is a table status view, an unseated
 * players view, or a No Seat or random seat text. The Mode flags given at construction decide
 * which of these views are built, which selection features the table status view turns on, and
 * which child button events are wired up and raised again as this class's events. SelectedSeat is
 * kept in step both ways with the table status view through bindings. Any change to the model's
 * table collection schedules a delayed check that the list still has something selected.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Seating.Views.Browser.ItemList;
using BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser;

public class SeatingBrowser2Col : XTableLayoutView
{
	private readonly SeatingModel _seatingModel;
	/// <summary>
	/// Read only once, while CreateView builds the child views, so a different mode needs a new
	/// instance.
	/// </summary>
	private readonly Mode _mode;
	private TableNamesListView _tableNamesListView;
	private XTextView _txtNoSeatView;
	private XTextView _txtRandomSeatView;
	private UnseatedPlayersView _unseatedPlayersView;
	private TableStatusView _tableStatusView;
	/// <summary>
	/// Delays and merges calls to the list's EnsureSomethingIsSelected. Table collection changes
	/// start it, and explicit table or player selection cancels it so a pending check cannot
	/// override that choice.
	/// </summary>
	private XDelayedTask _delayedEnsureSomethingIsSelected;
	public event Func<Task> UnseatedActionButtonClicked;
	public event Func<TableStatus, Task> TableActionButtonClicked;
	public event Action<PlayerStatus> GoToPlayerButtonClicked;
	public event Action<SeatStatus> SeatNumClicked;

	/// <summary>
	/// Flags can be combined; for example ShowUnseated | SelectFreeSeat = 5 builds the unseated
	/// view and turns on free seat selection in the table status view.
	/// </summary>
	[Flags]
	public enum Mode
	{
		None = 0,
		ShowUnseated = 1,
		ShowNoSeatAndRandomSeat = 2,
		SelectFreeSeat = 4,
		SelectReservedSeats = 8,
		EnableTableAndPlayerActionButtons = 16,
	}

	private bool ShowUnseatedItem => _mode.HasFlag(Mode.ShowUnseated);
	private bool ShowNoSeatAndRandomSeatItems => _mode.HasFlag(Mode.ShowNoSeatAndRandomSeat);
	private bool EnableSelectFreeSeatMode => _mode.HasFlag(Mode.SelectFreeSeat);
	private bool EnableSelectReservedSeatsMode => _mode.HasFlag(Mode.SelectReservedSeats);
	private bool EnableTableAndPlayerActionButtons => _mode.HasFlag(Mode.EnableTableAndPlayerActionButtons);

	public SeatingBrowser2Col(SeatingModel seatingModel, Mode mode)
	{
		_seatingModel = seatingModel;
		_mode = mode;
		// Assigned before the bindings below exist, so this first value is not pushed to the table
		// status view.
		SelectedSeat = TableSeat.NoSeat;
		CreateView();
		Bind(nameof(HeightFillParent), OnHeightFillParentChanged);
		Bind(nameof(SelectedSeat), OnSelectedSeatChanged);
	}

	public TableSeat SelectedSeat
	{
		get => Get(TableSeat.NoSeat);
		set => Set(value);
	}

	public TableSeat PlayerCurrentSeat
	{
		get => _tableStatusView.PlayerCurrentSeat;
		// The chained assignment writes the same seat to both the list and the status view, while
		// the getter reads only the status view.
		set => _tableNamesListView.PlayerCurrentSeat = _tableStatusView.PlayerCurrentSeat = value;
	}

	public bool IsNoSeatSelected => _tableNamesListView.SelectionIsNoSeat;
	public bool IsRandomSeatSelected => _tableNamesListView.SelectionIsRandomSeat;

	public async Task SelectNoSeat()
	{
		await _tableNamesListView.SelectNoSeat();
	}

	/// <summary>
	/// Sets the random seat text and SelectedSeat from the model's next free seat before the list
	/// selection moves; OnTableListSelectionChanged refreshes them again once the random item is
	/// selected.
	/// </summary>
	public Task SelectRandomSeat()
	{
		UpdateRandomSeatView();
		return _tableNamesListView.SelectRandomSeat();
	}

	/// <summary>
	/// For a real seat only its table is selected in the list. Assigning SelectedSeat afterwards
	/// overrides whatever OnTableListSelectionChanged set, such as NoSeat outside free seat mode.
	/// </summary>
	public async Task SelectSeat(TableSeat seat)
	{
		if (seat.IsNoSeat)
		{
			await SelectNoSeat();
		}
		else
		{
			await _tableNamesListView.SelectTable(seat.TableNum);
		}

		SelectedSeat = seat;
	}

	public async Task ShowTable(int tableNum)
	{
		CancelEnsureSomethingIsSelected();
		await _tableNamesListView.SelectTable(tableNum);
	}

	/// <summary>
	/// Checks the tentative seat first, then the actual seat, then the unseated list. It returns
	/// false, without changing the list, when the player is unknown or matches none of these.
	/// </summary>
	public async Task<bool> SelectPlayer(int playerId)
	{
		CancelEnsureSomethingIsSelected();
		var tentativeSeat = _seatingModel.GetTentativeSeat(playerId);
		if (tentativeSeat != null)
		{
			if (tentativeSeat.IsNoSeat)
			{
				await _tableNamesListView.SelectUnseated();
			}
			else
			{
				await _tableNamesListView.SelectTable(tentativeSeat.TableNum);
			}

			return true;
		}

		var playerStatus = _seatingModel.GetPlayerStatus(playerId);
		if (playerStatus == null)
		{
			return false;
		}

		if (playerStatus.Seat.IsSeat)
		{
			await _tableNamesListView.SelectTable(playerStatus.Seat.TableNum);
			return true;
		}

		if (_seatingModel.UnseatedPlayers.Contains(playerStatus))
		{
			await _tableNamesListView.SelectUnseated();
			return true;
		}

		return false;
	}

	public bool ShowTableAndPlayerActionButtons
	{
		get => _tableStatusView.EnableTableAndPlayerActionButtons;
		set
		{
			// The unseated view exists only when ShowUnseated was given.
			if (_unseatedPlayersView != null)
			{
				_unseatedPlayersView.ShowPlayerActionButtons = value;
			}
			_tableStatusView.EnableTableAndPlayerActionButtons = value;
		}
	}

	private void CreateView()
	{
		MarginsAll = 5;
		// Button-style list items appear only when seating warnings are enabled in AppConfig and
		// action buttons were requested.
		var isButtonView = (AppConfig.EnableSeatingWarnings && EnableTableAndPlayerActionButtons);
		// The right padding is wider when the unseated item is shown.
		_tableNamesListView = new TableNamesListView(_seatingModel, ShowUnseatedItem, ShowNoSeatAndRandomSeatItems, isButtonView)
		{
			WidthFillParent = true,
			Padding = new XThickness(0, 0, (ShowUnseatedItem) ? 10 : 5, 0),
		};
		if (ShowNoSeatAndRandomSeatItems)
		{
			_txtNoSeatView = new XTextView("No Seat")
			{
				WidthFillParent = true,
				TextAlign = XContentAlignment.MiddleCenter,
				PaddingAll = 10,
			};
			_txtRandomSeatView = new XTextView
			{
				WidthFillParent = true,
				TextAlign = XContentAlignment.MiddleCenter,
				PaddingAll = 10,
			};
		}

		if (ShowUnseatedItem)
		{
			_unseatedPlayersView = new UnseatedPlayersView(_seatingModel)
			{
				WidthFillParent = true
			};
			if (EnableTableAndPlayerActionButtons)
			{
				_unseatedPlayersView.ShowPlayerActionButtons = true;
				_unseatedPlayersView.UnseatedActionButtonClicked += _unseatedPlayersView_UnseatedActionButtonClicked;
				_unseatedPlayersView.PlayerSeatButtonClicked += _unseatedPlayersView_PlayerSeatButtonClicked;
				_unseatedPlayersView.PlayerGoToButtonClicked += _unseatedPlayersView_GoToPlayerButtonClicked;
			}
		}

		_tableStatusView = new TableStatusView(_seatingModel)
		{
			WidthFillParent = true,
		};
		if (EnableSelectFreeSeatMode)
		{
			_tableStatusView.EnableFreeSeatSelection = true;
		}

		if (EnableSelectReservedSeatsMode)
		{
			_tableStatusView.EnableSelectReservedSeats = true;
			_tableStatusView.SeatNumClicked += _tableStatusView_SeatNumClicked;
		}

		if (EnableTableAndPlayerActionButtons)
		{
			_tableStatusView.EnableTableAndPlayerActionButtons = true;
			_tableStatusView.TableActionButtonClicked += _tableStatusView_TableActionButtonClicked;
			_tableStatusView.SelectPlayerSeatButtonClicked += _tableStatusView_SelectPlayerSeatButtonClicked;
			_tableStatusView.GoToPlayerButtonClicked += _tableStatusView_GoToPlayerButtonClicked;
		}

		// Seat picks made inside the status view flow up into SelectedSeat, and
		// OnSelectedSeatChanged sends assignments back down, so the two always hold the same seat.
		Bind(_tableStatusView, nameof(SelectedSeat), OnTableStatusViewSelectedSeatChanged);

		// Column 0 always holds the list; OnTableListSelectionChanged swaps the view in column 1.
		SetCellView(0, 0, _tableNamesListView, XContentAlignment.TopCenter);
		SetColumnWidths(-1, -2);

		Bind(_tableNamesListView, nameof(_tableNamesListView.Selection), OnTableListSelectionChanged);
		_delayedEnsureSomethingIsSelected = new XDelayedTask(_tableNamesListView.EnsureSomethingIsSelected, 200, true, true);
		// Every table collection change restarts the delayed selection check.
		_seatingModel.Tables.CollectionChanged += (s, e) =>
		{
			_delayedEnsureSomethingIsSelected.Start();
		};
	}

	protected override Size LayoutContent(Rectangle bounds, bool measureOnly)
	{
		// Gives the status view a table before the first layout, even if the list has not reported
		// a selection yet; with no tables this stays null.
		if (_tableStatusView.Table == null)
		{
			_tableStatusView.Table = _seatingModel.Tables.FirstOrDefault();
		}

		// Measures the two columns side by side: widths add and the taller height wins. For
		// example, a 150x400 list and a 300x250 status view give 450x400.
		if (measureOnly)
		{
			var listPreferredSize = _tableNamesListView.GetPreferredSize(bounds.Size);
			var statusPreferredSize = _tableStatusView.GetPreferredSize(bounds.Size);
			return new Size(listPreferredSize.Width + statusPreferredSize.Width, Math.Max(listPreferredSize.Height, statusPreferredSize.Height));
		}

		return base.LayoutContent(bounds, false);
	}

	private void OnHeightFillParentChanged()
	{
		// The children scroll only when this view is stretched to its parent's height.
		var verticalScrolling = HeightFillParent;
		_tableNamesListView.VerticalScrolling = verticalScrolling;
		_tableStatusView.VerticalScrolling = verticalScrolling;
		if (_unseatedPlayersView != null)
		{
			_unseatedPlayersView.VerticalScrolling = true;
		}
	}

	/// <summary>
	/// The NoSeat, random and unseated branches apply only when the matching mode flag built that
	/// view; otherwise control falls through to the table branch or the empty branch. SuspendLayout
	/// and ResumeLayout group the seat change and the cell swap into one layout pass.
	/// </summary>
	private void OnTableListSelectionChanged()
	{
		SuspendLayout();
		// The status view's table follows the list for every kind of selection, including
		// non-table items.
		_tableStatusView.Table = _tableNamesListView.SelectedTable;
		if (_tableNamesListView.SelectionIsNoSeat && ShowNoSeatAndRandomSeatItems)
		{
			SelectedSeat = TableSeat.NoSeat;
			SetCellView(0, 1, _txtNoSeatView, XContentAlignment.TopCenter);
		}
		else if (_tableNamesListView.SelectionIsRandomSeat && ShowNoSeatAndRandomSeatItems)
		{
			UpdateRandomSeatView();
			SetCellView(0, 1, _txtRandomSeatView, XContentAlignment.TopCenter);
		}
		else if (_tableNamesListView.SelectionIsUnseated && ShowUnseatedItem)
		{
			SetCellView(0, 1, _unseatedPlayersView, XContentAlignment.TopCenter);
		}
		else if (_tableNamesListView.SelectionIsTable)
		{
			if (EnableSelectFreeSeatMode)
			{
				// In free seat mode the selection starts at the player's current seat.
				SelectedSeat = PlayerCurrentSeat;
			}
			else
			{
				SelectedSeat = TableSeat.NoSeat;
			}
			SetCellView(0, 1, _tableStatusView, XContentAlignment.TopCenter);
		}
		else
		{
			// When nothing recognised is selected, both the seat and column 1 are cleared.
			SelectedSeat = TableSeat.NoSeat;
			SetCellView(0, 1, null);
		}
		ResumeLayout();
	}

	private void OnTableStatusViewSelectedSeatChanged()
	{
		SelectedSeat = _tableStatusView.SelectedSeat;
	}

	private void OnSelectedSeatChanged()
	{
		_tableStatusView.SelectedSeat = SelectedSeat;
	}

	public void EnsureSomethingIsSelectedDelayed()
	{
		_delayedEnsureSomethingIsSelected.Start();
	}

	public void CancelEnsureSomethingIsSelected()
	{
		_delayedEnsureSomethingIsSelected?.Cancel();
	}

	private void UpdateRandomSeatView()
	{
		// Logs and returns when the random seat text view was not built, which happens without
		// ShowNoSeatAndRandomSeat.
		if (!XLog.AssertNotNull(_txtRandomSeatView, nameof(_txtRandomSeatView), nameof(UpdateRandomSeatView)))
		{
			return;
		}

		// A missing next free seat and a NoSeat value both count as no free seats.
		if (_seatingModel.NextFreeSeat == null || _seatingModel.NextFreeSeat.Seat.IsNoSeat)
		{
			_txtRandomSeatView.Text = "No Free Seats";
			SelectedSeat = TableSeat.NoSeat;
		}
		else
		{
			_txtRandomSeatView.Text = "Take Next Random Seat\n" + _seatingModel.NextFreeSeat.Seat.ToLongString();
			SelectedSeat = _seatingModel.NextFreeSeat?.Seat ?? TableSeat.NoSeat;
		}
	}

	/// <summary>
	/// Raised again only when there is a subscriber, and awaited so the child view's await covers
	/// the outer handler.
	/// </summary>
	private async Task _unseatedPlayersView_UnseatedActionButtonClicked()
	{
		if (UnseatedActionButtonClicked != null)
		{
			await UnseatedActionButtonClicked();
		}
	}

	private async Task _tableStatusView_TableActionButtonClicked(TableStatus table)
	{
		if (TableActionButtonClicked != null)
		{
			await TableActionButtonClicked(table);
		}
	}

	/// <summary>
	/// This is an async void event handler, so nothing awaits it; exceptions are caught and logged
	/// here instead.
	/// </summary>
	private async void _tableStatusView_SelectPlayerSeatButtonClicked(SeatStatus seat)
	{
		try
		{
			var playerStatus = seat.SeatedPlayerStatus;
			// Passes along the seat together with the player currently recorded in it.
			await _seatingModel.DoSelectPlayerSeatAsync(playerStatus, seat, true);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	/// <summary>
	/// Exceptions thrown by subscribers are logged and are not passed back into the table status
	/// view.
	/// </summary>
	private void _tableStatusView_GoToPlayerButtonClicked(PlayerStatus playerStatus)
	{
		try
		{
			GoToPlayerButtonClicked?.Invoke(playerStatus);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	private void _tableStatusView_SeatNumClicked(SeatStatus seatStatus)
	{
		try
		{
			SeatNumClicked?.Invoke(seatStatus);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	/// <summary>
	/// This is async void like the seat handler above, so failures from the model are logged here.
	/// </summary>
	private async void _unseatedPlayersView_PlayerSeatButtonClicked(PlayerStatus playerStatus)
	{
		try
		{
			// No seat is passed, only the player.
			await _seatingModel.DoSelectPlayerSeatAsync(playerStatus, null, true, false, true);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}

	private void _unseatedPlayersView_GoToPlayerButtonClicked(PlayerStatus playerStatus)
	{
		try
		{
			GoToPlayerButtonClicked?.Invoke(playerStatus);
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
	}
}
