using System;
using System.Drawing;
using System.ComponentModel;

using XLib;
using XLib.Views;
using XLib.Xml;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;
using BrameVan.BlindsAreUp.Views.Main.NavBar;


namespace BrameVan.BlindsAreUp.Views.Main
{
	public partial class XMainView : XTableLayoutView
	{
        /// <summary>
        /// The view cache and pages view model must exist before the run-tourney page is fetched
        /// and before the first layout.
        /// </summary>
        public XMainView(XBlindsModel blindsModel)
            : base("MainView")
        {
            _showingPageType = XPageViewType.RunTourney;
            
            FillParent = true;
            BackColor = Theme.ControlsBackColor;

            _blindsModel = blindsModel;
            _pagesViewModel = new XPagesViewModel(_blindsModel);
            ViewCache = new XViewCache(_pagesViewModel);

            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _pagesViewModel.BlindsDisplayViewModel.PropertyChanged += _blindsDisplayViewModel_PropertyChanged;
            _pagesViewModel.PropertyChanged += _pagesViewModel_PropertyChanged;

            _blindsDisplayView = new XBlindsDisplayView(_pagesViewModel.BlindsDisplayViewModel, _pagesViewModel);

            RunTourneyPage = (RunTourneyPage)ViewCache.GetView(XPageViewType.RunTourney);
            _appNavBar = new AppNavBar();
            _appNavBar.BindToSource("SelectedTab", _pagesViewModel, "SelectedTab");

            // If the content rectangle is still empty this does nothing, and the real layout
            // happens on the first layout pass instead.
            UpdateLayout();
        }

        public XPagesViewModel ControlsViewModel { get { return _pagesViewModel; } }

        public bool NavigateBack()
        {
            return _pagesViewModel.NavigateBack();
        }

        public override void SaveInstanceState(ISettings state, string objectPath)
        {
            base.SaveInstanceState(state, objectPath);
            SaveInstanceXObject(state, objectPath, "_controlsViewModel", _pagesViewModel);
        }

        public override void RestoreInstanceState(ISettings state, string objectPath)
        {
            // The pages view model is restored first, so the current controls view is looked up
            // for the restored page before its own state is restored.
            RestoreInstanceXObject(state, objectPath, "_controlsViewModel", _pagesViewModel);
            XView childController = CurrentControlsView;
            if(childController != null)
            {
                RestoreInstanceXObject(state, objectPath, childController.Name, childController);
            }

            base.RestoreInstanceState(state, objectPath);
        }

        protected override Size LayoutContent(Rectangle layoutRect, bool measureOnly)
        {
            // A change in device orientation rebuilds the grid before the base layout measures the
            // cells.
            if (!_orientation.HasValue || _orientation.Value != XPlatform.DeviceOrientation)
            {
                UpdateLayout();
            }
            
            return base.LayoutContent(layoutRect, measureOnly);
        }

        private void UpdateLayout()
        {
            if(ContentRect.IsEmpty)
            {
                return;
            }

            if(_blindsModel.FullScreen)
            {
                // The grid is left alone when it already shows only the display at full size, so
                // repeated calls do not rebuild it.
                if(_blindsModel.FullScreen && RowCount == 1 && ColumnCount == 1 
                    && GetCellView(0,0) == _blindsDisplayView
                    && GetRowHeight(0) == 100 && GetColumnWidth(0) == 100)
                {
                    // Already in full screen mode.
                    return;
                }

                else
                {
                    // Go into full screen mode!
                    SuspendLayout("Layout = FullScreen");
                    RowCount = 1;
                    ColumnCount = 1;
                    SetCellView(0, 0, _blindsDisplayView);
                    SetRowHeight(0, 100f);
                    SetColumnWidth(0, 100f);
                    ResumeLayout("Layout = FullScreen");

                    // Remembers full-screen mode so that leaving it forces a full rebuild of the
                    // split layout.
                    _fullscreen = true;
                    return;
                }
            }
            else // !_blindsModel.FullScreen
            {
                XPageViewType controlsViewType = ControlsViewModel.CurrentPage;
                // A rebuild is forced when the page, orientation, or full-screen state changed;
                // otherwise only the page view is placed into the existing cell.
                bool mustReLayout = false;

                // Check if we need to layout the controls here.
                if (_showingPageType != controlsViewType)
                {
                    _showingPageType = controlsViewType;
                    mustReLayout = true;
                }

                // Check if we need to layout everything.
                if (!_orientation.HasValue || _orientation.Value != XPlatform.DeviceOrientation)
                {
                    _orientation = XPlatform.DeviceOrientation;
                    mustReLayout = true;
                }

                if (_fullscreen)
                {
                    _fullscreen = false;
                    mustReLayout = true;
                }

                SuspendLayout();

                // Layout: Top is the BlindsDisplayView, Bottom is the XControlsView.
                int rowContentView;
                int colContentView;
                // Any orientation other than portrait uses the landscape layout.
                if (_orientation == XOrientation.Portrait)
                {
                    int controlsViewPortraitWeight = ViewCache.GetPortaitWeight(controlsViewType);
                    SetLayoutPortrait(mustReLayout, controlsViewPortraitWeight, out rowContentView, out colContentView);
                }
                else // Landscape
                {
                    int controlsViewLandscapeWeight = ViewCache.GetLandscapeWeight(controlsViewType);
                    SetLayoutLandscape(mustReLayout, controlsViewLandscapeWeight, out rowContentView, out colContentView);
                }

                ApplyCurrentView(rowContentView, colContentView);

                ResumeLayout();
            }
        }

        private void ApplyCurrentView(int rowContentView, int colContentView)
        {
            // When the cache has no view for the page, the run-tourney page is used instead.
            XView controlContainerView = CurrentControlsView;
            if (!XLog.AssertNotNull(controlContainerView, "CurrentControlsView"))
            {
                return;
            }
            
            // Dispose of the content in the viewport view.
            XPageBaseView disappearingPageView = _pagesViewModel.CurrentView as XPageBaseView;
            // The outgoing page is told it is disappearing only when a different page replaces it;
            // errors are logged so the switch still happens.
            if(disappearingPageView != null && disappearingPageView != controlContainerView)
            {
                try
                {
                    disappearingPageView.OnDisappearing();
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
            }

            // Change content of the viewport view
            _pagesViewModel.CurrentView = controlContainerView;

            XPageBaseView appearingPageView = _pagesViewModel.CurrentView as XPageBaseView;
            // Appearing callbacks run only for a real page change, not for a re-layout of the same
            // page.
            if(appearingPageView != null && appearingPageView != disappearingPageView)
            {
                try
                {
                    appearingPageView.OnAppearing();
                    appearingPageView.CheckFirstAppearance();
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
            }

            SetCellView(rowContentView, colContentView, controlContainerView);

            // Give focus to the child controller in the viewport.
            if (controlContainerView != null && !_blindsModel.FullScreen)
            {
                controlContainerView.Focus();
            }
        }

        private void SetLayoutPortrait(bool needLayout, int controlsViewPortraitWeight, out int rowContentView, out int colContentView)
        {
            if (needLayout)
            {
                RowCount = 3;
                ColumnCount = 1;

                _appNavBar.Orientation = XOrientation.Horizontal;

                SetCellView(0, 0, _blindsDisplayView);
                // The middle cell is emptied here and filled with the current page by the caller.
                SetCellView(1, 0, null);
                SetCellView(2, 0, _appNavBar);

                // A weight of -1 means no set share: the display gets twice the relative height of
                // the controls row, and the nav bar row also gets a relative height of -1.
                // Otherwise, for example, a weight of 40 gives the display 60 and the controls 40.
                if (controlsViewPortraitWeight == -1)
                {
                    SetRowHeight(0, -2f);
                    SetRowHeight(1, -1f);
                    SetRowHeight(2, -1f);
                }
                else
                {
                    SetRowHeight(0, 100 - controlsViewPortraitWeight);
                    SetRowHeight(1, controlsViewPortraitWeight);
                    SetRowHeight(2, -1f);
                }

                SetColumnWidth(0, 100);
            }

            rowContentView = 1;
            colContentView = 0;
        }

        private void SetLayoutLandscape(bool needLayout, int controlsViewLandscapeWeight, out int rowContentView, out int colContentView)
        {
            if (needLayout)
            {
                RowCount = 1;
                ColumnCount = 3;

                _appNavBar.Orientation = XOrientation.Vertical;

                SetCellView(0, 0, _blindsDisplayView);
                SetCellView(0, 1, null);
                SetCellView(0, 2, _appNavBar);

                SetRowHeight(0, 100);
                // For example, a weight of 30 gives the display 70 and the controls 30, with the
                // nav bar column at -1.
                SetColumnWidth(0, 100 - controlsViewLandscapeWeight);
                SetColumnWidth(1, controlsViewLandscapeWeight);
                SetColumnWidth(2, -1f);
            }

            rowContentView = 0;
            colContentView = 1;
        }

        private XView CurrentControlsView
        {
            get
            {
                XView currentView = ViewCache.GetView(ControlsViewModel.CurrentPage);
                if(currentView == null)
                {
                    XLog.InternalError("XMainView.CurrentControlsView: '{0}'", ControlsViewModel.CurrentPage);
                    currentView = RunTourneyPage;
                }
                return currentView;
            }
        }
        
        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Immersive mode is only turned on when the platform supports it, the feature is
            // included, full screen is on, and hiding system bars is chosen.
            if (e.PropertyName == "FullScreen")
            {
                if(XPlatform.Native.SupportsImmersiveFullScreen)
                {
                    XPlatform.Native.ImmersiveFullScreen = AppConfig.UserHasFeatureImmersiveFullScreen && _blindsModel.FullScreen && _blindsModel.HideSystemBarsInFullScreenMode;
                }

                // The layout change is posted to the UI thread because the model may change from
                // another thread.
                XObject.PostToUIThread(() =>
                {
                    UpdateLayout();
                    if (CurrentControlsView != null && !_blindsModel.FullScreen)
                    {
                        CurrentControlsView.Focus();
                    }
                });
            }
        }

        private void _blindsDisplayViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void _pagesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
            {
                UpdateLayout();
            }
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            base.OnUIEvent(e);

            if(e.EventType == XViewUIEventType.Key)
            {
                // Ctrl+PageUp and Ctrl+PageDown move between tabs after the base class has handled
                // the event.
                if(e.Key == XKeys.Control.Combine(XKeys.PageUp))
                {
                    _appNavBar.SelectPreviousTab();
                    e.Handled = true;
                }
                else if(e.Key == XKeys.Control.Combine(XKeys.PageDown))
                {
                    _appNavBar.SelectNextTab();
                    e.Handled = true;
                }
            }
        }
    }
}
