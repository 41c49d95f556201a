/*
 * Draws a poker chip, either as a round classic chip or as a rounded-rectangle plaque, and hosts
 * that drawing in a view bound to a single chip. The view holds an XChip and subscribes to its
 * PropertyChanged event, so any change to the chip repaints the view. During measurement the view
 * asks for a ChipSize square. OnDraw passes the content rectangle to the static DrawChip
 * overloads, which also work without a view. The chip overload formats the value text, the
 * colour-only overload draws with no text, and the full overload squares the rectangle and then
 * picks the style. One static bold font is shared by every draw, and its size is reset before each
 * text draw.
 */
using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using XLib;
using XLib.Views;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Chips
{
   public partial class XChipImage : XCustomView
   {
      /// <summary>
      /// Shared by all instances and all static draw calls, so its Size holds no lasting value and
      /// is overwritten on every draw that has text.
      /// </summary>
      private static XFont _font;
      private XBlindSchedule _blindSchedule;
      /// <summary>
      /// Kept as a field so that the Chip setter can unsubscribe the same delegate instance it
      /// subscribed.
      /// </summary>
      private PropertyChangedEventHandler _chipPropertyChangedEventHandler;
      private XChip _chip;

      static XChipImage()
      {
         _font = new XFont(XFont.DefaultFont);
         _font.Bold = true;
      }

      public XChipImage(XBlindSchedule blindSchedule)
         : this(blindSchedule, null)
      {
      }

      public XChipImage(XBlindSchedule blindSchedule, XChip chip)
      {
         _blindSchedule = blindSchedule;
         // Must be created before Chip is assigned, because the setter subscribes with it.
         _chipPropertyChangedEventHandler = new PropertyChangedEventHandler(_chip_PropertyChanged);
         // Replaces the 64 set by the field initializer with twice the default font height; for
         // example, a 16-pixel font gives a 32-pixel chip.
         _chipSize = XFont.DefaultFont.Height * 2;
         Chip = chip;
      }

      public XChip Chip
      {
         get => _chip;
         set
         {
            // Re-assigning the same chip does nothing, which avoids subscribing the handler twice.
            if (value == _chip)
               return;

            // Unhooks the old chip so its later changes no longer repaint this view.
            if (_chip != null)
               _chip.PropertyChanged -= _chipPropertyChangedEventHandler;

            _chip = value;

            if (_chip != null)
               _chip.PropertyChanged += _chipPropertyChangedEventHandler;

            Invalidate();
         }
      }

      /// <summary>
      /// The constructor body runs after this initializer and replaces the value.
      /// </summary>
      private int _chipSize = 64;

      public int ChipSize
      {
         get => _chipSize;
         set
         {
            _chipSize = value;
            // The size affects measurement, so a relayout is requested rather than only a repaint.
            RequiresLayout();
         }
      }

      private void _chip_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         Invalidate();
      }

      /// <summary>
      /// Measurement asks for a ChipSize square, while arrangement accepts any rectangle. DrawChip
      /// later centres a square inside whatever rectangle arrangement gives.
      /// </summary>
      protected override Size LayoutContent(Rectangle rect, bool measure)
      {
         if (measure)
         {
            return new Size(ChipSize, ChipSize);
         }
         else
         {
            return rect.Size;
         }
      }

      public override void OnDraw(XGraphics g)
      {
         base.OnDraw(g);

         DrawChip(g, ContentRect, Chip, _blindSchedule);
      }

      public static void DrawChip(XGraphics g, Rectangle rect, XChip chip, XBlindSchedule blindSchedule)
      {
         // An empty rectangle or a missing chip draws nothing.
         if (rect.Width <= 0 || rect.Height <= 0 || chip == null)
            return;

         string text;

         // With a schedule, the schedule formats the value. Without one, N0 adds group separators
         // and drops decimals; for example, 25000 becomes "25,000" in an English culture.
         if (blindSchedule != null)
         {
            text = blindSchedule.FormatChipValue(chip.ChipValue);
         }
         else
         {
            text = chip.ChipValue.ToString("N0");
         }

         DrawChip(g, rect, chip.ChipColor, chip.ChipStripeColor, text, chip.TextColor(), chip.ChipStyle);
      }

      /// <summary>
      /// Passes null text, which skips the label in both styles.
      /// </summary>
      public static void DrawChip(XGraphics g, Rectangle rect, Color chipColor, Color chipStripeColor, XChipStyle chipStyle)
      {
         DrawChip(g, rect, chipColor, chipStripeColor, null, Color.Transparent, chipStyle);
      }

      public static void DrawChip(XGraphics g, Rectangle rect, Color chipColor, Color chipStripeColor, string text, Color textColor, XChipStyle chipStyle)
      {
         if (rect.Width <= 0 || rect.Height <= 0)
            return;

         // A non-square rectangle is cut to a centred square whose side is the shorter edge, so
         // the chip stays round; for example, 120x80 becomes a centred 80x80.
         if (!rect.IsSquare())
         {
            var d = Math.Min(rect.Width, rect.Height);
            rect = rect.CenterRectangle(d, d);
         }

         switch (chipStyle)
         {
            case XChipStyle.Classic:
               DrawChipClassic(g, rect, chipColor, chipStripeColor, text, textColor);
               break;
            case XChipStyle.Plaque:
               DrawChipPlaque(g, rect, chipColor, chipStripeColor, text, textColor);
               break;
            // An unknown style is logged and then drawn as Classic, so something always appears.
            default:
               XLog.InternalError($"Unsupported Chip Style: {chipStyle}");
               DrawChipClassic(g, rect, chipColor, chipStripeColor, text, textColor);
               break;
         }
      }

      private static void DrawChipClassic(XGraphics g, Rectangle rect, Color chipColor, Color chipStripeColor, string text, Color textColor)
      {
         var shadowColor = XUtils.Darken(chipColor, 0.1);

         // Worked example for a 100-pixel square. The edge is 4, leaving a 92-pixel disk. The
         // stripe width is 92/20 = 4 and the segment width is 8. The 8-wide arcs centred on the
         // 84-pixel rectSegment reach out exactly to the disk edge. The inset is 12, giving a
         // 68-pixel inner ring. Because of integer division, chips under 25 pixels get no edge.
         var edge = rect.Width / 25;
         rect.Inflate(-edge, -edge);

         var chipStripeWidth = rect.Width / 20;
         var segmentWidth = chipStripeWidth * 2;

         Rectangle rectSegment = rect;
         rectSegment.Inflate(-chipStripeWidth, -chipStripeWidth);

         int inset = (segmentWidth * 3) / 2;
         Rectangle rectInner = rect;
         rectInner.Inflate(-inset, -inset);

         g.FillEllipse(chipColor, rect);

         XPen p = new XPen(chipStripeColor, segmentWidth);
         p.LineCap = XLineCap.Flat;

         // Six 22-degree rim bars, centred at 30, 90, 150, 210, 270 and 330 degrees.
         float barLength = 22;
         float angle = 30;

         for (int i = 0; i < 6; i++)
         {
            g.DrawArc(p, rectSegment, angle - (barLength / 2.0f), barLength);
            angle += 60;
         }

         // The thin ring's width is segmentWidth/6+1, which is 8/6+1 = 2 pixels in the example. It
         // is first drawn as a full circle in the darker shadow colour.
         p.Width = (segmentWidth / 6) + 1;
         p.Color = shadowColor;
         g.DrawArc(p, rectInner, 0, 360);

         p.Color = chipStripeColor;
         barLength = 16;
         angle = 30;

         // Over the shadow ring, each 60-degree step adds two 16-degree arcs in the stripe colour,
         // starting at angle-8 and angle+22. That gives twelve short marks.
         for (int i = 0; i < 6; i++)
         {
            float ang = angle - (barLength / 2.0f);
            g.DrawArc(p, rectInner, ang, barLength);
            ang += 30.0f;
            g.DrawArc(p, rectInner, ang, barLength);
            angle += 60;
         }

         // A one-pixel light outline drawn around the whole disk.
         p.Color = Color.LightGray;
         p.Width = 1;
         g.DrawArc(p, rect, 0, 360);

         if (!string.IsNullOrEmpty(text))
         {
            Rectangle rectText = rectInner;
            // The text box shrinks by a tenth of the inner width and a fifth of its height on each
            // side. In the example, 68 becomes 56x42, which is then moved up by 42/25 = 1 pixel.
            rectText.Inflate(-rectInner.Width / 10, -rectInner.Height / 5);
            rectText.Offset(0, -rectText.Height / 25); // offset up a bit;

            // The font size is fitted to the box on every call, because the font is shared between
            // chips of different sizes.
            _font.Size = XFont.FontSizeToFit(text, rectText.Width, rectText.Height, _font);

            g.DrawText(text, _font, rectText, textColor, XContentAlignment.MiddleCenter);
         }
      }

      private static void DrawChipPlaque(XGraphics g, Rectangle rect, Color chipColor, Color chipStripeColor, string text, Color textColor)
      {
         // The division runs before the multiplication, so a 100-pixel square gives 100/20*2 = 10.
         // The plaque is 100x75 and centred, with a corner radius of 12.
         var chipStripeWidth = rect.Width / 20 * 2;

         var rectPlaque = rect.CenterRectangle(rect.Width, rect.Height * 3 / 4);
         var radius = rect.Height / 8;

         XGraphicsPath pathPlaque = XGraphicsPath.RoundedRectanglePath(rectPlaque, radius);

         // In the example, the edge is 10, so rectSegment is 80x55 with a corner radius of 55/8 =
         // 6.
         var edge = rectPlaque.Width / 10;

         Rectangle rectSegment = rectPlaque;
         rectSegment.Inflate(-edge, -edge);
         radius = rectSegment.Height / 8;

         XGraphicsPath pathSegment = XGraphicsPath.RoundedRectanglePath(rectSegment, radius);

         g.FillPath(chipColor, pathPlaque);

         // draw chip stripes

         var barLength = rectPlaque.Height / 10;
         // In the example, barLength is 75/10 = 7 and barHalfLength is twice that, 14. The top and
         // bottom stripes are 14 wide and 7 tall, touching the plaque's top and bottom edges.
         var barHalfLength = barLength * 2;
         var y = rectPlaque.Top;
         var y2 = rectPlaque.Bottom - barLength;

         // The left pair starts one bar length inside the segment's left edge.
         Rectangle rectStripe = new Rectangle(rectSegment.Left + barLength, y, barHalfLength, barLength);
         g.FillRectangle(chipStripeColor, rectStripe);
         rectStripe.Y = y2;
         g.FillRectangle(chipStripeColor, rectStripe);

         // This pair starts barLength left of the segment centre, so its width of 2*barLength
         // centres it.
         rectStripe.X = rectSegment.X + (rectSegment.Width / 2) - barLength;
         rectStripe.Y = y;
         g.FillRectangle(chipStripeColor, rectStripe);
         rectStripe.Y = y2;
         g.FillRectangle(chipStripeColor, rectStripe);

         // The right pair ends barLength before the segment's right edge, mirroring the left pair.
         rectStripe.X = rectSegment.Right - barLength - barHalfLength;
         rectStripe.Y = y;
         g.FillRectangle(chipStripeColor, rectStripe);
         rectStripe.Y = y2;
         g.FillRectangle(chipStripeColor, rectStripe);

         // The side stripes are 7 wide and 14 tall on the plaque's left and right edges. They sit
         // barLength below the segment top and barLength above the segment bottom.
         y = rectSegment.Top + barLength;
         y2 = rectSegment.Bottom - barLength - barHalfLength;
         rectStripe = new Rectangle(rectPlaque.Left, y, barLength, barHalfLength);
         g.FillRectangle(chipStripeColor, rectStripe);
         rectStripe.Y = y2;
         g.FillRectangle(chipStripeColor, rectStripe);

         rectStripe.X = rectPlaque.Right - barLength;
         rectStripe.Y = y;
         g.FillRectangle(chipStripeColor, rectStripe);
         rectStripe.Y = y2;
         g.FillRectangle(chipStripeColor, rectStripe);

         // draw sash

         XPen p = new XPen(chipStripeColor);
         p.LineCap = XLineCap.Flat;
         // The sash width is 10/8+1 = 2 pixels in the example.
         p.Width = (chipStripeWidth / 8) + 1;
         g.DrawPath(p, pathSegment);

         p.Color = Color.LightGray;
         p.Width = 1;
         g.DrawPath(p, pathPlaque);

         if (!string.IsNullOrEmpty(text))
         {
            Rectangle rectText = rectSegment;
            // The text fills the inner rounded rectangle less 2 pixels on each side.
            rectText.Inflate(-2, -2);

            _font.Size = XFont.FontSizeToFit(text, rectText.Width, rectText.Height, _font);

            g.DrawText(text, _font, rectText, textColor, XContentAlignment.MiddleCenter);
         }
      }
   }
}
