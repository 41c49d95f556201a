using System;
using System.Text;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes {
	public partial class MinimumPrizeListView : XTableLayoutView {
        internal static XTextView STextView(string text = null, bool bold = false) {
            var textView = new XTextView(text);
            
            textView.Padding = new XThickness(12, 0);
            textView.Borders = new XThickness(0, 0, 1, 1);
            textView.TextAlign = XContentAlignment.MiddleCenter;
            textView.WordWrap = false;

            textView.BoldFont = bold;

            return textView;
        }

       

        /// <summary>
        /// Shows an example prize pool and payout list for the prize count in ShowPrizeCount. Every
        /// input that affects the result triggers a delayed rebuild.
        /// </summary>
        public MinimumPrizeListView(XBlindsModel blindsModel) {
            _blindsModel = blindsModel;

            XPayoutCalculatorModel model = _blindsModel.PayoutCalculatorModel;

            AddExamplesTable();

            // updates

            Bind(nameof(ShowPrizeCount), UpdateTableDelayed, weak: false);

            Bind(model, nameof(model.FormatMoneyAmountsAsCurrency), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.ShowTournamentView), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.SimplePrizePoolAmount), UpdateTableDelayed, weak: false);

            Bind(model, nameof(model.Percentages), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.AutoPrizeCountActive), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.PlacesPaid), UpdateTableDelayed, weak: false);

            Bind(model, nameof(model.CustomPlacesPaid), UpdateTableDelayed, weak: false);

            Bind(model, nameof(model.BuyinAmount), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.ShowBounties), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.BountyAmount), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.SubtractBounties), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.BountiesLinkToBuyIns), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.ShowTableFees), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.TableFees), UpdateTableDelayed, weak: false);

            Bind(model, nameof(model.RoundToNearest), UpdateTableDelayed, weak: false);
            Bind(model, nameof(model.FirstPrizeIsLargest), UpdateTableDelayed, weak: false);

            _delayedUpdateTable = new XDelayedTask(UpdateTable, 100, true);

            UpdateTableDelayed();
        }

        public int ShowPrizeCount {
            // Defaults to 2 until it is set through binding.
            get { return Get<int>(2, "ShowPrizeCount"); }
        }

        private void AddExamplesTable() {
            _examplesTable = new XTableLayoutView();
            _examplesTable.Borders = new XThickness(1, 1, 0, 0);

            int row = 0;

            _examplesTable.SetCellView(row, 0, STextView("Example", true));
            _examplesTable.SetColSpan(row, 0, 2);

            row++;

            _examplesTable.SetCellView(row, 0, _txtCalculation = STextView());
            _examplesTable.SetColSpan(row, 0, 2);

            row++;

            _examplesTable.SetCellView(row, 0, _txtPrizePool = STextView());
            _examplesTable.SetColSpan(row, 0, 2);

            row++;

            // Prize row i is placed at _rowMinPrizes + i, below the header rows. Rows for every
            // possible prize are created once and then hidden or shown.
            _rowMinPrizes = row;
            _examplesTable.SetCellView(row, 0, _txtMinPrizesHeader = STextView("Prizes"));
            _examplesTable.SetColSpan(row, 0, 2);
            _txtMinPrizesHeader.BoldFont = true;

            for (int i=1; i <= XPlacesPaidArrays.ABSOLUTE_MAX_PRIZES; i++) {
                _examplesTable.SetCellView(_rowMinPrizes + i, 0, STextView());
                _examplesTable.SetCellView(_rowMinPrizes + i, 1, STextView());
            }

            Add(_examplesTable);
        }

        private void UpdateTableDelayed() {
            _delayedUpdateTable.Start();
        }

        private void UpdateTable() {
            SuspendLayout();

            try {
                XPayoutCalculatorModel calcModel = _blindsModel.PayoutCalculatorModel;

                int prizeCount = this.ShowPrizeCount;

                int[] placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(calcModel.PlacesPaid, calcModel);

                // A count above the array length becomes Length-1, not Length.
                if (prizeCount < 1) prizeCount = 1;
                else if (prizeCount > placesPaidArray.Length) prizeCount = placesPaidArray.Length-1;

                // For the calculation text we boil it down to
                // Entries * buyin = Prize Pool

                int prizePoolAmount;

                if (calcModel.ShowTournamentView) {
                    // The example uses the smallest entry count that pays this many prizes, with a
                    // minimum of 2. For example, 20 entries × (100 buy-in − 25 bounty) − 50 fees =
                    // 1450.
                    int entries = System.Math.Max(2, placesPaidArray[prizeCount - 1]);
                    int buyin = calcModel.BuyinAmount;
                    // The bounty is taken out only when bounties are shown, subtracted, and linked
                    // to buy-ins.
                    int bounty = (calcModel.ShowBounties && calcModel.SubtractBounties && calcModel.BountiesLinkToBuyIns) ? calcModel.BountyAmount : 0;
                    int fees = calcModel.ShowTableFees ? calcModel.TableFees : 0;

                    // Clamped at zero, so large fees never give a negative pool.
                    prizePoolAmount = Math.Max(0, (entries*(buyin-bounty))-fees);

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"{entries:N0} Entries");

                    if (bounty == 0) {
                        sb.AppendLine($"x {calcModel.FormatMoneyAmount(buyin)} Buy-in");
                    } else {
                        sb.AppendLine($"x ({calcModel.FormatMoneyAmount(buyin)} - {calcModel.FormatMoneyAmount(bounty)}) Buy-in");
                    }

                    if (fees > 0) {
                        sb.AppendLine($"- {calcModel.FormatMoneyAmount(fees)} Table Fees");
                    }

                    _txtCalculation.Text = sb.ToString().Trim();
                    _txtCalculation.Visible = true;
                    _txtPrizePool.Text = $"= {calcModel.FormatMoneyAmount(prizePoolAmount)} Prize Pool";
                } else {
                    // no calculation
                    prizePoolAmount = calcModel.SimplePrizePoolAmount;
                    _txtCalculation.Text = "";
                    _txtCalculation.Visible = false;
                    _txtPrizePool.Text = $"{calcModel.FormatMoneyAmount(prizePoolAmount)} Prize Pool";
                }

                // Prize list

                string prizePercentages;

                // The model's own percentages apply only when the shown count equals its current
                // prize count. Otherwise the stored defaults for that count are used.
                if (prizeCount == calcModel.PrizeCount) {
                    prizePercentages = calcModel.Percentages;
                } else {
                    prizePercentages = XPrizePercentages.GetPrizePercentages(XPlatform.AppSettings(true), prizeCount);
                }

                if (!XLog.AssertNotNull(prizePercentages, "prizePercentages"))
                    return;

                int[] percentages = PercentagesToArray(prizeCount, prizePercentages);

                int[] placesArray = calcModel.CalculatePrizeList(prizeCount, prizePoolAmount, percentages);

                _txtMinPrizesHeader.Text = $"{prizeCount:N0}" + (prizeCount == 1 ? " Prize" : " Prizes");

                for (int prize = 1; prize <= placesPaidArray.Length; prize++) {
                    var textPrize = _examplesTable.GetCellView(_rowMinPrizes + prize, 0) as XTextView;
                    var textPct = _examplesTable.GetCellView(_rowMinPrizes + prize, 1) as XTextView;

                    if (prize <= prizeCount) {
                        // Avoids dividing by zero when the pool is zero.
                        float pct = prizePoolAmount == 0 ? 0 : (float)placesArray[prize-1] / (float)prizePoolAmount * 100;

                        textPrize.Text = $"{Theme.ToOrdinalText(prize)}:  {calcModel.FormatMoneyAmount(placesArray[prize-1])}";
                        textPct.Text = $"{pct:N2}%";
                        
                        textPrize.Visible = true;
                        textPct.Visible = true;
                    } else {
                        textPrize.Visible = false;
                        textPct.Visible = false;
                    }
                }
            } catch (Exception ex) {
                XLog.Error(ex);
            } finally {
                ResumeLayout();
            }
        }


        /// <summary>
        /// Returns exactly prizeCount values. Missing or unparsable entries become 0. For example,
        /// "50,30" with a count of 3 gives {50, 30, 0}.
        /// </summary>
        private int[] PercentagesToArray(int prizeCount, string prizePercentages) {
            try {
                string[] percentageStrings = prizePercentages.Split(',');

                int[] array = new int[prizeCount];

                for (int i = 0; i < prizeCount; i++) {
                    if (i < percentageStrings.Length) {
                        int value;

                        if (Int32.TryParse(percentageStrings[i], out value)) {
                            array[i] = value;
                        } else {
                            array[i] = 0;
                        }
                    } else {
                        array[i] = 0;
                    }
                }

                return array;
            } catch (Exception ex) {
                XLog.Error(ex);
                XLog.Error(ex);

                // On an exception, {50, 30, 20} is returned regardless of prizeCount.
                const int prizeCountDEFAULT = 3;
                return new int[prizeCountDEFAULT] { 50, 30, 20 };
            }
        }

    }
}
