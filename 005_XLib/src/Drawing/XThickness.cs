/*
 * Value type holding four integer edge sizes that are read-only from outside. Changes go through
 * the With methods and Scaled, which return new copies. Values can be added, compared, scaled and
 * used to shrink a Rectangle.
 */
using System.Drawing;

namespace XLib.Drawing;

public struct XThickness
{
   public XThickness(XThickness t)
   {
      Left   = t.Left;
      Top    = t.Top;
      Right  = t.Right;
      Bottom = t.Bottom;
   }

   public XThickness(int all)
   {
      Left   = all;
      Top    = all;
      Right  = all;
      Bottom = all;
   }

   /// <summary>
   /// The first argument goes to Left and Right, the second to Top and Bottom.
   /// </summary>
   public XThickness(int vertical, int horizontal)
   {
      Left   = vertical;
      Right  = vertical;
      Top    = horizontal;
      Bottom = horizontal;
   }

   public XThickness(int left, int top, int right, int bottom)
   {
      Left   = left;
      Top    = top;
      Right  = right;
      Bottom = bottom;
   }

   public int Left { get; private set; }
   public int Top { get; private set; }
   public int Right { get; private set; }
   public int Bottom { get; private set; }

   public int All
   {
      get
      {
         // Returns -1 unless all four sides match, so a uniform -1 cannot be told apart from mixed
         // sides.
         if ((Left != Top) || (Left != Right) || (Left != Bottom))
         {
            return -1;
         }

         return Left;
      }
   }

   public int Horizontal => Left + Right;
   public   int      Vertical     => Top + Bottom;
   static   XThickness _empty;
   /// <summary>
   /// Empty is the default struct value, with all four sides zero.
   /// </summary>
   public static XThickness Empty => _empty;

   public XThickness WithLeftSetTo(int left)
   {
      return new XThickness(left, Top, Right, Bottom);
   }

   public XThickness WithTopSetTo(int top)
   {
      return new XThickness(Left, top, Right, Bottom);
   }

   public XThickness WithRightSetTo(int right)
   {
      return new XThickness(Left, Top, right, Bottom);
   }

   public XThickness WithBottomSetTo(int bottom)
   {
      return new XThickness(Left, Top, Right, bottom);
   }

   public XThickness WithDirectionSetTo(XDirection4Way direction, int value)
   {
      switch (direction)
      {
         case XDirection4Way.Left:
            return WithLeftSetTo(value);
         case XDirection4Way.Top:
            return WithTopSetTo(value);
         case XDirection4Way.Right:
            return WithRightSetTo(value);
         case XDirection4Way.Bottom:
            return WithBottomSetTo(value);
         default:
            // Any other direction value returns this thickness unchanged.
            return this;
      }
   }

   public XThickness Scaled(float scaling)
   {
      if (scaling == 1f)
      {
         return new XThickness(this);
      }

      if (scaling == 0f)
      {
         return new XThickness(0);
      }

      // Each side rounds up: 3 * 1.5 = 4.5 gives 5, and -3 * 1.5 gives -4. Factors 1 and 0 take
      // exact shortcuts.
      return new XThickness((int) Math.Ceiling(Left   * scaling),
         (int) Math.Ceiling(Top    * scaling),
         (int) Math.Ceiling(Right  * scaling),
         (int) Math.Ceiling(Bottom * scaling));
   }

   public Rectangle DeflateRect(Rectangle inRect)
   {
      // Moves the origin in by Left and Top and shrinks the size by both side pairs. Width and
      // height go negative when the thickness exceeds the rectangle.
      return new Rectangle(inRect.Left + Left, inRect.Top + Top,
         inRect.Width - Left - Right, inRect.Height - Top - Bottom);
   }

   public static bool operator ==(XThickness a, XThickness b)
   {
      return a.Left   == b.Left && a.Top == b.Top && a.Right == b.Right &&
             a.Bottom == b.Bottom;
   }

   public static bool operator !=(XThickness a, XThickness b)
   {
      return a.Left != b.Left || a.Top != b.Top || a.Right != b.Right ||
             a.Bottom != b.Bottom;
   }

   public static XThickness operator +(XThickness a, XThickness b)
   {
      return new XThickness(a.Left + b.Left, a.Top + b.Top, a.Right + b.Right,
         a.Bottom + b.Bottom);
   }

   public override bool Equals(object obj)
   {
      if (!(obj is XThickness xThickness))
      {
         return false;
      }

      return      Left   == xThickness.Left && Top == xThickness.Top &&
                  Right  == xThickness.Right && Bottom == xThickness.Bottom;
   }

   public override int GetHashCode()
   {
      // + binds tighter than ^, so this computes (Left + Top) ^ (Right + Bottom); (1,2,3,4) gives
      // 3 ^ 7 = 4.
      return Left + Top ^ Right + Bottom;
   }

   public override string ToString()
   {
      // Produces text such as {1,2,3,4}.
      string result = "{";

      result += string.Format("{0},{1},{2},{3}", Left, Top, Right, Bottom);
      return result + "}";
   }
}
