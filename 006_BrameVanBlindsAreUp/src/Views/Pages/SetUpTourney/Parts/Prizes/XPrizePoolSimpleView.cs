/*
 * Presents the whole prize pool as a single row: a bold label, a money up-down bound to the
 * model's SimplePrizePoolAmount, and an empty third cell. The up-down's step can be changed
 * afterwards through a write-only property.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    using XLib;
    using XLib.Drawing;
    using XLib.Views;

    using BrameVan.BlindsAreUp.Models;

    using Theme2 = BrameVan.BlindsAreUp.Theme2;
    using MoneyAndPrizesPage = BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.MoneyAndPrizesPage;
    
    /// <summary>
    /// Just a simple numeric up down of the entire prize pool.
    /// </summary>
    public class XPrizePoolSimpleView : XTableLayoutView
    {
        XPayoutCalculatorModel _payoutCalculatorModel;
        XNumericUpDownDecimal2 _numericPrizePool;

        public XPrizePoolSimpleView(XPayoutCalculatorModel payoutCalculatorModel) : base("PrizePoolSimpleView")
        {
            _payoutCalculatorModel = payoutCalculatorModel;

            WidthFillParent = true;

            Padding = new XThickness(MoneyAndPrizesPage.PaddingLeftRight, 0);
            
            DefaultCellAlignment = XContentAlignment.MiddleCenter;

            var labelView = Theme2.BoldText("Total Prize Pool:");
            labelView.HeightFillParent = true;
            labelView.TextAlign = XContentAlignment.MiddleLeft;


            // Accepts whole amounts from 0 to 10,000,000, stepping by 1 until
            // SimplePrizePoolIncrement changes it.
            _numericPrizePool = Theme2.NumericUpDownMoneyInt(0, 10000000, 1, _payoutCalculatorModel, "SimplePrizePoolAmount");
            _numericPrizePool.Margins = _numericPrizePool.Margins.WithTopSetTo(MoneyAndPrizesPage.PaddingTopBottom);
            _numericPrizePool.ValueBackColor = XPayoutCalculatorModel.MoneyBackColor;
            _numericPrizePool.ShowIncrement = true;
            _numericPrizePool.FontSize = MoneyAndPrizesPage.MoneyFontSize;
            _numericPrizePool.Font.Bold = true;
            _numericPrizePool.ValueTextAlign = XContentAlignment.MiddleCenter;

            // Reserves the width of a grouped eight-digit amount in the bold money font, enough
            // for the 10,000,000 maximum, so the value area does not resize as digits change.
            int valueMaxTextWidth = XPlatform.MeasureText(_numericPrizePool.Font, "99,999,999").Width;
            _numericPrizePool.ValueMinimumContentWidth = valueMaxTextWidth;

            SetCellView(0, 0, labelView);
            SetCellView(0, 1, _numericPrizePool);
            // The third cell stays empty and takes the larger width share below, keeping the label
            // and up-down on the left.
            SetCellView(0, 2, null);

            SetColumnWidths(new[] { -1f, -1f, -2f });
        }


        /// <summary>
        /// Write-only; only changes the up-down's step, not its range or current value.
        /// </summary>
        public int SimplePrizePoolIncrement 
        {
            set
            {
                _numericPrizePool.Increment = value;
            }
        }
    }
}
