// Stand-in for Android.Content of Mono.Android: Context (file and cache folders under the folder
// the host sets in Android.App.Application.DataDirectory, system services), Intent,
// SharedPreferences kept in a file there and safe across threads, clipboard and dialog interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		MultipleTask = 0x08000000,
		NewTask = 0x10000000,
		ResetTaskIfNeeded = 0x00200000,
		ClearWhenTaskReset = 0x00080000,
		NewDocument = 0x00080000,
		GrantReadUriPermission = 0x00000001,
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string AudioService = "audio";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string DisplayService = "display";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string VibratorService = "vibrator";
		public const string VibratorManagerService = "vibrator_manager";

		private static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();

		/// <summary>
		/// Every context shares the one Resources here, whose GetIdentifier finds nothing; on
		/// Android a context returns its app's resources.
		/// </summary>
		public virtual Resources Resources => Resources.System;

		public virtual AssetManager Assets => Resources.Assets;

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public virtual string PackageName => Android.App.Application.HostPackageName;

		public virtual PackageManager PackageManager { get; } = new PackageManager();

		public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

		private static Java.IO.File Folder(params string[] parts)
		{
			string path = Path.Combine(new[] { Android.App.Application.DataDirectory }.Concat(parts).ToArray());
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public virtual Java.IO.File FilesDir => Folder("files");

		public virtual Java.IO.File CacheDir => Folder("cache");

		/// <summary>
		/// External storage is a folder under the private data folder here, never null; Android
		/// puts it on shared storage and gives null when unavailable.
		/// </summary>
		public virtual Java.IO.File GetExternalFilesDir(string type) => type == null ? Folder("external", "files") : Folder("external", "files", type);

		public virtual Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

		/// <summary>
		/// Saved as shared_prefs/&lt;name&gt;.json here, where Android writes an XML file; the mode
		/// is not read.
		/// </summary>
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(Folder("shared_prefs").Path, name);

		/// <summary>
		/// One instance of each service per process, as the system hands out.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (_services)
			{
				if (!_services.TryGetValue(name, out var service))
				{
					// Any name not listed, such as "window", gives null here, while Android
					// returns that system service.
					service = name switch
					{
						AudioService => new Android.Media.AudioManager(),
						ClipboardService => new ClipboardManager(),
						ConnectivityService => new Android.Net.ConnectivityManager(),
						DisplayService => new Android.Hardware.Display.DisplayManager(),
						InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
						NotificationService => new Android.App.NotificationManager(),
						PowerService => new Android.OS.PowerManager(),
						VibratorService => new Android.OS.Vibrator(),
						VibratorManagerService => new Android.OS.VibratorManager(),
						_ => null,
					};
					if (service != null)
						_services[name] = service;
				}
				return service;
			}
		}

		/// <summary>
		/// Starts the activity the intent names by its class; an intent naming only an action has no
		/// activity here, as on a device without that app, unless the system's own document picker or
		/// share sheet answers it (Android.App.SystemActivities).
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			// Intent flags such as NewTask are not read here, unlike on Android.
			Android.App.Activity.Launch(this, intent);
		}

		/// <summary>
		/// OnCreate and OnStartCommand run at once on the calling thread here; Android runs them
		/// later on the main thread.
		/// </summary>
		public virtual ComponentName StartService(Intent service) => Android.App.Service.Launch(service);

		/// <summary>
		/// Nothing requires StartForeground to follow, which Android enforces with a time limit.
		/// </summary>
		public virtual ComponentName StartForegroundService(Intent service) => Android.App.Service.Launch(service);

		public virtual bool StopService(Intent service) => Android.App.Service.Halt(service);
	}

	/// <summary>
	/// Opens "file:" and plain-path URIs as files, and a FileProvider's
	/// "content://&lt;authority&gt;/root/&lt;path&gt;" URIs as the file at that path.
	/// </summary>
	public class ContentResolver : Java.Lang.Object
	{
		private static string PathOf(Android.Net.Uri uri)
		{
			string s = uri.ToString();
			if (s.StartsWith("content://", StringComparison.Ordinal))
				return s.Substring(s.IndexOf("/root/", StringComparison.Ordinal) + 5);
			return s.StartsWith("file://", StringComparison.Ordinal) ? s.Substring(7) : s;
		}

		public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(PathOf(uri));

		public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(PathOf(uri));
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public string PackageName { get; }
		public string ClassName { get; }
	}

	public class Intent : Java.Lang.Object
	{
		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		/// <summary>
		/// Component stays null here, while Android sets it to this class's ComponentName.
		/// </summary>
		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
		}

		public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
		public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		/// <summary>
		/// The system's app chooser (share sheet) for the target intent.
		/// </summary>
		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraTitle, title);
			chooser.ChooserTarget = target;
			return chooser;
		}

		public Intent ChooserTarget { get; private set; }

		/// <summary>
		/// The Uri is kept as its string, so GetStringExtra reads it back; Android keeps a Uri
		/// there and GetStringExtra gives null.
		/// </summary>
		public Intent PutExtra(string name, Android.Net.Uri value) => PutExtra(name, value?.ToString());

		public string Action { get; }

		public string Type { get; private set; }

		public System.Collections.Generic.List<string> Categories { get; } = new System.Collections.Generic.List<string>();

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent AddCategory(string category)
		{
			Categories.Add(category);
			return this;
		}

		/// <summary>
		/// Arrays go to MultiExtras, apart from Extras, so GetStringExtra and Extras don't see
		/// them; Android keeps all extras in one bundle.
		/// </summary>
		public Intent PutExtra(string name, string[] value)
		{
			MultiExtras[name] = value;
			return this;
		}

		public System.Collections.Generic.Dictionary<string, string[]> MultiExtras { get; } = new System.Collections.Generic.Dictionary<string, string[]>();

		public Android.Net.Uri Data { get; }

		/// <summary>
		/// The activity or service class this intent starts, when it names one.
		/// </summary>
		public Type ComponentType { get; }

		public ComponentName Component { get; private set; }

		public ActivityFlags Flags { get; private set; }

		public Android.OS.Bundle Extras { get; private set; }

		public Intent PutExtra(string name, string value)
		{
			(Extras ??= new Android.OS.Bundle()).PutString(name, value);
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			(Extras ??= new Android.OS.Bundle()).PutInt(name, value);
			return this;
		}

		public string GetStringExtra(string name) => Extras?.Get(name) as string;

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent SetComponent(ComponentName component)
		{
			Component = component;
			return this;
		}

		/// <summary>
		/// Only intents naming an activity class resolve; Android also resolves actions that
		/// installed apps, such as its document picker, handle.
		/// </summary>
		public ComponentName ResolveActivity(PackageManager pm) =>
			ComponentType != null && typeof(Android.App.Activity).IsAssignableFrom(ComponentType)
				? new ComponentName(Android.App.Application.HostPackageName, ComponentType.FullName)
				: null;
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public interface ISharedPreferences
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		float GetFloat(string key, float defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}

	/// <summary>
	/// Preferences of one name, shared by every caller and saved as JSON in
	/// "shared_prefs/&lt;name&gt;.json" under the data folder. Reading a value as another type
	/// throws, as Android's ClassCastException does. As on Android, the preferences and their
	/// editors are safe to use from any thread.
	/// </summary>
	internal class SharedPreferences : ISharedPreferences
	{
		private static readonly Dictionary<string, SharedPreferences> _open = new Dictionary<string, SharedPreferences>();

		private readonly string _file;
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		private SharedPreferences(string file)
		{
			_file = file;
			if (!File.Exists(file))
				return;
			var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
			foreach (var kv in stored)
			{
				var inv = System.Globalization.CultureInfo.InvariantCulture;
				_values[kv.Key] = kv.Value[0] switch
				{
					"int" => int.Parse(kv.Value[1], inv),
					"long" => long.Parse(kv.Value[1], inv),
					"float" => float.Parse(kv.Value[1], inv),
					_ => (object)kv.Value[1],
				};
			}
		}

		public static SharedPreferences Open(string folder, string name)
		{
			string file = Path.Combine(folder, name + ".json");
			lock (_open)
			{
				if (!_open.TryGetValue(file, out var prefs))
					_open[file] = prefs = new SharedPreferences(file);
				return prefs;
			}
		}

		public IDictionary<string, object> All
		{
			get { lock (_values) return new Dictionary<string, object>(_values); }
		}

		public bool Contains(string key)
		{
			lock (_values) return _values.ContainsKey(key);
		}

		private T Read<T>(string key, T defValue)
		{
			lock (_values)
			{
				if (!_values.TryGetValue(key, out var v))
					return defValue;
				if (v is T t)
					return t;
				throw new InvalidCastException($"{v.GetType().Name} cannot be cast to {typeof(T).Name}");
			}
		}

		public int GetInt(string key, int defValue) => Read(key, defValue);
		public long GetLong(string key, long defValue) => Read(key, defValue);
		public float GetFloat(string key, float defValue) => Read(key, defValue);
		public string GetString(string key, string defValue) => Read(key, defValue);

		public ISharedPreferencesEditor Edit() => new Editor(this);

		private void Apply(Dictionary<string, object> puts, HashSet<string> removes)
		{
			lock (_values)
			{
				foreach (var key in removes)
					_values.Remove(key);
				foreach (var kv in puts)
				{
					if (kv.Value == null)
						_values.Remove(kv.Key);
					else
						_values[kv.Key] = kv.Value;
				}
				var inv = System.Globalization.CultureInfo.InvariantCulture;
				var stored = _values.ToDictionary(kv => kv.Key, kv => kv.Value switch
				{
					int i => new[] { "int", i.ToString(inv) },
					long l => new[] { "long", l.ToString(inv) },
					float f => new[] { "float", f.ToString("R", inv) },
					_ => new[] { "string", (string)kv.Value },
				});
				File.WriteAllText(_file, JsonSerializer.Serialize(stored));
			}
		}

		private class Editor : ISharedPreferencesEditor
		{
			private readonly SharedPreferences _prefs;
			private readonly Dictionary<string, object> _puts = new Dictionary<string, object>();
			private readonly HashSet<string> _removes = new HashSet<string>();

			public Editor(SharedPreferences prefs) => _prefs = prefs;

			private ISharedPreferencesEditor Put(string key, object value)
			{
				lock (_puts) _puts[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

			public ISharedPreferencesEditor Remove(string key)
			{
				lock (_puts)
				{
					_puts.Remove(key);
					_removes.Add(key);
				}
				return this;
			}

			public bool Commit()
			{
				lock (_puts)
				{
					_prefs.Apply(_puts, _removes);
					_puts.Clear();
					_removes.Clear();
				}
				return true;
			}

			/// <summary>
			/// Writes the file at once, like Commit; Android's Apply writes it in the background.
			/// </summary>
			public void Apply() => Commit();
		}
	}

	public class ClipData : Java.Lang.Object
	{
		public string Label { get; private set; }
		public string Text { get; private set; }
		public string HtmlText { get; private set; }
		public Android.Net.Uri Uri { get; private set; }

		public static ClipData NewPlainText(string label, string text) => new ClipData { Label = label, Text = text };
		public static ClipData NewHtmlText(string label, string text, string htmlText) => new ClipData { Label = label, Text = text, HtmlText = htmlText };
		public static ClipData NewUri(ContentResolver resolver, string label, Android.Net.Uri uri) => new ClipData { Label = label, Uri = uri };
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
	}

	public interface IDialogInterface
	{
		void Dismiss();
		void Cancel();
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;

		public int Which { get; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		MatchDefaultOnly = 0x10000,
	}

	[Flags]
	public enum ForegroundService
	{
		TypeMediaPlayback = 2,
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
	}

	public class ActivityInfo : Java.Lang.Object
	{
		public string Name { get; set; }
		public ApplicationInfo ApplicationInfo { get; set; }
	}

	public class ResolveInfo : Java.Lang.Object
	{
		public ActivityInfo ActivityInfo { get; set; }
	}

	/// <summary>
	/// No other apps are installed: queries for other apps' activities find none.
	/// </summary>
	public class PackageManager : Java.Lang.Object
	{
		/// <summary>
		/// The app's own activity classes are not listed either, while Android includes the app's
		/// matching activities.
		/// </summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();

		public IList<ResolveInfo> QueryIntentActivities(Intent intent, ResolveInfoFlags flags) => new List<ResolveInfo>();

		public sealed class ResolveInfoFlags : Java.Lang.Object
		{
			private ResolveInfoFlags(long value) => Value = value;

			public long Value { get; }

			public static ResolveInfoFlags Of(long value) => new ResolveInfoFlags(value);
		}
	}
}

namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public class Configuration : Java.Lang.Object
	{
		private readonly Android.Util.DisplayMetrics _metrics;

		public Configuration(Android.Util.DisplayMetrics metrics) => _metrics = metrics;

		/// <summary>
		/// Follows the screen's shape: wider than high is landscape.
		/// </summary>
		public Orientation Orientation => _metrics.WidthPixels > _metrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait;

		public int SmallestScreenWidthDp => (int)(Math.Min(_metrics.WidthPixels, _metrics.HeightPixels) / _metrics.Density);
	}

	public class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();

		public Resources()
		{
			Configuration = new Configuration(DisplayMetrics);
		}

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		public Configuration Configuration { get; }

		public AssetManager Assets { get; } = new AssetManager();

		/// <summary>
		/// No packaged resources: every lookup answers 0, Android's "not found".
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) => 0;
	}

	/// <summary>
	/// The app's assets are the files under Android.App.Application.AssetsDirectory.
	/// </summary>
	public class AssetManager : Java.Lang.Object
	{
		private static string Root => Android.App.Application.AssetsDirectory;

		public string[] List(string path)
		{
			if (Root == null)
				return new string[0];
			string dir = string.IsNullOrEmpty(path) ? Root : Path.Combine(Root, path);
			if (!Directory.Exists(dir))
				return new string[0];
			return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		public AssetFileDescriptor OpenFd(string fileName)
		{
			// Any existing file opens here; Android's OpenFd throws for an asset stored compressed
			// in the package.
			string file = Root == null ? fileName : Path.Combine(Root, fileName);
			if (!File.Exists(file))
				throw new FileNotFoundException(fileName);
			return new AssetFileDescriptor(file);
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		private readonly string _file;

		public AssetFileDescriptor(string file)
		{
			_file = file;
			FileDescriptor = new Java.IO.FileDescriptor(file);
		}

		public Java.IO.FileDescriptor FileDescriptor { get; }

		/// <summary>
		/// The offset is 0 since each asset is its own file; on Android it points inside the
		/// package file.
		/// </summary>
		public long StartOffset => 0;

		public long Length => new FileInfo(_file).Length;

		public Stream CreateInputStream() => File.OpenRead(_file);
	}
}
