/*
 * Shows the blinds schedules as a list beside a details panel and keeps the list selection, the
 * model's current schedule and the button bar in agreement. Each list item carries its schedule
 * under the "BlindSchedule" key, and clicking one sets BlindsModel.BlindSchedule. The model's
 * "#BlindSchedule" change then comes back through SelectBlindsSchedule, which updates the
 * selection, the info view, the Delete button and the View/Edit label. A change to the schedule
 * list rebuilds the items, a change to schedule info renames the current item, and the Delete
 * button asks for confirmation in a message box before deleting.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public partial class XSelectScheduleView : XControlBaseView
    {
        public XSelectScheduleView(XControlsViewModel controlsViewModel) : base("SelectScheduleView", controlsViewModel)
        {
            SuspendLayout();

            _scheduleListView = new XListView("ScheduleList")
                                {
                                    BackColor = Theme.ControlsBackColorDark
                                };
            _scheduleListView.ItemSelected += _scheduleListView_ItemSelected;
            // The info view's border color is taken from the list's background, so the list must
            // be created first.
            _scheduleInfoView = new XScheduleInfoView(true) {FillParent = true, BackColor = Theme.ControlsBackColor, Borders = new XThickness(0,0,0,1), BorderColor = _scheduleListView.BackColor};
            
            _btnScheduleGenerator = new XCustomButton("Schedule Generator");
            _btnScheduleGenerator.Font.Size = FontSize * 0.8f;
            _btnScheduleGenerator.MarginsAll = 12;
            _btnScheduleGenerator.Padding = new XThickness(12, 6);

            _btnScheduleGenerator.Click += _btnScheduleGenerator_Click;

            var scheduleInfoLayout = new XTableLayoutView
                                     {
                                         FillParent = true, BackColor = ButtonBar.BackColor,
                                     };

            scheduleInfoLayout.SetCellView(0, 0, _scheduleInfoView);
            scheduleInfoLayout.SetCellView(1, 0, _btnScheduleGenerator);

            scheduleInfoLayout.SetRowHeight(0, -2);
            scheduleInfoLayout.SetRowHeight(1, -1);

            scheduleInfoLayout.SetCellAlignment(1, 0, XTableCellAlignment.Center);

            var mainLayout = new XTableLayoutView("MainLayout")
                             {
                                 FillParent = true,
                                 DefaultCellAlignment = XTableCellAlignment.Default,
                                 ColumnCount = 2,
                             };

            mainLayout.Add(_scheduleListView);
            mainLayout.Add(scheduleInfoLayout);

            mainLayout.SetColumnWidth(0, 2);
            mainLayout.SetColumnWidth(1, 3);
            
            ContentView = mainLayout;

            // These subscriptions drive all later updates: selection of a schedule, info changes
            // to the current schedule, and changes to the schedule list.
            BlindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            BlindsModel.ScheduleInfoChangedEvent += _blindsModel_ScheduleInfoChangedEvent;
            BlindsModel.ScheduleManager.ScheduleListChanged += ScheduleManager_ScheduleListChanged;

            // Filling the list also selects the model's current schedule, which reads
            // _btnDeleteSchedule and _btnView, so those buttons must exist before this call when a
            // schedule is set.
            InitScheduleList();

            ResumeLayout();
        }

        protected override void InitButtonBar()
        {
            // Clears the bar first so repeated calls do not duplicate buttons. OnButtonBarClicked
            // identifies clicks by comparing against these fields.
            this.ButtonBar.Clear();
            _btnDeleteSchedule = ButtonBar.AddSmallButton("Delete");
            _btnCopyAndEdit = ButtonBar.AddSmallButton("Copy & Edit");
            _btnView = ButtonBar.AddButton("View");
            AddOkButton();
        }


        public override void Focus()
        {
            base.Focus();
            _scheduleListView.Focus();
            _scheduleListView.ScrollSelectedItemIntoView();
            // Refreshes the info view each time the view gains focus, after scrolling the current
            // schedule into view.
            _scheduleInfoView.UpdateScheduleInfoView();
        }

        #region *** Methods ***

        // Settings

        public override void SaveInstanceState(XLib.ISettings state, string objectPath)
        {
            base.SaveInstanceState(state, objectPath);
        }

        public override void RestoreInstanceState(XLib.ISettings state, string objectPath)
        {
            base.RestoreInstanceState(state, objectPath);
        }

        #endregion // *** Methods ***

        #region === Schedule List ===


        /// <summary>
        /// Initialize the SCHEDULE list.
        /// </summary>
        private void InitScheduleList()
        {
            SuspendLayout();

            // Rebuilds the list from ScheduleManager.Schedules, then reselects the model's current
            // schedule so the selection survives the rebuild.
            _scheduleListView.ChildViews.Clear();

            foreach (var schedule in BlindsModel.ScheduleManager.Schedules)
            {
                var item = new XTextView();
                item.Text = schedule.Name;
                item.FontSize = DefaultFontSize * 0.8f;
                // The schedule object is stored on the item, and FindScheduleListItem and the
                // ItemSelected handler read it back by this key.
                item["BlindSchedule"] = schedule;
                _scheduleListView.AddItem(item);

                if (!schedule.isInternalSchedule())
                {
                    item.BackColor = Theme.InternalScheduleBackColor;
                }

            }
            SelectBlindsSchedule(BlindsModel.BlindSchedule);
            ResumeLayout();
        }

        private XView? FindScheduleListItem(XBlindSchedule? blindSchedule)
        {
            // Linear search by the stored schedule, returning null when no item holds it.
            foreach (XView item in this._scheduleListView.ChildViews)
            {
                if (item["BlindSchedule"] == blindSchedule)
                {
                    return item;
                }
            }
            return null;
        }

        private void SelectBlindsSchedule(XBlindSchedule? schedule)
        {
            SuspendLayout();

            // A null schedule clears the selection and the info view but leaves the Delete button
            // and View label as they were.
            if (schedule == null)
            {
                _scheduleListView.SelectedItem = null;
                _scheduleInfoView.Schedule = null;
            }
            else
            {
                var schedView = FindScheduleListItem(schedule);

                // Only changes the selection when it differs. After a click, the model change
                // comes back here with the clicked item already selected, so the list does not
                // jump. If the schedule has no item, the selection becomes null.
                if (_scheduleListView.SelectedItem != schedView)
                {
                    _scheduleListView.SelectedItem = schedView;
                    _scheduleListView.ScrollSelectedToMiddle();
                }
                
                _scheduleInfoView.Schedule = schedule;
                // Delete is enabled only when isInternalSchedule() is false, and those schedules
                // are labelled Edit instead of View. Both buttons open the edit view.
                _btnDeleteSchedule.Enabled = !schedule.isInternalSchedule();
                _btnView.Text = schedule.isInternalSchedule() ? "View" : "Edit";
            }

           ResumeLayout();
        }

        #endregion === Schedule List === 

        #region === Event Handlers ===

        private void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "#BlindSchedule")
            {
                SelectBlindsSchedule(BlindsModel.BlindSchedule);
            }
        }

        private void _blindsModel_ScheduleInfoChangedEvent(object sender, System.EventArgs e)
        {
            var view = FindScheduleListItem(BlindsModel.BlindSchedule);
            // Only the current schedule's item is renamed. If it has no item, only the info view
            // is refreshed.
            if (view != null) 
            {
                view.Text = BlindsModel.BlindSchedule.Name;
            }

            _scheduleInfoView.UpdateScheduleInfoView();
        }

        private void ScheduleManager_ScheduleListChanged(object sender, System.EventArgs e)
        {
            InitScheduleList();
        }

        private void _scheduleListView_ItemSelected(object sender, XViewUIEventArgs e)
        {
            // Ignores the event when nothing is selected. Setting the model's schedule leads back
            // to SelectBlindsSchedule through the "#BlindSchedule" property change.
            if (_scheduleListView.SelectedItem != null)
            {
                var schedule = _scheduleListView.SelectedItem["BlindSchedule"] as XBlindSchedule;
                if (!XLog.AssertNotNull(schedule, "Selected schedule")) { return; }
                BlindsModel.BlindSchedule = schedule;
            }
        }

        private void _btnScheduleGenerator_Click(object sender, XViewUIEventArgs e)
        {
            ControlsViewModel.NavigateTo(XControlsViewType.ScheduleGenerator, XControlsViewType.SelectSchedule);
        }

        #endregion === Event Handlers ===

        #region |||  Button Bar |||

        protected override void OnButtonBarClicked(XView btn)
        {
            if (btn == _btnDeleteSchedule)
            {
                OnDeleteScheduleClick();
            }
            else if (btn == _btnCopyAndEdit)
            {
                BlindsModel.copySchedule();
                ControlsViewModel.CurrentControlsView = XControlsViewType.EditSchedule;
            }
            else if (btn == _btnView)
            {
                ControlsViewModel.CurrentControlsView = XControlsViewType.EditSchedule;
            }

            // The base handler runs after this view's handling for every button, including ones
            // not matched here.
            base.OnButtonBarClicked(btn);
        }

        private void OnDeleteScheduleClick()
        {
            // With no current schedule there is nothing to delete or to name in the prompt.
            if (BlindsModel.BlindSchedule == null) { return; }

            // The message box is created and its OkClicked handler attached only once, so later
            // deletes reuse it without adding duplicate handlers.
            if (_msgBoxDeleteSchedule == null)
            {
                _msgBoxDeleteSchedule = new XMessageBox()
                                        {
                                            Caption = @"Delete Schedule",
                                            Buttons = XMessageBoxButtons.OkCancel
                                        };
                _msgBoxDeleteSchedule.OkClicked += _msgBoxDeleteSchedule_OkClicked;
            }
            _msgBoxDeleteSchedule.Show(@"Delete '" + BlindsModel.BlindSchedule.Name + @"' ?");
        }

        private void _msgBoxDeleteSchedule_OkClicked(object sender, System.EventArgs e)
        {
            // Runs only after the user confirms with OK.
            BlindsModel.deleteSchedule();
        }

        #endregion |||  Button Bar |||
    }
}
