/*
 * Builds the prize-pool settings views (a rebuy-knockout option, table fees, a guarantee and the
 * total prize pool) and keeps them in step with the models held in the fields. Each builder adds
 * its views to this layout, then binds refresh callbacks or view properties to model properties,
 * so later model changes redraw the shown values. Most builders call their refresh function once
 * right after binding, so the views show current values before any change. AddMoneyText measures
 * its width limits on its first call and stores them in shared fields that later calls reuse.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;

public partial class XPrizePoolTournamentView2 : XLinearLayoutView
{

    /// <summary>
    /// Preset percentages for the table-fee percent spinner, from 1 to 90. The field is static, so
    /// every instance of the view shares this one array.
    /// </summary>
    private static XDecimal<DecimalParams1>[] _feePercentages = new XDecimal<DecimalParams1>[] {
            XDecimal<DecimalParams1>.From(1),
            XDecimal<DecimalParams1>.From(2),
            XDecimal<DecimalParams1>.From(5),
            XDecimal<DecimalParams1>.From(10),
            XDecimal<DecimalParams1>.From(15),
            XDecimal<DecimalParams1>.From(20),
            XDecimal<DecimalParams1>.From(25),
            XDecimal<DecimalParams1>.From(30),
            XDecimal<DecimalParams1>.From(40),
            XDecimal<DecimalParams1>.From(50),
            XDecimal<DecimalParams1>.From(60),
            XDecimal<DecimalParams1>.From(70),
            XDecimal<DecimalParams1>.From(80),
            XDecimal<DecimalParams1>.From(90),
        };



    /// <summary>
    /// Only read here for PlayerTrackingUsesDatabase, which decides whether the bounty-options
    /// warning is shown.
    /// </summary>
    private XBlindsModel _blindsModel;
    /// <summary>
    /// Only supplies RebuysAvailable here, which shows or hides the rebuy-knockout row.
    /// </summary>
    private XChipStackSizes _stackSizes;
    /// <summary>
    /// The model that almost every section reads from and binds to, for amounts, toggles and
    /// formatted strings.
    /// </summary>
    private XPayoutCalculatorModel _payoutCalculatorModel;

#region Constructors

#endregion
#region Buy-ins

#endregion
#region Rebuys

    /// <summary>
    /// Adds a row holding the rebuy-knockout checkbox and a help button. The checkbox is bound one
    /// way, from model to view, so user clicks reach the model only through the Click handler. That
    /// handler refuses the change once any rebuys exist.
    /// </summary>
    private void AddSubSection_RebuysAddKnockouts()
    {
        var layout = AddSectionHorizontalLayout(this);
        layout.Margins = layout.Margins.WithBottomSetTo(9);
        var chkRebuysAddKnockouts = Theme2.Checkbox("Add Knockout on Rebuy");
        chkRebuysAddKnockouts.Margins = chkRebuysAddKnockouts.Margins.WithLeftSetTo(9);
        layout.Add(chkRebuysAddKnockouts);
        // The whole row, help button included, is hidden while the stack sizes report no rebuys
        // available.
        Bind(
            _stackSizes, nameof(XChipStackSizes.RebuysAvailable),
            layout, nameof(Visible), XObjectBindingType.OneWayToTarget);
        // This is a one-way binding, so model changes update the checkbox but clicking it does not
        // write to the model. The Click handler below does that write.
        Bind(
            _payoutCalculatorModel, nameof(XPayoutCalculatorModel.RebuysAddKnockouts),
            chkRebuysAddKnockouts, nameof(XCheckboxView.Checked), XObjectBindingType.OneWayToTarget);

        var miniHelp = Theme2.MiniHelpButton(ShowRebuyKnockoutHelp);
        miniHelp.HeightFillParent = true;
        layout.Add(miniHelp);

        // The handler treats Checked as the user's new choice. When Rebuys is above zero, it shows
        // an error and puts the model's value back into the checkbox. Otherwise it copies the
        // choice into the model.
        chkRebuysAddKnockouts.Click += (s, e) =>
        {
            if (_payoutCalculatorModel.Rebuys > 0)
            {
                XMessageBox.ShowMessage("This setting cannot be changed after Rebuys have been added.", "Error");
                chkRebuysAddKnockouts.Checked = _payoutCalculatorModel.RebuysAddKnockouts;
            }
            else
            {
                _payoutCalculatorModel.RebuysAddKnockouts = chkRebuysAddKnockouts.Checked;
            }
        };

        // A local function passed as the help button's callback. It only shows a fixed caption and
        // message.
        void ShowRebuyKnockoutHelp()
        {
            string caption = "Add Knockout on Rebuy";
            string message =
                "Enable this option to add a Knockout when adding a Rebuy.\r\n" +
                "\r\n" +
                "When tracking players in Player Database mode, this option allows you to select a 'Knocked Out by' player when adding a Rebuy, and will let you see the order in which players rebuy in the player lists and Game History file.\r\n" +
                "\r\n" +
                "On the Run Tournament screen, the Knockouts count will increase whenever a Rebuy is added.\r\n" +
                "\r\n" +
                "On the Sidebar, 'Players Left' will show the number of remaining players, and Total Entries will equal the number of Entries plus Rebuys.\r\n" +
                "\r\n" +
                "Undoing a Rebuy will not undo the Knockout that was added, and the player will revert to being out of the tournament.\r\n" +
                "\r\n" +
                "When this option is not enabled, the number of Knockouts will not increase when a Rebuy is added. 'Players Left' will show number of remaining players and just the number of Entries (without any Rebuys).\r\n" +
                "\r\n" +
                "Use Rebuys instead of Re-Entries to allow a player to buy back into a game with a cost and chip stack that are different from the initial Buy-in and Starting Stack.";
            XMessageBox.ShowMessage(message, caption);
        }
    }

#endregion
#region Add-ons

#endregion
#region Bounties

    /// <summary>
    /// Only warns and blocks nothing. It fires just when players are tracked through the database
    /// and at least one player has been counted.
    /// </summary>
    private void ShowOptionsChangedMessageIfNecessary()
    {
        if (_blindsModel.PlayerTrackingUsesDatabase && _payoutCalculatorModel.Players > 0)
        {
            XMessageBox.ShowMessage("Changing Bounty options after the Tournament has started may result in inconsistent Bounty counts.", "Warning");
        }
    }

#endregion
#region Extras

    #endregion

    #region Table Fees

    /// <summary>
    /// Builds a heading row with the Table Fees checkbox and Fixed/Percentage radio buttons, then a
    /// row with the fee controls. In Fixed mode only the fixed-amount spinner shows. In Percentage
    /// mode the percent spinner, the subtotal and the computed deduction show instead. The whole
    /// fee row and the radio buttons are hidden while ShowTableFees is false.
    /// </summary>
    private void AddTableFeesSection()
    {
        var chkTableFees = Theme2.CheckboxHeading("Table Fees", _payoutCalculatorModel, nameof(XPayoutCalculatorModel.ShowTableFees));
        chkTableFees.Margins = chkTableFees.Margins.WithTopSetTo(0);
        var optFixedAmount = new XRadioButtonView("Fixed");
        var optPercentage = new XRadioButtonView("Percentage");
        var optionsLayout = new XTableLayoutView();
        optionsLayout.Margins = new XThickness(0, 0, 6, 0);
        optionsLayout.SetCellView(0, 0, optFixedAmount);
        optionsLayout.SetCellView(0, 1, optPercentage);
        optionsLayout.BindVisibleTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.ShowTableFees));
        // The group is filled from the radio buttons in optionsLayout. The index mapping below
        // relies on Fixed sitting in column 0 and Percentage in column 1.
        XRadioButtonGroup optionsGroup = new XRadioButtonGroup();
        optionsGroup.AddRadioButtonsFrom(optionsLayout); ;
        XTableLayoutView headingTable = new XTableLayoutView();
        Theme2.ApplyLightDivider(headingTable);
        headingTable.WidthFillParent = true;
        headingTable.SetColumnWidths(-2f, -1f, -1f);
        headingTable.SetCellView(0, 0, chkTableFees, XContentAlignment.MiddleLeft);
        headingTable.SetCellView(0, 1, optionsLayout, XContentAlignment.MiddleCenter);
        Add(headingTable);

        // Pushes the model's mode into the radio group, with index 1 for Percentage and 0 for
        // Fixed. Suspending layout batches the relayout that the check change may cause.
        void UpdateOptionsGroupCheckedIndexFromSource()
        {
            SuspendLayout();
            optionsGroup.CheckedIndex = _payoutCalculatorModel.TableFeesUsePercentage ? 1 : 0;
            ResumeLayout();
        }

        // Writes the user's choice back to the model. Only optPercentage is read, so checking
        // Fixed stores false.
        void UpdateSourceFromOptionsGroupCheckedIndex()
        {
            SuspendLayout();
            _payoutCalculatorModel.TableFeesUsePercentage = optPercentage.Checked;
            ResumeLayout();
        }

        // BindAndRunNow also runs the update at once, so the radios start out matching the model.
        // If setting CheckedIndex raises CheckedViewChanged, the handler only writes back the
        // value it just read from the model.
        BindAndRunNow(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesUsePercentage), UpdateOptionsGroupCheckedIndexFromSource);
        optionsGroup.CheckedViewChanged += (s, e) => UpdateSourceFromOptionsGroupCheckedIndex();

        XTableLayoutView sectionTable = AddSectionTable(this);
        sectionTable.MarginsAll = 0;
        sectionTable.Padding = sectionTable.Padding.WithRightSetTo(9);
        // The fixed-amount spinner is bound to TableFeesFixedAmount. The "-" prefix shows the fee
        // as a deduction. The NotTrue converter makes it visible only in Fixed mode.
        var numFeeFixedAmount = Theme2.NumericUpDownMoneyInt(XPayoutCalculatorModel.MoneyAmounts, _payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesFixedAmount));
        numFeeFixedAmount.ValueBackColor = XPayoutCalculatorModel.MoneyBackColor;
        numFeeFixedAmount.ValuePrefix = "-";
        numFeeFixedAmount.BoldFont = true;
        numFeeFixedAmount.Margins = numFeeFixedAmount.Margins.WithRightSetTo(2);
        numFeeFixedAmount.Padding = numFeeFixedAmount.Padding.WithTopSetTo(6).WithBottomSetTo(6);
        numFeeFixedAmount.ValuePadding = new XThickness(6, 0);
        numFeeFixedAmount.BindVisibleTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesUsePercentage), XConverters.NotTrue);
        // A null table and a null property mean this money text is neither placed nor bound here.
        // It goes into feeFixedOrPercentAmounts below, and UpdateTableAndPercentAmounts sets its
        // text.
        var txtTableFeesPercentageAmount = AddMoneyText(null, 0, 0, null);
        txtTableFeesPercentageAmount.WidthFillParent = true;
        txtTableFeesPercentageAmount.PaddingAll = 3;
        txtTableFeesPercentageAmount.BindVisibleTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesUsePercentage));
        // Stacks the fixed spinner in row 0 and the computed percentage amount in row 1. Their
        // visibility bindings are opposite, so only one of them shows at a time.
        XTableLayoutView feeFixedOrPercentAmounts = new XTableLayoutView();
        feeFixedOrPercentAmounts.WidthFillParent = true;
        feeFixedOrPercentAmounts.SetCellView(0, 0, numFeeFixedAmount);
        feeFixedOrPercentAmounts.SetCellView(1, 0, txtTableFeesPercentageAmount, XContentAlignment.MiddleCenter);
        // The percent spinner offers the preset list and is limited to 1–100, and its value is
        // bound to TableFeesPercentage.
        var numFeePercent = new XNumericUpDownDecimal1();
        numFeePercent.ValueList = _feePercentages;
        numFeePercent.MinValue = 1;
        numFeePercent.MaxValue = 100;
        numFeePercent.Increment = 1;
        // Margins and padding are copied from the fixed spinner, so both spinners line up in the
        // same column.
        numFeePercent.Margins = numFeeFixedAmount.Margins.WithRightSetTo(2);
        numFeePercent.Padding = numFeeFixedAmount.Padding.WithTopSetTo(6).WithBottomSetTo(6);
        numFeePercent.ValuePadding = new XThickness(6, 0);
        numFeePercent.ValueSuffix = "%";
        numFeePercent.BindValueTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesPercentage));
        numFeePercent.BindVisibleTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesUsePercentage));
        var txtPrizePoolSubTotal = SmallText();
        txtPrizePoolSubTotal.TextAlign = XContentAlignment.MiddleCenter;
        txtPrizePoolSubTotal.Margins = new XThickness(0, 0, 2, 0);
        txtPrizePoolSubTotal.PaddingAll = 4;
        txtPrizePoolSubTotal.BindVisibleTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesUsePercentage));
        sectionTable.SetCellView(0, 0, numFeePercent, XContentAlignment.Fill);
        sectionTable.SetCellView(0, 1, txtPrizePoolSubTotal);
        sectionTable.SetCellView(0, 2, feeFixedOrPercentAmounts);
        sectionTable.BindVisibleTo(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.ShowTableFees));

        // Gives more width to the percent spinner in Percentage mode and uses weighted widths in
        // Fixed mode. It also refreshes the subtotal and the deduction texts.
        void UpdateTableAndPercentAmounts()
        {
            if (_payoutCalculatorModel.TableFeesUsePercentage)
            {
                sectionTable.SetColumnWidths(5, 3, 3);
            }
            else
            {
                sectionTable.SetColumnWidths(-1, -2, -1);
            }

            txtPrizePoolSubTotal.Text = $"Subtotal\n{_payoutCalculatorModel.FormatMoneyAmount(_payoutCalculatorModel.PrizePoolBeforeTableFees)}";
            // The amount is negated before formatting so it reads as a deduction, like the fixed
            // spinner's "-" prefix. For example, 12.5 shows as the formatted value of -12.5.
            txtTableFeesPercentageAmount.Text = $"{_payoutCalculatorModel.FormatMoneyAmount((XDecimal<DecimalParams2>)(-(double)_payoutCalculatorModel.TableFeesPercentageAmount))}";
        }

        // The texts depend on the mode, both amounts and the two formatting options, so each of
        // these properties triggers a refresh. The direct call after the binds fills in the first
        // values.
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesUsePercentage), UpdateTableAndPercentAmounts);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.PrizePoolBeforeTableFees), UpdateTableAndPercentAmounts);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TableFeesPercentageAmount), UpdateTableAndPercentAmounts);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.FormatMoneyAmountsAsCurrency), UpdateTableAndPercentAmounts);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.RoundToNearest), UpdateTableAndPercentAmounts);
        UpdateTableAndPercentAmounts();
    }

    #endregion

    #region Guarantee

    /// <summary>
    /// Builds a three-row grid. Row 0 holds captions, and row 1 holds the guarantee spinner, the
    /// collected amount and the overlay. Row 2 shows how many buy-ins would cover the guarantee and
    /// the overlay. The grid is visible only while ShowPrizePoolGuaranteed is true.
    /// </summary>
    private void AddPrizePoolGuaranteedSection()
    {
        AddCheckboxHeader(this, "Guarantee", _payoutCalculatorModel, nameof(XPayoutCalculatorModel.ShowPrizePoolGuaranteed));
        XTableLayoutView sectionTable = AddSectionTable(this);
        var txtMinimumPrizePool = SmallText("Minimum Prize Pool");
        txtMinimumPrizePool.Margins = new XThickness(18, 0, 0, 0);
        var txtCollected = SmallText("Collected");
        var txtOverlay = SmallText("Overlay");
        txtOverlay.Margins = new XThickness(10, 0, 2, 0);
        sectionTable.SetCellView(0, 0, txtMinimumPrizePool, XContentAlignment.MiddleLeft);
        sectionTable.SetCellView(0, 1, txtCollected, XContentAlignment.MiddleCenter);
        sectionTable.SetCellView(0, 2, txtOverlay, XContentAlignment.MiddleCenter);
        var numMinimumPrize = AddNumericUpDownMoneyAmount(sectionTable, 1, 0, nameof(XPayoutCalculatorModel.PrizePoolGuaranteed));
        var txtCollectedAmount = new XTextView();
        sectionTable.SetCellView(1, 1, txtCollectedAmount, XContentAlignment.MiddleCenter);
        // The overlay text is bound straight to the model's formatted overlay string, so it needs
        // no update code.
        var txtOverlayPrizeAmount = AddMoneyText(sectionTable, 1, 2, nameof(XPayoutCalculatorModel.PrizePoolOverlayString));
        var txtGuaranteedBuyinsRequired = SmallText();
        txtGuaranteedBuyinsRequired.Margins = new XThickness(18, 0, 0, 0);
        txtGuaranteedBuyinsRequired.TextAlign = XContentAlignment.TopLeft;
        txtGuaranteedBuyinsRequired.Padding = txtGuaranteedBuyinsRequired.Padding.WithTopSetTo(0);
        var txtOverlayBuyinsRequired = SmallText();
        txtOverlayBuyinsRequired.Margins = txtOverlay.Margins;
        txtOverlayBuyinsRequired.TextAlign = XContentAlignment.TopRight;
        txtOverlayBuyinsRequired.Padding = txtGuaranteedBuyinsRequired.Padding.WithTopSetTo(0);
        sectionTable.SetCellView(2, 0, txtGuaranteedBuyinsRequired, XContentAlignment.MiddleLeft);
        sectionTable.SetCellView(2, 2, txtOverlayBuyinsRequired, XContentAlignment.MiddleCenter);

        // Refreshes the collected text and turns the amounts into buy-in counts, rounding up. For
        // example, a 1000 guarantee with a 30 buy-in gives 33.3, which rounds up to "(34
        // buy-ins)". An overlay of 250 gives 8.3, which becomes "(9 buy-ins)".
        void UpdateCollectedAndBuyinsRequired()
        {
            var buyinAmount = _payoutCalculatorModel.BuyinAmount;
            var prizePoolGuaranteedAmount = _payoutCalculatorModel.PrizePoolGuaranteed;
            var prizePoolOverlayAmount = _payoutCalculatorModel.PrizePoolOverlay;
            txtCollectedAmount.Text = _payoutCalculatorModel.TournamentPrizePoolAmountString;
            // A buy-in or guarantee of zero or less blanks both counts, which also avoids dividing
            // by a zero buy-in.
            if (buyinAmount <= 0 || prizePoolGuaranteedAmount <= 0)
            {
                txtGuaranteedBuyinsRequired.Text = "";
                txtOverlayBuyinsRequired.Text = "";
            }
            else
            {
                var minBuyinsCount = (int)Math.Ceiling((double)prizePoolGuaranteedAmount / buyinAmount);
                txtGuaranteedBuyinsRequired.Text = $"({minBuyinsCount} buy-in{(minBuyinsCount == 1 ? "" : "s")})";
                var overlayBuyinsCount = (int)Math.Ceiling((double)prizePoolOverlayAmount / buyinAmount);
                // An overlay that rounds up to zero buy-ins, such as no overlay at all, shows
                // nothing instead of "(0 buy-ins)".
                if (overlayBuyinsCount == 0)
                {
                    txtOverlayBuyinsRequired.Text = "";
                }
                else
                {
                    txtOverlayBuyinsRequired.Text = $"({overlayBuyinsCount} buy-in{(overlayBuyinsCount == 1 ? "" : "s")})";
                }
            }
        }

        // Each input of the counts and of the collected text triggers a refresh. The direct call
        // after these binds shows the first values.
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.BuyinAmount), UpdateCollectedAndBuyinsRequired);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TournamentPrizePoolAmountString), UpdateCollectedAndBuyinsRequired);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.PrizePoolGuaranteed), UpdateCollectedAndBuyinsRequired);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.PrizePoolOverlay), UpdateCollectedAndBuyinsRequired);
        UpdateCollectedAndBuyinsRequired();
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.ShowPrizePoolGuaranteed), sectionTable, nameof(Visible));

    }

    /// <summary>
    /// Returns an unplaced text view with its default font scaled by fontSizeAdjust, 0.9 by
    /// default. Its text starts empty when none is given.
    /// </summary>
    private XTextView SmallText(string text = "", float fontSizeAdjust = 0.9f)
    {
        var txt = new XTextView(text);
        txt.FontSize = txt.FontSize * fontSizeAdjust;
        return txt;
    }

    #endregion

    #region Total Prize Pool

    /// <summary>
    /// Adds a two-column row with a bold caption and the total prize pool, whose background turns
    /// to the error colour when the total is negative.
    /// </summary>
    private void AddTotalPrizePoolSection()
    {
        XTableLayoutView sectionTable = AddSectionTable(this);
        sectionTable.ColumnCount = 2;
        sectionTable.Padding = new XThickness(0, 9, 9, 0);
        sectionTable.MarginsAll = 0;
        Theme2.ApplyLightDivider(sectionTable);
        var lblTotalPrizePool = Theme2.BoldText("Total Prize Pool:");
        sectionTable.SetCellView(0, 0, lblTotalPrizePool, XContentAlignment.MiddleRight);
        var txtTotalPrizePool = Theme2.Text();
        txtTotalPrizePool.FillParent = true;
        txtTotalPrizePool.TextAlign = XContentAlignment.MiddleCenter;
        txtTotalPrizePool.FontSize = MoneyAndPrizesPage.MoneyFontSize;
        txtTotalPrizePool.Font.Bold = true;
        txtTotalPrizePool.PaddingAll = 6;
        sectionTable.SetCellView(0, 1, txtTotalPrizePool);
        sectionTable.SetColumnWidths(1, 1);

        void ShowPrizePoolTotalString()
        {
            SuspendLayout();
            XDecimal<DecimalParams2> amount;
            // With the guarantee on, the total is the model's PrizePool. Otherwise it is the
            // amount actually collected for the tournament.
            if (_payoutCalculatorModel.ShowPrizePoolGuaranteed)
            {
                amount = _payoutCalculatorModel.PrizePool;
                txtTotalPrizePool.Text = _payoutCalculatorModel.PrizePoolString;
            }
            else
            {
                amount = _payoutCalculatorModel.TournamentPrizePoolAmount;
                txtTotalPrizePool.Text = _payoutCalculatorModel.TournamentPrizePoolAmountString;
            }
            // The colour comes from the numeric amount chosen above, not from the string, so a
            // negative total is flagged however it is formatted.
            txtTotalPrizePool.BackColor = amount < 0 ?
                MoneyAndPrizesPage.ErrorBackColor :
                XPayoutCalculatorModel.MoneyBackColor;
            ResumeLayout();
        }

        // The refresh runs when the guarantee toggle or either formatted string changes. The
        // amount and colour are worked out again in the same call.
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.ShowPrizePoolGuaranteed), ShowPrizePoolTotalString);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.PrizePoolString), ShowPrizePoolTotalString);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TournamentPrizePoolAmountString), ShowPrizePoolTotalString);
        ShowPrizePoolTotalString();
    }

#endregion
#region UI

    /// <summary>
    /// Adds a divider-style heading checkbox bound to the given source property. Its top margin is
    /// zeroed so it sits flush with the section above.
    /// </summary>
    private XCheckboxView AddCheckboxHeader(XLinearLayoutView target, string text, XObject source, string sourceProperty)
    {
        var chk = Theme2.CheckboxHeadingDivider(text, source, sourceProperty);
        chk.Margins = chk.Margins.WithTopSetTo(0);
        target.Add(chk);
        return chk;
    }

    /// <summary>
    /// Places a label in a table cell. Labels in columns 1 and 2 are centred, while other columns
    /// keep the theme's default alignment.
    /// </summary>
    private XTextView AddLabel(XTableLayoutView table, int row, int col, string text, bool bold = false)
    {
        XTextView label = bold ? Theme2.BoldText(text) : Theme2.Text(text);
        table.SetCellView(row, col, label);
        if (col == 1 || col == 2)
        {
            label.TextAlign = XContentAlignment.TopCenter;
        }
        return label;
    }

    /// <summary>
    /// Places a money spinner bound to the named property of the payout model. It uses the same
    /// money amount list as the fixed table-fee spinner.
    /// </summary>
    private XNumericUpDownDecimal2 AddNumericUpDownMoneyAmount(XTableLayoutView table, int row, int col, string sourceProperty)
    {
        var numAmount = Theme2.NumericUpDownMoneyInt(XPayoutCalculatorModel.MoneyAmounts, _payoutCalculatorModel, sourceProperty);
        table.SetCellView(row, col, numAmount);
        return numAmount;
    }

    /// <summary>
    /// Creates a bold, autosizing money text with the money background colour. A null table leaves
    /// placement to the caller. A null propertyName leaves the text to the caller, as the table-fee
    /// section does.
    /// </summary>
    private XView AddMoneyText(XTableLayoutView table, int row, int col, string propertyName, Func<object, object> converter = null)
    {
        // Disable CurrencyFormat temporarily (we're binding to the already-formatted string)
        XTextView2 txt = new XTextView2("000", false);
        txt.Margins = new XThickness(8, 8, 2, 8);
        txt.Padding = new XThickness(2, 0, 2, 0);
        // The width limits are measured only on the first call and then reused. The minimum is the
        // content width of "9,999". The maximum is the width of "9,999,999" plus margins, borders
        // and padding, because it limits the whole view.
        if (_minWidthMoneyText == -1)
        {
            _minWidthMoneyText = XPlatform.MeasureText(txt.Font, "9,999").Width;
            _maxWidthMoneyText = XPlatform.MeasureText(txt.Font, "9,999,999").Width + txt.DeviceMargins.Horizontal + txt.DeviceBorders.Horizontal + txt.DevicePadding.Horizontal;
        }
        txt.MinimumContentWidth = _minWidthMoneyText;
        txt.MaximumViewWidth = _maxWidthMoneyText;
        txt.AutoSize = true;
        // Autosizing is capped at the starting font size, so long amounts can shrink to fit the
        // width limit.
        txt.AutoSizeMaxFontSize = txt.FontSize;
        txt.TextAlign = XContentAlignment.MiddleCenter;
        txt.BackColor = XPayoutCalculatorModel.MoneyBackColor;
        txt.Font.Bold = true;
        if (propertyName != null)
        {
            // The given converter is passed through to this text binding. When none is given, it
            // stays null.
            txt.BindToSource(nameof(XTextView.Text), _payoutCalculatorModel, propertyName, converter);
        }
        if (table != null)
        {
            table.SetCellView(row, col, txt);
        }
        return txt;
    }

    /// <summary>
    /// -1 means the widths have not been measured yet. AddMoneyText sets both fields together on
    /// its first call.
    /// </summary>
    private int _minWidthMoneyText = -1;
    private int _maxWidthMoneyText = -1;

    #endregion
}
