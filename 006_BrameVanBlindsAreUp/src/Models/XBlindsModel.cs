/*
 * Runs a poker tournament clock together with the blind schedule it steps through: it owns the
 * schedule, the current level and break flag, the countdown, alarm triggering, and saving and
 * restoring all of these. The countdown lives in two fields, _timerStarted (UTC ticks when the
 * current run began, 0 while paused) and _timeRemaining (milliseconds left at that moment), so the
 * live value is _timeRemaining minus elapsed time, and pausing folds the elapsed time back in.
 * OnTimerUpdate, called repeatedly while running, reads that value to sound alarms once per level
 * and to advance levels and breaks, carrying any overshoot into the next level. Schedule edits go
 * through the Update, Add, Delete and MoveBreak methods, which raise UI-thread events and queue a
 * delayed schedule save. The RestoringState flag is held during the constructor and
 * RestoreAppSettingsAsync, so change handlers neither save nor reset the timer until state is
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using NoStringEvaluating;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PublishLeague.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models.Log;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using XLib;
using XLib.Threading;
using XPokerRef.Models;
using System.Linq;

namespace BrameVan.BlindsAreUp.Models
{
    public partial class XBlindsModel : XObject, IDisposable
    {
        // Track background game event and notifications
        public event EventHandler<XBlindEventArgs> BlindUpdatedEvent;
        /// <summary>
        /// Raised through NotifyBlindAddedRemovedEvent with the level at which a blind was inserted
        /// or removed; AddBlind passes level + 1 and DeleteBlind passes the deleted level.
        /// </summary>
        public event EventHandler<XBlindEventArgs> BlindAddedRemovedEvent;
        /// <summary>
        /// Raised only through NotifyScheduleInfoChanged, which posts the invocation to the UI
        /// thread.
        /// </summary>
        public event EventHandler<EventArgs> ScheduleInfoChangedEvent;
        /// <summary>
        /// Raised only through NotifyCustomScheduleLoaded, which posts the invocation to the UI
        /// thread.
        /// </summary>
        public event Action CustomScheduleLoaded;
        /// <summary>
        /// Raised only by NotifyQuickSetupfinished, with no argument.
        /// </summary>
        public event Action QuickSetupFinished;

        /// <summary>
        /// Unlike the other Notify methods in this class, this one invokes its event directly on
        /// the calling thread, with no marshalling and no exception logging.
        /// </summary>
        public void NotifyQuickSetupfinished()
        {
            QuickSetupFinished?.Invoke();
        }

        protected override bool NotifyPropertyChangesOnUIThread => true;

        #region Instance data and constructor

        // History and Play Log models
        public readonly TourneyLog TourneyLog;

        // The model of current schedules
        public readonly XScheduleManager ScheduleManager;

        // The model for Seating
        public readonly SeatingModel Seating;

        //The model for in-game status, entries, re-entries, eliminated players AKA History
        public readonly GameStatusModel GameStatus;

        //The Game History and Leaderboards model
        public readonly GameHistoryModel GameHistory;

        //The Sidebar model
        public readonly SidebarModel SidebarModel;

        //Alarm
        public readonly XAlarmOps AlarmOps;

        //The current player database model
        public readonly PlayerDatabase PlayerDatabase;

        /// <summary>
        /// Created on first read of the LeagueManager property; stays null until then.
        /// </summary>
        private LeagueManager _leagueManager;
        /// <summary>
        /// Created on first read of PublishLeagueModel, which also forces LeagueManager to exist.
        /// </summary>
        private PublishLeagueModel _publishLeagueModel;

        /// <summary>
        /// UTC ticks at which the current running stretch began, or 0 while paused; calcTimeElapsed
        /// treats 0 as no elapsed time. Saved and restored under the key "_timerStarted".
        /// </summary>
        private long _timerStarted;
        /// <summary>
        /// Milliseconds left in the level or break as of _timerStarted. While paused this is the
        /// true remaining time; while running, TimeRemainingMillis subtracts elapsed time from it.
        /// It can go negative when the clock runs past zero.
        /// </summary>
        private long _timeRemaining;
        /// <summary>
        /// Set when the last level's timer runs out or EndTournamentNow is called; cleared when the
        /// timer starts or the level changes. UpdateMainMessageText shows the finished text while
        /// it is set and the timer is stopped.
        /// </summary>
        private bool _ended;
        /// <summary>
        /// Latch so the end-of-level alarm sounds only once per level; OnTimerUpdate sets it at
        /// zero seconds and every level or break change clears it.
        /// </summary>
        private bool _endOfLevelAlarmSounded;
        /// <summary>
        /// Latch so the early warning sounds only once per level, cleared with the end-of-level
        /// latch.
        /// </summary>
        private bool _earlyWarningAlarmSounded;
        /// <summary>
        /// Set by startTimer and cleared only by a reset that restarts the tournament. On restore
        /// it is rebuilt from the saved timer fields rather than read back.
        /// </summary>
        private bool _tournamentStarted;
        public readonly TourneyServerModel TourneyServerModel;

        /// <summary>
        /// Created on first read of ScheduleGenerator.
        /// </summary>
        private XScheduleGeneratorModel _scheduleGenerator;

        /// <summary>
        /// While above zero, SaveAppSettings returns without saving anything.
        /// </summary>
        private int _suspendSaveState;

        /// <summary>
        /// Builds the child models in dependency order, assigns defaults through the observable
        /// properties, then computes the first level's time once all of them are set.
        /// </summary>
        public XBlindsModel()
        {
            // Held true while defaults are assigned, so OnPropertyChanged and the schedule
            // handlers skip timer reinitialisation and schedule saves for every single property
            // set.
            RestoringState = true;
            _timerStarted = 0;

            //Properties not saved:
            DontSaveProperty("UserSubscriptionLevel");
            DontSaveProperty("OutlineColor");
            DontSaveProperty("IsServerRunning");
            DontSaveProperty("IsConnectedAsRemoteControl");
            DontSaveProperty("IsConnectedAsRemoteDisplay");

            //Initialize obj vars:
            CurrentLevel = 1;
            TournamentStartLocalDateTime = DateTime.MinValue;
            TournamentStartUtc = DateTime.MinValue; //Same as above, but UTC time

            // Initialised before any defaults are set, because UpdateMainMessageText reads
            // language strings.
            LangManager.Init();
            // Keeps UserSubscriptionLevel in step with the app config; Dispose removes this
            // handler.
            AppConfig.SubscriptionLevel.Changed += OnAppConfigSubscriptionLevelChanged;
            UserSubscriptionLevel = AppConfig.SubscriptionLevel.Value;

            //Initialize inner objects (otherwise set breakpoints in them won't be hit):
            ScheduleManager = new XScheduleManager();
            // Read from app settings, with NumbersOnly as the fallback, before the schedule and
            // tracking-related models are created.
            PlayerTrackingMode = XPlatform.AppSettings(true).GetEnumValue("BlindsModel.PlayerTrackingMode", PlayerTrackingMode.NumbersOnly);
            // The schedule must exist before anything reads CurrentLevel, LevelCount or the time
            // properties, since those all go through BlindSchedule.
            BlindSchedule = XBlindSchedule.NewCurrentSchedule(this);
            BlindSchedule.PropertyChanged += BlindSchedule_PropertyChanged;
            // Created before the alarm defaults below are set; the alarm helpers in this class
            // delegate to it.
            AlarmOps = new XAlarmOps(this);

            //Players
            PlayerDatabase = new PlayerDatabase();

            //Game Status
            GameStatus = new GameStatusModel(this);
            // Seating takes the GameStatus instance, so GameStatus has to be constructed first.
            Seating = new SeatingModel(this, GameStatus);

            //Game History
            GameHistory = new GameHistoryModel(this);

            // Sidebar
            SidebarModel = new SidebarModel(this);
            
            // Log
            TourneyLog = new TourneyLog(this);

            // Create the server model if the web server feature is enabled
            if (AppConfig.EnableWebServerFeature)
            {
                // Left null when the web server feature is off, so any use of TourneyServerModel
                // has to handle null.
                TourneyServerModel = new TourneyServerModel(this);
            }

            //Other Game
            IsServerRunning = false;
            IsConnectedAsRemoteControl = false;
            IsConnectedAsRemoteDisplay = false;

            //Initialize callbacks:
            BlindSchedule.ChipStacks.PropertyChanged += OnBlindScheduleChipStacksPropertyChanged;

            //Restore variables:
            InitPrevNextModes();

            //Defaults:
            AskForPlayerTrackingMode = true;
            // These assignments, not the fallback values in the getters, are what a new model
            // starts with. Several differ from their getter fallback: for example,
            // ServerToolsSectionExpanded and ShowUpcomingBreaks fall back to true but start false,
            // and NotificationsEnabled falls back to false but starts true.
            UseLevelLengthsFromSchedule = true;
            PauseAfterEveryLevel = false;

            DictionaryShowIndexSidebar = true;
            DictionarySelectedCategory = DictionaryCategory.Glossary;

            GameManagementToolsSectionExpanded = true;
            ServerToolsSectionExpanded = false;
            ClientToolsSectionExpanded = false;
            SupportToolsSectionExpanded = true;
            ReferenceToolsSectionExpanded = true;
            SystemToolsSectionExpanded = true;
            SystemShortcutsSectionExpanded = true;
            PokerStrategyToolsSectionExpanded = true;
            // Starts expanded only when the user has the import/export feature.
            ImportExportToolsSectionExpanded = AppConfig.UserHasFeatureImportExport;

            DatabaseSettingsNameFormatSectionExpanded = true;
            DatabaseSettingsSearchSectionExpanded = true;
            DatabaseSettingsFlagsSectionExpanded = true;

            EndOfLevelAlarmSectionExpanded = true;
            EndOfLevelAlarmEnabled = true;
            EndOfLevelAlarmSoundName = "";
            MaxAlarmLength = 5; // seconds
            EndOfLevelAlarmSoundPlayLocally = false;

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

            // Starts expanded only when the user has the early warning feature.
            EarlyWarningAlarmSectionExpanded = AppConfig.UserHasFeatureEarlyWarningAlarm;
            EarlyWarningAlarmEnabled = false;
            EarlyWarningAlarmSeconds = 30;
            // Unlike EndOfLevelAlarmSoundName, which starts empty, this gets a sound name right
            // away.
            EarlyWarningAlarmSoundName = "Tannoy";
            EarlyWarningMaxAlarmLength = 5; // seconds
            EarlyWarningAlarmSoundPlayLocally = false;
            EarlyWarningAlarmVibrate = false;
            EarlyWarningAlarmVibrateNum = AlarmVibrateType.Short;
            EarlyWarningAlarmSpeechEnabled = false;
            // The Windows and non-Windows texts differ only in the punctuation after "Warning".
            EarlyWarningAlarmLevelSpeech = XPlatform.IsWindows ? "Warning, the current blinds level will end soon" : "Warning. The current blinds level will end soon";
            EarlyWarningAlarmBreakSpeech = XPlatform.IsWindows ? "Warning, the break is ending soon" : "Warning. The break is ending soon";

            CallTheClockSectionExpanded = true;

            // Starts expanded only when the user has the notifications feature.
            NotificationsSectionExpanded = AppConfig.UserHasFeatureNotifications;
            NotificationsEnabled = true;

            ShowMainTitle = true;
            ShowCurrentLevelNumber = true;
            ShowPrevNextBlinds = true;
            ShowUpcomingBreaks = false;

            ShadowsOnText = true;
            OutlineText = false;
            // OutlineColor is excluded from saving, so every start resets it to this value.
            OutlineColor = Color.DimGray;

            LeftSidebarWidth = SidebarWidthType.Default;
            RightSidebarWidth = SidebarWidthType.Default;

            BackgroundImageSource = XBackgroundImageSource.None;
            BackgroundImageName = "clock01.jpg";

            SwipeForFullScreen = true;
            TapTimeToStartPause = true;
            TapPrevNextToChangeLevel = true;
            TapSidebarToViewSettings = true;
            EnableResetConfirmation = true;

            KeepScreenOn = true;
            HideSystemBarsInFullScreenMode = true;

            // OnPropertyChanged skipped timer setup while RestoringState was true, so the level-1
            // countdown is computed here from the final defaults.
            initLevelTime();

            // From here on, property changes run their normal side effects, including timer
            // reinitialisation and saves.
            RestoringState = false;
            OnSubscriptionLevelChanged();
            
            // Refresh the main message when these strings change
            Bind(LangStrings.Instance, "timer_status_paused", UpdateMainMessageText);
            Bind(LangStrings.Instance, "timer_status_finished", UpdateMainMessageText);
        }

        /// <summary>
        /// Only detaches the handlers this constructor attached to AppConfig and the schedule; the
        /// child models are not disposed here.
        /// </summary>
        public void Dispose()
        {
            XLog.InfoCat(XLog.CatApp, "BlindsModel.Dispose()");
            
            AppConfig.SubscriptionLevel.Changed -= OnAppConfigSubscriptionLevelChanged;

            BlindSchedule.PropertyChanged -= BlindSchedule_PropertyChanged;
            BlindSchedule.ChipStacks.PropertyChanged -= OnBlindScheduleChipStacksPropertyChanged;
        }

        private void OnAppConfigSubscriptionLevelChanged()
        {
            UserSubscriptionLevel = AppConfig.SubscriptionLevel.Value;
        }

        /// <summary>
        /// Any chip stack change queues a delayed schedule save, except during restore, where the
        /// restore code does its own saving.
        /// </summary>
        private void OnBlindScheduleChipStacksPropertyChanged(object sender, EventArgs e)
        {
            if (RestoringState)
                return;
            
            SaveCurrentSchedule();
        }

        /// <summary>
        /// Only the two chip-format flags are handled: the display is refreshed, and the schedule
        /// is saved unless state is being restored.
        /// </summary>
        private void BlindSchedule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(XBlindSchedule.FormatChipValuesAsCurrency):
                case nameof(XBlindSchedule.FormatChipValuesAs100ths):
                    OnFormatBlindChipValuesChanged();
                    if (RestoringState)
                        break;
                    SaveCurrentSchedule();
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread because it rewrites the single-line blinds text and makes every
        /// chip value notify a change.
        /// </summary>
        private void OnFormatBlindChipValuesChanged()
        {
            PostToUIThread(() =>
            {
                UpdateCurrentBlindsSingleLine();
                ChipList.NotifyAllValuesChanged();
            });
        }

        #region Restore State

        /// <summary>
        /// True during the constructor and RestoreAppSettingsAsync. SaveInstanceState and several
        /// change handlers check it so that half-restored state is neither saved nor used to reset
        /// the timer.
        /// </summary>
        public bool RestoringState { get; private set; }
        
        /// <summary>
        /// Tries three sources in turn: the saved current schedule, then a schedule found by the
        /// save name stored under "BlindsSchedule" in the older settings, and finally the default
        /// schedule. The older and default paths queue a save so the next start takes the first
        /// route. Exceptions are logged, and NotifyScheduleChanged runs afterwards in every case.
        /// </summary>
        async Task RestoreUpgradeBlindsScheduleAsync(XLib.ISettings state, string objectPath)
        {
            try
            {
                // Try to restore the current schedule
                var gotSavedSchedule = await ScheduleManager.LoadCurrentScheduleAsync(this);
                if (!gotSavedSchedule)
                {
                    // If not, attempt to upgrade from the old settings
                    string saveName = GetInstanceStateString(state, objectPath, "BlindsSchedule", null);
                    if (saveName != null)
                    {
                        var schedule = ScheduleManager.FindScheduleBySaveName(saveName);
                        if (schedule != null)
                        {
                            // Info, levels and chip stacks are copied separately from the matched
                            // schedule, with chip stacks read from the older settings rather than
                            // from the schedule.
                            BlindSchedule.CopyInfoOnly(schedule);
                            BlindSchedule.CopyBlindLevelsOnly(schedule);
                            BlindSchedule.ChipStacks.LoadFromVersion2Settings(state);
                            // Marks the schedule as needing a save and starts the 1-second delayed
                            // save.
                            SaveCurrentScheduleInternal(updateNeedToSave: true);
                            gotSavedSchedule = true;
                        }
                    }
                }

                if (!gotSavedSchedule)
                {
                    // If not, get the default schedule
                    var schedule = ScheduleManager.GetDefaultSchedule();
                    // The chip list is set up and reset to defaults before CopyAllFrom, so the
                    // copy lands on an initialised chip list.
                    BlindSchedule.InitChipList();
                    BlindSchedule.ChipList.ResetToDefaultChipList();
                    BlindSchedule.CopyAllFrom(schedule);
                    SaveCurrentScheduleInternal(updateNeedToSave: true);
                }

                // Payout settings are restored only after the schedule is in place.
                BlindSchedule.PayoutCalculatorModel.RestoreState();
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }

            // Raises "#BlindSchedule". Because RestoringState is still true, OnPropertyChanged
            // does not reset the timer here; RestoreAppSettingsAsync refreshes the display
            // afterwards.
            NotifyScheduleChanged();
        }

        /// <summary>
        /// Converts older alarm keys into EndOfLevelAlarmSoundName, and does so only while that
        /// name is empty. A valid AlarmSoundNum picks a built-in display name by index, otherwise a
        /// non-empty AlarmSystemName is used, otherwise "Tannoy". The new key is then written and
        /// both old keys are removed, so later restores return at the first check.
        /// </summary>
        void RestoreUpgradeAlarmSoundName(XLib.ISettings state, string objectPath)
        {
            if (!string.IsNullOrEmpty(EndOfLevelAlarmSoundName))
                return;

            // -1 is the fallback when the key is absent, and it fails the range check below; that
            // lets a missing index fall through to the system name or to "Tannoy".
            int alarmSoundNum = GetInstanceStateInt(state, objectPath, "AlarmSoundNum", -1);
            string alarmSystemName = GetInstanceStateString(state, objectPath, "AlarmSystemName", "");

            // Example: with AlarmSoundNum 2 and at least three built-in names, the third display
            // name is chosen; an index equal to the array length is rejected.
            if (alarmSoundNum >= 0 && alarmSoundNum < AlarmOps.InternalAlarmSoundDisplayNames.Length)
            {
                EndOfLevelAlarmSoundName = AlarmOps.InternalAlarmSoundDisplayNames[alarmSoundNum];
            }
            else if (!string.IsNullOrEmpty(alarmSystemName))
            {
                EndOfLevelAlarmSoundName = alarmSystemName;
            }
            else
            {
                EndOfLevelAlarmSoundName = "Tannoy";
            }

            SaveInstanceStateString(state, objectPath, "EndOfLevelAlarmSoundName", EndOfLevelAlarmSoundName);
            state.Remove(KeyPath(objectPath, "AlarmSoundNum"));
            state.Remove(KeyPath(objectPath, "AlarmSystemName"));
        }
        
        /// <summary>
        /// Runs before the base restore parses BackgroundImageSource. A stored value that is not a
        /// valid enum name but contains "Image" is rewritten to Image; valid values, missing keys
        /// and other strings are left unchanged.
        /// </summary>
        void RestoreUpgradeBackgroundImageSourceValue(XLib.ISettings state, string objectPath)
        {
            // Fix the background image source value if necessary.
            string backgroundImageSourcePropertyName = KeyPath(objectPath, "BackgroundImageSource");
            string backgroundImageSourceValue = state.GetString(backgroundImageSourcePropertyName);
            if (backgroundImageSourceValue != null)
            {
                XBackgroundImageSource testParse;
                if (!Enum.TryParse(backgroundImageSourceValue, out testParse) && backgroundImageSourceValue.Contains("Image"))
                {
                    state.SetString(backgroundImageSourcePropertyName, XBackgroundImageSource.Image.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the value stored under BackgroundImageNameInternal into BackgroundImageName,
        /// removing the old entry from both the property store and the settings and writing the new
        /// key. It is called only when that old property exists.
        /// </summary>
        void RestoreUpgradeBackgroundImageNameInternal(XLib.ISettings state, string objectPath)
        {
            BackgroundImageName = GetProperty("BackgroundImageNameInternal", (string)null);
            RemoveProperty("BackgroundImageNameInternal");
            state.Remove(KeyPath(objectPath, "BackgroundImageNameInternal"));
            state.SetString(KeyPath(objectPath, "BackgroundImageName"), BackgroundImageName);
        }
        
        /// <summary>
        /// The order matters. The enum text is fixed before the base restore parses it, and the
        /// schedule is loaded before the base restore and before the timer fields, because the
        /// level and time calculations read the schedule. All later timer and display updates
        /// assume both are done.
        /// </summary>
        public async Task RestoreAppSettingsAsync(XLib.ISettings appSettings)
        {
            RestoringState = true;
            try
            {
                RestoreUpgradeBackgroundImageSourceValue(appSettings, "BlindsModel");
                
                await RestoreUpgradeBlindsScheduleAsync(appSettings, "BlindsModel");

                base.RestoreInstanceState(appSettings, "BlindsModel");

                // When a key is missing, each of these falls back to the value currently held,
                // which for _timeRemaining is the level time computed in the constructor.
                _timerStarted = GetInstanceStateLong(appSettings, "BlindsModel", "_timerStarted", 0);
                _timeRemaining = GetInstanceStateLong(appSettings, "BlindsModel", "_timeRemaining", TimeRemainingMillis());
                _ended = GetInstanceStateBoolean(appSettings, "BlindsModel", "_ended", _ended);
                _endOfLevelAlarmSounded = GetInstanceStateBoolean(appSettings, "BlindsModel", "_endOfLevelAlarmSounded", _endOfLevelAlarmSounded);
                _earlyWarningAlarmSounded = GetInstanceStateBoolean(appSettings, "BlindsModel", "_earlyWarningAlarmSounded", _earlyWarningAlarmSounded);

                // The tournament counts as started if the timer was running when saved, or if some
                // of the level's time has been used. Example: with a 20-minute level (1,200,000
                // ms), a saved remaining time of 1,150,000 means started, and exactly 1,200,000
                // with _timerStarted 0 means not started.
                _tournamentStarted = _timerStarted != 0 || _timeRemaining < LevelOrBreakMillis();
                
                if (TournamentStartUtc == DateTime.MinValue && TournamentStartLocalDateTime != DateTime.MinValue)
                {
                    // Older app versions didn't save the _TournamentStartUtc value, so we must assume that _TournamentStartLocalDateTime was entered correctly.
                    try
                    {
                        // A failed conversion is swallowed, leaving TournamentStartUtc at
                        // MinValue.
                        TournamentStartUtc = TournamentStartLocalDateTime.ToUniversalTime();
                    }
                    catch
                    {
                    }
                }

                // Must run after the base restore, because it keeps any EndOfLevelAlarmSoundName
                // that was restored.
                RestoreUpgradeAlarmSoundName(appSettings, "BlindsModel");

                if (HasProperty("BackgroundImageNameInternal"))
                    RestoreUpgradeBackgroundImageNameInternal(appSettings, "BlindsModel");

                // Starts the chain player database restore, then game status load, then seating
                // restore, without awaiting it, so this method can return before these finish.
                // Each ContinueWith step runs whether or not the previous step succeeded.
                _ = PlayerDatabase.RestoreAsync().ContinueWith((t) => GameStatus.BeginLoad()).ContinueWith(async (t) => await Seating.RestoreState());

                DumpState();

                // These refreshes are needed because the property handlers skipped them while
                // RestoringState was true.
                updateTimeText();
                UpdateMainMessageText();
                UpdateCurrentBlindsSingleLine();
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                // Cleared in finally, so a failed restore still lets later changes save and update
                // normally.
                RestoringState = false;
            }
        }

        /// <summary>
        /// Does nothing during restore, so partially restored values never overwrite saved ones.
        /// The schedule save name goes under "BlindsSchedule", the same key the upgrade path in
        /// RestoreUpgradeBlindsScheduleAsync reads.
        /// </summary>
        public override void SaveInstanceState(XLib.ISettings state, string instanceName)
        {
            if (RestoringState)
                return;

            base.SaveInstanceState(state, instanceName);

            SaveInstanceStateString(state, instanceName, "BlindsSchedule", BlindSchedule.SaveName);

            SaveTimeState(state, instanceName);
        }

        /// <summary>
        /// Created on first use and reused afterwards. It writes the timer fields to the app
        /// settings under "BlindsModel", the path RestoreAppSettingsAsync reads from, 50 ms after
        /// being started.
        /// </summary>
        XDelayedTask _delayedSaveTimeState;
        void SaveTimeStateDelayed()
        {
            if (_delayedSaveTimeState == null)
            {
                _delayedSaveTimeState = new XDelayedTask(() => SaveTimeState(XPlatform.AppSettings(true), "BlindsModel"), delay: 50);
            }
            _delayedSaveTimeState.Start();
        }
        
        /// <summary>
        /// Serialises SaveTimeState calls, which can come both from the delayed task and from
        /// SaveInstanceState.
        /// </summary>
        private AsyncLock _lockSaveTimeState = new AsyncLock();
        /// <summary>
        /// The five fields are copied into locals first and then written together. Their keys come
        /// from nameof on the field names and must match the strings RestoreAppSettingsAsync reads,
        /// so renaming a field would stop existing saved values from being found.
        /// </summary>
        void SaveTimeState(XLib.ISettings state, string objectPath)
        {
            using (_lockSaveTimeState.Lock())
            {
                long timerStarted = _timerStarted;
                long timeRemaining = _timeRemaining;
                bool ended = _ended;
                bool endOfLevelAlarmSounded = _endOfLevelAlarmSounded;
                bool earlyWarningAlarmSounded = _earlyWarningAlarmSounded;

                SaveInstanceStateLong(state, objectPath, nameof(_timerStarted), timerStarted);
                SaveInstanceStateLong(state, objectPath, nameof(_timeRemaining), timeRemaining);
                SaveInstanceStateBoolean(state, objectPath, nameof(_ended), ended);
                SaveInstanceStateBoolean(state, objectPath, nameof(_endOfLevelAlarmSounded), endOfLevelAlarmSounded);
                SaveInstanceStateBoolean(state, objectPath, nameof(_earlyWarningAlarmSounded), earlyWarningAlarmSounded);
            }
        }

        /// <summary>
        /// Calls to this override do nothing; restoring goes through RestoreAppSettingsAsync, which
        /// calls the base implementation directly.
        /// </summary>
        public override void RestoreInstanceState(XLib.ISettings state, string instanceName)
        {
        }

        #endregion


        /// <summary>
        /// Raises the pseudo-property "#BlindSchedule". OnPropertyChanged treats it like a level
        /// length change: if the tournament has not started it resets the timer, and it refreshes
        /// the single-line blinds text.
        /// </summary>
        public void NotifyScheduleChanged()
        {
            NotifyPropertyChanged("#BlindSchedule");
        }

        public readonly XBlindSchedule BlindSchedule;

        /// <summary>
        /// StackSizes, ChipList, PayoutCalculatorModel and StartingStackCalculatorModel are
        /// read-through shortcuts to parts of BlindSchedule.
        /// </summary>
        public XChipStackSizes StackSizes
        {
            get
            {
                return BlindSchedule.ChipStacks;
            }
        }

        public XChipList ChipList
        {
            get
            {
                return BlindSchedule.ChipList;
            }
        }

        public XPayoutCalculatorModel PayoutCalculatorModel
        {
            get
            {
                return BlindSchedule.PayoutCalculatorModel;
            }
        }

        public XStartingStackCalculatorModel StartingStackCalculatorModel
        {
            get
            {
                return BlindSchedule.ChipCalc;
            }
        }

        // League Profile & Leaderboards models
        public LeagueManager LeagueManager
        {
            get
            {
                // Created on first access. BindAndRunNow copies the sidebar's player name format
                // into the league manager now and again whenever it changes.
                if (_leagueManager == null)
                {
                    _leagueManager = new LeagueManager(PlayerDatabase);
                    BindAndRunNow(SidebarModel, nameof(SidebarModel.PlayerNameFormat), () =>
                        _leagueManager.StatsPlayerNameFormat = SidebarModel.PlayerNameFormat);
                }
                return _leagueManager;
            }
        }


        // Publish Leagues
        public PublishLeagueModel PublishLeagueModel
        {
            get
            {
                return _publishLeagueModel ?? (_publishLeagueModel = new PublishLeagueModel(LeagueManager));
            }
        }

        // Server
        public bool IsServerRunning { get => GetBool(false); set => Set(value); }

        // Grid
        public bool IsConnectedAsRemoteControl { get => GetBool(false); set => Set(value); }
        public bool IsConnectedAsRemoteDisplay { get => GetBool(false); set => Set(value); }

        // Auto Schedule Generator
        public XScheduleGeneratorModel ScheduleGenerator
        {
            get
            {
                // Created on first access and kept for the model's lifetime.
                if (_scheduleGenerator == null)
                    _scheduleGenerator = new XScheduleGeneratorModel();

                return _scheduleGenerator;
            }
        }

        /// <summary>
        /// Copies only the blind levels, not the schedule info or chips, and does not queue a save.
        /// The notify resets the timer only if the tournament has not started.
        /// </summary>
        public void CopyScheduleAndNotify(XBlindSchedule a)
        {
            BlindSchedule.CopyBlindLevelsOnly(a);
            NotifyScheduleChanged();
        }

        /// <summary>
        /// Level is 1-based, as elsewhere in this class. The listeners are told which level
        /// changed, then a delayed schedule save is queued.
        /// </summary>
        public void UpdateBlind(int level, int smallBlind, int bigBlind, int ante)
        {
            XBlind blind = BlindSchedule.GetBlind(level);
            blind.SmallBlind = smallBlind;
            blind.BigBlind = bigBlind;
            blind.Ante = ante;

            NotifyBlindUpdatedEvent(level);
            SaveCurrentSchedule();
        }

        /// <summary>
        /// The countdown is reset only when the clock is paused on a break at this same level, so a
        /// running clock or a break elsewhere keeps its time; the new time is whatever BreakMinutes
        /// now yields.
        /// </summary>
        public void UpdateBlindBreak(int level, bool hasBreak, float breakLength)
        {
            XBlind blind = BlindSchedule.GetBlind(level);
            blind.Break = hasBreak;
            blind.BreakLength = breakLength;
            NotifyBlindUpdatedEvent(level, breakAddedRemoved: true);

            // Update the current timer
            if (!Running && level == CurrentLevel && IsOnBreak)
            {
                initLevelTime();
            }

            SaveCurrentSchedule();
        }

        /// <summary>
        /// Stores -1 as the level length when useLevelLength is false.
        /// </summary>
        public void UpdateBlindLevelLength(int level, bool useLevelLength, float levelLength)
        {
            float theLevelLength = useLevelLength ? levelLength : -1;

            XBlind blind = BlindSchedule.GetBlind(level);
            blind.LevelLength = theLevelLength;
            NotifyBlindUpdatedEvent(level, levelLengthChanged: true);

            // Update the current timer
            if (!Running && !IsOnBreak && !_tournamentStarted)
            {
                initLevelTime();
            }

            SaveCurrentSchedule();
        }

        /// <summary>
        /// The title is trimmed and capped at 60 characters; for example, a 70-character title
        /// keeps its first 60. A null title is stored as null.
        /// </summary>
        public void UpdateBlindLevelTitle(int level, string title)
        {
            string finalTitle = title;
            if (finalTitle != null)
            {
                finalTitle = finalTitle.Trim();
                if (finalTitle.Length > 60)
                    finalTitle = finalTitle.Substring(0, 60);
            }

            XBlind blind = BlindSchedule.GetBlind(level);
            blind.LevelTitle = finalTitle;
            NotifyBlindUpdatedEvent(level);

            SaveCurrentSchedule();
        }

        /// <summary>
        /// Trims and caps the text exactly as UpdateBlindLevelTitle does, but writes the break
        /// title.
        /// </summary>
        public void UpdateBlindBreakTitle(int level, string title)
        {
            string finalTitle = title;
            if (finalTitle != null)
            {
                finalTitle = finalTitle.Trim();
                if (finalTitle.Length > 60)
                    finalTitle = finalTitle.Substring(0, 60);
            }

            XBlind blind = BlindSchedule.GetBlind(level);
            blind.BreakTitle = finalTitle;
            NotifyBlindUpdatedEvent(level);

            SaveCurrentSchedule();
        }

        /// <summary>
        /// Messages are trimmed and capped at 100 characters; the flag is stored separately from
        /// the text, so a message can be kept while disabled.
        /// </summary>
        public void UpdateBlindLevelMessage(int level, bool useLevelMessage, string message)
        {
            string finalMessage = message;
            if (finalMessage != null)
            {
                finalMessage = finalMessage.Trim();
                if (finalMessage.Length > 100)
                    finalMessage = finalMessage.Substring(0, 100);
            }

            XBlind blind = BlindSchedule.GetBlind(level);
            blind.SetLevelMessage = useLevelMessage;
            blind.LevelMessage = finalMessage;
            NotifyBlindUpdatedEvent(level);

            SaveCurrentSchedule();
        }

        /// <summary>
        /// Same trimming and 100-character cap as UpdateBlindLevelMessage, applied to the break
        /// flag and message.
        /// </summary>
        public void UpdateBlindBreakMessage(int level, bool useBreakMessage, string message)
        {
            string finalMessage = message;
            if (finalMessage != null)
            {
                finalMessage = finalMessage.Trim();
                if (finalMessage.Length > 100)
                    finalMessage = finalMessage.Substring(0, 100);
            }

            XBlind blind = BlindSchedule.GetBlind(level);
            blind.SetBreakMessage = useBreakMessage;
            blind.BreakMessage = finalMessage;
            NotifyBlindUpdatedEvent(level);

            SaveCurrentSchedule();
        }

        /// <summary>
        /// Level is clamped only from above, to the current blind count. The current level number
        /// is shifted so the same blind stays current: with CurrentLevel 5, AddBlind(3) gives 6,
        /// while AddBlind(5) or higher leaves it at 5.
        /// </summary>
        public XBlind AddBlind(int level, bool carryBreak = false)
        {
            //Limit position to valid range
            int bc = BlindSchedule.BlindsCount;
            if (level > bc)
                level = bc;

            //Validate that current level won't change
            int cl = CurrentLevel;
            int newCL;
            if (level < cl)
                newCL = cl + 1;
            else
                newCL = cl;

            // If the level has a break and carryBreak is set, move the break to the new blind
            XBlind currentLevelBlind = BlindSchedule.GetBlind(level);

            XBlind newBlind = BlindSchedule.AddBlind(level);
            if (currentLevelBlind.HasBreak && carryBreak)
            {
                currentLevelBlind.MoveBreakTo(newBlind);
                NotifyBlindUpdatedEvent(currentLevelBlind.Level, breakAddedRemoved: true);
            }

            // The listeners are given level + 1 as the inserted position.
            NotifyBlindAddedRemovedEvent(level + 1);

            //Restore current position (after adding new blind)
            if (CurrentLevel == newCL)
                OnPropertyChanged(nameof(CurrentLevel));
            else
                CurrentLevel = newCL;

            SaveCurrentSchedule();
            return newBlind;
        }

        /// <summary>
        /// Refuses to delete the only blind or a level outside 1..count. CurrentLevel drops by one
        /// when a blind before it is deleted, or when the current blind is also the last one.
        /// Otherwise the number is kept, so the following blind takes its place. Example: with 10
        /// blinds and CurrentLevel 10, deleting 10 gives 9.
        /// </summary>
        public void DeleteBlind(int level, bool carryBreak = false)
        {
            int bc = BlindSchedule.BlindsCount;
            if (bc <= 1)
                return;

            if (level < 1 || level > bc)
                return;

            //Validate that current level won't change
            int cl = CurrentLevel;
            int newCL;
            if (level > cl)
                newCL = cl;
            else if (level < cl)
                newCL = cl - 1;
            else if (cl == bc)
                newCL = cl - 1;
            else
                newCL = cl;

            XBlind currentLevelBlind = BlindSchedule.GetBlind(level);
            // With carryBreak, the deleted blind's break moves to the previous level only if that
            // level has no break of its own; otherwise it is removed along with the blind.
            if (level > 1 && carryBreak && currentLevelBlind.HasBreak)
            {
                XBlind blindToMoveTo = BlindSchedule.GetBlind(level - 1);
                if (!blindToMoveTo.HasBreak)
                {
                    currentLevelBlind.MoveBreakTo(blindToMoveTo);
                    NotifyBlindUpdatedEvent(blindToMoveTo.Level, breakAddedRemoved: true);
                }
            }

            //Delete blind:
            BlindSchedule.deleteBlind(level);
            NotifyBlindAddedRemovedEvent(level);

            //Restore current position
            if (CurrentLevel == newCL)
                OnPropertyChanged(nameof(CurrentLevel));
            else
                CurrentLevel = newCL;

            SaveCurrentSchedule();
        }

        /// <summary>
        /// A break can move back only from level 2 or above, and only onto a level that has no
        /// break yet.
        /// </summary>
        public bool CanMoveBreakToPreviousLevel(XBlind blind)
        {
            if (blind.Level == 1)
                return false;
            if (BlindSchedule.GetBlind(blind.Level - 1).HasBreak)
                return false;
            return true;
        }

        /// <summary>
        /// Level &gt; count - 1 rejects the last level; for example, with 10 blinds level 10
        /// returns false. The next level must also have no break.
        /// </summary>
        public bool CanMoveBreakToNextLevel(XBlind blind)
        {
            if (blind.Level > BlindSchedule.BlindsCount - 1)
                return false;
            if (BlindSchedule.GetBlind(blind.Level + 1).HasBreak)
                return false;
            return true;
        }

        /// <summary>
        /// Nothing changes if XLog.Assert reports the check failed. Both affected levels are
        /// notified, and then the schedule save is queued.
        /// </summary>
        public void MoveBreakToPreviousLevel(XBlind blind)
        {
            if (!XLog.Assert(CanMoveBreakToPreviousLevel(blind), nameof(MoveBreakToPreviousLevel), nameof(MoveBreakToPreviousLevel)))
                return;
            XBlind blindToMoveTo = BlindSchedule.GetBlind(blind.Level - 1);
            blind.MoveBreakTo(blindToMoveTo);
            NotifyBlindUpdatedEvent(blind.Level, breakAddedRemoved: true);
            NotifyBlindUpdatedEvent(blindToMoveTo.Level, breakAddedRemoved: true);
            SaveCurrentSchedule();
        }

        /// <summary>
        /// The forward version of MoveBreakToPreviousLevel: the same guard, then the same two
        /// notifications and save.
        /// </summary>
        public void MoveBreakToNextLevel(XBlind blind)
        {
            if (!XLog.Assert(CanMoveBreakToNextLevel(blind), nameof(MoveBreakToNextLevel), nameof(MoveBreakToNextLevel)))
                return;
            XBlind blindToMoveTo = BlindSchedule.GetBlind(blind.Level + 1);
            blind.MoveBreakTo(blindToMoveTo);
            NotifyBlindUpdatedEvent(blind.Level, breakAddedRemoved: true);
            NotifyBlindUpdatedEvent(blindToMoveTo.Level, breakAddedRemoved: true);
            SaveCurrentSchedule();
        }

        /// <summary>
        /// The CurrentLevel getter clamps into 1..count, so this index is always within a non-empty
        /// schedule.
        /// </summary>
        public XBlind getCurrentBlind()
        {
            return BlindSchedule.GetBlind(CurrentLevel);
        }

        /// <summary>
        /// Returns null on level 1; getNextBlind returns null on the last level.
        /// </summary>
        public XBlind getPreviousBlind()
        {
            if (CurrentLevel <= 1)
                return null;

            return BlindSchedule.GetBlind(CurrentLevel - 1);
        }

        public XBlind getNextBlind()
        {
            if (CurrentLevel >= BlindSchedule.BlindsCount)
                return null;

            return BlindSchedule.GetBlind(CurrentLevel + 1);
        }

        /// <summary>
        /// Expected to be called repeatedly while running. It gets whole seconds left from
        /// updateTimeText, which is -1 once time is negative. The early warning fires only when
        /// that value exactly equals EarlyWarningAlarmSeconds. At 0 the end alarm sounds once. Once
        /// time is below zero, the level advances, carrying any overshoot, or on the last level the
        /// tournament ends.
        /// </summary>
        public void OnTimerUpdate()
        {
            if (!Running)
                return;
            
            // When called off the UI thread, it reposts itself and returns; the posted call checks
            // Running again.
            if (!OnUIThread)
            {
                // If this method is called on a background thread, it causes UI problems.
                // Notify ourselves, which runs the following method on the UI thread:
                PostToUIThread(OnTimerUpdate);
                return;
            }

            try
            {
                //Update time remaining text
                int secondsLeft = updateTimeText();

                // Play early warning alarm
                if (AppConfig.UserHasFeatureEarlyWarningAlarm &&
                    HasEarlyWarningAlarm &&
                    !_earlyWarningAlarmSounded &&
                    secondsLeft == EarlyWarningAlarmSeconds)
                {
                    // Latched before sounding, so a later call in the same second cannot sound it
                    // again.
                    _earlyWarningAlarmSounded = true;
                    SoundEarlyWarningAlarm();
                }

                //Update time remaining / start new level if needed
                if (secondsLeft == 0 && !_endOfLevelAlarmSounded)
                {
                    _endOfLevelAlarmSounded = true;

                    SoundEndOfLevelAlarm();

                    //Should we pause after every level?
                    if (PauseAfterEveryLevel)
                    {
                        pauseTimer();
                        zeroLevelTime();
                        return; //Don't change to next level
                    }
                }

                // While time remains, including the 0 second, the level is not changed, so the
                // switch happens on the first call after time goes negative.
                if (secondsLeft >= 0)
                    return;

                // Both latches are cleared here for the coming level; NextLevel clears them again
                // as it advances.
                _endOfLevelAlarmSounded = false;
                _earlyWarningAlarmSounded = false;

                if (CurrentLevel < LevelCount)
                {
                    TimerNextLevelTime(); //Could be negative if the app was shut down for longer than a whole level
                
                    // After a pause at zero, the end alarm already sounded before the pause, but
                    // this path plays the combined alarm and speech as the new level starts.
                    if (PauseAfterEveryLevel)
                    {
                        // Do both alarms at the same time
                        SoundLevelChangeAlarmAndSpeech();
                    }
                    else
                    {
                        // Alarm was handled above. Just do speech here.
                        SoundStartOfLevelSpeech();
                    }
                }
                else
                {
                    // Timer runs out on tournament's final break.  Tournament is now considered ended.
                    _ended = true;
                    pauseTimer();
                    zeroLevelTime();
                    // Nothing else saves the timer fields on this path, so the ended state is
                    // queued for saving here.
                    SaveTimeStateDelayed();
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        /// <summary>
        /// These alarm methods forward to AlarmOps with no logic of their own. OnTimerUpdate and
        /// startTimer choose which one runs.
        /// </summary>
        public void SoundStartOfTournament()
        {
            AlarmOps.SpeakStartOfTournament();
        }

        public void SoundEndOfLevelAlarm()
        {
            AlarmOps.SoundEndOfLevelAlarmAndVibrate();
        }

        public void SoundEndOfLevelAlarmSoundOnly()
        {
            AlarmOps.SoundEndOfLevelAlarmSoundOnly();
        }

        public void EndOfLevelAlarmDoVibrate()
        {
            AlarmOps.EndOfLevelAlarmDoVibrate();
        }

        public void EarlyWarningAlarmDoVibrate()
        {
            AlarmOps.EarlyWarningAlarmDoVibrate();
        }

        public void SoundEarlyWarningAlarm()
        {
            AlarmOps.SoundEarlyWarningAlarmVibrateSpeech();
        }

        public void SoundEarlyWarningAlarmSoundOnly()
        {
            AlarmOps.SoundEarlyWarningAlarmSoundOnly();
        }

        public void SoundStartOfLevelSpeech()
        {
            AlarmOps.SpeakStartOfLevelSpeech();
        }

        public void SoundLevelChangeAlarmAndSpeech()
        {
            AlarmOps.SoundLevelChangeAlarmAndSpeech();
        }

        public void SoundCallTheClockTimesUpSoundOnly()
        {
            AlarmOps.SoundCallTheClockTimesUpSoundOnly();
        }

        /// <summary>
        /// SaveInstanceState adds its own skip while RestoringState is true.
        /// </summary>
        public void SaveAppSettings(XLib.ISettings appSettings)
        {
            if (_suspendSaveState > 0)
                return;
            SaveInstanceState(appSettings, "BlindsModel");
        }

        #region Timer logic

        /// <summary>
        /// Pausing also stops any alarm sound that is playing; starting goes through startTimer.
        /// </summary>
        public void UserStartPause()
        {
            if (Running)
            {
                pauseTimer();
                AlarmOps.StopAlarmSounds();
                return;
            }

            startTimer();
        }

        public void startTimer()
        {
            startTimer(DateTime.UtcNow);
        }

        /// <summary>
        /// On an indefinite break (BreakMinutes &lt;= 0), starting ends the break and moves to the
        /// next level with its full time. On the very first start it clears the alarm latches,
        /// speaks the opening and records the start time. In every case the countdown resumes from
        /// the _timeRemaining already held; utcStartDateTime is used only on the first start.
        /// </summary>
        public void startTimer(DateTime utcStartDateTime)
        {
            if (!Running)
            {
                if (IsOnBreak && BreakMinutes <= 0)
                {
                    //We are on a manual break.  Move to next level:
                    NextLevel(/*initTimer:*/true);
                    SoundLevelChangeAlarmAndSpeech();
                } else if (!_tournamentStarted)
                {
                    _endOfLevelAlarmSounded = false; // Otherwise we will be launching straight into sound alarm.
                    _earlyWarningAlarmSounded = false;

                    SoundStartOfTournament();
                    InitTournamentStartTimeUtc(utcStartDateTime);
                }

                _timerStarted = XUtils.UtcTicks(DateTime.UtcNow); //Clock doesn't update until first second has passed
                _tournamentStarted = true;
                _ended = false;
                Running = true;
            }
        }
        
        /// <summary>
        /// The local value is derived from the UTC value passed in. Reset passes DateTime.MinValue
        /// to clear both.
        /// </summary>
        void InitTournamentStartTimeUtc(DateTime utcStartDateTime)
        {
            TournamentStartLocalDateTime = utcStartDateTime.ToLocalTime();
            TournamentStartUtc = utcStartDateTime;
        }

        /// <summary>
        /// Folds elapsed time into _timeRemaining and zeroes _timerStarted, so that afterwards
        /// _timeRemaining is the true remaining time. Example: 600,000 ms remaining at a start 90 s
        /// ago leaves 510,000. The memory collection call runs even when already paused.
        /// </summary>
        public void pauseTimer()
        {
            if (Running)
            {
                //Get the amount of time left in this level:
                _timeRemaining -= calcTimeElapsed();

                _timerStarted = 0;
                Running = false;

                SaveTimeStateDelayed();

                UpdateMainMessageText();
            }

            XLib.XMem.StartCollecting(nameof(XBlindsModel) + "." + nameof(pauseTimer) + "()");
        }

        public void UserReset()
        {
            reset();
            XMem.StartCollecting(nameof(XBlindsModel) + "." + nameof(UserReset) + "()");
        }

        /// <summary>
        /// Clears the break flag first so that initLevelTime, and the full-time check, use the
        /// level length rather than the break length. The restart decision is taken before pausing,
        /// from the state on entry.
        /// </summary>
        public void reset()
        {
            IsOnBreak = false;
            bool resetIsReset = ResetWillRestartTournament();

            pauseTimer();

            // The first reset only restarts the level, and the tournament stays started. A second
            // reset while still untouched resets the whole tournament.
            if (resetIsReset)
            {
                // A full restart returns to level 1 with no start time and clears payout counts,
                // player entries and seating.
                _tournamentStarted = false;
                InitTournamentStartTimeUtc(DateTime.MinValue);
                CurrentLevel = 1;
                PayoutCalculatorModel.ResetCounts();
                GameStatus.ResetPlayerEntries();
                Seating.ResetSeating();
            }
            else
            {
                Seating.UpdateTableBalancingSuggestionsDelayed();
            }

            _endOfLevelAlarmSounded = false;
            _earlyWarningAlarmSounded = false;
            // Both paths end with the current level's full time and the alarm latches cleared, and
            // queue a timer state save.
            initLevelTime();
            SaveTimeStateDelayed();
        }

        public void UserResetLevel()
        {
            AlarmOps.StopAlarmSounds();
            
            reset();
        }

        /// <summary>
        /// The first call pauses and refills the level's time, which makes
        /// ResetWillRestartTournament true for the second call.
        /// </summary>
        public void UserResetTournament()
        {
            AlarmOps.StopAlarmSounds();
            
            // Do twice, restarting the level twice
            reset();
            reset();
        }

        /// <summary>
        /// True only while paused with exactly the current level's full time. Example: a 20-minute
        /// level with _timeRemaining 1,200,000.
        /// </summary>
        public bool ResetWillRestartTournament()
        {
            return !Running && FullTimeRemaining();
        }

        /// <summary>
        /// On a break, the break is ended first. The time is refilled only if the tournament had
        /// ended, or if a break was left with initTimer true; otherwise the remaining time is left
        /// for the caller to handle. On level 1 the level does not change.
        /// </summary>
        public void PrevLevel(bool initTimer = true)
        {
            //User pressed Prev Level while on break. Just end the break:
            var tournamentHasEnded = _ended;
            if (IsOnBreak)
            {
                IsOnBreak = false;
                tournamentHasEnded = initTimer;
            }

            //Go to prev level:
            if (CurrentLevel > 1)
            {
                _ended = false;
                _endOfLevelAlarmSounded = false;
                CurrentLevel -= 1;
                if (tournamentHasEnded)
                    initLevelTime();
            }
        }

        /// <summary>
        /// If the current level has a break that has not started yet, the break is entered;
        /// otherwise, including while already on that break, the model moves to the next level.
        /// </summary>
        public void nextLevelOrBreak(bool initTimer = true)
        {
            XBlind blind = getCurrentBlind();
            if (IsOnBreak || !blind.HasBreak)
            {
                NextLevel(initTimer);
            }
            else
            {
                startLevelBreak(initTimer);
            }
        }

        /// <summary>
        /// On a break, it only leaves the break and stays on the same level. Otherwise it goes back
        /// one level and, if that level has a break, lands on the break. Example: from level 4 with
        /// a break after level 3, it ends on level 3's break.
        /// </summary>
        public void prevLevelOrBreak(bool initTimer = true)
        {
            if (IsOnBreak)
            {
                IsOnBreak = false;
                return;
            }
            
            PrevLevel(initTimer);

            if (getCurrentBlind().HasBreak)
                startLevelBreak(initTimer);
        }

        /// <summary>
        /// Leaving a break with initTimer true, or advancing after the tournament ended, refills
        /// the level time. At the last level only the break flag changes.
        /// </summary>
        public void NextLevel(bool initTimer = true)
        {
            var tournamentHasEnded = _ended;
            bool startTimerAfterNextLevel = false;

            //User pressed Next Level while on break. Just end the break:
            if (IsOnBreak)
            {
                IsOnBreak = false;
                tournamentHasEnded = initTimer;
            }

            //Go to next level:
            if (CurrentLevel < LevelCount)
            {
                _ended = false;
                _endOfLevelAlarmSounded = false;
                _earlyWarningAlarmSounded = false;

                CurrentLevel += 1;
                
                if (tournamentHasEnded)
                    initLevelTime();

                if (startTimerAfterNextLevel)
                    startTimer();
            }
        }

        /// <summary>
        /// With initTimer, a break of zero or less minutes is treated as indefinite: the clock
        /// pauses at 0. Any other break gets its full length.
        /// </summary>
        void startLevelBreak(bool initTimer = true)
        {
            _ended = false;
            _endOfLevelAlarmSounded = false;
            _earlyWarningAlarmSounded = false;
            IsOnBreak = true;

            if (initTimer)
            {
                if (BreakMinutes <= 0)
                {
                    // Indefinite break
                    pauseTimer();
                    zeroLevelTime();
                }
                else
                    initLevelTime();
            }
        }

        public int LevelCount => BlindSchedule.BlindsCount;
        
        #endregion


        #region Delayed save of current schedule

        /// <summary>
        /// Queues the save through the shared 1-second delayed task; SaveCurrentScheduleImmediately
        /// runs that same task at once.
        /// </summary>
        public void SaveCurrentSchedule()
        {
            SaveCurrentScheduleInternal();
        }

        public void SaveCurrentScheduleImmediately(bool updateNeedToSave)
        {
            SaveCurrentScheduleInternal(immediate: true, updateNeedToSave: updateNeedToSave);
        }

        XDelayedTask _delayedSaveCurrentSchedule;
        /// <summary>
        /// The task is created on first use and saves through ScheduleManager. The need-to-save
        /// flag is set before the run, so DoPendingSaves can still tell that a save is owed after
        /// cancelling a pending one.
        /// </summary>
        void SaveCurrentScheduleInternal(bool immediate = false, bool updateNeedToSave = true)
        {
            if (_delayedSaveCurrentSchedule == null)
                _delayedSaveCurrentSchedule = new XDelayedTask(() => ScheduleManager.SaveCurrentSchedule(this), delay: 1000);

            if (updateNeedToSave)
                BlindSchedule.SetNeedToSave(true);

            if (immediate)
                _delayedSaveCurrentSchedule.RunNow();
            else
                _delayedSaveCurrentSchedule.Start();
        }

        /// <summary>
        /// Cancels any pending delayed save and saves synchronously, but only if the schedule is
        /// still flagged as needing it, then flushes the payout saves.
        /// </summary>
        public void DoPendingSaves()
        {
            _delayedSaveCurrentSchedule?.Cancel();
            if (BlindSchedule.getNeedToSave())
                ScheduleManager.SaveCurrentSchedule(this);
            PayoutCalculatorModel.DoPendingSaves();
        }
        #endregion
        /// <summary>
        /// Parallel lists: the name at index i goes with the seconds at index i. UserPrevious and
        /// UserNext select "Level" and "Start of Level" by name and use the times only for the
        /// other three modes.
        /// </summary>
        public List<string> PrevNextModeNames { get; private set; }
        public List<int> PrevNextModeTimes { get; private set; }

        void InitPrevNextModes()
        {
            PrevNextModeNames = new List<string>();
            PrevNextModeTimes = new List<int>();

            PrevNextModeNames.Add("Level"); PrevNextModeTimes.Add(0);
            PrevNextModeNames.Add("Start of Level"); PrevNextModeTimes.Add(1);
            PrevNextModeNames.Add("30 Secs"); PrevNextModeTimes.Add(30);
            PrevNextModeNames.Add("1 Min"); PrevNextModeTimes.Add(60);
            PrevNextModeNames.Add("5 Mins"); PrevNextModeTimes.Add(5 * 60);
        }

        /// <summary>
        /// Steps forward and wraps around: "5 Mins" at index 4 goes back to "Level" at index 0.
        /// </summary>
        public void CyclePrevNextMode()
        {
            int i = PrevNextModeNames.IndexOf(PrevNextMode);
            i++;
            if (i < 0 || i >= PrevNextModeNames.Count)
                i = 0;
            PrevNextMode = PrevNextModeNames[i];
        }

        /// <summary>
        /// Steps back and wraps around: "Level" at index 0 goes to "5 Mins" at index 4.
        /// </summary>
        public void CyclePrevNextModeBack()
        {
            int i = PrevNextModeNames.IndexOf(PrevNextMode);
            i--;
            if (i < 0 || i >= PrevNextModeNames.Count)
                i = PrevNextModeNames.Count - 1;
            PrevNextMode = PrevNextModeNames[i];
        }

        public void UserPrevious()
        {
            // If called off the UI thread, the call is reposted there and this one returns.
            if (PostIfNotOnUIThread(() => UserPrevious()))
                return;

            AlarmOps.StopAlarmSounds();
            
            int i = PrevNextModeNames.IndexOf(PrevNextMode);

            if (i == -1)
            {
                XLog.InternalError("Unsupported Prev Mode: '" + PrevNextMode + "'");
                return;
            }

            // In "Level" mode the clock is refilled only if it was paused at full time, so a
            // partly used level's time carries over to the previous level.
            if (PrevNextMode == "Level")
            {
                // Previous level or break, and stay paused.
                bool timerStopped = !Running && TimeRemainingMillis() == LevelOrBreakMillis();

                prevLevelOrBreak(initTimer: false);

                if (timerStopped)
                {
                    // We're moving to the previous level. Reset the timer to its total value.
                    initLevelTime();
                }
            }
            else if (PrevNextMode == "Start of Level")
            {
                // Previous level or break
                bool resumeRunning = Running;

                if (resumeRunning)
                    pauseTimer();

                prevLevelOrBreak(initTimer: false);

                initLevelTime();
                // 800 ms is added on top of the full time. Example: a 20-minute level becomes
                // 1,200,800 ms, whose floor is 1,200 s, so the display reads 20:00.
                _timeRemaining += 800;

                // The clock restarts only if it was running and the new level or break has a
                // positive length, so an indefinite break stays paused.
                if (resumeRunning && LevelOrBreakMillis() > 0)
                    startTimer();
            }
            else
            {
                // Convert the prev/next mode to the number of milliseconds we wish to remove from the timer
                int millisecondsAdjustment = (int)(PrevNextModeTimes[i]) * 1000;

                long now = XUtils.UtcTicks(DateTime.UtcNow);
                // Ticks divided by 10,000 give milliseconds, the same conversion calcTimeElapsed
                // uses.
                long millisecondsElapsed = _timerStarted == 0 ? 0 : (now - _timerStarted) / 10000;

                long millisRemaining = _timeRemaining - millisecondsElapsed + millisecondsAdjustment;

                // Subtract time until we reach a new level start time
                while (CurrentLevel > 1 && millisRemaining > 0)
                {
                    long lobTotalMillisecs = LevelOrBreakMillis();
                    if (lobTotalMillisecs <= 0)
                        lobTotalMillisecs = CurrentLevelMilliseconds; // Indefinite break - continue adjusting as though there's nothing here

                    if (millisRemaining <= lobTotalMillisecs)
                        break;

                    millisRemaining -= lobTotalMillisecs;
                    prevLevelOrBreak(initTimer: false);
                }

                if (millisRemaining < 0)
                    millisRemaining = 0;

                // Elapsed time is added back because TimeRemainingMillis subtracts it while
                // running, so the displayed value ends up as millisRemaining.
                _timeRemaining = millisRemaining + millisecondsElapsed;

                updateTimeText();
                UpdateMainMessageText();
            }
        }

        public void UserNext()
        {
            if (PostIfNotOnUIThread(() => UserNext()))
                return;

            AlarmOps.StopAlarmSounds();
            
            int i = PrevNextModeNames.IndexOf(PrevNextMode);
            
            if (i == -1)
            {
                XLog.InternalError("Unsupported Next Mode: '" + PrevNextMode + "'");
                return;
            }

            if (PrevNextMode == "Level")
            {
                // Next level or break, and stay paused.
                bool timerStopped = !Running && (TimeRemainingMillis() == LevelOrBreakMillis() || TimeRemainingMillis() < 0);
                
                nextLevelOrBreak(initTimer: false);

                if (timerStopped)
                {
                    // We're moving to the next level. Reset the timer to its total value.
                    initLevelTime();
                }
            }
            else if (PrevNextMode == "Start of Level")
            {
                // Next level or break.
                bool resumeRunning = Running;

                if (resumeRunning)
                    pauseTimer();
                
                nextLevelOrBreak(initTimer: false);

                initLevelTime();
                _timeRemaining += 800;

                if (resumeRunning && LevelOrBreakMillis() > 0)
                    startTimer();
            }
            else
            {
                // We'll add the ms to the clock time, so subtract from the "next" property
                int millisecondsAdjustment = -(int)(PrevNextModeTimes[i]) * 1000;
                
                long now = XUtils.UtcTicks(DateTime.UtcNow);
                long millisecondsElapsed = _timerStarted == 0 ? 0 : (now - _timerStarted) / 10000;

                long millisRemaining = _timeRemaining - millisecondsElapsed + millisecondsAdjustment;

                // Add time until it goes to zero:
                while (millisRemaining <= 0 && CurrentLevel < LevelCount)
                {
                    nextLevelOrBreak(initTimer: false);

                    long lobTotalMillisecs = LevelOrBreakMillis(); // Total lenth of non-indefinite level or break
                    if (lobTotalMillisecs <= 0)
                        lobTotalMillisecs = CurrentLevelMilliseconds; // Indefinite break - continue adjusting as though there's nothing here
                    millisRemaining += lobTotalMillisecs;
                }

                // Handle moving up past the last timer value
                if (CurrentLevel == LevelCount && millisRemaining < 0)
                    millisRemaining = 0;

                _timeRemaining = millisRemaining + millisecondsElapsed;

                updateTimeText();
                UpdateMainMessageText();
            }
        }

        /// <summary>
        /// In the time-adjust modes, going back is always allowed; in the level modes it needs a
        /// level before the current one.
        /// </summary>
        public bool CanGoToPrev()
        {
            return ((PrevNextMode != "Level" && PrevNextMode != "Start of Level") || CurrentLevel > 1);
        }

        /// <summary>
        /// In the time-adjust modes, moving forward is blocked only on the last level with no time
        /// left.
        /// </summary>
        public bool CanGoToNext()
        {
            if (PrevNextMode == "Level" || PrevNextMode == "Start of Level")
            {
                return CurrentLevel < LevelCount;
            }
            else
            {
                long millisRemaining = _timeRemaining - calcTimeElapsed();
                return (CurrentLevel < LevelCount || millisRemaining > 0);
            }
        }

        /// <summary>
        /// Loads the full length of the current level or break. If running, the elapsed count
        /// restarts now; if paused, _timerStarted is 0.
        /// </summary>
        public void initLevelTime()
        {
            _timerStarted = !Running ? 0 : XUtils.UtcTicks(DateTime.UtcNow);
            _timeRemaining = LevelOrBreakMillis();
            _ended = false;

            updateTimeText();
            UpdateMainMessageText();
        }

        /// <summary>
        /// Called from OnTimerUpdate once time is negative. It carries the overshoot into the
        /// following levels: -5,000 ms moving onto a 20-minute level gives 1,195,000 ms, with the
        /// timer rebased to now. It can skip several levels after a long gap, and it stops at the
        /// last level or at a level or break with no positive length.
        /// </summary>
        private void TimerNextLevelTime()
        {
            if (!Running)
            {
                XLog.InternalError("'!Running' in nextLevelTime()");
                nextLevelOrBreak(initTimer: true);
            }
            else
            {
                long now = XUtils.UtcTicks(DateTime.UtcNow);
                long millisecondsElapsed = _timerStarted == 0 ? 0 : (now - _timerStarted) / 10000;

                long millisRemaining = _timeRemaining - millisecondsElapsed;

                // Add time until it goes to a positive
                while (millisRemaining < 0 && CurrentLevel < LevelCount)
                {
                    nextLevelOrBreak(initTimer: true);

                    long lobTotalMillisecs = LevelOrBreakMillis();
                    if (lobTotalMillisecs <= 0)
                        break;

                    millisRemaining += lobTotalMillisecs;
                }

                // Set up elapsed and remaining times based on current time and seconds remaining as computed above:

                _timerStarted = now;
                _timeRemaining = millisRemaining;
            }

            _ended = false;

            updateTimeText();
            UpdateMainMessageText();
        }

        private void zeroLevelTime()
        {
            // Used when we are on break but simulating stop/pause.
            _timerStarted = 0;
            _timeRemaining = 0;

            updateTimeText();
            UpdateMainMessageText();
        }

        /// <summary>
        /// Milliseconds since _timerStarted, or 0 while paused.
        /// </summary>
        private long calcTimeElapsed()
        {
            if (_timerStarted == 0)
                return 0;
            long now = DateTime.UtcNow.Ticks;
            long tStarted = _timerStarted;
            return (now - tStarted) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Returns whole seconds left, rounded down, or -1 once the time is negative; the text is
        /// built from the rounded value. Example: 59,500 ms returns 59, and -300 ms returns -1,
        /// which FormatTimerText clamps to zero.
        /// </summary>
        private int updateTimeText()
        {
            long msRemain = TimeRemainingMillis();
            int secondsLeft = (int)Math.Floor((double)msRemain / 1000);
            int retVal;

            if (msRemain >= 0)
                retVal = secondsLeft;
            else
                retVal = -1;

            CurrentTimeText = FormatTimerText(secondsLeft);
            return retVal;
        }

        /// <summary>
        /// Negative input is clamped to 0. Example: 3725 s gives 1 hour, 2 minutes and 5 seconds,
        /// with the hour part shown only when it is above 0; minutes and seconds go through
        /// FormatInt with width 2.
        /// </summary>
        public static string FormatTimerText(int a)
        {
            if (a < 0)
                a = 0;

            int hoursLeft = (int)Math.Floor((double)a / (60 * 60));
            int minutesLeft = (int)Math.Floor((double)(a - (hoursLeft * 60 * 60)) / 60);
            int secondsLeft = a % 60;

            string retVal;
            if (hoursLeft > 0)
                retVal = hoursLeft + ":" + XUtils.FormatInt(minutesLeft, 2) + ":" + XUtils.FormatInt(secondsLeft, 2);
            else
                retVal = XUtils.FormatInt(minutesLeft, 2) + ":" + XUtils.FormatInt(secondsLeft, 2);

            return retVal;
        }

        /// <summary>
        /// Precedence runs: an indefinite break shows paused, running shows nothing, ended shows
        /// finished, not yet started shows nothing, and any other stopped state shows paused.
        /// </summary>
        void UpdateMainMessageText()
        {
            if (OnIndefiniteBreak)
                MainMessageText = Lang.GetString(LangStringId.timer_status_paused);
            else if (Running)
                MainMessageText = "";
            else if (_ended)
                MainMessageText = Lang.GetString(LangStringId.timer_status_finished);
            else if (!_tournamentStarted)
                MainMessageText = "";
            else
                MainMessageText = Lang.GetString(LangStringId.timer_status_paused);
        }

        /// <summary>
        /// True while sitting on a break whose length the current blind reports as indefinite.
        /// </summary>
        public bool OnIndefiniteBreak
        {
            get
            {
                return IsOnBreak && getCurrentBlind().BreakLengthIsIndefinite;
            }
        }

        public bool TournamentStarted
        {
            get
            {
                return _tournamentStarted;
            }
        }

        public bool TournamentEnded
        {
            get
            {
                return _ended;
            }
        }

        /// <summary>
        /// False before the first start and after the end; true on an indefinite break or when
        /// stopped mid-tournament.
        /// </summary>
        public bool TournamentPaused
        {
            get
            {
                if (OnIndefiniteBreak)
                    return true;
                if (!Running && !_ended && _tournamentStarted) return true;
                return false;
            }
        }

        /// <summary>
        /// While running this keeps decreasing past zero; OnTimerUpdate relies on that negative
        /// value to move on.
        /// </summary>
        public long TimeRemainingMillis()
        {
            if (!Running)
                return _timeRemaining;
            return _timeRemaining - calcTimeElapsed();
        }

        /// <summary>
        /// Minutes times 60,000, rounded. Example: a 2.5-minute level gives 150,000 ms. On a break,
        /// the break length is used instead of the level length.
        /// </summary>
        public long LevelOrBreakMillis()
        {
            long msRemain;
            if (IsOnBreak)
                msRemain = (long)Math.Round((double)60000 * BreakMinutes);
            else
                msRemain = (long)Math.Round((double)60000 * CurrentLevelMinutes);
            return msRemain;
        }

        /// <summary>
        /// The current blind works out its break length, given the current level's minutes as
        /// input.
        /// </summary>
        public float BreakMinutes
        {
            get
            {
                XBlind blind = getCurrentBlind();
                return blind.EffectiveBreakLength(CurrentLevelMinutes);
            }
        }

        public float CurrentLevelMinutes
        {
            get
            {
                return EffectiveLevelMinutes(CurrentLevel);
            }
        }

        public long CurrentLevelMilliseconds
        {
            get
            {
                return (long)Math.Round((double)60000 * CurrentLevelMinutes);
            }
        }

        /// <summary>
        /// Per-level lengths apply only when the setting is on and the schedule has any; otherwise
        /// every level uses LevelMinutes, which defaults to 20.
        /// </summary>
        public float EffectiveLevelMinutes(int level)
        {
            float minutes;
            if (UseLevelLengthsFromSchedule && BlindSchedule.HasLevelLengths)
                minutes = BlindSchedule.EffectiveLevelLength(level, LevelMinutes);
            else
                minutes = LevelMinutes;

            return minutes;
        }

        /// <summary>
        /// Builds lines such as "From Level 1)  …". The global length line appears when the
        /// schedule has no first-level length or when schedule lengths are off. Blinds are listed
        /// only for which XLog.Assert returns true on HasLevelLength.
        /// </summary>
        public string EffectiveLevelLengthsInfoString()
        {
            var sb = new StringBuilder();
            sb.Append("Level Lengths:");

            if (!BlindSchedule.HasFirstLevelLength || !UseLevelLengthsFromSchedule)
                sb.Append($"\n    From Level {1})  {XLevelLength.FormatLength(LevelMinutes)}");

            var levelLengthBlinds = BlindSchedule.BlindsWithLevelLengths;
            if (levelLengthBlinds.Count > 0 && UseLevelLengthsFromSchedule)
            {
                foreach (var blind in levelLengthBlinds.Where(x => XLog.Assert(x.HasLevelLength, nameof(EffectiveLevelLengthsInfoString), nameof(EffectiveLevelLengthsInfoString))))
                    sb.Append($"\n    From Level {blind.Level})  {blind.LevelLengthString}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns -1 when no blind has a break, and 0 when no break lies at or after the current
        /// level. Otherwise it adds the time left in the current level to the full lengths of the
        /// following levels, up to the first one with a break. Example: 300 s left on level 3, with
        /// 20-minute levels 4 and 5 and a break after 5, gives 300 + 1200 + 1200 = 2700.
        /// </summary>
        public long SecondsToNextBreak()
        {
            bool found = false;
            bool foundExpectedBreak = false;
            long remaining = 0;
            int currentLevel = CurrentLevel;
            foreach (var blind in BlindSchedule.BlindList)
            {
                if (blind.HasBreak)
                    found = true;

                if (blind.Level >= currentLevel)
                {
                    if (blind.Level == currentLevel)
                    {
                        // While on a break, counting restarts from zero at the next level, so the
                        // time left in the current break is not included.
                        if (IsOnBreak)
                        {   // Currently on break - next break is now
                            remaining = 0;
                            continue;
                        }
                        else
                        {   // Break next level - calc remaining time in this level
                            // At least 1 second, so a break due after the current level is never
                            // reported as 0, which means no more breaks.
                            remaining = Math.Max(1, TimeRemainingMillis() / 1000);

                            if (blind.HasBreak)
                            {
                                foundExpectedBreak = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        remaining += (int)(EffectiveLevelMinutes(blind.Level) * 60);   // Add length of this level

                        if (blind.HasBreak)
                        {   // Found a break in the future
                            foundExpectedBreak = true;
                            break;
                        }
                    }
                }
            }

            if (!found)
            {
                remaining = -1;  // No breaks
            }
            else if (!foundExpectedBreak)
            {
                remaining = 0;  // Break not set up
            }

            return remaining;
        }

        public string GetTimeToNextBreakString()
        {
            return GetTimeToNextBreakString(SecondsToNextBreak());
        }

        /// <summary>
        /// Thresholds: -1 means no breaks, 0 means no more breaks, up to 30 s gives a fixed "30"
        /// text, up to 60 s gives within a minute, 61–119 s gives 1 minute, and anything longer
        /// gives whole minutes rounded down (2700 s gives 45). The "%" in the language string is
        /// replaced.
        /// </summary>
        public string GetTimeToNextBreakString(long secs)
        {
            long mins = secs / 60;
            string retVal;

            if (secs == -1)
            {
                retVal = Lang.GetString(LangStringId.sidebar_next_break_no_breaks);
            }
            else if (secs == 0)
            {
                retVal = Lang.GetString(LangStringId.sidebar_next_break_no_more_breaks);
            }
            else if (secs <= 30)
            {
                retVal = Lang.GetString(LangStringId.sidebar_next_break_within_n_seconds).Replace("%", "30");
            }
            else if (secs <= 60)
            {
                retVal = Lang.GetString(LangStringId.sidebar_next_break_within_1_minute);
            }
            else if (mins == 1)
            {
                retVal = Lang.GetString(LangStringId.sidebar_next_break_in_1_minute);
            }
            else
            {
                retVal = Lang.GetString(LangStringId.sidebar_next_break_in_n_minutes).Replace("%", mins.ToString());
            }

            return retVal;
        }

        #endregion

        #region Observable vars

        /// <summary>
        /// Set only by InitTournamentStartTimeUtc and on restore; MinValue means no start recorded.
        /// </summary>
        public DateTime TournamentStartLocalDateTime
        {
            get => Get(DateTime.MinValue);
            private set => Set(value);
        }

        public DateTime TournamentStartUtc
        { //Same as above, but UTC time
            get => Get(DateTime.MinValue);
            private set => Set(value);
        }

        /// <summary>
        /// Changes trigger UpdateMainMessageText through OnPropertyChanged.
        /// </summary>
        public bool Running { get => GetBool(false); protected set => Set(value); }

        /// <summary>
        /// The stored value is clamped on read: 0 reads as 1, and 15 with 12 levels reads as 12.
        /// When the schedule is empty, 1 is returned.
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                if (LevelCount == 0) // Schedule not initialized yet
                    return 1;

                int thisCurrentLevel = IntProperty(nameof(CurrentLevel), 1);

                if (thisCurrentLevel < 1)
                    thisCurrentLevel = 1;
                else if (thisCurrentLevel >= LevelCount)
                    thisCurrentLevel = LevelCount;

                return thisCurrentLevel;
            }
            set => Set(value);
        }

        /// <summary>
        /// Changes trigger UpdateMainMessageText; LevelOrBreakMillis and BreakMinutes decide the
        /// timer length from it.
        /// </summary>
        public bool IsOnBreak { get => GetBool(false); protected set => Set(value); }

        /// <summary>
        /// Held in a plain field rather than the property store, and the change event is posted to
        /// the UI thread only when the text actually differs.
        /// </summary>
        string _currentTimeText = "";
        public string CurrentTimeText
        {
            get => _currentTimeText;
            set
            {
                if (_currentTimeText != value)
                {
                    _currentTimeText = value;
                    PostToUIThread(() => CurrentTimeTextChanged?.Invoke());
                }
            }
        }
        public event Action CurrentTimeTextChanged;

        public string CurrentBlindsSingleLine
        {
            get => GetString("");
            set => Set(value);
        }

        /// <summary>
        /// Called on level and schedule changes, outside restore, to rebuild the one-line blinds
        /// text from the current blind.
        /// </summary>
        void UpdateCurrentBlindsSingleLine()
        {
            CurrentBlindsSingleLine = getCurrentBlind().getBlindsTextSingleLine();
        }

        public string MainMessageText { get => GetString(""); protected set => Set(value); }
        
        /// <summary>
        /// Changing this while paused before the tournament starts resets the countdown through
        /// OnPropertyChanged.
        /// </summary>
        public float LevelMinutes { get => Get(20.0f); set => Set(value); }
        public bool UseLevelLengthsFromSchedule { get => GetBool(true); set => Set(value); }

        public bool PauseAfterEveryLevel
        {
            get => GetBool(false);
            set => Set(value);
        }

        public bool FullScreen
        {
            get => GetBool(false);
            set => Set(value);
        }

        /// <summary>
        /// Any stored name not in PrevNextModeNames reads back as "Level", so the index lookups in
        /// UserPrevious and UserNext normally succeed. The getter needs InitPrevNextModes to have
        /// run, which the constructor does before setting defaults.
        /// </summary>
        public string PrevNextMode
        {
            get
            {
                string mode = GetString("Level");
                if (!PrevNextModeNames.Contains(mode))
                    mode = "Level";
                return mode;
            }
            set => Set(value);
        }

        /// <summary>
        /// The setter is private; the value is only copied from AppConfig.SubscriptionLevel.
        /// </summary>
        public AppSubscriptionLevel UserSubscriptionLevel { get => Get(AppSubscriptionLevel.NoAds); private set => Set(value); }
        
        void OnSubscriptionLevelChanged()
        {}

        #endregion

        public PlayerTrackingMode PlayerTrackingMode { get => Get<PlayerTrackingMode>(PlayerTrackingMode.NumbersOnly); set => Set(value); }
        public bool AskForPlayerTrackingMode { get => Get(true); set => Set(value); }

        public bool PlayerTrackingUsesDatabase
        {
            get
            {
                return PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase;
            }
        }

        public bool DictionaryShowIndexSidebar { get => Get(true); set => Set(value); }
        public DictionaryCategory DictionarySelectedCategory { get => Get(DictionaryCategory.Glossary); set => Set(value); }
        
        public bool GameManagementToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool ReferenceToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool SystemToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool ImportExportToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool SystemShortcutsSectionExpanded { get => Get(true); set => Set(value); }
        public bool SupportToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool ServerToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool ClientToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool PokerStrategyToolsSectionExpanded { get => Get(true); set => Set(value); }
        public bool DatabaseSettingsNameFormatSectionExpanded { get => Get(true); set => Set(value); }
        public bool DatabaseSettingsSearchSectionExpanded { get => Get(true); set => Set(value); }
        public bool DatabaseSettingsFlagsSectionExpanded { get => Get(true); set => Set(value); }

        public bool AlarmVibrate { get => Get(false); set => Set(value); }
        public AlarmVibrateType AlarmVibrateNum { get => Get(AlarmVibrateType.Short); set => Set(value); }

        #region Alarm settings

        public bool EndOfLevelAlarmSectionExpanded { get => Get(true); set => Set(value); }
        public bool EndOfLevelAlarmEnabled { get => Get(true); set => Set(value); }

        public string EndOfLevelAlarmSoundName { get => GetString(""); set => Set(value); }

        public int MaxAlarmLength { get => Get(5); set => Set(value); } // Seconds

        public bool EndOfLevelAlarmSoundPlayLocally { get => Get(false); set => Set(value); }

        public bool AlarmSpeechEnabled { get => Get(false); set => Set(value); }
        public bool AlarmSpeechStartTournamentEnabled { get => Get(true); set => Set(value); }
        public string AlarmSpeechStartTournament { get => GetString("Good luck everyone in today's tournament"); set => Set(value); }
        public bool AlarmSpeechNewLevelEnabled { get => Get(true); set => Set(value); }
        public string AlarmSpeechNewLevel { get => GetString("Blinds are up next hand"); set => Set(value); }
        public bool AlarmSpeechBlindAmountsEnabled { get => Get(true); set => Set(value); }
        public string AlarmSpeechBlindAmountsIntro { get => GetString("Blinds will be"); set => Set(value); }
        public string AlarmSpeechAnteAmountIntro { get => GetString("with an ante of"); set => Set(value); }
        public bool AlarmSpeechBreakAnnouncementEnabled { get => Get(true); set => Set(value); }
        public string AlarmSpeechBreakAnnouncement { get => GetString("We are now on a break"); set => Set(value); }

        public bool EarlyWarningAlarmSectionExpanded { get => Get(false); set => Set(value); }
        public bool EarlyWarningAlarmEnabled { get => Get(false); set => Set(value); }
        /// <summary>
        /// True if any of sound, vibration or speech is on; OnTimerUpdate additionally requires the
        /// early warning feature.
        /// </summary>
        public bool HasEarlyWarningAlarm { get => EarlyWarningAlarmEnabled || EarlyWarningAlarmVibrate || EarlyWarningAlarmSpeechEnabled; }
        public int EarlyWarningAlarmSeconds { get => Get(30); set => Set(value); }
        public string EarlyWarningAlarmSoundName { get => GetString(""); set => Set(value); }
        public int EarlyWarningMaxAlarmLength { get => Get(5); set => Set(value); } // Seconds
        public bool EarlyWarningAlarmSoundPlayLocally { get => Get(false); set => Set(value); }
        public bool EarlyWarningAlarmVibrate { get => Get(false); set => Set(value); }
        public AlarmVibrateType EarlyWarningAlarmVibrateNum { get => Get(AlarmVibrateType.Short); set => Set(value); }
        public bool EarlyWarningAlarmSpeechEnabled { get => Get(false); set => Set(value); }
        /// <summary>
        /// The fallback is empty, but the constructor sets a text for each of these two.
        /// </summary>
        public string EarlyWarningAlarmLevelSpeech { get => GetString(""); set => Set(value); }
        public string EarlyWarningAlarmBreakSpeech { get => GetString(""); set => Set(value); }

        public bool CallTheClockSectionExpanded { get => Get(true); set => Set(value); }

        public bool NotificationsSectionExpanded { get => Get(false); set => Set(value); }
        public bool NotificationsEnabled { get => Get(false); set => Set(value); }
        #endregion

        #region Appearance
        public bool ShowMainTitle { get => Get(true); set => Set(value); }
        public bool ShowCurrentLevelNumber { get => Get(true); set => Set(value); }
        public bool ShowPrevNextBlinds { get => Get(true); set => Set(value); }
        public bool ShowUpcomingBreaks { get => Get(true); set => Set(value); }
        public bool ShadowsOnText { get => Get(true); set => Set(value); }
        public bool OutlineText { get => GetBool(false); set => Set(value); }
        public Color OutlineColor { get => Get(default(Color)); set => Set(value); }
        public XBackgroundImageSource BackgroundImageSource { get => Get(XBackgroundImageSource.None); set => Set(value); }
        public string BackgroundImageName { get => GetString(""); set => Set(value); }
        public SidebarWidthType LeftSidebarWidth { get => Get(SidebarWidthType.Default); set => Set(value); }
        public SidebarWidthType RightSidebarWidth { get => Get(SidebarWidthType.Default); set => Set(value); }
        /// <summary>
        /// These flags are read from the sidebar positions, with None meaning hidden; the
        /// time-to-next-break flag also requires the schedule to have breaks.
        /// </summary>
        public bool ShowingPrizes => SidebarModel.PrizesAndPlayersPosition != SidebarPosition.None;
        public bool ShowingPrizePool => SidebarModel.PrizePoolPosition != SidebarPosition.None;
        public bool ShowingPlayersAvgStack => SidebarModel.PlayersAvgStackPosition != SidebarPosition.None;
        public bool ShowingTimeToNextBreak => SidebarModel.TimeToNextBreakPosition != SidebarPosition.None;
        public bool EffectiveShowingTimeToNextBreak => ShowingTimeToNextBreak && BlindSchedule.HasBreaks;

        #endregion

        #region UI Behavior
        public bool SwipeForFullScreen { get => GetBool(true); set => Set(value); }
        public bool TapTimeToStartPause { get => GetBool(true); set => Set(value); }
        public bool TapPrevNextToChangeLevel { get => GetBool(true); set => Set(value); }
        public bool TapSidebarToViewSettings { get => GetBool(true); set => Set(value); }
        public bool EnableResetConfirmation { get => GetBool(true); set => Set(value); }
        public bool KeepScreenOn { get => Get(true); set => Set(value); }
        public bool HideSystemBarsInFullScreenMode { get => Get(true); set => Set(value); }
        #endregion

        /// <summary>
        /// Derived state is updated before the base call. Level length and schedule changes reset
        /// the countdown only while paused before the first start and outside restore, so a
        /// tournament in progress keeps its time.
        /// </summary>
        protected override void OnPropertyChanged(string subName)
        {
            switch (subName)
            {
                case nameof(Running):
                    UpdateMainMessageText();
                    break;

                case nameof(IsOnBreak):
                    UpdateMainMessageText();
                    break;
                case nameof(LevelMinutes):
                case nameof(UseLevelLengthsFromSchedule):
                case "#BlindSchedule":
                    if (!RestoringState && !Running && !_tournamentStarted)
                    { //If we are restoring state, we'll do all of this stuff below when restoring is done!
                        initLevelTime();
                        SaveTimeStateDelayed();
                    }

                    if (!RestoringState)
                        UpdateCurrentBlindsSingleLine();

                    break;
                case nameof(UserSubscriptionLevel):
                    OnSubscriptionLevelChanged();
                    break;
                case nameof(CurrentLevel):
                    if (!RestoringState)
                        UpdateCurrentBlindsSingleLine();
                    break;
            }

            base.OnPropertyChanged(subName);
        }

        public enum AlarmVibrateType { Short, Long, Repeated }

        /// <summary>
        /// Compares the stored _timeRemaining, not the live value. ResetWillRestartTournament calls
        /// it only while paused, when the two are equal. A level above the count is clamped to the
        /// last one.
        /// </summary>
        protected bool FullTimeRemaining(int level = -1)
        {
            if (level == -1)
                level = CurrentLevel;
            else if (level > LevelCount)
                level = LevelCount;
            return _timeRemaining == EffectiveLevelMilliseconds(level);
        }

        long EffectiveLevelMilliseconds(int level)
        {
            return (long)Math.Round((double)60000 * EffectiveLevelMinutes(level));
        }

        #region Background Notifications

        /// <summary>
        /// The event is raised through the UI thread, and any exception from that call is logged
        /// rather than passed back to the schedule edit that triggered it.
        /// </summary>
        public void NotifyBlindUpdatedEvent(int level, bool breakAddedRemoved = false, bool levelLengthChanged = false)
        {
            try
            {
                // Fire this event off on the UI thread, which will notify listeners
                RunOnUIThread(() => BlindUpdatedEvent?.Invoke(this, new XBlindEventArgs(level, breakAddedRemoved, levelLengthChanged)));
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
                // Fire this event off on the UI thread, which will notify listeners
                RunOnUIThread(() => BlindAddedRemovedEvent?.Invoke(this, new XBlindEventArgs(level)));
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        /// <summary>
        /// Posts the event to the UI thread; exceptions from posting are logged.
        /// </summary>
        public void NotifyScheduleInfoChanged()
        {
            try
            {
                // Fire this event off on the UI thread, which will notify listeners
                PostToUIThread(() => ScheduleInfoChangedEvent?.Invoke(this, EventArgs.Empty));
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        public void NotifyCustomScheduleLoaded()
        {
            try
            {
                PostToUIThread(() => CustomScheduleLoaded?.Invoke());
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }


        #endregion
        
        /// <summary>
        /// Logs how long flipping FullScreen took, then requests a memory collection.
        /// </summary>
        public void ToggleFullScreen()
        {
            var sw = new Stopwatch();
            sw.Start();

            FullScreen = !FullScreen;

            sw.Stop();

            XLog.Info($"{nameof(ToggleFullScreen)}: {sw.ElapsedMilliseconds} ms");

            XMem.StartCollecting(nameof(XBlindsModel) + "." + nameof(ToggleFullScreen) + "()");
        }

        public void EndTournamentIfAuto()
        {
            if (AutoTourneyEnd)
            {
                EndTournamentNow();
            }
        }

        /// <summary>
        /// _ended is set before pausing. pauseTimer refreshes the message only when it was running,
        /// so the explicit refresh covers an already paused clock.
        /// </summary>
        public void EndTournamentNow()
        {
            _ended = true;
            pauseTimer();
            UpdateMainMessageText();
        }

        /// <summary>
        /// A plain field outside the Get/Set property store, so changing it raises no property
        /// change.
        /// </summary>
        public bool AutoTourneyEnd = true;

    }
}
