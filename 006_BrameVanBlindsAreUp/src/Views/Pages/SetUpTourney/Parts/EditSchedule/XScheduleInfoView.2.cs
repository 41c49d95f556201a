/*
 * Shows a scrollable summary of a blind schedule. The top holds its name, its description and a
 * divider. Below them, one text gathers chip-stack, level-length and break information, with a
 * divider of its own. Assigning Schedule stores the schedule and rebuilds every text through
 * UpdateScheduleInfoView, which the constructor also calls once all controls exist.
 */
using System;
using System.Text;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    public partial class XScheduleInfoView : XLinearLayoutView
    {
        public XScheduleInfoView()
        {
            VerticalScrolling = true;
            
            // The placeholder is replaced as soon as UpdateScheduleInfoView runs at the end of the
            // constructor, since both of its branches set this text.
            _txtScheduleName = new XTextView("[ScheduleName]");
            _txtScheduleName.PaddingAll = 6;
            _txtScheduleName.Font.Bold = true;
            Add(_txtScheduleName);
            
            _txtScheduleDescription = new XTextView("[ScheduleDescription]");
            _txtScheduleDescription.FontSize = DefaultFontSize * 0.9f;
            _txtScheduleDescription.PaddingAll = 6;
            Add(_txtScheduleDescription);
            
            Add(Theme.Divider());
            
            _txtSummaryInfo = new XTextView("");
            _txtSummaryInfo.PaddingAll = 6;
            _txtSummaryInfo.FontSize = DefaultFontSize * 0.9f;
            _dividerSummaryInfo = Theme.Divider();

            Add(_txtSummaryInfo);
            Add(_dividerSummaryInfo);
            UpdateScheduleInfoView();
        }

        /// <summary>
        /// Write-only: each assignment refreshes the display at once.
        /// </summary>
        public XBlindSchedule Schedule
        {
            set
            {
                _schedule = value;
                UpdateScheduleInfoView();
            }
        }
        
        public void UpdateScheduleInfoView()
        {
            // A null schedule clears all three texts and hides the summary together with its
            // divider.
            if (_schedule == null)
            {
                _txtScheduleName.Text = "";
                _txtScheduleDescription.Text = "";
                _txtSummaryInfo.Text = "";
                _txtSummaryInfo.Visible = false;
                _dividerSummaryInfo.Visible = false;
                return;
            }
            
            _txtScheduleName.Text = _schedule.Name;
            _txtScheduleDescription.Text = _schedule.Description;
            
            // Each present section but breaks ends with a blank line, so sections stand apart in
            // the order chip stacks, level lengths, breaks.
            var sb = new StringBuilder();
                        
            //chip stacks
            if (_schedule.HasChipStacks)
            {
                sb.Append($"{_schedule.GetChipStacksInfoString()}\n\n");
            }
            
            //level lengths
            if (_schedule.HasLevelLengths)
            {
                sb.Append($"{_schedule.GetLevelLengthsInfoString()}\n\n");
            }
            
            //breaks
            if (_schedule.HasBreaks)
            {
                sb.Append(_schedule.GetBreaksInfoString());
            }

            // TrimEnd drops trailing whitespace. For example, a schedule with only chip stacks
            // yields its chip text without the final "\n\n", and a schedule with none of the three
            // yields an empty string.
            var summaryInfo = sb.ToString().TrimEnd();
            
            // The summary and its divider show only when some section produced text.
            if (summaryInfo.Length > 0)
            {
                _txtSummaryInfo.Text = summaryInfo;
                _txtSummaryInfo.Visible = true;
                _dividerSummaryInfo.Visible = true;
            }
            else
            {
                _txtSummaryInfo.Text = "";
                _txtSummaryInfo.Visible = false;
                _dividerSummaryInfo.Visible = false;
            }
        }

    }
}
