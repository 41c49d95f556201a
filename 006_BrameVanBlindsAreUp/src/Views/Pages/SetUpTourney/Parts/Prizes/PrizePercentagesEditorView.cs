/*
 * Shows up to ten prize places as table rows, each with an ordinal label, a formatted prize amount
 * and a read-only percentage up-down, all read from a shared payout calculator model. The
 * constructor builds every row up front and later only toggles visibility and values, so rows are
 * never added or removed after construction. Changes to the model's prize array, percentages or
 * currency formatting are routed through a delayed task that runs UpdatePrizeRows. UpdatePrizeRows
 * must run on the UI thread and skips the refresh if the model's arrays disagree with its prize
 * count.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    using System;

    using XLib;
    using XLib.Drawing;
    using XLib.Views;

    using BrameVan.BlindsAreUp.Models;

    using Theme = BrameVan.BlindsAreUp.Theme;

    public partial class PrizePercentagesEditorView : XTableLayoutView
    {
        /// <summary>
        /// Fixed number of rows built; a prize count above this shows only the first ten places.
        /// </summary>
        const int MaxPrizePositions = 10;

        /// <summary>
        /// Parallel per-row arrays indexed by zero-based prize row, filled once by AddPrizeRow.
        /// </summary>
        readonly XTextView[] _labelViews = new XTextView[MaxPrizePositions];
        readonly XTextView[] _prizeAmountViews = new XTextView[MaxPrizePositions];
        readonly XCustomNumericUpDown[] _numericViews = new XCustomNumericUpDown[MaxPrizePositions];

        XPayoutCalculatorModel _payoutCalculatorModel;
        XDelayedTask _delayedUpdatePrizeRows;
        /// <summary>
        /// True only while UpdatePrizeRows assigns control values from the model.
        /// </summary>
        bool _loading;

        static PrizePercentagesEditorView()
        {
            NormalFontSize = XPlatform.DefaultFontSize;
            // With a default font size of 10, money text is drawn at 12.
            MoneyFontSize = XPlatform.DefaultFontSize * 1.20f;
            // The cast truncates, so a font size of 10.5 gives a padding of 10.
            PaddingLeftRight = (int)NormalFontSize;
        }
        
        public PrizePercentagesEditorView(XPayoutCalculatorModel payoutCalculatorModel)
        {
            _payoutCalculatorModel = payoutCalculatorModel;

            WidthFillParent = true;

            ColumnCount = 3;
            
            DefaultCellAlignment = XContentAlignment.MiddleCenter;

            SetColumnWidth(0, -1);
            SetColumnWidth(1, -2);
            SetColumnWidth(2, -1);

            // All ten rows are created now; UpdatePrizeRows hides the ones beyond the current
            // prize count.
            for (int i = 0; i < MaxPrizePositions; i++)
            {
                AddPrizeRow(i);
            }

            UpdatePrizeRows();

            UpdateIncText();
            
            // Created before the bindings below so UpdatePrizeRowsDelayed never dereferences a
            // null task.
            _delayedUpdatePrizeRows = new XDelayedTask(UpdatePrizeRows, 50, true);

            Bind(_payoutCalculatorModel, "PrizeArray", UpdatePrizeRowsDelayed);
            Bind(_payoutCalculatorModel, "Percentages", UpdatePrizeRowsDelayed);
            Bind(_payoutCalculatorModel, "FormatMoneyAmountsAsCurrency", UpdatePrizeRowsDelayed);
            Bind(_payoutCalculatorModel, "PrizePercentInc", UpdateIncText);
        }

        #region Adding Prize Rows

        void AddPrizeRow(int prizeRow)
        {
            // Row 0 is labelled as the first place; the label, amount view and up-down fill the
            // three columns of one row in that order.
            XTextView labelView = Theme.AddLabel(this, Theme.ToOrdinalText(prizeRow + 1));

            var prizeAmountEntryView = new XTextView("");
            prizeAmountEntryView.TextAlign = XContentAlignment.MiddleCenter;
            prizeAmountEntryView.BackColor = XPayoutCalculatorModel.MoneyBackColor;
            prizeAmountEntryView.FontSize = MoneyFontSize;
            prizeAmountEntryView.Font.Bold = true;
            prizeAmountEntryView.FillParent = true;

            prizeAmountEntryView.Margins = new XThickness(PaddingLeftRight, 1, 0, 1);
            this.Add(prizeAmountEntryView);

            var numericUpDown = new XCustomNumericUpDown("#Prize");
            numericUpDown.WidthFillParent = true;
            // Stores the row index on the control itself so it can be matched to its row later.
            numericUpDown["PrizeRow"] = prizeRow;
            numericUpDown.MinValue = 0;
            numericUpDown.MaxValue = 100;
            // The step is taken from the model once here; later changes to PrizePercentInc go
            // through the UpdateIncText binding.
            numericUpDown.Increment = _payoutCalculatorModel.PrizePercentInc;
            numericUpDown.ShowIncrement = true;
            numericUpDown.ValueSuffix = "%";
            numericUpDown.ValueTextAlign = XContentAlignment.MiddleCenter;
            numericUpDown.ReadOnly = true;
            numericUpDown.ValueChanged += prizePercentage_ValueChanged;
            this.Add(numericUpDown);

            _labelViews[prizeRow] = labelView;
            _prizeAmountViews[prizeRow] = prizeAmountEntryView;
            _numericViews[prizeRow] = numericUpDown;
        }

        #endregion
        
        #region Updating


        void UpdatePrizeRowsDelayed()
        {
            _delayedUpdatePrizeRows.Start();
        }


        void UpdatePrizeRows()
        {
            XLog.AssertOnUIThread();

            long prizePool = _payoutCalculatorModel.PrizePool;
            int prizeCount = _payoutCalculatorModel.PrizeCount;
            
            int[] percentagesArray = _payoutCalculatorModel.GetCurrentPercentagesArray();
            int[] prizeArray = _payoutCalculatorModel.PrizeArray;
            if (!XLog.AssertNotNull(percentagesArray, "percentagesArray")) return;
            // If the model has a new prize count but its prize array is still sized for the old
            // one, the rows keep their previous content until the next update.
            if (prizeArray == null || prizeArray.Length != prizeCount) return;

            // Layout is suspended so the many value and visibility changes in the loop cause a
            // single relayout at ResumeLayout.
            SuspendLayout();

            _loading = true;


            int lastPrizeRow = prizeCount - 1;
            for (int prizeRow = 0; prizeRow < MaxPrizePositions; ++prizeRow)
            {
                var labelView = _labelViews[prizeRow];
                var prizeAmountEntryView = _prizeAmountViews[prizeRow];
                var prizePercentageNumericUpDownView = _numericViews[prizeRow];


                if (prizeRow < prizeCount)
                {
                    var percentage = percentagesArray[prizeRow];
                    prizePercentageNumericUpDownView.Value = percentage;

                    int prizeAmount = prizeArray[prizeRow];
                    prizeAmountEntryView.Text = _payoutCalculatorModel.FormatMoneyAmount(prizeAmount);

                    // The colour rules are: money colour when no pool exists; yellow for a zero
                    // amount with a non-zero percentage; default colour when both are zero; light
                    // yellow for a non-zero amount at zero percent; otherwise money colour.
                    if (prizePool == 0)
                    {   // No prize pool entered yet.
                        prizeAmountEntryView.BackColor = XPayoutCalculatorModel.MoneyBackColor;
                    }
                    else if (prizeAmount == 0)
                    {   // Prize pool entered but no prize for this place. 
                        prizeAmountEntryView.BackColor = percentage > 0 ? System.Drawing.Color.Yellow : XPlatform.NativeViews.DefaultBackColor;
                    }
                    else
                    {
                        prizeAmountEntryView.BackColor = percentage > 0 ? XPayoutCalculatorModel.MoneyBackColor : System.Drawing.Color.LightYellow;
                    }
                    // With three prizes, rows 0 and 1 show their buttons and row 2, the last
                    // place, does not.
                    prizePercentageNumericUpDownView.ShowButtons(prizeRow < lastPrizeRow);

                    labelView.Visible                           = true;
                    prizeAmountEntryView.Visible                = true;
                    prizePercentageNumericUpDownView.Visible    = true;
                }
                else
                {
                    labelView.Visible                           = false;
                    prizeAmountEntryView.Visible                = false;
                    prizePercentageNumericUpDownView.Visible    = false;
                }
            }
            _loading = false;

            ResumeLayout();
        }

#endregion
#region Event Handlers


        #endregion
    }
}
