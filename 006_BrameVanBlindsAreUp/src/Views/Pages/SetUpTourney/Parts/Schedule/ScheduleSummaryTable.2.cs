/*
 * Fills a five-row, single-column summary of a blind schedule: level count, starting blinds, level
 * lengths, breaks and the pause-after-every-level flag. The constructor builds one non-wrapping
 * text line per row and puts a gap of 6 above the last three. ShowScheduleInfo is then called with
 * each schedule to refresh the text and show or hide rows. When a blinds model is passed, level
 * lengths and the pause flag come from that model rather than from the schedule alone.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Resources;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule
{
  //===========================================================================
  public partial class ScheduleSummaryTable : XTableLayoutView
  {
    public ScheduleSummaryTable()
    {
      _txtLevelCount = Theme2.TextLine();
      _txtFirstLevelBlinds = Theme2.TextLine();
      _txtLevelLengths = Theme2.TextLine();
      _txtBreaks = Theme2.TextLine();
      _txtPauseAfterEveryLevel = Theme2.TextLine();

      // The top margin of 6 visually separates the level-length, breaks and pause rows from the
      // two rows above.
      _txtLevelLengths.Margins = 
        _txtLevelLengths.Margins.WithTopSetTo(6);

      _txtBreaks.Margins = 
        _txtBreaks.Margins.WithTopSetTo(6);

      _txtPauseAfterEveryLevel.Margins = 
        _txtPauseAfterEveryLevel.Margins.WithTopSetTo(6);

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

    public void ShowScheduleInfo(
      XBlindSchedule schedule,
      XBlindsModel blindsModel = null)
    {
      if (!XLog.AssertNotNull(schedule, nameof(schedule)))
        return;

      // An empty schedule hides every row and reuses the level-count row as the only message.
      if (schedule.BlindsCount == 0)
      {
        SetPropertyAllViews(nameof(Visible), false);
        _txtLevelCount.Text = "No Blinds in the Schedule.";
        _txtLevelCount.Visible = true;
        return;
      }

      // Rows hidden by an earlier empty-schedule or no-pause call are made visible again; the
      // level-count row is then hidden, so it is seen only for an empty schedule.
      SetPropertyAllViews(nameof(Visible), true);
      _txtLevelCount.Visible = false;

      // The blind at index 1 is taken as the starting level for the "Starting Blinds" row.
      var firstBlind = schedule.GetBlind(1);

      _txtFirstLevelBlinds.Text = "Starting Blinds:  "+firstBlind.getBlindsTextSingleLine();

      if (blindsModel != null)
      {
        // The model has an override when it ignores the schedule's own lengths even though the
        // schedule defines them; only then is the text prefixed with "Override".
        var have_BlindScheduleHasOverride 
          = !blindsModel.UseLevelLengthsFromSchedule && 
            blindsModel.BlindSchedule.HasLevelLengths;

        var effectiveLevelLengthInfoStr 
          = blindsModel.EffectiveLevelLengthsInfoString();

        if (have_BlindScheduleHasOverride)
          _txtLevelLengths.Text = "Override "+effectiveLevelLengthInfoStr;
        else
          _txtLevelLengths.Text = effectiveLevelLengthInfoStr;
      }
      else 
      {
        // Without a model the schedule's own text is shown, and wrapping is allowed only when the
        // schedule has no level lengths.
        _txtLevelLengths.Text = schedule.GetLevelLengthsInfoString();
        _txtLevelLengths.WordWrap = !schedule.HasLevelLengths;
      }

      if (!schedule.HasBreaks)
        _txtBreaks.Text = "No Breaks.";
      else
        _txtBreaks.Text = schedule.GetBreaksInfoString();

      // A null model counts as no pause, so callers that pass only a schedule never see this row.
      if (blindsModel?.PauseAfterEveryLevel == true)
        _txtPauseAfterEveryLevel.Text = "Pause after every Level.";
      else
        _txtPauseAfterEveryLevel.Visible = false;
    }
  } // class ScheduleSummaryTable
} // namespace
