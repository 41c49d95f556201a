/*
 * Builds a scrolling page for casting the blinds display. The constructor sets up a vertical
 * layout that shows a loading message. On first appearance, a background-thread step appends two
 * expandable sections and then removes that message. The first section is a numbered list of steps
 * for connecting a device screen, with buttons that open the OS Wi-Fi and Cast settings where the
 * platform supports them. The second section holds a connection status, a "cast only" checkbox, a
 * reconnect button and a shrink-size picker. Their enabled state is recomputed whenever the cast
 * display raises a property change or the subscription level changes.
 */
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Views.Pages.Tools.Casting;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class CastBlindsDisplayPage : XPageBaseView
    {
        public CastBlindsDisplayPage(XPagesViewModel controlsViewModel)
            : base("CastBlindsDisplayPage", controlsViewModel)
        {
            Title = "Cast Screen";
            _viewModel = new CastScreenPageViewModel();
            _castBlindsDisplay = new CastBlindsDisplay(controlsViewModel.BlindsDisplayViewModel, "CastOptions.");

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;
            // The sections are built later on a background thread, so the loading message fills
            // the page until OnFirstAppearanceBackgroundThread removes it.
            AddLoadingMessage(_pageLayout);
            ContentView = _pageLayout;
        }

        protected override void InitButtonBarButtons()
        {
            // On Windows the base buttons are replaced by an empty space and up to two settings
            // buttons, each added only if the OS reports that it can open that dialog.
            if (XPlatform.IsWindows)
            {
                ButtonBar.AddEmptySpace();
                if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.Wifi))
                {
                    ButtonBar.AddButton($"{XLang.OsName}\nWi-Fi Settings", OpenWifiSettings);
                }
                if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.Cast))
                {
                    ButtonBar.AddButton($"{XLang.OsName}\nCast Settings", OpenSystemCastSettings);
                }
            }
            else
            {
                base.InitButtonBarButtons();
            }
        }

        // ----------------------------------------------------------------------
        //      OnFirstAppearance
        // ----------------------------------------------------------------------
        protected override void OnFirstAppearanceBackgroundThread()
        {
            // Each section appends to _pageLayout, so this order puts the helper above the cast
            // controls; the loading message goes only after both are added.
            AddSection(_pageLayout, AddAndroidHelperSection);
            AddSection(_pageLayout, AddCastBlindsDisplaySection);
            RemoveLoadingMessage(_pageLayout);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        // ----------------------------------------------------------------------
        //      AddAndroidHelperSection
        // ----------------------------------------------------------------------
        private void AddAndroidHelperSection()
        {
            // Makes grey text cells; intro text gets 12/6/12 padding, and in every case the bottom
            // padding is then forced to zero.
            XTextView NewTextView(string text, bool isIntro)
            {
                var txt = Theme2.Text(text);
                txt.ForeColor = System.Drawing.Color.DimGray;
                if (isIntro)
                {
                    txt.Padding = new XThickness(12, 6, 12, 0);
                }
                txt.Padding = txt.Padding.WithBottomSetTo(0);
                return txt;
            }

            // Captured by AddRow and filled by the out parameter of NewExpandablePanelView before
            // the first AddRow call.
            XTableLayoutView table;
            void AddRow(string text1, string text2, XView button)
            {
                // Each call writes at index RowCount, so rows appear in call order, one per step.
                int newRow = table.RowCount;
                table.SetCellView(newRow, 0, NewTextView(text1, false));
                table.SetCellView(newRow, 1, NewTextView(text2, false));
                if (button != null)
                {
                    table.SetCellView(newRow, 2, button);
                    table.SetCellAlignment(newRow, 2, XContentAlignment.TopRight);
                }
                else
                {
                    // With no button, the text spans columns 1 and 2 so the instruction can use
                    // the button's width; this also happens when NewButton returned null.
                    table.SetColSpan(newRow, 1, 2);
                }
            }

            var expHelper = NewExpandablePanelView("Connect Device Screen", out table);
            expHelper.BindToSource("Expanded", _viewModel, "CastDeviceScreenSectionExpanded");

            table.Padding = new XThickness(0, 9, 0, 18);
            table.DefaultCellAlignment = XContentAlignment.TopLeft;
            table.ColumnCount = 3;
            table.SetColumnWidths(-1, -2, -1);

            // Either button may be null if the OS cannot open that dialog, and AddRow then spans
            // the text instead.
            AddRow("1)", "Turn on Wi-Fi using Android's Wi-Fi Settings screen.", NewWifiSettingsButton());
            AddRow("2)", "Open Android's Cast Settings screen.", NewCastSettingsButton());
            AddRow("3)", "If the three-dot menu icon is present, tap it and ensure \"Enable wireless display\" is ticked.", null);
            AddRow("4)", "Wait for Android to find available devices.", null);
            AddRow("5)", "Tap a device name to connect to it.", null);

            _pageLayout.Add(expHelper);
        }

        private XView NewWifiSettingsButton()
        {
            return NewButton(
                "Wi-Fi Settings",
                SystemDialog.Wifi
                );
        }

        private XView NewCastSettingsButton()
        {
            return NewButton(
                "Cast Settings",
                SystemDialog.Cast
                );
        }

        private XView NewButton(string text, SystemDialog systemDialog)
        {
            // Stays null when the platform cannot open the dialog, so callers must accept a null
            // view.
            XCustomButton btn = null;
            if (XPlatform.Native.SupportsOpenSystemDialog(systemDialog))
            {
                btn = new XCustomButton(text, () => {
                    XPlatform.Native.OpenSystemDialog(systemDialog);
                    });
                if (XPlatform.IsAndroid)
                {
                    // The icon is picked per platform; on other platforms no image is set, but the
                    // alignment below is still applied.
                    btn.Image = XBitmap.FromResource(this.GetType().Assembly, "ic_android_black_36dp.png");
                }
                else if (XPlatform.IsWindows)
                {
                    btn.Image = XBitmap.FromResource(this.GetType().Assembly, "windows.png");
                }
                btn.ImageAlignment = XContentAlignment.MiddleLeft;
            }
            return btn;
        }

        private void OpenWifiSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.Wifi);
        }

        private void OpenSystemCastSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.Cast);
        }

        // ----------------------------------------------------------------------
        //      AddCastBlindsDisplaySection
        // ----------------------------------------------------------------------
        private void AddCastBlindsDisplaySection()
        {
            // The section is built only when the assert reports EnableCastFeature as set;
            // otherwise the page keeps just the helper section.
            if (!XLog.Assert(App.EnableCastFeature, "EnableCastFeature"))
            {
                // Menu item should be hidden.
                return;
            }

            var expCastScreen = NewExpandablePanelView("Cast Blinds Display", out XTableLayoutView tblBtns, AppSubscriptionLevel.Pro1);
            expCastScreen.BindToSource("Expanded", _viewModel, "CastBlindsDisplaySectionExpanded");

            tblBtns.DefaultCellAlignment = XContentAlignment.TopLeft;

            _txtStatus = new XTextView { MarginsAll = 9 };
            // Declared before the local functions that capture it and assigned below, before
            // OnConnectionStatusChanged first runs.
            XView numericShrink;
            void OnConnectionStatus_Changed(object s, System.ComponentModel.PropertyChangedEventArgs e)
            {
                OnConnectionStatusChanged();
            }
            // The checkbox needs the feature and a connection, reconnect also needs casting
            // enabled, and the shrink picker follows the checkbox. Example: connected, feature
            // owned, EnableCastBlindsDisplay false gives checkbox and picker on, reconnect off.
            void OnConnectionStatusChanged()
            {
                _txtStatus.Text = _castBlindsDisplay.ConnectionStatus;
                _chkCastOnlyBlindsDisplay.Enabled = App.UserHasFeatureCastBlindsDisplay && _castBlindsDisplay.IsConnected;
                _btnReconnect.Enabled = App.UserHasFeatureCastBlindsDisplay && _castBlindsDisplay.IsConnected && _castBlindsDisplay.EnableCastBlindsDisplay;
                numericShrink.Enabled = App.UserHasFeatureCastBlindsDisplay && _chkCastOnlyBlindsDisplay.Enabled;
            }

            // Disables the button while it runs and waits 500 ms before reconnecting. Afterwards
            // it restores the label and recomputes enabled state from the live status rather than
            // simply re-enabling.
            async Task Reconnect()
            {
                _btnReconnect.Enabled = false;
                _btnReconnect.Text = "Reconnecting...";
                await Task.Delay(500);
                await _castBlindsDisplay.Reconnect();
                _btnReconnect.Text = "Reconnect";
                OnConnectionStatusChanged();
            }

            _chkCastOnlyBlindsDisplay = new XCheckboxView("Cast only the Blinds Display");
            _chkCastOnlyBlindsDisplay.BindToSource("Checked", _castBlindsDisplay, "EnableCastBlindsDisplay");

            _btnReconnect = new XCustomButton("Reconnect");
            // Offers shrink steps 0 to 5, bound to ShrinkDisplaySize on the cast display.
            numericShrink = Theme2.NumericUpDownInt(new int[] { 0, 1, 2, 3, 4, 5 }, _castBlindsDisplay, "ShrinkDisplaySize");
            _btnReconnect.Click += async (s, e) => await Reconnect();

            var tblShrink = new XTableLayoutView();
            tblShrink.SetCellView(0, 0, new XTextView("Shrink display size:"), XContentAlignment.MiddleLeft);
            tblShrink.SetCellView(0, 1, numericShrink);

            tblBtns.Add(_txtStatus);
            tblBtns.Add(_chkCastOnlyBlindsDisplay);
            tblBtns.Add(_btnReconnect);
            tblBtns.Add(tblShrink);
            // The left margin of 9 reaches only the four controls added so far; the end-of-page
            // border added after the loop keeps its own margins.
            foreach (var child in tblBtns.ChildViews)
            {
                child.Margins = child.Margins.WithLeftSetTo(9);
            }

            tblBtns.Add(Theme2.EndOfPageBorder());

            // Both event sources share the same refresh; the direct call below sets the initial
            // state before any event fires.
            App.SubscriptionLevel.Changed += OnConnectionStatusChanged;
            _castBlindsDisplay.PropertyChanged += OnConnectionStatus_Changed;
            OnConnectionStatusChanged();

            _pageLayout.Add(expCastScreen);
        }
    }
}
