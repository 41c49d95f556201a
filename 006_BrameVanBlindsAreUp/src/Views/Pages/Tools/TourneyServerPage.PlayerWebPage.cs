/*
 * Adds the collapsible Players section to the tournament server page. Its checkbox turns on the
 * tournament status web page and can be changed only while the server is running. Its "View in
 * Browser" button calls the model's OnViewInBrowser and is enabled by EnableViewInBrowser.
 */
using System;
using System.Linq;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;
using Drawing = XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
	public partial class TourneyServerPage : XPageBaseView
	{

		/// <summary>
		/// The panel's Expanded state is bound to the _serverModel property named by
		/// expandedPropertyName, so the model holds whether the section is open. The panel is added
		/// to the page, and its inner table is returned through sectionTable for the caller to
		/// fill.
		/// </summary>
		private XExpandablePanelView AddExpandableSection(string caption, string expandedPropertyName, out XTableLayoutView sectionTable, AppSubscriptionLevel? requiredSubscriptionLevel = null)
		{
			var expandableView = NewExpandablePanelView(caption, out sectionTable, requiredSubscriptionLevel);
			expandableView.BindToSource(nameof(expandableView.Expanded), _serverModel, expandedPropertyName);
			_pageLayout.Add(expandableView);
			sectionTable.Padding = new Drawing.XThickness(0, 9);
			return expandableView;
		}

		private void AddPlayerWebPageSection()
		{
			XTableLayoutView sectionTable;
			var expandableView = AddExpandableSection("Players", "PlayersSectionExpanded", out sectionTable, null);

			var chkEnableServerWebPage = Theme2.CheckboxHeading("Enable Tournament Status web page", _serverModel, nameof(_serverModel.EnablePlayerWebPage));
			chkEnableServerWebPage.BindToSource(nameof(chkEnableServerWebPage.Enabled), _serverModel, nameof(_serverModel.IsRunning));

			var btnViewInBrowser = new XCustomButton("View in Browser", _serverModel.OnViewInBrowser);
			btnViewInBrowser.BindToSource(nameof(btnViewInBrowser.Enabled), _serverModel, nameof(_serverModel.EnableViewInBrowser));
			btnViewInBrowser.FontSize *= 0.9f;
			// Indents the button 18 from the left, below the checkbox heading.
			btnViewInBrowser.Margins = btnViewInBrowser.Margins.WithLeftSetTo(18);

			sectionTable.Add(chkEnableServerWebPage);
			sectionTable.Add(btnViewInBrowser);
		}
	}
}
