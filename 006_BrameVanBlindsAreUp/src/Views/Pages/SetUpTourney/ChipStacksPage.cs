/*
 * Builds a scrolling setup page from four parts. The Stack Sizes table's checkboxes and number
 * boxes bind to the schedule's chip stack settings. A summary table of the schedule comes next,
 * then a chip calculator panel bound to the blinds model's starting stack calculator, then a chip
 * display format panel bound to the schedule. Each panel's expanded state comes from a page model.
 * The calculator's ChipCountsChanged event and changes to either format flag lead to
 * UpdateChipCounts, which copies the calculator's arrays into two chip count views and writes the
 * value and count totals under them.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney;

/// <summary>
/// Edits the players' chip stacks of the current tournament settings: the starting stack and, each
/// when offered, the rebuy, add-on and early bird chips. The summary table below shows the result;
/// the chip calculator finds the chips of a stack from the chip set, and the display format says
/// how chip values are shown.
/// </summary>
public class ChipStacksPage : XPageBaseView
{
    /// <summary>
    /// Holds only the expanded state that the three panels bind to.
    /// </summary>
    readonly ChipStacksPageModel _pageModel = new();
    /// <summary>
    /// The schedule's chip stack settings, and the source AddCheckboxRow and AddNumberRow fall back
    /// on when none is passed.
    /// </summary>
    readonly XChipStackSizes _stackSizes;
    readonly XStartingStackCalculatorModel _chipCalc;
    /// <summary>
    /// Counts keyed by chip value: this view holds one starting stack and the next holds all
    /// stacks, both filled by UpdateChipCounts.
    /// </summary>
    readonly XChipsCountsView _startingStackChipsView = new();
    readonly XChipsCountsView _totalChipsView = new();
    /// <summary>
    /// Text lines under the two chip views, giving the formatted total value and the chip count.
    /// </summary>
    readonly XTextView _txtStartingStackChips = Theme2.TextLine();
    readonly XTextView _txtTotalChips = Theme2.TextLine();

    public ChipStacksPage(XPageViewType pageType, XPagesViewModel pagesViewModel) : base(pageType, pagesViewModel)
    {
        Title = "Chip Stacks";

        // Both are set before any row is built, because the row helpers fall back on _stackSizes
        // and the calculator panel binds to _chipCalc.
        _stackSizes = BlindsModel.BlindSchedule.ChipStacks;
        _chipCalc = BlindsModel.StartingStackCalculatorModel;

        var pageLayout = new XLinearLayoutView();
        pageLayout.VerticalScrolling = true;

        var stackSizesPanel = NewExpandablePanelView("Stack Sizes", out XTableLayoutView table);
        stackSizesPanel.BindToSource("Expanded", _pageModel, nameof(_pageModel.StackSizesSectionExpanded));
        table.SetColumnWidths(-2, -1);

        // Each helper call takes the next row; the auto-add checkbox then takes the row after the
        // last number row and spans both columns.
        int row = 0;
        AddNumberRow(table, row++, "Starting Stack", nameof(XChipStackSizes.StartingStackSize), null);

        AddCheckboxRow(table, row++, "Rebuys", nameof(XChipStackSizes.RebuysAvailable));
        AddNumberRow(table, row++, "Rebuy Stack", nameof(XChipStackSizes.RebuyStackSize), nameof(XChipStackSizes.RebuysAvailable));
        AddNumberRow(table, row++, "Max Rebuys per Player", nameof(XChipStackSizes.RebuysMaxPerPlayer), nameof(XChipStackSizes.RebuysAvailable));

        AddCheckboxRow(table, row++, "Add-ons", nameof(XChipStackSizes.AddOnsAvailable));
        AddNumberRow(table, row++, "Add-on Stack", nameof(XChipStackSizes.AddOnStackSize), nameof(XChipStackSizes.AddOnsAvailable));

        AddCheckboxRow(table, row++, "Early Birds", nameof(XChipStackSizes.EarlyBirdsAvailable));
        AddNumberRow(table, row++, "Early Bird Chips", nameof(XChipStackSizes.EarlyBirdChips), nameof(XChipStackSizes.EarlyBirdsAvailable));
        // Has no label column, so it is placed by hand; the one-way binding lets the early bird
        // flag drive its visibility without the checkbox writing back.
        var chkAutoAdd = Theme.Checkbox("Add early bird chips automatically", _stackSizes, nameof(XChipStackSizes.EarlyBirdAutoAdd));
        Bind(_stackSizes, nameof(XChipStackSizes.EarlyBirdsAvailable), chkAutoAdd, nameof(Visible), XObjectBindingType.OneWayToTarget);
        table.SetCellView(row, 0, chkAutoAdd);
        table.SetColSpan(row, 0, 2);

        pageLayout.Add(stackSizesPanel);
        pageLayout.Add(new StacksSummaryTable(BlindsModel.BlindSchedule));
        pageLayout.Add(NewChipCalculatorPanel());
        pageLayout.Add(NewDisplayFormatPanel());
        pageLayout.Add(Theme.ScreenEndSpace());

        ContentView = pageLayout;

        // From here on each calculator change refreshes the counts; UpdateChipCounts posts itself
        // to the UI thread when raised elsewhere.
        _chipCalc.ChipCountsChanged += UpdateChipCounts;
        UpdateChipCounts();
    }

    /// <summary>
    /// The chip set may have changed on its own page, so the calculator takes its chips again.
    /// </summary>
    public override void OnAppearing()
    {
        base.OnAppearing();
        _chipCalc.UpdateChipCountsForChipList(BlindsModel.ChipList);
    }

    XExpandablePanelView NewChipCalculatorPanel()
    {
        var panel = NewExpandablePanelView("Chip Calculator", out XTableLayoutView table);
        panel.BindToSource("Expanded", _pageModel, nameof(_pageModel.ChipCalculatorSectionExpanded));
        table.SetColumnWidths(-2, -1);

        int row = 0;
        // Every row here passes _chipCalc, so these edit the calculator's own settings; its
        // Starting Stack is a separate value from the Stack Sizes row of that name.
        AddCheckboxRow(table, row++, "Calculate chip counts automatically", nameof(XStartingStackCalculatorModel.AutoCalcStartingStack), _chipCalc);
        AddNumberRow(table, row++, "Starting Stack", nameof(XStartingStackCalculatorModel.StartingStackSize), null, _chipCalc);
        // Chip values to use are limited to 1–12 and the weight to 1–5; other rows keep the
        // default range 0 to 100,000,000.
        AddNumberRow(table, row++, "Chip Values to Use", nameof(XStartingStackCalculatorModel.NumberOfChipValuesToUse), null, _chipCalc, 1, 12);
        AddNumberRow(table, row++, "Chip Count Weight", nameof(XStartingStackCalculatorModel.ChipCountWeight), null, _chipCalc, 1, 5);
        AddNumberRow(table, row++, "Players", nameof(XStartingStackCalculatorModel.PlayerCount), null, _chipCalc);
        AddCheckboxRow(table, row++, "Rebuys and Add-ons", nameof(XStartingStackCalculatorModel.EnableRebuysAddons), _chipCalc);
        // Shown only while EnableRebuysAddons is on, read from the same calculator source as the
        // number.
        AddNumberRow(table, row++, "Rebuys and Add-ons", nameof(XStartingStackCalculatorModel.RebuysAddonsCount), nameof(XStartingStackCalculatorModel.EnableRebuysAddons), _chipCalc);
        AddCheckboxRow(table, row++, "Include chips to colour up", nameof(XStartingStackCalculatorModel.IncludeColorUpChips), _chipCalc);

        // Both count views draw their chips from the blinds model's chip list.
        _startingStackChipsView.ChipList = BlindsModel.ChipList;
        _totalChipsView.ChipList = BlindsModel.ChipList;
        // Each heading, chip view and total line gets a full-width row of its own below the
        // settings rows.
        foreach (var view in new XView[] { Theme2.Heading("Starting Stack Chips"), _startingStackChipsView, _txtStartingStackChips,
                     Theme2.Heading("All Chips"), _totalChipsView, _txtTotalChips })
        {
            table.SetCellView(row, 0, view);
            table.SetColSpan(row++, 0, 2);
        }
        return panel;
    }

    XExpandablePanelView NewDisplayFormatPanel()
    {
        var schedule = BlindsModel.BlindSchedule;
        var panel = NewExpandablePanelView("Display Format - Chips", out XTableLayoutView table);
        panel.BindToSource("Expanded", _pageModel, nameof(_pageModel.DisplayFormatSectionExpanded));

        AddCheckboxRow(table, 0, "Display chip values as Currency", nameof(XBlindSchedule.FormatChipValuesAsCurrency), schedule);
        AddCheckboxRow(table, 1, "Display chip values as 100ths", nameof(XBlindSchedule.FormatChipValuesAs100ths), schedule);
        // BindAndRunNow applies the current format once now and again whenever either flag
        // changes.
        BindAndRunNow(schedule, nameof(XBlindSchedule.FormatChipValuesAsCurrency), UpdateChipFormat);
        BindAndRunNow(schedule, nameof(XBlindSchedule.FormatChipValuesAs100ths), UpdateChipFormat);
        return panel;
    }

    void UpdateChipFormat()
    {
        var schedule = BlindsModel.BlindSchedule;
        // Both views get the same flags; UpdateChipCounts then rewrites the total texts, which go
        // through the schedule's formatting too.
        _startingStackChipsView.SetFormattingOptions(schedule.FormatChipValuesAsCurrency, schedule.FormatChipValuesAs100ths);
        _totalChipsView.SetFormattingOptions(schedule.FormatChipValuesAsCurrency, schedule.FormatChipValuesAs100ths);
        UpdateChipCounts();
    }

    /// <summary>
    /// Shows the calculator's counts under each chip of the set, for one starting stack and for all
    /// the players' stacks.
    /// </summary>
    void UpdateChipCounts()
    {
        // Off the UI thread the method posts itself there and returns, so the views are only
        // touched on the UI thread.
        if (PostIfNotOnUIThread(UpdateChipCounts)) return;

        // Cleared first so values missing from the new result do not linger from the last one.
        _startingStackChipsView.ChipCounts.Clear();
        _totalChipsView.ChipCounts.Clear();
        // The three calculator arrays are parallel: slot i holds a chip value, its count in one
        // starting stack and its count over all stacks; e.g. value 25 with counts 8 and 80 puts 8
        // under the 25 chip above and 80 below.
        for (int i = 0; i < _chipCalc.StartingStackChipValues.Length; i++)
        {
            int chipValue = _chipCalc.StartingStackChipValues[i];
            // Slots with a value of 0 or less are left out.
            if (chipValue <= 0) continue;
            // Keyed by value, so if two slots share a value the later slot's counts win.
            _startingStackChipsView.ChipCounts[chipValue] = _chipCalc.StartingStackChipCounts[i];
            _totalChipsView.ChipCounts[chipValue] = _chipCalc.TotalChipCounts[i];
        }
        _startingStackChipsView.UpdateChipDisplayDelayed();
        _totalChipsView.UpdateChipDisplayDelayed();

        var schedule = BlindsModel.BlindSchedule;
        // N0 prints counts with group separators and no decimals, e.g. 12500 as "12,500" in an
        // English culture, while values follow the currency and 100ths flags.
        _txtStartingStackChips.Text = $"{schedule.FormatChipValue(_chipCalc.TotalStartingStackChipsValue)} in {_chipCalc.TotalStartingStackChipsCount:N0} chips";
        _txtTotalChips.Text = $"{schedule.FormatChipValue(_chipCalc.TotalChipsValue)} in {_chipCalc.TotalChipsCount:N0} chips";
    }

    void AddCheckboxRow(XTableLayoutView table, int row, string text, string property, XObject source = null)
    {
        // The checkbox carries its own text, so it spans both columns.
        table.SetCellView(row, 0, Theme.Checkbox(text, source ?? _stackSizes, property));
        table.SetColSpan(row, 0, 2);
    }

    /// <summary>
    /// A label and a number box bound to the stack sizes, or to the given source; with a
    /// visibleProperty the row shows only while that flag is on.
    /// </summary>
    void AddNumberRow(XTableLayoutView table, int row, string text, string property, string visibleProperty, XObject source = null, int minValue = 0, int maxValue = 100000000)
    {
        // A null source means the stack sizes, as for every Stack Sizes row.
        source ??= _stackSizes;
        var label = new XTextView(text);
        label.TextAlign = XContentAlignment.MiddleLeft;
        label.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
        // Step 1 between minValue and maxValue, bound to the property on source.
        var number = Theme2.NumericUpDownInt(minValue, maxValue, 1, source, property);

        table.SetCellView(row, 0, label);
        table.SetCellView(row, 1, number);

        // Label and number are bound one by one so the whole row hides, using the flag on the same
        // source as the number.
        if (visibleProperty != null)
        {
            Bind(source, visibleProperty, label, nameof(Visible), XObjectBindingType.OneWayToTarget);
            Bind(source, visibleProperty, number, nameof(Visible), XObjectBindingType.OneWayToTarget);
        }
    }
}
