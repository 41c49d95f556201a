/*
 * Shows the TDA rules view filling the page, with a scroll-to-top arrow in the button bar that is
 * visible only while the view is scrolled down. A binding on the view's ScrollY calls
 * OnScrollYChanged, which sets the arrow's visibility, and clicking the arrow scrolls the view
 * back to the top.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    using BrameVan.BlindsAreUp.ViewModels;
    using XLib;
    using XLib.Drawing;
    using XLib.Views;
    using XPokerRef.Views;

    public class PokerTdaRulesPage : XPageBaseView
    {
        private XPokerTdaRulesView _pokerTdaRulesView;
        private XCustomButton2 _btnTop;

        public PokerTdaRulesPage(XPageViewType pageType, XPagesViewModel pageModel) : base(pageType, pageModel)
        {
            this._pokerTdaRulesView = new XPokerTdaRulesView();
            this._pokerTdaRulesView.FillParent = true;

            this.Bind(this._pokerTdaRulesView, nameof(XPokerTdaRulesView.ScrollY), this.OnScrollYChanged);
            
            this.ContentView = this._pokerTdaRulesView;
        }

        protected override void InitButtonBarButtons()
        {
            this.ButtonBar.AddEmptySpace();
            this._btnTop = this.ButtonBar.AddImageButton(null, "outline_arrow_upward_black_36dp.png", this.OnPageToTop);
            this._btnTop.PaddingAll = 0;
            this._btnTop.ImagePadding = new XThickness(0);
            // Hidden when created; OnScrollYChanged shows it once ScrollY rises above zero.
            this._btnTop.Visible = false;
        }

        private void OnPageToTop()
        {
            this._pokerTdaRulesView.ScrollToTop();
        }
        private void OnScrollYChanged()
        {
            // The guard makes the handler do nothing while either the button or the rules view has
            // not yet been created.
            if(_btnTop != null && _pokerTdaRulesView != null)
            {
                this._btnTop.Visible = this._pokerTdaRulesView.ScrollY > 0;
            }
        }
    }
}
