/*
 * Displays a selectable list of every player in a PlayerDatabase. An XListViewAdapter keeps the
 * list items in step with _playerDatabase.Players, building a PlayerListItem for each player and
 * keeping the list sorted. Single selection flows both ways: list select and deselect events go
 * through a 50 ms delayed task into SelectedPlayer, and setting SelectedPlayer pushes the value
 * back to the adapter. Multi-selection follows each item's IsChecked into MultiSelectedPlayers and
 * IsSelectingMultiple. ClearSelection, the highlight methods and OnMultiSelectEnabledChanged walk
 * every child view and cast it to PlayerListItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models.Players;

namespace BrameVan.BlindsAreUp.Views.Players
{
    public partial class PlayerListView : XTableLayoutView
    {
        public PlayerListView(PlayerDatabase playerDatabase, bool multiSelectEnabled)
        {
            // Created first because each list item's IsChecked binding writes into this
            // collection.
            MultiSelectedPlayers = new XCollection<Player>();

            _playerDatabase = playerDatabase;
            FillParent = true;

            SelectedPlayer = null;
            // Set before the adapter creates items, because CreatePlayerListItem reads it for each
            // new item.
            MultiSelectEnabled = multiSelectEnabled;
            IsSelectingMultiple = false;

            // The adapter below takes _listView, so the list view must already exist.
            CreateListView();

            _listViewAdapter = new XListViewAdapter<Player>(_playerDatabase.Players, _listView, p => CreatePlayerListItem(p));
            _listViewAdapter.KeepListViewSorted = true;

            _listView.ItemSelected += (s,e) => UpdateSelectedPlayerDelayed();
            _listView.ItemDeselected += (s,e) => UpdateSelectedPlayerDelayed();

            SetCellView(0, 0, _listView);

            Bind("SelectedPlayer", () =>
            {
                _listViewAdapter.SelectedItem = SelectedPlayer;
            }, true);

            Bind("MultiSelectEnabled", OnMultiSelectEnabledChanged, false);
        }

        public Player SelectedPlayer // bound to external/internal
        {
            get { return Get<Player>(null); }
            set { Set(value); }
        }

        public bool MultiSelectEnabled // bound to external/internal
        {
            get { return GetBool(false); }
            set { Set(value); }
        }

        public bool IsSelectingMultiple // bound to external
        {
            get { return GetBool(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Unchecking each item also removes its player through OnPlayerListItemCheckedChanged. The
        /// collection and flag are then reset directly as well.
        /// </summary>
        public void ClearSelection()
        {
            SuspendLayout();
            SelectedPlayer = null;

            foreach (var playerView in _listView.ChildViews)
            {
                var player = (PlayerListItem)playerView;
                player.IsChecked = false;
            }

            MultiSelectedPlayers.Clear();
            IsSelectingMultiple = false;
            ResumeLayout();
        }

        /// <summary>
        /// Items that pass func become bold and show a checkbox, while the rest are plain with no
        /// checkbox. Every item is unchecked either way. For example, if func passes two of five
        /// items, only those two can be ticked.
        /// </summary>
        public void HighlightAndShowCheckboxesWhere(Func<PlayerListItem, bool> func)
        {
            SuspendLayout();

            foreach (var playerView in _listView.ChildViews)
            {
                var player = (PlayerListItem)playerView;

                var playerIsActionable = func(player);
                player.ItemIsActionable = playerIsActionable;
                player.IsChecked = false;
                player.ShowSelectionCheckbox = playerIsActionable;
            }

            ResumeLayout();
        }

        /// <summary>
        /// Applies the same highlighting as HighlightAndShowCheckboxesWhere but hides every
        /// checkbox, so no item can be ticked.
        /// </summary>
        public void HighlightItemsWhere(Func<PlayerListItem, bool> func)
        {
            SuspendLayout();

            foreach (var playerView in _listView.ChildViews)
            {
                var player = (PlayerListItem)playerView;

                var playerIsActionable = func(player);
                player.ItemIsActionable = playerIsActionable;
                player.IsChecked = false;
                player.ShowSelectionCheckbox = false;
            }

            ResumeLayout();
        }

        void CreateListView()
        {
            _listView = new XListView();

            // The database can be loading in the background when we enter this screen.
            // Display a "Loading..." message and watch for database loading changes.
            Bind(_playerDatabase, "IsLoading", UpdateEmptyListMessage, true);
            // Runs the local function once more directly, so the message matches the current
            // loading state.
            UpdateEmptyListMessage();

            void UpdateEmptyListMessage()
            {
                if (_playerDatabase.IsLoading)
                {
                    _listView.EmptyListMessage = "Loading...";
                }
                else
                {
                    _listView.EmptyListMessage = "(no players in database)";
                }
            }
        }

        PlayerListItem CreatePlayerListItem(Player player)
        {
            var item = new PlayerListItem(player, MultiSelectEnabled);

            // The handler closes over both player and item and runs on each IsChecked change.
            item.Bind("IsChecked", () => OnPlayerListItemCheckedChanged(player, item.IsChecked), true);

            return item;
        }

        void OnPlayerListItemCheckedChanged(Player player, bool isChecked)
        {
            // A check adds the player only if it is absent, so the collection holds no duplicates.
            // An uncheck recomputes IsSelectingMultiple only when the player was present. For
            // example, after checking A and B, unchecking A leaves a count of 1 and the flag stays
            // true, and unchecking B then sets it false.
            if (isChecked)
            {
                if (!MultiSelectedPlayers.Contains(player))
                {
                    MultiSelectedPlayers.Add(player);
                }

                IsSelectingMultiple = true;
            }
            else
            {
                if (MultiSelectedPlayers.Contains(player))
                {
                    MultiSelectedPlayers.Remove(player);
                    IsSelectingMultiple = MultiSelectedPlayers.Count > 0;
                }
            }
        }

        void UpdateSelectedPlayerDelayed()
        {
            // The task is created once and then reused for every event. UpdateSelectedPlayer reads
            // the adapter only when the task runs, 50 ms after Start.
            if (_delayedUpdateSelectedPlayer == null)
            {
                _delayedUpdateSelectedPlayer = new XDelayedTask(UpdateSelectedPlayer, 50, false);
            }

            _delayedUpdateSelectedPlayer.Start();
        }

        void UpdateSelectedPlayer()
        {
            SelectedPlayer = _listViewAdapter.SelectedItem;
        }

        /// <summary>
        /// Turning multi-select on or off unchecks every item, which empties MultiSelectedPlayers
        /// through the check handlers, and then shows or hides all checkboxes to match.
        /// </summary>
        void OnMultiSelectEnabledChanged()
        {
            var showCheckboxes = MultiSelectEnabled;

            foreach (var view in _listView.ChildViews)
            {
                var item = (PlayerListItem)view;

                item.IsChecked = false;
                item.ShowSelectionCheckbox = showCheckboxes;
            }
        }
    }
}
