/*
 * Holds the title and timer strings for the blinds display, stored through the base object's
 * GetString and Set under each property's name; the title is refreshed from the blind schedule's
 * name.
 */
using System;
using System.ComponentModel;

using XLib;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.ViewModels.BlindsDisplay
{
    public partial class XBlindsDisplayViewModel : XObject
    {
        /// <summary>
        /// Fallback passed to GetString by both text properties; subclasses may override it.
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

        private void UpdateTitleText() { TitleText = BlindsModel.BlindSchedule.Name; }
    }
}
