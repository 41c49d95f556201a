using System;
using System.Drawing;

namespace XLib.Views
{
	/// <summary>
	/// Button that lays out an optional text view and an optional image view in table cells, placed
	/// according to ImagePosition.
	/// </summary>
	public class XCustomButton2 : XCustomButtonContainer
	{
		public XCustomButton2() : this("", "", 0) { }
		public XCustomButton2(string name) : this("", name, 0) { }

		public bool OmitTopSpace
		{
			get { return GetBool();	}
			set { Set(value); }
		}
		public bool OmitDescentSpace
		{
			get { return GetBool();	}
			set { Set(value); }
		}
		public float MinFontSize
		{
			get { return GetFloat(); }
			set { Set(value); }
		}
		public float MaxFontSize
		{
			get { return GetFloat(); }
			set { Set(value); }
		}

		// text
		public XContentAlignment TextAlign
		{
			get { return Get(XContentAlignment.MiddleCenter); }
			set { Set(value); }
		}

		// image
		public XLib.Drawing.XBitmap Image
		{
			get { return Get<XLib.Drawing.XBitmap>(); }
			set { Set(value); }
		}
		public XViewDrawMethod ImageDrawMethod
		{
			get { return Get<XViewDrawMethod>(); }
			set { Set(value); }
		}
		public XLib.Drawing.XDirection4Way ImagePosition
		{
			get { return Get(XLib.Drawing.XDirection4Way.Left); }
			set { Set(value); }
		}
		public Size ImageSize
		{
			get { return Get(Size.Empty); }
			set { Set(value); }
		}
		public XLib.Drawing.XThickness ImagePadding
		{
			get { return Get(XLib.Drawing.XThickness.Empty); }
			set { Set(value); }
		}

		/// <summary>
		/// A size of zero or less keeps the inherited font size; an empty name gets a generated
		/// unique name.
		/// </summary>
		public XCustomButton2(string name, string text, float size, Action clickAction = null)
			: base(name, clickAction)
		{
			if (string.IsNullOrEmpty(name))
				Name = "XCustomButton2#" + ObjectId.ToString();
			Text = text;
			TextAlign = XContentAlignment.MiddleCenter;

			MinFontSize = 2F;
			// Auto-size can grow the text up to 25% above the default font size, e.g. 16 becomes
			// 20.
			MaxFontSize = DefaultFontSize * 1.25F;

			if (size > 0)
				FontSize = size;

			OmitTopSpace = false;
			OmitDescentSpace = false;
			
			Enabled = true;

			ImagePadding = new XLib.Drawing.XThickness(6, 3);


			_txtView = new XTextView2("", false);
			_txtView.AutoSizeMinFontSize = MinFontSize;
			_txtView.AutoSizeMaxFontSize = MaxFontSize;
			_txtView.AutoSize = true;
			_txtView.TextAlign = XContentAlignment.MiddleCenter;
			_txtView.FillParent = true;
			_txtView.MarginsAll = 0;
			_txtView.BordersAll = 0;
			_txtView.Padding = new XLib.Drawing.XThickness(0, 0);
			// The text view mirrors these button properties through bindings, so callers set them
			// on the button, not on the inner view.
			_txtView.BindToSource(nameof(Text), this, nameof(Text));
			_txtView.BindToSource(nameof(TextAlign), this, nameof(TextAlign));
			_txtView.BindToSource(nameof(ForeColor), this, nameof(ForeColor));
			_txtView.BindToSource(nameof(Font), this, nameof(Font));
			_txtView.BindToSource(nameof(_txtView.AutoSizeMinFontSize), this, nameof(MinFontSize));
			_txtView.BindToSource(nameof(_txtView.AutoSizeMaxFontSize), this, nameof(MaxFontSize));
			_txtView.BindToSource(nameof(_txtView.OmitTopSpace), this, nameof(OmitTopSpace));
			_txtView.BindToSource(nameof(_txtView.OmitDescentSpace), this, nameof(OmitDescentSpace));

			// When visual properties change, re-layout the button content.
			// This is essential for dynamic updates (e.g., changing text or icon at runtime).
			Bind(nameof(Text), LayoutButtonContent);
			Bind(nameof(Image), LayoutButtonContent);
			Bind(nameof(ImageSize), LayoutButtonContent);
			Bind(nameof(ImageDrawMethod), LayoutButtonContent);
			Bind(nameof(ImagePosition), LayoutButtonContent);
			// Padding alone needs no relayout, only a push to an image view that already exists.
			Bind(nameof(ImagePadding), delegate
			{
				if (_imgView != null)
					_imgView.Padding = ImagePadding;
			});

			// Build the initial layout depending on which options are defined.
			LayoutButtonContent();
		}

		/// <summary>
		/// -1 means the image column has no ratio, so the image view gets a minimum width of
		/// ImageSize.Width instead.
		/// </summary>
		private float _imageSizeRatio = -1F;
		private float _textSizeRatio = 10F;

		/// <summary>
		/// Changing the ratios rebuilds the layout immediately; the new column widths apply only
		/// when both image and text are shown.
		/// </summary>
		public void SetImageTextSizeRatios(float imageSize, float textSize)
		{
			_imageSizeRatio = imageSize;
			_textSizeRatio = textSize;
			LayoutButtonContent();
		}

		protected override void OnEnabledChanged()
		{
			base.OnEnabledChanged();
			if (_txtView != null)
				_txtView.Enabled = Enabled;
			UpdateImageOpacity();
		}

		private void UpdateImageOpacity()
		{
			// Dim image to 30% when disabled, full opacity when enabled
			if (_imgView != null)
			{
				_imgView.Opacity = Enabled ? 1.0F : 0.3F;
			}
		}

		// Custom layout routine implementing the button's specialized layout logic.
		// The layout depends on whether image, text, or both are defined.
		// Sets up row and column proportions and assigns the image and text views in the correct cells.
		protected override void LayoutButtonContent()
		{
			SuspendLayout();

			bool hasText = !string.IsNullOrEmpty(Text);
			bool hasImage = Image != null && ImagePosition != XLib.Drawing.XDirection4Way.None;
			// A draw method stands in for a bitmap; a bitmap wins when both are set. Position None
			// hides either.
			bool hasImageDrawMethod = ImageDrawMethod != null && ImagePosition != XLib.Drawing.XDirection4Way.None;

			// Prepare and update the image view if needed.
			if (hasImage)
			{
				if (_imgView == null)
					CreateImageView();

				_imgView.Image = Image;
				_imgView.MaximumImageSize = ImageSize;
				// The minimum width is applied only when no ratio is set, so an explicit ratio
				// decides the image column width.
				_imgView.MinimumContentWidth = (_imageSizeRatio == -1F) ? ImageSize.Width : 0;
			}
			else if (hasImageDrawMethod)
			{
				if (_imgView == null)
					CreateImageView();

				_imgView.ImageDrawMethod = ImageDrawMethod;
				_imgView.MaximumImageSize = ImageSize;
				_imgView.MinimumContentWidth = (_imageSizeRatio == -1F) ? ImageSize.Width : 0;
			}
			else if (_imgView != null)
			{
				// The image view is kept for reuse and only emptied, so later relayouts do not
				// recreate it.
				_imgView.Image = null;
				_imgView.ImageDrawMethod = null;
			}

			// Clear previous layout and rebuild view hierarchy for this button.
			Clear();

			// Arrange two views side by side or stacked in correct order.
			if (hasText && (hasImage || hasImageDrawMethod))
			{
				if (ImagePosition == XLib.Drawing.XDirection4Way.Left)
				{
					// The outer 0.5 and 1 columns pad the image and text cells. Right position
					// uses zero-width outer columns instead.
					SetColumnWidths(new float[] { 0.5F, _imageSizeRatio, _textSizeRatio, 1F });

					SetCellView(0, 1, _imgView);
					SetCellView(0, 2, _txtView);
				}
				else if (ImagePosition == XLib.Drawing.XDirection4Way.Top)
				{
					SetRowHeights(new float[] { 1F, 1F });
					SetCellView(0, 0, _imgView);
					SetCellView(1, 0, _txtView);
				}
				else if (ImagePosition == XLib.Drawing.XDirection4Way.Right)
				{
					SetColumnWidths(new float[] { 0.0F, _textSizeRatio, _imageSizeRatio, 0 });

					SetCellView(0, 1, _txtView);
					SetCellView(0, 2, _imgView);
				}
				else if (ImagePosition == XLib.Drawing.XDirection4Way.Bottom)
				{
					SetRowHeights(new float[] { 1F, 1F });
					SetCellView(0, 0, _txtView);
					SetCellView(1, 0, _imgView);
				}
			}
			else if (hasText)
			{
				SetCellView(0, 0, _txtView);
				_txtView.MarginsAll = 0;
			}
			else if (hasImage || hasImageDrawMethod)
			{
				SetCellView(0, 0, _imgView);
			}

			ResumeLayout();
		}

		private void CreateImageView()
		{
			if (_imgView == null)
			{
				_imgView = new XImageView();
				_imgView.Padding = ImagePadding;
			}

			// If ImageSize is empty, make a square image based on the font height
			if (ImageSize.IsEmpty)
			{
				// A default square icon is 1.8 times the font height, e.g. a 20-pixel font gives a
				// 36 by 36 image.
				float imageSize = Font.Height * 1.8F;
				ImageSize = new Size((int)imageSize, (int)imageSize);
			}

			// Apply opacity based on enabled state
			UpdateImageOpacity();
		}

		private XTextView2 _txtView;
		private XImageView _imgView;
	}
}
