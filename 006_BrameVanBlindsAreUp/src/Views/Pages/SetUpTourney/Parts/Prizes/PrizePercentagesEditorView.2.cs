using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    /// <summary>
    /// Three-column editor with one row per paid place: the ordinal label, the calculated amount,
    /// and a percentage spinner.
    /// </summary>
    public class PrizePercentagesEditorView : XTableLayoutView
    {
        const int MAX_PRIZE_COUNT = 10;

        static readonly float NormalFontSize;
        static readonly float MoneyFontSize;
        static readonly int PaddingLeftRight;

        XTextView[] _labelViews;
        XTextView[] _prizeAmountViews;
        XCustomNumericUpDown[] _numericViews;
        XPayoutCalculatorModel _payoutCalculatorModel;
        XDelayedTask _delayedUpdatePrizeRows;
        bool _loading;

        static PrizePercentagesEditorView()
        {
            NormalFontSize = XPlatform.DefaultFontSize;
            MoneyFontSize = XPlatform.DefaultFontSize * 1.2f;
            // Side padding follows the default font size, so it grows with the font.
            PaddingLeftRight = (int)NormalFontSize;
        }
        public PrizePercentagesEditorView(XPayoutCalculatorModel payoutCalculatorModel)
        {
            _labelViews = new XTextView[MAX_PRIZE_COUNT];
            _prizeAmountViews = new XTextView[MAX_PRIZE_COUNT];
            _numericViews = new XCustomNumericUpDown[MAX_PRIZE_COUNT];
            _payoutCalculatorModel = payoutCalculatorModel;

            this.WidthFillParent = true;
            ColumnCount = 3;
            this.DefaultCellAlignment = XContentAlignment.MiddleCenter;
            // Negative widths act as relative weights, so the middle amount column gets twice the
            // share of the other two.
            this.SetColumnWidth(0, -1);
            this.SetColumnWidth(1, -2);
            this.SetColumnWidth(2, -1);
            for (int i = 0; i < MAX_PRIZE_COUNT; ++i)
            {
                AddPrizeRow(i);
            }

            UpdatePrizeRows();
            UpdateIncText();

            _delayedUpdatePrizeRows = new XDelayedTask(UpdatePrizeRows, 50, callOnUIThread: true);

            Bind(_payoutCalculatorModel, "PrizeArray", UpdatePrizeRowsDelayed, update: false);
            Bind(_payoutCalculatorModel, "Percentages", UpdatePrizeRowsDelayed, update: false);
            Bind(_payoutCalculatorModel, "FormatMoneyAmountsAsCurrency", UpdatePrizeRowsDelayed, update: false);
            Bind(_payoutCalculatorModel, "PrizePercentInc", UpdateIncText, update: false);
        }

        void AddPrizeRow(Int32 prizeRow)
        {
            XTextView txtLabel = Theme.AddLabel(this, Theme.ToOrdinalText(prizeRow + 1));

            var txtMoney = new XTextView("");
            txtMoney.TextAlign = XContentAlignment.MiddleCenter;
            txtMoney.BackColor = XPayoutCalculatorModel.MoneyBackColor;
            txtMoney.FontSize = MoneyFontSize;
            txtMoney.Font.Bold = true;
            txtMoney.FillParent = true;
            txtMoney.Margins = new XThickness(PaddingLeftRight, 1, 0, 1);
            Add(txtMoney);

            var numericView = new XCustomNumericUpDown("#Prize");
            numericView.WidthFillParent = true;
            // The row index is stored on the control so the shared ValueChanged handler knows
            // which place was edited.
            numericView["PrizeRow"] = prizeRow;
            numericView.MinValue = 0;
            numericView.MaxValue = 100;
            numericView.Increment = _payoutCalculatorModel.PrizePercentInc;
            numericView.ShowIncrement = true;
            numericView.ValueSuffix = "%";
            numericView.ValueTextAlign = XContentAlignment.MiddleCenter;
            // ReadOnly: values change only through the step buttons, in steps of PrizePercentInc.
            numericView.ReadOnly = true;
            numericView.ValueChanged += prizePercentage_ValueChanged;
            Add(numericView);

            _labelViews[prizeRow] = txtLabel;
            _prizeAmountViews[prizeRow] = txtMoney;
            _numericViews[prizeRow] = numericView;
        }

        void UpdatePrizeRowsDelayed()
        {
            _delayedUpdatePrizeRows.Start();
        }

        /// <summary>
        /// Copies the model's percentages and amounts into the visible rows and hides the rest.
        /// </summary>
        void UpdatePrizeRows()
        {
            XLog.AssertOnUIThread();

            Int64 prizePool = _payoutCalculatorModel.PrizePool;
            Int32 prizeCount = _payoutCalculatorModel.PrizeCount;
            Int32[] percentagesArray = _payoutCalculatorModel.GetCurrentPercentagesArray();
            Int32[] prizeArray = _payoutCalculatorModel.PrizeArray;
            if (!XLog.AssertNotNull(percentagesArray, "percentagesArray"))
                return;

            // When the prize array does not match the prize count yet, the update is skipped and
            // the next change notification tries again.
            if (prizeArray == null || prizeArray.Length != prizeCount)
                return;

            SuspendLayout();
            // Setting numericView.Value raises ValueChanged; _loading keeps those programmatic
            // changes from being written back to the model.
            _loading = true;
            int lastPrizeRowIndex = prizeCount - 1;
            for (int i = 0; i < MAX_PRIZE_COUNT; ++i)
            {
                XTextView txtLabelView = _labelViews[i];
                XTextView txtMoneyView = _prizeAmountViews[i];
                XNumericUpDown numericView = _numericViews[i];

                if (i < prizeCount)
                {
                    Int32 percentage = percentagesArray[i];
                    numericView.Value = percentage;

                    Int32 prizeAmount = prizeArray[i];
                    txtMoneyView.Text = _payoutCalculatorModel.FormatMoneyAmount(prizeAmount);
                    // Highlighting: a place with a percentage but no money is yellow, and a paid
                    // place set to 0% is light yellow.
                    if (prizePool == 0)
                    {
                        txtMoneyView.BackColor = XPayoutCalculatorModel.MoneyBackColor;
                    }
                    else if (prizeAmount == 0)
                    {
                        txtMoneyView.BackColor = (percentage > 0) ? Color.Yellow : XPlatform.NativeViews.DefaultBackColor;
                    }
                    else
                    {
                        txtMoneyView.BackColor = (percentage > 0) ? XPayoutCalculatorModel.MoneyBackColor : Color.LightYellow;
                    }

                    // The last place shows no buttons; its value is whatever the other places
                    // leave.
                    numericView.ShowButtons(i < lastPrizeRowIndex);

                    txtLabelView.Visible = true;
                    txtMoneyView.Visible = true;
                    numericView.Visible = true;
                }
                else
                {
                    txtLabelView.Visible = false;
                    txtMoneyView.Visible = false;
                    numericView.Visible = false;
                }
            }

            _loading = false;
            ResumeLayout();

        }

        /// <summary>
        /// Applies the model's current PrizePercentInc step to every spinner, hidden ones included.
        /// </summary>
        void UpdateIncText()
        {
            SuspendLayout();
            {
                for (int i = 0; i < MAX_PRIZE_COUNT; ++i)
                {
                    _numericViews[i].Increment = _payoutCalculatorModel.PrizePercentInc;
                }
            }
            ResumeLayout();
        }

        void prizePercentage_ValueChanged(object sender, EventArgs e)
        {
            // Ignores changes made while rows are being loaded or while a previous edit is still
            // being applied.
            if (_loading) return;
            _loading = true;

            XNumericUpDown numericUpDown = (XNumericUpDown)sender;
            if (!XLog.AssertNotNull(numericUpDown, "numericUpDown")) return;

            // -1 when the tag is missing, so the assertion below rejects it.
            Int32 prizeRow = numericUpDown.IntProperty("PrizeRow", -1);
            if (!XLog.Assert(prizeRow >= 0 && prizeRow < _payoutCalculatorModel.PrizeCount)) return;

            // The model sets this place's percentage; the rows refresh later through the
            // Percentages and PrizeArray bindings.
            _payoutCalculatorModel.UserSetsPercentageTo(prizeRow, (int)numericUpDown.Value);

            _loading = false;
        }
    }
}
