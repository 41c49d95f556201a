/*
 * Sidebar settings page: checkboxes created from BlindsModel and a property name for prizes, prize
 * pool, chip values, hand rankings and sidebar tapping, grouped under headings in a vertically
 * scrolling list. AddSectionLayout builds each heading row and returns the inner table that the
 * caller fills with checkboxes. The bar buttons Show All and Show None, and the buttons beside two
 * sections, change the same model flags; the section buttons then navigate to another control
 * view.
 */
using System.Collections.Generic;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
	public partial class XSidebarSettingsView : XControlBaseView
	{

		//
		//	Construct and Initialize
		//

		public XSidebarSettingsView(XControlsViewModel controlsViewModel)
			: base("SidebarSettingsView", controlsViewModel)
		{

			SuspendLayout();

			Title = "Sidebar";

			_settingsLayout = new XLinearLayoutView();
			_settingsLayout.Orientation = XOrientation.Vertical;
			_settingsLayout.VerticalScrolling = true;

			XCustomButton btnPrizeCalc = NewButton("Prize Payout\nCalculator");
			btnPrizeCalc.Click += BtnPrizeCalc_Click;

			//--
			XTableLayoutView layoutPrizes = AddTopSectionLayout("Prizes", btnPrizeCalc);

			layoutPrizes.Add(Theme.Checkbox("Prize List", BlindsModel, "ShowPrizes"));
			layoutPrizes.Add(Theme.Checkbox("Prize Pool", BlindsModel, "ShowPrizePool"));

			//--
			XCustomButton btnChipValues = NewButton("Change Chip\n" + XLang.COLOR + "-Values");
			btnChipValues.Click += BtnChipValues_Click;

			XTableLayoutView layoutChips = AddSectionLayout("Chips", btnChipValues);

			layoutChips.Add(Theme.Checkbox("Chip " + XLang.COLOR + "-Values", BlindsModel, "ShowChipColorValues"));

			//--
			XTableLayoutView layoutHands = AddSectionLayout("Hands");

			layoutHands.Add(Theme.Checkbox("Poker Hand Rankings", BlindsModel, "ShowHandRankings"));

			XTableLayoutView layoutControls = AddSectionLayout("Controls");

			// Added straight to the outer list rather than into a section table, so it follows the
			// Controls heading row.
			_settingsLayout.Add(Theme.Checkbox(XLang.TAP_CLICK + " Sidebar to View Settings", BlindsModel, "TapSidebarToViewSettings"));
			_settingsLayout.Add(Theme.ScreenEndSpace());

			//--
			ContentView = _settingsLayout;

			// Theme colors are applied once, after all child views exist.
			OnThemeColorsChanged();

			ResumeLayout();

		}

		protected override void InitButtonBar()
		{
			ButtonBar.Clear();
			// Show None clears the same four flags that Show All sets; TapSidebarToViewSettings is
			// left alone by both.
			ButtonBar.AddSmallButton("Show All").Click += (s, e) => ShowAll(true);
			ButtonBar.AddSmallButton("Show None").Click += (s, e) => ShowAll(false);
			ButtonBar.AddEmptyButtonSpace();
			AddOkButton();
		}

		private void ShowAll(bool show)
		{
			//
			//	Show or hide all sidebar settings.
			//
			XPlatform.Application.AppView.SuspendLayout();
			BlindsModel.ShowPrizes = show;
			BlindsModel.ShowPrizePool = show;
			BlindsModel.ShowChipColorValues = show;
			BlindsModel.ShowHandRankings = show;
			XPlatform.Application.AppView.ResumeLayout();
		}

		private XTableLayoutView AddSectionLayout(string headerText)
		{
			return AddSectionLayout(headerText, null, true);
		}

		private XTableLayoutView AddSectionLayout(string headerText, XCustomButton btn)
		{
			return AddSectionLayout(headerText, btn, true);
		}

		private XTableLayoutView AddTopSectionLayout(string headerText, XCustomButton btn)
		{
			return AddSectionLayout(headerText, btn, false);
		}

		private XTableLayoutView AddSectionLayout(string headerText, XCustomButton btn, bool dividerAbove)
		{

			XTableLayoutView layoutSection = new XTableLayoutView();
			layoutSection.FillParent = true;

			XTableLayoutView layoutHeader = new XTableLayoutView();
			layoutHeader.WidthFillParent = true;
			// The returned section sits in column 0 beside the optional button in column 1; when
			// no button is given, null is passed for that cell.
			layoutHeader.SetCellView(0, 0, layoutSection);
			layoutHeader.SetCellView(0, 1, btn);
			layoutHeader.SetColumnWidth(0, -2.0f);
			layoutHeader.SetColumnWidth(1, -1.0f);
			layoutHeader.SetCellAlignment(0, 1, XTableCellAlignment.Center);

			layoutSection.Add(Theme.Heading(headerText));

			Theme.SetMarginsPaddingBorders(layoutHeader, 0, false, dividerAbove);

			layoutHeader.Padding = new XThickness(0, 3, 3, 6);
			_settingsLayout.Add(layoutHeader);

			return layoutSection;
		}

		private XCustomButton NewButton(string text)
		{
			XCustomButton btn = new XCustomButton(text, FontSize * 0.9f);
			btn.Margins = new XThickness(6, 6, 6, 12);
			return btn;
		}

		private void BtnPrizeCalc_Click(object sender, XViewUIEventArgs e)
		{
			// Both prize flags are switched on only when ShowPrizeInfo is false; otherwise they
			// stay as set. SidebarSettings goes as the second argument, as the tool menu passes
			// ToolSelection.
			if(!BlindsModel.ShowPrizeInfo)
			{
				BlindsModel.ShowPrizes = true;
				BlindsModel.ShowPrizePool = true;
			}

			ControlsViewModel.NavigateTo(XControlsViewType.PrizePayoutCalculator, XControlsViewType.SidebarSettings);
		}

		private void BtnChipValues_Click(object sender, XViewUIEventArgs e)
		{
			// Chip values are switched on in every case before navigating.
			BlindsModel.ShowChipColorValues = true;

			ControlsViewModel.NavigateTo(XControlsViewType.ChipValuesSettings, XControlsViewType.SidebarSettings);
		}
	}
}
