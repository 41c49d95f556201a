/*
 * Adds flags for display, alarm and call-the-clock settings to the base selection, saves them
 * under the given name ("Export" by default) and keeps the blinds model it was built for. Its
 * IsAnySelected adds these extra flags to the base check and counts the early warning flags only
 * when the user has that feature.
 */
namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
    public class SettingsSelectionExport : SettingsSelection
    {
        public readonly XBlindsModel BlindsModel;

        public SettingsSelectionExport(XBlindsModel blindsModel, string saveNameForReadWrite = "Export") :
            base(saveNameForReadWrite)
        {
            BlindsModel = blindsModel;
        }

        /// <summary>
        /// All flags start as true; RestoreInstanceState in the base constructor then applies any
        /// saved values over these defaults.
        /// </summary>
        protected override void InitProperties()
        {
            base.InitProperties();

            SidebarsSelected = true;
            MainDisplaySelected = true;
            ColoursSelected = true;
            BackgroundImageSelected = true;

            EndOfLevelSoundSelected = true;
            EndOfLevelVibrateSelected = true;
            EndOfLevelSpeechSelected = true;

            EarlyWarningSoundSelected = true;
            EarlyWarningVibrateSelected = true;
            EarlyWarningSpeechSelected = true;

            CallTheClockSelected = true;
        }

        public bool SidebarsSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool MainDisplaySelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool ColoursSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool BackgroundImageSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool EndOfLevelSoundSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool EndOfLevelVibrateSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool EndOfLevelSpeechSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool EarlyWarningSoundSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool EarlyWarningVibrateSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool EarlyWarningSpeechSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool CallTheClockSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        /// <summary>
        /// Unlike IsAnySelected, this ignores whether the user has the early warning feature.
        /// </summary>
        public bool IsAnyEarlyWarningSelected => (EarlyWarningSoundSelected || EarlyWarningVibrateSelected ||
                                                 EarlyWarningSpeechSelected);

        public override bool IsAnySelected(XBlindSchedule? blindSchedule)
        {
            if (base.IsAnySelected(blindSchedule)) return true;
            // These flags return true whatever the schedule contains, so even a null schedule
            // gives true when, for example, ColoursSelected is set.
            if (SidebarsSelected || MainDisplaySelected || ColoursSelected || BackgroundImageSelected)
                return true;
            if (EndOfLevelSoundSelected || EndOfLevelVibrateSelected || EndOfLevelSpeechSelected)
                return true;
            // Early warning flags count only when the user has that feature; without it, a
            // selection made up of only those flags gives false.
            if (AppConfig.UserHasFeatureEarlyWarningAlarm)
            {
                if (EarlyWarningSoundSelected || EarlyWarningVibrateSelected || EarlyWarningSpeechSelected)
                    return true;
            }

            // Call-the-clock is the last flag checked; if none of the checks above matched, this
            // one alone decides the result.
            if (CallTheClockSelected)
                return true;

            return false;
        }
    }
}
