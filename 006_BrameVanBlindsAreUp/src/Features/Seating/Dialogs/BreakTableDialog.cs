/*
 * Shows a confirmation dialog for breaking one table. It lists every seat of that table with the
 * seated player and the seat the seating model suggests moving that player to. If the user
 * confirms, it hands those suggestions to the seating model, which moves the players and
 * deactivates the table. The constructor builds the view tree once. Each ShowAsync call stores the
 * table and refills the rows through UpdateDialogView before it awaits the dialog, because the
 * OK-button handler and the move step both read the suggestion map and move count computed during
 * that refill.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Dialogs
{
    public class BreakTableDialog
    {
        /// <summary>
        /// Seating model that supplies the break-table suggestions and carries out the moves.
        /// </summary>
        private readonly SeatingModel _seating;
        /// <summary>
        /// Dialog box whose OK button is relabelled "Break Table"; its DialogShown event decides
        /// whether OK is enabled.
        /// </summary>
        private readonly XDialogBoxWithCustomOkButton _dlg;
        private XTableLayoutView _dialogView;
        private XTextView _txtMessage;
        private XTableLayoutView _seatMovementsTable;

        /// <summary>
        /// Table being broken, set by ShowAsync; while it is null, UpdateDialogView only clears the
        /// rows.
        /// </summary>
        private TableStatus _table;

        /// <summary>
        /// Number of occupied seats at the table, recomputed on each refill; zero disables OK and
        /// hides the arrow and destination columns.
        /// </summary>
        private int _movePlayerCount;
        /// <summary>
        /// Player-to-destination map from GetBreakTableSuggestions; ShowAsync reuses it as the move
        /// plan, so the moves made match the rows displayed.
        /// </summary>
        private Dictionary<PlayerStatus, SeatStatus> _breakTableSuggestions;

        // CONSTRUCTOR
        public BreakTableDialog(SeatingModel seating)
        {
            _seating = seating;

            _dlg = new XDialogBoxWithCustomOkButton();
            _dlg.OkButtonText = "Break Table";
            _dlg.DialogView = this.CreateDialogView();

            // OK is enabled from _movePlayerCount when the dialog appears, which is why the count
            // must be computed before _dlg.ShowAsync is awaited.
            _dlg.DialogShown += _dlg_DialogShown;
        }


        // MAIN METHOD
        // true = user confirmed, false = user cancelled
        public async Task<bool> ShowAsync(TableStatus table)
        {
            // Caption and rows are rebuilt on every call, so one dialog instance can be reused for
            // different tables.
            _table = table;
            _dlg.Caption = $"Break Table {_table.TableIndex}";

            UpdateDialogView();
            bool confirmed = await _dlg.ShowAsync();
            // Returns without moving anyone when the user cancels, or when no suggestion map
            // exists (the assert logs it); the result still reports the user's choice.
            if (!confirmed || !XLog.AssertNotNull(_breakTableSuggestions, nameof(_breakTableSuggestions), nameof(ShowAsync)))
                return confirmed;

            // Passing the table as deactivateTable lets the same call move the players and
            // deactivate the table, with the caption labelling the working message.
            await _seating.MovePlayers(_breakTableSuggestions,
                workingMessageCaption: $"Break Table {table.TableIndex}",
                deactivateTable: table);

            return confirmed;
        }


        // DIALOG VIEW
        private XView CreateDialogView()
        {
            // Centred message line shown above the seat rows, holding the "Move N players" text.
            _txtMessage = new XTextView();
            _txtMessage.TextAlign = XContentAlignment.MiddleCenter;

            _seatMovementsTable = new XTableLayoutView();
            _seatMovementsTable.Margins = new XThickness(5, 0);
            _seatMovementsTable.Borders = new XThickness(1, 1, 0, 0);
            _seatMovementsTable.BorderColor = Color.LightGray;
            // Empty cells in row 0 across four columns (seat number, player name, arrow,
            // destination), so SetColumnWidths has four columns to size; the name column gets -2
            // against -1 for the others.
            _seatMovementsTable.SetCellView(0, 0, null);
            _seatMovementsTable.SetCellView(0, 1, null);
            _seatMovementsTable.SetCellView(0, 2, null);
            _seatMovementsTable.SetCellView(0, 3, null);
            _seatMovementsTable.SetColumnWidths(new[] { -1f, -2f, -1f, -1f });

            _dialogView = new XTableLayoutView();
            // Vertical scrolling lets tables with many seats scroll inside the dialog.
            _dialogView.VerticalScrolling = true;
            _dialogView.SetCellView(0, 0, _txtMessage);
            _dialogView.SetCellView(1, 0, _seatMovementsTable);

            return _dialogView;
        }


        private void UpdateDialogView()
        {
            // With no table, the rows are cleared while the message text and suggestion map stay
            // as they were.
            if (!XLog.AssertNotNull(_table, nameof(_table), nameof(UpdateDialogView)))
            {
                _seatMovementsTable.Clear();
                return;
            }

            // Layout is suspended during the many cell updates below and resumed once every row is
            // filled.
            _seatMovementsTable.SuspendLayout();

            // A snapshot of the seats is taken so the row loop walks a fixed list; the suggestions
            // are computed from the same table right after.
            var seatsCopy = _table.Seats.SafeCopy();
            _breakTableSuggestions =_seating.GetBreakTableSuggestions(_table);

            int seatsCount = seatsCopy.Count;
            // Drives the message: 0 gives "No players to move!", 1 gives "Move 1 player", and 3
            // gives "Move 3 players".
            _movePlayerCount = _table.OccupiedSeatCount;

            if (_movePlayerCount == 0)
            {
                _txtMessage.Text = "No players to move!";
            }
            else if (_movePlayerCount == 1)
            {
                _txtMessage.Text = "Move 1 player";
            }
            else
            {
                _txtMessage.Text = $"Move {_movePlayerCount} players";
            }

            // One row per seat, including empty seats, so every seat of the table is listed.
            _seatMovementsTable.RowCount = seatsCount;

            for (int row = 0; row < seatsCount; ++row)
            {
                var seat = seatsCopy[row];
                var player = seat.SeatedPlayerStatus;

                int col = 0;

                // seat num
                var txtSeatNum = _seatMovementsTable.GetCellView(row, col) as XTextView;
                // Cells are reused across refills: a cell is created and styled only when its slot
                // does not already hold a view of the expected type, while its text is refreshed
                // every time.
                if (txtSeatNum == null)
                {
                    txtSeatNum = new XTextView();
                    txtSeatNum.TextAlign = XContentAlignment.MiddleCenter;
                    txtSeatNum.Borders = new XThickness(0, 0, 1, 1);
                    txtSeatNum.BorderColor = Color.LightGray;
                    txtSeatNum.Padding = new XThickness(10, 8);
                    _seatMovementsTable.SetCellView(row, col, txtSeatNum);
                }
                txtSeatNum.Text = seat.TableSeatNumber;
                ++col;

                // player name
                var txtPlayerName = _seatMovementsTable.GetCellView(row, col) as XTextView;
                if (txtPlayerName == null)
                {
                    txtPlayerName = new XTextView();
                    txtPlayerName.Borders = new XThickness(0, 0, 1, 1);
                    txtPlayerName.BorderColor = Color.LightGray;
                    txtPlayerName.Padding = new XThickness(5, 8);
                    _seatMovementsTable.SetCellView(row, col, txtPlayerName);
                }
                // An empty seat has no player, so the name cell gets null text.
                txtPlayerName.Text = player?.DisplayName;
                ++col;

                // down arrow
                var imgDownArrow = _seatMovementsTable.GetCellView(row, col) as XImageView;
                if (imgDownArrow == null)
                {
                    // The arrow bitmap is loaded from an assembly resource only when the cell is
                    // first created.
                    imgDownArrow = new XImageView(XBitmap.FromResource(this.GetType().Assembly, "sharp_arrow_right_alt_black_36dp.png"));
                    imgDownArrow.Borders = new XThickness(0, 0, 0, 1);
                    imgDownArrow.BorderColor = Color.LightGray;
                    imgDownArrow.HeightFillParent = true;
                    imgDownArrow.ImageAlign = XContentAlignment.MiddleCenter;
                    imgDownArrow.Padding = new XThickness(10, 8, 3, 8);
                    _seatMovementsTable.SetCellView(row, col, imgDownArrow);
                }
                ++col;

                // dest seat
                var txtDestSeat = _seatMovementsTable.GetCellView(row, col) as XTextView;
                if (txtDestSeat == null)
                {
                    txtDestSeat = new XTextView();
                    txtDestSeat.Borders = new XThickness(0, 0, 1, 1);
                    txtDestSeat.BorderColor = Color.LightGray;
                    txtDestSeat.Padding = new XThickness(3, 8, 10, 8);
                    _seatMovementsTable.SetCellView(row, col, txtDestSeat);
                }

                // When nobody has to move, the arrow and destination columns are hidden on every
                // row.
                imgDownArrow.Visible = _movePlayerCount > 0;
                txtDestSeat.Visible = _movePlayerCount > 0;

                // Only a seated player whose recorded seat equals this row's seat gets a
                // destination; on a mismatch AssertEqual logs it and the row shows no destination.
                if (player != null && player.HasSeat && XLog.AssertEqual(player.Seat, seat.Seat, "playerStatus.Seat", nameof(UpdateDialogView)))
                {
                    // If the player has no suggestion, the assert logs it and destSeat stays null,
                    // so the destination cell shows no text.
                    XLog.Assert(_breakTableSuggestions.TryGetValue(player, out var destSeat), nameof(UpdateDialogView), nameof(UpdateDialogView));
                    imgDownArrow.Opacity = 1;
                    txtDestSeat.Text = destSeat?.ToString();
                }
                else
                {
                    // Opacity 0 hides the arrow on rows without a move but keeps the cell in
                    // place, so the columns stay aligned.
                    imgDownArrow.Opacity = 0;
                    txtDestSeat.Text = "";
                }
            }

            _seatMovementsTable.ResumeLayout();
        }


        private void _dlg_DialogShown()
        {
            _dlg.OkButtonEnabled = _movePlayerCount > 0;
        }
    }
}
