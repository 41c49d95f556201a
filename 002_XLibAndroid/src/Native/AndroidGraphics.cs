/*
 * Draws XLib pens, brushes, paths, text and bitmaps onto the single Android Canvas given to the
 * constructor. All shape drawing goes through one shared Paint, so each method sets the color,
 * width and style it needs right before drawing. Methods undo the antialias flag, shader or color
 * filter they turn on so later calls are not affected. Clipping uses Canvas.Save, then ClipRect,
 * then Restore around one draw, and path clips come from the path's own ClipRect. Gradient brushes
 * become a LinearGradient across the target bounds, and text is laid out with StaticLayout after
 * its size is converted from sp to pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using XLib;
using XLib.Drawing;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Color = System.Drawing.Color;

namespace XLibAndroid.Native
{
	public class AndroidGraphics : XLib.Native.NativeGraphics, IDisposable
	{
		Context _context;
		Canvas _canvas;
		Rectangle _bounds;
		float [][] _colorMatrix;
		/// <summary>
		/// Reused by every shape and image call instead of allocating a Paint per draw, so every
		/// call sets the properties it relies on before drawing.
		/// </summary>
		Android.Graphics.Paint _paint = new Android.Graphics.Paint();
		/// <summary>
		/// Used only by DrawText; its font, size, color and antialias are set again on every call.
		/// </summary>
		TextPaint _textPaint = new TextPaint();

		/// <summary>
		/// Initializes a new instance of the <see cref="XLibAndroid.Native.AndroidGraphics"/> class.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="canvas">Canvas.</param>
		/// <param name="bounds">Bounds.</param>
		public AndroidGraphics (Context context, Canvas canvas, Rectangle bounds)
		{
			_context = context;
			_canvas = canvas;
			_bounds = bounds;
		}

		public void Dispose ()
		{
		}

		/// <summary>
		/// Gets bounds.
		/// </summary>
		public Rectangle Bounds { get => _bounds; }

		/// <summary>
		/// Draws a line.
		/// </summary>
		/// <param name="pen">Pen.</param>
		/// <param name="x">Start position x-coordinate.</param>
		/// <param name="y">Start position y-coordinate.</param>
		/// <param name="x2">End position x-coordinate.</param>
		/// <param name="y2">End position y-coordinate.</param>
		public void DrawLine (XPen pen, int x, int y, int x2, int y2) {
			_paint.Color = Utils.ToAndroidColor (pen.Color);
			_paint.StrokeWidth = pen.Width;
			_paint.StrokeCap = NativeLineCap (pen.LineCap);
			_paint.SetStyle (Android.Graphics.Paint.Style.Stroke);
			_canvas.DrawLine (x, y, x2, y2, _paint);
		}

		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="pen">Pen.</param>
		/// <param name="rect">Rectangle.</param>
		/// <param name="startAngle">Start angle.</param>
		/// <param name="sweepAngle">Sweep angle.</param>
		public void DrawArc (XPen pen, Rectangle rect, float startAngle, float sweepAngle)
		{
			_paint.Color = Utils.ToAndroidColor (pen.Color);
			_paint.StrokeWidth = pen.Width;
			_paint.StrokeCap = NativeLineCap (pen.LineCap);
			_paint.SetStyle (Android.Graphics.Paint.Style.Stroke);

			RectF o = new RectF ();
			o.Set (rect.Left, rect.Top, rect.Right, rect.Bottom);
			_paint.AntiAlias = true;
			_canvas.DrawArc (o, startAngle, sweepAngle, false, _paint);
			_paint.AntiAlias = false;
		}

		/// <summary>
		/// Fills an ellipse.
		/// </summary>
		/// <param name="color">Color.</param>
		/// <param name="rect">Rectangle.</param>
		public void FillEllipse (Color color, Rectangle rect)
		{
			_paint.Color = Utils.ToAndroidColor (color);
			_paint.StrokeWidth = 1;
			_paint.SetStyle (Android.Graphics.Paint.Style.FillAndStroke);

			RectF o = new RectF ();
			// The oval is inset one pixel on each side, which keeps the centred 1-pixel
			// FillAndStroke outline inside rect.
			o.Set (rect.Left + 1, rect.Top + 1, rect.Right - 1, rect.Bottom - 1);
			_paint.AntiAlias = true;
			_canvas.DrawOval (o, _paint);
			_paint.AntiAlias = false;
		}

		/// <summary>
		/// Draws rectangle.
		/// </summary>
		/// <param name="pen">Pen.</param>
		/// <param name="rect">Rectangle.</param>
		public void DrawRectangle (XPen pen, Rectangle rect)
		{
			_paint.Color = Utils.ToAndroidColor (pen.Color);
			_paint.StrokeWidth = pen.Width;
			_paint.StrokeCap = NativeLineCap (pen.LineCap);
			_paint.SetStyle (Android.Graphics.Paint.Style.Stroke);

			// Each edge is drawn half the pen width inward because Android centres a stroke on its
			// line; for example, width 4 on rect (0,0,100,50) draws the top edge at y=2, covering
			// y 0 to 4 and staying inside rect.
			float sw = pen.Width / 2.0f;
			float left = rect.Left;
			float right = rect.Right;
			float top = rect.Top;
			float bottom = rect.Bottom;
			
			// The four sides run top, right, bottom, left, and each spans the full side so the
			// corners are covered by overlapping strokes.
			_canvas.DrawLine (left, top + sw, right, top + sw, _paint);
			_canvas.DrawLine (right - sw, top, right - sw, bottom, _paint);
			_canvas.DrawLine (right, bottom - sw, left, bottom - sw, _paint);
			_canvas.DrawLine (left + sw, bottom, left + sw, top, _paint);
		}

		/// <summary>
		/// Fills a rectangle.
		/// </summary>
		/// <param name="color">Color.</param>
		/// <param name="rect">Rectangle.</param>
		public void FillRectangle (Color color, Rectangle rect) {
			_paint.Color = Utils.ToAndroidColor (color);
			_paint.StrokeWidth = 1;
			_paint.SetStyle (Android.Graphics.Paint.Style.FillAndStroke);
			_canvas.DrawRect (Utils.ToRect (rect), _paint);
		}

		public void FillRectangle (XBrush brush, Rectangle rect) {
			if (!XLog.AssertNotNull (brush, "xbrush", "FillRectangle")) {
				return;
			}
			Android.Graphics.Rect r = new Android.Graphics.Rect (rect.Left, rect.Top, rect.Right, rect.Bottom);
			_paint.SetStyle (Android.Graphics.Paint.Style.FillAndStroke);
			_paint.AntiAlias = true;
			// Only solid and gradient brushes are handled; a brush of any other type draws nothing
			// here.
			if (brush is XSolidBrush) {
				XSolidBrush solidBrush = (XSolidBrush)brush;
				_paint.Color = Utils.ToAndroidColor (solidBrush.Color);
				_canvas.DrawRect (r, _paint);
			} else if (brush is XGradientBrush) {
				Shader shader = NativeGradientBrush ((XGradientBrush)brush, rect.Left, rect.Top, rect.Right, rect.Bottom);
				// Setting Color earlier also sets alpha, so alpha is forced to opaque here so the
				// gradient is not faded by an alpha left from a previous draw.
				_paint.Alpha = 255;
				_paint.SetShader (shader);
				_canvas.DrawRect (r, _paint);
				// The shader must be cleared, or the shared paint would keep drawing this gradient
				// in later solid-color calls.
				_paint.SetShader (null);
			}
			_paint.AntiAlias = false;
		}

		public void DrawPath (XPen pen, XGraphicsPath path)
		{
			_paint.Color = Utils.ToAndroidColor (pen.Color);
			_paint.StrokeWidth = pen.Width;
			_paint.StrokeCap = NativeLineCap (pen.LineCap);
			_paint.StrokeJoin = NativeLineJoin (pen.LineJoin);
			_paint.SetStyle (Android.Graphics.Paint.Style.Stroke);

			// The cast requires the path to have been created as an AndroidGraphicsPath; any other
			// XGraphicsPath throws InvalidCastException here.
			AndroidGraphicsPath r = (AndroidGraphicsPath)path;
			// An empty ClipRect means no clipping; otherwise the canvas state is saved so the
			// Restore below removes only this clip.
			bool t = path.ClipRect.IsEmpty;
			if (!t) {
				_canvas.Save ();
				_canvas.ClipRect (Utils.ToRect (path.ClipRect));
			}
			_paint.AntiAlias = true;
			_canvas.DrawPath (r.nativePath (), _paint);
			_paint.AntiAlias = false;
			if (!t) {
				_canvas.Restore ();
			}
		}

		public void FillPath (Color color, XGraphicsPath path) {
			_paint.Color = Utils.ToAndroidColor (color);
			_paint.SetStyle (Android.Graphics.Paint.Style.Fill);
			AndroidGraphicsPath r = (AndroidGraphicsPath)path;
			bool t = path.ClipRect.IsEmpty;
			if (!t) {
				_canvas.Save ();
				_canvas.ClipRect (Utils.ToRect (path.ClipRect));
			}
			_paint.AntiAlias = true;
			_canvas.DrawPath (r.nativePath (), _paint);
			_paint.AntiAlias = false;
			if (!t) {
				_canvas.Restore ();
			}
		}

		/// <summary>
		/// Unlike the color overload, the gradient case sizes the shader from the path's tracked
		/// bounds, so the gradient spans the whole path.
		/// </summary>
		public void FillPath (XBrush brush, XGraphicsPath path) {
			if (!XLog.AssertNotNull (brush, "xbrush", "FillPath")) {
				return;
			}
			if (!XLog.AssertNotNull (path, "xpath", "FillPath")) {
				return;
			}
			bool noClip = path.ClipRect.IsEmpty;
			if (!noClip) {
				_canvas.Save ();
				_canvas.ClipRect (Utils.ToRect (path.ClipRect));
			}
			_paint.SetStyle (Android.Graphics.Paint.Style.FillAndStroke);
			AndroidGraphicsPath androidPath = (AndroidGraphicsPath)path;
			_paint.AntiAlias = true;
			if (brush is XSolidBrush) {
				XSolidBrush solidBrush = (XSolidBrush)brush;
				_paint.Color = Utils.ToAndroidColor (solidBrush.Color);
				_canvas.DrawPath (androidPath.nativePath (), _paint);
			} else if (brush is XGradientBrush) {
				Shader shader = NativeGradientBrush ((XGradientBrush)brush, path.BoundsLeft, path.BoundsTop, path.BoundsRight, path.BoundsBottom);
				_paint.Alpha = 255;
				_paint.SetShader (shader);
				_canvas.DrawPath (androidPath.nativePath (), _paint);
				_paint.SetShader (null);
			}
			_paint.AntiAlias = false;
			if (!noClip) {
				_canvas.Restore ();
			}
		}

		public void DrawText (string s, XFont f, Rectangle r, Color c, XContentAlignment ca)
		{
			AndroidPlatform.SetTextPaintFontProperties (_textPaint, f);

			float size_dips = (float)f.Size;
			float size_px = TypedValue.ApplyDimension (ComplexUnitType.Sp, size_dips, _context.Resources.DisplayMetrics);	// convert dips to pixel using device screen resolution

			_textPaint.TextSize = size_px;
			_textPaint.Color = Utils.ToAndroidColor (c);
			_textPaint.AntiAlias = true;

			// AlignOpposite and AlignNormal follow the paragraph direction, so End and Start flip
			// for right-to-left text; anything other than End or Center is treated as Start.
			Android.Text.Layout.Alignment txtalignment;
			if (ca.HorizontalAlignment == XAlignment.End) {
				txtalignment = Android.Text.Layout.Alignment.AlignOpposite;
			} else if (ca.HorizontalAlignment == XAlignment.Center) {
				txtalignment = Android.Text.Layout.Alignment.AlignCenter;
			} else {
				txtalignment = Android.Text.Layout.Alignment.AlignNormal;
			}
			StaticLayout lyt;
            // StaticLayout.Builder exists only from API 23; older devices use the constructor with
            // the same spacing (multiplier 1, extra 0) and include-pad settings.
            if (Utils.ApiAtLeast(XLib.Native.OSAndroid.AndroidVersion.Android_6_Api_23_Marshmallow))
            {
				// The layout wraps text to r.Width, so r must have a positive width.
				StaticLayout.Builder builder = StaticLayout.Builder.Obtain (s, 0, s.Length, _textPaint, r.Width);
				builder.SetAlignment (txtalignment);
				builder.SetLineSpacing (0.0f, 1.0f);
				builder.SetIncludePad (true);
				lyt = builder.Build ();
			} else {
				lyt = new StaticLayout (s, _textPaint, r.Width, txtalignment, 1.0f, 0.0f, true);
			}  

			float y = r.Top;		// valign top
			float x = r.Left;

			// Vertical alignment applies only when the laid-out text is shorter than r; taller
			// text stays top-aligned and is cut off by the clip below. For example, r.Height 100
			// and lyt.Height 40 with Center give y = r.Top + 30.
			if (lyt.Height < r.Height) {
				if (ca.VerticalAlignment == XAlignment.Center) {
					y = r.Top + ((r.Height - lyt.Height) / 2);
				} else if (ca.VerticalAlignment == XAlignment.End) {
					y = r.Bottom - lyt.Height;
				}
			}

			// The clip and the translation both live inside this Save/Restore pair, so neither
			// leaks into later drawing.
			_canvas.Save ();
			_canvas.ClipRect (Utils.ToRect (r));
			_canvas.Translate (x, y);
			lyt.Draw (_canvas);
			_canvas.Restore ();
		}

		/// <summary>
		/// Draws an image (no scaling, clip rect).
		/// </summary>
		/// <param name="b">The bitmap object.</param>
		/// <param name="src">Source rectangle.</param>
		public void DrawImage (XBitmap b, Rectangle src) 
        {
			// Draws fully opaque with no extra clip.
			DrawImage (b, src, 1.0f);
		}

		public void DrawImage (XBitmap b, Rectangle src, Rectangle clip, float alpha) 
        {
			// An empty clip rectangle means the image is drawn without clipping.
			if (clip.IsEmpty) { 
				DrawImage (b, src, alpha);
			}
			else {
				_canvas.Save ();
				_canvas.ClipRect (Utils.ToRect (clip));
				DrawImage (b, src, alpha);
				_canvas.Restore ();
			}
		}

		private void DrawImage (XBitmap b, Rectangle r, float alpha) 
        {
			if (b != null && (b.NativeObject != null)) {
				// A null source rectangle makes Android scale the whole bitmap into dst.
				Android.Graphics.Rect src = null;
				Android.Graphics.Rect dst = new Android.Graphics.Rect ();
				dst.Set (r.Left, r.Top, r.Right, r.Bottom);

				// The current filter is kept so it can be put back after a color matrix is
				// applied.
				Android.Graphics.ColorFilter previous = _paint.ColorFilter;
				_paint.Alpha = 255;

				// Partial alpha and the color matrix are exclusive: when alpha is below 1 the
				// matrix is not applied. For example, alpha 0.5 gives paint alpha 127.
				if (alpha < 1.0f) {
					_paint.Alpha = (int)(255 * alpha);
				} else if (ColorMatrix != null) {
 					// Android expects a 4x5 row-major array of 20 values, so row i of ColorMatrix
 					// is copied to offset i*5; only the first four rows are used and each must fit
 					// in five slots.
 					float[] array = new float[20];
					for (int i = 0; i < 4; i++) {
						float[] source = ColorMatrix [i];
						int j = i * 5;
						source.CopyTo (array, j);
						// A negative red, green or blue coefficient in a row forces that row's
						// offset to 255. For example, row {-1,0,0,0,0} yields R' = 255 - R.
						if (source [0] < 0 || source [1] < 0 || source [2] < 0) {
							array [j + 4] = 255f;
						}
					}
					Android.Graphics.ColorMatrixColorFilter filter = new Android.Graphics.ColorMatrixColorFilter (array);
					_paint.SetColorFilter (filter);
				}

				_paint.FilterBitmap = true;
				_paint.Dither = true;

                // A native object that is not an Android Bitmap gives null here; the assertion
                // then reports it and the draw is skipped.
                Android.Graphics.Bitmap bmp = b.NativeObject as Android.Graphics.Bitmap;

                if (XLog.AssertNotNull(bmp, "bmp", "DrawImage"))
                {
                    _canvas.DrawBitmap(bmp, src, dst, _paint);
                }

				// Only the state changed above is restored, matching the same branch order.
				if (alpha < 1.0f) {
					_paint.Alpha = 255;
				} else if (ColorMatrix != null) {
					_paint.SetColorFilter (previous);
				}
			}
		}

		public float [][] ColorMatrix { get => _colorMatrix; }

		/// <summary>
		/// LineCap to Android.Graphics.Cap
		/// </summary>
		/// <returns>The cap.</returns>
		/// <param name="lineCap">Line cap.</param>
		public static Android.Graphics.Paint.Cap NativeLineCap (XLineCap lineCap) 
        {
			// Any value not listed falls back to Butt.
			switch (lineCap) {
			case XLineCap.Flat:
				return Android.Graphics.Paint.Cap.Butt;
			case XLineCap.Square:
				return Android.Graphics.Paint.Cap.Square;
			case XLineCap.Round:
				return Android.Graphics.Paint.Cap.Round;
			}
			return Android.Graphics.Paint.Cap.Butt;
		}

		/// <summary>
		/// LineJoin to Android.Graphics.Join
		/// </summary>
		/// <returns>The join.</returns>
		/// <param name="lineJoin">Line join.</param>
		public static Android.Graphics.Paint.Join NativeLineJoin (XLineJoin lineJoin) 
        {
			// Any value not listed falls back to Miter.
			switch (lineJoin) {
			case XLineJoin.Mitre:
				return Android.Graphics.Paint.Join.Miter;
			case XLineJoin.Bevel:
				return Android.Graphics.Paint.Join.Bevel;
			case XLineJoin.Round:
				return Android.Graphics.Paint.Join.Round;
			}
			return Android.Graphics.Paint.Join.Miter;
		}

		/// <summary>
		/// Builds a gradient line through the box centre at brush.Angle degrees. The end point lies
		/// max(w,h)/2 from the centre and has each coordinate clamped into the box. The start point
		/// mirrors the end through the centre, and Clamp extends the end colors beyond the line.
		/// For box (0,0,100,50) at 0 degrees the line runs (0,25) to (100,25); at 90 degrees the
		/// end y of 75 is clamped to 50, giving (50,0) to (50,50).
		/// </summary>
		private Shader NativeGradientBrush(XGradientBrush brush, float x, float y, float x2, float y2) 
        {
			float w = x2 - x;
			float h = y2 - y;
			float cx = x + (w / 2);
			float cy = y + (h / 2);
			double beta = Math.PI / 180.0 * brush.Angle;
			double d = Math.Max (w, h) / 2;
			double lx2 = Math.Cos (beta) * d;
			double ly2 = Math.Sin (beta) * d;
			lx2 += cx;
			ly2 += cy;
			if (lx2 < x) {
				lx2 = x;
			}
			if (lx2 > x2) {
				lx2 = x2;
			}
			if (ly2 < y) {
				ly2 = y;
			}
			if (ly2 > y2) {
				ly2 = y2;
			}
			float lx1 = cx - ((float)lx2 - cx);
			float ly1 = cy - ((float)ly2 - cy);
			return new LinearGradient (lx1, ly1, (float)lx2, (float)ly2, Utils.ToAndroidColor(brush.Color1), Utils.ToAndroidColor (brush.Color2), Shader.TileMode.Clamp);
		}

	}
}
