/*
 * Creates the blinds model and the root view, and drives the model from a 250 ms system timer. It
 * routes model property changes to a delayed settings save and to an ongoing status notification
 * that shows the current level and time left. On start it restores saved settings with a flag
 * raised so the restored values are not saved back. It then sets up in-app billing for the paid
 * edition and shows the startup dialogs after a short delay. Back navigation at the root ends in
 * either a rate-this-app dialog or an exit confirmation before the app asks to exit. Static
 * helpers build a text snapshot of app and tournament state that the log attaches to each error
 * report, and a second class is the root view holding the main view and an ad banner.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp
{
    /// <summary>
    /// Application object that owns the single blinds model for the app's lifetime, shares it with
    /// the view tree, and reacts to its changes.
    /// </summary>
    public class RalleDexApp : XLib.XApplication
    {
        /// <summary>
        /// Created once in the constructor and shared with the root view, the save logic and the
        /// notification code, so every part of the app works on the same tournament state.
        /// </summary>
        private readonly XBlindsModel _blindsModel;
        private readonly RalleDexAppView _appView;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Raised only while OnStartAsync restores settings; SaveState returns early while it is
        /// true, so restored values are not written straight back.
        /// </summary>
        private bool _restoringState;
        /// <summary>
        /// Set in OnStartAsync when a saved blind schedule exists, and read by ShowWhatsNewAsync so
        /// a fresh install does not get the upgrade notes.
        /// </summary>
        private static bool _hadExistingSettings = false;
        public static bool ShowActionBarInDebugMode = true;
        /// <summary>
        /// Passed to the billing initialisation in OnStartAsync, which is reached only when the app
        /// is not ads-only.
        /// </summary>
        private static string _key = "<in-app-billing-key>"; // placeholder, not base64: kept as is, nothing to decode

        /// <summary>
        /// Runs once, before the first instance or static member is used, so the window sizes and
        /// log settings are in place before the base application starts.
        /// </summary>
        static RalleDexApp()
        {
            // Scales phone-sized pixel dimensions down for desktop windows, truncating each
            // product: portrait 1080×1704 becomes 432×681 (681.6 cut to 681), and landscape
            // 1794×1008 becomes 717×403.
            float div = 0.4f;
            XLib.XPlatform.Tweaks.WinForms.PortraitClientSize = new System.Drawing.Size((int)(1080 * div), (int)(1704 * div));
            XLib.XPlatform.Tweaks.WinForms.LandscapeClientSize = new System.Drawing.Size((int)(1794 * div), (int)(1008 * div));

            XLib.AppLog.MaxDaysToKeepLogFiles = 30;
            // Each logged error gets the minimal state snapshot from AdditionalInfoOnError
            // appended.
            XLib.AppLog.AdditionalInfoOnError = AdditionalInfoOnError;
            XLib.AppLog.EnableInfoCatLogging = AppConfig.EnableInfoCatLoggingFeature;
            XLib.AppLog.Enabled = true;
        }

        /// <summary>
        /// Error-report variant: passes true, so the output has the navigation line and omits the
        /// schedule, stack, prize and alarm details.
        /// </summary>
        public static string AdditionalInfoOnError()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("App State:");
            AppendAppStateText(sb, true);
            return sb.ToString();
        }

        /// <summary>
        /// Full variant for display: passes false, so it includes the schedule, stack, prize and
        /// alarm lines but not the navigation line.
        /// </summary>
        public static string GetAppStateText()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("Current values of some app and game state settings...");
            sb.AppendLine();
            AppendAppStateText(sb, false);
            return sb.ToString();
        }

        /// <summary>
        /// Appends semicolon-separated key=value lines describing the running app. When
        /// includeMinimal is true it adds a tab, page and orientation line and skips the detailed
        /// configuration; when false it does the reverse. It writes nothing if the current
        /// application is not this class, and any exception is reduced to its message so the caller
        /// still gets text.
        /// </summary>
        public static void AppendAppStateText(System.Text.StringBuilder sb, bool includeMinimal)
        {
            try
            {
                RalleDexApp app = XLib.XPlatform.Application as RalleDexApp;
                if (app == null)
                    return;

                XPagesViewModel pagesVM = app.MainAppView.ControlsViewModel;
                XBlindsModel model = app._blindsModel;

                if (includeMinimal)
                    sb.AppendLine($"SelectedTab={pagesVM.SelectedTab};CurrentPage={pagesVM.CurrentPage};FullScreen={model.FullScreen};Orientation={XLib.XPlatform.DeviceOrientation}");

                // Reported as On only when the user has the notifications feature and the model
                // has it enabled, the same condition UpdateNotificationsState uses to run the
                // service.
                string notificationState = (AppConfig.UserHasFeatureNotifications && model.NotificationsEnabled) ? "On" : "Off";
                sb.AppendLine($"Network={(XLib.XPlatform.IsNetworkAvailable() ? "Available" : "Offline")};Notifications={notificationState};WorkingSet={XLib.XUtils.FormatSizeAsBytes(Environment.WorkingSet)}");

                sb.Append("TourneyState=");

                // Checks run in priority order, so the first true flag wins. A tournament that has
                // not started reports Not Started whatever its other flags say, and an ended one
                // reports Finished even if a break flag is still set.
                if (!model.TournamentStarted)
                    sb.Append("Not Started");
                else if (model.TournamentEnded)
                    sb.Append("Finished");
                else if (model.OnIndefiniteBreak)
                    sb.Append("Indefinite Break");
                else if (model.IsOnBreak)
                    sb.Append("Break");
                else if (model.TournamentPaused)
                    sb.Append("Paused");
                else if (model.Running)
                    sb.Append("Running");
                else
                    sb.Append("Stopped");

                sb.AppendLine($";CurrentLevel={model.CurrentLevel};Timer={model.CurrentTimeText}");

                if (!includeMinimal)
                    sb.AppendLine($"LevelCount={model.LevelCount};StartingLength={model.EffectiveLevelMinutes(1)}");

                XPayoutCalculatorModel calc = model.PayoutCalculatorModel;

                if (!includeMinimal)
                {
                    XChipStackSizes stackSizes = model.StackSizes;
                    sb.Append($"StartingStack={stackSizes.StartingStackSize}");
                    if (stackSizes.RebuysAvailable)
                        sb.Append($";RebuyStack={stackSizes.RebuyStackSize}");
                    if (stackSizes.AddOnsAvailable)
                        sb.Append($";AddOnStack={stackSizes.AddOnStackSize}");
                    if (stackSizes.EarlyBirdsAvailable)
                        sb.Append($";EarlyBirdChips={stackSizes.EarlyBirdChips}");

                    XBlindSchedule schedule = model.BlindSchedule;
                    sb.AppendLine($";ShowAsCurrency={schedule.FormatChipValuesAsCurrency};ShowAs100ths={schedule.FormatChipValuesAs100ths}");

                    // Prize settings are reported only once the tournament has started or has
                    // moved past level 1; before that the calculator has nothing played to report.
                    if (model.TournamentStarted || model.CurrentLevel > 1)
                        sb.AppendLine($"PrizeMode={(calc.ShowTournamentView ? "Tourney" : "Simple")};PrizeCount={calc.PrizeCount};AutoSelectPrizes={calc.AutoPrizeCountActive};FirstPrizeIsLargest={calc.FirstPrizeIsLargest};ShowAsCurrency={calc.FormatMoneyAmountsAsCurrency}");

                    // Lists whichever of sound, vibrate and speech are enabled; the list may be
                    // empty, as in "LevelAlarms=;EarlyWarningAlarms=".
                    sb.Append("LevelAlarms=");
                    if (model.EndOfLevelAlarmEnabled)
                        sb.Append("Sound,");
                    if (model.AlarmVibrate)
                        sb.Append("Vibrate,");
                    if (model.AlarmSpeechBlindAmountsEnabled)
                        sb.Append("Speech");

                    sb.Append(";EarlyWarningAlarms=");
                    if (model.EarlyWarningAlarmEnabled)
                        sb.Append("Sound,");
                    if (model.EarlyWarningAlarmVibrate)
                        sb.Append("Vibrate,");
                    if (model.EarlyWarningAlarmSpeechEnabled)
                        sb.Append("Speech");

                    sb.AppendLine();
                }

                sb.Append($"PlayerTrackingMode={model.PlayerTrackingMode}");

                // Each count is appended only when above zero, which keeps the line short for a
                // tournament with no entries recorded.
                if (calc.Players > 0)
                    sb.Append($";Entries={calc.Players}");
                if (calc.Rebuys > 0)
                    sb.Append($";Rebuys={calc.Rebuys}");
                if (calc.Knockouts > 0)
                    sb.Append($";Knockouts={calc.Knockouts}");
                if (calc.AddOns > 0)
                    sb.Append($";AddOns={calc.AddOns}");
                if (calc.BountiesUser > 0)
                    sb.Append($";Bounties={calc.BountiesUser}");

                // The branch always ends the line, either after the database player count or with
                // a bare line break.
                if (model.PlayerTrackingMode == BrameVan.BlindsAreUp.Features.PlayerTracking.Models.PlayerTrackingMode.PlayerDatabase)
                    sb.AppendLine($";DatabasePlayerCount={model.PlayerDatabase.Players.Count}");
                else
                    sb.AppendLine();

                BrameVan.BlindsAreUp.Features.Seating.Models.SeatingModel seating = model.Seating;
                if (seating.SeatingEnabled)
                {
                    sb.AppendLine($"Seating=Enabled;InitialTableCount={seating.InitialTableCount};SeatsPerTable={seating.SeatsPerTable};SeatDisplay={seating.SeatDisplaySetting}");
                }

                BrameVan.BlindsAreUp.Views.Pages.Tools.Casting.CastBlindsDisplay castBlindsDisplay = pagesVM.CastBlindsDisplay;
                if (castBlindsDisplay.EnableCastBlindsDisplay)
                {
                    sb.AppendLine($"ScreenCasting={castBlindsDisplay.EnableCastBlindsDisplay};IsConnected={castBlindsDisplay.IsConnected};ConnectionStatus='{castBlindsDisplay.ConnectionStatus}'");
                }

                sb.AppendLine("");
            }
            catch (Exception e)
            {
                // Inner try keeps a failure while appending the message from escaping the
                // error-info callback that the logger calls.
                try
                {
                    sb.AppendLine();
                    sb.AppendLine(e.Message);
                }
                catch { }
            }
        }

        /// <summary>
        /// Default construction builds the paid edition.
        /// </summary>
        public RalleDexApp() : this(false)
        {
        }

        private object _notificationServiceLock = new object();

        /// <summary>
        /// The edition flag picks both application names passed to the base class, and then the
        /// ads-only mode and ad unit below.
        /// </summary>
        public RalleDexApp(bool isFreeWithAdsVersion) : base(isFreeWithAdsVersion ? "BlindsAreUpFree" : "BlindsAreUp", isFreeWithAdsVersion ? "Blinds Are Up! (Free)" : "Blinds Are Up! Poker Timer")
        {
            if (isFreeWithAdsVersion)
            {
                AppConfig.AdsOnly = true;
                AppConfig.AdUnitId = "<ad-unit-id-free>";
            }
            else
            {
                AppConfig.AdsOnly = false;
                AppConfig.AdUnitId = "<ad-unit-id-full>";
            }

            // Both run after the edition flags above are set.
            AppConfig.InitEventHandlers();
            AppConfig.InitPurchaseState();

            ShowTitleBar = false; // Using custom title bar
            // Beta builds add the beta text to both the version string and the long name.
            if (AppConfig.IsBetaVersion) {
                AppVersionString = AppVersion + AppConfig.BetaVersionText;
                AppLongName += AppConfig.BetaVersionText;
            }

            if (!XLib.XPlatform.IsAndroid)
                XLib.Views.XButtonView.XButtonViewDefaultMargins = new XLib.Drawing.XThickness(2);

            // The model and its handlers are set up before the view, because the view takes the
            // model in its constructor and binds to it.
            _blindsModel = new XBlindsModel();
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsModel.BlindSchedule.PropertyChanged += BlindSchedule_PropertyChanged;
            _appView = new RalleDexAppView(_blindsModel);
            AppView = _appView;

            // Fires about four times a second and calls the model's timer update on a thread-pool
            // thread, since no synchronizing object is set.
            _timer = new System.Timers.Timer();
            _timer.Elapsed += OnSystemTimerElapsed;
            _timer.Interval = 250;
            _timer.Start();

            // Applies the saved keep-screen-on choice early on Android, defaulting to on if no
            // value is saved; OnStartAsync sets it again from the restored model.
            if (XLib.XPlatform.IsAndroid && XLib.XPlatform.Native.SupportsKeepScreenOn)
            {
                try
                {
                    if (XLib.XPlatform.AppSettings().GetBoolean("BlindsModel.KeepScreenOn", true))
                        XLib.XPlatform.Native.KeepScreenOn = true;
                }
                catch (Exception e)
                {
                    XLib.XLog.Error(e);
                }
            }
        }

        /// <summary>
        /// Shows the notes when forced, or when the platform reports a first run after upgrade and
        /// earlier settings existed. Any failure is logged rather than thrown.
        /// </summary>
        async static public Task ShowWhatsNewAsync(bool forceShow)
        {
            try
            {
                if (forceShow || (_hadExistingSettings && XLib.XPlatform.Application.FirstRunUpgrade))
                {
                    await RalleDexApp.GetWhatsNewMessageBox().ShowAsync();
                }
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }
        }

        /// <summary>
        /// Builds the notes box. Returns null if building fails, and ShowWhatsNewAsync then logs
        /// the resulting exception.
        /// </summary>
        static public XLib.Views.XMessageBox GetWhatsNewMessageBox()
        {
            try
            {
                string whatsNew = @"
Version 5.6.7

* When the seating feature is active, warning icons now appear on the Run Tourney and Seating screens whenever there are table balancing suggestions available or players waiting to be seated.

* The table balancing warning icons can be disabled on the Config Seating screen.

* Fixed: You can now import previously-exported csv files that have been edited in Google Sheets and re-saved in csv format.
";

                // Lets the notes text write a pair of single quotes where a double quote is
                // wanted, since a verbatim string needs doubled double quotes.
                if (whatsNew.Contains("''"))
                    whatsNew = whatsNew.Replace("''", "\"");

                return new XLib.Views.XMessageBox()
                {
                    Caption = "What's New",
                    Text = whatsNew.Trim()
                };
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }

            return null;
        }


        public override void OnStart()
        {
            base.OnStart();
            // Not awaited: OnStart returns at once while the restore goes on asynchronously.
            OnStartAsync();
        }

        async void OnStartAsync()
        {
            // Raised before the restore and cleared in finally, so a failed restore cannot leave
            // saving disabled.
            _restoringState = true;
            try
            {
                XLib.ISettings settings = XLib.XPlatform.AppSettings();
                // The "NewInstall" default is returned only when no schedule key is stored, so any
                // stored value marks an existing install.
                _hadExistingSettings = (settings.GetString("BlindsModel.BlindsSchedule", "NewInstall") != "NewInstall");
                await BlindsModel.RestoreAppSettingsAsync(settings);

                // Native screen and system-bar settings are applied only after the restore, so
                // they follow the saved model values.
                if (XLib.XPlatform.Native.SupportsKeepScreenOn)
                    XLib.XPlatform.Native.KeepScreenOn = BlindsModel.KeepScreenOn;

                if (XLib.XPlatform.Native.SupportsHideSystemBars)
                    XLib.XPlatform.Native.HideSystemBars = AppConfig.UserHasFeatureHideSystemBars && BlindsModel.FullScreen && BlindsModel.HideSystemBarsInFullScreenMode;
            }
            finally
            {
                _restoringState = false;
            }

            // In-app billing is not used by the AdsOnly version.
            if (!AppConfig.AdsOnly)
            {
                XLib.Extras.InAppBilling.XInAppBilling.Init(_key, AppConfig.InAppProductIds, AppConfig.SubsProductIds);
                // Inventory refresh is started without awaiting it.
                XLib.Extras.InAppBilling.XInAppBilling.RefreshInventoryAsync();
            }

            XLib.XObject.PostToUIThreadDelayed(ShowStartupFormsAsync, 500); // Needs root view to be assigned before navigating, which isn't set until after the main form is created.

            // Runs after the restore, so the notification service follows the saved
            // NotificationsEnabled value.
            UpdateNotificationsState();
        }

        /// <summary>
        /// Flushes the model's pending saves, then runs any waiting delayed app save at once, so
        /// changes are written before the app is suspended.
        /// </summary>
        public override void OnSleep()
        {
            _blindsModel.DoPendingSaves();
            if (_delayedSaveState != null)
                _delayedSaveState.RunNowIfPending(false);

            base.OnSleep();
        }

        /// <summary>
        /// Shutdown runs each step in its own try block, so a failure in one does not skip the
        /// timer stop, cast disconnect, alarm stop or handler removal.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                if (_timer != null)
                {
                    // The handler is detached before stopping so a tick already queued does not
                    // reach the model after teardown.
                    _timer.Elapsed -= OnSystemTimerElapsed;
                    _timer.Stop();
                    _timer = null;
                }

                // Stop notification service if running.
                StopNotificationService();
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }

            // Disconnect from screen display if connected.
            try
            {
                if (_appView.MainAppView.ControlsViewModel.CastBlindsDisplay.IsConnected)
                    _appView.MainAppView.ControlsViewModel.CastBlindsDisplay.Disconnect();
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }

            // Stop any scheduled alarms if it's still running.
            try
            {
                BlindsModel.AlarmOps.StopAlarmSounds();
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }

            // Detaching the model handlers stops late property changes from triggering saves or
            // notification updates during teardown.
            _blindsModel.PropertyChanged -= _blindsModel_PropertyChanged;
            _blindsModel.BlindSchedule.PropertyChanged -= BlindSchedule_PropertyChanged;

            base.OnDestroy();
        }

        public void OnSystemTimerElapsed(object s, EventArgs e)
        {
            // Null-conditional, so a tick that arrives before the model is assigned does nothing.
            _blindsModel?.OnTimerUpdate();
        }

        /// <summary>
        /// Runs shortly after startup: the release notes first, then the ads consent prompt, which
        /// is shown only to users with no subscription.
        /// </summary>
        async void ShowStartupFormsAsync()
        {
            await RalleDexApp.ShowWhatsNewAsync(false);

            if (AppConfig.SubscriptionLevel.Value == AppSubscriptionLevel.None)
               await XAdsConsent.ShowIfNeededAsync();
        }

        public XBlindsModel BlindsModel
        {
            get
            {
                return _blindsModel;
            }
        }

        public BrameVan.BlindsAreUp.Views.Main.XMainView MainAppView
        {
            get
            {
                return _appView.MainAppView;
            }
        }

        /// <summary>
        /// Each saveable property change starts the delayed save unless the model is restoring. The
        /// switch then updates the native screen state or the notification, depending on which
        /// property changed.
        /// </summary>
        private void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;

            if (!_blindsModel.RestoringState && _blindsModel.CanSaveProperty(prop))
                SaveStateDelayed();

            switch (prop)
            {
                case "KeepScreenOn":
                    if (XLib.XPlatform.Native.SupportsKeepScreenOn)
                        XLib.XPlatform.Native.KeepScreenOn = BlindsModel.KeepScreenOn;
                    break;

                case "HideSystemBarsInFullScreenMode":
                    if (XLib.XPlatform.Native.SupportsHideSystemBars)
                        XLib.XPlatform.Native.HideSystemBars = BlindsModel.FullScreen && BlindsModel.HideSystemBarsInFullScreenMode;
                    break;

                // Level, schedule, running and break changes all change the notification's
                // headline or next-level text.
                case "CurrentLevel":
                case "#BlindSchedule":
                case "Running":
                case "IsOnBreak":
                    UpdateNotificationContentText();
                    break;

                // Server and remote-connection changes pick a different content icon.
                case "IsServerRunning":
                case "IsConnectedAsRemoteControl":
                case "IsConnectedAsRemoteDisplay":
                    UpdateNotificationContentIcon();
                    break;

                // Enabling or disabling notifications, or a change of subscription level, can
                // start or stop the service.
                case "NotificationsEnabled":
                    UpdateNotificationsState();
                    break;

                case "UserSubscriptionLevel":
                    UpdateNotificationsState();
                    break;
            }
        }

        /// <summary>
        /// Currency and hundredths formatting change how blind amounts are written, so the
        /// notification text is rebuilt.
        /// </summary>
        private void BlindSchedule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;

            switch (prop)
            {
                case "FormatChipValuesAsCurrency":
                case "FormatChipValuesAs100ths":
                    UpdateNotificationContentText();
                    break;
            }
        }

        /// <summary>
        /// Created on first use by SaveStateDelayed; OnSleep runs it early if it is still pending.
        /// </summary>
        private XLib.XDelayedTask _delayedSaveState;

        private void SaveStateDelayed()
        {
            if (_delayedSaveState == null)
                _delayedSaveState = new XLib.XDelayedTask(SaveState, 500, false, true);

            // Each saveable change calls Start again on the same task instance.
            _delayedSaveState.Start();
        }

        private void SaveState()
        {
            // Second guard alongside the model's RestoringState check: skips saving while
            // OnStartAsync is restoring.
            if (_restoringState)
                return;

            XLib.ISettings settings = XLib.XPlatform.AppSettings();
            SaveAppSettings(settings);
        }

        /// <summary>
        /// Base application settings are saved first, then the model's own settings.
        /// </summary>
        public override void SaveAppSettings(XLib.ISettings settings)
        {
            base.SaveAppSettings(settings);
            this.BlindsModel.SaveAppSettings(settings);
        }

        /// <summary>
        /// Lets the main view consume Back first; at the root it starts the exit flow. It returns
        /// true either way.
        /// </summary>
        public override bool OnNavigateBack()
        {
            if (!this.MainAppView.NavigateBack())
                this.HandleAppExit();

            return true;
        }

        /// <summary>
        /// Home always moves the main view to its home page and reports the event as handled.
        /// </summary>
        public override bool OnNavigateHome()
        {
            this.MainAppView.ControlsViewModel.NavigateHome();
            return true;
        }

        private XLib.Dialogs.XRateThisAppDialog _rateThisApp;

        /// <summary>
        /// Decides how to leave the app. The ads-only edition may show the rate dialog instead of
        /// the exit confirmation, and closing that dialog exits directly; every other path asks for
        /// confirmation.
        /// </summary>
        private void HandleAppExit()
        {
            // Set before either dialog appears, so the Android process is killed once OnDestroy
            // completes.
            XLib.XPlatform.Tweaks.Android.KillProcessAfterOnDestroy = true;
            bool needsExitConfirm = true;

            if (AppConfig.AdsOnly)
            {
                // Created once and reused, so the closed handler is attached only one time.
                if (_rateThisApp == null)
                {
                    _rateThisApp = new XLib.Dialogs.XRateThisAppDialog();
                    _rateThisApp.DialogClosed += _rateThisApp_DialogClosed;
                }

                if (!string.IsNullOrEmpty(XLib.XLog.RecentErrors)) // Reset postpone counter if there are recent errors.
                    _rateThisApp.PostponeShowDialog();

                if (AppConfig.AdsOnly)
                {
                    // Ensure messages are being logged before asking for reviews, as the reminder message may not show on all devices, but the log file can be accessed from Android.
                    if (XLib.XPlatform.IsAndroid || XLib.XLog.MinimumLogLevel == XLib.XLogLevel.Debug)
                    {
                        // The rate prompt appears only when no level or break is running, the app
                        // market page can be opened, and the dialog wants to show; otherwise the
                        // confirmation box is used.
                        if (!_blindsModel.Running && !_blindsModel.IsOnBreak && XLib.Dialogs.XRateThisAppDialog.CanViewAppMarketPage && _rateThisApp.ShouldShowDialog)
                        {
                            needsExitConfirm = false;
                            _rateThisApp.ShowDialog();
                        }
                    }
                }
            }

            if (needsExitConfirm)
            {
                XLib.Views.XMessageBox confirmExitMsgBox = new XLib.Views.XMessageBox();
                confirmExitMsgBox.OkClicked += confirmExitMsgBox_OkClicked;
                confirmExitMsgBox.Show("Are you sure you want to exit?", "Exit Blinds Are Up!", XLib.Views.XMessageBoxButtons.OkCancel);
            }
        }

        private void _rateThisApp_DialogClosed(object sender, EventArgs e)
        {
            RequestAppExit();
        }

        /// <summary>
        /// Saves the rate dialog's state, if it was ever created, before asking the app to exit.
        /// </summary>
        private void confirmExitMsgBox_OkClicked(object sender, EventArgs e)
        {
            if (_rateThisApp != null)
                _rateThisApp.Save();

            RequestAppExit();
        }

        #region Notification Service

        /// <summary>
        /// Starts the service when the feature is available to the user and enabled in the model,
        /// and stops it otherwise.
        /// </summary>
        private void UpdateNotificationsState()
        {
            if (AppConfig.UserHasFeatureNotifications && _blindsModel.NotificationsEnabled)
                StartNotificationService();
            else
                StopNotificationService();
        }

        private XLib.Services.Notifications.NativeNotificationService _notificationService;

        /// <summary>
        /// Lazily fetches the native notification service with a double-checked lock, and returns
        /// null on MAUI. On first creation it names the channel and subscribes to model events,
        /// once only since that is inside the creation branch. It loads the app icon on a
        /// background task that is not awaited, so the icon may arrive after the service starts.
        /// </summary>
        private XLib.Services.Notifications.NativeNotificationService BlindsNotificationService
        {
            get
            {
                if (XLib.XPlatform.IsMaui)
                    return null;

                if (_notificationService == null)
                {
                    lock (_notificationServiceLock)
                    {
                        if (_notificationService == null) // Check again after lock is acquired.
                        {
                            _notificationService = XLib.Services.XServices.Get<XLib.Services.Notifications.NativeNotificationService>();

                            if (_notificationService != null)
                            {
                                _notificationService.ChannelName = "Blinds Notification";

                                _blindsModel.BlindUpdatedEvent += (s, e) =>
                                {
                                    // Update the notification content when the level changes.
                                    UpdateNotificationContentText();
                                };

                                _blindsModel.CurrentTimeTextChanged += UpdateNotificationContentText;

                                Task.Run(() =>
                                {
                                    // Use the same app icon for the notification.
                                    _notificationService.AppIcon = XLib.Drawing.XBitmap.FromResource(this.GetType().Assembly, "BlindsAreUpIcon-72.png");
                                });
                            }
                        }
                    }
                }

                return _notificationService;
            }
        }

        /// <summary>
        /// Cached after the first check, so if the service lookup returns null the result stays
        /// false for the rest of the app's life.
        /// </summary>
        private System.Nullable<bool> _notificationServiceAvailable;

        private bool NotificationServiceAvailable
        {
            get
            {
                if (!_notificationServiceAvailable.HasValue)
                    _notificationServiceAvailable = (BlindsNotificationService != null);

                return _notificationServiceAvailable.Value;
            }
        }

        /// <summary>
        /// Fills in the text and icon on a background task before starting the service, so the
        /// first notification shown already has content.
        /// </summary>
        private void StartNotificationService()
        {
            if (!NotificationServiceAvailable)
                return;

            if (!BlindsNotificationService.IsRunning)
            {
                Task.Run(() =>
                {
                    UpdateNotificationContentText();
                    UpdateNotificationContentIcon();

                    BlindsNotificationService.Start();
                });
            }
        }

        /// <summary>
        /// Uses the field rather than the property, so stopping never creates the service or
        /// subscribes to model events.
        /// </summary>
        private void StopNotificationService()
        {
            try
            {
                if (_notificationService != null && _notificationService.IsRunning)
                    _notificationService.Stop();
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }
        }

        /// <summary>
        /// Pushes the current level text into the notification. A null headline or content leaves
        /// the previous value in place. The icon colour is green while running, gold while paused,
        /// and gray otherwise.
        /// </summary>
        private void UpdateNotificationContentText()
        {
            if (!AppConfig.UserHasFeatureNotifications || !NotificationServiceAvailable)
                return;

            try
            {
                if (_notificationService != null)
                {
                    string headline;
                    string content;
                    GetBlindsNotificationNextLevelText(out headline, out content);

                    if (headline != null)
                        _notificationService.ContentTitle = headline;
                    if (content != null)
                        _notificationService.ContentText = content;

                    // Update icon colour based on state.
                    if (_blindsModel.Running)
                        _notificationService.IconColor = System.Drawing.Color.LimeGreen;
                    else if (_blindsModel.TournamentPaused)
                        _notificationService.IconColor = System.Drawing.Color.Gold;
                    else
                        _notificationService.IconColor = System.Drawing.Color.Gray;
                }
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }
        }

        /// <summary>
        /// Builds the notification headline and content. Ended, indefinite-break, paused and
        /// no-next-level states are checked before the timer, in that order. Time left is truncated
        /// to whole seconds and minutes: 150,900 ms gives 150 s and 2 min, so "in 2 minutes"; 45 s
        /// gives "within 1 minute"; 20 s gives "within 30 seconds".
        /// </summary>
        private void GetBlindsNotificationNextLevelText(out string headline, out string content)
        {
            int timeRemainingSecs = (int)(_blindsModel.TimeRemainingMillis() / 1000);
            int timeRemainingMins = timeRemainingSecs / 60;
            XBlind current = _blindsModel.getCurrentBlind();
            XBlind next = _blindsModel.getNextBlind();

            bool isOnBreak = _blindsModel.IsOnBreak;

            if (isOnBreak)
                headline = "On a Break";
            else
                headline = "Level " + current.Level.ToString() + ":  " + current.getBlindsTextSingleLine();

            if (_blindsModel.TournamentEnded)
            {
                content = "Tournament Finished";
                return;
            }
            if (_blindsModel.OnIndefiniteBreak)
            {
                content = "Indefinite Break";
                return;
            }
            if (_blindsModel.TournamentPaused)
            {
                content = "Tournament Paused";
                return;
            }
            if (next == null)
            {
                content = "No more levels!";
                return;
            }

            // True when the current level is followed by a break, so the content announces the
            // break rather than the next blinds.
            bool isStartingBreakAfter = !isOnBreak && current.HasBreak;

            if (timeRemainingSecs <= 0)
            {
                headline = content = null; // Return null so it will use the last text until the tournament is actually resumed.
                return;
            }
            else if (timeRemainingSecs < 5)
            {
                // Under five seconds, the content announces the change that is about to happen
                // instead of a countdown.
                if (isOnBreak)
                    content = "Break is ending... Next Level: " + next.getBlindsTextSingleLine();
                else if (isStartingBreakAfter)
                    content = "Break is starting...";
                else
                    content = "Blinds are going up... Next Level: " + next.getBlindsTextSingleLine();

                return;
            }

            // Else describe time remaining until the next level.
            if (isStartingBreakAfter)
                content = "Break will start";
            else
                content = "Next Level: " + next.getBlindsTextSingleLine();

            // Bands: below 30 s, below 60 s, exactly one whole minute (60 to 119 s), then whole
            // minutes.
            if (timeRemainingSecs < 30)
                content = content + " within 30 seconds";
            else if (timeRemainingSecs < 60)
                content = content + " within 1 minute";
            else if (timeRemainingMins == 1)
                content = content + " in 1 minute";
            else
                content = content + " in " + timeRemainingMins.ToString() + " minutes";
        }

        /// <summary>
        /// Picks the content icon: the server icon when hosting, the remote-control icon when
        /// connected as a remote control, and the app icon in every other state, including a remote
        /// display connection.
        /// </summary>
        private void UpdateNotificationContentIcon()
        {
            try
            {
                if (!NotificationServiceAvailable || _notificationService == null)
                    return;

                if (_blindsModel.IsServerRunning)
                    _notificationService.ContentIcon = XLib.Drawing.XBitmap.FromResource(this.GetType().Assembly, "TourneyServer.png");
                else if (_blindsModel.IsConnectedAsRemoteControl)
                    _notificationService.ContentIcon = XLib.Drawing.XBitmap.FromResource(this.GetType().Assembly, "RemoteControl.png");
                else
                    _notificationService.ContentIcon = XLib.Drawing.XBitmap.FromResource(this.GetType().Assembly, "BlindsAreUpIcon-72.png");
            }
            catch (Exception e)
            {
                XLib.XLog.Error(e);
            }
        }

        #endregion
    }

    #region AppView

    /// <summary>
    /// Root view that holds the main view and an ad banner. Banner visibility follows the consent
    /// state and full-screen mode.
    /// </summary>
    public class RalleDexAppView : XLib.Extras.Ads.XAdsAppView
    {
        private BrameVan.BlindsAreUp.Views.Main.XMainView _mainView;

        /// <summary>
        /// Hidden-ad and theme settings are applied before the main view is assigned as MainView at
        /// the end.
        /// </summary>
        public RalleDexAppView(XBlindsModel blindsModel) : base("AppView")
        {
            FillParent = true; // AdsView and XMainView

            _mainView = new BrameVan.BlindsAreUp.Views.Main.XMainView(blindsModel);
            

            // AdsView may be null, so the ad unit, test devices and consent settings are applied
            // only when a banner exists.
            if (AdsView != null)
            {
                AdsView.AdUnitId = AppConfig.AdUnitId;
                AdsView.TestDeviceIds = Gartario.AndroidDevices.DeviceIds;

                // Android uses the consent-management flow. Other platforms copy a confirmed
                // stored choice, and an unconfirmed status leaves the property unchanged.
                if (XLib.XPlatform.IsAndroid)
                {
                    AdsView.UseCMP = true;
                }
                else
                {
                    if (XAdsConsent.AdsConsent == XLib.Extras.Ads.AdsConsentStatus.ConfirmedRejected)
                        AdsView.PersonalisedAdsConsentGiven = false;
                    else if (XAdsConsent.AdsConsent == XLib.Extras.Ads.AdsConsentStatus.ConfirmedAgreed) // XAdsConsent.ShowAds state is determined by PersonalisedAdsConsentGiven as it gets the UMP consent flags rather than if ads will be shown.
                        AdsView.PersonalisedAdsConsentGiven = true;
                }
            }

            XAdsConsent.CanShowAds.Value = this.CanShowAds; // This may not have been determined yet if Mobile Ads SDK hasn't collected it, but force an update anyways.

            // Monitor state changed in XAdsConsent, and update XAdsAppView accordingly.
            XAdsConsent.ShowAds.Changed += OnAdsConsentShowAdsChanged;
            // Both handlers are called once right after subscribing, so the view starts in the
            // current consent state rather than waiting for the first change.
            XAdsConsent.CanBeginLoadingAds.Changed += OnCanBeginLoadingAdsChanged;

            // Set the initial state.
            OnAdsConsentShowAdsChanged();
            OnCanBeginLoadingAdsChanged();

            // Full-screen mode always hides the banner, whatever the consent state.
            Bind(blindsModel, "FullScreen", () =>
            {
                ForceHideAds = blindsModel.FullScreen;
            });

            // Called once now and again on every theme change, so the banner border follows the
            // theme while its background stays black.
            Theme.ColorsChanged += OnThemeColorsChanged;
            OnThemeColorsChanged();

            MainView = _mainView;
        }

        void OnAdsConsentShowAdsChanged()
        {
            // XAdsConsent.ShowAds controls whether the ad banner view is visible when ads are loaded.
            ShowAds = XAdsConsent.ShowAds.Value;
        }

        void OnCanBeginLoadingAdsChanged()
        {
            // XAdsConsent.CanBeginLoadingAds determines whether XAdsView.AdsListener can start loading ads that can be shown...
            CanBeginLoadingAds = XAdsConsent.CanBeginLoadingAds.Value;
        }

        public BrameVan.BlindsAreUp.Views.Main.XMainView MainAppView
        {
            get
            {
                return _mainView;
            }
        }

        void OnThemeColorsChanged()
        {
            AdsViewBackColor = System.Drawing.Color.Black;
            AdsViewBorderColor = Theme.MainBorderColor;
            AdsViewBorderThickness = 1;
        }

        /// <summary>
        /// Always true, so the root view sees key events before its children.
        /// </summary>
        public override bool PreviewAppKeyEvents
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Keys the base view leaves unhandled are passed on to the main view.
        /// </summary>
        protected override void OnKeyUp(XLib.Views.XViewUIEventArgs e)
        {
            base.OnKeyUp(e);

            if (!e.Handled)
                _mainView.ProcessKey(e);
        }
    }

    #endregion
}
