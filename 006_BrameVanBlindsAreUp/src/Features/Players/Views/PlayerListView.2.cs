/*
 * Shows the database's players in a sorted list and exposes the current choice as SelectedPlayer.
 * An adapter mirrors PlayerDatabase.Players into list items made by CreatePlayerListItem. List
 * select and deselect events pass through a delayed task before the adapter's selection is copied
 * into SelectedPlayer, and changes to SelectedPlayer are pushed back into the adapter. The
 * empty-list message shows a loading text while the database loads, and a change to any player's
 * DisplayName asks for a delayed re-sort.
 */
using System;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Players.Views
{
    public class PlayerListView : XTableLayoutView
    {
        private readonly PlayerDatabase _playerDatabase;
        private XListView _listView;
        private XListViewAdapter<Player> _listViewAdapter;
        private XDelayedTask _delayedUpdateSelectedPlayer;
        private XDelayedTask _delayedSortListView;

        public PlayerListView(PlayerDatabase playerDatabase)
        {
            _playerDatabase = playerDatabase;
            FillParent = true;
            BackColor = Theme.ControlsBackColorDark;
            BorderColor = Theme.LightBorderColor;

            SelectedPlayer = null;


            // The list view has to exist before the adapter wraps it; its IsLoading binding is
            // registered before _listViewAdapter is assigned, which is why that callback checks
            // for null.
            CreateListView();

            _listViewAdapter = new XListViewAdapter<Player>(_playerDatabase.Players, _listView, (p) => CreatePlayerListItem(p));
            _listViewAdapter.KeepListViewSorted = true;
            _listViewAdapter.EmptyListMessage = "(no players in database)";

            // Both events go through one shared delayed task instead of reading the selection at
            // once.
            _listView.ItemSelected += (s, e) => UpdateSelectedPlayerDelayed();
            _listView.ItemDeselected += (s, e) => UpdateSelectedPlayerDelayed();


            SetCellView(0, 0, _listView);

            // This is the reverse direction of the selection flow: setting SelectedPlayer in code
            // moves the list's selection.
            Bind("SelectedPlayer", () =>
            {
                _listViewAdapter.SelectedItem = SelectedPlayer;
            }, true);


            // Covers a load already under way when the view is built; the IsLoading binding also
            // updates the message on later changes.
            PostToBackgroundThread(async () =>
            {
                _listViewAdapter.EmptyListMessage = "Loading...";

                await _playerDatabase.WaitForLoadToFinishAsync();

                _listViewAdapter.EmptyListMessage = "(no players in database)";
            });
        }

        public Player SelectedPlayer
        {
            get { return Get<Player>(null); }
            set { Set(value); }
        }

        private void CreateListView()
        {
            _listView = new XListView();

            Bind(_playerDatabase, "IsLoading", () =>
            {
                if (_listViewAdapter != null)
                {
                    if (_playerDatabase.IsLoading)
                    {
                        _listViewAdapter.EmptyListMessage = "Loading...";
                    }
                    else
                    {
                        _listViewAdapter.EmptyListMessage = "(no players in database)";
                    }
                }
            });
        }

        private PlayerListItem CreatePlayerListItem(Player player)
        {
            var playerListItem = new PlayerListItem(player);

            // The adapter orders items by display name, so each item asks for a re-sort when its
            // player's DisplayName changes.
            playerListItem.Bind(player, "DisplayName", Sort);

            return playerListItem;
        }

        private void UpdateSelectedPlayerDelayed()
        {
            if (_delayedUpdateSelectedPlayer == null)
            {
                // Created on first use and reused for later selection events.
                _delayedUpdateSelectedPlayer = new XDelayedTask(UpdateSelectedPlayer, 50);
            }
            _delayedUpdateSelectedPlayer.Start();
        }

        private void UpdateSelectedPlayer()
        {
            SelectedPlayer = _listViewAdapter.SelectedItem;
        }

        public void Sort()
        {
            if (_delayedSortListView == null)
            {
                // Built once on first use; later Sort calls start the same task again.
                _delayedSortListView = new XDelayedTask(SortNow, 100, restart: true);
            }
            _delayedSortListView.Start();
        }

        private void SortNow()
        {
            // The PlayersListItems are (should be) automatically added in a sorted order to the players list (based on their displayNames).
            // So we need to update the list to take a note of any potential change of position of items based on any player name changes.

            _listViewAdapter?.Sort();
        }
    }
}
