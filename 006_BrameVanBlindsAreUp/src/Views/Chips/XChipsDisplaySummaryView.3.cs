/*
 * Compact chip display for summary areas. It uses smaller chips, a height capped at two chips, and
 * can report a fixed height when measured. With a default font height of 20, MaxChipSize is 36 and
 * the height cap is 72. Adding or removing chips forces a new layout.
 */
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Chips
{
    public partial class XChipsDisplaySummaryView : XChipsDisplayView
    {
        #region Construction / Destruction
        public XChipsDisplaySummaryView()
        {
            Margins = new XThickness(9, 0);
            MaxChipSize = (int)(XFont.DefaultFont.Height * 1.8f);
            MaximumViewHeight = MaxChipSize * 2;
        }

        #endregion

        #region Public Interface 

        public bool FixedHeight
        {
            set
            {
                _fixedHeight = value;
                RequiresLayout();
            }
        }

        protected override void OnChildViewsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnChildViewsChanged(sender, e);
            // Re-layout keeps the measured size in step with the number of chips shown.
            RequiresLayout();
        }

        protected override Size LayoutContent(Rectangle availableContentRect, bool measureOnly)
        {
            // Only measuring is pinned. Arranging always goes straight to the base layout.
            if (_fixedHeight && measureOnly)
            {
                // 1.5 times MaxChipSize, for example 54 for 36, halved to 27 in horizontal
                // orientation. The base measures within that height, and its reported height is
                // then replaced.
                int chipHeight = (int)(MaxChipSize * 1.5);
                if (XPlatform.DeviceOrientation == XOrientation.Horizontal)
                {
                    chipHeight /= 2;
                }

                availableContentRect.Height = chipHeight;
                Size sizeResult = base.LayoutContent(availableContentRect, measureOnly);
                sizeResult.Height = chipHeight;
                return sizeResult;
            }

            return base.LayoutContent(availableContentRect, measureOnly);
        }

        #endregion

    }
}
