using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using XLib;
using XLib.Views;

namespace XLibAndroid.Controls
{
	/// <summary>
	/// EditText that reports key presses (which a handler may suppress), selection and scroll
	/// changes, and can be made read-only and length-limited.
	/// </summary>
	public class CustomEditText : EditText
	{
		public event EventHandler<XKeyEventArgs> CustomKeyPress;

		public event EventHandler SelectionChanged;

		public event Action CustomScrollChanged;

		public CustomEditText(Context context) : base(context)
		{
		}

		/// <summary>
		/// While true, key presses are still reported but never change the text.
		/// </summary>
		public bool CustomReadOnly { get; set; }

		/// <summary>
		/// Zero or less removes the limit.
		/// </summary>
		public void SetMaxTextLength(int maxTextLength)
		{
			SetFilters(maxTextLength > 0 ? new IInputFilter[] { new InputFilterLengthFilter(maxTextLength) } : new IInputFilter[0]);
		}

		public override bool DispatchKeyEvent(KeyEvent e)
		{
			if (e.Action == KeyEventActions.Down && CustomKeyPress != null)
			{
				XKeyEventArgs args = new XKeyEventArgs(e.ToXKeys());
				CustomKeyPress(this, args);
				if (args.SuppressKey)
				{
					return true;
				}
			}
			if (CustomReadOnly)
			{
				return true;
			}
			return base.DispatchKeyEvent(e);
		}

		protected override void OnSelectionChanged(int selStart, int selEnd)
		{
			base.OnSelectionChanged(selStart, selEnd);
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			base.OnScrollChanged(l, t, oldl, oldt);
			CustomScrollChanged?.Invoke();
		}
	}
}
