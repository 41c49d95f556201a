/*
 * Creates a static table cell for the minimum-prize list, using the same padding, borders,
 * centring and no-wrap styling as the places-paid cells, with optional text and bold font.
 */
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

            // Bold defaults to false, so callers get regular text unless they ask otherwise.
            textView.BoldFont = bold;

            return textView;
        }

    }
}
