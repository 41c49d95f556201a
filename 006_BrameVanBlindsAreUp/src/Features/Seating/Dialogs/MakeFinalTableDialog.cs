/*
 * Previews and confirms turning one table into the final table, laying out which player goes to
 * each seat. ShowAsync stores the target table, builds the preview through UpdateDialogView, and
 * shows the dialog. If the user confirms, it hands the latest suggestions to
 * SeatingModel.MakeFinalTable. UpdateDialogView asks SeatingModel for seat suggestions and players
 * left without a seat, then fills the two-column preview table. Toggling either checkbox runs
 * UpdateDialogView again, so the preview and the suggestions that get applied always come from the
 * same call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails;

namespace BrameVan.BlindsAreUp.Features.Seating.Dialogs
{
    public class MakeFinalTableDialog
    {
        /// <summary>
        /// Supplies both the seat suggestions and the final move, so the preview and the applied
        /// change use the same model.
        /// </summary>
        private readonly SeatingModel _seating;
        private readonly XDialogBoxWithCustomOkButton _dlg;
        private XTableLayoutView _dialogView;
        private XCheckboxView _chkKeepReservedSeats;
        private XCheckboxView _chkAdjustSeatCount;
        private XTextView _txtMessage;
        private XTableLayoutView _seatMovementsTable;

        private TableStatus _table;
        /// <summary>
        /// Number of players with a suggested seat, from the last UpdateDialogView; zero keeps the
        /// OK button disabled.
        /// </summary>
        private int _movePlayerCount = 0;
        /// <summary>
        /// Maps each target seat to the player suggested for it; filled by UpdateDialogView through
        /// an out parameter and passed unchanged to MakeFinalTable on OK.
        /// </summary>
        private Dictionary<TableSeat, PlayerTracking.Models.PlayerStatus> _finalTableSuggestions;
        /// <summary>
        /// Players the suggestion could not seat; each one gets an extra row marked "-" under the
        /// seat rows.
        /// </summary>
        private List<PlayerTracking.Models.PlayerStatus> _unseatedPlayers;


        /// <summary>
        /// The view tree is built once here and reused every time the dialog is shown; only its
        /// contents change per table.
        /// </summary>
        public MakeFinalTableDialog(SeatingModel seating)
        {
            _seating = seating;

            _dlg = new XDialogBoxWithCustomOkButton();
            _dlg.OkButtonText = "Move Players";
            _dlg.DialogView = CreateDialogView();
            _dlg.DialogShown += _dlg_DialogShown;
        }


        /// <summary>
        /// Returns the dialog's own result, so true means the user pressed OK, and the move is then
        /// attempted only if suggestions exist.
        /// </summary>
        public async Task<bool> ShowAsync(TableStatus table)
        {
            _table = table;
            _dlg.Caption = $"Table {_table.TableIndex} - Final Table";

            // Must run before the dialog opens, because the DialogShown handler reads
            // _movePlayerCount from this refresh.
            UpdateDialogView();

            bool checkDlgResult = await _dlg.ShowAsync();

            if (checkDlgResult && XLog.AssertNotNull(_finalTableSuggestions, nameof(_finalTableSuggestions), nameof(ShowAsync)))
                await _seating.MakeFinalTable(table, _finalTableSuggestions);

            return checkDlgResult;
        }


        private XView CreateDialogView()
        {
            // Starts checked and hidden; UpdateDialogView shows it only when the table has
            // reserved seats and at least one player is to be moved.
            _chkKeepReservedSeats = new XCheckboxView("Keep reserved seats");
            _chkKeepReservedSeats.Visible = false;
            _chkKeepReservedSeats.Margins = _chkKeepReservedSeats.Margins.WithLeftSetTo(3);
            _chkKeepReservedSeats.Checked = true;
            _chkKeepReservedSeats.CheckedChanged += _chkKeepReservedSeats_CheckedChanged;

            // Starts unchecked and hidden; it is shown only when the model reports that the seat
            // count can be adjusted.
            _chkAdjustSeatCount = new XCheckboxView("Adjust seat count");
            _chkAdjustSeatCount.Visible = false;
            _chkAdjustSeatCount.Margins = _chkAdjustSeatCount.Margins.WithLeftSetTo(3);
            _chkAdjustSeatCount.Checked = false;
            _chkAdjustSeatCount.CheckedChanged += _chkAdjustSeatCount_CheckedChanged;

            _txtMessage = new XTextView();
            _txtMessage.TextAlign = XContentAlignment.MiddleCenter;
            _txtMessage.Visible = false;

            XTableLayoutView optionsTable = new XTableLayoutView();
            optionsTable.WidthFillParent = true;
            optionsTable.SetCellView(0, 0, _chkKeepReservedSeats, XContentAlignment.MiddleLeft);
            optionsTable.SetCellView(1, 0, _chkAdjustSeatCount, XContentAlignment.MiddleLeft);
            optionsTable.SetCellView(2, 0, _txtMessage, XContentAlignment.MiddleCenter);

            _seatMovementsTable = new XTableLayoutView();
            _seatMovementsTable.Margins = new XThickness(5, 0);
            _seatMovementsTable.Borders = new XThickness(1, 1, 0, 0);
            _seatMovementsTable.BorderColor = System.Drawing.Color.LightGray;
            _seatMovementsTable.SetCellView(0, 0, null);
            _seatMovementsTable.SetCellView(0, 1, null);
            _seatMovementsTable.SetColumnWidths(new float[] { -1, -2 });

            _dialogView = new XTableLayoutView();
            _dialogView.VerticalScrolling = true;
            _dialogView.SetCellView(0, 0, optionsTable);
            _dialogView.SetCellView(1, 0, _seatMovementsTable);

            return _dialogView;
        }


        private void _chkKeepReservedSeats_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateDialogView();
        }


        private void _chkAdjustSeatCount_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateDialogView();
        }


        private void UpdateDialogView()
        {
            // Without a table there is nothing to suggest, so any previous rows are cleared and
            // the rest is skipped.
            if (!XLog.AssertNotNull(_table, nameof(_table), nameof(UpdateDialogView)))
            {
                _seatMovementsTable.Clear();
                return;
            }

            // Layout is suspended while many cells change and resumed at the end, so the view is
            // laid out once.
            _dialogView.SuspendLayout();

            // A copy of the seats, used below both for the row count and for the reserved-seat
            // lookup per row.
            var seatStats = _table.Seats.SafeCopy();
            int seatsCount = seatStats.Count;
            bool keepReservedSeats = _chkKeepReservedSeats.Checked;
            bool adjustSeatCount = _chkAdjustSeatCount.Checked;

            _seating.GetFinalTableSuggestions(_table, adjustSeatCount, keepReservedSeats, out _finalTableSuggestions, out _unseatedPlayers, out bool canAdjustSeatCount);

            _movePlayerCount = _finalTableSuggestions.Count;
            int unseatedPlayersCount = _unseatedPlayers.Count;

            // The highest suggested seat number sets how many rows are needed; with no suggestions
            // it is zero.
            int maxSuggestedSeatNum = _movePlayerCount == 0 ? 0 : _finalTableSuggestions.Max(pair => pair.Key.SeatNum);

            int tableRows;
            // The table shrinks to the highest suggested seat only when adjusting is possible,
            // chosen, and everyone fits. Otherwise it keeps the larger of the current seat count
            // and the highest suggestion. Example: 9 seats, suggestions up to seat 6, no unseated
            // players: 6 rows when adjusting, 9 otherwise. Suggestions up to seat 10 give 10 rows.
            if (canAdjustSeatCount && adjustSeatCount && unseatedPlayersCount == 0)
            {
                tableRows = maxSuggestedSeatNum;
            }
            else
            {
                tableRows = System.Math.Max(seatsCount, maxSuggestedSeatNum);
            }

            string message = null;
            bool keepReservedSeatsVisible = false;
            bool adjustSeatCountVisible = false;
            bool tableContainsReservedSeats = _table.HasReservedSeats;

            // With nothing to move, both checkboxes stay hidden and only the message shows.
            if (_movePlayerCount == 0)
            {
                message = "No players to move!";
            }
            else
            {
                if (tableContainsReservedSeats)
                {
                    keepReservedSeatsVisible = true;
                }
                if (canAdjustSeatCount)
                {
                    adjustSeatCountVisible = true;
                }
                // A shortage of seats takes priority over the move count in the message.
                if (unseatedPlayersCount > 0)
                {
                    message = "Not enough seats!";
                }
                else if (_movePlayerCount == 1)
                {
                    message = "Move 1 player";
                }
                else
                {
                    message = $"Move {_movePlayerCount} players";
                }
            }

            _chkKeepReservedSeats.Visible = keepReservedSeatsVisible;
            _chkAdjustSeatCount.Visible = adjustSeatCountVisible;
            _txtMessage.Text = message;
            _txtMessage.Visible = !string.IsNullOrEmpty(message);

            _seatMovementsTable.RowCount = tableRows;
            int tableNum = _table.TableNum;

            // Row i shows seat i + 1, so seats missing from the table or the suggestions still get
            // a row, with an empty name.
            for (int rowIndex = 0; rowIndex < tableRows; rowIndex++)
            {
                int seatNum = rowIndex + 1;
                var status = System.Linq.Enumerable.FirstOrDefault(seatStats, s => s.SeatNum == seatNum);
                TableSeat seat = new TableSeat(tableNum, seatNum);
                _finalTableSuggestions.TryGetValue(seat, out var player);

                int cellIndex = 0;
                // Existing cells are reused and their text overwritten; new cells are created only
                // for rows not built by an earlier refresh.
                XTextView seatCell = _seatMovementsTable.GetCellView(rowIndex, cellIndex) as XTextView;
                if (seatCell == null)
                {
                    seatCell = new XTextView();
                    seatCell.TextAlign = XContentAlignment.MiddleCenter;
                    seatCell.Borders = new XThickness(0, 0, 1, 1);
                    seatCell.BorderColor = System.Drawing.Color.LightGray;
                    seatCell.Padding = new XThickness(10, 8);
                    _seatMovementsTable.SetCellView(rowIndex, cellIndex, seatCell);
                }
                seatCell.Text = seat.ToString();
                // Reserved shading appears only while "Keep reserved seats" is checked and the
                // seat's status marks it reserved; every other seat is reset to transparent.
                seatCell.BackColor = keepReservedSeats && status != null && status.IsReservedSeat ?
                                     SeatItemView.ReservedSeatBackColor : System.Drawing.Color.Transparent;

                cellIndex++;

                XTextView nameCell = _seatMovementsTable.GetCellView(rowIndex, cellIndex) as XTextView;
                if (nameCell == null)
                {
                    nameCell = new XTextView();
                    nameCell.Borders = new XThickness(0, 0, 1, 1);
                    nameCell.BorderColor = System.Drawing.Color.LightGray;
                    nameCell.Padding = new XThickness(5, 8);
                    _seatMovementsTable.SetCellView(rowIndex, cellIndex, nameCell);
                }
                // Empty when no player is suggested for this seat.
                nameCell.Text = player?.DisplayName;
            }

            for (int unseatedPlayerIndex = 0; unseatedPlayerIndex < _unseatedPlayers.Count; unseatedPlayerIndex++)
            {
                int cellIndex = 0;

                // Each unseated player goes at the row given by the table's current RowCount, past
                // the seat rows set above, with "-" in place of a seat.
                int rowIndex = _seatMovementsTable.RowCount;

                XTextView unusedSeatNumCell = _seatMovementsTable.GetCellView(rowIndex, cellIndex) as XTextView;
                if (unusedSeatNumCell == null)
                {
                    unusedSeatNumCell = new XTextView();
                    unusedSeatNumCell.TextAlign = XContentAlignment.MiddleCenter;
                    unusedSeatNumCell.Borders = new XThickness(0, 0, 1, 1);
                    unusedSeatNumCell.BorderColor = System.Drawing.Color.LightGray;
                    unusedSeatNumCell.Padding = new XThickness(10, 8);
                    _seatMovementsTable.SetCellView(rowIndex, cellIndex, unusedSeatNumCell);
                }
                unusedSeatNumCell.Text = "-";

                cellIndex++;

                XTextView playerNameCell = _seatMovementsTable.GetCellView(rowIndex, cellIndex) as XTextView;
                if (playerNameCell == null)
                {
                    playerNameCell = new XTextView();
                    playerNameCell.Borders = new XThickness(0, 0, 1, 1);
                    playerNameCell.BorderColor = System.Drawing.Color.LightGray;
                    playerNameCell.Padding = new XThickness(5, 8);
                    _seatMovementsTable.SetCellView(rowIndex, cellIndex, playerNameCell);
                }
                playerNameCell.Text = _unseatedPlayers[unseatedPlayerIndex]?.DisplayName;
            }

            _dialogView.ResumeLayout();
        }


        /// <summary>
        /// Allows OK only when at least one player would move. It uses the count from the refresh
        /// done in ShowAsync before the dialog opened.
        /// </summary>
        private void _dlg_DialogShown()
        {
            _dlg.OkButtonEnabled = _movePlayerCount > 0;
        }
    }
}
