/*
 * A custom-drawn slider. OnDraw draws a horizontal line inset 10 px from the content edges and a
 * circle at CurrentValue, storing the line start and the per-step spacing. OnUIEvent uses those
 * stored values to turn a pointer x into a value, so input is mapped using the geometry of the
 * last draw.
 */
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	public class XSliderView : XCustomView
	{
		public XSliderView()
		{
			EnableDragEvents = true;
			Padding = new XThickness(5, 5);
		}

		// Bindable properties

		public int MinValue { get { return Get<int>(0, nameof(MinValue)); } set { Set(value, nameof(MinValue)); } }
		public int MaxValue { get { return Get<int>(100, nameof(MaxValue)); } set { Set(value, nameof(MaxValue)); } }
		public int IncrementValue { get { return Get<int>(1, nameof(IncrementValue)); } set { Set(value, nameof(IncrementValue)); } }

		public int CurrentValue { get { return Get<int>(0, nameof(CurrentValue)); } set { Set(value, nameof(CurrentValue)); } }

		// Implementation

		protected override void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(name);

			// Any change to the range, the step or the value redraws the line and the marker.
			if (name == nameof(MinValue) || name == nameof(MaxValue) || name == nameof(IncrementValue) || name == nameof(CurrentValue))
            {
				Invalidate();
            }
		}

		public override void OnSizeChanged()
		{
			base.OnSizeChanged();
		}

		protected override void OnUIEvent(XViewUIEventArgs e)
        {
			base.OnUIEvent(e);

			if (e.EventType == XViewUIEventType.Click || e.EventType == XViewUIEventType.MouseDown || e.IsDragEvent)
            {
				var x = e.Location.X;

				// Each value wins up to halfway to the next tick. With start 10, spacing 20,
				// MinValue 0 and IncrementValue 10: x < 20 gives 0 and x < 40 gives 10. Past the
				// last threshold the value is left unchanged.
				var inc = _lineInc / 2;
				var cmpX = _lineStart + inc;

				for (int i = MinValue; i <= MaxValue; i+= IncrementValue)
                {
					if (x < cmpX)
					{
						CurrentValue = i;
						break;
					}

					cmpX += _lineInc;
				}
			}
		}

		public override void OnDraw(XGraphics graphics)
		{
			base.OnDraw(graphics);

			_lineStart = ContentRect.Left + 10;
			_lineEnd = ContentRect.Right - 10;
			var lineY = ContentRect.Top + (ContentRect.Height / 2) + 1;

			var linePen = new XPen(ForeColor, 5);
			linePen.LineCap = XLineCap.Round;
			graphics.DrawLine(linePen, _lineStart, lineY, _lineEnd, lineY);

			float lineWidth = _lineEnd - _lineStart;
			// Integer division happens before the conversion to float: 0..95 with step 10 gives 9
			// steps.
			float valueCount = (MaxValue - MinValue) / IncrementValue;
			_lineInc = lineWidth / valueCount;

			// Also integer: CurrentValue 55 with MinValue 0 and step 10 marks step 5.
			var mark = (CurrentValue - MinValue) / IncrementValue;
			var markX = (int)(_lineStart + mark * _lineInc);

			// Shifts only the marker, since the line is already drawn.
			if (XPlatform.IsAndroid)
				lineY--;

			// Inflating a 1x1 rectangle by 10 on each side gives a 21x21 circle centred on the
			// tick.
			var markRect = new Rectangle(markX, lineY, 1, 1);
			markRect.Inflate(10, 10);
			graphics.FillEllipse(ForeColor, markRect);
		}

		int _lineStart;
		int _lineEnd;
		float _lineInc;
	}
}
