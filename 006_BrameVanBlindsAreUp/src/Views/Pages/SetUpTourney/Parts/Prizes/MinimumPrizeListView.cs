/*
 * Shows a worked example of the prize list for ShowPrizeCount prizes. It gives the prize pool at
 * the smallest entry count that pays that many prizes, plus each place's amount and percentage.
 * ShowPrizeCount, UseActualPercentages and many payout-model properties all schedule one delayed
 * rebuild, which runs UpdateTable after 100 ms. UpdateTable reads the places-paid thresholds, the
 * percentages and CalculatePrizeList from the payout model, then fills the rows below the prizes
 * header.
 */
using System;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{

public partial class MinimumPrizeListView : XLib.Views.XTableLayoutView
{
    BrameVan.BlindsAreUp.Models.XBlindsModel _blindsModel;

    XLib.Views.XTableLayoutView _examplesTable;
    XLib.XDelayedTask _delayedUpdateTable;

    XLib.Views.XTextView _txtCalculation;
    XLib.Views.XTextView _txtPrizePool;
    XLib.Views.XTextView _txtMinPrizesHeader;
    /// <summary>
    /// Row of the prizes header; the example for place n is drawn n rows below it.
    /// </summary>
    int _rowMinPrizes;

    public MinimumPrizeListView(BrameVan.BlindsAreUp.Models.XBlindsModel blindsModel)
    {
        _blindsModel = blindsModel;
        var pm = _blindsModel.PayoutCalculatorModel;

        AddExamplesTable();

        Bind("ShowPrizeCount", UpdateTableDelayed);
        Bind("UseActualPercentages", UpdateTableDelayed);

        Bind(pm, "FormatMoneyAmountsAsCurrency", UpdateTableDelayed);
        Bind(pm, "ShowTournamentView", UpdateTableDelayed);
        Bind(pm, "SimplePrizePoolAmount", UpdateTableDelayed);
        Bind(pm, "Percentages", UpdateTableDelayed);
        Bind(pm, "AutoPrizeCountActive", UpdateTableDelayed);
        Bind(pm, "PlacesPaid", UpdateTableDelayed);
        Bind(pm, "CustomPlacesPaid", UpdateTableDelayed);
        Bind(pm, "BuyinAmount", UpdateTableDelayed);
        Bind(pm, "ShowBounties", UpdateTableDelayed);
        Bind(pm, "BountyAmount", UpdateTableDelayed);
        Bind(pm, "SubtractBounties", UpdateTableDelayed);
        Bind(pm, "BountiesLinkToBuyIns", UpdateTableDelayed);
        Bind(pm, "ShowTableFees", UpdateTableDelayed);
        Bind(pm, "TableFees", UpdateTableDelayed);
        Bind(pm, "RoundToNearest", UpdateTableDelayed);
        Bind(pm, "FirstPrizeIsLargest", UpdateTableDelayed);

        _delayedUpdateTable = new XLib.XDelayedTask(UpdateTable, 100, true);

        UpdateTableDelayed();
    }

    public int ShowPrizeCount
    {
        // Defaults to 2 prizes.
        get { return Get(2); }
        set { Set(value); }
    }

    public bool UseActualPercentages
    {
        // When false, the configured percentages are shown; when true, each prize's share of the
        // pool is computed from the calculated amounts.
        get { return Get(false); }
        set { Set(value); }
    }

    void UpdateTable()
    {
        // The finally block resumes layout even after an early return or an exception.
        SuspendLayout();

        try
        {
            var pm = _blindsModel.PayoutCalculatorModel;
            int prizeCount = ShowPrizeCount;
            var placesPaidArray = BrameVan.BlindsAreUp.Models.Prizes.XPlacesPaidArrays.GetPlacesPaidArray(pm.PlacesPaid, pm);

            // Clamps the requested count to what the thresholds can show.
            if (prizeCount < 1)
            {
                prizeCount = 1;
            }
            else if (prizeCount > placesPaidArray.Length)
            {
                prizeCount = placesPaidArray.Length - 1;
            }

            XLib.XDecimal<XLib.DecimalParams2> prizePoolAmount;
            XLib.XDecimal<XLib.DecimalParams1>[] prizePercentages;
            XLib.XDecimal<XLib.DecimalParams2>[] baseCalculatedPrizes;

            if (pm.ShowTournamentView)
            {
                // Uses the entry count at which this many prizes start, with a floor of 2 players.
                int numPlayers = Math.Max(2, placesPaidArray[prizeCount - 1]);
                XLib.XDecimal<XLib.DecimalParams2> buyinAmount = pm.BuyinAmount;
                // The bounty is subtracted from each buy-in only when bounties are shown,
                // subtracted and linked to buy-ins.
                XLib.XDecimal<XLib.DecimalParams2> bounty = (pm.ShowBounties && pm.SubtractBounties && pm.BountiesLinkToBuyIns)
                                                                ? pm.BountyAmount
                                                                : (XLib.XDecimal<XLib.DecimalParams2>)0;
                XLib.XDecimal<XLib.DecimalParams2> fee = pm.ShowTableFees ? pm.TableFees : (XLib.XDecimal<XLib.DecimalParams2>)0;
                // For example, 8 entries, a 20 buy-in, a 5 bounty and a 10 fee give 8 × 15 − 10 =
                // 110; a negative result is floored at 0.
                prizePoolAmount = (XLib.XDecimal<XLib.DecimalParams2>)Math.Max(0d,
                    (double)(((XLib.XDecimal<XLib.DecimalParams2>)numPlayers * (buyinAmount - bounty)) - fee));

                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine($"{numPlayers:N0} Entries");

                if (bounty == 0)
                {
                    stringBuilder.AppendLine($"x {pm.FormatMoneyAmount(buyinAmount)} Buy-in");
                }
                else
                {
                    stringBuilder.AppendLine($"x ({pm.FormatMoneyAmount(buyinAmount)} - {pm.FormatMoneyAmount(bounty)}) Buy-in");
                }

                if (fee > 0)
                {
                    stringBuilder.AppendLine($"- {pm.FormatMoneyAmount(fee)} Table Fees");
                }

                // Trim drops the trailing line break left by AppendLine.
                _txtCalculation.Text = stringBuilder.ToString().Trim();
                _txtCalculation.Visible = true;
                _txtPrizePool.Text = "= " + pm.FormatMoneyAmount(prizePoolAmount) + " Prize Pool";
            }
            else
            {
                prizePoolAmount = pm.SimplePrizePoolAmount;
                _txtCalculation.Text = "";
                _txtCalculation.Visible = false;
                _txtPrizePool.Text = pm.FormatMoneyAmount(prizePoolAmount) + " Prize Pool";
            }

            // The model's own percentages are reused when its prize count matches; otherwise
            // default percentages for this count come from the app settings.
            if (prizeCount == pm.PrizeCount)
            {
                prizePercentages = pm.Percentages;
            }
            else
            {
                prizePercentages = BrameVan.BlindsAreUp.Models.Prizes.XPrizePercentages.GetPrizePercentages(
                    XLib.XPlatform.AppSettings(true), prizeCount);
            }

            // Without percentages nothing more is drawn; the finally block still resumes layout.
            if (!XLib.XLog.AssertNotNull(prizePercentages, "prizePercentages", "UpdateTable"))
            {
                return;
            }

            baseCalculatedPrizes = pm.CalculatePrizeList(prizeCount, prizePoolAmount, prizePercentages);
            _txtMinPrizesHeader.Text = prizeCount.ToString("N0") + (prizeCount == 1 ? " Prize" : " Prizes");

            // Walks every threshold row, filling the first prizeCount rows and hiding the rest.
            for (int num = 1; num <= placesPaidArray.Length; num++)
            {
                var exView = _examplesTable.GetCellView(_rowMinPrizes + num, 0) as XLib.Views.XTextView;
                var pctView = _examplesTable.GetCellView(_rowMinPrizes + num, 1) as XLib.Views.XTextView;

                if (num <= prizeCount)
                {
                    float pct;

                    if (UseActualPercentages)
                    {
                        // The actual share is amount ÷ pool × 100; for example, 66 of 110 shows
                        // 60.00%. With a zero pool, the configured percentage is used instead of
                        // dividing by zero.
                        pct = prizePoolAmount == 0 ? (float)prizePercentages[num - 1] : ((float)baseCalculatedPrizes[num - 1] / (float)prizePoolAmount) * 100;
                    }
                    else
                    {
                        pct = (float)prizePercentages[num - 1];
                    }

                    exView.Text = Theme.ToOrdinalText(num) + ":  " + pm.FormatMoneyAmount(baseCalculatedPrizes[num - 1]);
                    pctView.Text = pct.ToString("N2") + "%";

                    exView.Visible = true;
                    pctView.Visible = true;
                }
                else
                {
                    exView.Visible = false;
                    pctView.Visible = false;
                }
            }
        }
        catch (Exception e)
        {
            XLib.XLog.Error(e);
        }
        finally
        {
            ResumeLayout();
        }
    }

    /// <summary>
    /// Builds a cell with the same padding, right and bottom borders and centring as the
    /// places-paid cells, so the tables line up in one grid style.
    /// </summary>
    internal static XLib.Views.XTextView CreateExampleCell(string text = null, bool bold = false)
    {
        return new XLib.Views.XTextView(text)
        {
            Padding = new XLib.Drawing.XThickness(12, 0),
            Borders = new XLib.Drawing.XThickness(0, 0, 1, 1),
            TextAlign = XLib.XContentAlignment.MiddleCenter,
            WordWrap = false,
            BoldFont = bold,
        };
    }
}


}
