/*
 * A bold, centred navigation-bar text button that carries the tab and root page from its config
 * and passes itself to a click callback. Bound properties drive its look: IsFirstButton and
 * Orientation choose the borders, and IsSelected switches between the normal and selected colours.
 * Its measured height is at least the height of two lines of its font, so one-line and two-line
 * labels get buttons of equal height. AppNavBarButtonConfig only holds the three values that the
 * constructor copies.
 */
using System;
using System.Drawing;
using System.Linq;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Main.NavBar
{
   public class AppNavBarButton : XTextView2
   {
      public static readonly Color NormalBackgroundColor;
      public static readonly Color NormalTextColor;
      public static readonly Color SelectedBackgroundColor;
      public static readonly Color SelectedTextColor;
      public static readonly int ButtonHeight;

      public readonly AppNavBarTab TabSelection;
      public readonly XPageViewType PageStartingScreen;

      /// <summary>
      /// The colours and height are computed once for all buttons. ButtonHeight measures a two-line
      /// sample in the same 90% bold font the instances use.
      /// </summary>
      static AppNavBarButton()
      {
         var font = new XFont(XFont.DefaultFont, XPlatform.DefaultFontSize * 0.9f);
         font.Bold = true;

         NormalBackgroundColor = XUtils.Darken(Color.DimGray, 0.45);
         NormalTextColor = Color.LightGray;
         SelectedBackgroundColor = Theme.ControlsBackColor;
         SelectedTextColor = Color.Black;
         ButtonHeight = XPlatform.MeasureText(font, "line1" + "\n" + "line2").Height;
      }

      public AppNavBarButton(AppNavBarButtonConfig buttonConfig, Action<AppNavBarButton> onClick)
         : base("", false)
      {
         Name = buttonConfig.Text;
         // Uses the same font as the static measurement, so that ButtonHeight fits this text.
         Font = new XFont(XFont.DefaultFont, XPlatform.DefaultFontSize * 0.9f);
         Font.Bold = true;
         Padding = new XThickness(10, 6);
         TextAlign = XContentAlignment.MiddleCenter;
         Text = buttonConfig.Text;

         TabSelection = buttonConfig.TabSelection;
         PageStartingScreen = buttonConfig.RootPageType;

         FillParent = true;
         // Auto-sizing may shrink the text but never grows it past its starting size.
         AutoSizeMaxFontSize = Font.Size;
         AutoSize = true;
         OmitTopSpace = true;
         OmitDescentSpace = true;

         if (onClick != null)
         {
            // The callback receives the button itself, so one handler can serve many buttons.
            Click += delegate { onClick(this); };
         }

         // Bind ties the border and colour updates to these properties, so setting a property
         // restyles the button.
         Bind("IsFirstButton", OnOrientationChanged);
         Bind("Orientation", OnOrientationChanged);
         Bind("IsSelected", UpdateColors);
      }

      public bool IsFirstButton
      {
         get => GetBool(false);
         set => Set(value);
      }

      public XOrientation Orientation
      {
         get => Get<XOrientation>(XOrientation.Horizontal);
         set => Set(value);
      }

      public bool IsSelected
      {
         get => GetBool(false);
         set => Set(value);
      }

      /// <summary>
      /// Measures against ButtonHeight and then raises the result to at least that value. For
      /// example, a one-line label measuring 20 pixels high still comes out ButtonHeight tall.
      /// </summary>
      protected override Size LayoutContent(Rectangle rect, bool measureFirst)
      {
         if (measureFirst)
            rect.Height = ButtonHeight;

         var size = base.LayoutContent(rect, measureFirst);

         if (measureFirst)
            size.Height = Math.Max(size.Height, ButtonHeight);

         return size;
      }

      private void OnOrientationChanged()
      {
         // In a horizontal bar, a right border separates neighbouring buttons. In a vertical bar,
         // each button gets a bottom border and only the first also gets a top one, so lines
         // between buttons are never doubled.
         if (Orientation == XOrientation.Horizontal)
         {
            Borders = new XThickness(0, 0, 1, 0);
         }
         else
         {
            Borders = new XThickness(0, IsFirstButton ? 1 : 0, 0, 1);
         }
      }

      private void UpdateColors()
      {
         if (IsSelected)
         {
            // When selected, the border colour matches the background so the button's outline
            // blends into it.
            BorderColor = SelectedBackgroundColor;
            BackColor = SelectedBackgroundColor;
            ForeColor = SelectedTextColor;
         }
         else
         {
            BorderColor = Theme.MainBorderColor;
            BackColor = NormalBackgroundColor;
            ForeColor = NormalTextColor;
         }
      }
   }

   /// <summary>
   /// Read-only holder for the tab, root page type and label that a nav-bar button copies in its
   /// constructor.
   /// </summary>
   public class AppNavBarButtonConfig
   {
      public readonly AppNavBarTab TabSelection;
      public readonly XPageViewType RootPageType;
      public readonly string Text;

      public AppNavBarButtonConfig(AppNavBarTab tabSelection, XPageViewType rootPageType, string text)
      {
         TabSelection = tabSelection;
         RootPageType = rootPageType;
         Text = text;
      }
   }
}
