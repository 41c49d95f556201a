/*
 * Shows one block of text in an auto-sized text view bound to this component's Text property. It
 * sets its height in lines from a fixed count, from a wrap estimate, or from the text's newline
 * count.
 */
using System.Linq;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public class TextSideComp : SidebarComponent
    {
        XAutoSizeTextView _txt;
        int? _fixedHeightLineCount;
        bool _wrapText;

        [Preserve]
        public TextSideComp(SidebarComponentType sidebarComponentType, XPagesViewModel controlsViewModel, string text, int? fixedHeightLineCount = null, bool wrapText = false)
            : base(sidebarComponentType, controlsViewModel)
        {
            _fixedHeightLineCount = fixedHeightLineCount;
            _wrapText = wrapText;

            // Text is set before the view and its binding exist, so the explicit
            // UpdateTextLineCount call below computes LineCount for this first value.
            Text = text;

            _txt = NewAutoSizeTextView();
            _txt.FillParent = true;
            _txt.WrapAutoSizedText = _wrapText;
            _txt.BindToSource("Text", this, "Text");
            Bind("Text", UpdateTextLineCount);
            UpdateTextLineCount();
            SetCellView(0, 0, _txt);
        }

        protected override void OnMaxFontSizeChanged()
        {
            base.OnMaxFontSizeChanged();
            // Keeps the text view's font cap in step with the component's cap.
            _txt.MaxFontSize = MaxFontSize;
        }

        private void UpdateTextLineCount()
        {
            var t = Text;
            // A fixed line count overrides both text-based estimates.
            if ( _fixedHeightLineCount != null )
            {
                LineCount = _fixedHeightLineCount.Value;
            }
            else if ( _wrapText )
            {
                // Wrapped text is assumed to hold about 25 characters per line. For example, 60
                // characters with one newline give max(3, 2) = 3 lines.
                var lineCount1 = Text.Length / 25 + 1;
                var lineCount2 = t.Count(c => c == '\n') + 1;
                LineCount = System.Math.Max(lineCount1, lineCount2);
            }
            else
            {
                LineCount = t.Count(c => c == '\n') + 1;
            }
        }
    }
}
