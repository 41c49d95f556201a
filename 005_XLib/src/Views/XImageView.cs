/*
 * Extends the bitmap view so it can also paint through a supplied draw delegate and can size its
 * image to the font's character height. The base view draws first, then the delegate paints into a
 * square rectangle computed during image-rect recalculation. Image size and padding are recomputed
 * whenever the delegate, the font-height flag or the font changes.
 */
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	public class XImageView : XBitmapView
	{
		public XImageView() { }
		public XImageView(XBitmap bmp) : base(bmp) { }

		public XViewDrawMethod ImageDrawMethod { get { return _imageDrawMethod; } set { _imageDrawMethod = value; RecalcImageSize(); } }
		public bool SizeImageToFontHeight { get { return Get(false); } set { Set(value); } }

		protected override void RecalcImageRect(Rectangle contentRect)
		{
			base.RecalcImageRect(contentRect);
			if (_imageDrawMethod != null)
			{
				// Fits a square whose side is the smaller content dimension (e.g. 40x24 gives
				// 24x24), then shifts it by the view's content origin.
				int size = System.Math.Min(contentRect.Width, contentRect.Height);
				_imageDrawRect = contentRect.ScaleSizeToFit(new Size(size, size), ImageAlign);
				_imageDrawRect.Offset(ContentRect.Location);
			}
		}

		public override void OnDraw(XGraphics g)
		{
			base.OnDraw(g);
			if (_imageDrawMethod != null)
			{
				_imageDrawMethod(this, g, _imageDrawRect);
			}
		}

		protected override void OnPropertyChanged(string Name)
		{
			if (Name == nameof(SizeImageToFontHeight))
			{
				RecalcImageSize();
			}
			base.OnPropertyChanged(Name);
		}

		protected override void OnFontChanged()
		{
			base.OnFontChanged();
			RecalcImageSize();
		}

		private void RecalcImageSize()
		{
			if (SizeImageToFontHeight)
			{
				SuspendLayout();
				int size = Font.CharHeight;
                OverrideImageSize = new Size(size, size);
				var fontMetrics = Font.FontMetrics;
				// Font metrics are divided by the device pixel scaling to get view units; top
				// space is rounded by adding 0.5 before truncating, descent is truncated.
				int topSpace = (int)((fontMetrics.TopSpace + 0.5f) / XPlatform.NativeViews.DevicePixelScaling);
				int descent = (int)(fontMetrics.Descent / XPlatform.NativeViews.DevicePixelScaling);
				Padding = new XThickness(0, topSpace, 5, descent);
				ResumeLayout();
			}
			else
			{
				// Clears only an existing override, so switching the flag off restores the
				// bitmap's own size.
				if (!OverrideImageSize.IsEmpty)
				{
					OverrideImageSize = Size.Empty;
				}
			}
			Invalidate();
		}


		private XViewDrawMethod _imageDrawMethod;
		private Rectangle _imageDrawRect;
	}
}
