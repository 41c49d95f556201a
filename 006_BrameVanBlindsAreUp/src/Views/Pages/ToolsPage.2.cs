/*
 * Builds the Tools page as a scrolling linear layout of expandable panels of tool buttons. The
 * panels are added in a fixed order when the page first appears, and the loading message is then
 * removed. The network and poker strategy panels are added only when their AppConfig flags are on.
 * Each panel's Expanded state is bound to a named BlindsModel property. Panels that need a
 * subscription level above None have their buttons enabled or disabled as
 * AppConfig.SubscriptionLevel changes, and the network panels also enable server and client
 * buttons against each other by connection state.
 */
using System.Reflection;
using System.Collections.Generic;

using XLib;
using XLib.App;
using XLib.CrossPlatform;
using XLib.Drawing;
using XLib.Native;
using XLib.Synchronization;
using XLib.Views;

using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages
{
public class ToolsPage : BaseNavPage
    {
    /// <summary>
    /// Padding is cleared and the controls background colour is applied. Only the loading message
    /// is added here; every panel is built later, in OnFirstAppearanceBackgroundThread.
    /// </summary>
    public ToolsPage (XPagesViewModel controlsViewModel) : base ("ToolsNavPage", controlsViewModel)
        {
        Padding = new XThickness (0, 0, 0, 0);
        BackColor = Theme.ControlsScreenBackColor;

        Title = "Tools";

        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;
        
		AddLoadingMessage (_pageLayout);
        
        ContentView = _pageLayout;
        }

    protected override void OnFirstAppearanceBackgroundThread()
        {
        // Panels appear in the order of these AddSection calls. The network and strategy builders
        // also check their flags with XLog.Assert and return early if it fails.
        AddSection (_pageLayout, AddReferenceTools);
        AddSection (_pageLayout, AddImportExportTools);
        AddSection (_pageLayout, AddImportExportPlayerDatabaseTools);
        AddSection (_pageLayout, AddGameManagementTools);
        AddSection (_pageLayout, AddCastTool);
        
        //
        // Network Related Tools - Tournament Server, Remote Control, and Remote Display
        //
        if (AppConfig.EnableWebServerFeature)
            {
            AddSection (_pageLayout, AddNetworkTools);
            }
            
        AddSection (_pageLayout, AddSystemShortcuts);

        if (AppConfig.EnablePokerStrategyTools)
            {
            AddSection (_pageLayout, AddPokerStrategyTools);
            }

        // The loading message is removed only after every AddSection call has returned.
        RemoveLoadingMessage (_pageLayout);
        }
    
    #region Tool Arrays
    
    private void AddGameManagementTools()
        {
        // Uses subscription level None, so AddExpandableToolSection skips its subscription-based
        // enabling for this panel.
        AddExpandableToolSection (_pageLayout,
            title: "Game Management",
            
            buttons: new XView[]
                {
                NewToolButton2 ("Game\nHistory", XPageViewType.GameHistory, "GameHistory.png"),
                },
        
            appSubscriptionLevel: AppSubscriptionLevel.None,
            blindsModelExpandedPropertyName: "GameManagementToolsSectionExpanded");
        }
        
    private void AddNetworkTools()
        {
        // Returns early if XLog.Assert fails on the flag, so no network panel is built when the
        // feature is off.
        if (!XLog.Assert (AppConfig.EnableWebServerFeature))
            return;
            
        var btnServer = NewToolButton2 ("Tournament\nServer", XPageViewType.TourneyServer, "TourneyServer.png");
        var btnRemoteControl = NewToolButton2 ("Remote\nControl", XPageViewType.RemoteControl, "RemoteControl.png");
        var btnRemoteDisplay = NewToolButton2 ("Remote\nDisplay", XPageViewType.RemoteDisplay, "RemoteDisplay.png");

        XView subTitleViewServer;
        // Both panels use the overload that hands back the subtitle view so it can be shown or
        // hidden below. That overload applies no subscription-level enabling, so even the NoAds
        // client panel's buttons are governed only by UpdateNetworkToolBasedOnConnectionState.
        var serverExpandableView = AddExpandableToolSection (_pageLayout,
            title: "Tournament Server",
            
            buttons: new XView[]
                {
                btnServer,
                },
        
            subTitle: "Server not available when Remote Connection is active",
            subTitleView: out subTitleViewServer,
            appSubscriptionLevel: AppSubscriptionLevel.None,
            blindsModelExpandedPropertyName: "ServerToolsSectionExpanded");
        
        XView subTitleViewRemoteConnection;
        AddExpandableToolSection (_pageLayout,
            title: "Connect to Server",
            
            buttons: new XView[]
                {
                btnRemoteControl,
                btnRemoteDisplay,
                },
        
            subTitle: "Remote Connections not available when Server is Running",
            subTitleView: out subTitleViewRemoteConnection,
            appSubscriptionLevel: AppSubscriptionLevel.NoAds,
            blindsModelExpandedPropertyName: "ClientToolsSectionExpanded");
            
        //
        // Enable/Disable Buttons based on App Connection State
        //
        var serverModel = ControlsViewModel.TourneyServerModel;
        
        // A local function shared by every subscription below. It reads live state on each call,
        // so the order of the triggering events does not matter. For example, while connected as
        // remote display, the server subtitle shows and btnServer is disabled. btnRemoteControl is
        // also disabled, and btnRemoteDisplay stays enabled only if the user has that feature and
        // the server is not running.
        void UpdateNetworkToolBasedOnConnectionState()
            {
            //
            // Show Server Status in Server Expandable Section Title
            //
            serverExpandableView.SummaryText = serverModel.IsRunning ? serverModel.ServerStatusString : "";
            
            //
            // Enable Server Only when Client not active
            // Enable Client Only when Server not active
            //
            var clientConnectionIsEnabled = BlindsModel.IsConnectedAsRemoteControl || BlindsModel.IsConnectedAsRemoteDisplay;
            subTitleViewServer.Visible = clientConnectionIsEnabled;

            // The client subtitle shows only when the user has the remote control feature and the
            // server is running.
            subTitleViewRemoteConnection.Visible = AppConfig.UserHasFeatureServerRemoteControl && serverModel.IsRunning;
            
            // When XLog.IsDebug is true, the method stops here, so the subtitles still update but
            // every button keeps its current Enabled state.
            if (XLog.IsDebug)
                return;
            
            btnServer.Enabled = !clientConnectionIsEnabled;
                //  Enabled if No Client Connection...
            
            btnRemoteControl.Enabled = AppConfig.UserHasFeatureServerRemoteControl && !serverModel.IsRunning && !BlindsModel.IsConnectedAsRemoteDisplay;
                //  Enabled if Server not Running...

			btnRemoteDisplay.Enabled = AppConfig.UserHasFeatureServerRemoteDisplay && !serverModel.IsRunning && !BlindsModel.IsConnectedAsRemoteControl;
                //  Enabled if Server not Running...
            }
        
        // The handler is attached to the subscription level and to four bound properties, each
        // with executeNow: false. The direct call after them applies the initial state. A new
        // subscription-level handler is added each time this method runs.
        AppConfig.SubscriptionLevel.Changed += UpdateNetworkToolBasedOnConnectionState;
        serverModel.Bind ("ServerStatusString", UpdateNetworkToolBasedOnConnectionState, executeNow: false);
        BlindsModel.Bind ("IsServerRunning", UpdateNetworkToolBasedOnConnectionState, executeNow: false);
        BlindsModel.Bind ("IsConnectedAsRemoteControl", UpdateNetworkToolBasedOnConnectionState, executeNow: false);
        BlindsModel.Bind ("IsConnectedAsRemoteDisplay", UpdateNetworkToolBasedOnConnectionState, executeNow: false);
        UpdateNetworkToolBasedOnConnectionState();
        }
        
    private void AddReferenceTools()
        {
        AddExpandableToolSection (_pageLayout,
            title: "Reference",
            
            buttons: new XView[]
                {
                NewToolButton2 ("Poker\nDictionary", XPageViewType.PokerDictionary, typeof(XPokerRef.Models.XPokerTerm).GetTypeInfo().Assembly, "PokerDictionaryIcon04-Black-128.png"),
                NewToolButton2 ("Poker\nQuotations", XPageViewType.PokerQuotes, "ic_format_quote_black_36dp.png"),
                },
                
            appSubscriptionLevel: AppSubscriptionLevel.None,
            blindsModelExpandedPropertyName: "ReferenceToolsSectionExpanded");
        }
        
    private void AddCastTool()
        {
        AddExpandableToolSection (_pageLayout,
            title: "Screen Casting",
            
            buttons: new XView[]
                {
                NewToolButton2 ("Cast Screen", XPageViewType.CastBlindsDisplay, "Images.ic_cast_black_36dp.png"),
                },

            appSubscriptionLevel: AppSubscriptionLevel.None,
            blindsModelExpandedPropertyName: "SystemToolsSectionExpanded");
        }
        
    private void AddImportExportTools()
        {
        // Level NoAds with autoDisablePanel left at its default of true, so these buttons are
        // disabled while AppConfig.SubscriptionLevel.Value compares below NoAds.
        AddExpandableToolSection (_pageLayout,
            title: "Tourney Settings",
            
            buttons: new XView[]
                {
                NewToolButton2 ("Import\nSettings", XPageViewType.Import, "Import.png"),
                NewToolButton2 ("Export\nSettings", XPageViewType.Export, "Export.png"),
                },
                
            appSubscriptionLevel: AppSubscriptionLevel.NoAds,
            blindsModelExpandedPropertyName: "ImportExportToolsSectionExpanded");
        }
    
    private void AddImportExportPlayerDatabaseTools()
        {
        AddExpandableToolSection (_pageLayout,
            title: "Player Database",
            
            buttons: new XView[]
                {
                NewToolButton2 ("Import\nPlayer Database", XPageViewType.ImportPlayerDatabase, "ImportPlayerDatabase.png"),
                NewToolButton2 ("Export\nPlayer Database", XPageViewType.ExportPlayerDatabase, "ExportPlayerDatabase.png"),
                },
        
            appSubscriptionLevel: AppSubscriptionLevel.NoAds,
            blindsModelExpandedPropertyName: "ImportExportPlayerDatabaseToolsSectionExpanded");
        }
        
    private void AddPokerStrategyTools()
        {
        // Returns early if XLog.Assert fails on the flag, repeating the check made in
        // OnFirstAppearanceBackgroundThread.
        if (!XLog.Assert (AppConfig.EnablePokerStrategyTools))
            return;

        AddExpandableToolSection (_pageLayout,
            title: "Poker Strategy",
            
            buttons: new XView[]
                {
                NewToolButton2 ("Starting Hands\nHeatmap", XPageViewType.StartingHandsHeatmap),
                },

            appSubscriptionLevel: AppSubscriptionLevel.None,
            blindsModelExpandedPropertyName: "PokerStrategyToolsSectionExpanded");
        }
    
    /// <summary>
    /// Only dialogs that the native platform reports as supported get a button, and if none are
    /// supported, no panel is added at all. The title and subtitle use Android wording when
    /// XPlatform.IsAndroid is true and Windows wording otherwise.
    /// </summary>
    private void AddSystemShortcuts()
        {
        List<XView> buttons = new List<XView>();

        if (XPlatform.Native.SupportsOpenSystemDialog (SystemDialog.DisplaySettings))
            {
            buttons.Add (NewSystemShortcutButton ("Display Settings", SystemDialog.DisplaySettings));
            }

        if (XPlatform.Native.SupportsOpenSystemDialog (SystemDialog.NetworkWireless))
            {
            buttons.Add (NewSystemShortcutButton ("Wi-Fi Settings", SystemDialog.NetworkWireless));
            }
        
        if (XPlatform.Native.SupportsOpenSystemDialog (SystemDialog.Sound))
            {
            buttons.Add (NewSystemShortcutButton ("Sound Settings", SystemDialog.Sound));
            }

        if (XPlatform.Native.SupportsOpenSystemDialog (SystemDialog.Display))
            {
            buttons.Add (NewSystemShortcutButton ("Cast Settings", SystemDialog.Display));
            }
        
        if (XPlatform.Native.SupportsOpenSystemDialog (SystemDialog.TextToSpeech))
            {
            buttons.Add (NewSystemShortcutButton ("Speech Settings", SystemDialog.TextToSpeech));
            }

        if (XPlatform.Native.SupportsOpenSystemDialog (SystemDialog.AboutDevice))
            {
            buttons.Add (NewSystemShortcutButton ("About Device", SystemDialog.AboutDevice));
            }
        
        if (buttons.Count > 0)
            {
            AddExpandableToolSection (_pageLayout,
                title: (XPlatform.IsAndroid ? "Android Device Settings" : "Windows System Settings"),
                
                buttons: buttons.ToArray(),

                subTitle: (XPlatform.IsAndroid ? "Quick access to Android Settings on your device" : "Quick access to Windows Settings screens"),
                appSubscriptionLevel: AppSubscriptionLevel.None,
                blindsModelExpandedPropertyName: "SystemShortcutsSectionExpanded");
            }
        }
        
    #endregion
    
    #region Expandable Sections
    
    /// <summary>
    /// Creates the panel and its table, fills the table, binds Expanded to the named BlindsModel
    /// property when one is given, and adds the panel to parentLayout. When the level is above None
    /// and autoDisablePanel is set, every view in the table, subtitle included, is enabled only
    /// while AppConfig.SubscriptionLevel.Value &gt;= the level. The rule is applied once now and
    /// again on every Changed event.
    /// </summary>
    private XExpandablePanelView AddExpandableToolSection (XLayoutView parentLayout, string title, AppSubscriptionLevel appSubscriptionLevel, string blindsModelExpandedPropertyName, XView[] buttons, string subTitle = null, bool autoDisablePanel = true)
        {
        var panelView = NewExpandablePanelView (title, out var panelTable, appSubscriptionLevel);
                
        AddToolButtons (panelTable, buttons, subTitle);
        
        if (blindsModelExpandedPropertyName != null)
            {
            panelView.BindToSource ("Expanded", BlindsModel, blindsModelExpandedPropertyName);
            }

        if (autoDisablePanel && appSubscriptionLevel != AppSubscriptionLevel.None)
            {
            void UpdatePanelStateWithCurrentSubscriptionLevel (AppSubscriptionLevel subsLevel)
                {
                // onlyIfValueIsDifferent: true restricts the write to views whose Enabled value
                // differs.
                panelTable.SetPropertyAllViews ("Enabled", AppConfig.SubscriptionLevel.Value >= subsLevel, onlyIfValueIsDifferent: true);
                }
                
            AppConfig.SubscriptionLevel.Changed += () => UpdatePanelStateWithCurrentSubscriptionLevel (appSubscriptionLevel);
            UpdatePanelStateWithCurrentSubscriptionLevel (appSubscriptionLevel);
            }
        
        parentLayout.Add (panelView);
        
        return panelView;
        }
        
    /// <summary>
    /// Same as the overload above, but it returns the subtitle view through subTitleView and
    /// applies no subscription-level enabling, which leaves button state to the caller.
    /// </summary>
    private XExpandablePanelView AddExpandableToolSection (XLayoutView parentLayout, string title, AppSubscriptionLevel appSubscriptionLevel, string blindsModelExpandedPropertyName, XView[] buttons, string subTitle, out XView subTitleView)
        {
        var panelView = NewExpandablePanelView (title, out var panelTable, appSubscriptionLevel);

        subTitleView = AddToolButtons (panelTable, buttons, subTitle);
        
        if (blindsModelExpandedPropertyName != null)
            {
            panelView.BindToSource ("Expanded", BlindsModel, blindsModelExpandedPropertyName);
            }
            
        parentLayout.Add (panelView);
        
        return panelView;
        }

    /// <summary>
    /// Makes the table two equal-weight columns. A non-empty subtitle goes in cell (0,0) spanning
    /// both columns, and the buttons are then added with Add, with null entries skipped. Returns
    /// the subtitle view, or null when subTitle is null or empty.
    /// </summary>
    private XView AddToolButtons (XTableLayoutView tableLayout, XView[] buttons, string subTitle = null)
        {
        tableLayout.WidthFillParent = true;
        tableLayout.ColumnCount = 2;
        tableLayout.SetColumnWidths (1, 1);
        tableLayout.BackColor = Theme.ControlsScreenBackColor;
        
        XTextView2 subTitleView = null;
        
        if (!string.IsNullOrEmpty (subTitle))
            {
            subTitleView = new XTextView2 (subTitle);
            subTitleView.Padding = new XThickness (6, 3);
            // Caps auto-sizing at the view's starting font size.
            subTitleView.AutoSizeMaxFontSize = subTitleView.FontSize;
            subTitleView.AutoSize = true;
            subTitleView.WidthFillParent = true;
            subTitleView.TextAlign = XContentAlignment.MiddleCenter;
            subTitleView.ForeColor = Theme.LightBorderColor;
            
            tableLayout.SetCellView (0, 0, subTitleView);
            tableLayout.SetColSpan (0, 0, 2);
            }
                
        foreach (var view in buttons)
            {
            if (view != null)
                tableLayout.Add (view);
            }

        return subTitleView;
        }
    
    #endregion
    }
        
}
