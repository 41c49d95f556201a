/*
 * Brush classes only hold fill settings: one solid colour, or two colours and an angle for a
 * gradient.
 */
using System.Drawing;
using XLib.Drawing;

namespace XLib.Drawing
{
	public abstract class XBrush
	{
		public XBrush()
		{
		}
	}

	public class XSolidBrush : XBrush
	{
		public Color Color;

		public XSolidBrush(Color color)
		{
			this.Color = color;
		}
	}

	public class XGradientBrush : XBrush
	{
		public Color Color1;
		public Color Color2;
		public float Angle;

		public XGradientBrush(Color color1, Color color2, float angle)
		{
			this.Color1 = color1;
			this.Color2 = color2;
			this.Angle = angle;
		}
	}
}
