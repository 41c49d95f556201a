/*
 * Builds a help-and-support dialog on the first Show and reuses it after that. The content is a
 * vertical stack of bold headings, link labels, dividers, short lines and two-column tables
 * pairing a marker with an instruction. All of it is at 90% of the default font size and wrapped
 * in a vertically scrolling view. Show reposts itself to the UI thread when called from another
 * thread, so creation and display happen only on the UI thread.
 */
using XLib;
using XLib.Views;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Help
{
   public class MainHelpDialog
   {
      private XDialogBox _dlg;

      public MainHelpDialog()
      {
      }

      public void Show()
      {
         // If the call was posted, it returns now and the posted call does the work.
         if (XObject.PostIfNotOnUIThread(Show))
            return;

         // Created lazily, so later Show calls reuse the same dialog and content.
         if (_dlg == null)
         {
            CreateDialog();
         }

         _dlg.Show();
      }

      /// <summary>
      /// False before the first Show, since no dialog exists until then.
      /// </summary>
      public bool IsShowing => _dlg != null && _dlg.IsShowing;

      private void CreateDialog()
      {
         // Shared by the local helpers: NewTable replaces it, and AddRow appends to whichever
         // table is current. AddRow therefore needs a prior NewTable call, or it hits a null
         // table.
         XTableLayoutView table = null;

         // For example, a default size of 20 gives 18.
         var fontSize = XFont.DefaultFont.Size * 0.9f;

         var dlgView = new XLinearLayoutView();

         void AddLine(string text)
         {
            var label = Theme2.TextLine(text);
            label.FontSize = fontSize;
            label.Margins = label.Margins.WithTopSetTo(6).WithBottomSetTo(3);
            dlgView.Add(label);
         }

         void NewTable()
         {
            table = new();
            table.SetColumnWidths(-1, -2);
            table.WidthFillParent = true;
            dlgView.Add(table);
         }

         void AddRow(string text1, string text2)
         {
            // Using RowCount as the index appends each new row below the existing ones; the first
            // call writes row 0.
            var row = table.RowCount;
            var label = Theme2.TextLine(text1);
            label.FontSize = fontSize;
            table.SetCellView(row, 0, label);
            var label2 = Theme2.TextLine(text2);
            label2.FontSize = fontSize;
            // Removes the instruction label's left margin so the text sits close to its marker.
            label2.Margins = label2.Margins.WithLeftSetTo(0);
            table.SetCellView(row, 1, label2);
         }

         // Uses wider padding on Android.
         dlgView.PaddingAll = XPlatform.IsAndroid ? 12 : 6;
         dlgView.FillParent = true;

         dlgView.Add(Theme2.BoldText("Visit the Blinds Are Up! website"));
         dlgView.Add(Theme2.LinkLabel("tourney-timer.example", "https://tourney-timer.example", 18));
         dlgView.Add(Theme2.LinkLabel("Guide - Getting Started", "https://tourney-timer.example/poker-timer-getting-started/", 18));
         dlgView.Add(Theme2.LinkLabel("FAQ - Common questions, hints and tips", "https://tourney-timer.example/faq/", 18));

         dlgView.Add(Theme2.Divider(8, 8));
         dlgView.Add(Theme2.BoldText("Problems or Questions?"));
         dlgView.Add(Theme2.LinkLabel("support@tourney-timer.example", "mailto:support@tourney-timer.example", 18));

         dlgView.Add(Theme2.Divider(8, 8));
         dlgView.Add(Theme2.BoldText("Control the app via the Blinds Display"));
         NewTable();
         AddRow("*", "Toggle Full Screen mode:\nSwipe Blinds Display or tap the Small/Big Blinds.");
         AddRow("*", "Start/Pause Timer:\nTap Remaining Level Time.");
         AddRow("*", "Switch Levels:\nTap Previous or Next Blinds.");
         AddRow("*", "Go to a Settings screen:\nTap relevant part of Sidebar.");

         dlgView.Add(Theme2.Divider(8, 8));
         dlgView.Add(Theme2.BoldText("Edit Blinds and Level Lengths"));
         NewTable();
         AddRow("1)", "Select the Set Up Tourney tab.");
         AddRow("2)", XLang.TAP_CLICK + " the Blinds Schedule button.");
         AddRow("3)", "Select a Level in the left-hand list.");
         // AddLine between steps starts a new table under a subheading, so the step numbers are
         // written out by hand to continue across tables.
         AddLine("Edit the blinds:");
         NewTable();
         AddRow("4)", "Adjust the Small Blind, Big Blind, and Ante values.");
         AddLine("Edit the Level Length:");
         NewTable();
         AddRow("5)", "Ensure \"Override all Level Lengths\" is not ticked.");
         AddRow("6)", "Tick \"Set Level Length\".");
         AddRow("7)", "Adjust the level length value (number of minutes).");
         AddLine("When finished:");
         NewTable();
         AddRow("8)", XLang.TAP_CLICK + " the Back button to return to the Set Up Tournament screen.");


         // Re-applies the reduced size to each direct child, including headings, links and
         // dividers that were created without it.
         foreach (var child in dlgView.ChildViews)
         {
            child.FontSize = fontSize;
         }

         // dlgView is placed inside a scrolling container so long content can scroll within the
         // dialog.
         var scroller = new XLinearLayoutView();
         scroller.VerticalScrolling = true;
         scroller.Add(dlgView);

         _dlg = new XDialogBox();
         _dlg.Caption = "Help & Support";
         _dlg.DialogView = scroller;
      }
   }
}
