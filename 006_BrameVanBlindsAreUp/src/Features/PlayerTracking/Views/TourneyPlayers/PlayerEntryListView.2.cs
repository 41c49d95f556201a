/*
 * Lists the game's player entries in a view whose adapter keeps it synced with PlayerEntries and
 * sorted by tourney order, creating one checkbox-capable row per entry. Selection works in two
 * modes. Row selection sets SelectedPlayerEntry after a short delay. Ticked checkboxes fill
 * MultiSelectedPlayers and set IsSelectingMultiple. GetSelectedPlayers returns the ticked players
 * while that flag is set, and otherwise the single selected entry. Changes to the pay calculator's
 * players or knockouts trigger a delayed re-sort.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using XLib;
using XLib.Forms;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers {
    public partial class PlayerEntryListView : XTableLayoutView {
        public PlayerEntryListView(GameStatusModel gameStatus) {
            MultiSelectedPlayers = new XCollection<PlayerStatus>(false);
            _gameStatus = gameStatus;
            FillParent = true;
            BackColor = Theme.ControlsBackColorDark;
            BorderColor = Theme.LightBorderColor;
            SelectedPlayerEntry = null;
            MultiSelectEnabled = true;
            IsSelectingMultiple = false;

            // Must run before the adapter is built, since the adapter takes _listView.
            CreateListView();

            _listViewAdapter = new XListViewAdapter<PlayerEntry>(_gameStatus.PlayerEntries, _listView,
                p => CreatePlayerEntryListItem(p)) {
                KeepListViewSorted = true,
                ItemComparison = PlayerEntry.SortTourneyOrder,
                EmptyListMessage = "Loading..."
            };
            // Both selection and deselection go through the 50 ms delayed update, which reads the
            // adapter's selected item once the events settle.
            _listView.ItemSelected += (s, e) => { UpdateSelectedPlayerDelayed(); };
            _listView.ItemDeselected += (s, e) => { UpdateSelectedPlayerDelayed(); };
            SetCellView(0, 0, _listView);
            // Pushes the property into the adapter, while UpdateSelectedPlayer pulls the adapter's
            // item back into the property.
            this.Bind(nameof(SelectedPlayerEntry), () => {
                _listViewAdapter.SelectedItem = SelectedPlayerEntry;
            }, true);

            this.Bind(nameof(MultiSelectEnabled), OnMultiSelectEnabledChanged, false);

            this.Bind(_gameStatus.PayCalc, "Players", Sort, true);
            this.Bind(_gameStatus.PayCalc, "Knockouts", Sort, true);

            // Once loading finishes, the empty list message switches from "Loading..." to the
            // no-players text.
            XObject.PostToBackgroundThread(async () => {
                await _gameStatus.WaitForLoadToFinishAsync();

                _listViewAdapter.EmptyListMessage = "(no players in database)";
            });
        }

        public PlayerEntry SelectedPlayerEntry {
            get { return Get<PlayerEntry>(null); }
            set { Set(value); }
        }

        public bool MultiSelectEnabled {
            get { return GetBool(false); }
            set { Set(value); }
        }

        public bool IsSelectingMultiple {
            get { return GetBool(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Returns a new list each time: a copy of the ticked players while multi-selecting,
        /// otherwise zero or one status.
        /// </summary>
        public List<PlayerStatus> GetSelectedPlayers() {
            List<PlayerStatus> playerStatusList;
            if (IsSelectingMultiple) {
                playerStatusList = MultiSelectedPlayers.SafeCopy();
            } else {
                playerStatusList = new List<PlayerStatus>();
                if (SelectedPlayerEntry != null) {
                    playerStatusList.Add(SelectedPlayerEntry.PlayerStatus);
                }
            }
            return playerStatusList;
        }

        public void ClearSelection() {
            SuspendLayout();
            SelectedPlayerEntry = null;
            // Unticking each row fires its IsChecked binding, which removes it from
            // MultiSelectedPlayers. The Clear and flag reset below cover anything still left.
            foreach (PlayerEntryListItem child in _listView.ChildViews) {
                child.IsChecked = false;
            }
            MultiSelectedPlayers.Clear();
            IsSelectingMultiple = false;
            ResumeLayout();
        }

        /// <summary>
        /// A null filter shows every row. Every row is unticked, so the checked-change handler
        /// drops it from the multi-selection.
        /// </summary>
        public void ShowItems(bool showCheckboxes, Func<PlayerEntryListItem, bool> func = null) {
            SuspendLayout();
            foreach (PlayerEntryListItem child in _listView.ChildViews) {
                bool show = (func == null || func(child));
                child.IsChecked = false;
                child.ShowSelectionCheckbox = showCheckboxes;
                child.Visible = show;
            }
            ResumeLayout();
        }

        void CreateListView() {
            _listView = new XListView();
            // The adapter does not exist yet when this binding is made, hence the null check.
            this.Bind(_gameStatus, nameof(_gameStatus.IsLoading), () => {
                if (_listViewAdapter != null) {
                    if (_gameStatus.IsLoading) {
                        _listViewAdapter.EmptyListMessage = "Loading...";
                    } else {
                        _listViewAdapter.EmptyListMessage = "(no players in database)";
                    }
                }
            }, false);
        }

        PlayerEntryListItem CreatePlayerEntryListItem(PlayerEntry playerEntry) {
            var item = new PlayerEntryListItem(playerEntry, MultiSelectEnabled);
            // Does not run at creation, so a new unticked item leaves MultiSelectedPlayers as it is.
            item.Bind(nameof(item.IsChecked), () => {
                OnPlayerListItemCheckedChanged(playerEntry, item.IsChecked);
            }, false);
            return item;
        }

        /// <summary>
        /// The Contains checks keep each status in the collection at most once. IsSelectingMultiple
        /// is recomputed only when a status is actually removed.
        /// </summary>
        void OnPlayerListItemCheckedChanged(PlayerEntry playerEntry, bool isChecked) {
            if (isChecked) {
                if (!MultiSelectedPlayers.Contains(playerEntry.PlayerStatus)) {
                    MultiSelectedPlayers.Add(playerEntry.PlayerStatus);
                }
                IsSelectingMultiple = true;

            } else {
                if (MultiSelectedPlayers.Contains(playerEntry.PlayerStatus)) {
                    MultiSelectedPlayers.Remove(playerEntry.PlayerStatus);
                    IsSelectingMultiple = MultiSelectedPlayers.Count > 0;
                }
            }
        }

        /// <summary>
        /// One delayed task is created on first use and started again on each later call.
        /// </summary>
        void UpdateSelectedPlayerDelayed() {
            if (_delayedUpdateSelectedPlayer == null) {
                _delayedUpdateSelectedPlayer = new XDelayedTask(() => {
                    UpdateSelectedPlayer();
                }, 50, false);
            }
            _delayedUpdateSelectedPlayer.Start();
        }

        void UpdateSelectedPlayer() {
            SelectedPlayerEntry = _listViewAdapter.SelectedItem;
        }

        void OnMultiSelectEnabledChanged() {
            SuspendLayout();
            try {
                bool checkboxesEnabled = MultiSelectEnabled;
                // Every existing row follows the new setting, and rows created later get it from
                // CreatePlayerEntryListItem.
                foreach (PlayerEntryListItem child in _listView.ChildViews) {
                    child.SupportSelectionCheckbox = checkboxesEnabled;
                }
            } catch (Exception ex) {
                XLog.Error(ex);
            }
            // Runs after the catch, so layout resumes even if a row throws.
            ResumeLayout();
        }

        /// <summary>
        /// Callers only request a sort; the shared delayed task runs the adapter sort after 100 ms.
        /// </summary>
        public void Sort() {
            if (_delayedSortListView == null) {
                _delayedSortListView = new XDelayedTask(() => {
                    SortListView();
                }, 100, true);
            }
            _delayedSortListView.Start();
        }

        void SortListView() {
            _listViewAdapter.Sort();
        }

        public async Task WaitForSyncToFinish() {
            await _listViewAdapter.WaitForSyncToFinish();
        }
    }
}
