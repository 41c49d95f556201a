/*
 * Shows an XMessageBox as an Android AlertDialog, using one of four builds chosen by Show from the
 * message box's DialogView, CustomButtons and accept/cancel indices. Each build stores the dialog
 * in _dialog and in the static _currentDialog, and clears _raisedButtonClickedEvent just before
 * showing it. Button handlers set that flag and report the choice back to the XMessageBox. The
 * dismiss listener reports a fallback cancel or accept only when the flag is still false. Close,
 * EnableCustomButton and FocusCustomButton act on the dialog or the button row left by the last
 * build.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using XLib;
using XLib.Native;
using XLib.Native.Views;
using XLib.Views;

namespace XLibAndroid.Native.Views
{
    public class AndroidMessageBox : INativeMessageBox
    {
        public AndroidMessageBox(Context context, XMessageBox xMessageBox)
        {
            _context = context;
            _xMessageBox = xMessageBox;
            _dialog = null;
        }

        /// <summary>
        /// This static reference is shared by all instances. It is set whenever a dialog is built
        /// and cleared on close or when a result is reported. The setter is the only accessor.
        /// </summary>
        static Android.App.Dialog _currentDialog;
        static Android.App.Dialog CurrentDialog { set => _currentDialog = value; }
        public void Show()
        {
            // With no dialog view and no custom buttons, the plain AlertDialog with standard
            // buttons is used.
            if (_xMessageBox.DialogView == null)
            {
                if (_xMessageBox.CustomButtons == null || _xMessageBox.CustomButtons.Length == 0)
                {
                    ShowSimpleMessageBox();
                    return;
                }
            }
            // Two or three custom buttons, with both accept and cancel indices set, map straight
            // onto the AlertDialog's own positive, negative and neutral buttons.
            if (_xMessageBox.DialogView == null && _xMessageBox.CustomButtons != null)
            {
                if (_xMessageBox.CustomButtons.Length == 2 || _xMessageBox.CustomButtons.Length == 3)
                {
                    if (_xMessageBox.CustomAcceptButtonIndex != -1 && _xMessageBox.CustomCancelButtonIndex != -1)
                    {
                        ShowCustomButtonMessageBox();
                        return;
                    }
                }
            }
            // Every other case builds a hosted view. This includes any DialogView, or custom
            // buttons that don't fit above. For example, 4 custom buttons with no DialogView go to
            // ShowDialogViewWithCustomButtons, which shows the text in an XTextView.
            if (_xMessageBox.CustomButtons == null || _xMessageBox.CustomButtons.Length == 0)
                ShowDialogViewWithStandardButtons();
            else
                ShowDialogViewWithCustomButtons();
        }

        public void Close()
        {
            try
            {
                // Button handlers null _dialog after reporting, so Close does nothing once a
                // result has been given.
                if (_dialog != null)
                {
                    _dialog.Dismiss();
                    _dialog.Dispose();
                    _dialog = null;
                    CurrentDialog = null;
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        public void EnableCustomButton(int index, bool enabled)
        {
            XButtonView b = GetCustomButton(index);
            if (b != null)
                b.Enabled = enabled;
        }

        public void FocusCustomButton(int index)
        {
            XButtonView b = GetCustomButton(index);
            if (b != null)
                b.Focus();
        }

        private XButtonView GetCustomButton(int customButtonIndex)
        {
            // _buttonsLayout is built only by ShowDialogViewWithCustomButtons. In the other builds
            // the assert fails and null is returned.
            if (!XLog.AssertNotNull(_buttonsLayout, "_buttonsLayout", "GetCustomButton"))
                return null;
            try
            {
                // Buttons are matched by their "Tag" property, which holds the custom button
                // index, not the column position.
                return _buttonsLayout.ChildViews.Find((x) => x is XButtonView && x.IntProperty("Tag", 0) == customButtonIndex) as XButtonView;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            return null;
        }

        private void ShowSimpleMessageBox()
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(_context);
            builder.SetMessage(_xMessageBox.Text);
            builder.SetTitle(_xMessageBox.Caption);
            int positiveButton = -1;
            int negativeButton = -1;
            // YesNo uses the same Ok and Cancel resource strings as OkCancel. Any other value,
            // including None, gets a single OK button.
            if (_xMessageBox.Buttons == XMessageBoxButtons.Ok)
                positiveButton = Android.Resource.String.Ok;
            else if (_xMessageBox.Buttons == XMessageBoxButtons.OkCancel)
            {
                positiveButton = Android.Resource.String.Ok;
                negativeButton = Android.Resource.String.Cancel;
            }
            else if (_xMessageBox.Buttons == XMessageBoxButtons.YesNo)
            {
                positiveButton = Android.Resource.String.Ok;
                negativeButton = Android.Resource.String.Cancel;
            }
            else
            {
                positiveButton = Android.Resource.String.Ok;
            }
            if (positiveButton != -1)
            {
                builder.SetPositiveButton(positiveButton, (s, e) =>
                {
                    OnPositiveButtonClicked();
                });
            }
            if (negativeButton != -1)
            {
                builder.SetNegativeButton(negativeButton, (s, e) =>
                {
                    OnNegativeButtonClicked();
                });
            }
            _dialog = builder.Create();
            CurrentDialog = _dialog;
            _dialog.SetOnDismissListener(new OnDismissListener(() =>
            {
                // If the dialog is dismissed before any button handler has set the flag, the
                // result is reported as cancel.
                if (!_raisedButtonClickedEvent)
                {
                    _raisedButtonClickedEvent = true;
                    _xMessageBox.OnCancelClicked();
                    _dialog = null;
                    CurrentDialog = null;
                }
            }));
            _raisedButtonClickedEvent = false;
            _dialog.Show();
        }

        private void ShowCustomButtonMessageBox()
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(_context);
            builder.SetMessage(_xMessageBox.Text);
            builder.SetTitle(_xMessageBox.Caption);
            var customButtons = _xMessageBox.CustomButtons;
            int positiveButton = _xMessageBox.CustomAcceptButtonIndex;
            int negativeButton = _xMessageBox.CustomCancelButtonIndex;
            // Both indices come from the message box and are used directly as positions in
            // CustomButtons.
            builder.SetPositiveButton(customButtons[positiveButton], (s, e) =>
            {
                OnPositiveButtonClicked(positiveButton);
            });
            builder.SetNegativeButton(customButtons[negativeButton], (s, e) =>
            {
                OnNegativeButtonClicked(negativeButton);
            });
            if (customButtons.Length == 3)
            {
                // The neutral button takes the lowest index not already used by accept or cancel.
                // Two bumps are enough because only two indices are taken. For example, accept 1
                // and cancel 0 give 0→1→2, and accept 2 and cancel 0 give 0→1.
                int neutralButton = 0;
                if (neutralButton == positiveButton || neutralButton == negativeButton) neutralButton++;
                if (neutralButton == positiveButton || neutralButton == negativeButton) neutralButton++;
                builder.SetNeutralButton(customButtons[neutralButton], (s, e) =>
                {
                    OnCustomButtonClicked(neutralButton);
                });
            }
            _dialog = builder.Create();
            CurrentDialog = _dialog;
            _dialog.SetOnDismissListener(new OnDismissListener(() =>
            {
                if (!_raisedButtonClickedEvent)
                {
                    _raisedButtonClickedEvent = true;
                    // Dismissing without a click reports the cancel index as a custom button
                    // click.
                    _xMessageBox.OnCustomButtonClicked(_xMessageBox.CustomCancelButtonIndex);
                    _dialog = null;
                    CurrentDialog = null;
                }
            }));
            _raisedButtonClickedEvent = false;
            _dialog.Show();
        }

        private void ShowDialogViewWithCustomButtons()
        {
            // The outer table has row 0 for the content and row 1 for the button bar.
            XTableLayoutView layout = new XTableLayoutView();
            layout.BackColor = System.Drawing.Color.White;
            if (_xMessageBox.DialogView != null)
            {
                // The view is detached from any previous parent before it is placed in the table.
                if (_xMessageBox.DialogView.Parent != null)
                    _xMessageBox.DialogView.Parent.Remove(_xMessageBox.DialogView);
                layout.SetCellView(0, 0, _xMessageBox.DialogView);
                layout.FillParent = _xMessageBox.DialogView.FillParent;
            }
            else
            {
                layout.SetCellView(0, 0, new XTextView(_xMessageBox.Text));
            }
            List<string> buttons = new List<string>();
            int cellsBias = 0;
            // With Buttons None, a null spacer goes first, and cellsBias 1 makes each tag equal
            // the button's position in CustomButtons. For example, ["A","B"] becomes
            // [null,"A","B"] with tags 0 and 1.
            if (_xMessageBox.Buttons == XMessageBoxButtons.None)
            {
                buttons.Add(null);
                buttons.AddRange(_xMessageBox.CustomButtons);
                cellsBias = 1;
            }
            else
            {
                // Otherwise the custom buttons keep their positions, then a spacer, then the
                // standard buttons, whose list positions become the accept and cancel indices. For
                // example, ["A","B"] with OkCancel gives ["A","B",null,"Cancel","OK"], with cancel
                // 3 and accept 4.
                buttons.AddRange(_xMessageBox.CustomButtons);
                buttons.Add(null);
                int start = buttons.Count;
                if (_xMessageBox.Buttons == XMessageBoxButtons.Ok)
                {
                    buttons.Add("OK");
                    _xMessageBox.CustomAcceptButtonIndex = start;
                }
                else if (_xMessageBox.Buttons == XMessageBoxButtons.OkCancel)
                {
                    buttons.Add("Cancel");
                    _xMessageBox.CustomCancelButtonIndex = start++;
                    buttons.Add("OK");
                    _xMessageBox.CustomAcceptButtonIndex = start++;
                }
                else if (_xMessageBox.Buttons == XMessageBoxButtons.YesNo)
                {
                    buttons.Add("No");
                    _xMessageBox.CustomCancelButtonIndex = start++;
                    buttons.Add("Yes");
                    _xMessageBox.CustomAcceptButtonIndex = start++;
                }
            }
            _buttonsLayout = new XTableLayoutView();
            _buttonsLayout.WidthFillParent = true;
            for (int ix = 0; ix < buttons.Count; ++ix)
            {
                // A null entry becomes an empty spacer cell with no tag, so it can never be found
                // by GetCustomButton.
                if (buttons[ix] == null)
                {
                    _buttonsLayout.SetCellView(0, ix, new XTextView());
                    _buttonsLayout.SetColumnWidth(ix, -2f);
                    continue;
                }
                XButtonView b = new XButtonView();
                b.SetProperty("Tag", ix - cellsBias);
                b.Margins = b.Margins.WithLeftSetTo(3 * 3);
                b.Text = buttons[ix];
                // Only the accept or cancel button closes the dialog. Any other button reports its
                // index and leaves the dialog open, so it can be clicked again.
                b.Click += (s, e) =>
                {
                    try
                    {
                        int customButtonIndex = ((XButtonView)s).IntProperty("Tag", 0);
                        _raisedButtonClickedEvent = true;
                        _xMessageBox.OnCustomButtonClicked(customButtonIndex);
                        if (customButtonIndex == _xMessageBox.CustomCancelButtonIndex || customButtonIndex == _xMessageBox.CustomAcceptButtonIndex)
                        {
                            Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        XLog.Error(ex);
                    }
                };
                _buttonsLayout.SetCellView(0, ix, b);
                _buttonsLayout.SetColumnWidth(ix, -1f);
            }
            _buttonsLayout.BackColor = System.Drawing.Color.WhiteSmoke;
            layout.SetCellView(1, 0, _buttonsLayout);
            layout.SetRowHeight(0, -2f);
            layout.SetRowHeight(1, -1f);
            layout.SetCellAlignment(0, 0, XContentAlignment.Fill);
            layout.SetCellAlignment(1, 0, XContentAlignment.MiddleRight);
            Controls.XViewHostControl vhc = new Controls.XViewHostControl(_context);
            vhc.XView = layout;
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(_context);
            builder.SetView(vhc);
            _dialog = builder.Create();
            CurrentDialog = _dialog;
            // The title feature is requested before ShowDialog calls Show.
            if (string.IsNullOrEmpty(_xMessageBox.Caption))
                _dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);
            else
                _dialog.SetTitle(_xMessageBox.Caption);
            _dialog.SetOnDismissListener(new OnDismissListener(() =>
            {
                // When no click was reported, an Ok box reports its accept index. Otherwise the
                // cancel index is reported, or OnCancelClicked if there is none. Once _dialog has
                // been cleared, nothing is reported.
                if (!_raisedButtonClickedEvent && (_dialog != null))
                {
                    if (_xMessageBox.Buttons == XMessageBoxButtons.Ok && _xMessageBox.CustomAcceptButtonIndex != -1)
                    {
                        _raisedButtonClickedEvent = true;
                        _xMessageBox.OnCustomButtonClicked(_xMessageBox.CustomAcceptButtonIndex);
                    }
                    else if (_xMessageBox.CustomCancelButtonIndex != -1)
                    {
                        _raisedButtonClickedEvent = true;
                        _xMessageBox.OnCustomButtonClicked(_xMessageBox.CustomCancelButtonIndex);
                    }
                    else
                    {
                        _raisedButtonClickedEvent = true;
                        _xMessageBox.OnCancelClicked();
                    }
                    _dialog = null;
                    CurrentDialog = null;
                }
            }));
            _raisedButtonClickedEvent = false;
            ShowDialog();
        }

        private void ShowDialogViewWithStandardButtons()
        {
            XView dialogView = _xMessageBox.DialogView;
            if (dialogView == null)
            {
                dialogView = new XTextView(_xMessageBox.Text);
            }
            else if (dialogView.Parent != null)
            {
                dialogView.Parent.Remove(dialogView);
            }
            // A transparent view is given a white background.
            if (dialogView.BackColor == Color.Transparent)
                dialogView.BackColor = Color.White;
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(_context);
            Controls.XViewHostControl vhc = new Controls.XViewHostControl(_context);
            vhc.XView = dialogView;
            builder.SetView(vhc);
            // Button values other than these three leave the dialog with no builder buttons.
            if (_xMessageBox.Buttons == XMessageBoxButtons.Ok)
            {
                builder.SetPositiveButton(Android.Resource.String.Ok, (s, e) =>
                {
                    OnPositiveButtonClicked();
                });
            }
            else if (_xMessageBox.Buttons == XMessageBoxButtons.OkCancel)
            {
                builder.SetPositiveButton(Android.Resource.String.Ok, (s, e) =>
                {
                    OnPositiveButtonClicked();
                });
                builder.SetNegativeButton(Android.Resource.String.Cancel, (s, e) =>
                {
                    OnNegativeButtonClicked();
                });
            }
            else if (_xMessageBox.Buttons == XMessageBoxButtons.YesNo)
            {
                builder.SetPositiveButton(Android.Resource.String.Ok, (s, e) =>
                {
                    OnPositiveButtonClicked();
                });
                builder.SetNegativeButton(Android.Resource.String.Cancel, (s, e) =>
                {
                    OnNegativeButtonClicked();
                });
            }
            _dialog = builder.Create();
            CurrentDialog = _dialog;
            if (string.IsNullOrEmpty(_xMessageBox.Caption))
                _dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);
            else
                _dialog.SetTitle(_xMessageBox.Caption);
            _dialog.SetOnDismissListener(new OnDismissListener(() =>
            {
                if (!_raisedButtonClickedEvent && (_dialog != null))
                {
                    _raisedButtonClickedEvent = true;
                    // On an unreported dismissal, an Ok-only box counts as accepted and every
                    // other box counts as cancelled.
                    if (_xMessageBox.Buttons == XMessageBoxButtons.Ok)
                        _xMessageBox.OnOkClicked();
                    else
                        _xMessageBox.OnCancelClicked();
                    _dialog = null;
                    CurrentDialog = null;
                }
            }));
            _raisedButtonClickedEvent = false;
            ShowDialog();
        }

        private void OnPositiveButtonClicked(int customButtonIndex = -1)
        {
            try
            {
                _raisedButtonClickedEvent = true;
                // -1 means a standard OK button. Any other value is reported as that custom
                // button's index.
                if (customButtonIndex == -1)
                    _xMessageBox.OnOkClicked();
                else
                    _xMessageBox.OnCustomButtonClicked(customButtonIndex);
                // An AlertDialog builder button dismisses the dialog on its own, so these handlers
                // only clear the references.
                _dialog = null;
                CurrentDialog = null;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        private void OnNegativeButtonClicked(int customButtonIndex = -1)
        {
            try
            {
                _raisedButtonClickedEvent = true;
                if (customButtonIndex == -1)
                    _xMessageBox.OnCancelClicked();
                else
                    _xMessageBox.OnCustomButtonClicked(customButtonIndex);
                _dialog = null;
                CurrentDialog = null;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        private void OnCustomButtonClicked(int index)
        {
            try
            {
                _raisedButtonClickedEvent = true;
                _xMessageBox.OnCustomButtonClicked(index);
                _dialog = null;
                CurrentDialog = null;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        private void ShowDialog()
        {
            // The window attributes are copied and changed after Show. The dialog fills its parent
            // when the DialogView has FillParent, and otherwise wraps its content.
            _dialog.Show();
            Android.Views.WindowManagerLayoutParams wmlp = new Android.Views.WindowManagerLayoutParams();
            wmlp.CopyFrom(_dialog.Window.Attributes);
            if(_xMessageBox.DialogView != null && _xMessageBox.DialogView.FillParent)
            {
                wmlp.Width = ViewGroup.LayoutParams.MatchParent;
                wmlp.Height = ViewGroup.LayoutParams.MatchParent;
            }
            else
            {
                wmlp.Width= ViewGroup.LayoutParams.WrapContent;
                wmlp.Height = ViewGroup.LayoutParams.WrapContent;
            }
            _dialog.Window.Attributes = wmlp;
        }

        Context _context;
        XMessageBox _xMessageBox;
        /// <summary>
        /// This is set by any handler that has already reported a result, and it stops the dismiss
        /// listeners from reporting a second one.
        /// </summary>
        bool _raisedButtonClickedEvent;
        Android.App.Dialog _dialog;
        /// <summary>
        /// This is the button row from ShowDialogViewWithCustomButtons, searched by
        /// GetCustomButton.
        /// </summary>
        XTableLayoutView _buttonsLayout;
    }
}
