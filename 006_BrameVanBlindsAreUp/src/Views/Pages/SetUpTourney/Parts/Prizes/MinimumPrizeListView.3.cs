using System;
using System.Text;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    /// <summary>
    /// Example table of a prize pool split for ShowPrizeCount places: an optional entries
    /// calculation, the pool line, a prize-count header, then one row per place holding the place
    /// with its amount and its share of the pool.
    /// </summary>
    public class MinimumPrizeListView : XTableLayoutView
    {
        /// <summary>
        /// Number of prize rows built up front; rows past the current prize count are hidden rather
        /// than removed.
        /// </summary>
        const int MAX_PRIZE_COUNT = 10;

        XBlindsModel _blindsModel;
        XDelayedTask _delayedUpdateTable;
        XTableLayoutView _examplesTable;
        XTextView _txtCalculation;
        XTextView _txtPrizePool;
        XTextView _txtMinPrizesHeader;
        int _rowMinPrizes;

        public MinimumPrizeListView(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;
            XPayoutCalculatorModel payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;

            AddExamplesTable();

            // All bindings pass update: false and go through UpdateTableDelayed, so a burst of
            // model changes collapses into one rebuild.
            Bind("ShowPrizeCount", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "FormatMoneyAmountsAsCurrency", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "ShowTournamentView", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "SimplePrizePoolAmount", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "Percentages", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "AutoPrizeCountActive", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "PlacesPaid", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "CustomPlacesPaid", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "BuyinAmount", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "ShowBounties", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "BountyAmount", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "SubtractBounties", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "BountiesLinkToBuyIns", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "ShowTableFees", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "TableFees", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "RoundToNearest", UpdateTableDelayed, update: false);
            Bind(payoutCalculatorModel, "FirstPrizeIsLargest", UpdateTableDelayed, update: false);

            // Created after the Bind calls but before the first UpdateTableDelayed, which calls
            // Start on it.
            _delayedUpdateTable = new XDelayedTask(UpdateTable, 100, callOnUIThread: true);

            UpdateTableDelayed();
        }

        /// <summary>
        /// Defaults to 2 when the property has never been set.
        /// </summary>
        public Int32 ShowPrizeCount { get { return Get<int>(2, "ShowPrizeCount"); } }

        void AddExamplesTable()
        {
            XTextView NewTextView(string text, bool bold)
            {
                XTextView textView = new XTextView(text);
                textView.Padding = new XThickness(12, 0);
                textView.Borders = new XThickness(0, 0, 1, 1);
                textView.TextAlign = XContentAlignment.MiddleCenter;
                textView.WordWrap = false;
                textView.BoldFont = bold;
                return textView;
            }

            _examplesTable = new XTableLayoutView();
            _examplesTable.Borders = new XThickness(1, 1, 0, 0);
            int row = 0;

            _examplesTable.SetCellView(row, 0, NewTextView("Example", bold: true));
            _examplesTable.SetColSpan(row, 0, 2);
            ++row;

            _examplesTable.SetCellView(row, 0, _txtCalculation = NewTextView(null, false));
            _examplesTable.SetColSpan(row, 0, 2);
            ++row;

            _examplesTable.SetCellView(row, 0, _txtPrizePool = NewTextView(null, false));
            _examplesTable.SetColSpan(row, 0, 2);
            ++row;


            // Place rows sit directly below this header row at _rowMinPrizes + 1 through
            // _rowMinPrizes + MAX_PRIZE_COUNT.
            _rowMinPrizes = row;
            _examplesTable.SetCellView(row, 0, _txtMinPrizesHeader = NewTextView("Prizes", false));
            _examplesTable.SetColSpan(row, 0, 2);

            _txtMinPrizesHeader.BoldFont = true;

            for (int i = 1; i <= MAX_PRIZE_COUNT; ++i)
            {
                _examplesTable.SetCellView(_rowMinPrizes + i, 0, NewTextView(null, false));
                _examplesTable.SetCellView(_rowMinPrizes + i, 1, NewTextView(null, false));
            }

            Add(_examplesTable);
        }

        /// <summary>
        /// Restarts the 100 ms delay, so UpdateTable runs once on the UI thread after the last
        /// change in a burst.
        /// </summary>
        void UpdateTableDelayed()
        {
            _delayedUpdateTable.Start();
        }

        /// <summary>
        /// Rebuilds the example from the model; any exception is logged, and layout is always
        /// resumed in finally.
        /// </summary>
        void UpdateTable()
        {
            SuspendLayout();
            try
            {
                XPayoutCalculatorModel model = _blindsModel.PayoutCalculatorModel;
                Int32 prizeCount = ShowPrizeCount;
                // Index prizeCount - 1 of this array gives the entry count used for that many
                // prizes.
                Int32[] placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(model.PlacesPaid, model);
                // Clamps prizeCount so it is at least 1 and the index prizeCount - 1 below stays
                // inside placesPaidArray.
                if (prizeCount < 1)
                    prizeCount = 1;
                else if (prizeCount > placesPaidArray.Length)
                    prizeCount = placesPaidArray.Length - 1;

                Int32 totalPrizePool;
                if (model.ShowTournamentView)
                {
                    // At least 2 entries. With 45 entries, a 100 buy-in, no bounty and 200 in
                    // fees, the pool is 45 * 100 - 200 = 4,300.
                    Int32 playerCount = Math.Max(2, placesPaidArray[prizeCount - 1]);

                    Int32 buyinAmount = model.BuyinAmount;
                    // The bounty is taken out of each buy-in only when all three bounty switches
                    // are on.
                    Int32 bountyAmount = model.ShowBounties && model.SubtractBounties && model.BountiesLinkToBuyIns ? model.BountyAmount : 0;
                    Int32 tableFees = model.ShowTableFees ? model.TableFees : 0;

                    // The pool never goes below zero, even when fees are larger than what the
                    // buy-ins bring in.
                    totalPrizePool = Math.Max(0, playerCount * (buyinAmount - bountyAmount) - tableFees);

                    var sb = new StringBuilder();
                    sb.AppendLine(String.Format("{0:N0} Entries", playerCount));
                    if (bountyAmount == 0)
                        sb.AppendLine("x " + model.FormatMoneyAmount(buyinAmount) + " Buy-in");
                    else
                        sb.AppendLine("x (" + model.FormatMoneyAmount(buyinAmount) + " - "
                            + model.FormatMoneyAmount(bountyAmount) + ") Buy-in");
                    if (tableFees > 0)
                        sb.AppendLine("- " + model.FormatMoneyAmount(tableFees) + " Table Fees");
                    // Trim drops the line break that AppendLine leaves after the last line.
                    _txtCalculation.Text = sb.ToString().Trim();
                    _txtCalculation.Visible = true;
                    _txtPrizePool.Text = "= " + model.FormatMoneyAmount(totalPrizePool) + " Prize Pool";
                }
                else
                {
                    totalPrizePool = model.SimplePrizePoolAmount;
                    _txtCalculation.Text = "";
                    _txtCalculation.Visible = false;
                    _txtPrizePool.Text = model.FormatMoneyAmount(totalPrizePool) + " Prize Pool";
                }

                String prizePercentages;
                // The user's own percentages are used only when the example has the same number of
                // prizes as the model; otherwise the app settings supply a split for prizeCount.
                if (prizeCount == model.PrizeCount)
                {
                    prizePercentages = model.Percentages;
                }
                else
                {
                    prizePercentages = XPrizePercentages.GetPrizePercentages(XPlatform.AppSettings(), prizeCount);
                }
                if (!XLog.AssertNotNull(prizePercentages, "prizePercentages")) return;

                int[] percentagesArray = PercentagesToArray(prizeCount, prizePercentages);
                int[] prizeArray = model.CalculatePrizeList(prizeCount, totalPrizePool, percentagesArray);

                _txtMinPrizesHeader.Text = prizeCount.ToString("N0") + (prizeCount == 1 ? " Prize" : " Prizes");

                // Loops over placesPaidArray.Length and reads cells at _rowMinPrizes + i, which
                // exist only for i up to MAX_PRIZE_COUNT.
                for (int i = 1; i <= placesPaidArray.Length; ++i)
                {
                    XTextView txtPlace = _examplesTable.GetCellView(_rowMinPrizes + i, 0) as XTextView;
                    XTextView txtMoney = _examplesTable.GetCellView(_rowMinPrizes + i, 1) as XTextView;
                    if (i <= prizeCount)
                    {
                        // The share shown is taken from the calculated amount, not the entered
                        // percentage, so it reflects rounding; an empty pool shows 0%.
                        float percentage = (totalPrizePool == 0) ? 0 : (prizeArray[i - 1] / (float)totalPrizePool * 100f);

                        txtPlace.Text = Theme.ToOrdinalText(i) + ":  " + model.FormatMoneyAmount(prizeArray[i - 1]);
                        txtMoney.Text = percentage.ToString("N2") + "%";

                        txtPlace.Visible = true;
                        txtMoney.Visible = true;
                    }
                    else
                    {
                        txtPlace.Visible = false;
                        txtMoney.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// Turns a comma-separated list into exactly prizeCount integers; missing or unparsable
        /// entries become 0, so "50,30" with 3 prizes gives {50, 30, 0}.
        /// </summary>
        Int32[] PercentagesToArray(Int32 prizeCount, String prizePercentages)
        {
            try
            {
                String[] percentageStrings = prizePercentages.Split(',');
                var result = new Int32[prizeCount];
                for (int i = 0; i < prizeCount; ++i)
                {
                    if (i < percentageStrings.Length)
                    {
                        if (Int32.TryParse(percentageStrings[i], out var percentage))
                        {
                            result[i] = percentage;
                        }
                        else
                        {
                            result[i] = 0;
                        }
                    }
                    else
                    {
                        result[i] = 0;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                XLog.Error(ex);
                // On an exception it returns a 50/30/20 split, which has three entries whatever
                // prizeCount is.
                return new Int32[3] { 50, 30, 20 };
            }
        }
    }
}
