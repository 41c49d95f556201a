/*
 * Draws poker chips as a resizable view and through static helpers that other code can call with
 * any rectangle. The view keeps the current chip and the blind schedule, and repaints whenever the
 * chip raises PropertyChanged. DrawChip first turns a chip into text, using the schedule's
 * formatting when one is given and grouped digits otherwise. It then squares the rectangle and
 * dispatches on the chip style to the Classic (round) or Plaque (rounded rectangle) painter. Both
 * painters share one static bold font and overwrite its Size on every draw that has text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;

namespace BrameVan.BlindsAreUp.Views.Chips
	{
	public partial class XChipImage : XCustomView
		{
		/// <summary>
		/// Builds the single bold font that every instance and every static DrawChip call reuses
		/// and resizes.
		/// </summary>
		static XChipImage()
			{
			_font = new XFont( XFont.DefaultFont );
			_font.Bold = true;
			}

		public XChipImage( XBlindSchedule blindSchedule ) : this( blindSchedule, null )
			{
			}

		public XChipImage( XBlindSchedule blindSchedule, XChip chip )
			{
			_chipSize = 64;
			_blindSchedule = blindSchedule;
			_chipPropertyChangedEventHandler = new PropertyChangedEventHandler( _chip_PropertyChanged );

			// The preferred size is twice the default font height.
			_chipSize = XFont.DefaultFont.Height * 2;
			Chip = chip;
			}

		public XChip Chip
			{
			get
				{
				return _chip;
				}
			set
				{
				// Assigning the same chip returns early, so the handler is never attached twice
				// and no repaint is requested.
				if( object.ReferenceEquals( value, _chip ) )
					return;

				// Detach from the old chip so its later changes stop repainting this view.
				if( _chip != null )
					_chip.PropertyChanged -= _chipPropertyChangedEventHandler;

				_chip = value;
				if( _chip != null )
					_chip.PropertyChanged += _chipPropertyChangedEventHandler;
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
				// The measured size comes from this value, so a change needs a new layout pass,
				// not only a repaint.
				_chipSize = value;
				RequiresLayout();
				}
			}

		private void _chip_PropertyChanged( object sender, PropertyChangedEventArgs e )
			{
			Invalidate();
			}

		/// <summary>
		/// When measuring, asks for a ChipSize square; when arranging, takes the whole rect, and
		/// DrawChip later centres a square in it.
		/// </summary>
		protected override Size LayoutContent( Rectangle layoutRect, bool measureOnly )
			{
			if( measureOnly )
				return new Size( ChipSize, ChipSize );

			return layoutRect.Size;
			}

		public override void OnDraw( XGraphics graphics )
			{
			base.OnDraw( graphics );
			DrawChip( graphics, ContentRect, Chip, _blindSchedule );
			}

		public static void DrawChip( XGraphics graphics, Rectangle rect, XChip chip, XBlindSchedule blindSchedule )
			{
			// An empty rect or a missing chip draws nothing.
			if( rect.Width <= 0 || rect.Height <= 0 || chip == null )
				return;

			string chipText;
			if( blindSchedule != null )
				chipText = blindSchedule.FormatChipValue( (long)chip.ChipValue );
			else
				chipText = chip.ChipValue.ToString( "N0" );

			DrawChip( graphics, rect, chip.ChipColor, chip.ChipStripeColor, chipText, chip.TextColor(), chip.ChipStyle );
			}

		public static void DrawChip( XGraphics graphics, Rectangle rect, Color chipColor, Color stripeColor, XChipStyle chipStyle )
			{
			// Passing null text makes the painters skip the label, so this overload draws only the
			// colours.
			DrawChip( graphics, rect, chipColor, stripeColor, null, Color.Transparent, chipStyle );
			}

		public static void DrawChip( XGraphics graphics, Rectangle rect, Color mainColor, Color stripeColor, string chipText, Color textColor, XChipStyle chipStyle )
			{
			if( rect.Width <= 0 || rect.Height <= 0 )
				return;

			// Both painters assume a square; for a 100x60 rect, CenterRectangle is asked for a
			// 60x60 square.
			if( rect.IsSquare() == false )
				{
				int size = Math.Min( rect.Width, rect.Height );
				rect = rect.CenterRectangle( size, size );
				}

			switch( chipStyle )
				{
				case XChipStyle.Classic:
					DrawChipClassic( graphics, rect, mainColor, stripeColor, chipText, textColor );
					return;

				case XChipStyle.Plaque:
					DrawChipPlaque( graphics, rect, mainColor, stripeColor, chipText, textColor );
					return;

				default:
					// An unknown style is logged and still drawn, using the Classic look.
					XLog.InternalError( string.Format( "Unsupported Chip Style: {0}", chipStyle ) );
					DrawChipClassic( graphics, rect, mainColor, stripeColor, chipText, textColor );
					return;
				}
			}

		/// <summary>
		/// Traced for a 100x100 square: the border is 4, so the disc is 92 wide, ratioWidth is 4
		/// and the stripe pen is 8 wide. The outer stripe circle is inset 4 (84 wide) and the inner
		/// ring is inset 12 (68 wide).
		/// </summary>
		static void DrawChipClassic( XGraphics graphics, Rectangle square, Color mainColor, Color stripeColor, string chipText, Color textColor )
			{
			Color colorDarker = XUtils.Darken( mainColor, 0.1 );
			int border_width = square.Width / 25;
			square.Inflate( -border_width, -border_width );

			int ratioWidth = square.Width / 20;
			int ratioWidth2 = ratioWidth * 2;

			Rectangle outerStripeRect = square;
			outerStripeRect.Inflate( -ratioWidth, -ratioWidth );
			int innerStripeInset = ratioWidth2 * 3 / 2;
			Rectangle innerStripeRect = square;
			innerStripeRect.Inflate( -innerStripeInset, -innerStripeInset );
			
			// The body is filled first so every stripe and outline paints on top of it.
			graphics.FillEllipse( mainColor, square );

			XPen pen = new XPen( stripeColor, ratioWidth2 );
			pen.LineCap = XLineCap.Flat;
			int span = 22;
			int startAngle = 30;
			// Six 22-degree arcs centred every 60 degrees, at 30, 90, 150 and so on; for example,
			// the first runs from 19 to 41 degrees.
			for( int i = 0; i < 6; i++ )
				{
				graphics.DrawArc( pen, outerStripeRect, startAngle - span / 2, span );
				startAngle += 60;
				}

			// A thin darker ring; 8/6+1 gives a 2-pixel pen in the 100-pixel example.
			pen.Width = ratioWidth2 / 6 + 1;
			pen.Color = colorDarker;
			graphics.DrawArc( pen, innerStripeRect, 0, 360 );

			pen.Color = stripeColor;
			span = 16;
			startAngle = 30;
			// Each pass draws two 16-degree dashes centred at startAngle and startAngle+30, giving
			// twelve dashes every 30 degrees.
			for( int i = 0; i < 6; i++ )
				{
				int a = startAngle - span / 2;

				graphics.DrawArc( pen, innerStripeRect, a, span );

				a += 30;

				graphics.DrawArc( pen, innerStripeRect, a, span );

				startAngle += 60;
				}

			pen.Color = Color.LightGray;
			pen.Width = 1;
			graphics.DrawArc( pen, square, 0, 360 );

			if( !String.IsNullOrEmpty( chipText ) )
				{
				Rectangle tr = innerStripeRect;
				// Text box for the 68-pixel inner ring: 6 in from each side and 13 from top and
				// bottom gives 56x42, then it is lifted by 42/25 = 1 pixel.
				tr.Inflate( -innerStripeRect.Width / 10, -innerStripeRect.Height / 5 );
				tr.Offset( 0, -(tr.Height / 25) );
				_font.Size = XFont.FontSizeToFit( chipText, tr.Width, tr.Height, _font, false, false );
				graphics.DrawText( chipText, _font, tr, textColor, XContentAlignment.MiddleCenter );
				}
			}

		/// <summary>
		/// Traced for a 100x100 square: the plaque is 100x75 with corner value 12. The inner
		/// outline is inset 10 (80x55), the bars are 7 thick and 14 long, and the outline pen is
		/// 10/8+1 = 2 pixels.
		/// </summary>
		static void DrawChipPlaque( XGraphics graphics, Rectangle square, Color mainColor, Color stripeColor, string chipText, Color textColor )
			{
			int ratioWidth = square.Width / 20;
			int ratioWidth2 = ratioWidth * 2;

			Rectangle tableRect = square.CenterRectangle( square.Width, square.Height * 3 / 4 );
			int rowWidth = square.Height / 8;
			XGraphicsPath outerPath = XGraphicsPath.RoundedRectanglePath( tableRect, rowWidth );

			int pathInset = tableRect.Width / 10;
			Rectangle stripeRect = tableRect;
			stripeRect.Inflate( -pathInset, -pathInset );
			rowWidth = stripeRect.Height / 8;
			XGraphicsPath innerPath = XGraphicsPath.RoundedRectanglePath( stripeRect, rowWidth );

			graphics.FillPath( mainColor, outerPath );

			int stripeWidth = tableRect.Height / 10;
			int stripeHeight = stripeWidth * 2;
			int top = tableRect.Top;
			int bottom = tableRect.Bottom - stripeWidth;

			// Three horizontal bars sit on the top edge and three on the bottom. They start 7 in
			// from the inner outline's left, at its centre (x - 7 so the 14-long bar is centred),
			// and 21 in from its right.
			Rectangle star = new Rectangle( stripeRect.Left + stripeWidth, top, stripeHeight, stripeWidth );

			graphics.FillRectangle( stripeColor, star );

			star.Y = bottom;
			graphics.FillRectangle( stripeColor, star );

			star.X = stripeRect.X + stripeRect.Width / 2 - stripeWidth;
			star.Y = top;
			graphics.FillRectangle( stripeColor, star );

			star.Y = bottom;
			graphics.FillRectangle( stripeColor, star );

			star.X = stripeRect.Right - stripeWidth - stripeHeight;
			star.Y = top;
			graphics.FillRectangle( stripeColor, star );

			star.Y = bottom;
			graphics.FillRectangle( stripeColor, star );

			top = stripeRect.Top + stripeWidth;
			bottom = stripeRect.Bottom - stripeWidth - stripeHeight;

			// Two vertical bars sit on each side edge, 7 below the inner outline's top and 21
			// above its bottom.
			star = new Rectangle( tableRect.Left, top, stripeWidth, stripeHeight );
			graphics.FillRectangle( stripeColor, star );

			star.Y = bottom;
			graphics.FillRectangle( stripeColor, star );

			star.X = tableRect.Right - stripeWidth;
			star.Y = top;
			graphics.FillRectangle( stripeColor, star );

			star.Y = bottom;
			graphics.FillRectangle( stripeColor, star );

			XPen pen = new XPen( stripeColor );
			pen.LineCap = XLineCap.Flat;
			pen.Width = ratioWidth2 / 8 + 1;

			graphics.DrawPath( pen, innerPath );

			pen.Color = Color.LightGray;
			pen.Width = 1;
			// The light outline is drawn last so it lies over the bar ends.
			graphics.DrawPath( pen, outerPath );

			if( !String.IsNullOrEmpty( chipText ) )
				{
				Rectangle tr = stripeRect;
				tr.Inflate( -2, -2 );
				_font.Size = XFont.FontSizeToFit( chipText, tr.Width, tr.Height, _font, false, false );
				graphics.DrawText( chipText, _font, tr, textColor, XContentAlignment.MiddleCenter );
				}
			}
		}
	}
