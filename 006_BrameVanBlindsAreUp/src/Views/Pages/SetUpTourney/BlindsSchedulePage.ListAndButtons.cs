/*
 * Ties the blinds schedule page's list, item editors and button bar to BlindsModel. The mode comes
 * from _schedule: an internal schedule can only be viewed, any other schedule can be edited, and
 * with no schedule the page is in neither mode. The bound list shows the selected schedule when it
 * is built and again on each later appearance, and in edit mode it selects a first level whenever
 * nothing is selected. Selection changes open the item editor, the add buttons change the selected
 * level through BlindsModel, and OK always saves the schedule before closing.
 */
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

        protected override void InitButtonBarButtons()
        {
            // View mode adds none of the editing buttons; three empty button slots fill the bar
            // instead.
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

            // Only later appearances refresh here; CreateBlindsListView shows the schedule and
            // ensures a selection itself when it builds the list.
            if (! IsFirstAppearance)
            {
                ShowSelectedSchedule();
                EnsureBlindSelected();
            }
        }

        void CreateBlindsListView()
        {
            _blindListView = new XBlindListView("_blindListView");
            _blindListView.SelectedBlindsItemChanged += _blindListView_SelectedBlindsItemChanged;
            // Binds the list's UseScheduleLevelLengths to BlindsModel.UseLevelLengthsFromSchedule.
            _blindListView.BindToSource(
                "UseScheduleLevelLengths",
                BlindsModel,
                "UseLevelLengthsFromSchedule");
            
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
            // This can run before the list has been built, so it returns early if there is no list
            // yet.
            if (_blindListView == null)
                return;

            // View mode and a null schedule both leave the list with no selection.
            if (InEditMode && _blindListView.SelectedItem == null)
            {
                _blindListView.SelectFirstBlindLevel();
            }
        }

        void _blindListView_SelectedBlindsItemChanged()
        {
            // In view mode a selection change opens no item editor.
            if (! InEditMode)
                return;

            ShowSelectedItemView();
        }

        void _btnAddBlindLevel_Click()
        {
            if (_blindListView == null)
                return;

            var blind = _blindListView.SelectedBlind;
            
            // With no selected level the click does nothing. If level 3 is selected, AddBlind(3,
            // …) inserts the new level and the list then selects that new level.
            if (blind != null)
            {
                // With a level row selected, its break moves onto the new level after it; with a
                // break row selected, the break stays and the new level follows it.
                var carryBreak = _blindListView.SelectedBlindsItemType == BlindsItemType.Level;
  
                var newBlind = BlindsModel.AddBlind(blind.Level, carryBreak);
                _blindListView.SelectBlindLevel(newBlind.Level, false);
            }
        }

        void _btnAddBreak_Click()
        {
            if (_blindListView == null)
                return;

            // With no selected level the click does nothing.
            if (! XLog.AssertNotNull(_blindListView.SelectedBlind, "_blindListView.SelectedBlind"))
                return;

            var blind = _blindListView.SelectedBlind;
            // Turns on the selected level's break and keeps its current BreakLength.
            BlindsModel.UpdateBlindBreak(blind.Level, hasBreak: true, blind.BreakLength);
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
        /// With _schedule null, both InViewMode and InEditMode are false.
        /// </summary>
        bool InViewMode
            => _schedule != null && _schedule.IsInternalSchedule;

        bool InEditMode
            => _schedule != null && ! _schedule.IsInternalSchedule;

#endregion
#region Implementation

        void UpdateButtonState()
        {
            if (_schedule == null)
                return;

            // A break row can be deleted, but Add Break is disabled because that break already
            // exists.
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
                // The last remaining level cannot be deleted: with BlindsCount 1 this is false.
                _btnDeleteBlindLevel.Enabled = _schedule.BlindsCount > 1;
                _btnAddBlindLevel.Enabled = true;
                // Add Break is enabled only when the selected level has no break yet.
                _btnAddBreak.Enabled = _blindListView.SelectedBlind != null && ! _blindListView.SelectedBlind.HasBreak;
            }
            else
            {
                // When nothing is selected, all three buttons are disabled.
                _btnDeleteBlindLevel.Text = "Delete";
                _btnDeleteBlindLevel.Enabled = false;
                _btnAddBlindLevel.Enabled = false;
                _btnAddBreak.Enabled = false;
            }
        }

        #endregion
    }
}
