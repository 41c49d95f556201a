/*
 * Lets the user set tournament parameters and generate a blind schedule from them. The constructor
 * first restores the generator model from app settings, then builds spinners and checkboxes seeded
 * from it, and only after that attaches the change handlers. Each handler writes one value back
 * into the model and calls SettingsChanged, which re-enables Generate and saves state at once.
 * Generate asks the model for a schedule, shows it in the blind list and disables the Generate
 * button until the next change. Save & Edit stores the displayed schedule in the blinds model and
 * switches to the schedule editor. OK saves state and navigates back.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ToolViews
{
    public partial class XScheduleGeneratorView : XTableLayoutView
    {
        public XScheduleGeneratorView(XControlsViewModel controlsViewModel) : 
            base("ScheduleGeneratorView")
        {
            _controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel;
            _scheduleGenerator = new XScheduleGeneratorModel();
            // Restoring before any control is created means each control below starts from the
            // saved value rather than a default.
            _scheduleGenerator.restoreState(XPlatform.AppSettings(true));
            _margin = (int)FontSize;
            
            SuspendLayout();
            this.FillParent = true;
            this.DefaultCellAlignment = XTableCellAlignment.HeightFillParent;
            this.RowCount = 3;
            this.ColumnCount = 1;
            
            _blindListView = new XBlindListView("_blindListView");

            _parameters = new XLinearLayoutView("_parameters");
            _parameters.Orientation = XOrientation.Vertical;
            _parameters.VerticalScrolling = true;
            _parameters.MarginsAll = 0;
            AddLabel(_parameters, "Number of Players", false);
            // Each handler is attached after the control is created with its initial value, so
            // seeding the controls does not call SettingsChanged or resave state.
            _numericNumPlayers = Theme.NumericUpDown(2, 10000, _scheduleGenerator.NumberOfPlayers, 1);
            _numericNumPlayers.ValueChanged += _numericNumPlayers_ValueChanged;
            _parameters.Add(_numericNumPlayers);
            AddLabelDivider(_parameters, "Starting Chip Stack");
            _numericStartingStack = Theme.NumericUpDown(0, 100000000, _scheduleGenerator.StartingChipStack, 500); 
            _numericStartingStack.ValueChanged += _numericStartingStack_ValueChanged;
            _parameters.Add(_numericStartingStack);
            AddLabelDivider(_parameters, "Game Length (hours)");
            _numericTournamentLength = Theme.NumericUpDown(1, 99, _scheduleGenerator.TournamentLength, 1);
            _parameters.Add(_numericTournamentLength);
            _numericTournamentLength.ValueChanged += _numericTournamentLength_ValueChanged;
            AddLabelDivider(_parameters, "Level Length (minutes)");
            // Level length and smallest chip take their choices from fixed lists in XBlindLists
            // rather than a min/max range.
            _numericLevelLength = Theme.NumericUpDown(XBlindLists.LevelLengths, _scheduleGenerator.LevelLength);
            _numericLevelLength.ValueChanged += _numericLevelLength_ValueChanged;
            _parameters.Add(_numericLevelLength);
            _chkSaveLevelLengthToSchedule = Theme.Checkbox("Save length to schedule", _scheduleGenerator.SaveLevelLengthToSchedule);
            _parameters.Add(_chkSaveLevelLengthToSchedule);
            _chkSaveLevelLengthToSchedule.CheckedChanged += _chkSaveLevelLengthToSchedule_CheckedChanged;
            _parameters.Add(Theme.Divider());
            _chkAntes = Theme.Checkbox("Antes", _scheduleGenerator.Antes, Theme.LeftIndentHeadings);
            _chkAntes.CheckedChanged += _chkAntes_CheckedChanged;
            _parameters.Add(_chkAntes);
            AddLabelDivider(_parameters, "Smallest Chip");
            _numericSmallestChip = Theme.NumericUpDown(XBlindLists.SmallestChipValues, _scheduleGenerator.SmallestChip);
            _numericSmallestChip.ValueChanged += _numericSmallestChip_ValueChanged;
            _parameters.Add(_numericSmallestChip);
            _parameters.Add(Theme.Divider());
            _chkOverrideFirstBB = Theme.Checkbox("Set First Big Blind", _scheduleGenerator.OverrideFirstBigBlind, Theme.LeftIndentHeadings);
            _chkOverrideFirstBB.CheckedChanged += _chkOverrideFirstBB_CheckedChanged;
            _parameters.Add(_chkOverrideFirstBB);
            _numericOverrideFirstBB = Theme.NumericUpDown(XBlindLists.FirstBigBlindValues, _scheduleGenerator.FirstBigBlind);
            // The spinner is enabled only while the override checkbox is checked.
            // _chkOverrideFirstBB_CheckedChanged keeps the two in step afterwards.
            _numericOverrideFirstBB.Enabled = _scheduleGenerator.OverrideFirstBigBlind;
            _numericOverrideFirstBB.ValueChanged += _numericOverrideFirstBB_ValueChanged;
            _parameters.Add(_numericOverrideFirstBB);
            _parameters.Add(Theme.Divider());
                
            // The blind list and the parameter panel sit side by side in one row, with column
            // weights 2 and 3.
            _mainLayout = new XTableLayoutView("MainLayout", 1, 2);
            _mainLayout.DefaultCellAlignment = XTableCellAlignment.HeightFillParent;
            _mainLayout.Add(_blindListView);
            _mainLayout.Add(_parameters);
            _mainLayout.SetColumnWidth(0, 2);
            _mainLayout.SetColumnWidth(1, 3);
            
            _buttonBar = new XCustomButtonBar();
            _btnSaveAndEdit = _buttonBar.AddButton("#SaveAndEdit", "Save & Edit");
            _btnGenerate = _buttonBar.AddButton("#Generate", "Generate");
            _btnOK = _buttonBar.AddButton("#OK", "OK");
            
            _btnSaveAndEdit.Click += _btnSaveAndEdit_Click;
            _btnGenerate.Click += _btnGenerate_Click;
            _btnOK.Click += _btnOK_Click;

            var s = Theme.Title("Schedule Generator");
            Add(s);
            Add(_mainLayout);
            Add(_buttonBar);
            // Row 1 is _mainLayout, between the title in row 0 and the button bar in row 2.
            SetRowHeight(1, -2); 
            
            // The list is filled as soon as the view opens, and Generate starts disabled because
            // nothing has changed yet.
            Generate();

            ResumeLayout();
        }
        
        public override void Focus()
        {
            base.Focus();
        }

        private void AddLabelDivider(XView parent, string text)
        {
            AddLabel(parent, text, true);
        }

        /// <summary>
        /// Adds an indented heading to the parameter panel. Every heading after "Number of Players"
        /// asks for a top border, so the border acts as the divider between groups.
        /// </summary>
        private void AddLabel(XView parent, string text, bool topBorder)
        {
            var lbl = Theme.Label(text, Theme.LeftIndentHeadings, topBorder);
            _parameters.Add(lbl);
        }

        private void _numericNumPlayers_ValueChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.NumberOfPlayers = (int)_numericNumPlayers.Value;
            SettingsChanged();
        }

        private void _numericStartingStack_ValueChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.StartingChipStack = (int)_numericStartingStack.Value;
            SettingsChanged();
        }

        private void _numericTournamentLength_ValueChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.TournamentLength = (int)_numericTournamentLength.Value;
            SettingsChanged(); 
        }

        private void _numericLevelLength_ValueChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.LevelLength = (int)_numericLevelLength.Value;
            SettingsChanged();
        }
        
        private void _chkSaveLevelLengthToSchedule_CheckedChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.SaveLevelLengthToSchedule = _chkSaveLevelLengthToSchedule.Checked;
            SettingsChanged(); 
        }

        private void _chkAntes_CheckedChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.Antes = _chkAntes.Checked;
            SettingsChanged();
        }

        private void _numericSmallestChip_ValueChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.SmallestChip = (int)_numericSmallestChip.Value;
            SettingsChanged(); 
        }
        /// <summary>
        /// This handler stores the flag and also enables or disables the first big blind spinner to
        /// match the checkbox.
        /// </summary>
        private void _chkOverrideFirstBB_CheckedChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.OverrideFirstBigBlind = _chkOverrideFirstBB.Checked;
            _numericOverrideFirstBB.Enabled = _chkOverrideFirstBB.Checked;
            SettingsChanged(); 
        }

        private void _numericOverrideFirstBB_ValueChanged(object sender, EventArgs e)
        {
            _scheduleGenerator.FirstBigBlind = (int)_numericOverrideFirstBB.Value;
            SettingsChanged();
        }

        /// <summary>
        /// Does nothing until a schedule has been generated. If saveNewSchedule returns false, the
        /// rest is skipped, so no schedule is selected and the view does not change.
        /// </summary>
        private void _btnSaveAndEdit_Click(object sender, EventArgs e)
        {
            if (_blindListView.Schedule == null)
                return; 
            
            // The saved schedule is a new XBlindSchedule built from the displayed one. Its Id is
            // what gets selected below.
            var schedule = new XBlindSchedule(_blindListView.Schedule);
            if (!_blindsModel.saveNewSchedule(schedule))
                return; 
            
            _blindsModel.SelectScheduleById(schedule.Id);
            // LevelMinutes is set from the generator's level length whatever the "Save length to
            // schedule" checkbox holds.
            _blindsModel.LevelMinutes = _scheduleGenerator.LevelLength;
            _controlsViewModel.CurrentControlsView = XControlsViewType.EditSchedule;
        }
        
        /// <summary>
        /// Settings are already saved on every change, so this second save covers a generate with
        /// no change in between.
        /// </summary>
        private void _btnGenerate_Click(object sender, EventArgs e)
        {
            Generate();
            SaveState(); 
        }

        private void _btnOK_Click(object sender, EventArgs e)
        {
            SaveState();
            _controlsViewModel.NavigateBack(); 
        }

        /// <summary>
        /// The displayed schedule is now stale, so Generate becomes clickable again. State is
        /// persisted immediately, so leaving the view without pressing OK keeps the edits.
        /// </summary>
        private void SettingsChanged()
        {
            _btnGenerate.Enabled = true; 
            SaveState(); 
        }

        private void SaveState()
        {
            _scheduleGenerator.saveState(XPlatform.AppSettings(true));
        }

        /// <summary>
        /// Layout is suspended while the list is replaced, so the list and its gray levels are laid
        /// out once.
        /// </summary>
        private void Generate()
        {
            SuspendLayout();
            
            // The button is disabled before calculating, and only SettingsChanged enables it
            // again.
            _btnGenerate.Enabled = false;
            _blindListView.Schedule = _scheduleGenerator.CalculateSchedule();
            // The count passed is one more than the target level count. For example, a target of
            // 12 levels passes 13.
            _blindListView.SetGrayLevels(_scheduleGenerator.TargetNumberOfLevels + 1);
            
            ResumeLayout();
        }
    }
}
