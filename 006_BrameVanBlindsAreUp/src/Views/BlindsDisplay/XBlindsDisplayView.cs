/*
 * The root blinds display: one row holding the left sidebar, the main display and the right
 * sidebar. Column weights are recomputed from sidebar visibility, the configured sidebar widths
 * and the device orientation. This happens on blinds-model, sidebar-model and blind-list changes,
 * on sidebar Visible changes and on every ViewRect assignment. A background image is loaded off
 * the UI thread 50 ms after a change, swapped in on the UI thread, and the old bitmap is then
 * disposed. Clicks toggle full screen, and with swiping enabled, drags along the orientation's
 * axis enter or leave it.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;
using BrameVan.BlindsAreUp.Resources;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
    public partial class XBlindsDisplayView : XTableLayoutView
    {
        private XBlindsModel _blindsModel;
        private SidebarModel _sidebarModel;

        private SidebarManager _sidebarManager;
        private SidebarView _leftSidebarView;
        private SidebarView _rightSidebarView;

        private MainDisplayView _mainDisplayView;

        /// <summary>
        /// Indexed by the SidebarWidthType value, so valid indexes are 0 to 3. Vertical weights are
        /// larger at each index.
        /// </summary>
        private readonly Single[] SidebarDisplayWeightsHorizontal = new[] { 0.5f, 0.75f, 1.25f, 1.75f };
        private readonly Single[] SidebarDisplayWeightsVertical = new[] { 0.75f, 1.25f, 1.75f, 2.25f };



        public XBlindsDisplayView (XPagesViewModel viewModel) : base("#BlindsDisplayView")
        {
            _blindsModel = viewModel.BlindsDisplayViewModel.BlindsModel;
            _sidebarModel = _blindsModel.SidebarModel;

            FillParent = true;

            EnableDragEvents = true;

            // The manager gets this view as the parent whose layout it suspends during each
            // placement pass.
            _sidebarManager = new SidebarManager(viewModel, this);

            _leftSidebarView = _sidebarManager.CreateSidebarView(SidebarPosition.Left);
            _rightSidebarView = _sidebarManager.CreateSidebarView(SidebarPosition.Right);

            _mainDisplayView = new MainDisplayView(viewModel);

            //3 columns: left sidebar, main display, right sidebar

            RowCount = 1;
            
            // Column indexes 0 to 2 are set just below.
            ColumnCount = 3;
            // Both sidebars start at zero width; OnBlindsModelSidebarsChanged sets the real
            // weights.
            SetColumnWidth(0, 0);
            SetColumnWidth(1, 1);
            SetColumnWidth(2, 0);

            SetCellView(0, 0, _leftSidebarView);
            SetCellView(0, 1, _mainDisplayView);
            SetCellView(0, 2, _rightSidebarView);


            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _blindsModel.BlindAddedRemovedEvent += _blindsModel_BlindsChanged;
            _blindsModel.BlindUpdatedEvent += _blindsModel_BlindsChanged;

            _sidebarModel.PropertyChanged += _sidebarModel_PropertyChanged;

            // Must run after the manager and both sidebar views exist, because it restores sidebar
            // settings and places components into those views.
            OnBlindsModelAllChanged();

            Click += XBlindsDisplayView_Click;

            Theme.ColorsChanged += OnThemeColorsChanged;
            OnThemeColorsChanged();

            // Each sidebar sets its own Visible flag in its row update, so these bindings let the
            // columns follow that flag.
            Bind(_leftSidebarView, "Visible", OnBlindsModelSidebarsChanged);
            Bind(_rightSidebarView, "Visible", OnBlindsModelSidebarsChanged);

            OnBlindsModelSidebarsChanged();
        }


        private void OnThemeColorsChanged ()
        {
            BackColor = Theme.BlindsDisplayBackColor;
        }


        public override Rectangle ViewRect
        {
            set
            {
                // Weights are recomputed before the new rect is applied, so a change in
                // orientation picks the matching weight table.
                OnBlindsModelSidebarsChanged();
                base.ViewRect = value;
            }
            get
            {
                return base.ViewRect;
            }
        }


        private void XBlindsDisplayView_Click (Object sender, EventArgs e)
        {
            _blindsModel.ToggleFullScreen();
        }


        private void _blindsModel_PropertyChanged (Object sender, PropertyChangedEventArgs e)
        {
            if (!XLog.AssertNotNull(_blindsModel, "BlindsModel", "_blindsModel_PropertyChanged"))
                return;

            var propName = e.PropertyName;
            if (propName == "LeftSidebarWidth" || propName == "RightSidebarWidth")
            {
                OnBlindsModelSidebarsChanged();
            }
            else if (propName == "BackgroundImageSource" || propName == "BackgroundImageName")
            {
                OnBlindsModelBackgroundImageChanged();
            }
        }

        private void _sidebarModel_PropertyChanged (Object sender, PropertyChangedEventArgs e)
        {
            OnBlindsModelSidebarsChanged();
        }


        private void OnBlindsModelAllChanged ()
        {
            SuspendLayout();

            _sidebarModel.RestoreSidebars(XPlatform.AppSettings(true));
            // Places components at once instead of after the manager's 500 ms delay, so the
            // visibility read below is current.
            _sidebarManager.UpdateNow();

            OnBlindsModelSidebarsChanged();
            OnBlindsModelBackgroundImageChanged();

            ResumeLayout();
        }

        private void OnBlindsModelSidebarsChanged ()
        {
            var leftSidebarVisible = _leftSidebarView.Visible;
            var rightSidebarVisible = _rightSidebarView.Visible;
            var leftSideWidth = GetDisplayWeightFor(leftSidebarVisible, _blindsModel.LeftSidebarWidth);
            var rightSideWidth = GetDisplayWeightFor(rightSidebarVisible, _blindsModel.RightSidebarWidth);
            
            const Single widthFactor = 2f;
            const Single mainDisplayMinWeight = 1f;
            
            // The main display counts as weight 3 against each sidebar separately. For example, in
            // horizontal orientation with both sidebars visible at width index 1: 0.75 / 3.75 =
            // 0.2 each, and the main display gets 1 - 0.2 - 0.2 = 0.6.
            Single mainDisplayWeighedWidth = (widthFactor + mainDisplayMinWeight);
            Single finalLeftSidebarWeight = (leftSideWidth / (leftSideWidth + mainDisplayWeighedWidth));
            Single finalRightSidebarWeight = (rightSideWidth / (rightSideWidth + mainDisplayWeighedWidth));
            // The main weight is the remainder, so the three columns always sum to 1. For example,
            // a hidden left sidebar and a right one at 1.75 give about 0.368 for the right and
            // 0.632 for the main display.
            Single finalMainDisplayWeight = (1 - finalLeftSidebarWeight - finalRightSidebarWeight);
            
            // The column changes are posted to the UI thread and wrapped in their own
            // suspend/resume pair.
            RunOnUIThread(() => {
                SuspendLayout();

                SetColumnWidth(0, finalLeftSidebarWeight);
                SetColumnWidth(1, finalMainDisplayWeight);
                SetColumnWidth(2, finalRightSidebarWeight);

                ResumeLayout();
            });
        }

        private Single GetDisplayWeightFor (Boolean visible, SidebarWidthType sidebarWidthType)
        {
            // A hidden sidebar gets no width, whatever width setting it has.
            if (!visible)
                return 0f;

            if (XPlatform.DeviceOrientation == XOrientation.Horizontal)
            {
                var index = (Int32)sidebarWidthType;
                // An out-of-range width value is logged and treated like a hidden sidebar.
                if (!XLog.Assert((index >= 0) && (index < SidebarDisplayWeightsHorizontal.Length), "Invalid SidebarWidth", "OnBlindsModelSidebarsChanged"))
                    return 0;
                return SidebarDisplayWeightsHorizontal[index];

            }
            else
            {
                var index = (Int32)sidebarWidthType;
                if (!XLog.Assert((index >= 0) && (index < SidebarDisplayWeightsVertical.Length), "Invalid SidebarWidth", "OnBlindsModelSidebarsChanged"))
                    return 0;
                return SidebarDisplayWeightsVertical[index];
            }
        }

        private XDelayedTask _delayedUpdateBackgroundImage;
        
        private void OnBlindsModelBackgroundImageChanged ()
        {
            if (_delayedUpdateBackgroundImage == null)
            {
                // Runs off the UI thread so the image can load in the background;
                // UpdateBackgroundImage asserts this.
                _delayedUpdateBackgroundImage = new XDelayedTask(UpdateBackgroundImage, delay: 50, runOnUIThread: false);
            }
            _delayedUpdateBackgroundImage.Start();
        }

        private void UpdateBackgroundImage ()
        {
            XLog.AssertNotOnUIThread("UpdateBackgroundImage");

            XBitmap backgroundImage = null;
            // Any source other than Image leaves the background empty.
            if (_blindsModel.BackgroundImageSource == XBackgroundImageSource.Image)
            {
                backgroundImage = XResources.LoadBackgroundImage(_blindsModel.BackgroundImageName);
            }

            XBitmap prevBackgroundImage = null;

            // Waits for the swap, so prevBackgroundImage holds the old bitmap before the disposal
            // below.
            XObject.RunOnUIThreadAndWait(() =>
            {
                prevBackgroundImage = BackgroundImage;
                BackgroundImage = backgroundImage;
                BackgroundImageStretch = XContentStretch.Fill;

                _mainDisplayView.ShowingBackgroundImage = (backgroundImage != null);

                // Reapplies the back color after the image swap.
                OnThemeColorsChanged();

                //if parent is not shown, then tell the view to re-render the background (otherwise sidebars don't re-render)
                if (Parent == null)
                {
                    NativeView.Invalidate();
                }
            });

            // The old bitmap is disposed only after the view has switched to the new one; a
            // failure is logged.
            if (prevBackgroundImage != null)
            {
                try
                {
                    prevBackgroundImage.Dispose();
                }
                catch (Exception exc)
                {
                    XLog.Error(exc);
                }
            }
        }


        private void _blindsModel_BlindsChanged (Object sender, XBlindEventArgs e)
        {
            //the blind text size changes based on how many blinds there are, for example, so we need to re-layout everything
            OnBlindsModelSidebarsChanged();
        }


        public override Boolean CanCancelUIEvent
        {
            get
            {
                return true;
            }
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            // Acts only on drags while swiping is enabled. Every such drag is marked handled, even
            // when the full-screen state does not change.
            if ((_blindsModel != null) && e.IsDragEvent && _blindsModel.SwipeForFullScreen)
            {
                var direction = e.DragDirection4Way;
                // In horizontal orientation, dragging up enters full screen and dragging down
                // leaves it. In vertical orientation, dragging right enters and dragging left
                // leaves.
                if (XPlatform.DeviceOrientation == XOrientation.Horizontal)
                {
                    if (_blindsModel.FullScreen && direction == XDirection4Way.Down)
                    {
                        _blindsModel.FullScreen = false;
                    }
                    else if (!_blindsModel.FullScreen && direction == XDirection4Way.Up)
                    {
                        _blindsModel.FullScreen = true;
                    }
                }
                else
                {
                    if (_blindsModel.FullScreen && direction == XDirection4Way.Left)
                    {
                        _blindsModel.FullScreen = false;
                    }
                    else if (!_blindsModel.FullScreen && direction == XDirection4Way.Right)
                    {
                        _blindsModel.FullScreen = true;
                    }
                }

                e.Handled = true;
            }

            base.OnUIEvent(e);
        }
    }
}
