/*
 * Lets the user save the live tournament settings as a new saved entry, overwrite a selected saved
 * entry with them, or delete a saved entry, while a side panel shows the details of either the
 * live settings or the selected saved entry. The ShowCurrentSettings flag picks which schedule the
 * panel shows: its binding calls ShowTourney, which goes through ShowCurrentTourneySettings or
 * ShowSelectedTourneySettings and ends in ShowTourneySettings to fill the text views. Selection
 * changes in the saved list flip that flag, and switching to the current view clears the list
 * selection, so the two stay in step. Delete and Replace are enabled from the selection whenever
 * it or the saved list changes.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney;

public class SaveTourneyPage : XPageBaseView
{
    ScheduleListView _scheduleListView;
    XView _btnDelete;
    XView _btnReplace;
    XView _btnAddNew;

    XLinearLayoutView _scrollingInfoLayout;
    XTextView _txtSelectionMessage;

    XTextView _txtTourneyTitle;
    XTextView _txtTourneyDescription;

    XTextView _txtChipStacksInfo;
    XChipsDisplaySummaryView _chipListSummaryView;
    XTextView _txtChipListMissingMessage;

    ScheduleSummaryTable _scheduleSummaryTable;

    XTextView _txtMoneyAndPrizesInfo;

    XTextView _txtSeatingInfo;

    /// <summary>
    /// True shows the live BlindsModel.BlindSchedule and false shows the saved entry selected in
    /// the list; the constructor's Bind runs OnShowCurrentSettingsChanged on each change, and the
    /// two radio buttons read and write it.
    /// </summary>
    public bool ShowCurrentSettings
    {
        get { return GetBool(false); }
        set { Set(value); }
    }

    /// <summary>
    /// Last saved entry shown in the saved view, kept so that returning from the current view,
    /// which clears the list selection, can select it again; BlindsModel_CustomScheduleLoaded
    /// forgets it.
    /// </summary>
    XBlindSchedule _previouslyViewedSchedule;

    //-------------------------------------------------------
    // Create UI
    //-------------------------------------------------------

    public SaveTourneyPage(XPageViewType id, XPagesViewModel viewModel) : base(id, viewModel)
    {
        Title = "Save Tournament Settings";

        // Assigned before the Bind below is set up, so OnShowCurrentSettingsChanged is not hooked
        // yet; the radio group built next reads this value and starts on Current Settings.
        ShowCurrentSettings = true;

        var savedSettingsHeading = Theme2.NewColumnHeading("Saved Settings");
        _scheduleListView = new ScheduleListView(BlindsModel.ScheduleManager, true, false)
        {
            EmptyListMessage = "(No saved settings)",
            Padding = new(1, 1, 1, 0)
        };
        // Selection changes in the saved list drive the view flag and the button states, see
        // _scheduleListView_PropertyChanged.
        _scheduleListView.PropertyChanged += _scheduleListView_PropertyChanged;
        // The heading's border takes the list's background colour so the heading joins visually to
        // the list under it.
        savedSettingsHeading.BorderColor = _scheduleListView.BackColor;
        savedSettingsHeading.Borders = new(0, 0, 1, 0);

        var viewSettingsHeading = Theme2.NewColumnHeading("View Settings");
        var settingsLayout = new XTableLayoutView();
        int row = 0;

        settingsLayout.SetCellView(row, 0, NewSection_ShowSavedOrCurrentSettings());
        settingsLayout.SetRowHeight(row, -1);
        row++;

        _txtSelectionMessage = CreateNoSelectionMessage();
        settingsLayout.SetCellView(row, 0, _txtSelectionMessage);
        settingsLayout.SetRowHeight(row, -1);
        row++;

        _scrollingInfoLayout = new XLinearLayoutView();
        _scrollingInfoLayout.VerticalScrolling = true;
        AddSection_TourneyInfo(_scrollingInfoLayout);
        AddSection_ChipStacks(_scrollingInfoLayout);
        AddSection_ChipList(_scrollingInfoLayout);
        AddSection_BlindLevels(_scrollingInfoLayout);
        AddSection_MoneyAndPrizes(_scrollingInfoLayout);
        AddSection_Seating(_scrollingInfoLayout);
        _scrollingInfoLayout.Add(Theme2.EndOfPageBorder(12));
        settingsLayout.SetCellView(row, 0, _scrollingInfoLayout);
        settingsLayout.SetRowHeight(row, -2);

        var outer = new XTableLayoutView();
        outer.SetCellView(0, 0, savedSettingsHeading);
        outer.SetCellView(0, 1, viewSettingsHeading);
        outer.SetCellView(1, 0, _scheduleListView);
        outer.SetCellView(1, 1, settingsLayout);
        outer.SetRowHeights(-1, -2);
        outer.SetColumnWidths(2, 3);

        // Adding or deleting saved entries can add or remove the selection, so Delete and Replace
        // are recomputed.
        BlindsModel.ScheduleManager.ScheduleListChanged += (s, e) => { UpdateButtonBar(); };
        // Loading a custom schedule into the model resets the selection and the remembered entry,
        // see BlindsModel_CustomScheduleLoaded.
        BlindsModel.CustomScheduleLoaded += BlindsModel_CustomScheduleLoaded;

        Bind(nameof(ShowCurrentSettings), OnShowCurrentSettingsChanged);

        ContentView = outer;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        // Refreshes the panel each time the page is shown, so it reflects the model as it is now
        // rather than as it was when the page was last shown.
        ShowTourney();
    }

    //-------------------------------------------------------
    // ButtonBar
    //-------------------------------------------------------

    protected override void InitButtonBarButtons()
    {
        ButtonBar.AddEmptyNarrowSpace();
        _btnDelete = ButtonBar.AddSmallImageButton("Delete", "TrashAlt.png");
        ButtonBar.AddEmptySpace();
        _btnReplace = ButtonBar.AddImageButton("Replace", "Replace.png");
        ButtonBar.AddEmptyNarrowSpace();
        _btnAddNew = ButtonBar.AddImageButton("Add New", "Save.png");
        ButtonBar.AddEmptySpace();
    }

    void UpdateButtonBar()
    {
        // Delete needs a selection that is not an internal schedule, while Replace needs only a
        // selection, so internal entries can be overwritten but not deleted; Add New is never
        // disabled here.
        _btnDelete.Enabled = _scheduleListView.SelectedSchedule != null && !_scheduleListView.SelectedSchedule.IsInternalSchedule;
        _btnReplace.Enabled = _scheduleListView.SelectedSchedule != null;
    }

    protected override void OnButtonBarClicked(XView button)
    {
        if (button == _btnDelete) DoDeleteSettings();
        if (button == _btnReplace) DoReplaceSettings();
        if (button == _btnAddNew) DoAddNewSettings();
    }

    XTextView CreateNoSelectionMessage()
    {
        return new XAutoSizeTextView()
        {
            BackColor = System.Drawing.Color.White,
            WidthFillParent = true,
            TextAlign = XContentAlignment.MiddleCenter,
            Padding = new(3, 0),
            ForeColor = System.Drawing.Color.Gray,
            MaxFontSize = DefaultFontSize * 0.9f,
            Borders = new(0, 0, 0, 1),
            BorderColor = Theme.LightBorderColor,
            MinimumContentHeight = (int)(XFont.DefaultFont.Height * 2.5f)
        };
    }

    void UpdateNoSelectionMessage()
    {
        // Checked in order: current view, then empty list, then no selection, then a selection;
        // for example the saved view with three entries and none selected shows "Select a Saved
        // Settings item".
        if (ShowCurrentSettings)
        {
            _txtSelectionMessage.Text = "Use Add New to save\nthese current tournament settings";
        }
        else
        if (_scheduleListView.ChildViews.Count == 0)
        {
            _txtSelectionMessage.Text = "Use Add New to save\nyour current tournament settings";
        }
        else
        if (_scheduleListView.SelectedSchedule == null)
        {
            _txtSelectionMessage.Text = "Select a Saved Settings item";
        }
        else
        {
            _txtSelectionMessage.Text = "Use Replace to update these settings with\nyour current tournament settings";
        }
    }

    XLayoutView NewSection_ShowSavedOrCurrentSettings()
    {
        var savedView = new XRadioButtonView("Saved\nSettings");
        var currentView = new XRadioButtonView("Current\nSettings");

        savedView.FontSize *= 0.9f;
        currentView.FontSize *= 0.9f;

        var layout = new XTableLayoutView();
        layout.WidthFillParent = true;
        layout.Borders = new(0, 0, 0, 1);
        layout.BorderColor = Theme.LightBorderColor;
        layout.Padding = new(0, 6);
        layout.BackColor = System.Drawing.Color.White;
        layout.SetCellView(0, 0, savedView, XContentAlignment.MiddleCenter);
        layout.SetCellView(0, 1, currentView, XContentAlignment.MiddleCenter);

        var optionsGroup = new XRadioButtonGroup();
        // Buttons are gathered in layout order, so index 0 is Saved Settings and index 1 is
        // Current Settings, which the two handlers below rely on.
        optionsGroup.AddRadioButtonsFrom(layout);

        // Flag to buttons: runs now to set the initial check and again on each change of
        // ShowCurrentSettings.
        BindAndRunNow(nameof(ShowCurrentSettings), () =>
        {
            optionsGroup.CheckedIndex = ShowCurrentSettings ? 1 : 0;
        });

        // Buttons to flag: checking Current Settings sets the flag true and Saved Settings sets it
        // false.
        optionsGroup.CheckedViewChanged += (object? sender, System.EventArgs e) =>
        {
            this.ShowCurrentSettings = optionsGroup.CheckedIndex == 1;
        };

        return layout;
    }

    XTextView SmallText(string? text = null)
    {
        var retv = Theme2.Text(text);
        retv.FontSize *= 0.9f;
        return retv;
    }

    void AddSection_TourneyInfo(XLinearLayoutView layout)
    {
        layout.Add(Theme2.Heading("Title"));
        _txtTourneyTitle = SmallText();
        layout.Add(_txtTourneyTitle);
        layout.Add(Theme2.Heading("Description"));
        _txtTourneyDescription = SmallText();
        layout.Add(_txtTourneyDescription);
    }

    void AddSection_ChipStacks(XLinearLayoutView layout)
    {
        layout.Add(Theme2.HeadingDivider("Chip Stacks"));
        _txtChipStacksInfo = SmallText();
        layout.Add(_txtChipStacksInfo);
    }

    void AddSection_ChipList(XLinearLayoutView layout)
    {
        _chipListSummaryView = new XChipsDisplaySummaryView();
        _txtChipListMissingMessage = SmallText("No chip values selected.");
        layout.Add(Theme2.HeadingDivider("Chip Set"));
        layout.Add(_chipListSummaryView);
        layout.Add(_txtChipListMissingMessage);
    }

    void AddSection_BlindLevels(XLinearLayoutView layout)
    {
        _scheduleSummaryTable = new ScheduleSummaryTable(XFont.DefaultFont.Size * 0.9f);
        layout.Add(Theme2.HeadingDivider("Blinds Schedule"));
        layout.Add(_scheduleSummaryTable);
    }

    void AddSection_MoneyAndPrizes(XLinearLayoutView layout)
    {
        _txtMoneyAndPrizesInfo = SmallText();
        layout.Add(Theme2.HeadingDivider("Money and Prizes"));
        layout.Add(_txtMoneyAndPrizesInfo);
    }

    void AddSection_Seating(XLinearLayoutView layout)
    {
        _txtSeatingInfo = SmallText();
        layout.Add(Theme2.HeadingDivider("Seating"));
        layout.Add(_txtSeatingInfo);
    }

    //-------------------------------------------------------
    // Events
    //-------------------------------------------------------

    void _scheduleListView_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_scheduleListView.SelectedSchedule))
        {
            // Nothing selected means there is no saved entry to show, so the page falls back to
            // the current view.
            if (_scheduleListView.SelectedSchedule == null)
            {
                //  Nothing currently selected
                ShowCurrentSettings = true;
            }
            else
            if (ShowCurrentSettings)
            {
                //  Saved Settings item selected while viewing Current Settings
                ShowCurrentSettings = false;
            }
            else
            {
                //  Saved Settings item selected
                //  Viewing Saved Settings
                ShowSelectedTourneySettings();
            }

            UpdateButtonBar();
        }
    }

    void OnShowCurrentSettingsChanged()
    {
        ShowTourney();
    }

    //-------------------------------------------------------
    // Functions
    //-------------------------------------------------------

    void ShowTourney()
    {
        if (ShowCurrentSettings)
        {
            ShowCurrentTourneySettings();
        }
        else
        {
            ShowSelectedTourneySettings();
        }
    }

    void ShowSelectedTourneySettings()
    {
        // When the current view cleared the selection, the remembered entry is selected again if
        // it is still in the list; if the list raises PropertyChanged for this, the handler comes
        // back into this method with the selection already set.
        if (_scheduleListView.SelectedSchedule == null && _scheduleListView.FindScheduleListItem(_previouslyViewedSchedule) != null)
        {
            _scheduleListView.SelectedSchedule = _previouslyViewedSchedule;
        }

        // Stores null when nothing could be selected, and ShowTourneySettings then hides the
        // panel.
        _previouslyViewedSchedule = _scheduleListView.SelectedSchedule;
        ShowTourneySettings(_scheduleListView.SelectedSchedule);
    }

    void ShowCurrentTourneySettings()
    {
        // The current view must show no highlighted saved entry; clearing the selection leads the
        // handler to set ShowCurrentSettings true, which it already is.
        if (_scheduleListView.SelectedSchedule != null)
        {
            _scheduleListView.SelectedSchedule = null;
        }

        ShowTourneySettings(BlindsModel.BlindSchedule);
    }

    void ShowTourneySettings(XBlindSchedule? schedule)
    {
        // Buttons and message are updated before the null check so they match the state even when
        // the panel ends up hidden.
        UpdateButtonBar();

        // Paired with ResumeLayout on both exits, the early return included; any new return path
        // must resume layout too.
        SuspendLayout();

        UpdateNoSelectionMessage();

        if (schedule == null)
        {
            _scrollingInfoLayout.Visible = false;
            ResumeLayout();
            return;
        }

        _txtTourneyTitle.Text = schedule.Name;
        _txtTourneyDescription.Text = schedule.Description;

        if (schedule.HasChipStacks)
        {
            _txtChipStacksInfo.Text = schedule.GetChipStacksInfoString();
        }
        else
        {
            _txtChipStacksInfo.Text = "Schedule does not contain Chip Stack Sizes.";
        }

        // The chip summary shows only when the schedule has a chip list with selected chips;
        // otherwise it is cleared and hidden and the missing-chips message shows in its place.
        if (schedule.HasChipList && schedule.ChipList.HasSelectedChips)
        {
            _chipListSummaryView.BlindSchedule = schedule;
            _chipListSummaryView.Visible = true;
            _txtChipListMissingMessage.Visible = false;
        }
        else
        {
            _chipListSummaryView.BlindSchedule = null;
            _chipListSummaryView.Visible = false;
            _txtChipListMissingMessage.Visible = true;
        }

        _scheduleSummaryTable.ShowScheduleInfo(schedule, null);

        _txtMoneyAndPrizesInfo.Text = schedule.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(true);
        // Schedules without seating settings show a placeholder instead of calling into
        // SeatingSettings.
        _txtSeatingInfo.Text = schedule.HasSeatingSettings ?
            schedule.SeatingSettings.GetFullInfoText() :
            "(No Seating Settings)";

        _scrollingInfoLayout.Visible = true;
        ResumeLayout();
    }

    async void DoDeleteSettings()
    {
        // Reports and stops when nothing is selected; the panel is not refreshed here, and the
        // button state follows through the ScheduleListChanged handler.
        if (!XLog.AssertNotNull(_scheduleListView.SelectedSchedule, "_scheduleListView.SelectedSchedule", nameof(DoDeleteSettings))) return;
        if (await XMessageBox.ShowMessageAsync("Delete '" + _scheduleListView.SelectedSchedule.Name + "' ?", "Delete Settings?",
            XMessageBoxButtons.OkCancel))
        {
            // The notice appears only when the manager reports the deletion succeeded; cancelling
            // the dialog does nothing.
            if (BlindsModel.ScheduleManager.DeleteSchedule(_scheduleListView.SelectedSchedule))
            {
                XPlatform.NotificationMessage("Settings Deleted");
            }
        }
    }

    async void DoReplaceSettings()
    {
        if (!XLog.AssertNotNull(_scheduleListView.SelectedSchedule, nameof(_scheduleListView.SelectedSchedule), nameof(DoReplaceSettings))) return;
        if (await XMessageBox.ShowMessageAsync("Replace these settings:\n\n\"" +
            _scheduleListView.SelectedSchedule.Name + "\"\n\n" +
            "with current tournament settings?", "Replace Settings?",
            XMessageBoxButtons.OkCancel))
        {
            // Copies the live settings into the selected entry before saving it, so the saved file
            // gets the new content; both notifications follow so model and list listeners see the
            // change, then the panel is redrawn.
            _scheduleListView.SelectedSchedule.CopyAllFrom(BlindsModel.BlindSchedule);
            BlindsModel.ScheduleManager.SaveCustomSchedule(_scheduleListView.SelectedSchedule);
            BlindsModel.NotifyScheduleInfoChanged();
            BlindsModel.ScheduleManager.NotifyScheduleInfoChanged();

            ShowTourney();

            XPlatform.NotificationMessage("Settings Saved");
        }
    }

    XBlindSchedule DoAddNewSettings(bool showConfirmationMessage = true)
    {
        // Saves a copy of the live schedule as a new entry.
        var schedule = BlindsModel.ScheduleManager.CopyScheduleAndSaveAsNew(BlindsModel.BlindSchedule);

        // Selecting the new entry while in the current view makes the selection handler switch to
        // the saved view.
        _scheduleListView.SelectedSchedule = schedule;
        // Copies the new entry back into the live schedule so the live settings match the saved
        // copy, including anything CopyScheduleAndSaveAsNew set on it, and then notifies and saves
        // the live schedule.
        BlindsModel.BlindSchedule.CopyAllFrom(schedule);
        BlindsModel.NotifyScheduleChanged();
        BlindsModel.NotifyScheduleInfoChanged();
        BlindsModel.ScheduleManager.NotifyScheduleInfoChanged();
        BlindsModel.SaveCurrentScheduleImmediately(true);

        // Shows the new entry in the panel and records it as the remembered entry.
        ShowSelectedTourneySettings();

        if (showConfirmationMessage)
        {
            XMessageBox.ShowMessage("New Tournament Settings added:\n\n\"" + schedule.Name + "\"", "Settings Added");
        }

        return schedule;
    }

    void BlindsModel_CustomScheduleLoaded()
    {
        // Clearing the selection leads the selection handler to switch to the current view;
        // forgetting the remembered entry stops the next saved view from selecting it again.
        _scheduleListView.SelectedSchedule = null;
        _previouslyViewedSchedule = null;
    }
}
