/*
 * Wraps a button-less dialog whose only content is a centred text view bound to this object's
 * Text, so assigning Text changes the shown message. After Dispose, Show and Close do nothing and
 * IsShowing reports false, because the dialog reference is null.
 */
using System;

namespace XLib.Views
{
	public class XProgressDialogBox : XObject, IDisposable
	{
		public XProgressDialogBox(string caption, string text = null, bool autoShow = true)
		{
			_textView = new XTextView();
			_textView.TextAlign = XContentAlignment.MiddleCenter;
			_textView.WidthFillParent = true;
			_textView.BindTextTo(this, "Text");

			_dlg = new XDialogBox();
			if (caption != null)
			{
				_dlg.Caption = caption;
			}
			_dlg.DialogView = _textView;
			_dlg.Buttons = XMessageBoxButtons.None;

			// Assigned after the binding exists, so the initial message reaches the view.
			Text = text;

			if (autoShow)
			{
				_dlg.Show();
			}
		}

		public void Show()
		{
			_dlg?.Show();
		}

		public void Close()
		{
			_dlg?.Close(false);
		}

		public bool IsShowing
        {
			get { return _dlg?.IsShowing ?? false; }
        }		

		public string Text
		{
			get { return GetString("", "Text"); }
			set { Set(value, "Text"); }
		}

		/// <summary>
		/// Unbinds before dropping the view, then closes the dialog and detaches its content.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_textView != null)
				{
					_textView.UnbindAll();
					_textView = null;
				}

				if (_dlg != null)
                {
					_dlg.Close(false);
					_dlg.DialogView = null;
					_dlg = null;
				}

			}
		}

		public void Dispose()
		{
			Dispose(true); // dispose-only, i.e. non-finalizer logic
		}

		private XTextView _textView;
		private XDialogBox _dlg;
	}
}
