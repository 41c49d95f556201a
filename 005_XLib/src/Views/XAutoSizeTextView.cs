using System;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
    public class XAutoSizeTextView : XTextView
	{
		string _currentFontName = "";
		bool _currentFontBold;
		/// <summary>
		/// Guards the computed size fields, which may be written off the UI thread and read on it.
		/// </summary>
		object _lock = new object();
		Size _currentTextSize;
		float _fontSize;
		int _textShadowSize;

		string _text;

		public XAutoSizeTextView () : this (null, null)
		{
		}

        public XAutoSizeTextView(string text) : this(null, text)
        {
        }

        public XAutoSizeTextView (String name, string text) : base (name)
		{
			FillParent = true;
			Text = (text);
			TextAlign = XContentAlignment.MiddleCenter;
			WordWrap = true;
			PaddingAll = 0;
		}

		//
		// Properties
		//
		public float MinFontSize {
			get { return GetProperty<float>("MinFontSize", 2.0f); }
			set { SetProperty ("MinFontSize", value); }
		}

		public float MaxFontSize {
			get { return GetProperty<float>("MaxFontSize", 250); }
			set { SetProperty ("MaxFontSize", value); }
		}


		/// <summary>
		/// An effect to give the text a 3d-etched appearance
		/// </summary>
		/// <value><c>true</c> if text shadows; otherwise, <c>false</c>.</value>
		public bool TextShadows {
			get { return GetProperty<bool>("TextShadows", false); }
			set { SetProperty ("TextShadows", value); }
		}

		public bool WrapAutoSizedText {
			get { return Get<bool> (false); }
			set { Set (value); }
		}



		#region Layout

		protected override void OnPropertyChanged(string propertyName)
		{
			// Only these properties change the fit. Other properties skip the recalculation.
			if ((propertyName == "MinFontSize") ||
				(propertyName == "MaxFontSize") ||
				(propertyName == "TextShadows")) {
				RecalcFontSize (ContentRect);
			}

			base.OnPropertyChanged (propertyName);
		}

		protected override void OnTextChanged()
		{
			// In our case, TextChanged means a recalc is required, possibly opening up a new font size
			RecalcFontSize (ContentRect);
		}

		protected override void OnFontChanged()
		{
			// Only name or weight changes trigger a refit. Size changes come from this view's own
			// FontSize updates and would otherwise recurse.
			if (_currentFontName != Font.Name || _currentFontBold != Font.Bold) {
				_currentFontName = Font.Name;
				_currentFontBold = Font.Bold;
				RecalcFontSize (ContentRect);
			}
		}

		protected override Size LayoutContent (Rectangle contentRect, bool measureOnly)
		{
			// Recalc content size
			// If measuring, only need to recalc font if width is specified
			if (measureOnly) {
				// An unconstrained width has nothing to fit against, so the previous size is kept.
				if (!contentRect.HasUnconstrainedWidth()) {
					RecalcFontSize (contentRect);
				}
			} else {
				RecalcFontSize (contentRect);
			}

			return base.LayoutContent (contentRect, measureOnly);
		}

		/// <summary>
		/// Given the currently set text in this instance and it's contentRect; determine optimal font size to fit text largest.
		/// </summary>
		void RecalcFontSize (Rectangle contentRect)
		{
			// An empty rect would fit to MinFontSize, so the last result is kept instead.
			if (contentRect.IsEmpty) return;

			lock (_lock) {
				var text = Text;
				_text = text;

				var contentWidth = contentRect.Width - DevicePadding.Horizontal;
				var contentHeight = contentRect.Height - DevicePadding.Vertical;


				if (WrapAutoSizedText) {

					_fontSize = XLib.Drawing.XFont.WrappedTextFontSizeToFit(text, contentWidth, contentHeight, this.Font, MinFontSize, MaxFontSize);

				} else {
					_fontSize = XLib.Drawing.XFont.FontSizeToFit(text, contentWidth, contentHeight, this.Font, MinFontSize, MaxFontSize, OmitAscenderSpace, OmitDescenderSpace);
				}

				var font = new XFont(Font, _fontSize);

				_currentTextSize = XPlatform.MeasureText(
					font,
					text);

				// The shadow is 1% of the text height, rounded up, so any shown text gets at least
				// 1 px.
				_textShadowSize = TextShadows ? (int)Math.Ceiling (0.01f * _currentTextSize.Height) : 0;
			}

			if (XObject.OnUIThread) {
				// The tag value is not used by UpdateFontProperties.
				UpdateFontProperties ("O");
			} else {
				// Font properties must be set on the UI thread, so work from other threads is
				// posted there.
				XObject.PostToUIThread(() => {
					UpdateFontProperties("X");
				});
			}
		}

		void UpdateFontProperties (string tag)
		{
			// grab the values from instance state
			float fontSize;
			int textShadowSize;
			string text;
			// Copies the latest values under the lock, so a posted update applies the newest
			// result even if several recalcs queued up.
			lock (_lock) {
				fontSize = _fontSize;
				textShadowSize = _textShadowSize;
				text = _text;
			}

			// Must use FontSize on UIThread (if not cross-platform UI tries to call OnFontChanged which attempts to calc again)
			// We cannot continue to use size from OnFontSizeChanged, since that will be before this final pass
			FontSize = fontSize; // this provides no UI feedback and only renders with final blit

			TextShadowSize = textShadowSize;
		}
		#endregion
	}
}
