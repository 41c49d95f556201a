/*
 * Shows the computed pots: a "Pots" heading with an Explain checkbox, above a pool of up to 12
 * SidePotResultItemView cards fed from the model's SidePotResults. Each collection change
 * reassigns results to cards by index and counts the visible cards. The Explain checkbox is
 * enabled only when more than one card is shown. ShowExplain and EnableShowExplain are combined in
 * UpdateItemsShowExplain, which sets each card's flag. A card gets the flag only if its pot size
 * is non-zero.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.SidePotCalculator
{
    public class SidePotResultsView : XTableLayoutView
    {
        //---------------------------------------------------------------------
        public SidePotResultsView(SidePotCalculatorModel sidePotCalculatorModel)
        {
            _sidePotCalculatorModel = sidePotCalculatorModel;
            _modelSidePotResults = sidePotCalculatorModel.SidePotResults;

            XTextView txtHeading = new XTextView("Pots");
            txtHeading.BoldFont = true;
            txtHeading.Padding = new XThickness(12, 5, 5, 5);

            XCheckboxView checkboxExplain = new XCheckboxView("Explain");
            checkboxExplain.Margins = checkboxExplain.Margins.WithRightSetTo(5);
            checkboxExplain.Checked = false;
            // Ties the checkbox's Checked state to this view's ShowExplain, whose change handler
            // updates the cards.
            checkboxExplain.BindToSource("Checked", this, "ShowExplain");
            // The checkbox is enabled only while EnableShowExplain is true, which the collection
            // sync sets.
            checkboxExplain.BindEnabledTo(this, "EnableShowExplain");

            XTableLayoutView viewHeader = new XTableLayoutView();
            viewHeader.SetCellView(0, 0, txtHeading, XContentAlignment.MiddleLeft);
            viewHeader.SetCellView(0, 1, checkboxExplain, XContentAlignment.MiddleRight);

            _sidePotResultsViews = new XLinearLayoutView();

            SetCellView(0, 0, viewHeader);
            SetCellView(1, 0, _sidePotResultsViews);
            SetRowHeights(new float[] { -1, -2 });

            // Every change to the results collection reruns the full sync; the event arguments are
            // ignored.
            _modelSidePotResults.CollectionChanged += (s, e) => OnSidePotResultsCollectionChanged();
            OnSidePotResultsCollectionChanged();

            // Plain Bind is enough here, since the sync call just above has already applied the
            // current ShowExplain to every card.
            Bind("ShowExplain", OnShowExplainChanged);
        }

        //---------------------------------------------------------------------
        public bool EnableVerticalScrolling
        {
            get => _sidePotResultsViews.VerticalScrolling;
            set => _sidePotResultsViews.VerticalScrolling = value;
        }

        //---------------------------------------------------------------------
        public bool ShowExplain
        {
            get => GetBool(false);
            set => Set(value);
        }

        //---------------------------------------------------------------------
        public bool EnableShowExplain
        {
            get => GetBool(false);
            set => Set(value);
        }

        //---------------------------------------------------------------------
        private void OnShowExplainChanged()
        {
            UpdateItemsShowExplain();
        }

        //---------------------------------------------------------------------
        private void UpdateItemsShowExplain()
        {
            // Layout is suspended so the per-card changes are applied as one batch.
            SuspendLayout();
            // The cast holds because only SidePotResultItemView cards are ever added to this list.
            foreach (SidePotResultItemView sidePotResultItemView in _sidePotResultsViews.ChildViews)
            {
                // For example, with the box checked and two visible pots, one of them zero-sized,
                // only the non-zero pot shows its explanation.
                sidePotResultItemView.ShowExplain =
                    EnableShowExplain &&
                    ShowExplain &&
                    sidePotResultItemView.SidePotResult != null &&
                    sidePotResultItemView.SidePotResult.PotSizeIsNonZero;
            }
            ResumeLayout();
        }

        //---------------------------------------------------------------------
        private void OnSidePotResultsCollectionChanged()
        {
            SuspendLayout();
            // With 3 results, cards 0–2 show, cards 3–11 hide and remainingResults ends at 3, so
            // Explain is enabled; with a single result it is disabled.
            int maxResults = 12;
            int remainingResults = 0;

            for (int row = 0; row < maxResults; row++)
            {
                SidePotResult sidePotResult = row < _modelSidePotResults.Count ? _modelSidePotResults[row] : null;

                SidePotResultItemView sidePotResultItemView;
                if (row < _sidePotResultsViews.ChildViewCount)
                {
                    sidePotResultItemView = _sidePotResultsViews.ChildViewAt(row) as SidePotResultItemView;
                }
                else
                {
                    sidePotResultItemView = new SidePotResultItemView();
                    _sidePotResultsViews.Add(sidePotResultItemView);
                }

                sidePotResultItemView.SidePotResult = sidePotResult;
                // The card sets Visible itself from whether it received a result.
                if (sidePotResultItemView.Visible)
                    remainingResults++;
            }

            // With one pot or none, the checkbox is disabled and UpdateItemsShowExplain hides
            // every explanation, even if the box is checked.
            EnableShowExplain = remainingResults > 1;
            // Called directly because no handler is bound to EnableShowExplain, and newly assigned
            // results may differ in PotSizeIsNonZero.
            UpdateItemsShowExplain();
            ResumeLayout();
        }

        //---------------------------------------------------------------------
        private SidePotCalculatorModel _sidePotCalculatorModel;
        private XCollection<SidePotResult> _modelSidePotResults;

        //---------------------------------------------------------------------
        XLinearLayoutView _sidePotResultsViews;
    }
}
