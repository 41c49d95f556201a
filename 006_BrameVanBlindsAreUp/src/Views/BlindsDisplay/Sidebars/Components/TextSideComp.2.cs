/*
 * Shows a caller-supplied string in an auto-sized text view bound to the component's Text
 * property. Whenever Text changes, LineCount is recalculated from a fixed count, a wrap estimate,
 * or the number of newlines.
 */
using System;
using System.Linq;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Views.Layout;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Features.Players;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Models;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Panels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;
using BrameVan.BlindsAreUp.Models.Sidebar;

//============================================================ 

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    //============================================================ 

    public partial class TextSideComp : SidebarComponent
    {
        //--------------------------------------------------------
        // TextSideComp
        //--------------------------------------------------------

        public TextSideComp(SidebarComponentType sidebarComponentType, XPagesViewModel controlsViewModel, string text, int? fixedHeightLineCount = null, bool wrapText = false)
            : base(sidebarComponentType, controlsViewModel)
        {
            _fixedHeightLineCount = fixedHeightLineCount;
            _wrapText = wrapText;

            Text = text;
            _txt = NewAutoSizeTextView();
            _txt.FillParent = true;
            _txt.WrapAutoSizedText = _wrapText;
            // The view's Text follows the component's Text, so later assignments show without
            // further calls.
            _txt.BindToSource(nameof(_txt.Text), this, nameof(Text));

            // LineCount is recomputed on every Text change, and once now for the initial text.
            Bind(nameof(Text), UpdateTextLineCount);
            UpdateTextLineCount();

            SetCellView(0, 0, _txt);
        }

        //--------------------------------------------------------
        // UpdateTextLineCount
        //--------------------------------------------------------
        private void UpdateTextLineCount()
        {
            var text = Text;

            // A fixed line count, when given, takes priority over both the wrap and newline rules.
            if (_fixedHeightLineCount != null)
            {
                LineCount = _fixedHeightLineCount.Value; // sidebar stays the same height
                return;
            }

            if (_wrapText)
            {
                // Wrapped text is estimated at 25 characters per line: 60 characters give 60/25 +
                // 1 = 3 lines, and empty text gives 1.
                var charsPerLine = 25;
                LineCount = Text.Length / charsPerLine + 1;
            }
            else
            {
                // Unwrapped text counts newlines plus one, so "a\nb" gives 2; a trailing newline
                // adds a line.
                LineCount = text.Count(c => c == '\n') + 1;
            }
        }
    }

    //============================================================ 
}
