/*
 * Shows a 'Loading...' text, then after a delay of 500 swaps in a dictionary view set to the
 * PokerQuotes category with the index sidebar hidden.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;
using XPokerRef.Models;
using XPokerRef.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class PokerQuotesPage : XPageBaseView
    {
        public PokerQuotesPage(XPagesViewModel controlsViewModel)
            : base("PokerQuotesPage", controlsViewModel)
        {
            _dictionaryModel = new XDictionaryModel();

            Title = "Poker Quotes";
            ContentView = new XTextView("Loading...") { TextAlign = XContentAlignment.MiddleCenter };

            //
            // Delay a little so the "Loading..." is shown first.
            //
            PostToUIThreadDelayed(() =>
            {
                // The model is configured before the view is built from it.
                _dictionaryModel.ShowIndexSidebar = false;
                _dictionaryModel.SelectedCategory = DictionaryCategory.PokerQuotes;

                _dictionaryView = new XDictionaryView(_dictionaryModel);

                // Replacing ContentView removes the Loading text.
                ContentView = _dictionaryView;
            }, 500);
        }
    }
}
