/*
 * Shows one blind level as stacked text rows in a one-column table: the small/big blinds, the ante
 * either on the same line or on its own row, and an optional message at the bottom. The Update
 * overloads store the blind, break flag and message in fields and hand off to the parameterless
 * Update, which rebuilds every row from those fields; the SingleLine setter also triggers that
 * rebuild. A binding keeps the ante font at three quarters of the blinds font size. The style
 * setters reach the blinds and ante views but not the message view.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;

using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
   public partial class XBlindsView : XTableLayoutView
   {
      public XBlindsView(string name = "XBlindsView") : base(name) {
         FillParent = true;

         //
         // Setup the blinds text view and bind the Font property to change the ante text font too.
         // 
         _txtBlinds = NewBlindsTextView();
         _txtAnte = NewAnteTextView();
         _txtMessage = NewMessageTextView();
         // Whenever the blinds text's Font changes, the ante font is rebuilt from it at 0.75 of
         // its size, so a blinds size of 40 gives an ante size of 30.
         _txtBlinds.Bind(nameof(Font), () => {
            _txtAnte.Font = new XFont(_txtBlinds.Font, _txtBlinds.FontSize * 0.75f);
         }, true);

         // At this point _blind is still null, so the first build shows only the empty blinds text
         // view in a single row.
         Update();
      }

      public bool TextShadows {
         set {
            _txtBlinds.TextShadows = value;
            _txtAnte.TextShadows = value;
         }
      }


      //===========================================================================
      /// <summary>
      /// Sets whether to outline the text.
      /// </summary>
      public bool OutlineText {
         set {
            _txtBlinds.OutlineText = value;
            _txtAnte.OutlineText = value;
         }
      }


      //===========================================================================
      /// <summary>
      /// Sets the color of the text outline.
      /// </summary>
      public Color OutlineColor {
         set {
            _txtBlinds.OutlineColor = value;
            _txtAnte.OutlineColor = value;
         }
      }

      public bool SingleLine {
         set {
            // Rebuilds only on a real change, so setting the same value again costs nothing.
            if(_singleLine!=value) {
               _singleLine = value;
               Update();
            }
         }
      }

      public void Update(XBlind blind) {
         Update(blind, false, null);
      }

      public void Update(XBlind blind, bool showAsBreak) {
         Update(blind, showAsBreak, null);
      }

      public void Update(XBlind blind, string breakMessage) {
         Update(blind, false, breakMessage);
      }

      /// <summary>
      /// Every Update overload ends here; a null blind gives the empty one-row layout whatever the
      /// other arguments are.
      /// </summary>
      public void Update(XBlind blind, bool showAsBreak, string bottomMessage) {
         _blind = blind;
         _showAsBreak = showAsBreak;
         _bottomMessage = bottomMessage;
         Update();
      }

      protected override void OnFontChanged() {
         // The text views are created in the constructor body, so this check covers any font
         // change raised before they exist.
         if(_txtBlinds!=null) {
            _txtBlinds.BoldFont = BoldFont;
            _txtAnte.BoldFont = BoldFont;
         }
      }

      public void Update() {
         // Layout stays suspended for the whole rebuild, and the finally block resumes it after
         // the early return for a null blind and after a logged exception.
         SuspendLayout();

         try {
            // Each rebuild starts from a single cell, and rows are then placed again from the
            // current state.
            RowCount = 1;
            ColumnCount = 1;

            if(_blind==null) {   
               _txtBlinds.Text = "";
               SetCellView(0, 0, _txtBlinds);
               SetRowHeight(0, 1);
               return;
            }

            // A break replaces the blinds text with "BREAK", and the layout below then leaves out
            // the ante row even though the ante text is still set.
            if(_showAsBreak) {
               _txtBlinds.Text = "BREAK";
               _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
            }
            else {
               if(_singleLine) {
                  if(_blind.HasAnte)
                     _txtBlinds.Text = _blind.FormattedSmallBigBlindsText + " " + _blind.FormattedAnteText;
                  else
                     _txtBlinds.Text = _blind.FormattedSmallBigBlindsText;
                  _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
               }
               else {
                  _txtBlinds.Text = _blind.FormattedSmallBigBlindsText;
                  // When the ante gets its own row below, the blinds text sits at the bottom of
                  // its cell and the ante sits at the top of its cell (TopCenter in
                  // NewAnteTextView), so the two lines read as one block.
                  _txtBlinds.TextAlign = _blind.HasAnte ? XContentAlignment.BottomCenter : XContentAlignment.MiddleCenter;
               }
            }

            _txtAnte.Text = _blind.FormattedAnteText;

            int row = 0;
            // Both branches give the blind area a total height of 7: either 7 for the blinds
            // alone, or 4 for the blinds plus 3 for the ante. The ante row is used only when the
            // level has an ante, is not shown as a break and SingleLine is off.
            if(_showAsBreak || !_blind.HasAnte || _singleLine) {
               SetCellView(row, 0, _txtBlinds);
               SetRowHeight(row, 7);
               ++row;
            }
            else {
               SetCellView(row, 0, _txtBlinds);
               SetRowHeight(row, 4);
               ++row;

               SetCellView(row, 0, _txtAnte);
               SetRowHeight(row, 3);
               ++row;
            }

            // A null or empty message adds no row; otherwise the message row gets height 2 below
            // the blind rows.
            if(!string.IsNullOrEmpty(_bottomMessage)) {
               _txtMessage.Text = _bottomMessage;
               SetCellView(row, 0, _txtMessage);
               SetRowHeight(row, 2);
               ++row;
            }
         }
         catch(Exception ex) {
            // Errors are logged and swallowed, so a caller never sees a failed rebuild.
            XLog.Error(ex);
         }
         finally {
            ResumeLayout();
         }
      }


      /// <summary>
      /// Not wired to any event here; the owner must call it. Blinds and ante use the text color,
      /// and the message uses the label color.
      /// </summary>
      public void OnThemeColorsChanged() {
         _txtBlinds.ForeColor = Theme.BlindsDisplayTextColor;
         _txtAnte.ForeColor = Theme.BlindsDisplayTextColor;
         _txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
      }



      /// <summary>
      /// The blinds view auto-sizes and is the only one with vertical padding (10 percent).
      /// </summary>
      XTextView2 NewBlindsTextView() {
         var txt = new XTextView2("", false);

         txt.AutoSize = true;
         txt.BoldFont = true;
         txt.PaddingPctHorizontal = 20;
         txt.PaddingPctVertical = 10;
         txt.OmitTopSpace = true; // don't count the topspace in the calculated text size---it looks better without it.
         
         return txt;
      }

      /// <summary>
      /// AutoSize is off and the alignment is fixed at TopCenter, so the ante hangs directly under
      /// the blinds text.
      /// </summary>
      XTextView2 NewAnteTextView() {
         var txt = new XTextView2("", false);

         txt.AutoSize = false;
         txt.BoldFont = true;
         txt.PaddingPctHorizontal = 20;
         txt.OmitTopSpace = true; // don't count the topspace in the calculated text size---it looks better without it.
         txt.TextAlign = XContentAlignment.TopCenter;
         
         return txt;
      }


      /// <summary>
      /// The message view uses a regular (non-bold) font and is always centered.
      /// </summary>
      XTextView2 NewMessageTextView() {
         var txt = new XTextView2("", false);

         txt.AutoSize = true;
         txt.BoldFont = false;
         txt.PaddingPctHorizontal = 20;
         txt.OmitTopSpace = true;
         txt.TextAlign = XContentAlignment.MiddleCenter;

         return txt;
      }

   }
}
