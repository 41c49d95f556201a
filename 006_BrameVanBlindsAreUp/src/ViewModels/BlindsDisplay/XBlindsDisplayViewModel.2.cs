using System;
using System.ComponentModel;

using XLib;
using BrameVan.BlindsAreUp.Models;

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

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names affect the title; all other model changes are ignored
            // here.
            if (e.PropertyName == "#BlindSchedule" || e.PropertyName == "ShowMainTitle")
            {
                UpdateTitleText();
            }
        }

        private void UpdateTitleText() { TitleText = BlindsModel.BlindSchedule.Name; }
    }
}
