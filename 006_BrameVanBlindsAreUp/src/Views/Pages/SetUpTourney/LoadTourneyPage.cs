/*
 * Lets the user pick a saved blind schedule, review its tournament settings, and either delete it
 * or load chosen parts of it into the model. The schedule list on the left raises PropertyChanged;
 * its handler stores the highlighted schedule in _schedule and calls ShowTourney, which swaps the
 * right-hand cell between a prompt and the section list. The Delete and Load buttons are
 * re-evaluated whenever the schedule, the section selection or the manager's schedule list
 * changes. UpdateButtonBar uses the button fields, so they must exist from InitButtonBarButtons
 * before it runs.
 */
using System.ComponentModel;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
    /// <summary>
    /// Page for loading saved tournament settings.
    /// </summary>
    public class LoadTourneyPage : XPageBaseView
    {
        #region Private Fields
        private ScheduleListView _scheduleListView;
        private SettingsSelection _settingsSelection;
        private TourneySectionListView _tourneySectionListView;
        private XLinearLayoutView _tourneyInfoLayout;
        private XTextView _txtNoSelectionMessage;
        private XTableLayoutView _pageLayout;
        private XView _btnDelete, _btnLoad;
        private XBlindSchedule _schedule; // Current schedule
        #endregion

        /// <summary>
        /// Constructs the Load Tournament Settings page view.
        /// </summary>
        /// <param name="viewType">The <see cref="XPageViewType"/> of the view.</param>
        /// <param name="viewModel">The <see cref="XPagesViewModel"/> of the view.</param>
        public LoadTourneyPage(XPageViewType viewType, XPagesViewModel viewModel)
            : base(viewType, viewModel)
        {
            Title = "Load Tournament Settings";

            // Create schedule list (left) side of layout:
            var showDefaultSettings = XPlatform.AppSettings().GetBoolean("LoadTourney.ShowDefaultSettings", true);
            // A stored value of true (the default when unset) gives false for the second argument,
            // so internal schedules are listed unless the user has turned them off.
            _scheduleListView = new ScheduleListView(BlindsModel.ScheduleManager, !showDefaultSettings, true);
            _scheduleListView.PropertyChanged += _scheduleListView_PropertyChanged;

            // Create tourney info (right) side of layout
            _txtNoSelectionMessage = new XTextView("Select settings from the list")
            {
                TextAlign = XContentAlignment.TopCenter,
                WidthFillParent = true,
                ForeColor = Color.Gray,
            };
            _txtNoSelectionMessage.FontSize *= 0.9F;
            _txtNoSelectionMessage.Padding = _txtNoSelectionMessage.Padding.WithTopSetTo(9);

            // Holds which setting sections the user wants to load; each change re-runs
            // UpdateButtonBar so Load tracks whether anything is ticked.
            _settingsSelection = new("LoadTourney");
            _settingsSelection.SelectionChanged += UpdateButtonBar;

            // The section list shares the same selection object, so ticks made in it are what
            // IsAnySelected later checks.
            _tourneySectionListView = new(_settingsSelection);
            _tourneyInfoLayout = new XLinearLayoutView { VerticalScrolling = true };
            _tourneyInfoLayout.Add(_tourneySectionListView);
            _tourneyInfoLayout.Add(Theme2.EndOfPageBorder(12));

            // Combine the two parts into final layout
            _pageLayout = new XTableLayoutView();
            _pageLayout.SetCellView(0, 0, _scheduleListView);
            _pageLayout.SetCellView(0, 1, _tourneyInfoLayout);
            // A 2:3 ratio gives the schedule list 40% of the width and the tourney info 60%.
            _pageLayout.SetColumnWidths(2f, 3f);

            // Adding or deleting schedules re-checks button states, but _schedule itself is only
            // replaced through the list's PropertyChanged.
            BlindsModel.ScheduleManager.ScheduleListChanged += (s,e) => UpdateButtonBar();
            ContentView = _pageLayout;
        }

        /// <summary>
        /// Called when page is shown. Shows the tournament parameters of the highlighted schedule.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // The list may already have a highlighted schedule from an earlier visit, so the field
            // is re-synced before the right side is drawn.
            _schedule = _scheduleListView.SelectedSchedule;
            ShowTourney();
        }

        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyNarrowSpace();
            _btnDelete = ButtonBar.AddSmallImageButton("Delete", "TrashAlt.png");
            ButtonBar.AddEmptySpace();

            // Put some space between groups of buttons
            ButtonBar.AddEmptySpace();

            _btnLoad = ButtonBar.AddImageButton("Load", "Load.png");
            ButtonBar.AddEmptySpace();
        }

        private void UpdateButtonBar()
        {
            // Internal schedules can be viewed and loaded but not deleted; with no schedule both
            // buttons are disabled.
            _btnDelete.Enabled = (_schedule != null && !_schedule.IsInternalSchedule);
            // Load also needs at least one section selected for this schedule, so a schedule with
            // nothing ticked cannot be loaded.
            _btnLoad.Enabled = (_schedule != null && _settingsSelection.IsAnySelected(_schedule));
        }

        protected override void OnButtonBarClicked(XView view)
        {
            // Both buttons act on _schedule, so any click with no schedule is logged and ignored.
            if (!XLog.AssertNotNull(_schedule, nameof(_schedule), nameof(OnButtonBarClicked))) return;

            if (view == _btnDelete)
                DoDelete();
            else if (view == _btnLoad)
                DoLoad();
        }

        private void _scheduleListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_scheduleListView.SelectedSchedule))
            {
                _schedule = _scheduleListView.SelectedSchedule;
                ShowTourney();
            }
            else if (e.PropertyName == nameof(_scheduleListView.HideInternalSchedules))
            {
                // The setting stores the inverse of the list flag: hiding internal schedules saves
                // false under ShowDefaultSettings.
                XPlatform.AppSettings().SetBoolean("LoadTourney.ShowDefaultSettings",
                    !_scheduleListView.HideInternalSchedules);
            }
        }

        private void ShowTourney()
        {
            // Layout is suspended so the button update, list refresh and cell swap produce a
            // single relayout.
            SuspendLayout();
            UpdateButtonBar();
            if (_schedule == null)
            {
                _pageLayout.SetCellView(0, 1, _txtNoSelectionMessage);
            }
            else
            {
                // The list is filled before it is put back in the cell, so it never appears with
                // the previous schedule's contents.
                _tourneySectionListView.ShowSchedule(_schedule);
                _pageLayout.SetCellView(0, 1, _tourneyInfoLayout);
            }
            ResumeLayout();
        }

        /// <summary>
        /// Deletes the selected schedule after the user confirms.
        /// </summary>
        public void DoDelete()
        {
            if (!XLog.AssertNotNull(_schedule, nameof(_schedule), nameof(DoDelete))) return;

            var dlg = new XMessageBox { Caption = "Delete Schedule", Buttons = XMessageBoxButtons.OkCancel };
            // The schedule is deleted only if OK is clicked; the lambda reads _schedule at that
            // moment, not when the dialog is built.
            dlg.OkClicked += (s, e) => BlindsModel.ScheduleManager.DeleteSchedule(_schedule);
            dlg.Show($"Delete '{_schedule.Name}' ?");
        }

        /// <summary>
        /// Attempts to load the selected settings.
        /// </summary>
        public void DoLoad()
        {
            if (!XLog.AssertNotNull(_schedule, nameof(_schedule), nameof(DoLoad))) return;
            // Only the sections marked in _settingsSelection are applied to the model, after which
            // the page confirms and returns to the previous page.
            ScheduleOps.LoadSettings(_schedule, BlindsModel, _settingsSelection);
            XPlatform.NotificationMessage("Tournament Settings Loaded");
            ControlsViewModel.NavigateBack();
        }
    }
}
