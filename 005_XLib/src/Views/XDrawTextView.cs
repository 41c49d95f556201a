/*
 * Draws text itself on a custom native view. Layout measures the text through the platform at the
 * constraint width, and drawing renders it into the full bounds with the current alignment.
 */
using System.Drawing;

namespace XLib.Views
{
	public class XDrawTextView : XCustomView
	{
		public XDrawTextView()
			: this(null, null)
		{
		}

		public XDrawTextView(string name, string text)
			: base(name)
		{
			if (!string.IsNullOrEmpty(text))
				Text = text;
		}

		public XContentAlignment TextAlign
		{
			get { return GetProperty(nameof(TextAlign), XContentAlignment.TopLeft); }
			set { SetProperty(nameof(TextAlign), value); }
		}
		public bool WordWrap
		{
			get { return BoolProperty(nameof(WordWrap), true); }
			set { SetProperty(nameof(WordWrap), value); }
		}

		protected override Size LayoutContent(Rectangle constraint, bool doLayout)
		{
			// The measured size is returned for both measuring and layout passes; doLayout is not
			// consulted.
			return XPlatform.MeasureText(Font, Text, constraint.Width, WordWrap);
		}

		protected override void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(name);

			// A WordWrap change can alter the measured size, so it requests a new layout, while an
			// alignment change only needs a redraw.
			if (name == nameof(WordWrap))
				OnWordWrapChanged();
			else if (name == nameof(TextAlign))
				OnTextAlignChanged();
		}

		protected virtual void OnWordWrapChanged()
		{
			RequiresLayout();
		}
		protected virtual void OnTextAlignChanged()
		{
			Invalidate();
		}

		public override void OnDraw(XLib.Drawing.XGraphics g)
		{
			base.OnDraw(g);

			g.DrawText(Text, Font, g.Bounds, ForeColor, TextAlign);
		}
	}
}
