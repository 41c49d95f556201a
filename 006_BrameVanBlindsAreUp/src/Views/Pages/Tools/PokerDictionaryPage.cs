/*
 * Hosts the shared poker dictionary view with its definitions and quotes categories turned off.
 * The sidebar button's Selected state and the back button's visibility follow the dictionary model
 * through bindings. The model's sidebar flag and selected category are bound to properties on the
 * blinds model, so those choices are held there. The button bar adds a Sidebar button that flips
 * ShowIndexSidebar and a back arrow that asks the model to navigate back.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    using BrameVan.BlindsAreUp.ViewModels;
    using XLib;
    using XLib.Drawing;
    using XLib.Views;
    using XPokerRef.Models;
    using XPokerRef.Views;

    public class PokerDictionaryPage : XPageBaseView
    {
        internal readonly XDictionaryModel DictionaryModel;
        private XDictionaryView _dictionaryView;
        private XCustomButton _btnSidebar;
        private XCustomButton2 _btnBack;

        public PokerDictionaryPage(XPageViewType pageType, XPagesViewModel pageModel) : base(pageType, pageModel)
        {
            this.DictionaryModel = new XDictionaryModel();
            this.DictionaryModel.EnableDefinitionsCategory = false;
            this.DictionaryModel.EnableQuotesCategory = false;
            _btnSidebar.BindToSource(nameof(_btnSidebar.Selected), this.DictionaryModel, nameof(XDictionaryModel.ShowIndexSidebar));
            _btnBack.BindToSource(nameof(_btnBack.Visible), this.DictionaryModel, nameof(XDictionaryModel.CanNavigateBack));

            this.DictionaryModel.BindToSource(nameof(this.DictionaryModel.ShowIndexSidebar), this.BlindsModel, "DictionaryShowIndexSidebar");
            this.DictionaryModel.BindToSource(nameof(this.DictionaryModel.SelectedCategory), this.BlindsModel, "DictionarySelectedCategory");

            this._dictionaryView = new XDictionaryView(this.DictionaryModel);

            this.Title = "Poker Dictionary";
            this.ContentView = this._dictionaryView;
        }
        protected override void InitButtonBarButtons()
        {
            this._btnSidebar = (XCustomButton)this.ButtonBar.AddButton("Sidebar");
            // Clicking only flips the model flag; the button's Selected look then follows through
            // its binding to ShowIndexSidebar.
            this._btnSidebar.Click += (s, e) => this.DictionaryModel.ShowIndexSidebar = !this.DictionaryModel.ShowIndexSidebar;

            this.ButtonBar.AddEmptyButtonSpace();

            this._btnBack = this.ButtonBar.AddImageButton(null, "outline_arrow_back_black_36dp.png");
            this._btnBack.PaddingAll = 0;
            this._btnBack.ImagePadding = new XThickness(0);
            // With GoneWhenNotVisible off, the hidden back button keeps its space, so the bar does
            // not shift when CanNavigateBack changes.
            this._btnBack.GoneWhenNotVisible = false;
            this._btnBack.Click += (s, e) => this.DictionaryModel.UserNavigatesBack();

            this.ButtonBar.AddEmptyButtonSpace();
        }
    }
}
