/*
 * Shows a blind schedule's name and description, followed by a summary block built from whichever
 * of chip stacks, level lengths and breaks the schedule has. Setting Schedule stores the schedule
 * and redraws. UpdateScheduleInfoView clears everything when there is no schedule, and hides the
 * summary and its divider when there is nothing to summarise.
 */
using System;
using System.Linq;
using System.Text;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;

using XLib;
using XLib.Drawing;
using XLib.Views;



namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    /// <summary>
    /// View that presents the name and description of a blind schedule, followed by summary info about its
    /// chip stacks, level lengths and breaks.
    /// </summary>
    public partial class XScheduleInfoView : XLinearLayoutView
    {
        XBlindSchedule _schedule;
        XTextView _txtScheduleName, _txtScheduleDescription;
        XTextView _txtSummaryInfo;
        XView _dividerSummaryInfo;

        public XScheduleInfoView()
        {
            VerticalScrolling = true;

            // The constructor's own update runs with no schedule, so this placeholder is cleared
            // to empty before the view is shown.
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
            // Kept in a field so it can be hidden together with the summary text.
            _dividerSummaryInfo = Theme.Divider();

            Add(_txtSummaryInfo);
            Add(_dividerSummaryInfo);

            UpdateScheduleInfoView();
        }

        public XBlindSchedule Schedule
        {
            get { return _schedule; }
            // Every assignment redraws, even when the same schedule is set again.
            set
            {
                _schedule = value;
                UpdateScheduleInfoView();
            }
        }

        public void UpdateScheduleInfoView()
        {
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

            // Sections are separated by a blank line; a schedule with only stacks and breaks gives
            // "stacks\n\nbreaks".
            StringBuilder sb = new StringBuilder();

            if (_schedule.HasChipStacks)
                sb.Append(_schedule.GetChipStacksInfoString() + "\n\n");

            if (_schedule.HasLevelLengths)
                sb.Append(_schedule.GetLevelLengthsInfoString() + "\n\n");

            if (_schedule.HasBreaks)
                sb.Append(_schedule.GetBreaksInfoString());

            // TrimEnd removes the trailing blank line left when breaks are absent, and makes a
            // summary of only whitespace count as empty below.
            String summaryInfo = sb.ToString().TrimEnd();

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
