/*
 * Shows the poker dictionary opened on its quotes category with the index sidebar hidden. A
 * centered "Loading..." text is shown first, and the dictionary view is built on the UI thread
 * after a 500 millisecond delay and then swapped in as the page content.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    using BrameVan.BlindsAreUp.ViewModels;
    using XLib;
    using XLib.Views;
    using XPokerRef.Models;
    using XPokerRef.Views;

    public class PokerQuotesPage : XPageBaseView
    {
        //Important! Never instanitate ANY XLayout controls on a background thread. 
        private XDictionaryModel _dictionaryModel;
        private XDictionaryView _dictionaryView;

        public PokerQuotesPage(XPageViewType pageType, XPagesViewModel pageModel) : base(pageType, pageModel)
        {
            _dictionaryModel = new XDictionaryModel();

            this.Title = "Poker Quotes";
            this.ContentView = new XTextView("Loading...") { TextAlign = XContentAlignment.MiddleCenter};

            // The model settings are applied before the view is created, so the view is built with
            // them already set.
            XObject.PostToUIThreadDelayed(()=> {
                _dictionaryModel.ShowIndexSidebar = false;
                _dictionaryModel.SelectedCategory = DictionaryCategory.Quotes;
                _dictionaryView = new XDictionaryView(_dictionaryModel);
                this.ContentView = _dictionaryView;
            }, 500);

        }
    }
}
