/*
 * Shows the game's player entries as a filter bar above a list, which an adapter keeps in step
 * with GameStatusModel.PlayerEntries and sorted in tourney order. Selection events from the list
 * go through a 50 ms delayed task into the bindable SelectedPlayerEntry, and a binding pushes that
 * property back to the adapter. Checkbox changes on items feed MultiSelectedPlayers and
 * IsSelectingMultiple, which GetSelectedPlayers reads. Sorting and table-seat text refreshes are
 * each debounced through their own delayed task, and the seat refresh marshals every item update
 * onto the UI thread. PlayerEntryStatsRow is a separate one-row table that shows a player's
 * tracking counters as small colored cells and hides itself when none of them is shown.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.Views;
using XPokerRef;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers
{
    /// <summary>
    /// Two-row table: row 0 holds the filter view and row 1 holds the player list.
    /// </summary>
    public class PlayerEntryListView : XTableLayoutView
    {
        private readonly PlayerFilterModel _filterModel;
        private readonly GameStatusModel _gameStatus;
		private PlayerFilterView _filterView;
        private XListView _listView;
        private XListViewAdapter<PlayerEntry> _listViewAdapter;
        /// <summary>
        /// Created lazily on the first selection event and reused for every later one.
        /// </summary>
        private XDelayedTask _delayedUpdateSelectedPlayer;
        private XDelayedTask _delayedSortListView;
        /// <summary>
        /// Optional predicate from ShowItems that decides, together with the filter model, which
        /// items stay visible.
        /// </summary>
        private Func<PlayerEntryListItem, bool> _funcTrackingOp;
        private XDelayedTask _delayedUpdateTableNames;
        /// <summary>
        /// Reentrancy flag for UpdateTableNames; it is read and written only while holding _lock.
        /// </summary>
        private bool _inUpdateTableNames;

        /// <summary>
        /// Raised after MultiSelectedPlayers has been updated for an item's check change, with the
        /// player's status and the new checked state.
        /// </summary>
        public event Action<PlayerStatus, bool> ItemCheckedChanged;
        /// <summary>
        /// Checked players in multi-select mode; OnPlayerListItemCheckedChanged adds a status only
        /// if it is absent, so there are no duplicates.
        /// </summary>
        public readonly XCollection<PlayerStatus> MultiSelectedPlayers = new XCollection<PlayerStatus>();

        private object _lock = new();

		public PlayerEntryListView(PlayerFilterModel filterModel, GameStatusModel gameStatus)
		{
            _filterModel = filterModel;
            _gameStatus = gameStatus;

            FillParent = true;

            BackColor = Theme.ControlsBackColorDark;
            BorderColor = Theme.LightBorderColor;

            // Defaults are set before any binding exists, so the BindAndRunNow below first pushes
            // null to the adapter.
            SelectedPlayerEntry = null;
            MultiSelectEnabled = true;
            IsSelectingMultiple = false;

            // Must run before the adapter is built, because the adapter takes _listView and the
            // filter view is placed in a cell below.
            CreateListView();

			// The adapter calls CreatePlayerEntryListItem once for each PlayerEntry it adds to the
			// list.
			_listViewAdapter = new XListViewAdapter<PlayerEntry>(_gameStatus.PlayerEntries, _listView, (p) => CreatePlayerEntryListItem(p));
            _listViewAdapter.KeepListViewSorted = true;
            _listViewAdapter.ItemComparison = PlayerEntry.SortTourneyOrder;
            _listViewAdapter.EmptyListMessage = "Loading...";

			// Select and deselect both route through the delayed update, so the property is read
			// from the adapter after the delay rather than inside the event.
			_listView.ItemSelected += (s, e) => { UpdateSelectedPlayerDelayed(); };
            _listView.ItemDeselected += (s, e) => { UpdateSelectedPlayerDelayed(); };

            _listView.Click += (s, e) =>
            {
                e.Handled = false;
                XPlatform.Native.HideSoftKeyboard();
            };

			SetCellView(0, 0, _filterView);
            SetCellView(1, 0, _listView);
            SetRowHeights(-1, -2);
            
            // Keeps the adapter's selection equal to the property. UpdateSelectedPlayer writes the
            // adapter's own value back, so that round trip sets the same item again.
            BindAndRunNow("SelectedPlayerEntry", () =>
            {
                _listViewAdapter.SelectedItem = SelectedPlayerEntry;
			});
            
            Bind("MultiSelectEnabled", OnMultiSelectEnabledChanged);

            // A change to the player count or to the knockouts requests a delayed re-sort, and the
            // run-now call also queues an initial sort.
            BindAndRunNow(_gameStatus.PayCalc, "Players", Sort);
            BindAndRunNow(_gameStatus.PayCalc, "Knockouts", Sort);

            Bind(_gameStatus.Seating, "TableIndexFormat", OnTableIndexFormatChanged);

            // Runs off the UI thread, waits for the game load, then replaces the loading text; the
            // IsLoading binding in CreateListView sets the same messages.
            PostToBackgroundThread(async () =>
            {
                await _gameStatus.WaitForLoadToFinishAsync();

                _listViewAdapter.EmptyListMessage = "(no players in database)";
            });
		}

        public PlayerEntry SelectedPlayerEntry
        {
            get => Get<PlayerEntry>(null);
            set => Set(value);
        }

        public bool MultiSelectEnabled
        {
            get => GetBool(false);
            set => Set(value);
        }

        public bool IsSelectingMultiple
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// In multi-select mode this returns OwnSafeCopy of the checked players. Otherwise it
        /// builds a list with zero or one entry from SelectedPlayerEntry, so callers get an empty
        /// list rather than null when nothing is selected.
        /// </summary>
        public List<PlayerStatus> GetSelectedPlayers()
        {
            List<PlayerStatus> players;

            if (IsSelectingMultiple)
            {
                players = MultiSelectedPlayers.OwnSafeCopy();
            }
            else
            {
                players = new List<PlayerStatus>();

                if (SelectedPlayerEntry != null)
                {
                    players.Add(SelectedPlayerEntry.PlayerStatus);
                }
            }

            return players;
        }

        /// <summary>
        /// Resets both selection modes together. Layout is suspended while every item is unchecked,
        /// then the collection and flag are reset directly, whatever the check-change handlers did.
        /// </summary>
        public void ClearSelection()
        {
            SuspendLayout();

			SelectedPlayerEntry = null;

			foreach (PlayerEntryListItem itemView in _listView.ChildViews)
			{
                itemView.IsChecked = false;
            }

            MultiSelectedPlayers.Clear();
            IsSelectingMultiple = false;

            ResumeLayout();
        }

        /// <summary>
        /// Each item is shown only if the predicate is null or accepts it, and the filter model
        /// also accepts its player. Every item is unchecked and gets the given checkbox visibility.
        /// The predicate is also handed to the filter view for its later updates.
        /// </summary>
        public void ShowItems(bool showSelectionCheckbox, Func<PlayerEntryListItem, bool> funcTrackingOp = null)
        {
            _funcTrackingOp = funcTrackingOp;

            SuspendLayout();

            _filterView.FuncTrackingOp = _funcTrackingOp;

            foreach (PlayerEntryListItem itemView in _listView.ChildViews)
            {
                // The filter model is consulted only when the predicate passes; for example, an
                // item rejected by the predicate stays hidden even if the filter would show it.
                bool show = _funcTrackingOp == null || _funcTrackingOp(itemView);

                if (show)
                {
                    show = _filterModel.ShouldShow(itemView.Player);
                }

				itemView.IsChecked = false;
                itemView.ShowSelectionCheckbox = showSelectionCheckbox;
                itemView.Visible = show;
            }

			ResumeLayout();
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected child is not a
        /// PlayerEntryListItem.
        /// </summary>
        public PlayerEntryListItem GetSelectedPlayerListItem()
        {
            return _listView.SelectedItem as PlayerEntryListItem;
        }

        /// <summary>
        /// Selects the first item whose player id matches. Returns false when there is no match,
        /// and items without a Player are skipped.
        /// </summary>
        public bool SelectItemByPlayerId(int playerId)
        {
            foreach (PlayerEntryListItem itemView in _listView.ChildViews)
            {
                if (itemView.Player != null && itemView.Player.PlayerId == playerId)
                {
                    _listView.SelectedItem = itemView;
                    return true;
                }
            }

            return false;
        }

        #region Internal

        /// <summary>
        /// Called from the constructor before _listViewAdapter is assigned, which is why the
        /// IsLoading handler checks it for null.
        /// </summary>
        private void CreateListView()
        {
            _listView = new XListView();

            Bind(_gameStatus, "IsLoading", () =>
            {
                if (_listViewAdapter != null)
                {
                    if (_gameStatus.IsLoading)
                    {
                        _listViewAdapter.EmptyListMessage = "Loading...";
                    }
                    else
                    {
                        _listViewAdapter.EmptyListMessage = "(no players in database)";
                    }
                }
            });

            // The filter view gets the list view so it can act on the list items itself.
            _filterView = new PlayerFilterView(_filterModel, _listView);
        }

        private PlayerEntryListItem CreatePlayerEntryListItem(PlayerEntry playerEntry)
        {
            var closurePlayerEntry = playerEntry;

            // MultiSelectEnabled is read at creation. Later changes reach existing items through
            // OnMultiSelectEnabledChanged.
            var itemView = new PlayerEntryListItem(playerEntry, MultiSelectEnabled);

            // Every check change on this item is forwarded with its entry; the lambda captures
            // itemView to read the new IsChecked.
            itemView.Bind("IsChecked", () => OnPlayerListItemCheckedChanged(closurePlayerEntry, itemView.IsChecked));

            itemView.RightClickLongPress += PlayerItem_RightClickLongPress;

            return itemView;
        }

        /// <summary>
        /// Toggles all visible items at once, and the target state is the opposite of the clicked
        /// item's state. For example, long-pressing an unchecked item gives check = true, and every
        /// visible item with a checkbox becomes checked. The clicked entry also becomes the single
        /// selection.
        /// </summary>
        private void PlayerItem_RightClickLongPress(object sender, XViewUIEventArgs e)
        {
            if (MultiSelectEnabled == false)
            {
                return;
            }

            var clickedPlayerItem = e.View as PlayerEntryListItem;

            if (XLog.AssertNotNull(clickedPlayerItem, nameof(clickedPlayerItem), nameof(PlayerItem_RightClickLongPress)) == false)
            {
                return;
            }

            var check = clickedPlayerItem.IsChecked == false;

            SelectedPlayerEntry = clickedPlayerItem.PlayerEntry;

            SuspendLayout();

            foreach (PlayerEntryListItem itemView in _listView.ChildViews)
            {
                // A visible item without a selection checkbox fails the assert, is logged, and
                // keeps its state.
                if (itemView.Visible && XLog.Assert(itemView.ShowSelectionCheckbox, "item.ShowSelectionCheckbox", nameof(PlayerItem_RightClickLongPress)))
                {
                    itemView.IsChecked = check;
                }
            }

            ResumeLayout();
        }

        /// <summary>
        /// On check, the status is added if absent and multi-select turns on. On uncheck, it is
        /// removed and the flag is recomputed: with two checked, unchecking one leaves Count 1 and
        /// the flag stays true, while unchecking the last sets it false. The event fires in every
        /// case.
        /// </summary>
        private void OnPlayerListItemCheckedChanged(PlayerEntry playerEntry, bool isChecked)
        {
            if (isChecked == true)
            {
                if (MultiSelectedPlayers.Contains(playerEntry.PlayerStatus) == false)
                {
                    MultiSelectedPlayers.Add(playerEntry.PlayerStatus);
                }

                IsSelectingMultiple = true;
            }
            else if (MultiSelectedPlayers.Contains(playerEntry.PlayerStatus) == true)
            {
                MultiSelectedPlayers.Remove(playerEntry.PlayerStatus);
                IsSelectingMultiple = MultiSelectedPlayers.Count > 0;
            }

            ItemCheckedChanged?.Invoke(playerEntry.PlayerStatus, isChecked);
        }

        /// <summary>
        /// The 50 ms task is created once and restarted on each selection event.
        /// </summary>
        private void UpdateSelectedPlayerDelayed()
        {
            if (_delayedUpdateSelectedPlayer == null)
            {
                _delayedUpdateSelectedPlayer = new XDelayedTask(UpdateSelectedPlayer, 50);
            }

            _delayedUpdateSelectedPlayer.Start();
        }

        private void UpdateSelectedPlayer()
        {
			SelectedPlayerEntry = _listViewAdapter.SelectedItem;
		}

        /// <summary>
        /// Exceptions are logged inside the try, so ResumeLayout is still reached after a failure
        /// while updating items.
        /// </summary>
        private void OnMultiSelectEnabledChanged()
        {
            SuspendLayout();

            try
            {
                var isEnabled = MultiSelectEnabled;

                foreach (PlayerEntryListItem itemView in _listView.ChildViews)
                {
                    itemView.SupportSelectionCheckbox = isEnabled;
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }

            ResumeLayout();
        }

        #endregion

        #region Filters

        /// <summary>
        /// Delegates to the filter view's delayed update, which re-evaluates the items against the
        /// current filter.
        /// </summary>
        public void ReapplyFilters()
        {
            _filterView.UpdateListItemsDelayed();
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Callable from bindings or callers; each call restarts a shared 100 ms task that runs the
        /// adapter's sort.
        /// </summary>
        public void Sort()
        {
            if (_delayedSortListView == null)
            {
                _delayedSortListView = new XDelayedTask(SortListView, 100);
            }

            _delayedSortListView.Start();

			void SortListView()
            {
                _listViewAdapter.Sort();
            }
		}

        #endregion

        #region Important seats

        /// <summary>
        /// Format changes are debounced through a 250 ms task created on first use.
        /// </summary>
        private void OnTableIndexFormatChanged()
        {
            if (_delayedUpdateTableNames == null)
            {
                _delayedUpdateTableNames = new XDelayedTask(UpdateTableNames, 250);
            }

            _delayedUpdateTableNames.Start();
        }

        /// <summary>
        /// If a pass is already running, the task is restarted and this call returns, so a format
        /// change during a pass gets a later pass instead of a concurrent one. The flag is cleared
        /// in finally, even after an error.
        /// </summary>
        private void UpdateTableNames()
        {
            lock (_lock)
            {
                if (_inUpdateTableNames)
                {
                    _delayedUpdateTableNames.Start();
                    return;
                }

                _inUpdateTableNames = true;
            }

            try
            {
                // Iterates SafeCopy() of the children and waits for each seat-text update on the
                // UI thread. An exception is logged and ends the pass, skipping the remaining
                // items.
                foreach (var view in _listView.ChildViews.SafeCopy())
                {
                    var item = (PlayerEntryListItem)view;

                    RunOnUIThreadAndWait(() =>
                    {
                        item.UpdateTableSeatText();
                    });
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                lock (_lock)
                {
                    _inUpdateTableNames = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Lets callers await the adapter's pending list sync, for example before reading
        /// ChildViews.
        /// </summary>
        public async Task WaitForSyncToFinish()
        {
            await _listViewAdapter.WaitForSyncToFinish();
        }
    }

    #region PlayerEntryStatsRow

    /// <summary>
    /// One-row table of a single entry's tracking counters, built once per entry; callers must
    /// Dispose it to detach from PlayerStatus.
    /// </summary>
    public class PlayerEntryStatsRow : XTableLayoutView, IDisposable
    {
        public readonly PlayerEntry PlayerEntry;
        public readonly PlayerStatus PlayerStatus;
        public readonly Player Player;
        public readonly bool ShowKnockouts;

        /// <summary>
        /// Cells are appended left to right in the order created, and the knockout column exists
        /// only when showKnockouts is true.
        /// </summary>
        public PlayerEntryStatsRow(PlayerEntry playerEntry, bool showKnockouts = true)
        {
            PlayerEntry = playerEntry;
            PlayerStatus = playerEntry.PlayerStatus;
            Player = playerEntry.PlayerStatus.GetPlayer();
            ShowKnockouts = showKnockouts;

            WidthFillParent = true;

            // Starts hidden, and OnPlayerStatusUpdated decides visibility from the counters.
            Visible = false;

            createAndLayoutCell(PlayerTrackingAction.ActionPlayer, "EntryCount", out _txtEntries);
            createAndLayoutCell(PlayerTrackingAction.ActionEarlyBird, "ReceivedEarlyBirdBonusChips", out _txtEarlyBirds);
            createAndLayoutCell(PlayerTrackingAction.ActionBounty, "BountyChipCount", out _txtBounties);
            createAndLayoutCell(PlayerTrackingAction.ActionRebuy, "RebuyCount", out _txtRebuys);
            createAndLayoutCell(PlayerTrackingAction.ActionAddOn, "AddOnCount", out _txtAddOns);

            if (ShowKnockouts)
            {
                createAndLayoutCell(PlayerTrackingAction.ActionKnockout, "KnockoutCount", out _txtKnockouts);
            }

            PlayerStatus.PlayerStatusUpdated += OnPlayerStatusUpdated;

            SetAllColumnWidths(1);

            OnPlayerStatusUpdated();
        }

        public void Dispose()
        {
            PlayerStatus.PlayerStatusUpdated -= OnPlayerStatusUpdated;

            Clear();
        }

        /// <summary>
        /// True when at least one cell was left visible by the last update.
        /// </summary>
        public bool HasStats { get; private set; }

        #region Internal

        /// <summary>
        /// Reposts itself when called off the UI thread. Stats show only for the latest entry of a
        /// player with any counts; every other entry's row stays hidden.
        /// </summary>
        private void OnPlayerStatusUpdated()
        {
            if (PostIfNotOnUIThread(OnPlayerStatusUpdated))
            {
                return;
            }

            HasStats = false;

            if (PlayerStatus.HasAnyCounts == true &&
                PlayerEntry.IsLatestEntry == true)
            {
                if (UpdateStatusCol(PlayerTrackingAction.ActionPlayer, "EntryCount", _txtEntries))
                {
                    HasStats = true;
                }

                if (UpdateStatusCol(PlayerTrackingAction.ActionEarlyBird, "ReceivedEarlyBirdBonusChips", _txtEarlyBirds))
                {
                    HasStats = true;
                }

                if (UpdateStatusCol(PlayerTrackingAction.ActionBounty, "BountyChipCount", _txtBounties))
                {
                    HasStats = true;
                }

                if (UpdateStatusCol(PlayerTrackingAction.ActionRebuy, "RebuyCount", _txtRebuys))
                {
                    HasStats = true;
                }

                if (UpdateStatusCol(PlayerTrackingAction.ActionAddOn, "AddOnCount", _txtAddOns))
                {
                    HasStats = true;
                }
                
                if (ShowKnockouts == true &&
                    UpdateStatusCol(PlayerTrackingAction.ActionKnockout, "KnockoutCount", _txtKnockouts))
                {
                    HasStats = true;
                }

                Visible = HasStats;
            }
            else
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Maps a status property onto its cell and returns the cell's visibility. Null hides the
        /// cell. A bool sets visibility only and leaves the text as is, which is how the preset
        /// early-bird text appears. A nonzero int shows the first character of the plural title, a
        /// colon, and the count with N0 grouping; for example, 1234 with a title starting with R
        /// gives "R:1,234" under a comma-grouping culture.
        /// </summary>
        private bool UpdateStatusCol(PlayerTrackingAction action, string colName, XTextView txt)
        {
            var colValue = PlayerStatus.GetProperty(colName);

            if (colValue == null)
            {
                txt.Text = "";
                txt.Visible = false;
            }
            else if (colValue is bool)
            {
                txt.Visible = (bool)colValue;
            }
            else if (colValue is int)
            {
                int iCounter = (int)colValue;

                if (iCounter == 0)
                {
                    txt.Text = "";
                    txt.Visible = false;
                }
                else
                {
                    txt.Text = action.TilePluralTitle[0] + ":" + iCounter.ToString("N0");
                    txt.Visible = true;
                }
            }
            else
            {
                // Any other value type is logged and its cell hidden, so it never counts toward
                // HasStats.
                XLog.InternalError("Unsupported player tracking value type '" + colValue.GetType().Name + "'");
                txt.Text = "";
                txt.Visible = false;
            }

            return txt.Visible;
        }

        /// <summary>
        /// Builds a hidden, small, non-wrapping cell colored by the action and appends it as the
        /// next column.
        /// </summary>
        private void createAndLayoutCell(PlayerTrackingAction action, string colName, out XTextView txt)
        {
            txt = new XTextView();
            txt.PaddingAll = 0;
            txt.WidthFillParent = true;
            txt.TextAlign = XContentAlignment.MiddleLeft;
            txt.FontSize *= .75f;
            txt.ForeColor = action.ActionTextColor;
            txt.Visible = false;
            // Hidden cells keep their space, so the columns stay aligned when some counters are
            // missing.
            txt.GoneWhenNotVisible = false;
            txt.OmitAscenderSpace = true;
            txt.WordWrap = false;

            // Early-bird status arrives as a bool, which only toggles visibility, so its label
            // text is set here once.
            if (action.PlayerTrackingType == PlayerTrackingType.EarlyBird)
            {
                txt.Text = "EB";
            }

            // Before the cell is added, ColumnCount is the next free index: 0 for the first cell,
            // 1 for the second, and so on.
            var column = ColumnCount;
            SetCellView(0, column, txt);
        }

        private XTextView _txtEntries;
        private XTextView _txtBounties;
        private XTextView _txtEarlyBirds;
        private XTextView _txtRebuys;
        private XTextView _txtAddOns;
        private XTextView _txtKnockouts;

        #endregion
    }

    #endregion
}
