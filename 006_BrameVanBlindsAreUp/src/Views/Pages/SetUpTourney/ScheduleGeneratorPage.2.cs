/*
 * Lets the user set the parameters for generating a blind schedule, shows the generated schedule
 * next to them and saves it as the current schedule. The schedule list sits in the left cell and
 * the parameter controls, bound to the generator's properties, in the right cell. On first
 * appearance the views are built and a first schedule is generated. After that, any parameter
 * change calls NeedToGenerate, which enables Generate and disables Save & Edit. GenerateAsync
 * disables the controls, computes the schedule on a background thread, shows it on the UI thread
 * and finally clears _flagGenerating, which blocks overlapping runs.
 */
using System.Drawing;
using System.Timers;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
  public partial class ScheduleGeneratorPage : XPageBaseView
  {
		/// <summary>
		/// The right cell shows a loading message and the left cell stays empty until the
		/// first-appearance code replaces both with the real views.
		/// </summary>
		public ScheduleGeneratorPage (ViewModels.XPagesViewModel controlsViewModel) : base ("ScheduleGeneratorView2", controlsViewModel)
    {
      _flagGenerating = new XSafeFlag ();
      Title = "Schedule Generator";
      _pageLayout = new XTableLayoutView("MainLayout");

      _pageLayout.SetCellView(0, 0, null);
      _pageLayout.SetCellView(0, 1, Theme2.LoadingMessage());
      _pageLayout.SetColumnWidths(new float[] { 2, 3 });
      ContentView = _pageLayout;
    }

    /// <summary>
    /// The first appearance is handled by OnFirstAppearanceBackgroundThread. On later visits the
    /// starting stack and smallest chip are re-read from the tournament, which may have changed
    /// elsewhere, and a new schedule is generated at once if a difference enabled Generate.
    /// </summary>
    public override void OnAppearing ()
    {
      base.OnAppearing ();
      if (IsFirstAppearanceFinished)
      {
        UpdateNumericStartingStack ();
        UpdateNumericSmallestChip ();
        if (_btnGenerate.Enabled)
        {
          GenerateAsync ();
        }
      }
    }

    /// <summary>
    /// Runs off the UI thread, so each view is built through RunOnUIThreadAndWait. The list must
    /// exist before GenerateAsync, whose null checks would otherwise stop it.
    /// </summary>
    protected override void OnFirstAppearanceBackgroundThread ()
    {
      ScheduleGenerator = BlindsModel.ScheduleGenerator;
      ScheduleGenerator.PropertyChanged += ScheduleGenerator_PropertyChanged;

      XObject.RunOnUIThreadAndWait(CreateBlindsListView);
      Pause ();
      XObject.RunOnUIThreadAndWait(CreateParametersView);
      GenerateAsync();
    }

    /// <summary>
    /// Both buttons start disabled: NeedToGenerate enables Generate, and a generation that yields a
    /// schedule enables Save &amp; Edit.
    /// </summary>
    protected override void InitButtonBarButtons()
    {
      _btnSaveAndEdit = ButtonBar.AddButton ("Save & Edit", SaveAndEdit);
      _btnGenerate = ButtonBar.AddButton("Generate", () => GenerateAsync());

      _btnSaveAndEdit.Enabled = false;
      _btnGenerate.Enabled = false;
    }

    void CreateBlindsListView()
    {
      _blindListView = new XBlindListView ("_blindListView");
      _blindListView.EnableItemSelection = false;
      _blindListView.UseScheduleLevelLengths = true;      
      _pageLayout.SetCellView (0, 0, _blindListView);
    }

    /// <summary>
    /// The order of the Init calls sets the order of the controls down the page, and the finished
    /// layout replaces the loading message.
    /// </summary>
    void CreateParametersView()
    {
      _parametersLayout = new XLinearLayoutView();
      _parametersLayout.VerticalScrolling = true;

      InitStartingChipStack ();
      InitSmallestChip ();
      InitNumberOfPlayers ();
      InitGameLength ();
      InitLevelLength ();
      InitSetFirstBigBlind ();
      InitAntes ();      

      _parametersLayout.Add (Theme2.EndOfPageBorder ());
      _pageLayout.SetCellView (0, 1, _parametersLayout);
    }

    void InitStartingChipStack()
    {
      XTextView textStartingStack = Theme2.Heading ("Starting Stack");

      _chkOverrideCurrentTournamentStack = Theme2.Checkbox("Override stack size");
      _chkOverrideCurrentTournamentStack.Checked = false;
      // Accepts 0 to 10,000,000 in steps of 500 and is bound to the generator's StartingChipStack.
      _numericStartingStack = Theme2.NumericUpDownInt (0, 10000000, 500, ScheduleGenerator, "StartingChipStack");

      _parametersLayout.Add (textStartingStack);
      _parametersLayout.Add (_chkOverrideCurrentTournamentStack);
      _parametersLayout.Add (_numericStartingStack);

      _chkOverrideCurrentTournamentStack.CheckedChanged += (s, e) => UpdateNumericStartingStack ();

      UpdateNumericStartingStack ();
    }

    /// <summary>
    /// The comparison runs before the reset below, so a mismatch still flags regeneration when the
    /// value is forced back. For example, with a tournament stack of 20000 and the control at 25000
    /// and override off, Generate is enabled and the control is disabled and set back to 20000.
    /// </summary>
    void UpdateNumericStartingStack()
    {
      if (!XLog.AssertNotNull(_numericStartingStack, "_numericStartingStack"))
      {
        return;
      }

      if (!XLog.AssertNotNull (_chkOverrideCurrentTournamentStack, "_chkOverrideCurrentTournamentStack"))
      {
        return;
      }

      if (_numericStartingStack.Value != BlindsModel.BlindSchedule.ChipStacks.StartingStackSize)
      {
        NeedToGenerate ();
      }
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

    void InitSmallestChip ()
    {
      XTextView textSmallestChip = Theme2.HeadingDivider ("Smallest Chip");
      _chkOverrideChipSet = Theme2.Checkbox ("Override chip set");
      _chkOverrideChipSet.Checked = false;
      // Values come from the fixed SmallestChipValues list rather than a min/max range.
      _numericSmallestChip = Theme2.NumericUpDownInt (Models.XBlindLists.SmallestChipValues, ScheduleGenerator, "SmallestChip");

      _parametersLayout.Add (textSmallestChip);
      _parametersLayout.Add (_chkOverrideChipSet);
      _parametersLayout.Add (_numericSmallestChip);

      UpdateNumericSmallestChip ();
      _chkOverrideChipSet.CheckedChanged += (s, e) => UpdateNumericSmallestChip ();
    }

    /// <summary>
    /// Same pattern as UpdateNumericStartingStack, but it uses the smallest selected chip from the
    /// chip list and returns silently when the controls are not built yet.
    /// </summary>
    void UpdateNumericSmallestChip()
    {
      if (_numericSmallestChip == null || _chkOverrideChipSet == null)
      {
        return;
      }

      int smallestChipValue = BlindsModel.ChipList.SmallestSelectedChipValue();
      if (_numericSmallestChip.Value != smallestChipValue)
      {
        NeedToGenerate ();
      }
      if (_chkOverrideChipSet.Checked)
      {
        _numericSmallestChip.Enabled = true;
      }
      else
      {
        _numericSmallestChip.Enabled = false;
        _numericSmallestChip.Value = smallestChipValue;
      }
    }

    void InitNumberOfPlayers()
    {
      _parametersLayout.Add(Theme2.HeadingDivider("Number of Players"));
      // Allows 2 to 1000 players.
      _parametersLayout.Add(Theme2.NumericUpDownInt(2, 1000, 1, ScheduleGenerator, "NumberOfPlayers"));
    }

    void InitGameLength()
    {
      _parametersLayout.Add(Theme2.HeadingDivider("Game Length (hours)"));
      _parametersLayout.Add(Theme2.NumericUpDownInt(1, 99, 1, ScheduleGenerator, "TournamentLength"));
    }

    void InitLevelLength()
    {
      _parametersLayout.Add(Theme2.HeadingDivider("Level Length (minutes)"));
      _parametersLayout.Add(Theme2.NumericUpDownInt(Models.XBlindLists.LevelLengths, ScheduleGenerator, "LevelLength"));
    }

    void InitSetFirstBigBlind()
    {
      // The checkbox writes OverrideFirstBigBlind and the numeric control's Enabled follows it, so
      // the first big blind can be edited only while the box is ticked.
      XCheckboxView chkSetFirstBigBlind = Theme2.CheckboxHeadingDivider("Set First Big Blind");
      chkSetFirstBigBlind.BindToSource("Checked", ScheduleGenerator, "OverrideFirstBigBlind");

      var numericFirstBigBlind = Theme2.NumericUpDownInt(Models.XBlindLists.FirstBigBlindValues, ScheduleGenerator, "FirstBigBlind");
      numericFirstBigBlind.BindToSource("Enabled", ScheduleGenerator, "OverrideFirstBigBlind");

      _parametersLayout.Add(chkSetFirstBigBlind);
      _parametersLayout.Add(numericFirstBigBlind);
    }

    void InitAntes()
    {
      // Same binding pattern: Big Blind Antes can be changed only while Antes is ticked.
      XCheckboxView chkAntes = Theme2.CheckboxHeadingDivider("Antes");
      chkAntes.BindToSource("Checked", ScheduleGenerator, "Antes");

      XCheckboxView chkAntesForBigBlind = Theme2.Checkbox("Big Blind Antes", ScheduleGenerator, "BigBlindAnte");
      chkAntesForBigBlind.BindToSource("Enabled", ScheduleGenerator, "Antes");

      _parametersLayout.Add(chkAntes);
      _parametersLayout.Add(chkAntesForBigBlind);
    }

    /// <summary>
    /// Returns at once and does its work across threads. A second call while a run is in progress
    /// returns without generating, because the flag cannot be set again.
    /// </summary>
    public void GenerateAsync()
    {
      if (!XLog.AssertNotNull(_blindListView, "_blindListView"))
      {
        return;
      }
      if (!XLog.AssertNotNull(_parametersLayout, "_parametersLayout"))
      {
        return;
      }
      if (!_flagGenerating.AssignTrue())
      {
        return;
      }

      // Waits so that the controls are disabled before the background calculation starts reading
      // the generator.
      XObject.RunOnUIThreadAndWait(() =>
      {
        _blindListView.NormalItemBackColor = Color.LightGray;
        _blindListView.EmptyListMessage = "\nWorking...";
        _blindListView.DefaultLevelLength = BlindsModel.LevelMinutes;
        
        EnableParametersView (false);
        _btnSaveAndEdit.Enabled = false;
        _btnGenerate.Enabled = false;
      });

      XObject.PostToBackgroundThread(() =>
      {
        var schedule = ScheduleGenerator.CalculateSchedule();
        // The generated schedule copies the current schedule's display formatting, so its values
        // display the way the saved schedule will. Parameters the generator refuses give no schedule.
        if (schedule != null)
        {
            schedule.FormatChipValuesAsCurrency = BlindsModel.BlindSchedule.FormatChipValuesAsCurrency;
            schedule.FormatChipValuesAs100ths = BlindsModel.BlindSchedule.FormatChipValuesAs100ths;
        }

        XObject.RunOnUIThread(() =>
       {
         SuspendLayout ();
         _blindListView.NormalItemBackColor = _blindListView.DefaultNormalItemBackColor;
         // A null schedule means the generator refused its parameters, so its ErrorMessage is
         // shown. An empty schedule shows "No Levels!".
         _blindListView.EmptyListMessage = schedule == null ? "\n" + ScheduleGenerator.ErrorMessage : "\nNo Levels!";
         _blindListView.Schedule = null;
         _blindListView.Schedule = schedule;
         _blindListView.SetGrayLevels (ScheduleGenerator.TargetNumberOfLevels + 1);

         EnableParametersView (true);
         // Without a schedule there is nothing to save.
         _btnSaveAndEdit.Enabled = schedule != null;
         ResumeLayout ();
         // Cleared last, after the results are shown, so another run cannot start midway. Generate
         // stays disabled until a parameter changes again.
         _flagGenerating.AssignFalse ();
       });
      });
    }

    void EnableParametersView(bool enable)
    {
      if (_parametersLayout == null)
      {
        return;
      }
      _parametersLayout.Enabled = enable;
    }

    /// <summary>
    /// With override on, the starting, rebuy and add-on stacks all take the page's starting-stack
    /// value. The displayed schedule is then copied into the model and saved, and the page moves to
    /// the blinds schedule.
    /// </summary>
    void SaveAndEdit()
    {
      if (_chkOverrideCurrentTournamentStack.Checked)
      {
        BlindsModel.BlindSchedule.ChipStacks.StartingStackSize = _numericStartingStack.Value;
        BlindsModel.BlindSchedule.ChipStacks.RebuyStackSize = _numericStartingStack.Value;
        BlindsModel.BlindSchedule.ChipStacks.AddOnStackSize = _numericStartingStack.Value;
      }

      BlindsModel.CopyScheduleAndNotify(_blindListView.Schedule);
      BlindsModel.SaveCurrentSchedule (false, true);
      ControlsViewModel.CurrentPage = ViewModels.XPageViewType.BlindsSchedule;
    }

    /// <summary>
    /// Any generator property change counts, whichever property it is.
    /// </summary>
    private void ScheduleGenerator_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {      
      NeedToGenerate ();
    }

    /// <summary>
    /// Save &amp; Edit is disabled because the list still shows a schedule built from the old
    /// parameters.
    /// </summary>
    void NeedToGenerate()
    {
      _btnGenerate.Enabled = true;
      _btnSaveAndEdit.Enabled = false;
    }
  }
}
