/*
 * Shows a vertically scrolling chooser of seating targets. It holds optional "No Seat" and "Random
 * Seat" rows, an optional "Unseated" row with a player count, and then a list of tables bound to
 * the seating model's table collection. The single integer Selection encodes the choice: -3 no
 * seat, -2 random seat, -1 unseated, 0 none, and 1 or more a 1-based position in the table list.
 * Clicks on the fixed rows and changes to the list adapter's selected item all end up setting
 * Selection. A binding on Selection then updates the fixed rows' highlight, clears or sets the
 * adapter's selection and scrolls the chosen table into view.
 */
using System;
using System.Threading.Tasks;
using XLib.Drawing;
using XLib.Views;
using XLib;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.ItemList;

// **********************************************************

public class TableNamesListView : XTableLayoutView
   {
   private readonly SeatingModel _seatingModel;
   /// <summary>
   /// Table list whose 0-based position i corresponds to Selection i + 1.
   /// </summary>
   private readonly XCollection<TableStatus> _tables;
   /// <summary>
   /// Null when unseated players are not shown; that null also decides whether the Unseated row is
   /// created and whether the collection's change event is subscribed.
   /// </summary>
   private readonly XCollection<PlayerStatus> _unseatedPlayers;
   private readonly bool _showNoSeatAndRandomSeat;
   private readonly bool _enableWarningIcon;

   /// <summary>
   /// These three rows stay null when their constructor flags leave them out, so every use checks
   /// for null first.
   /// </summary>
   private UnseatedItem _itemUnseated;
   private NoSeatItem _itemNoSeat;
   private RandomSeatItem _itemRandomSeat;
   private XListView _listView;
   private XListViewAdapter<TableStatus> _listViewAdapter;
   /// <summary>
   /// Null until a seat is assigned; the PlayerCurrentSeat getter maps null to TableSeat.NoSeat.
   /// </summary>
   private TableSeat? _playerCurrentSeat;
   /// <summary>
   /// Re-entrancy guard so OnSelectedTableItemChanged does not run again while it is already
   /// updating Selection.
   /// </summary>
   private bool _loading;

   //------------------------

   public TableNamesListView (SeatingModel seatingModel, bool showUnseatedPlayers, bool showNoSeatAndRandomSeat,
         bool enableWarningIcon)
      {
      _seatingModel = seatingModel;
      _tables = _seatingModel.Tables;
      _unseatedPlayers = showUnseatedPlayers ? _seatingModel.UnseatedPlayers : null;
      _showNoSeatAndRandomSeat = showNoSeatAndRandomSeat;
      _enableWarningIcon = enableWarningIcon;

      UnseatedPlayerCount = 0;
      Selection = 0;

      // Only this outer layout scrolls; the inner list's own scrolling is turned off below, so
      // table rows scroll together with the fixed rows under VerticalScrollPosition.
      VerticalScrolling = true;

      CreateView();
      }

   //------------------------

   private void CreateView()
      {
      if (_showNoSeatAndRandomSeat)
         {
         // The 'no seat' item
      
         _itemNoSeat = new NoSeatItem();
         _itemNoSeat.Click += (s, e) => SelectNoSeat();
      
         // The 'random seat' item (just below it)
      
         _itemRandomSeat = new RandomSeatItem();
         _itemRandomSeat.Click += (s, e) => SelectRandomSeat();
         }

      // The 'unseated' item (below above items)

      if (_unseatedPlayers != null)
         {
         _itemUnseated = new UnseatedItem(_seatingModel, _enableWarningIcon);
         _itemUnseated.Click += (s, e) => SelectUnseated();
         }

      // The listview to display tables

      _listView = new XListView();
      _listView.VerticalScrolling = false;
      _listView.BordersAll = 1;
      _listView.BorderColor = Theme.LightBorderColor;
      _listView.BackColor = Theme.ControlsBackColor;
      _listView.EnsureSelectedItemAlwaysInView = false;

      // Each table row is highlighted when its TableNum equals the current seat's; with no current
      // seat the comparison is made against 0.
      _listViewAdapter = new XListViewAdapter<TableStatus> (_tables, _listView,
         table => new TableNameListItem(table, _enableWarningIcon)
            { HighlightAsPlayerCurrentSeat = table.TableNum == (_playerCurrentSeat?.TableNum ?? 0) });
      _listViewAdapter.SelectedItemChanged += OnSelectedTableItemChanged;

      this.Bind(nameof(Selection), OnSelectionChanged);

      if (_unseatedPlayers != null)
         {
         _unseatedPlayers.CollectionChanged += (s, e) => OnUnseatedPlayersCollectionChanged();
         // Run once now so UnseatedPlayerCount reflects the collection's current size before any
         // change event arrives.
         OnUnseatedPlayersCollectionChanged();
         }

      // Add all items to the table layout

      int row = 0;
      if (_itemNoSeat != null)
         SetCellView (row++, 0, _itemNoSeat);
      if (_itemRandomSeat != null)
         SetCellView(row++, 0, _itemRandomSeat);
      if (_itemUnseated != null)
         SetCellView(row++, 0, _itemUnseated);
      SetCellView (row++, 0, _listView);
      }

   //------------------------

   public int UnseatedPlayerCount
      {
      get => GetInt (0);
      private set => Set (value);
      }

   /// <summary>
   /// Can be null when Selection is not a table, because OnSelectionChanged clears the adapter's
   /// selection in that case.
   /// </summary>
   public TableStatus SelectedTable
      => _listViewAdapter.SelectedItem;

   public int Selection
      {
      get => GetInt (0);
      set => Set (value);
      }

   public bool SelectionIsNoSeat
      => Selection == -3;

   public bool SelectionIsRandomSeat
      => Selection == -2;

   public bool SelectionIsUnseated
      => Selection == -1;

   public bool SelectionIsNone
      => Selection == 0;

   public bool SelectionIsTable
      => Selection >= 1;

   //------------------------

   public Task SelectNoSeat()
      => RunOnUIThreadAsync(() =>
         {
         Selection = -3;
         // The fixed rows sit at the top of the layout, so scrolling to 0 reveals them.
         VerticalScrollPosition = 0;    // Ensure 'no seat' item at top is visible
         });

   //------------------------

   public Task SelectRandomSeat()
      => RunOnUIThreadAsync(() =>
         {
         Selection = -2;
         VerticalScrollPosition = 0;    // Ensure 'random seat' item at top is visible
         });

   //------------------------

   public Task SelectUnseated()
      => RunOnUIThreadAsync(() =>
         {
         Selection = -1;
         VerticalScrollPosition = 0;    // Ensure 'unseated' item at top is visible
         });

   //------------------------

   public async Task SelectTable (int tableNum)
      {
      // Table number 0 maps to the Unseated choice (Selection -1), not to "none".
      if (tableNum == 0)
         {
         await SelectUnseated();
         return;
         }

      try
         {
         // Accepts only 1 to Count; an out-of-range number is logged and the selection is left
         // unchanged.
         if (!XLog.Assert (tableNum >= 1 && tableNum <= _tables.Count, $"tableNum ({tableNum}) out of range (1 to {_tables.Count})", nameof(SelectTable)))
            return;

         // If we hang the scroll-into-view on a property-changed event, we can end up using an old version of the
         // view because it's going to try and draw the existing view, but it'll be disposed then, so we need to
         // start the scroll AFTER the sync is completed so there's no chance we're using a disposed view.

         var table = _tables [tableNum - 1];

         // Setting SelectedItem raises SelectedItemChanged, and OnSelectedTableItemChanged turns
         // that back into Selection = index + 1.
         await _listViewAdapter.WaitForSyncToFinish();
         _listViewAdapter.SelectedItem = table;

            // Runs about 100 ms later on the UI thread, after the list has laid out the newly
            // selected row.
            XObject.PostToUIThreadDelayed(MoveSelectedTableItemIntoView, 100);
         }
      catch (Exception e)
         {
         XLog.Error(e);
         }
      }

   //------------------------

   private void MoveSelectedTableItemIntoView()
      {
      try
         {
         var selectedItem = _listView?.SelectedItem;

         if (selectedItem == null)
            return;

         // Get the distance of the selected item from the top of the table layout

         var itemTop = _listView.ViewRect.Top + selectedItem.ViewRect.Top;
         var itemBottom = itemTop + selectedItem.ViewRect.Height;

         var newScrollPos = VerticalScrollPosition;

         // If the bottom of the item is below the bottom of the table layout view, scroll down

         var bottomScrollPos = itemBottom - ViewRect.Height;

         if (newScrollPos < bottomScrollPos)
            newScrollPos = bottomScrollPos;

         // If the top of the item is abovethe top of the table layout view, scroll up

         if (newScrollPos > itemTop)
            newScrollPos = itemTop;

         VerticalScrollPosition = newScrollPos;
         }
      catch (Exception e)
         {
         XLog.Error(e);
         }
      }

   //------------------------

   public TableSeat PlayerCurrentSeat
      {
      get => _playerCurrentSeat ?? TableSeat.NoSeat;

      set
         {
         if (_playerCurrentSeat != value)
            {
            _playerCurrentSeat = value;

            if (_itemNoSeat != null)
               _itemNoSeat.HighlightAsPlayerCurrentSeat = _playerCurrentSeat.Value.IsNoSeat;

            // Treats every child of the list view as a TableNameListItem and highlights only the
            // row whose table number matches the new seat.
            foreach (TableNameListItem item in _listView.ChildViews)
               item.HighlightAsPlayerCurrentSeat = item.TableStatus.TableNum == _playerCurrentSeat.Value.TableNum;
            }
         }
      }

   //------------------------

   private void OnUnseatedPlayersCollectionChanged()
      {
      if (!XLog.AssertNotNull(_unseatedPlayers, nameof(_unseatedPlayers), nameof(OnUnseatedPlayersCollectionChanged)))
         return;

      UnseatedPlayerCount = _unseatedPlayers.Count;
      }

   //------------------------

   private async void OnSelectionChanged()
      {
      // Deselect the fixed rows that no longer match before the adapter work is awaited; the
      // matching row is marked selected only afterwards.
      if (_itemNoSeat != null && !SelectionIsNoSeat)
         _itemNoSeat.IsSelected = false;

      if (_itemRandomSeat != null && !SelectionIsRandomSeat)
         _itemRandomSeat.IsSelected = false;

      if (_itemUnseated != null && !SelectionIsUnseated)
         _itemUnseated.IsSelected = false;

      if (!SelectionIsTable)
         {
         // Set the selected item in the listview magic first - if we don't wait for completion, or get a WaitForSyncToFinish(), it'll
         // happen on a different thread and the listview will be set to something potentially disposed (see WaitForSyncToFinish).
         await _listViewAdapter.WaitForSyncToFinish();
         _listViewAdapter.SelectedItem = null;
         }

      if (_itemNoSeat != null && SelectionIsNoSeat)
         _itemNoSeat.IsSelected = true;

      if (_itemRandomSeat != null && SelectionIsRandomSeat)
         _itemRandomSeat.IsSelected = true;

      if (_itemUnseated != null && SelectionIsUnseated)
         _itemUnseated.IsSelected = true;

      // For a table, SelectTable sets the adapter's item, and OnSelectedTableItemChanged then
      // assigns the same number to Selection again.
      if (SelectionIsTable)
         await SelectTable (Selection);
      }

   //------------------------

   private void OnSelectedTableItemChanged()
      {
      if (_loading)
         return;

      _loading = true;

      try
         {
         if (_listViewAdapter.SelectedItem != null)
            {
            // IndexOf is 0-based while Selection is 1-based; the third table (index 2) becomes
            // Selection 3.
            var num = _tables.IndexOf(_listViewAdapter.SelectedItem);

            if (!XLog.Assert (num >= 0, "Table not found in list", nameof(OnSelectedTableItemChanged)))
               return;

            Selection = num + 1;
            }
         }
      catch (Exception e)
         {
         XLog.Error(e);
         }
      finally
         {
         _loading = false;
         }
      }

   //------------------------

   // If the table currently selected is no longer available (ie it's moved to the top level of the list while
   // it's selected), or if nothing is selected(!), select something sensible.

   public void EnsureSomethingIsSelected()
      {
      // An Unseated selection with no unseated players falls back to the first table.
      if (SelectionIsUnseated)
         {
         if (UnseatedPlayerCount == 0)
            Selection = 1;
         }
      else if (SelectionIsTable)
         {
         // Clamps to the last table; for example, Selection 7 with 5 tables becomes 5, and with no
         // tables it becomes 0, meaning none.
         if (Selection > _tables.Count)
            Selection = _tables.Count;
         }
      else
         // Selected item is no seat, random seat, or none
         Selection = 1;
      }

   //------------------------

   #region ListItem

   // ************************************************************

   abstract class ListItem : XTableLayoutView
      {
      protected XTextView _txtCaption;
      private bool _highlightAsPlayerCurrentSeat;

      //------------------------

      public ListItem (string caption)
         {
         _txtCaption = new XTextView(caption);

         WidthFillParent = true;
         Borders = new XThickness (1, 1, 1, 0);
         BorderColor = Theme.LightBorderColor;
         Padding = new XThickness (3, 8, 0, 8);

         SetCellView (0, 0, _txtCaption);
         SetColumnWidth (0, -2f);

         IsSelected = false;

         // BindAndRunNow also runs the handler immediately, so the background is painted at
         // construction and not only on later changes.
         BindAndRunNow (nameof(IsSelected), OnIsSelectedChanged);
         }

      //------------------------

      public bool IsSelected
         {
         get => GetBool();
         set => Set (value);
         }

      //------------------------

      public bool HighlightAsPlayerCurrentSeat
         {
         get => _highlightAsPlayerCurrentSeat;

         set
            {
            if (_highlightAsPlayerCurrentSeat != value)
               {
               _highlightAsPlayerCurrentSeat = value;

               // The player's current seat is shown by a blue caption; otherwise the platform's
               // default text colour is used.
               _txtCaption.ForeColor = _highlightAsPlayerCurrentSeat ? Color.Blue : XPlatform.NativeViews.DefaultTextColor;
               }
            }
         }

      //------------------------

      private void OnIsSelectedChanged()
         {
         BackColor = IsSelected ? Color.LightSteelBlue : Color.White;
         }
      }

   #endregion

   //------------------------

   #region UnseatedItem

   // **********************************************************

   class UnseatedItem : ListItem
      {
      private readonly XCollection<PlayerStatus> _unseatedPlayers;
      private readonly PlayerCountIndicator _playerCountIndicator;

      //------------------------

      public UnseatedItem (SeatingModel seatingModel, bool enableWarningIcon) : base ("Unseated  ")
         {
         _unseatedPlayers = seatingModel.UnseatedPlayers;

         XImageView imgWarning = null;

         if (enableWarningIcon)
            {
            imgWarning = new XImageView();
            imgWarning.Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "warning.png");
            // The warning icon is limited to one line of text in height, and its visibility
            // follows the model's ShowUnseatedPlayersWarning.
            imgWarning.MaximumViewHeight = Font.CharHeight;
            imgWarning.BindVisibleTo (seatingModel, nameof(SeatingModel.ShowUnseatedPlayersWarning));
            }

         _playerCountIndicator = new PlayerCountIndicator(false);

         _unseatedPlayers.CollectionChanged += (s, e) => UnseatedPlayerCount = _unseatedPlayers.Count;
         UnseatedPlayerCount = _unseatedPlayers.Count;

         BindAndRunNow (nameof(UnseatedPlayerCount), OnUnseatedPlayerCountChanged);

         // When the warning icon is disabled, imgWarning is still null here and is passed as
         // column 1's view as it is.
         SetCellView (0, 1, imgWarning);
         SetCellView (0, 2, _playerCountIndicator);

         SetColumnWidth (1, -1f);
         SetColumnWidth (2, -1f);
         }

      //------------------------

      public int UnseatedPlayerCount
         {
         get => GetInt (0);
         private set => Set (value);
         }

      //------------------------

      private void OnUnseatedPlayerCountChanged()
         {
         var count = UnseatedPlayerCount;

         _playerCountIndicator.Count = count;
         // The caption turns bold whenever at least one player is unseated.
         _txtCaption.BoldFont = count > 0;
         }
      }

   #endregion

   #region NoSeatItem

   // ************************************************************

   class NoSeatItem : ListItem
      {
      public NoSeatItem() : base ("No Seat")
         {
         }
      }

   #endregion

   #region RandomSeatItem

   // ************************************************************

   class RandomSeatItem : ListItem
      {
      public RandomSeatItem() : base ("Random Seat")
         {
         }
      }

   #endregion
   }
