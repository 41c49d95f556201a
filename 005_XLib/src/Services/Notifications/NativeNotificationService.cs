using System.Drawing;
using XLib.Drawing;

namespace XLib.Services.Notifications
{
    /// <summary>
    /// A platform's ongoing notification that keeps the app running in the background and shows a
    /// title, text and icons.
    /// </summary>
    public abstract class NativeNotificationService
    {
        public virtual string ChannelName { get; set; }
        public virtual string ContentTitle { get; set; }
        public virtual string ContentText { get; set; }
        public virtual XBitmap AppIcon { get; set; }
        public virtual XBitmap ContentIcon { get; set; }
        public virtual Color IconColor { get; set; } = Color.Empty;

        public abstract bool IsRunning { get; }
        public abstract void Start();
        public abstract void Stop();
    }
}
