using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using XLib.Native;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class CastBlindsDisplayPage : XPageBaseView
    {
        /// <summary>
        /// Sections are built later on a background thread, so the constructor only shows a loading
        /// message inside the scrolling layout.
        /// </summary>
        public CastBlindsDisplayPage(XPagesViewModel controlsViewModel) : base("CastBlindsDisplayPage", controlsViewModel)
        {
            Title = "Cast Screen";
            _viewModel = controlsViewModel.CastScreenPageModel;
            _castBlindsDisplay = controlsViewModel.CastBlindsDisplay;

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;
            AddLoadingMessage(_pageLayout);

            ContentView = _pageLayout;
        }

        protected override void InitButtonBarButtons()
        {
            // On Windows the bar holds shortcut buttons to the OS settings pages, each only if the
            // platform can open that dialog; other platforms keep the base buttons.
            if (XPlatform.IsWindows)
            {
                ButtonBar.AddEmptySpace();

                if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.WifiSettings))
                    ButtonBar.AddButton(XLang.OsName + "\nWi-Fi Settings", OpenWifiSettings);
                if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.CastSettings))
                    ButtonBar.AddButton(XLang.OsName + "\nCast Settings", OpenSystemCastSettings);
            }
            else
                base.InitButtonBarButtons();
        }

        /// <summary>
        /// Runs once, off the UI thread; the loading message is removed only after both sections
        /// have been added.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddAndroidHelperSection);

            AddSection(_pageLayout, AddCastBlindsDisplaySection);

            RemoveLoadingMessage(_pageLayout);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Builds the expandable "Connect to Remote Display" panel, whose expanded state is kept in
        /// the view model.
        /// </summary>
        void AddAndroidHelperSection()
        {
            XExpandablePanelView panel = NewExpandablePanelView("Connect to Remote Display", out var tableLayout);
            panel.BindToSource("Expanded", _viewModel, nameof(_viewModel.CastDeviceScreenSectionExpanded));

            tableLayout.Padding = new XThickness(0, 9, 0, 18);
            tableLayout.DefaultCellAlignment = XContentAlignment.TopLeft;

            string introText = "Use the Android Cast facility to show this device's screen on a Chromecast or Miracast device as follows:";
            tableLayout.Add(TextView(introText, true));

            XTableLayoutView instructions = new XTableLayoutView();
            instructions.WidthFillParent = true;
            instructions.Margins = new XThickness(6, 0, 0, 0);
            instructions.ColumnCount = 3;
            // Three columns: step number, step text, and an optional settings button.
            instructions.SetColumnWidths(-1, -2, -1);

            LongInstruction("1)", "Turn on Wi-Fi using Android's Wi-Fi Settings screen.", NewWifiSettingsButton());
            LongInstruction("2)", "Open Android's Cast Settings screen.", NewCastSettingsButton());
            LongInstruction("3)", "If the three-dot menu icon is present, tap it and ensure \"Enable wireless display\" is ticked."); 
            LongInstruction("4)", "Wait for Android to find available devices.");
            LongInstruction("5)", "Tap a device name to connect to it.");

            tableLayout.Add(instructions);

            _pageLayout.Add(panel);

            // Appends one step as a new row; without a button the text spans columns 1 and 2 so it
            // uses the empty button cell.
            void LongInstruction(string text1, string text2, XView button = null)
            {
                int row = instructions.RowCount;
                instructions.SetCellView(row, 0, TextView(text1, false));
                instructions.SetCellView(row, 1, TextView(text2, false));
                if (button != null)
                {
                    instructions.SetCellView(row, 2, button);
                    instructions.SetCellAlignment(row, 2, XContentAlignment.MiddleCenter);
                }
                else
                    instructions.SetColSpan(row, 1, 2);
            }
        }

        XView NewWifiSettingsButton()
        {
            return NewButton("Wi-Fi Settings", SystemDialog.WifiSettings);
        }

        XView NewCastSettingsButton()
        {
            return NewButton("Cast Settings", SystemDialog.CastSettings);
        }

        /// <summary>
        /// Returns null when the platform cannot open the dialog, so the step row is then laid out
        /// as if no button were given.
        /// </summary>
        XView NewButton(string text, SystemDialog systemDialog)
        {
            XCustomButton button = null;
            if (XPlatform.Native.SupportsOpenSystemDialog(systemDialog))
            {
                button = new XCustomButton(text, () => { XPlatform.Native.OpenSystemDialog(systemDialog); });
                // Only the icon depends on the platform; other platforms get a button with no
                // image.
                if (XPlatform.IsAndroid)
                    button.Image = XBitmap.FromResource(GetType().Assembly, "ic_android_black_36dp.png");
                else if (XPlatform.IsWindows)
                    button.Image = XBitmap.FromResource(GetType().Assembly, "windows.png");
                button.ImageAlignment = XContentAlignment.MiddleLeft;
                button.WidthFillParent = true;
                button.Margins = new XThickness(6, 0);
            }
            return button;
        }

        void OpenWifiSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.WifiSettings);
        }

        void OpenSystemCastSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.CastSettings);
        }

        void AddCastBlindsDisplaySection()
        {
            // This panel is tied to subscription level Pro1.
            XExpandablePanelView panel = NewExpandablePanelView("Cast Blinds Display", out XTableLayoutView tableLayout, AppSubscriptionLevel.Pro1);
            panel.BindToSource("Expanded", _viewModel, nameof(_viewModel.CastBlindsDisplaySectionExpanded));

            tableLayout.DefaultCellAlignment = XContentAlignment.TopLeft;

            _txtStatus = new XTextView();
            _txtStatus.MarginsAll = 9;

            _chkCastOnlyBlindsDisplay = Theme2.CheckboxHeading("Cast only the Blinds Display", _castBlindsDisplay, nameof(_castBlindsDisplay.EnableCastBlindsDisplay));

            _btnReconnect = new XCustomButton("Reconnect");

            // Shrink is limited to the steps 0 to 5.
            XView numericShrink = Theme2.NumericUpDownInt(new[] { 0, 1, 2, 3, 4, 5 }, _castBlindsDisplay, nameof(_castBlindsDisplay.ShrinkDisplaySize));

            _btnReconnect.Click += async (s, e) => { await AsyncReconnect(); };

            XTableLayoutView tableShrink = new XTableLayoutView();
            tableShrink.SetCellView(0, 0, new XTextView("Shrink display size:"), XContentAlignment.MiddleLeft);
            tableShrink.SetCellView(0, 1, numericShrink);

            tableLayout.Add(_txtStatus);
            tableLayout.Add(_chkCastOnlyBlindsDisplay);
            tableLayout.Add(_btnReconnect);
            tableLayout.Add(tableShrink);

            _btnReconnect.Margins = _btnReconnect.Margins.WithLeftSetTo(36);
            tableShrink.Margins = tableShrink.Margins.WithLeftSetTo(36);

            tableLayout.Add(Theme2.HeadingDivider("Limitations"));
            tableLayout.Add(SmallTextView("This feature depends on the Casting support provided by your device. Certain combinations of Android version and device manufacturer may have the following limitations:"));
            tableLayout.Add(SmallTextView("* On some devices, the Blinds Display will only Cast when the app is in the foreground."));
            tableLayout.Add(SmallTextView("* You may have to disable Android's Lock Screen to keep Casting the Blinds Display when the screen is off."));
            tableLayout.Add(Theme2.EndOfPageBorder(12));

            // Apply reruns whenever the subscription level or any property of the cast display
            // changes, so control states follow both.
            AppConfig.SubscriptionLevel.Changed += Apply;
            _castBlindsDisplay.PropertyChanged += (s, e) => { Apply(); };
            Apply();

            _pageLayout.Add(panel);

            // Rules: the checkbox needs the feature and a live connection; Reconnect also needs
            // casting enabled; shrink follows the checkbox, so it is off whenever that is off.
            void Apply()
            {
                _txtStatus.Text = "Status: " + _castBlindsDisplay.ConnectionStatus;
                // This must run before the shrink line, which reads the checkbox state set here.
                _chkCastOnlyBlindsDisplay.Enabled = AppConfig.UserHasFeatureCastBlindsDisplay && _castBlindsDisplay.IsConnected;
                _btnReconnect.Enabled = AppConfig.UserHasFeatureCastBlindsDisplay && _castBlindsDisplay.IsConnected && _castBlindsDisplay.EnableCastBlindsDisplay;
                numericShrink.Enabled = AppConfig.UserHasFeatureCastBlindsDisplay && _chkCastOnlyBlindsDisplay.Enabled;
            }

            // The button is disabled for the whole reconnect so repeated taps cannot start
            // overlapping reconnects; Apply afterwards sets its state again from the new
            // connection status.
            async System.Threading.Tasks.Task AsyncReconnect()
            {
                _btnReconnect.Enabled = false;
                _btnReconnect.Text = "Reconnecting...";
                // Short pause so the "Reconnecting..." label is shown before the reconnect starts.
                await System.Threading.Tasks.Task.Delay(500);
                await _castBlindsDisplay.Reconnect();
                _btnReconnect.Text = "Reconnect";
                Apply();
            }

            XTextView SmallTextView(string text)
            {
                var textView = Theme2.Text(text);
                textView.FontSize *= 0.9f;
                return textView;
            }
        }

        /// <summary>
        /// Dim grey text; intro text gets more padding than the step rows.
        /// </summary>
        internal static XTextView TextView(string text = "", bool isIntro = false)
        {
            XTextView textView = Theme2.Text(text);
            textView.ForeColor = Color.DimGray;
            if (isIntro)
                textView.Padding = new XThickness(6, 3, 12, 6);
            else
                textView.Padding = new XThickness(0, 3, 0, 0);
            return textView;
        }

        internal static XTextView SmallTextView(string text)
        {
            var textView = Theme2.Text(text);
            textView.FontSize *= 0.9f;
            return textView;
        }
    }
}
