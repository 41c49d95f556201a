using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Native;
using XLib.Native.Tweaks;

namespace XLib
{
	/// <summary>
	/// The access to the application platform (type of operating system etc.).
	/// </summary>
	public static class XPlatform
	{
		/// <summary>
		/// Whether this library was built in debug mode.
		/// </summary>
		public static readonly bool IsDebugBuild =
#if DEBUG
		true;
#else
		false;
#endif

		public static readonly bool IsDebugCatBuild =
#if DEBUGCATALYST
		true;
#else
		false;
#endif

		public static readonly string BuildType =
#if DEBUG
			"Debug";
#elif DEBUGCATALYST
		"DebugCat";
#else
		"Release";
#endif

		public static string AppSettingsAppShortName = null;
		public static string AppSettingsCompanyName = null;

		/// <summary>
		/// The globally accessible application object instance.
		/// </summary>
		private static XApplication _appInstance;

		/// <summary>
		/// Initializes the platform with the platform-specific XLib implementation class instances.
		/// </summary>
		public static void Init(NativePlatform native, NativeViews nativeViews = null)
		{
			if (nativeViews != null)
				XLog.AssertNotNull(System.Threading.SynchronizationContext.Current,
					"SynchronizationContext.Current is null: XPlatform.Init() was not called on the main/UI thread!", "Init");
			
			XObject.SetUISynchronizationContext(System.Threading.SynchronizationContext.Current);
			_appInstance = null;
			Tweaks = new PlatformTweaks();
			Native = native;
			NativeViews = nativeViews;
			FileSystem = native.NativeFileSystem;
			IsConsoleApp = nativeViews == null;
			if (nativeViews != null)
			{
				nativeViews.Init();
				UserInterfaceIdiom = nativeViews.UserInterfaceIdiom;
			}
		}

		/// <summary>
		/// If true, this application has no NativeViews, that is, it runs in a console (maybe invoked from Xarmin).
		/// </summary>
		public static bool IsConsoleApp { get; private set; }

		/// <summary>
		/// Notifies that the device has paused the application.
		/// </summary>
		public static void NotifyDevicePause()
		{
			try
			{
				if (Application != null) Application.IsActive = false;
				DevicePause?.Invoke();
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		/// <summary>
		/// Notifies that the device has unpaused (resumed) the application.
		/// </summary>
		public static void NotifyDeviceResume()
		{
			try
			{
				if (Application != null) Application.IsActive = true;
				DeviceResume?.Invoke();
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		/// <summary>
		/// Notifies that the device has destroyed the application.
		/// </summary>
		public static void NotifyDeviceDestroy()
		{
			try
			{
				if (Application != null) Application.IsActive = false;
				DeviceDestroy?.Invoke();

				// Clears all cached text measurements.
				_cachedMeasureText.Clear();
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		/// <summary>
		/// Raised when the application object has changed.
		/// </summary>
		public static event Action OnApplicationChanged;

		/// <summary>
		/// The native platform class instance.
		/// </summary>
		public static NativePlatform Native { get; private set; } = null;

		/// <summary>
		/// Native views class instance.
		/// </summary>
		public static NativeViews NativeViews { get; private set; } = null;

		/// <summary>
		/// The native file system class instance.
		/// </summary>
		public static NativeFileSystem FileSystem { get; private set; } = null;

		/// <summary>
		/// Gets or sets the global application object.
		/// </summary>
		public static XApplication Application
		{
			get
			{
				return _appInstance;
			}
			set
			{
				if (_appInstance != value)
				{
					if (_appInstance != null)
						_appInstance.AppViewChanged -= _appInstance_AppViewChanged;

					_appInstance = value;

					if (_appInstance != null)
						_appInstance.AppViewChanged += _appInstance_AppViewChanged;

					_appInstance_AppViewChanged();

					OnApplicationChanged?.Invoke();
				}
			}
		}

		/// <summary>
		/// The application assembly for getting the application info, such as id, version, and so on.
		/// This is normally the same assembly as your startup routine found in.
		/// If an application assembly is set, this will return that it. Otherwise the entry assembly.
		/// </summary>
		public static Assembly AppInfoAssembly
		{
			get
			{
				if (_appInfoAssembly == null)
					return Assembly.GetEntryAssembly();
				return _appInfoAssembly;
			}
			set
			{
				_appInfoAssembly = value;
			}
		}

		/// <summary>
		/// Returns whether the property AppInfoAssembly is presently set to another assembly than the entry assembly.
		/// </summary>
		internal static bool AppInfoAssemblyIsNotNull => _appInfoAssembly != null;

		private static Assembly _appInfoAssembly = null;

		/// <summary>
		/// Access to the application resources, for example, resource images identified in "[App]/Resources/Assets/Image.xml",
		/// using <see cref="Xml.XmlUtils.GetXmlReader(Assembly, string, bool)" />, using the application instance if it exists,
		/// otherwise using the application info assembly.
		/// </summary>
		public static Assembly AppResourcesAssembly
		{
			get
			{
				if (_appResourcesAssembly == null)
					if (Application != null)
						_appResourcesAssembly = Application.GetType().Assembly;
					else
						return AppInfoAssembly;
				return _appResourcesAssembly;
			}
		}

		private static Assembly _appResourcesAssembly = null;

		private static void _appInstance_AppViewChanged()
		{
			if (NativeViews != null)
			{
				if (_appInstance != null)
					NativeViews.AppView = _appInstance.AppView;
				else
					NativeViews.AppView = null;
			}
		}

		/// <summary>
		/// The name used for naming application folders, for storing documents, settings, and so on, based on the assembly for the entry class.
		/// </summary>
		public static string AppShortName
		{
			get
			{
				if (string.IsNullOrEmpty(_appShortName))
				{
					_appShortName = XUtils.GetAssemblyAppShortName(AppInfoAssembly);
					if (string.IsNullOrEmpty(_appShortName))
						return "app";
				}
				return _appShortName;
			}
		}

		private static string _appShortName = null;

		/// <summary>
		/// The application title, the app's long name displayed in the UI, taken from the app assembly.
		/// </summary>
		public static string AppLongName
		{
			get
			{
				var isMaui = IsMaui;
				if (_appLongName == null)
					return XUtils.GetAssemblyAppLongName(AppInfoAssembly); // <Assembly: AssemblyTitle("Calibrations")>
				return _appLongName;
			}
		}

		private static string _appLongName = null;

		/// <summary>
		/// Gets the company name from the app assembly.
		/// </summary>
		public static string AppCompanyName
		{
			get
			{
				return XUtils.GetAssemblyCompanyName(AppInfoAssembly);

			}
		}

		/// <summary>
		/// Gets the copyright from the app assembly.
		/// </summary>
		public static string AppCopyright
		{
			get
			{
				return XUtils.GetAssemblyCopyright(AppInfoAssembly);

			}
		}

		/// <summary>
		/// Gets the app version from the app assembly.
		/// </summary>
		public static string AppVersion
		{
			get
			{
				return XUtils.GetAssemblyAppVersion(AppInfoAssembly);

			}
		}

		/// <summary>
		/// The app's version string to display when presenting it.
		/// </summary>
		public static string AppVersionString
		{
			get
			{
				return Application?.AppVersionString ?? AppVersion;

			}
		}

		/// <summary>
		/// Gets or sets the settings instance for the app shared across UI platform implementations. On iOS/macOS this value
		/// returned is an instance of NSUserDefaults with suite: $"group.{App.AppShortName}.settings" and this suite must
		/// have been included in the app's App.entitlements file, e.g. for com.mycompany.myapp:
		///
		/// <key>com.apple.security.application-groups</key>
		/// <array>
		///	  <string>group.myapp.settings</string>
		/// </array>
		///
		/// On Android the settings are an XML tree saved at: /data/data/com.mycompany.myapp/shared_prefs/App.xml.
		/// On Windows 10 the settings are an XML file saved at:
		/// C:\Users\[Username]\AppData\Local\Packages\[PackageFamilyName]\Settings\settings.dat
		/// </summary>
		public static ISettings AppSettings(bool createNew = true)
		{
			return Native.AppSettings(createNew, AppSettingsAppShortName ?? AppShortName, AppSettingsCompanyName ?? AppCompanyName);
		}
		
		/// <summary>
		/// Returns the font metrics of the given font, which determine font measurements relative to resolution.
		/// </summary>
		public static XFontMetrics GetFontMetrics(XFont xFont)
		{
			return Native.GetFontMetrics(xFont);
		}

		/// <summary>
		/// The cached text measurement sizes, keyed by a hash of the measuring arguments.
		/// </summary>
		private static Dictionary<int, Size> _cachedMeasureText = new Dictionary<int, Size>();

		/// <summary>
		/// A cached version of <see cref="MeasureText(XFont, string, int, bool)" /> with the main difference that it hashes the
		/// resulting sizes to make the results faster.
		/// </summary>
		public static Size MeasureText(XFont xFont, string text, int maxWidth = int.MaxValue / 4 * 3, bool multiline = true)
		{
			if (text == null)
				return Size.Empty;

			int textHash = 17; // Prime.
			// Measurements can be expensive and frequent, so we cache each one.
			bool useCache = text.Length > 0 && (!char.IsDigit(text[0]) || !text.Contains(':'));
			if (useCache)
			{
				textHash = textHash * 31 + xFont.GetHashCode();
				textHash = textHash * 31 + text.GetHashCode();
				textHash = textHash * 31 + maxWidth.GetHashCode();
				textHash = textHash * 31 + multiline.GetHashCode();
				lock (_cachedMeasureText)
					if (_cachedMeasureText.TryGetValue(textHash, out var sizeIn))
						return sizeIn;
			}
			var size = Native.MeasureText(xFont, text, maxWidth, multiline);
			if (useCache)
				lock (_cachedMeasureText)
				{
					if (_cachedMeasureText.Count >= 50*40)
						_cachedMeasureText.Clear();
					_cachedMeasureText[textHash] = size;
				}
			return size;
		}

		/// <summary>
		/// Creates a new graphics path object instance.
		/// </summary>
		public static XGraphicsPath NewGraphicsPath()
		{
			return Native.NewGraphicsPath();
		}

		/// <summary>
		/// Creates a new bitmap image instance.
		/// </summary>
		public static XBitmap NewBitmap()
		{
			return Native.NewBitmap();
		}

		/// <summary>
		/// Captures the current UI graphics of the application.
		/// </summary>
		public static XBitmap AppScreenshot()
		{
			return Native.AppScreenshot();
		}

		/// <summary>
		/// Returns the currently set default application font name, which is used to set the initial application XView font.
		/// </summary>
		public static string DefaultFontName
		{
			get
			{
				return NativeViews.DefaultFontName;
			}
		}

		/// <summary>
		/// Returns the size of the application's default font in points.
		/// </summary>
		public static float DefaultFontSize
		{
			get
			{
				return NativeViews.DefaultFontSize;
			}
		}

		/// <summary>
		/// Returns whether the application is currently on a mobile device, for example, a phone device or tablet, or it is on a desktop.
		/// </summary>
		public static XUserInterfaceIdiom UserInterfaceIdiom
		{
			get
			{
				if (_userInterfaceIdiom != null)
					return _userInterfaceIdiom.Value;
				if (NativeViews != null)
					return NativeViews.UserInterfaceIdiom;
				return XUserInterfaceIdiom.None;
			}
			set
			{
				if (_userInterfaceIdiom != value)
				{
					_userInterfaceIdiom = value;
					UserInterfaceIdiomChanged?.Invoke();
				}
			}
		}

		private static XUserInterfaceIdiom? _userInterfaceIdiom = null;

		/// <summary>
		/// Returns the current orientation of the device, which is either in landscape or portrait mode.
		/// </summary>
		public static XOrientation DeviceOrientation
		{
			get
			{
				return NativeViews.DeviceOrientation;
			}
		}

		/// <summary>
		/// Returns whether the device is currently connected to a network connection of some type.
		/// </summary>
		public static bool IsNetworkAvailable()
		{
			return Native.IsNetworkAvailable();
		}

		/// <summary>
		/// Raised when the network availability has changed.
		/// </summary>
		public static event Action NetworkAvailabilityChanged;

		/// <summary>
		/// Notifies the device network availability change to the application so that can broadcast it to the app.
		/// </summary>
		public static void NotifyNetworkAvailabilityChanged()
		{
			NetworkAvailabilityChanged?.Invoke();
		}
		
		/// <summary>
		/// Sends a message to the platform-specific logging if available or otherwise, for console apps, to the console.
		/// </summary>
		public static void LogMessage(XLogLevel logLevel, string message)
		{
			if (Native != null)
				Native.LogMessage(logLevel, message);
			else
				if (NativeViews == null)
					Console.WriteLine(message);
		}

		/// <summary>
		/// Returns whether XLib's platform instance is a Windows implementation.
		/// </summary>
		public static bool IsWindows
		{
			get
			{
				return XLog.AssertNotNull(Native, "Native", "IsWindows") && Native.PlatformOS == "Windows";
			}
		}
		
		/// <summary>
		/// Returns whether XLib's platform instance is an Android implementation, including the Android Emulator.
		/// </summary>
		public static bool IsAndroid
		{
			get
			{
				return XLog.AssertNotNull(Native, "Native", "IsAndroid") && (Native.PlatformOS == "Android"  || Native.PlatformOS == "Android (Emulator)" || Native.PlatformOS == "Android (Chromebook)");
			}
		}

		/// <summary>
		/// Returns whether XLib's platform instance is an Android Emulator implementation and not a real device.
		/// </summary>
		public static bool IsAndroidEmulator
		{
			get
			{
				return XLog.AssertNotNull(Native, "Native", "IsAndroidEmulator") && Native.PlatformOS == "Android (Emulator)";
			}
		}

		/// <summary>
		/// Returns whether XLib's platform instance is a Maui implementation.
		/// </summary>
		public static bool IsMaui
		{
			get
			{
				return XLog.AssertNotNull(Native, "Native", "IsMaui") && Native.GetType().Name.Contains("Maui");
			}
		}

		/// <summary>
		/// Returns the device model the application is running on. On devices, this is the vendor, model and device name such as "Xiaomi Redmi Note 7S".
		/// On the simulator/emulator, the OS returns its model such as the "iPhone 7 (Simulator)" or "Android SDK built for x86 Emulator".
		/// </summary>
		public static string DeviceModel
		{
			get
			{
				return Native.DeviceModel;
			}
		}

		/// <summary>
		/// Shows a message on top of the UI immediately, which disappears after a few seconds.
		/// </summary>
		public static void NotificationMessage(string message)
		{
			NativeViews.NotificationMessage(message);
		}

		/// <summary>
		/// Returns whether the application has already been granted access permission via RequestPermission or not.
		/// </summary>
		public static bool HasPermission(XPermission permission)
		{
			return Native.HasPermission(permission);
		}

		/// <summary>
		/// Requests access permission, for example, for external storage/documents, on the complementing platform.
		/// </summary>
		public static void RequestPermission(XPermission permission, Action<XPermission[], bool> actionIfGrantedOrWhenFinished = null)
		{
			Native.RequestPermissions(new[] { permission }, actionIfGrantedOrWhenFinished);
		}

		/// <summary>
		/// Requests access permission. The action is run when access is granted.
		/// </summary>
		public static void RequestPermission(XPermission permission, Action actionIfGranted)
		{
			var actionIfGrantedParam = actionIfGranted;
			if (HasPermission(permission))
			{
				actionIfGrantedParam?.Invoke();
				return;
			}
			RequestPermission(permission, (permissions, granted) =>
			{
				if (granted)
					actionIfGrantedParam?.Invoke();
			});
		}

		/// <summary>
		/// Raised when the device has paused the application and, for example, could still terminate it.
		/// </summary>
		public static event Action DevicePause;

		/// <summary>
		/// Raised when the device has resumed the application.
		/// </summary>
		public static event Action DeviceResume;

		/// <summary>
		/// Raised when the device has destroyed the application and will not let it resume.
		/// </summary>
		public static event Action DeviceDestroy;

		private static Action UserInterfaceIdiomChanged;

		/// <summary>
		/// Returns the platform functionality extensions for implementing hacks to the UI.
		/// </summary>
		public static PlatformTweaks Tweaks { get; private set; } = null;

		/// <summary>
		/// Opens an asset stream for the record by the given path. Returns null if it cannot be opened.
		/// </summary>
		public static Stream OpenAssetStream(string assetFilePath)
		{
			try
			{
				return Native.OpenAssetStream(assetFilePath);
			}
			catch (Exception e)
			{
				XLog.Error(e);
				return null;
			}
		}

		/// <summary>
		/// Opens the given resource file in the default app for it. If possible, only "sandboxed" files inside the
		/// app's current directory are allowed, which is a security measure in the OS.
		/// It's the caller's responsibility to delete the given file when it is no longer needed.
		/// </summary>
		public static bool TryOpenWithDefaultApp(string fullFilePath, string errorMessage = null)
		{
			if (!XLog.AssertNotNull(Native, "Native Platform", "TryOpenWithDefaultApp"))
				return false;

			try
			{
				if (!Native.SupportsOpenWithDefaultApp(fullFilePath))
				{
					XLog.Error(errorMessage ?? "No default app for: " + fullFilePath);
					NativeViews?.NotificationMessage(errorMessage ?? "No default app found");
					return false;
				}
				Native?.OpenWithDefaultApp(fullFilePath);
				return true;
			}
			catch (Exception e)
			{
				XLog.Error(errorMessage ?? "Failed to open default app for: " + fullFilePath);
				XLog.Error(e);
				NativeViews?.NotificationMessage(errorMessage ?? "Failed to open default app");
				return false;
			}
		}
	}
}
