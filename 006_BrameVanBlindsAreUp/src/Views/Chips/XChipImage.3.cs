/*
 * Draws a poker chip, either as a view bound to one chip or through static helpers that any caller
 * can use. A view instance holds a chip and an optional blind schedule. It listens for the chip's
 * property changes so that any change redraws it. On draw it passes its content rectangle to the
 * static DrawChip chain. That chain turns the chip model into colours and label text, shrinks the
 * rectangle to a centred square, and hands it to the round "classic" painter or the rectangular
 * "plaque" painter. Both painters share one static bold font, which is resized to fit each label
 * just before that label is drawn.
 */
using System;
using XLib;
using XLib.Drawing;
using System.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models.Chips;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Views.Chips
{
    public partial class XChipImage : XCustomView
    {	

        #region Construction/Destruction

        /// <summary>
        /// Runs once per type, so every instance and every static DrawChip call uses and resizes
        /// this same font object.
        /// </summary>
        static XChipImage()
        {
            _font = new XFont(XFont.DefaultFont);
            _font.Bold = true;
        }

        /// <summary>
        /// Without a chip the view draws nothing, because DrawChip returns early when the chip is
        /// null.
        /// </summary>
        public XChipImage(XBlindSchedule blindSchedule) : this(blindSchedule, null)
        {
        }

        public XChipImage(XBlindSchedule blindSchedule, XChip chip)
        {
            _blindSchedule = blindSchedule;
            // The delegate is stored so that the Chip setter can later remove the same instance it
            // added.
            _chipPropertyChangedEventHandler = new PropertyChangedEventHandler(_chip_PropertyChanged);
            // Default measured size is twice the default font height.
            _chipSize = XFont.DefaultFont.Height * 2;
            // Assigned through the property rather than the field, so the change subscription is
            // made for the initial chip.
            Chip = chip;
        }

        #endregion

        #region Public Interface

        public XChip Chip
        {
            get
            {
                return _chip;
            }

            set
            {
                // Assigning the current chip again returns here, which avoids a second
                // subscription and a needless redraw.
                if (value == _chip)
                {
                    return;
                }
                
                if (_chip != null)
                {
                    // Detach from the outgoing chip so its later changes no longer redraw this
                    // view.
                    _chip.PropertyChanged -= _chipPropertyChangedEventHandler;
                }

                _chip = value;

                if (_chip != null)
                {
                    _chip.PropertyChanged += _chipPropertyChangedEventHandler;
                }

                // Redraws even when the new value is null, so the old chip is cleared from the
                // screen.
                Invalidate();
            }
        }

        public int ChipSize
        {
            get
            {
                return _chipSize;
            }
            
            set
            {
                _chipSize = value;
                // ChipSize is read only while measuring in LayoutContent, so a new layout is
                // needed and a redraw alone would not be enough.
                RequiresLayout();
            }
        }

        #endregion

        #region Event Handlers
       
        private void _chip_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Invalidate();
        }

        #endregion

        #region Internal 

        /// <summary>
        /// When measuring, the view asks for a ChipSize square. When arranging, it takes the whole
        /// rectangle it is given, and DrawChip squares it later.
        /// </summary>
        protected override Size LayoutContent(Rectangle layoutRect, bool measureOnly)
        {
            if (measureOnly)
            {
                return new Size(ChipSize, ChipSize);
            }
            else
            {
                return layoutRect.Size;
            }
        }

        public override void OnDraw(XGraphics graphics)
        {
            base.OnDraw(graphics);

            // Drawn after the base, so the chip paints over whatever the base view draws.
            DrawChip(graphics, ContentRect, Chip, _blindSchedule);
        }

        public static void DrawChip(XGraphics graphics, Rectangle rect, XChip chip, XBlindSchedule blindSchedule)
        {
            // An empty or inverted rectangle, or a missing chip, draws nothing.
            if (rect.Width <= 0 || rect.Height <= 0 || chip == null)
            {
                return;
            }

            // Without a schedule the value gets group separators and no decimals, so 25000 becomes
            // "25,000" under a culture whose group separator is a comma.
            string chipText = blindSchedule != null ? blindSchedule.FormatChipValue(chip.ChipValue) : chip.ChipValue.ToString("N0");

            DrawChip(graphics, rect, chip.ChipColor, chip.ChipStripeColor, chipText, chip.TextColor(), chip.ChipStyle);
        }

        public static void DrawChip(XGraphics graphics, Rectangle rect, Color chipColor, Color stripeColor, XChipStyle chipStyle)
        {
            // A null label makes both painters skip their text step.
            DrawChip(graphics, rect, chipColor, stripeColor, null, Color.Transparent, chipStyle);
        }

        public static void DrawChip(XGraphics graphics, Rectangle rect, Color mainColor, Color stripeColor, string chipText, Color textColor, XChipStyle chipStyle)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            // Make sure rect is square
            if (!rect.IsSquare())
            {
                // For example, a 100x60 rectangle becomes a 60x60 square centred inside it.
                int size = Math.Min(rect.Width, rect.Height);
                rect = rect.CenterRectangle(size, size);
            }

            switch (chipStyle)
            {
                case XChipStyle.Classic:
                    DrawChipClassic(graphics, rect, mainColor, stripeColor, chipText, textColor);
                    break;

                case XChipStyle.Plaque:
                    DrawChipPlaque(graphics, rect, mainColor, stripeColor, chipText, textColor);
                    break;

                default:
                    // An unknown style is logged, then drawn as a classic chip so that something
                    // still appears.
                    XLog.InternalError("Unsupported Chip Style: " + chipStyle);
                    DrawChipClassic(graphics, rect, mainColor, stripeColor, chipText, textColor);
                    break;
            }
        }

        #endregion

        #region Classic Chip 

        /// <summary>
        /// Builds concentric rectangles from the square. For a 100-px square: the inset of 4 gives
        /// a 92-px face, outerStripeWidth is 4 and stripeWidth is 8, the outer stripe path is 84
        /// px, and the inner stripe inset of 12 gives a 68-px inner ring.
        /// </summary>
        private static void DrawChipClassic(XGraphics graphics, Rectangle square, Color mainColor, Color stripeColor, string chipText, Color textColor)
        {
            // The inner ring colour is the main colour passed through XUtils.Darken with 0.1.
            Color secondaryColor = XUtils.Darken(mainColor, 0.1);

            int insetSize = square.Width / 25;
            square.Inflate(-insetSize, -insetSize);

            int outerStripeWidth = square.Width / 20;
            int stripeWidth = outerStripeWidth * 2;
            Rectangle outerStripeRect = square;
            outerStripeRect.Inflate(-outerStripeWidth, -outerStripeWidth);
            int innerStripeInset = (stripeWidth * 3) / 2;
            Rectangle innerStripeRect = square;
            innerStripeRect.Inflate(-innerStripeInset, -innerStripeInset);

            // Main color for the chip
            graphics.FillEllipse(mainColor, square);

            XPen p = new XPen(stripeColor, stripeWidth);
            // Butt caps end each arc squarely at its sweep angle instead of extending it with
            // rounded or square caps.
            p.LineCap = XLineCap.Butt;

            // Colored stripe around the edge
            int stripeSize = 22;

            // Six 22-degree arcs centred at 30, 90, 150, 210, 270 and 330 degrees. The first spans
            // 19 to 41 degrees.
            int degrees = 30;
            for (int i = 0; i < 6; i++)
            {
                int start = degrees - (stripeSize / 2);
                graphics.DrawArc(p, outerStripeRect, start, stripeSize);
                degrees += 60;
            }

            // Secondary color behind the inner stripes
            p.Width = (stripeWidth / 6) + 1;
            // A thin full circle, stripeWidth / 6 + 1 wide (2 px when stripeWidth is 8), that lies
            // under the inner dashes.
            p.Color = secondaryColor;
            graphics.DrawArc(p, innerStripeRect, 0, 360);

            // Colored stripe in the two inside sections
            p.Color = stripeColor;
            // Each pass draws two 16-degree dashes 30 degrees apart: 22–38 and 52–68 for the first
            // pass, then 82–98 and 112–128. This gives twelve dashes spaced evenly around the
            // ring.
            stripeSize = 16;
            degrees = 30;
            for (int i = 0; i < 6; i++)
            {
                int start = degrees - (stripeSize / 2);
                graphics.DrawArc(p, innerStripeRect, start, stripeSize);
                start += 30;
                graphics.DrawArc(p, innerStripeRect, start, stripeSize);
                degrees += 60;
            }

            // Edge
            p.Color = Color.LightGray;
            p.Width = 1;
            // A one-pixel light gray outline around the whole chip face.
            graphics.DrawArc(p, square, 0, 360);

            // Chip Value Text
            if (!string.IsNullOrEmpty(chipText))
            {
                Rectangle textRect = innerStripeRect;
                // Shrinks the box by a tenth of the width and a fifth of the height on each side,
                // then moves it up by 1/25 of its height. A 68-px ring gives 56x42, moved up 1 px.
                textRect.Inflate(-innerStripeRect.Width / 10, -innerStripeRect.Height / 5);
                textRect.Offset(0, -textRect.Height / 25);
                // The font is static, so the size set here stays until the next label is drawn and
                // resets it.
                _font.Size = XFont.FontSizeToFit(chipText, textRect.Width, textRect.Height, _font);
                graphics.DrawText(chipText, _font, textRect, textColor, XContentAlignment.MiddleCenter);
            }
        }

        #endregion

        #region Plaque Chip 

        /// <summary>
        /// For a 100-px square: stripeWidth is 10, the plaque is 100x75 and centred vertically with
        /// corner radius 12, and the inner outline is inset by 10 to 80x55 with radius 6 (55 / 8
        /// truncated).
        /// </summary>
        private static void DrawChipPlaque(XGraphics graphics, Rectangle square, Color mainColor, Color stripeColor, string chipText, Color textColor)
        {
            int stripeWidth = (square.Width / 20) * 2;
            Rectangle plaqueRect = square.CenterRectangle(square.Width, (square.Height * 3) / 4);
            int cornerRadius = (int)(square.Height / 8.0);
            XGraphicsPath plaqueArc = XGraphicsPath.RoundedRectanglePath(plaqueRect, cornerRadius);

            int innerSquareInset = (plaqueRect.Width / 10);
            Rectangle innerRect = plaqueRect;
            innerRect.Inflate(-innerSquareInset, -innerSquareInset);
            cornerRadius = (int)(innerRect.Height / 8.0);
            XGraphicsPath innerArc = XGraphicsPath.RoundedRectanglePath(innerRect, cornerRadius);

            graphics.FillPath(mainColor, plaqueArc);

            // With a 75-px plaque, stripes are 7 px thick and 14 px long. Top and bottom stripes
            // sit on the plaque edges, and their horizontal positions are measured from the inner
            // rectangle.
            int stripeSize = plaqueRect.Height / 10;
            int stripeLength = stripeSize * 2;

            int horzTop = (int)plaqueRect.Top;
            int horzBottom = plaqueRect.Bottom - stripeSize;
            Rectangle stripeRect = new Rectangle(innerRect.Left + stripeSize, horzTop, stripeLength, stripeSize);
            // Top Left
            graphics.FillRectangle(stripeColor, stripeRect);
            // Bottom left
            stripeRect.Y = horzBottom; 
            graphics.FillRectangle(stripeColor, stripeRect);

            // Top Middle
            stripeRect.X = innerRect.X + innerRect.Width / 2 - stripeSize;
            // The middle stripe starts stripeSize left of the inner centre. Because its length is
            // 2 * stripeSize, it is centred on that point.
            stripeRect.Y = horzTop;
            graphics.FillRectangle(stripeColor, stripeRect);
            // Bottom middle
            stripeRect.Y = horzBottom; 
            graphics.FillRectangle(stripeColor, stripeRect);

            // Top Right
            stripeRect.X = innerRect.Right - stripeSize - stripeLength;
            stripeRect.Y = horzTop;
            graphics.FillRectangle(stripeColor, stripeRect);
            // Bottom right
            stripeRect.Y = horzBottom; 
            graphics.FillRectangle(stripeColor, stripeRect);

            // vertLeft is the upper Y and vertRight the lower Y used for the two stripes on each
            // side edge of the plaque.
            int vertLeft = innerRect.Top + stripeSize;
            int vertRight = innerRect.Bottom - stripeSize - stripeLength;

            // Left Side

            stripeRect = new Rectangle(plaqueRect.Left, vertLeft, stripeSize, stripeLength);
            graphics.FillRectangle(stripeColor, stripeRect);
            stripeRect.Y = vertRight; graphics.FillRectangle(stripeColor, stripeRect);

            // Right Side
            stripeRect.X = plaqueRect.Right - stripeSize;
            stripeRect.Y = vertLeft;
            graphics.FillRectangle(stripeColor, stripeRect); ;
            stripeRect.Y = vertRight; graphics.FillRectangle(stripeColor, stripeRect);

            // Edge of chip
            XPen edgePen = new XPen(stripeColor);
            edgePen.LineCap = XLineCap.Butt;
            // The inner outline is stripeWidth / 8 + 1 thick, which is 2 px when stripeWidth is
            // 10.
            edgePen.Width = (stripeWidth / 8) + 1;
            graphics.DrawPath(edgePen, innerArc);

            edgePen.Color = Color.LightGray;
            edgePen.Width = 1;
            // A one-pixel light gray line traces the outer edge of the plaque.
            graphics.DrawPath(edgePen, plaqueArc);

            // Chip Value Text
            if (!string.IsNullOrEmpty(chipText))
            {
                Rectangle textRect = innerRect;
                // The label fills the inner outline minus a 2-px margin on every side.
                textRect.Inflate(-2, -2);
                _font.Size = XFont.FontSizeToFit(chipText, textRect.Width, textRect.Height, _font);
                graphics.DrawText(chipText, _font, textRect, textColor, XContentAlignment.MiddleCenter);
            }
        }

        #endregion
    }
}
