/*
 * Shows a one-row table with a bold "Total Prize Pool:" label next to an integer spinner bound to
 * the model's SimplePrizePoolAmount, plus an empty third column. The spinner's step is set from
 * outside through a write-only property.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    public class XPrizePoolSimpleView : XTableLayoutView
    {
        XPayoutCalculatorModel _payoutCalculatorModel;
        XNumericUpDown _numericPrizePool;

        public XPrizePoolSimpleView(XPayoutCalculatorModel payoutCalculatorModel)
            : base("PrizePoolSimpleView")
        {
            _payoutCalculatorModel = payoutCalculatorModel;

            WidthFillParent = true;
            this.Padding = new XThickness(MoneyAndPrizesPage.PaddingLeftRight, 0);
            this.DefaultCellAlignment = XContentAlignment.MiddleCenter;

            XTextView txtPrizePool = Theme2.BoldText("Total Prize Pool:");
            txtPrizePool.HeightFillParent = true;
            txtPrizePool.TextAlign = XContentAlignment.MiddleLeft;

            // Integer spinner from 0 to 10,000,000 with step 1, bound to the model through the
            // property name "SimplePrizePoolAmount".
            _numericPrizePool = Theme2.NumericUpDownInt(0, 10000000, 1, _payoutCalculatorModel, "SimplePrizePoolAmount");
            _numericPrizePool.Margins = _numericPrizePool.Margins.WithTopSetTo(MoneyAndPrizesPage.PaddingTopBottom);
            _numericPrizePool.ValueBackColor = XPayoutCalculatorModel.MoneyBackColor;
            _numericPrizePool.ShowIncrement = true;
            _numericPrizePool.FontSize = MoneyAndPrizesPage.MoneyFontSize;
            _numericPrizePool.Font.Bold = true;
            _numericPrizePool.ValueTextAlign = XContentAlignment.MiddleCenter;
            // Measured after the font size and bold are set, so the value box is wide enough for
            // an eight-digit amount with separators in that font.
            Int32 minPrizeWidth = XPlatform.MeasureText(_numericPrizePool.Font, "99,999,999").Width;
            _numericPrizePool.ValueMinimumContentWidth = minPrizeWidth;

            SetCellView(0, 0, txtPrizePool);
            SetCellView(0, 1, _numericPrizePool);
            SetCellView(0, 2, null);
            SetColumnWidths(-1f, -1f, -2f);
        }

        /// <summary>
        /// Write-only: it changes the step of the up/down buttons, not the amount.
        /// </summary>
        public Int32 SimplePrizePoolIncrement { set { _numericPrizePool.Increment = value; } }
    }
}
