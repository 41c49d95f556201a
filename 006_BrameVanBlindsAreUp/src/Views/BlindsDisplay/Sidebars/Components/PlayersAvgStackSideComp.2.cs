/*
 * Shows how many players remain against total entries, plus the average chip stack, in a sidebar
 * table. In landscape it uses two-column label/value rows; otherwise it uses a single stacked
 * column. The constructor takes game status and the payout model from the shared blinds model and
 * places the table in cell 0,0. It routes changes to full-screen mode, players remaining, average
 * stack, entry count and device orientation to UpdateDelayed. Update rebuilds the table between
 * SuspendLayout and ResumeLayout, then derives LineCount from the row count. A click opens a
 * player page picked by the tracking mode.
 */
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Features.PayoutCalculator.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Views.Layout;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;

//============================================================ 

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    //============================================================ 

    public class PlayersAvgStackSideComp : SidebarComponent
    {
        //--------------------------------------------------------
        // PlayersAvgStackSideComp
        //--------------------------------------------------------

        public PlayersAvgStackSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.PlayersAvgStack, controlsViewModel)
        {
            // These references are cached so the bindings below and every Update read the same
            // model objects.
            _gameStatus = _blindsModel.GameStatus;
            _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;

            //-------------------------
            // BorderAbove
            
            BorderAbove = true;

            //-------------------------
            // _gameStatusTable
            
            _gameStatusTable = new XAutoSizeTextTable(nameof(_gameStatusTable));
            _gameStatusTable.Margins = new XThickness(0, 6);
            _gameStatusTable.DefaultCellAlignment = XContentAlignment.MiddleCenter;
            // The table takes cell 0,0 of the component's grid and holds all of its content.
            SetCellView(0, 0, _gameStatusTable);

            //-------------------------

            Bind(_blindsModel, nameof(_blindsModel.FullScreen), UpdateDelayed, false);

            // Each watched property leads to UpdateDelayed rather than a direct Update call, as do
            // the full-screen and orientation hooks.
            Bind(_gameStatus, nameof(_gameStatus.PlayersRemainingString), UpdateDelayed, false);
            Bind(_gameStatus, nameof(_gameStatus.AverageChipStackString), UpdateDelayed, false);
            Bind(_payoutCalculatorModel, nameof(_payoutCalculatorModel.Players), UpdateDelayed, false);

            //-------------------------

            XPlatform.Application.DeviceOrientationChanged += UpdateDelayed;
            // Fills the table once at construction so it has content before any bound property
            // changes.
            Update();
        }

        //--------------------------------------------------------
        // OnMaxFontSizeChanged
        //--------------------------------------------------------

        protected override void OnMaxFontSizeChanged()
        {
            base.OnMaxFontSizeChanged();
            // Passes the component's font cap down so the table's auto-sized text stays within it.
            _gameStatusTable.MaxFontSize = MaxFontSize;
        }

        //--------------------------------------------------------
        // OnSizeChanged
        //--------------------------------------------------------

        public override void OnSizeChanged()
        {
            // A resize rebuilds the table only when the sidebar sits somewhere other than the
            // blinds view. Update picks its layout from ViewRect, so a resize can switch between
            // the landscape and portrait tables; the rebuild runs before the base handler.
            if (SidebarPosition != SidebarPosition.OnBlindsView)
                Update();

            base.OnSizeChanged();
        }

        //--------------------------------------------------------
        // Update
        //--------------------------------------------------------

        protected override void Update()
        {
            // Layout is suspended so the many cell edits below are laid out together at
            // ResumeLayout.
            SuspendLayout();

            // Row cursor; each row written advances it with i++.
            var i = 0;

            // The layout is chosen from the shape of the component's own rectangle, not from the
            // device.
            if (ViewRect.IsLandscape())
            {
                // Three rows by two columns: players, a blank spacer, and average stack.
                _gameStatusTable.SetTableSize(3, 2);

                // Weights of 5 and 4 give the label column 5/9 of the width and the value column
                // 4/9.
                _gameStatusTable.SetColumnWeight(0, 5f);
                _gameStatusTable.SetColumnWeight(1, 4f);

            // With PlayersRemainingString "12" and Players 1200, the value reads "12  /  1,200";
            // N0 adds group separators and drops decimals.
            SetRowText(_gameStatusTable, i++, "Players:",
                string.Format("{0}  /  {1:N0}", _gameStatus.PlayersRemainingString, _payoutCalculatorModel.Players));
            // A single space fills both cells so the spacer row keeps its height.
            SetRowText(_gameStatusTable, i++, " ", " ");
            SetRowText(_gameStatusTable, i++, "Avg Stack:", _gameStatus.AverageChipStackString);
            }
            else
            {
                // Five rows in one column: label, value, spacer, label, value.
                _gameStatusTable.SetTableSize(5, 1);

            // Label cells pass false and value cells pass true as the last argument, the same
            // split SetRowText uses for columns 0 and 1.
            _gameStatusTable.SetCellText(i++, 0, "Players Left",
                                  XContentAlignment.MiddleCenter, false);  
                _gameStatusTable.SetCellText(i++, 0, string.Format("{0}  /  {1:N0}", _gameStatus.PlayersRemainingString, _payoutCalculatorModel.Players), XContentAlignment.MiddleCenter, true);  
                _gameStatusTable.SetCellText(i++, 0, " ", false);
                
            _gameStatusTable.SetCellText(i++, 0, "Average Stack",
                                  XContentAlignment.MiddleCenter, false);  
                _gameStatusTable.SetCellText(i++, 0, _gameStatus.AverageChipStackString, XContentAlignment.MiddleCenter, true);
            }
            // With a 3-row landscape table LineCount becomes 5; with the 5-row portrait table it
            // becomes 7.
            ResumeLayout();

            LineCount = _gameStatusTable.RowCount + 2;
        }
        //--------------------------------------------------------
        // SetRowText
        //--------------------------------------------------------

        private void SetRowText(XAutoSizeTextTable table, int row, string label, string text)
        {
            // Column 0 takes the label, left-aligned; column 1 takes the value, right-aligned. The
            // flag differs between them in the same way as in the portrait branch.
            table.SetCellText(row, 0, label, false);
            table.SetCellText(row, 1, text, true);
            table.SetCellAlignment(row, 0, XContentAlignment.MiddleLeft);
            table.SetCellAlignment(row, 1, XContentAlignment.MiddleRight);
        }
        
        //--------------------------------------------------------
        // OnComponentClicked
        //--------------------------------------------------------
        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();
            // NumbersOnly opens the numbers page and PlayerDatabase opens the players page. Any
            // other mode returns false without navigating or changing full-screen mode.
            if (_blindsModel.PlayerTrackingMode == PlayerTrackingMode.NumbersOnly)
            {
                _controlsViewModel.NavigateTo(XPageViewType.TourneyNumbersPage, canGoForward: true);
            }
            else if (_blindsModel.PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase)
            {
                _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, canGoForward: true);
            }
            else
            {
                return false;
            }

            // Full screen is switched off only after a navigation has been requested.
            _blindsModel.FullScreen = false;
            return true;
        }


        //--------------------------------------------------------
        // Fields
        //--------------------------------------------------------

        private XAutoSizeTextTable _gameStatusTable;
        /// <summary>
        /// Payout model that supplies the total entry count shown after the slash.
        /// </summary>
        private PayoutCalculatorModel _payoutCalculatorModel;
    }

    //============================================================ 
}
