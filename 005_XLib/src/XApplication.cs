/*
 * Base class for an application object that registers itself with XPlatform as the current
 * application. It supplies the app's names, version and title, falling back to XPlatform values,
 * and owns the root view. Virtual lifecycle callbacks (OnStart, OnSleep, OnResume, OnDestroy)
 * update Started and IsActive, and paired save/restore methods cover app settings and view
 * instance state. Swapping AppView moves size-change handling and appearing/disappearing notices
 * to the new root, and size changes keep DeviceOrientation current; RestoreAppSettings detects a
 * first install or upgrade from a stored version string.
 */
using System;
using System.Reflection;
using XLib.AppShell;
using XLib.Views;

namespace XLib
{
    //#############################################################################################
    //#############################################################################################

    public abstract class XApplication : XObject
    {
        /// <summary>
        /// Runs once before first use. Every unhandled exception in the AppDomain is logged, and
        /// the start-up debug notification is turned on for Android or MAUI only when native
        /// platform services are already present.
        /// </summary>
        static XApplication()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                XLog.Error(e.ExceptionObject as Exception);
            };

            if (XPlatform.Native != null && XPlatform.NativeViews != null)
            {
                ShowDebugNotificationOnStart = XPlatform.IsAndroid || XPlatform.IsMaui;
            }
        }

        //#############################################################################################

        public XApplication() : this(null, null)
        {

        }

        //#############################################################################################

        readonly long _objectLoadTime = DateTime.UtcNow.Ticks;

        /// <summary>
        /// Read by OnStart; being static and protected, a subclass can change it for the whole app.
        /// </summary>
        protected static bool ShowDebugNotificationOnStart = false;

        public bool AppendVersionToAppTitle;

        public readonly XObservable<bool> ShowTitleBarObservable = new XObservable<bool>(true);
        public readonly XObservable<bool> ShowMenuObservable = new XObservable<bool>(true);

        public readonly XCollection<XCommand> MenuCommands = new XCollection<XCommand>();

        //#############################################################################################

        public XApplication(string appShortName, string appLongName, string companyName = null)
        {
            // Empty names are ignored, so the getters fall back lazily to XPlatform's values. The
            // entry assembly becomes the app-info source only if none was set. Registering as
            // XPlatform.Application comes last, after the settings names are in place.
            if (!string.IsNullOrEmpty(appShortName))
            {
                AppShortName = appShortName;
            }

            if (!string.IsNullOrEmpty(appLongName))
            {
                AppLongName = appLongName;
            }

            if (!XPlatform.AppInfoAssemblyIsNotNull)
            {
                XPlatform.AppInfoAssembly = Assembly.GetEntryAssembly();
            }

            if(!XPlatform.IsConsoleApp)
            {
                XLog.InfoCat(XLog.CatApp, "XApplication initialising");
            }

            XPlatform.AppSettingsAppShortName = AppShortName;
            // An explicit companyName wins; otherwise CompanyName from XPlatform is used.
            XPlatform.AppSettingsCompanyName = companyName ?? CompanyName;

            XPlatform.Application = this;
        }

        public bool IsConsoleApp => XPlatform.IsConsoleApp;

        public bool ShowTitleBar { get => ShowTitleBarObservable.Value; set => ShowTitleBarObservable.Value = value; }
        public bool ShowMenu { get => ShowMenuObservable.Value; set => ShowMenuObservable.Value = value; }

        //#############################################################################################

        public event Action AppViewChanged;

        XView _appView;
        /// <summary>
        /// The getter never returns null: if there is no root, it creates a horizontally filling
        /// XLinearLayoutView.
        /// </summary>
        public XView AppView
        {
            get
            {
                if (_appView == null)
                {
                    _appView = new XLinearLayoutView();
                    _appView.WidthFillParent = true;
                }
                return _appView;
            }
            // Assigning the current view does nothing. Otherwise the old root loses its
            // SizeChanged handler and, if it is an XPage, is told it is disappearing. The new root
            // is then hooked up, told it is appearing and focused. AppViewChanged fires last, even
            // when the new value is null.
            set
            {
                if (_appView == value)
                {
                    return;
                }

                if (_appView != null)
                {
                    _appView.SizeChanged -= _appView_SizeChanged;

                    if (_appView is XPage page)
                    {
                        page.OnDisappearing();
                    }
                }

                _appView = value;

                if (_appView != null)
                {
                    _appView.SizeChanged += _appView_SizeChanged;

                    if (_appView is XPage page)
                    {
                        page.OnAppearing();
                    }

                    _appView.Focus();
                }

                AppViewChanged?.Invoke();
            }
        }
        /// <summary>
        /// Re-reads the platform orientation on each root resize and raises
        /// DeviceOrientationChanged only when it differs from the stored value.
        /// </summary>
        private void _appView_SizeChanged(object sender, EventArgs e)
        {
            var old_orientation = DeviceOrientation;

            var orientation = XPlatform.DeviceOrientation;
            DeviceOrientation = orientation;

            if (old_orientation != orientation)
            {
                DeviceOrientationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Defaults to Horizontal until OnStart or a resize sets it.
        /// </summary>
        public XOrientation DeviceOrientation { get => Get(XOrientation.Horizontal); private set => Set(value); }
        public event Action DeviceOrientationChanged;

        /// <summary>
        /// When no title has been set, DefaultAppTitle is computed on each read, so toggling
        /// AppendVersionToAppTitle changes the shown title.
        /// </summary>
        public string AppTitle
        {
            get
            {
                return GetProperty(nameof(AppTitle), DefaultAppTitle);
            }
            set
            {
                SetProperty(nameof(AppTitle), value);
            }
        }
        public string DefaultAppTitle =>
            AppendVersionToAppTitle ? AppLongName + " v" + AppVersion : AppLongName;

        /// <summary>
        /// Cached on first read; a name passed to the constructor takes precedence over
        /// XPlatform.AppShortName.
        /// </summary>
        public string AppShortName
        {
            get
            {
                if (_appShortName == null)
                {
                    _appShortName = XPlatform.AppShortName;
                }

                return _appShortName;
            }
            private set
            {
                _appShortName = value;
            }
        }

        public string AppLongName
        {
            get
            {
                if (_appLongName == null)
                {
                    _appLongName = XPlatform.AppLongName;
                }

                return _appLongName;
            }
            protected set
            {
                _appLongName = value;

                OnPropertyChanged(nameof(AppLongName));
            }
        }

        public string AppVersion => XPlatform.AppVersion;

        /// <summary>
        /// Can be overridden by assignment, otherwise the platform version. RestoreAppSettings
        /// compares and stores this string, not AppVersion.
        /// </summary>
        public string AppVersionString
        {
            get => _appVersionString ?? AppVersion;
            set => _appVersionString = value;
        }

        public string CompanyName => XPlatform.AppCompanyName;
        public string Copyright => XPlatform.AppCopyright;

        //#############################################################################################

        public bool FirstRunEver { get; private set; }
        public bool FirstRunUpgrade { get; private set; }
        public string UpgradingFromVersion { get; private set; }

        //#############################################################################################

        public static readonly XProperty<bool> StartedProperty = new XProperty<bool>(nameof(Started), false);
        public bool Started { get => StartedProperty.Get(this); private set => StartedProperty.Set(this, value); }

        public bool IsActive { get => Get(false); internal set => Set(value); }

        /// <summary>
        /// Orientation is read only when native views exist. A message is built only when the log
        /// file is enabled, and it is posted to the UI thread 500 ms later only if
        /// ShowDebugNotificationOnStart is also set.
        /// </summary>
        public virtual void OnStart()
        {
            XLog.InfoCat(XLog.CatApp, "XApplication OnStart");

            if (XPlatform.NativeViews != null)
            {
                DeviceOrientation = XPlatform.DeviceOrientation;
            }

            Started = true;
            IsActive = true;

            string debug_msg = null;

            if (XLog.LogFileEnabled)
            {
                if (debug_msg == null)
                {
                    debug_msg = "LogFile Enabled";
                }
                else
                {
                    debug_msg += "\nLogFile Enabled";
                }
            }

            if (debug_msg != null && ShowDebugNotificationOnStart)
            {
                PostToUIThreadDelayed(() => 
                {
                    XPlatform.NotificationMessage(debug_msg); 

                }, 500);
            }

            AppView?.Focus();
        }
        public virtual void OnDestroy()
        {
            XLog.InfoCat(XLog.CatApp, "XApplication OnDestroy");

            Started = false;
            IsActive = false;
        }

        /// <summary>
        /// Going to the background stops any playing audio and system sound.
        /// </summary>
        public virtual void OnSleep()
        {
            XLog.InfoCat(XLog.CatApp, "XApplication OnSleep");

            XPlatform.Native.StopAudio();
            XPlatform.Native.StopSystemSound();
        }
        public virtual void OnResume()
        {
            XLog.InfoCat(XLog.CatApp, "XApplication OnResume");

            if (XPlatform.IsMaui && XPlatform.IsWindows)
            {
            }
        }

        public virtual bool OnNavigateBack()
        {
            return false;
        }
        public virtual bool OnNavigateHome()
        {
            return false;
        }

        /// <summary>
        /// AppExit is raised through a call posted to the UI thread, so handlers run there whatever
        /// thread requested the exit.
        /// </summary>
        public virtual void RequestAppExit()
        {
            PostToUIThread(() => AppExit?.Invoke(this, EventArgs.Empty));
        }
        public event EventHandler<EventArgs> AppExit;

        //############################################################

        string _appShortName;
        string _appLongName;
        string _appVersionString;

        public virtual void SaveAppSettings(ISettings settings)
        {
        }
        /// <summary>
        /// "NewInstall" is the fallback for a missing key. A missing key sets FirstRunEver and
        /// stores the current version string. A different stored string sets FirstRunUpgrade,
        /// records the old string in UpgradingFromVersion and stores the current one. The same
        /// string leaves both flags false. An override that skips this base call leaves all three
        /// properties at their defaults.
        /// </summary>
        public virtual void RestoreAppSettings(ISettings settings)
        {
            var savedVersionString = settings.GetString("AppVersion", "NewInstall");

            if (savedVersionString == "NewInstall")
            {
                FirstRunEver = true;
                FirstRunUpgrade = false;
                UpgradingFromVersion = null;

                settings.SetString("AppVersion", AppVersionString);
            }
            else if (savedVersionString != AppVersionString)
            {
                FirstRunEver = false;
                FirstRunUpgrade = true;
                UpgradingFromVersion = savedVersionString;

                settings.SetString("AppVersion", AppVersionString);
            }
            else
            {
                FirstRunEver = false;
                FirstRunUpgrade = false;
                UpgradingFromVersion = null;
            }
        }

        /// <summary>
        /// The root view saves under the MainView subkey of path, the key RestoreInstanceState
        /// reads; any failure is logged and not propagated.
        /// </summary>
        public override void SaveInstanceState(ISettings settings, string path)
        {
            try
            {
                if (AppView != null)
                {
                    AppView.SaveInstanceState(settings, KeyPath(path, "MainView"));
                }

                base.SaveInstanceState(settings, path);
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }
        /// <summary>
        /// Reads the same MainView subkey that SaveInstanceState writes before restoring the base
        /// state.
        /// </summary>
        public override void RestoreInstanceState(ISettings settings, string path)
        {
            try
            {
                if (AppView != null)
                {
                    // Layout is suspended while the whole view tree restores its state, so that
                    // layout runs once at the end. An exception is logged after layout has been
                    // resumed.
                    AppView.SuspendLayout();
                    try
                    {
                        AppView.RestoreInstanceState(settings, KeyPath(path, "MainView"));
                    }
                    finally
                    {
                        AppView.ResumeLayout();
                    }
                }

                base.RestoreInstanceState(settings, path);
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }
    }
}
