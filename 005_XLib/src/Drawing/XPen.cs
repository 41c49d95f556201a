/*
 * Mutable pen settings: colour, width, line cap and join. The constructors default to black, width
 * 1 and a flat cap, and leave LineJoin at its default value.
 */
using System.Drawing;

namespace XLib.Drawing;

public class XPen
{
   public XPen()
   {
      Color   = Color.Black;
      Width   = 1f;
      LineCap = XLineCap.Flat;
   }

   public XPen(Color color)
   {
      Color   = color;
      Width   = 1f;
      LineCap = XLineCap.Flat;
   }

   public XPen(Color color, float width)
   {
      Color   = color;
      Width   = width;
      LineCap = XLineCap.Flat;
   }

   public XPen(Color color, float width, XLineCap capStyle)
   {
      Color   = color;
      Width   = width;
      LineCap = capStyle;
   }

   public Color    Color     { get; set; }
   public float    Width     { get; set; }
   public XLineCap LineCap   { get; set; }
   public XLineJoin LineJoin { get; set; }
}
