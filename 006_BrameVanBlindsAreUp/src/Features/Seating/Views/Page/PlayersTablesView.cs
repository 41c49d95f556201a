/*
 * Keeps a scrollable list of table views in step with the seating model's table collection, below
 * a header and the unseated-players list. Each change to the collection starts the delayed task
 * again. When that task fires, SyncTableListDelayed either posts SyncTableList to a background
 * thread or, if a pass is already running, tells that pass to stop and run again. SyncTableList
 * reads a copy of the tables, trims surplus item views, then reuses or creates one TableItemView
 * per table, making each view change on the UI thread. The three volatile flags, guarded by
 * _lockSync, carry the state between these two methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Page
{
  public class PlayersTablesView : XTableLayoutView
  {
    private readonly SeatingModel _seatingModel;

    private XLinearLayoutView _scrollView;
    private UnseatedPlayersListView _waitingListView;
    private XLinearLayoutView _tablesLayout;

    private XDelayedTask _delayedSyncTableList;
    /// <summary>
    /// _inSync stays true from when a pass is posted until a pass ends with no rerun requested.
    /// _cancelResync makes a running pass stop at its next row, and _needResync makes it post a
    /// fresh pass when it ends.
    /// </summary>
    private volatile bool _inSync = false;
    private volatile bool _cancelResync = false;
    private volatile bool _needResync = false;

    // Used to make sure only 1 call to SyncTableList() is running at a time:
    private object _lockSync = new object();


    public PlayersTablesView(SeatingModel seatingModel)
    {
      _seatingModel = seatingModel;

      SetCellView(0, 0, CreateHeaderRow());
      SetCellView(1, 0, CreateScrollView());
      SetRowHeights(-1, -2);

      _delayedSyncTableList = new XDelayedTask(SyncTableListDelayed, 200, false);

      _seatingModel.Tables.CollectionChanged += (sender, e) =>
      {
        _delayedSyncTableList.Start();
      };

      // Runs once at construction so tables already in the model get views before any collection
      // change.
      _delayedSyncTableList.Start();
    }


    private XView CreateHeaderRow()
    {
      var layout = new XTextView("TODO: CreateHeaderRow()");
      return layout;
    }


    private XView CreateScrollView()
    {
      _scrollView = new XLinearLayoutView();
      _scrollView.VerticalScrolling = true;

      _waitingListView = new UnseatedPlayersListView(_seatingModel.UnseatedPlayers);

      _waitingListView.Margins = new XThickness(5, 0, 2, 0);
      _waitingListView.WidthFillParent = true;


      _tablesLayout = new XLinearLayoutView();
      _tablesLayout.Margins = new XThickness(5, 0, 2, 0);
      _tablesLayout.WidthFillParent = true;

      _scrollView.Add(_waitingListView);
      _scrollView.Add(_tablesLayout);

      return _scrollView;
    }


    private void SyncTableListDelayed()
    {
      lock (_lockSync) // lock: Use lock for multi threads to update UI Table
      {
        // A pass is already running, so no second one is started; instead the running pass is
        // asked to stop early and run again, so the newest table list is what ends up shown.
        if (_inSync)
        {
          _cancelResync = true;
          _needResync = true;
        }
        else
        {
          _inSync = true;
          _cancelResync = false;
          _needResync = false;

          XObject.PostToBackgroundThread(SyncTableList);
        }
      }
    }


    private async void SyncTableList()
    {
      XLog.AssertNotOnUIThread(nameof(SyncTableList));

      // Works from a copy so the loop sees a fixed list even if the collection changes meanwhile;
      // such a change is picked up by the rerun.
      ReadOnlyCollection<TableStatus> tables = _seatingModel.Tables.SafeCopy();
      int tableCount = tables.Count;

      // Clear out extra tables if needed:
      if (_tablesLayout.ChildViewCount > tableCount)
      {
        // Views are removed from the end: with 8 views and 5 tables the views at 7, 6 and 5 go,
        // leaving 0 to 4 to be reused below.
        await XObject.RunOnUIThreadAsync(() =>
        {
          // Remove all but tableCount items from layout:
          while (_tablesLayout.ChildViewCount > tableCount)
          {
            var v = _tablesLayout.ChildViewAt(_tablesLayout.ChildViewCount - 1);

            // Clear ref:
            if (v is TableItemView view)
            {
              // Clearing Table makes the item view detach from that table's Seats events before
              // the view is dropped.
              view.Table = null;
            }

            _tablesLayout.Remove(v);
          }
        });
      }


      for (int row = 0; row < tableCount; row++)
      {
        // Set by SyncTableListDelayed when the tables changed again; the remaining rows are
        // skipped and the pass ends in the rerun check below.
        if (_cancelResync)
          break;

        TableItemView tableItemView = null;
        TableStatus table = tables[row];

        // Reuse the view already at this index; if it is not a TableItemView the assertion fails
        // and the row is skipped.
        if (row < _tablesLayout.ChildViewCount)
        {
          tableItemView = _tablesLayout.ChildViewAt(row) as TableItemView;
          if (!XLog.AssertNotNull(tableItemView, nameof(tableItemView), nameof(SyncTableList)))
            continue;
        }

        // Update table or add a new table (as needed):
        // This is basically a UI update, so make sure it's on the UI thread:
        await XObject.RunOnUIThreadAsync(() =>
        {
          if (tableItemView == null)
          {
            // Create a new item view:
            tableItemView = new TableItemView(table);

            _tablesLayout.Add(tableItemView);
          }
          else
          {
            tableItemView.Table = table;
          }

        });


        // Give the UI thread time to update the tables:
        if ((row % 5) == 0)
        {
          // Pauses 100 ms on rows 0, 5, 10 and so on, so a long list is built in steps.
          await Task.Delay(100);
        }
      }


      // If a rerun was requested, a new pass is posted and _inSync stays true so that no other
      // pass starts meanwhile; otherwise syncing is marked done.
      lock (_lockSync) // lock: Use lock for multi threads to update UI Table
      {
        if (_needResync)
        {
          _cancelResync = false;
          _needResync = false;
          XObject.PostToBackgroundThread(SyncTableList);
        }
        else
        {
          _inSync = false;
          _cancelResync = false;
          _needResync = false;
        }
      }
    }
  }
}
