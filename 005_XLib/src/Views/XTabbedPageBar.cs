/*
 * Shows a row or column of tab buttons and tracks which one is selected. AddTab creates one styled
 * button per title and stores the tab's content view on that button under "#TabContentView". The
 * table cells are rebuilt through UpdateLayout, guarded by _needLayoutButtons: lazily from
 * LayoutContent after tabs are added, or at once when the bar position changes. A button click or
 * any write to SelectedIndex reaches OnPropertyChanged. That method clamps the index into
 * _selectedIndex, restyles every button and publishes the chosen button's content view as
 * SelectedTabContentView.
 */
using System.Collections.Generic;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
    public class XTabbedPageBar : XTableLayoutView
    {
        //
        // LifeCycle
        //

        public XTabbedPageBar()
        {
            _buttons = [];
            TabStop = false;
        }

        //
        // Public properties
        //

        public XDirection4Way TabBarPosition
        {
            get { return _tabBarPosition; }
            set
            {
                // Only a real change rebuilds the cells, because SetTabBarPosition clears and
                // refills the whole table.
                if (_tabBarPosition != value)
                {
                    SetTabBarPosition(value);
                }
            }
        }

        /// <summary>
        /// Tabs must go through AddTab so that each button is also kept in _buttons; a direct add
        /// is logged and returns null.
        /// </summary>
        public override XView Add(XView view)
        {
            XLog.Error("Call AddTab() instead of Add().");

            return null;
        }

        public void AddTab(string title, XView contentView = null)
        {
            _buttons.Add(NewTabButton(title, contentView));
            // The cells are not rebuilt here; the flag makes the next LayoutContent call
            // UpdateLayout, so several AddTab calls in a row cost one rebuild.
            _needLayoutButtons = true;
            RequiresLayout();
        }

        public int SelectedIndex
        {
            // The stored value is not clamped; OnPropertyChanged keeps the clamped copy in
            // _selectedIndex.
            get { return Get(-1, "SelectedIndex"); }
            set
            {
                Set(value, "SelectedIndex");
            }
        }

        public XView SelectedTabContentView
        {
            get { return Get<XView>(null, "SelectedTabContentView"); }
            private set { Set(value, "SelectedTabContentView"); }
        }

        //
        // Implementation
        //

        protected override Size LayoutContent(Rectangle bounds, bool measureOnly)
        {
            // A bar laid out before any position was chosen falls back to a top bar.
            if (TabBarPosition == XDirection4Way.None)
                SetTabBarPosition(XDirection4Way.Top);

            if (_needLayoutButtons)
                UpdateLayout();

            // The first layout that has at least one tab selects the first one, which also
            // publishes that tab's content view.
            if (SelectedIndex == -1 && _buttons.Count > 0)
                SelectedIndex = 0;

            return base.LayoutContent(bounds, measureOnly);
        }

        private void SetTabBarPosition(XDirection4Way position)
        {
            _tabBarPosition = position;
            _needLayoutButtons = true;
            UpdateLayout();
        }

        private void UpdateLayout()
        {
            if (!_needLayoutButtons)
                return;

            SuspendLayout();

            Clear();

            // Side bars stack the buttons in one column with equal row weights of 1. Every other
            // position uses one row with equal column weights, so the buttons share the spare
            // space evenly.
            if (_tabBarPosition == XDirection4Way.Left ||
                _tabBarPosition == XDirection4Way.Right)
            {
                RowCount = _buttons.Count;
                ColumnCount = 1;

                SetAllRowHeights(1f);
            }
            else
            {
                RowCount = 1;
                ColumnCount = _buttons.Count;

                SetAllColumnWidths(1f);

            }

            foreach (var button in _buttons)
            {
                // base.Add bypasses the overridden Add of this class, which rejects calls.
                base.Add(button);
            }

            UpdateButtons();

            ResumeLayout();

            // The flag is cleared only after the rebuild, so a rebuild that is skipped or
            // interrupted still runs on the next layout.
            _needLayoutButtons = false;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "SelectedIndex")
            {
                _selectedIndex = SelectedIndex;

                // Clamped into 0..Count-1. With no buttons this yields 0, for which GetTabButton
                // returns null, so SelectedTabContentView becomes null.
                if (_selectedIndex >= _buttons.Count)
                    _selectedIndex = _buttons.Count - 1;

                if (_selectedIndex < 0)
                    _selectedIndex = 0;

                UpdateButtons();

                XView button = GetTabButton(_selectedIndex);
                SelectedTabContentView = button?.GetProperty("#TabContentView",
                    defaultValue: (XView)null);
            }
            else if (propertyName == "ForeColor" || propertyName == "BackColor")
            {
                // The bar's border follows the fore color, and the buttons are restyled so their
                // border colors follow it too.
                BorderColor = ForeColor;
                UpdateButtons();
            }

            base.OnPropertyChanged(propertyName);
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                // Only clicks that originate from one of the tab buttons change the selection; any
                // other click goes to the base handler unchanged.
                int index = _buttons.IndexOf(e.OriginatingView);

                if (index != -1)
                {
                    SelectedIndex = index;
                }
            }

            base.OnUIEvent(e);
        }

        private XView NewTabButton(string title, XView contentView)
        {
            return NewTabCustomButton(title, contentView);
        }

        private XCustomButton NewTabCustomButton(string title, XView contentView)
        {
            XCustomButton button = new XCustomButton(title);
            button.ForeColor = ForeColor;
            button.ButtonColor = BackColor;
            button.ButtonBorderColor = ForeColor;
            button.GradientButton = false;
            button.MarginsAll = 0;

            UpdateTabButtonStyle(button, false);

            button.TabStop = false;
            // The tab's content view rides on its button and is read back in OnPropertyChanged
            // when that button is selected.
            button["#TabContentView"] = contentView;

            return button;
        }

        private XView GetTabButton(int index)
        {
            // Returns null for any index outside the button list, including -1.
            if (index < 0 ||
                _buttons == null ||
                index >= _buttons.Count)
            {
                return null;
            }

            return _buttons[index];
        }

        private void UpdateButtons()
        {
            if (_buttons == null || _buttons.Count == 0)
                return;

            SuspendLayout();

            for (int i = 0; i < _buttons.Count; i++)
            {
                UpdateTabButtonStyle(_buttons[i], i == _selectedIndex);
            }

            ResumeLayout();
        }

        private void UpdateTabButtonStyle(XView view, bool selected)
        {
            if (view is XCustomButton)
            {
                XCustomButton customButton = view as XCustomButton;

                view.Font.Bold = selected;

                // The thick border sits on the side facing away from the bar position, for example
                // the bottom edge for a top bar.
                XDirection4Way direction = XUtils.OppositeDirection(_tabBarPosition);
                int borderWidth = selected ? 6 : 1;

                customButton.Borders = new XThickness(0)
                    .WithDirectionSetTo(direction, borderWidth);
                // Border plus padding on that side always totals 12 (selected 6 + 6, unselected 1
                // + 11), so the label does not move when the selection changes.
                customButton.Padding = new XThickness(8)
                    .WithDirectionSetTo(direction, 12 - borderWidth);
                customButton.ButtonBorderColor = ForeColor;
            }
            else
            {
                view.ForeColor = ForeColor;
                view.BackColor = BackColor;

                view.Font.Bold = selected;
                // For any other view the border is drawn in the back color when unselected, so
                // only the selected tab shows it.
                view.BorderColor = selected ? view.ForeColor : view.BackColor;
            }
        }

        //
        // Fields
        //

        private List<XView> _buttons;
        /// <summary>
        /// Read by UpdateLayout and by button styling; the public setter reaches it only through
        /// SetTabBarPosition.
        /// </summary>
        private XDirection4Way _tabBarPosition;
        /// <summary>
        /// Starts true so that the first layout builds the cells.
        /// </summary>
        private bool _needLayoutButtons = true;
        /// <summary>
        /// The clamped copy of SelectedIndex used to pick the highlighted button. It stays -1 until
        /// the first selection change, so no button is bold before then.
        /// </summary>
        private int _selectedIndex = -1;
    }
}
