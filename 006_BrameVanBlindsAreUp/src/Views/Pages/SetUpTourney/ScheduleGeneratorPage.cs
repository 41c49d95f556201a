/*
 * Generates a blinds schedule from parameters held by the shared BlindsModel.ScheduleGenerator,
 * shows the result in a list, and with Save & Edit copies it into the live tournament and opens
 * the blinds schedule page. The constructor only shows a loading placeholder; the first
 * appearance, on a background thread, hooks the generator, has the UI thread build the list and
 * parameter views, and starts a first run. GenerateAsync puts the page in a working state, runs
 * CalculateSchedule on a background thread and fills the list back on the UI thread, with a flag
 * keeping a single run active. Any change to a generator property, or a starting stack or smallest
 * chip that differs from the live tournament, enables Generate and disables Save & Edit until the
 * next run.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney;

public class ScheduleGeneratorPage : XPageBaseView
{
    XTableLayoutView _pageLayout;
    XBlindListView _blindListView;

    XLinearLayoutView _parametersLayout;
    XCheckboxView _chkOverrideCurrentTournamentStack;
    XNumericUpDownInt _numericStartingStack;
    XCheckboxView _chkOverrideChipSet;
    XNumericUpDownInt _numericSmallestChip;

    XView _btnGenerate;
    XView _btnSaveAndEdit;

    /// <summary>
    /// Set during the first appearance; the parameter views bind to it, so they are built only
    /// after it is assigned.
    /// </summary>
    XScheduleGeneratorModel ScheduleGenerator;

    /// <summary>
    /// Set by GenerateAsync when a run starts and cleared at the end of its UI update; a request
    /// made while it is set is dropped rather than queued.
    /// </summary>
    XSafeFlag _flagGenerating = new();

    //-------------------------------------------------------
    // Create UI
    //-------------------------------------------------------

    public ScheduleGeneratorPage(XPageViewType id, XPagesViewModel viewModel) : base(id, viewModel)
    {
        Title = "Schedule Generator";

        //  layout
        _pageLayout = new XTableLayoutView(name: "MainLayout");
        // The list cell stays empty and the parameter cell shows a loading message until the first
        // appearance builds the real views.
        _pageLayout.SetCellView(0, 0, null);
        _pageLayout.SetCellView(0, 1, Theme2.LoadingMessage());
        _pageLayout.SetColumnWidths(2, 3);

        ContentView = _pageLayout;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();

        //  If it was just created, these will be updated in the background thread
        if (IsFirstAppearanceFinished)
        {
            UpdateNumericStartingStack();
            UpdateNumericSmallestChip();

            if (_btnGenerate.Enabled)
            {
                GenerateAsync();
            }
        }
    }

    protected override void OnFirstAppearanceBackgroundThread()
    {
        ScheduleGenerator = BlindsModel.ScheduleGenerator;
        ScheduleGenerator.PropertyChanged += ScheduleGenerator_PropertyChanged;

        // Waits for the UI thread so the list exists before GenerateAsync checks it below.
        XObject.RunOnUIThreadAndWait(CreateBlindsListView);

        Pause();

        XObject.RunOnUIThreadAndWait(CreateParametersView);

        GenerateAsync();
    }

    protected override void InitButtonBarButtons()
    {
        _btnSaveAndEdit = ButtonBar.AddButton("Save & Edit", SaveAndEdit);
        _btnGenerate = ButtonBar.AddButton("Generate", () =>
        {
            GenerateAsync();
        });
        // Both start disabled; a run enables Save & Edit when it yields a schedule, and Generate
        // is enabled again only by NeedToGenerate.
        _btnSaveAndEdit.Enabled = false;
        _btnGenerate.Enabled = false;
    }


    //--------------------------------------------------------------------------
    //  first appearance, UI thread
    //--------------------------------------------------------------------------

    void CreateBlindsListView()
    {
        _blindListView = new XBlindListView(name: "_blindListView");
        _blindListView.EnableItemSelection = false;
        _blindListView.UseScheduleLevelLengths = true;
        _pageLayout.SetCellView(row: 0, col: 0, _blindListView);
    }

    //--------------------------------------------------------------------------
    //  first appearance, UI thread
    //--------------------------------------------------------------------------

    void CreateParametersView()
    {
        _parametersLayout = new XLinearLayoutView();
        _parametersLayout.VerticalScrolling = true;

        InitStartingChipStack();
        InitSmallestChip();
        InitNumberOfPlayers();
        InitGameLength();
        InitLevelLength();
        InitSetFirstBigBlind();
        InitAntes();

        _parametersLayout.Add(Theme2.EndOfPageBorder(12));

        _pageLayout.SetCellView(row: 0, col: 1, _parametersLayout);
    }

    void InitStartingChipStack()
    {
        var heading = Theme2.Heading("Starting Stack");

        _chkOverrideCurrentTournamentStack = Theme2.Checkbox("Override stack size", false);
        _chkOverrideCurrentTournamentStack.Checked = false;

        // Range 0 to 10,000,000 in steps of 500, bound to the generator's StartingChipStack.
        _numericStartingStack = Theme2.NumericUpDownInt(0, 10000000, 500, ScheduleGenerator, nameof(ScheduleGenerator.StartingChipStack));

        _parametersLayout.Add(heading);
        _parametersLayout.Add(_chkOverrideCurrentTournamentStack);
        _parametersLayout.Add(_numericStartingStack);

        _chkOverrideCurrentTournamentStack.CheckedChanged += (s, e) =>
        {
            UpdateNumericStartingStack();
        };

        UpdateNumericStartingStack();
    }

    void UpdateNumericStartingStack()
    {
        if (!XLog.AssertNotNull(_numericStartingStack, nameof(_numericStartingStack), nameof(UpdateNumericStartingStack))) return;
        if (!XLog.AssertNotNull(_chkOverrideCurrentTournamentStack, nameof(_chkOverrideCurrentTournamentStack), nameof(UpdateNumericStartingStack))) return;

        // Compared before the value is reset, so unchecking with a stale override, for example
        // 20,000 against a live 10,000, asks for a new run and then shows 10,000.
        if (_numericStartingStack.Value != BlindsModel.BlindSchedule.ChipStacks.StartingStackSize)
        {
            NeedToGenerate();
        }

        // Without the override the control is locked to the live starting stack; with it, the
        // user's value is kept.
        if (_chkOverrideCurrentTournamentStack.Checked)
        {
            _numericStartingStack.Enabled = true;
        }
        else
        {
            _numericStartingStack.Enabled = false;
            _numericStartingStack.Value = BlindsModel.BlindSchedule.ChipStacks.StartingStackSize;
        }
    }

    void InitSmallestChip()
    {
        var heading = Theme2.HeadingDivider("Smallest Chip");

        _chkOverrideChipSet = Theme2.Checkbox("Override chip set", false);
        _chkOverrideChipSet.Checked = false;

        _numericSmallestChip = Theme2.NumericUpDownInt(XBlindLists.SmallestChipValues, ScheduleGenerator, nameof(ScheduleGenerator.SmallestChip));

        _parametersLayout.Add(heading);
        _parametersLayout.Add(_chkOverrideChipSet);
        _parametersLayout.Add(_numericSmallestChip);

        UpdateNumericSmallestChip();
        _chkOverrideChipSet.CheckedChanged += (s, e) =>
        {
            UpdateNumericSmallestChip();
        };
    }

    void UpdateNumericSmallestChip()
    {
        // Returns quietly while the views are not built, as this can be reached before
        // CreateParametersView has run.
        if (_numericSmallestChip == null || _chkOverrideChipSet == null) return;

        // The smallest chip selected in the live chip list, which the control is compared with and
        // locked to when the override is off.
        int actualSmallestChip = BlindsModel.ChipList.SmallestSelectedChipValue(25);

        if (_numericSmallestChip.Value != actualSmallestChip)
        {
            NeedToGenerate();
        }

        if (_chkOverrideChipSet.Checked)
        {
            _numericSmallestChip.Enabled = true;
        }
        else
        {
            _numericSmallestChip.Enabled = false;
            _numericSmallestChip.Value = actualSmallestChip;
        }
    }

    void InitNumberOfPlayers()
    {
        _parametersLayout.Add(Theme2.HeadingDivider("Number of Players"));
        _parametersLayout.Add(Theme2.NumericUpDownInt(2, 1000, 1, ScheduleGenerator, nameof(ScheduleGenerator.NumberOfPlayers)));
    }

    void InitGameLength()
    {
        _parametersLayout.Add(Theme2.HeadingDivider("Game Length (hours)"));
        _parametersLayout.Add(Theme2.NumericUpDownInt(1, 99, 1, ScheduleGenerator, nameof(ScheduleGenerator.TournamentLength)));
    }

    void InitLevelLength()
    {
        _parametersLayout.Add(Theme2.HeadingDivider("Level Length (minutes)"));
        _parametersLayout.Add(Theme2.NumericUpDownInt(XBlindLists.LevelLengths, ScheduleGenerator, nameof(ScheduleGenerator.LevelLength)));
    }

    void InitSetFirstBigBlind()
    {
        var headingDivider = Theme2.CheckboxHeadingDivider("Set First Big Blind");
        // The checkbox heading and the enabling of the value control share OverrideFirstBigBlind,
        // so the first big blind is editable only while the override is on.
        headingDivider.BindToSource("Checked", ScheduleGenerator, nameof(ScheduleGenerator.OverrideFirstBigBlind));

        var numeric = Theme2.NumericUpDownInt(XBlindLists.FirstBigBlindValues, ScheduleGenerator, nameof(ScheduleGenerator.FirstBigBlind));
        numeric.BindToSource("Enabled", ScheduleGenerator, nameof(ScheduleGenerator.OverrideFirstBigBlind));

        _parametersLayout.Add(headingDivider);
        _parametersLayout.Add(numeric);
    }

    void InitAntes()
    {
        var headingDivider = Theme2.CheckboxHeadingDivider("Antes");
        // Same pattern: Big Blind Antes can be changed only while Antes is checked.
        headingDivider.BindToSource("Checked", ScheduleGenerator, nameof(ScheduleGenerator.Antes));

        var checkbox = Theme2.Checkbox("Big Blind Antes", ScheduleGenerator, nameof(ScheduleGenerator.BigBlindAnte));
        checkbox.BindToSource("Enabled", ScheduleGenerator, nameof(ScheduleGenerator.Antes));

        _parametersLayout.Add(headingDivider);
        _parametersLayout.Add(checkbox);
    }


    //--------------------------------------------------------------------------
    //  background thread
    //--------------------------------------------------------------------------

    public void GenerateAsync()
    {
        if (!XLog.AssertNotNull(_blindListView, nameof(_blindListView), nameof(GenerateAsync))) return;
        if (!XLog.AssertNotNull(_parametersLayout, nameof(_parametersLayout), nameof(GenerateAsync))) return;

        // AssignTrue fails when a run is already active, so overlapping requests end here.
        if (!_flagGenerating.AssignTrue())
        {
            //  Already running
            return;
        }

        // Waits for the UI so the list shows its working state and the controls are disabled
        // before the background work starts.
        XObject.RunOnUIThreadAndWait(() =>
        {
            _blindListView.NormalItemBackColor = System.Drawing.Color.LightGray;
            _blindListView.EmptyListMessage = "\nWorking...";
            // The list's default level length follows the live tournament's level minutes.
            _blindListView!.DefaultLevelLength = BlindsModel.LevelMinutes;

            EnableParametersView(false);

            _btnSaveAndEdit.Enabled = false;
            _btnGenerate.Enabled = false;
        });

        XObject.PostToBackgroundThread(() =>
        {
            var schedule = ScheduleGenerator.CalculateSchedule();

            // The generated schedule copies the live schedule's display formats so chip values
            // look the same as in the tournament. Parameters the generator refuses give no schedule.
            if (schedule != null)
            {
                schedule.FormatChipValuesAsCurrency = BlindsModel.BlindSchedule.FormatChipValuesAsCurrency;
                schedule.FormatChipValuesAs100ths = BlindsModel.BlindSchedule.FormatChipValuesAs100ths;
            }

            XObject.RunOnUIThread(() =>
            {
                SuspendLayout();

                _blindListView.NormalItemBackColor = _blindListView.DefaultNormalItemBackColor;
                // With no schedule the list shows the generator's error message; a schedule with
                // no levels shows "No Levels!".
                _blindListView.EmptyListMessage = schedule == null ? "\n" + ScheduleGenerator.ErrorMessage : "\nNo Levels!";
                _blindListView.Schedule = null;
                _blindListView.Schedule = schedule;
                _blindListView.SetGrayLevels(ScheduleGenerator.TargetNumberOfLevels + 1);
                EnableParametersView(true);
                // Generate stays disabled after a run and comes back only through NeedToGenerate.
                // Without a schedule there is nothing to save.
                _btnSaveAndEdit.Enabled = schedule != null;

                ResumeLayout();
                // Cleared last, on the UI thread, so a new run cannot start while this update is
                // still writing to the views.
                _flagGenerating.AssignFalse();
            });
        });
    }

    void EnableParametersView(bool enable)
    {
        if (_parametersLayout == null) return;
        _parametersLayout.Enabled = enable;
    }

    void SaveAndEdit()
    {
        // With the override on, the chosen stack is written to the live starting, rebuy and add-on
        // stack sizes before the generated schedule is copied in.
        if (_chkOverrideCurrentTournamentStack.Checked)
        {
            BlindsModel.BlindSchedule.ChipStacks.StartingStackSize = _numericStartingStack.Value;
            BlindsModel.BlindSchedule.ChipStacks.RebuyStackSize = _numericStartingStack.Value;
            BlindsModel.BlindSchedule.ChipStacks.AddOnStackSize = _numericStartingStack.Value;
        }

        // Save & Edit is enabled only after a run that produced a schedule, so the list holds a
        // generated schedule here; it is copied into the live tournament, saved, and the blinds
        // schedule page is opened.
        BlindsModel.CopyScheduleAndNotify(_blindListView.Schedule);
        BlindsModel.SaveCurrentSchedule();
        ControlsViewModel.CurrentPage = XPageViewType.BlindsSchedule;
    }

    void ScheduleGenerator_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        NeedToGenerate();
    }

    /// <summary>
    /// Save &amp; Edit is disabled so a list that no longer matches the parameters cannot be saved
    /// before a new run.
    /// </summary>
    void NeedToGenerate()
    {
        _btnGenerate.Enabled = true;
        _btnSaveAndEdit.Enabled = false;
    }
}
