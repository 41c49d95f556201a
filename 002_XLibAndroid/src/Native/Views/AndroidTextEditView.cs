/*
 * Bridges a framework text-edit model to an Android edit box and keeps them in step both ways.
 * Changes to the model's properties arrive through the property-changed handlers and are written
 * into the edit box. Typing, selection and scrolling in the edit box are written back into the
 * model. Boolean guard fields stop each direction from echoing the other's change back. Colour
 * runs are applied as foreground and background spans on the edit box's buffer. Scrolling is
 * always sent to the UI thread.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using XLib;
using XLib.Drawing;
using XLib.Native.Views;
using XLib.Views;
using XLibAndroid.Controls;

namespace XLibAndroid.Native.Views
{
	public class AndroidTextEditView : AndroidBaseView, INativeTextEditView
	{
		/// <summary>
		/// Typed model used for properties that the base class's untyped view reference does not
		/// expose.
		/// </summary>
		private XTextEditView _xTextEditView;
		private CustomEditText _editText;
		/// <summary>
		/// Key listener the edit box had when it was created. Read-only mode clears the listener,
		/// and this saved one is put back when editing is allowed again.
		/// </summary>
		private Android.Text.Method.IKeyListener _saveKeyListener;
		/// <summary>
		/// Set while text is being pushed into the edit box, or deleted from it, by this class.
		/// While it is set, the edit box's TextChanged handler does not copy text back into the
		/// model.
		/// </summary>
		private bool _inTextChangeHandler;
		/// <summary>
		/// Set while a native selection change is being copied into the model. The model's
		/// resulting caret and selection notifications must not call SetSelection again.
		/// </summary>
		private bool _inSelectionChangeHandler;
		/// <summary>
		/// Set during AppendText so that key events raised by the append are not reported as key
		/// presses.
		/// </summary>
		private bool _appendingText;
		/// <summary>
		/// Re-entrancy guard for applying the model's scroll position.
		/// </summary>
		private bool _inScrollHandler;

		#region Construction
		public AndroidTextEditView(Context context, XTextEditView xTextEditView) 
			: base(context, xTextEditView)
		{
			_xTextEditView = xTextEditView;

			_editText = new CustomEditText(context);
			_editText.SetBackgroundColor(Android.Graphics.Color.Transparent);
			_editText.SetPadding(0, 0, 0, 0);
			_editText.CustomKeyPress += _editText_CustomKeyPress;
			_editText.SelectionChanged += _editText_SelectionChanged;
			_editText.TextChanged += _editText_TextChanged;
			_editText.CustomScrollChanged += _editText_CustomScrollChanged;
			// Saved before any read-only handling runs, so the edit box's original listener can be
			// restored later.
			_saveKeyListener = _editText.KeyListener;

			AddView(_editText);
			this.ContentControl = _editText;
			// Pushes the model's initial state into the new edit box. Text is set before caret and
			// selection, because UpdateControlSelection clamps them against the edit box's current
			// length.
			OnXViewTextChanged();
			OnXViewFontChanged();
			OnXViewEffectiveForeColorChanged();
			UpdateEditTextProps();
			OnXViewTextAlignChanged();
			OnXViewReadOnlyChanged();
			OnXViewMaxTextLengthChanged();
			OnXViewCaretPositionChanged();
			OnXViewSelectionLengthChanged();
		}
		#endregion

		#region INativeTextEditView
		/// <summary>
		/// Reads the edit box's length, not the model's text.
		/// </summary>
		public int TextLength
		{
			get
			{
				return _editText.Length();
			}
		}

		public void AppendText(string text, Color color, bool moveCaretToEnd)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			// The conversion happens only when the text holds no \r\n at all. "a\nb" becomes
			// "a\r\nb", but mixed text such as "a\r\nb\nc" is left as it is.
			if (text.Contains("\n") && !text.Contains("\r\n"))
			{
				text = text.Replace("\n", "\r\n");
			}

			SpannableString span = new SpannableString(text);
			span.SetSpan(new ForegroundColorSpan(color.ToAndroidColor()), 0, text.Length,
				SpanTypes.ExclusiveExclusive);

			_appendingText = true;
			// In read-only mode, read-only is turned off for the append and turned back on
			// afterwards.
			if (_xTextEditView.ReadOnly)
			{
				SetReadOnly(false);
				_editText.Append(span);
				SetReadOnly(true);
			}
			else
			{
				_editText.Append(span);
			}
			_appendingText = false;

			if (moveCaretToEnd)
			{
				MoveCaretToEnd();
			}
		}

		public void ReplaceSelectedText(string text, Color color)
		{
			// Newlines must be \r\n
			if (!text.Contains("\r\n"))
			{
				text = text.Replace("\n", "\r\n");
			}

			SpannableStringBuilder buffer = _editText.TextFormatted as SpannableStringBuilder;
			if (buffer == null)
			{
				XLog.NotSupported(this, "_editText.TextFormatted did not return a SpannableStringBuilder");
				return;
			}

			int selectionStart = _editText.SelectionStart;
			int selectionEnd = _editText.SelectionEnd;
			// Clamped at zero so that an inverted selection does not count as a deletion.
			int selectionLength = Math.Max(0, selectionEnd - selectionStart);
			if (selectionLength > 0)
			{
				// When the replacement is non-empty, the deletion's text change is not copied to
				// the model. Only the change from the later insert reaches it. A pure deletion is
				// forwarded as usual.
				bool reallyDeleting = (text.Length > 0);
				if (reallyDeleting)
				{
					_inTextChangeHandler = true;
				}

				buffer.Delete(selectionStart, selectionEnd);
				
				if (reallyDeleting)
				{
					_inTextChangeHandler = false;
				}
			}

			if (text.Length > 0)
			{
				buffer.Insert(selectionStart, text);
				// The colour covers only the inserted range [selectionStart, selectionStart +
				// text.Length).
				buffer.SetSpan(new ForegroundColorSpan(color.ToAndroidColor()), selectionStart, selectionStart + text.Length,
					SpanTypes.ExclusiveExclusive);
			}
		}

		public void SetTextColor(int pos, int length, Color foreColor, Color backColor)
		{
			// Spans cover the half-open range [pos, pos + length), and that range must lie within
			// the buffer.
			Android.Text.IEditable buffer = _editText.EditableText;
			if (buffer == null)
			{
				XLog.InternalError("_editText.EditableText returned null");
				return;
			}

			// If the whole text is covered, we can simply remove the spans.
			if (pos == 0 && length == TextLength)
			{
				// Clears every colour span so that the new colours start from a plain buffer.
				// Spans on partial ranges are layered on top of existing ones instead.
				RemoveSpans(buffer, typeof(ForegroundColorSpan));
				RemoveSpans(buffer, typeof(BackgroundColorSpan));

				// Don't add any spans if everything will be default anyway.
				if (foreColor == _xTextEditView.EffectiveForeColor &&
					backColor == _xTextEditView.BackColor)
				{
					return;
				}
			}

			buffer.SetSpan(new ForegroundColorSpan(foreColor.ToAndroidColor()), pos, pos + length,
				SpanTypes.ExclusiveExclusive);
			buffer.SetSpan(new BackgroundColorSpan(backColor.ToAndroidColor()), pos, pos + length,
				SpanTypes.ExclusiveExclusive);
		}

		private void RemoveSpans(Android.Text.IEditable buffer, Type spanType)
		{
			// Asks for spans of the given type over the whole buffer and removes each one.
			Java.Lang.Object[] spans = buffer.GetSpans(0, buffer.Length(), Java.Lang.Class.FromType(spanType));
			if (spans != null && spans.Length > 0)
			{
				for (int i = 0; i < spans.Length; ++i)
				{
					buffer.RemoveSpan(spans[i]);
				}
			}
		}

		public void MoveCaretToEnd()
		{
			_editText.SetSelection(_editText.Length());

			// Scroll to the bottom, delayed so the line layout is up to date.
			if (_editText.Height > 0)
			{
				XObject.PostToUIThread(() =>
				{
					// Example: 20 lines of height 40 in a 400-pixel box gives 800 - 400 + 10 =
					// 410.
					int y = Math.Max(0,
						(_editText.LineCount * _editText.LineHeight) - _editText.Height +
						(_editText.LineHeight / 4));	// Ensure a few pixels of overshoot, or we may not reach bottom
					ScrollToOnUIThread(0, y);
				});
			}
		}

		public Point ScrollPosition
		{
			get
			{
				return new Point(_editText.ScrollX, _editText.ScrollY);
			}
			set
			{
				ScrollToOnUIThread(value.X, value.Y);
			}
		}

		public void ScrollCaretToMiddle()
		{
			Android.Text.Layout layout = _editText.Layout;
			if (layout != null)
			{
				int height = _editText.Height;
				int startLine = layout.GetLineForVertical(_editText.ScrollY);
				int endLine =  layout.GetLineForVertical(_editText.ScrollY + height);
				// This counts the lines between the first and last visible lines.
				int visibleLineCount = endLine - startLine;

				int caretPos = _editText.SelectionStart;
				int caretLine = _editText.Layout.GetLineForOffset(caretPos);
				int maxStart = Math.Max(0, _editText.LineCount - visibleLineCount - 1);
				int iStart = Math.Max(0, caretLine - visibleLineCount / 2);
				iStart = Math.Min(iStart, maxStart);
				int y = layout.GetLineTop(iStart);
				ScrollToOnUIThread(0, y);
			}
		}
		#endregion

		#region Event Handlers
		protected override void OnXViewTextChanged()
		{
			// Model changes may arrive on any thread, so this handler re-posts itself to the UI
			// thread and returns.
			if (!XObject.OnUIThread)
			{
				XObject.PostToUIThread(OnXViewTextChanged);
				return;
			}

			_inTextChangeHandler = true;
			try
			{
				string newText = XView.Text;
				// The text is written only when it differs, so an unchanged value does not reset
				// the caret or raise a text change.
				if (_editText.Text != newText)
				{
					_editText.Text = newText;

					// If it's a number (or decimal), put the cursor at the end; otherwise the cursor will be
					// at the beginning, which is weird.
					if (_editText.InputType == Android.Text.InputTypes.ClassNumber)
					{
						_editText.SetSelection(_editText.Text.Length);
					}
				}
			}
			finally
			{
				_inTextChangeHandler = false;
			}
		}

		protected void OnViewBackColorChanged()
		{
			// Background is handled in the parent class
		}

		protected void OnViewForeColorChanged()
		{
			_editText.SetTextColor(XView.EffectiveForeColor.ToAndroidColor());
		}

		protected void OnViewFontChanged()
		{
			SetTextViewFontProperties(_editText, _xTextEditView.Font);
		}

		protected override void OnXViewPropertyChanged(string propertyName)
		{
			// InputType and CapitaliseSentences share one handler, because UpdateEditTextProps
			// reads both of them. Any property not listed here goes to the base class.
			switch (propertyName)
			{
				case "WordWrap":
					OnXViewWordWrapChanged();
					break;
				case "TextAlign":
					OnXViewTextAlignChanged();
					break;
				case "ReadOnly":
					OnXViewReadOnlyChanged();
					break;
				case "SingleLine":
					OnXViewSingleLineChanged();
					break;
				case "InputType":
					OnXViewInputTypeChanged();
					break;
				case "CapitaliseSentences":
					OnXViewInputTypeChanged();
					break;
				case "MaxTextLength":
					OnXViewMaxTextLengthChanged();
					break;
				case "CaretPosition":
					OnXViewCaretPositionChanged();
					break;
				case "SelectionLength":
					OnXViewSelectionLengthChanged();
					break;
				case "ScrollPosition":
					OnXViewScrollPositionChanged();
					break;
				case "EmptyTextMessage":
					OnXViewEmptyTextMessageChanged();
					break;
				default:
					base.OnXViewPropertyChanged(propertyName);
					break;
			}
		}

		protected virtual void OnXViewWordWrapChanged()
		{
			UpdateEditTextProps();
		}

		protected virtual void OnXViewTextAlignChanged()
		{
			GravityFlags gf = _xTextEditView.TextAlign.ToGravityFlags();
			_editText.Gravity = gf;
		}

		protected virtual void OnXViewReadOnlyChanged()
		{
			SetReadOnly(_xTextEditView.ReadOnly);
		}

		private void SetReadOnly(bool readOnly)
		{
			// A null key listener stops keyboard edits. CustomReadOnly passes the same state to
			// the custom edit box.
			_editText.KeyListener = readOnly ? null : _saveKeyListener;
			_editText.CustomReadOnly = readOnly;
			UpdateEditTextProps();
		}

		protected virtual void OnXViewSingleLineChanged()
		{
			UpdateEditTextProps();
		}

		protected virtual void OnXViewInputTypeChanged()
		{
			UpdateEditTextProps();
		}

		protected virtual void OnXViewMaxTextLengthChanged()
		{
			_editText.SetMaxTextLength(_xTextEditView.MaxTextLength);
		}

		protected virtual void OnXViewCaretPositionChanged()
		{
			UpdateControlSelection(true);
		}

		protected virtual void OnXViewSelectionLengthChanged()
		{
			UpdateControlSelection(false);
		}

		private void UpdateControlSelection(bool scrollCaretIntoView)
		{
			// Skipped while the model is being updated from the edit box's own selection change.
			// Otherwise the edit box would be reselected from half-updated model values.
			if (_inSelectionChangeHandler) { return; }

			try
			{
				// Clamps both values into the text. Example: with 10 characters, caret 12 becomes
				// 10, and a selection of 5 then becomes 0.
				int newCaretPos = _xTextEditView.CaretPosition;
				if (newCaretPos < 0)
				{
					newCaretPos = 0;
				}
				else if (newCaretPos > _editText.Length())
				{
					newCaretPos = _editText.Length();
				}

				int newSelectionLength = _xTextEditView.SelectionLength;
				int distanceToEnd = _editText.Length() - newCaretPos;
				if (newSelectionLength < 0)
				{
					newSelectionLength = 0;
				}
				else if (newSelectionLength > distanceToEnd)
				{
					newSelectionLength = distanceToEnd;
				}

				_editText.SetSelection(newCaretPos, newCaretPos + newSelectionLength);

				if (scrollCaretIntoView)
				{
					ScrollCaretIntoView(newCaretPos);
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		private void ScrollCaretIntoView(int pos)
		{
			// Not necessary if it's just one line
			if (_xTextEditView.SingleLine ||
				_xTextEditView.TextAlign.HorizontalAlignment == XAlignment.Start ||
				_xTextEditView.TextAlign.HorizontalAlignment == XAlignment.End)
			{
				return;
			}

			Android.Text.Layout layout = _editText.Layout;
			if (layout != null)
			{
				// Determine the first and last visible lines in the control, and the line number of
				// the caret
				int height = _editText.Height;
				int startLine = layout.GetLineForVertical(_editText.ScrollY);
				int endLine = layout.GetLineForVertical(_editText.ScrollY + height);
				int visibleLineCount = endLine - startLine;
				int caretLine = _editText.Layout.GetLineForOffset(pos);
				if (caretLine <= startLine)
				{
					int iStart = caretLine;
					int y = layout.GetLineTop(iStart);
					ScrollToOnUIThread(0, y);
				}
				else if (caretLine >= endLine)
				{
					int iStart = Math.Max(0, caretLine - visibleLineCount + 1);
					int y = layout.GetLineTop(iStart);
					ScrollToOnUIThread(0, y);
				}
			}
		}

		protected virtual void OnXViewScrollPositionChanged()
		{
			if (_inScrollHandler)
			{
				return;
			}
			_inScrollHandler = true;

			try
			{
				Point pt = _xTextEditView.ScrollPosition;
				ScrollToOnUIThread(pt.X, pt.Y);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}

			// This is reset after the catch, so an exception does not leave scrolling locked.
			_inScrollHandler = false;
		}

		protected virtual void OnXViewEmptyTextMessageChanged()
		{
			_editText.Hint = _xTextEditView.EmptyTextMessage;
		}

		private void _editText_CustomKeyPress(object sender, XKeyEventArgs e)
		{
			if (_appendingText) { return; }		// Otherwise, the send a '\r\n' getting unicode 13 and 10

			// Reported to the model as KeyDown. If a model handler marks the event handled, the
			// edit box drops the key.
			XViewUIEventArgs ea = new XViewUIEventArgs(_xTextEditView, XViewUIEventType.KeyDown, e.Key);
			ea.Handled = false;
			_xTextEditView.NotifyFromNativeView(ea);

			e.SuppressKey = ea.Handled;
		}

		private void _editText_SelectionChanged(object sender, EventArgs e)
		{
			_inSelectionChangeHandler = true;

			// CaretPosition is written before SelectionLength. Between the two writes, the model
			// holds the new caret with the old length.
			_xTextEditView.CaretPosition = _editText.SelectionStart;

			_xTextEditView.SelectionLength = _editText.SelectionEnd - _editText.SelectionStart;

			_inSelectionChangeHandler = false;
		}

		private void _editText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_inTextChangeHandler) { return; }

			_inTextChangeHandler = true;

			// Copying into the model may raise a text change back on this view. The flag, together
			// with the equality check in OnXViewTextChanged, stops that from rewriting the edit
			// box.
			_xTextEditView.Text = e.Text.ToString();

			_inTextChangeHandler = false;
		}

		private void _editText_CustomScrollChanged()
		{
			// Setting the model's scroll position may come back through
			// OnXViewScrollPositionChanged. That only scrolls to the same point.
			_xTextEditView.ScrollPosition = new Point(_editText.ScrollX, _editText.ScrollY);
		}

		protected void UpdateEditTextProps()
		{
			// Returns early when the edit box has not been created yet.
			if (_editText == null) { return; }

			// Android somehow doesn't allow these to be combined.
			_editText.ShowSoftInputOnFocus = !_xTextEditView.ReadOnly;

			// Android has special support for making things easier for numbers
			if (_xTextEditView.InputType == XTextEditInputType.Number ||
				_xTextEditView.InputType == XTextEditInputType.NumberWithDecimals)
			{
				if (_xTextEditView.InputType == XTextEditInputType.NumberWithDecimals)
				{
					_editText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
				}
				else
				{
					// Number input is always one line with horizontal scrolling, whatever WordWrap
					// and SingleLine say.
					_editText.InputType = Android.Text.InputTypes.ClassNumber;
				}
				
				_editText.SetSingleLine(true);
				_editText.SetLines(1);
				_editText.SetHorizontallyScrolling(true);
				_editText.ImeOptions = ImeAction.Done;
			}
			else if (_xTextEditView.InputType == XTextEditInputType.Password)
			{
				// Tried adding InputTypes.TextFlagNoSuggestions -- no help.  Tried all kinds
				// of options to get it to show all showable characters since support is terrible on Android.
				// It would be possible to hide and show and reveal.
				_editText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
				_editText.SetSingleLine(true);
				_editText.SetLines(1);
				// SetLines(1) is followed by an unlimited maximum line count. Whether the box
				// wraps then depends only on horizontal scrolling, which is off when WordWrap is
				// on.
				_editText.SetMaxLines(Int32.MaxValue);
				_editText.SetHorizontallyScrolling(!_xTextEditView.WordWrap);
				_editText.ImeOptions = ImeAction.Done;
			}
			else
			{
				// Any other input type triggers the assertion and is then set up as plain text.
				XLog.Assert(_xTextEditView.InputType == XTextEditInputType.Text,
					$"Unsupported Input Type: {_xTextEditView.InputType}", nameof(UpdateEditTextProps));

				Android.Text.InputTypes capSentence = (_xTextEditView.CapitaliseSentences)
					? Android.Text.InputTypes.TextFlagCapSentences : 0;

				if (_xTextEditView.SingleLine)
				{
					_editText.InputType = InputTypes.ClassText | capSentence | InputTypes.TextFlagNoSuggestions;
					_editText.SetSingleLine(true);
					_editText.SetLines(1);
					_editText.SetMaxLines(Int32.MaxValue);
					_editText.SetHorizontallyScrolling(!_xTextEditView.WordWrap);
					_editText.ImeOptions = ImeAction.Done;
				}
				else
				{
					// Only this branch adds the multi-line flag. All branches still use Done as
					// the keyboard action.
					_editText.InputType = InputTypes.ClassText | capSentence | InputTypes.TextFlagNoSuggestions | InputTypes.TextFlagMultiLine;
					_editText.SetSingleLine(false);
					_editText.SetMaxLines(Int32.MaxValue);
					_editText.SetHorizontallyScrolling(!_xTextEditView.WordWrap);
					_editText.ImeOptions = ImeAction.Done;
				}
			}
		}
		#endregion

		private void ScrollToOnUIThread(int x, int y)
		{
			XObject.RunOnUIThread(() =>
			{
				try
				{
					_editText.ScrollTo(x, y);
				}
				catch (Exception)
				{
					// In some edge cases, the buffer can go away before this call executes (Android's problem):
					// Seen it once logging out with scroll to bottom set.
					// Java.Lang.StringIndexOutOfBoundsException: setSpan (779 ... 779) ends beyond length 778
				}
			}
			);
		}
	}
}
