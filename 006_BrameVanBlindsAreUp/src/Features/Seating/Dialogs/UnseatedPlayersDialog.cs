/*
 * Shows the seat the seating model suggests for each unseated player, and applies those moves when
 * the user confirms. ShowAsync first returns false with a message box if nobody is unseated.
 * Otherwise UpdateDialogView fetches fresh suggestions, rebuilds the table and counts the players
 * that have a seat. The DialogShown handler then enables the OK button only if that count is
 * positive. When OK is pressed, the same suggestion dictionary is passed to MovePlayers, so
 * UpdateDialogView must run before each showing.
 */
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
    public class UnseatedPlayersDialog
    {
        public UnseatedPlayersDialog(SeatingModel seating)
        {
            _seating = seating;

            _dlg = new XDialogBoxWithCustomOkButton
            {
                Caption = "Unseated Players",
                OkButtonText = "Seat Players",
                DialogView = CreateDialogView()
            };

            // Subscribed once here; the handler runs on every showing and reads the count left by
            // the latest UpdateDialogView.
            _dlg.DialogShown += _dlg_DialogShown;
        }

        public async Task<bool> ShowAsync()
        {
            if (_seating.UnseatedPlayers.Count == 0)
            {
                await XMessageBox.ShowMessageAsync("No unseated players to seat!", "Unseated Players", XMessageBoxButtons.Ok);
                return false;
            }

            UpdateDialogView();

            var ok = await _dlg.ShowAsync();

            if (ok)
            {
                // If the suggestions are null, no move is made, but the method still returns the
                // dialog's true result.
                if (XLog.AssertNotNull(_seatSuggestions, nameof(_seatSuggestions), nameof(ShowAsync)))
                {
                    // The whole dictionary is passed, including players whose entry reports no
                    // seat.
                    await _seating.MovePlayers(_seatSuggestions, "Seat Players");
                }
            }

            return ok;
        }

        /// <summary>
        /// Builds the view tree once, with the message in row 0 and the movement table in row 1.
        /// Later showings only refill the table's rows and the message text.
        /// </summary>
        private XView CreateDialogView()
        {
            _txtMessage = new XTextView
            {
                TextAlign = XContentAlignment.MiddleCenter,
            };

            _seatMovementsTable = new XTableLayoutView
            {
                Margins = new XThickness(5, 0, 5, 5),
                Borders = new XThickness(1, 1, 0, 0),
                BorderColor = Color.LightGray,
            };

            _dialogView = new XTableLayoutView
            {
                VerticalScrolling = true
            };

            _dialogView.SetCellView(0, 0, _txtMessage);
            _dialogView.SetCellView(1, 0, _seatMovementsTable);

            return _dialogView;
        }

        private void UpdateDialogView()
        {
            _seatMovementsTable.SuspendLayout();

            // Suggestions are fetched again on each showing, and the counter is reset, so results
            // from a previous showing do not carry over.
            _seatSuggestions = _seating.GetUnseatedPlayerMovementSuggestions();
            var playerCount = _seatSuggestions.Count;
            _movePlayerCount = 0;

            _seatMovementsTable.Clear();
            // There is one row per suggested player: the name goes in column 0, and column 1 holds
            // either the arrow and seat or a no-seat note.
            _seatMovementsTable.RowCount = playerCount;

            int r = 0;
            foreach (var playerStatus in _seatSuggestions.Keys)
            {
                var seatStatus = _seatSuggestions[playerStatus];

                var view = new XTextView(playerStatus.DisplayName)
                {
                    Borders = new XThickness(0, 0, 1, 1),
                    BorderColor = Color.LightGray,
                    Padding = new XThickness(5, 8),
                };

                _seatMovementsTable.SetCellView(r, 0, view);

                var view2 = new XTextView()
                {
                    Borders = new XThickness(0, 0, 1, 1),
                    BorderColor = Color.LightGray,
                };

                // Only players with a real seat get the arrow and are counted as movable. The
                // arrow's padding is wide on the left and narrow on the right, the seat text's
                // padding is the reverse, and the arrow has no right border, so the arrow and seat
                // text read as one unit.
                if (!seatStatus.IsNoSeat)
                {
                    // Move arrow
                    var image = new XImageView(XBitmap.FromResource(GetType().Assembly, "sharp_arrow_right_alt_black_36dp.png"))
                    {
                        Borders = new XThickness(0, 0, 0, 1),
                        BorderColor = Color.LightGray,
                        HeightFillParent = true,
                        ImageAlign = XContentAlignment.MiddleCenter,
                        Padding = new XThickness(10, 8, 3, 8),
                    };

                    view2.Padding = new XThickness(3, 8, 10, 8);
                    view2.Text = seatStatus.ToString();

                    var view3 = new XTableLayoutView();
                    view3.SetCellView(0, 0, image);
                    view3.SetCellView(0, 1, view2);
                    view3.SetColumnWidths(-1, -2);

                    _seatMovementsTable.SetCellView(r, 1, view3);
                    _movePlayerCount++;
                }
                else
                {
                    view2.Padding = new XThickness(10, 8, 10, 8);
                    view2.Text = "(No more free seats)";
                    _seatMovementsTable.SetCellView(r, 1, view2);
                }

                r++;
            }

            _seatMovementsTable.SetColumnWidths(-2, -1);

            // Example: 5 players with 3 seatable gives "Seat 3 of 5 players", 2 of 2 gives "Seat 2
            // players", and 1 of 1 gives "Seat 1 player". The plural follows the total player
            // count, so 1 seatable of 2 gives "Seat 1 of 2 players".
            if (playerCount is 0)
            {
                _txtMessage.Text = "No players to move!";
            }
            else if (_movePlayerCount is 0)
            {
                _txtMessage.Text = "Can't seat players!";
            }
            else if (_movePlayerCount < playerCount)
            {
                _txtMessage.Text = $"Seat {_movePlayerCount} of {playerCount} player{(playerCount == 1 ? "" : "s")}";
            }
            else
            {
                _txtMessage.Text = $"Seat {_movePlayerCount} player{(playerCount == 1 ? "" : "s")}";
            }

            _seatMovementsTable.ResumeLayout();
        }

        private void _dlg_DialogShown()
        {
            // When every player lacks a seat, OK stays disabled and only cancelling is possible.
            _dlg.OkButtonEnabled = _movePlayerCount > 0;
        }

        private readonly SeatingModel _seating;
        private readonly XDialogBoxWithCustomOkButton _dlg;
        private XTableLayoutView _dialogView;
        private XTextView _txtMessage;
        private XTableLayoutView _seatMovementsTable;
        private int _movePlayerCount;
        private Dictionary<PlayerStatus, SeatStatus> _seatSuggestions;
    }
}
