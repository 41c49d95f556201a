/*
 * Lets the user pick a saved schedule from a list and load chosen sections of it into the current
 * tournament. Selection changes reach _scheduleListView_PropertyChanged, which stores the schedule
 * in _schedule and calls ShowTourney. ShowTourney fills the right-hand cell with either a prompt
 * or the schedule's sections. UpdateButtonBar, run on selection, section and schedule-list
 * changes, keeps Delete and Load consistent with _schedule. Load copies the selected sections into
 * BlindsModel and navigates back.
 */
using System.ComponentModel;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages
{
  //===========================================================================
  public partial class LoadTourneyPage : XPageBaseView
  {
    public LoadTourneyPage(XPagesViewModel controlsViewModel)
      : base("LoadTourneyPage", controlsViewModel)
    {
      Title = "Load Tournament Settings";

      // The stored setting records whether to show defaults, so it is inverted here to get the
      // hide flag. It defaults to showing them, and the PropertyChanged handler writes it back
      // inverted.
      var hideInternalSchedules = 
        !XPlatform.AppSettings().GetBoolean("LoadTourney.ShowDefaultSettings", defaultValue: true);

      _scheduleListView = new ScheduleListView(
        BlindsModel.ScheduleManager, hideInternalSchedules, true);
      _scheduleListView.PropertyChanged += _scheduleListView_PropertyChanged;

      _txtNoSelectionMessage = new XTextView("Select settings from the list")
      {
        TextAlign = XContentAlignment.TopCenter,
        WidthFillParent = true,
        ForeColor = Color.Gray
      };
      _txtNoSelectionMessage.FontSize = _txtNoSelectionMessage.FontSize * 0.9f;
      _txtNoSelectionMessage.Padding = _txtNoSelectionMessage.Padding.WithTopSetTo(9);

      _settingsSelection = new SettingsSelection("LoadTourney");
      // Ticking or unticking a section can change whether Load is enabled.
      _settingsSelection.SelectionChanged += UpdateButtonBar;

      _tourneySectionListView = new TourneySectionListView(_settingsSelection);

      _tourneyInfoLayout = new XLinearLayoutView()
      {
        VerticalScrolling = true
      };

      _tourneyInfoLayout.Add(_tourneySectionListView);
      _tourneyInfoLayout.Add(Theme2.EndOfPageBorder());

      // The left cell always holds the schedule list. The right cell is swapped by ShowTourney
      // between the info layout and the no-selection message.
      _pageLayout = new XTableLayoutView();
      _pageLayout.SetCellView(0, 0, _scheduleListView);
      _pageLayout.SetCellView(0, 1, _tourneyInfoLayout);
      _pageLayout.SetColumnWidths(2, 3);

      // Adding or deleting schedules can change whether any custom schedule exists, which controls
      // the Delete button's visibility.
      BlindsModel.ScheduleManager.ScheduleListChanged += (s, e) => {
        UpdateButtonBar();
      };

      ContentView = _pageLayout;
    }

    //-------------------------------------------------------------------------
    public override void OnAppearing()
    {
      base.OnAppearing();

      // The selection is re-read on each appearance, since the list may have a selection that did
      // not raise an event while the page was hidden.
      _schedule = _scheduleListView.SelectedSchedule;
      ShowTourney();
    }

    //-------------------------------------------------------------------------
    protected override void InitButtonBarButtons()
    {
      ButtonBar.AddEmptySpace();
      _btnDelete = ButtonBar.AddSmallImageButton("Delete", "TrashAlt.png");
      ButtonBar.AddEmptySpace();
      ButtonBar.AddEmptySpace();
      _btnLoad = ButtonBar.AddImageButton("Load", "Load.png");
      ButtonBar.AddEmptySpace();
    }

    //-------------------------------------------------------------------------
    private void UpdateButtonBar()
    {
      // Delete is shown only when custom schedules exist, and enabled only for a selected schedule
      // that is not internal.
      _btnDelete.Visible = BlindsModel.ScheduleManager.HasCustomSchedules();
      _btnDelete.Enabled = (_schedule != null && !_schedule.IsInternalSchedule);
      // Load needs a selected schedule and at least one of its sections ticked.
      _btnLoad.Enabled = (_schedule != null && _settingsSelection.IsAnySelected(_schedule));
    }

    //-------------------------------------------------------------------------
    protected override void OnButtonBarClicked(XView btn)
    {
      // Both buttons act on _schedule, so a click with nothing selected is rejected here before
      // dispatch.
      if (!XLog.AssertNotNull(_schedule, nameof(_schedule)))
        return;

      if (btn == _btnDelete)
        DoDelete();
      else if (btn == _btnLoad)
        DoLoad();
    }

    //-------------------------------------------------------------------------
    private void _scheduleListView_PropertyChanged(
      object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SelectedSchedule")
      {
        _schedule = _scheduleListView.SelectedSchedule;
        ShowTourney();
      }
      else if (e.PropertyName == "HideInternalSchedules")
      {
        // The list's hide flag is persisted inverted, matching how the constructor reads it.
        XPlatform.AppSettings().SetBoolean("LoadTourney.ShowDefaultSettings", !_scheduleListView.HideInternalSchedules);
      }
    }

    //-------------------------------------------------------------------------
    private void ShowTourney()
    {
      SuspendLayout();
      // Buttons are refreshed even when the selection is cleared, so Delete and Load become
      // disabled.
      UpdateButtonBar();

      if (_schedule == null)
      {
        _pageLayout.SetCellView(0, 1, _txtNoSelectionMessage);
      }
      else
      {
        _tourneySectionListView.ShowSchedule(_schedule);
        _pageLayout.SetCellView(0, 1, _tourneyInfoLayout);
      }
      ResumeLayout();
    }

    //-------------------------------------------------------------------------
    private void DoDelete()
    {
      if (!XLog.AssertNotNull(_schedule, nameof(_schedule)))
        return;

      var msgBox = new XMessageBox()
      {
        Caption = "Delete Schedule",
        Buttons = XMessageBoxButtons.OkCancel
      };
      // The delete runs only after the user confirms with OK; cancelling leaves the schedule
      // untouched.
      msgBox.OkClicked += (s, e) => {
        BlindsModel.ScheduleManager.DeleteSchedule(_schedule);
      };
      msgBox.Show("Delete '"+_schedule.Name+"' ?");
    }

    //-------------------------------------------------------------------------
    private void DoLoad()
    {
      if (!XLog.AssertNotNull(_schedule, nameof(_schedule)))
        return;

      // Only the sections chosen in _settingsSelection are copied into BlindsModel. The page then
      // confirms with a notification and returns to the previous page.
      ScheduleOps.LoadSettings(_schedule, BlindsModel, _settingsSelection);

      XPlatform.NotificationMessage("Tournament Settings Loaded");
      ControlsViewModel.NavigateBack();
    }
  } // class LoadTourneyPage
} // namespace
