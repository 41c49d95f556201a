/*
 * Builds a styled, single-line, centred cell for the places-paid display, optionally showing bold
 * header text. A cell with a positive prize count also becomes clickable, and clicking it writes
 * that count into the page model's PrizeCountHighlighted.
 */
using System.Collections.Generic;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes {
	public partial class AutoPrizeCountView : XLinearLayoutView {

        private XTextView PlacesPaidTextView(int prizeCount, string headerText = null) {
            var textView = new XTextView();

            // A null header leaves the text unset and the font regular, so the same helper serves
            // both header cells and plain cells.
            if (headerText != null) {
                textView.Text = headerText;
                textView.BoldFont = true;
            }

            // Counts of zero or below get no handler, so such cells ignore clicks; a cell built
            // with count 3 sets the highlighted count to 3 when clicked.
            if (prizeCount > 0) {
                textView.Click += (s, e) => {
                    _moneyAndPrizesPageModel.PrizeCountHighlighted = prizeCount;
                };
            }

            textView.Padding = new XThickness(12, 0);
            textView.Borders = new XThickness(0, 0, 1, 1);
            textView.TextAlign = XContentAlignment.MiddleCenter;
            textView.WordWrap = false;

            return textView;
        }

    }
}
