/*
 * Records which display, alarm and call-the-clock groups are chosen for export, on top of the
 * schedule choices held by SettingsSelection. Every flag starts true, and IsAnySelected reports
 * whether at least one chosen group would be exported.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
    public class SettingsSelectionExport : SettingsSelection
    {
        /// <summary>
        /// The save name defaults to "Export" and is passed on to the base.
        /// </summary>
        public SettingsSelectionExport(XBlindsModel blindsModel, string settingsSaveName = "Export") : base(settingsSaveName)
        {
			BlindsModel = blindsModel;
		}

		/// <summary>
		/// Writes true to every flag, which is also what each getter returns when unset, so an
		/// export starts with everything chosen.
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
            get => Get(true);
            set => Set(value);
        }

		public bool MainDisplaySelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool ColoursSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool BackgroundImageSelected
		{
			get => Get(true);
			set => Set(value);
		}


		public bool EndOfLevelSoundSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool EndOfLevelVibrateSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool EndOfLevelSpeechSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool EarlyWarningSoundSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool EarlyWarningVibrateSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool EarlyWarningSpeechSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool CallTheClockSelected
		{
			get => Get(true);
			set => Set(value);
		}


		/// <summary>
		/// Ignores the early-warning feature check that IsAnySelected applies.
		/// </summary>
		public bool IsAnyEarlyWarningSelected
		{
			get
			{
				return EarlyWarningSoundSelected ||
						EarlyWarningVibrateSelected ||
						EarlyWarningSpeechSelected;
			}
		}


		/// <summary>
		/// Checks the base choices first, then display, end-of-level alarms, early warning and call
		/// the clock; only the base uses the schedule. Example: if only early-warning flags are set
		/// and the user lacks that feature, the result is false.
		/// </summary>
		public override bool IsAnySelected(XBlindSchedule schedule)
		{
			if (base.IsAnySelected(schedule)) return true;

			if (SidebarsSelected || MainDisplaySelected || ColoursSelected || BackgroundImageSelected)
			{
				return true;
			}

			if (EndOfLevelSoundSelected || EndOfLevelVibrateSelected || EndOfLevelSpeechSelected)
			{
				return true;
			}

			if (AppConfig.UserHasFeatureEarlyWarningAlarm)
			{
				if (EarlyWarningSoundSelected || EarlyWarningVibrateSelected || EarlyWarningSpeechSelected)
				{
					return true;
				}
			}

			if (CallTheClockSelected)
			{
				return true;
			}

			return false;
		}
	}
}
