/*
 * Hosts a poker dictionary view whose model has EnableDefinitionsCategory and EnableQuotesCategory
 * set to false. The Sidebar and Back buttons built in InitButtonBarButtons are bound to the
 * dictionary model. The model's sidebar flag and selected category are in turn bound to
 * BlindsModel properties.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XPokerRef.Models;
using XPokerRef.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class PokerDictionaryPage : XPageBaseView
    {
        public PokerDictionaryPage(XPagesViewModel controlsViewModel)
            : base("PokerDictionaryPage", controlsViewModel)
        {
            DictionaryModel = new XDictionaryModel();
            DictionaryModel.EnableDefinitionsCategory = false;
            DictionaryModel.EnableQuotesCategory = false;

            // _btnSidebar and _btnBack are assigned only in InitButtonBarButtons, so that method
            // must have run before these bindings.
            _btnSidebar.BindToSource(nameof(_btnSidebar.Selected), DictionaryModel, nameof(DictionaryModel.ShowIndexSidebar));
            _btnBack.BindToSource(nameof(_btnBack.Visible), DictionaryModel, nameof(DictionaryModel.CanNavigateBack));
            // ShowIndexSidebar and SelectedCategory take their values from the matching
            // BlindsModel properties.
            DictionaryModel.BindToSource(nameof(DictionaryModel.ShowIndexSidebar), BlindsModel, nameof(BlindsModel.DictionaryShowIndexSidebar));
            DictionaryModel.BindToSource(nameof(DictionaryModel.SelectedCategory), BlindsModel, nameof(BlindsModel.DictionarySelectedCategory));

            _dictionaryView = new XDictionaryView(DictionaryModel);

            Title = "Poker Dictionary";
            ContentView = _dictionaryView;
        }

        protected override void InitButtonBarButtons()
        {
            //
            // Layout buttons:
            //
            //	Sidebar   Back   *   *
            //

            //
            // Sidebar Button
            //
            _btnSidebar = (XCustomButton)ButtonBar.AddButton("Sidebar");

            _btnSidebar.Click += (s, e) =>
            {
                // Toggling the model flag also updates the button's Selected state through the
                // constructor's binding.
                DictionaryModel.ShowIndexSidebar = !DictionaryModel.ShowIndexSidebar;
            };

            //
            // Back Button
            //
            _btnBack = (XCustomButton)ButtonBar.AddButton("");
            _btnBack.WidthFillParent = false;
            _btnBack.ImageDrawMethod = XIconDrawMethods.DrawIconLeftArrow;
            _btnBack.Padding = _btnBack.Padding.WithLeftSetTo(5).WithRightSetTo(8);
            // Keeps the button's slot in the bar while it is hidden because CanNavigateBack is
            // false.
            _btnBack.GoneWhenNotVisible = false;

            _btnBack.Click += (s, e) =>
            {
                DictionaryModel.UserNavigatesBack();
            };

            ButtonBar.SetCellAlignment(_btnBack, XContentAlignment.MiddleLeft);

            //
            // End Spaces: Allow Back button to slide to the right 
            //
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddEmptyButtonSpace();
        }
    }
}
