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

		public bool IsFirstLevel()
		{
			// Level numbers start at 1, so level 0 or below also counts as the first level.
			return (CurrentLevel <= 1);
		}

		#region Saved to app settings
		
		/// <summary>
		/// The delayed task is made once and then reused. forceSave marks the schedule as needing a
		/// save before the write is queued or run, and saveImmediately runs the write at once, off
		/// the UI thread.
		/// </summary>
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
			// Fractional minutes round to the nearest second, e.g. 2.5 minutes gives 150 and 0.33
			// minutes gives 19.8, so 20. Math.Round rounds exact halves to even.
			if (IsOnBreak)
				return ((int) Math.Round(60.0 * BreakMinutes));
			return ((int) Math.Round(60.0 * CurrentLevelMinutes));
		}
		
		#endregion



		#region Player Tracking
		
		#endregion
		public bool ImportExportPlayerDatabaseToolsSectionExpanded { set { Set(value); } }



		#endregion

		public void DumpState()
		{
			XLog.Info("XBlindsModel:");
			XLog.Info("  _timerStarted  = {0}", _timerStarted);
			XLog.Info("  _timeRemaining = {0}", _timeRemaining);
			XLog.Info("  _ended = {0}", this._ended);
			XLog.Info("  _endOfLevelAlarmSounded = {0}", this._endOfLevelAlarmSounded);
			XLog.Info("  _earlyWarningAlarmSounded = {0}", this._earlyWarningAlarmSounded);
			XLog.Info("  Running = {0}", this.Running);
			XLog.Info("  CurrentLevel = {0}", this.CurrentLevel);
			XLog.Info("  IsOnBreak = {0}", this.IsOnBreak);
			XLog.Info("  CurrentTimeText = {0}", this.CurrentTimeText);
			XLog.Info("  MainMessageText = {0}", this.MainMessageText);
			XLog.Info("  LevelMinutes = {0}", this.LevelMinutes);
			XLog.Info("  FullScreen = {0}", this.FullScreen);
			XLog.Info("  EndOfLevelAlarmSoundName = {0}", this.EndOfLevelAlarmSoundName);
		}
	}
}
