/*
 * Lays out a rounded panel of timer buttons: start/pause, previous and next level above a mode
 * toggle, and reset, in columns sized 2, 3 and 2. Clicks call user methods on the blinds model.
 * Button text, type and enabled state follow the model's PropertyChanged notifications for
 * Running, CurrentLevel, "#BlindSchedule" and PrevNextMode, and UpdateButtons syncs them all once
 * at construction. Reset acts at once or, when confirmation is enabled, shows a message box whose
 * choices depend on whether a reset would restart the tournament.
 */
using XLib;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney
{
    public partial class TimerControlsView : XTableLayoutView
    {
        public TimerControlsView(XPagesViewModel controlsViewModel)
        {
            _controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel;

            // Each size is a multiple of this view's FontSize, so a FontSize of 20 gives 26, 24,
            // 20 and 18.
            float mainButtonFontSize = this.FontSize * 1.3f;
            float prevNextButtonFontSize = this.FontSize * 1.2f;
            float resetButtonFontSize = this.FontSize * 1.0f;
            float prevNextModeButtonFontSize = this.FontSize * 0.9f;

            _btnStartPause = new XControlButton("Start", mainButtonFontSize, XControlButton.XButtonType.Start);
            // The previous and next buttons get null text, so they show only their icons.
            _btnPrevLevel = new XControlButton(null, prevNextButtonFontSize, XControlButton.XButtonType.Prev);
            _btnNextLevel = new XControlButton(null, prevNextButtonFontSize, XControlButton.XButtonType.Next);
            _btnPrevNextMode = new XControlButton("", prevNextModeButtonFontSize, XControlButton.XButtonType.PrevNextMode);
            _btnReset = new XControlButton("Reset", resetButtonFontSize, XControlButton.XButtonType.Reset);

            int margin = 1;
            _btnStartPause.Padding = new XThickness(0, 8);
            // With sides in left, top, right, bottom order, the previous button draws the shared
            // vertical edge and the next button omits its left border. Both omit the bottom
            // border, which the mode button beneath supplies, so no edge is drawn twice.
            _btnPrevLevel.Margins = new XThickness(margin, margin, 0, 0);
            _btnNextLevel.Margins = new XThickness(0, margin, margin, 0);
            _btnPrevNextMode.Margins = new XThickness(margin, 0, margin, margin);
            _btnPrevLevel.PaddingAll = 5;
            _btnNextLevel.PaddingAll = 5;
            _btnReset.Padding = new XThickness(8, 4);
            _btnPrevLevel.Borders = new XThickness(1, 1, 1, 0);
            _btnNextLevel.Borders = new XThickness(0, 1, 1, 0);
            _btnPrevNextMode.Borders = new XThickness(1, 1, 1, 1);

            // The previous and next buttons take equal halves of an inner row, and that row is
            // stacked over the mode button in row heights of 3 to 2.
            var layouttPrevNext1 = new XTableLayoutView() { FillParent = true };
            layouttPrevNext1.SetCellView(0, 0, _btnPrevLevel);
            layouttPrevNext1.SetCellView(0, 1, _btnNextLevel);
            layouttPrevNext1.SetAllColumnWidths(1);

            var layouttPrevNext2 = new XTableLayoutView() { FillParent = true };
            layouttPrevNext2.SetCellView(0, 0, layouttPrevNext1);
            layouttPrevNext2.SetCellView(1, 0, _btnPrevNextMode);
            layouttPrevNext2.SetRowHeights(3, 2);

            base.SetCellView(0, 0, _btnStartPause);
            base.SetCellView(0, 1, layouttPrevNext2);
            base.SetCellView(0, 2, _btnReset);
            base.SetCellAlignment(_btnReset, XContentAlignment.MiddleCenter);
            base.SetColumnWidths(2, 3, 2);

            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

            // Reset is disabled while the timer is running, and this is re-evaluated with a layout
            // pass each time Running changes.
            _btnReset.Bind(_blindsModel, "Running", () => { _btnReset.Enabled = !_blindsModel.Running; }, requiresLayout: true);

            _btnStartPause.Click += (s, e) => { _blindsModel.UserStartPause(); };
            _btnPrevLevel.Click += (s, e) => { _blindsModel.UserPrevious(); };
            _btnNextLevel.Click += (s, e) => { _blindsModel.UserNext(); };
            _btnPrevNextMode.Click += (s, e) => { _blindsModel.CyclePrevNextMode(); };
            _btnReset.Click += _btnReset_Click;
            WidthFillParent = true;
            Margins = new XThickness(2, 0);
            BordersAll = 1;
            BorderColor = Theme.MainBorderColor;
            BorderCornerRadius = 6;
            PaddingAll = 4;
            BackColor = Theme.ControlsBackColorDark;
            UpdateButtons();
        }

        private void _btnReset_Click(object sender, XViewUIEventArgs e)
        {
            if (_blindsModel.EnableResetConfirmation)
            {
                ShowResetConfirmationBox();
                return;
            }
            // Without confirmation, alarm sounds are stopped before the reset.
            _blindsModel.AlarmOps.StopAlarmSounds();
            _blindsModel.UserReset();
        }

        private void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each notification is matched by property name, and only the buttons that depend on
            // that property are updated; PrevNextMode affects both the enabled states and the mode
            // label.
            if (e.PropertyName == "Running")
                UpdateStartPauseButton();
            else if ((e.PropertyName == "CurrentLevel") || (e.PropertyName == "#BlindSchedule"))
                UpdatePrevNextButtonsStates();
            else if (e.PropertyName == "PrevNextMode")
            {
                UpdatePrevNextButtonsStates();
                UpdatePrevNextModeButton();
            }
        }

        private void UpdateButtons()
        {
            UpdateStartPauseButton();
            UpdatePrevNextButtonsStates();
            UpdatePrevNextModeButton();
        }

        private void UpdateStartPauseButton()
        {
            // The update runs only when XLog.Assert returns true for the null check.
            if (XLog.Assert(_btnStartPause != null && _blindsModel != null))
            {
                if (!_blindsModel.Running)
                {
                    _btnStartPause.Text = "Start";
                    _btnStartPause.ButtonType = XControlButton.XButtonType.Start;
                }
                else
                {
                    _btnStartPause.Text = "Pause";
                    _btnStartPause.ButtonType = XControlButton.XButtonType.Pause;
                }
            }
        }

        void UpdatePrevNextButtonsStates()
        {
            if (_btnPrevLevel == null || _btnNextLevel == null || _blindsModel == null)
                return;
            _btnPrevLevel.Enabled = _blindsModel.CanGoToPrev();
            _btnNextLevel.Enabled = _blindsModel.CanGoToNext();
        }

        void UpdatePrevNextModeButton()
        {
            if (_btnPrevNextMode == null || _blindsModel == null)
                return;
            // The mode button shows the model's PrevNextMode string as its text.
            _btnPrevNextMode.Text = _blindsModel.PrevNextMode;
        }

        void ShowResetConfirmationBox()
        {
            var resetMessageBox = new XMessageBox();
            resetMessageBox.Caption = "Reset Confirmation";
            var suffix = "\n\n(You can turn off this message on the Display Settings screen.)";
            // When a reset would restart the tournament anyway, only the tournament choice is
            // offered; otherwise both level and tournament resets are offered.
            bool resetTime = _blindsModel.ResetWillRestartTournament();
            if (!resetTime)
            {
                resetMessageBox.Text = "Are you sure you want to Reset the Current Level or the Tournament?" + suffix;
                resetMessageBox.CustomButtons = new string[] { "Reset\nLevel", "Reset\nTournament", "Cancel" };
                // The accept and cancel indexes point into CustomButtons, so Cancel is index 2 in
                // the three-button box and index 1 in the two-button box.
                resetMessageBox.CustomAcceptButtonIndex = 0;
                resetMessageBox.CustomCancelButtonIndex = 2;
                resetMessageBox.CustomButtonClicked += this.ResetTimeAndTournamentMessageBox_CustomButtonClicked;
            }
            else
            {
                resetMessageBox.Text = "Are you sure you want to Reset the Tournament?" + suffix;
                resetMessageBox.CustomButtons = new string[] { "Reset\nTournament", "Cancel" };
                resetMessageBox.CustomAcceptButtonIndex = 0;
                resetMessageBox.CustomCancelButtonIndex = 1;
                resetMessageBox.CustomButtonClicked += this.ResetTournamentMessageBox_CustomButtonClicked;
            }
            resetMessageBox.Show();
        }

        void ResetTimeAndTournamentMessageBox_CustomButtonClicked(object sender, System.EventArgs e)
        {
            var resetMessageBox = sender as XMessageBox;
            if (!XLog.AssertNotNull(resetMessageBox, "resetMessageBox"))
                return;
            // Index 0 resets the level and index 1 resets the tournament; Cancel at index 2 falls
            // through with no action.
            if (resetMessageBox.CustomButtonClickedIndex == 0)
            {
                _blindsModel.UserResetLevel();
                return;
            }
            if (resetMessageBox.CustomButtonClickedIndex == 1)
            {
                _blindsModel.UserResetTournament();
                return;
            }
        }

        void ResetTournamentMessageBox_CustomButtonClicked(object sender, System.EventArgs e)
        {
            var resetMessageBox = sender as XMessageBox;
            if (!XLog.AssertNotNull(resetMessageBox, "resetMessageBox"))
                return;
            // Any index other than 0, including Cancel at 1, does nothing.
            if (resetMessageBox.CustomButtonClickedIndex == 0)
            {
                _blindsModel.UserResetLevel();
                return;
            }
        }
    }
}
