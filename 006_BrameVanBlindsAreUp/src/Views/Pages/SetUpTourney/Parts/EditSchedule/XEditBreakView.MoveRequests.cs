/*
 * Declares the events a break editor raises to ask for its break to move up or down, plus a helper
 * that builds indented radio buttons.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule
{
    public partial class XEditBreakView : XLinearLayoutView
    {
        public event XVoidMethod RequestMoveBreakUp;
        public event XVoidMethod RequestMoveBreakDown;
        
        XRadioButtonView NewRadioButton(string text)
        {
            var rb = new XRadioButtonView(text);
            rb.Margins = new XThickness(Theme.LeftIndent, 12, 0, 0);
            return rb;
        }
    }
}
