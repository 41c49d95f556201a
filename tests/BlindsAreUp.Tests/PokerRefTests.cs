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
}
