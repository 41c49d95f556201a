using System;
using System.Drawing;
using XLib.Native;

namespace XLib.Drawing;

/// <summary>
/// Thin wrapper that passes every call to one native graphics object, which Dispose releases.
/// </summary>
public class XGraphics : IDisposable
{
	private XLib.Native.NativeGraphics _nativeGraphics;

	public XGraphics(NativeGraphics nativeGraphics)
	{
		_nativeGraphics = nativeGraphics;
	}

	public void Dispose()
	{
		_nativeGraphics.Dispose();
	}

	public Rectangle Bounds => _nativeGraphics.Bounds;

	public void DrawLine(XPen pen, int x1, int y1, int x2, int y2)
	{
		_nativeGraphics.DrawLine(pen, x1, y1, x2, y2);
	}

	/// <summary>
	/// Draws an arc representing a portion of an ellipse specified by a
	/// System.Drawing.Rectangle structure.
	/// </summary>
	/// <param name="pen"> 
	/// System.Drawing.Pen that determines the color, width, and style of the arc.
	/// </param>
	/// <param name="rect">System.Drawing.Rectangle structure that defines the boundaries of the ellipse.</param>
	/// <param name="startAngle">
	/// Angle in degrees measured clockwise from the x-axis to the starting point of the arc.
	/// </param>
	/// <param name="sweepAngle">Angle in degrees measured clockwise from the startAngle parameter to ending point of the arc.</param>
	public void DrawArc(XPen pen, Rectangle rect, float startAngle, float sweepAngle)
	{
		_nativeGraphics.DrawArc(pen, rect, startAngle, sweepAngle);
	}

	public void DrawRectangle(XPen pen, Rectangle rect)
	{
		_nativeGraphics.DrawRectangle(pen, rect);
	}

	public void FillEllipse(Color color, Rectangle r)
	{
		_nativeGraphics.FillEllipse(color, r);
	}

	public void FillRectangle(Color color, Rectangle r)
	{
		_nativeGraphics.FillRectangle(color, r);
	}

	public void FillRectangle(XBrush brush, Rectangle r)
	{
		_nativeGraphics.FillRectangle(brush, r);
	}

	public void DrawPath(XPen pen, XGraphicsPath path)
	{
		_nativeGraphics.DrawPath(pen, path);
	}

	public void FillPath(Color color, XGraphicsPath path)
	{
		_nativeGraphics.FillPath(color, path);
	}

	public void FillPath(XBrush brush, XGraphicsPath path)
	{
		_nativeGraphics.FillPath(brush, path);
	}

	public void DrawText(string text, XFont font, Rectangle area, Color color, XContentAlignment alignment)
	{
		_nativeGraphics.DrawText(text, font, area, color, alignment);
	}

	public void DrawImage(XBitmap image, Rectangle area)
	{
		_nativeGraphics.DrawImage(image, area);
	}

	public void DrawImage(XBitmap image, Rectangle area, Rectangle source)
	{
		// Full opacity.
		_nativeGraphics.DrawImage(image, area, source, 1f);
	}

	public void DrawImage(XBitmap image, Rectangle area, Rectangle source, float opacity)
	{
		_nativeGraphics.DrawImage(image, area, source, opacity);
	}
}
