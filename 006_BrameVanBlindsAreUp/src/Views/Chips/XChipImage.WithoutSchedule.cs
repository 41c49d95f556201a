/*
 * Draws a chip-style image: a filled circle with six wide stripe arcs near the rim, a darker inner
 * ring broken by pairs of short dashes, a thin light-gray outline, and optional bold centred text.
 * The constructors set the default chip size and the property-changed handler, then assign the
 * chip. The two shorter static DrawChip overloads feed into the six-argument one, which does all
 * the drawing.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.Chips;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipImage : XCustomView
	{
		/// <summary>
		/// Delegates to the main constructor with a null chip.
		/// </summary>
		public XChipImage()
			: this((XChip)null)
		{
		}

		public XChipImage(XChip chip)
		{
			_chipSize = 64;
			_chipPropertyChangedEventHandler = new PropertyChangedEventHandler(_chip_PropertyChanged);

			// Replaces the initial 64 with twice the default font height, so the size follows the
			// font.
			_chipSize = XFont.DefaultFont.Height * 2;

			Chip = chip;
		}

		public static void DrawChip(XGraphics graphics, Rectangle rect, XChip chip)
		{
			// Draws nothing for an empty rectangle or a null chip; otherwise the text is the chip
			// value and the colours come from the chip.
			if (rect.Width <= 0 || rect.Height <= 0 || chip == null)
				return;

			DrawChip(graphics, rect, chip.ChipColor, chip.ChipStripeColor, chip.ChipValue.ToString(), chip.TextColor());
		}

		public static void DrawChip(XGraphics graphics, Rectangle rect, Color chipColor, Color stripeColor)
		{
			DrawChip(graphics, rect, chipColor, stripeColor, null, Color.Transparent);
		}

		public static void DrawChip(XGraphics graphics, Rectangle rect, Color chipColor, Color stripeColor, string chipText, Color textColor)
		{
			if (rect.Width <= 0 || rect.Height <= 0)
				return;

			// A non-square area is cut down to a centred square on its shorter side, so 100x60
			// becomes 60x60 and the chip stays round.
			if (!rect.IsSquare())
			{
				int smaller = Math.Min(rect.Width, rect.Height);
				rect = rect.CenterRectangle(new Size(smaller, smaller));
			}

			Color darkColor = XUtils.Darken(chipColor, 0.1);

			// Sizes scale with the square: at width 100 the stroke is 5, the stripe pen is 10, the
			// outer arcs are inset by 5 and the inner ring by 15. Below width 20 the stroke rounds
			// down to 0.
			int strokeWidth = rect.Width / 20;
			int stipeStrokeWidth = strokeWidth * 2;

			Rectangle arcRect = rect;
			arcRect.Inflate(-strokeWidth, -strokeWidth);

			int cornerSpacing = stipeStrokeWidth * 3 / 2;

			Rectangle cornerRect = rect;
			cornerRect.Inflate(-cornerSpacing, -cornerSpacing);

			graphics.FillEllipse(chipColor, rect);

			XPen pen = new XPen(stripeColor, stipeStrokeWidth);
			pen.LineCap = XLineCap.Flat;
            // Six 22-degree arcs centred at 30, 90 and so on up to 330 degrees.
            int sweep = 22;
            int angle = 30;
			for (int i = 0; i < 6; i++)
			{
                graphics.DrawArc(pen, arcRect, angle - sweep / 2, sweep);
                angle += 60;
			}

			// For a 10-wide stripe pen, the inner ring pen is 10/6+1 = 2.
			pen.Width = stipeStrokeWidth / 6 + 1;
			pen.Color = darkColor;
			graphics.DrawArc(pen, cornerRect, 0, 360);

			pen.Color = stripeColor;
            sweep = 16;
            angle = 30;
			// Each of the six positions gets two 16-degree dashes 30 degrees apart; at angle 30
			// they span 22–38 and 52–68.
			for (int i = 0; i < 6; i++)
			{
                int start = angle - sweep / 2;
                graphics.DrawArc(pen, cornerRect, start, sweep);
                start += 30;
                graphics.DrawArc(pen, cornerRect, start, sweep);
                angle += 60;
			}

			pen.Color = Color.LightGray;
			pen.Width = 1;
			graphics.DrawArc(pen, rect, 0, 360);

			if (!string.IsNullOrEmpty(chipText))
			{
				Rectangle textRect = cornerRect;
				// The text box is inset by a tenth of the ring's width and a fifth of its height,
				// then raised by a twentieth of its own height.
				textRect.Inflate(-cornerRect.Width / 10, -cornerRect.Height / 5);
				textRect.Offset(0, -textRect.Height / 20);

				XFont font = new XFont(XFont.DefaultFont);
				font.Bold = true;
				font.Size = XFont.FontSizeToFit(chipText, textRect.Width, textRect.Height, font, false, false);

				graphics.DrawText(chipText, font, textRect, textColor, XContentAlignment.MiddleCenter);
			}
		}
	}
}
