/*
 * Builds the prize pool area of the tournament setup page as a vertical stack of sections. Each
 * section is a table or row of controls bound to the payout calculator model or to the chip stack
 * schedule. The constructor takes both models from the blinds model and adds the sections in a
 * fixed order. Most sections follow one pattern: a checkbox header, a three-column row with an
 * amount input, a count and a money total, and a binding that hides that row when the header's
 * property is false. The money text width is measured once and cached in two fields shared by
 * every AddMoneyText call. Visibility changes run between SuspendLayout and ResumeLayout.
 */
using System.Linq;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
	public partial class XPrizePoolTournamentView2 : XLinearLayoutView
	{
		#region Initialization

		public XPrizePoolTournamentView2(XBlindsModel blindsModel)
			: base("PrizePoolPokerView2")
		{
			// -1 means the width is not yet measured. The first AddMoneyText call replaces both
			// values, so they must be reset here before any section is built.
			_minWidthMoneyText = -1;
			_maxWidthMoneyText = -1;
			_blindsModel = blindsModel;
			// These fields must be set before the Add...Section calls below, because every section
			// binds to them.
			_stackSizes = blindsModel.BlindSchedule.ChipStacks;
			_payoutCalculatorModel = blindsModel.PayoutCalculatorModel;

			this.WidthFillParent = true;
			this.PaddingAll = 0;

			// The order of these calls is the top-to-bottom order of the sections on screen.
			this.AddBuyinAmountSection();
			this.AddRebuysSection();
			this.AddAddOnsSection();
			this.AddBountiesSection();
			this.AddEarlyBirdsSection();
			this.AddExtrasSection();
			this.AddTableFeesTotalPrizePoolSection();
		}


		void AddBuyinAmountSection()
		{
			var table = AddSectionTable(this);
			table.Margins = table.Margins.WithTopSetTo(9);

			this.AddLabel(table, 0, 0, "Amount\nBuy-ins", bold: true);
			this.AddLabel(table, 0, 1, "Count", bold: true);
			this.AddLabel(table, 0, 2, "Total", bold: true);

			// Here row 0 holds the column headings and row 1 the values. The later sections have
			// no headings and put their values in row 2.
			this.AddNumericUpDownMoneyAmount(table, 1, 0, "BuyinAmount");
			this.AddCountText(table, 1, 1, "Players");
			this.AddMoneyText(table, 1, 2, "TotalBuyinsString");
		}


		void AddRebuysSection()
		{
			this.AddCheckboxHeader(this, "Rebuys", _stackSizes, "RebuysAvailable");

			var table = AddSectionTable(this);

			this.AddNumericUpDownMoneyAmount(table, 2, 0, "RebuyAmount");
			this.AddCountText(table, 2, 1, "Rebuys");
			this.AddMoneyText(table, 2, 2, "TotalRebuysString");

			// The table's visibility follows RebuysAvailable, which is the same property the
			// header checkbox edits.
			this.Bind(_stackSizes, "RebuysAvailable", table, "Visible");
		}


		void AddAddOnsSection()
		{
			this.AddCheckboxHeader(this, "Add-ons", _stackSizes, "AddOnsAvailable");

			var table = AddSectionTable(this);

			this.AddNumericUpDownMoneyAmount(table, 2, 0, "AddOnAmount");
			this.AddCountText(table, 2, 1, "AddOns");
			this.AddMoneyText(table, 2, 2, "TotalAddOnsString");

			this.Bind(_stackSizes, "AddOnsAvailable", table, "Visible");
		}


		void AddBountiesSection()
		{
			this.AddCheckboxHeader(this, "Bounties", _payoutCalculatorModel, "ShowBounties");

			var table = this.AddSectionTable(this);

			this.AddNumericUpDownMoneyAmount(table, 2, 0, "BountyAmount");
			this.AddCountText(table, 2, 1, "BountiesUser");
			var txtTotal = this.AddMoneyText(table, 2, 2, "TotalBountiesString");
			// The total's background comes from the model's TotalBountiesBackColor, so the model
			// decides when to flag it.
			this.Bind(_payoutCalculatorModel, "TotalBountiesBackColor", txtTotal, "BackColor");

			var bountiesLinkedToLayout = AddSectionHorizontalLayout(this);
			bountiesLinkedToLayout.Margins = bountiesLinkedToLayout.Margins.WithTopSetTo(6);

			var txtLinkTo = Theme2.Text("Link to: ");
			txtLinkTo.HeightFillParent = true;
			txtLinkTo.TextAlign = XContentAlignment.MiddleLeft;
			var ckBuyins = Theme2.Checkbox("Entries", false);
			ckBuyins.Margins = ckBuyins.Margins.WithLeftSetTo(0);
			ckBuyins.BindToSource("Checked", _payoutCalculatorModel, "BountiesLinkToBuyIns");
			
			var ckRebuys = Theme2.Checkbox("Rebuys", false);
			// ckBuyins already has a left margin of 0, so copying its margins gives all three link
			// checkboxes the same spacing.
			ckRebuys.Margins = ckBuyins.Margins.WithLeftSetTo(0);
			ckRebuys.BindToSource("Enabled", _stackSizes, "RebuysAvailable");
			ckRebuys.BindToSource("Checked", _payoutCalculatorModel, "BountiesLinkToRebuys");
			var ckAddOns = Theme2.Checkbox("Add-ons", false);
			ckAddOns.Margins = ckBuyins.Margins.WithLeftSetTo(0);
			ckAddOns.BindToSource("Enabled", _stackSizes, "AddOnsAvailable");
			ckAddOns.BindToSource("Checked", _payoutCalculatorModel, "BountiesLinkToAddOns");

			bountiesLinkedToLayout.Add(txtLinkTo);
			bountiesLinkedToLayout.Add(ckBuyins);
			bountiesLinkedToLayout.Add(ckRebuys);
			bountiesLinkedToLayout.Add(ckAddOns);

			void ShowBountiesSelectionChangedWarning(object s, XViewUIEventArgs e)
			{
				// The warning appears only when player tracking uses the database and at least one
				// player is counted. For example, with Players at 0 no message is shown.
				if (_blindsModel.PlayerTrackingUsesDatabase && _payoutCalculatorModel.Players > 0)
				{
					XMessageBox.ShowMessage("Changing Bounty options after the Tournament has started may result in inconsistent Bounty counts.", "Warning");
				}
			}
			// One local handler serves all three link checkboxes.
			ckBuyins.Click += ShowBountiesSelectionChangedWarning;
			ckRebuys.Click += ShowBountiesSelectionChangedWarning;
			ckAddOns.Click += ShowBountiesSelectionChangedWarning;

			var subtractBountiesLayout = AddSectionHorizontalLayout(this);
			subtractBountiesLayout.Margins = subtractBountiesLayout.Margins.WithBottomSetTo(9);
			var ckSubtractBounties = Theme2.Checkbox("Subtract from Buy-ins, Rebuys, Add-ons", _payoutCalculatorModel, "SubtractBounties");
			ckSubtractBounties.Margins = ckSubtractBounties.Margins.WithLeftSetTo(9);
			subtractBountiesLayout.Add(ckSubtractBounties);

			// The three bounty rows are shown and hidden together. BindAndRunNow applies the
			// current ShowBounties value at once, so the rows start in the right state before any
			// change happens.
			this.BindAndRunNow(_payoutCalculatorModel, "ShowBounties", () =>
			{
				// Suspend layout to avoid issues with layout being altered by
				// change to layout.
				this.SuspendLayout();

				table.Visible = _payoutCalculatorModel.ShowBounties;
				bountiesLinkedToLayout.Visible = _payoutCalculatorModel.ShowBounties;
				subtractBountiesLayout.Visible = _payoutCalculatorModel.ShowBounties;

				this.ResumeLayout();
			});
		}



		void AddEarlyBirdsSection()
		{
			var table = new XTableLayoutView()
			{
				WidthFillParent = true,
			};
			// There are two columns: the heading checkbox in column 0 and the count in column 1.
			table.SetColumnWidths(-1, -2);
			this.Add(table);

			var ckHeading = Theme2.CheckboxHeading("Early Birds", _stackSizes, "EarlyBirdsAvailable");
			ckHeading.MarginsAll = 0;
			table.SetCellView(0, 0, ckHeading);

			var txtCount = this.AddCountText(table, 0, 1, "EarlyBirds");
			txtCount.MarginsAll = 0;
			Theme2.ApplyLightDivider(table);

			void UpdateVisibility()
			{
				// Suspend layout to avoid issues with layout being altered by
				// change to layout.
				this.SuspendLayout();

				txtCount.Visible = _stackSizes.EarlyBirdsAvailable;
				// The whole row is hidden when the user lacks the early birds feature, whatever
				// the checkbox says. The count alone is hidden when EarlyBirdsAvailable is false.
				table.Visible = AppConfig.UserHasFeatureEarlyBirds;

				this.ResumeLayout();
			}
			this.BindAndRunNow(_stackSizes, "EarlyBirdsAvailable", UpdateVisibility);
			// Feature access can change with the subscription level while EarlyBirdsAvailable
			// stays the same, so visibility is also refreshed on that event.
			AppConfig.SubscriptionLevel.Changed += UpdateVisibility;
			UpdateVisibility();
		}


		void AddExtrasSection()
		{
			this.AddCheckboxHeader(this, "Extras", _payoutCalculatorModel, "ShowExtras");

			var table = AddSectionTable(this);

			this.AddNumericUpDownMoneyAmount(table, 2, 0, "ExtraAmount");
			this.AddCountText(table, 2, 1, "Extras");
			this.AddMoneyText(table, 2, 2, "TotalExtrasString");

			this.Bind(_payoutCalculatorModel, "ShowExtras", table, "Visible");
		}


		void AddTableFeesTotalPrizePoolSection()
		{
			var table = new XTableLayoutView()
			{
				WidthFillParent = true,
			};
			table.SetColumnWidths(-1, -2);
			this.Add(table);

			var ckShowTableFees = Theme2.CheckboxHeadingDivider("Table Fees", _payoutCalculatorModel, "ShowTableFees");
			ckShowTableFees.Margins = ckShowTableFees.Margins.WithTopSetTo(0);
			table.SetCellView(0, 0, ckShowTableFees);

			var numTableFeesAmount = this.AddNumericUpDownMoneyAmount(table, 1, 0, "TableFees");
			numTableFeesAmount.GoneWhenNotVisible = false;
			numTableFeesAmount.ValueBackColor = XPayoutCalculatorModel.MoneyBackColor;
			// The fee is displayed with a minus sign, marking it as a deduction from the pool.
			numTableFeesAmount.ValuePrefix = "-";
			numTableFeesAmount.BoldFont = true;

			void UpdateVisibility()
			{
				this.SuspendLayout();
				numTableFeesAmount.Visible = _payoutCalculatorModel.ShowTableFees;
				this.ResumeLayout();
			}
			this.BindAndRunNow(_payoutCalculatorModel, "ShowTableFees", UpdateVisibility);

			// This puts the label at row 0 and the total at row 1 of column 1, beside the table
			// fees checkbox and input in column 0.
			var lblAndTxtTotalPrizePool = this.AddLabelAndMoneyText(table, 0, 1, "Total Prize Pool");
			var _txtTotalPrizePool = lblAndTxtTotalPrizePool;

			void UpdateTotalPrizePool()
			{
				this.SuspendLayout();

				// Display red background if Table Fees are more than Total Buy-ins.
				var amt = _payoutCalculatorModel.TournamentPrizePoolAmount;
				_txtTotalPrizePool.Text = _payoutCalculatorModel.TournamentPrizePoolAmountString;
				// A negative amount, for example -100, gets ErrorBackColor. Zero or more gets the
				// normal money color.
				_txtTotalPrizePool.BackColor = (amt < 0 ? MoneyAndPrizesPage.ErrorBackColor : XPayoutCalculatorModel.MoneyBackColor);

				this.ResumeLayout();
			}
			// The binding is on the string property, so both the text and the color refresh
			// whenever that string changes.
			this.BindAndRunNow(_payoutCalculatorModel, "TournamentPrizePoolAmountString", UpdateTotalPrizePool);
		}



		XTableLayoutView AddSectionTable(XLinearLayoutView layout)
		{
			var table = new XTableLayoutView()
			{
				Margins = new XThickness(0, 0, 0, 9),
				WidthFillParent = true,
			};
			// Three columns hold the amount input, the count and the money total.
			table.SetColumnWidths(5, 4, 2);
			layout.Add(table);
			return table;
		}


		XLinearLayoutView AddSectionHorizontalLayout(XLinearLayoutView layout)
		{
			var h = new XLinearLayoutView(XOrientation.Horizontal);
			// The left margin of 9 indents these rows under their section header.
			h.Margins = new XThickness(9, 0, 0, 0);
			layout.Add(h);
			return h;

		}


		/// <summary>
		/// Count text in the row.
		/// Bound to property of backing object
		/// </summary>
		XView AddCountText(XTableLayoutView table, int row, int col, string valuePropertyName)
		{
			var txtCount = Theme2.Text(null);
			txtCount.TextAlign = XContentAlignment.MiddleCenter;

			void UpdAmt(XTextView txt, string valuePropName)
			{
				// The value is read by property name and formatted with N0, so 1234 shows as
				// "1,234" with no decimals.
				var val = _payoutCalculatorModel.GetProperty(valuePropertyName);
				txt.Text = $"{val:N0}";
			};
			txtCount.BindAndRunNow(_payoutCalculatorModel, valuePropertyName, () => UpdAmt(txtCount, valuePropertyName));

			table.SetCellView(row, col, txtCount);
			return txtCount;
		}


		/// <summary>
		/// Label and then money value below that.  E.g. Total Prize Pool and then the value.
		/// Bound to property of backing object.
		/// </summary>
		XTextView AddLabelAndMoneyText(XTableLayoutView table, int row, int col, string labelText)
		{
			/**
				Label				row=0
				Money Value			row=1
			**/
			var lbl = Theme2.BoldText(labelText);
			lbl.WidthFillParent = true;
			lbl.MarginsAll = 0;
			Theme2.ApplyLightDivider(lbl);
			lbl.TextAlign = XContentAlignment.MiddleCenter;
			// The label goes in the given row and the value in row + 1, so the caller must leave
			// the row below free.
			table.SetCellView(row, col, lbl);

			row++;
			var txt = Theme2.Text(null);
			txt.FillParent = true;
			txt.TextAlign = XContentAlignment.MiddleCenter;
			txt.BackColor = XPayoutCalculatorModel.MoneyBackColor;
			txt.FontSize = MoneyAndPrizesPage.MoneyFontSize;
			txt.Font.Bold = true;
			table.SetCellView(row, col, txt);

			return txt;
		}


		XView AddMoneyText(XTableLayoutView table, int row, int col, string propertyName)
		{
			// The text starts as "000" with auto-size off; auto-size is switched on only after the
			// width limits are set below.
			var txt = new XTextView2("000", autoSize: false);
			txt.Margins = new XThickness(8, 8, 2, 8);
			txt.Padding = new XThickness(2, 0);

			// Set minimum width based on digits
			if (this._minWidthMoneyText == -1)
			{
				// Don't shrink less than "9,999", but allow to grow to "9,999,999".
				this._minWidthMoneyText = XPlatform.MeasureText(txt.Font, "9,999", UnconstrainedSize.Width, false).Width;
				// The minimum width counts only the text, because it limits content width. The
				// maximum adds margins, borders and padding, because it limits the whole view.
				this._maxWidthMoneyText = XPlatform.MeasureText(txt.Font, "9,999,999", UnconstrainedSize.Width, false).Width
					+ txt.DeviceMargins.Horizontal + txt.DeviceBorders.Horizontal + txt.DevicePadding.Horizontal;
			}

			txt.MinimumContentWidth = this._minWidthMoneyText;

			// Disable increasing width when overflowing numerals.
			txt.MaximumViewWidth = _maxWidthMoneyText;
			// Capping the auto-size font at the current size lets it shrink large numbers to fit
			// but never enlarge small ones.
			txt.AutoSize = true;
			txt.AutoSizeMaxFontSize = txt.FontSize;

			txt.TextAlign = XContentAlignment.MiddleCenter;
			txt.BackColor = XPayoutCalculatorModel.MoneyBackColor;
			txt.Font.Bold = true;

			// The text follows the model's pre-formatted total string, so no formatting is done
			// here.
			txt.BindToSource("Text", _payoutCalculatorModel, propertyName);

			table.SetCellView(row, col, txt);
			return txt;
		}
		#endregion
	}
}
