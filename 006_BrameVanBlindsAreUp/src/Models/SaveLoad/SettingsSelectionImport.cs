/*
 * Adds two broad flags for display and alarm settings to the base selection, saves them under
 * "Import" and keeps the blinds model it was built for.
 */
namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
    public class SettingsSelectionImport : SettingsSelection
    {
        public readonly XBlindsModel BlindsModel;

        public SettingsSelectionImport(XBlindsModel blindsModel) :
            base("Import")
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
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool AlarmSettingsSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public override bool IsAnySelected(XBlindSchedule? blindSchedule)
        {
            // A null schedule gives false even when the display or alarm flags are set, unlike the
            // export selection.
            if (blindSchedule == null)
                return false;

            // Once a schedule exists, either extra flag on its own is enough to return true.
            return base.IsAnySelected(blindSchedule) ||
                   DisplaySettingsSelected ||
                   AlarmSettingsSelected;
        }
    }
}
