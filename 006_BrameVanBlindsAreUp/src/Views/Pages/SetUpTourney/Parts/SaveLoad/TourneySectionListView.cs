/*
 * Builds a list of tournament schedule sections that the user can tick to pick which parts of a
 * schedule to take. Each section pairs a checkbox, bound to a flag on the SettingsSelection model,
 * with a text or summary view of that part of the schedule. The constructor builds every section
 * once, in a fixed order. ShowSchedule then fills the sections from an XBlindSchedule, hides those
 * with no data, and restyles the dividers so that only the first visible checkbox has none. The
 * display and alarm sections exist only when the selection model is a SettingsSelectionImport, and
 * ShowSchedule must not run before construction has finished.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;

public class TourneySectionListView : XLinearLayoutView
{
    //---------------------------------------------------------------------------------------

    SettingsSelection _settingsSelection;
    /// <summary>
    /// Same object as _settingsSelection, or null when the model is a plain SettingsSelection;
    /// whether it is null decides if the display and alarm sections are built and updated.
    /// </summary>
    SettingsSelectionImport _importSettingsSelection;

    /// <summary>
    /// Stays null when tournament info is not optional, because that layout uses plain headings
    /// instead of a checkbox.
    /// </summary>
    XCheckboxView _chkTourneyNameDescription;
    XTextView _txtTourneyTitle;
    XTextView _txtTourneyDescription;

    /// <summary>
    /// Each section layout holds its checkbox and its summary, so one Visible switch hides both
    /// together.
    /// </summary>
    XLinearLayoutView _sectionChipStacks;
    XCheckboxView _chkChipStacks;
    XTextView _txtChipStacksInfo;

    XLinearLayoutView _sectionChipList;
    XCheckboxView _chkChipList;
    XChipsDisplaySummaryView _chipListSummaryView;

    XLinearLayoutView _sectionBlindLevels;
    XCheckboxView _chkLoadBlindsSchedule;
    ScheduleSummaryTable _scheduleSummaryTable;

    XLinearLayoutView _sectionMoneyAndPrizes;
    XCheckboxView _chkLoadMoneyAndPrizes;
    XTextView _txtMoneyAndPrizesInfo;

    XLinearLayoutView _sectionSeating;
    XCheckboxView _chkLoadSeating;
    XTextView _txtSeatingInfo;

    XLinearLayoutView _sectionDisplaySettings;
    XCheckboxView _chkLoadDisplaySettings;
    XTextView _txtDisplaySettingsInfo;

    XLinearLayoutView _sectionAlarmSettings;
    XCheckboxView _chkLoadAlarmSettings;
    XTextView _txtAlarmSettingsInfo;

    //---------------------------------------------------------------------------------------

    public TourneySectionListView(SettingsSelection selectionModel)
    {
        _settingsSelection = selectionModel;
        // The as cast yields null rather than throwing when the model is not the import subtype.
        _importSettingsSelection = selectionModel as SettingsSelectionImport;

        WidthFillParent = true;
        // The order of the calls in AddSections is the order the sections appear on screen, and
        // also the order in which ShowSchedule picks the first visible checkbox.
        AddSections();
    }

    //---------------------------------------------------------------------------------------

    void AddSections()
    {
        AddSection_TourneyInfo();
        AddSection_ChipStacks();
        AddSection_ChipList();
        AddSection_BlindsSchedule();
        AddSection_MoneyAndPrizes();
        AddSection_Seating();

        // Uses the same null test as ShowSchedule, so the display and alarm fields exist whenever
        // their update methods run.
        if (_importSettingsSelection != null)
        {
            AddSection_DisplaySettings();
            AddSection_AlarmSettings();
        }
    }

    //---------------------------------------------------------------------------------------

    public void ShowSchedule(XBlindSchedule schedule)
    {
        // When the assert returns false, the method returns before SuspendLayout and leaves every
        // section as it was.
        if (!XLog.AssertNotNull(schedule, nameof(schedule), nameof(ShowSchedule))) return;

        // Paired with ResumeLayout at the end; any new early return added between the two calls
        // would leave layout suspended.
        SuspendLayout();

        UpdateSection_TourneyInfo(schedule);
        UpdateSection_ChipStacks(schedule);
        UpdateSection_ChipList(schedule);
        UpdateSection_BlindsSchedule(schedule);
        UpdateSection_MoneyAndPrizes(schedule);
        UpdateSection_Seating(schedule);

        if (_importSettingsSelection != null)
        {
            UpdateSection_DisplaySettings(schedule);
            UpdateSection_AlarmSettings(schedule);
        }

        // Captured by the local function below, so it stays true until the first visible checkbox
        // in walk order has been styled.
        bool firstCheckbox = true;

        void ApplyRemoveDivider(XCheckboxView checkboxView)
        {
            // For example, if the schedule has no name and has chip stacks, the Chip Stacks
            // checkbox loses its divider and gets top margin 0, while every later visible checkbox
            // gets a light divider and top margin 12.
            if (firstCheckbox)
            {
                Theme2.RemoveDivider(checkboxView);
                checkboxView.Margins = checkboxView.Margins.WithTopSetTo(0);
                firstCheckbox = false;
            }
            else
            {
                Theme2.ApplyLightDivider(checkboxView);
                checkboxView.Margins = checkboxView.Margins.WithTopSetTo(12);
            }
        }

        // Must run after the update calls, since it relies on the Visible flags they set. It walks
        // direct children and one level into layouts, which covers the Tournament Info checkbox
        // added straight to this view and the checkboxes inside sections.
        foreach (var iv in ChildViews)
        {
            if (iv.Visible)
            {
                if (iv is XLayoutView layout)
                {
                    foreach (var iv2 in layout.ChildViews)
                    {
                        // The checkbox's own Visible flag is tested as well, because the blinds
                        // section hides its checkbox while the section layout itself stays
                        // visible.
                        if (iv2.Visible)
                        {
                            if (iv2 is XCheckboxView checkboxView) ApplyRemoveDivider(checkboxView);
                        }
                    }
                }
                else if (iv is XCheckboxView checkboxView)
                {
                    ApplyRemoveDivider(checkboxView);
                }
            }
        }

        ResumeLayout();
    }

    //---------------------------------------------------------------------------------------

    void AddSection_TourneyInfo()
    {
        _txtTourneyTitle = Theme2.Text(null);
        _txtTourneyDescription = Theme2.Text(null);

        // In this mode the title and description get fixed headings, and there is no checkbox
        // whose Visible flag could be toggled later.
        if (_settingsSelection.TourneyInfoNotOptional)
        {
            // When tournament info is not optional there is no checkbox bound to this flag, so it
            // is set to true here and nothing else on this view changes it.
            _settingsSelection.TournamentInfoSelected = true;

            Add(Theme2.Heading("Title"));
            Add(_txtTourneyTitle);
            Add(Theme2.Heading("Description"));
            Add(_txtTourneyDescription);
        }
        else
        {
            // Added directly to this view rather than into a section layout, so the divider walk
            // finds it at the top level.
            _chkTourneyNameDescription = NewCheckboxHeadingDivider("Tournament Info", nameof(SettingsSelection.TournamentInfoSelected));
            Add(_chkTourneyNameDescription);
            Add(_txtTourneyTitle);
            Add(_txtTourneyDescription);
        }
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_TourneyInfo(XBlindSchedule schedule)
    {
        // The whole block is hidden only when a checkbox exists and the schedule has no name. When
        // the info is not optional, the block shows even without a name.
        if (!_settingsSelection.TourneyInfoNotOptional && !schedule.HasName)
        {
            _chkTourneyNameDescription.Visible = false;
            _txtTourneyTitle.Visible = false;
            _txtTourneyDescription.Visible = false;
        }
        else
        {
            // Null check needed because the checkbox is only created in the optional layout.
            if (_chkTourneyNameDescription != null) _chkTourneyNameDescription.Visible = true;
            _txtTourneyTitle.Visible = true;
            _txtTourneyDescription.Visible = true;

            _txtTourneyTitle.Text = schedule.Name;
            _txtTourneyDescription.Text = schedule.Description;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_ChipStacks()
    {
        _chkChipStacks = NewCheckboxHeadingDivider("Chip Stacks", nameof(SettingsSelection.ChipStacksSelected));
        _txtChipStacksInfo = Theme2.Text(null);

        _sectionChipStacks = Theme2.SectionLayout();
        _sectionChipStacks.Add(_chkChipStacks);
        _sectionChipStacks.Add(_txtChipStacksInfo);

        Add(_sectionChipStacks);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_ChipStacks(XBlindSchedule schedule)
    {
        // Visibility is decided only by HasChipStacks; when the section is hidden, the old info
        // text is left in place.
        if (schedule.HasChipStacks)
        {
            _sectionChipStacks.Visible = true;
            _txtChipStacksInfo.Text = schedule.GetChipStacksInfoString();
        }
        else
        {
            _sectionChipStacks.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_ChipList()
    {
        _chkChipList = NewCheckboxHeadingDivider("Chip Set", nameof(SettingsSelection.ChipListSelected));
        _chipListSummaryView = new();

        _sectionChipList = Theme2.SectionLayout();
        _sectionChipList.Add(_chkChipList);
        _sectionChipList.Add(_chipListSummaryView);

        Add(_sectionChipList);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_ChipList(XBlindSchedule schedule)
    {
        if (schedule.HasNonEmptyChipList)
        {
            _sectionChipList.Visible = true;
            // The summary view is given the whole schedule instead of a prepared string.
            _chipListSummaryView.BlindSchedule = schedule;
        }
        else
        {
            _sectionChipList.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_BlindsSchedule()
    {
        _chkLoadBlindsSchedule = NewCheckboxHeadingDivider("Blinds Schedule", nameof(SettingsSelection.BlindsScheduleSelected));
        _scheduleSummaryTable = new();

        _sectionBlindLevels = Theme2.SectionLayout();
        _sectionBlindLevels.Add(_chkLoadBlindsSchedule);
        _sectionBlindLevels.Add(_scheduleSummaryTable);

        Add(_sectionBlindLevels);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_BlindsSchedule(XBlindSchedule schedule)
    {
        // Unlike the other sections, this one hides its checkbox and table instead of the section
        // layout. ShowScheduleInfo fills the table before it is made visible.
        if (schedule.HasAnyBlindLevels)
        {
            _scheduleSummaryTable.ShowScheduleInfo(schedule);
            _chkLoadBlindsSchedule.Visible = true;
            _scheduleSummaryTable.Visible = true;
        }
        else
        {
            _chkLoadBlindsSchedule.Visible = false;
            _scheduleSummaryTable.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_MoneyAndPrizes()
    {
        _chkLoadMoneyAndPrizes = NewCheckboxHeadingDivider("Money and Prizes", nameof(SettingsSelection.MoneyAndPrizesSelected));
        _txtMoneyAndPrizesInfo = Theme2.Text(null);

        _sectionMoneyAndPrizes = Theme2.SectionLayout();
        _sectionMoneyAndPrizes.Add(_chkLoadMoneyAndPrizes);
        _sectionMoneyAndPrizes.Add(_txtMoneyAndPrizesInfo);

        Add(_sectionMoneyAndPrizes);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_MoneyAndPrizes(XBlindSchedule schedule)
    {
        // PayoutCalculatorModel is read only when HasPayCalc is true.
        if (schedule.HasPayCalc)
        {
            _sectionMoneyAndPrizes.Visible = true;
            _txtMoneyAndPrizesInfo.Text = schedule.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(true);
        }
        else
        {
            _sectionMoneyAndPrizes.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_Seating()
    {
        _chkLoadSeating = NewCheckboxHeadingDivider("Seating", nameof(SettingsSelection.SeatingSelected));
        _txtSeatingInfo = Theme2.Text(null);

        _sectionSeating = Theme2.SectionLayout();
        _sectionSeating.Add(_chkLoadSeating);
        _sectionSeating.Add(_txtSeatingInfo);

        Add(_sectionSeating);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_Seating(XBlindSchedule schedule)
    {
        // SeatingSettings is read only when HasSeatingSettings is true.
        if (schedule.HasSeatingSettings)
        {
            _sectionSeating.Visible = true;
            _txtSeatingInfo.Text = schedule.SeatingSettings.GetFullInfoText();
        }
        else
        {
            _sectionSeating.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_DisplaySettings()
    {
        _chkLoadDisplaySettings = NewCheckboxHeadingDivider("Display Settings", nameof(SettingsSelectionImport.DisplaySettingsSelected));
        _txtDisplaySettingsInfo = Theme2.Text(null);

        _sectionDisplaySettings = Theme2.SectionLayout();
        _sectionDisplaySettings.Add(_chkLoadDisplaySettings);
        _sectionDisplaySettings.Add(_txtDisplaySettingsInfo);

        Add(_sectionDisplaySettings);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_DisplaySettings(XBlindSchedule schedule)
    {
        // Builds on AddSections running AddSection_DisplaySettings under the same import test, so
        // this guard catches a call made without the section being built.
        if (!XLog.AssertNotNull(_sectionDisplaySettings, nameof(_sectionDisplaySettings), nameof(UpdateSection_DisplaySettings)))
        {
            return;
        }

        // HasModelSettings is tested first, so ModelSettings is only dereferenced when present,
        // thanks to the short-circuit &&.
        if (schedule.HasModelSettings && schedule.ModelSettings.HasAnyDisplaySettings)
        {
            _txtDisplaySettingsInfo.Text = schedule.ModelSettings.DisplaySettingsSummary();
            _sectionDisplaySettings.Visible = true;
        }
        else
        {
            _sectionDisplaySettings.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    void AddSection_AlarmSettings()
    {
        _chkLoadAlarmSettings = NewCheckboxHeadingDivider("Alarm Settings", nameof(SettingsSelectionImport.AlarmSettingsSelected));
        _txtAlarmSettingsInfo = Theme2.Text(null);

        _sectionAlarmSettings = Theme2.SectionLayout();
        _sectionAlarmSettings.Add(_chkLoadAlarmSettings);
        _sectionAlarmSettings.Add(_txtAlarmSettingsInfo);

        Add(_sectionAlarmSettings);
    }

    //---------------------------------------------------------------------------------------

    void UpdateSection_AlarmSettings(XBlindSchedule schedule)
    {
        // Same guard as the display section, protecting against a call when the alarm section was
        // never built.
        if (!XLog.AssertNotNull(_sectionAlarmSettings, nameof(_sectionAlarmSettings), nameof(UpdateSection_AlarmSettings)))
        {
            return;
        }

        // Same two-step test as the display section, short-circuited so ModelSettings is only read
        // when present.
        if (schedule.HasModelSettings && schedule.ModelSettings.HasAnyAlarmSettings)
        {
            _txtAlarmSettingsInfo.Text = schedule.ModelSettings.AlarmSettingsSummary();
            _sectionAlarmSettings.Visible = true;
        }
        else
        {
            _sectionAlarmSettings.Visible = false;
        }
    }

    //---------------------------------------------------------------------------------------

    XCheckboxView NewCheckboxHeadingDivider(string p_text, string p_sourcePropertyName)
    {
        // Shared by every section, so all checkboxes get the same heading style and a binding to
        // the selection model.
        var checkboxView = Theme2.CheckboxHeading(p_text);
        // Ties the checkbox's Checked property to the named property on _settingsSelection.
        // Callers pass nameof values, so renaming a model property keeps this string in step.
        checkboxView.BindToSource("Checked", _settingsSelection, p_sourcePropertyName);
        return checkboxView;
    }

    //---------------------------------------------------------------------------------------
}
