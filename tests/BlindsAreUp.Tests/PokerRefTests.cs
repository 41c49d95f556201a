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
        // As in the app's own process, where no other app has registered an ads view type.
        XAdsView.CreateAdsViewMethod = null;
        object nativeAdsView = null;
        int step = 0;
        var errors = AppStartTests.RunAppLoggingErrors(_ =>
        {
            if (step++ == 0)
                return 500;
            nativeAdsView = (XPlatform.Application as XPokerDictApplication)?.PokerDictAppView.AdsView.NativeView;
            return -1;
        }, typeof(XPokerDictActivity));

        Assert.Empty(errors);
        // The ads view is the platform's, as MainActivity registers it.
        Assert.IsType<AndroidAdsView>(nativeAdsView);
    }
}
