/*
 * Lays out a two-column tournament prize-pool form: buy-in and player counts, optional rebuy,
 * add-on and extra sections each gated by a checkbox, table fees, and a bold total. Each numeric
 * field and checkbox is bound to a property of the payout calculator model. When a model property
 * changes, the handler shows or hides sections for the Show flags and calls Recalc. Recalc sums
 * the spinner values and writes the result to the model as TournamentPrizePoolAmount. The _loading
 * flag keeps that handler quiet while the constructor builds and binds the controls.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;
using System.ComponentModel;
using Color = System.Drawing.Color;

namespace BrameVan.BlindsAreUp.Views.ToolViews.Parts
{
	public partial class XPrizePoolTournamentView : XTableLayoutView
	{
		public XPrizePoolTournamentView(XPayoutCalculatorModel payoutCalculatorModel) : base("PrizePoolPokerView")
		{
			_loading = true;
			_payoutCalculatorModel = payoutCalculatorModel;
			_payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;
			WidthFillParent = true;
			DefaultCellAlignment = XTableCellAlignment.TopLeft;
			PaddingAll = 0;

			// Row advances by 1 past a checkbox row and by 2 past a label row with its inputs.
			// Tracing this gives rows 0-1, 2-4, 5-7 and 8-10, with the fees checkbox and the Total
			// Prize Pool label on row 11 and their values on row 12.
			var row = 0;
			AddLabel(this, row, 0, "Buy-in Amount");
			AddLabel(this, row, 1, "Players");
			// Amount fields step by 10 and count fields step by 1.
			_numBuyinAmount = AddNumericUpDown(this, row + 1, 0, XPayoutCalculatorModel.BuyinAmountProperty.Name, 10);
			_numPlayers = AddNumericUpDown(this, row + 1, 1, XPayoutCalculatorModel.PlayersProperty.Name, 1);
			row += 2;

			_chkRebuys = AddCheckbox(this, row, 0, "Rebuys", XPayoutCalculatorModel.ShowRebuysProperty.Name);
			// An empty label with a top border fills the right-hand cell, so the divider line
			// above each checkbox spans both columns.
			AddLabel(this, row, 1, "", true);
			row++;
			_txtRebuyAmount = AddLabel(this, row, 0, "Rebuy Amount");
			_txtRebuys = AddLabel(this, row, 1, "Rebuys");
			_numRebuyAmount = AddNumericUpDown(this, row + 1, 0, XPayoutCalculatorModel.RebuyAmountProperty.Name, 10);
			_numRebuys = AddNumericUpDown(this, row + 1, 1, XPayoutCalculatorModel.RebuysProperty.Name, 1);
			row += 2;

			_chkAddOns = AddCheckbox(this, row, 0, "Add-ons", XPayoutCalculatorModel.ShowAddOnsProperty.Name);
			AddLabel(this, row, 1, "", true);
			row++;
			_txtAddOnAmount = AddLabel(this, row, 0, "Add-on Amount");
			_txtAddOns = AddLabel(this, row, 1, "Add-ons");
			_numAddOnAmount = AddNumericUpDown(this, row + 1, 0, XPayoutCalculatorModel.AddOnAmountProperty.Name, 10);
			_numAddOns = AddNumericUpDown(this, row + 1, 1, XPayoutCalculatorModel.AddOnsProperty.Name, 1);
			row += 2;

			_chkExtras = AddCheckbox(this, row, 0, "Extras", XPayoutCalculatorModel.ShowExtrasProperty.Name);
			AddLabel(this, row, 1, "", true);
			row++;
			_txtExtraAmount = AddLabel(this, row, 0, "Extra Amount");
			_txtExtras = AddLabel(this, row, 1, "Extras");
			_numExtraAmount = AddNumericUpDown(this, row + 1, 0, XPayoutCalculatorModel.ExtraAmountProperty.Name, 10);
			_numExtras = AddNumericUpDown(this, row + 1, 1, XPayoutCalculatorModel.ExtrasProperty.Name, 1);
			row += 2;

			_chkTableFees = AddCheckbox(this, row, 0, "Table Fees", XPayoutCalculatorModel.ShowTableFeesProperty.Name);
			_numTableFeesAmount = AddNumericUpDown(this, row + 1, 0, XPayoutCalculatorModel.TableFeesProperty.Name, 10);
			_txtTotalPrizePool = AddLabelMoneyText(this, row, 1, "Total Prize Pool");

			// Keeps the fee input's space when it is hidden, so turning fees off does not collapse
			// the cell beside the total.
			_numTableFeesAmount.GoneWhenNotVisible = false;

			SetColumnWidth(0, 1);
			SetColumnWidth(1, 1);

			UpdateControls();

			_loading = false;
		}

		// Calculate the Total Prize Pool
		public void Recalc()
		{
			// Reads the current spinner values rather than the model. It adds count times amount
			// for each enabled section and subtracts the fees; e.g. 10 players at 50 plus 3 rebuys
			// at 50 with fees of 20 gives 500 + 150 - 20 = 630. Disabled sections are skipped even
			// if their fields still hold values.
			try
			{
				var total = 0L;

				// Buy-ins
				var amount = _numPlayers.Value * _numBuyinAmount.Value;
				total += amount;

				// Rebuys
				if (_payoutCalculatorModel.ShowRebuys)
				{
					amount = _numRebuys.Value * _numRebuyAmount.Value;
					total += amount;
				}

				// Add-ons
				if (_payoutCalculatorModel.ShowAddOns)
				{
					amount = _numAddOns.Value * _numAddOnAmount.Value;
					total += amount;
				}

				// Extras
				if (_payoutCalculatorModel.ShowExtras)
				{
					amount = _numExtras.Value * _numExtraAmount.Value;
					total += amount;
				}

				// Table Fees
				if (_payoutCalculatorModel.ShowTableFees)
				{
					amount = _numTableFeesAmount.Value;
					total -= amount;
				}

				_txtTotalPrizePool.Text = total.ToString("N0");
				// A negative total, possible when fees exceed the intake, is shown on the error
				// colour but is still stored in the model.
				_txtTotalPrizePool.BackColor = total < 0 ? XPayoutCalculatorView.ErrorBackColor : XPayoutCalculatorView.MoneyBackColor;
				_payoutCalculatorModel.TournamentPrizePoolAmount = total;
			}
			catch (System.Exception ex)
			{
				// On any exception the error is logged and the remaining display and model updates
				// are skipped.
				XLog.Error(ex);
			}
		}

		private XTextView AddLabel(XTableLayoutView table, int row, int col, string labelText)
		{
			return AddLabel(table, row, col, labelText, false);
		}
		private XTextView AddLabel(XTableLayoutView table, int row, int col, string labelText, bool borderAbove)
		{
			var label = NewLabel(labelText, borderAbove);
			label.TextAlign = XContentAlignment.BottomLeft;
			table.SetCellView(row, col, label);
			return label;
		}

		private XCheckboxView AddCheckbox(XTableLayoutView table, int row, int col, string labelText, string propertyName)
		{
			var checkbox = NewLabelCheckbox(labelText, propertyName);
			table.SetCellView(row, col, checkbox);
			return checkbox;
		}

		private XNumericUpDown AddNumericUpDown(XTableLayoutView table, int row, int col, string propertyName, long increment)
		{
			// Names each spinner by its cell, e.g. Numeric-1-0 for the buy-in amount, seeds it
			// from the model's current value, and then binds its Value to the same property.
			var updown = Theme.NewNumericUpDown($"Numeric-{row}-{col}", 0, 10000, _payoutCalculatorModel.LongProperty(propertyName), increment);
			// The left column gets half padding on both sides and the right column half on the
			// left and full on the right, so the gap between the columns totals one full padding.
			if (col == 0) { updown.Padding = new XThickness(XPayoutCalculatorView.PaddingLeftRight / 2, 0, XPayoutCalculatorView.PaddingLeftRight / 2, 0); }
			else { updown.Padding = new XThickness(XPayoutCalculatorView.PaddingLeftRight / 2, 0, XPayoutCalculatorView.PaddingLeftRight, 0); }
			table.SetCellView(row, col, updown);
			updown.BindToSource(nameof(updown.Value), _payoutCalculatorModel, propertyName);
			return updown;
		}


		private XTextView AddLabelMoneyText(XTableLayoutView table, int row, int col, string labelText)
		{
			// Only a label on row 0 goes without a top border; the total label sits on row 11, so
			// it gets one.
			var x = NewLabel(labelText, (row > 0));
			x.TextAlign = XContentAlignment.BottomRight;
			table.SetCellView(row, col, x);

			row++;

			// Shows placeholder text until Recalc writes the formatted total.
			var label = new XTextView("[text]");
			label.Margins = new XThickness(XPayoutCalculatorView.PaddingLeftRight, 0, XPayoutCalculatorView.PaddingLeftRight / 2, 0);
			label.PaddingAll = 0;
			label.FillParent = true;
			label.TextAlign = XContentAlignment.TopRight;
			label.BackColor = XPayoutCalculatorView.MoneyBackColor;
			label.FontSize = XPayoutCalculatorView.MoneyFontSize;
			label.Font.Bold = true;
			table.SetCellView(row, col, label);

			row++;

			return label;
		}

		private XTextView NewLabel(string labelText, bool borderAbove)
		{
			var label = Theme.NewLabel(labelText);
			label.Padding = new XThickness(XPayoutCalculatorView.PaddingLeftRight, XPayoutCalculatorView.PaddingTopBottom, 0, 0);
			if (borderAbove)
			{
				label.Margins = new XThickness(0, XPayoutCalculatorView.PaddingTopBottom, 0, 0);
				label.Borders = new XThickness(0, 1, 0, 0);
				label.BorderColor = Color.LightGray;
			}
			else
			{
				label.MarginsAll = 0;
			}
			return label;
		}

		private XCheckboxView NewLabelCheckbox(string labelText, string propertyName)
		{
			var cbox = Theme.NewCheckbox(labelText, labelText, _payoutCalculatorModel, propertyName);
			cbox.Padding = new XThickness(XPayoutCalculatorView.PaddingLeftRight / 2, XPayoutCalculatorView.PaddingTopBottom, 0, 0);
			cbox.Margins = new XThickness(0, XPayoutCalculatorView.PaddingTopBottom, 0, 0);
			cbox.Borders = new XThickness(0, 1, 0, 0);
			cbox.BorderColor = Color.LightGray;
			return cbox;
		}

		private void _payoutCalculatorModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			// Ignores changes raised while the constructor creates and binds its controls.
			if (_loading) { return; }

			// Only the four Show flags alter visibility; any other property change just
			// recalculates.
			if (e.PropertyName == XPayoutCalculatorModel.ShowRebuysProperty.Name ||
				e.PropertyName == XPayoutCalculatorModel.ShowAddOnsProperty.Name ||
				e.PropertyName == XPayoutCalculatorModel.ShowTableFeesProperty.Name ||
				e.PropertyName == XPayoutCalculatorModel.ShowExtrasProperty.Name)
			{
				UpdateControls();
			}

			// Skipped while the model reports Loading; Recalc is public, so a caller can run it
			// once loading finishes.
			if (!_payoutCalculatorModel.Loading) { Recalc(); }
		}

		private void UpdateControls()
		{
			SuspendLayout();

			// Each optional section hides its labels and both spinners together; for table fees
			// only the input hides, while its checkbox and the total stay in view.
			_txtRebuyAmount.Visible = _payoutCalculatorModel.ShowRebuys;
			_txtRebuys.Visible = _payoutCalculatorModel.ShowRebuys;
			_numRebuys.Visible = _payoutCalculatorModel.ShowRebuys;
			_numRebuyAmount.Visible = _payoutCalculatorModel.ShowRebuys;

			_txtAddOnAmount.Visible = _payoutCalculatorModel.ShowAddOns;
			_txtAddOns.Visible = _payoutCalculatorModel.ShowAddOns;
			_numAddOns.Visible = _payoutCalculatorModel.ShowAddOns;
			_numAddOnAmount.Visible = _payoutCalculatorModel.ShowAddOns;

			_txtExtraAmount.Visible = _payoutCalculatorModel.ShowExtras;
			_txtExtras.Visible = _payoutCalculatorModel.ShowExtras;
			_numExtras.Visible = _payoutCalculatorModel.ShowExtras;
			_numExtraAmount.Visible = _payoutCalculatorModel.ShowExtras;

			_numTableFeesAmount.Visible = _payoutCalculatorModel.ShowTableFees;

			ResumeLayout();
		}
	}
}
