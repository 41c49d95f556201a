using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Android.App;
using Android.Content;
using XLib;
using XLib.Drawing;
using XLib.Native.OSAndroid;
using XLib.Services.Notifications;
using XLibAndroid.Native;

namespace XLibAndroid.Services.Notifications
{
	/// <summary>
	/// The app's ongoing notification: Start runs NotificationService in the foreground, which
	/// finds this owner by the notification id in its start intent. Content changes are pushed to
	/// the running service.
	/// </summary>
	public class AndroidNotificationService : NativeNotificationService
	{
		/// <summary>
		/// Owners by notification id, for the service to find its owner from its start intent.
		/// </summary>
		public static readonly Dictionary<int, AndroidNotificationService> OwnerNotificationServices = new Dictionary<int, AndroidNotificationService>();

		private static int _lastNotificationId = 1000;

		private readonly int _notificationId;

		private bool _isRunning;

		public AndroidNotificationService()
		{
			_notificationId = Interlocked.Increment(ref _lastNotificationId);
			lock (OwnerNotificationServices)
			{
				OwnerNotificationServices[_notificationId] = this;
			}
		}

		/// <summary>
		/// The running service, set by the service itself once it has started.
		/// </summary>
		public NotificationService BoundNotificationService { get; set; }

		public override bool IsRunning => _isRunning;

		private string ChannelId => ChannelName ?? XPlatform.AppShortName;

		public override void Start()
		{
			if (_isRunning)
			{
				return;
			}
			_isRunning = true;
			Context context = AndroidPlatform.AppContext;
			if (Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
			{
				// The service's notification names this channel, so it must exist first.
				NotificationManager manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
				manager?.CreateNotificationChannel(new NotificationChannel(ChannelId, ChannelName ?? ChannelId, NotificationImportance.Low));
			}
			Intent intent = new Intent(context, typeof(NotificationService));
			intent.PutExtra("NotificationId", _notificationId);
			intent.PutExtra("ChannelId", ChannelId);
			if (Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
			{
				context.StartForegroundService(intent);
			}
			else
			{
				context.StartService(intent);
			}
		}

		public override void Stop()
		{
			if (!_isRunning)
			{
				return;
			}
			_isRunning = false;
			Context context = AndroidPlatform.AppContext;
			context.StopService(new Intent(context, typeof(NotificationService)));
			BoundNotificationService = null;
		}

		/// <summary>
		/// Called by the service once it runs in the foreground. The token is cancelled when the
		/// service is destroyed, by Stop or by the system, and the notification then counts as
		/// stopped.
		/// </summary>
		public void DoStartLongRunningTask(CancellationToken cancellationToken)
		{
			cancellationToken.Register(delegate
			{
				_isRunning = false;
				BoundNotificationService = null;
			});
		}

		public override string ContentTitle
		{
			get => base.ContentTitle;
			set { base.ContentTitle = value; BoundNotificationService?.UpdateNotificationContent(); }
		}

		public override string ContentText
		{
			get => base.ContentText;
			set { base.ContentText = value; BoundNotificationService?.UpdateNotificationContent(); }
		}

		public override XBitmap AppIcon
		{
			get => base.AppIcon;
			set { base.AppIcon = value; BoundNotificationService?.UpdateNotificationContent(); }
		}

		public override XBitmap ContentIcon
		{
			get => base.ContentIcon;
			set { base.ContentIcon = value; BoundNotificationService?.UpdateNotificationContent(); }
		}

		public override Color IconColor
		{
			get => base.IconColor;
			set { base.IconColor = value; BoundNotificationService?.UpdateNotificationContent(); }
		}
	}
}
