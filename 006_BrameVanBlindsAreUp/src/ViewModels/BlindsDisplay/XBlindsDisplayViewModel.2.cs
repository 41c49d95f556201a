using System;
using System.ComponentModel;

using XLib;
using BrameVan.BlindsAreUp.Models;
using static XLib.XEvents.XEvent;

namespace BrameVan.BlindsAreUp.ViewModels.BlindsDisplay
{
    public partial class XBlindsDisplayViewModel : XObject
    {
        /// <summary>
        /// Used for both texts until a value is set; derived classes may replace it.
        /// </summary>
        public virtual string DefaultText => "";
        
        public string TitleText
        {
            get => GetString(DefaultText, nameof (TitleText));
            set => Set(value, nameof (TitleText));
        }

        public string TimerText
        {
            get => GetString(DefaultText, nameof (TimerText));
            set => Set(value, nameof (TimerText));
        }

        public XBlindsDisplayViewModel(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsModel.CurrentTimeTextChanged += _blindsModel_CurrentTimeTextChanged;
            _blindsModel.ScheduleInfoChangedEvent += _blindsModel_ScheduleInfoChangedEvent;
            // The title is refreshed from the model, from the model's schedule-info event, and
            // from the schedule manager's event, so a schedule change reaches it by any of these
            // routes.
            _blindsModel.ScheduleManager.ScheduleInfoChanged += ScheduleManager_ScheduleInfoChanged;

            // Fills both texts at construction so the view never waits for the first event.
            UpdateAll();
        }

        public XBlindsModel BlindsModel => _blindsModel;
        /// <summary>
        /// Property change notifications are raised on the UI thread, because the timer events may
        /// arrive from other threads.
        /// </summary>
        protected override bool NotifyPropertyChangesOnUIThread => true;

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names affect the title; all other model changes are ignored
            // here.
            if (e.PropertyName == "#BlindSchedule" || e.PropertyName == "ShowMainTitle")
            {
                UpdateTitleText();
            }
        }

        private void _blindsModel_CurrentTimeTextChanged() { OnModelCurrentTimeTextChanged(); }
        private void _blindsModel_ScheduleInfoChangedEvent(object sender, EventArgs e) { UpdateTitleText(); }
        private void ScheduleManager_ScheduleInfoChanged(object sender, EventArgs e) { UpdateTitleText(); }

        private void UpdateAll()
        {
            UpdateTitleText();
            OnModelCurrentTimeTextChanged();
        }

        private void UpdateTitleText() { TitleText = BlindsModel.BlindSchedule.Name; }
        private void OnModelCurrentTimeTextChanged() { TimerText = BlindsModel.CurrentTimeText; }
    }
}
