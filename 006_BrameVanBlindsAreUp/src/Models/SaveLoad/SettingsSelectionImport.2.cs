/*
 * Chooses which parts of an import to apply: the base schedule choices plus display and alarm
 * settings, both chosen by default.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
    public class SettingsSelectionImport : SettingsSelection
    {
        public SettingsSelectionImport(XBlindsModel blindsModel) : base("Import")
        {
			BlindsModel = blindsModel;
		}

		protected override void InitProperties()
        {
            base.InitProperties();

			DisplaySettingsSelected = true;
			AlarmSettingsSelected = true;
		}

		public bool DisplaySettingsSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public bool AlarmSettingsSelected
		{
			get => Get(true);
			set => Set(value);
		}

		public override bool IsAnySelected(XBlindSchedule schedule)
		{
			// A null schedule means nothing is selected, even when the display or alarm flags are
			// set.
			if (schedule == null) return false;

			return base.IsAnySelected(schedule) || DisplaySettingsSelected || AlarmSettingsSelected;
		}
	}
}
