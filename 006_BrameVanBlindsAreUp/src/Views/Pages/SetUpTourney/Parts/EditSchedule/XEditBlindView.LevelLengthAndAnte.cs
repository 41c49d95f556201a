/*
 * Keeps the blind editor's elapsed-times text, big-blind-ante checkbox and default-level-length
 * controls in step with the selected blind, its schedule and the blinds model. Changes in the
 * checkbox flow out to the blind, then to a blind-updated notification, then to a save. The update
 * methods read the same state back into the controls. AddDefaultLevelLengthLayout must run before
 * UpdateDefaultLevelLengthLayout can do anything, because the update returns early until those
 * controls exist.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    public partial class XEditBlindView : XLinearLayoutView
    {
        XTextView? _txtElapsedTimes;
        XView? _dividerElapsedTimes;
        XView _btnDefaultLevelLength;
        XTableLayoutView? _layoutDefaultLevelLength;

        /// <summary>
        /// Its name is passed to Theme2.Checkbox in AddDefaultLevelLengthLayout, tying the override
        /// checkbox to this property; reads give false until a value is set.
        /// </summary>
        bool OverrideScheduleLevelLength
        {
            get => GetBool(false);
            set => Set(value);
        }
       
        void UpdateElapsedTimes()
        {
            // Does nothing until all four exist, so it can be called before the view and models
            // are set up.
            if (_txtElapsedTimes != null && _blind != null && _blindsModel != null && _dividerElapsedTimes != null)
            {
                // The text depends on the model's LevelMinutes and UseLevelLengthsFromSchedule, so
                // this has to be rerun whenever either changes.
                _txtElapsedTimes.Text = _schedule.GetElapsedTimesForLevel(_blind.Level, false, 
                                                                          _blindsModel.LevelMinutes, 
                                                                          _blindsModel.UseLevelLengthsFromSchedule);
                // An empty result hides both the text and its divider, so no bare divider is left
                // behind.
                _txtElapsedTimes.Visible = (_txtElapsedTimes.Text.Length > 0);
                _dividerElapsedTimes.Visible = _txtElapsedTimes.Visible;
            }
        }
        
        void _chkBigBlindAnte_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores changes made while the view fills its controls, so loading a blind never
            // writes back to it or saves.
            if (_loading) return;

            if (_chkBigBlindAnte.Checked)
            {
                // Checked stores -2 in Ante; unchecking restores the blind's AnteAmount.
                _blind.Ante = -2;
            }
            else
            {
                _blind.Ante = _blind.AnteAmount;
            }
            // Listeners hear of the change before the schedule is written out.
            _blindsModel.NotifyBlindUpdatedEvent(_blind.Level, false, false); 
            
            _blindsModel.SaveCurrentSchedule(false, true);
        }

        void AddDefaultLevelLengthLayout()
        {
            _chkOverrideLevelLength = Theme2.Checkbox("Override all Level Lengths", this, nameof(OverrideScheduleLevelLength));
            _chkOverrideLevelLength.Margins = new XThickness(9, 3, 3, 3);
            _chkOverrideLevelLength.BoldFont = true;
            
            _txtDefaultLevelLength = new XTextView();
            _txtDefaultLevelLength.Margins = new XThickness(9, 3, 3, 3);

            // The button keeps its own width and gets a left margin of 9, matching the checkbox
            // and text above, plus 12 below to set it apart from what follows.
            _btnDefaultLevelLength.WidthFillParent = false;
            _btnDefaultLevelLength.Margins = _btnDefaultLevelLength.Margins.WithLeftSetTo(9);
            _btnDefaultLevelLength.Margins = _btnDefaultLevelLength.Margins.WithBottomSetTo(12);

            //_layoutDefaultLevelLength
            _layoutDefaultLevelLength = new XTableLayoutView();
            _layoutDefaultLevelLength.WidthFillParent = true;

            // One column, four rows: divider, override checkbox, default-length text, then the
            // button.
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
            // Returns while AddDefaultLevelLengthLayout has not yet built these controls.
            if (_layoutDefaultLevelLength == null || _txtDefaultLevelLength == null || _chkOverrideLevelLength == null)
            {
                return;
            }

            // Without a schedule or blind there is nothing to describe, so the whole table is
            // hidden.
            if (_schedule == null || _blind == null)
            {
                _layoutDefaultLevelLength.Visible = false;
                return;
            }            
            
            // Visibility changes are batched between SuspendLayout and ResumeLayout so the layout
            // is recalculated once.
            SuspendLayout();
            _layoutDefaultLevelLength.Visible = true;

            // With no level lengths up to this level, the text shows the model's LevelMinutes as
            // the default and the button shows. Otherwise the override checkbox replaces the text,
            // and the button shows only while the checkbox is checked.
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
    }
}
