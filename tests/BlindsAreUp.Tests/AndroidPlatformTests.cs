using System.Drawing;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Views;
using XLib;
using XLib.Views;
using XLibAndroid;
using XLibAndroid.Controls;
using XLibAndroid.Native;
using XLibAndroid.Native.Views;
using Xunit;
using MainActivity = BlindsAreUp.Android.MainActivity;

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

    /// <summary>
    /// The dialog's view is handed to a new native dialog each time it shows, and each close
    /// leaves no error behind.
    /// </summary>
    [Fact]
    public void QuickSetupOpensAndAppliesTwice()
    {
        var shown = new List<bool>();
        var errors = AppStartTests.RunAppLoggingErrors(async app =>
        {
            for (int time = 0; time < 2; time++)
            {
                // The Run Tourney page's Quick Setup button, then the dialog's OK.
                var dialog = app.MainAppView.ControlsViewModel.ShowQuickSetupDialog();
                await AppStartTests.Until(() => dialog.IsShowing);
                shown.Add(dialog.IsShowing);
                _ = dialog.SelectOkAndClose();
                await AppStartTests.Until(() => !dialog.IsShowing);
                await Task.Delay(500);
            }
        });

        Assert.Equal(new[] { true, true }, shown);
        Assert.Empty(errors);
    }

    /// <summary>
    /// A Yes/No question with a view of its own (or custom buttons) answers true for Yes and
    /// false for No.
    /// </summary>
    [Fact]
    public void YesNoDialogWithAViewAnswersTrueForYesAndFalseForNo()
    {
        var answers = new List<bool>();
        var errors = AppStartTests.RunAppLoggingErrors(async app =>
        {
            foreach (var button in new[] { "Yes", "No" })
            {
                var box = new XMessageBox { DialogView = new XTextView("Remove the sound?"), Buttons = XMessageBoxButtons.YesNo, CustomButtons = new[] { "Help" } };
                var answer = box.ShowAsync();
                AlertDialog dialog = null;
                await AppStartTests.Until(() => (dialog = (AlertDialog)typeof(AndroidMessageBox).GetField("_currentDialog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) != null);
                var tapped = ((XViewHostControl)dialog.View).XView.ChildViewWithText(button, true);
                tapped.Notify(new XViewUIEventArgs(tapped, XViewUIEventType.Click, XMouseButton.Left, Point.Empty));
                await AppStartTests.Until(() => answer.IsCompleted);
                answers.Add(await answer);
            }
        });

        Assert.Equal(new[] { true, false }, answers);
        Assert.Empty(errors);
    }

    [Fact]
    public void CtrlRightOnTheRunTourneyPageMovesToTheNextLevel()
    {
        int levelBefore = 0, levelAfter = 0;
        AppStartTests.RunApp(app =>
        {
            levelBefore = app.BlindsModel.CurrentLevel;
            // The keyboard's key press and release, as the system hands them to the activity.
            var activity = Activity.Running.OfType<MainActivity>().Single();
            activity.OnKeyDown(Keycode.DpadRight, new KeyEvent(KeyEventActions.Down, Keycode.DpadRight, 0, MetaKeyStates.CtrlOn));
            activity.OnKeyUp(Keycode.DpadRight, new KeyEvent(KeyEventActions.Up, Keycode.DpadRight, 0, MetaKeyStates.CtrlOn));
            levelAfter = app.BlindsModel.CurrentLevel;
            return -1;
        });

        Assert.Equal(levelBefore + 1, levelAfter);
    }
}
