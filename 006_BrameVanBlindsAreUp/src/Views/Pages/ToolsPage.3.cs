/*
 * Builds the Tools page as a vertically scrolling list of expandable sections, each holding a grid
 * of tool buttons. The constructor only shows a loading message. The first-appearance override
 * adds every section in a fixed order, with some sections gated by feature flags, and then removes
 * the message. Each section goes through an AddExpandableToolSection overload. It fills a
 * two-column table via AddToolButtons and ties the panel's expanded state to a named BlindsModel
 * property. It can also enable the buttons by subscription level. The network section instead
 * rewires its enabled and visible states through a local BindUI handler whenever the subscription
 * or the server and connection properties change.
 */
using System.Collections.Generic;
using XLib.Views;
using XLib.Native;
using static XLib.App;
using static XLib.XPlatform;
using static XLib.XResources;
using static XLib.XLog;
using static XLib.XThread;
using static BrameVan.BlindsAreUp.App;
using static BrameVan.BlindsAreUp.AppResources;
using static BrameVan.BlindsAreUp.ViewModels.XPageViewType;
using XLib;
using BrameVan.BlindsAreUp.ViewModels;
using XPokerRef.Models;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public class ToolsPage : BaseNavPage
    {
        /// <summary>
        /// Creates the shared _pageLayout that every Add* method appends to, so it must exist
        /// before the first-appearance override runs; until then the page shows only the loading
        /// message.
        /// </summary>
        public ToolsPage(XPagesViewModel controlsViewModel)
            : base("ToolsNavPage", controlsViewModel)
        {
            Padding = new XThickness(0, 0, 0, 0);
            BackColor = Theme.ControlsScreenBackColor;

            Title = "Tools";

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;
            AddLoadingMessage(_pageLayout);
            ContentView = _pageLayout;
        }

        /// <summary>
        /// The order of these calls is the order the sections appear on the page. The loading
        /// message is removed only after all sections have been added.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddReferenceTools);
            AddSection(_pageLayout, AddHelperTools);
            // The network section depends on the web server flag, which AddNetworkTools asserts
            // again.
            if (EnableWebServerFeature) AddSection(_pageLayout, AddNetworkTools);
            AddSection(_pageLayout, AddImportExportTools);
            AddSection(_pageLayout, AddSystemShortcuts);
            if (EnablePokerStrategyTools) AddSection(_pageLayout, AddPokerStrategyTools);
            RemoveLoadingMessage(_pageLayout);
        }

        /// <summary>
        /// Adds two sections, one to host a tournament server and one to connect to a server as
        /// remote control or display. The two are treated as mutually exclusive, so it uses the out
        /// overload to get each subtitle view and toggles subtitles and buttons itself instead of
        /// relying on subscription auto-disable.
        /// </summary>
        private void AddNetworkTools()
        {
            // When Assert yields false, no network section is added.
            if (!Assert(EnableWebServerFeature)) return;

            var btnServer = NewToolButton2("Tournament\nServer", TourneyServer, "TourneyServer.png");
            var btnRemoteControl = NewToolButton2("Remote\nControl", RemoteControl, "RemoteControl.png");
            var btnRemoteDisplay = NewToolButton2("Remote\nDisplay", RemoteDisplay, "RemoteDisplay.png");
            // The server section's subtitle is shown only while a remote connection is active,
            // which explains why the server button is disabled.
            var serverExpandableView = AddExpandableToolSection(_pageLayout, "Tournament Server", AppSubscriptionLevel.None,
                "ServerToolsSectionExpanded", new[] { btnServer }, "Server not available when Remote Connection is active",
                out var subTitleViewServer);
            AddExpandableToolSection(_pageLayout, "Connect to Server", AppSubscriptionLevel.NoAds,
                "ClientToolsSectionExpanded", new[] { btnRemoteControl, btnRemoteDisplay }, "Remote Connections not available when Server is Running",
                out var subTitleViewRemoteConnection);

            var serverModel = ControlsViewModel.TourneyServerModel;

            // Recomputes the whole network section from current state. The summary shows the
            // status string only while the server runs. For example, when connected as remote
            // display, the server subtitle shows, btnServer is disabled and btnRemoteControl is
            // disabled, and btnRemoteDisplay stays enabled if the user has that feature.
            void BindUI()
            {
                serverExpandableView.SummaryText = serverModel.IsRunning ? serverModel.ServerStatusString : "";
                var isRemoteConnectionActive = BlindsModel.IsConnectedAsRemoteControl || BlindsModel.IsConnectedAsRemoteDisplay;
                subTitleViewServer.Visible = isRemoteConnectionActive;
                subTitleViewRemoteConnection.Visible = UserHasFeatureServerRemoteControl && serverModel.IsRunning; // no sense showing for Remote Display subs
                // In debug builds the enabled states are left as created, so every network button
                // stays usable whatever the connection state.
                if (IsDebug) return;
                btnServer.Enabled = !isRemoteConnectionActive;
                // A running server disables both client buttons, and each client mode also
                // disables the other, so only one role can be started at a time.
                btnRemoteControl.Enabled = UserHasFeatureServerRemoteControl &&  !serverModel.IsRunning && !BlindsModel.IsConnectedAsRemoteDisplay;
                btnRemoteDisplay.Enabled = UserHasFeatureServerRemoteDisplay && !serverModel.IsRunning && !BlindsModel.IsConnectedAsRemoteControl;
            }

            // Any change in subscription, server status or the three BlindsModel flags reruns
            // BindUI. The direct call afterwards applies the initial state.
            SubscriptionLevel.Changed += BindUI;
            serverModel.Bind(nameof(serverModel.ServerStatusString), BindUI);
            BlindsModel.Bind(nameof(BlindsModel.IsServerRunning), BindUI);
            BlindsModel.Bind(nameof(BlindsModel.IsConnectedAsRemoteControl), BindUI);
            BlindsModel.Bind(nameof(BlindsModel.IsConnectedAsRemoteDisplay), BindUI);
            BindUI();
        }

        private void AddReferenceTools()
        {
            AddExpandableToolSection(_pageLayout, "Reference", AppSubscriptionLevel.None, "ReferenceToolsSectionExpanded",
                new[]
                {
                    NewToolButton2("Poker\nDictionary", PokerDictionary, typeof(XPokerTerm).Assembly, "PokerDictionaryIcon04-Black-128.png"),
                    NewToolButton2("Poker\nQuotations", PokerQuotes, "ic_format_quote_black_36dp.png"),
                },
                autoDisablePanel: true);
        }

        private void AddHelperTools()
        {
            // With the cast feature the button casts directly; otherwise it opens a help screen.
            // Both use the same icon.
            XView btnScreenCastHelp = EnableCastFeature ? NewToolButton2("Cast Screen", CastBlindsDisplay, "Images.ic_cast_black_36dp.png") : NewToolButton2("Screen Cast\nHelper", CastHelp, "Images.ic_cast_black_36dp.png");
            AddExpandableToolSection(_pageLayout, "Helpers", AppSubscriptionLevel.None, "SystemToolsSectionExpanded",
                new[]
                {
                    btnScreenCastHelp
                },
                autoDisablePanel: true);
        }

        private void AddImportExportTools()
        {
            AddExpandableToolSection(_pageLayout, "Import/Export", AppSubscriptionLevel.NoAds, "ImportExportToolsSectionExpanded",
                new[]
                {
                    NewToolButton2("Import", Import, "Import.png"),
                    NewToolButton2("Export", Export, "Export.png"),
                },
                autoDisablePanel: true);
        }

        private void AddPokerStrategyTools()
        {
            if (!Assert(EnablePokerStrategyTools)) return;
            AddExpandableToolSection(_pageLayout, "Poker Strategy", AppSubscriptionLevel.None, "PokerStrategyToolsSectionExpanded",
                new[]
                {
                    NewToolButton2("Starting Hands\nHeatmap", StartingHandsHeatmap),
                },
                autoDisablePanel: true);
        }

        private void AddSystemShortcuts()
        {
            // Only dialogs the current platform reports as supported get a button, so the list may
            // be empty.
            var buttons = new List<XView>();
            if (Native.SupportsOpenSystemDialog(SystemDialog.Display))    buttons.Add(NewSystemShortcutButton("Display Settings", SystemDialog.Display));
            if (Native.SupportsOpenSystemDialog(SystemDialog.Wifi))       buttons.Add(NewSystemShortcutButton("Wi-Fi Settings",   SystemDialog.Wifi));
            if (Native.SupportsOpenSystemDialog(SystemDialog.Sound))      buttons.Add(NewSystemShortcutButton("Sound Settings",   SystemDialog.Sound));
            if (Native.SupportsOpenSystemDialog(SystemDialog.Cast))       buttons.Add(NewSystemShortcutButton("Cast Settings",    SystemDialog.Cast));
            if (Native.SupportsOpenSystemDialog(SystemDialog.Speech))     buttons.Add(NewSystemShortcutButton("Speech Settings",  SystemDialog.Speech));
            if (Native.SupportsOpenSystemDialog(SystemDialog.DeviceInfo)) buttons.Add(NewSystemShortcutButton("About Device",    SystemDialog.DeviceInfo));
            // With no supported dialogs the whole section is omitted. The title and subtitle
            // switch between Android and Windows wording.
            if (buttons.Count > 0)
                AddExpandableToolSection(_pageLayout, IsAndroid ? "Android Device Settings" : "Windows System Settings", AppSubscriptionLevel.None, "SystemShortcutsSectionExpanded",
                    buttons.ToArray(), IsAndroid ? "Quick access to Android Settings on your device" : "Quick access to Windows Settings screens",
                    autoDisablePanel: true);
        }



        /// <summary>
        /// General overload. Besides building the panel, it enables or disables every view in the
        /// table by subscription level when autoDisablePanel is set and a level above None is
        /// required. Sections at level None are never gated.
        /// </summary>
        private XExpandablePanelView AddExpandableToolSection(XLayoutView parentLayout, string title, AppSubscriptionLevel appSubscriptionLevel,
            string blindsModelExpandedPropertyName, XView[] buttons, string subTitle = null, bool autoDisablePanel = true)
        {
            var expandableView = NewExpandablePanelView(title, out var panelTable, appSubscriptionLevel);
            AddToolButtons(panelTable, buttons, subTitle);
            // A null property name leaves the expanded state unbound to BlindsModel.
            if (blindsModelExpandedPropertyName != null) expandableView.BindToSource("Expanded", BlindsModel, blindsModelExpandedPropertyName);
            if (autoDisablePanel && appSubscriptionLevel != AppSubscriptionLevel.None)
            {
                void OnAppSubscriptionLevelChanged(AppSubscriptionLevel subsLevel)
                {
                    // Enables views when the current level is at or above the section's level. The
                    // check compares enum values, so it depends on the declared order of
                    // AppSubscriptionLevel. For example, Import/Export requires NoAds and is
                    // disabled while the level is None.
                    panelTable.SetPropertyAllViews(nameof(XView.Enabled), SubscriptionLevel.Value >= subsLevel);
                }
                // The lambda captures this section's required level. The immediate call sets the
                // state before the first change event.
                SubscriptionLevel.Changed += () => OnAppSubscriptionLevelChanged(appSubscriptionLevel);
                OnAppSubscriptionLevelChanged(appSubscriptionLevel);
            }
            parentLayout.Add(expandableView);
            return expandableView;
        }

        /// <summary>
        /// Overload used when the caller needs the subtitle view. It applies no subscription
        /// gating, so the caller must handle enabling.
        /// </summary>
        private XExpandablePanelView AddExpandableToolSection(XLayoutView parentLayout, string title, AppSubscriptionLevel appSubscriptionLevel,
            string blindsModelExpandedPropertyName, XView[] buttons, string subTitle, out XView subTitleView)
        {
            var expandableView = NewExpandablePanelView(title, out var panelTable, appSubscriptionLevel);
            subTitleView = AddToolButtons(panelTable, buttons, subTitle);
            if (blindsModelExpandedPropertyName != null) expandableView.BindToSource("Expanded", BlindsModel, blindsModelExpandedPropertyName);
            parentLayout.Add(expandableView);
            return expandableView;
        }

        /// <summary>
        /// Lays out a two-column, equal-width table. When subTitle is non-empty, it sits in cell
        /// (0,0) spanning both columns, ahead of the buttons. Returns that subtitle view, or null
        /// when subTitle is null or empty.
        /// </summary>
        private XView AddToolButtons(XTableLayoutView tableLayout, XView[] buttons, string subTitle = null)
        {
            tableLayout.WidthFillParent = true;
            tableLayout.ColumnCount = 2;
            tableLayout.SetColumnWidths(1f, 1f);
            tableLayout.BackColor = Theme.ControlsScreenBackColor;

            XTextView2 subTitleView = null;
            if (!string.IsNullOrEmpty(subTitle))
            {
                subTitleView = new XTextView2(subTitle);
                subTitleView.Padding = new XThickness(6, 3);
                // Caps auto-sizing at the view's starting font size.
                subTitleView.AutoSizeMaxFontSize = subTitleView.FontSize;
                subTitleView.AutoSize = true;
                subTitleView.WidthFillParent = true;
                subTitleView.TextAlign = XContentAlignment.MiddleCenter;
                subTitleView.ForeColor = Theme.LightBorderColor;
                tableLayout.SetCellView(0, 0, subTitleView);
                tableLayout.SetColSpan(0, 0, 2);
            }

            // Null entries in buttons are skipped rather than added.
            foreach (var button in buttons)
                if (button != null) tableLayout.Add(button);

            return subTitleView;
        }

    }
}
