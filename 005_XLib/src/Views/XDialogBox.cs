/*
 * Wraps an XMessageBox so a caller can put any view in the top row of a two-row layout that serves
 * as the dialog body. Show raises ShowingDialog, opens the message box, posts focus to an initial
 * view, then raises DialogShown. Both events are run through the UI-thread helper, and exceptions
 * that reach this class are logged. ShowAsync also waits for the box to close. Button clicks on
 * the message box are forwarded to the virtual OnOkClicked, OnCancelClicked and
 * OnCustomButtonClicked methods, which raise this class's own delegates with the dialog as sender.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using XLib.Views;

namespace XLib.Views
{
	public class XDialogBox
	{
		public event Action ShowingDialog;
		public event Action DialogShown;

		public XDialogBox()
		{
			_dialogLayout = new XTableLayoutView();
			_buttonsLayout = new XTableLayoutView();
			_buttonsLayout.WidthFillParent = true;
			_buttonsLayout.BackColor = Color.WhiteSmoke;

			// Dialog view + error view
			_dialogLayout.SetCellView(0, 0, null);
			// Both rows start empty, and DialogView only ever fills cell (0,0).
			_dialogLayout.SetCellView(1, 0, null);
			_dialogLayout.SetRowHeights(-2, -1);

			_dlg = new XMessageBox();
			_dlg.DialogView = _dialogLayout;
			
			// Default will show default OK button
			_dlg.CustomButtons = null;
			_dlg.Buttons = XMessageBoxButtons.Ok;
			
			// The message box's sender and arguments are dropped here; the On...Clicked methods
			// pass this dialog as sender instead.
			_dlg.OkClicked += (object s, EventArgs e) => { OnOkClicked(); };
			_dlg.CancelClicked += (object s, EventArgs e) => { OnCancelClicked(); };
			_dlg.CustomButtonClicked += (object s, EventArgs e) => { OnCustomButtonClicked(); };
		}

		public string Caption
		{
			set { _dlg.Caption = value; }
		}
		public XView DialogView
		{
			get
			{
				// The message box keeps showing _dialogLayout, so setting DialogView only swaps
				// the content of its top cell.
				return _dialogLayout.GetCellView(0, 0);
			}
			set
			{
				_dialogLayout.SetCellView(0, 0, value);
			}
		}
		public XView InitialFocusedView
		{
			get { return _dialogInitialFocusedView; }
		}
		public XMessageBoxButtons Buttons
		{
			set { _dlg.Buttons = value; }
		}
		public string[] CustomButtons
		{
			set { _dlg.CustomButtons = value; }
		}
		public int AcceptButtonIndex
		{
			get { return _dlg.CustomAcceptButtonIndex; }
			set { _dlg.CustomAcceptButtonIndex = value; }
		}
		public int CancelButtonIndex
		{
			set { _dlg.CustomCancelButtonIndex = value; }
		}
		
		public void EnableCustomButton(int customButtonIndex, bool enable)
		{
			_dlg.EnableCustomButton(customButtonIndex, enable);
		}

		public void FocusCustomButton(int customButtonIndex)
		{
			_dlg.FocusCustomButton(customButtonIndex);
		}

		
		public virtual void Show()
		{
			// Without a body view, Show returns before raising any event or opening the box.
			if (!XLog.AssertNotNull(DialogView, nameof(DialogView), nameof(Show)))
				return;

			OnShowingDialog();

			// _dlg.DialogView is _dialogLayout, so this copies the body's FillParent onto its
			// container on every Show.
			_dlg.DialogView.FillParent = DialogView.FillParent;
			_dlg.Show();
			
			if (InitialFocusedView != null)
				GiveFocusTo(InitialFocusedView);

			OnDialogShown();
		}

		protected virtual void OnShowingDialog()
		{
			if (ShowingDialog != null)
			{
				try
				{
					// If an exception reaches this point, it is logged and Show carries on.
					XObject.RunOnUIThreadAndWait(() => { ShowingDialog?.Invoke(); });
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}
		}
		protected virtual void OnDialogShown()
		{
			if (DialogShown != null)
			{
				try
				{
					XObject.RunOnUIThreadAndWait(() => { DialogShown?.Invoke(); });
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}
		}

		/// <summary>
		/// Returns false without showing when DialogView is null; otherwise it returns what
		/// WaitForCloseAsync reports after Show.
		/// </summary>
		public virtual async Task<bool> ShowAsync()
		{
			if (!XLog.AssertNotNull(DialogView, nameof(DialogView), nameof(ShowAsync)))
				return false;

			Show();

			return await _dlg.WaitForCloseAsync();
		}

		public bool IsShowing
		{
			get { return _dlg != null && _dlg.IsShowing; }
		}

		public void GiveFocusTo(XView view)
		{
			XView v = view;
			// A null view is ignored; the view is captured for the callback posted 100 ms later.
			if (v != null)
			{
				// Do this as delayed event to ensure it runs after auto focus logic
				XObject.PostToUIThreadDelayed(() =>
				{
					v.Focus();
				}, 100);
			}
		}

		public void Close(bool execCancelAction = false)
		{
			_dlg.Close(execCancelAction);
		}

		public virtual void OnOkClicked()
		{
			OkClicked?.Invoke(this, new EventArgs());
		}
		public virtual void OnCancelClicked()
		{
			CancelClicked?.Invoke(this, new EventArgs());
		}
		public virtual void OnCustomButtonClicked()
		{
			CustomButtonClicked?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Runs the Ok path from code: both the message box's OnOkClicked and a Close without the
		/// cancel action run on the UI thread.
		/// </summary>
		public async Task SelectOkAndClose()
		{
			await XObject.RunOnUIThreadAsync(() => 
			{
				_dlg.OnOkClicked();
				_dlg?.Close(false);
			});
		}

		private XMessageBox _dlg;
		private XTableLayoutView _dialogLayout; // root content of the dialog
			private XTableLayoutView _buttonsLayout; // errors view + buttons
		/// <summary>
		/// These delegates are invoked only by the On...Clicked methods, each with a new empty
		/// EventArgs.
		/// </summary>
		private EventHandler<EventArgs> OkClicked;
		private EventHandler<EventArgs> CancelClicked;
		private EventHandler<EventArgs> CustomButtonClicked;
		
		private XView _dialogInitialFocusedView = null;
	}
}
