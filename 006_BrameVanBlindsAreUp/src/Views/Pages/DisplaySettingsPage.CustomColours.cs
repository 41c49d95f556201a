using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class DisplaySettingsPage : BaseNavPage
    {

        /// <summary>
        /// Creates a new expandable panel view in the shape of a horizontal accordion that expands its containing 
        /// section table when the panel is expanded. The section table is populated with the expanded content 
        /// on demand when the panel is expanded
        /// </summary>
        /// <param name="caption">A short caption or title to show on the panel</param>
        /// <param name="expandedPropertyName">A named object property to use to bind the expansion state in this UI to the data model</param>
        /// <param name="sectionTable">Returns a table layout view where the caller will add any section content</param>
        /// <param name="requiredSubscriptionLevel">If non-null, the panel can't be expanded if the user doesn't have a valid subscription level</param>
        /// <returns>The created expandable panel view</returns>
        private XExpandablePanelView AddExpandableSection(string caption, string expandedPropertyName, out XTableLayoutView sectionTable, AppSubscriptionLevel? requiredSubscriptionLevel = null)
        {
            XExpandablePanelView panel = NewExpandablePanelView(caption, out sectionTable, requiredSubscriptionLevel);
            // The expanded state is bound to the page model, so each section keeps its open or
            // closed state in that model.
            panel.BindToSource(nameof(XExpandablePanelView.Expanded), _displaySettingsPageModel, expandedPropertyName);
            _pageLayout.Add(panel);
            // Every section shares the SectionPadding set in the constructor.
            sectionTable.Padding = SectionPadding;
            return panel;
        }

        private void _customBackColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // The button opens the colour editor page. Its static ChooseBackgroundColour and
            // OriginalColor fields must be set before navigating, because that page reads them to
            // know which colour it edits.
            if (e.OriginatingView is XCustomButton)
            {
                BlindsDisplayColoursPage.ChooseBackgroundColour = true;
                BlindsDisplayColoursPage.OriginalColor = Theme.BlindsDisplayBackColor;
                ControlsViewModel.CurrentPage = XPageViewType.BlindsDisplayColours;
            }
            else if (e.OriginatingView == _customBackColorSquare)
            {
                Theme.BlindsDisplayBackColor = e.OriginatingView.BackColor;
            }
        }

        private void _customTextColorTable_Click(object sender, XViewUIEventArgs e)
        {
            // Same flow as the background table, but ChooseBackgroundColour is set to false so the
            // editor changes the text colour.
            if (e.OriginatingView is XCustomButton)
            {
                BlindsDisplayColoursPage.ChooseBackgroundColour = false;
                BlindsDisplayColoursPage.OriginalColor = Theme.BlindsDisplayTextColor;
                ControlsViewModel.CurrentPage = XPageViewType.BlindsDisplayColours;
            }
            else if (e.OriginatingView == _customTextColorSquare)
            {
                Theme.BlindsDisplayTextColor = e.OriginatingView.BackColor;
            }
        }

        /// <summary>
        /// Margin plus border is 5 in both states: 0 + 5 when selected and 4 + 1 when not. This
        /// keeps a square from shifting or resizing when its selection changes.
        /// </summary>
        private void SetColorSquareSelected(XView view, bool selected)
        {
            if (selected)
            {
                view.MarginsAll = 0;
                view.BordersAll = 5;
            }
            else
            {
                view.MarginsAll = 4;
                view.BordersAll = 1;
            }
        }
    }
}
