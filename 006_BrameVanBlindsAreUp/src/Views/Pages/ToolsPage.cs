/*
 * Builds a scrolling tools page. The header, with the logo, app info and two buttons, and a
 * loading message are shown at construction. The tool sections are appended on first appearance,
 * and the loading message is removed after them. Each section method builds its buttons and passes
 * them to AddExpandableToolSection. That method wraps them in an expandable panel, ties the
 * panel's Expanded state to a BlindsModel property, and can enable the contents by subscription
 * level. AddToolButtons lays the buttons out in a two-column table. Sections whose state depends
 * on app-wide values subscribe a refresh handler to the change events and run it once, so the
 * first state already matches.
 */
using XLib;
using XLib.Drawing;
using XLib.Extras.Ads;
using XLib.Views;
using BrameVan.BlindsAreUp.Models.TourneyServer;

namespace BrameVan.BlindsAreUp.Views.Pages;

/// <summary>
/// Navigation page that assembles its content from static section builders, which are public so
/// they can be called with any layout and view model.
/// </summary>
public class ToolsPage : BaseNavPage
{
	/// <summary>
	/// Single scrolling container shared by the constructor and the first-appearance callback, so
	/// sections added later appear below the header in call order.
	/// </summary>
	XLinearLayoutView _pageLayout;

	/// <summary>
	/// Only cheap content is built here, the header and a loading message, so the page can appear
	/// at once. The tool sections come later from the background-thread callback.
	/// </summary>
	public ToolsPage (ViewModels.XPageViewType pageViewType, ViewModels.XPagesViewModel pagesViewModel) : base (pageViewType, pagesViewModel)
	{
		Padding = new XThickness (0, 0, 0, 0);
		BackColor = Theme.ControlsScreenBackColor;
		Title = "Tools";

		// Layout
		_pageLayout = new ();
		// Scrolling is enabled because the stacked sections, once all are expanded, can be taller
		// than the screen.
		_pageLayout.VerticalScrolling = true;

		AddSection_LogoAppInfoAndButtons (_pageLayout, ControlsViewModel);
		AddLoadingMessage (_pageLayout);

		ContentView = _pageLayout;
	}

	/// <summary>
	/// Sections are appended in the order written, so this sequence is the on-screen order. The
	/// network and strategy sections are added only when their AppConfig flags are set. Their
	/// builders assert the same flags and return early otherwise. The loading message is removed
	/// last, so it stays visible until every section is in place.
	/// </summary>
	protected override void OnFirstAppearanceBackgroundThread ()
	{
		AddSection (_pageLayout, () => AddGameToolsSection (_pageLayout, ControlsViewModel));
		AddSection (_pageLayout, () => AddReferenceSection (_pageLayout, ControlsViewModel));
		AddSection (_pageLayout, () => AddDeviceTools (_pageLayout, ControlsViewModel));
		AddSection (_pageLayout, () => AddImportExportTools (_pageLayout, ControlsViewModel));
		AddSection (_pageLayout, () => AddSystemShortcuts (_pageLayout, ControlsViewModel));
		AddSection (_pageLayout, () => AddSupportInfo (_pageLayout, ControlsViewModel));

		if (AppConfig.EnableWebServerFeature)
		{
			AddSection (_pageLayout, () => AddNetworkTools (_pageLayout, ControlsViewModel));
		}

		if (AppConfig.EnablePokerStrategyTools)
		{
			AddSection (_pageLayout, () => AddPokerStrategyTools (_pageLayout, ControlsViewModel));
		}
		
		RemoveLoadingMessage (_pageLayout);
	}

	/// <summary>
	/// The header is a table. Row 0 holds the logo and app info in columns 1 and 2, between empty
	/// columns 0 and 3. Row 2 holds the Upgrades and What's New buttons under them. The right and
	/// left alignments make each pair meet at the border between columns 1 and 2.
	/// </summary>
	public static void AddSection_LogoAppInfoAndButtons (XLinearLayoutView section, ViewModels.XPagesViewModel pagesViewModel)
	{
		XBitmapView NewLogoView ()
		{
			var logo = AppConfig.AppIcon;
			// The icon is expected to be 512x512 because it is drawn into a square box, and a
			// non-square source would be distorted.
			XLog.AssertEqual (logo.Width, 512, "logo.Width", "AddSection_LogoAppInfoAndButtons");
			XLog.AssertEqual (logo.Height, 512, "logo.Height", "AddSection_LogoAppInfoAndButtons");
			// The logo is sized from the font rather than in pixels, so it scales with text size.
			// For example, a font height of 20 gives w = (int)(20 * 3.5) = 70, a 70x70 image.
			var w = (int) (XFont.DefaultFont.Height * 3.5);
			return new XBitmapView { Image = logo, OverrideImageSize = new (w, w) };
		}

		XLinearLayoutView NewAppInfoView ()
		{
			var textSize = XFont.DefaultFont.Size;
			// Secondary lines use 80% of the default size. For example, a size of 15 gives 12.
			var textSizeSmaller = textSize * 0.8f;

			var panel = new XLinearLayoutView ();

			var textView = NewTextView ("Blinds Are Up! Poker Timer", textSize);
			textView.Font.Bold = true;
			panel.Add (textView);
			panel.Add (NewTextView ("Version " + XPlatform.AppVersionString, textSizeSmaller));
			panel.Add (NewTextView ("Developed by Alex Morgan", textSizeSmaller));
			panel.Add (NewTextView (XPlatform.AppCopyright, textSizeSmaller));

			return panel;

			XTextView NewTextView (string s, float fontSize)
			{
				// Word wrap is off so each info line stays on one row. The 18-unit left margin
				// keeps the text clear of the logo.
				return new XTextView (s) { WordWrap = false, FontSize = fontSize, PaddingAll = 0, Margins = new XThickness (18, 0, 0, 0) };
			}
		}

		var viewLogo = NewLogoView ();
		var viewAppInfo = NewAppInfoView ();

		var margin = 9;

		var btnUpgrades = XPageBaseView.NewScreenButton (ViewModels.XPageViewType.Upgrades, pagesViewModel);
		btnUpgrades.WidthFillParent = false;
		btnUpgrades.Margins = new XThickness (0, margin, 0, 0);

		// Bind button visibility to ShowUpgradeButton
		pagesViewModel.BindAndRunNow("ShowUpgradeButton", () =>
		{
			// The body reads ShowUpgradeButton and sets the Upgrades button's visibility from it,
			// so the button shows only while that flag is true.
			btnUpgrades.Visible = pagesViewModel.ShowUpgradeButton;
		});
		
		// The button is created without a target page, and its behaviour comes entirely from the
		// Click handler below.
		var btnWhatsNew = XPageBaseView.NewScreenButton ("What's New", null, null);
		btnWhatsNew.Image = XBitmap.FromResource (typeof(ToolsPage).Assembly, "Bullhorn.png");
		btnWhatsNew.WidthFillParent = false;
		btnWhatsNew.Margins = new XThickness (18, margin, 0, 0);
		btnWhatsNew.Click += async (s, e) =>
		{
			await RalleDexApp.ShowWhatsNewAsync (true);
		};

		var tableTop = new XTableLayoutView ();
		tableTop.WidthFillParent = true;
		tableTop.BackColor = Theme.ControlsBackColor;
		tableTop.SetCellView (0, 0, null);
		tableTop.SetCellView (0, 1, viewLogo);
		tableTop.SetCellView (0, 2, viewAppInfo);
		tableTop.SetCellView (0, 3, null);
		tableTop.SetCellView (2, 1, btnUpgrades);
		tableTop.SetCellView (2, 2, btnWhatsNew);
		// The outer columns have width 1 and the inner two have width -1, matching the layout
		// described for the header table above.
		tableTop.SetColumnWidths (1, -1, -1, 1);
		tableTop.Padding = new XThickness (9, 9, 9, 9);
		tableTop.SetCellAlignment (viewLogo, XContentAlignment.MiddleRight);
		tableTop.SetCellAlignment (viewAppInfo, XContentAlignment.MiddleLeft);
		tableTop.SetCellAlignment (btnUpgrades, XContentAlignment.MiddleRight);
		tableTop.SetCellAlignment (btnWhatsNew, XContentAlignment.MiddleLeft);

		section.Add (tableTop);
	}

	/// <summary>
	/// No subscription level is required. The expanded or collapsed state is kept in the named
	/// BlindsModel property.
	/// </summary>
	public static void AddGameToolsSection (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		AddExpandableToolSection (parent, "Game Tools", AppSubscriptionLevel.None, pagesViewModel, nameof (BlindsModel.GameManagementToolsSectionExpanded), new XView []
		{
			XPageBaseView.NewToolButton2 ("Side Pot\nCalculator", ViewModels.XPageViewType.SidePotCalculator, pagesViewModel, "SidePotCalculator.png"),
			XPageBaseView.NewToolButton2 ("Deal\nCalculator", ViewModels.XPageViewType.DealCalculator, pagesViewModel, "DealCalculator.png"),
			XPageBaseView.NewToolButton2 ("Random\nSelector", ViewModels.XPageViewType.RandomSelector, pagesViewModel, "random-icon.png"),
			XPageBaseView.NewToolButton2 ("Game\nHistory", ViewModels.XPageViewType.GameHistory, pagesViewModel, "GameHistory.png"),
		});
	}

	public static void AddReferenceSection (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		// This button is built separately because it needs extra styling. Its image comes from the
		// reference library's assembly, the image padding is removed, and the image is 2.5 times
		// the font height. For example, a font height of 20 gives a 50x50 image.
		var btnPokerTdaRules = XPageBaseView.NewToolButton2 ("Poker TDA\nRules", ViewModels.XPageViewType.PokerTdaRules, pagesViewModel, typeof(XPokerRef.Views.XPokerTdaRulesView).Assembly, "PokerTDA.png");
		btnPokerTdaRules.ImagePadding = new XThickness (0, 0);
		var imageSize = (int) (btnPokerTdaRules.Font.Height * 2.5f);
		btnPokerTdaRules.ImageSize = new (imageSize, imageSize);

		AddExpandableToolSection (parent, "Reference", AppSubscriptionLevel.None, pagesViewModel, nameof (BlindsModel.ReferenceToolsSectionExpanded), new XView []
		{
			XPageBaseView.NewToolButton2 ("Poker\nDictionary", ViewModels.XPageViewType.PokerDictionary, pagesViewModel, typeof(XPokerRef.Models.XPokerTerm).Assembly, "PokerDictionaryIcon04-Black-128.png"),
			XPageBaseView.NewToolButton2 ("Poker\nQuotations", ViewModels.XPageViewType.PokerQuotes, pagesViewModel, "ic_format_quote_black_36dp.png"),
			btnPokerTdaRules,
		});
	}

	public static void AddDeviceTools (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		// The expanded state of this section is stored in SystemToolsSectionExpanded, which is a
		// different property from the one used by the system-shortcuts section.
		AddExpandableToolSection (parent, "Device", AppSubscriptionLevel.None, pagesViewModel, nameof (BlindsModel.SystemToolsSectionExpanded), new XView []
		{
			XPageBaseView.NewToolButton2 ("Cast Screen", ViewModels.XPageViewType.CastBlindsDisplay, pagesViewModel, "ic_cast_black_36dp.png"),
			XPageBaseView.NewToolButton2 ("Keyboard\nShortcuts", ViewModels.XPageViewType.KeyboardShortcuts, pagesViewModel, "ic_keyboard_black_36dp.png"),
			XPageBaseView.NewToolButton2 ("Blinds Display\nLanguage", ViewModels.XPageViewType.BlindsDisplayLanguage, pagesViewModel, "outline_language_black_36dp.png"),
		});
	}

	public static void AddImportExportTools (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		// This section needs the NoAds level. Because that is above None and the binding flag
		// defaults to true, AddExpandableToolSection enables these buttons only while the current
		// subscription level is at least NoAds.
		AddExpandableToolSection (parent, "Import / Export", AppSubscriptionLevel.NoAds, pagesViewModel, nameof (BlindsModel.ImportExportToolsSectionExpanded), new XView []
		{
			XPageBaseView.NewToolButton2 ("Import\nSettings", ViewModels.XPageViewType.ImportSettings, pagesViewModel, "Import.png"),
			XPageBaseView.NewToolButton2 ("Export\nSettings", ViewModels.XPageViewType.ExportSettings, pagesViewModel, "Export.png"),
			XPageBaseView.NewToolButton2 ("Import\nPlayers & League", ViewModels.XPageViewType.ImportPlayerDatabase, pagesViewModel, "ImportPlayerDatabase.png"),
			XPageBaseView.NewToolButton2 ("Export\nPlayers & League", ViewModels.XPageViewType.ExportPlayerDatabase, pagesViewModel, "ExportPlayerDatabase.png"),
		});
	}

	/// <summary>
	/// Only the system dialogs that the platform reports it can open get a button, in the fixed
	/// order below.
	/// </summary>
	public static void AddSystemShortcuts (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		var buttons = new List<XView> ();
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.DisplaySettings))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("Display Settings", XLib.Native.SystemDialog.DisplaySettings, pagesViewModel));
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.WifiSettings))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("Wi-Fi Settings", XLib.Native.SystemDialog.WifiSettings, pagesViewModel));
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.SoundSettings))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("Sound Settings", XLib.Native.SystemDialog.SoundSettings, pagesViewModel));
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.CastSettings))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("Cast Settings", XLib.Native.SystemDialog.CastSettings, pagesViewModel));
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.TextToSpeechSettings))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("Speech Settings", XLib.Native.SystemDialog.TextToSpeechSettings, pagesViewModel));
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.BatteryOptimisationSettings))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("Battery Settings", XLib.Native.SystemDialog.BatteryOptimisationSettings, pagesViewModel));
		if (XPlatform.Native.SupportsOpenSystemDialog (XLib.Native.SystemDialog.AboutDevice))
			buttons.Add (XPageBaseView.NewSystemShortcutButton ("About Device", XLib.Native.SystemDialog.AboutDevice, pagesViewModel));

		// If no dialog is supported, the whole section is left out. The title and note name
		// Android when XPlatform.IsAndroid is true, and Windows in every other case.
		if (buttons.Count > 0)
		{
			AddExpandableToolSection (parent, XPlatform.IsAndroid ? "Android Device Settings" : "Windows System Settings", AppSubscriptionLevel.None, pagesViewModel, nameof (BlindsModel.SystemShortcutsSectionExpanded), buttons.ToArray (), XPlatform.IsAndroid ? "Quick access to Android Settings on your device" : "Quick access to Windows Settings screens");
		}
	}

	/// <summary>
	/// This section is built directly rather than through AddExpandableToolSection because its
	/// content is a single custom panel of headings, links and buttons placed in cell (0,0) of the
	/// panel table.
	/// </summary>
	public static void AddSupportInfo (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		var view = XPageBaseView.NewExpandablePanelView ("Support & Privacy", out var panelTable, AppSubscriptionLevel.None, pagesViewModel);
		view.BindToSource (nameof (XExpandablePanelView.Expanded), pagesViewModel.BlindsModel, nameof (BlindsModel.SupportToolsSectionExpanded));

		var panel = new XLinearLayoutView ();
		panel.Padding = panel.Padding.WithBottomSetTo (9);
		panel.WidthFillParent = true;
		panel.Add (Theme2.Heading ("Visit the Blinds Are Up! website"));
		panel.Add (Theme2.LinkLabel ("timer-app.example", "https://timer-app.example", 18));
		panel.Add (Theme2.LinkLabel ("Guide - Getting Started", "https://timer-app.example/poker-timer-getting-started/", 18));
		panel.Add (Theme2.LinkLabel ("FAQ - Common questions, hints and tips", "https://timer-app.example/faq/", 18));
		panel.Add (Theme2.LinkLabel ("Terms and Conditions", "https://timer-app.example/terms-and-conditions/", 18));
		panel.Add (Theme2.LinkLabel ("Privacy Policy", "https://timer-app.example/privacy-policy/", 18));
		panel.Add (Theme2.Heading ("Problems or Questions?"));
		panel.Add (Theme2.LinkLabel ("support@timer-app.example", "mailto:support@timer-app.example", 18));
		panel.Add (Theme2.LinkLabel ("https://timer-app.example/contact/", "https://timer-app.example/contact/", 18));

		var margins = new XThickness (9, 9, 9, 0);

		// The variable is declared before it is assigned so the click lambda can refer to the
		// button itself. The null-forgiving operator relies on the assignment finishing before any
		// click can happen.
		XCustomButton? btnAdsConsent = null;
		btnAdsConsent = new XCustomButton ("Privacy Options", async () =>
		{
			// The button is disabled and relabelled while the consent dialog is pending, so it
			// cannot be started twice. Its text and enabled state are restored whether the dialog
			// succeeded or not.
			btnAdsConsent!.Enabled = false;
			btnAdsConsent.Text = "Showing . . .";
			var success = await XAdsConsent.ShowAsync (); 
			btnAdsConsent.Text = "Privacy Options";
			btnAdsConsent.Enabled = true;

			// failed to show must notify user of error
			if (!success)
			{
				string s = "Unable to show the Privacy and Data Protection message.";

				// The no-network hint is added only when the platform reports no network, which is
				// one likely reason the dialog could not be shown.
				if (!XPlatform.Native.IsNetworkAvailable ())
					s += "\n\nNetwork not available.";
				
				XMessageBox.ShowMessage (s, "Error");
			}
		});
		btnAdsConsent.Margins = margins;
		btnAdsConsent.FontSize *= 0.8f;

		// The privacy button is visible only while ads are being shown and consent is not
		// ConfirmedAgreed. It is re-evaluated on both change events and once right away, so it
		// starts correct.
		void RefreshBtnAdsConsentVisible ()
		{
			btnAdsConsent.Visible = XAdsConsent.ShowAds.Value && XAdsConsent.AdsConsent != AdsConsentStatus.ConfirmedAgreed;
		}

		XAdsConsent.ShowAds.Changed += RefreshBtnAdsConsentVisible;
		XAdsConsent.AdsConsentChanged += RefreshBtnAdsConsentVisible;
		RefreshBtnAdsConsentVisible ();

		// Show Error Log Button
		var btnShowException = new XCustomButton ("Show Error Log", () =>
		{
			void ShowErrorLog ()
			{
				var m = new XMessageBox ();
				m.Caption = "Error Log";
				if (string.IsNullOrEmpty (XLog.RecentErrors))
					m.Text = "No errors!";
				else
					m.Text = XLog.RecentErrors;
				m.Buttons = XMessageBoxButtons.Ok;
				m.Show ();
			}
			ShowErrorLog ();
		});
		btnShowException.Margins = margins;
		btnShowException.FontSize *= 0.8f;

		// Trouble-Shooting button
		var btnTroubleShooting = new XCustomButton ("Trouble-Shooting", () =>
		{
			pagesViewModel.NavigateTo (ViewModels.XPageViewType.TroubleShooting);
		});
		btnTroubleShooting.Margins = margins;
		btnTroubleShooting.FontSize *= 0.8f;

		// Tablelayout to set button margins
		var ttl = new XTableLayoutView ();
		ttl.WidthFillParent = true;
		ttl.SetCellView (0, 0, null);
		ttl.SetCellView (0, 1, btnAdsConsent);
		ttl.SetCellView (0, 2, btnShowException);
		ttl.SetCellView (0, 3, btnTroubleShooting);
		ttl.SetCellView (0, 4, null);
		ttl.SetColumnWidths (1, -1, -1, -1, 1);
		panel.Add (ttl);

		// Setup view and add
		panelTable.SetCellView (0, 0, panel);
		parent.Add (view);
	}

	/// <summary>
	/// Builds two sections that depend on each other: hosting a tournament server and connecting to
	/// one as remote control or remote display. Each section's note is kept as a view so its
	/// visibility can show why the section is currently blocked.
	/// </summary>
	public static void AddNetworkTools (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		if (!XLog.Assert (AppConfig.EnableWebServerFeature, nameof (AddNetworkTools), nameof (AddNetworkTools)))
			return;

		var btnServer = XPageBaseView.NewToolButton2 ("Tournament\nServer", ViewModels.XPageViewType.TourneyServer, pagesViewModel, "TourneyServer.png");
		var btnRemoteControl = XPageBaseView.NewToolButton2 ("Remote\nControl", ViewModels.XPageViewType.RemoteControl, pagesViewModel, "RemoteControl.png");
		var btnRemoteDisplay = XPageBaseView.NewToolButton2 ("Remote\nDisplay", ViewModels.XPageViewType.RemoteDisplay, pagesViewModel, "RemoteDisplay.png");

		var serverExpandableView = AddExpandableToolSection (parent, "Tournament Server", AppSubscriptionLevel.None, pagesViewModel, nameof (BlindsModel.ServerToolsSectionExpanded), new XView [] { btnServer }, "Server not available when Remote Connection is active", out var subTitleViewServer);
		AddExpandableToolSection (parent, "Connect to Server", AppSubscriptionLevel.NoAds, pagesViewModel, nameof (BlindsModel.ClientToolsSectionExpanded), new XView [] { btnRemoteControl, btnRemoteDisplay }, "Remote Connections not available when Server is Running", out var subTitleViewRemoteConnection);

		// subtitles
		var serverModel = pagesViewModel.TourneyServerModel;

		void RefreshServerRunSummaryViews ()
		{
			// The summary line shows the server status only while the server is running, and is
			// empty otherwise.
			serverExpandableView.SummaryText = serverModel.IsRunning ? serverModel.ServerStatusString : "";

			var isConnectedAsClient = pagesViewModel.BlindsModel.IsConnectedAsRemoteControl || pagesViewModel.BlindsModel.IsConnectedAsRemoteDisplay;
			// Each note is visible exactly when its section is blocked. The server note shows
			// while this device is connected as a client. The remote note shows while a server is
			// running and the user has the remote-control feature.
			subTitleViewServer.Visible = isConnectedAsClient;
			subTitleViewRemoteConnection.Visible = AppConfig.UserHasFeatureServerRemoteControl && serverModel.IsRunning;

			// In debug builds these enable rules are skipped and the buttons keep their current
			// state. Otherwise, a running server disables both client buttons. A remote-display
			// connection disables remote control, and a remote-control connection disables remote
			// display. For example, connected as remote display, the server and remote-control
			// buttons are disabled, and remote display stays enabled if the user has that feature.
			if (!XLog.IsDebug)
			{
				// Button enabled
				// server cannot start if remote control connection is active
				btnServer.Enabled = !isConnectedAsClient;
				btnRemoteControl.Enabled = AppConfig.UserHasFeatureServerRemoteControl && !serverModel.IsRunning && !pagesViewModel.BlindsModel.IsConnectedAsRemoteDisplay;
				btnRemoteDisplay.Enabled = AppConfig.UserHasFeatureServerRemoteDisplay && !serverModel.IsRunning && !pagesViewModel.BlindsModel.IsConnectedAsRemoteControl;
			}
		}

		// The refresh reruns on subscription changes, server status text changes, and the
		// BlindsModel server and connection flags. It is also called once now so the first state
		// is correct.
		AppConfig.SubscriptionLevel.Changed += RefreshServerRunSummaryViews;
		serverModel.Bind (nameof (TourneyServerModel.ServerStatusString), RefreshServerRunSummaryViews);
		pagesViewModel.BlindsModel.Bind (nameof (BlindsModel.IsServerRunning), RefreshServerRunSummaryViews);
		pagesViewModel.BlindsModel.Bind (nameof (BlindsModel.IsConnectedAsRemoteControl), RefreshServerRunSummaryViews);
		pagesViewModel.BlindsModel.Bind (nameof (BlindsModel.IsConnectedAsRemoteDisplay), RefreshServerRunSummaryViews);
		RefreshServerRunSummaryViews ();
	}

	/// <summary>
	/// The heatmap button is created without an image name, unlike the other tool buttons.
	/// </summary>
	public static void AddPokerStrategyTools (XLinearLayoutView parent, ViewModels.XPagesViewModel pagesViewModel)
	{
		if (!XLog.Assert (AppConfig.EnablePokerStrategyTools, nameof (AddPokerStrategyTools), nameof (AddPokerStrategyTools)))
			return;

		AddExpandableToolSection (parent, "Poker Strategy", AppSubscriptionLevel.None, pagesViewModel, nameof (BlindsModel.PokerStrategyToolsSectionExpanded), new XView []
		{
			XPageBaseView.NewToolButton2 ("Starting Hands\nHeatmap", ViewModels.XPageViewType.StartingHandsHeatmap, pagesViewModel),
		});
	}

	/// <summary>
	/// Returns the panel after adding it to viewMain. Subscription gating applies only when the
	/// flag is true and the level is above None. RefreshEnable sets Enabled on every view in the
	/// panel table to whether the current level is at least the required one, which relies on
	/// AppSubscriptionLevel values being ordered. It runs on each change and once immediately.
	/// </summary>
	public static XExpandablePanelView AddExpandableToolSection (XLayoutView viewMain, string TITLE, AppSubscriptionLevel appSubscriptionLevel, ViewModels.XPagesViewModel pagesViewModel, string? nameOfModelBindProperty, XView [] buttons, string? subtitle = null, bool bindAndAlterEnabledOnSubscription = true)
	{
		var view = XPageBaseView.NewExpandablePanelView (TITLE, out var panelTable, appSubscriptionLevel, pagesViewModel);
		AddToolButtons (panelTable, buttons, subtitle);

		// binding Expanded property to Model on panel view
		if (nameOfModelBindProperty != null)
			view.BindToSource (nameof (XExpandablePanelView.Expanded), pagesViewModel.BlindsModel, nameOfModelBindProperty);

		// Bind to subscription level
		if (bindAndAlterEnabledOnSubscription && appSubscriptionLevel != AppSubscriptionLevel.None)
		{
			void RefreshEnable ()
			{
				panelTable.SetPropertyAllViews (nameof (XView.Enabled), AppConfig.SubscriptionLevel.Value >= appSubscriptionLevel);
			}

			AppConfig.SubscriptionLevel.Changed += RefreshEnable;
			RefreshEnable ();
		}

		viewMain.Add (view);
		return view;
	}

	/// <summary>
	/// This overload returns the note view through subTitleView so the caller can toggle it. It
	/// never applies subscription gating, so any enabling is left to the caller, as the network
	/// section does.
	/// </summary>
	public static XExpandablePanelView AddExpandableToolSection (XLayoutView viewMain, string TITLE, AppSubscriptionLevel appSubscriptionLevel, ViewModels.XPagesViewModel pagesViewModel, string? nameOfModelBindProperty, XView [] buttons, string subtitle, out XView subTitleView)
	{
		var view = XPageBaseView.NewExpandablePanelView (TITLE, out var panelTable, appSubscriptionLevel, pagesViewModel);
		subTitleView = AddToolButtons (panelTable, buttons, subtitle);

		// binding Expanded property to Model on panel view
		if (nameOfModelBindProperty != null)
			view.BindToSource (nameof (XExpandablePanelView.Expanded), pagesViewModel.BlindsModel, nameOfModelBindProperty);

		viewMain.Add (view);
		return view;
	}

	// group child views into rows of 2, add table to add, optional single row note is first
	public static XView? AddToolButtons (XTableLayoutView table, XView?[] buttons, string? note = null)
	{
		table.WidthFillParent = true;
		table.ColumnCount = 2;
		table.SetColumnWidths (1, 1);
		table.BackColor = Theme.ControlsScreenBackColor;

		XTextView2? tvNote = null;
		if (!string.IsNullOrEmpty (note))
		{
			tvNote = new XTextView2 (note, false);
			tvNote.Padding = new (6, 3);
			// Capping the auto-size maximum at the current font size means auto-sizing can only
			// shrink the note to fit, never enlarge it.
			tvNote.AutoSizeMaxFontSize = tvNote.FontSize;
			tvNote.AutoSize = true;
			tvNote.WidthFillParent = true;
			tvNote.TextAlign = XContentAlignment.MiddleCenter;
			tvNote.ForeColor = Theme.LightBorderColor;

			table.SetCellView (0, 0, tvNote);
			table.SetColSpan (0, 0, 2);
		}

		foreach (var b in buttons)
		{
			if (b != null)
				table.Add (b);
		}

		return tvNote;
	}
}
