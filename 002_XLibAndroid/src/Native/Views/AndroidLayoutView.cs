/*
 * Shows child native views inside a content panel and, when vertical scrolling is on, moves that
 * panel into a ScrollView. Add, Remove, IndexOf and ChildAt work only on the panel's direct
 * children and use XLog asserts to refuse bad input. A wanted vertical offset is stored in
 * _scrollTo. It is applied at once on the UI thread and applied again from a posted callback and
 * from OnLayoutEnd, so it still holds after layout changes the panel's size. OnContentRectChanging
 * and RestoreInstanceState both feed that same pending-offset path.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using XLib;
using XLib.Native.Views;
using XLib.Views;
using Application = Android.App.Application;

namespace XLibAndroid.Native.Views
{
    public class AndroidLayoutView : AndroidBaseView, INativeLayoutView
    {
        public AndroidLayoutView(Context context, XLayoutView layout)
            : base(context, layout)
        {
            _contentPanel = new Controls.ContentPanel(context);
            _contentPanel.FocusableInTouchMode = true;
            AddDefaultClickListeners(this);
            AddView(_contentPanel);
            ContentControl = _contentPanel;
        }

        public void Add(INativeView child, int index = -1)
        {
            // Stub views are never put in the panel, and Remove skips them the same way.
            if (child is NativeViewStub)
            {
                XLog.Warning("Not showing " + child.GetType().Name);
                return;
            }

            View control = child as View;
            if (!XLog.AssertNotNull(control, "control", "Add"))
                return;
            // FindViewById also searches nested views, so any view in the panel's tree with the
            // same Id blocks the add.
            if (!XLog.Assert(_contentPanel.FindViewById(control.Id) == null, "Add", "Add"))
                return;

            // Any index other than -1 must lie in 0..ChildCount. Otherwise the assert logs it and
            // the view is appended at the end. For example, with 3 children, index 5 appends at
            // position 3.
            if (index != -1 && XLog.Assert(index >= 0 && index <= _contentPanel.ChildCount, "Add", "Add"))
                _contentPanel.AddView(control, index);
            else
                _contentPanel.AddView(control);
        }

        /// <summary>
        /// Stub views, which Add skips, are not in the panel. Only a view found in the panel by
        /// its Id is removed; anything else is refused through the assert.
        /// </summary>
        public void Remove(INativeView child)
        {
            if (child is NativeViewStub)
                return;
            View control = child as View;
            if (!XLog.AssertNotNull(control, "control", "Remove"))
                return;
            if (!XLog.Assert(_contentPanel.FindViewById(control.Id) != null, "Remove", "Remove"))
                return;
            _contentPanel.RemoveView(control);
        }

        public int IndexOf(INativeView child)
        {
            View control = child as View;
            if (!XLog.AssertNotNull(control, "control", "IndexOf"))
                return -1;
            // IndexOfChild returns -1 when the view is not a direct child of the panel.
            return _contentPanel.IndexOfChild(control);
        }

        public INativeView ChildAt(int index)
        {
            if (!XLog.Assert(index >= 0 && index < _contentPanel.ChildCount, "ChildAt", "ChildAt"))
                return null;
            // This returns null for an out-of-range index and for a child that does not implement
            // INativeView.
            return _contentPanel.GetChildAt(index) as INativeView;
        }

        public int ChildCount => _contentPanel.ChildCount;

        public bool VerticalScrolling
        {
            get => _verticalScrolling;
            set
            {
                // Setting the current value again is a no-op, so the view tree is not rebuilt.
                if (_verticalScrolling == value)
                    return;
                _verticalScrolling = value;
                if (_verticalScrolling)
                {
                    _scrollView = new ScrollView(Context);
                    _scrollView.FocusableInTouchMode = true;
                    // An Android view can have only one parent. The panel must therefore leave
                    // this view before the new ScrollView adopts it.
                    RemoveView(_contentPanel);
                    AddView(_scrollView);
                    _scrollView.AddView(_contentPanel);
                    ContentControl = _scrollView;
                    AddDefaultClickListeners(_contentPanel);
                    OnContentRectChanged();
                    UpdateVerticalScrollingState();
                }
                else
                {
                    // This reverses the wrap. The panel is detached from the ScrollView before it
                    // is re-added here. With _scrollView null, every scroll getter reports 0 and
                    // every scroll setter is ignored.
                    RemoveView(_scrollView);
                    _scrollView.RemoveView(_contentPanel);
                    _scrollView = null;
                    AddView(_contentPanel);
                    RemoveDefaultClickListeners(_contentPanel);
                    ContentControl = _contentPanel;
                    OnContentRectChanged();
                }
            }
        }

        public int VerticalScrollPosition
        {
            get
            {
                if (_scrollView == null)
                    return 0;
                else
                    return _scrollView.ScrollY;
            }
            set
            {
                if (_scrollView == null)
                    return;
                // Setting the value goes through the pending-offset path, so a target beyond the
                // current content height is tried again after layout.
                ScrollToDelayed(value);
            }
        }

        /// <summary>
        /// The result is the panel height minus the viewport height, floored at 0. For example, a
        /// panel of 1200 in an 800 viewport gives 400, and a panel of 500 gives 0.
        /// </summary>
        public int MaxVerticalScrollPosition => _scrollView == null ? 0 : Math.Max(0, _contentPanel.Height - _scrollView.Height);

        public System.Drawing.Point ScrollPosition
        {
            get
            {
                if (_scrollView == null)
                    return new System.Drawing.Point(0, 0);
                else
                    return new System.Drawing.Point(_scrollView.ScrollX, _scrollView.ScrollY);
            }
            set
            {
                if (_scrollView == null)
                    return;
                // The pending offset is cleared first, so a later OnLayoutEnd or posted callback
                // does not override this direct scroll with an older target.
                _scrollTo = -1;
                InternalScrollTo(value.X, value.Y);
            }
        }

        /// <summary>
        /// Only vertical scrolling exists here, so the maximum X is always 0.
        /// </summary>
        public System.Drawing.Point MaxScrollPosition => new System.Drawing.Point(0, MaxVerticalScrollPosition);

        public System.Drawing.Size GetScrollBarSizes(System.Drawing.Rectangle controlRectangle)
        {
            return System.Drawing.Size.Empty;
        }

        public void OnLayoutBegin()
        {
        }

        public void OnLayoutEnd()
        {
            if (VerticalScrolling)
                UpdateVerticalScrollingState();
            // A target that could not be reached before layout ended is tried again now that the
            // panel has its new size.
            if (_scrollView != null && _scrollTo >= 0)
                ScrollToDelayed();
        }

        public override void SaveInstanceState(ISettings settings, string ownerKeyPath)
        {
            base.SaveInstanceState(settings, ownerKeyPath);
            // The offset is saved only while scrolling is on, under the "_ScrollYPos" key inside
            // the owner's key path.
            if (_scrollView != null)
            {
                int y = _scrollView.ScrollY;
                settings.SetInt(XObject.KeyPath(ownerKeyPath, "_ScrollYPos"), y);
            }
        }

        public override void RestoreInstanceState(ISettings settings, string ownerKeyPath)
        {
            base.RestoreInstanceState(settings, ownerKeyPath);
            if (_scrollView != null)
            {
                // A missing key gives -1. ScrollToDelayed treats -1 as "nothing pending", so no
                // scroll happens.
                int y = settings.GetInt(XObject.KeyPath(ownerKeyPath, "_ScrollYPos"), -1);
                ScrollToDelayed(y);
            }
        }

        public override void OnContentRectChanging()
        {
            base.OnContentRectChanging();
            // The current offset is captured before the content rect changes, unless a target is
            // already pending. This lets the same position be restored after the resize.
            if (_scrollView != null && _scrollTo == -1)
            {
                _scrollTo = _scrollView.ScrollY;
            }
        }

        private void ScrollToDelayed(int scrollTo)
        {
            _scrollTo = scrollTo;
            ScrollToDelayed();
        }

        private void ScrollToDelayed()
        {
            if (_scrollView == null || _scrollTo == -1)
                return;
            // Once the view is already at the target, the request is finished and cleared.
            if (_scrollView.ScrollY == _scrollTo)
            {
                _scrollTo = -1;
                return;
            }
            if (XObject.OnUIThread && _scrollView != null && _scrollTo >= 0)
                InternalScrollTo(0, _scrollTo);
            //
            // Give time to resize layout!
            //
            XObject.PostToUIThread(DoScrollTo);
        }

        private void DoScrollTo()
        {
            if (_scrollView != null && _scrollTo >= 0)
            {
                if (_scrollView.ScrollY != _scrollTo)
                    InternalScrollTo(0, _scrollTo);
                // Clearing the target here means a request gets only this one posted retry, plus
                // any OnLayoutEnd call that comes before it.
                _scrollTo = -1;
            }
        }

        private void UpdateVerticalScrollingState()
        {
            // The X and Y of the returned Point are used as the panel's width and height, placed
            // at the origin.
            System.Drawing.Point size = _contentPanel.GetControlBounds();
            _contentPanel.Layout(0, 0, size.X, size.Y);
        }

        private void InternalScrollTo(int x, int y)
        {
            if (_scrollView != null)
            {
                try
                {
                    _scrollView.ScrollTo(x, y);
                }
                catch (Exception)
                { }
            }
        }

        private Controls.ContentPanel _contentPanel;
        private ScrollView _scrollView;
        private bool _verticalScrolling;
        /// <summary>
        /// -1 means no pending scroll. Any other value is the Y offset still to be reached.
        /// </summary>
        private int _scrollTo = -1;
    }
}
