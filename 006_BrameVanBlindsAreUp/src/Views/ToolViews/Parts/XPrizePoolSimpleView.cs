/*
 * Builds a one-row, two-column prize pool editor: a left-aligned caption beside a bold, centred
 * numeric spinner. The spinner's Value is tied to the payout calculator model's simple prize pool
 * amount with BindToSource, so this view has no change handlers of its own. The owner can change
 * the spinner's step after construction through SimplePrizePoolIncrement.
 */
using Android.Content;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ToolViews.Parts
{
    public partial class XPrizePoolSimpleView : XTableLayoutView
    {
        public XPrizePoolSimpleView(XPayoutCalculatorModel payoutCalculatorModel) : 
            base("PrizePoolSimpleView")
        {
            _payoutCalculatorModel = payoutCalculatorModel;

            WidthFillParent = true;
            // Only left and right padding are set, using the calculator view's shared constant so
            // this row lines up with that view.
            Padding = new XThickness(XPayoutCalculatorView.PaddingLeftRight, 0);
            DefaultCellAlignment = XTableCellAlignment.IgnoreWidth;
            
            var view1 = BrameVan.BlindsAreUp.Theme.NewLabel("Total Prize Pool:");
            view1.HeightFillParent = true;
            view1.TextAlign = XContentAlignment.MiddleLeft;

            // The spinner starts at 0 and its step can be replaced later through
            // SimplePrizePoolIncrement.
            _numericPrizePool = BrameVan.BlindsAreUp.Theme.NewNumericUpDown("ManualPrizePool",
                0, 10_000_000, 1, 0);

            _numericPrizePool.Margins = new XThickness(0, XPayoutCalculatorView.PaddingTopBottom, 0, 0);
            _numericPrizePool.ValueBackColor = XPayoutCalculatorView.MoneyBackColor;
            _numericPrizePool.ShowIncrement = true;

            _numericPrizePool.FontSize = XPayoutCalculatorView.MoneyFontSize;
            _numericPrizePool.Font.Bold = true;
            _numericPrizePool.ValueTextAlign = XContentAlignment.MiddleCenter;

            // The model property is named through its descriptor's Name, so the binding string
            // stays in step with the model's own property declaration.
            _numericPrizePool.BindToSource("Value", _payoutCalculatorModel, XPayoutCalculatorModel.SimplePrizePoolAmountProperty.Name);

            SetCellView(0, 0, view1);
            SetCellView(0, 1, _numericPrizePool);
            SetColumnWidths(new[] { -2.0f, -1.0f });
        }

        /// <summary>
        /// This property is write-only. It forwards to the spinner's Increment, so the new step
        /// applies to the next up or down press.
        /// </summary>
        public long SimplePrizePoolIncrement
        {
            set
            {
                _numericPrizePool.Increment = value;
            }
        }
    }
}
