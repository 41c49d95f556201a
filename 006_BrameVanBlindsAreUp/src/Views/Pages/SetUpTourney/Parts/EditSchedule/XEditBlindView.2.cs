using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    public partial class XEditBlindView : XLinearLayoutView
    {
        /// <summary>
        /// Backing value for the "Override all Level Lengths" checkbox; it is always the inverse of
        /// the model's UseLevelLengthsFromSchedule, kept in step by the two bindings in the
        /// constructor.
        /// </summary>
        bool OverrideScheduleLevelLength
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// The default-level-length button is created outside this view and only placed and styled
        /// here.
        /// </summary>
        public XEditBlindView(XBlindsModel blindsModel, XView btnDefaultLevelLength) : base("EditBlindView")
        {
            _blindsModel = blindsModel;
            // Any blind change in the model redraws this view, so edits made elsewhere show up
            // without a reload.
            _blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;
            _btnDefaultLevelLength = btnDefaultLevelLength;
            VerticalScrolling = true;

            CreateControls();
            
            // Copies the model flag into OverrideScheduleLevelLength as its inverse; the second
            // binding writes the change back, so both directions go through the same property.
            Bind(_blindsModel, nameof(XBlindsModel.UseLevelLengthsFromSchedule), () =>
            {
                OverrideScheduleLevelLength = !_blindsModel.UseLevelLengthsFromSchedule;
            });
            Bind(nameof(OverrideScheduleLevelLength), OnOverrideScheduleLevelLengthChanged);
        }

        void CreateControls()
        {
            // Keeps the ValueChanged and CheckedChanged handlers from writing start-up values into
            // the model while controls are built.
            _loading = true;
            
            //_heading
            _heading = Theme2.NewColumnHeading("Blinds Level");
            Add(_heading);
            
            //_labelSmallBlind
            _labelSmallBlind = Theme2.Heading("Small Blind");
            Add(_labelSmallBlind);

            //_numericSmallBlind
            _numericSmallBlind = Theme2.NumericUpDownInt(XBlindLists.SmallBlindArray, 25);
            _numericSmallBlind.ValueChanged += _numericSmallBlind_ValueChanged;
            Add(_numericSmallBlind);
            
            //_labelBigBlind
            _labelBigBlind = Theme2.HeadingDivider("Big Blind");
            Add(_labelBigBlind);

            //_chkBigBlindTwiceSmallBlind
            _chkBigBlindTwiceSmallBlind = Theme2.Checkbox("2 x Small Blind");
            _chkBigBlindTwiceSmallBlind.CheckedChanged += _chkBigBlindTwiceSmallBlind_CheckedChanged;
            Add(_chkBigBlindTwiceSmallBlind);

            //_numericBigBlind
            _numericBigBlind = Theme2.NumericUpDownInt(XBlindLists.BigBlindArray, 50);
            _numericBigBlind.ValueChanged += _numericBigBlind_ValueChanged;
            Add(_numericBigBlind);
            
            
            //_chkAnte
            _chkAnte = Theme2.CheckboxHeadingDivider("Ante");
            _chkAnte.CheckedChanged += _chkAnte_CheckedChanged;
            Add(_chkAnte);
            
            //_chkBigBlindAnte
            _chkBigBlindAnte = Theme2.Checkbox("Big Blind Ante");
            _chkBigBlindAnte.Margins = _chkBigBlindAnte.Margins.WithTopSetTo(0);
            _chkBigBlindAnte.Margins = _chkBigBlindAnte.Margins.WithBottomSetTo(4);
            _chkBigBlindAnte.CheckedChanged += _chkBigBlindAnte_CheckedChanged;
            Add(_chkBigBlindAnte);
            
            //_numericAnte
            _numericAnte = Theme2.NumericUpDownInt(XBlindLists.AnteArray, 5);
            _numericAnte.Margins = _numericAnte.Margins.WithTopSetTo(0);
            _numericAnte.Margins = _numericAnte.Margins.WithBottomSetTo(9);
            _numericAnte.MinValue = 0;
            _numericAnte.ValueChanged += _numericAnte_ValueChanged;
            Add(_numericAnte);

            //_chkSetLevelLength
            _chkSetLevelLength = Theme2.CheckboxHeadingDivider("Set Level Length");
            _chkSetLevelLength.Margins = _chkSetLevelLength.Margins.WithTopSetTo(0);
            _chkSetLevelLength.CheckedChanged += _chkSetLevelLength_CheckedChanged;
            Add(_chkSetLevelLength);

            //_numericLevelLength
            _numericLevelLength = Theme2.NumericUpDownInt(XBlindLists.LevelLengths, 15);
            _numericLevelLength.Margins = _numericLevelLength.Margins.WithBottomSetTo(9);
            _numericLevelLength.ValueChanged += _numericLevelLength_ValueChanged;
            Add(_numericLevelLength);
            
            //_btnDefaultLevelLength - layout with girds
            AddDefaultLevelLengthLayout();

            //Elapsed times
            _dividerElapsedTimes = Theme2.DarkDivider();
            _dividerElapsedTimes.Margins = _dividerElapsedTimes.Margins.WithTopSetTo(0);
            _txtElapsedTimes = Theme2.Text();
            Add(_dividerElapsedTimes);
            Add(_txtElapsedTimes);

            Add(Theme2.EndOfPageBorder(12));
            
            _loading = false;
        }

        public void ShowBlind(XBlindSchedule schedule, XBlind blind)
        {
            // A null blind is allowed and leaves the controls as they are; a blind without its
            // schedule is rejected because the elapsed-time and level-length checks need the
            // schedule.
            if (blind != null)
            {
                if (!XLog.AssertArgumentNotNull(schedule, nameof(schedule))) return;
            }
            
            SuspendLayout();
            _schedule = schedule;
            _blind = blind;
            
            if (_blind != null)
            {
                // Setting control values below raises their change events; the flag keeps those
                // from being sent back to the model as user edits.
                _loading = true;
            
                //Heading
                _heading.Text = $"Blinds Level {_blind.Level}";
            
                //Small and Big Blind
                _numericSmallBlind.Value = _blind.SmallBlind;
                _chkBigBlindTwiceSmallBlind.Checked = blind.BigBlindIs2xSB;
                _numericBigBlind.Value = _blind.BigBlindAmount;
                _numericBigBlind.Enabled = !blind.BigBlindIs2xSB;
                // When the big blind is 2 x small blind it is derived, so the number box is both
                // disabled and hidden.
                _numericBigBlind.Visible = !blind.BigBlindIs2xSB;

                //Ante
                _chkAnte.Checked = _blind.HasAnte;
                _chkBigBlindAnte.Checked = _blind.IsBigBlindAnte;
                _chkBigBlindAnte.Visible = _blind.HasAnte;
                _numericAnte.Value = _blind.AnteAmount;
                // The ante box only shows for a plain ante; a big blind ante needs no amount
                // entered here.
                _numericAnte.Visible = _blind.HasAnte && !_blind.IsBigBlindAnte;
                
                //Level Length
                _chkSetLevelLength.Checked =  _blind.HasLevelLength;
                _numericLevelLength.Visible = _blind.HasLevelLength;
                // While the user is spinning the level-length box, the model update redraws this
                // view; skipping the write-back keeps it from overwriting the value being typed.
                if (!_loadingLevelLength)
                { 
                    if (_blind.HasLevelLength) _numericLevelLength.Value = (int)_blind.LevelLength;
                }
                UpdateSetLevelLengthEnabled();
                UpdateElapsedTimes();
                UpdateDefaultLevelLengthLayout();
                
                _loading = false;
            }

            ResumeLayout();
        }

        /// <summary>
        /// Level length can only be edited when the schedule's lengths are in use, or when no level
        /// up to this one has its own length.
        /// </summary>
        void UpdateSetLevelLengthEnabled()
        {
            // Also called from the override binding, which can fire before a blind is shown or
            // before the override checkbox exists.
            if (_schedule == null || _blind == null || _numericLevelLength == null || _chkOverrideLevelLength == null) return;
            bool overrideEnabled = OverrideScheduleLevelLength;
            var enabled = !overrideEnabled || _schedule.HasNoLevelLengthsUpToLevel(_blind.Level);
            _chkSetLevelLength.Enabled = enabled;
            _numericLevelLength.Enabled = enabled;
        }
       
        void UpdateElapsedTimes()
        {
            if (_txtElapsedTimes != null && _blind != null && _blindsModel != null && _dividerElapsedTimes != null)
            {
                // The false argument asks for a level's times; the break view passes true for the
                // same call.
                _txtElapsedTimes.Text = _schedule.GetElapsedTimesForLevel(_blind.Level, false, 
                                                                          _blindsModel.LevelMinutes, 
                                                                          _blindsModel.UseLevelLengthsFromSchedule);
                // An empty result hides both the text and its divider instead of leaving a bare
                // divider.
                _txtElapsedTimes.Visible = (_txtElapsedTimes.Text.Length > 0);
                _dividerElapsedTimes.Visible = _txtElapsedTimes.Visible;
            }
        }

        void _numericSmallBlind_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _blindsModel.UpdateBlind(_blind.Level, _numericSmallBlind.Value, _blind.BigBlind, _blind.Ante);
        }

        void _chkBigBlindTwiceSmallBlind_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading) return;

            if (_chkBigBlindTwiceSmallBlind.Checked)
            {
                // -1 as the big blind stands for "2 x small blind".
                _blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, -1, _blind.Ante);
            }
            else
            {
                _blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _numericBigBlind.Value, _blind.Ante);
            }
        }

        void _numericBigBlind_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _numericBigBlind.Value, _blind.Ante);
        }

        void _chkAnte_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading) return;

            if (_chkAnte.Checked)
            { 
                _blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _blind.BigBlind, _blind.DefaultAnte);
            }
            else
            {
                // -1 as the ante clears the ante.
                _blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _blind.BigBlind, -1);
            }
        }
        
        void _chkBigBlindAnte_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading) return;

            if (_chkBigBlindAnte.Checked)
            {
                // -2 marks a big blind ante; unchecking puts back the stored ante amount. This
                // path sets the blind directly rather than through UpdateBlind, so it notifies and
                // saves by hand.
                _blind.Ante = -2;
            }
            else
            {
                _blind.Ante = _blind.AnteAmount;
            }
            _blindsModel.NotifyBlindUpdatedEvent(_blind.Level, false, false); 
            
            _blindsModel.SaveCurrentSchedule(false, true);
        }

        void _numericAnte_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _blindsModel.UpdateBlind(_blind.Level, _blind.SmallBlind, _blind.BigBlind, _numericAnte.Value);
        }

        void _chkSetLevelLength_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _blindsModel.UpdateBlindLevelLength(_blind.Level, _chkSetLevelLength.Checked, _numericLevelLength.Value);
            UpdateDefaultLevelLengthLayout();
        }

        void _numericLevelLength_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _loadingLevelLength = true;
            _blindsModel.UpdateBlindLevelLength(_blind.Level, _chkSetLevelLength.Checked, _numericLevelLength.Value);
            _loadingLevelLength = false;
        }

        /// <summary>
        /// Redraws on every blind update, not just for this level, since elapsed times depend on
        /// earlier levels too.
        /// </summary>
        void _blindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
        {
            if (_loading) return;
            ShowBlind(_schedule, _blind);
        }

        /// <summary>
        /// Row 0 is a divider, then the override checkbox, the default-length text and the shared
        /// button, one per row.
        /// </summary>
        void AddDefaultLevelLengthLayout()
        {
            _chkOverrideLevelLength = Theme2.Checkbox("Override all Level Lengths", this, nameof(OverrideScheduleLevelLength));
            _chkOverrideLevelLength.Margins = new XThickness(9, 3, 3, 3);
            _chkOverrideLevelLength.BoldFont = true;
            
            _txtDefaultLevelLength = new XTextView();
            _txtDefaultLevelLength.Margins = new XThickness(9, 3, 3, 3);

            _btnDefaultLevelLength.WidthFillParent = false;
            _btnDefaultLevelLength.Margins = _btnDefaultLevelLength.Margins.WithLeftSetTo(9);
            _btnDefaultLevelLength.Margins = _btnDefaultLevelLength.Margins.WithBottomSetTo(12);

            //_layoutDefaultLevelLength
            _layoutDefaultLevelLength = new XTableLayoutView();
            _layoutDefaultLevelLength.WidthFillParent = true;

            _layoutDefaultLevelLength.SetCellView(0, 0, Theme2.DarkDivider(0,0));
            _layoutDefaultLevelLength.SetCellView(1, 0, _chkOverrideLevelLength);
            _layoutDefaultLevelLength.SetCellView(2, 0, _txtDefaultLevelLength);
            _layoutDefaultLevelLength.SetCellView(3, 0, _btnDefaultLevelLength);
            
            _layoutDefaultLevelLength.SetCellAlignment(_txtDefaultLevelLength, XContentAlignment.MiddleLeft);
            _layoutDefaultLevelLength.SetCellAlignment(_btnDefaultLevelLength, XContentAlignment.MiddleLeft);

            Add(_layoutDefaultLevelLength);
        }
        
        void UpdateDefaultLevelLengthLayout()
        {
            if (_layoutDefaultLevelLength == null || _txtDefaultLevelLength == null || _chkOverrideLevelLength == null)
            {
                return;
            }

            if (_schedule == null || _blind == null)
            {
                _layoutDefaultLevelLength.Visible = false;
                return;
            }            
            
            SuspendLayout();
            _layoutDefaultLevelLength.Visible = true;

            // With no per-level lengths so far, only the default length can apply, so the override
            // choice is hidden and the default is shown with its button.
            if (_schedule.HasNoLevelLengthsUpToLevel(_blind.Level))
            {
                _chkOverrideLevelLength.Visible = false;
                _txtDefaultLevelLength.Text = $"Default Level Length:\n    " 
                                              + XLevelLength.FormatLength(_blindsModel.LevelMinutes);
                _txtDefaultLevelLength.Visible = true;
                _btnDefaultLevelLength.Visible = true;
            }
            else
            {
                _chkOverrideLevelLength.Visible = true;
                _txtDefaultLevelLength.Visible = false;

                // With per-level lengths present, the default-length button is only offered while
                // they are being overridden.
                if (_chkOverrideLevelLength.Checked)
                {
                    _btnDefaultLevelLength.Visible = true;
                }
                else
                {
                    _btnDefaultLevelLength.Visible = false;
                }
            }
            ResumeLayout();
        }

        void OnOverrideScheduleLevelLengthChanged()
        {
            if (_blindsModel != null)
            {
                _blindsModel.UseLevelLengthsFromSchedule = !OverrideScheduleLevelLength;
                UpdateSetLevelLengthEnabled();
                UpdateDefaultLevelLengthLayout();
                UpdateElapsedTimes();
            }
        }
    }
}
