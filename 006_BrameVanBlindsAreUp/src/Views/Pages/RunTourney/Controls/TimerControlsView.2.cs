/*
 * Builds the run-tourney control strip (start/pause, previous/next level with a mode toggle, and
 * reset) and keeps it in step with the shared blinds model. Every click is forwarded to a model
 * method, and the model's PropertyChanged events drive the update methods that refresh button
 * text, type and enabled state. Reset either acts at once or first opens a confirmation box. The
 * box's wording and buttons depend on whether a reset would restart the tournament, and a handler
 * matched to that variant maps the clicked index to a level or tournament reset.
 */
using System;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using System.ComponentModel;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney.Controls
{
    public partial class TimerControlsView : XTableLayoutView
    {
        public TimerControlsView(XPagesViewModel controlsViewModel)
        {
            _controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel;

            // Button text sizes are scaled from this view's FontSize. For example, a FontSize of
            // 10 gives 13 for start/pause, 12 for previous/next, 10 for reset and 9 for the mode
            // label.
            float controlBtnTextSizeBig   = FontSize * 1.30F;
            float controlBtnTextSizeSmall = FontSize * 1.20F;
            float controlBtnTextSizeLbl   = FontSize * 1.00F;
            float controlBtnTextSizePrvNt = FontSize * 0.90F;

            _btnStartPause    = new XControlButton("Start", controlBtnTextSizeBig  , XControlButton.XButtonType.Start        );
            // Previous and next are built with null text, so they show only the icon that their
            // button type selects.
            _btnPrevLevel     = new XControlButton(null   , controlBtnTextSizeSmall, XControlButton.XButtonType.Prev         );
            _btnNextLevel     = new XControlButton(null   , controlBtnTextSizeSmall, XControlButton.XButtonType.Next         );
            // The mode button starts with empty text, and UpdatePrevNextModeButton later fills it
            // from the model's PrevNextMode.
            _btnPrevNextMode  = new XControlButton(""     , controlBtnTextSizePrvNt, XControlButton.XButtonType.PrevNextMode);
            _btnReset         = new XControlButton("Reset", controlBtnTextSizeLbl  , XControlButton.XButtonType.Reset        );

            int B = 1; // Border width

            _btnStartPause  .Padding  = new XThickness(0, 8);
            _btnPrevLevel   .Margins  = new XThickness(B, B, 0, 0);
            _btnNextLevel   .Margins  = new XThickness(0, B, B, 0);
            _btnPrevNextMode.Margins  = new XThickness(B, 0, B, B);
            _btnPrevLevel   .PaddingAll = 5;
            _btnNextLevel   .PaddingAll = 5;
            _btnReset       .Padding  = new XThickness(8, 4);

            // The upper pair leave out the borders where they touch each other and the mode button
            // below, so each shared edge is drawn once.
            _btnPrevLevel   .Borders = new XThickness(1, 1, 1, 0);
            _btnNextLevel   .Borders = new XThickness(0, 1, 1, 0);
            _btnPrevNextMode.Borders = new XThickness(1, 1, 1, 1);

            // Two upper buttons

            var gridView = new XTableLayoutView();
            gridView.FillParent = true;
            gridView.SetCellView(0, 0, _btnPrevLevel);
            gridView.SetCellView(0, 1, _btnNextLevel);
            gridView.SetAllColumnWidths(1F);

            // Two High/Low buttons

            var prevNextModeView = new XTableLayoutView();
            prevNextModeView.FillParent = true;
            prevNextModeView.SetCellView(0, 0, gridView);
            prevNextModeView.SetCellView(1, 0, _btnPrevNextMode);
            // Within the middle column, the previous/next row gets 3 parts of the height and the
            // mode button gets 2.
            prevNextModeView.SetRowHeights(3F, 2F);

            // Everything

            SetCellView(0, 0, _btnStartPause);
            SetCellView(0, 1, prevNextModeView);
            SetCellView(0, 2, _btnReset);
            SetCellAlignment(_btnReset, XContentAlignment.MiddleCenter);
            // Columns share the width 2:3:2. With 700 units of width, start/pause gets 200, the
            // previous/next block gets 300 and reset gets 200.
            SetColumnWidths(2F, 3F, 2F);

            // Events

            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

            // Reset is enabled only while the timer is stopped, and the binding re-evaluates this
            // whenever Running changes.
            _btnReset.Bind(_blindsModel, nameof(_blindsModel.Running), () => _btnReset.Enabled = !_blindsModel.Running, true);

            _btnStartPause  .Click += (s, e) => _blindsModel.UserStartPause       ();
            _btnPrevLevel   .Click += (s, e) => _blindsModel.UserPrevious         ();
            _btnNextLevel   .Click += (s, e) => _blindsModel.UserNext             ();
            _btnPrevNextMode.Click += (s, e) => _blindsModel.CyclePrevNextMode    ();
            // Reset goes through a named handler rather than a lambda, because it first has to
            // decide whether to ask for confirmation.
            _btnReset       .Click += _btnReset_Click;

            // Visual Design

            WidthFillParent = true;
            Margins = new XThickness(2, 0);

            BordersAll        = 1;
            BorderColor       = Theme.MainBorderColor;
            BorderCornerRadius = 6;
            PaddingAll        = 4;

            BackColor         = Theme.ControlsBackColorDark;

            UpdateButtons();
        }

        private void _btnReset_Click(object sender, XViewUIEventArgs e)
        {
            // With confirmation turned off, alarm sounds are stopped before the reset itself runs.
            if (_blindsModel.EnableResetConfirmation)
            {
                ShowResetConfirmationBox();
            }
            else
            {
                _blindsModel.AlarmOps.StopAlarmSounds();
                _blindsModel.UserReset();
            }
        }

        /// <summary>
        /// Only these property names trigger work, and any other change on the model is ignored
        /// here. "#BlindSchedule" is compared as a literal string, so a schedule change re-checks
        /// whether previous and next are still possible.
        /// </summary>
        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_blindsModel.Running))
            {
                UpdateStartPauseButton();
            }
            else if (e.PropertyName == nameof(_blindsModel.CurrentLevel) ||
                     e.PropertyName == "#BlindSchedule")
            {
                UpdatePrevNextButtonsStates();
            }
            else if (e.PropertyName == nameof(_blindsModel.PrevNextMode))
            {
                UpdatePrevNextButtonsStates();
                UpdatePrevNextModeButton();
            }
        }

        /// <summary>
        /// Runs once at the end of the constructor, so the buttons match the model's state before
        /// any change event arrives.
        /// </summary>
        private void UpdateButtons()
        {
            UpdateStartPauseButton();
            UpdatePrevNextButtonsStates();
            UpdatePrevNextModeButton();
        }

        /// <summary>
        /// XLog.Assert returns false when its condition fails, and the method then leaves the
        /// button untouched.
        /// </summary>
        private void UpdateStartPauseButton()
        {
            if (!XLog.Assert(_btnStartPause != null && _blindsModel != null))
            {
                return;
            }

            if (_blindsModel.Running)
            {
                _btnStartPause.Text = "Pause";
                // Changing ButtonType makes XControlButton recolour the button and swap its icon,
                // in addition to the text change above.
                _btnStartPause.ButtonType = XControlButton.XButtonType.Pause;
            }
            else
            {
                _btnStartPause.Text = "Start";
                _btnStartPause.ButtonType = XControlButton.XButtonType.Start;
            }
        }

        /// <summary>
        /// The null guards let this run safely if a property event arrives before all buttons
        /// exist.
        /// </summary>
        private void UpdatePrevNextButtonsStates()
        {
            if (_btnPrevLevel == null || _btnNextLevel == null || _blindsModel == null)
            {
                return;
            }

            _btnPrevLevel.Enabled = _blindsModel.CanGoToPrev();
            _btnNextLevel.Enabled = _blindsModel.CanGoToNext();
        }

        private void UpdatePrevNextModeButton()
        {
            if (_btnPrevNextMode == null || _blindsModel == null)
            {
                return;
            }

            _btnPrevNextMode.Text = _blindsModel.PrevNextMode;
        }

        private void ShowResetConfirmationBox()
        {
            var resetMessageBox = new XMessageBox();

            resetMessageBox.Caption = "Reset Confirmation";

            var extraExplanationLines = $"\n" +
                                        $"\n(You can turn off this message on the Display Settings screen.)";

            // When a reset would restart the tournament anyway, offering a separate level reset
            // makes no sense, so the box has only two buttons.
            if (!_blindsModel.ResetWillRestartTournament())
            {
                resetMessageBox.Text = $"Are you sure you want to Reset the Current Level or the Tournament?" +
                                       $"{extraExplanationLines}";
                resetMessageBox.CustomButtons = new string[] { "Reset\nLevel", "Reset\nTournament", "Cancel" };
                // The accept index is the first button and the cancel index is the last (2 here, 1
                // in the shorter box). A cancel click reaches the handler but matches no branch
                // there, so nothing is reset.
                resetMessageBox.CustomAcceptButtonIndex =  0;
                resetMessageBox.CustomCancelButtonIndex =  2;
                // The handler is attached per box, so the button indices it checks always match
                // the box that raised the event.
                resetMessageBox.CustomButtonClicked += ResetTimeAndTournamentMessageBox_CustomButtonClicked;
            }
            else
            {
                resetMessageBox.Text = $"Are you sure you want to Reset the Tournament?" + 
                                       $"{extraExplanationLines}";
                resetMessageBox.CustomButtons = new string[] { "Reset\nTournament", "Cancel" };
                resetMessageBox.CustomAcceptButtonIndex =  0;
                resetMessageBox.CustomCancelButtonIndex =  1;
                resetMessageBox.CustomButtonClicked += ResetTournamentMessageBox_CustomButtonClicked;
            }

            resetMessageBox.Show();
        }

        /// <summary>
        /// Maps the three-button box: index 0 ("Reset Level") resets the level, and index 1 ("Reset
        /// Tournament") resets the tournament. Index 2, Cancel, falls through with no effect.
        /// </summary>
        private void ResetTimeAndTournamentMessageBox_CustomButtonClicked(object sender, EventArgs e)
        {
            // The sender is the message box itself, which carries the index of the clicked button.
            XMessageBox messageBox = sender as XMessageBox;
            if (!XLog.AssertNotNull(messageBox, "resetMessageBox"))
            {
                return;
            }

            if (messageBox.CustomButtonClickedIndex == 0)
            {
                _blindsModel.UserResetLevel();
            }
            else if (messageBox.CustomButtonClickedIndex == 1)
            {
                _blindsModel.UserResetTournament();
            }
        }

        private void ResetTournamentMessageBox_CustomButtonClicked(object sender, EventArgs e)
        {
            XMessageBox messageBox = sender as XMessageBox;
            if (!XLog.AssertNotNull(messageBox, "resetMessageBox"))
            {
                return;
            }

            // The only button here is labelled "Reset Tournament", and index 0 calls
            // UserResetTournament.
            if (messageBox.CustomButtonClickedIndex == 0)
            {
                _blindsModel.UserResetTournament();
            }
        }
    }
}
