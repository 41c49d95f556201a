/*
 * Edits the break that follows one level of the blind schedule: its title, the show-as-pause flag,
 * the length option and custom length, and moving it up or down, plus message and level-info
 * views. ShowBreak loads a blind into the controls. The control handlers write changes back
 * through the blinds model, whose BlindUpdatedEvent leads back into ShowBreak for the level being
 * shown. The _loading flag is raised while controls are filled or a handler is writing, so values
 * set by code are not treated as user edits and this round trip does not repeat itself. The move
 * buttons only raise request events.
 */
using System;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;

using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    /// <summary>
    /// Edit Break UI presented in EditSchedulePage.
    /// </summary>
    public partial class XEditBreakView : XLinearLayoutView
    {

        XBlindsModel _blindsModel;
        XBlind _blind;
        /// <summary>
        /// True while the view writes to its own controls or to the model; ShowBreak and the
        /// handlers return early while it is set.
        /// </summary>
        bool _loading;

        XView _heading;
        XCheckboxView _chkBreakTitle, _chkShowAsPause;
        XTextEditView _editBreakTitle;
        XRadioButtonGroup _breakOptions;
        XNumericUpDownInt _numericCustomBreakLength;
        XCustomButton _btnMoveUp, _btnMoveDown;
        EditMessageView _editBreakMessageView;
        LevelInfoView _levelInfoView;

        public XEditBreakView(XBlindsModel blindsModel)
            : base("EditBreakView")
        {
            _blindsModel = blindsModel;
            // Model updates to the level shown here refresh the controls through this handler.
            _blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;

            VerticalScrolling = true;

            CreateControls();

            Add(Theme2.EndOfPageBorder(12));
        }

        void CreateControls()
        {
            // Held true during construction so the handlers hooked below ignore the initial values
            // set on the controls.
            _loading = true;

            _heading = Theme2.NewColumnHeading("Break after Level");
            Add(_heading);

            _chkBreakTitle = Theme2.CheckboxHeading("Break Title");
            _chkBreakTitle.CheckedChanged += _chkBreakTitle_CheckedChanged;

            _editBreakTitle = Theme2.EditBox();
            _editBreakTitle.MaxTextLength = 60;
            _editBreakTitle.Margins = _editBreakTitle.Margins.WithBottomSetTo(12);
            _editBreakTitle.TextChanged += _editBreakTitle_TextChanged;
            // The title edit box is visible only while the title checkbox is checked.
            _editBreakTitle.BindVisibleTo(_chkBreakTitle, "Checked");

            Add(_chkBreakTitle);
            Add(_editBreakTitle);

            _chkShowAsPause = Theme2.CheckboxHeading("Show as Pause");
            _chkShowAsPause.CheckedChanged += _chkShowAsPause_CheckedChanged;

            var helpLink = Theme2.MiniHelpButtonWithMessageBox("Use this option to show that play has been paused for reasons other than a players' break.\n\nThis option will also disable a 'Start of break' speech announcement at the start of this pause.", "Show as Pause");

            var t = new XTableLayoutView();
            t.SetCellView(0, 0, _chkShowAsPause);
            t.SetCellView(0, 1, helpLink);

            Add(t);

            Add(Theme2.HeadingDarkDivider("Length of Break"));

            XLinearLayoutView breakOptions = new XLinearLayoutView();
            breakOptions.Margins = breakOptions.Margins.WithBottomSetTo(6);
            // The order of these radios sets CheckedIndex (0 same as previous, 1 indefinite, 2
            // custom), which ShowBreak and _breakOptions_CheckedViewChanged both rely on; only the
            // first gets a top margin of 0 instead of 12.
            breakOptions.Add(NewRadioButton("Same as Previous Level", 0));
            breakOptions.Add(NewRadioButton("Indefinite - Timer is Paused"));
            breakOptions.Add(NewRadioButton("Custom"));

            _breakOptions = new XRadioButtonGroup();
            _breakOptions.AddRadioButtonsFrom(breakOptions);
            _breakOptions.CheckedViewChanged += _breakOptions_CheckedViewChanged;

            // The custom length choices come from the BreakLengths list.
            _numericCustomBreakLength = Theme2.NumericUpDownInt(XBlindLists.BreakLengths);
            _numericCustomBreakLength.Margins = _numericCustomBreakLength.Margins.WithTopSetTo(6);
            _numericCustomBreakLength.ValueChanged += _numericCustomBreakLength_ValueChanged;

            breakOptions.Add(_numericCustomBreakLength);

            Add(breakOptions);

            Add(Theme.Divider());

            var lbl = Theme.Label("Move Break:");
            lbl.Margins = new XThickness(0, 3, 12, 3);

            _btnMoveUp = new XCustomButton("");
            _btnMoveUp.ImageDrawMethod = XLib.Drawing.XIconDrawMethods.DrawIconAndroidCollapse;
            _btnMoveUp.ImageAlignment = XContentAlignment.MiddleLeft;
            // With no subscriber to the request event, the click does nothing.
            _btnMoveUp.Click += (s, e) => RequestMoveBreakUp?.Invoke();

            _btnMoveDown = new XCustomButton("");
            _btnMoveDown.ImageDrawMethod = XLib.Drawing.XIconDrawMethods.DrawIconAndroidExpand;
            _btnMoveDown.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnMoveDown.Click += (s, e) => RequestMoveBreakDown?.Invoke();

            var table = new XTableLayoutView();
            table.WidthFillParent = true;
            table.ColumnCount = 3;
            table.SetCellView(0, 0, lbl);
            table.SetCellView(0, 1, _btnMoveUp);
            // Up and down sit in rows 0 and 1 of the middle column, with the label beside the
            // upper button.
            table.SetCellView(1, 1, _btnMoveDown);
            table.SetColumnWidths(new float[] { -1, -1, -2 });

            Add(table);

            _editBreakMessageView = new EditMessageView(_blindsModel, isBreak: true);
            this.Add(_editBreakMessageView);

            // Blind Info View
            _levelInfoView = new LevelInfoView(_blindsModel, showForBreak: true);
            Add(Theme2.DarkDivider());
            Add(_levelInfoView);

            _loading = false;
        }

        /// <summary>
        /// Checking restores the title kept in TempBreakTitle; unchecking stores the current title
        /// there and clears it in the model. Example: with "Dinner" as title, unchecking leaves
        /// TempBreakTitle "Dinner" and the box empty, and checking again writes "Dinner" back.
        /// </summary>
        private void _chkBreakTitle_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            if (!XLog.AssertNotNull(_blind, nameof(_blind), nameof(_chkBreakTitle_CheckedChanged))) return;

            _loading = true;

            if (_chkBreakTitle.Checked)
            {
                _blindsModel.UpdateBlindBreakTitle(_blind.Level, _blind.TempBreakTitle);
                // The box is filled from the blind after the update; _loading stops its
                // TextChanged handler from writing the same text back.
                _editBreakTitle.Text = _blind.BreakTitle;
            }
            else
            {
                // We don't just zap it. We keep it so that the user can check it again without having to retype it
                _blind.TempBreakTitle = _blind.BreakTitle;
                _blindsModel.UpdateBlindBreakTitle(_blind.Level, null);
                _editBreakTitle.Text = null;
            }

            _loading = false;
        }
        private void _editBreakTitle_TextChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _loading = true;
            // Each text change writes the title to the model; if the model raises its update event
            // during this call, ShowBreak returns early and does not reload the box mid-edit.
            _blindsModel.UpdateBlindBreakTitle(_blind.Level, _editBreakTitle.Text);
            _loading = false;
        }
        private void _chkShowAsPause_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            if (!XLog.AssertNotNull(_blind, nameof(_blind), nameof(_chkShowAsPause_CheckedChanged))) return;
            _loading = true;

            // The flag is set directly on the blind, so the update event and the schedule save are
            // triggered here by hand.
            _blind.ShowAsPause = _chkShowAsPause.Checked;
            _blindsModel.NotifyBlindUpdatedEvent(_blind.Level);
            _blindsModel.SaveCurrentSchedule();

            _loading = false;
        }
        private void _blindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
        {
            // Refreshes only when the updated level is the one being shown.
            if (_blind == null || _blind.Level != e.Level)
                return;

            ShowBreak(_blind);
        }

        public void ShowBreak(XBlind blind)
        {
            // Returns while _loading is set, which also drops the refreshes caused by this view's
            // own writes to the model.
            if (_loading) return;

            SuspendLayout();

            // A null blind is accepted: the message view gets null, and the other controls keep
            // their last values.
            _blind = blind;

            _loading = true;

            _editBreakMessageView.Blind = _blind;

            if (_blind != null)
            {
                _heading.Text = "Break after Level " + _blind.Level.ToString();

                _chkBreakTitle.Checked = _blind.HasBreakTitle;
                _editBreakTitle.Text = _blind.BreakTitle;

                // Pause shows as checked only when the blind actually has a break.
                _chkShowAsPause.Checked = _blind.HasBreak && _blind.ShowAsPause;

                // With no break, the radio selection is left as it was.
                if (_blind.HasBreak)
                {
                    // Index: 0=Sameas, 1=Indefinite, 2=Custom
                    if (_blind.BreakLevelIsSameAsLevel)
                        _breakOptions.CheckedIndex = 0;
                    else if (_blind.BreakLengthIsIndefinite)
                        _breakOptions.CheckedIndex = 1;
                    else
                        _breakOptions.CheckedIndex = 2; // Custom
                }

                // The number box is visible only for a custom length, and only then does it take
                // the blind's break length.
                _numericCustomBreakLength.Visible = _blind.BreakLengthIsCustom;
                if (_blind.BreakLengthIsCustom)
                {
                    _numericCustomBreakLength.Value = (int)_blind.BreakLength;
                }

                // The move buttons are enabled from whether the model allows the break on the
                // previous or the next level.
                _btnMoveUp.Enabled = _blindsModel.CanMoveBreakToPreviousLevel(_blind);
                _btnMoveDown.Enabled = _blindsModel.CanMoveBreakToNextLevel(_blind);

                // Blind Info View
                _levelInfoView.Show(_blindsModel.BlindSchedule, _blind.Level);
            }

            _loading = false;

            ResumeLayout();
        }

        XRadioButtonView NewRadioButton(String text, int topMargin = 12)
        {
            XRadioButtonView radio = new XRadioButtonView(text);
            radio.Margins = new XThickness(Theme.LeftIndent, topMargin, 0, 0);

            return radio;
        }

        /// <summary>
        /// Turns the selected option into the length passed to UpdateBlindBreak: -1 for same as
        /// previous level, 0 for indefinite, or the number box value for custom. Nothing is written
        /// when the blind has no break.
        /// </summary>
        private void _breakOptions_CheckedViewChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            if (!XLog.AssertNotNull(_blind, nameof(_blind), nameof(_breakOptions_CheckedViewChanged))) return;
            if (!_blind.HasBreak) return;

            if (_breakOptions.CheckedIndex == 0)
            {
                _blindsModel.UpdateBlindBreak(_blind.Level, true, -1);
            }
            else if (_breakOptions.CheckedIndex == 1)
            {
                _blindsModel.UpdateBlindBreak(_blind.Level, true, 0);
            }
            else if (_breakOptions.CheckedIndex == 2)
            {
                _blindsModel.UpdateBlindBreak(_blind.Level, true, _numericCustomBreakLength.Value);
            }
        }
        private void _numericCustomBreakLength_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            // Each change of the number writes it as the break length for the level being shown.
            _blindsModel.UpdateBlindBreak(_blind.Level, true, _numericCustomBreakLength.Value);
        }

    }
}
