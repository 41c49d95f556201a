/*
 * Models one chip denomination as an observable object holding fill color, stripe color, value,
 * display style and whether the chip is shown. Each property getter passes a fallback value to the
 * base class Get. The stripe getter treats Transparent as "no stripe chosen" and derives a stripe
 * from the fill color. Changing color, value or style clears a cached sort key, which SortString
 * rebuilds on demand so a list ordered by it sees fresh keys. Matches compares value and
 * appearance but ignores ShowChip.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Models.Chips
{
    public partial class XChip : XObject
    {
        public XChip()
        {

        }

        /// <summary>
        /// Copies all five fields, including an explicit stripe color, into a new object, so later
        /// edits to either chip do not affect the other.
        /// </summary>
        public XChip(XChip c)
            : this(c.ChipColor, c.ChipStripeColor, c.ChipValue, c.ShowChip, c.ChipStyle)
        {
        }

        /// <summary>
        /// Creates the chip hidden; only the four- and five-argument forms take an explicit show
        /// flag and style.
        /// </summary>
        public XChip(Color color, int value) // Used by Default list only
            : this(color, value, false)
        {
        }
        public XChip(Color color, int value, bool show)
        {
            this.ChipColor = color;
            this.ChipStripeColor = DefaultStripeColor(color);
            this.ChipValue = value;
            this.ShowChip = show;
        }
        public XChip(Color color, int value, bool show, XChipStyle style)
        {
            this.ChipColor = color;
            this.ChipStripeColor = DefaultStripeColor(color);
            this.ChipValue = value;
            this.ShowChip = show;
            this.ChipStyle = style;
        }
        public XChip(Color color, Color stripeColor, int value, bool show, XChipStyle style)
        {
            this.ChipColor = color;
            this.ChipStripeColor = stripeColor;
            this.ChipValue = value;
            this.ShowChip = show;
            this.ChipStyle = style;
        }

        public Color ChipColor
        {
            get { return Get(Color.DarkGreen); }
            set { Set(value); }
        }
        public Color ChipStripeColor
        {
            // A stored Transparent stripe means no explicit stripe, so the stripe follows the
            // current fill: a White chip returns SteelBlue and any other color returns LightGray,
            // even after ChipColor changes.
            get
            {
                Color color = Get(Color.Transparent);
                if (color == Color.Transparent)
                {
                    color = DefaultStripeColor(ChipColor);
                }
                return color;
            }
            set { Set(value); }
        }
        public int ChipValue
        {
            get { return Get(25); }
            set { Set(value); }
        }
        public XChipStyle ChipStyle
        {
            get { return Get(XChipStyle.Classic); }
            set { Set(value); }
        }
        public bool ShowChip
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public Color DefaultStripeColor()
        {
            return DefaultStripeColor(ChipColor);
        }

        public static Color DefaultStripeColor(Color color)
        {
            // Comparing ARGB values instead of Color equality lets an unnamed white built from
            // ARGB match the named Color.White.
            if (color.ToArgb() == Color.White.ToArgb())
            {
                return Color.SteelBlue;
            }
            else
            {
                return Color.LightGray;
            }
        }

        public static Color DefaultTextColor(Color c)
        {
            // Chips with luminance of 192 or more get dark gray text; darker chips get near-white
            // text.
            if (XUtils.Luminance(c) >= 192)
                return Color.DimGray;
            return Color.WhiteSmoke;
        }

        public Color TextColor()
        {
            return DefaultTextColor(ChipColor);
        }

        public bool Matches(XChip c)
        {
            // ShowChip is left out, so a shown chip matches a hidden one with the same appearance.
            // The stripe goes through its getter, so a derived default stripe equals the same
            // color stored explicitly.
            return ChipValue == c.ChipValue && ChipColor.ToArgb() == c.ChipColor.ToArgb() && ChipStripeColor.ToArgb() == c.ChipStripeColor.ToArgb() && ChipStyle == c.ChipStyle;
        }

        protected override void OnPropertyChanged(string name)
        {
            // ShowChip and stripe color are not part of SortString, so changing them keeps the
            // cached key.
            if (name == "ChipColor" || name == "ChipValue" || name == "ChipStyle")
            {
                _sortString = null;
            }
            base.OnPropertyChanged(name);
        }

        private string _sortString; // Used for sorting
        public string SortString
        {
            get
            {
                if (_sortString == null)
                {
                    // Value is right-aligned to width 10, so string order equals numeric order: "
                    // 25" sorts before "      1000" because a space sorts before a digit. Next
                    // come the style's first letter and 255 minus luminance, which puts brighter
                    // chips first among equal values. ObjectId ends the key.
                    _sortString = String.Format("{0,10} {1} {2,3} {3}", ChipValue, ChipStyle.ToString()[0], (255 - XUtils.Luminance(ChipColor)), ObjectId);
                }
                return _sortString;
            }
        }

        /// <summary>
        /// Ascending denominations from 1 to 10,000,000, the same upper bound that
        /// XChipList.Restore clamps stored values to.
        /// </summary>
        public static long[] StandardChipValues = new long[] { 1, 2, 5, 10, 20, 25, 50, 100, 250, 500, 1000, 2000, 5000, 10000, 25000, 50000, 100000, 500000, 1000000, 2000000, 5000000, 10000000 };

    }
}
