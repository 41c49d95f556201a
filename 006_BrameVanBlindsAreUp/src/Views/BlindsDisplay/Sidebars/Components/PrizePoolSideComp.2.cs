/*
 * Lists the prize pool and, when the tournament view is on, optional rows for bounty pool,
 * entries, rebuys, add-ons, bounties and extras. The constructor caches the schedule's chip-stack
 * settings and the payout model, then subscribes to PropertyChanged on both. Each handler filters
 * by property name and calls UpdateDelayed only for properties that change what Update shows or
 * which rows it writes. Update rebuilds the table from zero rows on each call, writing only the
 * rows whose conditions hold, so LineCount follows the number of rows written. A click opens the
 * money and prizes page.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models.BlindSchedules;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Panels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Views.Layout;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Features.PayoutCalculator.Models;

//============================================================ 

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    //============================================================ 

    public partial class PrizePoolSideComp : SidebarComponent
    {
        //--------------------------------------------------------
        // PrizePoolSideComp
        //--------------------------------------------------------

        public PrizePoolSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.PrizePool, controlsViewModel)
        {
            // The schedule's chip-stack settings decide whether the rebuy and add-on rows appear;
            // the payout model supplies every value shown.
            _stackSizes = _blindsModel.BlindSchedule.ChipStacks;
            _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;

            //-------------------------
            // _prizePoolTable

            _prizePoolTable = new XAutoSizeTextTable(nameof(_prizePoolTable));
            _prizePoolTable.Margins = new XThickness(0, 0, 0, 6);
            // Weights of 5 and 3 give labels 5/8 of the width and values 3/8.
            _prizePoolTable.SetColumnWeight(0, 5f);
            _prizePoolTable.SetColumnWeight(1, 3f);

            // The table stretches across the width without being set to fill the whole parent.
            _prizePoolTable.FillParent = false;
            _prizePoolTable.WidthFillParent = true;

            Add(_prizePoolTable);

            //-------------------------
            // Watch rebuys & addons for changes

            _stackSizes.PropertyChanged += _stackSizes_PropertyChanged;

            // Both handlers below turn only selected property names into delayed rebuilds.
            _payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

            //-------------------------

            Update();
        }

        #region Events

        //--------------------------------------------------------
        // _stackSizes_PropertyChanged
        //--------------------------------------------------------
        private void _stackSizes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the availability flags are watched here, because they control whether the rebuy
            // and add-on rows exist at all.
            switch (e.PropertyName)
            {
                case nameof(_stackSizes.RebuysAvailable):
                case nameof(_stackSizes.AddOnsAvailable):
                    UpdateDelayed();
                    break;
            }
        }

        //--------------------------------------------------------
        // _payoutCalculatorModel_PropertyChanged
        //--------------------------------------------------------
        private void _payoutCalculatorModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are the payout-model properties Update reads, either for cell text or to
            // decide which rows to write.
            switch (e.PropertyName)
            {
                case nameof(_payoutCalculatorModel.PrizePoolString):
                case nameof(_payoutCalculatorModel.Players):
                case nameof(_payoutCalculatorModel.ShowTournamentView):
                case nameof(_payoutCalculatorModel.ShowBounties):
                case nameof(_payoutCalculatorModel.BountyAmount):
                case nameof(_payoutCalculatorModel.BountiesUser):
                case nameof(_payoutCalculatorModel.Rebuys):
                case nameof(_payoutCalculatorModel.AddOns):
                case nameof(_payoutCalculatorModel.Extras):
                case nameof(_payoutCalculatorModel.ShowExtras):
                    UpdateDelayed();
                    break;
            }
        }

        #endregion
        
        //--------------------------------------------------------
        // Update
        //--------------------------------------------------------

        protected override void Update()
        {
            SuspendLayout();

            // Starts from zero rows and two columns. Update then writes each row at the next index
            // i, relying on SetCellText to add it, so RowCount ends equal to the number of rows
            // written.
            _prizePoolTable.SetTableSize(0, 2);

            var i = 0;
                // The prize pool row is always present and always first.
                SetRowText(_prizePoolTable, i, "Prize Pool: ", _payoutCalculatorModel.PrizePoolString);
            i++;

            // All remaining rows appear only in the tournament view. Outside it the table holds
            // the single prize pool row.
            if (_payoutCalculatorModel.ShowTournamentView)
            {
                if (_payoutCalculatorModel.ShowBounties)
                {
                    // Bounty pool is the bounty amount times the user's bounty count; for example
                    // 25 × 8 = 200, which is then formatted by the payout model's money formatter.
                    var bountyPool = _payoutCalculatorModel.BountyAmount * _payoutCalculatorModel.BountiesUser;

                        SetRowText(_prizePoolTable, i, "Bounty Pool:", _payoutCalculatorModel.FormatMoneyAmount(bountyPool));
                    i++;
                }


                    SetRowText(_prizePoolTable, i, "Entries:",_payoutCalculatorModel.Players.ToString("N0"));
                i++;

                // This row depends on the schedule allowing rebuys, not on the count, so a count
                // of 0 still shows while rebuys are available.
                if (_stackSizes.RebuysAvailable)
                {
                    
                        SetRowText(_prizePoolTable, i, "Rebuys:", _payoutCalculatorModel.Rebuys.ToString("N0"));
                    i++;
                }

                if (_stackSizes.AddOnsAvailable)
                {
                        SetRowText(_prizePoolTable, i, "Add-ons:", _payoutCalculatorModel.AddOns.ToString("N0"));
                    i++;
                }

                // ShowBounties gates both this row and the bounty pool row above.
                if (_payoutCalculatorModel.ShowBounties)
                {
                        SetRowText(_prizePoolTable, i, "Bounties:",_payoutCalculatorModel.BountiesUser.ToString("N0"));
                    i++;
                }

                if (_payoutCalculatorModel.ShowExtras)
                {
                        SetRowText(_prizePoolTable, i, "Extras:",_payoutCalculatorModel.Extras.ToString("N0"));
                    i++;
                }
            }

            ResumeLayout();

            // One row outside tournament view gives LineCount 2; all seven rows give 8.
            LineCount = _prizePoolTable.RowCount + 1;
        }

        //--------------------------------------------------------
        // OnMaxFontSizeChanged
        //--------------------------------------------------------

        protected override void OnMaxFontSizeChanged()
        {
            base.OnMaxFontSizeChanged();
            // Forwards the component's font cap to the table.
            _prizePoolTable.MaxFontSize = MaxFontSize;
        }

        //--------------------------------------------------------
        // SetRowText
        //--------------------------------------------------------

        private void SetRowText(XAutoSizeTextTable table, int row, string label, string text)
        {
            // Column 0 takes the label, left-aligned; column 1 takes the value, right-aligned,
            // with the flag set only on the value cell.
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

            // Navigation happens on every click, so this method always returns true.
            _controlsViewModel.NavigateTo(XPageViewType.MoneyAndPrizes, canGoForward: true);
            _blindsModel.FullScreen = false;
            return true;
        }

        #region Fields
        private XAutoSizeTextTable _prizePoolTable;
        private PayoutCalculatorModel _payoutCalculatorModel;
        #endregion
    }

    //============================================================ 
}
