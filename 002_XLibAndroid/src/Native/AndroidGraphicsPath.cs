/*
 * Builds an Android Path and keeps the base class's bounding box (BoundsLeft, Top, Right, Bottom)
 * in step with every point added, which AndroidGraphics uses to size gradient fills. Text is added
 * as glyph outlines, placed by the same alignment steps that TextBounds runs to measure without
 * adding anything. Offset moves the path, its bounds and, when set, the integer clip rectangle,
 * carrying fractional remainders between calls. Reset clears the path, bounds, text flag and those
 * remainders together.
 */
using System.IO;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using XLib;

namespace XLibAndroid.Native
{
	public class AndroidGraphicsPath : XLib.Drawing.XGraphicsPath
	{
		Context _context;
		/// <summary>
		/// Created on the first AddText or TextBounds call and reused after that.
		/// </summary>
		TextPaint _textPaint;
		Android.Graphics.Path _path = new Android.Graphics.Path ();
		/// <summary>
		/// Fractional parts of offsets that have not yet been applied to the integer ClipRect.
		/// </summary>
		float _clipRemainderX, _clipRemainderY;
		/// <summary>
		/// Set by AddText and cleared only by Reset.
		/// </summary>
		public bool ContainsText = false;

		public AndroidGraphicsPath (Context context)
		{
			_context = context;
		}

		/// <summary>
		/// Returns the live path rather than a copy, so changes made through it also change this
		/// object's shape but not its tracked bounds.
		/// </summary>
		public Android.Graphics.Path nativePath () 
        {
			return _path;
		}

		public override void Reset () 
        {
			_path.Reset ();

			base.BoundsReset ();
			ContainsText = false;
			_clipRemainderX = 0f;
			_clipRemainderY = 0f;
		}

		public override void Offset (float dx, float dy) 
        {
			_path.Offset (dx, dy);

			base.BoundsLeft += dx;
			base.BoundsRight += dx;
			base.BoundsTop += dy;
			base.BoundsBottom += dy;

			if (!ClipRect.IsEmpty) {
				// The clip rect moves by whole pixels only, so the fractional part is carried
				// over to later offsets to keep it within half a pixel of the path.
				_clipRemainderX += dx;
				_clipRemainderY += dy;
				// For example, two offsets of 0.4 first round to 0 with remainder 0.4, then 0.8
				// rounds to 1 with remainder -0.2; Math.Round rounds a remainder of exactly 0.5 to
				// 0.
				int ix = (int)System.Math.Round (_clipRemainderX);
				int iy = (int)System.Math.Round (_clipRemainderY);
				_clipRemainderX -= ix;
				_clipRemainderY -= iy;
				ClipRect.Offset (ix, iy);
			}
		}

		public override void MoveTo (float x, float y) 
        {
			_path.MoveTo (x, y);

			base.BoundsInclude (x, y);
		}

		public override void LineTo (float x, float y) 
        {
			_path.LineTo (x, y);

			base.BoundsInclude (x, y);
		}

		/// <summary>
		/// Adds Arc to Path.
		/// </summary>
		/// <param name="x">x-coordinate of upper left point of Arc.</param>
		/// <param name="y">y-coordinate of upper left point of Arc.</param>
		/// <param name="width">width of Arc.</param>
		/// <param name="height">Height of Arc.</param>
		/// <param name="startAngle">start angle in degress.</param>
		/// <param name="sweepAngle">sweep angle in degress.</param>
		public override void ArcTo (float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			// Bounds take the corners of the arc's oval, not the arc itself, so they can be larger
			// than the drawn arc.
			_path.ArcTo (new RectF (x, y, x + width, y + height), startAngle, sweepAngle);

			base.BoundsInclude (x, y);
			base.BoundsInclude (x + width, y + height);
		}
		
		/// <summary>
		/// Adds a line to Path
		/// </summary>
		/// <param name="x">x-coordinate of start point</param>
		/// <param name="y">y-coordinate of start point.</param>
		/// <param name="x2">x-coordinate of End point</param>
		/// <param name="y2">y-coordinate of End point</param>
		public override void AddLine (float x, float y, float x2, float y2) 
        {
			// MoveTo starts a new contour, so this line is not joined to the previous segment.
			_path.MoveTo (x, y);
			_path.LineTo (x2, y2);

			base.BoundsInclude (x, y);
			base.BoundsInclude (x2, y2);
		}

		public override void AddText (string text, XLib.Drawing.XFont font, RectangleF r, XLib.XContentAlignment ca) 
        {
			if (_textPaint == null) {
				_textPaint = new TextPaint ();
			}
			AndroidPlatform.SetTextPaintFontProperties (_textPaint, font);

			float size_dips = (float)font.Size;
			float size_px = TypedValue.ApplyDimension (ComplexUnitType.Sp, size_dips, _context.Resources.DisplayMetrics);

			_textPaint.TextSize = size_px;
			_textPaint.AntiAlias = true;

			// Width is unconstrained, so the text is measured as a single line; AlignContent then
			// places that size inside r according to ca, and x is the anchor that matches the
			// chosen Paint.Align.
			System.Drawing.Size size = XLib.XPlatform.MeasureText (font, text, XObject.UnconstrainedSize.Width, true);
			Rectangle bounds = r.ToRectangle (false).AlignContent (size, ca);

			float x;
			switch (ca.HorizontalAlignment) {
			case XLib.XAlignment.Start:
				_textPaint.TextAlign = Android.Graphics.Paint.Align.Left;
				x = bounds.Left;
				break;
			case XLib.XAlignment.End:
				_textPaint.TextAlign = Android.Graphics.Paint.Align.Right;
				x = bounds.Right;
				break;
			default:
				_textPaint.TextAlign = Android.Graphics.Paint.Align.Center;
				x = (bounds.Left + bounds.Right) / 2f;
				break;
			}
			// In Android, Descent is positive below the baseline, so this puts the baseline just
			// far enough up for descenders to end at bounds.Bottom.
			float y = bounds.Bottom - _textPaint.GetFontMetrics ().Descent;

			Android.Graphics.Path text_path = new Android.Graphics.Path ();
			_textPaint.GetTextPath (text, 0, text.Length, x, y, text_path);
			text_path.Close ();

			_path.AddPath (text_path, 0, 0);

			RectF text_bounds = new RectF ();
			// Passing false gives bounds from the outline's control points, which can be slightly
			// larger than the glyphs.
			text_path.ComputeBounds (text_bounds, false);
			base.BoundsInclude (text_bounds.Left, text_bounds.Top);
			base.BoundsInclude (text_bounds.Right, text_bounds.Bottom);

			ContainsText = true;
		}

		/// <summary>
		/// Runs the same steps as AddText and returns the outline's bounds, but leaves the path,
		/// the tracked bounds and ContainsText unchanged. The two methods must stay identical for
		/// this measurement to match what AddText adds.
		/// </summary>
		public override Rectangle TextBounds (string text, XLib.Drawing.XFont font, RectangleF r, XLib.XContentAlignment ca) 
        {
			if (_textPaint == null) {
				_textPaint = new TextPaint ();
			}
			AndroidPlatform.SetTextPaintFontProperties (_textPaint, font);

			float size_dips = (float)font.Size;
			float size_px = TypedValue.ApplyDimension (ComplexUnitType.Sp, size_dips, _context.Resources.DisplayMetrics);

			_textPaint.TextSize = size_px;
			_textPaint.AntiAlias = true;

			System.Drawing.Size size = XLib.XPlatform.MeasureText (font, text, XObject.UnconstrainedSize.Width, true);
			Rectangle bounds = r.ToRectangle (false).AlignContent (size, ca);

			float x;
			switch (ca.HorizontalAlignment) {
			case XLib.XAlignment.Start:
				_textPaint.TextAlign = Android.Graphics.Paint.Align.Left;
				x = bounds.Left;
				break;
			case XLib.XAlignment.End:
				_textPaint.TextAlign = Android.Graphics.Paint.Align.Right;
				x = bounds.Right;
				break;
			default:
				_textPaint.TextAlign = Android.Graphics.Paint.Align.Center;
				x = (bounds.Left + bounds.Right) / 2f;
				break;
			}
			float y = bounds.Bottom - _textPaint.GetFontMetrics ().Descent;

			Android.Graphics.Path text_path = new Android.Graphics.Path ();
			_textPaint.GetTextPath (text, 0, text.Length, x, y, text_path);
			text_path.Close ();

			RectF text_bounds = new RectF ();
			text_path.ComputeBounds (text_bounds, false);
			return Utils.ToNetRectangle (text_bounds);
		}
	}
}
