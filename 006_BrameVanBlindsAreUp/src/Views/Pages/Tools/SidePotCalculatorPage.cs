/*
 * Runs a side pot calculator page in which one SidePotCalculatorModel, owned by the page model,
 * feeds both the player entry view and the results view. The two views sit in a table layout whose
 * arrangement follows the private Orientation property: side by side in two equal columns when
 * vertical, or stacked in one column when not. OnSizeChanged recomputes Orientation from the view
 * rectangle while the page is shown, and the binding rebuilds the layout on each change. Layout is
 * suspended while the model reports an update in progress, and the model is reset on first
 * appearance and from the Reset button.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.Tools.SidePotCalculator;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public class SidePotCalculatorPage : XPageBaseView
    {
        private readonly SidePotCalculatorPageModel _pageModel = new SidePotCalculatorPageModel();
        private XTableLayoutView _pageLayout;
        private SidePotPlayersView _playerNamesAndBetSizes;
        private SidePotResultsView _sidePots;

        public SidePotCalculatorPage(XPageViewType pageViewType, XPagesViewModel vm)
            : base(pageViewType, vm)
        {
            Title = "Side Pot Calculator";

            // Both child views receive the same model instance, so bets entered in one view are
            // what the other view's results are computed from.
            _playerNamesAndBetSizes
                = new SidePotPlayersView(_pageModel.SidePotCalculatorModel);

            _sidePots = new SidePotResultsView(_pageModel.SidePotCalculatorModel)
            {
                BorderColor = Color.LightGray,
            };
            
            _pageLayout = new XTableLayoutView();
            // Only the player view is placed here; the results view is placed by
            // OnOrientationChanged, which BindAndRunNow runs straight away.
            _pageLayout.SetCellView(0, 0, _playerNamesAndBetSizes);

            ContentView = _pageLayout;

            BindAndRunNow("Orientation", OnOrientationChanged);

            // Layout stays suspended from UpdateStart until UpdateEnd, so the views are not
            // re-laid out for each change the model makes during one update.
            _pageModel.SidePotCalculatorModel.UpdateStart += () => SuspendLayout();
            _pageModel.SidePotCalculatorModel.UpdateEnd += () => ResumeLayout();
        }

        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddSmallButton("Reset", _pageModel.SidePotCalculatorModel.Reset);
            ButtonBar.AddEmptyButtonSpace();
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            base.OnFirstAppearanceBackgroundThread();
            
            // This override runs off the UI thread, so Reset is marshalled to the UI thread, and
            // the wait keeps the override from returning before the model has been reset.
            XObject.RunOnUIThreadAndWait(_pageModel.SidePotCalculatorModel.Reset);
        }

        protected override void OnUIEvent(XViewUIEventArgs a)
        {
            base.OnUIEvent(a);

            // A click anywhere except in a text editor hides the soft keyboard, so tapping outside
            // an entry field dismisses it.
            if (a.EventType == XViewUIEventType.Click
                && !(a.OriginatingView is XTextEditView))
            {
                XPlatform.Native.HideSoftKeyboard();
            }
        }

        public SidePotCalculatorPageModel SidePotCalculatorPageModel
        {
            get { return _pageModel; }
        }

        public bool ShowExplain
        {
            get
            {
                return _sidePots.ShowExplain;
            }
            set
            {
                _sidePots.ShowExplain = value;
            }
        }
        
        private XOrientation Orientation
        {
            // Vertical is the value used until a Set happens, and that is the arrangement the
            // constructor's first layout pass builds.
            get { return Get(XOrientation.Vertical); }
            set { Set(value); }
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // The orientation is only updated while the page is shown; size changes while it is
            // hidden leave the last arrangement in place.
            if (IsShown)
            {
                Orientation = ViewRect.Orientation(XOrientation.Horizontal);
            }
        }

        private void OnOrientationChanged()
        {
            SuspendLayout();

            if (Orientation == XOrientation.Vertical)
            {
                // The cell used by the other arrangement is cleared first, so the results view is
                // never placed in two cells at once.
                _pageLayout.SetCellView(1, 0, null);
                _pageLayout.SetCellView(0, 1, _sidePots);
                _pageLayout.SetColumnWidths(new float[] { 1.0f, 1.0f });
                _sidePots.Borders = new XThickness(1, 0, 0, 0);
                // Side by side, each pane scrolls on its own and the table does not scroll, so
                // both columns stay in view.
                _playerNamesAndBetSizes.EnableVerticalScrolling = true;
                _sidePots.EnableVerticalScrolling = true;
                _pageLayout.VerticalScrolling = false;
            }
            else
            {
                // Stacked, the results go to the second row under the players, and only the whole
                // table scrolls instead of each pane.
                _pageLayout.SetCellView(0, 1, null);
                _pageLayout.SetCellView(1, 0, _sidePots);
                _pageLayout.SetColumnWidths(new float[] { 1.0f, 0.0f });
                // The border moves to the edge of the results view that faces the player view in
                // the stacked arrangement.
                _sidePots.Borders = new XThickness(0, 1, 0, 0);
                _playerNamesAndBetSizes.EnableVerticalScrolling = false;
                _sidePots.EnableVerticalScrolling = false;
                _pageLayout.VerticalScrolling = true;
            }

            ResumeLayout();
        }
    }
}
