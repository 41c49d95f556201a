/*
 * Builds themed text views for the cast display page: dim gray text whose padding depends on the
 * intro flag, and text with a reduced font size.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using XLib.Native;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class CastBlindsDisplayPage : XPageBaseView
    {

        internal static XTextView TextView(string text = "", bool isIntro = false)
        {
            XTextView textView = Theme2.Text(text);
            textView.ForeColor = Color.DimGray;
            if (isIntro)
                textView.Padding = new XThickness(6, 3, 12, 6);
            else
                textView.Padding = new XThickness(0, 3, 0, 0);
            return textView;
        }

        internal static XTextView SmallTextView(string text)
        {
            var textView = Theme2.Text(text);
            // Scales the theme's default size rather than setting a fixed one, so a size of 20
            // becomes 18.
            textView.FontSize *= 0.9f;
            return textView;
        }
    }
}
