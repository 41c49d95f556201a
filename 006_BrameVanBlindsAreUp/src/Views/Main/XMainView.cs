/*
 * Root view that arranges the blinds display, the current page and the AppNavBar in a table. In
 * vertical device orientation they are stacked as rows; otherwise they sit side by side as
 * columns; in full screen the blinds display is shown alone. UpdateLayout is the central step. It
 * runs from the constructor, from LayoutContent when the device orientation differs from the last
 * one laid out, when the pages view model's CurrentPage changes, and, posted to the UI thread,
 * when the model's FullScreen changes. Pages come from ViewCache keyed by CurrentPage.
 * ApplyCurrentView runs the outgoing and incoming page hooks and places the page in the middle
 * cell.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Commands;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Main.NavBar;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Main
{
    public partial class XMainView : XTableLayoutView
    {
        private XBlindsModel _blindsModel;
        private XPagesViewModel _pagesViewModel;
        private XBlindsDisplayView _blindsDisplayView;
        /// <summary>
        /// Page type the table was last built for; a change forces a full rebuild so the new page's
        /// weight is applied.
        /// </summary>
        private XPageViewType _showingPageType = XPageViewType.RunTourney;
        /// <summary>
        /// Stays null until the first non-full-screen layout, so LayoutContent keeps calling
        /// UpdateLayout until one succeeds.
        /// </summary>
        private XOrientation? _orientation;  // Layout is for this orientation.
        /// <summary>
        /// Set when the 1x1 full-screen table is built, so the next normal layout rebuilds all
        /// three cells.
        /// </summary>
        private bool _fullscreen;

        /// <summary>
        /// Invoked with the newly shown page in ApplyCurrentView, if set.
        /// </summary>
        private Action<XPageBaseView> CurrentPageChanged;
        public readonly XViewCache ViewCache;
        public readonly RunTourneyPage RunTourneyPage;
        public readonly AppNavBar AppNavBar;

        public override bool CanCancelUIEvent => true;

        public XBlindsModel BlindsModel => _blindsModel;
        public XPagesViewModel ControlsViewModel => _pagesViewModel;

        /// <summary>
        /// The view model must exist before ViewCache, which is built from it. RunTourneyPage is
        /// also the fallback page in CurrentControlsView. If ContentRect is still empty, the final
        /// UpdateLayout returns without setting _orientation, so a later LayoutContent call runs it
        /// again.
        /// </summary>
        public XMainView(XBlindsModel blindsModel) : base("MainView")
        {
            FillParent = true;
            BackColor = Theme.ControlsBackColor;

            _blindsModel = blindsModel;
            _pagesViewModel = new XPagesViewModel(_blindsModel);
            ViewCache = new XViewCache(_pagesViewModel);

            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _pagesViewModel.BlindsDisplayViewModel.PropertyChanged += _blindsDisplayViewModel_PropertyChanged;
            _pagesViewModel.PropertyChanged += _pagesViewModel_PropertyChanged;

            _blindsDisplayView = new XBlindsDisplayView(_pagesViewModel);
            RunTourneyPage = (RunTourneyPage)ViewCache.GetView(XPageViewType.RunTourney);
            AppNavBar = new AppNavBar();
            AppNavBar.BindToSource("SelectedTab", _pagesViewModel, "SelectedTab");

            _pagesViewModel.AppCommands.RunTourneyPage = RunTourneyPage;
            _pagesViewModel.AppCommands.AppNavBar = AppNavBar;

            UpdateLayout();
        }

        public bool NavigateBack() => _pagesViewModel.NavigateBack();

        /// <summary>
        /// The pages view model is saved under the key "_controlsViewModel".
        /// </summary>
        public override void SaveInstanceState(ISettings state, string propertyPrefix)
        {
            base.SaveInstanceState(state, propertyPrefix);
            base.SaveInstanceXObject(state, propertyPrefix, "_controlsViewModel", _pagesViewModel);
        }

        /// <summary>
        /// The view model is restored first so CurrentControlsView resolves the restored page. That
        /// page's state is then read under its Name before the base state.
        /// </summary>
        public override void RestoreInstanceState(ISettings state, string propertyPrefix)
        {
            base.RestoreInstanceXObject(state, propertyPrefix, "_controlsViewModel", _pagesViewModel);

            var view = CurrentControlsView;
            if (view != null)  // Null if Fullscreen.
                base.RestoreInstanceXObject(state, propertyPrefix, view.Name, view);
            base.RestoreInstanceState(state, propertyPrefix);
        }

        /// <summary>
        /// Rebuilds the table before measuring whenever the device has rotated since the last
        /// layout.
        /// </summary>
        protected override System.Drawing.Size LayoutContent(System.Drawing.Rectangle contentRect, bool measuringLayout)
        {
            if (!_orientation.HasValue || _orientation.Value != XPlatform.DeviceOrientation)
                UpdateLayout();

            return base.LayoutContent(contentRect, measuringLayout);
        }

        /// <summary>
        /// Returns early while ContentRect is empty. Full screen builds the 1x1 table; otherwise
        /// the table is rebuilt only when the page type changed, the orientation changed or full
        /// screen just ended, and in every other case only the middle cell is replaced.
        /// </summary>
        private void UpdateLayout()
        {
            if (ContentRect.IsEmpty)
                return;

            // When the parent is a RalleDexAppView, ForceHideAds is set true in full screen and
            // false otherwise.
            var mainView = Parent as RalleDexAppView;

            if (_blindsModel.FullScreen)
            {
                // Full screen never sets _orientation, so rotations keep reaching this method;
                // this check skips the rebuild when the 1x1 table is already in place.
                if (_blindsModel.FullScreen
                    && RowCount == 1
                    && ColumnCount == 1
                    && GetCellView(0, 0) == _blindsDisplayView
                    && GetRowHeight(0) == 100
                    && GetColumnWidth(0) == 100)
                {
                    return;
                }

                SuspendLayout("Layout = FullScreen");
                RowCount = 1;
                ColumnCount = 1;
                SetCellView(0, 0, _blindsDisplayView);
                SetRowHeight(0, 100);
                SetColumnWidth(0, 100);

                ResumeLayout("Layout = FullScreen");

                _fullscreen = true;

                if (mainView != null)
                    mainView.ForceHideAds = true;
                return;
            }

            if (mainView != null)
                mainView.ForceHideAds = false;

            var controlsViewType = ControlsViewModel.CurrentPage;
            bool isNewView = false;

            if (_showingPageType != controlsViewType)
            {
                _showingPageType = controlsViewType;
                isNewView = true;
            }

            if (!_orientation.HasValue || _orientation.Value != XPlatform.DeviceOrientation)
            {
                _orientation = XPlatform.DeviceOrientation;
                isNewView = true;
            }

            if (_fullscreen)
            {
                _fullscreen = false;
                isNewView = true;
            }

            SuspendLayout();
            int row, col;

            if (_orientation == XOrientation.Vertical)
            {
                // Example: a weight of 40 gives the display 60 and the page 40, and the nav bar
                // -1; a weight of -1 gives -2, -1, -1 instead.
                int rowlength = ViewCache.GetPortaitWeight(controlsViewType);
                SetLayoutPortrait(isNewView, rowlength, out row, out col);
            }
            else
            {
                int columnLength = ViewCache.GetLandscapeWeight(controlsViewType);
                SetLayoutLandscape(isNewView, columnLength, out row, out col);
            }

            // Runs on every non-full-screen pass, so a page change without a rebuild still swaps
            // the middle cell.
            ApplyCurrentView(row, col);
            ResumeLayout();
        }

        /// <summary>
        /// Hook exceptions are logged rather than thrown, so a failing page does not stop the
        /// switch.
        /// </summary>
        private void ApplyCurrentView(int row, int col)
        {
            var currentControlsView = CurrentControlsView;
            if (!XLog.AssertNotNull(currentControlsView, nameof(CurrentControlsView), "ApplyCurrentView"))
                return;

            // Save the old view.
            var oldPageView = _pagesViewModel.CurrentView as XPageBaseView;
            if (oldPageView != null
                && oldPageView != currentControlsView)
            {
                try
                {
                    // Save page settings.
                    oldPageView.OnDisappearing();
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
            }

            _pagesViewModel.CurrentView = currentControlsView;

            // Apply the new view.
            if (_pagesViewModel.CurrentView is XPageBaseView newPageView
                && newPageView != oldPageView)
            {
                try
                {
                    newPageView.PageParams = this.ControlsViewModel.PageParams;
                    newPageView.OnAppearing();
                    newPageView.CheckFirstAppearance();

                    CurrentPageChanged?.Invoke(newPageView);
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
                finally
                {
                    // PageParams are visible to the page only during its appearance hooks and are
                    // cleared even if a hook throws.
                    newPageView.PageParams = null;
                }
            }

            // Mark the row and column we will put the appropriate control into.
            SetCellView(row, col, currentControlsView);

            // Focus the current view.
            if (currentControlsView != null && !_blindsModel.FullScreen)
                currentControlsView.Focus();
        }

        /// <summary>
        /// Rows are display, page and nav bar, with the nav bar laid out horizontally; the page
        /// cell is row 1, column 0.
        /// </summary>
        private void SetLayoutPortrait(bool isNewView, int rowLength, out int row, out int col)
        {
            if (isNewView)
            {
                RowCount = 3;
                ColumnCount = 1;
                AppNavBar.Orientation = XOrientation.Horizontal;

                SetCellView(0, 0, _blindsDisplayView);
                SetCellView(1, 0, null);  // This changes depending on the menu control displayed.
                SetCellView(2, 0, AppNavBar);

                if (rowLength == -1)
                {
                    SetRowHeight(0, -2);
                    SetRowHeight(1, -1);
                    SetRowHeight(2, -1);
                }
                else
                {
                    SetRowHeight(0, 100 - rowLength);
                    SetRowHeight(1, rowLength);
                    SetRowHeight(2, -1);
                }

                SetColumnWidth(0, 100);
            }

            row = 1;
            col = 0;
        }

        /// <summary>
        /// Columns are display, page and nav bar, with the nav bar vertical. Example: columnLength
        /// 35 gives widths 65, 35 and -1. The page cell is row 0, column 1.
        /// </summary>
        private void SetLayoutLandscape(bool isNewView, int columnLength, out int row, out int col)
        {
            if (isNewView)
            {
                RowCount = 1;
                ColumnCount = 3;
                AppNavBar.Orientation = XOrientation.Vertical;

                SetCellView(0, 0, _blindsDisplayView);
                SetCellView(0, 1, null);  // This changes depending on the menu control displayed.
                SetCellView(0, 2, AppNavBar);

                SetRowHeight(0, 100);
                SetColumnWidth(0, 100 - columnLength);
                SetColumnWidth(1, columnLength);
                SetColumnWidth(2, -1);
            }

            row = 0;
            col = 1;
        }

        /// <summary>
        /// An unknown page type is logged and replaced with RunTourneyPage.
        /// </summary>
        private XView CurrentControlsView
        {
            get
            {
                var view = ViewCache.GetView(ControlsViewModel.CurrentPage);

                if (view == null)
                {
                    XLog.InternalError($"XMainView.CurrentControlsView: '{ControlsViewModel.CurrentPage}'");

                    // Fallback
                    view = RunTourneyPage;
                }

                return view;
            }
        }

        /// <summary>
        /// System bars are hidden only when the platform supports it, the feature is enabled, full
        /// screen is on and the model asks for it. The relayout and refocus are posted to the UI
        /// thread.
        /// </summary>
        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_blindsModel.FullScreen))
            {
                if (XPlatform.Native.SupportsHideSystemBars)
                    XPlatform.Native.HideSystemBars = AppConfig.UserHasFeatureHideSystemBars
                        &&_blindsModel.FullScreen
                        && _blindsModel.HideSystemBarsInFullScreenMode;

                XObject.PostToUIThread(() =>
                    {
                        UpdateLayout();
                        if (CurrentControlsView != null && !_blindsModel.FullScreen)
                            CurrentControlsView.Focus();  // Need to restore focus after FullScreen has changed.
                    });
            }
        }

        private void _blindsDisplayViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only CurrentPage changes trigger a relayout.
        /// </summary>
        private void _pagesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
                UpdateLayout();
        }

        /// <summary>
        /// Does nothing when AppCommands.Instance is null.
        /// </summary>
        public void ProcessKey(XViewUIEventArgs a)
        {
            AppCommands.Instance?.ProcessKey(a);
        }
    }
}
