// Stand-in for Android.App of Mono.Android: the application context and the folders the host
// sets, Activity with plain virtual lifecycle methods that the host (or StartActivity) runs,
// Service, dialogs that keep what is set on them (a dismissed one runs its dismiss listener from
// the UI thread's queue), and notifications that are only recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool NoHistory { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public ForegroundService ForegroundServiceType { get; set; }
	}

	public class Application : Context
	{
		private static readonly Application _context = new Application();

		/// <summary>
		/// The application's context.
		/// </summary>
		public static Context Context => _context;

		/// <summary>
		/// Set by the host: the app's private data folder, holding files/, cache/, shared_prefs/.
		/// </summary>
		public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "android-stand-in");

		/// <summary>
		/// Set by the host: the folder whose files are the app's packaged assets (none when null).
		/// </summary>
		public static string AssetsDirectory { get; set; }

		/// <summary>
		/// Set by the host: the app's package name.
		/// </summary>
		public static string HostPackageName { get; set; } = "app";
	}

	public class Activity : Context
	{
		private enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

		private static readonly List<Activity> _running = new List<Activity>();

		private State _state = State.New;

		public Activity()
		{
			Window = new Window(this);
		}

		/// <summary>
		/// Activities created and not yet destroyed, oldest first.
		/// </summary>
		public static IReadOnlyList<Activity> Running
		{
			get { lock (_running) return _running.ToList(); }
		}

		public Window Window { get; }

		public Intent Intent { get; set; }

		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

		public bool IsFinishing { get; private set; }

		public bool IsDestroyed => _state == State.Destroyed;

		public void SetContentView(View view) => Window.SetContentView(view);

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper == null || Looper.MyLooper() == Looper.MainLooper)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		/// <summary>
		/// Starts the activity the intent names; one that sets a result hands it to OnActivityResult
		/// when it finishes, as the system's document picker does.
		/// </summary>
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Launch(this, intent, requestCode);
		}
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

		/// <summary>
		/// Back leaves the activity unless a subclass takes it.
		/// </summary>
		public virtual void OnBackPressed() => Finish();

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

		// The host's side of the lifecycle: each Perform* runs the matching virtual.

		public void PerformCreate(Bundle savedInstanceState)
		{
			lock (_running) _running.Add(this);
			_state = State.Created;
			OnCreate(savedInstanceState);
		}

		public void PerformStart()
		{
			_state = State.Started;
			OnStart();
		}

		/// <summary>
		/// Resumes, lays the window out at the screen's size and gives it focus.
		/// </summary>
		public void PerformResume()
		{
			_state = State.Resumed;
			OnResume();
			Window.PerformTraversal();
			OnWindowFocusChanged(true);
		}

		public void PerformPause()
		{
			if (_state != State.Resumed)
				return;
			OnWindowFocusChanged(false);
			_state = State.Paused;
			OnPause();
		}

		public void PerformStop()
		{
			if (_state != State.Paused && _state != State.Started)
				return;
			_state = State.Stopped;
			OnStop();
		}

		public void PerformDestroy()
		{
			if (_state == State.Destroyed || _state == State.New)
				return;
			PerformPause();
			PerformStop();
			_state = State.Destroyed;
			lock (_running) _running.Remove(this);
			OnDestroy();
		}

		internal bool IsResumed => _state == State.Resumed;

		/// <summary>
		/// Closes the activity: it is paused, stopped and destroyed from the UI thread's queue.
		/// </summary>
		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			RunLater(PerformDestroy);
		}

		internal static void RunLater(Action action)
		{
			if (Looper.MainLooper != null)
				new Handler(Looper.MainLooper).Post(action);
			else
				action();
		}

		/// <summary>
		/// Creates the activity class the intent names and runs its lifecycle (from the UI
		/// thread's queue when there is one). A single-task/top activity already running is reused
		/// and given the intent. The starting activity is paused, then stopped, and destroyed when it
		/// is declared NoHistory. An intent that one of the system's own activities answers goes
		/// there, and its result to the caller's OnActivityResult.
		/// </summary>
		internal static void Launch(Context from, Intent intent, int requestCode = -1)
		{
			if (SystemActivities.Answers(intent))
			{
				RunLater(() =>
				{
					Intent data = SystemActivities.Run(intent);
					if (requestCode >= 0 && from is Activity caller)
						caller.OnActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data);
				});
				return;
			}
			Type type = intent?.ComponentType;
			if (type == null || !typeof(Activity).IsAssignableFrom(type))
				throw new ActivityNotFoundException("No Activity found to handle " + (intent?.Action ?? "(null)"));
			RunLater(() =>
			{
				Activity caller = from as Activity;
				ActivityAttribute attribute = type.GetCustomAttribute<ActivityAttribute>();
				Activity existing = Running.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
				bool reuse = existing != null && attribute != null && attribute.LaunchMode != LaunchMode.Multiple;
				if (caller != null && caller != existing)
					caller.PerformPause();
				if (reuse)
				{
					existing.Intent = intent;
					existing.OnNewIntent(intent);
					if (existing._state == State.Stopped)
						existing.PerformStart();
					if (existing._state != State.Resumed)
						existing.PerformResume();
				}
				else
				{
					Activity activity = (Activity)Activator.CreateInstance(type);
					activity.Intent = intent;
					activity.PerformCreate(null);
					activity.PerformStart();
					activity.PerformResume();
				}
				if (caller != null && caller != existing)
				{
					caller.PerformStop();
					if (caller.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
						caller.Finish();
				}
			});
		}
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
	}

	[Flags]
	public enum StartCommandFlags
	{
		None = 0,
	}

	public abstract class Service : Context
	{
		private static readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service>();
		private static int _startId;

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnCreate() { }

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

		public virtual void OnDestroy() { }

		public Notification ForegroundNotification { get; private set; }

		public int ForegroundId { get; private set; }

		/// <summary>
		/// The notification is posted as the system would.
		/// </summary>
		public void StartForeground(int id, Notification notification)
		{
			ForegroundId = id;
			ForegroundNotification = notification;
			((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
		}

		public void StopSelf() => Halt(GetType());

		/// <summary>
		/// Creates the service class the intent names once, then hands it each start.
		/// </summary>
		internal static ComponentName Launch(Intent intent)
		{
			Type type = intent?.ComponentType;
			if (type == null || !typeof(Service).IsAssignableFrom(type))
				return null;
			Service service;
			bool created = false;
			lock (_running)
			{
				if (!_running.TryGetValue(type, out service))
				{
					_running[type] = service = (Service)Activator.CreateInstance(type);
					created = true;
				}
			}
			if (created)
				service.OnCreate();
			service.OnStartCommand(intent, StartCommandFlags.None, ++_startId);
			return new ComponentName(Application.HostPackageName, type.FullName);
		}

		internal static bool Halt(Intent intent) => intent?.ComponentType != null && Halt(intent.ComponentType);

		private static bool Halt(Type type)
		{
			Service service;
			lock (_running)
			{
				if (!_running.Remove(type, out service))
					return false;
			}
			if (service.ForegroundId != 0)
				((NotificationManager)service.GetSystemService(NotificationService)).Cancel(service.ForegroundId);
			service.OnDestroy();
			return true;
		}
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		private IDialogInterfaceOnDismissListener _onDismissListener;

		public Dialog(Context context)
		{
			Context = context;
			Window = new Window(context);
		}

		public Context Context { get; }

		public Window Window { get; }

		public bool IsShowing { get; private set; }

		public string Title { get; private set; }

		public bool Cancelable { get; private set; } = true;

		public bool CanceledOnTouchOutside { get; private set; } = true;

		public void SetTitle(string title) => Title = title;

		public bool RequestWindowFeature(int featureId) => true;

		public void SetCancelable(bool flag) => Cancelable = flag;

		public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

		public void SetContentView(View view) => Window.SetContentView(view);

		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _onDismissListener = listener;

		public virtual void Show() => IsShowing = true;

		public virtual void Hide() => IsShowing = false;

		/// <summary>
		/// Closes the dialog; as on Android, the dismiss listener runs from the UI thread's queue.
		/// </summary>
		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			IDialogInterfaceOnDismissListener listener = _onDismissListener;
			if (listener != null)
				Activity.RunLater(() => listener.OnDismiss(this));
		}

		public virtual void Cancel() => Dismiss();
	}

	public class AlertDialog : Dialog
	{
		protected AlertDialog(Context context) : base(context) { }

		public string Message { get; private set; }

		public View View { get; private set; }

		/// <summary>
		/// The button labels by DialogInterface "which" value (-1 positive, -2 negative, -3 neutral).
		/// </summary>
		public IReadOnlyDictionary<int, string> ButtonTexts => _buttons.ToDictionary(b => b.Key, b => b.Value.text);

		private readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> _buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

		/// <summary>
		/// Presses a button as the user would: its handler runs, then the dialog closes.
		/// </summary>
		public void PerformButtonClick(int which)
		{
			if (_buttons.TryGetValue(which, out var button))
				button.handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder
		{
			private readonly AlertDialog _dialog;

			public Builder(Context context) => _dialog = new AlertDialog(context);

			private static string Text(int resId) => resId == Android.Resource.String.Ok ? "OK" : resId == Android.Resource.String.Cancel ? "Cancel" : resId.ToString();

			public Builder SetMessage(string message) { _dialog.Message = message; return this; }
			public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
			public Builder SetView(View view) { _dialog.View = view; _dialog.SetContentView(view); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Text(textId), handler);
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Text(textId), handler);
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog._buttons[-1] = (text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog._buttons[-2] = (text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog._buttons[-3] = (text, handler); return this; }
			public AlertDialog Create() => _dialog;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		private readonly EventHandler<DateSetEventArgs> _callBack;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			_callBack = callBack;
			Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
		}

		public DateTime Date { get; private set; }

		/// <summary>
		/// Picks a date as the user would: the listener gets it and the dialog closes.
		/// </summary>
		public void PickDate(DateTime date)
		{
			Date = date;
			_callBack?.Invoke(this, new DateSetEventArgs(date));
			Dismiss();
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DateTime date) => Date = date;

			public DateTime Date { get; }
		}
	}

	public class Presentation : Dialog
	{
		public Presentation(Context outerContext, Display display) : base(outerContext) => Display = display;

		public Presentation(Context outerContext, Display display, int theme) : base(outerContext) => Display = display;

		public Display Display { get; }

		public virtual void OnDisplayRemoved() => Dismiss();
	}

	public enum NotificationBadgeIconType
	{
		None = 0,
		Small = 1,
		Large = 2,
	}

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
	}

	/// <summary>
	/// A notification keeps what its builder was given.
	/// </summary>
	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; private set; }
		public bool Ongoing { get; private set; }
		public int SmallIconId { get; private set; }
		public Android.Graphics.Drawables.Icon SmallIcon { get; private set; }
		public Android.Graphics.Bitmap LargeIcon { get; private set; }
		public NotificationBadgeIconType BadgeIconType { get; private set; }
		public int Color { get; private set; }
		public string ContentTitle { get; private set; }
		public string ContentText { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public class Builder
		{
			private readonly Notification _n = new Notification();

			public Builder(Context context) { }
			public Builder(Context context, string channelId) => _n.ChannelId = channelId;

			public Builder SetChannelId(string channelId) { _n.ChannelId = channelId; return this; }
			public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
			public Builder SetSmallIcon(int icon) { _n.SmallIconId = icon; return this; }
			public Builder SetSmallIcon(Android.Graphics.Drawables.Icon icon) { _n.SmallIcon = icon; return this; }
			public Builder SetLargeIcon(Android.Graphics.Bitmap b) { _n.LargeIcon = b; return this; }
			public Builder SetBadgeIconType(NotificationBadgeIconType icon) { _n.BadgeIconType = icon; return this; }
			public Builder SetColor(int argb) { _n.Color = argb; return this; }
			public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { _n.ContentText = text; return this; }
			public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
			public Notification Build() => _n;
		}
	}

	/// <summary>
	/// Keeps the posted notifications and the channels by id; nothing is shown.
	/// </summary>
	public class NotificationManager : Java.Lang.Object
	{
		private readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();
		private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

		public IReadOnlyDictionary<int, Notification> ActiveNotifications
		{
			get { lock (_active) return new Dictionary<int, Notification>(_active); }
		}

		public void Notify(int id, Notification notification)
		{
			lock (_active) _active[id] = notification;
		}

		public void Cancel(int id)
		{
			lock (_active) _active.Remove(id);
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (_channels) _channels[channel.Id] = channel;
		}

		public NotificationChannel GetNotificationChannel(string channelId)
		{
			lock (_channels) return _channels.TryGetValue(channelId, out var c) ? c : null;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x08000000,
		Immutable = 0x04000000,
	}

	public class PendingIntent : Java.Lang.Object
	{
		private PendingIntent(Intent intent) => Intent = intent;

		public Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
	}
}

namespace Android
{
	public static class Resource
	{
		public static class String
		{
			public const int Cancel = 17039360;
			public const int Ok = 17039370;
		}
	}
}
