/*
 * Builds the prize-pool part of the tournament setup form as a vertical stack of sections:
 * buy-ins, rebuys, add-ons, bounties, early birds, extras, then table fees beside the total prize
 * pool. Each section pairs a checkbox header with a table whose cells come from the helper methods
 * at the bottom. Those helpers bind numeric inputs and money text views by property name to the
 * payout calculator model. Section visibility follows flags on either the chip stacks object or
 * the payout calculator model. The constructor sets the shared model fields and the width cache
 * before any section builder runs, because every helper reads them.
 */
using System.Drawing;
using System.Linq;

using BrameVan.BlindsAreUp.Models;

using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    /// <summary>
    /// Displays prize pool tournament
    /// </summary>
    public partial class XPrizePoolTournamentView : XLinearLayoutView
    {
        #region Constructor

        /// <summary>
        /// blindsModel and its BlindSchedule are dereferenced immediately, so both must be non-null
        /// when the view is constructed.
        /// </summary>
        public XPrizePoolTournamentView(XBlindsModel blindsModel)
            : base("PrizePoolPokerView")
        {
            // -1 marks the money-text width bounds as not yet measured. The first AddMoneyText
            // call measures them once, and every later money cell reuses the same bounds.
            _minWidthMoneyText = -1;
            _maxWidthMoneyText = -1;

            // Both model fields must be assigned before the Add*Section calls below, since every
            // helper and binding reads them.
            _stackSizes = blindsModel.BlindSchedule.ChipStacks;
            _payoutCalculatorModel = blindsModel.PayoutCalculatorModel;

            this.WidthFillParent = true;
            this.PaddingAll = 0;

            // Each builder appends to this linear layout, so the call order here is the
            // top-to-bottom order of the sections on screen.
            AddBuyinAmountSection();
            AddRebuysSection();
            AddAddOnsSection();
            AddBountiesSection();
            AddEarlyBirdsSection();
            AddExtrasSection();
            AddTableFeesTotalPrizePoolSection();
        }

        private void AddBuyinAmountSection()
        {
            // create parent table
            var sectionTable = this.AddSectionTable(this);
            // Only the first section gets a top margin of 9. AddSectionTable already gives every
            // table a bottom margin of 9.
            sectionTable.Margins = sectionTable.Margins.WithTopSetTo(9);

            // Row 0 of this table holds bold headings. Because AddLabel spans any column-1 label
            // over two columns, "Entries" also sits above the total in column 2.
            this.AddLabel(sectionTable, 0, 0, "Buy-in Amount", true);
            this.AddLabel(sectionTable, 0, 1, "Entries", true);

            this.AddNumericUpDownMoneyAmount(sectionTable, 1, 0, "BuyinAmount");
            this.AddNumericUpDownCount(sectionTable, 1, 1, "Players", "MaxPlayers");
            // The column-2 cell shows the model's formatted buy-in total, which updates through
            // the Text binding set up in AddMoneyText.
            this.AddMoneyText(sectionTable, 1, 2, "TotalBuyinsString");
        }

        private void AddRebuysSection()
        {
            // The header checkbox and the table's Visible binding further down both use
            // RebuysAvailable on the chip stacks object, so the table follows that flag.
            AddCheckboxHeader(this, "Rebuys", _stackSizes, "RebuysAvailable");

            // create parent table
            var sectionTable = this.AddSectionTable(this);

            // Unlike the buy-in section, these tables leave row 0 empty and use rows 1 and 2 for
            // their labels and inputs.
            this.AddLabel(sectionTable, 1, 0, "Rebuy Amount");
            this.AddLabel(sectionTable, 1, 1, "Rebuys");

            this.AddNumericUpDownMoneyAmount(sectionTable, 2, 0, "RebuyAmount");
            this.AddNumericUpDownCount(sectionTable, 2, 1, "Rebuys", "MaxTotalRebuys");

            this.AddMoneyText(sectionTable, 2, 2, "TotalRebuysString");

            // bind hide section table when not visible
            this.Bind(_stackSizes, "RebuysAvailable", sectionTable, "Visible");
        }

        private void AddAddOnsSection()
        {
            // Same pattern as rebuys, with AddOnsAvailable on the chip stacks object controlling
            // the header and the table's visibility.
            AddCheckboxHeader(this, "Add-ons", _stackSizes, "AddOnsAvailable");

            // create parent table
            var sectionTable = this.AddSectionTable(this);

            this.AddLabel(sectionTable, 1, 0, "Add-on Amount");
            this.AddLabel(sectionTable, 1, 1, "Add-ons");

            this.AddNumericUpDownMoneyAmount(sectionTable, 2, 0, "AddOnAmount");
            this.AddNumericUpDownCount(sectionTable, 2, 1, "AddOns", "MaxTotalAddOns");
            
            this.AddMoneyText(sectionTable, 2, 2, "TotalAddOnsString");
            
            // bind hide section table when not visible
            this.Bind(_stackSizes, "AddOnsAvailable", sectionTable, "Visible");
        }

        private void AddBountiesSection()
        {
            // Bounties take their visibility from ShowBounties on the payout calculator model
            // rather than from the chip stacks object.
            AddCheckboxHeader(this, "Bounties", _payoutCalculatorModel, "ShowBounties");

            // create parent table
            var sectionTable = this.AddSectionTable(this);

            this.AddLabel(sectionTable, 1, 0, "Bounty Amount");
            this.AddLabel(sectionTable, 1, 1, "Bounties");

            // The amount input is kept so the linked-count label can copy its font and match it.
            var numBountyAmount = this.AddNumericUpDownMoneyAmount(sectionTable, 2, 0, "BountyAmount");

            // if bounties are linked to some game then add status for bounties count
            // where the count is automatically set according to other games
            // and bounty count entry is hidden
            var layoutBountyCount = new XTableLayoutView();
            // The label starts empty and gets its text only from the BountiesUserOrLinked binding
            // below.
            XTextView lblBountyCount = this.AddLabel(layoutBountyCount, 0, 0, "");
            lblBountyCount.TextAlign = XContentAlignment.MiddleLeft;
            lblBountyCount.ForeColor = Color.Gray;
            lblBountyCount.Font = numBountyAmount.Font;
            lblBountyCount.Bind(_payoutCalculatorModel, "BountiesUserOrLinked", () =>
            {
                // "N0" formats with group separators and no decimals, e.g. 1234 becomes "1,234".
                lblBountyCount.Text = _payoutCalculatorModel.BountiesUserOrLinked.ToString("N0");
            },
            true);
            // The read-only label and the editable count share this nested table. The ShowBounties
            // and BountiesAreLinked handlers show exactly one of them, depending on
            // BountiesAreLinked.
            var numBountyCount = this.AddNumericUpDownCount(layoutBountyCount, 0, 1, "BountiesUser", "MaxTotalBounties");
            
            // show bounty count total left aligned
            layoutBountyCount.SetCellAlignment(lblBountyCount, XContentAlignment.MiddleLeft);

            // Placing the nested table into cell (2, 1) lets the label and editor share the count
            // column of the section.
            sectionTable.SetCellView(2, 1, layoutBountyCount);

            var txtTotalBounties = this.AddMoneyText(sectionTable, 2, 2, "TotalBountiesString");
            // Besides its text, the total bounty cell takes its background from
            // TotalBountiesBackColor on the model.
            this.Bind(_payoutCalculatorModel, "TotalBountiesBackColor", txtTotalBounties, "BackColor");

            // extra row below
            var bountiesLinkedToLayout = this.AddSectionHorizontalLayout(this);
            bountiesLinkedToLayout.Margins = bountiesLinkedToLayout.Margins.WithTopSetTo(6);

            var txtLinkTo = Theme2.Text("Link to: ");
            txtLinkTo.HeightFillParent = true;
            txtLinkTo.TextAlign = XContentAlignment.MiddleLeft;

            // The Entries link has no Enabled binding, so it stays usable even while the rebuy and
            // add-on links are disabled.
            var chkBuyins = Theme2.Checkbox("Entries", false);
            chkBuyins.Margins = chkBuyins.Margins.WithLeftSetTo(0);
            chkBuyins.BindToSource("Checked", _payoutCalculatorModel, "BountiesLinkToBuyIns");
            
            var chkRebuys = Theme2.Checkbox("Rebuys", false);
            chkRebuys.Margins = chkBuyins.Margins.WithLeftSetTo(0);
            // The rebuy link can only be toggled while rebuys are available on the chip stacks
            // object.
            chkRebuys.BindToSource("Enabled", _stackSizes, "RebuysAvailable");
            chkRebuys.BindToSource("Checked", _payoutCalculatorModel, "BountiesLinkToRebuys");
            
            var chkAddOns = Theme2.Checkbox("Add-ons", false);
            chkAddOns.Margins = chkBuyins.Margins.WithLeftSetTo(0);
            // The add-on link is likewise enabled only while add-ons are available.
            chkAddOns.BindToSource("Enabled", _stackSizes, "AddOnsAvailable");
            chkAddOns.BindToSource("Checked", _payoutCalculatorModel, "BountiesLinkToAddOns");

            bountiesLinkedToLayout.Add(txtLinkTo);
            bountiesLinkedToLayout.Add(chkBuyins);
            bountiesLinkedToLayout.Add(chkRebuys);
            bountiesLinkedToLayout.Add(chkAddOns);

            // extra row below
            var subtractBountiesLayout = this.AddSectionHorizontalLayout(this);
            // These two extra rows are separate layouts outside the section table, so this last
            // row carries the bottom margin of 9 that separates bounties from the next header.
            subtractBountiesLayout.Margins = subtractBountiesLayout.Margins.WithBottomSetTo(9);

            var chkSubtractBountiesLinked = Theme2.Checkbox("Subtract from Buy-ins, Rebuys, Add-ons",
                _payoutCalculatorModel, "SubtractBounties");
            chkSubtractBountiesLinked.Margins = chkSubtractBountiesLinked.Margins.WithLeftSetTo(9);

            subtractBountiesLayout.Add(chkSubtractBountiesLinked);

            // hide sections if 'ShowBounties' is 'false'
            this.Bind(_payoutCalculatorModel, "ShowBounties", () =>
            {
                // All three bounty containers follow ShowBounties together. Grouping the changes
                // between SuspendLayout and ResumeLayout applies them as one layout pass.
                this.SuspendLayout();
                sectionTable.Visible = _payoutCalculatorModel.ShowBounties;
                bountiesLinkedToLayout.Visible = _payoutCalculatorModel.ShowBounties;
                subtractBountiesLayout.Visible = _payoutCalculatorModel.ShowBounties;
                // The count editor and label visibility is set here as well as in the
                // BountiesAreLinked handler, so the pair stays consistent whichever property
                // changes.
                numBountyCount.Visible = !_payoutCalculatorModel.BountiesAreLinked;
                lblBountyCount.Visible = _payoutCalculatorModel.BountiesAreLinked;
                this.ResumeLayout();
            },
            true);

            // show counts, bounty count editbox or status label
            this.Bind(_payoutCalculatorModel, "BountiesAreLinked", () =>
            {
                this.SuspendLayout();
                numBountyCount.Visible = !_payoutCalculatorModel.BountiesAreLinked;
                lblBountyCount.Visible = _payoutCalculatorModel.BountiesAreLinked;
                this.ResumeLayout();
            }, 
            true);
        }

        private void AddEarlyBirdsSection()
        {
            // The header reference is kept because its own visibility depends on the user's
            // early-bird feature, not only on the model flag.
            var chkEarlyBirds = AddCheckboxHeader(this, "Early Birds", _stackSizes, "EarlyBirdsAvailable");
            var sectionTable = this.AddSectionTable(this);

            this.AddLabel(sectionTable, 1, 0, "");
            this.AddLabel(sectionTable, 1, 1, "Early Birds");

            // Only the count column is used. Column 0 holds an empty label so the count lines up
            // with the other sections.
            this.AddNumericUpDownCount(sectionTable, 2, 1, "EarlyBirds", "MaxPlayers");

            // bind hide section table when not available
            // hide too if the level doesn't have early bird feature
            void refresh()
            {
                this.SuspendLayout();
                // Without the feature, both the header and the table are hidden. With the feature
                // but EarlyBirdsAvailable false, the header shows and the table stays hidden.
                chkEarlyBirds.Visible = App.UserHasFeatureEarlyBirds;
                sectionTable.Visible = App.UserHasFeatureEarlyBirds && _stackSizes.EarlyBirdsAvailable;
                this.ResumeLayout();
            }
            this.Bind(_stackSizes, "EarlyBirdsAvailable", refresh, true);
            // The feature check is not a bound property, so a subscription level change re-runs
            // the same refresh.
            App.SubscriptionLevel.Changed += refresh;
            // The explicit call applies the initial state as soon as the section is built.
            refresh();
        }

        private void AddExtrasSection()
        {
            AddCheckboxHeader(this, "Extras", _payoutCalculatorModel, "ShowExtras");

            // create parent table
            var sectionTable = this.AddSectionTable(this);
            
            this.AddLabel(sectionTable, 1, 0, "Extra Amount");
            this.AddLabel(sectionTable, 1, 1, "Extras");

            this.AddNumericUpDownMoneyAmount(sectionTable, 2, 0, "ExtraAmount");
            this.AddNumericUpDownCount(sectionTable, 2, 1, "Extras", "MaxExtras");
            
            this.AddMoneyText(sectionTable, 2, 2, "TotalExtrasString");

            // bind hide section table when not visible
            this.Bind(_payoutCalculatorModel, "ShowExtras", sectionTable, "Visible");
        }

        private void AddTableFeesTotalPrizePoolSection()
        {
            var layout = new XTableLayoutView();
            layout.WidthFillParent = true;
            // Column 0 holds the table fee header (row 0) and amount (row 1). Column 1 holds the
            // total prize pool heading and value via AddLabelAndMoneyText.
            layout.SetColumnWidths(new float[] { -1, -2 }); // 1:2
            this.Add(layout);

            var chkTableFees = Theme2.CheckboxHeadingDivider("Table Fees", _payoutCalculatorModel, "ShowTableFees");
            chkTableFees.Margins = chkTableFees.Margins.WithTopSetTo(0);
            layout.SetCellView(0, 0, chkTableFees);

            var numTableFeesAmount = this.AddNumericUpDownMoneyAmount(layout, 1, 0, "TableFees");
            numTableFeesAmount.GoneWhenNotVisible = false;
            numTableFeesAmount.ValueBackColor = XPayoutCalculatorModel.MoneyBackColor;
            // The "-" prefix presents table fees as a deduction from the pool.
            numTableFeesAmount.ValuePrefix = "-";
            numTableFeesAmount.BoldFont = true;

            this.Bind(_payoutCalculatorModel, "ShowTableFees", () =>
            {
                this.SuspendLayout();
                // Only the fee amount input is hidden. The header checkbox stays so the user can
                // turn fees back on.
                numTableFeesAmount.Visible = _payoutCalculatorModel.ShowTableFees;
                this.ResumeLayout();
            }, true);

            // This fills rows 0 and 1 of column 1 and returns the value view, whose text and
            // colour the handler below sets.
            var txtTotalPrizePool = this.AddLabelAndMoneyText(layout, 0, 1, "Total Prize Pool");
                        
            this.Bind(_payoutCalculatorModel, "TournamentPrizePoolAmountString", () =>
            {
                this.SuspendLayout();
                // The handler is triggered by the string property but reads the numeric amount to
                // pick the colour. For example, -50 gives ErrorBackColor, while 0 or more gives
                // MoneyBackColor.
                long danger = _payoutCalculatorModel.TournamentPrizePoolAmount;
                txtTotalPrizePool.Text = _payoutCalculatorModel.TournamentPrizePoolAmountString;
                txtTotalPrizePool.BackColor = danger < 0 ? MoneyAndPrizesPage.ErrorBackColor : XPayoutCalculatorModel.MoneyBackColor;
                this.ResumeLayout();
            }, true);
        }

        #endregion Constructor

        /// <summary>
        /// Creates a full-width, three-column table with a bottom margin of 9 and appends it to the
        /// end of the given layout. The columns hold the amount, the count and the money total.
        /// </summary>
        private XTableLayoutView AddSectionTable(XLinearLayoutView layout)
        {
            XTableLayoutView sectionTable = new XTableLayoutView();
            sectionTable.Margins = new XThickness(0, 0, 0, 9);
            sectionTable.WidthFillParent = true;
            sectionTable.SetColumnWidths(new float[] { 5, 4, 2 }); // 5:4:2
            layout.Add(sectionTable);
            return sectionTable;
        }

        private XLinearLayoutView AddSectionHorizontalLayout(XLinearLayoutView layout)
        {
            XLinearLayoutView sectionLayout = new XLinearLayoutView(XOrientation.Horizontal);
            // A left margin of 9 indents the extra bounty rows relative to the section tables.
            sectionLayout.Margins = new XThickness(9, 0, 0, 0);
            layout.Add(sectionLayout);
            return sectionLayout;
        }

        private XCheckboxView AddCheckboxHeader(XLinearLayoutView layout, string labelText, XObject sourceObject, string propertyName)
        {
            var chkHeader = Theme2.CheckboxHeadingDivider(labelText, sourceObject, propertyName);
            chkHeader.Margins = chkHeader.Margins.WithTopSetTo(0);
            layout.Add(chkHeader);
            return chkHeader;
        }

        /// <summary>
        /// Places a plain or bold text with a left margin of 15 in the given cell and returns it. A
        /// label in column 1 spans columns 1 and 2, so count headings also cover the money-total
        /// column.
        /// </summary>
        private XTextView AddLabel(XTableLayoutView table, int row, int col, string labelText, bool bold = false)
        {
            var lab = bold ? Theme2.BoldText(labelText) : Theme2.Text(labelText);
            lab.Margins = lab.Margins.WithLeftSetTo(15);
            table.SetCellView(row, col, lab);
            if (col == 1)
            {
                table.SetColSpan(lab, 2);
            }
            return lab;
        }

        private XNumericUpDownInt AddNumericUpDownMoneyAmount(XTableLayoutView table, int row, int col, string valuePropertyName)
        {
            // Money inputs take their allowed values from XPayoutCalculatorModel.MoneyAmounts and
            // write back to the named property on the payout calculator model.
            var num = Theme2.NumericUpDownInt(XPayoutCalculatorModel.MoneyAmounts, _payoutCalculatorModel, valuePropertyName);
            table.SetCellView(row, col, num);
            return num;
        }

        private XNumericUpDownInt AddNumericUpDownCount(XTableLayoutView table, int row, int col, string valuePropertyName, string maxValuePropertyName)
        {
            int maxValue = 10000;
            // Count inputs run from 0 to 10000 in steps of 1 and bind the named property on the
            // payout calculator model.
            var num = Theme2.NumericUpDownInt(0, maxValue, 1, _payoutCalculatorModel, valuePropertyName);
            table.SetCellView(row, col, num);
            return num;
        }

        private XTextView AddLabelAndMoneyText(XTableLayoutView table, int row, int col, string labelText)
        {
            // The heading goes in the given cell, and the money value goes in the cell directly
            // below it (row + 1, same column). Only the value view is returned.
            var txt = Theme2.BoldText(labelText);
            txt.WidthFillParent = true;
            txt.MarginsAll = 0;
            Theme2.ApplyLightDivider(txt);
            txt.TextAlign = XContentAlignment.MiddleCenter;
            table.SetCellView(row, col, txt);

            row++;
            var txtMoney = Theme2.Text(null);
            txtMoney.FillParent = true;
            txtMoney.TextAlign = XContentAlignment.MiddleCenter;
            txtMoney.BackColor = XPayoutCalculatorModel.MoneyBackColor;
            txtMoney.FontSize = MoneyAndPrizesPage.MoneyFontSize;
            txtMoney.Font.Bold = true;
            table.SetCellView(row, col, txtMoney);
            
            return txtMoney;
        }

        private XView AddMoneyText(XTableLayoutView table, int row, int col, string propertyName)
        {
            // "000" is only initial text. The Text binding at the end of this method replaces it
            // with the model's formatted value.
            var txt = new XTextView2("000", false);
            txt.Margins = new XThickness(8, 8, 2, 8);
            txt.Padding = new XThickness(2, 0);

            // Measurement runs only on the first call. The minimum applies to the content width of
            // "9,999". The maximum covers the whole view for "9,999,999" plus margins, borders and
            // padding.
            if (_minWidthMoneyText == -1)
            {
                _minWidthMoneyText = XPlatform.MeasureText(txt.Font, "9,999",
                    1610612733, false).Width;
                _maxWidthMoneyText = XPlatform.MeasureText(txt.Font, "9,999,999",
                    1610612733, false).Width
                    + txt.DeviceMargins.Horizontal + txt.DeviceBorders.Horizontal + txt.DevicePadding.Horizontal;
            }

            txt.MinimumContentWidth = _minWidthMoneyText;
            txt.MaximumViewWidth = _maxWidthMoneyText;
            txt.AutoSize = true;
            // Autosizing is capped at the view's starting font size, so the autosized font never
            // exceeds it while the width stays between the measured bounds.
            txt.AutoSizeMaxFontSize = txt.FontSize;
            txt.TextAlign = XContentAlignment.MiddleCenter;
            txt.BackColor = XPayoutCalculatorModel.MoneyBackColor;
            txt.Font.Bold = true;
            // The cell shows a preformatted string property of the payout calculator model, such
            // as TotalBuyinsString, rather than a raw number.
            txt.BindToSource("Text", _payoutCalculatorModel, propertyName);

            table.SetCellView(row, col, txt);
            return txt;
        }
    }
}
