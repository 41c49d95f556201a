/*
 * Lays out one row with a bold "Total Prize Pool:" label, a money spinner bound to the model's
 * SimplePrizePoolAmount, and an empty spacer cell. The spinner accepts 0 to 10,000,000 with a step
 * of 1, and SimplePrizePoolIncrement lets callers read or change that step.
 */
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using XLib.Drawing;
using XLib;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;

public class XPrizePoolSimpleView : XTableLayoutView
{
	XPayoutCalculatorModel _payoutCalculatorModel;
	XNumericUpDownDecimal2 _numericPrizePool;

	public XPrizePoolSimpleView(XPayoutCalculatorModel payoutCalculatorModel)
		: base("PrizePoolSimpleView")
	{
		_payoutCalculatorModel = payoutCalculatorModel;
		WidthFillParent = true;
		Padding = new XThickness(MoneyAndPrizesPage.PaddingLeftRight, 0);
		DefaultCellAlignment = XContentAlignment.MiddleCenter;

		XTextView labelView = Theme2.BoldText("Total Prize Pool:");
		labelView.HeightFillParent = true;
		labelView.TextAlign = XContentAlignment.MiddleLeft;

		_numericPrizePool = Theme2.NumericUpDownMoneyInt(0, 10_000_000, 1, _payoutCalculatorModel, nameof(XPayoutCalculatorModel.SimplePrizePoolAmount));
		_numericPrizePool.Margins = _numericPrizePool.Margins.WithTopSetTo(MoneyAndPrizesPage.PaddingTopBottom);
		_numericPrizePool.ValueBackColor = XPayoutCalculatorModel.MoneyBackColor;
		_numericPrizePool.ShowIncrement = true;
		_numericPrizePool.FontSize = MoneyAndPrizesPage.MoneyFontSize;
		_numericPrizePool.Font.Bold = true;
		_numericPrizePool.ValueTextAlign = XContentAlignment.MiddleCenter;
		// Measured after the font size and bold are set, so the minimum width fits "99,999,999" in
		// the spinner's final font.
		int prizePoolMinWidth = XPlatform.MeasureText(_numericPrizePool.Font, "99,999,999", 1610612733, true).Width;
		_numericPrizePool.ValueMinimumContentWidth = prizePoolMinWidth;

		SetCellView(0, 0, labelView);
		SetCellView(0, 1, _numericPrizePool);
		SetCellView(0, 2, null);	// to space out the label text and the numeric text box.
		// Three columns: the label, the spinner and the spacer left by the null cell.
		SetColumnWidths(-1, -1, -2);
	}

	/// <summary>
	/// Passes straight through to the spinner's Increment; no separate value is kept here.
	/// </summary>
	public XDecimal<DecimalParams2> SimplePrizePoolIncrement
	{
		get { return _numericPrizePool.Increment; }
		set { _numericPrizePool.Increment = value; }
	}
}
