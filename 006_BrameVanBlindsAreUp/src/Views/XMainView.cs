/*
 * Hosts the blinds display and the active controls panel in one table and rearranges them for full
 * screen, portrait or landscape. The constructor creates the display and controls view models,
 * plus a view cache keyed by controls-view type, and takes the main controls and payout calculator
 * views from that cache. On each layout pass, and when the model's FullScreen or the controls view
 * model's CurrentControlsView changes, UpdateLayout rebuilds the table, but only if its shape or
 * its controls cell no longer matches. The current controls view is resolved through the cache
 * with the main controls view as fallback, and its state is saved and restored together with both
 * view models.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Views.ToolViews;

// Main View of the Blinds timer.
namespace BrameVan.BlindsAreUp.Views
{
    // The XMainView is the main container of all views of the Blinds app. Depending on width and height, it
    // arranges the controls and timer view in a table.
    public partial class XMainView : XTableLayoutView
    {
        public XMainView(XBlindsModel blindsModel) : base("MainView")
        {
            // Paired with ResumeLayout at the end of the constructor.
            SuspendLayout();
            FillParent = true;
            DefaultCellAlignment = XTableCellAlignment.Center;
            BackColor = Theme.ControlsBackColor;

            _blindsModel = blindsModel;

            _blindsDisplayViewModel = new XBlindsDisplayViewModel(_blindsModel);
            _controlsViewModel = new XControlsViewModel(_blindsModel);
            // The cache is given the controls view model, so the views it creates share the same
            // model that drives navigation.
            _viewCache = new XViewCache(_controlsViewModel);

            // Subscribed before any view is fetched, so navigation changes made while views are
            // being built still reach the layout.
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsDisplayViewModel.PropertyChanged += _blindsDisplayViewModel_PropertyChanged;
            _controlsViewModel.PropertyChanged += _controlsViewModel_PropertyChanged;

            // The casts rely on the cache returning these concrete view types for these keys.
            _payoutCalculatorView = (XPayoutCalculatorView)_viewCache.GetView(XControlsViewType.PrizePayoutCalculator);
            _blindsDisplayView = new XBlindsDisplayView(_blindsDisplayViewModel, _controlsViewModel);
            _mainControlsView = (XMainControlsView)_viewCache.GetView(XControlsViewType.MainControls);

            ResumeLayout();
        }

        public XBlindsModel BlindsModel => _blindsModel;
        public XControlsViewModel ControlsViewModel => _controlsViewModel;

        #region app state save and restore

        public override void SaveInstanceState(ISettings state, string objectPath)
        {
            base.SaveInstanceState(state, objectPath);

            // these are XObjects, so we can use the helper methods
            SaveInstanceXObject(state, objectPath, nameof(_blindsDisplayViewModel), _blindsDisplayViewModel);
            // Saved before the controls view so the saved state holds the CurrentControlsView type
            // that decides which view to restore.
            SaveInstanceXObject(state, objectPath, nameof(_controlsViewModel), _controlsViewModel);

            var controlsView = CurrentControlsView;
            if (controlsView != null)
            {
                // Keyed by the view's Name, so the state is found again on restore when the same
                // controls view is current.
                SaveInstanceXObject(state, objectPath, controlsView.Name, controlsView);
            }
        }

        public override void RestoreInstanceState(ISettings state, string objectPath)
        {
            // The view models are restored first, so CurrentControlsView resolves to the view
            // chosen by the restored state; the base is restored last.
            RestoreInstanceXObject(state, objectPath, nameof(_blindsDisplayViewModel), _blindsDisplayViewModel);
            RestoreInstanceXObject(state, objectPath, nameof(_controlsViewModel), _controlsViewModel);

            var controlsView = CurrentControlsView;
            if (controlsView != null)
            {
                RestoreInstanceXObject(state, objectPath, controlsView.Name, controlsView);
            }
            base.RestoreInstanceState(state, objectPath);
        }

        #endregion

        #region overrides

        /// <summary>
        /// Runs on every layout pass; UpdateLayout returns early when nothing changed, so the table
        /// is rebuilt only after orientation, full screen or the controls view has changed.
        /// </summary>
        protected override System.Drawing.Size LayoutContent(System.Drawing.Rectangle layoutRect, bool measureOnly)
        {
            // before layout, update the layout
            UpdateLayout(layoutRect);

            // then call base implementation
            return base.LayoutContent(layoutRect, measureOnly);
        }

        #endregion
        #region updates

        // update the layout based on current orientation and what the current controls view is
        private void UpdateLayout() { UpdateLayout(ContentRect); }

        private void UpdateLayout(System.Drawing.Rectangle contentRect)
        {
            // An empty content area means there is nothing to arrange yet, so the table is left as
            // it is.
            if (ContentRect.IsEmpty) return;

            if (_blindsModel.FullScreen)
            {
                // optimization: avoid setting layout for each key press, which might trigger onmeasure on other views
                if (_blindsModel.FullScreen && RowCount == 1 && ColumnCount == 1
                    && GetCellView(0, 0) == _blindsDisplayView
                    && GetRowHeight(0) == 100 && GetColumnWidth(0) == 100)
                {
                    return;
                }

                // Full screen shows only the blinds display, filling the single cell at weight 100
                // in both directions.
                SuspendLayout("Layout = FullScreen");

                RowCount = 1;
                ColumnCount = 1;
                SetCellView(0, 0, _blindsDisplayView);
                SetRowHeight(0, 100);
                SetColumnWidth(0, 100);

                ResumeLayout("Layout = FullScreen");

                return;
            }

            // depending on width or height of the app, decide the layout
            var controlsView = CurrentControlsView;
            if (!XLog.AssertNotNull(controlsView, nameof(CurrentControlsView))) return;

            // Assigned on every non-full-screen pass, even when the table is not rebuilt.
            _controlsViewModel.CurrentView = controlsView;

            // Weights are percentages of 100 taken from the cache per controls-view type; a
            // portrait weight of 40 gives the display 60 and the controls 40.
            int portraitWeight = _viewCache.GetPortaitWeight(ControlsViewModel.CurrentControlsView);
            int landscapeWeight = _viewCache.GetLandscapeWeight(ControlsViewModel.CurrentControlsView);

            if (XPlatform.DeviceOrientation == XOrientation.Portrait)
            {
                // The table is rebuilt only when the row or column count, or the view in the
                // controls cell, differs; the weights are applied only during such a rebuild.
                if (RowCount != 2 || ColumnCount != 1 || GetCellView(1, 0) != controlsView)
                {
                    SuspendLayout("Layout = Portrait");

                    // set up the layout in portrait mode
                    RowCount = 2;
                    ColumnCount = 1;
                    SetCellView(0, 0, _blindsDisplayView);
                    SetCellView(1, 0, controlsView);
                    SetRowHeight(0, 100 - portraitWeight);
                    SetRowHeight(1, portraitWeight);
                    SetColumnWidth(0, 100);

                    ResumeLayout("Layout = Portrait");
                }
            }
            else
            {
                // check if main controls view is in right position
                if (RowCount != 1 || ColumnCount != 2 || GetCellView(0, 1) != controlsView)
                {
                    SuspendLayout("Layout = Landscape");

                    // set up the layout in landscape mode
                    RowCount = 1;
                    ColumnCount = 2;
                    SetCellView(0, 0, _blindsDisplayView);
                    SetCellView(0, 1, controlsView);
                    SetRowHeight(0, 100);
                    SetColumnWidth(0, 100 - landscapeWeight);
                    SetColumnWidth(1, landscapeWeight);

                    ResumeLayout("Layout = Landscape");
                }
            }
        }

        // cached controlsView for current controlsview type in layout
        private XView CurrentControlsView
        {
            // If the cache has no view for the current type, an internal error is logged and the
            // main controls view is used in its place.
            get
            {
                var controlsView = _viewCache.GetView(ControlsViewModel.CurrentControlsView);
                if (controlsView == null)
                {
                    XLog.InternalError("XMainView.CurrentControlsView: '{0}'", ControlsViewModel.CurrentControlsView);
                    controlsView = _mainControlsView;
                }

                return controlsView;
            }
        }

        // when blinds model changes relayout if necessary
        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // relayout if full screen changed
            if (e.PropertyName == "FullScreen")
            {
                // The layout is updated first, then the controls panel gets focus when leaving
                // full screen; for the main controls this also refreshes its level-length label.
                UpdateLayout();
                if (CurrentControlsView != null && !_blindsModel.FullScreen)
                {
                    CurrentControlsView.Focus();
                }
            }
        }

        private void _blindsDisplayViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        // when controls view model changes relayout if necessary
        private void _controlsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised when a controls view sets CurrentControlsView, such as the main controls
            // panel's schedule or settings buttons, so the new view replaces the old one in the
            // table and gets focus.
            if (e.PropertyName == "CurrentControlsView")
            {
                UpdateLayout();
                if (CurrentControlsView != null && !_blindsModel.FullScreen)
                {
                    CurrentControlsView.Focus();
                }
            }
        }

        #endregion
    }
}
