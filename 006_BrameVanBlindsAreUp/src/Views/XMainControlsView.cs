/*
 * Builds the home control panel of the blinds timer as a three-column table and keeps its buttons
 * in step with the blinds model. The constructor creates the buttons and nests them in sub-tables.
 * It then subscribes to the model's PropertyChanged and to three app ads-state events, and runs
 * the Update methods once so the buttons show the current state. Later model changes are routed by
 * property name to the matching Update method, and Focus refreshes the level-length label. Clicks
 * land in OnUIEvent and either call a model action (toggle, prev, next, mode, reset) or change the
 * controls view model's current view; Reset may first go through a confirmation box.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Controls;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.ToolViews;

// Home view of the Blinds timer. The user clicks on this to start and pause the timer
// as well as navigate to the next or prev level.
//
namespace BrameVan.BlindsAreUp.Views
{
    public partial class XMainControlsView : XTableLayoutView
    {
        public XMainControlsView(XControlsViewModel controlsViewModel) : base("MainControlsView")
        {
            // Paired with ResumeLayout at the end of the constructor, so the whole button tree,
            // the margins and the subscriptions are set up inside one suspended layout.
            SuspendLayout();

            // create stuff
            float mainFontSize = FontSize * 1.5f;
            // Every button font is a multiple of the view's FontSize; with FontSize 20 the sizes
            // are 30 (Start, Reset), 24 (prev/next, schedule), 20 (level length and side buttons)
            // and 18 (mode button).
            float bigButtonFontSize = FontSize * 1.2f;
            float smallButtonFontSize = FontSize * 1.0f;
            float verySmallButtonFontSize = FontSize * 0.9f;

            _btnStartPause = new XControlButton("Start", mainFontSize, XControlButton.XButtonType.Start);
            _btnPrevLevel = new XControlButton(null, bigButtonFontSize, XControlButton.XButtonType.Prev);
            _btnNextLevel = new XControlButton(null, bigButtonFontSize, XControlButton.XButtonType.Next);
            _btnPrevNextMode = new XControlButton("", verySmallButtonFontSize, XControlButton.XButtonType.PrevNextMode);
            _btnReset = new XControlButton("Reset", mainFontSize, XControlButton.XButtonType.Reset);
            _btnBlindsSchedule = new XControlButton("Blinds\nSchedule", bigButtonFontSize, XControlButton.XButtonType.Schedule);
            _btnLevelLength = new XControlButton("Level Length", smallButtonFontSize, XControlButton.XButtonType.LevelLength);
            // Created without type, image or size; UpdateUpgradeButton fills these in at the end
            // of the constructor and again whenever an ads state changes.
            _btnNoAds = new XControlButton("");

            _btnBlindsDisplaySettings = new XControlButton("Settings", smallButtonFontSize);
            _btnSidebarSettings = new XControlButton("Sidebar", smallButtonFontSize);
            _btnAlarmSettings = new XControlButton("Blinds\nAlarm", smallButtonFontSize);
            _btnTools = new XControlButton("Tools", smallButtonFontSize);
            _btnTools.Padding = new XThickness(0, 12);

            // set up margins and borders
            int rightSmallSeparation = 1;
            int rightBigSeparation = 1;
            int bottomSeparation = 1;
            int leftMargins = 3;
            // Margins are built from two values: 3 for the panel's outer edges and 1 for the gaps
            // between neighbouring buttons.
            _btnStartPause.Margins = new XThickness(leftMargins, leftMargins, rightSmallSeparation, bottomSeparation);
            _btnPrevLevel.Margins = new XThickness(leftMargins, bottomSeparation, 0, 0);
            _btnNextLevel.Margins = new XThickness(0, bottomSeparation, rightSmallSeparation, 0);
            _btnPrevNextMode.Margins = new XThickness(leftMargins, 0, rightSmallSeparation, bottomSeparation);
            _btnPrevNextMode.PaddingAll = 0;
            _btnReset.Margins = new XThickness(leftMargins, 0, rightSmallSeparation, leftMargins);
            _btnReset.PaddingAll = 3;

            // prev and next level buttons have a top border because Start button has bottom margin
            _btnPrevLevel.Borders = new XThickness(1, 1, 1, 0);
            _btnNextLevel.Borders = new XThickness(0, 1, 1, 0);
            _btnPrevNextMode.Borders = new XThickness(1, 1, 1, 1);

            // blind schedule and level length buttons use the big separation as right margin
            _btnBlindsSchedule.Margins = new XThickness(rightSmallSeparation, leftMargins, rightBigSeparation, bottomSeparation);
            _btnLevelLength.Margins = new XThickness(rightSmallSeparation, bottomSeparation, rightBigSeparation, bottomSeparation);

            // the sub-menu buttons don't have margins
            _btnBlindsDisplaySettings.Margins = XThickness.Empty;
            _btnSidebarSettings.Margins = XThickness.Empty;
            _btnAlarmSettings.Margins = XThickness.Empty;
            _btnTools.Margins = XThickness.Empty;

            // create left and right column controls
            var btnPrevNextLevelLayout = new XTableLayoutView();
            // Prev and next sit side by side in one row with equal column weights, so each gets
            // half of the width.
            btnPrevNextLevelLayout.FillParent = true;
            btnPrevNextLevelLayout.DefaultCellAlignment = XTableCellAlignment.Center;
            btnPrevNextLevelLayout.SetCellView(0, 0, _btnPrevLevel);
            btnPrevNextLevelLayout.SetCellView(0, 1, _btnNextLevel);
            btnPrevNextLevelLayout.SetAllColumnWidths(1);

            var btnPrevNextModelayout = new XTableLayoutView();
            btnPrevNextModelayout.FillParent = true;
            btnPrevNextModelayout.SetCellView(0, 0, btnPrevNextLevelLayout);
            btnPrevNextModelayout.SetCellView(1, 0, _btnPrevNextMode);
            // Weights 3:2 give the prev/next row 60% and the mode button 40% of the left column's
            // middle cell.
            var weights = new float[] { 3.0f, 2.0f };
            btnPrevNextModelayout.SetRowHeights(weights);

            var leftColumn = new XTableLayoutView("leftColumn");
            leftColumn.SetCellView(0, 0, _btnStartPause);
            leftColumn.SetCellView(1, 0, btnPrevNextModelayout);
            leftColumn.SetCellView(2, 0, _btnReset);
            // The equal heights set here are replaced on the next lines by the 4:4:3 weights.
            leftColumn.SetAllRowHeights(1.0f);
            leftColumn.DefaultCellAlignment = XTableCellAlignment.Center;
            // Start and the prev/next block each get 4/11 (about 36%) of the left column, and
            // Reset gets 3/11 (about 27%).
            weights = new float[] { 4.0f, 4.0f, 3.0f };
            leftColumn.SetRowHeights(weights);

            var rightColumn = new XTableLayoutView();
            rightColumn.SetCellView(0, 0, _btnBlindsSchedule);
            rightColumn.SetCellView(1, 0, _btnLevelLength);
            rightColumn.SetCellView(2, 0, _btnNoAds);
            rightColumn.SetAllRowHeights(1.0f);
            rightColumn.DefaultCellAlignment = XTableCellAlignment.Center;
            weights = new float[] { 4.0f, 4.0f, 3.0f };
            // The same 4:4:3 split as the left column keeps the schedule, level-length and upgrade
            // buttons level with Start, prev/next and Reset.
            rightColumn.SetRowHeights(weights);


            var moreColumn = new XTableLayoutView();
            moreColumn.SetCellView(0, 0, _btnBlindsDisplaySettings);
            moreColumn.SetCellView(1, 0, _btnSidebarSettings);
            moreColumn.SetCellView(2, 0, _btnAlarmSettings);
            moreColumn.SetCellView(3, 0, _btnTools);
            // The first three side buttons share the row setting -2 and the Tools button alone
            // gets -1.
            moreColumn.SetRowHeight(0, -2);
            moreColumn.SetRowHeight(1, -2);
            moreColumn.SetRowHeight(2, -2);
            moreColumn.SetRowHeight(3, -1);
            moreColumn.DefaultCellAlignment = XTableCellAlignment.Center;
            moreColumn.Margins = new XThickness(rightBigSeparation, leftMargins, leftMargins, leftMargins);

            // Set up the main layout
            FillParent = true;
            DefaultCellAlignment = XTableCellAlignment.Center;
            Padding = new XThickness(0, 0, 0, 0);
            SetCellView(0, 0, leftColumn);
            SetCellView(0, 1, rightColumn);
            SetCellView(0, 2, moreColumn);
            // The left and right columns each take 5/13 of the width (about 38%) and the side
            // column takes 3/13 (about 23%).
            weights = new float[] { 5.0f, 5.0f, 3.0f };
            SetColumnWidths(weights);

            // Set only after the columns hold their cells, because the alignment is looked up by
            // the view placed in the table.
            leftColumn.SetCellAlignment(_btnReset, XTableCellAlignment.BottomCenter);
            _btnReset.WidthFillParent = true;

            rightColumn.SetCellAlignment(_btnNoAds, XTableCellAlignment.BottomCenter);

            // Must come before UpdateAllButtons, because every Update method reads _blindsModel,
            // and the guarded ones return without changes while it is null.
            _controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel;
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

            UpdateAllButtons();

            App.CanShowAds.Changed += AdsState_Changed;
            App.ShowAds.Changed += AdsState_Changed;
            App.CanRemoveAds.Changed += AdsState_Changed;
            // Runs after _btnReset exists because the upgrade button's image size is derived from
            // Reset's font size.
            UpdateUpgradeButton();

            ResumeLayout();
        }

        #region update

        public override void Focus()
        {
            base.Focus();
            // Refreshes the level-length label whenever the main view hands focus back to this
            // panel, e.g. after returning from another controls view or leaving full screen.
            UpdateLevelLengthButton();
        }

        // when the XBlinds model changes, update the buttons
        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by property-name string; a property name that none of the branches list
            // leaves the buttons unchanged.
            if (e.PropertyName == "Running")
            {
                UpdateStartPauseButton();
            }
            else if (e.PropertyName == "CurrentLevel")
            {
                UpdatePrevNextButtonsStates();
            }
            else if (e.PropertyName == "LevelMinutes"
                     || e.PropertyName == "CustomLevelLength"
                     || e.PropertyName == "DifferentFirstLevelLength"
                     || e.PropertyName == "FirstLevelLength"
                     || e.PropertyName == "UseLevelLengthsFromSchedule"
                     || e.PropertyName == "#BlindSchedule")
            {
                // Level length settings affect both the label and whether prev and next can move,
                // so both are refreshed.
                UpdateLevelLengthButton();
                UpdatePrevNextButtonsStates();
            }
            else if (e.PropertyName == "PrevNextMode")
            {
                UpdatePrevNextButtonsStates();
                UpdatePrevNextModeButton();
            }
        }

        // update state of all buttons
        private void UpdateAllButtons()
        {
            UpdateStartPauseButton();
            UpdatePrevNextButtonsStates();
            UpdatePrevNextModeButton();
            UpdateLevelLengthButton();
        }

        // pause and play buttons don't have their own views because they are just two different states of the same view: the start/pause button.
        private void UpdateStartPauseButton()
        {
            // XLog.Assert's result doubles as the guard: if a reference is missing, the button
            // keeps its current text and type.
            if (!XLog.Assert(_btnStartPause != null && _blindsModel != null)) return;
            if (!_blindsModel.Running)
            {
                _btnStartPause.Text = "Start";
                _btnStartPause.ButtonType = XControlButton.XButtonType.Start;
                 return;
            }

            _btnStartPause.Text = "Pause";
            _btnStartPause.ButtonType = XControlButton.XButtonType.Pause;
        }

        // update the prev and next buttons if they are enabled or disabled
        private void UpdatePrevNextButtonsStates()
        {
            // Missing references make the method return quietly, leaving the enabled states as
            // they were.
            if (_btnPrevLevel == null  ||  _btnNextLevel == null ||  _blindsModel == null)
            {
                return;
            }

            _btnPrevLevel.Enabled = _blindsModel.CanGoToPrev();
            _btnNextLevel.Enabled = _blindsModel.CanGoToNext();
        }

        // update the Level 1/2 button
        private void UpdatePrevNextModeButton()
        {
            if (_btnPrevNextMode == null || _blindsModel == null)
            {
                return;
            }

            // The mode button shows the model's PrevNextMode string as is; clicking it calls
            // CyclePrevNextMode, and the resulting PrevNextMode change comes back through the
            // model handler to this method.
            _btnPrevNextMode.Text = _blindsModel.PrevNextMode;
        }

        // update the Level Length button, e.g. if user changes the length of a level from the "Length" screen
        private void UpdateLevelLengthButton()
        {
            // Has no null checks, so _blindsModel and _btnLevelLength must already be set; the
            // constructor assigns both before the first call.
            string levelLengthText;
            if (_blindsModel.UseLevelLengthsFromSchedule)
            {
                // The label is made plural when the formatted lengths contain a comma; e.g. a
                // formatted value of "15, 20" yields "Level Lengths\n15, 20", while "20" yields
                // "Level Length\n20".
                string levelLength = XLevelLength.FormatLevelLengths(_blindsModel.LevelMinutes, _blindsModel.BlindSchedule, 3);
                levelLengthText = "Level Length";
                if (levelLength.Contains(","))
                {
                    levelLengthText += "s";
                }

                levelLengthText += "\n" + levelLength;
            }
            else if (_blindsModel.DifferentFirstLevelLength)
            {
                // This branch always uses the plural title because it shows two values, the first
                // level's length and the others'.
                levelLengthText = "Level Lengths\n" + XLevelLength.FormatLengths(_blindsModel.FirstLevelLength, _blindsModel.LevelMinutes);
            }
            else
            {
                levelLengthText = "Level Length\n" + XLevelLength.FormatLength(_blindsModel.LevelMinutes);
            }

            _btnLevelLength.Text = levelLengthText;
        }

        #endregion

        #region level up ads

        /// <summary>
        /// True only when ads are shown and can also be removed; CanShowAds also triggers a refresh
        /// but is not part of the condition.
        /// </summary>
        private bool ShowUpgradeButton => App.ShowAds.Value && App.CanRemoveAds.Value;

        // update the upgrade button to show App icon or ad icon
        private void UpdateUpgradeButton()
        {
            if (ShowUpgradeButton)
            {
                _btnNoAds.ButtonType = XControlButton.XButtonType.Normal;
                _btnNoAds.Image = App.NoAdsIcon;
                _btnNoAds.BordersAll = 1;
                _btnNoAds.MarginsAll = 3;
                _btnNoAds.PaddingAll = 10;

                // In upgrade mode the icon is square and matches Reset's font size in pixels, e.g.
                // 20 gives 20x20.
                int size = _btnReset.FontSizePixels;
                _btnNoAds.ImageSize = new System.Drawing.Size(size, size);
            }
            else
            {
                _btnNoAds.ButtonType = XControlButton.XButtonType.Image;
                _btnNoAds.Image = App.AppIcon;
                _btnNoAds.BordersAll = 0;
                _btnNoAds.MarginsAll = 3;
                _btnNoAds.PaddingAll = 0;

                // Fractions are truncated by the cast, so a font size of 25 gives 37.5 and an icon
                // of 37x37.
                int size = (int)(_btnReset.FontSizePixels * 1.5f);   // one and a half times the font size of the Reset button
                _btnNoAds.ImageSize = new System.Drawing.Size(size, size);
            }
        }

        // when the ads state changes, update the upgrade button
        private void AdsState_Changed(object sender, EventArgs e)
        {
            UpdateUpgradeButton();
        }

        #endregion
        #region on ui events

        /// <summary>
        /// Every button is compared to the event's OriginatingView by reference, so the first
        /// matching branch wins.
        /// </summary>
        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                // Stays true unless the click came from none of the panel's buttons, in which case
                // the event is passed on unhandled.
                bool handled = true;

                if (e.OriginatingView == _btnStartPause)
                {
                    _blindsModel.ToggleTimer();
                }
                else if (e.OriginatingView == _btnPrevLevel)
                {
                    _blindsModel.Prev();
                }
                else if (e.OriginatingView == _btnNextLevel)
                {
                    _blindsModel.Next();
                }
                else if (e.OriginatingView == _btnPrevNextMode)
                {
                    _blindsModel.CyclePrevNextMode();
                }
                else if (e.OriginatingView == _btnReset)
                {
                    // When the confirmation setting is on, nothing is reset here; the reset
                    // happens in the message box handlers after the user picks a button.
                    if (_blindsModel.EnableResetConfirmation)
                    {
                        ShowResetConfirmationBox();
                    }
                    else
                    {
                        _blindsModel.reset();
                    }
                }
                else if (e.OriginatingView == _btnBlindsSchedule)
                {
                    // Changing CurrentControlsView raises PropertyChanged, which XMainView handles
                    // by swapping this panel for the selected controls view.
                    _controlsViewModel.CurrentControlsView = XControlsViewType.SelectSchedule;
                }
                else if (e.OriginatingView == _btnLevelLength)
                {
                    _controlsViewModel.CurrentControlsView = XControlsViewType.SelectLevelLength;
                }
                else if (e.OriginatingView == _btnNoAds)
                {
                    // Uses the same condition as UpdateUpgradeButton, so the target (Upgrades or
                    // About) matches the icon the button is showing.
                    if (ShowUpgradeButton)
                    {
                        _controlsViewModel.NavigateTo(XControlsViewType.Upgrades, XControlsViewType.MainControls);
                    }
                    else
                    {
                        _controlsViewModel.NavigateTo(XControlsViewType.About, XControlsViewType.MainControls);
                    }
                }
                else if (e.OriginatingView == _btnBlindsDisplaySettings)
                {
                    _controlsViewModel.CurrentControlsView = XControlsViewType.BlindsDisplaySettings;
                }
                else if (e.OriginatingView == _btnSidebarSettings)
                {
                    _controlsViewModel.CurrentControlsView = XControlsViewType.SidebarSettings;
                }
                else if (e.OriginatingView == _btnAlarmSettings)
                {
                    _controlsViewModel.CurrentControlsView = XControlsViewType.AlarmSettings;
                }
                else if (e.OriginatingView == _btnTools)
                {
                    _controlsViewModel.CurrentControlsView = XControlsViewType.ToolSelection;
                }
                else
                {
                    handled = false;
                }
                e.Handled = handled;
            }
            // The base class is called for every event, handled or not, and for non-click events
            // as well.
            base.OnUIEvent(e);
        }

        private void ShowResetConfirmationBox()
        {
            XMessageBox messageBox = new XMessageBox();
            messageBox.Caption = "Reset Confirmation";
            var message = "\n\n(You can turn off this message on the Settings screen.)";

            // The three-button variant is offered only when the model reports that a reset will
            // not restart the tournament; otherwise only the tournament choice and Cancel are
            // shown.
            if (!_blindsModel.ResetWillRestartTournament())
            {
                messageBox.Text = "Are you sure you want to Reset the Current Level or the Tournament?" + message;

                string[] buttons = { "Reset\nCurrent Level", "Reset\nTournament", "Cancel"};
                messageBox.CustomButtons = buttons;
                messageBox.CustomAcceptButtonIndex = 0;
                // Cancel is always the last button: index 2 in the three-button box and index 1 in
                // the two-button box.
                messageBox.CustomCancelButtonIndex = buttons.Length - 1;
                messageBox.CustomButtonClicked += ResetTimeAndTournamentMessageBox_CustomButtonClicked;
            }
            else
            {
                messageBox.Text = "Are you sure you want to Reset the Tournament?" + message;

                string[] buttons = { "Reset\nTournament", "Cancel" };
                messageBox.CustomButtons = buttons;
                messageBox.CustomAcceptButtonIndex = 0;
                messageBox.CustomCancelButtonIndex = buttons.Length - 1;
                messageBox.CustomButtonClicked += ResetTournamentMessageBox_CustomButtonClicked;
            }


            // The result arrives later through the subscribed CustomButtonClicked handler, not
            // from this call.
            messageBox.Show();
        }

        /// <summary>
        /// Index 0 resets the level, index 1 the tournament, and Cancel (index 2) or any other
        /// index does nothing.
        /// </summary>
        private void ResetTimeAndTournamentMessageBox_CustomButtonClicked(object sender, EventArgs e)
        {
            XMessageBox resetMessageBox = sender as XMessageBox;
            if (!XLog.AssertNotNull(resetMessageBox, nameof(resetMessageBox))) return;

            if (resetMessageBox.CustomButtonClickedIndex == 0)
            {
                DoResetLevel();
            }
            else if (resetMessageBox.CustomButtonClickedIndex == 1)
            {
                DoResetTournament();
            }
        }

        private void ResetTournamentMessageBox_CustomButtonClicked(object sender, EventArgs e)
        {
            XMessageBox resetMessageBox = sender as XMessageBox;
            if (!XLog.AssertNotNull(resetMessageBox, nameof(resetMessageBox))) return;

            // Only the first button acts; Cancel at index 1 leaves the model untouched.
            if (resetMessageBox.CustomButtonClickedIndex == 0)
            {
                DoResetLevel();
            }
        }

        /// <summary>
        /// Public so code outside the panel can trigger the same reset the confirmation box uses.
        /// </summary>
        public void DoResetLevel()
        {
            _blindsModel.reset();
        }

        public void DoResetTournament()
        {
            _blindsModel.reset();
            _blindsModel.reset();
        }

        #endregion
    }
}
