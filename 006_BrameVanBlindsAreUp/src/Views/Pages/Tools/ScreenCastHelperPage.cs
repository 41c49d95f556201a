/*
 * Explains how to cast this device's screen using the operating system's own casting facilities.
 * On Android it shows an intro and a numbered step table, with buttons to open the Wi-Fi or Cast
 * settings only where the platform reports it can open that dialog. On Windows a single
 * instruction appears and the same dialog shortcuts go into the button bar instead. Other
 * platforms keep the base button bar and get no text added to the table.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class ScreenCastHelperPage : XPageBaseView
    {
	    public ScreenCastHelperPage(XPagesViewModel controlsViewModel) : base("ScreenCastHelperPage", controlsViewModel)
        {
		    Title = "Screen Cast Helper";

		    // Pop the display into a scroll view in case of tiny screens
		    XLinearLayoutView pageLayout = new XLinearLayoutView();
		    pageLayout.VerticalScrolling = true;
            AddSystemCastSettingsSection(pageLayout);

		    ContentView = pageLayout;
	    }

		protected override void InitButtonBarButtons()
		{
			// On Windows each shortcut is added only if the platform can open that dialog. The
			// label puts the OS name on a line above the dialog name.
			if (XPlatform.IsWindows)
			{
				ButtonBar.AddEmptySpace();
				if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.WifiSettings))
				    ButtonBar.AddButton($"{XLang.OsName}\nWi-Fi Settings", OpenWifiSettings);
				if (XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.CastSettings))
					ButtonBar.AddButton($"{XLang.OsName}\nCast Settings", OpenSystemCastSettings);
			}
			else
			{
				base.InitButtonBarButtons();
			}
		}

        private void AddSystemCastSettingsSection(XLinearLayoutView layout)
	    {
            // This local helper makes dim grey text, and only the intro paragraph gets extra
            // padding.
            XTextView NewTextView(string text, bool isIntro)
            {
                XTextView textView = new XTextView(text);
                textView.ForeColor = Color.DimGray;
                if (isIntro)
                    textView.Padding = new XThickness(12, 6, 12, 0);
                return textView;
            }

		    XTableLayoutView table = NewPanelTable(true, true);

            // RowCount is read before any cell is set, so each call writes its cells into a new
            // row after the ones already present.
            void AddRow(string text1, string text2, string buttonText, Action buttonAction)
            {
                int rowIndex = table.RowCount;
                table.SetCellView(rowIndex, 0, NewTextView(text1, false));
                table.SetCellView(rowIndex, 1, NewTextView(text2, false));
                // A button needs both a label and an action. Steps 3 to 5 pass neither, and steps
                // 1 and 2 pass a null action when the dialog is unsupported, so those rows get the
                // wider text cell instead.
                if (buttonText != null && buttonAction != null)
                {
                    XCustomButton button = new XCustomButton(buttonText, buttonAction);
                    table.SetCellView(rowIndex, 2, button);
                }
                else
                {
                    // With ColumnCount set to 3 on Android, this span covers the text and button
                    // columns.
                    table.SetColSpan(rowIndex, 1, 2);
                }
            }

            // Suppress the default table top padding so that there's no padding between the instructions and the rest of the dialog's contents
            table.Padding = table.Padding.WithTopSetTo(0);
            
            if (XPlatform.IsAndroid)
            {
                string cs_001 = "Although this app does not have in-built support for casting the blinds display to another device, you can use the Android Cast facility to show this device's screen on a Chromecast or Miracast device as follows:";
                layout.Add(NewTextView(cs_001, true));

                string cs_002 = "Turn on Wi-Fi using Android's Wi-Fi Settings screen.";
                string cs_003 = "Open Android's Cast Settings screen.";
                string cs_004 = "If the three-dot menu icon is present, tap it and ensure \"Enable wireless display\" is ticked.";
                string cs_005 = "Wait for Android to find available devices.";
                string cs_006 = "Tap a device name to connect to it.";

                // The column count is set before any AddRow call, so the two-column span starting
                // at column 1 fits within the three columns.
                table.ColumnCount = 3;
                table.SetColumnWidths(-1, -2, -1);
                // The conditional yields either the method as an Action or null, and a null action
                // drops the button for this step.
                AddRow("1)", cs_002, "Wi-Fi Settings", XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.WifiSettings) ? OpenWifiSettings : null);
                AddRow("2)", cs_003, "Cast Settings", XPlatform.Native.SupportsOpenSystemDialog(SystemDialog.CastSettings) ? OpenSystemCastSettings : null);
                AddRow("3)", cs_004, null, null);
                AddRow("4)", cs_005, null, null);
                AddRow("5)", cs_006, null, null);
            }
            else if (XPlatform.IsWindows)
            {
                string cs_001 = "To use Windows' built-in Screen Cast facility, go to the \"Connect to a wireless display\" dialog within System Settings.";
                // Windows uses only cell (0,0) because its dialog shortcuts are in the button bar.
                table.SetCellView(0, 0, NewTextView(cs_001, false));
            }

            // The table is added last, so on Android it sits below the intro paragraph.
            layout.Add(table);
        }

        /// <summary>
        /// This wrapper is used as an Action by both the Windows button bar and the Android step
        /// row.
        /// </summary>
        private void OpenWifiSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.WifiSettings);
        }

        private void OpenSystemCastSettings()
        {
            XPlatform.Native.OpenSystemDialog(SystemDialog.CastSettings);
        }
    }
