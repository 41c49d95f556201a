/*
 * Builds a bordered examples table for the prize list view: a bold "Example" title, two empty text
 * rows kept as the calculation and prize pool fields, a bold "Prizes" header, then one two-column
 * row for each prize up to the model's configurable maximum. Every row above the prize rows spans
 * both columns. Also turns a comma-separated percentage string into an integer array of a given
 * length, and starts a timer for delayed table updates.
 */
using System;
using System.Text;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    public partial class MinimumPrizeListView : XTableLayoutView
    {
        /// <summary>
        /// The number of prize rows in the examples table is tied to the model's limit on
        /// configurable places paid.
        /// </summary>
        const int MAX_PRIZE_COUNT = XPayoutCalculatorModel.MaxConfigurablePlacesPaid;

        void AddExamplesTable()
        {
            // Every cell shares the same padding, the same two border sides, centred text and no
            // wrapping; the table itself sets the opposite two border sides.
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


            // The header row index is stored so prize i can be placed at row _rowMinPrizes + i:
            // with the header on row 3, prize 1 sits on row 4.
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
        /// Only starts _delayedUpdateTable; the table is not refreshed here.
        /// </summary>
        void UpdateTableDelayed()
        {
            _delayedUpdateTable.Start();
        }

        /// <summary>
        /// Always returns exactly prizeCount entries. Missing or non-numeric entries become 0 and
        /// extra entries are ignored, so prizeCount 4 with "50,x,20" gives [50, 0, 20, 0].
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
                // If anything throws, for example on a null string or a negative count, a
                // three-place 50/30/20 split is returned whatever prizeCount was.
                return new Int32[3] { 50, 30, 20 };
            }
        }
    }
}
