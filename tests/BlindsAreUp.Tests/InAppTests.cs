using Android.OS;
using BrameVan.BlindsAreUp;
using BrameVan.BlindsAreUp.Tests;
using XLib;
using XLib.Tests;
using XLibAndroid;
using Xunit;

namespace BlindsAreUp.Tests;

/// <summary>
/// Runs the app's own test classes (006 src/Tests) through XTestsBase.Run, on the app as
/// MainActivity starts it; a test fails when any check of its class fails.
/// </summary>
public class InAppTests
{
    static readonly object _startLock = new object();
    static bool _appStarted;

    /// <summary>
    /// Starts the Android platform and the app once, on a UI thread with the main looper, as the
    /// system does; SeatingTests reads the running app's seating model.
    /// </summary>
    static void StartApp()
    {
        lock (_startLock)
        {
            if (_appStarted)
                return;
            Exception? error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Looper.PrepareMainLooper();
                    global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "InAppTests-" + Guid.NewGuid().ToString("N"));
                    new BaseActivity().PerformCreate(null);
                    XPlatform.Application = new RalleDexApp();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("The app did not start", error);
            _appStarted = true;
        }
    }

    static void AssertAllPassed(XTestsBase tests)
    {
        Assert.True(tests.TotalMethodsRun > 0, "no test methods ran");
        Assert.Equal(0, tests.TotalFailures);
    }

    [Fact]
    public void LanguageTestsPass()
    {
        StartApp();
        XTestsBase.DeleteDatedLogFiles = false;
        var tests = new LanguageTests();
        tests.Run();
        AssertAllPassed(tests);
    }

    [Fact]
    public void SeatingTestsPass()
    {
        StartApp();
        XTestsBase.DeleteDatedLogFiles = false;
        var tests = new SeatingTests();
        tests.Run();
        AssertAllPassed(tests);
    }
}
