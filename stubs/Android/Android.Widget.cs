// Stand-in for Android.Widget of Mono.Android: layouts that measure and place their children,
// text views that keep their text and measure it through StaticLayout, buttons, a scroll view,
// and toasts that are only logged.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Children are stacked at the top left, each measured against the frame.
	/// </summary>
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = 0, h = 0;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
				w = Math.Max(w, child.MeasuredWidth);
				h = Math.Max(h, child.MeasuredHeight);
			}
			SetMeasuredDimension(ResolveSize(w + PaddingLeft + PaddingRight, widthMeasureSpec), ResolveSize(h + PaddingTop + PaddingBottom, heightMeasureSpec));
		}

		/// <summary>
		/// Children always go to the top left inside the padding, and their layout gravity is
		/// ignored, unlike Android's FrameLayout, which places each child by its gravity.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
			}
		}
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	/// <summary>
	/// Children in a row (or column); a child that matches its parent in that direction takes the
	/// room the others leave.
	/// </summary>
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public Orientation Orientation { get; set; } = Orientation.Horizontal;

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			bool vertical = Orientation == Orientation.Vertical;
			int mainSpec = vertical ? heightMeasureSpec : widthMeasureSpec;
			int crossSpec = vertical ? widthMeasureSpec : heightMeasureSpec;
			int mainPad = vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight;
			int crossPad = vertical ? PaddingLeft + PaddingRight : PaddingTop + PaddingBottom;
			int used = 0, cross = 0;
			var fillers = new System.Collections.Generic.List<View>();
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				var lp = child.LayoutParameters;
				int mainDim = vertical ? lp.Height : lp.Width;
				int crossDim = vertical ? lp.Width : lp.Height;
				// Children that match the parent along the main axis split the leftover room
				// equally here, and layout weights, gravity and margins are never read, unlike
				// Android's LinearLayout, which hands out extra room by layout_weight.
				if (mainDim == ViewGroup.LayoutParams.MatchParent && View.MeasureSpec.GetMode(mainSpec) != MeasureSpecMode.Unspecified)
				{
					fillers.Add(child);
					continue;
				}
				int childMain = GetChildMeasureSpec(mainSpec, mainPad + used, mainDim);
				int childCross = GetChildMeasureSpec(crossSpec, crossPad, crossDim);
				if (vertical) child.Measure(childCross, childMain); else child.Measure(childMain, childCross);
				used += vertical ? child.MeasuredHeight : child.MeasuredWidth;
				cross = Math.Max(cross, vertical ? child.MeasuredWidth : child.MeasuredHeight);
			}
			int remaining = Math.Max(0, View.MeasureSpec.GetSize(mainSpec) - mainPad - used);
			foreach (View child in fillers)
			{
				var lp = child.LayoutParameters;
				int share = remaining / fillers.Count;
				int childMain = View.MeasureSpec.MakeMeasureSpec(share, MeasureSpecMode.Exactly);
				int childCross = GetChildMeasureSpec(crossSpec, crossPad, vertical ? lp.Width : lp.Height);
				if (vertical) child.Measure(childCross, childMain); else child.Measure(childMain, childCross);
				used += share;
				cross = Math.Max(cross, vertical ? child.MeasuredWidth : child.MeasuredHeight);
			}
			int mainSize = ResolveSize(used + mainPad, mainSpec);
			int crossSize = ResolveSize(cross + crossPad, crossSpec);
			if (vertical) SetMeasuredDimension(crossSize, mainSize); else SetMeasuredDimension(mainSize, crossSize);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			bool vertical = Orientation == Orientation.Vertical;
			int pos = vertical ? PaddingTop : PaddingLeft;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				if (vertical)
				{
					child.Layout(PaddingLeft, pos, PaddingLeft + child.MeasuredWidth, pos + child.MeasuredHeight);
					pos += child.MeasuredHeight;
				}
				else
				{
					child.Layout(pos, PaddingTop, pos + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
					pos += child.MeasuredWidth;
				}
			}
		}
	}

	/// <summary>
	/// One child, measured as tall as it likes and scrolled within the view's height.
	/// </summary>
	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			View child = GetChildAt(0);
			if (child != null)
				child.Measure(View.MeasureSpec.MakeMeasureSpec(Math.Max(0, MeasuredWidth - PaddingLeft - PaddingRight), MeasureSpecMode.Exactly),
					View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			View child = GetChildAt(0);
			if (child != null)
				child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
			ScrollTo(ScrollX, ScrollY);
		}

		/// <summary>
		/// Clamped to the child's overflow, as Android's ScrollView does.
		/// </summary>
		public override void ScrollTo(int x, int y)
		{
			View child = GetChildAt(0);
			int max = child == null ? 0 : Math.Max(0, child.Height - (Height - PaddingTop - PaddingBottom));
			base.ScrollTo(0, Math.Max(0, Math.Min(y, max)));
		}
	}

	/// <summary>
	/// Keeps its text (with spans), size, colours and options; measures the text with its Paint.
	/// </summary>
	public class TextView : View
	{
		private SpannableStringBuilder _buffer;
		private readonly TextPaint _paint = new TextPaint();
		private bool _singleLine;
		private bool _horizontallyScrolling;
		private int _maxLines = int.MaxValue;
		private int _lines = -1;
		private int _selectionStart, _selectionEnd;
		private Layout _layout;

		public TextView(Context context) : base(context)
		{
			SetBuffer(new SpannableStringBuilder());
			TextSize = 14f;
		}

		private void SetBuffer(SpannableStringBuilder buffer)
		{
			if (_buffer != null)
				_buffer.Changed = null;
			_buffer = buffer;
			_buffer.Changed = OnBufferChanged;
		}

		private void OnBufferChanged(int start, int before, int after)
		{
			int len = _buffer.Length();
			if (_selectionStart > len || _selectionEnd > len)
				SetSelection(Math.Min(_selectionStart, len), Math.Min(_selectionEnd, len));
			RequestLayout();
			TextChanged?.Invoke(this, new TextChangedEventArgs(_buffer.ToString(), start, before, after));
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public string Text
		{
			get => _buffer.ToString();
			set
			{
				string text = value ?? "";
				_selectionStart = _selectionEnd = 0;
				_buffer.Replace(0, _buffer.Length(), text);
				SetSelection(0);
			}
		}

		public Java.Lang.ICharSequence TextFormatted => _buffer;

		public IEditable EditableText => _buffer;

		public int Length() => _buffer.Length();

		public void Append(Java.Lang.ICharSequence text) => _buffer.Append(text);

		public void Append(string text) => _buffer.Append(text);

		public string Hint { get; set; }

		public TextPaint Paint => _paint;

		/// <summary>
		/// Set in scaled pixels (sp), read in pixels, as on Android.
		/// </summary>
		public float TextSize
		{
			get => _paint.TextSize;
			set
			{
				_paint.TextSize = Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Sp, value, Resources.DisplayMetrics);
				RequestLayout();
			}
		}

		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

		public Color CurrentTextColor => _paint.Color;

		public void SetTextColor(Color color) => _paint.Color = color;

		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
			_paint.SetTypeface(tf);
			_paint.FakeBoldText = (style & TypefaceStyle.Bold) != 0 && (tf == null || !tf.IsBold);
			RequestLayout();
		}

		public float ShadowRadius { get; private set; }

		/// <summary>
		/// Only the radius is kept and the offsets and colour are dropped, unlike Android, which
		/// stores all four and draws the text shadow with them.
		/// </summary>
		public void SetShadowLayer(float radius, float dx, float dy, Color color) => ShadowRadius = radius;

		public bool AllCaps { get; private set; } = false;

		public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

		public void SetSingleLine(bool singleLine)
		{
			_singleLine = singleLine;
			if (singleLine)
				_horizontallyScrolling = true;
			RequestLayout();
		}

		public void SetHorizontallyScrolling(bool whether)
		{
			_horizontallyScrolling = whether;
			RequestLayout();
		}

		public void SetMaxLines(int maxLines)
		{
			_maxLines = maxLines;
			_lines = -1;
			RequestLayout();
		}

		public void SetLines(int lines)
		{
			_lines = lines;
			RequestLayout();
		}

		public InputTypes InputType { get; set; } = InputTypes.Null;

		public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

		public Android.Text.Method.IKeyListener KeyListener { get; set; }

		public bool ShowSoftInputOnFocus { get; set; } = true;

		public IInputFilter[] Filters { get; private set; } = new IInputFilter[0];

		public void SetFilters(IInputFilter[] filters) => Filters = filters ?? new IInputFilter[0];

		// Selection

		public int SelectionStart => _selectionStart;

		public int SelectionEnd => _selectionEnd;

		public void SetSelection(int index) => SetSelection(index, index);

		public void SetSelection(int start, int stop)
		{
			int len = _buffer.Length();
			if (start < 0 || start > len || stop < 0 || stop > len)
				throw new IndexOutOfRangeException($"setSpan ({start} ... {stop}) ends beyond length {len}");
			if (start == _selectionStart && stop == _selectionEnd)
				return;
			_selectionStart = start;
			_selectionEnd = stop;
			OnSelectionChanged(start, stop);
		}

		protected virtual void OnSelectionChanged(int selStart, int selEnd) { }

		// Measuring

		public Layout Layout => _layout;

		public int LineCount => _layout?.LineCount ?? 0;

		public int LineHeight
		{
			get
			{
				var fm = _paint.GetFontMetrics();
				return (int)Math.Round(fm.Descent - fm.Ascent);
			}
		}

		private string DisplayText
		{
			get
			{
				string text = _buffer.ToString();
				if (text.Length == 0 && !string.IsNullOrEmpty(Hint))
					text = Hint;
				if (_singleLine)
					text = text.Replace("\r", "").Replace('\n', ' ');
				return AllCaps ? text.ToUpperInvariant() : text;
			}
		}

		private Layout MakeLayout(int width) => new StaticLayout(DisplayText, _paint, Math.Max(0, width), Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, true);

		private int LinesHeight(Layout layout)
		{
			int lines = _lines > 0 ? _lines : Math.Min(layout.LineCount, _maxLines);
			return lines >= layout.LineCount ? (_lines > layout.LineCount ? layout.Height + (_lines - layout.LineCount) * LineHeight : layout.Height) : layout.GetLineBottom(lines - 1);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int hPad = PaddingLeft + PaddingRight, vPad = PaddingTop + PaddingBottom;
			MeasureSpecMode wMode = MeasureSpec.GetMode(widthMeasureSpec);
			int wSize = MeasureSpec.GetSize(widthMeasureSpec);
			bool wrap = !_horizontallyScrolling && wMode != MeasureSpecMode.Unspecified;
			Layout layout = MakeLayout(wrap ? wSize - hPad : int.MaxValue / 2);
			float widest = 0;
			for (int i = 0; i < layout.LineCount; i++)
				widest = Math.Max(widest, layout.GetLineWidth(i));
			int width = ResolveSize((int)Math.Ceiling(widest) + hPad, widthMeasureSpec);
			int height = ResolveSize(LinesHeight(layout) + vPad, heightMeasureSpec);
			_layout = wrap && width - hPad == layout.Width ? layout : MakeLayout(_horizontallyScrolling ? int.MaxValue / 2 : width - hPad);
			SetMeasuredDimension(width, height);
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			KeyListener = new Android.Text.Method.TextKeyListener();
			Focusable = true;
			FocusableInTouchMode = true;
		}
	}

	public class Button : TextView
	{
		/// <summary>
		/// Android's button look: 16 dp side and 10 dp top/bottom padding.
		/// </summary>
		public Button(Context context) : base(context)
		{
			float d = Resources.DisplayMetrics.Density;
			SetPadding((int)(16 * d), (int)(10 * d), (int)(16 * d), (int)(10 * d));
			SetAllCaps(true);
			Clickable = true;
		}
	}

	public abstract class CompoundButton : Button
	{
		private bool _checked;

		protected CompoundButton(Context context) : base(context)
		{
			float d = Resources.DisplayMetrics.Density;
			SetPadding((int)(32 * d), 0, 0, 0);
			SetAllCaps(false);
			Click += (s, e) => Toggle();
		}

		public virtual void Toggle() => Checked = !Checked;

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value)
					return;
				_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }

		/// <summary>
		/// A radio button is only checked by a tap, never unchecked.
		/// </summary>
		public override void Toggle()
		{
			if (!Checked)
				Checked = true;
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	/// <summary>
	/// A toast is written to the log.
	/// </summary>
	public class Toast : Java.Lang.Object
	{
		private readonly string _text;

		private Toast(string text) => _text = text;

		public static string LastShownText { get; private set; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		/// <summary>
		/// The context and duration are ignored and nothing appears on screen: the text is only
		/// logged and kept in LastShownText, unlike Android, which shows the toast for a short or
		/// long time.
		/// </summary>
		public void Show()
		{
			LastShownText = _text;
			Android.Util.Log.Info("Toast", _text);
		}
	}
}
