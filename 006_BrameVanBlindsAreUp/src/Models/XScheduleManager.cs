using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Models
{
	/// <summary>
	/// Manages standard and custom blind schedules.
	///
	/// Custom schedules can be added, renamed, copied, saved, and deleted.
	///
	/// All notify events are fired on the UI thread.
	/// </summary>
	public class XScheduleManager
	{
		private List<XBlindSchedule> _internalSchedules;
		private List<XBlindSchedule> _customSchedules;
		private XBlindSchedule _defaultSchedule;

		/// <summary>
		/// Event when any schedule is loaded/added/removed.
		/// </summary>
		public event EventHandler<EventArgs> ScheduleListChanged;

		/// <summary>
		/// Event when the information about the Schedule changes.
		/// Note that this event is fired on the UI Thread.
		/// </summary>
		public event EventHandler<EventArgs> ScheduleInfoChanged;

		#region Create/destroy and creation helpers

		/// <summary>
		/// Internal schedules load synchronously so a default schedule exists as soon as the
		/// constructor returns. Custom schedules load on a background thread, so `_customSchedules`
		/// stays null until that load posts its result.
		/// </summary>
		public XScheduleManager()
		{
			LoadInternalSchedules();
			XObject.PostToBackgroundThread(LoadCustomSchedules);
		}

		/// <summary>
		/// Load the predefined schedules.
		/// </summary>
		private void LoadInternalSchedules()
		{
			_internalSchedules = new List<XBlindSchedule>();

			// Load the pre-defined schedules.
			List<XBlindSchedule> result = new List<XBlindSchedule>();
			result.Add(XPredefinedSchedules.scheduleSingleTableNoAntes());
			result.Add(XPredefinedSchedules.scheduleSingleTableBigBlindAntes());
			result.Add(XPredefinedSchedules.scheduleDecreasingLevelLengths());
			result.Add(XPredefinedSchedules.scheduleLowStart1000());
			result.Add(XPredefinedSchedules.scheduleLowStart3000());
			result.Add(XPredefinedSchedules.schedule90MinuteTurboNoAntes());
			result.Add(XPredefinedSchedules.schedule90MinuteTurboBigBlindAntes());
			result.Add(XPredefinedSchedules.scheduleMicroStakes());
			result.Add(XPredefinedSchedules.scheduleLongWithAntes());
			result.Add(XPredefinedSchedules.scheduleRedtooth());
			result.Add(XPredefinedSchedules.scheduleEmpty());

			// Store them as internal schedules.
			_internalSchedules.AddRange(result);

			// Find the default schedule.
			_defaultSchedule = FindInternalScheduleByName("10 players, 4 Hours, 3000 chips");
			// If the named default is not among the internal schedules, fall back to the first
			// one, so `_defaultSchedule` is never left null after construction.
			if (!XLog.AssertNotNull(_defaultSchedule, "_defaultSchedule", "LoadInternalSchedules"))
			{
				_defaultSchedule = _internalSchedules[0];
			}
		}

		/// <summary>
		/// Load the custom schedules.
		/// </summary>
		private void LoadCustomSchedules()
		{
			// Get a list of all files ending with "Custom*.csv" in the private app storage.
			string[] files = null;
			List<XBlindSchedule> customSchedulesResult = new List<XBlindSchedule>();
			try
			{
				// Only files directly in private storage whose names match "Custom*.csv" are
				// treated as custom schedules. The same prefix is used by `newCustomFileName`.
				files = Directory.GetFiles(XPlatform.FileSystem.PrivateAppStoragePath,
					"Custom*.csv", SearchOption.TopDirectoryOnly);
				if (files == null)
				{
					return;
				}

				foreach (var f in files)
				{
					// Each file has its own try block, so one unreadable schedule is logged and
					// skipped without stopping the rest from loading.
					try
					{
						string filename = Path.GetFileName(f);
						// Blocking on `.Result` is done on the background thread that runs this
						// method, not on the UI thread.
						XBlindSchedule newCustomSchedule = loadScheduleInternalStorageAsync(filename).Result;
						if (newCustomSchedule != null)
						{
							customSchedulesResult.Add(newCustomSchedule);
						}
						else
						{
							// Error already logged.
						}
					}
					catch (Exception ex)
					{
						XLog.Error(ex);
					}
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}

			// The list is replaced in one step on the UI thread. Even after an error,
			// `_customSchedules` becomes a list (possibly empty or partial) rather than staying
			// null.
			XObject.RunOnUIThread(() =>
			{
				// Load the results in UI thread.
				_customSchedules = customSchedulesResult;
				NotifyScheduleListChanged();
			});
		}

		#endregion  // Create/destroy and creation helpers

		/// <summary>
		/// Get list of all schedules.
		/// </summary>
		public List<XBlindSchedule> GetSchedules()
		{
			// A new list is built on each call, so callers can change it without touching the
			// stored lists. Custom schedules come first, then internal ones.
			List<XBlindSchedule> result = new List<XBlindSchedule>();
			if (_customSchedules != null)
			{
				result.AddRange(_customSchedules);
			}
			result.AddRange(_internalSchedules);

			return result;
		}

		/// <summary>
		/// Get default schedule (which should always be set).
		/// If this returns null, then it is serious, but not enough to terminate the app.
		/// </summary>
		public XBlindSchedule GetDefaultSchedule()
		{
			// Assume this was loaded during construction of the object.
			if (!XLog.AssertNotNull(_defaultSchedule, "_defaultSchedule", "GetDefaultSchedule"))
			{
				// Return a valid schedule from static data.
				return XPredefinedSchedules.scheduleSingleTableNoAntes();
			}
			return _defaultSchedule;
		}

		/// <summary>
		/// Locate a schedule based on CSV file name.
		/// </summary>
		public XBlindSchedule FindScheduleBySaveName(string scheduleSaveName)
		{
			// `_internalSchedules` is set in the constructor, so this guard only matters if that
			// load failed.
			if (!XLog.AssertNotNull(_internalSchedules, "_internalSchedules", "FindScheduleBySaveName"))
			{
				return null;
			}

			// Check standard CSV schedules.
			XBlindSchedule result = null;

			if (scheduleSaveName != null)
			{
				// Internal schedules are searched first, so an internal schedule wins when a
				// custom one has the same save name.
				result = _internalSchedules?.FirstOrDefault(s => s.SaveName == scheduleSaveName);
				if (result == null)
				{
					// Not found in internal schedules - look in custom.
					result = _customSchedules?.FirstOrDefault(s => s.SaveName == scheduleSaveName);
				}

				if (result == null)
				{
					XLog.Error("Schedule (save name) not found: '" + scheduleSaveName + "'");
				}
			}

			return result;
		}

		/// <summary>
		/// Locate a schedule based on internal name.
		/// </summary>
		public XBlindSchedule FindInternalScheduleByName(string scheduleName)
		{
			if (!XLog.AssertNotNull(_internalSchedules, "_internalSchedules", "FindInternalScheduleByName"))
			{
				return null;
			}

			// Check standard CSV schedules.
			var list = _internalSchedules?.Where(s => s.Name == scheduleName).ToList();
			// Matches on `Name` rather than `SaveName`; only internal schedules are searched, and
			// the first match is returned.
			return list?.FirstOrDefault();
		}

		/// <summary>
		/// Make a copy of current schedule and save as new.
		/// </summary>
		public XBlindSchedule CopyScheduleAndSaveAsNew(XBlindSchedule schedule)
		{
			// The generated file name is used as the new schedule's name.
			var name = newCustomFileName();
			XBlindSchedule newSchedule = XBlindSchedule.NewCustomSchedule(name, schedule);

			// A failed save has already shown a notification in `SaveCustomSchedule`, so null is
			// returned without a second message.
			if (!SaveCustomSchedule(newSchedule))
			{
				// Error already notified if fails.
				return null;
			}
			else
			{
				return newSchedule;
			}
		}

		public bool DeleteSchedule(XBlindSchedule schedule)
		{
			// Custom schedules may still be loading in the background, in which case nothing can
			// be deleted yet.
			if (!XLog.AssertNotNull(_customSchedules, "_customSchedules", "DeleteSchedule"))
			{
				return false;
			}

			// Null schedules and internal schedules are both rejected, since only custom schedules
			// have files of their own.
			if (!XLog.Assert(schedule != null && !schedule.IsInternalSchedule, "DeleteSchedule", "DeleteSchedule"))
			{
				XPlatform.NotificationMessage("Unable to delete an internal Schedule!");
				return false;
			}

			// The file is deleted before the schedule leaves the list. If deletion throws, the
			// list is left unchanged.
			if (!deleteFileInternalStorage(schedule.getFileName()))
			{
				XPlatform.NotificationMessage("Failed to delete Schedule!");
				return false;
			}

			if (_customSchedules.Contains(schedule))
			{
				_customSchedules.Remove(schedule);
				NotifyScheduleListChanged();
			}

			return true;
		}

		/// <summary>
		/// Called to load current schedule.
		/// This is always done only in Model construction.
		/// If no such schedule, leaves it unchanged.
		/// This class does operation in background, but presents result on UI thread.
		/// </summary>
		public async Task<bool> LoadCurrentScheduleAsync(XBlindsModel blindsModel)
		{
			try
			{
				// Look for files on disk (wrapper for async).
				var filename = blindsModel.BlindSchedule.getFileName();
				// With no saved file, the model's schedule is left exactly as it was and false is
				// returned.
				if (!File.Exists(FullPrivateStorageFilename(filename)))
				{
					return false;
				}

				// Load the schedule in background.
				var newSchedule = await loadScheduleInternalStorageAsync(filename);
				if (newSchedule == null)
				{
					// Error already logged.
					return false;
				}

				// Assign it in UI thread.
				blindsModel.BlindSchedule.PayoutCalculatorModel.Loading = true;
				// Info, levels and chip stacks are copied into the existing schedule object rather
				// than swapping the object, so anything holding a reference to it sees the loaded
				// data.
				blindsModel.BlindSchedule.CopyInfoOnly(newSchedule);
				blindsModel.BlindSchedule.CopyBlindLevelsOnly(newSchedule);
				blindsModel.BlindSchedule.CopyChipStacksOnly(newSchedule);
				blindsModel.BlindSchedule.FormatChipValuesAsCurrency = newSchedule.FormatChipValuesAsCurrency;
				blindsModel.BlindSchedule.FormatChipValuesAs100ths = newSchedule.FormatChipValuesAs100ths;
				// Data just read from disk matches the file, so it is not marked as needing a
				// save.
				blindsModel.BlindSchedule.SetNeedToSave(false);
				blindsModel.BlindSchedule.PayoutCalculatorModel.Loading = false;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Called to save schedule, when leaving the Blinds page.
		/// </summary>
		public void SaveCurrentSchedule(XBlindsModel blindsModel)
		{
			if (!XLog.AssertArgumentNotNull(blindsModel, "blindsModel", "SaveCurrentSchedule"))
			{
				return;
			}

			var schedule = blindsModel.BlindSchedule;
			// Nothing is written unless the schedule has unsaved changes.
			if (!schedule.getNeedToSave())
			{
				return;
			}

			// Save file.
			bool result;
			// The lock serialises writes made through this path on this manager.
			lock (this)
			{
				result = saveScheduleInternalStorage(schedule);
			}

			if (!result)
			{
				XPlatform.NotificationMessage("Failed to save Current Schedule!");
			}
		}

		/// <summary>
		/// Save or update a custom schedule in Private storage.
		/// </summary>
		public bool SaveCustomSchedule(XBlindSchedule schedule)
		{
			if (!XLog.AssertArgumentNotNull(schedule, "schedule", "SaveCustomSchedule"))
			{
				return false;
			}

			if (!XLog.AssertNotNull(_customSchedules, "_customSchedules", "SaveCustomSchedule"))
			{
				return false;
			}

			if (saveScheduleInternalStorage(schedule))
			{
				// Matching by `Id` means saving an existing custom schedule again updates its file
				// without adding a duplicate. New schedules go to the front of the list.
				if (!_customSchedules.Exists((s) => s.Id == schedule.Id))
				{
					_customSchedules.Insert(0, schedule);
					NotifyScheduleListChanged();    // New schedule created - set selection to it.
				}
				return true;
			}
			else
			{
				XPlatform.NotificationMessage("Failed to save Schedule!");
				return false;
			}
		}

		#region Internal File Storage operations

		private bool saveScheduleInternalStorage(XBlindSchedule schedule)
		{
			try
			{
				var filename = FullPrivateStorageFilename(schedule.getFileName());

				string result = ScheduleOps.ScheduleToText(schedule, null);
				// The whole file is rewritten from the schedule's text each time.
				XFile.WriteAllText(filename, result, false);

				// The need-to-save flag is cleared only after the write succeeded.
				schedule.SetNeedToSave(false);

				return true;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return false;
			}
		}

		private async Task<XBlindSchedule> loadScheduleInternalStorageAsync(string filename)
		{
			try
			{
				string fullpath = FullPrivateStorageFilename(filename);

				var file = await XCsvFile.LoadAsync(fullpath, false);

				return ScheduleOps.ScheduleFromText(fullpath, file.Lines, null);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return null;
			}
		}

		private bool deleteFileInternalStorage(string filename)
		{
			filename = FullPrivateStorageFilename(filename);
			try
			{
				// `File.Delete` does not throw when the file is missing, so deleting an
				// already-removed schedule still returns true.
				File.Delete(filename);
				return true;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return false;
			}
		}

		private string newCustomFileName()
		{
			string result = "";
			// Tries Custom1.csv through Custom1000.csv and takes the first name with no file. If
			// all 1000 exist, the last name tried (Custom1000.csv) is returned.
			for (int i = 1; i <= 1000; i++)
			{
				result = "Custom" + i.ToString() + ".csv";
				if (!File.Exists(FullPrivateStorageFilename(result)))
				{
					break;
				}
			}
			return result;
		}

		private string FullPrivateStorageFilename(string filename)
		{
			return Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, filename);
		}

		#endregion // Internal File Storage operations

		#region UI Events

		private void NotifyScheduleListChanged()
		{
			// Handlers always run on the UI thread: calls from other threads re-post themselves
			// there.
			if (!XObject.OnUIThread)
			{
				XObject.PostToUIThread(() => NotifyScheduleListChanged());
				return;
			}

			try
			{
				// Handler exceptions are logged so a failing subscriber cannot break the caller.
				ScheduleListChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		/// <summary>
		/// Called when number of chips or denoms change.
		/// This should cause recalc even if no change to model.
		/// </summary>
		public void NotifyScheduleInfoChanged()
		{
			if (!XObject.OnUIThread)
			{
				XObject.PostToUIThread(() => NotifyScheduleInfoChanged());
				return;
			}

			try
			{
				ScheduleInfoChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		#endregion // UI Events
	}
}
