/*
 * Shows a blind schedule and lets the user edit it, as a three-row table: a title, a two-column
 * area holding the blind list and a detail view, and a button bar. Focus reads the model's current
 * schedule into _schedule. An internal schedule is shown read-only, with a schedule info view and
 * a Copy & Edit/OK bar. Any other schedule gets a level or break editor and add, delete and name
 * buttons. Edits go through the blinds model, and its events resync the list, re-select a level
 * and refresh the buttons. Until Focus sets _schedule, the mode checks return false and the model
 * event handlers return early.
 */
using System;
using System.ComponentModel;
using XLib;
using XLib.Operations;
using XLib.Views;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts.EditSchedule;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public partial class XEditScheduleView : XTableLayoutView
    {
        public XEditScheduleView(XControlsViewModel controlsViewModel)
            : base("EditScheduleView")
        {
            _controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel;
            // The model's events drive list refreshes and selection after every edit made through
            // it, including those started by this view's own buttons.
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsModel.ScheduleInfoChangedEvent += _blindsModel_ScheduleInfoChangedEvent;
            _blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;
            _blindsModel.BlindAddedRemovedEvent += _blindsModel_BlindAddedRemovedEvent;

            SuspendLayout();
            _txtTitle = new XTextView("[Title]")
            {
                BackColor = Theme.ControlsTitleBackColor,
                ForeColor = Theme.ControlsTitleTextColor,
                TextAlign = XContentAlignment.MiddleCenter
            };

            _blindListView = new XBlindListView("_blindListView");
            _blindListView.SelectedBlindsItemChanged += _blindListView_SelectedBlindsItemChanged;
            _editBlindView = new XEditBlindView(_blindsModel);

            _editBreakView = new XEditBreakView(_blindsModel);
            _editBreakView.RequestMoveBreakUp += _editBreakView_RequestMoveBreakUp;
            _editBreakView.RequestMoveBreakDown += _editBreakView_RequestMoveBreakDown;

            _scheduleInfoView = new XScheduleInfoView(false);

            // Column 0 holds the blind list, and column 1 holds whichever detail view
            // ShowSelectedItemView puts there.
            _mainLayout = new XTableLayoutView("MainLayout", 1, 2);
            _mainLayout.DefaultCellAlignment = XTableCellAlignment.TopCenter;
            _mainLayout.Add(_blindListView);
            _mainLayout.Add(_editBlindView);
            _mainLayout.SetColumnWidth(0, 2);
            _mainLayout.SetColumnWidth(1, 3);

            _buttonBarViewMode = new XCustomButtonBar();
            _buttonBarViewMode.AddEmptyButtonSpace();
            _btnCopyAndEdit = _buttonBarViewMode.AddSmallButton("#CopyEdit", "Copy & Edit");
            _buttonBarViewMode.AddEmptyButtonSpace();
            _btnOK1 = _buttonBarViewMode.AddButton("#OK1", "OK");

            _btnCopyAndEdit.Click += _btnCopyAndEdit_Click;
            _btnOK1.Click += _btnOK_Click;

            _buttonBarEditMode = new XCustomButtonBar();
            _btnAddBlindLevel = _buttonBarEditMode.AddSmallButton("#Add", "Add Level");
            _btnDeleteBlindLevel = _buttonBarEditMode.AddSmallButton("#Delete", "Delete Level");
            _btnEditName = _buttonBarEditMode.AddButton("#EditName", "Edit Name");
            _btnOK2 = _buttonBarEditMode.AddButton("#OK2", "OK");
            _btnAddBlindLevel.Click += _btnAddBlindLevel_Click;
            _btnDeleteBlindLevel.Click += _btnDeleteBlindLevel_Click;
            _btnEditName.Click += _btnEditName_Click;
            _btnOK2.Click += _btnOK_Click;

            FillParent = true;
            DefaultCellAlignment = XTableCellAlignment.TopCenter;
            RowCount = 3;
            ColumnCount = 1;
            this.Add(_txtTitle);
            this.Add(_mainLayout);
            // The view-mode bar is only the first occupant of row 2; ShowSelectedSchedule swaps in
            // the bar that matches the schedule's mode.
            this.Add(_buttonBarViewMode);
            this.SetRowHeight(1, -2f);
            ResumeLayout();
        }

        public override void Focus()
        {
            // ShowSelectedSchedule must run before EnsureBlindSelected, because the InEditMode
            // check there reads the _schedule it sets.
            base.Focus();
            ShowSelectedSchedule();
            EnsureBlindSelected();
            RequiresLayout();
        }

        private void EnsureBlindSelected()
        {
            if (InEditMode)
            {
                // Edit mode starts with the model's current level selected.
                _blindListView.SelectBlindLevel(_blindsModel.CurrentLevel, false);
            }
        }

        private void _blindsModel_ScheduleInfoChangedEvent(object sender, EventArgs e)
        {
            if (_schedule == null) return;
            _txtTitle.Text = _schedule.Name;
        }

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void _blindListView_SelectedBlindsItemChanged()
        {
            if (!InEditMode)
                return;
            ShowSelectedItemView();
        }

        private void _blindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
        {
            if (_schedule == null) return;

            // A break added or removed changes the list's structure, so a level is re-selected;
            // other updates only resync the list.
            if (e.BreakAddedRemoved)
            {
                OnBreakAddedRemoved(e.Level);
            }
            else
            {
                _blindListView.SyncBlindsList();
            }
        }

        private void _blindsModel_BlindAddedRemovedEvent(object sender, XBlindEventArgs e)
        {
            // Unlike the update handler, a null schedule here is reported through XLog as an
            // assertion failure, not ignored silently.
            if (!XLog.AssertNotNull(_schedule, nameof(_schedule))) return;

            OnBreakAddedRemoved(e.Level);
        }

        /// <summary>
        /// The sync, selection and button refresh share one suspend/resume pair, because the
        /// selected item type may change from break to level.
        /// </summary>
        private void OnBreakAddedRemoved(int selectLevel)
        {
            SuspendLayout();

            _blindListView.SyncBlindsList();
            _blindListView.SelectBlindLevel(selectLevel, true);

            UpdateButtonState();

            ResumeLayout();
        }

        private void _btnAddBlindLevel_Click(object sender, EventArgs e)
        {
            XBlind selectedBlind = _blindListView.SelectedBlind;
            if (selectedBlind != null)
            {
                // The level is added relative to the selected one, and the blind the model returns
                // is selected so the editor follows it.
                XBlind newBlind = _blindsModel.AddBlind(selectedBlind.Level, true);
                _blindListView.SelectBlindLevel(newBlind.Level, false);
            }
        }

        private void _btnDeleteBlindLevel_Click(object sender, EventArgs e)
        {
            XBlind selectedBlind = _blindListView.SelectedBlind;
            if (selectedBlind == null)
                return;

            SuspendLayout();

            // What Delete does depends on the selected row: a level row deletes that level, and a
            // break row only removes that level's break.
            if (_blindListView.SelectedBlindsItemType == BlindsItemType.Level)
            {
                if (selectedBlind.Level == 1)
                {
                    // Level 1 has no previous level, so it is deleted with the flag false and the
                    // level now numbered 1 is selected.
                    _blindsModel.DeleteBlind(selectedBlind.Level, false);
                    _blindListView.SelectBlindLevel(1, false);
                }
                else
                {
                    // The flag is true only when the previous level has no break; deleting level 4
                    // when level 3 has none passes true and selects level 3.
                    bool keepBreak = !_blindsModel.BlindSchedule.GetBlind(selectedBlind.Level - 1).HasBreak;
                    _blindsModel.DeleteBlind(selectedBlind.Level, keepBreak);
                    _blindListView.SelectBlindLevel(selectedBlind.Level - 1, false);
                }
            }
            else if (_blindListView.SelectedBlindsItemType == BlindsItemType.Break)
            {
                // The break is switched off by passing false, while its existing length is kept.
                _blindsModel.UpdateBlindBreak(selectedBlind.Level, false, selectedBlind.BreakLength);
                _blindListView.SelectBlindLevel(selectedBlind.Level, false);
            }

            ResumeLayout();
        }

        private void _btnEditName_Click(object sender, EventArgs e)
        {
            _controlsViewModel.CurrentControlsView = XControlsViewType.EditScheduleInfo;
        }

        private void _btnCopyAndEdit_Click(object sender, EventArgs e)
        {
            // ShowSelectedSchedule rebuilds only when the model's BlindSchedule reference differs
            // from _schedule, so whatever schedule copySchedule leaves in the model is picked up
            // here.
            _blindsModel.copySchedule();

            ShowSelectedSchedule();
            EnsureBlindSelected();
        }

        private void _btnOK_Click(object sender, EventArgs e)
        {
            // Both OK buttons share this handler, so saving and navigating back happen the same
            // way in either mode.
            _blindsModel.SaveChangedSchedules();
            _controlsViewModel.NavigateBack();
        }

        private bool InViewMode
        {
            get
            {
                // InViewMode and InEditMode are both false while _schedule is null, so neither
                // mode's branch runs before the first Focus.
                return _schedule != null && _schedule.isInternalSchedule();
            }
        }

        private bool InEditMode
        {
            get
            {
                return _schedule != null && !_schedule.isInternalSchedule();
            }
        }

        private void ShowSelectedSchedule()
        {
            // This is a reference comparison: refocusing on the same schedule keeps the current
            // layout and selection untouched.
            if (_schedule == _blindsModel.BlindSchedule)
                return;

            _schedule = _blindsModel.BlindSchedule;

            SuspendLayout();
            _txtTitle.Text = _schedule.Name;
            _blindListView.Schedule = _schedule;

            if (InViewMode)
            {
                // In view mode row 0 is emptied, so no title cell is shown.
                SetCellView(0, 0, null);
                SetCellView(2, 0, _buttonBarViewMode);
            }
            else
            {
                SetCellView(0, 0, _txtTitle);
                SetCellView(2, 0, _buttonBarEditMode);
            }

            ShowSelectedItemView();

            // The info view always receives the schedule, even in edit mode where it is not placed
            // in the layout.
            _scheduleInfoView.Schedule = _schedule;

            ResumeLayout();
        }

        private void ShowSelectedItemView()
        {
            SuspendLayout();

            XView selectedItemView;
            if (InViewMode)
            {
                selectedItemView = _scheduleInfoView;
            }
            else
            {
                // A selection that is neither a level nor a break leaves the detail column empty
                // (null).
                if (_blindListView.SelectedBlindsItemType == BlindsItemType.Level)
                {
                    _editBlindView.Blind = _blindListView.SelectedBlind;
                    selectedItemView = _editBlindView;
                }
                else if (_blindListView.SelectedBlindsItemType == BlindsItemType.Break)
                {
                    _editBreakView.Blind = _blindListView.SelectedBlind;
                    selectedItemView = _editBreakView;
                }
                else
                    selectedItemView = null;
            }

            _mainLayout.SetCellView(0, 1, selectedItemView);
            // The button text and enabled state follow the selection's item type, so they are
            // refreshed each time the detail view changes.
            UpdateButtonState();
            ResumeLayout();
        }

        private void UpdateButtonState()
        {
            if (_schedule == null) return;

            _btnAddBlindLevel.Enabled = true;

            if (_blindListView.SelectedBlindsItemType == BlindsItemType.Break)
            {
                _btnDeleteBlindLevel.Text = "Delete Break";
                _btnDeleteBlindLevel.Enabled = true;
            }
            else
            {
                _btnDeleteBlindLevel.Text = "Delete Level";
                // The last remaining level cannot be deleted: with BlindsCount 1 the button is
                // disabled, while a break can always be deleted.
                _btnDeleteBlindLevel.Enabled = _schedule.BlindsCount > 1;
            }
        }

        private void _editBreakView_RequestMoveBreakUp()
        {
            SuspendLayout();
            XBlind selectedBlind = _blindListView.SelectedBlind;
            // The break moves from the selected level to the one before it, and selection follows
            // it to Level - 1.
            _blindsModel.MoveBreakToPreviousLevel(selectedBlind);
            _blindListView.SelectBlindLevel(selectedBlind.Level - 1, true);
            ResumeLayout();
        }

        private void _editBreakView_RequestMoveBreakDown()
        {
            SuspendLayout();
            XBlind selectedBlind = _blindListView.SelectedBlind;
            // The mirror of moving up: the break goes to the next level, and Level + 1 is
            // selected.
            _blindsModel.MoveBreakToNextLevel(selectedBlind);
            _blindListView.SelectBlindLevel(selectedBlind.Level + 1, true);
            ResumeLayout();
        }
    }
}
