/*
 * Draws small vector icons into a given rectangle, each coloured from the parent view: play,
 * pause, previous, next, a stop square, chevrons, a tick, a clear cross and an eye. Most methods
 * first shrink the rectangle to an inset square with SquareRect and pick a colour with TextColor.
 * They then fill or stroke a path built inside that square. Paths and the pen live in static
 * fields, so every call overwrites what the previous call built.
 */
using System.Drawing;
using XLib.Views;

namespace XLib.Drawing;

public static class XIconDrawMethods
{
   static XGraphicsPath _tempPath;

   public static void DrawIconStart(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var c  = TextColor(parentView);
      var ir = SquareRect(availableRect);

      // Shifts the square right by a sixth of its side before the triangle is traced from its left
      // edge to the middle of its right edge.
      ir.Offset(ir.Width / 6, 0);
      if (_pathStart == null)
      {
         _pathStart = XPlatform.NewGraphicsPath();
      }

      _pathStart.Reset();
      _pathStart.MoveTo(ir.Left, ir.Top);
      _pathStart.LineTo(ir.Right, (ir.Top + ir.Bottom) / 2);
      _pathStart.LineTo(ir.Left, ir.Bottom);
      _pathStart.LineTo(ir.Left, ir.Top);
      graphics.FillPath(c, _pathStart);
   }

   public static void DrawIconPause(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var c        = TextColor(parentView);
      var ir       = SquareRect(availableRect);
      var barWidth = ir.Width / 6;

      // Moves the square down by a sixth of its side. Each bar is a third of the side wide, which
      // leaves a third between the two bars.
      ir.Offset(0, barWidth);
      int w = ir.Width / 3;
      int h = ir.Height;

      graphics.FillRectangle(c, new Rectangle(ir.Left, ir.Top, w, h));
      graphics.FillRectangle(c, new Rectangle(ir.Right - w, ir.Top, w, h));
   }

   public static void DrawIconPrev(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var  c  = TextColor(parentView);
      Rectangle ir = SquareRect(availableRect);
      Rectangle r  = ir;
      // For a 48 px square, dx is 8, so r shrinks to 32 px and moves 16 left and 4 down. The
      // left-pointing triangle is filled, then the same path shifted 24 px right is filled again.
      int       dx = ir.Height / 6;

      r.Inflate(-dx, -dx);
      r.Offset(-dx * 2, dx / 2);
      int cy = (r.Top + r.Bottom) / 2;

      if (_pathPrev == null)
      {
         _pathPrev = XPlatform.NewGraphicsPath();
      }

      _pathPrev.Reset();
      _pathPrev.MoveTo(r.Right, r.Top);
      _pathPrev.LineTo(r.Right, r.Bottom);
      _pathPrev.LineTo(r.Left, cy);
      _pathPrev.LineTo(r.Right, r.Top);

      graphics.FillPath(c, _pathPrev);

      _pathPrev.Offset(r.Width - dx, 0);
      graphics.FillPath(c, _pathPrev);
   }

   public static void DrawIconNext(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var            c  = TextColor(parentView);
      Rectangle ir = SquareRect(availableRect);
      Rectangle r  = ir;
      int       dx = ir.Height / 6;

      r.Inflate(-dx, -dx);
      // Same layout as DrawIconPrev, but shifted left by only 1.5 dx, and the triangle points
      // right to the vertical middle.
      r.Offset(-dx * 3 / 2, dx / 2);
      int cy = (r.Top + r.Bottom) / 2;

      if (_pathNext == null)
      {
         _pathNext = XPlatform.NewGraphicsPath();
      }

      _pathNext.Reset();
      _pathNext.MoveTo(r.Left, r.Top);
      _pathNext.LineTo(r.Right, cy);
      _pathNext.LineTo(r.Left, r.Bottom);
      _pathNext.LineTo(r.Left, r.Top);

      graphics.FillPath(c, _pathNext);

      _pathNext.Offset(r.Width - dx, 0);
      graphics.FillPath(c, _pathNext);
   }

   public static void DrawIconReset(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var c  = TextColor(parentView);
      var ir = SquareRect(availableRect);
      // Insets by a seventh of the side, so 42 px leaves a 30 px filled square.
      int d  = ir.Height / 7;

      ir.Inflate(-d, -d);

      int w = ir.Width;
      int h = ir.Height;

      graphics.FillRectangle(c, new Rectangle(ir.Left, ir.Top, w, h));
   }

   public static void DrawIconAndroidExpand(XView parentView,
      XGraphics graphics, Rectangle availableRect)
   {
      var c  = TextColor(parentView);
      var ir = SquareRect(availableRect);
      // The chevron is inset an eighth per side and spans the middle third of the height. It
      // points down, with its tip at the horizontal center.
      int d  = ir.Width / 8;
      const int maxStrokeSize = 2;

      ir.Inflate(-d, -d);
      if (_pathAndroidExpand == null)
      {
         _pathAndroidExpand = XPlatform.NewGraphicsPath();
      }

      int x = (ir.Left + ir.Right) / 2;
      int y = ir.Top + ir.Height / 3;
      int z = ir.Bottom - ir.Height / 3;

      _pathAndroidExpand.Reset();
      _pathAndroidExpand.MoveTo(ir.Left, y);
      _pathAndroidExpand.LineTo(x, z);
      _pathAndroidExpand.LineTo(ir.Right, y);

      // Stroke width is 2 px times DevicePixelScaling truncated to int, so a scaling of 1.5 gives
      // 3 and any scaling below 0.5 gives 0.
      int lineSize = (int)(maxStrokeSize * XPlatform.NativeViews.DevicePixelScaling);
      graphics.DrawPath(new XPen(c, lineSize, XLineCap.Flat),
         _pathAndroidExpand);
   }

   public static void DrawIconAndroidCollapse(XView parentView,
      XGraphics graphics, Rectangle availableRect)
   {
      var c  = TextColor(parentView);
      var ir = SquareRect(availableRect);
      int d  = ir.Width / 8;
      const int maxStrokeSize = 2;

      ir.Inflate(-d, -d);
      if (_pathAndroidCollapse == null)
      {
         _pathAndroidCollapse = XPlatform.NewGraphicsPath();
      }

      int x = (ir.Left + ir.Right) / 2;
      int y = ir.Top + ir.Height / 3;
      int z = ir.Bottom - ir.Height / 3;

      _pathAndroidCollapse.Reset();
      // Mirror of the expand chevron: it starts and ends on the lower third and peaks at the upper
      // third, so it points up.
      _pathAndroidCollapse.MoveTo(ir.Left, z);
      _pathAndroidCollapse.LineTo(x, y);
      _pathAndroidCollapse.LineTo(ir.Right, z);

      int lineSize = (int)(maxStrokeSize * XPlatform.NativeViews.DevicePixelScaling);
      graphics.DrawPath(new XPen(c, lineSize, XLineCap.Flat),
         _pathAndroidCollapse);
   }

   public static void DrawIconExpanded(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var c  = TextColor(parentView);
      var ir = SquareRect(availableRect);
      int d  = ir.Width / 8;
      const int maxStrokeSize = 2;

      ir.Inflate(-d, -d);
      if (_pathExpanded == null)
      {
         _pathExpanded = XPlatform.NewGraphicsPath();
      }

      int x = (ir.Left + ir.Right) / 2;
      int y = ir.Top + ir.Height / 3;
      int z = ir.Bottom - ir.Height / 3;

      _pathExpanded.Reset();
      _pathExpanded.MoveTo(ir.Left, y);
      _pathExpanded.LineTo(x, z);
      _pathExpanded.LineTo(ir.Right, y);

      int lineSize = (int)(maxStrokeSize * XPlatform.NativeViews.DevicePixelScaling);
      graphics.DrawPath(new XPen(c, lineSize, XLineCap.Flat), _pathExpanded);
   }

   public static void DrawIconCollapsed(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var c  = TextColor(parentView);
      var ir = SquareRect(availableRect);
      int d  = ir.Width / 8;
      const int maxStrokeSize = 2;

      ir.Inflate(-d, -d);
      if (_pathCollapsed == null)
      {
         _pathCollapsed = XPlatform.NewGraphicsPath();
      }

      // Here x holds the vertical center and y and z the horizontal thirds. The chevron runs from
      // the top and bottom at the left third to the right third, pointing right.
      int x = (ir.Top + ir.Bottom) / 2;
      int y = ir.Left + ir.Width / 3;
      int z = ir.Right - ir.Width / 3;

      _pathCollapsed.Reset();
      _pathCollapsed.MoveTo(y, ir.Top);
      _pathCollapsed.LineTo(z, x);
      _pathCollapsed.LineTo(y, ir.Bottom);

      int lineSize = (int)(maxStrokeSize * XPlatform.NativeViews.DevicePixelScaling);
      graphics.DrawPath(new XPen(c, lineSize, XLineCap.Flat), _pathCollapsed);
   }

   public static void DrawCheckboxTick(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      DrawCheckboxTick(parentView, graphics, availableRect, 0.125f);
   }

   public static void DrawCheckboxTick(XView parentView, XGraphics graphics,
      Rectangle availableRect, float marginFraction, int penSize = 3)
   {
      var checkColor = TextColor(parentView);
      var ir         = SquareRect(availableRect, marginFraction);

      // The pen width is scaled, then truncated. It is subtracted from the tick box, keeping the
      // round-capped stroke inside the square.
      penSize = (int) (penSize * XPlatform.NativeViews.DevicePixelScaling);
      XPen pen = TempPen(checkColor, penSize);

      // TempPen resets cap and join to Flat and Mitre, so the round style has to be set after
      // calling it.
      pen.LineCap  = XLineCap.Round;
      pen.LineJoin = XLineJoin.Round;

      int       ip2   = penSize / 2;
      int       left  = ir.Left;
      int       top   = ir.Top;
      int       width = ir.Width - penSize;
      int       dx    = (int)(width * marginFraction);
      int       wh2   = width / 2;
      XGraphicsPath tempPath = TempPath;

      // With a 32 px square and pen 3, width is 29, dx 3, wh2 14 and ip2 1. That gives points (4,
      // 17), (15, 27) and (27, 4) from the square's corner. marginFraction insets both the square
      // and the tick arms.
      tempPath.MoveTo(left + dx + ip2, top + wh2 + penSize);
      tempPath.LineTo(left + wh2 + ip2, top + width - dx + ip2);
      tempPath.LineTo(left + width - dx + ip2, top + dx + ip2);

      graphics.DrawPath(pen, tempPath);
   }

   public static void DrawIconClear(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var pen = new XPen(parentView.EffectiveForeColor,
         2f * XPlatform.NativeViews.DevicePixelScaling);
      // Draws two crossing diagonals over the rectangle from ScaleRectangle(0.65f). Here the pen
      // width stays a float and is not truncated.
      Rectangle r = availableRect.ScaleRectangle(0.65f);

      pen.LineCap = XLineCap.Square;
      graphics.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
      graphics.DrawLine(pen, r.Right, r.Top, r.Left, r.Bottom);
   }

   public static void DrawIconEyeOutline(XView parentView, XGraphics graphics,
      Rectangle availableRect)
   {
      var pen = new XPen(parentView.EffectiveForeColor,
         2f * XPlatform.NativeViews.DevicePixelScaling);
      Rectangle r = availableRect;

      // The arc box is half the height and moved down a quarter, so 40x40 at Y 0 becomes 40x20 at
      // Y 10. The upper and lower half arcs together outline the eye.
      r.Height /= 2;
      r.Y      += r.Height / 2;
      graphics.DrawArc(pen, r, 180f, 180f);
      graphics.DrawArc(pen, r, 0f, 180f);

      // The pupil box is r.Height wide and one pixel less high. It is nudged one pixel right and
      // filled with the pen colour.
      Rectangle ir = availableRect.CenterRectangle(new Size(r.Height,
         r.Height - 1));

      ir.X += 1;
      graphics.FillEllipse(pen.Color, ir);
   }

   static Rectangle SquareRect(Rectangle r, float scaleDown = 0.125f)
   {
      // A 100x60 rectangle gives a 60x60 square from CenterRectangle. That square is inset 7 px
      // per side (60 * 0.125 truncated), leaving 46x46.
      int       sq = Math.Min(r.Width, r.Height);
      Rectangle r2 = r.CenterRectangle(sq, sq);
      int       dx = (int)(r2.Height * scaleDown);

      r2.Inflate(-dx, -dx);
      return r2;
   }

   static Color TextColor(XView view)
   {
      // Buttons supply TextDrawColor; any other view falls back to ForeColor.
      if (view is XCustomButton button)
      {
         return button.TextDrawColor;
      }

      return view.ForeColor;
   }

   /// <summary>
   /// Creates the shared path on first use and resets it on later gets, so each caller receives an
   /// empty path that the next caller will clear.
   /// </summary>
   static XGraphicsPath TempPath
   {
      get
      {
         if (_tempPath == null)
         {
            _tempPath = XPlatform.NewGraphicsPath();
         }
         else
         {
            _tempPath.Reset();
         }

         return _tempPath;
      }
   }

   /// <summary>
   /// Overwrites all four settings of the single shared pen, so a pen returned by an earlier call
   /// changes too.
   /// </summary>
   static XPen TempPen(Color color, int width)
   {
      _tempPen.Color     = color;
      _tempPen.Width     = width;
      _tempPen.LineCap   = XLineCap.Flat;
      _tempPen.LineJoin  = XLineJoin.Mitre;
      return _tempPen;
   }

   static XGraphicsPath _pathStart             = null;
   static XGraphicsPath _pathPrev              = null;
   static XGraphicsPath _pathNext              = null;
   static XGraphicsPath _pathLeftArrow         = null;
   static XGraphicsPath _pathFolderClosed      = null;
   static XGraphicsPath _pathFolderOpen        = null;
   static XGraphicsPath _pathAndroidExpand     = null;
   static XGraphicsPath _pathAndroidCollapse   = null;
   static XGraphicsPath _pathExpanded          = null;
   static XGraphicsPath _pathCollapsed         = null;
   static XGraphicsPath _pathCollapsedLeft     = null;

   static XPen _tempPen = new();
}
