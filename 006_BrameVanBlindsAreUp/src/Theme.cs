/*
 * Holds the display colours, layout measures and factory methods for the views used on settings
 * screens. The static constructor works out indents from the platform font size, then loads saved
 * colours. Changing the main back or text colour recomputes the title, message and label colours,
 * saves all four stored colours and raises ColorsChanged on the UI thread. The _loading flag turns
 * off that saving and notifying while LoadTheme applies stored values. The factories build views
 * and pass them through SetMarginsPaddingBorders for indent, borders and padding.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp
{
	public static partial class Theme
	{
		private static readonly Color DefaultCustomBackColor = System.Drawing.Color.Blue;
		private static readonly Color DefaultCustomTextColor = System.Drawing.Color.White;

		static Theme()
		{
			// With a default font size of 16 this gives LeftIndent 16, headings 8 and
			// HeaderSpaceAbove 8; a fractional size such as 14.5 is truncated to 14, giving 7.
			LeftIndent = (int)XPlatform.DefaultFontSize;
			LeftIndentHeadings = LeftIndent / 2;
			HeaderSpaceAbove = (int)XPlatform.DefaultFontSize / 2;
			BordersTopOnly = new XThickness(0, 1, 0, 0);
			MarginsLeftIndent = new XThickness(LeftIndent, 0, 0, 0);

			// Static field initialisers have already run, so the colour defaults such as Green and
			// White serve as fallbacks for keys that are missing.
			LoadTheme();
		}

		public static event Action ColorsChanged;

		public static void SaveTheme()
		{
			// No saving during a load, so reading stored colours never writes them back.
			if (_loading) return;

			var settings = XPlatform.AppSettings();
			if (!XLog.AssertNotNull(settings, "settings", "SaveTheme")) { return; }

			// Colours are stored as ARGB integers.
			settings.SetInt("Theme.BackgroundColor", BlindsDisplayBackColor.ToArgb());
			settings.SetInt("Theme.TextColor", BlindsDisplayTextColor.ToArgb());
			settings.SetInt("Theme.CustomBackgroundColor", CustomBlindsDisplayBackColor.ToArgb());
			settings.SetInt("Theme.CustomTextColor", CustomBlindsDisplayTextColor.ToArgb());
		}

		public static void LoadTheme()
		{
			var settings = XPlatform.AppSettings();
			if (!XLog.AssertNotNull(settings, "settings", "LoadTheme")) { return; }

			// While the flag is set, each setter stores its value without recomputing or saving,
			// and a single BlindsDisplayColorUpdated at the end derives the rest; finally clears
			// the flag even if reading throws.
			_loading = true;
			try
			{
				BlindsDisplayBackColor = Color.FromArgb(settings.GetInt("Theme.BackgroundColor", BlindsDisplayBackColor.ToArgb()));
				BlindsDisplayTextColor = Color.FromArgb(settings.GetInt("Theme.TextColor", BlindsDisplayTextColor.ToArgb()));
				CustomBlindsDisplayBackColor = Color.FromArgb(settings.GetInt("Theme.CustomBackgroundColor", CustomBlindsDisplayBackColor.ToArgb()));
				CustomBlindsDisplayTextColor = Color.FromArgb(settings.GetInt("Theme.CustomTextColor", CustomBlindsDisplayTextColor.ToArgb()));
				// Runs with _loading still set, so derived colours are refreshed but nothing is
				// saved and ColorsChanged is not raised.
				BlindsDisplayColorUpdated();
			}
			finally
			{
				_loading = false;
			}
		}

		private static Color _blindsDisplayBackColor = Color.Green;
		/// <summary>
		/// Color equality also compares the colour's name, so a named colour and the same ARGB
		/// value made without a name count as a change here.
		/// </summary>
		public static Color BlindsDisplayBackColor { get { return _blindsDisplayBackColor; } set { if (_blindsDisplayBackColor != value) { _blindsDisplayBackColor = value; if (!_loading) { BlindsDisplayColorUpdated(); } } } }
		private static Color _blindsDisplayTextColor = Color.White;
		public static Color BlindsDisplayTextColor { get { return _blindsDisplayTextColor; } set { if (_blindsDisplayTextColor != value) { _blindsDisplayTextColor = value; if (!_loading) { BlindsDisplayColorUpdated(); } } } }

		/// <summary>
		/// Plain setters: changing these derives nothing and saves nothing; they are stored only
		/// when SaveTheme runs, for example after a main colour change.
		/// </summary>
		public static Color CustomBlindsDisplayBackColor { get; set; } = DefaultCustomBackColor;
		public static Color CustomBlindsDisplayTextColor { get; set; } = DefaultCustomTextColor;

		/// <summary>
		/// Blends differently for pure black, pure white and any other background, comparing by
		/// ARGB so named and unnamed black or white both match; a black background blends toward
		/// white by 0.15 for titles and 0.25 for messages.
		/// </summary>
		public static void BlindsDisplayColorUpdated()
		{
			var blackArgb = Color.Black.ToArgb();
			var whiteArgb = Color.White.ToArgb();

			if (BlindsDisplayBackColor.ToArgb() == blackArgb)
			{
				TitleBackColor = XUtils.Interpolate(Color.Black, Color.White, 0.15);
				MessageBackColor = XUtils.Interpolate(Color.Black, Color.White, 0.25);
			}
			else
				if (BlindsDisplayBackColor.ToArgb() == whiteArgb)
			{
				TitleBackColor = XUtils.Interpolate(Color.White, Color.Black, 0.15);
				MessageBackColor = XUtils.Interpolate(Color.White, Color.Black, 0.25);
			}
			else
			{
				TitleBackColor = XUtils.Interpolate(BlindsDisplayBackColor, Color.Black, 0.25);
				MessageBackColor = XUtils.Interpolate(BlindsDisplayBackColor, Color.White, 0.15);
			}

			// Title text leans toward the background, and labels reuse the same colour.
			TitleTextColor= XUtils.Interpolate(BlindsDisplayTextColor, BlindsDisplayBackColor, 0.25);

			BlindsDisplayLabelColor = TitleTextColor;

			if (!_loading)
			{
				SaveTheme();
				NotifyColorsChanged();
			}
		}
		public static Color TitleBackColor { get; private set; } = Color.DarkGreen;
		public static Color TitleTextColor { get; private set; } = Color.White;

		public static Color BlindsDisplayLabelColor { get; private set; } = Color.Beige;
		public static Color MessageBackColor { get; private set; } = Color.SeaGreen;

		private static void NotifyColorsChanged()
		{
			// Calls from other threads post themselves to the UI thread, so handlers are only
			// invoked from the UI-thread branch.
			if (!XObject.OnUIThread) { XObject.PostToUIThread(delegate { NotifyColorsChanged(); }); return; }
			// With no subscribers nothing happens.
			if (ColorsChanged != null) ColorsChanged();
		}

		public static Color MainBorderColor { get { return Color.Gray; } }
		public static Color LightBorderColor { get { return Color.LightGray; } }

		public static Color ControlsBackColor { get { return Color.WhiteSmoke; } }
		public static Color ControlsBackColorDark { get { return Color.LightGray; } }

		public static Color ControlsScreenBackColor { get { return Color.DimGray; } }

		public static Color ControlsTitleBackColor { get { return Color.DarkSlateGray; } }
		public static Color ControlsTitleTextColor { get { return Color.White; } }

		public static Color ExpandableTitleBackColor { get { return Color.SlateGray; } }
		public static Color ExpandableTitleTextColor { get { return Color.White; } }

		public static Color InternalScheduleBackColor { get { return Color.Beige; } }

		public static Color NoAdsUpgradeItemBackColor { get { return Color.Ivory; } }
		public static Color ProUpgradeItemBackColor { get { return XUtils.Lighten(Color.PaleGreen, 0.8); } }

		public static Color NormalTextColor { get { return Color.Black; } }
		public static Color ErrorTextColor { get { return Color.Firebrick; } }

		public static int LeftIndent { get; private set; }
		private static int LeftIndentHeadings { set { _leftIndentHeadings = value; } }
		public static int LeftIndent2 { get { return LeftIndent * 2; } }

		public static int HeaderSpaceAbove { get; private set; }

		public static XThickness BordersTopOnly { get; private set; }
		private static XThickness MarginsLeftIndent { set { _marginsLeftIndent = value; } }

		private static bool _loading = false;
		
		public static XTextView Label(string text)
		{
			// No name, a standard indent and no heading line.
			return Label(null, text, LeftIndent, false);
		}

		static int _leftIndentHeadings = 0;
		static XThickness _marginsLeftIndent;

		public static XTextView Label(string name, string text, int indent, bool headingLine)
		{
			var label = new XTextView(name, text);
			SetMarginsPaddingBorders(label, indent, heading: false, headingLine);
			return label;
		}

		public static XTextView InlineLabel(string text)
		{
			return new XTextView(text)
			{
				Margins = new XThickness(LeftIndent, 0, 0, 0),
				TextAlign = XContentAlignment.MiddleLeft,
			};
		}

		public static XCheckboxView Checkbox(string text, XObject source, string property, int indent = -1)
		{
			return Checkbox(text, source, property, false, false, indent);
		}

		/// <summary>
		/// An indent of -1 means LeftIndent; heading makes the text bold and fills the width.
		/// </summary>
		public static XCheckboxView Checkbox(string text, XObject source, string property, bool heading, bool headingLine, int indent = -1)
		{
			var cb = new XCheckboxView { Text = text };
			cb.BindToSource("Checked", source, property);
			SetMarginsPaddingBorders(cb, indent == -1 ? LeftIndent : indent, heading, headingLine);
			return cb;
		}

		public static XCheckboxView Checkbox(string text, bool value, int indent = -1)
		{
			var cb = new XCheckboxView { Text = text, Checked = value };
			SetMarginsPaddingBorders(cb, indent == -1 ? LeftIndent : indent, heading: false, headingLine: false);
			return cb;
		}

		public static XNumericUpDown NumericUpDown(long[] list, long value)
		{
			return NumericUpDown("", list, value, -1);
		}
		/// <summary>
		/// Min and max are taken from the first and last entries, so an empty list throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static XNumericUpDown NumericUpDown(string name, long[] list, long value, int indent = -1)
		{
			var nud = new XCustomNumericUpDown(name)
			{
				WidthFillParent = true,
				MinValue = list[0],
				MaxValue = list[list.Length - 1],
				ValueList = list,
				Value = value,
			};

			if (indent == -1) indent = LeftIndent;
			SetMarginsPaddingBorders(nud, indent, heading: false, headingLine: false);
			return nud;
		}

		public static XView Divider()
		{
			var view = new XTextView(" ")
			{
				WidthFillParent = true,
				FontSize = 1,
			};

			// Uses the heading-line style for its top border and spacing, then replaces the
			// padding with 3 below only.
			SetMarginsPaddingBorders(view, 0, heading: false, headingLine: true);

			view.Padding = new XThickness(0, 0, 0, 3);

			return view;
		}

		public static XView ScreenEndSpace()
		{
			return new XTextView(" ")
			{
				WidthFillParent = true,
				FontSize = 1,
				BorderColor = Theme.LightBorderColor,
				Borders = new XThickness(0, 0, 0, 1),
				Margins = new XThickness(0, HeaderSpaceAbove, 0, 0),
				PaddingAll = 0,
			};
		}


		/// <summary>
		/// Overwrites margins and borders in every case, so settings made on the view beforehand
		/// are lost. Padding puts 3 past the indent: an indent of 16 gives left 19, top 3, and
		/// bottom 3 for headings only.
		/// </summary>
		public static void SetMarginsPaddingBorders(XView view, int indent, bool heading, bool headingLine)
		{
			if (heading) view.Font.Bold = true;
			if (heading || headingLine) view.WidthFillParent = true;
			if (headingLine)
			{
				view.Margins = new XThickness(0, HeaderSpaceAbove, 0, 0);

				view.Borders = BordersTopOnly;
				view.BorderColor = LightBorderColor;
			}
			else
			{
				view.MarginsAll = 0;
				view.BordersAll = 0;
			}

			view.Padding = new XThickness(indent + 3, 3, 0, heading ? 3 : 0);
		}

		public static XTextView AddLabel(XView view, string text)
		{
			return AddLabel(view, "", text, indent: 0);
		}

		/// <summary>
		/// The margins carry indent and spacing, and the label is appended to the given view.
		/// </summary>
		private static XTextView AddLabel(XView view, string name, string text, int indent, int above = 0, int below = 0)
		{
			var label = new XTextView(name, text);
			label.Margins = new XThickness(indent, above, 0, below);
			view.Add(label);
			return label;
		}

		/// <summary>
		/// Zero and negative numbers come back without a suffix. 11 to 13 are matched on the last
		/// two digits, so 112 gives 112th, while 22 gives 22nd and 101 gives 101st.
		/// </summary>
		public static string ToOrdinalText(int cardNumber)
		{
			if (cardNumber <= 0) { return cardNumber.ToString(); }

			var tens = cardNumber % 100;

			if ((tens >= 11) && (tens <= 13)) { return cardNumber.ToString() + "th"; }

			var ones = cardNumber % 10;

			switch (ones)
			{
				case 1: return cardNumber.ToString() + "st";
				case 2: return cardNumber.ToString() + "nd";
				case 3: return cardNumber.ToString() + "rd";
				default: return cardNumber.ToString() + "th";
			}
		}
	}
}
