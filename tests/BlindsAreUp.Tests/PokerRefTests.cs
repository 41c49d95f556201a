using Android.App;
using Android.Content;
using Android.OS;
using XLib;
using XLib.Extras.Ads;
using XLibAndroid.Extras.Ads;
using XPokerRef;
using XPokerRef.Models;
using Xunit;

namespace BlindsAreUp.Tests;

public class PokerRefTests
{
    // As the app's dictionary page sets it up (definitions and quotes off), then as the search
    // bar drives it: the typed text goes to SearchText and the entries shown follow.
    [Fact]
    public void DictionaryModelListsCategoriesAndFindsEntryBySearchText()
    {
        var model = new XDictionaryModel();
        model.EnableDefinitionsCategory = false;
        model.EnableQuotesCategory = false;

        Assert.Equal(
            [DictionaryCategory.All, DictionaryCategory.Abbreviation, DictionaryCategory.Nicknames, DictionaryCategory.PokerHands],
            model.Categories);

        model.SearchText = "slick";
        var entry = Assert.Single(model.Entries);
        Assert.Equal("Big Slick", entry.Term);
        Assert.Equal(DictionaryCategory.Nicknames, entry.Category);
    }

    // As the system starts the Poker Dictionary app's activity (`am start -n`): no error or
    // assertion is logged.
    [Fact]
    public void DictionaryAppStartsWithNoErrorLogged()
    {
        var errors = new List<string>();
        EventHandler<XLogEventArgs> onLog = (s, e) =>
        {
            if (e.LogLevel >= XLogLevel.Error && !e.Message.StartsWith("Resource not found"))
                lock (errors) errors.Add(e.Message.Split('\n')[0]);
        };
        XLog.LogEvent += onLog;
        // As in the app's own process, where no other app has registered an ads view type.
        XAdsView.CreateAdsViewMethod = null;
        Exception? error = null;
        object? nativeAdsView = null;
        var thread = new Thread(() =>
        {
            try
            {
                Looper.PrepareMainLooper();
                global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "PokerRefTests-" + Guid.NewGuid().ToString("N"));
                var ui = new Handler(Looper.MainLooper);
                var context = global::Android.App.Application.Context;
                ui.Post(() => context.StartActivity(new Intent(context, typeof(XPokerDictActivity))));
                ui.PostDelayed(() =>
                {
                    nativeAdsView = (XPlatform.Application as XPokerDictApplication)?.PokerDictAppView.AdsView.NativeView;
                    foreach (var activity in Activity.Running.Reverse().ToList())
                        activity.PerformDestroy();
                    Looper.MainLooper.Quit();
                }, 500);
                Looper.Loop();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        try
        {
            thread.Start();
            thread.Join();
        }
        finally
        {
            XLog.LogEvent -= onLog;
        }

        Assert.Null(error);
        Assert.Empty(errors);
        // The ads view is the platform's, as MainActivity registers it.
        Assert.IsType<AndroidAdsView>(nativeAdsView);
    }
}
