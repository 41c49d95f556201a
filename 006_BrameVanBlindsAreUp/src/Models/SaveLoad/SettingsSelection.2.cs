using System;

using XLib;

namespace BrameVan.BlindsAreUp.Models.SaveLoad
{
	/// <summary>
	/// The user can select which parts of a schedule to send.
	/// Each property in this class represents a part of schedule the user can toggle On/Off.
	/// </summary>
	public partial class SettingsSelection : XObject
	{
		public event Action SelectionChanged;

		/// <summary>
		/// A null save name means the selection is neither restored from nor saved to app settings.
		/// </summary>
		public SettingsSelection(string settingsSaveName)
		{
			InitProperties();
			if (!(settingsSaveName is null))
			{
				// Restore the previous settings
				RestoreInstanceState(XPlatform.AppSettings(true), settingsSaveName);
				// Set after restoring; until then SaveToAppSettings does nothing, so restored
				// values are not saved straight back.
				_settingsSaveName = settingsSaveName; // After restoring so that it does not get saved immediately
			}
			// Created last so the property changes made during setup and restore find it null and
			// start no notification.
			_selectionChangedDelayed = new XDelayedTask(OnSelectionChanged, 100);
		}

		protected virtual void InitProperties()
		{
			TournamentInfoSelected = true;
			ChipStacksSelected = true;
			ChipListSelected = true;
			BlindsScheduleSelected = true;
			MoneyAndPrizesSelected = true;
		}

		#region Public properties

		public bool TournamentInfoSelected
		{
			get { return Get(true); }
			set { Set(value); }
		}

		public bool ChipStacksSelected
		{
			get { return Get(true); }
			set { Set(value); }
		}

		public bool ChipListSelected
		{
			get { return Get(true); }
			set { Set(value); }
		}

		public bool BlindsScheduleSelected
		{
			get { return Get(true); }
			set { Set(value); }
		}

		public bool MoneyAndPrizesSelected
		{
			get { return Get(true); }
			set { Set(value); }
		}

		#endregion

		#region Public methods

		public void SelectAll()
		{
			SetAll(true);
		}

		public void SelectNone()
		{
			SetAll(false);
		}

		public void SetAll(bool select)
		{
			foreach(var propertyName in PropertyNames)
			{
				// Only properties whose names end in "Selected" are toggled, so subclasses can add
				// options by following that naming.
				if (propertyName.EndsWith("Selected"))
					SetProperty(propertyName, select);
			}
		}

		/// <summary>
		/// Is at least one of the options to export selected for a schedule?
		/// I.e. if false, skip this one and try the next on in a queue.
		/// </summary>
		public virtual bool IsAnySelected(XBlindSchedule schedule)
		{
			// A null schedule counts as having nothing selected.
			if (schedule is null)
				return false;
			if ((schedule.HasName && TournamentInfoSelected) ||
				(schedule.HasChipStacks && ChipStacksSelected) ||
				(schedule.HasNonEmptyChipList && ChipListSelected) ||
				(schedule.HasAnyBlindLevels && BlindsScheduleSelected) ||
				(schedule.HasPayCalc && MoneyAndPrizesSelected))
				return true;
			return false;
		}

		#endregion

		#region Events

		/// <summary>
		/// Changes are batched; listeners are notified and the selection saved 100 ms after the
		/// last change.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			_selectionChangedDelayed?.Start();
			base.OnPropertyChanged(propertyName);
		}

		void OnSelectionChanged()
		{
			// SelectionChanged is raised on the UI thread while the save runs on the calling
			// thread.
			RunOnUIThread(() => { SelectionChanged?.Invoke(); });
			SaveToAppSettings();
		}

		#endregion

		#region Save/Load

		void SaveToAppSettings()
		{
			if (!(_settingsSaveName is null))
			{
				SaveInstanceState(XPlatform.AppSettings(true), _settingsSaveName);
			}
		}

		#endregion
	}
}
