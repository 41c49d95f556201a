/*
 * Adds shared helpers to the page base view: a loading message, a back-arrow OK button, tool and
 * screen buttons, and an external-storage permission request. The button factories size content
 * height from the instance Font. Their click handlers call ControlsViewModel to navigate when
 * clicked. The static permission helper either reports a permission already held or starts an
 * asynchronous request that reports back through a callback.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;

namespace BrameVan.BlindsAreUp.Views
{
    public abstract partial class XPageBaseView : XTableLayoutView
    {
        /// <summary>
        /// Back-arrow button created by AddOkButton; it stays null until that method runs.
        /// </summary>
        private XCustomButton _btnOK;

        #region Constructors

        /// <summary>
        /// Runs once for the type before its first use, so every page starts with the custom
        /// button's default selected color as its highlight color.
        /// </summary>
        static XPageBaseView()
        {
            SelectedHighlightColor = XCustomButton.DefaultSelectedColor;
        }

        #endregion Constructors

        #region Methods

        #endregion Methods

        #region Utility Methods

        protected void AddLoadingMessage(XLinearLayoutView layout)
        {
            // Runs the edit on the UI thread and blocks the caller until it finishes, so a
            // background loader can call it directly.
            XObject.RunOnUIThreadAndWait(delegate
            {
                // Removing the message first keeps a single copy and moves it to the end of the
                // layout when this is called again.
                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }
                
                // The message has only a top border; when no views sit above it, matching the back
                // color hides that separator line.
                if (layout.ChildViewCount == 0)
                {
                    _txtLoading.BorderColor = _txtLoading.BackColor;
                }
                else
                {
                    _txtLoading.BorderColor = BrameVan.BlindsAreUp.Theme.LightBorderColor;
                }

                layout.Add(_txtLoading);
            });
        }

        private bool _isShown;

        #endregion Utility Methods

        #region Methods - Button bar

        #endregion Methods - Button bar

        #region Properties

        #endregion Properties

        #region Methods - OK button

        protected void AddOkButton()
        {
            // Empty text leaves only the arrow image, and the width setting uses the
            // content-height size instead of a text width.
            _btnOK = ButtonBar.AddButton("", null) as XCustomButton;
            _btnOK.Image = XBitmap.FromResource(GetType().Assembly, "Images.ic_arrow_back_black_36dp.png");
            _btnOK.Padding = _btnOK.Padding.WithLeftSetTo(12).WithRightSetTo(12);
            ButtonBar.SetButtonWidth(_btnOK, XSize.HeightOfContent);
        }

        #endregion Methods - OK button

        #region Methods - Event handling

        /// <summary>
        /// The default OK action returns to the previous page; derived pages can override it.
        /// </summary>
        protected virtual void OnOkClicked()
        {
            ControlsViewModel.NavigateBack();
        }

        #endregion Methods - Event Handling

        #region Methods - Controls

        protected XCustomButton2 NewToolButtonSlim(string text)
        {
            var btn = NewToolButton2(text);
            // Slim buttons use 1.1 times the font height instead of 1.9, so a 20-pixel font gives
            // 22 instead of 38 after the int cast truncates.
            btn.OverrideContentHeight = (int) (Font.Height * 1.1);
            return btn;
        }

        protected XCustomButton2 NewToolButton2(string text, XPageViewType navigateTo = XPageViewType.None, string imageResourceName = null)
        {
            // Images load from the assembly that defines XPageBaseView, not from the derived
            // page's assembly; use the other overload for a page's own resources.
            return NewToolButton2(text, navigateTo, typeof(XPageBaseView).Assembly, imageResourceName);
        }

        protected XCustomButton2 NewToolButton2(string text, XPageViewType navigateTo, Assembly imageResourceAssembly, string imageResourceName = null)
        {
            var btn = new XCustomButton2(text);
            btn.WidthFillParent = true;
            btn.MarginsAll = 1;
            btn.OverrideContentHeight = (int)(Font.Height * 1.9);
            if (imageResourceName != null)
            {
                btn.Image = XBitmap.FromResource(imageResourceAssembly, imageResourceName);
            }

            // Only a target other than None gets a click handler, and that target is captured when
            // the button is made.
            if (navigateTo != XPageViewType.None)
            {
                btn.Click += delegate { ControlsViewModel.NavigateTo(navigateTo); };
            }

            return btn;
        }

        protected XCustomButton2 NewScreenButton(string text)
        {
            var btn = NewScreenButton();
            btn.Text = text;
            return btn;
        }

        #endregion Methods - Controls

        #region Methods - Permissions

        /// <summary>
        /// Returns true only when the permission is already held, and in that case onRequestGranted
        /// is not called. Otherwise it starts a request and returns false, and the callback runs
        /// later only if the permission is granted.
        /// </summary>
        public static bool RequestReadExternalStorage(Action onRequestGranted)
        {
            try
            {
                if (XPlatform.HasPermission(XPermission.ReadExternalStorage))
                {
                    return true;
                }

                XPlatform.RequestPermission(XPermission.ReadExternalStorage, (permissions, granted) =>
                {
                    if (granted)
                    {
                        onRequestGranted();
                        return;
                    }

                    // On denial, Android users get steps for granting Storage in Settings, while
                    // other platforms get a short notice.
                    if (XPlatform.IsAndroid)
                    {
                        XMessageBox.ShowMessage("Permission denied.\n\nTry again, or grant the permission in Android:\n* Open Android Settings\n* Select Apps & notifications\n* Select Blinds Are Up!\n* Select Permissions\n* Grant the Storage permission, or Allow access to Files and media");
                        return;
                    }

                    XMessageBox.ShowMessage("Permission denied.");
                });

                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as not granted.
                XLog.Error(ex);
                return false;
            }
        }

        #endregion Methods - Permissions
    }
}
