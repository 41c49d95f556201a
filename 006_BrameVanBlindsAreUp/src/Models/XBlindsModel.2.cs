using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using System.Drawing;
using System.Diagnostics;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Models.Chips;
using XPokerRef.Models;

namespace BrameVan.BlindsAreUp.Models
{
	public partial class XBlindsModel : XObject
	{

		public void RestoreAppSettings(ISettings appSettings)
		{
			RestoreInstanceState(appSettings, "BlindsModel");
		}

		void SaveTimeState()
		{
			SaveTimeState(XPlatform.AppSettings(true), "BlindsModel");
		}

		void RestoreUpgradeBlindsSchedule(ISettings state, string objectPath)
		{
			try
			{
				// Upgrade 1: Changed naming scheme for default schedules. Need to save new name and use it
				// Find the saved schedule name.  This is a special period of time when BlindSchedule may be null (while it's loading),
				// so we use the string 'scheduleNameSaved' for this time.
				string BlindsSchedule = GetInstanceStateString(state, objectPath, "BlindsSchedule", null);

				// Get the last schedule used, if any
				bool scheduleLoaded = ScheduleManager.LoadCurrentSchedule(this);

				// If failed to get a schedule then this is an upgrade from v2 to v3 where ChipList has just been introduced
				// Try to load the schedule by name.  loadSchedScheduleByName() will restore this schedule's chip list or create one
				// from the (old) saved chip stacks or default chip list
				if (!scheduleLoaded && BlindsSchedule != null)
				{
					XBlindSchedule schedule = ScheduleManager.FindScheduleBySaveName(BlindsSchedule);
					if (schedule != null)
					{
						BlindSchedule.CopyInfoOnly(schedule);
						BlindSchedule.CopyBlindLevelsOnly(schedule);
						BlindSchedule.ChipStacks.LoadFromVersion2Settings(state);
						SaveCurrentSchedule();
						scheduleLoaded = true;
					}
				}
				
				if (!scheduleLoaded)
				{
					// Those previous attempts failed, which probably means this is the first time running this app.
					// Load the default schedule.
					XBlindSchedule schedule = ScheduleManager.FindInternalScheduleByName("10 players, 4 Hours, 3000 chips");
					if (!XLog.AssertNotNull(schedule, "schedule"))
						schedule = ScheduleManager.Schedules[0];

					BlindSchedule.InitChipList();
					BlindSchedule.ChipList.ResetToDefaultChipList();
					BlindSchedule.CopyAllFrom(schedule);
					SaveCurrentSchedule();
				}

				// Load the payout modes for the schedule after the schedule is loaded
				BlindSchedule.PayoutCalculatorModel.RestoreState();
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}

			NotifyScheduleChanged();
		}

		public bool isFirstLevel()
		{
			return (CurrentLevel <= 1);
		}

		#region Saved to app settings
		
		public void SaveCurrentSchedule(bool saveImmediately = false, bool forceSave = true)
		{
			if (_delayedSaveCurrentSchedule == null)
			{
				_delayedSaveCurrentSchedule = new XDelayedTask(() => { ScheduleManager.SaveCurrentSchedule(this); }, delayMilli: 1000, runOnUIThread: false);
			}

			if (forceSave) BlindSchedule.SetNeedToSave(true);

			if (saveImmediately)
			{
				_delayedSaveCurrentSchedule.RunNow(runOnUIThread: false);
			}
			else
			{
				_delayedSaveCurrentSchedule.Start();
			}
		}

		#endregion


		#region Visual Settings



		#region Time Left

		public int LevelOrBreakSeconds()
		{
			if (IsOnBreak)
				return ((int) Math.Round(60.0 * BreakMinutes));
			return ((int) Math.Round(60.0 * CurrentLevelMinutes));
		}
		
		#endregion



		#region Player Tracking
		
		#endregion
		public bool ImportExportPlayerDatabaseToolsSectionExpanded { set { Set(value); } }



		#endregion
	}
}
