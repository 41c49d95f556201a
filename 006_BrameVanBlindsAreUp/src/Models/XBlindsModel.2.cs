using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrameVan.BlindsAreUp.AppUtil;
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
		public XBlindsModel()
		{
			_currentTimeText = "";

			// Set autoTourneyEnd on so that (when started) normal tournaments, tourney's end on their own.
			// However we may turn this off for other apps like ChipSet.
			AutoTourneyEnd = true;

			// We want to do as little work while restoring state as posible for a fast launch.
			// This flag lets other handlers know that they should do less work.
			RestoringState = true;
			_timerStarted = 0;

			DontSaveProperty("UserSubscriptionLevel");
			DontSaveProperty("OutlineColor");
			DontSaveProperty("IsServerRunning");
			DontSaveProperty("IsConnectedAsRemoteControl");
			DontSaveProperty("IsConnectedAsRemoteDisplay");

			AppConfig.SubscriptionLevel.Changed += () => { UserSubscriptionLevel = AppConfig.SubscriptionLevel.Value; };
			UserSubscriptionLevel = AppConfig.SubscriptionLevel.Value;
			
			ScheduleManager = new XScheduleManager();

			PlayerTrackingMode = XPlatform.AppSettings(true).GetEnumValue("BlindsModel.PlayerTrackingMode", PlayerTrackingMode.NumbersOnly);

			// Do this before InitLevelTime() because the schedule affects the timing
			BlindSchedule = XBlindSchedule.NewCurrentSchedule(this);
			BlindSchedule.PropertyChanged += BlindSchedule_PropertyChanged;

			// Alarm is initialized here, but ultimatly loaded from the saved state during RestoreInstanceState, if it exists.
			AlarmOps = new XAlarmOps(this);

			// PlayerDatabase and GameStatus objects are initialized here, but ultimatly loaded from the saved state during RestoreInstanceState, if it exists.
			// Load this async after the app has launched to save startup time.
			PlayerDatabase = new PlayerDatabase(this);
			GameStatus = new GameStatusModel(this);

			GameHistory = new GameHistoryModel(this);

			SidebarModel = new SidebarModel(this);

			TourneyEvents = new TourneyEvents(this, GameStatus);
			TourneyLog = new TourneyLog(TourneyEvents);
			if (AppConfig.EnableWebServerFeature) TourneyServerModel = new TourneyServerModel(this);

			IsServerRunning = false;
			IsConnectedAsRemoteControl = false;
			IsConnectedAsRemoteDisplay = false;

			BlindSchedule.ChipStacks.PropertyChanged += (s, e) =>
			{
				if (!RestoringState) SaveCurrentSchedule();
			};

			InitPrevNextModes();

			AskForPlayerTrackingMode = true;

			// UI
			UseLevelLengthsFromSchedule = true;
			PauseAfterEveryLevel = false;

			DictionaryShowIndexSidebar = true;
			DictionarySelectedCategory = DictionaryCategory.PokerFace;

			GameManagementToolsSectionExpanded = true;

			ServerToolsSectionExpanded = false;
			ClientToolsSectionExpanded = false;

			ReferenceToolsSectionExpanded = true;
			SystemToolsSectionExpanded = true;
			SystemShortcutsSectionExpanded = true;
			PokerStrategyToolsSectionExpanded = true;
			ImportExportToolsSectionExpanded = AppConfig.UserHasFeatureImportExport;
			ImportExportPlayerDatabaseToolsSectionExpanded = AppConfig.UserHasFeatureEditPlayerDatabase;

			// Alarm Section
			EndOfLevelAlarmSectionExpanded = true;
			EndOfLevelAlarmEnabled = true;
			EndOfLevelAlarmSoundName = "";
			MaxAlarmLength = 5;
			
			AlarmVibrate = false;
			AlarmVibrateNum = AlarmVibrateType.Short;
			
			AlarmSpeechEnabled = false;
			AlarmSpeechStartTournamentEnabled = true;
			AlarmSpeechStartTournament = "Good luck everyone in today's tournament";
			AlarmSpeechNewLevelEnabled = true;
			AlarmSpeechNewLevel = "Blinds are up next hand";
			AlarmSpeechBlindAmountsEnabled = true;
			AlarmSpeechBlindAmountsIntro = "Blinds will be";
			AlarmSpeechAnteAmountIntro = "with an ante of";
			AlarmSpeechBreakAnnouncementEnabled = true;
			AlarmSpeechBreakAnnouncement = "We are now on a break";
			
			// Early Warning Alarm Section
			EarlyWarningAlarmSectionExpanded = AppConfig.UserHasFeatureEarlyWarningAlarm;
			EarlyWarningAlarmEnabled = false;
			EarlyWarningAlarmSeconds = 30;
			EarlyWarningAlarmSoundName = "Tannoy";
			EarlyWarningMaxAlarmLength = 5;

			EarlyWarningAlarmVibrate = false;
			EarlyWarningAlarmVibrateNum = AlarmVibrateType.Short;

			EarlyWarningAlarmSpeechEnabled = false;
			EarlyWarningAlarmLevelSpeech = (XPlatform.IsWindows ? "Warning, the current blinds level will end soon" : "Warning. The current blinds level will end soon");
			EarlyWarningAlarmBreakSpeech = (XPlatform.IsWindows ? "Warning, the break is ending soon" : "Warning. The break is ending soon");

			// Call the Clock Section
			CallTheClockSectionExpanded = true;

			// Notifications Section
			NotificationsSectionExpanded = AppConfig.UserHasFeatureNotifications;
			NotificationsEnabled = true;

			// Visual Settings Section
			ShowMainTitle = true;
			ShowCurrentLevelNumber = true;
			ShowPrevNextBlinds = true;
			ShowUpcomingBreaks = false;
			ShadowsOnText = true;
			OutlineText = false;
			OutlineColor = Color.DimGray;

			LeftSidebarWidth = SidebarWidthType.Default;
			RightSidebarWidth = SidebarWidthType.Default;

			BackgroundImageSource = XBackgroundImageSource.None;
			BackgroundImageName = "clock01.jpg";

			// Gestures Section
			SwipeForFullScreen = true;
			TapTimeToStartPause = true;
			TapPrevNextToChangeLevel = true;
			TapSidebarToViewSettings = true;
			EnableResetConfirmation = true;

			// Miscellaneous Section
			KeepScreenOn = true;
			HideSystemBarsInFullScreenMode = true;

			initLevelTime();

			RestoringState = false;

			OnSubscriptionLevelChanged();
		}

		void BlindSchedule_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FormatChipValuesAsCurrency" || e.PropertyName == "FormatChipValuesAs100ths")
			{
				OnFormatBlindChipValuesChanged();
				SaveCurrentSchedule(forceSave: true);
			}
		}

		void OnFormatBlindChipValuesChanged()
		{
			PostToUIThread( () => ChipList.NotifyAllValuesChanged() );
		}
		
		public event EventHandler<XBlindEventArgs> BlindUpdatedEvent;
		public event EventHandler<XBlindEventArgs> BlindAddedRemovedEvent;
		public event EventHandler<EventArgs> ScheduleInfoChangedEvent;

		public XChipStackSizes StackSizes
		{
			get { return (BlindSchedule.ChipStacks); }
		}

		public XChipList ChipList
		{
			get { return (BlindSchedule.ChipList); }
		}

		public XPayoutCalculatorModel PayoutCalculatorModel
		{
			get { return (BlindSchedule.PayoutCalculatorModel); }
		}

		public XStartingStackCalculatorModel StartingStackCalculatorModel
		{
			get { return (BlindSchedule.ChipCalc); }
		}

		public bool IsServerRunning { get { return GetBool(false); } set { Set(value); } }
		public bool IsConnectedAsRemoteControl { get { return GetBool(false); } set { Set(value); } }
		public bool IsConnectedAsRemoteDisplay { get { return GetBool(false); } set { Set(value); } }

		XScheduleGeneratorModel _scheduleGenerator;
		public XScheduleGeneratorModel ScheduleGenerator { get { if (_scheduleGenerator == null) _scheduleGenerator = new XScheduleGeneratorModel(); return _scheduleGenerator; } }

		public void CopyScheduleAndNotify(XBlindSchedule scheduleToCopy)
		{
			BlindSchedule.CopyBlindLevelsOnly(scheduleToCopy);

			// Fire this event to reflect that the schedule has changed
			NotifyScheduleChanged();
		}
		
		public void UpdateBlind(int level, int sb, int bb, int ante)
		{
			XBlind b = BlindSchedule.GetBlind(level);
			b.SmallBlind = sb;
			b.BigBlind = bb;
			b.Ante = ante;
			
			NotifyBlindUpdatedEvent(level);

			SaveCurrentSchedule();
		}

		public void UpdateBlindBreak(int level, bool hasBreak, float breakLength)
		{
			XBlind b = BlindSchedule.GetBlind(level);
			b.Break = hasBreak;
			b.BreakLength = breakLength;
			
			NotifyBlindUpdatedEvent(level, breakAddedRemoved: true);

			// If this affecs the current break, update the clock too
			if (!Running && level == this.CurrentLevel && IsOnBreak)
			{
				initLevelTime();
			}

			SaveCurrentSchedule();
		}

		public void UpdateBlindLevelLength(int level, bool hasLevelLength, float levelLength)
		{
			XBlind b = BlindSchedule.GetBlind(level);
			b.LevelLength = (hasLevelLength ? levelLength : -1);
			NotifyBlindUpdatedEvent(level, levelLengthChanged: true);

			// Set this if this affecs the currently selected level
			if (!Running && !IsOnBreak && !_tournamentStarted)
			{
				initLevelTime();
			}

			SaveCurrentSchedule();
		}

		public XBlind AddBlind(int addAfterLevel, bool moveBreak = false)
		{
			int lc = BlindSchedule.BlindsCount;
			if (addAfterLevel > lc)
				addAfterLevel = lc;

			int oldLevel = CurrentLevel;
			int newLevel;
			if (addAfterLevel < oldLevel)
				newLevel = oldLevel + 1;
			else
				newLevel = oldLevel;

			XBlind b1 = BlindSchedule.GetBlind(addAfterLevel);
			XBlind newb = BlindSchedule.AddBlind(addAfterLevel);
			if (b1.HasBreak && moveBreak)
			{
				b1.MoveBreakTo(newb);
				NotifyBlindUpdatedEvent(b1.Level, breakAddedRemoved: true);
			}

			NotifyBlindAddedRemovedEvent(addAfterLevel + 1);

			if (CurrentLevel == newLevel)
				OnPropertyChanged("CurrentLevel");
			else
				CurrentLevel = newLevel;
			
			SaveCurrentSchedule();

			return (newb);
		}

		public void DeleteBlind(int levelToDelete, bool moveBreak = false)
		{
			int lc = BlindSchedule.BlindsCount;
			if (lc <= 1) return;

			if (levelToDelete < 1 || levelToDelete > lc) return;

			int oldLevel = CurrentLevel;
			int newLevel;
			if (levelToDelete > oldLevel)
				newLevel = oldLevel;
			else if (levelToDelete < oldLevel)
				newLevel = oldLevel - 1;
			else if (oldLevel == lc)	// deleting oldLevel and oldLevel was the last level..
				newLevel = oldLevel - 1;
			else
				newLevel = oldLevel;

			XBlind b = BlindSchedule.GetBlind(levelToDelete);
			if (levelToDelete > 1 && moveBreak && b.HasBreak)
			{
				XBlind b1 = BlindSchedule.GetBlind(levelToDelete - 1);
				if (!b1.HasBreak)
				{
					b.MoveBreakTo(b1);
					NotifyBlindUpdatedEvent(b1.Level, breakAddedRemoved: true);
				}
			}
			BlindSchedule.deleteBlind(levelToDelete);

			NotifyBlindAddedRemovedEvent(levelToDelete);
			
			if (CurrentLevel == newLevel)
				OnPropertyChanged("CurrentLevel");
			else
				CurrentLevel = newLevel;
			
			SaveCurrentSchedule();
		}

		public bool CanMoveBreakToPreviousLevel(XBlind blind)
		{
			if (blind.Level == 1)
				return false;

			XBlind prevBlind = BlindSchedule.GetBlind(blind.Level - 1);
			if (prevBlind.HasBreak)
				return false;

			return true;
		}

		public bool CanMoveBreakToNextLevel(XBlind blind)
		{
			if (blind.Level > BlindSchedule.BlindsCount - 1)
				return false;

			XBlind nextBlind = BlindSchedule.GetBlind(blind.Level + 1);
			if (nextBlind.HasBreak)
				return false;

			return true;
		}

		public void MoveBreakToPreviousLevel(XBlind blind)
		{
			if (!XLog.Assert(CanMoveBreakToPreviousLevel(blind))) return;

			XBlind prevBlind = BlindSchedule.GetBlind(blind.Level - 1);
			blind.MoveBreakTo(prevBlind);

			NotifyBlindUpdatedEvent(blind.Level, breakAddedRemoved: true);
			NotifyBlindUpdatedEvent(prevBlind.Level, breakAddedRemoved: true);
			
			SaveCurrentSchedule();
		}

		public void MoveBreakToNextLevel(XBlind blind)
		{
			if (!XLog.Assert(CanMoveBreakToNextLevel(blind))) return;

			XBlind nextBlind = BlindSchedule.GetBlind(blind.Level + 1);
			blind.MoveBreakTo(nextBlind);

			NotifyBlindUpdatedEvent(blind.Level, breakAddedRemoved: true);
			NotifyBlindUpdatedEvent(nextBlind.Level, breakAddedRemoved: true);

			SaveCurrentSchedule();
		}
		
		public XBlind getCurrentBlind()
		{
			return (BlindSchedule.GetBlind(CurrentLevel));
		}
		
		public XBlind getPreviousBlind()
		{
			if (CurrentLevel <= 1) return (null);
			return (BlindSchedule.GetBlind(CurrentLevel - 1));
		}

		public XBlind getNextBlind()
		{
			if (CurrentLevel >= BlindSchedule.BlindsCount) return (null);
			return (BlindSchedule.GetBlind(CurrentLevel + 1));
		}
		
		public void OnTimerUpdate()
		{
			if (!Running) return;

			if (!OnUIThread)
			{
				PostToUIThread(this.OnTimerUpdate);
				return;
			}

			try
			{
				int secondsRemaining = updateTimeText();

#if !PreventEarlyWarningAlarmFeature
				// Sound the early warning alarm when this time
				if (AppConfig.UserHasFeatureEarlyWarningAlarm && HasEarlyWarningAlarm && !_earlyWarningAlarmSounded && secondsRemaining == EarlyWarningAlarmSeconds)
				{
					_earlyWarningAlarmSounded = true;
					SoundEarlyWarningAlarm();
				}
#endif
				if (secondsRemaining == 0 && !_endOfLevelAlarmSounded)
				{
					_endOfLevelAlarmSounded = true;
					SoundEndOfLevelAlarm();

					if (this.PauseAfterEveryLevel)
					{
						pauseTimer();
						zeroLevelTime();
					}
				}

				if (secondsRemaining < 0)
				{
					_endOfLevelAlarmSounded = false;
					_earlyWarningAlarmSounded = false;

					if (CurrentLevel < LevelCount)
					{
						TimerNextLevelTime();

						if (this.PauseAfterEveryLevel)
							SoundLevelChangeAlarmAndSpeech();
						else
							SoundStartOfLevelSpeech();

						TourneyEvents.NotifyStartOfLevel();
					}
					else
					{
						_ended = true;
						pauseTimer();
						zeroLevelTime();
						SaveTimeState();
					}
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public void SoundStartOfTournament() { AlarmOps.SpeakStartOfTournament(); }
		public void SoundEndOfLevelAlarm() { AlarmOps.SoundEndOfLevelAlarmAndVibrate(); }
		public void SoundEndOfLevelAlarmSoundOnly() { AlarmOps.SoundEndOfLevelAlarmSoundOnly(); }
		public void EndOfLevelAlarmDoVibrate() { AlarmOps.EndOfLevelAlarmDoVibrate(); }
		public void EarlyWarningAlarmDoVibrate() { AlarmOps.EarlyWarningAlarmDoVibrate(); }
		public void SoundEarlyWarningAlarm() { AlarmOps.SoundEarlyWarningAlarmVibrateSpeech(); }
		public void SoundEarlyWarningAlarmSoundOnly() { AlarmOps.SoundEarlyWarningAlarmSoundOnly(); }
		public void SoundStartOfLevelSpeech() { AlarmOps.SpeakStartOfLevelSpeech(); }
		public void SoundLevelChangeAlarmAndSpeech() { AlarmOps.SoundLevelChangeAlarmAndSpeech(); }
		public void SoundCallTheClockTimesUpSoundOnly() { AlarmOps.SoundCallTheClockTimesUpSoundOnly(); }

		public void SaveAppSettings(ISettings appSettings)
		{
			if (_suspendSaveState > 0) return;

			SaveInstanceState(appSettings, "BlindsModel");
		}

		public void RestoreAppSettings(ISettings appSettings)
		{
			RestoreInstanceState(appSettings, "BlindsModel");
		}

		public override void SaveInstanceState(ISettings state, string objectPath)
		{
			base.SaveInstanceState(state, objectPath);
			SaveInstanceStateString(state, objectPath, "BlindsSchedule", BlindSchedule.SaveName);
			SaveTimeState(state, objectPath);
		}

		void SaveTimeState()
		{
			SaveTimeState(XPlatform.AppSettings(true), "BlindsModel");
		}

		void SaveTimeState(ISettings state, string objectPath)
		{
			SaveInstanceStateLong(state, objectPath, "_timerStarted", _timerStarted);
			SaveInstanceStateLong(state, objectPath, "_timeRemaining", _timeRemaining);
			SaveInstanceStateBoolean(state, objectPath, "_ended", _ended);
			SaveInstanceStateBoolean(state, objectPath, "_endOfLevelAlarmSounded", _endOfLevelAlarmSounded);
			SaveInstanceStateBoolean(state, objectPath, "_earlyWarningAlarmSounded", _earlyWarningAlarmSounded);
		}

		public override void RestoreInstanceState(ISettings state, string objectPath)
		{
			RestoringState = true;
			
			try
			{
				RestoreUpgradeBackgroundImageSourceValue(state, objectPath);

				RestoreUpgradeBlindsSchedule(state, objectPath);
				
				base.RestoreInstanceState(state, objectPath);

				_timerStarted = GetInstanceStateLong(state, objectPath, "_timerStarted", 0L);
				_timeRemaining = GetInstanceStateLong(state, objectPath, "_timeRemaining", (long) TimeRemainingMillis());
				_ended = GetInstanceStateBoolean(state, objectPath, "_ended", _ended);
				_endOfLevelAlarmSounded = GetInstanceStateBoolean(state, objectPath, "_endOfLevelAlarmSounded", _endOfLevelAlarmSounded);
				_earlyWarningAlarmSounded = GetInstanceStateBoolean(state, objectPath, "_earlyWarningAlarmSounded", _earlyWarningAlarmSounded);
				_tournamentStarted = (_timerStarted != 0 || _timeRemaining < LevelOrBreakMillis());

				RestoreUpgradeAlarmSoundName(state, objectPath);

				if (HasProperty("BackgroundImageNameInternal"))
				{
					RestoreUpgradeBackgroundImageNameInternal(state, objectPath);
				}

				PlayerDatabase.LoadAsync().ContinueWith( _ => GameStatus.BeginLoad() );

				DumpState();
				updateTimeText();
				UpdateMainMessageText();
			}
			finally
			{
				RestoringState = false;
			}
		}

		private void RestoreUpgradeAlarmSoundName(ISettings state, string objectPath)
		{
			if (String.IsNullOrEmpty(this.EndOfLevelAlarmSoundName))
			{
				int AlarmSoundNum = GetInstanceStateInt(state, objectPath, "AlarmSoundNum", -1);
				string AlarmSystemName = GetInstanceStateString(state, objectPath, "AlarmSystemName", "");
				if (AlarmSoundNum >= 0 && AlarmSoundNum < AlarmOps.InternalAlarmSoundNames.Length)
				{
					EndOfLevelAlarmSoundName = AlarmOps.InternalAlarmSoundNames[AlarmSoundNum];
				}
				else if (!String.IsNullOrEmpty(AlarmSystemName))
				{
					EndOfLevelAlarmSoundName = AlarmSystemName;
				}
				else
				{
					EndOfLevelAlarmSoundName = "Tannoy";
				}
				SaveInstanceStateString(state, objectPath, "EndOfLevelAlarmSoundName", EndOfLevelAlarmSoundName);
				state.Remove(KeyPath(objectPath, "AlarmSoundNum"));
				state.Remove(KeyPath(objectPath, "AlarmSystemName"));
			}
		}

		private void RestoreUpgradeBackgroundImageSourceValue(ISettings state, string objectPath)
		{
			// HACK AROUND BUG in version 3.3 which saved BGImage or BGVimeo
			var key = KeyPath(objectPath, "BackgroundImageSource");
			var str = state.GetString(key);
			if (str != null
				&& !Enum.TryParse(str, out XBackgroundImageSource enumVal)
				&& str.Contains("Image"))
				state.SetString(key, XBackgroundImageSource.Image.ToString());
		}

		private void RestoreUpgradeBackgroundImageNameInternal(ISettings state, string objectPath)
		{
			this.BackgroundImageName = this.GetProperty<string>("BackgroundImageNameInternal");
			this.RemoveProperty("BackgroundImageNameInternal");
			state.Remove(KeyPath(objectPath, "BackgroundImageNameInternal"));
			state.SetString(KeyPath(objectPath, "BackgroundImageName"), this.BackgroundImageName);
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
		
		public void NotifyScheduleChanged()
		{
			NotifyPropertyChanged("#BlindSchedule");
		}


		// Play/Pause button
		public void UserStartPause()
		{
			if (Running)
			{
				pauseTimer();
				AlarmOps.StopAlarmSounds();
			}
			else
			{
				startTimer();
			}
		}

		public void startTimer()
		{
			if (!Running)
			{
				if (IsOnBreak && BreakMinutes <= 0)
				{
					NextLevel(true);
					SoundLevelChangeAlarmAndSpeech();
				}
				else if (!_tournamentStarted)
				{
					if (isFirstLevel())
					{
						// Reset the alarm status when starting the first level, so that
						// we can start the first level in the middle of the previous level.
						_endOfLevelAlarmSounded = false;
						_earlyWarningAlarmSounded = false;
						
						SoundStartOfTournament();
						TournamentStartLocalDateTime = DateTime.Now;
					}
				}

				_timerStarted = XUtils.UtcTicks(DateTime.UtcNow);
				_tournamentStarted = true;
				_ended = false;
				Running = true;
			}
		}

		public void pauseTimer()
		{
			if (Running)
			{
				Running = false;
				_timeRemaining -= calcTimeElapsed();
				_timerStarted = 0;

				SaveTimeState();
				UpdateMainMessageText();
			}
		}

		// Reset Button
		public void UserReset()
		{
			reset();
		}

		public void reset()
		{
			IsOnBreak = false;
			_tournamentStarted = false;
			bool fullReset = this.ResetWillRestartTournament();

			pauseTimer();

			// Restart the tournament only if needed
			if (fullReset)
			{
				TournamentStartLocalDateTime = DateTime.MinValue;
				CurrentLevel = 1;
				PayoutCalculatorModel.ResetCounts();

				GameStatus.ResetPlayerEntries();
				TourneyEvents.NotifyResetTournament();
			}

			_endOfLevelAlarmSounded = false;
			_earlyWarningAlarmSounded = false;

			initLevelTime();
			SaveTimeState();
		}

		public void UserResetLevel()
		{
			AlarmOps.StopAlarmSounds();
			reset();
		}

		public void UserResetTournament()
		{
			AlarmOps.StopAlarmSounds();
			
			// Need to call this twice like this is needed in reset() if there
			// is a tournament start time set.  The first call to ResetWillRestartTournament()
			// will return something different after it's first call.
			reset();
			reset();
		}

		public bool ResetWillRestartTournament()
		{
			return (!Running && FullTimeRemaining());
		}

		// Previous Button
		public void PrevLevel(bool resetTimer = true)
		{
			bool resetTimer2 = _ended;
			
			// first check for break
			if (IsOnBreak)
			{
				IsOnBreak = false;
				resetTimer2 = resetTimer;
			}

			if (CurrentLevel > 1)
			{
				_ended = false;
				_endOfLevelAlarmSounded = false;
				CurrentLevel = CurrentLevel - 1;

				if (resetTimer2)
				{
					initLevelTime();
				}
			}
		}

		public void nextLevelOrBreak(bool resetTimer=true)
		{
			XBlind b = getCurrentBlind();

			if (this.IsOnBreak || !b.HasBreak)
			{
				NextLevel(resetTimer);
			}
			else
			{
				startLevelBreak(resetTimer);
			}
		}

		public void prevLevelOrBreak(bool resetTimer = true)
		{
			if (IsOnBreak)
			{
				IsOnBreak = false;
			}
			else
			{
				PrevLevel(resetTimer);

				XBlind b = getCurrentBlind();
				if (b.HasBreak)
				{
					startLevelBreak(resetTimer);
				}
			}
		}
		
		// Next Button
		public void NextLevel(bool resetTimer = true)
		{
			bool resetTimer2 = _ended;
			bool WasRunning = false;
			
			// first check for break
			if (IsOnBreak)
			{
				IsOnBreak = false;
				resetTimer2 = resetTimer;
			}
			
			if (CurrentLevel < LevelCount)
			{
				_ended = false;
				_endOfLevelAlarmSounded = false;
				_earlyWarningAlarmSounded = false;
				CurrentLevel += 1;

				if (resetTimer2)
				{
					initLevelTime();
				}

				if (WasRunning)
				{
					startTimer();
				}
			}
		}
		
		private void startLevelBreak(bool resetTimer = true)
		{
			// Set break
			_ended = false;
			_endOfLevelAlarmSounded = false;
			_earlyWarningAlarmSounded = false;

			IsOnBreak = true;
			
			// Break length 0 means pause until we start again
			if (resetTimer)
			{
				if (BreakMinutes <= 0)
				{
					pauseTimer();
					zeroLevelTime();
				}
				else
				{
					initLevelTime();
				}
			}
		}

		public int LevelCount
		{
			get { return (BlindSchedule.BlindsCount); }
		}

		public bool isFirstLevel()
		{
			return (CurrentLevel <= 1);
		}

		#region Saved to app settings
		
		public XDelayedTask _delayedSaveCurrentSchedule;
		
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

		public void DoPendingSaves()
		{
			_delayedSaveCurrentSchedule?.Cancel();

			if (BlindSchedule.getNeedToSave())
				ScheduleManager.SaveCurrentSchedule(this);

			PayoutCalculatorModel.DoPendingSaves();
		}

		#endregion


		#region Visual Settings

        public List<String> PrevNextModeNames;
        public List<Int32> PrevNextModeTimes;

        void InitPrevNextModes()
        {
            PrevNextModeNames = new List<String>();
            PrevNextModeTimes = new List<Int32>();

            PrevNextModeNames.Add("Level"     ); PrevNextModeTimes.Add(0);
            PrevNextModeNames.Add("Start of Level"); PrevNextModeTimes.Add(1);
            PrevNextModeNames.Add("30 Secs"   ); PrevNextModeTimes.Add(30);
            PrevNextModeNames.Add("1 Min"     ); PrevNextModeTimes.Add(60);
            PrevNextModeNames.Add("5 Mins"    ); PrevNextModeTimes.Add(300);
        }

		public void CyclePrevNextMode()
		{
			int index = PrevNextModeNames.IndexOf(this.PrevNextMode);
			index++;
			if (index < 0 || index >= PrevNextModeNames.Count)
				index = 0;
			this.PrevNextMode = PrevNextModeNames[index];
		}

		// Previous Button
		public void UserPrevious()
		{
			if (PostIfNotOnUIThread(UserPrevious))
				return;

			AlarmOps.StopAlarmSounds();

			int index = PrevNextModeNames.IndexOf(this.PrevNextMode);
			if (index == -1)
			{
				XLog.InternalError("Unsupported Prev Mode: '{0}'", this.PrevNextMode);
				return;
			}
			
			if (this.PrevNextMode == "Level")
			{
				// Go back a level.  If we're in the middle of a level, set the time remaining to the full length of the level.
				// For PrevLevel() we don't need nextLevelTime() because we haven't used the timer yet
				bool resetTimerIfNotRunning = (!Running && TimeRemainingMillis() == LevelOrBreakMillis());
				prevLevelOrBreak(resetTimer: false);
				if (resetTimerIfNotRunning)
					initLevelTime();
				
			}
			else if (this.PrevNextMode == "Start of Level")
			{
				bool wasRunning = this.Running;
				if (wasRunning)
					pauseTimer();

				prevLevelOrBreak(resetTimer: false);
				initLevelTime();

				// Start a bit into the level
				_timeRemaining += 800; //milli

				if (wasRunning && LevelOrBreakMillis() > 0)
					startTimer();
			}
			else
			{
				// The amount of time we want to change by checks out, so use this increment
				int timeChange = PrevNextModeTimes[index] * 1000; //milli

				// Count how much time would be left on the timer if it were running right now
				long currentUtcTime = XUtils.UtcTicks(DateTime.UtcNow);
				long elapsedTime = _timerStarted == 0 ? 0 : (currentUtcTime - _timerStarted) / 10000;
				long secondsRemaining = _timeRemaining - elapsedTime + timeChange;
				while (CurrentLevel > 1 && secondsRemaining > 0)
				{
					long lom = LevelOrBreakMillis();
					if (lom <= 0)
						lom = CurrentLevelMilliseconds;
					if (secondsRemaining <= lom)
						break;

					secondsRemaining -= lom;
					prevLevelOrBreak(resetTimer: false);
				}

				if (secondsRemaining < 0)
					secondsRemaining = 0;
				_timeRemaining = secondsRemaining + elapsedTime;

				updateTimeText();
				UpdateMainMessageText();
			}

			TourneyEvents.NotifyLevelChange();
		}
		
		// Next Button
        public void UserNext()
        {
			if (PostIfNotOnUIThread(UserNext))
				return;

			AlarmOps.StopAlarmSounds();
			
			int index = PrevNextModeNames.IndexOf(this.PrevNextMode);
			if (index == -1)
			{
				XLog.InternalError("Unsupported Next Mode: '{0}'", this.PrevNextMode);
				return;
			}
			
			if (this.PrevNextMode == "Level")
			{
				// Go forward a level.  If we're in the middle of a level, set the time remaining to the full length of the level.
				// For Next Level we don't need nextLevelTime() because we haven't used the timer yet
				bool resetTimerIfNotRunning = (!Running && (TimeRemainingMillis() == LevelOrBreakMillis() || TimeRemainingMillis() < 0));
				nextLevelOrBreak(resetTimer: false);
				if (resetTimerIfNotRunning)
					initLevelTime();
			}
			else if (this.PrevNextMode == "Start of Level")
			{
				bool wasRunning = this.Running;
				if (wasRunning)
					pauseTimer();

				nextLevelOrBreak(resetTimer: false);
				initLevelTime();

				// Start a bit into the level
				_timeRemaining += 800; //milli

				if (wasRunning && LevelOrBreakMillis() > 0)
					startTimer();
			}
            else
            {
                // The amount of time we want to change by checks out, so use this increment
                int timeChange = PrevNextModeTimes[index] * 1000; //milli
				
                // Count how much time would be left on the timer if it were running right now
				long currentUtcTime = XUtils.UtcTicks(DateTime.UtcNow);
                long elapsedTime = _timerStarted == 0 ? 0 : (currentUtcTime - _timerStarted) / 10000;
                long secondsRemaining = _timeRemaining - elapsedTime - timeChange;
                while (secondsRemaining <= 0 && CurrentLevel < LevelCount)
                {
                    nextLevelOrBreak(resetTimer: false);

					long lom = LevelOrBreakMillis();
					if (lom <= 0)
						lom = CurrentLevelMilliseconds;
                    secondsRemaining += lom;
				}

				if (CurrentLevel == LevelCount && secondsRemaining < 0)
					secondsRemaining = 0;

                _timeRemaining = secondsRemaining + elapsedTime;

                updateTimeText();
                UpdateMainMessageText();
            }

			TourneyEvents.NotifyLevelChange();
        }

        public bool CanGoToPrev()
        {
			if (PrevNextMode == "Level" || PrevNextMode == "Start of Level")
			{
				return CurrentLevel > 1;
			}
			return true;
        }

        public bool CanGoToNext()
        {
			if (PrevNextMode == "Level" || PrevNextMode == "Start of Level")
			{
				return CurrentLevel < LevelCount;
			}
			else
			{
				// It's CurrentLevelTime() that will probably be different,
				// but we'll put TimeRemainingMillis() here too just in case the clock is set for longer than the level length
				long elapsedTime = calcTimeElapsed();
				long secondsRemaining = _timeRemaining - elapsedTime;
				return CurrentLevel < LevelCount || secondsRemaining > 0;
			}
        }

		public void initLevelTime()
		{
			// Set timer start if we are running
			_timerStarted = Running ? XUtils.UtcTicks(DateTime.UtcNow) : 0;

			// Set timer to proper current time
			_timeRemaining = LevelOrBreakMillis();
		
			_ended = false;

			// Update Display
			updateTimeText();
			UpdateMainMessageText();
		}

		private void TimerNextLevelTime()
		{
			if (!Running)
			{
				XLog.InternalError("'!Running' in nextLevelTime()");
				nextLevelOrBreak(resetTimer: true);
			}
			else
			{
				long currentUtcTime = XUtils.UtcTicks(DateTime.UtcNow);
				long elapsedTime = _timerStarted == 0 ? 0 : (currentUtcTime - _timerStarted) / 10000;
				long timeRemaining = _timeRemaining - elapsedTime;

				while (timeRemaining < 0 && CurrentLevel < LevelCount)
				{
					nextLevelOrBreak(resetTimer: true);

					long lom = LevelOrBreakMillis();
					if (lom <= 0)
						break;
					else
						timeRemaining += lom;
				}
				
				_timerStarted = currentUtcTime;
				_timeRemaining = timeRemaining;
			}
			
			_ended = false;

			updateTimeText();
			UpdateMainMessageText();
		}

		private void zeroLevelTime()
		{
			_timerStarted = 0;
			_timeRemaining = 0;

			updateTimeText();
			UpdateMainMessageText();
		}
	
		private long calcTimeElapsed()
		{
			if (_timerStarted == 0) return (0);

			long currentTime = System.DateTime.UtcNow.Ticks;
			long timerStarted = this._timerStarted;
			long elapsedMicro = currentTime - timerStarted;
			long elapsedMilli = elapsedMicro / 10000;
			return (elapsedMilli);
		}

		private int updateTimeText()
		{
			var tmpTimeRemainingMillis = TimeRemainingMillis();
			int tmpSecondsRemaining = (int)Math.Floor(tmpTimeRemainingMillis / 1000.0);
			int secondsRemaining = tmpSecondsRemaining;
			if (tmpTimeRemainingMillis < 0)
				secondsRemaining = -1;
			this.CurrentTimeText = FormatTimerText(tmpSecondsRemaining);
			return secondsRemaining;
		}

		public static string FormatTimerText(int secondsRemaining)
		{
			if (secondsRemaining < 0)
				secondsRemaining = 0;

			int localHours = (int)Math.Floor(secondsRemaining / (60.0 * 60));
			int localMinutes = (int)Math.Floor((secondsRemaining - localHours * 60.0 * 60) / 60.0);
			int localSeconds = secondsRemaining % 60;

			String localTimeText;
			if (localHours > 0)
				localTimeText = localHours + ":" + localMinutes.FormatInt(2) + ":" + localSeconds.FormatInt(2);
			else
				localTimeText = localMinutes.FormatInt(2) + ":" + localSeconds.FormatInt(2);

			return localTimeText;
		}

		private void UpdateMainMessageText()
		{
			if (OnIndefiniteBreak)
				MainMessageText = "Paused";
			else if (Running)
				MainMessageText = "";
			else if (_ended)
				MainMessageText = "Finished";
			else if (!_tournamentStarted)
				MainMessageText = "";
			else
				MainMessageText = "Paused";
		}
		
		public string CurrentTimeText
		{
			get { return (_currentTimeText); }
			set
			{
				if (_currentTimeText != value)
				{
					_currentTimeText = value;
					// We set this property on the Timer thread for best accuracy, so
					// we need to notify on the UI thread. If it's not set
					// to Notify on the UI thread, this will fail.
					PostToUIThread( () => this.CurrentTimeTextChanged?.Invoke() );
				}
			}
		}
		public event XVoidMethod CurrentTimeTextChanged;
		
		public string MainMessageText { get { return GetString(""); } protected set { Set(value); } }



		#region Time Left
		
		protected bool FullTimeRemaining(int level = -1)
		{
			if (level == -1)
				level = CurrentLevel;
			else if (level > LevelCount)
				level = LevelCount;

			return (_timeRemaining == EffectiveLevelMilliseconds(level));
		}

		private long EffectiveLevelMilliseconds(int level)
		{
			return ((long)(Math.Round(60000.0 * EffectiveLevelMinutes(level))));
		}
		
		public bool OnIndefiniteBreak
		{
			get	{ return (IsOnBreak && getCurrentBlind().BreakLengthIsIndefinite); }
		}

		public bool TournamentStarted
		{
			get	{ return (_tournamentStarted); }
		}

		public bool TournamentEnded
		{
			get	{ return (_ended); }
		}

		public bool TournamentPaused
		{
			get
			{
				if (OnIndefiniteBreak)
					return (true);

				if (!Running && !_ended && _tournamentStarted)
					return (true);

				return (false);
			}
		}

		public long TimeRemainingMillis()
		{
			// If running, we need to calculate the page level time because this is used in the update screen clock
			// loop to tell if the level has ended.
			if (Running)
				return (_timeRemaining - calcTimeElapsed());
			
			// Not running, this is updated when we pause so just return it.
			return (_timeRemaining);
		}
		
		public long LevelOrBreakMillis()
		{
			if (IsOnBreak)
				return ((long) Math.Round(60000.0 * BreakMinutes));
			return ((long) Math.Round(60000.0 * CurrentLevelMinutes));
		}

		public int LevelOrBreakSeconds()
		{
			if (IsOnBreak)
				return ((int) Math.Round(60.0 * BreakMinutes));
			return ((int) Math.Round(60.0 * CurrentLevelMinutes));
		}

		public float BreakMinutes
		{
			get { return getCurrentBlind().EffectiveBreakLength(CurrentLevelMinutes); }
		}

		public float CurrentLevelMinutes
		{
			get { return (EffectiveLevelMinutes(CurrentLevel)); }
		}

		public long CurrentLevelMilliseconds
		{
			get { return ((long) Math.Round(60000.0 * CurrentLevelMinutes)); }
		}

		public float EffectiveLevelMinutes(int level)
		{
			float minutes;
			
			if (UseLevelLengthsFromSchedule && BlindSchedule.HasLevelLengths)
			{
				minutes = this.BlindSchedule.EffectiveLevelLength(level, this.LevelMinutes);
			}
			else
			{
				minutes = this.LevelMinutes;
			}
			
			return (minutes);
		}
		
		public string EffectiveLevelLengthsInfoString()
		{
			var sb = new StringBuilder();
			sb.Append("Level Lengths:");

			if (!BlindSchedule.HasFirstLevelLength || !UseLevelLengthsFromSchedule)
			{
				sb.Append(String.Format("\n    From Level {0})  {1}", 1, XLevelLength.FormatLength(this.LevelMinutes)));
			}
			
			var ll = this.BlindSchedule.BlindsWithLevelLengths;
			if (ll.Count > 0 && UseLevelLengthsFromSchedule)
			{
				foreach (var b in ll)
				{
					if (XLog.Assert(b.HasLevelLength))
						sb.Append(String.Format("\n    From Level {0})  {1}", b.Level, b.LevelLengthString));
				}
			}

			return (sb.ToString());
		}

		public long SecondsToNextBreak()
		{
			bool haveBreaks = false;
			bool haveNextBreak = false;
			long secondsToBreak = 0;
			int searchLevel = this.CurrentLevel;
			foreach (var blind in this.BlindSchedule.BlindList)
			{
				if (blind.HasBreak) haveBreaks = true;
				
				if (blind.Level >= searchLevel)
				{
					if (blind.Level == searchLevel)
					{
						if (IsOnBreak)
						{
							// When on a break, pretend we aren't on a break.  How long until the break that follows?
							// continue looking from this spot.
							secondsToBreak = 0;
						}
						else
						{
							// This is what makes it accurate!
							secondsToBreak = Math.Max(1, (TimeRemainingMillis() / 1000));

							// Use the current level's criteria for break.
							if (blind.HasBreak)
							{
								haveNextBreak = true;
								break;
							}
						}
					}
					else
					{
						// Add the length of the displayed level in seconds
						secondsToBreak += (int) (EffectiveLevelMinutes(blind.Level) * 60);

						// If a break appears in this level, this is the answer
						if (blind.HasBreak)
						{
							// This is an accurate answer because it assumed the user will wait until the break
							haveNextBreak = true;
							break;
						}
					}
				}
			}

			// Verify
			if (!haveBreaks)
			{
				secondsToBreak = -1;	// no breaks
			}
			else if (!haveNextBreak)
			{
				secondsToBreak = 0;		// no more breaks
			}
			
			return (secondsToBreak);
		}
		
		public string GetTimeToNextBreakString()
		{
			long breakTicks = this.SecondsToNextBreak();
			return GetTimeToNextBreakString(breakTicks);
		}

		public string GetTimeToNextBreakString(long secondsToNextBreak)
		{
			long minutesToNextBreak = (secondsToNextBreak / 60);

			String breakDescription;
			if (secondsToNextBreak == -1)
			{
				breakDescription = "No Breaks";
			}
			else if (secondsToNextBreak == 0)
			{
				breakDescription = "No more breaks";
			}
			else if (secondsToNextBreak <= 30)
			{
				breakDescription = "within 30 secs";
			}
			else if (secondsToNextBreak <= 60)
			{
				breakDescription = "within 1 min";
			}
			else if (minutesToNextBreak == 1)
			{
				breakDescription = "in 1 min";
			}
			else
			{
				breakDescription = minutesToNextBreak + " minutes";
			}
			return (breakDescription);
		}
		
		#endregion

		public DateTime TournamentStartLocalDateTime
		{
			get { return Get<DateTime>(default(DateTime)); }
			set { Set(value); }
		}

		public bool Running
		{
			get { return (GetBool(false)); }
			protected set { Set(value); }
		}

		// Blind-Levels that we are at. This must always be between 1-LevelCount.
		// If this is 0 (because LevelCount is 0?) it will return 1.
		public int CurrentLevel
		{
			get
			{
				int count = this.LevelCount;
				
				if (count == 0)
					return (1);

				int level = IntProperty("CurrentLevel", 1);
				if (level < 1)
					level = 1;
				else if (level >= count)
					level = count;
				return (level);
			}
			set { Set(value); }
		}

		// 'On break' is a separate var (instead of a negative CurrentLevel)
		// so we know what our current level is when returning from a break.
		public bool IsOnBreak
		{
			get { return (GetBool(false)); }
			protected set { Set(value); }
		}

		public float LevelMinutes { get { return Get(20f); } set { Set(value); } }
		public bool UseLevelLengthsFromSchedule { get { return GetBool(true); } set { Set(value); } }
		public bool PauseAfterEveryLevel { get { return GetBool(false); } set { Set(value); } }
		public bool FullScreen { get { return GetBool(false); } set { Set(value); } }

		public String PrevNextMode
		{
			get
			{
				String str = GetString("Level");
				if (!PrevNextModeNames.Contains(str))
					str = "Level";
				return (str);
			}
			set { Set(value); }
		}

		public AppSubscriptionLevel UserSubscriptionLevel
		{
			get { return Get<AppSubscriptionLevel>(AppSubscriptionLevel.NoAds); }
			private set { Set(value); }
		}
		void OnSubscriptionLevelChanged()
		{
		}



		#region Player Tracking
		
		public PlayerTrackingMode PlayerTrackingMode { get { return Get<PlayerTrackingMode>(PlayerTrackingMode.NumbersOnly); } set { Set(value); } }
		public bool AskForPlayerTrackingMode { get { return Get<bool>(true); } set { Set(value); } }
		public bool PlayerTrackingUsesDatabase { get { return PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase; } }
		
		#endregion



		public bool DictionaryShowIndexSidebar { set { Set(value); } }
		public XPokerRef.Models.DictionaryCategory DictionarySelectedCategory { set { Set(value); } }

		public bool GameManagementToolsSectionExpanded { set { Set(value); } }

		public bool ServerToolsSectionExpanded { set { Set(value); } }
		public bool ClientToolsSectionExpanded { set { Set(value); } }

		public bool ReferenceToolsSectionExpanded { set { Set(value); } }
		public bool SystemToolsSectionExpanded { set { Set(value); } }
		public bool SystemShortcutsSectionExpanded { set { Set(value); } }
		public bool PokerStrategyToolsSectionExpanded { set { Set(value); } }
		public bool ImportExportToolsSectionExpanded { set { Set(value); } }
		public bool ImportExportPlayerDatabaseToolsSectionExpanded { set { Set(value); } }

		public bool AlarmVibrate { get { return Get<bool>(false); } set { Set(value); } }
		public AlarmVibrateType AlarmVibrateNum { get { return Get<AlarmVibrateType>(AlarmVibrateType.Short); } set { Set(value); } }
		
		public bool EndOfLevelAlarmSectionExpanded { set { Set(value); } }
		public bool EndOfLevelAlarmEnabled { get { return Get<bool>(true); } set { Set(value); } }
		public string EndOfLevelAlarmSoundName { get { return GetString(""); } set { Set(value); } }
		public int MaxAlarmLength { get { return Get<int>(5); } set { Set(value); } }
		
		public bool AlarmSpeechEnabled { get { return Get<bool>(false); } set { Set(value); } }
		public bool AlarmSpeechStartTournamentEnabled { get { return Get<bool>(true); } set { Set(value); } }
		public string AlarmSpeechStartTournament { get { return GetString("Good luck everyone in today's tournament"); } set { Set(value); } }
		public bool AlarmSpeechNewLevelEnabled { get { return Get<bool>(true); } set { Set(value); } }
		public string AlarmSpeechNewLevel { get { return GetString("Blinds are up next hand"); } set { Set(value); } }
		public bool AlarmSpeechBlindAmountsEnabled { get { return Get<bool>(true); } set { Set(value); } }
		public string AlarmSpeechBlindAmountsIntro { get { return GetString("Blinds will be"); } set { Set(value); } }
		public string AlarmSpeechAnteAmountIntro { get { return GetString("with an ante of"); } set { Set(value); } }
		public bool AlarmSpeechBreakAnnouncementEnabled { get { return Get<bool>(true); } set { Set(value); } }
		public string AlarmSpeechBreakAnnouncement { get { return GetString("We are now on a break"); } set { Set(value); } }

		public bool EarlyWarningAlarmSectionExpanded { set { Set(value); } }
		public bool EarlyWarningAlarmEnabled { get { return Get<bool>(false); } set { Set(value); } }
		public bool HasEarlyWarningAlarm { get { return (EarlyWarningAlarmEnabled || EarlyWarningAlarmVibrate || EarlyWarningAlarmSpeechEnabled); } }
		public int EarlyWarningAlarmSeconds { get { return Get<int>(30); } set { Set(value); } }
		public string EarlyWarningAlarmSoundName { get { return GetString(""); } set { Set(value); } }
		public int EarlyWarningMaxAlarmLength { get { return Get<int>(5); } set { Set(value); } }
		public bool EarlyWarningAlarmVibrate { get { return Get<bool>(false); } set { Set(value); } }
		public AlarmVibrateType EarlyWarningAlarmVibrateNum { get { return Get<AlarmVibrateType>(AlarmVibrateType.Short); } set { Set(value); } }
		public bool EarlyWarningAlarmSpeechEnabled { get { return Get<bool>(false); } set { Set(value); } }
		public string EarlyWarningAlarmLevelSpeech { get { return GetString(""); } set { Set(value); } }
		public string EarlyWarningAlarmBreakSpeech { get { return GetString(""); } set { Set(value); } }
		
		public bool CallTheClockSectionExpanded { set { Set(value); } }

		public bool NotificationsSectionExpanded { set { Set(value); } }
		public bool NotificationsEnabled { get { return Get<bool>(false); } set { Set(value); } }

		// Section 'Visual Settings'
		public bool ShowMainTitle { get { return Get<bool>(true); } set { Set(value); } }
		public bool ShowCurrentLevelNumber { get { return Get<bool>(true); } set { Set(value); } }
		public bool ShowPrevNextBlinds { get { return Get<bool>(true); } set { Set(value); } }
		public bool ShowUpcomingBreaks { get { return Get<bool>(true); } set { Set(value); } }
		public bool ShadowsOnText { get { return Get<bool>(true); } set { Set(value); } }
		public bool OutlineText { get { return GetBool(false); } set { Set(value); } }
		public Color OutlineColor { get { return Get<Color>(default(Color)); } set { Set(value); } }

		public XBackgroundImageSource BackgroundImageSource { get { return Get<XBackgroundImageSource>(XBackgroundImageSource.None); } set { Set(value); } }
		public string BackgroundImageName { get { return GetString(""); } set { Set(value); } }

		public SidebarWidthType LeftSidebarWidth { get { return Get<SidebarWidthType>(SidebarWidthType.Default); } set { Set(value); } }
		public SidebarWidthType RightSidebarWidth { get { return Get<SidebarWidthType>(SidebarWidthType.Default); } set { Set(value); } }

		public Boolean ShowingPrizes { get { return (SidebarModel.PrizesAndPlayersPosition != SidebarPosition.Off); } }
		public Boolean ShowingPrizePool { get { return (SidebarModel.PrizePoolPosition != SidebarPosition.Off); } }
		public Boolean ShowingPlayersAvgStack { get { return (SidebarModel.PlayersAvgStackPosition != SidebarPosition.Off); } }
		public Boolean ShowingTimeToNextBreak { get { return (SidebarModel.TimeToNextBreakPosition != SidebarPosition.Off); } }
		public Boolean EffectiveShowingTimeToNextBreak { get { return (ShowingTimeToNextBreak && BlindSchedule.HasBreaks); } }

		// Section 'Gestures'
		public bool SwipeForFullScreen { get { return GetBool(true); } set { Set(value); } }
		public bool TapTimeToStartPause { get { return GetBool(true); } set { Set(value); } }
		public bool TapPrevNextToChangeLevel { get { return GetBool(true); } set { Set(value); } }
		public bool TapSidebarToViewSettings { get { return GetBool(true); } set { Set(value); } }
		public bool EnableResetConfirmation { get { return GetBool(true); } set { Set(value); } }

		// Section 'Miscellaneous'
		public bool KeepScreenOn { get { return Get<bool>(true); } set { Set(value); } }
		public bool HideSystemBarsInFullScreenMode { get { return Get<bool>(true); } set { Set(value); } }



		#endregion

		protected override bool NotifyPropertyChangesOnUIThread {
			get { return true; }
		}
		protected override void OnPropertyChanged(string propertyName)
		{
			switch (propertyName)
			{
				case "Running":
					UpdateMainMessageText();
					break;
				case "IsOnBreak":
					UpdateMainMessageText();
					break;
				case "LevelMinutes":
				case "UseLevelLengthsFromSchedule":
				case "#BlindSchedule":
					if (!RestoringState && !Running && !this._tournamentStarted)
					{
						initLevelTime();
					}
					break;
				case "UserSubscriptionLevel":
					OnSubscriptionLevelChanged();
					break;
			}

			base.OnPropertyChanged(propertyName);
		}

		public void NotifyBlindUpdatedEvent(int level, bool breakAddedRemoved = false, bool levelLengthChanged = false)
		{
			try
			{
				RunOnUIThread(() =>
				{
					BlindUpdatedEvent?.Invoke(this, new XBlindEventArgs(level, breakAddedRemoved, levelLengthChanged));
				});
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public void NotifyBlindAddedRemovedEvent(int level)
		{
			try
			{
				RunOnUIThread(() =>
				{
					BlindAddedRemovedEvent?.Invoke(this, new XBlindEventArgs(level));
				});
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public void NotifyScheduleInfoChanged()
		{
			try
			{
				PostToUIThread(() =>
				{
					ScheduleInfoChangedEvent?.Invoke(this, EventArgs.Empty);
				});
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public void ToggleFullScreen()
		{
			Stopwatch w = new Stopwatch();
			w.Start();
			this.FullScreen = !this.FullScreen;
			w.Stop();
			XLog.Info("ToggleFullScreen: {0} ms", w.ElapsedMilliseconds);
		}

		public void EndTournamentIfAuto()
		{
			if (AutoTourneyEnd)
				EndTournamentNow();
		}

		public void EndTournamentNow()
		{
			_ended = true;
			pauseTimer();
			UpdateMainMessageText();
		}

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
