/*
 * Adapts a cross-platform library's native-platform contract to Android, wrapping a Context and,
 * when that context is an Activity, the Activity as well. It handles text measurement, settings
 * storage, system-dialog intents, vibration, screen and system-bar flags, store links, audio and
 * ringtone playback with audio-focus handling, logging, runtime permissions, the clipboard and
 * file picking. Audio playback, ringtone playback and text-to-speech share one audio-focus state.
 * Focus is requested before sound starts and released through a one-second delayed task that
 * re-arms itself while anything is still playing. A permission request stores its callback until
 * OnRequestPermissionsResult is called with the result.
 */
namespace XLibAndroid.Native;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Java.IO;
using Java.Lang;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Extras.TextToSpeech;
using XLib.IO;
using XLib.Native;
using XLib.Native.OSAndroid;
using XLib.Services;
using XLib.Services.Casting;
using XLib.Services.Notifications;
using XLibAndroid.Drawing;
using XLibAndroid.Extras.TextToSpeech;
using XLibAndroid.Native;
using XLibAndroid.Native.Internal.FilePicker;
using XLibAndroid.Net;
using XLibAndroid.Services;
using XLibAndroid.Services.Casting;
using XLibAndroid.Services.Notifications;
using Math = System.Math;
using Uri = Android.Net.Uri;

public class AndroidPlatform : NativePlatform
{
	/// <summary>
	/// Name of the shared-preferences file behind _settings; AppSettings compares against it to
	/// decide whether the cached settings object can be reused.
	/// </summary>
	private string _prefsName = "";

	private Context _context;

	/// <summary>
	/// Null when the constructor's context is not an Activity; every window-level feature and
	/// permission requests assert on it and do nothing in that case.
	/// </summary>
	private Activity _activity;

	private AndroidFileSystem _fileSystem;

	private AndroidSettings _settings;

	private DisplayMetrics _displayMetrics;

	private AndroidResources _androidResources;

	private TextToSpeechAndroid _textToSpeechAndroid;

	/// <summary>
	/// Last requested system-bar state; HideSystemBars compares against it to skip redundant work.
	/// </summary>
	private bool _immersiveFullScreen;

	/// <summary>
	/// One-shot flag set by RestoreImmersiveFullScreen so the next HideSystemBars call reapplies
	/// the flags even though the value has not changed.
	/// </summary>
	private bool _reapplyImmersiveFullScreen;

	private MediaPlayer _player;

	/// <summary>
	/// Created on first use and reused; cancelling it keeps focus held when new audio starts within
	/// the delay.
	/// </summary>
	private XDelayedTask _delayedAbandonAudioFocus;

	/// <summary>
	/// Focus request used on API 26 and later; on older APIs _audioFocusRequest holds the request
	/// result instead. A non-null value in either means focus is considered held.
	/// </summary>
	private AudioFocusRequestClass _audioFocusRequestClass;

	private AudioFocusRequest? _audioFocusRequest;

	private OnAudioFocusChangeListener _onAudioFocusChangeListener;

	private bool _systemSoundsLoaded;

	/// <summary>
	/// Maps each sound title to its content URI string, filled by InitSounds across all three sound
	/// types; a title seen under an earlier type is not added again.
	/// </summary>
	private Dictionary<string, string> _systemSoundUris;

	private List<string> _systemSoundAlarmNames;

	private List<string> _systemSoundNotificationNames;

	private List<string> _systemSoundRingtoneNames;

	private Ringtone _playingRingtone;

	private System.Timers.Timer _timerStopSystemSound;

	/// <summary>
	/// Volatile because IsPlayingAudio may read it from another thread while a play request is
	/// being posted to or running on the UI thread.
	/// </summary>
	private volatile bool _preparingToPlaySystemSound;

	/// <summary>
	/// Tried in order: the first action that starts, or that resolves when only probing, wins.
	/// </summary>
	private readonly string[] _castSettingsIntentNames = new string[2] { "android.settings.CAST_SETTINGS", "android.settings.WIFI_DISPLAY_SETTINGS" };

	/// <summary>
	/// Device-specific actions come first and the generic settings actions last, so the generic
	/// screens serve as fallbacks.
	/// </summary>
	private readonly string[] _wifiSettingsIntentNames = new string[4] { "com.htc.wifidisplay.CONFIGURE_MODE_NORMAL", "com.samsung.wfd.LAUNCH_WFD_PICKER_DLG", "android.settings.WIFI_SETTINGS", "android.settings.WIRELESS_SETTINGS" };

	/// <summary>
	/// When set, LogMessage sends every message at Info level regardless of its level.
	/// </summary>
	public static bool ForceAllLoggingAsInfo;

	private XPermission[] _requestPermissions;

	private Action<XPermission[], bool> _onRequestFinished;

	/// <summary>
	/// Runs once before the type is first used, so the Android implementations are registered
	/// before any code asks the service locator for these interfaces.
	/// </summary>
	static AndroidPlatform()
	{
		XServices.Register<ICastScreen, AndroidCastScreen>();
		XServices.Register<NativeNotificationService, AndroidNotificationService>();
		XServices.Register<XLib.Services.Email.IEmail, XLibAndroid.Services.Email.AndroidEmail>();
		XServices.Register<XLib.Services.DeviceOrientation.IDeviceOrientation, XLibAndroidServices.Services.DeviceOrientation.DeviceOrientationAndroid>();
	}

	/// <summary>
	/// Clears the service locator's instances so that a later activity gets fresh service objects.
	/// </summary>
	public static void OnDestroy()
	{
		XServices.ClearInstances(true);
	}

	public AndroidPlatform(Context context)
	{
		Log.Debug("XLibLog", "Creating AndroidPlatform() : Context='{0}'", context);
		_context = context;
		_activity = context as Activity;
		// Display metrics are captured once here and reused by GetFontMetrics; MeasureText reads
		// them again from the context on each call.
		_displayMetrics = _context.Resources.DisplayMetrics;
		_androidResources = new AndroidResources(_context);
	}

	public Context Context => _context;

	public override object ApplicationContext => _context;

	/// <summary>
	/// Null when the current native platform is not an AndroidPlatform.
	/// </summary>
	public static Context AppContext => (XPlatform.Native as AndroidPlatform)?.Context;

	public static BaseActivity BaseActivity => AppContext as BaseActivity;

	public override NativeFileSystem NativeFileSystem
	{
		get
		{
			if (_fileSystem == null)
			{
				_fileSystem = new AndroidFileSystem(_context);
			}
			return _fileSystem;
		}
	}

	/// <summary>
	/// The file name is the given path, or the app short name when path is null, plus "Prefs"; for
	/// example, a null path with a short name of Foo gives FooPrefs. Changing the name commits
	/// pending changes on the old settings before opening the new file. Repeated calls with the
	/// same name return the same object, and createIfNotExists is only applied when the object is
	/// created.
	/// </summary>
	public override ISettings AppSettings(bool createIfNotExists, string path, string appSettingsFileExtension)
	{
		string prefsName = (path ?? XPlatform.AppShortName) + "Prefs";
		if (_settings == null || prefsName != _prefsName)
		{
			if (_settings != null)
			{
				_settings.CommitChanges();
			}
			_prefsName = prefsName;
			ISharedPreferences preferences = _context.GetSharedPreferences(_prefsName, FileCreationMode.Private);
			_settings = new AndroidSettings(preferences, createIfNotExists);
		}
		return _settings;
	}

	/// <summary>
	/// Converts the font size from scaled pixels to pixels, which falls back to 1 if the result is
	/// not positive, and reads the paint's metrics. SizeInPoints divides pixels by
	/// pixels-per-point: with 24 px and a vertical DPI of 320, that is 24 / (320 / 72) ≈ 5.4
	/// points. Android reports ascent as negative, so it is negated; line spacing is ascent height
	/// plus bottom plus leading, for example 18 + 6 + 0 = 24.
	/// </summary>
	public override XFontMetrics GetFontMetrics(XFont xFont)
	{
		float fontSize = xFont.Size;
		float textSizePixels = TypedValue.ApplyDimension(ComplexUnitType.Sp, fontSize, _displayMetrics);
		if (!XLog.Assert(textSizePixels > 0f, "textSize must be larger than zero", "GetFontMetrics"))
		{
			textSizePixels = 1f;
		}
		TextPaint paint = new TextPaint();
		SetTextPaintFontProperties(paint, xFont);
		paint.TextSize = textSizePixels;
		Paint.FontMetrics fontMetrics = paint.GetFontMetrics();
		return new XFontMetrics
		{
			NativeName = "",
			SizeInPoints = textSizePixels / ((float)_displayMetrics.Ydpi / 72f),
			Ascent = 0f - fontMetrics.Ascent,
			Descent = fontMetrics.Descent,
			LineSpacing = 0f - fontMetrics.Ascent + fontMetrics.Bottom + fontMetrics.Leading
		};
	}

	/// <summary>
	/// Fake bold is only turned on when bold is asked for and the chosen typeface is not already
	/// bold, which avoids emboldening twice.
	/// </summary>
	public static void SetTextPaintFontProperties(TextPaint paint, XFont font)
	{
		Typeface typeface = ToNativeTypeface(font);
		paint.SetTypeface(typeface);
		paint.FakeBoldText = font.Bold && !typeface.IsBold;
	}

	/// <summary>
	/// Generic family names map to the platform's built-in families and ignore Bold there; any
	/// other name falls back to the default typeface, bold or regular.
	/// </summary>
	public static Typeface ToNativeTypeface(XFont font)
	{
		if (font.Name == XFont.GenericMonospaceName)
		{
			return Typeface.Monospace;
		}
		if (font.Name == XFont.GenericSansSerifName)
		{
			return Typeface.SansSerif;
		}
		if (font.Name == XFont.GenericSerifName)
		{
			return Typeface.Serif;
		}
		if (font.Bold)
		{
			return Typeface.DefaultBold;
		}
		return Typeface.Default;
	}

	/// <summary>
	/// Lays the text out with a StaticLayout to get the line count and height. For multiline text
	/// the width limit is maxWidth; otherwise it is the unconstrained width, so the text stays on
	/// one line except at explicit breaks.
	/// </summary>
	public override System.Drawing.Size MeasureText(XFont xFont, string text, int maxWidth, bool multiline)
	{
		TextPaint paint = new TextPaint();
		SetTextPaintFontProperties(paint, xFont);
		float fontSize = xFont.Size;
		float textSizePixels = TypedValue.ApplyDimension(ComplexUnitType.Sp, fontSize, _context.Resources.DisplayMetrics);
		paint.TextSize = textSizePixels;
		paint.AntiAlias = true;
		int layoutWidth = (multiline ? maxWidth : XObject.UnconstrainedSize.Width);
		StaticLayout layout;
		// StaticLayout.Builder is used from API 23; older versions use the constructor with the
		// same alignment, spacing multiplier 1, extra 0 and padding included.
		if (Utils.ApiAtLeast(AndroidVersion.Android_6_Api_23_Marshmallow))
		{
			Android.Text.StaticLayout.Builder builder = Android.Text.StaticLayout.Builder.Obtain(text, 0, text.Length, paint, layoutWidth);
			builder.SetAlignment(Layout.Alignment.AlignNormal);
			builder.SetLineSpacing(0f, 1f);
			builder.SetIncludePad(value: true);
			layout = builder.Build();
		}
		else
		{
			layout = new StaticLayout(text, paint, layoutWidth, Layout.Alignment.AlignNormal, 1f, 0f, includepad: true);
		}
		int lineCount = layout.LineCount;
		float maxLineWidth = 0f;
		// For a single line the paint's own measurement of the full string is used; for several
		// lines the widest laid-out line is used.
		if (lineCount == 1)
		{
			maxLineWidth = paint.MeasureText(text);
		}
		else
		{
			for (int line = 0; line < lineCount; line++)
			{
				maxLineWidth = Math.Max(maxLineWidth, layout.GetLineWidth(line));
			}
		}
		// Rounds up and then clamps to maxWidth; for example, a widest line of 101.2 with maxWidth
		// 100 gives ceil 102 and then 100. The height always comes from the layout.
		int width = Math.Min((int)Math.Ceiling(maxLineWidth), maxWidth);
		XLog.Assert(width <= maxWidth, "MeasureText", "MeasureText");
		return new System.Drawing.Size(width, layout.Height);
	}

	public override XGraphicsPath NewGraphicsPath()
	{
		return new AndroidGraphicsPath(_context);
	}

	public override XBitmap NewBitmap()
	{
		return new AndroidBitmap();
	}

	public override XBitmap NewBitmap(int w, int h)
	{
		return new AndroidBitmap(w, h);
	}

	/// <summary>
	/// Returns false when the context is missing or the connectivity check throws; otherwise true
	/// only when the platform reports internet access.
	/// </summary>
	public override bool IsNetworkAvailable()
	{
		try
		{
			if (!XLog.Assert(Context != null, "IsNetworkAvailable", "IsNetworkAvailable"))
			{
				return false;
			}
			return Connectivity.PlatformNetworkAccess == NetworkAccess.Internet;
		}
		catch (System.Exception x)
		{
			XLog.Error(x);
			return false;
		}
	}

	public override bool SupportsOpenSystemDialog(SystemDialog whichDialog)
	{
		return OpenSystemDialogInternal(whichDialog, false);
	}

	public override bool OpenSystemDialog(SystemDialog whichDialog)
	{
		return OpenSystemDialogInternal(whichDialog, true);
	}

	/// <summary>
	/// With open false, this only checks whether an activity resolves for the intent; with open
	/// true, it starts the activity. Dialogs not handled here go to the base class.
	/// </summary>
	private bool OpenSystemDialogInternal(SystemDialog whichDialog, bool open)
	{
		switch (whichDialog)
		{
		case SystemDialog.CastSettings:
			// Turned off whenever cast settings are touched, including when only probing for
			// support.
			XPlatform.Tweaks.Android.CastAutoConnectWhenInBackground = false;
			return DoActivityIntent(_castSettingsIntentNames, open);
		case SystemDialog.WifiSettings:
			return DoActivityIntent(_wifiSettingsIntentNames, open);
		case SystemDialog.SoundSettings:
			return DoActivityIntent("android.settings.SOUND_SETTINGS", open);
		case SystemDialog.DisplaySettings:
			return DoActivityIntent("android.settings.DISPLAY_SETTINGS", open);
		case SystemDialog.AboutDevice:
			return DoActivityIntent("android.settings.DEVICE_INFO_SETTINGS", open);
		case SystemDialog.TextToSpeechSettings:
			return DoActivityIntent("com.android.settings.TTS_SETTINGS", open);
		case SystemDialog.BatteryOptimisationSettings:
			// This settings screen is only offered from API 23.
			if (!Utils.ApiAtLeast(AndroidVersion.Android_6_Api_23_Marshmallow))
			{
				return false;
			}
			return DoActivityIntent("android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", open);
		default:
			if (open)
			{
				return base.OpenSystemDialog(whichDialog);
			}
			return base.SupportsOpenSystemDialog(whichDialog);
		}
	}

	/// <summary>
	/// When starting, returns true as soon as StartActivity does not throw. When probing, returns
	/// true only if an activity resolves. Any exception gives false.
	/// </summary>
	private bool DoActivityIntent(string action, bool start)
	{
		try
		{
			Android.Content.Intent intent = new Android.Content.Intent(action);
			if (start)
			{
				_context.StartActivity(intent);
				return true;
			}
			if (intent.ResolveActivity(_context.PackageManager) != null)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Same as the single-action form, but tries each action in order and stops at the first
	/// success; false only when every action fails.
	/// </summary>
	private bool DoActivityIntent(string[] actions, bool start)
	{
		foreach (string action in actions)
		{
			try
			{
				Android.Content.Intent intent = new Android.Content.Intent(action);
				if (start)
				{
					_context.StartActivity(intent);
					return true;
				}
				if (intent.ResolveActivity(_context.PackageManager) != null)
				{
					return true;
				}
			}
			catch
			{
			}
		}
		return false;
	}

	/// <summary>
	/// Below API 11 this reports support without checking the hardware; from then on it needs a
	/// vibrator that reports HasVibrator. Errors give false.
	/// </summary>
	public override bool SupportsVibrate
	{
		get
		{
			if (Utils.ApiLessThan(AndroidVersion.Android_3_Api_11_Honeycomb))
			{
				return true;
			}
			try
			{
				Vibrator vibrator = GetVibrator();
				if (vibrator != null && vibrator.HasVibrator)
				{
					return true;
				}
			}
			catch (System.Exception e)
			{
				XLog.Error(e);
			}
			return false;
		}
	}

	/// <summary>
	/// The array is an Android waveform pattern of alternating off and on durations that starts
	/// with an off period, for example {0, 200, 100, 200}; -1 means play it once with no repeat.
	/// The API level decides whether attributes are passed, a VibrationEffect is used, or the older
	/// pattern overload is called.
	/// </summary>
	public override void Vibrate(long[] milliseconds)
	{
		if (!XLog.Assert(milliseconds != null && milliseconds.Length != 0, "Vibrate", "Vibrate"))
		{
			return;
		}
		try
		{
			Vibrator vibrator = GetVibrator();
			if (vibrator != null)
			{
				if (Utils.ApiAtLeast(AndroidVersion.Android_13_Api_33_T))
				{
					VibrationAttributes attributes = VibrationAttributes.CreateForUsage(17);
					vibrator.Vibrate(VibrationEffect.CreateWaveform(milliseconds, -1), attributes);
				}
				else if (Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
				{
					vibrator.Vibrate(VibrationEffect.CreateWaveform(milliseconds, -1));
				}
				else
				{
					vibrator.Vibrate(milliseconds, -1);
				}
			}
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
	}

	/// <summary>
	/// From API 31 the default vibrator comes from the vibrator manager service; earlier it comes
	/// from the vibrator service. Returns null if the lookup throws.
	/// </summary>
	private Vibrator GetVibrator()
	{
		Vibrator result = null;
		try
		{
			if (Utils.ApiAtLeast(AndroidVersion.Android_12_Api_31_S))
			{
				result = ((VibratorManager)Context.GetSystemService("vibrator_manager")).DefaultVibrator;
			}
			else
			{
				result = (Vibrator)Context.GetSystemService("vibrator");
			}
		}
		catch (System.Exception x)
		{
			XLog.Error(x);
		}
		return result;
	}

	public override bool SupportsKeepScreenOn => true;

	/// <summary>
	/// Adds or clears the keep-screen-on window flag on the activity window; this is write-only and
	/// does nothing without an activity.
	/// </summary>
	public override bool KeepScreenOn
	{
		set
		{
			if (XLog.AssertNotNull(_activity, "_activity", "KeepScreenOn"))
			{
				if (value)
				{
					Android.Views.Window window = _activity.Window;
					WindowManagerFlags flags = WindowManagerFlags.KeepScreenOn;
					window.AddFlags(flags);
				}
				else
				{
					Android.Views.Window window2 = _activity.Window;
					WindowManagerFlags flags = WindowManagerFlags.KeepScreenOn;
					window2.ClearFlags(flags);
				}
			}
		}
	}

	public override bool SupportsHideSystemBars => true;

	/// <summary>
	/// Returns early if the value is unchanged, unless a reapply was requested. The field is
	/// updated before the window is checked, so a missing window still records the requested state.
	/// From API 30 the insets controller hides or shows status and navigation bars and window
	/// fitting is switched; older versions set the legacy system UI visibility flags.
	/// </summary>
	public override bool HideSystemBars
	{
		set
		{
			if (!XLog.AssertNotNull(_activity, "_activity", "ImmersiveFullScreen"))
			{
				return;
			}
			if (_reapplyImmersiveFullScreen)
			{
				_reapplyImmersiveFullScreen = false;
			}
			else if (_immersiveFullScreen == value)
			{
				return;
			}
			_immersiveFullScreen = value;
			Android.Views.Window window = _activity.Window;
			View decorView = window?.DecorView;
			if (window == null || decorView == null)
			{
				return;
			}
			if (_immersiveFullScreen)
			{
				if (Utils.ApiAtLeast(AndroidVersion.Android_11_Api_30_R))
				{
					window.SetDecorFitsSystemWindows(decorFitsSystemWindows: false);
					if (window.InsetsController != null)
					{
						window.InsetsController.SystemBarsBehavior = 2;
						window.InsetsController.Hide(WindowInsets.Type.StatusBars() | WindowInsets.Type.NavigationBars());
					}
					return;
				}
				SystemUiFlags flags = SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky;
				decorView.SystemUiVisibility = (StatusBarVisibility)flags;
			}
			else if (Utils.ApiAtLeast(AndroidVersion.Android_11_Api_30_R))
			{
				window.SetDecorFitsSystemWindows(decorFitsSystemWindows: true);
				if (window.InsetsController != null)
				{
					window.InsetsController.Show(WindowInsets.Type.StatusBars() | WindowInsets.Type.NavigationBars());
				}
			}
			else
			{
				decorView.SystemUiVisibility = StatusBarVisibility.Visible;
			}
		}
	}

	/// <summary>
	/// Sets the reapply flag so the unchanged stored value passes the equality check and its flags
	/// are set again on the window.
	/// </summary>
	internal void RestoreImmersiveFullScreen()
	{
		_reapplyImmersiveFullScreen = true;
		HideSystemBars = _immersiveFullScreen;
	}

	/// <summary>
	/// True only when a store intent targeting the store package can be built; lookup failures give
	/// false.
	/// </summary>
	public override bool SupportsViewAppMarketPage
	{
		get
		{
			try
			{
				if (GetAppRatingIntent() != null)
				{
					return true;
				}
				return false;
			}
			catch (ActivityNotFoundException x)
			{
				XLog.Error(x);
				return false;
			}
		}
	}

	/// <summary>
	/// Opens the store app page first. If no store activity is found or it throws, it falls back to
	/// a view intent on the web details address.
	/// </summary>
	public override void ViewAppMarketPage()
	{
		try
		{
			Android.Content.Intent appRatingIntent = GetAppRatingIntent();
			if (appRatingIntent != null)
			{
				Context.StartActivity(appRatingIntent);
				return;
			}
		}
		catch (ActivityNotFoundException x)
		{
			XLog.Error(x);
		}
		try
		{
			Android.Content.Intent intent = RateIntentForUrl("http://play.google.com/store/apps/details");
			Context.StartActivity(intent);
		}
		catch (System.Exception x2)
		{
			XLog.Error(x2);
		}
	}

	/// <summary>
	/// Builds a view intent for url with the app's package as the id query, for example
	/// url?id=&lt;package&gt;. It adds NewDocument from API 21, or ClearWhenTaskReset before that.
	/// </summary>
	private Android.Content.Intent RateIntentForUrl(string url)
	{
		Android.Content.Intent intent = new Android.Content.Intent("android.intent.action.VIEW", Uri.Parse(string.Format("{0}?id={1}", url, Context.PackageName)));
		ActivityFlags flags = ActivityFlags.NoHistory | ActivityFlags.MultipleTask;
		if (Utils.ApiAtLeast(AndroidVersion.Android_5_Api_21_Lollipop))
		{
			flags |= ActivityFlags.NewDocument;
		}
		else
		{
			flags |= ActivityFlags.ClearWhenTaskReset;
		}
		intent.AddFlags(flags);
		return intent;
	}

	/// <summary>
	/// Queries activities for the market URI and, if one belongs to the com.android.vending
	/// package, pins the intent to that component. Returns the intent when such a match was found
	/// or when requirePlayStore is false; otherwise returns null.
	/// </summary>
	private Android.Content.Intent GetAppRatingIntent(bool requirePlayStore = true)
	{
		Android.Content.Intent intent = new Android.Content.Intent("android.intent.action.VIEW", Uri.Parse("market://details?id=" + Context.PackageName));
		bool found = false;
		IList<ResolveInfo> list;
		if (Utils.ApiAtLeast(AndroidVersion.Android_13_Api_33_T))
		{
			PackageManager.ResolveInfoFlags resolveInfoFlags = PackageManager.ResolveInfoFlags.Of(65536L);
			list = Context.PackageManager.QueryIntentActivities(intent, resolveInfoFlags);
		}
		else
		{
			list = Context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
		}
		foreach (ResolveInfo item in list)
		{
			if (item.ActivityInfo.ApplicationInfo.PackageName.Equals("com.android.vending"))
			{
				ActivityInfo activityInfo = item.ActivityInfo;
				ComponentName componentName = new ComponentName(activityInfo.ApplicationInfo.PackageName, activityInfo.Name);
				intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded);
				intent.SetComponent(componentName);
				found = true;
				break;
			}
		}
		if (!(!found && requirePlayStore))
		{
			return intent;
		}
		return null;
	}

	/// <summary>
	/// Parses the path as a URI and reports whether any activity can view it; parse or lookup
	/// errors give false.
	/// </summary>
	public override bool SupportsOpenWithDefaultApp(string fullFilePath)
	{
		try
		{
			return new Android.Content.Intent("android.intent.action.VIEW", Uri.Parse(fullFilePath)).ResolveActivity(Context.PackageManager) != null;
		}
		catch (System.Exception x)
		{
			XLog.Error(x);
			return false;
		}
	}

	public override void OpenWithDefaultApp(string fullFilePath)
	{
		Android.Content.Intent intent = new Android.Content.Intent("android.intent.action.VIEW", Uri.Parse(fullFilePath));
		Context.StartActivity(intent);
	}

	/// <summary>
	/// Returns null when the asset has no file descriptor; the caller owns the returned stream.
	/// </summary>
	public override System.IO.Stream OpenAssetStream(string assetName)
	{
		AssetFileDescriptor assetFileDescriptor = _androidResources.GetAssetFileDescriptor(assetName);
		if (assetFileDescriptor != null)
		{
			return assetFileDescriptor.CreateInputStream();
		}
		return null;
	}

	/// <summary>
	/// Stops any current player and takes audio focus before building a new player from the asset's
	/// descriptor, offset and length. Preparation is asynchronous and playback starts in the
	/// prepared callback. A missing asset throws inside the try and is only logged.
	/// </summary>
	public override void PlayAudioResource(string resourceName, bool looped)
	{
		try
		{
			StopAudio();
			AudioFocusStart();
			AssetFileDescriptor assetFileDescriptor = _androidResources.GetAssetFileDescriptor(resourceName);
			_player = new MediaPlayer();
			_player.SetDataSource(assetFileDescriptor.FileDescriptor, assetFileDescriptor.StartOffset, assetFileDescriptor.Length);
			MediaPlayerOnPreparedListener preparedListener = new MediaPlayerOnPreparedListener(delegate(MediaPlayer player)
			{
				try
				{
					player.Start();
				}
				catch (System.Exception x)
				{
					XLog.Error(x);
				}
			});
			_player.SetOnPreparedListener(preparedListener);
			_player.PrepareAsync();
		}
		catch (System.Exception x)
		{
			XLog.Error(x);
		}
	}

	/// <summary>
	/// Releases the player and schedules a delayed focus release. The field is cleared even if
	/// stopping throws, so the next call starts fresh.
	/// </summary>
	public override void StopAudio()
	{
		try
		{
			if (_player != null)
			{
				if (_player.IsPlaying)
				{
					_player.Stop();
				}
				_player.Reset();
				_player.Release();
				_player.Dispose();
				AudioFocusEndDelayed();
			}
		}
		catch (System.Exception e)
		{
			XLog.Error(e);
		}
		_player = null;
	}

	/// <summary>
	/// True when either form of focus request is stored; AudioFocusEndNow clears both.
	/// </summary>
	public bool HasAudioFocus()
	{
		return _audioFocusRequestClass != null || _audioFocusRequest.HasValue;
	}

	/// <summary>
	/// Does nothing unless the audio-focus tweak is on. It cancels any pending delayed release
	/// first, so back-to-back sounds keep focus. It then requests transient focus that allows
	/// ducking, using a request object from API 26 or a listener on older versions.
	/// </summary>
	public void AudioFocusStart()
	{
		if (!XPlatform.Tweaks.Android.UseAudioFocus)
		{
			return;
		}
		_delayedAbandonAudioFocus?.Cancel();
		if (_audioFocusRequestClass != null && _audioFocusRequest.HasValue)
		{
			return;
		}
		try
		{
			AudioManager audioManager = (AudioManager)Context.GetSystemService("audio");
			if (Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
			{
				AudioAttributes attributes = new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media).SetContentType(AudioContentType.Speech)
					.Build();
				_audioFocusRequestClass = new AudioFocusRequestClass.Builder(AudioFocus.GainTransientMayDuck).SetAudioAttributes(attributes).Build();
				audioManager.RequestAudioFocus(_audioFocusRequestClass);
			}
			else
			{
				if (_onAudioFocusChangeListener == null)
				{
					_onAudioFocusChangeListener = new OnAudioFocusChangeListener();
				}
				_audioFocusRequest = audioManager.RequestAudioFocus(_onAudioFocusChangeListener, Android.Media.Stream.Music, AudioFocus.GainTransientMayDuck);
			}
		}
		catch (System.Exception e)
		{
			XLog.Error(e);
		}
	}

	/// <summary>
	/// Cancels any pending release if focus is not held; otherwise starts or restarts a one-second
	/// timer that calls AudioFocusEndNow.
	/// </summary>
	public void AudioFocusEndDelayed()
	{
		if (!XPlatform.Tweaks.Android.UseAudioFocus)
		{
			return;
		}
		if (!HasAudioFocus())
		{
			_delayedAbandonAudioFocus?.Cancel();
			return;
		}
		if (_delayedAbandonAudioFocus == null)
		{
			Action finishAction = AudioFocusEndNow;
			_delayedAbandonAudioFocus = new XDelayedTask(finishAction, 1000, true);
		}
		_delayedAbandonAudioFocus.Start();
	}

	/// <summary>
	/// If audio or speech is still playing, it defers by rescheduling the delayed release instead
	/// of abandoning focus. Whatever the outcome of the abandon call, both stored requests are
	/// cleared in finally so HasAudioFocus becomes false.
	/// </summary>
	private void AudioFocusEndNow()
	{
		if (!XPlatform.Tweaks.Android.UseAudioFocus)
		{
			return;
		}
		if (!HasAudioFocus())
		{
			return;
		}
		if (IsPlayingAudio() || TextToSpeechAndroid.PlayingSpeech)
		{
			AudioFocusEndDelayed();
			return;
		}
		try
		{
			AudioManager audioManager = (AudioManager)Context.GetSystemService("audio");
			if (Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
			{
				audioManager.AbandonAudioFocusRequest(_audioFocusRequestClass);
			}
			else
			{
				if (!XLog.AssertNotNull(_onAudioFocusChangeListener, "_onAudioFocusChangeListener", "AudioFocusEndNow"))
				{
					_onAudioFocusChangeListener = new OnAudioFocusChangeListener();
				}
				_audioFocusRequest = audioManager.AbandonAudioFocus(_onAudioFocusChangeListener);
			}
		}
		catch (System.Exception e)
		{
			XLog.Error(e);
		}
		finally
		{
			_audioFocusRequestClass = null;
			_audioFocusRequest = null;
		}
	}

	/// <summary>
	/// Loads the sound lists once under a lock, with a second check inside the lock so concurrent
	/// first calls do not load twice; forceReload rebuilds them. The result merges the lists
	/// selected by the flags, removes duplicates and sorts them. A title listed under several types
	/// only belongs to the first type loaded (ringtone, then alarm, then notification), so
	/// filtering by a later type can omit it.
	/// </summary>
	public override List<string> GetSystemSoundNames(XSystemSoundType soundType = XSystemSoundType.All, bool forceReload = false)
	{
		try
		{
			if (!_systemSoundsLoaded || forceReload)
			{
				lock (this)
				{
					if (!_systemSoundsLoaded || forceReload)
					{
						_systemSoundUris = new Dictionary<string, string>();
						_systemSoundRingtoneNames = InitSounds(RingtoneType.Ringtone);
						_systemSoundAlarmNames = InitSounds(RingtoneType.Alarm);
						_systemSoundNotificationNames = InitSounds(RingtoneType.Notification);
						_systemSoundsLoaded = true;
					}
				}
			}
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		List<string> list = new List<string>();
		if ((soundType & XSystemSoundType.Alarm) == XSystemSoundType.Alarm && _systemSoundAlarmNames != null)
		{
			list.AddRange(_systemSoundAlarmNames);
		}
		if ((soundType & XSystemSoundType.Notification) == XSystemSoundType.Notification && _systemSoundNotificationNames != null)
		{
			list.AddRange(_systemSoundNotificationNames);
		}
		if ((soundType & XSystemSoundType.Ringtone) == XSystemSoundType.Ringtone && _systemSoundRingtoneNames != null)
		{
			list.AddRange(_systemSoundRingtoneNames);
		}
		list = new List<string>(list.Distinct());
		list.Sort();
		return list;
	}

	/// <summary>
	/// Reads the ringtone manager cursor for one type. The URI is column 2, then a slash, then the
	/// id in column 0, and the title comes from column 1. Titles already present in the shared map
	/// are skipped. Errors are logged, and whatever was read so far is returned.
	/// </summary>
	private List<string> InitSounds(RingtoneType ringtoneType)
	{
		List<string> list = new List<string>();
		try
		{
			RingtoneManager ringtoneManager = new RingtoneManager(Context);
			ringtoneManager.SetType(ringtoneType);
			ICursor cursor = ringtoneManager.Cursor;
			while (cursor.MoveToNext())
			{
				string id = cursor.GetString(0);
				string title = cursor.GetString(1);
				string uri = cursor.GetString(2) + "/" + id;
				if (!_systemSoundUris.ContainsKey(title))
				{
					_systemSoundUris[title] = uri;
					list.Add(title);
				}
			}
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		return list;
	}

	/// <summary>
	/// Off the UI thread it re-posts itself and returns true at once, before the name is checked.
	/// The preparing flag stays set until the posted call finishes, so IsPlayingAudio reports true
	/// in between. On the UI thread, it stops any current sound, looks up the URI, takes focus and
	/// plays the ringtone. A positive maxPlayTimeMillis arms a timer to stop it; zero or less plays
	/// until stopped.
	/// </summary>
	public override bool PlaySystemSound(string systemSoundName, int maxPlayTimeMillis, bool waitToComplete = false)
	{
		_preparingToPlaySystemSound = true;
		if (!XObject.OnUIThread)
		{
			Action action = delegate
			{
				PlaySystemSound(systemSoundName, maxPlayTimeMillis);
			};
			XObject.PostToUIThread(action);
			return true;
		}
		StopSystemSound();
		try
		{
			if (_timerStopSystemSound == null)
			{
				_timerStopSystemSound = new System.Timers.Timer();
				// The timer fires on a worker thread; StopSystemSound then re-posts itself to the
				// UI thread.
				_timerStopSystemSound.Elapsed += delegate
				{
					StopSystemSound();
				};
			}
			if (_systemSoundUris == null)
			{
				GetSystemSoundNames();
			}
			// Returns false for names not in the loaded map, including when loading failed and the
			// map is empty.
			if (!_systemSoundUris.ContainsKey(systemSoundName))
			{
				XLog.Error("Unknown sound name: '" + systemSoundName + "'");
				return false;
			}
			AudioFocusStart();
			_playingRingtone = RingtoneManager.GetRingtone(Context, Uri.Parse(_systemSoundUris[systemSoundName]));
			_playingRingtone.Play();
			if (maxPlayTimeMillis > 0)
			{
				_timerStopSystemSound.Interval = maxPlayTimeMillis;
				_timerStopSystemSound.Start();
			}
			return true;
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
			return false;
		}
		finally
		{
			_preparingToPlaySystemSound = false;
		}
	}

	/// <summary>
	/// Always runs on the UI thread, re-posting itself if needed. It stops the auto-stop timer,
	/// schedules a focus release if a ringtone was active, then stops and forgets the ringtone.
	/// </summary>
	public override void StopSystemSound()
	{
		if (!XObject.OnUIThread)
		{
			Action action = delegate
			{
				StopSystemSound();
			};
			XObject.PostToUIThread(action);
			return;
		}
		try
		{
			_timerStopSystemSound?.Stop();
		}
		catch (System.Exception e)
		{
			XLog.Error(e);
		}
		try
		{
			if (_playingRingtone != null)
			{
				AudioFocusEndDelayed();
			}
			_playingRingtone?.Stop();
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		_playingRingtone = null;
	}

	/// <summary>
	/// Counts a playing media player, a system sound still being prepared, or a playing ringtone as
	/// playing audio. Errors give false.
	/// </summary>
	public override bool IsPlayingAudio()
	{
		try
		{
			bool? playerPlaying = _player?.IsPlaying;
			if (playerPlaying.HasValue && playerPlaying == true)
			{
				return true;
			}
			if (_preparingToPlaySystemSound)
			{
				return true;
			}
			bool? ringtonePlaying = _playingRingtone?.IsPlaying;
			if (ringtonePlaying.HasValue && ringtonePlaying == true)
			{
				return true;
			}
		}
		catch (System.Exception e)
		{
			XLog.Error(e);
		}
		return false;
	}

	/// <summary>
	/// Every message is written under the tag XLibLog; Error and InternalError both map to the
	/// Android error level.
	/// </summary>
	public override void LogMessage(XLogLevel xLogLevel, string text)
	{
		if (ForceAllLoggingAsInfo)
		{
			Log.Info("XLibLog", text);
			return;
		}
		switch (xLogLevel)
		{
		case XLogLevel.Debug:
			Log.Debug("XLibLog", text);
			break;
		case XLogLevel.Info:
			Log.Info("XLibLog", text);
			break;
		case XLogLevel.Warning:
			Log.Warn("XLibLog", text);
			break;
		case XLogLevel.Error:
		case XLogLevel.InternalError:
			Log.Error("XLibLog", text);
			break;
		default:
			XLog.Error($"Unsupported Log Level: {xLogLevel}");
			break;
		}
	}

	public override string PlatformOS
	{
		get
		{
			if (!IsEmulator)
			{
				if (!IsChromebook)
				{
					return "Android";
				}
				return "Android (Chromebook)";
			}
			return "Android (Emulator)";
		}
	}

	/// <summary>
	/// Treats the goldfish and ranchu hardware names as an emulator.
	/// </summary>
	public static bool IsEmulator
	{
		get
		{
			if (!(Build.Hardware == "goldfish"))
			{
				return Build.Hardware == "ranchu";
			}
			return true;
		}
	}

	public static bool IsChromebook => Utils.IsChromebook();

	/// <summary>
	/// Reports only the SDK level, for example "API 33".
	/// </summary>
	public override string OSVersion
	{
		get
		{
			VersionCodes sdkInt = Build.VERSION.SdkInt;
			return $"API {(int)sdkInt}";
		}
	}

	public override string DeviceModel => Build.Manufacturer + " - " + Build.Model;

	/// <summary>
	/// Hides the keyboard using the focused view's window token. If nothing has focus, a new view
	/// is created to supply a token. This needs the context to be an Activity.
	/// </summary>
	public override void HideSoftKeyboard()
	{
		try
		{
			InputMethodManager inputMethodManager = (InputMethodManager)_context.GetSystemService("input_method");
			if (!XLog.Assert(_context is Activity, "HideSoftKeyboard", "HideSoftKeyboard"))
			{
				return;
			}
			View view = ((Android.App.Activity)_context).Window.CurrentFocus;
			if (view == null)
			{
				view = new View(_context);
			}
			inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
		}
		catch (System.Exception e)
		{
			XLog.Error(e);
		}
	}

	/// <summary>
	/// If the permission check throws, the permission is reported as granted.
	/// </summary>
	public override bool HasPermission(XPermission permission)
	{
		try
		{
			return ContextCompat.CheckSelfPermission(Context, PermissionString(permission)) == Permission.Granted;
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
			return true;
		}
	}

	/// <summary>
	/// Only one request is tracked at a time: a second call replaces the stored permissions and
	/// callback. Request code 0 is always used. Nothing happens without an activity.
	/// </summary>
	public override void RequestPermissions(XPermission[] permissions, Action<XPermission[], bool> onPermissionRequestComplete = null)
	{
		if (XLog.AssertNotNull(_activity, "_activity", "RequestPermissions"))
		{
			_requestPermissions = permissions;
			_onRequestFinished = onPermissionRequestComplete;
			ActivityCompat.RequestPermissions(_activity, PermissionStrings(permissions), 0);
		}
	}

	/// <summary>
	/// Expects the activity's permission result to be forwarded here. Only the first grant result
	/// decides the flag, and an empty result counts as denied. The stored request is cleared
	/// afterwards even if the callback throws.
	/// </summary>
	public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
	{
		try
		{
			bool granted = grantResults.Length != 0 && grantResults[0] == Permission.Granted;
			_onRequestFinished?.Invoke(_requestPermissions, granted);
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		_requestPermissions = null;
		_onRequestFinished = null;
	}

	public static string[] PermissionStrings(XPermission[] permissions)
	{
		List<string> list = new List<string>();
		foreach (XPermission permission in permissions)
		{
			list.Add(PermissionString(permission));
		}
		return list.ToArray();
	}

	/// <summary>
	/// From API 33, each media permission maps to its own permission; below that, all three map to
	/// READ_EXTERNAL_STORAGE. An unsupported value logs an internal error and returns an empty
	/// string.
	/// </summary>
	public static string PermissionString(XPermission permission)
	{
		switch (permission)
		{
		case XPermission.ReadExternalStorage:
			if (Utils.ApiAtLeast(AndroidVersion.Android_13_Api_33_T))
			{
				XLog.InternalError("*** ReadExternalStorage permission is obsolete since API 33 ***");
			}
			return "android.permission.READ_EXTERNAL_STORAGE";
		case XPermission.ReadMediaAudio:
			if (Utils.ApiAtLeast(AndroidVersion.Android_13_Api_33_T))
			{
				return "android.permission.READ_MEDIA_AUDIO";
			}
			return "android.permission.READ_EXTERNAL_STORAGE";
		case XPermission.ReadMediaImages:
			if (Utils.ApiAtLeast(AndroidVersion.Android_13_Api_33_T))
			{
				return "android.permission.READ_MEDIA_IMAGES";
			}
			return "android.permission.READ_EXTERNAL_STORAGE";
		case XPermission.ReadMediaVideo:
			if (Utils.ApiAtLeast(AndroidVersion.Android_13_Api_33_T))
			{
				return "android.permission.READ_MEDIA_VIDEO";
			}
			return "android.permission.READ_EXTERNAL_STORAGE";
		case XPermission.Notifications:
			return "android.permission.POST_NOTIFICATIONS";
		default:
			XLog.InternalError($"Unsupported permission: {permission}");
			return "";
		}
	}

	public override bool SupportsClipboard => true;

	public override Task SetClipboardTextAsync(string text)
	{
		try
		{
			Android.Content.ClipboardManager clipboardManager = Context.GetSystemService("clipboard") as Android.Content.ClipboardManager;
			if (clipboardManager == null)
			{
				XLog.Error("No Clipboard Service!");
			}
			else
			{
				clipboardManager.PrimaryClip = Android.Content.ClipData.NewPlainText("Text", text);
			}
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Wraps the fragment in a minimal HTML document with StartFragment and EndFragment markers and
	/// a charset taken from the UTF-8 encoding's web name. The plain text is stored alongside it as
	/// the clip's text form.
	/// </summary>
	public override Task SetClipboardHtmlAsync(string html, string plainText)
	{
		try
		{
			Android.Content.ClipboardManager clipboardManager = Context.GetSystemService("clipboard") as Android.Content.ClipboardManager;
			if (clipboardManager == null)
			{
				XLog.Error("No Clipboard Service!");
			}
			else
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				stringBuilder.AppendFormat("\r\n<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<html>\r\n<head>\r\n<meta http-equiv=Content-Type content=\"text/html; charset={0}\">\r\n</head>\r\n<body>\r\n<!--StartFragment-->\r\n", System.Text.Encoding.UTF8.WebName);
				stringBuilder.AppendLine(html);
				stringBuilder.Append("\r\n<!--EndFragment-->\r\n</body>\r\n</html>\r\n");
				string text = stringBuilder.ToString();
				clipboardManager.PrimaryClip = Android.Content.ClipData.NewHtmlText("HTML Text", plainText, text);
			}
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Saves the image as a PNG in a clipboard folder under private app storage and shares it
	/// through a FileProvider URI whose authority is the package name plus ".provider". The file
	/// work runs in Task.Run, so its exceptions surface through the returned task rather than the
	/// outer catch.
	/// </summary>
	public override Task SetClipboardImageAsync(XBitmap image)
	{
		try
		{
			Android.Content.ClipboardManager clipboardManager = Context.GetSystemService("clipboard") as Android.Content.ClipboardManager;
			if (clipboardManager == null)
			{
				XLog.Error("No Clipboard Service!");
			}
			else
			{
				return Task.Run(delegate
				{
					string path = System.IO.Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "clipboard_image.png");
					if (System.IO.File.Exists(path))
					{
						System.IO.File.Delete(path);
					}
					string text = System.IO.Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "clipboard");
					if (!System.IO.Directory.Exists(text))
					{
						System.IO.Directory.CreateDirectory(text);
					}
					string imagePath = System.IO.Path.Combine(text, "clipboard_image.png");
					if (System.IO.File.Exists(imagePath))
					{
						System.IO.File.Delete(imagePath);
					}
					image.Save(imagePath, XImageFormat.Png);
					Uri uriForFile = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".provider", new Java.IO.File(imagePath));
					clipboardManager.PrimaryClip = Android.Content.ClipData.NewUri(Context.ContentResolver, "Image", uriForFile);
				});
			}
		}
		catch (System.Exception e2)
		{
			XLog.Error(e2);
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Created on first call and reused afterwards.
	/// </summary>
	public override XTextToSpeech GetTextToSpeech()
	{
		if (_textToSpeechAndroid == null)
		{
			_textToSpeechAndroid = new TextToSpeechAndroid();
		}
		return _textToSpeechAndroid;
	}

	/// <summary>
	/// Only the filters are passed to the picker; the title argument is not used.
	/// </summary>
	public override async Task<XFileData> PickFile(string[] filters = null, string title = null)
	{
		return await FilePickerImplementation.GetInstance(_context).PickFile(filters);
	}

	/// <summary>
	/// Only the suggested name and filter are passed on; title and returnBase64Data do not affect
	/// the result.
	/// </summary>
	public override async Task<XFileData> PickFileForSaving(string suggestedFileName, string filter, string title = null, bool returnBase64Data = false)
	{
		return await FilePickerImplementation.GetInstance(_context).PickFileForSaving(suggestedFileName, filter);
	}
}
