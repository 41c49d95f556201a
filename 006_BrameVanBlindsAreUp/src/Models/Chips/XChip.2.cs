/*
 * Models one poker chip as observable properties (main colour, stripe colour, value, style and
 * shown flag) and derives a default stripe, a text colour and a cached SortString from them.
 * Colours are compared by ARGB value, so a named colour matches the same colour built from an
 * integer. XChipList uses Matches to find chips and SortString to order them.
 */
using System.Drawing;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Chips
{
	public partial class XChip : XObject
	{
		static XChip()
		{
			// Ascending; the top entry, 10000000, is also the bound XChipList.Restore clamps
			// stored values to.
			StandardChipValues = new long[] { 1, 2, 5, 10, 20, 25, 50, 100, 250, 500, 1000, 2000, 5000, 10000, 25000, 50000, 100000, 500000, 1000000, 2000000, 5000000, 10000000 };
		}

		public XChip() { }
		public XChip(XChip protoype) : this(protoype.ChipColor, protoype.ChipStripeColor, protoype.ChipValue, protoype.ShowChip, protoype.ChipStyle) { }
		public XChip(Color chipColor, int chipValue) : this(chipColor, chipValue, false) { }

		/// <summary>
		/// These constructors store the stripe explicitly, so it no longer follows later ChipColor
		/// changes. Constructors that take a value default ShowChip to false, while a chip made
		/// with no arguments is shown.
		/// </summary>
		public XChip(Color chipColor, int chipValue, bool showChip)
		{
			ChipColor = chipColor;
			ChipStripeColor = DefaultStripeColor(chipColor);
			ChipValue = chipValue;
			ShowChip = showChip;
		}

		public XChip(Color chipColor, int chipValue, bool showChip, XChipStyle chipStyle)
		{
			ChipColor = chipColor;
			ChipStripeColor = DefaultStripeColor(chipColor);
			ChipValue = chipValue;
			ShowChip = showChip;
			ChipStyle = chipStyle;
		}

		public XChip(Color chipMainColor, Color chipStripeColor, int chipValue, bool showChip, XChipStyle chipStyle)
		{
			ChipColor = chipMainColor;
			ChipStripeColor = chipStripeColor;
			ChipValue = chipValue;
			ShowChip = showChip;
			ChipStyle = chipStyle;
		}

		public Color ChipColor
		{
			get => Get(Color.DarkGreen);
			set => Set(value);
		}

		public Color ChipStripeColor
		{
			get
			{
				var stripeColor = Get(Color.Transparent);
				// Only an unset or transparent stripe follows ChipColor: it reads SteelBlue for
				// White and LightGray for any other colour.
				if (stripeColor == Color.Transparent)
				{
					stripeColor = DefaultStripeColor(ChipColor);
				}
				return stripeColor;
			}
			set => Set(value);
		}

		public int ChipValue
		{
			get => Get(25);
			set => Set(value);
		}

		public XChipStyle ChipStyle
		{
			get => Get(XChipStyle.Classic);
			set => Set(value);
		}

		public bool ShowChip
		{
			get => Get(true);
			set => Set(value);
		}

		public Color DefaultStripeColor() => DefaultStripeColor(ChipColor);


		public static Color DefaultStripeColor(Color mainColor)
		{
			if (mainColor.ToArgb() == Color.White.ToArgb())
			{
				return Color.SteelBlue;
			}

			return Color.LightGray;
		}


		public static Color DefaultTextColor(Color mainColor)
		{
			// If the chip is light, use a Gray
			var lum = XUtils.Luminance(mainColor);
			if (lum >= 192)
			{
				return Color.DimGray;
			}

			return Color.WhiteSmoke;
		}

		public Color TextColor() => DefaultTextColor(ChipColor);


		/// <summary>
		/// ShowChip is ignored, so a hidden chip and a shown chip with the same look and value
		/// match.
		/// </summary>
		public bool Matches(XChip other)
		{
			return
				ChipValue == other.ChipValue &&
				ChipColor.ToArgb() == other.ChipColor.ToArgb() &&
				ChipStripeColor.ToArgb() == other.ChipStripeColor.ToArgb() &&
				ChipStyle == other.ChipStyle;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			if (propertyName == nameof(ChipColor) || propertyName == nameof(ChipValue))
			{
				// Only value and colour feed SortString, so only they clear the cache, and this
				// happens before the base call runs.
				_sortString = null;
			}

			base.OnPropertyChanged(propertyName);
		}

		public string SortString
		{
			get
			{
				if (_sortString == null)
				{
					// Used for sorting - place lower valued chip above higher valued.
					// If two chips have the same value, light colours appear before dark colors.
					_sortString = string.Format("{0,10} {1,3} {2}", ChipValue, 255 - XUtils.Luminance(ChipColor), ObjectId);
				}

				return _sortString;
			}
		}
	}
}
