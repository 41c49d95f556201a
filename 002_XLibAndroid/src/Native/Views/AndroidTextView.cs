/*
 * Shows a framework text model in a read-only Android text view. The constructor pushes the
 * model's text, font, colours, padding, alignment, wrapping and shadow into the view. Later
 * changes arrive through the property-changed handlers. Layout can trim ascender or descender
 * space. The content rectangle is then enlarged and shifted so the glyphs still fit, and the view
 * is remeasured only when its size changes.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Views;
using Android.Widget;
using XLib;
using XLib.Drawing;
using XLib.Native.Views;
using XLib.Views;
using XLibAndroid.Controls;

namespace XLibAndroid.Native.Views
{
	public class AndroidTextView : AndroidBaseView, INativeTextView
	{
		private XTextView _xTextView;
		private Android.Widget.TextView _textView;

		#region Construction
		public AndroidTextView(Context context, XTextView xTextView) 
			: base(context, xTextView)
		{
			_xTextView = xTextView;

			_textView = new Android.Widget.TextView(context);
			// The view starts as multi-line with no line limit. Wrapping is then controlled only
			// through horizontal scrolling.
			_textView.SetSingleLine(false);
			_textView.SetMaxLines(Int32.MaxValue);

			AddView(_textView);
			this.ContentControl = _textView;
			OnXViewTextChanged();
			OnXViewFontChanged();
			OnXViewBackColorChanged();
			OnXViewEffectiveForeColorChanged();
			OnXViewPaddingChanged();
			OnXViewTextAlignChanged();
			OnXViewWordWrapChanged();
			OnXViewTextShadowSizeChanged();
		}
		#endregion

		#region INativeTextView
		protected XTextView XTextView
		{
			get
			{
				return this.XView as XTextView;
			}
		}

		public override bool SupportsPadding
		{
			get
			{
				return true;
			}
		}

		protected override void OnXViewPaddingChanged()
		{
			base.OnXViewPaddingChanged();

			XThickness xtp = _xTextView.DevicePadding;
			_textView.SetPadding(xtp.Left, xtp.Top, xtp.Right, xtp.Bottom);
		}

		protected override void OnXViewPropertyChanged(string propertyName)
		{
			switch (propertyName)
			{
				case "TextAlign":
					OnXViewTextAlignChanged();
					break;
				case "WordWrap":
					OnXViewWordWrapChanged();
					break;
				case "TextShadowSize":
					OnXViewTextShadowSizeChanged();
					break;
				default:
					base.OnXViewPropertyChanged(propertyName);
					break;
			}
		}

		protected virtual void OnXViewTextAlignChanged()
		{
			_textView.Gravity = _xTextView.TextAlign.ToGravityFlags();
		}

		protected virtual void OnXViewWordWrapChanged()
		{
			_textView.SetHorizontallyScrolling(!_xTextView.WordWrap);
		}

		protected virtual void OnXViewTextShadowSizeChanged()
		{
			// One scaled size is used for the shadow radius and for both offsets. Example: size 2
			// at scale 1.5 gives a radius and offset of 3 pixels.
			int ss = (int)(_xTextView.TextShadowSize * XPlatform.NativeViews.DevicePixelScaling);
			_textView.SetShadowLayer(ss, ss, ss, Android.Graphics.Color.Black);
		}

		public override Size GetPreferredContentSize(Size availableSize)
		{
			Size size = base.GetPreferredContentSize(availableSize);

			// Remove any ascender and/or descender spacing
			if (_xTextView.OmitAscenderSpace || _xTextView.OmitDescenderSpace)
			{
				var fontMetrics = XPlatform.GetFontMetrics(_xTextView.Font);
				if (_xTextView.OmitAscenderSpace)
				{
					// The height is cut by whole pixels, because the float metrics are truncated.
					size.Height -= (int)fontMetrics.TopSpace;
				}
				if (_xTextView.OmitDescenderSpace)
				{
					size.Height -= (int)fontMetrics.Descent;
				}
			}

			// For non-default alignment the content is laid out again right away. This is skipped
			// while the content rectangle is still empty.
			if (_xTextView.TextAlign != XContentAlignment.TopLeft)
			{
				// We can't trigger OnContentRectChanged if nothing has been calculated.
				Rectangle r = _xTextView.ContentRect;
				if (r.Width > 0 && r.Height > 0)
				{
					OnContentRectChanged();
				}
			}

			return size;
		}

		public override void OnContentRectChanged()
		{
			// Remove any ascender and/or descender spacing
			Rectangle r = _xTextView.ContentRect;
			if (_xTextView.OmitAscenderSpace || _xTextView.OmitDescenderSpace)
			{
				var fontMetrics = XPlatform.GetFontMetrics(_xTextView.Font);
				float topSpace = fontMetrics.TopSpace;
				float descent = fontMetrics.Descent;
				if (_xTextView.OmitAscenderSpace)
				{
					// Example: with topSpace 10, the rectangle moves up 16 pixels and grows 20.
					// With descent 6, it moves up 3 more and grows 12.
					r.Offset(0, -(int)(topSpace * 1.6));	// Estimate leading space at the top
					r.Height += (int)(topSpace * 2);
				}
				if (_xTextView.OmitDescenderSpace)
				{
					r.Offset(0, -(int)(descent / 2));
					r.Height += (int)(descent * 2);
				}
			}
			
			// The view is remeasured only when its measured size differs from the rectangle. It is
			// laid out into the rectangle every time.
			if (ContentControl.MeasuredWidth != r.Width || ContentControl.MeasuredHeight != r.Height)
			{
				int widthMeasureSpec = MeasureSpec.MakeMeasureSpec(r.Width, MeasureSpecMode.Exactly);
				int heightMeasureSpec = MeasureSpec.MakeMeasureSpec(r.Height, MeasureSpecMode.Exactly);
				ContentControl.Measure(widthMeasureSpec, heightMeasureSpec);
			}
			ContentControl.Layout(r.Left, r.Top, r.Right, r.Bottom);
		}
		#endregion
	}
}
