/*
 * Edits the name and description of the model's current blind schedule. Typing copies text into
 * the schedule, marks it as needing a save and notifies the model. Model events then refresh both
 * boxes, including when a different schedule object is installed. An OK button wired directly to
 * its click event navigates back.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public partial class XEditScheduleInfoView : XTableLayoutView
    {
        public XEditScheduleInfoView(XControlsViewModel controlsViewModel) : base("EditScheduleInfoView")
        {
            _controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel;
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsModel.ScheduleInfoChangedEvent += _blindsModel_ScheduleInfoChangedEvent;

            // Spacing follows the platform's default font size, truncated to int.
            int standardMargin = (int)XPlatform.DefaultFontSize;

            SuspendLayout();
            
            XLinearLayoutView mainLayout = new XLinearLayoutView("MainLayout");
            mainLayout.Orientation = XOrientation.Vertical;
            mainLayout.VerticalScrolling = true;
            mainLayout.Padding = new XThickness(standardMargin, 0);
            _labelName = (XTextView)mainLayout.Add(new XTextView("_labelName", "Name:"));
            _txtName = (XTextEditView)mainLayout.Add(new XTextEditView("_txtName", ""));
            _txtName.WidthFillParent = true;
            _txtName.Margins = new XThickness(0, 0, 0, standardMargin * 2);
            _txtName.SingleLine = true;
            _txtName.WordWrap = true;
            _txtName.TextChanged += _txtName_TextChanged;
            _labelDescription = (XTextView)mainLayout.Add(new XTextView("_labelDescription", "Description:"));
            _txtDescription = (XTextEditView)mainLayout.Add(new XTextEditView("_txtDescription", ""));
            _txtDescription.WidthFillParent = true;
            _txtDescription.Margins = new XThickness(0, 0, 0, standardMargin * 2);
            _txtDescription.SingleLine = true;
            _txtDescription.WordWrap = true;
            _txtDescription.TextChanged += _txtDescription_TextChanged;

            _buttonBar = new XCustomButtonBar();
            // Three empty slots come before the OK button in the bar.
            _buttonBar.AddEmptyButtonSpace();
            _buttonBar.AddEmptyButtonSpace();
            _buttonBar.AddEmptyButtonSpace();
            _btnOK = _buttonBar.AddButton("#OK", "OK");
            _btnOK.Click += _btnOK_Click;

            FillParent = true;
            DefaultCellAlignment = XTableCellAlignment.CenterVertically;
            RowCount = 2;
            ColumnCount = 1;
            Add(mainLayout);
            Add(_buttonBar);
            SetRowHeight(0, -2);

            // The schedule may be null, and every handler below allows for that.
            _schedule = _blindsModel.BlindSchedule;

            UpdateScheduleInfo();
            ResumeLayout();
        }

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The reference comparison skips a refresh when the same schedule object is reported
            // again.
            if (e.PropertyName == "#BlindSchedule" && _schedule != _blindsModel.BlindSchedule)
            {
                _schedule = _blindsModel.BlindSchedule;
                UpdateScheduleInfo();
            }
        }

        private void _blindsModel_ScheduleInfoChangedEvent(object sender, EventArgs e)
        {
            UpdateScheduleInfo();
        }

        private void _txtName_TextChanged(object sender, EventArgs e)
        {
            if (_schedule == null)
                return;
            // Notifying the model triggers UpdateScheduleInfo, which writes the same text back
            // into the box. This comparison stops the second TextChanged from notifying again.
            if (_schedule.Name != _txtName.Text)
            {
                _schedule.Name = _txtName.Text;
                _schedule.SetNeedToSave(true);
                _blindsModel.NotifyScheduleInfoChanged();
            }
        }

        private void _txtDescription_TextChanged(object sender, EventArgs e)
        {
            if (_schedule == null)
                return;
            if (_schedule.Description != _txtDescription.Text)
            {
                _schedule.Description = _txtDescription.Text;
                _schedule.SetNeedToSave(true);
                _blindsModel.NotifyScheduleInfoChanged();
            }
        }

        private void _btnOK_Click(object sender, EventArgs e)
        {
            _controlsViewModel.NavigateBack();
        }

        private void UpdateScheduleInfo()
        {
            // A null schedule clears both boxes.
            _txtName.Text = (_schedule == null) ? "" : _schedule.Name;
            _txtDescription.Text = (_schedule == null) ? "" : _schedule.Description;
        }
    }
}
