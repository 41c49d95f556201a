/*
 * Shows a dialog for editing the payout calculator's player count. The controls are built once in
 * the constructor. Each ShowAsync reloads the bounds and the current value from the calculator,
 * and it writes the value back only on OK and only if it is within those bounds.
 */
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Models;

public class SetNumberOfEntriesDialog : XObject
{
	public SetNumberOfEntriesDialog(XPayoutCalculatorModel payCalc)
	{
		_payCalc = payCalc;
		CreateDialog();
	}
	
	
	private XPayoutCalculatorModel _payCalc;
	private XDialogBox _dlg;
	private XNumericUpDownInt _editEntryCount;
	private XTextView _txtInfo;


	private void CreateDialog()
	{
		// Entry count

		_editEntryCount = Theme2.NumericUpDownInt(0, 200);
		_editEntryCount.ShowButtons(false);
		_editEntryCount.FontSize *= 1.25f;

		_txtInfo = new XTextView();
		_txtInfo.ForeColor = Color.DimGray;
		_txtInfo.Margins = new XThickness(18, 0);

		var layout = new XTableLayoutView();
		layout.FillParent = false;
		// Empty first and last rows bracket the editor and info text, with their heights given by
		// SetRowHeights.
		layout.SetCellView(0, 0, null!);
		layout.SetCellView(1, 0, _editEntryCount, XContentAlignment.MiddleCenter);
		layout.SetCellView(2, 0, _txtInfo);
		layout.SetCellView(3, 0, null!);
		layout.SetRowHeights(-2, -1, -1, -2);
		
		// Dialog
		
		_dlg = new XDialogBox();
		_dlg.Caption = "Set Number of Entries";
		_dlg.DialogView = layout;
		_dlg.Buttons = XMessageBoxButtons.OkCancel;
		_dlg.DialogShown += _dlg_DialogShown;
	}
	
	public async Task ShowAsync()
	{
		// A failure while loading values is logged, and the dialog is still shown with whatever
		// values were set.
		try
		{
			// MinValue and MaxValue are set before Value, so the current count is checked against
			// this calculator's limits rather than the 0–200 defaults.
			_editEntryCount.MinValue = _payCalc.Knockouts; // Required by the payout calculator
			_editEntryCount.MaxValue = _payCalc.MaxPlayers; // Limited by the total number of paytables available
			_editEntryCount.Value = _payCalc.Players; // Set the current value
			_editEntryCount.ResetValueText();
			_txtInfo.Text = $"\nEntries must be at least the number of knockouts (currently {_payCalc.Knockouts}), up to a maximum of {_payCalc.MaxPlayers}.";
		}
		catch (Exception ex)
		{
			XLog.Error(ex);
		}
		
		var r = await _dlg.ShowAsync();
		if (!r) return;
		
		// Bounds are re-checked before writing back. For example, with min 3 and max 100, a value
		// of 2 leaves Players unchanged.
		if (_editEntryCount.Value >= _editEntryCount.MinValue && _editEntryCount.Value <= _editEntryCount.MaxValue)
		{
			_payCalc.Players = _editEntryCount.Value;
		}
	}

	private void _dlg_DialogShown()
	{
		// Focus is moved to the editor 500 ms after the dialog appears, not immediately.
		PostToUIThreadDelayed(() =>
		{
			_editEntryCount.Focus();
		}, 500);
	}
}
