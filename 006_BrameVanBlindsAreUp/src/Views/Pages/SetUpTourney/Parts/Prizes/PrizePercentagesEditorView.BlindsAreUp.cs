/*
 * Shows one row per paid place for a payout model: an ordinal label, the computed prize amount and
 * a read-only percentage spinner. Rows for the maximum number of configurable places are all built
 * and hidden in the constructor, and UpdatePrizeRows then fills and shows only the first
 * PrizeCount of them. Model changes to prizes, percentages or currency formatting go through a
 * delayed task, while increment changes update the spinners at once. The _loading flag keeps
 * values written during a refresh from being passed back to the model as user edits.
 */
using System;
using System.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using XLib.Drawing;
using XLib;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;

public class PrizePercentagesEditorView : XTableLayoutView
{
	public static readonly float NormalFontSize = XPlatform.DefaultFontSize;
	public static readonly float MoneyFontSize = XPlatform.DefaultFontSize * 1.2f;
	public static readonly int PaddingLeftRight = 6;

	XPayoutCalculatorModel _payoutCalculatorModel;

	/// <summary>
	/// Parallel arrays indexed by row, where entry i of each array belongs to place i+1.
	/// </summary>
	XTextView[] _labelViews = new XTextView[XPayoutCalculatorModel.MaxConfigurablePlacesPaid];
	XTextView[] _prizeAmountViews = new XTextView[XPayoutCalculatorModel.MaxConfigurablePlacesPaid];
	XNumericUpDownDecimal1[] _numericViews = new XNumericUpDownDecimal1[XPayoutCalculatorModel.MaxConfigurablePlacesPaid];

	XDelayedTask _delayedUpdatePrizeRows;
	/// <summary>
	/// True while UpdatePrizeRows writes spinner values or while a user edit is being forwarded, so
	/// that ValueChanged skips those writes.
	/// </summary>
	bool _loading;

	public PrizePercentagesEditorView(XPayoutCalculatorModel payoutCalculatorModel)
	{
		_payoutCalculatorModel = payoutCalculatorModel;
		WidthFillParent = true;
		ColumnCount = 3;
		DefaultCellAlignment = XContentAlignment.MiddleCenter;
		SetColumnWidth(0, -1f);
		SetColumnWidth(1, -2f);
		SetColumnWidth(2, -1f);

		for (int i = 0; i < XPayoutCalculatorModel.MaxConfigurablePlacesPaid; i++)
		{
			AddPrizeRow(i);
		}

		// The first fill runs directly, before the delayed task exists; later refreshes come
		// through the bindings below.
		UpdatePrizeRows();
		UpdateIncText();
		// Bound model changes call Start on this task rather than refreshing directly.
		_delayedUpdatePrizeRows = new XDelayedTask(UpdatePrizeRows, 50, true, true);
		Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.PrizeArray), UpdatePrizeRowsDelayed);
		Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.Percentages), UpdatePrizeRowsDelayed);
		Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.FormatMoneyAmountsAsCurrency), UpdatePrizeRowsDelayed);
		Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.PrizePercentInc), UpdateIncText);
	}

	void AddPrizeRow(int i)
	{
		// 1st | 2nd | 3rd
		XTextView labelView = Theme.AddLabel(this, Theme.ToOrdinalText(i + 1));

		XTextView prizeAmountView = new XTextView("");
		prizeAmountView.TextAlign = XContentAlignment.MiddleCenter;
		prizeAmountView.BackColor = XPayoutCalculatorModel.MoneyBackColor;
		prizeAmountView.FontSize = MoneyFontSize;
		prizeAmountView.Font.Bold = true;
		prizeAmountView.FillParent = true;
		prizeAmountView.Margins = new XThickness(PaddingLeftRight, 1, 0, 1);
		Add(prizeAmountView);

		XNumericUpDownDecimal1 numericView = new XNumericUpDownDecimal1();
		numericView.WidthFillParent = true;
		// The row index is stored on the view so the shared ValueChanged handler can tell which
		// place changed.
		numericView["PrizeRow"] = (object)i;
		numericView.MinValue = 0;
		numericView.MaxValue = 100;
		numericView.Increment = _payoutCalculatorModel.PrizePercentInc;
		numericView.ShowIncrement = true;
		numericView.ValueSuffix = "%";
		numericView.ValueTextAlign = XContentAlignment.MiddleCenter;
		numericView.ReadOnly = true;

		numericView.ValueChanged += prizePercentage_ValueChanged;
		// The value area is sized to fit "99.99%" in this view's font.
		numericView.ValueMinimumContentWidth = XPlatform.MeasureText(base.Font, "99.99%", UnconstrainedSize.Width, true).Width;
		numericView.Margins = new XThickness(PaddingLeftRight, 0, 6, 0);
		Add(numericView);

		_labelViews[i] = labelView;
		_prizeAmountViews[i] = prizeAmountView;
		_numericViews[i] = numericView;

		// Rows start hidden; UpdatePrizeRows decides which ones to show.
		labelView.Visible = false;
		prizeAmountView.Visible = false;
		numericView.Visible = false;
	}

	void UpdatePrizeRowsDelayed() => _delayedUpdatePrizeRows.Start();

	void UpdatePrizeRows()
	{
		XLog.AssertOnUIThread(nameof(UpdatePrizeRows));
		XDecimal<DecimalParams2> prizePool = _payoutCalculatorModel.PrizePool;
		int prizeCount = _payoutCalculatorModel.PrizeCount;
		var percentagesArray = _payoutCalculatorModel.GetCurrentPercentagesArray();
		XDecimal<DecimalParams2>[] prizeArray = _payoutCalculatorModel.PrizeArray;

		if (! XLog.AssertNotNull(percentagesArray, nameof(percentagesArray), nameof(UpdatePrizeRows)))
			return;

		// Rows are left unchanged until the prize array length matches PrizeCount.
		if (prizeArray == null || prizeArray.Length != prizeCount)
		{
			// We should be notified of this eventually.
			return;
		}

		SuspendLayout();
		_loading = true;
		// The last visible row's spinner shows no buttons; with 3 places, rows 0 and 1 get buttons
		// and row 2 does not.
		int rowIndexOfLast = prizeCount - 1;

		for (int i = 0; i < XPayoutCalculatorModel.MaxConfigurablePlacesPaid; i++)
		{
			XTextView labelView = _labelViews[i];
			XTextView prizeAmountView = _prizeAmountViews[i];
			XNumericUpDownDecimal1 numericView = _numericViews[i];
			if (i < prizeCount)
			{
				XDecimal<DecimalParams1> percentage = percentagesArray[i];
				numericView.Value = percentage;

				XDecimal<DecimalParams2> prizeAmount = prizeArray[i];
				prizeAmountView.Text = _payoutCalculatorModel.FormatMoneyAmount(prizeAmount);
				// With an empty pool every amount uses the money color; otherwise light yellow
				// flags a mismatch, either a zero amount with a positive percentage or a nonzero
				// amount with a zero percentage.
				if (prizePool == 0)
				{
					prizeAmountView.BackColor = XPayoutCalculatorModel.MoneyBackColor;
				}
				else if (prizeAmount == 0)
				{
					prizeAmountView.BackColor = percentage > 0 ? Color.LightYellow : XPlatform.NativeViews.DefaultBackColor;
				}
				else
				{
					prizeAmountView.BackColor = percentage > 0 ? XPayoutCalculatorModel.MoneyBackColor : Color.LightYellow;
				}

				numericView.ShowButtons(i < rowIndexOfLast);
				labelView.Visible = true;
				prizeAmountView.Visible = true;
				numericView.Visible = true;
			}
			else
			{
				labelView.Visible = false;
				prizeAmountView.Visible = false;
				numericView.Visible = false;
			}
		}

		_loading = false;
		ResumeLayout();
	}

	/// <summary>
	/// Copies the model's increment into every spinner, hidden rows included, so rows shown later
	/// already have the current step.
	/// </summary>
	void UpdateIncText()
	{
		SuspendLayout();

		for (int i = 0; i < XPayoutCalculatorModel.MaxConfigurablePlacesPaid; i++)
		{
			_numericViews[i].Increment = _payoutCalculatorModel.PrizePercentInc;
		}

		ResumeLayout();
	}

	/// <summary>
	/// Sets _loading before calling the model, so any ValueChanged raised while the model updates
	/// is ignored.
	/// </summary>
	void prizePercentage_ValueChanged(object? sender, EventArgs e)
	{
		if (_loading)
			return;
		_loading = true;

		XNumericUpDownDecimal1? numericUpDown = sender as XNumericUpDownDecimal1;
		if (! XLog.AssertNotNull(numericUpDown, nameof(numericUpDown), nameof(prizePercentage_ValueChanged)))
			return;

		// A missing property yields -1, which fails the range check below.
		int prizeRow = numericUpDown.IntProperty("PrizeRow", -1);
		if (! XLog.Assert(prizeRow >= 0 && prizeRow < _payoutCalculatorModel.PrizeCount, nameof(prizePercentage_ValueChanged), nameof(prizePercentage_ValueChanged)))
			return;

		// The model's resulting change notifications come back through the delayed refresh.
		_payoutCalculatorModel.UserSetsPercentageTo(prizeRow, numericUpDown.Value);
		_loading = false;
	}
}
