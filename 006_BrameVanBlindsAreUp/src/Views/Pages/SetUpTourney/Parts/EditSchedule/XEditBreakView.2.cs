using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    public partial class XEditBreakView : XLinearLayoutView
    {
        /// <summary>
        /// Moving is left to the owner; this view only raises the request.
        /// </summary>
        public event XVoidMethod RequestMoveBreakUp;
        public event XVoidMethod RequestMoveBreakDown;
        
        public XEditBreakView(XBlindsModel blindsModel) : base("EditBreakView")
        {
            _blindsModel = blindsModel;
            // Every model blind update reaches this view; the handler filters to the break's own
            // level.
            _blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;
            VerticalScrolling = true;

            // The end-of-page border is added after the controls so it stays last.
            CreateControls();
            
            Add(Theme2.EndOfPageBorder(12));
        }

        void CreateControls()
        {
            _loading = true;
            
            //_heading
            _heading = Theme2.NewColumnHeading("Break after Level");
            Add(_heading);
            
            //:lablel "Length of Break"
            var labelLengthOfBreak = Theme2.Heading("Length of Break");
            Add(labelLengthOfBreak);
            
            //radio buttons
            var layoutBreakLength = new XLinearLayoutView();
            layoutBreakLength.Margins = layoutBreakLength.Margins.WithBottomSetTo(6);
            layoutBreakLength.Add(NewRadioButton("Same Length as Previous Level"));
            layoutBreakLength.Add(NewRadioButton("Indefinite - Timer is Paused"));
            layoutBreakLength.Add(NewRadioButton("Custom Length"));
            _breakOptions = new XRadioButtonGroup();
            // Radio button order sets CheckedIndex: 0 same as previous level, 1 indefinite, 2
            // custom; ShowBreak and the change handler both depend on this order.
            _breakOptions.AddRadioButtonsFrom(layoutBreakLength);
            _breakOptions.CheckedViewChanged += _breakOptions_CheckedViewChanged;
            
            //radio option 1.1
            _numericCustomBreakLength = Theme2.NumericUpDownInt(XBlindLists.BreakLengths, 15);
            _numericCustomBreakLength.ValueChanged += _numericCustomBreakLength_ValueChanged;
            layoutBreakLength.Add(_numericCustomBreakLength);
            
            Add(layoutBreakLength);
            Add(Theme.Divider());

            //: layout
            var labelMoveBreak = Theme.Label("Move Break:");
            labelMoveBreak.Margins = new XThickness(0, 3, 12, 3);
            _btnMoveUp = new XCustomButton("");
            _btnMoveUp.ImageDrawMethod = XIconDrawMethods.DrawIconAndroidCollapse;
            _btnMoveUp.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnMoveUp.Click += (s, e) => RequestMoveBreakUp?.Invoke();
            _btnMoveDown = new XCustomButton("");
            _btnMoveDown.ImageDrawMethod = XIconDrawMethods.DrawIconAndroidExpand;
            _btnMoveDown.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnMoveDown.Click += (s, e) => RequestMoveBreakDown?.Invoke();
            
            var layoutMoveButtons = new XTableLayoutView();
            layoutMoveButtons.WidthFillParent = true;
            layoutMoveButtons.ColumnCount = 3;
            layoutMoveButtons.SetCellView(0, 0, labelMoveBreak);
            layoutMoveButtons.SetCellView(0, 1, _btnMoveUp);
            layoutMoveButtons.SetCellView(1, 1, _btnMoveDown);
            // The two negative widths differ so the button columns and the remaining column size
            // apart.
            layoutMoveButtons.SetColumnWidths(-1, -1, -2);
            Add(layoutMoveButtons);
            
            Add(Theme2.DarkDivider());
            _txtTimings = Theme2.Text();
            Add(_txtTimings);

            _loading = false;
        }

        void _blindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
        {
            if (_blind == null || _blind.Level != e.Level) return;
            
            //regenerate blinds
            ShowBreak(_blind);
        }

        public void ShowBreak(XBlind blind)
        {
            SuspendLayout();
            _blind = blind;
            if (_blind != null)
            {
                // Setting CheckedIndex and the custom value raises change events; this keeps them
                // from being saved back as edits.
                _loading = true; 
            
                _heading.Text = $"Break after Level {_blind.Level}";
                
                // With no break, the radio selection is left as it was.
                if (_blind.HasBreak)
                {
                    if (_blind.BreakLevelIsSameAsLevel)
                    {
                        _breakOptions.CheckedIndex = 0;
                    }
                    else if (_blind.BreakLengthIsIndefinite)
                    {
                        _breakOptions.CheckedIndex = 1;
                    }
                    else
                    {
                        _breakOptions.CheckedIndex = 2;
                    }
                }
                
                _numericCustomBreakLength.Visible = _blind.BreakLengthIsCustom;
                if (_blind.BreakLengthIsCustom)
                { 
                    _numericCustomBreakLength.Value = (int)_blind.BreakLength;
                }

                _btnMoveUp.Enabled = _blindsModel.CanMoveBreakToPreviousLevel(_blind);
                _btnMoveDown.Enabled = _blindsModel.CanMoveBreakToNextLevel(_blind);

                //timings
                var schedule = _blindsModel.BlindSchedule;
                // true asks for the break's times rather than the level's.
                _txtTimings.Text = schedule.GetElapsedTimesForLevel(_blind.Level, true, _blindsModel.LevelMinutes, _blindsModel.UseLevelLengthsFromSchedule);
                _loading = false;
            }
            ResumeLayout();
        }
        
        XRadioButtonView NewRadioButton(string text)
        {
            var rb = new XRadioButtonView(text);
            rb.Margins = new XThickness(Theme.LeftIndent, 12, 0, 0);
            return rb;
        }


        /// <summary>
        /// Break length code sent to the model: -1 same as previous level, 0 indefinite, otherwise
        /// the custom minutes.
        /// </summary>
        void _breakOptions_CheckedViewChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            // A blind without a break is not given one from here.
            if (!_blind.HasBreak) return;
            
            if (_breakOptions.CheckedIndex == 0)
            {
                _blindsModel.UpdateBlindBreak(_blind.Level, true, -1f);
            }
            else if (_breakOptions.CheckedIndex == 1)
            {
                _blindsModel.UpdateBlindBreak(_blind.Level, true, 0f);
            }
            else if (_breakOptions.CheckedIndex == 2)
            {
                _blindsModel.UpdateBlindBreak(_blind.Level, true, _numericCustomBreakLength.Value);
            }
        }

        void _numericCustomBreakLength_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _blindsModel.UpdateBlindBreak(_blind.Level, true, _numericCustomBreakLength.Value);
        }
    }
}
