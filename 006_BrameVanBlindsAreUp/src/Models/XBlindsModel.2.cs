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

		public bool isFirstLevel()
		{
			return (CurrentLevel <= 1);
		}

		#region Saved to app settings
		
		public void SaveCurrentSchedule(bool saveImmediately = false, bool forceSave = true)
		{
			if (_delayedSaveCurrentSchedule == null)
			{
				_delayedSaveCurrentSchedule = new XDelayedTask(() => { ScheduleManager.SaveCurrentSchedule(this); }, delay: 1000, runOnUIThread: false);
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
