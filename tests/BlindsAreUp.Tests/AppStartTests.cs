using System.Drawing;
using Android.App;
using Android.Content;
using Android.OS;
using BrameVan.BlindsAreUp;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages;
using XLib;
using Xunit;
using SplashActivity = BlindsAreUp.Android.SplashActivity;
using MainActivity = BlindsAreUp.Android.MainActivity;

namespace BlindsAreUp.Tests;

public class AppStartTests
{
    /// <summary>
    /// Starts the app as the example host does: the launcher SplashActivity on the UI thread's
    /// looper, which starts MainActivity; checks once MainActivity is resumed, then closes it.
    /// </summary>
    [Fact]
    public void SplashStartsMainActivityWithTheAppOnTheRunTourneyPage()
    {
        Type[] running = null;
        object application = null;
        Rectangle appViewRect = Rectangle.Empty;
        XPageViewType currentPage = default;
        object currentView = null;
        Exception error = null;

        var thread = new Thread(() =>
        {
            try
            {
                Looper.PrepareMainLooper();
                global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "AppStartTests-" + Guid.NewGuid().ToString("N"));
                var ui = new Handler(Looper.MainLooper);
                var context = global::Android.App.Application.Context;
                ui.Post(() => context.StartActivity(new Intent(context, typeof(SplashActivity))));

                var deadline = DateTime.UtcNow.AddSeconds(20);
                void Check()
                {
                    bool started = Activity.Running.OfType<MainActivity>().Any() && !Activity.Running.OfType<SplashActivity>().Any();
                    if (!started && DateTime.UtcNow < deadline)
                    {
                        ui.PostDelayed(Check, 50);
                        return;
                    }
                    running = Activity.Running.Select(a => a.GetType()).ToArray();
                    application = XPlatform.Application;
                    if (application is RalleDexApp app)
                    {
                        appViewRect = app.AppView.ViewRect;
                        currentPage = app.MainAppView.ControlsViewModel.CurrentPage;
                        currentView = app.MainAppView.ControlsViewModel.CurrentView;
                    }
                    foreach (var activity in Activity.Running.Reverse().ToList())
                        activity.PerformDestroy();
                    Looper.MainLooper.Quit();
                }
                ui.PostDelayed(Check, 50);
                Looper.Loop();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        thread.Start();
        thread.Join();

        Assert.Null(error);
        // The splash has no history: once MainActivity shows, only MainActivity runs.
        Assert.Equal(new[] { typeof(MainActivity) }, running);
        Assert.IsType<RalleDexApp>(application);
        Assert.Equal(new Rectangle(0, 0, 1080, 1920), appViewRect);
        Assert.Equal(XPageViewType.RunTourney, currentPage);
        Assert.IsType<RunTourneyPage>(currentView);
    }
}
