/*
 * Combines a PlayerFilterView above an XListView of the player database's players, which an
 * XListViewAdapter keeps in sync and sorted. List selection changes reach SelectedPlayer after a
 * 50 ms delay, and setting SelectedPlayer selects that player in the adapter. Each row re-sorts
 * the list through a 100 ms delayed task when its player's ScreenDisplayName changes. While the
 * database is loading, the empty-list message reads "Loading...".
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib.Drawing;
using XLib.Views;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Players.Views;

public class PlayerListView : XTableLayoutView
{
    //==========================================================================
    // FIELDS
    //==========================================================================
    #region Fields

    private readonly PlayerDatabase _playerDatabase;
    private readonly PlayerFilterModel _filterModel;

    private PlayerFilterView _filterView;
    private XListView _listView;
    private XListViewAdapter<Player> _listViewAdapter;
    private XDelayedTask _delayedUpdateSelectedPlayer;
    private XDelayedTask _delayedSortListView;

    #endregion
    //==========================================================================
    // CONSTRUCTORS
    //==========================================================================
    #region Constructors & destructors

    public PlayerListView(PlayerDatabase database)
    {
        _playerDatabase = database;
        _filterModel = _playerDatabase.PlayerFilterModel;

        FillParent = true;

        BackColor = Theme.ControlsBackColorDark;
        BorderColor = Theme.LightBorderColor;

        // Set before the adapter exists; the BindAndRunNow further down pushes it into the adapter
        // once the adapter is created.
        SelectedPlayer = null;

        CreateListView();
        
        // The adapter builds one PlayerListItem per player through CreatePlayerListItem.
        _listViewAdapter = new XListViewAdapter<Player>(
            _playerDatabase.Players, _listView, p => CreatePlayerListItem(p));
        _listViewAdapter.KeepListViewSorted = true;
        _listViewAdapter.EmptyListMessage = "(no players in database)";

        _listView.ItemSelected += (s, e) => UpdateSelectedPlayerDelayed();
        _listView.ItemDeselected += (s, e) => UpdateSelectedPlayerDelayed();
        _listView.Click += (s, e) =>
        {
            // Marks the click as not handled and hides the soft keyboard.
            e.Handled = false;
            XPlatform.Native.HideSoftKeyboard();
        };

        SetCellView(0, 0, _filterView);
        SetCellView(1, 0, _listView);
        SetRowHeights(-1, -2);

        BindAndRunNow(nameof(SelectedPlayer), () =>
        {
            _listViewAdapter.SelectedItem = SelectedPlayer;
        });

        // Shows the loading message until the database finishes loading; this runs on a background
        // thread so the constructor does not wait.
        XObject.PostToBackgroundThread(async () =>
        {
            _listViewAdapter.EmptyListMessage = "Loading...";
            await _playerDatabase.WaitForLoadToFinishAsync();
            _listViewAdapter.EmptyListMessage = "(no players in database)";
        });
    }

    #endregion
    //==========================================================================
    // BINDABLE PROPERTIES
    //==========================================================================
    #region Bindable properties

    public Player SelectedPlayer { get => Get<Player>(null); set => Set(value); }

    #endregion
    //==========================================================================
    // PRIVATE METHODS
    //==========================================================================
    #region Private methods

    private void CreateListView()
    {
        _listView = new XListView();
        
        Bind(_playerDatabase, nameof(PlayerDatabase.IsLoading), () =>
        {
            // The null check is needed because this binding is made inside CreateListView, before
            // the constructor creates the adapter.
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

        // The filter view is given the list view so it can show and hide the list's rows.
        _filterView = new PlayerFilterView(_filterModel, _listView);
    }
    
    private XView CreatePlayerListItem(Player player)
    {
        var item = new PlayerListItem(player);

        // A display-name change can move the player's position in the sorted list, so it requests
        // a re-sort.
        item.Bind(player, "ScreenDisplayName", Sort);

        return item;
    }

    private void UpdateSelectedPlayerDelayed()
    {
        if (_delayedUpdateSelectedPlayer == null)
        {
            // Created on first use and then reused for later requests.
            _delayedUpdateSelectedPlayer = new XDelayedTask(UpdateSelectedPlayer, 50);
        }

        _delayedUpdateSelectedPlayer.Start();
    }

    private void UpdateSelectedPlayer()
    {
        // Copies the adapter's current selection into the bindable property.
        SelectedPlayer = _listViewAdapter.SelectedItem;
    }

    public void ReapplyFilters()
    {
        _filterView.UpdateListItemsDelayed();
    }

    public void Sort()
    {
        if (_delayedSortListView == null)
        {
            // Created on first use and reused by every later Sort call.
            _delayedSortListView = new XDelayedTask(SortNow, 100, true);
        }

        _delayedSortListView.Start();
    }

    private void SortNow()
    {
        // The null-conditional skips the sort when there is no adapter.
        _listViewAdapter?.Sort();
    }

    #endregion
}
