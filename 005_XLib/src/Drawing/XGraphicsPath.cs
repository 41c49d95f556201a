using System;
using System.Drawing;
using XLib.Native;
using XLib.Drawing;

namespace XLib.Drawing;

public abstract class XGraphicsPath
{
	/// <summary>
	/// Clear any points or shapes.
	/// </summary>
	public abstract void Reset();

	/// <summary>
	/// Apply a translation to all points or shapes currently in path.
	/// </summary>
	/// <param name="x">x-axis translation</param>
	/// <param name="y">y-axis translation</param>
	public abstract void Offset(float x, float y);

	/// <summary>
	/// Start a new shape from the provided point.
	/// </summary>
	/// <param name="x">position x-axis</param>
	/// <param name="y">position y-axis</param>
	public abstract void MoveTo(float x, float y);

	/// <summary>
	/// add a line from the current end point to point (x, y)
	/// </summary>
	/// <param name="x"></param>
	/// <param name="y"></param>
	public abstract void LineTo(float x, float y);

	/// <summary>
	/// Appends an elliptical arc to path.
	/// </summary>
	/// <param name="x">x-axis of the left side of arc bounding rectangle</param>
	/// <param name="y">y-axis of the top side of arc bounding rectangle</param>
	/// <param name="width">width of the arc bounding rectangle</param>
	/// <param name="height">height of the arc bounding rectangle</param>
	/// <param name="startAngle">angle (in degrees) between x-axis of rectangle and starting point of arc</param>
	/// <param name="sweepAngle">angle (in degrees) between startAngle and end of arc</param>
	public abstract void ArcTo(float x, float y, float width, float height, float startAngle, float sweepAngle);

	public abstract void AddLine(float x1, float y1, float x2, float y2);

	public System.Drawing.Rectangle ClipRect = System.Drawing.Rectangle.Empty;

	/// <summary>
	/// True until the first point is included, so the bounds properties are meaningful only after
	/// BoundsInclude.
	/// </summary>
	bool _emptyBounds = true;

	public XGraphicsPath()
	{
	}

	public float BoundsLeft { get; protected set; }
	public float BoundsTop { get; protected set; }
	public float BoundsRight { get; protected set; }
	public float BoundsBottom { get; protected set; }

	protected void BoundsReset()
	{
		_emptyBounds = true;
	}

	protected void BoundsInclude(float x, float y)
	{
		if (_emptyBounds)
		{
			BoundsLeft = x;
			BoundsRight = x;
			BoundsTop = y;
			BoundsBottom = y;
			_emptyBounds = false;
		}
		else
		{
			if (x < BoundsLeft) BoundsLeft = x;
			else if (x > BoundsRight) BoundsRight = x;

			if (y < BoundsTop) BoundsTop = y;
			else if (y > BoundsBottom) BoundsBottom = y;
		}
	}

	/// <summary>
	/// Add the outline of a rectangle to the path.
	/// </summary>
	/// <param name="a"></param>
	public void AddRect(System.Drawing.Rectangle a)
	{
		MoveTo(a.Left, a.Top);
		LineTo(a.Right, a.Top);
		LineTo(a.Right, a.Bottom);
		LineTo(a.Left, a.Bottom);
		// The last LineTo returns to the start to close the outline rather than calling a close
		// method.
		LineTo(a.Left, a.Top);
	}

	public static XGraphicsPath NewGraphicsPath()
	{
		return XLib.XPlatform.Native.NewGraphicsPath();
	}

	public static XGraphicsPath RoundedRectanglePath(Rectangle r, int rad)
	{
		XGraphicsPath path = XGraphicsPath.NewGraphicsPath();

		// On Windows right and bottom are pulled in by one pixel so the rounded outline stays
		// inside r.
		int dec = (XPlatform.IsWindows != false) ? 1 : 0; // click not cancelling
		float x1 = r.Left;
		float y1 = r.Top;
		float x2 = r.Right - dec;
		float y2 = r.Bottom - dec;
		float cx = (x1 + x2) / 2f;

		/* Simulate roundrect using two lines and four arcs. 
		 * This works for Windows as ArcTo connects the end-point 
		 * to current start-point with a straight line.
		 */
		/* top-right*/
		path.AddLine(cx, y1, x2 - 2 * rad, y1);
		// Each arc spans 2*rad; if rad is over half of the width or height the arcs overlap.
		path.ArcTo(x2 - 2 * rad, y1, 2 * rad, 2 * rad, 270, 90);
		/* bottom-right */
		path.ArcTo(x2 - 2 * rad, y2 - 2 * rad, 2 * rad, 2 * rad, 0, 90);
		/* bottom-left */
		path.ArcTo(x1, y2 - 2 * rad, 2 * rad, 2 * rad, 90, 90);
		/* top-left */
		path.ArcTo(x1, y1, 2 * rad, 2 * rad, 180, 90);
		// Ends at the top middle, where the path started, so the outline is closed.
		path.LineTo(cx, y1);

		return path;
	}

	public abstract System.Drawing.Rectangle TextBounds(string text, XFont font, System.Drawing.RectangleF rectf, XContentAlignment alignment);

	public static int TextHeight(XFont font, bool firstLineIsTop, bool lastLineIsBottom)
	{
		float fontHeight = font.Height;
		if (firstLineIsTop)
		{
			fontHeight -= font.FontMetrics.TopSpace;
		}
		if (lastLineIsBottom)
		{
			fontHeight -= font.FontMetrics.Descent;
		}
		// Rounds up so the text is never given less height than it needs.
		return (int)Math.Ceiling(fontHeight);
	}

	public static int TextPadding(XFont font, float paddingFactor)
	{
		return ((int)Math.Ceiling(font.Height * paddingFactor));
	}

	/// <summary>
	/// A version of the method as used by XGraphics with additional control over padding factors etc.
	/// </summary>
	/// <param name="text"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="font"></param>
	/// <param name="minSize"></param>
	/// <param name="maxSize"></param>
	/// <param name="firstLineIsTop"></param>
	/// <param name="lastLineIsBottom"></param>
	/// <param name="xPaddingFactor"></param>
	/// <param name="yPaddingFactor"></param>
	/// <returns></returns>
	public static float FontSizeToFit(string text, int width, int height, XFont font, float minSize, float maxSize, bool firstLineIsTop, bool lastLineIsBottom, float xPaddingFactor, float yPaddingFactor)
	{
		// No room always gives minSize without any measuring.
		if (width <= 0 || height <= 0) return minSize;

		float tooBig = maxSize;
		float tooSmall = minSize;
		float tollerance = 0.5f;

		XFont testFont = new XFont(font);

		var path = XPlatform.NewGraphicsPath();

		// Measures inside twice the target so oversize text is not clipped before the widths are
		// compared.
		RectangleF largeArea = new RectangleF(0, 0, width * 2, height * 2);

		while ((tooBig - tooSmall) > tollerance)
		{
			testFont.Size = (tooBig + tooSmall) / 2f;

			Rectangle textRect = path.TextBounds(text, testFont, largeArea, XContentAlignment.MiddleCenter);

			int textWidth = textRect.Width;

			if (xPaddingFactor > 0)
			{
				// Padding grows with the font height, for example height 20 and factor 0.1 add 2
				// on each side.
				textWidth += TextPadding(testFont, xPaddingFactor) * 2; //L + R padding
			}

			int textHeight = TextHeight(testFont, firstLineIsTop, lastLineIsBottom);

			if (yPaddingFactor > 0)
			{
				textHeight += TextPadding(testFont, yPaddingFactor) * 2; //D + U padding
			}

			if (textWidth > width || textHeight > height)
			{
				tooBig = testFont.Size;
			}
			else
			{
				tooSmall = testFont.Size;
			}
		}

		float result = (int)(tooSmall * 10) / 10f; // down to one decmimal point

		// Keeps the result at minSize or above even when nothing smaller fits.
		if (result < minSize)
		{
			result = minSize;
		}

		return result;
	}

	/// <summary>
	/// A specific version that finds the font size that will provide the largest
	/// text of the lines of the specified texts with the specified padding factors.
	/// </summary>
	/// <param name="text"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="font"></param>
	/// <param name="minSize"></param>
	/// <param name="maxSize"></param>
	/// <param name="firstLineIsTop"></param>
	/// <param name="lastLineIsBottom"></param>
	/// <param name="xPaddingFactor"></param>
	/// <param name="yPaddingFactor"></param>
	/// <returns></returns>
	public static float FontSizeToFit(string[] text, int width, int height, XFont font, float minSize, float maxSize, bool firstLineIsTop, bool lastLineIsBottom, float xPaddingFactor, float yPaddingFactor)
	{
		if (width <= 0 || height <= 0) return minSize;
		if (text == null || text.Length == 0) return minSize;
		int n = text.Length;
		if (n == 1)
		{
			return FontSizeToFit(text[0], width, height, font, minSize, maxSize, firstLineIsTop, lastLineIsBottom, xPaddingFactor, yPaddingFactor);
		}

		/* Divide height in n parts  */
		int h = height / n;
		float size = maxSize;
		// Every line uses the same size, the smallest that fits each line.
		for (int i = 0; i < n; i++)
		{
			// Only the first line may drop its top space and only the last line its descent.
			bool top = (firstLineIsTop && i == 0);
			bool bottom = (lastLineIsBottom && i == n - 1);
			float ts = FontSizeToFit(text[i], width, h, font, minSize, maxSize, top, bottom, xPaddingFactor, yPaddingFactor);
			if (size > ts)
			{
				size = ts;
			}
		}

		return size;
	}

	/// <summary>
	/// Add a text with one or more lines of text to the path. Text will be automatically 
	/// positioned according to the specified alignment and target rectangle.
	/// </summary>
	/// <param name="text">the text to add</param>
	/// <param name="font">the font to add the text in</param>
	/// <param name="rectf">the rectangle to align text inside</param>
	/// <param name="alignment">the (horizontal and vertical) alignment of text inside the rectangle</param>
	public abstract void AddText(string text, XFont font, RectangleF rectf, XContentAlignment alignment);

	/// <summary>
	/// Add multiple lines of text to the path. Text will be automatically postion according to the
	/// specified alignment and target rectangle.
	/// </summary>
	/// <param name="text"></param>
	/// <param name="font"></param>
	/// <param name="rectf"></param>
	/// <param name="alignment"></param>
	public void AddText(string[] text, XFont font, RectangleF rectf, XContentAlignment alignment)
	{
		if (text == null || text.Length == 0) return;

		int n = text.Length;
		if (n == 1)
		{
			AddText(text[0], font, rectf, alignment);
			return;
		}

		/* Draw each individual line one after another, padding at top if 
		 * more room is available than required.
		 */

		float fh = font.Height;

		RectangleF r = rectf;
		// Each line gets a box one font height tall, stacked down from r.Y.
		r.Height = fh;

		/* We want to center text when decending, but
		 * align/pack at bottom when requesting bottom alignment.
		 */
		XContentAlignment caNew = new XContentAlignment(alignment.HorizontalAlignment, XAlignment.Center);

		/* Padd at top as needed if available vertical space exceeds all text lines */
		if (alignment.VerticalAlignment == XAlignment.Start)
		{
			/* draw from top, ignore any extra space at bottom */
		}
		else if (alignment.VerticalAlignment == XAlignment.End)
		{
			/* Pad from top */
			float textHeight = fh * n;
			// Bottom alignment puts the last line on the bottom edge; if the lines need more than
			// the height, they rise above the top.
			r.Y = rectf.Bottom - textHeight;
		}
		else
		{
			/* calculate height required for n lines of text */
			float textHeight = fh * n;
			/* Center vertically */
			r.Y = rectf.Top + (rectf.Height - textHeight) / 2.0f;
		}

		for (int i = 0; i < n; i++)
		{
			// Each line is centred vertically in its own box, so the outer alignment only decides
			// where the stack begins.
			AddText(text[i], font, r, caNew);
			r.Y += fh;
		}
	}
}
