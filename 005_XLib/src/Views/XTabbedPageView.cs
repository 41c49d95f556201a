/*
 * Combines a tab bar with a content area that shows the selected tab's view. The constructor binds
 * the bar's selection properties to this view's SelectedTabContentView and SelectedTabIndex. It
 * also registers handlers that swap the shown content and rebuild the layout. A TabBarPosition
 * change rearranges a two-cell table with the bar on the chosen side and the content filling the
 * rest. When EnableSwiping is on, horizontal drags over a view with a top or bottom bar step to
 * the neighbouring tab.
 */
using XLib.Drawing;

namespace XLib.Views
{
    public class XTabbedPageView : XTableLayoutView
    {
        //
        // LifeCycle
        //

        public XTabbedPageView(XDirection4Way tabBarPosition = XDirection4Way.Top)
        {
            FillParent = true;

            // Swiping is off by default; EnableSwiping maps directly onto drag-event delivery.
            EnableSwiping = false;

            _tabbedPageBar = new XTabbedPageBar();
            _contentView = new XContentView(null);

            // The selection state lives in the bar; these bindings expose it through this view's
            // properties.
            Bind(_tabbedPageBar, "SelectedTabContentView", this, "SelectedTabContentView");
            Bind(_tabbedPageBar, "SelectedIndex", this, "SelectedTabIndex");

            BindAndRunNow("SelectedTabContentView", OnSelectedTabContentViewChanged);
            Bind("TabBarPosition", OnTabBarPositionChanged);

            // Set after the handlers are registered, so OnTabBarPositionChanged can arrange the
            // bar and content for the initial position.
            TabBarPosition = tabBarPosition;
        }

        //
        // Public properties
        //

        public override XView Add(XView view)
        {
            // Pages must go through AddPage, which adds a tab to the bar; a direct add is logged
            // and returns null.
            XLog.Error("Call AddPage() instead of Add().");

            return null;
        }

        public void AddPage(string title, XView contentView)
        {
            _tabbedPageBar.AddTab(title, contentView);
        }

        public XView SelectedTabContentView
        {
            get { return Get<XView>(null, "SelectedTabContentView"); }
            private set { Set(value, "SelectedTabContentView"); }
        }

        public int SelectedTabIndex
        {
            get { return Get(-1, "SelectedTabIndex"); }
            set { Set(value, "SelectedTabIndex"); }
        }

        public XDirection4Way TabBarPosition
        {
            get { return Get(XDirection4Way.None, "TabBarPosition"); }
            set { Set(value, "TabBarPosition"); }
        }

        public bool EnableSwiping
        {
            get { return EnableDragEvents; }
            set { EnableDragEvents = value; }
        }

        //
        // Implementation
        //

        protected virtual void OnSelectedTabContentViewChanged()
        {
            _contentView.Content = SelectedTabContentView;

            // Focus moves to the new page only when this view or its bar already had it, so
            // selecting a tab from code does not pull focus from elsewhere.
            bool focused = Focused;
            bool barFocused = _tabbedPageBar.Focused;
            if (focused || barFocused)
            {
                _contentView.Content?.Focus();
            }
        }

        protected virtual void OnTabBarPositionChanged()
        {
            SuspendLayout();

            // The bar rebuilds its own buttons for the new side before this view rearranges its
            // two cells.
            _tabbedPageBar.TabBarPosition = TabBarPosition;

            Clear();

            switch (TabBarPosition)
            {
                // None is laid out like Top. In every case the bar cell is sized -1, which is
                // measured to fit its buttons, and the content cell is sized -2, which takes the
                // remaining space.
                case XDirection4Way.None:
                case XDirection4Way.Top:
                    SetCellView(0, 0, _tabbedPageBar);
                    SetCellView(1, 0, _contentView);

                    SetRowHeights(-1f, -2f);
                    break;
                case XDirection4Way.Right:
                    SetCellView(0, 0, _contentView);
                    SetCellView(0, 1, _tabbedPageBar);

                    SetColumnWidths(-2f, -1f);
                    break;
                case XDirection4Way.Bottom:
                    SetCellView(0, 0, _contentView);
                    SetCellView(1, 0, _tabbedPageBar);

                    SetRowHeights(-2f, -1f);
                    break;
                case XDirection4Way.Left:
                    SetCellView(0, 0, _tabbedPageBar);
                    SetCellView(0, 1, _contentView);

                    SetColumnWidths(-1f, -2f);
                    break;

                // Unknown positions are logged and leave the table empty.
                default:
                    XLog.Error($"Unsupported Tab Bar Position: {TabBarPosition}");
                    break;
            }

            ResumeLayout();

            _contentView.Focus();
        }

        public override bool CanCancelUIEvent
        {
            get
            {
                return true;
            }
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (EnableSwiping &&
                e.EventType == XViewUIEventType.DragMove &&
                e.DragDirection4Way != XDirection4Way.None)
            {
                // Only bars on the top or bottom respond to horizontal swipes; with side bars
                // drags are passed on untouched.
                if (TabBarPosition == XDirection4Way.Top ||
                    TabBarPosition == XDirection4Way.Bottom)
                {
                    int newTabIndex = -1;

                    if (e.DragDirection4Way == XDirection4Way.Left)
                    {
                        // Swipe Left = Next Page
                        newTabIndex = _tabbedPageBar.SelectedIndex + 1;
                    }
                    else if (e.DragDirection4Way == XDirection4Way.Right)
                    {
                        // Swipe Right = Prev Page
                        newTabIndex = _tabbedPageBar.SelectedIndex - 1;
                    }

                    // There is no wrap-around. With three tabs and the third selected, a left
                    // swipe gives 3, which fails this check and leaves the drag running.
                    if (newTabIndex >= 0 && newTabIndex < _tabbedPageBar.ChildViewCount)
                    {
                        _tabbedPageBar.SelectedIndex = newTabIndex;
                        // After a successful step, the drag is cancelled and the event is marked
                        // handled.
                        CancelDragging();

                        e.Handled = true;
                    }
                }
            }

            base.OnUIEvent(e);
        }

        //
        // Fields
        //

        XTabbedPageBar _tabbedPageBar;
        XContentView _contentView;
    }
}
