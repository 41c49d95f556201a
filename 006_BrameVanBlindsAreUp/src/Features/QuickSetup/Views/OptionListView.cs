/*
 * A horizontal row of bordered text items, each tagged with a value of type T under the
 * "OptionValue" property, that acts as a single-choice selector. Clicking a tagged item writes its
 * value to SelectedOptionValue, and the handler registered in the constructor recolors every item
 * so that those whose value equals the selection get the selected background. MakeItemsSameWidth
 * and MakeItemsSameHeight can be called after items are added to give all items a shared minimum
 * content size.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Views
{
    public class OptionListView<T> : XLinearLayoutView
    {
        public Color DefaultNormalItemBackColor => Color.White;

        public Color DefaultSelectedItemBackColor => Color.LightSteelBlue;

        public OptionListView()
        {
            Orientation = XOrientation.Horizontal;

            // Registers OnSelectedOptionValueChanged for this property, so items are recolored
            // whenever a value is assigned, including the assignment in OnClick.
            BindAndRunNow(nameof(SelectedOptionValue), OnSelectedOptionValueChanged);
        }

        public void AddOptionItem(string text, T value, float fontSizeFactor = 1)
        {
            var itemView = CreateOptionItem(text, fontSizeFactor);
            // The value is stored on the view itself; OnClick and OnSelectedOptionValueChanged
            // read it back by this same key.
            itemView["OptionValue"] = value;
            Add(itemView);
        }

        /// <summary>
        /// A padX of -1 keeps each item's padding. Any other value replaces it with padX
        /// horizontally and 3 vertically, which overwrites vertical padding set earlier. Padding is
        /// set before measuring, so the widths compared are content widths under the new padding.
        /// Example: content widths 40, 55 and 30 give every item a MinimumContentWidth of 55. The
        /// maximum starts at 1, so with no items nothing is set, and the minimum applied is at
        /// least 1.
        /// </summary>
        public void MakeItemsSameWidth(int padX = -1)
        {
            int maxWidth = 1;

            foreach (XView childView in ChildViews)
            {
                if (padX is not -1)
                {
                    childView.Padding = new XThickness(padX, 3);
                }

                var prefSize = childView.GetPreferredSize(UnconstrainedSize);
                var rect = childView.ContentRectFromViewSize(prefSize);
                int width = rect.Width;

                if (width > maxWidth)
                {
                    maxWidth = width;
                }
            }

            foreach (var childView in ChildViews)
            {
                childView.MinimumContentWidth = maxWidth;
            }
        }

        public void MakeItemsSameHeight(int padY = -1)
        {
            int maxHeight = 1;

            foreach (var childView in ChildViews)
            {
                if (padY is not -1)
                {
                    // Keeps the current left padding as the horizontal value while replacing the
                    // vertical padding with padY.
                    childView.Padding = new XThickness(childView.Padding.Left, padY);
                }

                var prefSize = childView.GetPreferredSize(UnconstrainedSize);
                var rect = childView.ContentRectFromViewSize(prefSize);
                int height = rect.Height;

                if (height > maxHeight)
                {
                    maxHeight = height;
                }
            }

            foreach (var childView in ChildViews)
            {
                childView.MinimumContentHeight = maxHeight;
            }
        }

        public T SelectedOptionValue
        {
            // Until a value is set, the getter yields default(T).
            get => Get(default(T));
            set => Set(value);
        }

        protected XView CreateOptionItem(string text, float fontSizeFactor)
        {
            var txt = new XTextView(text)
            {
                Padding = new XThickness(4, 3),
                BordersAll = 1,
                BorderColor = Theme.LightBorderColor,
                Margins = new XThickness(0, 0, 0, 0),
                TextAlign = XContentAlignment.MiddleCenter,
            };

            txt.FontSize = txt.FontSize * fontSizeFactor;

            return txt;
        }

        protected void SetItemSelectionState(XView itemView, bool isSelected)
        {
            itemView.BackColor = isSelected ? DefaultSelectedItemBackColor : DefaultNormalItemBackColor;
        }

        protected void OnSelectedOptionValueChanged()
        {
            var selectedValue = SelectedOptionValue;

            foreach (XView childView in ChildViews)
            {
                var value = childView.GetProperty<T>("OptionValue");
                // An item whose stored value is null is never highlighted, even when the selection
                // is also null. For a value type such as int, an item tagged 0 matches the initial
                // default selection.
                SetItemSelectionState(childView, value?.Equals(selectedValue) ?? false);
            }
        }

        protected override void OnClick(XViewUIEventArgs e)
        {
            base.OnClick(e);

            // Clicks on the layout itself or on children without the tag leave the selection
            // unchanged.
            if (e.OriginatingView.HasProperty("OptionValue"))
            {
                SelectedOptionValue = e.OriginatingView.GetProperty<T>("OptionValue");
            }
        }
    }
}
