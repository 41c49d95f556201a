using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using XLib.Drawing;
using XLib.Views;

namespace XLib.Dialogs.Parts
{
	/// <summary>
	/// Colour picker with a strip of 36 hues plus a grey chip, a 7x7 shade table for the chosen
	/// hue, and an optional sample square.
	/// </summary>
	public class XColorPickerTablesView : XCustomView
	{
		private static List<Color> _identifyColors = new List<Color> (new Color[]
		{
			Color.White, Color.Red, Color.Blue, Color.Gray, Color.DarkGreen, Color.DarkOrange, 
			Color.Black, Color.HotPink, Color.Purple, Color.Gold, Color.DeepSkyBlue, Color.Brown
		});

		private List<RectColor> _rcMainColours;
		private List<RectColor> _rcShades;
		private RectColor _rcSelectedHue;
		private RectColor _rcSelectedShade;
		private Rectangle _rectSelectedColor;

		float _hueSelected;
		float _satSelected;
		float _lumSelected;

		public XViewDrawMethod DrawColorSample;

		// Fudge for the greys that don't come out right...
		bool ShowingGreyscale;
		bool _showColorSample = true;

		public event Action SelectedColorChanged;

		/// <summary>
		/// Static and set by each constructor, so every instance shares the last device scaling
		/// applied.
		/// </summary>
		private static float SelectionBorderSize;
		class RectColor
		{
			public Rectangle Rect;
			public Color Color;
			public float Hue;
			public bool Greyscale;	// True if the color is one of the greys.

			public RectColor (int left, int top, int width, int height, Color color)
			{
				Rect = new Rectangle (left, top, width, height);
				Color = color;
			}

			public RectColor (int left, int top, int width, int height, Color color, float hue)
			{
				Rect = new Rectangle (left, top, width, height);
				Color = color;
				Hue = hue;
			}

			public RectColor (int left, int top, int width, int height, Color color, bool greyscale)
			{
				Rect = new Rectangle (left, top, width, height);
				Color = color;
				Greyscale = greyscale;
			}
		}

		public XColorPickerTablesView ()
		{
			EnableDragEvents = true;
			// Starts on pure red: hue 0, full saturation, mid lightness.
			SelectedColor = XUtils.ColorFromHSB (0, 1.0f, 0.5f);

			SelectionBorderSize = 3 * XPlatform.NativeViews.DevicePixelScaling;
		}


		/// <summary>
		/// If true then show additional color selected sample
		/// </summary>
		public bool ShowColorSample
		{
			get { return _showColorSample; }

			set
			{
				_showColorSample = value;

				RequiresLayout ();
			}
		}

		/// <summary>
		/// The selected color
		/// </summary>
		public Color SelectedColor
		{
			get { return GetProperty<Color>("SelectedColor", new Color()); }

			set
			{
				bool changed = SetProperty ("SelectedColor", value);


				Color c = value;
				// Intentional assignment: greyscale mode is on exactly when R, G and B are equal.
				if (ShowingGreyscale = c.R == c.G && c.R == c.B)
				{
					// Color will not have correct hue - fudge it...
					float h, s;
					// Hue and saturation are discarded here so returning to colour restores the
					// last real hue.
					XUtils.ToHSB (c, out h, out s, out _lumSelected);
				}
				else
				{
					XUtils.ToHSB (c, out _hueSelected, out _satSelected, out _lumSelected);
				}

				// Selection boxes are refreshed even when the value is unchanged, but the event
				// only fires on a real change.
				UpdateHueSelectionBox ();
				UpdateShadeColours ();

				Invalidate ();
				if (changed ) {
					SelectedColorChanged?.Invoke ();
				}
			}
		}


		public float SelectedHue {  get { return _hueSelected; } }
		public float SelectedSaturation {  get { return _satSelected; } }
		public float SelectedBrightness {  get { return _lumSelected; } }

		protected override Size LayoutContent (Rectangle a, bool layout)
		{
			return LayoutColorPicker1(a);
		}


		public override void OnDraw (XGraphics g)
		{
			base.OnDraw (g);
			DrawColorPicker1 (g);
		}
		
		protected override void OnUIEvent (XViewUIEventArgs args)
		{
			if (args.EventType == XViewUIEventType.Click || args.EventType == XViewUIEventType.MouseDown || args.IsDragEvent) {
				OnClickColorPicker1 (args);
			}
			base.OnUIEvent (args);
		}

		private Size LayoutColorPicker1(Rectangle constraints)
		{
			// Table view works just with a square space.
			if (constraints.HasUnconstrainedWidth() && constraints.HasUnconstrainedHeight()) {
				_rcMainColours = null;
				_rcShades = null;
				_rcSelectedHue = null;
				_rcSelectedShade = null;
				return Size.Empty;
			}
			// Make square space with valid dimension to make sure everything is laid out nicely
			if (constraints.HasUnconstrainedWidth()) {
				constraints.Width = constraints.Height;
			}
			else if (constraints.HasUnconstrainedHeight()) {
				constraints.Height = constraints.Width;
			}

			_rcMainColours = new List<RectColor>();
			_rcShades = new List<RectColor>();
			_rcSelectedHue = null;
			_rcSelectedShade = null;


			int fontHeight = Font.Height;
            // We need a margin so that the hue (the chip that selects the real hue / all the different colours), does not overlap neighouring controls.
            int margin = fontHeight * 2;
			Rectangle rcColorSampleArea;
			Rectangle rightRect;

			bool isPortrait = constraints.IsPortrait();
			if(isPortrait)
			{ 
				// Example: width 200 with margin 32 gives 168 / 9 * 3 / 2 = 18 * 3 / 2 = 27
				// pixels; integer division truncates at each step.
				var sampleWidth = (constraints.Width - margin) / 9 * 3 / 2;	// Portrait, width of the hue strip
				rightRect = new Rectangle(ContentRect.Right - fontHeight - sampleWidth, ContentRect.Top + fontHeight, sampleWidth, constraints.Height - margin);

				// The shade table is square, sized from the width left after the hue strip, margin
				// and one font height.
				var sampleHeight = constraints.Width - rightRect.Width - margin - fontHeight;
				if (_showColorSample) {
					rcColorSampleArea = new Rectangle(ContentRect.Left + fontHeight, ContentRect.Bottom - fontHeight - sampleHeight, sampleHeight, sampleHeight);
					Rectangle rectSample = new Rectangle(ContentRect.Left + fontHeight, ContentRect.Top + fontHeight, rightRect.Left - margin, rcColorSampleArea.Top - margin);
					// Get the dimension which has smaller value...
					int sampleSize = Math.Min(Math.Min(rectSample.Width, rectSample.Height), (3 * margin));
					// Centre a square sample no larger than three margins
					_rectSelectedColor = rectSample.CenterRectangle(sampleSize, sampleSize);
				} else {
					rcColorSampleArea = new Rectangle(ContentRect.Left + fontHeight, ContentRect.Top + fontHeight, rightRect.Left - margin, constraints.Height - margin).CenterRectangle(sampleHeight, sampleHeight);
					_rectSelectedColor = Rectangle.Empty;
				}
			}
			else
			{
				// As above except in this portion of the view its a landscape orientation.
				var sampleHeight = (constraints.Height - margin) / 9 * 3 / 2;	// Landscape, height of the hue strip
				rightRect = new Rectangle(ContentRect.Left + fontHeight, ContentRect.Bottom - fontHeight - sampleHeight, constraints.Width - margin, sampleHeight);

				var sampleWidth = constraints.Height - rightRect.Height - margin - fontHeight;
				if (_showColorSample) {
					rcColorSampleArea = new Rectangle(ContentRect.Right - fontHeight - sampleWidth, ContentRect.Top + fontHeight, sampleWidth, sampleWidth);
					Rectangle rectSample = new Rectangle(ContentRect.Left + fontHeight, ContentRect.Top + fontHeight, rcColorSampleArea.Left - margin, rightRect.Top - margin);
					// Get the dimension which has smaller value...
					int sampleSize = Math.Min(Math.Min(rectSample.Width, rectSample.Height), (3 * margin));
					// Centre a square sample no larger than three margins
					_rectSelectedColor = rectSample.CenterRectangle(sampleSize, sampleSize);
				} else {
					rcColorSampleArea = new Rectangle(ContentRect.Left + fontHeight, ContentRect.Top + fontHeight, constraints.Width - margin, rightRect.Top - margin).CenterRectangle(sampleWidth, sampleWidth);
					_rectSelectedColor = Rectangle.Empty;
				}
			}
			// Set up drawRect for the hue picker
			LayoutHueTable(rightRect);

			// Lay out the shade table
			LayoutShadeTable(rcColorSampleArea);

			return constraints.Size;
		}

		private void DrawColorPicker1(XGraphics g)
		{
			FillRectangle (g, _rcMainColours);
			FillRectangle (g, _rcShades);
			DrawSelectionRect (g, _rcSelectedHue);
			DrawSelectionRect (g, _rcSelectedShade);

			if (_showColorSample && _rectSelectedColor.Width > 2 && _rectSelectedColor.Height > 2) {
				XViewDrawMethod drawSample = DrawColorSample ?? new XViewDrawMethod (DefaultDrawColorSample);
				drawSample (this, g, _rectSelectedColor);
			}
		}

		/// <summary>
		/// Fill the lists of colour rectangles ready to draw
		/// </summary>
		/// <param name="drawRect"></param>
		private void LayoutHueTable(Rectangle drawRect)
		{
			var isPortrait = drawRect.IsPortrait();
			var left = drawRect.Left;
			var right = 0;
			var top = drawRect.Top;
			var bottom = 0;
			var width = drawRect.Width;
			var height = drawRect.Height;

			float hue = 0;

			// The last half-thickness of the strip is kept for the grey chip; the 36 hue chips
			// share the rest.
			var drawSize = (isPortrait ? width : height)/2;
			float mult = (isPortrait ? drawRect.Height : drawRect.Width) - drawSize;
			for (var i = 1; i <= 36; i++)
			{
				var c = XUtils.ColorFromHSB (hue, 1f, 0.5f);

				if (isPortrait) {
					// Edges come from i/36 of the span rather than a fixed step, so rounding never
					// builds up and the last hue chip ends exactly at the span.
					bottom = drawRect.Top + (int)(i / 36f*mult);
					height = bottom - top;
				} else {
					right = drawRect.Left + (int)(i / 36f*mult);
					width = right - left;
				}

				RectColor rectColor = new RectColor (left, top, width, height, c, hue);

				_rcMainColours.Add (rectColor);

				// 36 steps of 10 degrees cover hues 0 to 350.
				hue += 10;

				if (isPortrait) {
					top = bottom;
				} else {
					left = right;
				}
			}
			// The grey chip is always the final entry; UpdateHueSelectionBox relies on that.
			if (isPortrait) {
				_rcMainColours.Add (new RectColor(left, top, width, drawRect.Bottom - top, Color.Gray, true));
			} else {
				_rcMainColours.Add (new RectColor(left, top, drawRect.Right - left, height, Color.Gray, true));
			}

			UpdateHueSelectionBox ();
		}

		private void UpdateHueSelectionBox()
		{
			// The hue table is null before layout; selection is then left unchanged.
			if (_rcMainColours != null && _rcMainColours.Count > 0) {
				if (ShowingGreyscale) {
					_rcSelectedHue = _rcMainColours[_rcMainColours.Count - 1];
				} else {
					// Starting at 100 means a hue more than 100 degrees from every chip leaves the
					// previous box selected; the difference does not wrap, so hue 355 matches 350.
					float minHueDiff = 100;
					foreach (var rc in _rcMainColours)
					{
						var d = Math.Abs (rc.Hue - _hueSelected);
						if (d < minHueDiff)
						{
							minHueDiff = d;
							_rcSelectedHue = rc;
						}
					}
				}
			}
		}


		/// <summary>
		/// Fill the lists of colour rectangles ready to draw
		/// </summary>
		/// <param name="drawRect"></param>
		private void LayoutShadeTable(Rectangle drawRect)
		{
			int top = drawRect.Top;

			for (var i = 1; i <= 7; i++)
			{
				int left = drawRect.Left;

				// As with the hue strip, edges are fractions of the full size so 7 cells fill it
				// exactly.
				int bottom = drawRect.Top + (int)((i / 7.0f) * drawRect.Height);
				int vSize = bottom - top;

				for (var j = 1; j <= 7; j++)
				{
					int right = drawRect.Left + (int)((j / 7.0f) * drawRect.Width);
					int hSize = right - left;

					RectColor rectColor = new RectColor(left, top, hSize, vSize, Color.Transparent);
					_rcShades.Add(rectColor);

					left = right;
				}

				top = bottom;
			}
			UpdateShadeColours ();
		}

		/// <summary>
		/// Recalculate lightness/saturation shade colours based on the selected color.
		/// </summary>
		private void UpdateShadeColours()
		{
			_rcSelectedShade = null;

			if (_rcShades == null)
				return;

			// In greyscale mode only row 3 (seven greys) and the ends of row 4 (white, black) are
			// used; other cells are transparent and cannot be clicked.
			int rowGrey = 3;
			int rowCol = rowGrey + 1;
			float saturation = 1;
			int rcCount = _rcShades.Count;
			int iPos = 0;
			// Running smallest distance; the closest chip to the selected colour gets the
			// selection box.
			float bestSelDiff = 100;

			// Colour slot
			for (int i = 1; i <= 7; i++)
			{
				// Lightness falls along each row.
				float lum = 0.8f;
				// Lightness runs 0.8, 0.7 down to 0.2 across a row; iPos walks the flat 49-cell
				// list row by row.
				for (int j = 1; j <= 7; lum += -0.1f, j++, iPos++)
				{
					// Stops quietly if called before the table holds all 49 cells.
					if (!XLog.Assert (iPos < rcCount, "UpdateShadeColours", "UpdateShadeColours"))
						return;

					RectColor rectColor = _rcShades [iPos];

					float? colourSelDiff = null;

					if (ShowingGreyscale)
					{
						rectColor.Greyscale = true;
						if (i == rowGrey)
						{
							// 7 Different shades at different lightness
							rectColor.Color = XUtils.ColorFromHSB (0, 0, lum);
							colourSelDiff = Math.Abs (lum - _lumSelected);
						}
						else if (i == rowCol && j == 1)
						{
							// White...
							rectColor.Color = Color.White;
							colourSelDiff = Math.Abs (1f - _lumSelected);
						}
						else if (i == rowCol && j == 7)
						{
							// Black...
							rectColor.Color = Color.Black;
							colourSelDiff = Math.Abs (0f - _lumSelected);
						}
						else
						{
							rectColor.Color = Color.Transparent;
							// Nothing - an empty chip.
						}
					} 
					else 
					{
						rectColor.Greyscale = false;
						// Saturation drops from 1.0 on row 1 to 0.4 on row 7.
						rectColor.Color = XUtils.ColorFromHSB (_hueSelected, saturation, lum);
						// Distance adds the saturation and lightness gaps; hue is equal for every
						// chip.
						colourSelDiff = Math.Abs (saturation - _satSelected) + Math.Abs (lum - _lumSelected);
					}

					if (colourSelDiff != null && (_rcSelectedShade == null || bestSelDiff > colourSelDiff))
					{
						bestSelDiff = (float)colourSelDiff;
						_rcSelectedShade = rectColor;
						// This is where we decide best chip that will be selected.
					}
				}
				// Less saturated on each following row
				saturation += -0.1f;
			}
		}

        /// <summary>
        /// Fill rectangles in the supplied list, assumed to be one of the two tables.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rcColor"></param>
        private void FillRectangle(XGraphics g, List<RectColor> rcColor)
        {
            if (rcColor == null)
                return;

            foreach (RectColor rc in rcColor)
            {
				// White chips are outlined rather than filled so they stay visible on a white
				// background.
				if (rc.Color == Color.White) {
					// Around white...
					g.DrawRectangle (new XPen (Color.Black, 1 * XPlatform.NativeViews.DevicePixelScaling), rc.Rect);
				} else {
					g.FillRectangle (rc.Color, rc.Rect);
				}

            }
        }

        /// <summary>
        /// Draw a box around the selectd rectangle in the supplied list, assumed to be one of the two tables.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rectColor"></param>
        private void DrawSelectionRect(XGraphics g, RectColor rectColor)
        {
            if (rectColor == null)
                return;

			// Greys other than white and black get a black selection border; everything else uses
			// dim grey.
			Color c = rectColor.Greyscale && rectColor.Color.ToArgb () != Color.White.ToArgb () && rectColor.Color.ToArgb () != Color.Black.ToArgb () ? Color.Black : Color.DimGray;
			XPen p = new XPen (c, SelectionBorderSize);

			// Make it wider
			Rectangle r = rectColor.Rect;
			// Inflated by the border width so the box sits outside the chip.
			r.Inflate ((int)SelectionBorderSize, (int)SelectionBorderSize);
			g.DrawRectangle (p, r);
        }

        /// <summary>
        /// Default draw method for drawing the sample rect - which shows the actual selected rect.
        /// </summary>
		public static void DefaultDrawColorSample(XView xView, XGraphics graphics, Rectangle drawRect)
		{
			Color c = xView.GetProperty<Color> ("SelectedColor", new Color ());
			graphics.FillRectangle (c, drawRect);
            XPen p = new XPen(Color.Black, SelectionBorderSize);
			graphics.DrawRectangle(p, drawRect);
		}

		private void OnClickColorPicker1(XViewUIEventArgs args)
		{
			if (_rcMainColours != null) {
				foreach (RectColor rc in _rcMainColours) {
					if (rc.Rect.Contains (args.Location)) {
						// Clicking the grey chip while already in greyscale does nothing.
						if (ShowingGreyscale && rc.Greyscale)
							return;

						float h, s, l;
						XUtils.ToHSB (SelectedColor, out h, out s, out l);
						float hc, sc, lc;
						XUtils.ToHSB (rc.Color, out hc, out sc, out lc);
						if (ShowingGreyscale) {
							ShowingGreyscale = false;
							// Fudge, are very light & very dark greys?
							if (_lumSelected > 0.8f) {
								_lumSelected = 0.8f;
							} else if (_lumSelected < 0.2f) {
								_lumSelected = 0.2f;
							} else {
								_lumSelected = (float)Math.Round (_lumSelected, 2);
							}
							// Uses the saved saturation with the new hue, because the grey value
							// itself has none.
							SelectedColor = XUtils.ColorFromHSB (hc, _satSelected, _lumSelected);
						} else {
							if (rc.Greyscale) {
								ShowingGreyscale = true;
								SelectedColor = XUtils.ColorFromHSB (0, 0, l);
							} else {
								SelectedColor = XUtils.ColorFromHSB (hc, s, l);
							}
						}
						return;
					}
				}
			}

			if (_rcShades != null) {
				foreach (RectColor rc in _rcShades) {
					if (rc.Rect.Contains (args.Location) && rc.Color != Color.Transparent) {
						float h, s, l;
						XUtils.ToHSB (SelectedColor, out h, out s, out l);
						float hc, sc, lc;
						XUtils.ToHSB (rc.Color, out hc, out sc, out lc);
						// Keeps the current hue and takes saturation and lightness from the chip,
						// so greys do not lose the remembered hue.
						SelectedColor = XUtils.ColorFromHSB (h, sc, lc);
						return;
					}
				}
			}
		}
	}
}
