// Stand-in for Android.Text of Mono.Android: TextPaint, StaticLayout (greedy word wrap measured
// with the Paint's size-and-count widths), spannable text that keeps its spans, input types.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Java.Lang;

namespace Android.Text
{
	public class TextPaint : Paint
	{
	}

	public class Layout : Java.Lang.Object
	{
		public enum Alignment
		{
			AlignNormal = 0,
			AlignOpposite = 1,
			AlignCenter = 2,
		}

		private readonly List<(int start, int end, float width)> _lines = new List<(int, int, float)>();
		private readonly float _lineHeight;
		private readonly float _topPad, _bottomPad;

		/// <summary>
		/// Breaks the text into lines no wider than width: at line breaks, then between words, and
		/// inside a word that is wider than a line alone.
		/// </summary>
		protected Layout(string text, TextPaint paint, int width, bool includePad)
		{
			Text = text ?? "";
			Width = width;
			var fm = paint.GetFontMetrics();
			_lineHeight = fm.Descent - fm.Ascent;
			_topPad = includePad ? fm.Ascent - fm.Top : 0;
			_bottomPad = includePad ? fm.Bottom - fm.Descent : 0;
			int start = 0;
			while (true)
			{
				int nl = Text.IndexOf('\n', start);
				int end = nl == -1 ? Text.Length : nl;
				BreakParagraph(paint, start, end, width);
				if (nl == -1)
					break;
				start = nl + 1;
			}
		}

		private void BreakParagraph(TextPaint paint, int start, int end, int width)
		{
			if (start == end)
			{
				_lines.Add((start, end, 0));
				return;
			}
			int lineStart = start;
			while (lineStart < end)
			{
				int lineEnd = lineStart;
				int lastBreak = -1;
				while (lineEnd < end && paint.MeasureText(Text.Substring(lineStart, lineEnd + 1 - lineStart).TrimEnd(' ')) <= width)
				{
					if (Text[lineEnd] == ' ')
						lastBreak = lineEnd + 1;
					lineEnd++;
				}
				if (lineEnd < end)
				{
					if (lastBreak > lineStart)
						lineEnd = lastBreak;
					else if (lineEnd == lineStart)
						lineEnd = lineStart + 1;
				}
				_lines.Add((lineStart, lineEnd, paint.MeasureText(Text.Substring(lineStart, lineEnd - lineStart).TrimEnd(' '))));
				lineStart = lineEnd;
			}
		}

		public string Text { get; }

		public int Width { get; }

		public int LineCount => _lines.Count;

		public int Height => (int)System.Math.Ceiling(_lines.Count * _lineHeight + _topPad + _bottomPad);

		public float GetLineWidth(int line) => _lines[line].width;

		public int GetLineTop(int line) => (int)System.Math.Round(line == 0 ? 0 : _topPad + line * _lineHeight);

		public int GetLineBottom(int line) => (int)System.Math.Round(_topPad + (line + 1) * _lineHeight + (line == _lines.Count - 1 ? _bottomPad : 0));

		public int GetLineForVertical(int vertical)
		{
			for (int i = 0; i < _lines.Count; i++)
				if (vertical < GetLineBottom(i))
					return i;
			return System.Math.Max(0, _lines.Count - 1);
		}

		public int GetLineForOffset(int offset)
		{
			for (int i = 0; i < _lines.Count; i++)
				if (offset < _lines[i].end || i == _lines.Count - 1)
					return i;
			return 0;
		}

		/// <summary>
		/// Draws nothing, while Android paints each line of text on the canvas.
		/// </summary>
		public void Draw(Canvas canvas) { }
	}

	public class StaticLayout : Layout
	{
		/// <summary>
		/// Alignment and both spacing values are ignored, so lines sit at the font's height;
		/// Android multiplies that by spacingmult and adds spacingadd.
		/// </summary>
		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
			: base(source, paint, width, includepad)
		{
		}

		public class Builder
		{
			private readonly string _source;
			private readonly TextPaint _paint;
			private readonly int _width;
			private bool _includePad = true;

			private Builder(string source, TextPaint paint, int width)
			{
				_source = source;
				_paint = paint;
				_width = width;
			}

			public static Builder Obtain(string source, int start, int end, TextPaint paint, int width) => new Builder(source.Substring(start, end - start), paint, width);

			/// <summary>
			/// Ignored here, as is SetLineSpacing below; Android passes both on to the layout it
			/// builds.
			/// </summary>
			public Builder SetAlignment(Alignment alignment) => this;

			public Builder SetLineSpacing(float spacingAdd, float spacingMult) => this;

			public Builder SetIncludePad(bool value)
			{
				_includePad = value;
				return this;
			}

			public StaticLayout Build() => new StaticLayout(_source, _paint, _width, Alignment.AlignNormal, 1f, 0f, _includePad);
		}
	}

	[Flags]
	public enum SpanTypes
	{
		ExclusiveExclusive = 33,
		InclusiveExclusive = 17,
	}

	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		TextVariationPassword = 0x80,
		TextFlagNoSuggestions = 0x80000,
		TextFlagMultiLine = 0x20000,
		TextFlagCapSentences = 0x4000,
		NumberFlagDecimal = 0x2000,
	}

	public interface ISpanned : ICharSequence
	{
		Java.Lang.Object[] GetSpans(int start, int end, Class type);
		int Length();
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
		void RemoveSpan(Java.Lang.Object what);
	}

	public interface IEditable : ISpannable
	{
	}

	/// <summary>
	/// Text with spans over character ranges.
	/// </summary>
	public class SpannableString : Java.Lang.Object, ISpannable
	{
		protected string _text;
		protected readonly List<(Java.Lang.Object what, int start, int end)> _spans = new List<(Java.Lang.Object, int, int)>();

		public SpannableString(string text) => _text = text ?? "";

		public int Length() => _text.Length;

		/// <summary>
		/// The flags are not kept: edits treat every span alike, whereas Android decides from them
		/// whether a span grows over text inserted at its edges.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			RemoveSpan(what);
			_spans.Add((what, start, end));
		}

		public void RemoveSpan(Java.Lang.Object what) => _spans.RemoveAll(s => s.what == what);

		public Java.Lang.Object[] GetSpans(int start, int end, Class type) =>
			_spans.Where(s => s.end >= start && s.start <= end && (type == null || type.Type.IsInstanceOfType(s.what))).Select(s => s.what).ToArray();

		internal IEnumerable<(Java.Lang.Object what, int start, int end)> Spans => _spans;

		public override string ToString() => _text;
	}

	/// <summary>
	/// Editable text; edits move the spans after them and tell the owning view.
	/// </summary>
	public class SpannableStringBuilder : SpannableString, IEditable
	{
		internal Action<int, int, int> Changed;

		public SpannableStringBuilder() : base("") { }

		public SpannableStringBuilder(string text) : base(text) { }

		public SpannableStringBuilder Replace(int start, int end, string text, IEnumerable<(Java.Lang.Object what, int start, int end)> spans = null)
		{
			text ??= "";
			_text = _text.Substring(0, start) + text + _text.Substring(end);
			int delta = text.Length - (end - start);
			for (int i = _spans.Count - 1; i >= 0; i--)
			{
				var s = _spans[i];
				// Text inserted exactly where a span ends joins it, and text inserted where one
				// starts stays outside it, as for Android's exclusive-inclusive spans, whatever
				// flags were set.
				int ns = s.start >= end ? s.start + delta : s.start > start ? start : s.start;
				int ne = s.end >= end ? s.end + delta : s.end > start ? start : s.end;
				if (ne < ns || (ne == ns && s.end != s.start))
					_spans.RemoveAt(i);
				else
					_spans[i] = (s.what, ns, ne);
			}
			if (spans != null)
				foreach (var s in spans)
					_spans.Add((s.what, s.start + start, s.end + start));
			Changed?.Invoke(start, end - start, text.Length);
			return this;
		}

		public SpannableStringBuilder Delete(int start, int end) => Replace(start, end, "");

		public SpannableStringBuilder Insert(int where, string text) => Replace(where, where, text);

		public SpannableStringBuilder Append(ICharSequence text) =>
			Replace(_text.Length, _text.Length, text?.ToString(), (text as SpannableString)?.Spans.ToList());

		public SpannableStringBuilder Append(string text) => Replace(_text.Length, _text.Length, text);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public string Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public interface IInputFilter
	{
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) => Max = max;

		public int Max { get; }
	}
}

namespace Android.Text.Method
{
	public interface IKeyListener
	{
	}

	public class TextKeyListener : Java.Lang.Object, IKeyListener
	{
	}
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Color color) => ForegroundColor = color;

		public Color ForegroundColor { get; }
	}

	public class BackgroundColorSpan : Java.Lang.Object
	{
		public BackgroundColorSpan(Color color) => BackgroundColor = color;

		public Color BackgroundColor { get; }
	}
}
