using System.Drawing;
using Android.OS;
using XLib;
using XLib.Views;
using XLibAndroid;
using XLibAndroid.Native;
using Xunit;

namespace BlindsAreUp.Tests;

public class AndroidPlatformTests
{
    class LayoutTestApp : XApplication
    {
        public LayoutTestApp() : base("AndroidPlatformTests", "Android Platform Tests") { }
    }

    /// <summary>
    /// Runs the action on a new UI thread with the Android main looper, as the system starts an app.
    /// </summary>
    static void RunOnUIThread(Action action)
    {
        Exception? error = null;
        var thread = new Thread(() =>
        {
            try
            {
                Looper.PrepareMainLooper();
                action();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        thread.Start();
        thread.Join();
        if (error != null)
            throw new Exception("UI thread failed", error);
    }

    [Fact]
    public void BaseActivityLaysOutTheAppViewAndTextViewsMeasureTheirText()
    {
        Rectangle appViewRect = Rectangle.Empty, shortRect = Rectangle.Empty, longRect = Rectangle.Empty;
        bool platformIsAndroid = false;

        RunOnUIThread(() =>
        {
            global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "AndroidPlatformTests-" + Guid.NewGuid().ToString("N"));
            var activity = new BaseActivity();
            activity.PerformCreate(null);
            platformIsAndroid = XPlatform.Native is AndroidPlatform && XPlatform.IsAndroid;

            var shortText = new XTextView("Ante");
            var longText = new XTextView("Blinds are up: level 12");
            var column = new XLinearLayoutView(XOrientation.Vertical);
            column.Add(shortText);
            column.Add(longText);
            new LayoutTestApp().AppView = column;

            activity.PerformStart();
            activity.PerformResume();

            appViewRect = column.ViewRect;
            shortRect = shortText.ViewRect;
            longRect = longText.ViewRect;
            activity.PerformDestroy();
        });

        Assert.True(platformIsAndroid);
        // The app view fills the phone-sized window.
        Assert.Equal(new Rectangle(0, 0, 1080, 1920), appViewRect);
        // Both lines have the text's height; the longer text is wider and sits below the first.
        Assert.True(shortRect.Width > 0 && shortRect.Height > 0);
        Assert.Equal(shortRect.Height, longRect.Height);
        Assert.True(longRect.Width > shortRect.Width);
        Assert.Equal(shortRect.Bottom, longRect.Top);
    }
}
