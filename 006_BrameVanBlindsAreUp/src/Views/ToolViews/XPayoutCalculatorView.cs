using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.ControlViews;
using BrameVan.BlindsAreUp.Views.ToolViews.Parts;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ToolViews
{
	public partial class XPayoutCalculatorView : XControlBaseView
	{
		static XPayoutCalculatorView()
		{
			MoneyBackColor = Color.LightGreen;
			SectionHeaderBackColor = Color.Green;
			Header1BackColor = Color.LightGray;
			ErrorBackColor = Color.LightPink;

			NormalFontSize = XPlatform.DefaultFontSize;
			MoneyFontSize = NormalFontSize * 1.2f;
			Header1FontSize = NormalFontSize * 1.5f;
			Header2FontSize = NormalFontSize * 1.2f;
			PaddingLeftRight = (int) NormalFontSize;
			PaddingTopBottom = (int) (NormalFontSize / 2);
		}

		public XPayoutCalculatorView(XControlsViewModel controlsViewModel)
			: base("PayoutCalculatorView", controlsViewModel)
		{
			// Twenty entries match the largest prize count that the "Number of prizes" setting
			// allows.
			_percentages = new int[20];
			// Stays true while the controls are built and the state restored, so that ValueChanged
			// events raised during setup do not write percentages back to the model.
			_inRecalc = true;

			// connect model and this view
			_payoutCalculatorModel = controlsViewModel.BlindsModel.PayoutCalculatorModel;
			_payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

			SuspendLayout();

			// main layout
			_mainLayout = new XLinearLayoutView("MainLayout");
			_mainLayout.WidthFillParent = true;
			_mainLayout.VerticalScrolling = true;

			Title = "Prize Payout Calculator";

			// prize pool section
			_prizePoolLabel = AddSectionHeader(_mainLayout, "Prize Pool", false);

			// simple prize pool view
			_prizePoolSimpleView = new XPrizePoolSimpleView(_payoutCalculatorModel);
			// initialize simple prize pool increment
			_prizePoolSimpleView.SimplePrizePoolIncrement = _payoutCalculatorModel.PrizePoolInc;
			_mainLayout.Add(_prizePoolSimpleView);

			// tournament prize pool view
			_prizePoolTournamentView = new XPrizePoolTournamentView(_payoutCalculatorModel);
			_mainLayout.Add(_prizePoolTournamentView);

			// prizes section
			AddSectionHeader(_mainLayout, "Prizes");
			AddNumPrizesSetting(_mainLayout);
			CreatePrizeTable();
			_mainLayout.Add(_prizeTable);

			// settings section
			AddSectionHeader(_mainLayout, "Settings");
			AddSettingsTable(_mainLayout);

			ContentView = _mainLayout;

			// restore state
			RestoreState();

			// Must run after RestoreState, because the rows read PrizeCount and _percentages from
			// the restored model.
			PopulatePrizeTable();

			// Cleared just before the first Recalc, because Recalc returns at once while the flag
			// is set. Saving is suspended so this first computation does not write back over the
			// restored state.
			_inRecalc = false;
			_payoutCalculatorModel.SuspendSave();
			Recalc();
			_payoutCalculatorModel.ResumeSave(false);

			ResumeLayout();
		}

		#region XControlBaseView overrides

		protected override void InitButtonBar()
		{
			ButtonBar.Clear();
			_btnBasic = ButtonBar.AddSmallButton("Basic");
			_btnTournament = ButtonBar.AddSmallButton("Tournament");
			AddOkButton();
		}

		#endregion

		public override void Focus()
		{
			base.Focus();
			_prizePoolSimpleView.Focus();
		}

		public void RestoreState()
		{
			_payoutCalculatorModel.RestoreState();

			// update the tournament prize pool view with the restored state
			_prizePoolTournamentView.Recalc();

			// restore percentages to GUI
			try
			{
				// Any failure here, including one in AdjustPercentages, falls back to a 3-prize
				// split of 50/30/20. Setting PrizeCount can raise PropertyChanged and rebuild the
				// table before these defaults are written.
				_percentages = _payoutCalculatorModel.GetPercentagesArray();
				AdjustPercentages();
			}
			// no percentages could be restored - set them to defaults
			catch (Exception ex)
			{
				XLog.Error(ex);
				_payoutCalculatorModel.PrizeCount = 3;
				_percentages[0] = 50;
				_percentages[1] = 30;
				_percentages[2] = 20;
			}
		}
		#region _prizePoolModel events

		void _payoutCalculatorModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == XPayoutCalculatorModel.SimplePrizePoolAmountProperty.Name ||
				e.PropertyName == XPayoutCalculatorModel.TournamentPrizePoolAmountProperty.Name)
			{
				UpdatePrizePoolAmount();
			}
			// a new prize pool amount was computed
			else if (e.PropertyName == nameof(XPayoutCalculatorModel.PrizePool))
			{
				Recalc();
			}
			else if (e.PropertyName == nameof(XPayoutCalculatorModel.PrizeCount))
			{
				SuspendLayout();
				PopulatePrizeTable();
				Recalc();
				_settingPrizeCount.Value = _payoutCalculatorModel.PrizeCount;
				ResumeLayout();
				// Written after Recalc, so the model stores the percentages as adjusted for the
				// new prize count.
				_payoutCalculatorModel.SetPercentagesArray(_percentages);
			}
			else if (e.PropertyName == nameof(XPayoutCalculatorModel.RoundToNearest))
			{
				SuspendLayout();
				_settingRoundToNearest.Value = _payoutCalculatorModel.RoundToNearest;
				Recalc();
				ResumeLayout();
			}
			else if (e.PropertyName == nameof(XPayoutCalculatorModel.PrizePoolInc) ||
						e.PropertyName == nameof(XPayoutCalculatorModel.PrizePercentInc))
			{
				SuspendLayout();
				UpdateIncText();
				_settingPrizePoolIncrements.Value = _payoutCalculatorModel.PrizePoolInc;
				_settingPrizePercentIncrements.Value = _payoutCalculatorModel.PrizePercentInc;
				ResumeLayout();
			}
			else if (e.PropertyName == XPayoutCalculatorModel.ShowTournamentViewProperty.Name)
			{
				ShowTournamentView(_payoutCalculatorModel.ShowTournamentView);
			}
		}
		#endregion

		#region Prize percent event handler

		void prizePercentage_ValueChanged(object sender, EventArgs e)
		{
			// if we are programmatically setting the value of the numericUpDown then 
			// we do not want to generate this event
			if (_inRecalc)
			{
				return;
			}

			var numericUpDown = (XNumericUpDown) sender;
			if (!XLog.AssertNotNull(numericUpDown, "numericUpDown"))
			{
				return;
			}

			// Each row's up/down control carries its row index. -1 marks a missing value and fails
			// the range check.
			var prizeRow = numericUpDown.IntProperty("PrizeRow", -1);
			if (!XLog.Assert(prizeRow >= 0 && prizeRow < _payoutCalculatorModel.PrizeCount))
			{
				return;
			}

			// The value is stored as entered. Recalc then clamps it with AdjustPercentages before
			// it is saved to the model.
			_percentages[prizeRow] = (int) numericUpDown.Value;
			SuspendLayout();
			Recalc();
			ResumeLayout();

			_payoutCalculatorModel.SetPercentagesArray(_percentages);
		}
		#endregion

		#region Setting event handlers

		void _settingPrizeCount_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			// set the model prize count
			_payoutCalculatorModel.PrizeCount = (int) _settingPrizeCount.Value;
			ResumeLayout();
		}

		void _settingRoundToNearest_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			// set the model rounding
			_payoutCalculatorModel.RoundToNearest = (int) _settingRoundToNearest.Value;
			ResumeLayout();
		}

		void _settingPrizePoolIncrements_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			// set the model prize pool increment
			_payoutCalculatorModel.PrizePoolInc = (int) _settingPrizePoolIncrements.Value;
			ResumeLayout();
		}

		void _settingPrizePercentIncrements_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			// set the model prize percent increment
			_payoutCalculatorModel.PrizePercentInc = (int) _settingPrizePercentIncrements.Value;
			ResumeLayout();
		}
		#endregion

		protected override void OnButtonBarClicked(XView btn)
		{
			if (btn == _btnTournament)
			{
				_payoutCalculatorModel.ShowTournamentView = true;
			}
			else if (btn == _btnBasic)
			{
				_payoutCalculatorModel.ShowTournamentView = false;
			}

			base.OnButtonBarClicked(btn);
		}

		void ShowTournamentView(bool showTournamentView)
		{
			// The argument is ignored. The handler rereads ShowTournamentView from the model after
			// the post, so it always shows the current value.
			XObject.PostToUIThread(() => ShowTournamentView(null, EventArgs.Empty));
		}

		void ShowTournamentView(object sender, EventArgs e)
		{
			SuspendLayout();
			var showTournamentView = _payoutCalculatorModel.ShowTournamentView;

			// swap the prize pool views
			_prizePoolLabel.Text = "Prize Pool - " + (showTournamentView ? "Tournament" : "Basic");
			_prizePoolSimpleView.Visible = !showTournamentView;
			_prizePoolTournamentView.Visible = showTournamentView;
			UpdatePrizePoolAmount();

			// only allow [Total prize pool increments] setting when in basic mode
			_settingPrizePoolIncrementsLabel.Visible = !showTournamentView;
			_settingPrizePoolIncrements.Visible = !showTournamentView;

			// reflect which prize pool view is shown by setting button font bold
			_btnBasic.Font.Bold = !showTournamentView;
			_btnTournament.Font.Bold = showTournamentView;
			ResumeLayout();

			_mainLayout.ScrollIntoViewVertical();
		}

		void UpdatePrizePoolAmount()
		{
			if (_payoutCalculatorModel.ShowTournamentView)
			{
				// The prize pool is truncated to int. Setting it raises the PrizePool change, and
				// that change triggers Recalc.
				_payoutCalculatorModel.PrizePool = (int) _payoutCalculatorModel.TournamentPrizePoolAmount;
			}
			else
			{
				_payoutCalculatorModel.PrizePool = (int) _payoutCalculatorModel.SimplePrizePoolAmount;
			}
		}

		#region GUI helpers

		XTextView AddSectionHeader(XLayoutView layout, string text)
		{
			return AddSectionHeader(layout, text, true);
		}

		XTextView AddSectionHeader(XLayoutView layout, string text, bool addSpace)
		{
			var textView = Theme.AddLabel(layout, text);
			textView.Font.Bold = true;
			textView.WidthFillParent = true;
			textView.BackColor = Header1BackColor;
			textView.Padding = new XThickness(PaddingLeftRight / 2, 3, 3, 3);

			if (addSpace)
			{
				textView.Margins = new XThickness(0, PaddingTopBottom);
			}
			return textView;
		}

		XTableLayoutView CreateLabelNumericTable(string tableName, float labelWidth, float numericWidth)
		{
			var table = new XTableLayoutView(tableName);
			table.WidthFillParent = true;
			table.ColumnCount = 2;
			table.DefaultCellAlignment = XTableCellAlignment.Top;
			table.Padding = new XThickness(PaddingLeftRight, 0);

			table.SetColumnWidth(0, labelWidth);
			table.SetColumnWidth(1, numericWidth);

			return table;
		}

		void CreatePrizeTable()
		{
			_prizeTable = new XTableLayoutView("PrizeTable");
			_prizeTable.WidthFillParent = true;
			_prizeTable.ColumnCount = 3;
			_prizeTable.DefaultCellAlignment = XTableCellAlignment.Center;
			_prizeTable.Padding = new XThickness(PaddingLeftRight, 0);

			_prizeTable.SetColumnWidth(0, -1f);
			_prizeTable.SetColumnWidth(1, -2f);
			_prizeTable.SetColumnWidth(2, -1f);
		}

		void PopulatePrizeTable()
		{
			_prizeTable.RowCount = 0;
			var lastPrizeIndex = _payoutCalculatorModel.PrizeCount - 1;
			for (var i = 0; i < _payoutCalculatorModel.PrizeCount; ++i)
			{
				// Only the last row hides its up/down buttons. Its value is whatever
				// AdjustPercentages assigns to it.
				AddPrizeRow(i, i < lastPrizeIndex);
			}
		}

		void AddPrizeRow(int prizeRow, bool showButtons)
		{
			Theme.AddLabel(_prizeTable, Theme.ToOrdinalText(prizeRow + 1));

			var prizeAmount = new XTextView("");
			prizeAmount.TextAlign = XContentAlignment.MiddleCenter;
			prizeAmount.BackColor = MoneyBackColor;
			prizeAmount.FontSize = MoneyFontSize;
			prizeAmount.Font.Bold = true;
			prizeAmount.FillParent = true;
			prizeAmount.Margins = new XThickness(PaddingLeftRight, 1, 0, 1);

			_prizeTable.Add(prizeAmount);

			var prizePercentNumericUpDown = new XCustomNumericUpDown("#Prize");
			prizePercentNumericUpDown.WidthFillParent = true;
			prizePercentNumericUpDown["PrizeRow"] = prizeRow;
			prizePercentNumericUpDown.MinValue = 0;
			prizePercentNumericUpDown.MaxValue = 100;
			prizePercentNumericUpDown.Increment = _payoutCalculatorModel.PrizePercentInc;
			prizePercentNumericUpDown.ShowIncrement = true;
			prizePercentNumericUpDown.Value = _percentages[prizeRow];
			prizePercentNumericUpDown.ValueSuffix = "%";
			prizePercentNumericUpDown.ValueTextAlign = XContentAlignment.MiddleCenter;
			prizePercentNumericUpDown.ReadOnly = true;
			prizePercentNumericUpDown.ValueChanged += prizePercentage_ValueChanged;

			// do not show up/down buttons for the last prize in list
			if (!showButtons)
			{
				prizePercentNumericUpDown.ShowButtons(false);
			}

			_prizeTable.Add(prizePercentNumericUpDown);
		}

		/// <summary>
		/// Take the current values of model.PrizePoolInc and model.PrizePercentInc and 
		/// update the GUI
		/// </summary>
		void UpdateIncText()
		{
			// update the simple pool view
			_prizePoolSimpleView.SimplePrizePoolIncrement = _payoutCalculatorModel.PrizePoolInc;

			// update the increment values for the prize numericUpDown controls
			for (var i = 0; i < _payoutCalculatorModel.PrizeCount; ++i)
			{
				((XNumericUpDown) _prizeTable.GetCellView(i, 2)).Increment = _payoutCalculatorModel.PrizePercentInc;
			}
		}

		void AddNumPrizesSetting(XLayoutView parentLayout)
		{
			var table = CreateLabelNumericTable("PrizeCountTable", -2, -1);
			parentLayout.Add(table);

			Theme.AddLabel(table, "Number of prizes:");
			_settingPrizeCount = AddSettingRow(table, "SettingPrizeCount", 2, 20, _payoutCalculatorModel.PrizeCount, null);
			_settingPrizeCount.ValueChanged += _settingPrizeCount_ValueChanged;

			table.Padding = new XThickness(PaddingLeftRight, 0, PaddingLeftRight, PaddingTopBottom);
			table.Margins = new XThickness(0, 0, 0, PaddingTopBottom);
			table.Borders = new XThickness(0, 0, 0, 1);
			table.BorderColor = Color.LightGray;
		}

		void AddSettingsTable(XLayoutView parentLayout)
		{
			_settingsTable = CreateLabelNumericTable("SettingsTable", -2, -1);
			parentLayout.Add(_settingsTable);

			// total prize pool increments
			var prizePoolIncValues = InitPrizePoolIncrements();
			_settingPrizePoolIncrementsLabel = Theme.AddLabel(_settingsTable, "Total Prize Pool increments:");
			_settingPrizePoolIncrements = AddSettingRow(_settingsTable, "SettingPrizePoolIncrements", 1, 10000, _payoutCalculatorModel.PrizePoolInc, prizePoolIncValues);
			_settingPrizePoolIncrements.ValueChanged += _settingPrizePoolIncrements_ValueChanged;

			// prize % increments
			var prizePercentIncValues = InitPrizePercentIncrements();
			Theme.AddLabel(_settingsTable, "Prizes % increments:");
			_settingPrizePercentIncrements = AddSettingRow(_settingsTable, "SettingPrizePercentIncrements", 1, 25, _payoutCalculatorModel.PrizePercentInc, prizePercentIncValues);
			_settingPrizePercentIncrements.ValueChanged += _settingPrizePercentIncrements_ValueChanged;

			// prize round to nearest
			var roundingsValues = InitRoundings();
			Theme.AddLabel(_settingsTable, "Prizes round to nearest:");
			_settingRoundToNearest = AddSettingRow(_settingsTable, "SettingRoundToNearest", 1, 10000, _payoutCalculatorModel.RoundToNearest, roundingsValues);
			_settingRoundToNearest.ValueChanged += _settingRoundToNearest_ValueChanged;
		}

		XNumericUpDown AddSettingRow(XTableLayoutView parentTable, string numericUpDownName, int minValue, int maxValue,
									int value, long[] valueList)
		{
			var numericUpDown = new XCustomNumericUpDown(numericUpDownName);
			numericUpDown.WidthFillParent = true;
			numericUpDown.MinValue = minValue;
			numericUpDown.MaxValue = maxValue;
			numericUpDown.Increment = 1;
			numericUpDown.Value = value;
			numericUpDown.ValueList = valueList;
			numericUpDown.ValueTextAlign = XContentAlignment.MiddleCenter;

			// Any setting whose name contains "percent" gets a "%" suffix.
			if (numericUpDownName.ToLower().Contains("percent"))
			{
				numericUpDown.ValueSuffix = "%";
			}

			parentTable.Add(numericUpDown);
			return numericUpDown;
		}
		#endregion

		#region prize pool control methods
		/// <summary>
		/// Calculates money won for each prize based on the percentages that have been chosen.
		/// 
		/// After the percentages have been adjusted to total 100%, we...
		/// 1- Calculate the actual money won by multiplying the prize pool with the percentage chosen for that position
		/// 2- Then round to the nearest amount: add half the round-to-nearest, divide by it, truncate, then multiply back 
		///    Example: ((12 + 2.5) / 5) => 2 (truncated) => (2 * 5) => 10
		/// 3- For the last position (prize 3 in a 3-prizes setting), we make sure it gets whatever in the prize-pool is left.
		/// 4- For other positions, if we exceed what's in the prize-pool or get 0, we adjust it to whatever is left (even if it's 0)
		/// 5- The formatted value is shown in the corresponding location in the table
		/// 6- All values are stored comma-separated in the model's prize list
		/// </summary>
		public void Recalc()
		{
			// This guard stops re-entry. Setting the up/down values inside the loop fires
			// ValueChanged, and updating PrizeList can raise model events. It also skips the call
			// made from the constructor until the prize table has been filled.
			if (_inRecalc)
				return;

			// suspend layout will be paired with a call to ResumeLayout in "finally" clause
			SuspendLayout();
			_inRecalc = true;
			try
			{
				// enforce the percentage bounds
				AdjustPercentages();

				// make sure we do not use a negative prize pool
				var totalMoneyPool = Math.Max(0, (int) _payoutCalculatorModel.PrizePool);

				var totalMoneyLeft = totalMoneyPool;

				var prizeValues = new System.Text.StringBuilder();

				for (var prizeRow = 0; prizeRow < _payoutCalculatorModel.PrizeCount; ++prizeRow)
				{
					var percentage = _percentages[prizeRow];

					// cell where we put the prize pool actual $$
					var prizeValueTextView = (XTextView)(_prizeTable.GetCellView(prizeRow, 1));
					// make sure prize percentage XNumericUpDown is correct
					((XNumericUpDown)(_prizeTable.GetCellView(prizeRow, 2))).Value = percentage;

					// calculate prize
					var prizeValue = (int)(totalMoneyPool * (percentage / 100.0));

					// round the prize to the nearest amount
					if (_payoutCalculatorModel.RoundToNearest > 0)
					{
						// Round half up to a multiple of RoundToNearest by adding half the step
						// and truncating. Example: 137 with step 25 gives (137 + 12.5) / 25 =
						// 5.98, truncated to 5, times 25 = 125. Rounding can push the sum of
						// earlier prizes past the pool, which the next check absorbs.
						prizeValue = (int)((prizeValue + _payoutCalculatorModel.RoundToNearest / 2.0) / _payoutCalculatorModel.RoundToNearest) * _payoutCalculatorModel.RoundToNearest;
					}

					// assign the last prize what's left-over from total prize pool
					if ((prizeValue > totalMoneyLeft) || (prizeValue == 0) || (prizeRow == _payoutCalculatorModel.PrizeCount - 1))
					{
						prizeValue = totalMoneyLeft;
					}

					// display the prize pool $$ value
					prizeValueTextView.Text = prizeValue.ToString("N0");

					// highlight text background
					//
					// if no money given to prize position...
					if (prizeValue == 0)
					{
						// ... and percentage of pool attributed to prize position is > 0 
						prizeValueTextView.BackColor = (percentage > 0) ? Color.Yellow : XPlatform.NativeViews.DefaultBackColor;
					}
					else
					{
						prizeValueTextView.BackColor = (percentage > 0) ? MoneyBackColor : Color.LightYellow;
					}

					prizeValues.Append(prizeValue.ToString());
					prizeValues.Append(",");

					totalMoneyLeft -= prizeValue;
				}

				// Removes only the trailing comma. With zero prizes the list is empty.
				var prizeValuesText = prizeValues.ToString().TrimEnd(',');

				// store the computed prizes in the model
				_payoutCalculatorModel.PrizeList = prizeValuesText;
			}
			finally
			{
				_inRecalc = false;
				ResumeLayout();
			}
		}
		#endregion

		#region Out-of-bound checks (for percentages)

		// for cases when user inputs value that's larger than what's left in pool, we automatically adjust it to whatever left
		// also, if there are percentages left after assigning all of the prizes, we assign it to the first zero prize
		// or the last prize

		// We loop through the prize percentage list to enforce the bounds
		void AdjustPercentages()
		{
			// Everytime we want to enforce the percentage bounds, we start with 100%
			var pctLeft = 100;
			// keep track of the first zero percentage so that what's left can be given to it
			var firstZeroPercentage = -1;

			// Each percentage is capped at what is still unassigned, so the first rows win when
			// the total goes over 100. Example: 60/50/20 becomes 60/40/0. The total is then 100,
			// so no remainder is added.
			for (var i = 0; i < _payoutCalculatorModel.PrizeCount; ++i)
			{
				// force absolute maximum value to be whatever the "total percentage" is up to this
				// point, i.e. don't allow per-prize value to exceed whatever is left for it
				if (_percentages[i] > pctLeft)
				{
					_percentages[i] = pctLeft;
				}

				// remove percentage we're spending on this prize
				pctLeft -= _percentages[i];

				if ((firstZeroPercentage == -1) && (_percentages[i] == 0))
				{
					firstZeroPercentage = i;
				}
			}

			// assign what's left to the first zero prize or else the last prize
			if (pctLeft > 0)
			{
				// The test is "> 0", so a zero percentage in the first row never receives the
				// leftover, and it goes to the last prize instead. The leftover replaces the zero,
				// while the last prize gets it added to its own value.
				if (firstZeroPercentage > 0)
				{
					_percentages[firstZeroPercentage] = pctLeft;
				}
				else
				{
					_percentages[_payoutCalculatorModel.PrizeCount - 1] += pctLeft;
				}
			}
		}
		#endregion

		#region Values constants and validation
		long[] InitPrizePoolIncrements()
		{
			// The list is created on first use and then cached, so later calls return the same
			// array instance.
			if (_validPrizePoolIncrements == null)
			{
				// start the array with minimum possible increment...
				_validPrizePoolIncrements = new long[]
				       		{
				       			1,
				       			2,
				       			5,
				       			10,
				       			15,
				       			20,
				       			25,
				       			30,
				       			40,
				       			50,
				       			60,
				       			70,
				       			80,
				       			90,
				       			100,
				       			500,
				       			1000
				       		};
			}

			return _validPrizePoolIncrements;
		}

		long[] InitPrizePercentIncrements()
		{
			if (_validPrizePercentIncrements == null)
			{
				// start the array with minimum possible increment...
				_validPrizePercentIncrements = new long[]
				       									{
				       										1,
				       										2,
				       										5,
				       										10,
				       										20,
				       										25
				       									};
			}

			return _validPrizePercentIncrements;
		}

		long[] InitRoundings()
		{
			if (_validRoundings == null)
			{
				// start the array with minimum possible rounding...
				_validRoundings = new long[]
				  								{
				  									1,
				  									2,
				  									5,
				  									10,
				  									20,
				  									25,
				  									50,
				  									100
				  								};
			}

			return _validRoundings;
		}
		#endregion
	}
}
