/*
 * Display view model that mirrors the blinds model's schedule name and current time text into its
 * own properties and owns the seating display view model. The constructor subscribes to four model
 * events, then UpdateAll seeds both values at once. Each handler just copies the current model
 * value again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels.BlindsDisplay
{
    public partial class XBlindsDisplayViewModel : XObject
    {
        #region Private fields

        private readonly XBlindsModel _blindsModel;

        #endregion // Private fields

        #region Constructor

        public XBlindsDisplayViewModel(XBlindsModel i_BlindsModel)
        {
            this._blindsModel = i_BlindsModel;
            this._blindsModel.PropertyChanged += new PropertyChangedEventHandler(_blindsModel_PropertyChanged);
            this._blindsModel.CurrentTimeTextChanged += new Action(_blindsModel_CurrentTimeTextChanged);
            this._blindsModel.ScheduleInfoChangedEvent += new EventHandler<EventArgs>(_blindsModel_ScheduleInfoChangedEvent);
            this._blindsModel.ScheduleManager.ScheduleInfoChanged += new EventHandler<EventArgs>(ScheduleManager_ScheduleInfoChanged);

            // Created from the same model, so both view models observe one source.
            this.SeatingDisplayViewModel = new SeatingDisplayViewModel(this._blindsModel);

            // Seeds the properties now, since the subscribed events fire only on later changes.
            UpdateAll();
        }

        #endregion // Constructor

        #region Overriddes

        /// <summary>
        /// True makes XObject raise this object's change notifications on the UI thread, so model
        /// events from other threads can set its properties.
        /// </summary>
        protected override bool NotifyPropertyChangesOnUIThread => true;

        #endregion // Overrides

        #region Public properties

        public string TourneyTitleText
        {
            get => GetString();
            set => Set(value);
        }

        public XBlindsModel BlindsModel => this._blindsModel;
        public readonly SeatingDisplayViewModel SeatingDisplayViewModel;

        #endregion // Public properties

        #region Events

        private void _blindsModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // "#BlindSchedule" is a property name raised by the model for the schedule; the title
            // is read again for it or for ShowMainTitle, and other properties are ignored.
            if (e.PropertyName == "#BlindSchedule" || e.PropertyName == nameof(BlindsModel.ShowMainTitle))
                UpdateTourneyTitleText();
        }

        private void _blindsModel_CurrentTimeTextChanged()
        {
            this.OnModelCurrentTimeTextChanged();
        }

        private void _blindsModel_ScheduleInfoChangedEvent(object? sender, EventArgs e)
        {
            this.UpdateTourneyTitleText();
        }

        private void ScheduleManager_ScheduleInfoChanged(object? sender, EventArgs e)
        {
            this.UpdateTourneyTitleText();
        }

        #endregion // Events

        #region Private methods

        private void UpdateAll()
        {
            this.UpdateTourneyTitleText();
            this.OnModelCurrentTimeTextChanged();
        }

        private void UpdateTourneyTitleText()
        {
            this.TourneyTitleText = BlindsModel.BlindSchedule.Name;
        }

        private void OnModelCurrentTimeTextChanged()
        {
            this.TimerText = this.BlindsModel.CurrentTimeText;
        }

        #endregion // Private methods
    }
}
