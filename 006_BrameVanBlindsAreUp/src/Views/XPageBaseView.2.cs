using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Platform;
using XLib.Views;

using BrameVan.BlindsAreUp.AppStore;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.Preferences;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;
using XLib.DynamicModel;

namespace BrameVan.BlindsAreUp.Views
{
    public abstract partial class XPageBaseView : XTableLayoutView
    {
        #region Constructors

        /// <summary>
        /// The static highlight color is taken from the button default once per process.
        /// </summary>
        static XPageBaseView()
        {
            SelectedHighlightColor = XCustomButton.DefaultSelectedColor;
        }

        #endregion Constructors

        #region Methods

        public virtual void OnAppearing()
        {
            // The back button's visibility depends on the view model state, so it is rechecked
            // each time the page is shown.
            UpdateOkButton();
            IsShown = true;
        }

        public virtual void OnDisappearing()
        {
            IsShown = false;
        }

        protected virtual void OnFirstAppearanceBackgroundThread()
        {
        }

        #endregion Methods

        #region Utility Methods

        /// <summary>
        /// Short sleep on the calling thread so the UI thread can draw between sections added from
        /// the background work.
        /// </summary>
        protected void Pause()
        {
            XObject.Pause(50);
        }

        /// <summary>
        /// Moves the loading message to the end of the layout. Removing it first keeps a single
        /// copy when the method is called repeatedly.
        /// </summary>
        protected void AddLoadingMessage(XLinearLayoutView layout)
        {
            XObject.RunOnUIThreadAndWait(delegate
            {
                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }
                
                if (layout.ChildViewCount == 0)
                {
                    // As the only child it has nothing above it, so the top border is hidden by
                    // matching the background.
                    _txtLoading.BorderColor = _txtLoading.BackColor;
                }
                else
                {
                    _txtLoading.BorderColor = BrameVan.BlindsAreUp.Theme.LightBorderColor;
                }

                layout.Add(_txtLoading);
            });
        }

        protected void RemoveLoadingMessage(XLinearLayoutView layout)
        {
            XObject.RunOnUIThreadAndWait(delegate
            {
                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }
            });
        }

        /// <summary>
        /// Inserts a section above the loading message. The message is taken out, the section
        /// added, and the message put back, so it stays last.
        /// </summary>
        protected void AddSection(XLinearLayoutView layout, Action addSectionMethod)
        {
            XObject.RunOnUIThreadAndWait(delegate
            {
                // Layout is suspended so the removal and additions are measured once at resume.
                layout.SuspendLayout();
                var wasLoadingMessageRemoved = false;
                if (layout.Contains(_txtLoading))
                {
                    wasLoadingMessageRemoved = true;
                    layout.Remove(_txtLoading);
                }

                addSectionMethod?.Invoke();

                // Once any section exists the message sits below content, so its top border is
                // shown again.
                _txtLoading.BorderColor = BrameVan.BlindsAreUp.Theme.LightBorderColor;

                if (wasLoadingMessageRemoved)
                {
                    layout.Add(_txtLoading);
                }
                layout.ResumeLayout();
            });
            
            // Called after the UI work returns, so the pause is on the background thread, not the
            // UI thread.
            Pause();
        }

        /// <summary>
        /// Ends a page: drops the loading message for good and appends the closing border.
        /// </summary>
        protected void AddEndOfPage(XLinearLayoutView layout)
        {
            XObject.RunOnUIThreadAndWait(delegate
            {
                layout.SuspendLayout();

                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }

                layout.Add(Theme2.EndOfPageBorder());

                layout.ResumeLayout();
            });
        }

        private bool _isShown;

        bool IsShown
        {
            set { _isShown = value; }
        }

        #endregion Utility Methods

        #region Methods - Button bar

        /// <summary>
        /// Rebuilds the bar from scratch: subclass buttons, then a spacer, then the back button
        /// always last.
        /// </summary>
        protected void InitButtonBar()
        {
            ButtonBar.Clear();

            InitButtonBarButtons();

            if (ButtonBarUseNarrowSpace)
            {
                ButtonBar.AddEmptyNarrowSpace();
            }
            else
            {
                ButtonBar.AddEmptySpace();
            }

            AddOkButton();
        }

        /// <summary>
        /// Default fills two button slots with empty space so the back button keeps the same
        /// position on every page.
        /// </summary>
        protected virtual void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddEmptyButtonSpace();
        }

        protected virtual void OnThemeColorsChanged()
        {
        }

        #endregion Methods - Button bar

        #region Properties

        protected string Title
        {
            get
            {
                // Throws if read before a non-empty title was ever set, since the view is then
                // null.
                return _title.Text;
            }

            // An empty or null title removes the title row's view; the title view is created once
            // and reused.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SetCellView(0, 0, null);
                    return;
                }

                if (_title == null)
                {
                    _title = Theme2.PageTitle(value);
                }
                _title.Text = value;
                SetCellView(0, 0, _title);
            }
        }

        protected XView ContentView
        {
            set
            {
                _contentView = value;
                SetCellView(1, 0, _contentView);
            }
        }

        #endregion Properties

        #region Methods - OK button

        protected void AddOkButton()
        {
            // The button is created with no text; only the back arrow image is shown.
            _btnOK = ButtonBar.AddButton("", null) as XCustomButton;
            _btnOK.Image = XBitmap.FromResource(GetType().Assembly, "Images.ic_arrow_back_black_36dp.png");
            _btnOK.Padding = _btnOK.Padding.WithLeftSetTo(12).WithRightSetTo(12);
            // Width follows the content, so the button is only as wide as the arrow plus 12 on
            // each side.
            ButtonBar.SetButtonWidth(_btnOK, XSize.HeightOfContent);
        }

        public void UpdateOkButton()
        {
            if (!XLog.AssertNotNull(_btnOK, nameof(_btnOK))) return;

            _btnOK.Visible = ControlsViewModel.ButtonBarShouldShowOkButton(this);

            // The whole bar is hidden when no button is visible, giving its row back to the
            // content.
            ButtonBar.Visible = ButtonBar.HasVisibleButtons;
        }

        #endregion Methods - OK button

        #region Methods - Event handling

        /// <summary>
        /// Clicks on the back button and on views named with the "#Button" prefix are handled here;
        /// all other events go to the base class.
        /// </summary>
        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                if (e.OriginatingView == _btnOK)
                {
                    OnOkClicked();
                    return;
                }
                
                // Assumes every clicked view has a name; a null name would throw here.
                if (e.OriginatingView.Name.StartsWith("#Button"))
                {
                    OnButtonBarClicked(e.OriginatingView);
                    return;
                }
            }

            base.OnUIEvent(e);
        }

        protected virtual void OnOkClicked()
        {
            ControlsViewModel.NavigateBack();
        }

        protected virtual void OnButtonBarClicked(XView btn)
        {
        }

        #endregion Methods - Event Handling

        #region Methods - Controls

        /// <summary>
        /// Panel with 6 vertical padding, 12 left and right when indented, and an optional 1 pixel
        /// bottom line.
        /// </summary>
        protected static XTableLayoutView NewPanelTable(bool bottomBorder = true, bool indent = true)
        {
            var tlv = new XTableLayoutView();
            tlv.Padding = new XThickness(indent ? 12 : 0, 6);
            tlv.WidthFillParent = true;
            tlv.MarginsAll = 0;
            if (bottomBorder)
            {
                tlv.Borders = new XThickness(0, 0, 0, 1);
                tlv.BorderColor = Theme.LightBorderColor;
            }
            return tlv;
        }

        protected static XCustomButton NewThinButton(string text, Action onClick, XViewDrawMethod imageDrawMethod)
        {
            var btn = new XCustomButton(text);
            btn.Padding = new XThickness(12, 3);
            btn.Click += delegate { onClick?.Invoke(); };
            btn.ImageDrawMethod = imageDrawMethod;
            btn.ImageAlignment = XContentAlignment.MiddleLeft;
            // The icon is four fifths of the font height in pixels, e.g. 20 pixels gives a 16 by
            // 16 icon.
            var iconSize = btn.FontSizePixels * 4 / 5;
            btn.ImageSize = new Size(iconSize, iconSize);
            return btn;
        }

        protected XCustomButton2 NewToolButtonSlim(string text)
        {
            var btn = NewToolButton2(text);
            // 1.1 times the font height, compared with 1.9 for a normal tool button.
            btn.OverrideContentHeight = (int) (Font.Height * 1.1);
            return btn;
        }

        protected XCustomButton2 NewToolButton2(string text, XPageViewType navigateTo = XPageViewType.None, string imageResourceName = null)
        {
            // Images are looked up in this base class's assembly, not in the subclass's.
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

            if (navigateTo != XPageViewType.None)
            {
                btn.Click += delegate { ControlsViewModel.NavigateTo(navigateTo); };
            }

            return btn;
        }

        public static XCustomButton2 NewScreenButton()
        {
            var btn = new XCustomButton2();

            btn.WidthFillParent = true;
            // Height is 1.8 times the default font height, and the font can grow to at most 1.2
            // times the default size.
            btn.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 1.8f);
            btn.MaxFontSize = XFont.DefaultFont.Size * 1.2f;
            btn.Padding = new XThickness(3, 6, 3, 6);
            btn.ImagePadding = btn.ImagePadding.WithLeftSetTo(0);
            btn.Margins = new XThickness(3, 0);

            return btn;
        }

        public static XCustomButton2 NewScreenButtonSlim()
        {
            var btn = NewScreenButton();
            btn.Padding = new XThickness(3, 0, 6, 0);
            return btn;
        }

        protected XCustomButton2 NewScreenButtonSlim(XPageViewType destinationViewType, string text = null, bool useDefaultClickHandler = true)
        {
            var btn = NewScreenButton(destinationViewType, text, useDefaultClickHandler);
            if (text == null)
            {
                // Default captions may be split over two lines; the slim button is too short, so
                // the break becomes a space. Text given by the caller is left as is.
                btn.Text = btn.Text.Replace('\n', ' ');
            }
            btn.Padding = new XThickness(3, 0, 6, 0);
            return btn;
        }

        protected XCustomButton2 NewScreenButton(string text)
        {
            var btn = NewScreenButton();
            btn.Text = text;
            return btn;
        }

        protected XCustomButton2 NewScreenButton(XPageViewType destinationViewType, string text = null, bool useDefaultClickHandler = true)
        {
            var btn = NewScreenButton();

            if (text != null)
            {
                btn.Text = text;
            }

            // A caller that passes false must attach its own click handler, or the button does
            // nothing.
            if (useDefaultClickHandler && destinationViewType != XPageViewType.None)
            {
                btn.Click += (s, e) => ControlsViewModel.NavigateTo(destinationViewType);
            }

            // Each known page gets a default caption and an icon; a caption given by the caller
            // always wins.
            switch (destinationViewType)
            {
                case XPageViewType.BlindsSchedule:
                    if (text == null)
                    {
                        btn.Text = "Blinds\nSchedule";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.Schedule.png");
                    break;

                case XPageViewType.ChipSetEditor:
                    if (text == null)
                    {
                        btn.Text = "Chip Set";
                    }
                    
                    // The chip icon is drawn at paint time instead of loaded from a bitmap, so it
                    // scales with the button.
                    btn.ImageDrawMethod = (xView, graphics, drawRect) =>
                    {
                        var chipColor = Color.White;
                        XChipImage.DrawChip(graphics, drawRect, chipColor, XChip.DefaultStripeColor(chipColor), "1", XChip.DefaultTextColor(chipColor), XChipStyle.Classic);
                    };
                    break;

                case XPageViewType.ChipStacks:
                    if (text == null)
                    {
                        btn.Text = "Chip Stacks";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "ChipStackCalculator.png");
                    btn.ImagePadding = btn.ImagePadding.WithRightSetTo(0);
                    btn.Padding = btn.Padding.WithRightSetTo(0);
                    break;

                case XPageViewType.LoadTourney:
                    if (text == null)
                    {
                        btn.Text = "Load";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Load.png");
                    break;

                case XPageViewType.EditTourneyInfo:
                    if (text == null)
                    {
                        btn.Text = "Info";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "ic_edit_black_36dp.png");
                    btn.ImagePadding = new XThickness(0, 6, 6, 6);
                    break;

                case XPageViewType.MoneyAndPrizes:
                    if (text == null)
                    {
                        btn.Text = "Money\n& Prizes";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.prize.png");
                    break;

                case XPageViewType.SaveTourney:
                    if (text == null)
                    {
                        btn.Text = "Save";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Save.png");
                    break;

                case XPageViewType.ScheduleGenerator:
                    if (text == null)
                    {
                        btn.Text = "Schedule\nGenerator";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.ScheduleGenerator.png");
                    break;

                case XPageViewType.TimerOptions:
                    if (text == null)
                    {
                        btn.Text = "Timer\nOptions";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.ic_access_time_black_36dp.png");
                    break;

                // No icon for this page; only the caption is set.
                case XPageViewType.TourneyPlayersPage:
                    if (text == null)
                    {
                        btn.Text = "Tourney\nPlayers";
                    }
                    break;

                case XPageViewType.Upgrades:
                    if (text == null)
                    {
                        btn.Text = "Upgrades";
                    }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.NoAds.png");
                    break;

                case XPageViewType.None:
                    btn.Padding = new XThickness(6, 3);
                    break;

                // Unknown pages still get a working button, but without an image; a warning is
                // logged.
                default:
                    btn.Padding = new XThickness(6, 3);
                    XLog.Warning($"No Image for Screen Button: {destinationViewType}");
                    break;
            }

            return btn;
        }

        #endregion Methods - Controls

        #region Methods - Permissions

        /// <summary>
        /// Returns true only when the permission is already held; then the callback is not called.
        /// Otherwise it returns false and the callback runs later, only if the user grants the
        /// permission. A denied request shows a message instead.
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
                        // Runs in the permission callback, after this method has already returned
                        // false.
                        onRequestGranted();
                        return;
                    }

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
                XLog.Error(ex);
                return false;
            }
        }

        #endregion Methods - Permissions
    }
}
