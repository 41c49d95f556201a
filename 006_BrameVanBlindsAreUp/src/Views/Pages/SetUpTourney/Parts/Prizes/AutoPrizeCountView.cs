/*
 * Lets the user choose how many prizes are paid as entries grow, either from a preset percentage
 * list or from an editable custom list. It shows a table of entry ranges beside a custom-threshold
 * editor and a MinimumPrizeListView. Model property changes and cell clicks all lead to
 * UpdateTablesDelayed, which raises _loading and starts a 100 ms delayed task that runs
 * UpdateTables. UpdateTables redraws the ranges, highlights the row matching PrizeCountHighlighted
 * and, in Custom mode, loads that row's threshold into the numeric box. A user edit of that box is
 * written back through XPlacesPaidArrays.UpdateCustomPlacesPaid, and a redraw follows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{

public partial class AutoPrizeCountView : XLib.Views.XLinearLayoutView
{
    BrameVan.BlindsAreUp.Models.XBlindsModel _blindsModel;
    BrameVan.BlindsAreUp.ViewModels.Pages.MoneyAndPrizesPageModel _moneyAndPrizesPageModel;

    XLib.Views.XCheckboxView _chkAutoPrizeCountSelected;
    XLib.Views.XTableLayoutView _placesPaidTable;
    /// <summary>
    /// Box holding the custom threshold label and numeric editor; UpdateTables shows it only in
    /// Custom mode.
    /// </summary>
    XLib.Views.XTableLayoutView _layoutCustomPlacesPaid;
    XLib.Views.XCustomButton _btnResetCustom;
    XLib.Views.XTextView _txtCustomPlacesLabel;
    XLib.Views.XNumericUpDownInt _numericCustomPlacesPaid;
    MinimumPrizeListView _minimumPrizeListView;
    XLib.XDelayedTask _delayedUpdateTables;
    /// <summary>
    /// True while a table rebuild is pending or running. The numeric ValueChanged handler ignores
    /// changes while it is set, so values that UpdateTables writes into the box are not sent back
    /// to the model.
    /// </summary>
    bool _loading = true;

    public AutoPrizeCountView(BrameVan.BlindsAreUp.ViewModels.XPagesViewModel pagesViewModel,
                              BrameVan.BlindsAreUp.ViewModels.Pages.MoneyAndPrizesPageModel moneyAndPrizesPageModel)
    {
        _blindsModel = pagesViewModel.BlindsModel;
        _moneyAndPrizesPageModel = moneyAndPrizesPageModel;

        var pm = _blindsModel.PayoutCalculatorModel;

        _chkAutoPrizeCountSelected = Theme2.CheckboxHeading("Automatically select number of prizes");
        // The heading checkbox reflects AutoPrizeCountSelected and is enabled only when the user
        // has the auto prize feature.
        _chkAutoPrizeCountSelected.BindToSource("Checked", pm, "AutoPrizeCountSelected");
        _chkAutoPrizeCountSelected.BindToSource("Enabled", pagesViewModel, "UserHasFeatureAutoPrizeCalc");
        Add(_chkAutoPrizeCountSelected);

        var txtPlacesHeader = Theme2.Text("Top places paid:");
        txtPlacesHeader.Margins = txtPlacesHeader.Margins.WithLeftSetTo(18);
        Add(txtPlacesHeader);

        _btnResetCustom = new XLib.Views.XCustomButton("", DoResetCustom);
        // With GoneWhenNotVisible false, the hidden button keeps its slot, so the radio row does
        // not reflow when Custom mode hides it.
        _btnResetCustom.GoneWhenNotVisible = false;
        _btnResetCustom.Margins = new XLib.Drawing.XThickness(9, 6, 0, 6);
        _btnResetCustom.Padding = new XLib.Drawing.XThickness(12, 2);
        _btnResetCustom.FontSize = _btnResetCustom.FontSize * 0.9f;
        _btnResetCustom.BindToSource("Enabled", pm, "AutoPrizeCountActive");

        var radioLayout = new XLib.Views.XLinearLayoutView(XLib.Views.XOrientation.Horizontal);
        radioLayout.Margins = radioLayout.Margins.WithBottomSetTo(3);
        radioLayout.BindToSource("Enabled", pm, "AutoPrizeCountActive");
        radioLayout.Add(Theme2.RadioButton("10%"));
        radioLayout.Add(Theme2.RadioButton("15%"));
        radioLayout.Add(Theme2.RadioButton("20%"));
        radioLayout.Add(Theme2.RadioButton("25%"));
        radioLayout.Add(Theme2.RadioButton("Custom"));
        radioLayout.Add(_btnResetCustom);
        Add(radioLayout);

        // The converter maps XPlacesPaid values to radio indexes, so the order in which the radio
        // buttons were added to radioLayout decides which value each one selects.
        var radioGroup = new XLib.Views.XRadioButtonGroup(new XLib.XEnumIntConverter(typeof(BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaid)));
        radioGroup.AddRadioButtonsFrom(radioLayout);
        radioGroup.BindToSource("CheckedIndexEnum", pm, "PlacesPaid");

        var chkAutoPrizeIncludeRebuys = Theme.Checkbox("Include number of rebuys", pm, "AutoPrizeIncludeRebuys", -1);
        chkAutoPrizeIncludeRebuys.Margins = chkAutoPrizeIncludeRebuys.Margins.WithBottomSetTo(6);
        chkAutoPrizeIncludeRebuys.BindEnabledTo(pm, "AutoPrizeCountActive");
        // The rebuy option is shown only when the stack sizes allow rebuys.
        chkAutoPrizeIncludeRebuys.BindVisibleTo(_blindsModel.StackSizes, "RebuysAvailable");
        Add(chkAutoPrizeIncludeRebuys);

        _placesPaidTable = new XLib.Views.XTableLayoutView();
        _placesPaidTable.WidthFillParent = true;
        _placesPaidTable.Margins = new XLib.Drawing.XThickness(9, 3, 0, 9);
        // The cells draw only right and bottom borders (see CreatePlacesPaidCell); together with
        // these table borders they form a full grid.
        _placesPaidTable.Borders = new XLib.Drawing.XThickness(1, 1, 0, 0); // Left + top only

        // Header cells are created with prize count 0, so they get no click handler.
        _placesPaidTable.SetCellView(0, 0, CreatePlacesPaidCell(0, "Entries"));
        _placesPaidTable.SetCellView(0, 1, CreatePlacesPaidCell(0, "Number\nof prizes"));

        // One row per prize count from 1 to MaxConfigurablePlacesPaid; a click on either cell of
        // row i highlights prize count i.
        for (int i = 1; i <= BrameVan.BlindsAreUp.Models.XPayoutCalculatorModel.MaxConfigurablePlacesPaid; i++)
        {
            _placesPaidTable.SetCellView(i, 0, CreatePlacesPaidCell(i));
            _placesPaidTable.SetCellView(i, 1, CreatePlacesPaidCell(i));
        }

        _txtCustomPlacesLabel = Theme2.Text(null);
        _txtCustomPlacesLabel.MarginsAll = 9;
        // The 1–200 range matches the 200 upper bound used when validating the last threshold.
        _numericCustomPlacesPaid = Theme2.NumericUpDownInt(1, 200);
        _numericCustomPlacesPaid.Margins = new XLib.Drawing.XThickness(12, 0, 12, 6);
        _numericCustomPlacesPaid.ValueChanged += _numericCustomPlacesPaid_ValueChanged;

        _layoutCustomPlacesPaid = new XLib.Views.XTableLayoutView();
        _layoutCustomPlacesPaid.Margins = new XLib.Drawing.XThickness(0, 0, 0, 9);
        _layoutCustomPlacesPaid.BordersAll = 1;
        _layoutCustomPlacesPaid.Add(_txtCustomPlacesLabel);
        _layoutCustomPlacesPaid.Add(_numericCustomPlacesPaid);
        _numericCustomPlacesPaid.BindToSource("Enabled", pm, "AutoPrizeCountActive");

        _minimumPrizeListView = new MinimumPrizeListView(_blindsModel);
        _minimumPrizeListView.Margins = new XLib.Drawing.XThickness(0, 0, 0, 0);

        var rightColumn = new XLib.Views.XLinearLayoutView(XLib.Views.XOrientation.Vertical);
        rightColumn.Margins = new XLib.Drawing.XThickness(9, 3, 3, 9);
        rightColumn.Add(_layoutCustomPlacesPaid);
        rightColumn.Add(_minimumPrizeListView);

        var mainTable = new XLib.Views.XTableLayoutView();
        mainTable.Margins = new XLib.Drawing.XThickness(0, 6, 0, 0);
        mainTable.WidthFillParent = true;
        mainTable.SetCellView(0, 0, _placesPaidTable);
        mainTable.SetCellView(0, 1, rightColumn);
        mainTable.SetColumnWidths(-1, -2);
        mainTable.SetCellAlignment(_placesPaidTable, XLib.XContentAlignment.TopCenter);
        mainTable.SetCellAlignment(rightColumn, XLib.XContentAlignment.TopLeft);
        Add(mainTable);

        // A change to the preset or to the custom list clamps the highlight and refreshes the
        // reset button text before the redraw.
        Bind(pm, "PlacesPaid", OnPlacesPaidChanged);
        Bind(pm, "CustomPlacesPaid", OnPlacesPaidChanged);
        Bind(pm, "AutoPrizeCountEnabled", UpdateColors);
        Bind(pm, "AutoPrizeCountActive", UpdateColors);

        // These inputs only change the header text and the ranges, so they go straight to the
        // delayed redraw.
        Bind(pm, "AutoPrizeIncludeRebuys", UpdateTablesDelayed);
        Bind(pm, "ShowTournamentView", UpdateTablesDelayed);
        Bind(_blindsModel.StackSizes, "RebuysAvailable", UpdateTablesDelayed);

        Bind(_blindsModel, "UserSubscriptionLevel", OnPlacesPaidChanged);
        // The example list follows the highlighted row, because its ShowPrizeCount mirrors
        // PrizeCountHighlighted.
        Bind(_moneyAndPrizesPageModel, "PrizeCountHighlighted", _minimumPrizeListView, "ShowPrizeCount");
        Bind(_moneyAndPrizesPageModel, "PrizeCountHighlighted", UpdateTablesDelayed);

        // This must be created before the OnPlacesPaidChanged call below, because that call starts
        // it.
        _delayedUpdateTables = new XLib.XDelayedTask(UpdateTables, 100, true);

        OnPlacesPaidChanged();
        UpdateColors();
    }

    void OnPlacesPaidChanged()
    {
        int maxPlacesPaid = BrameVan.BlindsAreUp.Models.XPayoutCalculatorModel.MaxConfigurablePlacesPaid;

        // Keeps the highlight on an existing table row; for example, with a maximum of 20, a
        // highlight of 25 becomes 20.
        if (_moneyAndPrizesPageModel.PrizeCountHighlighted > maxPlacesPaid)
        {
            _moneyAndPrizesPageModel.PrizeCountHighlighted = maxPlacesPaid;
        }

        UpdateResetCustomButton();
        UpdateTablesDelayed();
    }

    void UpdateTablesDelayed()
    {
        // Raised here as well as in UpdateTables, so numeric changes that arrive before the
        // delayed run are ignored.
        _loading = true;
        _delayedUpdateTables.Start();
    }

    void UpdateTables()
    {
        _loading = true;
        var pm = _blindsModel.PayoutCalculatorModel;
        // Rebuys count only when the tournament view is on, rebuys are available and the option is
        // ticked; here this changes only the header text.
        bool includeRebuys = (pm.ShowTournamentView && _blindsModel.StackSizes.RebuysAvailable && pm.AutoPrizeIncludeRebuys);

        // Element i is the entry count at which i+1 prizes start; the table shows each element as
        // the start of row i+1.
        var placesPaidArray = BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPlacesPaidArray(
                                                                                 pm.PlacesPaid, pm);

        if (placesPaidArray[0] == 2)
        {
            placesPaidArray[0] = 2;
        }

        int highlightedPrizeCount = _moneyAndPrizesPageModel.PrizeCountHighlighted;
        // Stays -1 unless the loop meets the highlighted row; the Custom branch asserts that it
        // was found.
        int highlightedEntriesStart = -1;

        SuspendLayout();

        _placesPaidTable.GetCellView(0, 0).Text = includeRebuys ? "Entries\n+Rebuys" : "Entries";

        for (int prizeIndex = 0; prizeIndex < placesPaidArray.Length; prizeIndex++)
        {
            int prizeCount = 1 + prizeIndex;
            // Row 0 holds the headers, so prize index i is drawn on table row i+1.
            int tableRow = 0 + prizeIndex + 1;
            bool isHighlightedRow = prizeCount == highlightedPrizeCount;
            XLib.Views.XView entriesView = _placesPaidTable.GetCellView(tableRow, 0);
            XLib.Views.XView prizesView = _placesPaidTable.GetCellView(tableRow, 1);
            var backColor = isHighlightedRow ? Color.LightSteelBlue : Theme.ControlsBackColor;
            entriesView.BackColor = prizesView.BackColor = backColor;

            // The start is at least 2 entries, and the end is one below the next threshold. For
            // example, thresholds {2, 8, 12} give "2 - 7" (1 prize), "8 - 11" (2 prizes) and "12+"
            // (3 prizes).
            int numEntriesStart = Math.Max(2, placesPaidArray[prizeIndex]);
            int numEntriesEnd = numEntriesStart;

            if (isHighlightedRow)
            {
                highlightedEntriesStart = numEntriesStart;
            }

            if (prizeIndex < placesPaidArray.Length - 1)
            {
                numEntriesEnd = placesPaidArray[prizeIndex + 1] - 1;
                entriesView.Text = $"{numEntriesStart} - {numEntriesEnd}";
            }
            else
            {
                entriesView.Text = $"{numEntriesStart}+";
            }

            prizesView.Text = prizeCount.ToString();
        }

        // The custom editor is shown only in Custom mode and only when the highlighted row was
        // inside the array; otherwise it is hidden.
        if (pm.PlacesPaid == BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaid.Custom &&
            XLib.XLog.Assert(highlightedEntriesStart != -1, "highlightedEntriesStart", "UpdateTables"))
        {
            // The first threshold cannot be edited (the ValueChanged handler rejects index 0), so
            // for one prize only the label is shown.
            if (highlightedPrizeCount == 1)
            {
                _txtCustomPlacesLabel.Text = "Pay 1 prize";
                _numericCustomPlacesPaid.Visible = false;
            }
            else
            {
                _txtCustomPlacesLabel.Text = $"Pay {highlightedPrizeCount} prizes when\nEntries reach:";
                _numericCustomPlacesPaid.Visible = true;
            }

            // The bounds are set before Value, so the new value is held against this row's range
            // rather than the previous row's.
            UpdateCustomNumericMinMax();

            // _loading is still true here, so any ValueChanged this raises is ignored.
            _numericCustomPlacesPaid.Value = highlightedEntriesStart;
            // Clears any pink out-of-range color left from an earlier edit.
            _numericCustomPlacesPaid.ValueBackColor = BackColor;
            _layoutCustomPlacesPaid.Visible = true;
        }
        else
        {
            _layoutCustomPlacesPaid.Visible = false;
        }

        // The reset button is hidden in Custom mode, which the assert in DoResetCustom relies on.
        _btnResetCustom.Visible = (pm.PlacesPaid != BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaid.Custom);
        ResumeLayout();
        // From here on, user edits in the numeric box are applied.
        _loading = false;
    }

    void UpdateResetCustomButton()
    {
        var pm = _blindsModel.PayoutCalculatorModel;

        // The text is updated only for presets; in Custom mode the button is hidden.
        if (pm.PlacesPaid != BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaid.Custom)
        {
            _btnResetCustom.Text = "Copy " +
                BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPctString(pm.PlacesPaid) + " list to Custom";
        }
    }

    async void DoResetCustom()
    {
        // When called off the UI thread, the method posts itself to the UI thread and returns.
        if (PostIfNotOnUIThread(DoResetCustom))
        {
            return;
        }

        var placesPaid = _blindsModel.PayoutCalculatorModel.PlacesPaid;

        // Aborts, with a log entry, if the mode is already Custom, since there is no preset to
        // copy.
        if (!XLib.XLog.Assert(placesPaid != BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaid.Custom, "DoResetCustom", "DoResetCustom"))
        {
            return;
        }

        var messageBoxResult = await XLib.Views.XMessageBox.ShowMessageAsync(
                                "Copy Top " +
                                BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPctString(placesPaid) +
                                " Places Paid to the Custom list?",
                                "Reset Custom Places Paid?",
                                XLib.Views.XMessageBoxButtons.OkCancel);

        if (messageBoxResult)
        {
            SuspendLayout();
            // The custom list is filled from the preset's array before PlacesPaid switches to
            // Custom, so handlers bound to PlacesPaid already see the copied list.
            _blindsModel.PayoutCalculatorModel.CustomPlacesPaid = new List<int>(
                BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPlacesPaidArray(
                placesPaid));
            _blindsModel.PayoutCalculatorModel.PlacesPaid = BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaid.Custom;
            ResumeLayout();
        }
    }

    void _numericCustomPlacesPaid_ValueChanged(object sender, EventArgs e)
    {
        // Ignores changes made by UpdateTables while it loads the box.
        if (_loading)
        {
            return;
        }

        var pm = _blindsModel.PayoutCalculatorModel;

        var placesPaidArray = BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPlacesPaidArray(
                                                                                 pm.PlacesPaid, pm);

        int highlightedPrizeCount = _moneyAndPrizesPageModel.PrizeCountHighlighted;
        // For example, 3 highlighted prizes give index 2.
        int prizeIndex = highlightedPrizeCount - 1;

        int maxPlacesPaid = 200;

        int customPlacesPaid = _numericCustomPlacesPaid.Value;

        // Index 0 (the one-prize threshold) is not editable from this box.
        if (!XLib.XLog.Assert(prizeIndex >= 1, "prizeIndex >= 1", "_numericCustomPlacesPaid_ValueChanged"))
        {
            return;
        }

        if (!XLib.XLog.Assert(prizeIndex < placesPaidArray.Length, "prizeIndex < placesPaidArray.Length",
                              "_numericCustomPlacesPaid_ValueChanged"))
        {
            return;
        }

        // The new threshold must lie strictly between its neighbours. For example, thresholds {2,
        // 8, 12} with 2 prizes highlighted allow 3 to 11; the last row's upper bound is 200.
        int minValue = placesPaidArray[prizeIndex - 1] + 1;

        int maxValue = prizeIndex == placesPaidArray.Length - 1
                                     ? maxPlacesPaid 
                                     : placesPaidArray[prizeIndex + 1] - 1;

        // An out-of-range value is marked pink and not saved; the model keeps its old threshold.
        if (customPlacesPaid < minValue || customPlacesPaid > maxValue)
        {
            _numericCustomPlacesPaid.ValueBackColor = Color.LightPink;
        }
        else
        {
            _numericCustomPlacesPaid.ValueBackColor = BackColor;

            BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.UpdateCustomPlacesPaid(highlightedPrizeCount,
                                                                                     customPlacesPaid,
                                                                                     pm);
            UpdateTablesDelayed();
        }

        // Recomputes the box limits from the thresholds after the change.
        UpdateCustomNumericMinMax();
    }

    void UpdateCustomNumericMinMax()
    {
        var pm = _blindsModel.PayoutCalculatorModel;

        var placesPaidArray = BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPlacesPaidArray(
                                                                                 pm.PlacesPaid, pm);

        int maxPlacesPaid = 200;

        int prizeIndex = _moneyAndPrizesPageModel.PrizeCountHighlighted - 1;

        // For the first row the minimum is 2, the same floor the table uses for range starts.
        int minValue = prizeIndex == 0 ? 2 : placesPaidArray[prizeIndex - 1] + 1;
        int maxValue = prizeIndex == placesPaidArray.Length - 1
                               ? maxPlacesPaid
                               : placesPaidArray[prizeIndex + 1] - 1;

        _numericCustomPlacesPaid.MinValue = minValue;
        _numericCustomPlacesPaid.MaxValue = maxValue;
    }

    void UpdateColors()
    {
        var pm = _blindsModel.PayoutCalculatorModel;
        // Everything is drawn gray when automatic counting is inactive.
        var color = pm.AutoPrizeCountActive ? Color.Black : Color.Gray;
        SetPropertyAllViews("BorderColor", color, false);
        SetPropertyAllViews("ForeColor", color, false);
        // Set after the pass over all views, so the heading checkbox follows AutoPrizeCountEnabled
        // instead of AutoPrizeCountActive.
        _chkAutoPrizeCountSelected.ForeColor = pm.AutoPrizeCountEnabled ? Color.Black : Color.Gray;
    }

    /// <summary>
    /// rowPrizeCount 0 marks a header cell, which gets no click handler; headerText also makes the
    /// cell bold.
    /// </summary>
    XLib.Views.XTextView CreatePlacesPaidCell(int rowPrizeCount, string headerText = null)
    {
        int prizeCount = rowPrizeCount;

        var txt = new XLib.Views.XTextView();

        if (headerText != null)
        {
            txt.Text = headerText;
            txt.BoldFont = true;
        }

        if (prizeCount > 0)
        {
            txt.Click += (s, e) =>
            {
                // Setting the highlight triggers, through the bindings, a redraw of this table and
                // of the example list.
                _moneyAndPrizesPageModel.PrizeCountHighlighted = prizeCount;
            };
        }

        txt.Padding = new XLib.Drawing.XThickness(12, 0);

        // Right + bottom only
        txt.Borders = new XLib.Drawing.XThickness(0, 0, 1, 1);
        txt.TextAlign = XLib.XContentAlignment.MiddleCenter;
        txt.WordWrap = false;

        return txt;
    }
}

}
