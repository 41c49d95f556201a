/*
 * Shows one table as a header, holding its name and seated-player count, above a column of
 * SeatItemViews, one per seat. Assigning Table moves the Seats collection handler and the name
 * binding from the old table to the new one, then SyncSeatList rebuilds the seat rows. Later
 * changes to the seats collection run SyncSeatList again.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Page
{
  public class TableItemView : XTableLayoutView
  {
    private XTextView _txtTableName;
    private XTextView _txtPlayerCount;
    private XTableLayoutView _seatsLayout;

    private TableStatus _table;


    /// <summary>
    /// Table may be null, as when PlayersTablesView releases a view; the header then reads 'Table:
    /// ' and the seat list is cleared.
    /// </summary>
    public TableItemView(TableStatus table = null)
    {
      CreateTableItemView();

      Bind(nameof(Table), OnTableChanged);
      Table = table;
    }


    public TableStatus Table
    {
      get { return Get<TableStatus>(); }
      set { Set(value); }
    }


    private void CreateTableItemView()
    {
      WidthFillParent = true;
      BackColor = XColors.WhiteSmoke;
      Margins = new XThickness(0, 10, 0, 0);

      SetCellView(0, 0, CreateHeaderView());
      SetCellView(1, 0, CreateSeatListView());
    }


    private XView CreateHeaderView()
    {
      _txtTableName = new XTextView();
      _txtTableName.BoldFont = true;

      _txtPlayerCount = new XTextView();

      var layout = new XTableLayoutView();
      layout.Margins = new XThickness(2, 0);
      layout.PaddingAll = 5;
      layout.BordersAll = 1;
      layout.BorderColor = XColors.LightGray;

      layout.SetCellView(0, 0, _txtTableName);
      layout.SetCellView(0, 1, _txtPlayerCount);
      layout.SetColumnWidths(-2, -1);

      return layout;
    }


    /// <summary>
    /// Unhooking the old table first keeps its seat changes from rebuilding this view after it
    /// shows another table.
    /// </summary>
    private void OnTableChanged()
    {
      if (_table != null)
      {
        _table.Seats.CollectionChanged -= Seats_CollectionChanged;
        _txtTableName.UnbindAll();
      }

      _table = Table;

      if (_table != null)
      {
        _table.Seats.CollectionChanged += Seats_CollectionChanged;

        _txtTableName.Bind(_table, nameof(_table.TableName), OnTableNameChanged);
      }

      OnTableNameChanged();

      SyncSeatList();
    }


    private void Seats_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      SyncSeatList();
    }


    private void OnTableNameChanged()
    {
      _txtTableName.Text = "Table: " + _table?.TableName;
    }


    private XView CreateSeatListView()
    {
      _seatsLayout = new XTableLayoutView();
      _seatsLayout.Margins = new XThickness(20, 0, 2, 0);

      return _seatsLayout;
    }


    /// <summary>
    /// Seat rows are reused by index rather than rebuilt, with layout suspended while rows change.
    /// </summary>
    private void SyncSeatList()
    {
      if (_table == null)
      {
        _seatsLayout.Clear();
        return;
      }

      ReadOnlyCollection<SeatStatus> seats = _table.Seats.SafeCopy();

      int seatCount = seats.Count;

      _seatsLayout.SuspendLayout();

      // Surplus rows are hidden, not removed, and their Seat is set to null so they unbind. For
      // example, 9 rows and 6 seats hide rows 6, 7 and 8, which can be shown again if seats are
      // added.
      if (_seatsLayout.RowCount > seatCount)
      {
        for (int row = _seatsLayout.RowCount - 1, s = seatCount; s <= row; s++)
        {
          if (_seatsLayout.GetCellView(s, 0) is SeatItemView item)
          {
            item.Seat = null;
            item.Visible = false;
          }
        }
      }


      int playerCount = 0;

      for (int row = 0; row < seatCount; row++)
      {
        SeatStatus seat = seats[row];


        // A new SeatItemView fills a row that has no view yet; an existing one just gets the new
        // seat.
        SeatItemView seatItemView = _seatsLayout.GetCellView(row, 0) as SeatItemView;
        if (seatItemView == null)
        {
          seatItemView = new SeatItemView(seat);
          _seatsLayout.SetCellView(row, 0, seatItemView);
        }

        seatItemView.Seat = seat;
        seatItemView.Visible = true;

        if (seat.HasSeatedPlayer)
        {
          playerCount++;
        }
      }

      // 1 gives '1 player', while 0 or 3 give '0 players' or '3 players'.
      string plural = (playerCount == 1 ? "" : "s");
      _txtPlayerCount.Text = $"{playerCount} player{plural}";

      _seatsLayout.ResumeLayout();
    }
  }
}
