/*
 * Holds boolean flags that choose which sections of saved settings take part in an operation; the
 * flags live in XObject's property store and can be saved to app settings under a name.
 * Construction sets every flag to true and then restores any saved values. After that, each
 * property change starts a delayed task that raises SelectionChanged on the UI thread and saves
 * the flags. Derived classes add their own flags and extend InitProperties and IsAnySelected.
 */
using System;
using XLib;

namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
    public class SettingsSelection : XObject
    {
        public SettingsSelection(string? settingsSaveName)
        {
            // This virtual call runs before the body of any derived constructor, so overrides must
            // not rely on fields that a derived constructor sets.
            InitProperties();

            if (settingsSaveName != null)
            {
                // Saved values replace the defaults just set; the delayed task is still null at
                // this point, so these changes neither raise the event nor save.
                RestoreInstanceState(XPlatform.AppSettings(), settingsSaveName);
                _settingsSaveName = settingsSaveName;
            }

            _selectionChangedDelayed = new XDelayedTask(OnSelectionChanged, 100);
        }

        protected virtual void InitProperties()
        {
            TournamentInfoSelected = true;
            ChipStacksSelected = true;
            ChipListSelected = true;
            BlindsScheduleSelected = true;
            MoneyAndPrizesSelected = true;
            SeatingSelected = true;
        }

        public bool TournamentInfoSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool ChipStacksSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool ChipListSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool BlindsScheduleSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool MoneyAndPrizesSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public bool SeatingSelected
        {
            get => Get(defaultValue: true);
            set => Set(value);
        }

        public void SelectAll()
        {
            SetAll(true);
        }

        public void SelectNone()
        {
            SetAll(false);
        }

        /// <summary>
        /// Acts on every property whose name ends in "Selected", including properties of derived
        /// classes, so a new flag must follow that naming to be included.
        /// </summary>
        public void SetAll(bool set)
        {
            var propertyNames = PropertyNames;
            foreach (var propertyName in propertyNames)
                if (propertyName.EndsWith("Selected"))
                    SetProperty(propertyName, set);
        }

        public virtual bool IsAnySelected(XBlindSchedule? blindSchedule)
        {
            if (blindSchedule == null)
                return false;

            // A section counts only when the schedule has content for it and its flag is set; for
            // example, ChipStacksSelected set on its own gives false if the schedule has no chip
            // stacks.
            if ((blindSchedule.HasName && TournamentInfoSelected) ||
                (blindSchedule.HasChipStacks && ChipStacksSelected) ||
                (blindSchedule.HasNonEmptyChipList && ChipListSelected) ||
                (blindSchedule.HasAnyBlindLevels && BlindsScheduleSelected) ||
                (blindSchedule.HasPayCalc && MoneyAndPrizesSelected) ||
                (blindSchedule.HasSeatingSettings && SeatingSelected))
            {
                return true;
            }

            return false;
        }

        public event Action? SelectionChanged;

        protected override void OnPropertyChanged(string propertyName)
        {
            // The null check is needed because InitProperties and the restore run before the task
            // is created.
            _selectionChangedDelayed?.Start();
            base.OnPropertyChanged(propertyName);
        }

        private void OnSelectionChanged()
        {
            RunOnUIThread(() => SelectionChanged?.Invoke());
            // The flags are saved after the event is raised, and only when a save name was given.
            SaveToAppSettings();
        }

        private void SaveToAppSettings()
        {
            if (_settingsSaveName != null)
                SaveInstanceState(XPlatform.AppSettings(), _settingsSaveName);
        }

        private string? _settingsSaveName;
        private XDelayedTask _selectionChangedDelayed;
        public bool TourneyInfoNotOptional;
    }
}
