/*
 * Builds the casting page, which shows a loading message until the first appearance adds two
 * expandable sections in order. The first section gives step-by-step instructions with buttons
 * that open the OS Wi-Fi and Cast settings dialogs, wherever the platform can open them. The
 * second section drives the shared CastBlindsDisplay object through a cast-only checkbox, a
 * Reconnect button and a shrink-size selector. A local UpdateViewState recomputes status text and
 * enabled states whenever the subscription level or any CastBlindsDisplay property changes. On
 * Windows the button bar instead offers the same OS dialogs.
 */
using System;
using System.Threading.Tasks;

using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Views;
using BrameVan.BlindsAreUp.Features;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.Tools.Casting;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class CastBlindsDisplayPage : XPageBaseView
    {
        /// <summary>
        /// _txtStatus, _chkCastOnlyBlindsDisplay and _btnReconnect are assigned only in
        /// AddCastBlindsDisplaySection, so they stay null until the first appearance has run.
        /// </summary>
        private XLinearLayoutView _pageLayout;
        private CastScreenPageModel _viewModel;
        private CastBlindsDisplay _castBlindsDisplay;
        private XTextView _txtStatus;
        private XCheckboxView _chkCastOnlyBlindsDisplay;
        private XCustomButton _btnReconnect;

        //============================================================================================================
        public CastBlindsDisplayPage(XPageViewType pageType, XPagesViewModel pagesModel) : base(pageType, pagesModel)
        {
            this.Title = "Cast Screen";
            _viewModel = pagesModel.CastScreenPageModel;
            // Both the section state and the cast object come from the pages model. The page reads
            // and writes them but does not create them.
            _castBlindsDisplay = pagesModel.CastBlindsDisplay;

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;
            // The loading message stays until OnFirstAppearanceBackgroundThread has added both
            // sections and then removes it.
            AddLoadingMessage(_pageLayout);

            ContentView = _pageLayout;
        }

        //============================================================================================================
        protected override void InitButtonBarButtons()
        {
            // On Windows a button is added only for each dialog the platform reports it can open,
            // so neither button may appear. Other platforms keep the base class's button bar.
            if (XPlatform.IsWindows)
            {
                ButtonBar.AddEmptySpace();
                if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.WifiSettings))
                {
                    ButtonBar.AddButton(XLang.OsName + "\nWi-Fi Settings", OpenWifiSettings);
                }
                if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.CastSettings))
                {
                    ButtonBar.AddButton(XLang.OsName + "\nCast Settings", OpenSystemCastSettings);
                }
            }
            else
            {
                base.InitButtonBarButtons();
            }
        }

        //============================================================================================================
        protected override void OnFirstAppearanceBackgroundThread()
        {
            // Each builder adds its own section to _pageLayout, so the order of these calls sets
            // the order on the page. The loading message is removed only after both have run.
            AddSection(_pageLayout, AddAndroidHelperSection);
            AddSection(_pageLayout, AddCastBlindsDisplaySection);

            RemoveLoadingMessage(_pageLayout);
        }

        //============================================================================================================
        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        //============================================================================================================
        private void AddAndroidHelperSection()
        {
            // The helper returns the panel and hands back its inner layout through the out
            // parameter. Binding Expanded to the view model keeps the expanded state in the model.
            var section = NewExpandablePanelView($"Connect to Remote Display", out var itemsLayout);
            section.BindToSource("Expanded", _viewModel,
                nameof(_viewModel.CastDeviceScreenSectionExpanded));

            itemsLayout.Padding = new XThickness(0, 9, 0, 18);
            itemsLayout.DefaultCellAlignment = XContentAlignment.TopLeft;

            var instructionsIntro = "Use the Android Cast facility to show this device's screen on a " +
                                    "Chromecast or Miracast device as follows:";

            itemsLayout.Add(InstructionText(instructionsIntro, true));

            var instructions = new XTableLayoutView();
            instructions.WidthFillParent = true;
            instructions.Margins = new XThickness(6, 0, 0, 0);
            // The three columns hold the step number, the instruction text, and an optional
            // button.
            instructions.ColumnCount = 3;
            instructions.SetColumnWidths(-1, -2, -1);
            // The button builders return null when the platform cannot open that dialog. In that
            // case NewInstructionRow lets the instruction text span the button column as well.
            NewInstructionRow(instructions, "1)",
                "Turn on Wi-Fi using Android's Wi-Fi Settings screen.",
                NewWifiSettingsButton()
            );
            NewInstructionRow(instructions, "2)",
                "Open Android's Cast Settings screen.",
                NewCastSettingsButton()
            );
            // Steps without an action pass null, so their text spans columns 1 and 2.
            NewInstructionRow(instructions, "3)",
                "If the three-dot menu icon is present, tap it and ensure \"Enable wireless display\" is ticked.",
                null
            );
            NewInstructionRow(instructions, "4)",
                "Wait for Android to find available devices.",
                null
            );
            NewInstructionRow(instructions, "5)",
                "Tap a device name to connect to it.",
                null
            );
            itemsLayout.Add(instructions);
            _pageLayout.Add(section);
            return;
        }

        //============================================================================================================
        private XView NewWifiSettingsButton()
        {
            return NewButton("Wi-Fi Settings", SystemDialog.WifiSettings);
        }

        //============================================================================================================
        private XView NewCastSettingsButton()
        {
            return NewButton("Cast Settings", SystemDialog.CastSettings);
        }

        //============================================================================================================
        private XView NewButton(string text, SystemDialog systemDialog)
        {
            // The result stays null when the platform cannot open the dialog, and callers treat
            // null as no button.
            XCustomButton button = null;
            if (XPlatform.Native.SupportsOpenSystemDialog(systemDialog))
            {
                button = new XCustomButton(text, () =>
                {
                    XPlatform.Native.OpenSystemDialog(systemDialog);
                });
                // The icon depends on the platform. On any platform other than Android or Windows,
                // the button has no image.
                if (XPlatform.IsAndroid)
                {
                    button.Image = XBitmap.FromResource(GetType().Assembly, "ic_android_black_36dp.png");
                }
                else if (XPlatform.IsWindows)
                {
                    button.Image = XBitmap.FromResource(GetType().Assembly, "windows.png");
                }
                button.ImageAlignment = XContentAlignment.MiddleLeft;
                button.WidthFillParent = true;
                button.Margins = new XThickness(6, 0);
            }
            return button;
        }

        //============================================================================================================
        private void OpenWifiSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.WifiSettings);
        }

        //============================================================================================================
        private void OpenSystemCastSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.CastSettings);
        }

        //============================================================================================================
        private void AddCastBlindsDisplaySection()
        {
            var section = NewExpandablePanelView($"Cast Blinds Display",
                out var itemsLayout, AppSubscriptionLevel.Pro1);
            section.BindToSource("Expanded", _viewModel,
                nameof(_viewModel.CastBlindsDisplaySectionExpanded));

            itemsLayout.DefaultCellAlignment = XContentAlignment.TopLeft;

            _txtStatus = new XTextView();
            _txtStatus.MarginsAll = 9;

            // The checkbox binds to EnableCastBlindsDisplay and the selector to ShrinkDisplaySize,
            // so changes go straight to the shared cast object.
            _chkCastOnlyBlindsDisplay = Theme2.CheckboxHeading("Cast only the Blinds Display",
                _castBlindsDisplay, nameof(_castBlindsDisplay.EnableCastBlindsDisplay));
            _btnReconnect = new XCustomButton("Reconnect");
            // The shrink size can be set only to the values 0 through 5.
            var numericShrink = Theme2.NumericUpDownInt(new int[] { 0, 1, 2, 3, 4, 5 },
                _castBlindsDisplay, nameof(_castBlindsDisplay.ShrinkDisplaySize));
            // The handler calls the local Reconnect function declared further down. C# allows a
            // local function to be used before its declaration.
            _btnReconnect.Click += async (s, e) => await Reconnect();

            var layout = new XTableLayoutView();
            layout.SetCellView(0, 0, new XTextView("Shrink display size:"), XContentAlignment.MiddleLeft);
            layout.SetCellView(0, 1, numericShrink);

            itemsLayout.Add(_txtStatus);
            itemsLayout.Add(_chkCastOnlyBlindsDisplay);
            itemsLayout.Add(_btnReconnect);
            itemsLayout.Add(layout);
            // The 36-unit left margin indents the Reconnect button and the shrink row under the
            // checkbox.
            _btnReconnect.Margins = _btnReconnect.Margins.WithLeftSetTo(36);
            layout.Margins = layout.Margins.WithLeftSetTo(36);

            itemsLayout.Add(Theme2.HeadingDivider("Limitations"));
            itemsLayout.Add(SmallTextView(
                "This feature depends on the Casting support provided by your device. Certain combinations of " +
                "Android version and device manufacturer may have the following limitations:"));
            itemsLayout.Add(SmallTextView(
                "* On some devices, the Blinds Display will only Cast when the app is in the foreground."));
            itemsLayout.Add(SmallTextView(
                "* You may have to disable Android's Lock Screen to keep Casting the Blinds Display " +
                "when the screen is off."));

            // Returns themed text at 90% of its default font size, used for the limitations notes.
            XTextView SmallTextView(string text)
            {
                var textView = Theme2.Text(text);
                textView.FontSize *= 0.9f;
                return textView;
            }

            itemsLayout.Add(Theme2.EndOfPageBorder());

            // The button is disabled and relabelled, then waits 500 ms before awaiting the
            // reconnect. Afterwards only the text is restored directly. Its enabled state comes
            // from UpdateViewState, so it is re-enabled only if the conditions there still hold.
            async Task Reconnect()
            {
                _btnReconnect.Enabled = false;
                _btnReconnect.Text = "Reconnecting...";
                await Task.Delay(500);
                await _castBlindsDisplay.Reconnect();
                _btnReconnect.Text = "Reconnect";
                UpdateViewState();
            }

            void UpdateViewState()
            {
                // Enable rules: the checkbox needs the feature and a connection. Reconnect also
                // needs cast-only to be on. The shrink selector follows the checkbox. For example,
                // with the feature granted and a connection but cast-only off, the checkbox and
                // shrink selector are enabled and Reconnect is disabled.
                _txtStatus.Text = "Status: " + _castBlindsDisplay.ConnectionStatus;
                _chkCastOnlyBlindsDisplay.Enabled = AppConfig.UserHasFeatureCastBlindsDisplay && _castBlindsDisplay.IsConnected;
                _btnReconnect.Enabled = AppConfig.UserHasFeatureCastBlindsDisplay
                    && _castBlindsDisplay.IsConnected
                    && _castBlindsDisplay.EnableCastBlindsDisplay;
                numericShrink.Enabled = AppConfig.UserHasFeatureCastBlindsDisplay
                    && _chkCastOnlyBlindsDisplay.Enabled;
            }

            // Every change to the subscription level and every property change on the cast object
            // re-runs UpdateViewState.
            AppConfig.SubscriptionLevel.Changed += UpdateViewState;
            _castBlindsDisplay.PropertyChanged += (s, e) => UpdateViewState();

            // This first call sets the status text and enabled states before any change event
            // arrives.
            UpdateViewState();

            _pageLayout.Add(section);
        }

        //============================================================================================================
        private static XTextView InstructionText(string text = "", bool isIntroText = false)
        {
            // All instruction text is dim gray. Intro text gets wider padding on the left, right
            // and bottom than numbered rows.
            var textView = Theme2.Text(text);
            textView.ForeColor = System.Drawing.Color.DimGray;
            if (isIntroText)
            {
                textView.Padding = new XThickness(6, 3, 12, 6);
            }
            else
            {
                textView.Padding = new XThickness(0, 3, 0, 0);
            }
            return textView;
        }

        //============================================================================================================
        #region Helper methods ================================================================================
        private static void NewInstructionRow(XTableLayoutView layout, string number, string instruction,
            XView button = null)
        {
            // Using the current RowCount as the row index makes each call append a row below the
            // existing ones.
            int row = layout.RowCount;
            layout.SetCellView(row, 0, InstructionText(number));
            layout.SetCellView(row, 1, InstructionText(instruction));
            if(button != null)
            {
                layout.SetCellView(row, 2, button);
                layout.SetCellAlignment(row, 2, XContentAlignment.MiddleCenter);
            }
            else
            {
                // Without a button, the instruction cell spans two columns and fills the empty
                // button column.
                layout.SetColSpan(row, 1, 2);
            }
        }
        #endregion
    }
}
