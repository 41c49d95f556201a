using System.Drawing;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using BrameVan.BlindsAreUp;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Models;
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
    /// looper, with the packaged assets, which starts MainActivity. Once only MainActivity runs
    /// (or the <paramref name="activity"/> named instead, as `am start -n` does),
    /// <paramref name="step"/> is called on the UI thread until it returns a delay of -1; then the
    /// activities are closed.
    /// </summary>
    internal static void RunApp(Func<RalleDexApp, int> step, Type activity = null)
    {
        Exception error = null;
        var thread = new Thread(() =>
        {
            try
            {
                Looper.PrepareMainLooper();
                // Activities an earlier test left running would be taken for this run's own.
                CloseActivities();
                global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "AppStartTests-" + Guid.NewGuid().ToString("N"));
                global::Android.App.Application.AssetsDirectory = Path.Combine(AppContext.BaseDirectory, "Assets");
                var ui = new Handler(Looper.MainLooper);
                var context = global::Android.App.Application.Context;
                ui.Post(() => context.StartActivity(new Intent(context, activity ?? typeof(SplashActivity))));

                var deadline = DateTime.UtcNow.AddSeconds(20);
                int settled = 0;
                void Next()
                {
                    // The app has started once its first page shows and it has restored its settings,
                    // player database, tourney and seating (which keeps its loading flag to itself),
                    // as a user waits for it; that holds for 300 ms.
                    bool started = activity != null ? Activity.Running.Any(a => a.GetType() == activity)
                        : Activity.Running.OfType<MainActivity>().Any() && !Activity.Running.OfType<SplashActivity>().Any()
                          && XPlatform.Application is RalleDexApp { BlindsModel: var blinds } app && app.MainAppView?.ControlsViewModel.CurrentView != null
                          && !blinds.RestoringState && !blinds.PlayerDatabase.IsLoading && !blinds.GameStatus.IsLoading
                          && !(bool)typeof(SeatingModel).GetField("_loading", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(blinds.Seating);
                    settled = started ? settled + 1 : 0;
                    int delay = settled > 6 || DateTime.UtcNow >= deadline ? step(XPlatform.Application as RalleDexApp) : 50;
                    if (delay >= 0)
                    {
                        ui.PostDelayed(Next, delay);
                        return;
                    }
                    CloseActivities();
                    // The closed app's delayed saves finish here, before the next run points the
                    // data folder elsewhere.
                    ui.PostDelayed(Looper.MainLooper.Quit, 1000);
                }
                ui.PostDelayed(Next, 50);
                Looper.Loop();
            }
            catch (Exception ex)
            {
                error = ex;
                CloseActivities();
            }
        });
        thread.Start();
        thread.Join();
        Assert.Null(error);

        static void CloseActivities()
        {
            foreach (var running in Activity.Running.Reverse())
                running.PerformDestroy();
        }
    }

    /// <summary>
    /// Runs the app as <see cref="RunApp"/> does and returns the first line of each error or
    /// assertion logged meanwhile.
    /// </summary>
    internal static List<string> RunAppLoggingErrors(Func<RalleDexApp, int> step, Type activity = null)
    {
        var errors = new List<string>();
        EventHandler<XLogEventArgs> onLog = (s, e) =>
        {
            if (e.LogLevel >= XLogLevel.Error && !e.Message.StartsWith("Resource not found"))
                lock (errors) errors.Add(e.Message.Split('\n')[0]);
        };
        XLog.LogEvent += onLog;
        try
        {
            RunApp(step, activity);
        }
        finally
        {
            XLog.LogEvent -= onLog;
        }
        return errors;
    }

    /// <summary>
    /// Runs the app as <see cref="RunApp"/> does, with <paramref name="steps"/> as one flow on its
    /// UI thread, and returns the first line of each error or assertion logged meanwhile.
    /// </summary>
    internal static List<string> RunAppLoggingErrors(Func<RalleDexApp, Task> steps, Type activity = null)
    {
        Task run = null;
        var errors = RunAppLoggingErrors(app => (run ??= steps(app)).IsCompleted ? -1 : 50, activity);
        run.GetAwaiter().GetResult();
        return errors;
    }

    /// <summary>
    /// Waits, as a user watches the screen, until the condition holds (10 s at the most).
    /// </summary>
    internal static async Task Until(Func<bool> condition)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(10); !condition() && DateTime.UtcNow < deadline;)
            await Task.Delay(50);
    }

    [Fact]
    public void SplashStartsMainActivityWithTheAppOnTheRunTourneyPage()
    {
        Type[] running = null;
        RalleDexApp app = null;
        RunApp(started =>
        {
            running = Activity.Running.Select(a => a.GetType()).ToArray();
            app = started;
            return -1;
        });

        // The splash has no history: once MainActivity shows, only MainActivity runs.
        Assert.Equal(new[] { typeof(MainActivity) }, running);
        Assert.Same(app, XPlatform.Application);
        Assert.Equal(new Rectangle(0, 0, 1080, 1920), app.AppView.ViewRect);
        Assert.Equal(XPageViewType.RunTourney, app.MainAppView.ControlsViewModel.CurrentPage);
        Assert.IsType<RunTourneyPage>(app.MainAppView.ControlsViewModel.CurrentView);
    }

    [Fact]
    public void ClockCountsDownOnceStartedAndMovesToTheNextLevel()
    {
        int step = 0;
        string before = null, running = null, paused = null;
        int levelBefore = 0, levelAfter = 0;
        RunApp(app =>
        {
            var blinds = app.BlindsModel;
            switch (step++)
            {
                case 0:
                    before = blinds.CurrentTimeText;
                    levelBefore = blinds.CurrentLevel;
                    // The Run Tourney page's start button.
                    blinds.UserStartPause();
                    return 1600;
                case 1:
                    running = blinds.CurrentTimeText;
                    blinds.UserStartPause();
                    paused = blinds.Running ? "running" : "paused";
                    blinds.NextLevel();
                    levelAfter = blinds.CurrentLevel;
                    return -1;
            }
            return -1;
        });

        Assert.Equal("20:00", before);
        // About a second and a half has gone from the level's 20 minutes.
        Assert.Matches("^19:5[0-9]$", running);
        Assert.Equal("paused", paused);
        Assert.Equal(levelBefore + 1, levelAfter);
    }

    [Fact]
    public void SavedScheduleLoadsBackWithItsLevels()
    {
        // As the schedule manager saves a schedule to the app's storage and loads it back.
        XBlindSchedule saved = null, loaded = null;
        string errors = "";
        RunApp(app =>
        {
            saved = app.BlindsModel.BlindSchedule;
            saved.GetBlind(2).Ante = 25;
            var path = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "SavedScheduleTest.txt");
            File.WriteAllText(path, ScheduleOps.ScheduleToText(saved));
            loaded = ScheduleOps.ScheduleFromText(path, XCsvFile.Load(path, false).Lines, e => errors += e + "\n");
            return -1;
        });

        Assert.Equal("", errors);
        Assert.True(saved.BlindsCount > 5);
        Assert.Equal(saved.BlindsCount, loaded.BlindsCount);
        for (int level = 1; level <= saved.BlindsCount; level++)
        {
            XBlind a = saved.GetBlind(level), b = loaded.GetBlind(level);
            Assert.Equal((a.SmallBlind, a.BigBlind, a.Ante, a.LevelLength, a.BreakLength), (b.SmallBlind, b.BigBlind, b.Ante, b.LevelLength, b.BreakLength));
        }
        Assert.Equal(25, loaded.GetBlind(2).Ante);
    }

    /// <summary>
    /// Every page the app offers opens, as its navigation does, without an error logged. Left
    /// out: pages behind feature switches that are off (they are not registered), and the chip
    /// colour page, which edits the chip the chip set editor hands it.
    /// </summary>
    [Fact]
    public void EveryPageTheAppOffersOpensWithoutAnError()
    {
        var switchedOff = new List<XPageViewType> { XPageViewType.None, XPageViewType.ChipColours };
        if (!AppConfig.EnablePublishFeature)
            switchedOff.AddRange(new[] { XPageViewType.PublishLeague, XPageViewType.PublishDetails, XPageViewType.PublishPreview });
        if (!AppConfig.EnableWebServerFeature)
            switchedOff.AddRange(new[] { XPageViewType.TourneyServer, XPageViewType.RemoteControl, XPageViewType.RemoteDisplay });
        if (!AppConfig.EnablePokerStrategyTools)
            switchedOff.Add(XPageViewType.StartingHandsHeatmap);
        var pages = new Queue<XPageViewType>(Enum.GetValues<XPageViewType>().Except(switchedOff));

        var errors = new List<string>();
        var opened = new List<string>();
        EventHandler<XLogEventArgs> onLog = (s, e) =>
        {
            if (e.LogLevel == XLogLevel.Error && !e.Message.StartsWith("Resource not found"))
                lock (errors) errors.Add(e.Message.Split('\n')[0]);
        };
        XLog.LogEvent += onLog;
        try
        {
            XPageViewType? page = null;
            RunApp(app =>
            {
                if (page != null)
                {
                    var model = app.MainAppView.ControlsViewModel;
                    lock (errors)
                        opened.Add($"{page}: {(model.CurrentPage == page ? model.CurrentView?.GetType().Name : "not shown")} {string.Join(" | ", errors)}");
                    errors.Clear();
                }
                if (pages.Count == 0)
                    return -1;
                page = pages.Dequeue();
                app.MainAppView.ControlsViewModel.NavigateTo(page.Value);
                return 300;
            });
        }
        finally
        {
            XLog.LogEvent -= onLog;
        }

        // Each line reads "<page>: <view shown> <errors logged>": a view shown and no error.
        Assert.All(opened, line => Assert.Matches(@"^\w+: \w+ $", line));
    }
}
