/*
 * Exposes the blinds schedule name as TitleText and the model's current time text as TimerText,
 * keeping both updated from events on the model and its schedule manager.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public class XBlindsDisplayViewModel : XObject
    {
        XBlindsModel _blindsModel;

        /// <summary>
        /// Subclasses can override this; both text getters return it until a value has been set.
        /// </summary>
        public virtual string DefaultText => "";

        /// <summary>
        /// Property change notifications are raised on the UI thread.
        /// </summary>
        protected override bool NotifyPropertyChangesOnUIThread => true;

        public XBlindsDisplayViewModel(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;
            // Four sources feed the title: a property change for the schedule or main title, and
            // two schedule info events. The time text has its own event.
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsModel.CurrentTimeTextChanged += _blindsModel_CurrentTimeTextChanged;
            _blindsModel.ScheduleInfoChangedEvent += _blindsModel_ScheduleInfoChangedEvent;
            _blindsModel.ScheduleManager.ScheduleInfoChanged += ScheduleManager_ScheduleInfoChanged;

            // Runs after subscribing, so the texts hold current values even if no event ever
            // fires.
            UpdateAll();
        }

        public string TitleText
        {
            get
            {
                return StringProperty(nameof(TitleText), DefaultText);
            }
            set
            {
                SetProperty(nameof(TitleText), value);
            }
        }

        public string TimerText
        {
            get
            {
                return StringProperty(nameof(TimerText), DefaultText);
            }
            set
            {
                SetProperty(nameof(TimerText), value);
            }
        }

        public XBlindsModel BlindsModel
        {
            get
            {
                return _blindsModel;
            }
        }

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to ShowMainTitle also refreshes the title, although the title text is only
            // the schedule name.
            if (e.PropertyName == "#BlindSchedule" || e.PropertyName == nameof(XBlindsModel.ShowMainTitle))
            {
                UpdateTitleText();
            }
        }

        private void _blindsModel_CurrentTimeTextChanged()
        {
            OnModelCurrentTimeTextChanged();
        }

        private void _blindsModel_ScheduleInfoChangedEvent(object sender, System.EventArgs e)
        {
            UpdateTitleText();
        }

        private void ScheduleManager_ScheduleInfoChanged(object sender, System.EventArgs e)
        {
            UpdateTitleText();
        }

        private void UpdateAll()
        {
            UpdateTitleText();
            OnModelCurrentTimeTextChanged();
        }

        private void UpdateTitleText()
        {
            TitleText = BlindsModel.BlindSchedule.Name;
        }

        private void OnModelCurrentTimeTextChanged()
        {
            TimerText = BlindsModel.CurrentTimeText;
        }
    }
}
