/*
 * A card for one computed pot. The top row shows the bold pot name with player names under it, and
 * a larger bold pot size on the right. A gray explanation line sits beneath and is shown only
 * while ShowExplain is true. Assigning SidePotResult refills all texts and hides the card when the
 * result is null. Results flagged ReturnAmountToPlayer are drawn in gray with no player names.
 */
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.SidePotCalculator
{
    public class SidePotResultItemView : XTableLayoutView
    {
        //---------------------------------------------------------------------
        public SidePotResultItemView()
        {
            WidthFillParent = true;
            Margins = new XThickness(10, 2);
            PaddingAll = 10;
            BackColor = Color.White;

            // No result at the start, so the handler run at the end of the constructor leaves the
            // card hidden until one is assigned.
            SidePotResult = null;

            // Bold pot name, then player names.
            _txtPotName = new XTextView();
            _txtPotName.TextAlign = XContentAlignment.MiddleLeft;
            _txtPotName.BoldFont = true;

            _txtPlayerNames = new XTextView();
            // Removing the top padding pulls the player names up close under the pot name.
            _txtPlayerNames.Padding = _txtPlayerNames.Padding.WithTopSetTo(0);

            // Column holding pot name and player names.
            XTableLayoutView viewNameAndSize = new XTableLayoutView();
            viewNameAndSize.Add(_txtPotName);
            viewNameAndSize.Add(_txtPlayerNames);

            // Bold pot size.
            _txtPotSize = new XTextView();
            _txtPotSize.BoldFont = true;
            _txtPotSize.TextAlign = XContentAlignment.MiddleRight;
            // The pot size is drawn at 1.5 times the default font size.
            _txtPotSize.FontSize *= 1.5f;

            XTableLayoutView viewTopRow = new XTableLayoutView();
            viewTopRow.SetCellView(0, 0, viewNameAndSize);
            viewTopRow.SetCellView(0, 1, _txtPotSize);
            viewTopRow.SetColumnWidths(new float[] { -2, -1 });

            // Explanation.
            _txtExplain = new XTextView();
            _txtExplain.TextAlign = XContentAlignment.MiddleCenter;
            // Follows this card's own ShowExplain, which the parent list sets per card.
            _txtExplain.BindVisibleTo(this, "ShowExplain");
            _txtExplain.ForeColor = Color.Gray;
            _txtExplain.Padding = _txtExplain.Padding.WithBottomSetTo(0);

            SetCellView(0, 0, viewTopRow);
            SetCellView(1, 0, _txtExplain);

            // Runs OnSidePotResultChanged now and on every later assignment.
            BindAndRunNow("SidePotResult", OnSidePotResultChanged);
        }

        //---------------------------------------------------------------------
        public SidePotResult SidePotResult
        {
            get => Get<SidePotResult>(null);
            set => Set(value);
        }

        //---------------------------------------------------------------------
        public bool ShowExplain
        {
            get => GetBool(false);
            set => Set(value);
        }

        //---------------------------------------------------------------------
        private void OnSidePotResultChanged()
        {
            // On null, the old texts are left in place and only the visibility changes.
            if (SidePotResult != null)
            {
                _txtPotName.Text = SidePotResult.PotName;
                _txtPotSize.Text = SidePotResult.PotSizeFormatted;
                _txtExplain.Text = SidePotResult.Explain;

                // Colors and name visibility are set in both branches because the card is reused
                // for different results and must not keep a previous result's look.
                if (!SidePotResult.ReturnAmountToPlayer)
                {
                    _txtPotName.ForeColor = XPlatform.NativeViews.DefaultTextColor;
                    _txtPotSize.ForeColor = XPlatform.NativeViews.DefaultTextColor;
                    _txtPlayerNames.Text = SidePotResult.PlayerNames;
                    _txtPlayerNames.Visible = true;
                }
                else
                {
                    _txtPotName.ForeColor = Color.Gray;
                    _txtPotSize.ForeColor = Color.Gray;
                    _txtPlayerNames.Text = "";
                    _txtPlayerNames.Visible = false;
                }
            }

            // A card is visible exactly when it holds a result; the parent list counts visible
            // cards from this.
            Visible = SidePotResult != null;
        }

        //---------------------------------------------------------------------
        private XTextView _txtPotName;
        private XTextView _txtPlayerNames;
        private XTextView _txtExplain;
        private XTextView _txtPotSize;
    }
}
