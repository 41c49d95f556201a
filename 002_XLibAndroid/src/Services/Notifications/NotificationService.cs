/*
 * Runs as an Android foreground service that keeps a long-running task of an
 * AndroidNotificationService alive behind an ongoing notification. The starting intent carries
 * NotificationId and ChannelId, and the id selects the owner in the static
 * OwnerNotificationServices table; the owner gets a back reference through
 * BoundNotificationService. OnStartCommand then takes a partial wake lock, builds the notification
 * from the owner's title, text, icons and color, enters the foreground and hands the owner a
 * cancellation token. OnDestroy releases the lock and cancels that token, while
 * UpdateNotificationContent reposts a rebuilt notification under the same id.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using System;
using System.Threading;
using XLib.Native.OSAndroid;
using XLib.Services;
using XLibAndroid.Native;
using XLib.Native;
using XLib;

namespace XLibAndroid.Services.Notifications
{
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeMediaPlayback)]
    public class NotificationService : Service
    {
        private CancellationTokenSource _cts;
        private PowerManager.WakeLock _wakeLockPower;
        private int _notificationId;
        private string _channelId;

        private AndroidNotificationService OwnerNotificationService;

        public override IBinder OnBind(Intent intent)
        {
            // Returning null refuses any bind request; the owner reaches this instance through
            // BoundNotificationService instead.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Android passes a null intent when it restarts a sticky service it had killed; with
            // no extras there is no owner to find, so the restart ends as not sticky.
            if(!XLog.AssertArgumentNotNull(intent, "intent", nameof(OnStartCommand)))
            {
                return StartCommandResult.NotSticky;
            }

            try
            {
                // A missing Extras bundle throws here and is caught below, ending the start as not
                // sticky.
                _notificationId = intent.Extras.GetInt("NotificationId");
                _channelId = intent.Extras.GetString("ChannelId");

                AndroidNotificationService.OwnerNotificationServices.TryGetValue(_notificationId, out OwnerNotificationService);

                if(!XLog.AssertNotNull(OwnerNotificationService, nameof(OwnerNotificationService), nameof(OnStartCommand)))
                {
                    return StartCommandResult.NotSticky;
                }

                OwnerNotificationService.BoundNotificationService = this;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);

                return StartCommandResult.NotSticky;
            }

            // Cancelled in OnDestroy, which is how the owner's long-running task learns the
            // service is going away.
            _cts = new CancellationTokenSource();

            Notification notification;

            try
            {
                var powerManager = GetSystemService(Context.PowerService) as PowerManager;

                // The tag carries the id, e.g. id 7 gives NotificationService-wakelock-7; a
                // failure to get the lock is only logged and the service still starts.
                _wakeLockPower = powerManager.NewWakeLock(WakeLockFlags.Partial,
                                                            "NotificationService-wakelock-"+_notificationId);

                _wakeLockPower.Acquire();
            }
            catch(Exception ex)
            {
                XLog.Error(ex);
            }

            try
            {
                notification = BuildNotification();
            }
            catch(Exception ex)
            {
                XLog.Error(ex);
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            try
            {
                // Uses the same id that UpdateNotificationContent passes to Notify, so later
                // updates replace this foreground notification rather than adding another.
                StartForeground(_notificationId, notification);
            }
            catch(Exception ex) 
            {
                XLog.Error(ex);
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            OwnerNotificationService?.DoStartLongRunningTask(_cts.Token);

            // Sticky asks Android to recreate the service if it is killed; that restart arrives
            // with a null intent, handled at the top.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            try
            {
                _wakeLockPower?.Release();
                _wakeLockPower?.Dispose();
                _wakeLockPower = null;
            }
            catch(Exception ex)
            {
                XLog.Error(ex);
            }

            OwnerNotificationService = null;

            try
            {
                if(_cts != null)
                {
                    _cts.Cancel();
                }
            }
            catch(Exception ex)
            {
                XLog.Error(ex);
            }

            base.OnDestroy();
        }

        public void UpdateNotificationContent()
        {
            try
            {
                // BuildNotification reads OwnerNotificationService, which OnDestroy clears, so a
                // call after destruction fails inside this try and is only logged.
                var n = BuildNotification();
                var notificationManager = AndroidPlatform.BaseActivity.GetSystemService(Context.NotificationService) as NotificationManager;

                notificationManager.Notify(_notificationId, n);
            }
            catch(Exception ex)
            {
                XLog.Error(ex);
            }
        }

        private Notification BuildNotification()
        {
            // Notification Builder.

            Notification.Builder notBuilder;

            // The O notifications demand a channel

            if(Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
            {
                notBuilder = new Notification.Builder(this, _channelId);
                notBuilder.SetChannelId(_channelId);
            }
            else
            {
                notBuilder = new Notification.Builder(this);
            }

            // Ongoing keeps the user from swiping the notification away while the task runs.
            notBuilder.SetOngoing(true);

            // The O notifications demand a small icon

            int smallIcon = Resources.GetIdentifier("icon", "drawable", PackageName);   // app main icon

            // Both icons are optional; a null icon or a native object that is not a Bitmap gives
            // null, which falls back to the resource icon or to no large icon.
            Bitmap bmpAppIcon = OwnerNotificationService.AppIcon?.NativeObject as Bitmap;
            Bitmap bmpContentIcon = OwnerNotificationService.ContentIcon?.NativeObject as Bitmap;

            if(bmpAppIcon != null && Utils.ApiAtLeast(AndroidVersion.Android_6_Api_23_Marshmallow))
            {
                var adaptIcon = Icon.CreateWithBitmap(bmpAppIcon);
                notBuilder.SetSmallIcon(adaptIcon);
            }
            else
            {
                notBuilder.SetSmallIcon(smallIcon);
            }

            // The LargeIcon in Android is Centered: cant figure out what mode allows us to fill, could be a NonAdaptive icon though.

            if(bmpContentIcon != null)
            {
                notBuilder.SetLargeIcon(bmpContentIcon);
            }

            if(Utils.ApiAtLeast(AndroidVersion.Android_8_Api_26_Oreo))
            {
                notBuilder.SetBadgeIconType(NotificationBadgeIconType.None); // this means no badge done by default
            }

            // Color.Empty means no tint was chosen; otherwise the color goes to Android as a
            // packed ARGB int.
            if(Utils.ApiAtLeast(AndroidVersion.Android_5_Api_21_Lollipop) && OwnerNotificationService.IconColor != System.Drawing.Color.Empty)
            {
                notBuilder.SetColor(OwnerNotificationService.IconColor.ToArgb());
            }

            notBuilder.SetContentTitle(OwnerNotificationService.ContentTitle);
            notBuilder.SetContentText(OwnerNotificationService.ContentText);

            var stackBuilderIntent = new Intent(this, AndroidPlatform.BaseActivity.GetType());
            var piFlags = PendingIntentFlags.UpdateCurrent;

            if(Utils.ApiAtLeast(AndroidVersion.Android_6_Api_23_Marshmallow))
            {
                // Newer Android versions require pending intents to state mutability;
                // UpdateCurrent with request code 0 reuses one pending intent across every
                // rebuild.
                piFlags |= PendingIntentFlags.Immutable;
            }

            var pendingIntent = PendingIntent.GetActivity(this, 0, stackBuilderIntent, piFlags);

            notBuilder.SetContentIntent(pendingIntent);

            return notBuilder.Build();
        }
    }
}
