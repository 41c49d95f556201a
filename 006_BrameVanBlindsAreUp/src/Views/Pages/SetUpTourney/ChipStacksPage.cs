using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney;

/// <summary>
/// Edits the players' chip stacks of the current tournament settings: the starting stack and, each
/// when offered, the rebuy, add-on and early bird chips. The summary table below shows the result.
/// </summary>
public class ChipStacksPage : XPageBaseView
{
    readonly ChipStacksPageModel _pageModel = new();
    readonly XChipStackSizes _stackSizes;

    public ChipStacksPage(XPageViewType pageType, XPagesViewModel pagesViewModel) : base(pageType, pagesViewModel)
    {
        Title = "Chip Stacks";

        _stackSizes = BlindsModel.BlindSchedule.ChipStacks;

        var pageLayout = new XLinearLayoutView();
        pageLayout.VerticalScrolling = true;

        var stackSizesPanel = NewExpandablePanelView("Stack Sizes", out XTableLayoutView table);
        stackSizesPanel.BindToSource("Expanded", _pageModel, nameof(_pageModel.StackSizesSectionExpanded));
        table.SetColumnWidths(-2, -1);

        int row = 0;
        AddNumberRow(table, row++, "Starting Stack", nameof(XChipStackSizes.StartingStackSize), null);

        AddCheckboxRow(table, row++, "Rebuys", nameof(XChipStackSizes.RebuysAvailable));
        AddNumberRow(table, row++, "Rebuy Stack", nameof(XChipStackSizes.RebuyStackSize), nameof(XChipStackSizes.RebuysAvailable));
        AddNumberRow(table, row++, "Max Rebuys per Player", nameof(XChipStackSizes.RebuysMaxPerPlayer), nameof(XChipStackSizes.RebuysAvailable));

        AddCheckboxRow(table, row++, "Add-ons", nameof(XChipStackSizes.AddOnsAvailable));
        AddNumberRow(table, row++, "Add-on Stack", nameof(XChipStackSizes.AddOnStackSize), nameof(XChipStackSizes.AddOnsAvailable));

        AddCheckboxRow(table, row++, "Early Birds", nameof(XChipStackSizes.EarlyBirdsAvailable));
        AddNumberRow(table, row++, "Early Bird Chips", nameof(XChipStackSizes.EarlyBirdChips), nameof(XChipStackSizes.EarlyBirdsAvailable));
        var chkAutoAdd = Theme.Checkbox("Add early bird chips automatically", _stackSizes, nameof(XChipStackSizes.EarlyBirdAutoAdd));
        Bind(_stackSizes, nameof(XChipStackSizes.EarlyBirdsAvailable), chkAutoAdd, nameof(Visible), XObjectBindingType.OneWayToTarget);
        table.SetCellView(row, 0, chkAutoAdd);
        table.SetColSpan(row, 0, 2);

        pageLayout.Add(stackSizesPanel);
        pageLayout.Add(new StacksSummaryTable(BlindsModel.BlindSchedule));
        pageLayout.Add(Theme.ScreenEndSpace());

        ContentView = pageLayout;
    }

    void AddCheckboxRow(XTableLayoutView table, int row, string text, string property)
    {
        table.SetCellView(row, 0, Theme.Checkbox(text, _stackSizes, property));
        table.SetColSpan(row, 0, 2);
    }

    /// <summary>
    /// A label and a number box bound to the stack sizes; with a visibleProperty the row shows only
    /// while that flag is on.
    /// </summary>
    void AddNumberRow(XTableLayoutView table, int row, string text, string property, string visibleProperty)
    {
        var label = new XTextView(text);
        label.TextAlign = XContentAlignment.MiddleLeft;
        label.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
        var number = Theme2.NumericUpDownInt(0, 100000000, 1, _stackSizes, property);

        table.SetCellView(row, 0, label);
        table.SetCellView(row, 1, number);

        if (visibleProperty != null)
        {
            Bind(_stackSizes, visibleProperty, label, nameof(Visible), XObjectBindingType.OneWayToTarget);
            Bind(_stackSizes, visibleProperty, number, nameof(Visible), XObjectBindingType.OneWayToTarget);
        }
    }
}
