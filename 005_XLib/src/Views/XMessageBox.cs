using System;
using System.Threading.Tasks;
using XLib.Native.Views;

namespace XLib.Views;

/// <summary>
/// A message dialog whose result can be awaited; each Show makes a new completion source, and the
/// first button, Close or cancel that sets it decides the result.
/// </summary>
public class XMessageBox
{
    public event EventHandler<EventArgs>? OkClicked;
    public event EventHandler<EventArgs>? CancelClicked;
    public event EventHandler<EventArgs>? CustomButtonClicked;

    /// <summary>
    /// The message that will be displayed
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Optional View to be displayed in the MessageDlg instead of only text
    /// </summary>
    public XView? DialogView { get; set; }

    /// <summary>
    /// The title of the MessageDlg
    /// </summary>
    public string Caption { get; set; }

    /// <summary>
    /// Which buttons to display
    /// </summary>
    public XMessageBoxButtons Buttons { get; set; }

    /// <summary>
    /// A list of custom button labels to use instead of the Buttons option
    /// </summary>
    public string[]? CustomButtons { get; set; }

    /// <summary>
    /// The index of the CustomButton that is considered the Ok or Accept button
    /// </summary>
    public int CustomAcceptButtonIndex { get; set; }

    /// <summary>
    /// The index of the CustomButton that is considered the Cancel button
    /// </summary>
    public int CustomCancelButtonIndex { get; set; }

    /// <summary>
    /// The index of the CustomButton that was last clicked
    /// </summary>
    public int CustomButtonClickedIndex { get; internal set; }

    /// <summary>
    /// Enable or disable a CustomButton
    /// </summary>
    /// <param name="pos">the index of the button to enable</param>
    /// <param name="enabled">true to enable the button, false to disable it</param>
    public void EnableCustomButton(int pos, bool enabled)
    {
        _nativeMessageBox?.EnableCustomButton(pos, enabled);
    }

    /// <summary>
    /// Put the keyboard focus on a specific CustomButton
    /// </summary>
    /// <param name="pos">the index of the button to focus</param>
    public void FocusCustomButton(int pos)
    {
        _nativeMessageBox?.FocusCustomButton(pos);
    }

    public XMessageBox()
    {
        Text = "Alert!";
        Caption = XPlatform.AppLongName;
        Buttons = XMessageBoxButtons.Ok;

        CustomButtons = null;
        CustomAcceptButtonIndex = -1;
        CustomCancelButtonIndex = -1;
    }

    private INativeMessageBox? _nativeMessageBox;

    public INativeMessageBox? NativeMessageBox
    {
        get
        {
            XLog.AssertOnUIThread(nameof(NativeMessageBox));
            if (_nativeMessageBox == null)
            {
                _nativeMessageBox = XPlatform.NativeViews.CreateNativeMessageBox(this);
            }
            return _nativeMessageBox;
        }
    }

    private TaskCompletionSource<bool>? _tcs;

    public void Show()
    {
        // Showing again while a previous Show is still open completes the earlier wait with false,
        // so it is not left waiting forever.
        if (_tcs?.Task != null && !_tcs.Task.IsCompleted)
        {
            try { _tcs?.TrySetResult(false); } catch { }
        }
        _tcs = new TaskCompletionSource<bool>();

        XObject.RunOnUIThread(() =>
        {
            // If the platform gives no native dialog, the box acts as cancelled, so the awaiting
            // caller gets false.
            if (!XLog.Assert(NativeMessageBox != null, "Platform does not support a Native Message Box.",
                "Show"))
            {
                OnCancelClicked();
                return;
            }

            NativeMessageBox.Show();
        });
    }

    /// <summary>
    /// Show the dialog and wait until it is closed.
    /// </summary>
    /// <returns>True if the OK or Accept button was used to dismiss the dialog. I.e. Where the action expected by the user is performed. False otherwise.</returns>
    public async Task<bool> ShowAsync()
    {
        Show();
        // Show has just set _tcs, so it is not null here.
        return await _tcs.Task;
    }

    /// <summary>
    /// In most circumstances you'll use ShowAsync() instead of this method.  This method takes advantage of the case where another part of
    /// the application has called Show() first and instead of showing the dialog again, it only waits for the dialog to close.
    /// </summary>
    public async Task<bool> WaitForCloseAsync()
    {
        // Only valid after Show has been called; otherwise false is returned at once.
        if (!XLog.AssertNotNull(_tcs, nameof(_tcs), nameof(WaitForCloseAsync)))
            return false;
        return await _tcs.Task;
    }

    public bool IsShowing
    {
        get
        {
            return (_tcs != null && !_tcs.Task.IsCompleted);
        }
    }

    /// <summary>
    /// Displays the MessageBox
    /// </summary>
    /// <param name="text">The message that will be displayed</param>
    public void Show(string text)
    {
        Text = text;
        Show();
    }

    /// <summary>
    /// Displays the MessageBox
    /// </summary>
    /// <param name="text">The message that will be displayed</param>
    /// <param name="caption">The title of the MessageBox</param>
    public void Show(string text, string caption)
    {
        Text = text;
        Caption = caption;
        Show();
    }

    /// <summary>
    /// Displays the MessageBox
    /// </summary>
    /// <param name="text">The message that will be displayed</param>
    /// <param name="caption">The title of the MessageBox</param>
    /// <param name="buttons">Which buttons to display</param>
    public void Show(string text, string caption, XMessageBoxButtons buttons)
    {
        Text = text;
        Caption = caption;
        Buttons = buttons;
        Show();
    }

    /// <summary>
    /// Close/dismiss the dialog
    /// </summary>
    /// <param name="asOk">if true the dialog close w/the same affect as the OK button. If false it acts as if the Cancel button had been used.</param>
    public void Close(bool asOk = false)
    {
        NativeMessageBox.Close();
        // Only the first result is kept; TrySetResult ignores any later result once the task is
        // complete.
        if (_tcs != null && _tcs.Task.Status != TaskStatus.RanToCompletion)
        {
            _tcs?.TrySetResult(asOk);
        }
    }

    public virtual void OnOkClicked()
    {
        OkClicked?.Invoke(this, System.EventArgs.Empty);
        _tcs?.TrySetResult(true);
    }

    public virtual void OnCancelClicked()
    {
        CancelClicked?.Invoke(this, System.EventArgs.Empty);
        _tcs?.TrySetResult(false);
    }

    public virtual void OnCustomButtonClicked(int pos)
    {
        bool close = false;
        // A plain-text dialog closes on any custom button; a dialog with a DialogView stays open
        // unless the accept or cancel index is clicked.
        if (DialogView == null) close = true;  //To Avoid having each platform Close() the Activity, do all of this at once.

        CustomButtonClickedIndex = pos;
        CustomButtonClicked?.Invoke(this, System.EventArgs.Empty);
        // The accept and cancel indexes raise the same events and results as the standard OK and
        // Cancel buttons.
        if (pos == CustomAcceptButtonIndex)
        {
            close = true;
            OkClicked?.Invoke(this, System.EventArgs.Empty);
            _tcs?.TrySetResult(true);
        }
        else if (pos == CustomCancelButtonIndex)
        {
            close = true;
            CancelClicked?.Invoke(this, System.EventArgs.Empty);
            _tcs?.TrySetResult(false);
        }

        if (close)
            Close();
    }

    public static void ShowMessage(string text)
    {
        var mb = new XMessageBox();
        mb.Show(text);
    }

    public static void ShowMessage(string text, string caption)
    {
        var mb = new XMessageBox();
        mb.Show(text, caption);
    }

    public static async Task<bool> ShowMessageAsync(string text)
    {
        return await ShowMessageAsync(text, "", XMessageBoxButtons.Ok);
    }

    public static async Task<bool> ShowMessageAsync(string text, string caption, XMessageBoxButtons buttons)
    {
        TaskCompletionSource<bool>? tcs = null;
        XMessageBox mb = new XMessageBox { Text = text, Caption = caption, Buttons = buttons };
        tcs = new TaskCompletionSource<bool>();
            
        mb.OkClicked += (s, e) =>
        {
            // SetResult throws if called a second time, so this relies on only one of OK or Cancel
            // being raised per dialog.
            tcs.SetResult(true);
        };
        mb.CancelClicked += (s, e) =>
        {
            tcs.SetResult(false);
        };
        mb.Show();
        await tcs.Task;
        return tcs.Task.Result;
    }

    public static async Task ShowErrorMessageAsync(Exception ex)
    {
        await ShowMessageAsync(ex.Message, "Error", XMessageBoxButtons.Ok);
    }
}
