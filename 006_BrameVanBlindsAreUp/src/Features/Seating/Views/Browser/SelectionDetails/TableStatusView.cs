/*
 * Shows one table as a header, holding the table name and either an "Active"/"Inactive" label or
 * an action menu, above a column of SeatItemView rows, one per seat. Assigning Table subscribes to
 * the table's seat collection and properties, then builds the rows at once. Later seat-collection
 * changes and flag changes rebuild them through a 100 ms delayed task on the UI thread.
 * SelectedSeat changes cancel any pending delayed rebuild and rebuild immediately. Row events are
 * routed through OnSeatItemViewClicked and OnSeatClicked, which either set SelectedSeat or raise
 * this view's outward events, depending on the enable flags.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;

using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;

using XLib;
using XLib.Drawing;
using XLib.Views;
using static XLib.XPlatform;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails
{
    // A view that displays the seats of a Table
    public class TableStatusView : XTableLayoutView
    {
        public static readonly Color ActiveTableBackColor = Color.White;
        public static readonly Color ReservedTableBackColor = Color.LightPink;

        private readonly SeatingModel _seatingModel;

        private XTextView _txtTableName;
        private XTextView _txtActiveTableIndicator;
        private MenuButton _btnTableActionMenu;
        private XTableLayoutView _seatsLayout;

        /// <summary>
        /// Returns a task so that _btnTableAction_Click can keep the menu disabled until the
        /// handler finishes.
        /// </summary>
        public event Func<TableStatus, Task> TableActionButtonClicked;

        public event Action<SeatStatus> SelectPlayerSeatButtonClicked;

        public event Action<PlayerStatus> GoToPlayerButtonClicked;

        public event Action<SeatStatus> SeatNumClicked;

        public TableStatusView(SeatingModel seatingModel, TableStatus table = null)
        {
            _seatingModel = seatingModel;

            // The defaults are assigned before their change handlers are bound. Table is assigned
            // last, after CreateView, because OnTableChanged writes to header views and the seat
            // layout.
            EnableFreeSeatSelection = false;
            EnableTableAndPlayerActionButtons = false;
            SelectedSeat = default;

            CreateView(); 

            // Bind properties
            Bind(nameof(Table), OnTableChanged);
            Bind(nameof(EnableFreeSeatSelection), OnEnableFreeSeatSelectionChanged);
            Bind(nameof(EnableTableAndPlayerActionButtons), OnEnableTableAndPlayerActionButtonsChanged);
            Bind(nameof(SelectedSeat), OnSelectedSeatChanged);
            Bind(nameof(PlayerCurrentSeat), OnPlayerCurrentSeatChanged);

            // Set bindable properties
            Table = table;
        }

        // Bindable properties
        public TableStatus Table { get => Get<TableStatus>(null); set => Set(value); }
        public bool EnableFreeSeatSelection { get => GetBool(false); set => Set(value); }
        public bool EnableTableAndPlayerActionButtons { get => GetBool(false); set => Set(value); }
        public bool EnableSelectReservedSeats { get => GetBool(false); set => Set(value); }
        public TableSeat SelectedSeat { get => Get<TableSeat>(default); set => Set(value); }
        public TableSeat PlayerCurrentSeat { get => Get<TableSeat>(default); set => Set(value); }

        private void CreateView()
        {
            WidthFillParent = true;
            BackColor = Color.WhiteSmoke;

            // Cell (0, 0): Header View
            SetCellView(0, 0, CreateHeaderView());

            // Cell (1, 0): Seat List View
            SetCellView(1, 0, CreateSeatListView());
        }

        private XView CreateHeaderView()
        {
            _txtTableName = new XTextView();
            _txtTableName.WordWrap = false;
            _txtTableName.BoldFont = true;
            _txtTableName.PaddingAll = 10;
            
            _txtActiveTableIndicator = new XTextView("Active");
            _txtActiveTableIndicator.WordWrap = false;
            _txtActiveTableIndicator.Padding = new XThickness(10, 10);
            _txtActiveTableIndicator.Borders = new XThickness(1, 0, 0, 0);
            _txtActiveTableIndicator.BorderColor = Color.LightGray;

            _btnTableActionMenu = new MenuButton("Active", _btnTableAction_Click); 
            _btnTableActionMenu.Visible = false;
            // The warning icon follows the seating model's balancing-suggestion flag only when
            // seating warnings are enabled in the app configuration.
            if (AppConfig.EnableSeatingWarnings)
            {
                _btnTableActionMenu.BindOneWayToSource(
                    nameof(_btnTableActionMenu.ShowWarningIcon),
                    _seatingModel,
                    nameof(_seatingModel.ShowTableBalancingSuggestionsWarning)
                );
            }

            var container = new XTableLayoutView();
            container.Margins = new XThickness(2, 0);
            container.PaddingAll = 0;
            container.BordersAll = 1;
            container.BorderColor = Color.LightGray;
            container.SetCellView(0, 0, _txtTableName);
            container.SetCellView(0, 1, _txtActiveTableIndicator);
            // The action menu shares the header row with the indicator.
            // OnEnableTableAndPlayerActionButtonsChanged shows exactly one of the two.
            container.SetCellView(0, 2, _btnTableActionMenu, XContentAlignment.MiddleRight);
            container.SetColumnWidths(-2, -1, -1);
            return container;
        }

        /// <summary>
        /// Detaches the collection and event handlers and the bindings from the previous table,
        /// attaches them to the new one, then refreshes the header and rebuilds the rows
        /// synchronously.
        /// </summary>
        private void OnTableChanged()
        {
            if (_table != null)
            {
                _table.Seats.CollectionChanged -= Seats_CollectionChanged;
                _table.SeatedPlayerChanged -= _table_SeatedPlayerChanged;
                UnbindFromSource(_table);
            }

            _table = Table;

            if (_table != null)
            {
                _table.Seats.CollectionChanged += Seats_CollectionChanged;
                _table.SeatedPlayerChanged += _table_SeatedPlayerChanged;
                Bind(_table, nameof(_table.TableIndex), OnTableIndexChanged);
                Bind(_table, nameof(_table.IsActive), OnTableActiveChanged);
            }

            OnTableIndexChanged();
            OnTableActiveChanged();
            SyncSeatListNow();
        }

        private void Seats_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SyncSeatList();
        }

        private void _table_SeatedPlayerChanged(SeatStatus arg1, Players.Models.Player player)
        {
        }

        private void OnTableIndexChanged()
        {
            // With no table the null index concatenates as empty, giving "Table ". Index 3 gives
            // "Table 3".
            _txtTableName.Text = "Table " + _table?.TableIndex;
        }

        private void OnTableActiveChanged()
        {
            // A missing table counts as active, so the header then shows "Active" in default
            // colours.
            var isActive = (_table?.IsActive == null) || _table.IsActive;
            _txtTableName.ForeColor = (isActive) ? NativeViews.DefaultTextColor : Color.DarkRed;
            _txtActiveTableIndicator.Text = (isActive) ? "Active" : "Inactive";
            _txtActiveTableIndicator.BackColor = (isActive) ? Color.Transparent : ReservedTableBackColor;
            _btnTableActionMenu.Text = (isActive) ? "Active" : "Inactive";
            _btnTableActionMenu.ButtonColor = (isActive) ? ActiveTableBackColor : ReservedTableBackColor;
        }

        private XView CreateSeatListView()
        {
            _seatsLayout = new XTableLayoutView();
            _seatsLayout.Margins = new XThickness(2, 0, 2, 0);
            return _seatsLayout;
        }

        /// <summary>
        /// Defers the rebuild by 100 ms on the UI thread. One XDelayedTask, created on first use,
        /// is reused for every call.
        /// </summary>
        private void SyncSeatList()
        {
            if (_delayedSyncSeatList == null)
            {
                _delayedSyncSeatList = new XDelayedTask(SyncSeatListNow, 100,
                    runOnUIThread: true);
            }
            _delayedSyncSeatList.Start();
        }
        
        /// <summary>
        /// Reuses rows by index instead of recreating them. A row is built, and its event handlers
        /// attached, only when its cell holds no SeatItemView yet.
        /// </summary>
        private void SyncSeatListNow()
        {
            if (_table == null)
            {
                _seatsLayout.Clear();
                return;
            }

            // The rows are built from a copy of the seat list rather than the live collection.
            var seats = _table.Seats.SafeCopy();
            var seatsCount = seats.Count;
            _seatsLayout.SuspendLayout();

            // Remove extraneous rows
            if (_seatsLayout.RowCount > seatsCount)
            {
                for (var i = _seatsLayout.RowCount - 1; i >= seatsCount; i--)
                {
                    if (_seatsLayout.GetCellView(i, 0) is SeatItemView seatView)
                    {
                        seatView.Seat = null;
                        seatView.Visible = false;
                        seatView.EnableSeatSelection = false;
                        seatView.EnablePlayerActionButtons = false;
                    }
                }                
            }

            // Insert new Seat items
            var enableSeatSelection = EnableFreeSeatSelection;
            var enableTableAndPlayerActionButtons = EnableTableAndPlayerActionButtons;
            for (var seatIndex = 0; seatIndex < seatsCount; seatIndex++)
            {
                var seatStatus = seats[seatIndex];

                // Insert new Seat item
                if (!(_seatsLayout.GetCellView(seatIndex, 0) is SeatItemView seatView))
                {
                    seatView = new SeatItemView(seatStatus);

                    seatView.Click += SeatItemView_Click;
                    seatView.SeatNumClicked += SeatItemView_SeatNumClicked;
                    seatView.PlayerNameClicked += SeatItemView_PlayerNameClicked;
                    seatView.SelectSeatButtonClicked += SeatItemView_SelectSeatButtonClicked;
                    _seatsLayout.SetCellView(seatIndex, 0, seatView);
                }

                seatView.Seat = seatStatus;
                seatView.Visible = true;
                // Both highlights apply only while free-seat selection is enabled.
                seatView.IsSelected = (enableSeatSelection
                    && seatStatus != null
                    && seatStatus.Seat == SelectedSeat);
                seatView.IsPlayerCurrentSeat = (enableSeatSelection
                    && seatStatus != null
                    && seatStatus.Seat == PlayerCurrentSeat);
                // A row is selectable when it is the player's current seat or is unoccupied.
                seatView.EnableSeatSelection = (enableSeatSelection
                    && seatStatus != null
                    && (seatStatus.Seat == PlayerCurrentSeat || !seatStatus.IsOccupiedSeat));
                seatView.EnablePlayerActionButtons = enableTableAndPlayerActionButtons;
            }

            _seatsLayout.ResumeLayout();
        }

        private void SeatItemView_Click(object sender, XViewUIEventArgs e)
        {
            if (!(sender is SeatItemView seatItemView))
            {
                return;
            }

            if (!XLog.AssertNotNull(seatItemView.Seat, "seatItemView.Seat", nameof(SeatItemView_Click)))
            {
                return;
            }

            OnSeatClicked(seatItemView.Seat);
        }

        /// <summary>
        /// Selects a free seat that is not tentative when free-seat selection is on. The player's
        /// current seat is selected whether or not the flag is set.
        /// </summary>
        private void OnSeatClicked(SeatStatus seatStatus)
        {
            if (!XLog.AssertArgumentNotNull(seatStatus, nameof(seatStatus), nameof(OnSeatClicked)))
            {
                return;
            }

            // Select empty seat, or if this is players current seat
            if ((EnableFreeSeatSelection && seatStatus.IsFreeSeat && !seatStatus.IsTentativeSeat)
                || seatStatus.Seat == PlayerCurrentSeat)
            {
                SelectedSeat = seatStatus.Seat;
            }
        }

        /// <summary>
        /// With reserved-seat selection enabled, the number click is handed to the owner. Otherwise
        /// it behaves like a name click.
        /// </summary>
        private void SeatItemView_SeatNumClicked(SeatStatus seatStatus)
        {
            if (EnableSelectReservedSeats)
            {
                SeatNumClicked?.Invoke(seatStatus);
            }
            else
            {
                OnSeatItemViewClicked(seatStatus);
            }
        }

        private void SeatItemView_PlayerNameClicked(SeatStatus seatStatus)
        {
            OnSeatItemViewClicked(seatStatus);
        }

        private void SeatItemView_SelectSeatButtonClicked(SeatStatus seatStatus)
        {
            if (!XLog.AssertArgumentNotNull(seatStatus, nameof(seatStatus), nameof(SeatItemView_SelectSeatButtonClicked)))
            {
                return;
            }

            if (EnableTableAndPlayerActionButtons)
            {
                SelectPlayerSeatButtonClicked?.Invoke(seatStatus);
            }
        }

        /// <summary>
        /// On an occupied seat with action buttons enabled, a click navigates to the player. It
        /// falls back to seat selection only when no navigation happened.
        /// </summary>
        private void OnSeatItemViewClicked(SeatStatus seatStatus)
        {
            if (!XLog.AssertArgumentNotNull(seatStatus, nameof(seatStatus), nameof(OnSeatItemViewClicked)))
            {
                return;
            }

            // Go to player?
            if (EnableTableAndPlayerActionButtons)
            {
                if (seatStatus?.SeatedPlayerStatus != null)
                {
                    GoToPlayerButtonClicked?.Invoke(seatStatus.SeatedPlayerStatus);
                    return;
                }
            }

            // Assume this a seat selection
            if (EnableFreeSeatSelection)
            {
                OnSeatClicked(seatStatus);
            }
        }

        private void OnEnableFreeSeatSelectionChanged()
        {
            SyncSeatList();
        }

        /// <summary>
        /// Updates the existing rows directly instead of rebuilding them, so hidden surplus rows
        /// also get the new flag.
        /// </summary>
        private void OnEnableTableAndPlayerActionButtonsChanged()
        {
            var enable = EnableTableAndPlayerActionButtons;
            SuspendLayout();
            _txtActiveTableIndicator.Visible = !enable;
            _btnTableActionMenu.Visible = enable;

            foreach (SeatItemView seatItemView in _seatsLayout.ChildViews)
            {
                seatItemView.EnablePlayerActionButtons = enable;
            }
            ResumeLayout();
        }

        /// <summary>
        /// The pending delayed rebuild is cancelled first, so the selection highlight appears
        /// immediately and the delayed run does not repeat the work.
        /// </summary>
        private void OnSelectedSeatChanged()
        {
            _delayedSyncSeatList?.Cancel();
            SyncSeatListNow();
        }

        private void OnPlayerCurrentSeatChanged()
        {
            SyncSeatList();
        }

        /// <summary>
        /// The menu stays disabled while the handler's task runs. If no handler is subscribed,
        /// nothing is awaited, and the button is enabled again in every case.
        /// </summary>
        private async void _btnTableAction_Click()
        {
            // The click does nothing unless action buttons are enabled. Exceptions from the
            // handler or its task are logged, not propagated.
            if (EnableTableAndPlayerActionButtons)
            {
                _btnTableActionMenu.Enabled = false;
                try
                {
                    var task = TableActionButtonClicked?.Invoke(_table);
                    if (task != null)
                    {
                        await task;
                    }
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
                finally
                {
                    _btnTableActionMenu.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The last assigned Table, kept so its handlers and bindings can be removed when Table
        /// changes.
        /// </summary>
        private TableStatus _table;
        private XDelayedTask _delayedSyncSeatList;
    }    
}
