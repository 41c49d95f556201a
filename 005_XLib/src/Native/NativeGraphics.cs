/*
 * Platform drawing surface contract: lines, arcs, ellipses, rectangles, paths, text and images,
 * drawn within its Bounds.
 */
using System;
using System.Resources;
using System.Drawing;

using XLib.Services;
using XLib.Drawing;

namespace XLib.Native
{
	/// <summary>
	/// Derives from IDisposable, so callers should dispose it once drawing is done.
	/// </summary>
	public interface NativeGraphics : IDisposable
	{
		Rectangle Bounds { get; }

		void DrawLine (XPen p, int left, int top, int right, int bottom);
		void DrawArc (XPen p, Rectangle drawRect, float fromAngle, float toAngle);

		void FillEllipse (Color c, Rectangle drawRect);
	
		void DrawRectangle (XPen p, Rectangle drawRect);
		/// <summary>
		/// Fills can use a plain Color or an XBrush; paths offer the same two choices.
		/// </summary>
		void FillRectangle (Color c, Rectangle drawRect);
		void FillRectangle (XBrush b, Rectangle drawRect);

		void DrawPath (XPen p, XGraphicsPath path);
		void FillPath (Color c, XGraphicsPath path);
		void FillPath (XBrush b, XGraphicsPath path);

		void DrawText (string text, XFont font, Rectangle drawRect, Color c, XContentAlignment ca);

		void DrawImage (XBitmap image, Rectangle drawRect);
		void DrawImage (XBitmap image, Rectangle drawRect, Rectangle imageRect, float imageAlpha);
	}
}
