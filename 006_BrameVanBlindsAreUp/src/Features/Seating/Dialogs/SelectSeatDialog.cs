/*
 * Lets the user pick a seat for one player, shows a "current seat → new seat" caption above a seat
 * browser, and enables the OK button only for seats the player may move to. The constructor builds
 * the views once, then refreshes the caption and OK button when the dialog appears and whenever
 * the browser's selection changes. ShowSelectPlayerSeatAsync stores the per-call state (player,
 * current seat, move mode, whether the current seat is selectable), preselects a seat, awaits the
 * dialog and returns the chosen seat. It returns null on cancel or error. CanMoveToSeat and
 * UpdateSeatCaption read that stored state while the dialog is open.
 */
using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Seating.Views.Browser;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Dialogs
{
    public class SelectSeatDialog : XObject
    {
        #region VARIABLES
        // ----------------------------------------

        private readonly SeatingModel _seating;

        private XDialogBoxWithCustomOkButton _dlg;

        private SeatingBrowser2Col _seatingBrowser2Col;

        /// <summary>
        /// Set on each call; chooses the caption and OK text, and decides in CanMoveToSeat whether
        /// keeping the current seat is allowed.
        /// </summary>
        private bool _moveNow;

        /// <summary>
        /// Only matters when _moveNow is true; with _moveNow false, the current seat is always
        /// accepted.
        /// </summary>
        private bool _canSelectCurrentSeat;

        #endregion
        #region Model Properties
        // ----------------------------------------

        private PlayerStatus _playerStatus;

        /// <summary>
        /// Null when the player has no seat; CurrentSeat then yields TableSeat.NoSeat.
        /// </summary>
        private SeatStatus _currentSeatStatus;

        #endregion
        #region View Elements
        // ----------------------------------------

        private XTableLayoutView _seatCaption;

        private XTextView _txtCurrentSeat;

        private XImageView _imgChangeSeat;

        private XTextView _txtNewSeat;

        #endregion
        #region View Strings
        // ----------------------------------------

        public string OkButtonSelectText = "Select";

        #endregion
        #region CONSTRUCTION / DESTRUCTION
        // ----------------------------------------

        public SelectSeatDialog(SeatingModel seating)
        {
            _seating = seating;
            IsShowing = false;
            // Must run before the two subscriptions below, because it creates both _dlg and
            // _seatingBrowser2Col.
            CreateDialogView();

            // Selection changes made before the dialog is visible are ignored by
            // OnSelectedSeatChanged, so the preselected seat is reflected here once the dialog
            // shows.
            _dlg.DialogShown += () =>
            {
                UpdateSeatCaption();
                UpdateOkButton();
            };

            // Calls OnSelectedSeatChanged whenever the browser's SelectedSeat property changes.
            this.Bind(_seatingBrowser2Col, nameof(_seatingBrowser2Col.SelectedSeat), OnSelectedSeatChanged);

        }
        // ----------------------------------------
        #endregion
        #region MODEL PROPERTIES
        // ----------------------------------------

        public bool IsShowing
        {
            get => GetBool(false);
            set => Set(value);
        }

        private TableSeat CurrentSeat => _currentSeatStatus?.Seat ?? TableSeat.NoSeat;

        // ----------------------------------------
        #endregion
        #region COMMAND METHODS
        #region ShowSelectPlayerSeatAsync()

        public async Task<TableSeat?> ShowSelectPlayerSeatAsync(PlayerStatus playerStatus, SeatStatus currentSeatStatus, bool moveNow, bool selectNoSeat, bool selectRandomSeat, bool canSelectCurrentSeat)
        {
            // Must be called on the UI thread because it touches views directly.
            XLog.AssertOnUIThread(nameof(ShowSelectPlayerSeatAsync));

            _playerStatus = playerStatus;
            _currentSeatStatus = currentSeatStatus;
            _moveNow = moveNow;
            _canSelectCurrentSeat = canSelectCurrentSeat;
            // Reset to false in the finally block, so it is true only while this call is in
            // progress.
            IsShowing = true;

            try
            {
                if (_moveNow)
                {
                    _dlg.Caption = "Move " + playerStatus.DisplayName;
                    _dlg.OkButtonText = "Move Now";
                }
                else
                {
                    _dlg.Caption = "Select Seat for " + playerStatus.DisplayName;
                    _dlg.OkButtonText = "Select";
                }

                // Tells the browser which seat the player already holds.
                _seatingBrowser2Col.PlayerCurrentSeat = CurrentSeat;

                // Preselection order: selectNoSeat wins over selectRandomSeat. With neither flag
                // set and no current seat, a tournament player gets a random seat and anyone else
                // gets no seat. Otherwise the current seat is preselected.
                if (selectNoSeat)
                {
                    await _seatingBrowser2Col.SelectNoSeat();
                }
                else if (selectRandomSeat)
                {
                    await _seatingBrowser2Col.SelectRandomSeat();
                }
                else if (currentSeatStatus == null)
                {
                    // select table of random seat
                    if (playerStatus.IsInTournament)
                    {
                        await _seatingBrowser2Col.SelectRandomSeat();
                    }
                    else
                    {
                        await _seatingBrowser2Col.SelectNoSeat();
                    }
                }
                else
                {
                    await _seatingBrowser2Col.SelectSeat(currentSeatStatus.Seat);
                }

                // A cancelled dialog yields null; an accepted one returns the browser's selection,
                // which can be TableSeat.NoSeat.
                if (!await _dlg.ShowAsync()) return null;

                return _seatingBrowser2Col.SelectedSeat;
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated like a cancel.
                XLog.Error(ex);
                return null;
            }
            finally
            {
                IsShowing = false;
            }
        }

        #endregion
        #endregion
        #region PRIVATE METHODS
        #region View
        // ----------------------------------------

        private void CreateDialogView()
        {
            _dlg = new XDialogBoxWithCustomOkButton();

            CreateSeatCaption();

            // Browser offers "no seat" and "random seat" entries besides free seats.
            _seatingBrowser2Col = new SeatingBrowser2Col(_seating, SeatingBrowser2Col.Mode.ShowNoSeatAndRandomSeat | SeatingBrowser2Col.Mode.SelectFreeSeat)
            {
                HeightFillParent = true,
            };

            var view=new XTableLayoutView();
            view.SetCellView(0, 0, _seatCaption);
            view.SetCellView(1, 0, _seatingBrowser2Col);
            view.SetRowHeights(new float[] { -1, -2 });
            _dlg.DialogView = view;
        }

        private void OnSelectedSeatChanged()
        {
            if (!XLog.AssertNotNull(_dlg, nameof(_dlg), nameof(OnSelectedSeatChanged))) return;

            // Preselection in ShowSelectPlayerSeatAsync fires this before the dialog is shown;
            // UpdateOkButton would fail its IsShowing assertion then, so those changes are
            // skipped.
            if (!_dlg.IsShowing) return;

            UpdateSeatCaption();
            UpdateOkButton();
        }

        // ----------------------------------------
        #endregion
        #region _seatCaption / Current Seat -> New Seat
        // ----------------------------------------

        private void CreateSeatCaption()
        {
            _txtCurrentSeat = new XTextView
            {
                WidthFillParent = true,
            };

            // Arrow bitmap is loaded from this class's assembly resources.
            _imgChangeSeat = new XImageView(XBitmap.FromResource(this.GetType().Assembly, "sharp_arrow_right_alt_black_36dp.png"))
            {
                HeightFillParent = true,
                ImageAlign = XContentAlignment.MiddleCenter,
                Padding = new XThickness(3, 0),
            };

            _txtNewSeat = new XTextView
            {
                TextAlign = XContentAlignment.MiddleLeft,
            };

            _seatCaption = new XTableLayoutView
            {
                BackColor = Theme.ControlsBackColor,
                BordersAll = 1,
                BorderColor = Theme.LightBorderColor,
                BorderCornerRadius = 5,
                Margins = new XThickness(5, 5, 5, 0),
                WidthFillParent = true,
            };
            _seatCaption.SetCellView(0, 0, _txtCurrentSeat);
            _seatCaption.SetCellView(0, 1, _imgChangeSeat);
            _seatCaption.SetCellView(0, 2, _txtNewSeat);
            // The third column's width is switched in UpdateSeatCaption when the new seat is
            // hidden.
            _seatCaption.SetColumnWidths(new float[] { -2, -1, -2 });
        }

        private void UpdateSeatCaption()
        {
            // If both seats match, only the current seat is shown, centred. Otherwise the current
            // seat is right-aligned, followed by the arrow and the new seat.
            var currentSeat = CurrentSeat;
            var newSeat = _seatingBrowser2Col.SelectedSeat;

            // Layout is suspended so the text, alignment, visibility and width changes are applied
            // together.
            _seatCaption.SuspendLayout();

            if (currentSeat == newSeat)
            {
                _txtCurrentSeat.Text = currentSeat.ToLongString();
                _txtCurrentSeat.TextAlign = XContentAlignment.MiddleCenter;
                _imgChangeSeat.Visible = false;
                _txtNewSeat.Visible = false;
                // Gives the hidden third column the same width value as the arrow column, leaving
                // more room for the centred text.
                _seatCaption.SetColumnWidth(2, -1);
            }
            else
            {
                _txtCurrentSeat.Text = currentSeat.ToLongString();
                _txtCurrentSeat.TextAlign = XContentAlignment.MiddleRight;
                _txtNewSeat.Text = newSeat.ToLongString();
                _imgChangeSeat.Visible = true;
                _txtNewSeat.Visible = true;
                _seatCaption.SetColumnWidth(2, -2);
            }

            _seatCaption.ResumeLayout();
        }

        private void UpdateOkButton()
        {
            if (!XLog.AssertNotNull(_dlg, nameof(_dlg), nameof(UpdateOkButton))) return;
            if (!XLog.Assert(_dlg.IsShowing, nameof(_dlg.IsShowing), nameof(UpdateOkButton))) return;

            var canSelectNewSeat = CanMoveToSeat(_seatingBrowser2Col.SelectedSeat);

            _dlg.OkButtonEnabled = canSelectNewSeat;
            // Focus moves to OK only when it can be pressed.
            if (canSelectNewSeat) _dlg.FocusOkButton();
        }

        private bool CanMoveToSeat(TableSeat m)
        {
            // Keeping the current seat: with _moveNow false it is always allowed. With _moveNow
            // true it depends on _canSelectCurrentSeat, e.g. moveNow=true and
            // canSelectCurrentSeat=false disables OK.
            if (CurrentSeat == m) return _moveNow == false || _canSelectCurrentSeat;

            // Leaving the player unseated is always allowed when it differs from the current seat.
            if (m.IsNoSeat) return true;

            var seatStatus = _seating.GetSeatStatus(m);

            // A seat with no status is logged and rejected.
            if (!XLog.AssertNotNull(seatStatus, nameof(seatStatus), nameof(CanMoveToSeat))) return false;

            // A target must be free and not tentatively taken.
            if (!seatStatus.IsFreeSeat || seatStatus.IsTentativeSeat) return false;

            return true;
        }

        // ----------------------------------------
        #endregion
        #endregion
    }
}
