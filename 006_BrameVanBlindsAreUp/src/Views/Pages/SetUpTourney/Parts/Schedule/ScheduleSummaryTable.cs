/*
 * Displays a short text summary of a blind schedule in five single-line text views placed in table
 * cells. The summary covers starting blinds, level lengths, breaks, and whether play pauses after
 * every level. ShowScheduleInfo fills these lines from the schedule. When an optional blinds model
 * is passed, the level-length line and the pause line come from the model's settings instead of
 * the schedule alone. A schedule with no blinds shows only a message line.
 */
using BrameVan.BlindsAreUp.Models;
using XLib.Views;
using XLib;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;

public class ScheduleSummaryTable : XTableLayoutView
{
    XTextView _txtLevelCount;
    XTextView _txtFirstLevelBlinds;
    XTextView _txtLevelLengths;
    XTextView _txtBreaks;
    XTextView _txtPauseAfterEveryLevel;

    public ScheduleSummaryTable() : base()
    {
        _txtLevelCount = Theme2.TextLine();
        _txtFirstLevelBlinds = Theme2.TextLine();
        _txtLevelLengths = Theme2.TextLine();
        _txtBreaks = Theme2.TextLine();
        _txtPauseAfterEveryLevel = Theme2.TextLine();

        // Puts a 6-unit top gap before the level-length, break, and pause lines, separating them
        // from the lines above.
        _txtLevelLengths.Margins = _txtLevelLengths.Margins.WithTopSetTo(6);
        _txtBreaks.Margins = _txtBreaks.Margins.WithTopSetTo(6);
        _txtPauseAfterEveryLevel.Margins = _txtPauseAfterEveryLevel.Margins.WithTopSetTo(6);

        _txtLevelCount.WordWrap = false;
        _txtFirstLevelBlinds.WordWrap = false;
        _txtLevelLengths.WordWrap = false;
        _txtBreaks.WordWrap = false;
        _txtPauseAfterEveryLevel.WordWrap = false;

        SetCellView(0, 0, _txtLevelCount);
        SetCellView(1, 0, _txtFirstLevelBlinds);
        SetCellView(2, 0, _txtLevelLengths);
        SetCellView(3, 0, _txtBreaks);
        SetCellView(4, 0, _txtPauseAfterEveryLevel);

        DefaultCellAlignment = XContentAlignment.TopLeft;
    }

    /// <summary>
    /// Same layout as the default constructor, with one font size applied to all five lines.
    /// </summary>
    public ScheduleSummaryTable(float fontSize) : this()
    {
        _txtLevelCount.FontSize = fontSize;
        _txtFirstLevelBlinds.FontSize = fontSize;
        _txtLevelLengths.FontSize = fontSize;
        _txtBreaks.FontSize = fontSize;
        _txtPauseAfterEveryLevel.FontSize = fontSize;
    }

    public void ShowScheduleInfo(XBlindSchedule schedule, XBlindsModel blindsModel = null)
    {
        // A null schedule is logged through the assert helper and leaves the table as it was.
        if (!XLog.AssertNotNull(schedule, "schedule", "ShowScheduleInfo"))
            return;

        // With no blinds, every view is hidden and the level-count line is reused to show the
        // empty message.
        if (schedule.BlindsCount == 0)
        {
            SetPropertyAllViews("Visible", false, true);
            _txtLevelCount.Text = "No Blinds in the Schedule.";
            _txtLevelCount.Visible = true;
            return;
        }

        SetPropertyAllViews("Visible", true, true);
        // After all views are made visible again, the level-count line is hidden because it is
        // used only for the empty case.
        _txtLevelCount.Visible = false;

        // Blind levels are looked up by level number starting at 1, so this is the first level.
        var blind = schedule.GetBlind(1);
        _txtFirstLevelBlinds.Text = "Starting Blinds:  " + blind.getBlindsTextSingleLine();

        if (blindsModel != null)
        {
            // "Override" is prefixed only when the model ignores level lengths that the schedule
            // does define.
            var showOverride = !blindsModel.UseLevelLengthsFromSchedule && blindsModel.BlindSchedule.HasLevelLengths;
            var levelLengthsInfo = blindsModel.EffectiveLevelLengthsInfoString();
            if (showOverride)
            {
                _txtLevelLengths.Text = "Override " + levelLengthsInfo;
            }
            else
            {
                _txtLevelLengths.Text = levelLengthsInfo;
            }
        }
        else
        {
            _txtLevelLengths.Text = schedule.GetLevelLengthsInfoString();
            // Without a model, the line wraps only when the schedule has no level lengths of its
            // own.
            _txtLevelLengths.WordWrap = !schedule.HasLevelLengths;
        }

        if (!schedule.HasBreaks)
            _txtBreaks.Text = "No Breaks.";
        else
            _txtBreaks.Text = schedule.GetBreaksInfoString();

        // The pause line stays visible only when a model is passed and it asks for a pause after
        // every level. Otherwise it is hidden until the next call makes all views visible again.
        if (blindsModel != null && blindsModel.PauseAfterEveryLevel)
        {
            _txtPauseAfterEveryLevel.Text = "Pause after every Level.";
        }
        else
        {
            _txtPauseAfterEveryLevel.Visible = false;
        }
    }
}
