/*
 * Saves the current tournament settings as a new schedule or over an existing saved one. The left
 * column lists saved schedules as targets, and the right column shows a read-only summary of
 * BlindsModel.BlindSchedule. That summary is built once by the AddSection_ methods and refilled by
 * ShowCurrentTourneySettings on each appearance. The refill also stores the current schedule in
 * _scheduleCurrentSettings, which both save actions copy from. After a save, the model and
 * schedule manager raise change notifications so other views refresh.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages
{
  //===========================================================================
  public partial class SaveTourneyPage : XPageBaseView
  {
    public SaveTourneyPage(XPagesViewModel controlsViewModel)
      : base("SaveTourneyPage", controlsViewModel)
    {
      Title = "Save Tournament Settings";

      //---Column 1
      var txtSaveToHeading = Theme2.NewColumnHeading("Save To");

      // The second argument matches LoadTourneyPage's hide-internal flag, so built-in schedules
      // are not offered as replace targets.
      _scheduleListView = new ScheduleListView(
        BlindsModel.ScheduleManager, true, false);

      _scheduleListView.EmptyListMessage = "(No previous saves)";
      _scheduleListView.Padding = new XThickness(1, 1, 1, 0);
      _scheduleListView.PropertyChanged += _scheduleListView_PropertyChanged;

      txtSaveToHeading.BorderColor = _scheduleListView.BackColor;
      txtSaveToHeading.Borders = new XThickness(0, 0, 1, 0);

      //---Column 2
      var txtCurrSettingsHeading = Theme2.NewColumnHeading("Current Settings");

      var settingsLayout = new XLinearLayoutView() {
        VerticalScrolling = true
      };

      AddSection_TourneyInfo(settingsLayout);
      AddSection_ChipStacks(settingsLayout);
      AddSection_ChipList(settingsLayout);
      AddSection_BlindLevels(settingsLayout);
      AddSection_MoneyAndPrizes(settingsLayout);

      settingsLayout.Add(Theme2.EndOfPageBorder());

      //---Page layout
      var pageLayout = new XTableLayoutView();
      pageLayout.SetCellView(0, 0, txtSaveToHeading);
      pageLayout.SetCellView(0, 1, txtCurrSettingsHeading);
      pageLayout.SetCellView(1, 0, _scheduleListView);
      pageLayout.SetCellView(1, 1, settingsLayout);

      // Row 0 holds the two column headings and row 1 the list and the scrolling summary.
      pageLayout.SetRowHeights(-1, -2);
      pageLayout.SetColumnWidths(2, 3);

      // Saving a new schedule changes the list, which can make Replace visible for the first time.
      BlindsModel.ScheduleManager.ScheduleListChanged += (s, e) => {
        UpdateButtonBar();
      };

      ContentView = pageLayout;
    }
    
    //-------------------------------------------------------------------------
    public override void OnAppearing()
    {
      base.OnAppearing();
      ShowCurrentTourneySettings();
    }

    //-------------------------------------------------------------------------
    protected override void InitButtonBarButtons()
    {
      _btnReplace = ButtonBar.AddImageButton("Replace", "Replace.png");
      ButtonBar.AddEmptySpace();
      _btnAddNew = ButtonBar.AddImageButton("Add New", "Save.png");
      ButtonBar.AddEmptySpace();
    }

    //-------------------------------------------------------------------------
    private void UpdateButtonBar()
    {
      // Replace is shown only when custom saves exist and enabled only when one is selected.
      _btnReplace.Visible = BlindsModel.ScheduleManager.HasCustomSchedules();
      _btnReplace.Enabled = (_scheduleListView.SelectedSchedule != null);
    }

    //-------------------------------------------------------------------------
    protected override void OnButtonBarClicked(XView btn)
    {
      if (btn == _btnReplace)
        DoReplaceSchedule();
      else if (btn == _btnAddNew)
        DoAddNewSchedule();
    }

    //-------------------------------------------------------------------------
    private void AddSection_TourneyInfo(XLinearLayoutView layout)
    {
      _txtTourneyTitle = Theme2.Text();
      _txtTourneyDescription = Theme2.Text();

      layout.Add(Theme2.Heading("Title"));
      layout.Add(_txtTourneyTitle);

      layout.Add(Theme2.Heading("Description"));
      layout.Add(_txtTourneyDescription);
    }

    //-------------------------------------------------------------------------
    private void AddSection_ChipStacks(XLinearLayoutView layout)
    {
      _txtChipStacksInfo = Theme2.Text();
      
      layout.Add(Theme2.HeadingDivider("Chip Stacks"));
      layout.Add(_txtChipStacksInfo);
    }

    //-------------------------------------------------------------------------
    private void AddSection_ChipList(XLinearLayoutView layout)
    {
      _chipListSummaryView = new XChipsDisplaySummaryView();
      _txtChipListMissingMessage = Theme2.Text("No chip values selected.");
      
      layout.Add(Theme2.HeadingDivider("Chip Set"));
      layout.Add(_chipListSummaryView);
      layout.Add(_txtChipListMissingMessage);
    }

    //-------------------------------------------------------------------------
    private void AddSection_BlindLevels(XLinearLayoutView layout)
    {
      _scheduleSummaryTable = new ScheduleSummaryTable();

      layout.Add(Theme2.HeadingDivider("Blinds Schedule"));
      layout.Add(_scheduleSummaryTable);
    }

    //-------------------------------------------------------------------------
    private void AddSection_MoneyAndPrizes(XLinearLayoutView layout)
    {
      _txtMoneyAndPrizesInfo = Theme2.Text();

      layout.Add(Theme2.HeadingDivider("Money and Prizes"));
      layout.Add(_txtMoneyAndPrizesInfo);
    }

    //-------------------------------------------------------------------------
    private void _scheduleListView_PropertyChanged(
      object sender, PropertyChangedEventArgs e)
    {
      // Only a selection change matters here, since it decides whether Replace is enabled.
      if (e.PropertyName == "SelectedSchedule")
      {
        UpdateButtonBar();
      }
    }

    //-------------------------------------------------------------------------
    private void ShowCurrentTourneySettings()
    {
      UpdateButtonBar();

      // This holds a reference to the model's live schedule, not a snapshot. Later edits to the
      // model therefore show up in what is saved.
      _scheduleCurrentSettings = BlindsModel.BlindSchedule;
      if (!XLog.AssertArgumentNotNull(_scheduleCurrentSettings, nameof(_scheduleCurrentSettings)))
        return;

      _txtTourneyTitle.Text = _scheduleCurrentSettings.Name;
      _txtTourneyDescription.Text = _scheduleCurrentSettings.Description;

      if (_scheduleCurrentSettings.HasChipStacks)
        _txtChipStacksInfo.Text = _scheduleCurrentSettings.GetChipStacksInfoString();
      else
        _txtChipStacksInfo.Text = "Schedule does not contain Chip Stack Sizes.";

      // A chip list counts only when it exists and has selected chips; otherwise the summary view
      // is detached and replaced by the "No chip values selected." text.
      if (_scheduleCurrentSettings.HasChipList && _scheduleCurrentSettings.ChipList.HasSelectedChips)
      {
        _chipListSummaryView.BlindSchedule = _scheduleCurrentSettings;
        _chipListSummaryView.Visible = true;
        _txtChipListMissingMessage.Visible = false;
      }
      else
      {
        _chipListSummaryView.BlindSchedule = null;
        _chipListSummaryView.Visible = false;
        _txtChipListMissingMessage.Visible = true;
      }

      // No blinds model is passed, so the summary shows the schedule's own level lengths and no
      // pause row.
      _scheduleSummaryTable.ShowScheduleInfo(_scheduleCurrentSettings);

      _txtMoneyAndPrizesInfo.Text =
        _scheduleCurrentSettings.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(withDividers: true);
    }

    //-------------------------------------------------------------------------
    private async void DoReplaceSchedule()
    {
      if (!XLog.AssertNotNull(_scheduleListView.SelectedSchedule, "SelectedSchedule"))
        return;

      var title = "\""+_scheduleListView.SelectedSchedule.Name+"\"";
      var confirmationMsg = "Replace this Schedule:\n" +title+
                            "\n\nwith the current tournament settings?";

      // The method awaits the user's answer, so the page stays responsive. Nothing is changed
      // unless OK is chosen.
      if (await XMessageBox.ShowMessageAsync(
        confirmationMsg,
        "Replace Schedule?",
        XMessageBoxButtons.OkCancel))
      {
        // The selected saved schedule is overwritten in place and then persisted. It keeps its
        // place in the list and its object identity.
        _scheduleListView.SelectedSchedule.CopyAllFrom(_scheduleCurrentSettings);
        BlindsModel.ScheduleManager.SaveCustomSchedule(_scheduleListView.SelectedSchedule);
        BlindsModel.NotifyScheduleInfoChanged();
        BlindsModel.ScheduleManager.NotifyScheduleInfoChanged();

        XPlatform.NotificationMessage("Schedule Saved");
      }
    }

    //-------------------------------------------------------------------------
    private void DoAddNewSchedule()
    {
      // The manager creates and stores a copy of the current settings, which the list then selects
      // as the new entry.
      var newSchedule = BlindsModel.ScheduleManager.CopyScheduleAndSaveAsNew(_scheduleCurrentSettings);
      _scheduleListView.SelectedSchedule = newSchedule;
      // Copying the new schedule back into the model makes the current settings and the saved copy
      // hold the same data. The notifications then refresh views that show them.
      BlindsModel.BlindSchedule.CopyAllFrom(newSchedule);
      BlindsModel.NotifyScheduleChanged();
      BlindsModel.NotifyScheduleInfoChanged();
      BlindsModel.ScheduleManager.NotifyScheduleInfoChanged();
      
      // The current schedule is persisted with notifications, keeping its schedule settings.
      BlindsModel.SaveCurrentSchedule(doNotify: true, retainScheduleSettings: true);

      // The summary is refilled so it reflects the copy just made into the model's schedule.
      ShowCurrentTourneySettings();

      XMessageBox.ShowMessage(
        "New Tournament Settings added:\n\n\""+newSchedule.Name+"\"", "Settings Added");
    }
  } // class SaveTourneyPage
} // namespace
