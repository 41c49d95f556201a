using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
	public partial class BlindsSchedulePage : XPageBaseView
	{
        public BlindsSchedulePage(XPagesViewModel controlsViewModel)
            : base("BlindsSchedulePage", controlsViewModel)
        {
            Title = "Blinds Schedule";

            BlindsModel.BlindUpdatedEvent += BlindsModel_BlindUpdatedEvent;
            BlindsModel.BlindAddedRemovedEvent += BlindsModel_BlindAddedRemovedEvent;
            // The list re-syncs when the level-length source changes, because displayed lengths
            // depend on it; before the list exists the null check skips this.
            Bind(BlindsModel, "UseLevelLengthsFromSchedule",
                () =>
                {
                    _blindListView?.SyncBlindsList();
                });

            //
            // Main view
            //
            _mainLayout = new XTableLayoutView("MainLayout", 1, 2);
            // Placeholders fill both cells until the real views are built on first appearance; the
            // list takes the narrower 2:3 column.
            _mainLayout.SetCellView(0, 0, Theme2.LoadingMessage());
            _mainLayout.SetCellView(0, 1, Theme2.LoadingMessage());
            _mainLayout.SetColumnWidths(2f, 3f);

            //
            // Buttons bar items
            //
            _btnDeleteBlindLevel = ButtonBar.NewSmallImageButton(
                "Delete",
                "TrashAlt.png",
                () => _btnDeleteBlindLevel_Click());

            _btnAddBlindLevel = ButtonBar.NewImageButton(
                "#Add",
                "Level",
                true,
                () => _btnAddBlindLevel_Click(),
                "ic_add_black_36dp.png");

            _btnAddBreak = ButtonBar.NewImageButton(
                "#AddBreak",
                "Break",
                true,
                () => _btnAddBreak_Click(),
                "ic_add_black_36dp.png");

            ContentView = _mainLayout;
        }

        protected override void InitButtonBarButtons()
        {
            // View mode still adds three empty slots so the bar keeps the same spacing as in edit
            // mode.
            if (InViewMode)
            {
                ButtonBar.AddEmptyButtonSpace();
                ButtonBar.AddEmptyButtonSpace();
                ButtonBar.AddEmptyButtonSpace();
            }
            else
            {
                ButtonBar.AddEmptySpace();
                ButtonBar.AddButton(_btnDeleteBlindLevel, -1);

                ButtonBar.AddEmptySpace();
                ButtonBar.AddEmptySpace();
                ButtonBar.AddButton(_btnAddBlindLevel, 1);
                ButtonBar.AddButton(_btnAddBreak, 1f);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The first appearance is handled in OnFirstAppearanceBackgroundThread; later
            // appearances refresh because the model's current schedule may have changed while
            // away.
            if (! IsFirstAppearance)
            {
                ShowSelectedSchedule();
                EnsureBlindSelected();
            }
        }

        /// <summary>
        /// Order matters: the list view must exist before Pause and the item views are created, and
        /// the final show/select is posted so it runs once both sets of views exist on the UI
        /// thread.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            XObject.RunOnUIThreadAndWait(CreateBlindsListView);

            Pause();

            XObject.RunOnUIThreadAndWait(CreateItemViews);

            XObject.PostToUIThread(
                () =>
                {
                    ShowSelectedSchedule();
                    EnsureBlindSelected();
                });
        }

        void CreateBlindsListView()
        {
            _blindListView = new XBlindListView("_blindListView");
            _blindListView.SelectedBlindsItemChanged += _blindListView_SelectedBlindsItemChanged;
            _blindListView.BindToSource(
                "UseScheduleLevelLengths",
                BlindsModel,
                "UseLevelLengthsFromSchedule");
            
            // At this point the item views are still null, so ShowSelectedSchedule only binds the
            // list and skips the button bar and detail pane.
            ShowSelectedSchedule();
            EnsureBlindSelected();

            _mainLayout.SetCellView(0, 0, _blindListView);
        }

        void CreateItemViews()
        {
            _editBlindView = new XEditBlindView(BlindsModel,
                NewScreenButtonSlim(
                    XPageViewType.TimerOptions,
                    "Timer Options",
                    true));
 
            _editBreakView = new XEditBreakView(BlindsModel);
            _editBreakView.RequestMoveBreakUp += _editBreakView_RequestMoveBreakUp;
            _editBreakView.RequestMoveBreakDown += _editBreakView_RequestMoveBreakDown;

            _scheduleInfoView = new XScheduleInfoView();
        }

        void EnsureBlindSelected()
        {
            if (_blindListView == null)
                return;

            // Only editable schedules need a selection, since the editor pane and buttons are
            // driven by the selected item.
            if (InEditMode && _blindListView.SelectedItem == null)
            {
                _blindListView.SelectFirstBlindLevel();
            }
        }

        void _blindListView_SelectedBlindsItemChanged()
        {
            // In view mode the right pane always shows the schedule info, so selection changes are
            // ignored.
            if (! InEditMode)
                return;

            ShowSelectedItemView();
        }

        void BlindsModel_BlindUpdatedEvent(object sender, XBlindEventArgs e)
        {
            if (! XLog.AssertNotNull(_blindListView, nameof(_blindListView)))
                return;

            if (_schedule == null)
                return;

            // Break changes alter list rows, so they take the full resync-and-reselect path
            // instead of a plain resync.
            if (e.BreakAddedRemoved)
            {
                OnBreakAddedRemoved(e.Level);
                return;
            }

            _blindListView.SyncBlindsList();
        }

        void BlindsModel_BlindAddedRemovedEvent(object sender, XBlindEventArgs e)
        {
            if (! XLog.AssertNotNull(_schedule, nameof(_schedule)))
                return;

            OnBreakAddedRemoved(e.Level);
        }

        /// <summary>
        /// Resyncs the list and reselects the given level with layout suspended, so the rebuild and
        /// reselect appear as one update.
        /// </summary>
        void OnBreakAddedRemoved(int selectLevel)
        {
            if (_blindListView == null)
                return;

            SuspendLayout();
            _blindListView.SyncBlindsList();
            _blindListView.SelectBlindLevel(selectLevel, true);
            UpdateButtonState();

            ResumeLayout();
        }

        void _btnAddBlindLevel_Click()
        {
            if (_blindListView == null)
                return;

            var blind = _blindListView.SelectedBlind;
            
            if (blind != null)
            {
                // A new level is requested after the break only when a level row is selected; with
                // a break row selected, afterBreak is false.
                var afterBreak = _blindListView.SelectedBlindsItemType == BlindsItemType.Level;
  
                var newBlind = BlindsModel.AddBlind(blind.Level, afterBreak);
                _blindListView.SelectBlindLevel(newBlind.Level, false);
            }
        }

        void _btnAddBreak_Click()
        {
            if (_blindListView == null)
                return;

            if (! XLog.AssertNotNull(_blindListView.SelectedBlind, "_blindListView.SelectedBlind"))
                return;

            var blind = _blindListView.SelectedBlind;
            // Keeps the level's current break length while turning its break on.
            BlindsModel.UpdateBlindBreak(blind.Level, hasBreak: true, blind.BreakLength);
        }

        void _btnDeleteBlindLevel_Click()
        {
            if (_blindListView == null)
                return;

            if (! XLog.AssertNotNull(_schedule, nameof(_schedule)))
                return;
            
            // The last remaining level may never be deleted; the delete button is also disabled in
            // that case, so reaching here signals a state mismatch.
            if (_blindListView.SelectedBlindsItemType == BlindsItemType.Level)
            {
                if (! XLog.Assert(_schedule.BlindsCount > 1))
                {
                    // Cannot delete only remaining level
                    return;
                }
            }

            var blind = _blindListView.SelectedBlind;

            if (blind == null)
                return;

            SuspendLayout();

            if (_blindListView.SelectedBlindsItemType == BlindsItemType.Level)
            {
                // The first level has no predecessor, so it is deleted with breakAdded false and
                // selection stays on level 1, which the following level moves into.
                if (blind.Level == 1)
                {
                    var hasBreak = false;
                    BlindsModel.DeleteBlind(blind.Level, breakAdded: hasBreak);
                    _blindListView.SelectBlindLevel(1, false);
                }
                else
                {
                    // Deleting a level other than the first passes breakAdded as true only when
                    // the previous level has no break, so the level before the deleted one gains a
                    // break if it lacked one.
                    var hasBreak = ! BlindsModel.BlindSchedule.GetBlind(blind.Level - 1).HasBreak;
                    BlindsModel.DeleteBlind(blind.Level, breakAdded: hasBreak);
                    _blindListView.SelectBlindLevel(blind.Level - 1, false);
                }
            }
            else if (_blindListView.SelectedBlindsItemType == BlindsItemType.Break)
            {
                // Removing a break leaves the level, so selection stays on that same level.
                BlindsModel.UpdateBlindBreak(blind.Level, hasBreak: false, blind.BreakLength);
                _blindListView.SelectBlindLevel(blind.Level, false);
            }

            ResumeLayout();
        }

        void _editBreakView_RequestMoveBreakUp()
        {
            SuspendLayout();

            var selectedBreak = _blindListView.SelectedBlind;
            BlindsModel.MoveBreakToPreviousLevel(selectedBreak);
            // Selection follows the moved break to the level it is now attached to; this assumes a
            // break is selected and a previous level exists.
            _blindListView.SelectBlindLevel(selectedBreak.Level - 1, true);

            ResumeLayout();
        }

        void _editBreakView_RequestMoveBreakDown()
        {
            SuspendLayout();

            var selectedBreak = _blindListView.SelectedBlind;
            BlindsModel.MoveBreakToNextLevel(selectedBreak);
            // Selection follows the break to the next level.
            _blindListView.SelectBlindLevel(selectedBreak.Level + 1, true);

            ResumeLayout();
        }

        #region Events

        protected override void OnOkClicked()
        {
            //
            // Must always save schedule when exiting
            //
            BlindsModel.SaveCurrentSchedule(true, false);

            base.OnOkClicked();
        }

        #endregion

        #region Properties

        /// <summary>
        /// With no schedule loaded, InViewMode and InEditMode are both false.
        /// </summary>
        bool InViewMode
            => _schedule != null && _schedule.IsInternalSchedule;

        bool InEditMode
            => _schedule != null && ! _schedule.IsInternalSchedule;

        #endregion

        #region Implementation

        void ShowSelectedSchedule()
        {
            if (_blindListView == null)
                return;

            _schedule = BlindsModel.BlindSchedule;
            SuspendLayout();

            _blindListView.Schedule = _schedule;
            // Built-in schedules are read-only, so selection is turned off and the info view is
            // shown instead of an editor.
            _blindListView.EnableItemSelection = ! InViewMode;
            _blindListView.DefaultLevelLength = BlindsModel.LevelMinutes;

            // The button bar and detail pane depend on the item views, so they are set up only
            // once CreateItemViews has run.
            if (_scheduleInfoView != null)
            {
                InitButtonBar();
                ShowSelectedItemView();
                _scheduleInfoView.Schedule = _schedule;
            }

            ResumeLayout();
        }

        void ShowSelectedItemView()
        {
            if (_blindListView == null || _editBlindView == null || _editBreakView == null)
                return;

            SuspendLayout();

            XView view;

            if (InViewMode)
            {
                view = _scheduleInfoView;
            }
            else if (_blindListView.SelectedBlindsItemType == BlindsItemType.Level)
            {
                _editBlindView.ShowBlind(_schedule, _blindListView.SelectedBlind);
                view = _editBlindView;
            }
            else if (_blindListView.SelectedBlindsItemType == BlindsItemType.Break)
            {
                _editBreakView.ShowBreak(_blindListView.SelectedBlind);
                view = _editBreakView;
            }
            else
            {
                view = null;
            }

            // A null view clears the detail pane when nothing selectable is selected.
            _mainLayout.SetCellView(0, 1, view);

            UpdateButtonState();

            ResumeLayout();
        }

        void UpdateButtonState()
        {
            if (_schedule == null)
                return;

            if (_blindListView.SelectedBlindsItemType == BlindsItemType.Break)
            {
                _btnDeleteBlindLevel.Text = "Delete\nBreak";
                _btnDeleteBlindLevel.Enabled = true;
                _btnAddBlindLevel.Enabled = true;
                _btnAddBreak.Enabled = false;
            }
            else if (_blindListView.SelectedBlindsItemType == BlindsItemType.Level)
            {
                _btnDeleteBlindLevel.Text = "Delete\nLevel";
                // Delete is disabled on the only level, which matches the assert in the delete
                // handler.
                _btnDeleteBlindLevel.Enabled = _schedule.BlindsCount > 1;
                _btnAddBlindLevel.Enabled = true;
                // Each level holds at most one break, so Add Break is offered only when the
                // selected level has none.
                _btnAddBreak.Enabled = _blindListView.SelectedBlind != null && ! _blindListView.SelectedBlind.HasBreak;
            }
            else
            {
                _btnDeleteBlindLevel.Text = "Delete";
                _btnDeleteBlindLevel.Enabled = false;
                _btnAddBlindLevel.Enabled = false;
                _btnAddBreak.Enabled = false;
            }
        }

        #endregion
    }
}
