/*
 * Shows three stacked auto-sizing text tables: prizes by finishing place, a prize pool table with
 * optional entry, rebuy, add-on, bounty and extra counts, and a game status table. Changes from
 * the blinds model, the chip-stack schedule, the payout calculator, game status, device
 * orientation and RoomForMultiLine all lead to UpdatePrizeTablesTextDelayed. That method starts
 * one shared XDelayedTask, created with a delay of 50, so the rebuild runs afterwards instead of
 * inside each event handler. The rebuild reads the current model values, refills all three tables
 * and sets the row heights, using zero for hidden sections. Game status appears either in its own
 * table or as extra rows in the prize pool table.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
   public partial class XPrizesView : XTableLayoutView
   {
      public XPrizesView(XBlindsModel blindsModel) : base("PrizesView") {
         _blindsModel = blindsModel;
         _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

         // The chip-stack schedule is kept because its RebuysAvailable and AddOnsAvailable flags
         // decide whether the Rebuys and Add-ons rows appear.
         _stackSizes = _blindsModel.BlindSchedule.ChipStacks;
         _stackSizes.PropertyChanged += _stackSizes_PropertyChanged;

         _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
         _payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

         _gameStatus = _blindsModel.GameStatus;
         _gameStatus.PropertyChanged += (object s, PropertyChangedEventArgs e) => {
            UpdatePrizeTablesTextDelayed();
         };

         _prizeListTable = new XAutoSizeTextTable("_prizeListTable");
         // The prize list may grow to ten times the default font size, while the other two tables
         // are capped at three times.
         _prizeListTable.MaxFontSize = XFont.DefaultFont.Size * 10;
         _prizeListTable.Padding = new XThickness(0, 3);

         _prizePoolTable = new XAutoSizeTextTable("_prizePoolTable");
         // The label column gets 5 parts of the width and the value column 3.
         _prizePoolTable.SetColumnWeight(0, 5);
         _prizePoolTable.SetColumnWeight(1, 3);
         _prizePoolTable.MaxFontSize = XFont.DefaultFont.Size * 3;
         _prizePoolTable.FillParent = false;
         _prizePoolTable.WidthFillParent = true;
         _prizePoolTable.Margins = new XThickness(0, 0, 0, 9);

         _gameStatusTable = new XAutoSizeTextTable("_gameStatusTable");
         _gameStatusTable.MaxFontSize = XFont.DefaultFont.Size * 3;
         _gameStatusTable.DefaultCellAlignment = XContentAlignment.MiddleCenter;
         _gameStatusTable.Margins = new XThickness(0, 0, 0, 9);

         // Orientation is an input to where game status is placed, so a rotation must trigger a
         // rebuild.
         XPlatform.Application.DeviceOrientationChanged += UpdatePrizeTablesTextDelayed;

         SetCellView(0, 0, _prizeListTable);
         SetCellView(1, 0, _prizePoolTable);
         SetCellView(2, 0, _gameStatusTable);


         DefaultCellAlignment = XContentAlignment.MiddleCenter;

         // Defaults to true here; XSideBarView sets it to false when both chip values and hand
         // rankings are shown. The binding rebuilds the tables when it changes.
         RoomForMultiLine = true;
         Bind(nameof(RoomForMultiLine), UpdatePrizeTablesTextDelayed);

         UpdatePrizeTablesTextDelayed();

         Theme.ColorsChanged += OnThemeColorsChanged;
         OnThemeColorsChanged();
      }

      public bool RoomForMultiLine {
         get { return GetBool(false); }
         set { Set(value); }
      }



      protected override Size LayoutContent(Rectangle layoutRect, bool measureOnly) {
         // When the width is unconstrained no margin is computed and the previous one stays.
         // Otherwise the prize list gets a margin of one tenth of the width divided by the pixel
         // scaling; for example, a width of 1200 at scaling 2 gives 1200/10 = 120, then 120/2 =
         // 60.
         if(!IsUnconstrained(layoutRect.Width)) {
            var x = (int) (layoutRect.Width / 10 / XPlatform.NativeViews.DevicePixelScaling);
            _prizeListTable.Margins = new XThickness(0, 0, x, 0);
         }

         return base.LayoutContent(layoutRect, measureOnly);
      }


      void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         // Only these four model properties affect the tables; every other change is ignored.
         if(e.PropertyName==nameof(XBlindsModel.ShowPrizes) ||
            e.PropertyName == nameof(XBlindsModel.ShowPrizePool) ||
            e.PropertyName == nameof(XBlindsModel.ShowGameStatus) ||
            e.PropertyName == nameof(XBlindsModel.FullScreen) ) {
            UpdatePrizeTablesTextDelayed();

         }
      }

      void _stackSizes_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         // Only rebuy and add-on availability matter here, because they add or remove rows in the
         // prize pool table.
         if(e.PropertyName == nameof(XBlindSchedule.RebuysAvailable) ||
            e.PropertyName == nameof(XBlindSchedule.AddOnsAvailable)) {
            UpdatePrizeTablesTextDelayed();
         }
      }

      private void _payoutCalculatorModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         // Each payout property read by UpdatePrizeTablesText is listed here; other properties
         // don't trigger a rebuild.
         switch(e.PropertyName) {
         case nameof(XPayoutCalculatorModel.ShowTournamentView): 
         case nameof(XPayoutCalculatorModel.PrizeList): 
         case nameof(XPayoutCalculatorModel.PrizePool): 
         case nameof(XPayoutCalculatorModel.Players): 
         case nameof(XPayoutCalculatorModel.BountiesUserOrLinked): 
         case nameof(XPayoutCalculatorModel.BountyAmount): 
         case nameof(XPayoutCalculatorModel.SubtractBounties): 
         case nameof(XPayoutCalculatorModel.Rebuys): 
         case nameof(XPayoutCalculatorModel.AddOns): 
         case nameof(XPayoutCalculatorModel.Extras): 
         case nameof(XPayoutCalculatorModel.ShowBounties): 
         case nameof(XPayoutCalculatorModel.ShowExtras): 
         case nameof(XPayoutCalculatorModel.ShowTableFees): 
         case nameof(XPayoutCalculatorModel.FormatMoneyAmountsAsCurrency): 
            UpdatePrizeTablesTextDelayed();
            break;
         }
      }


      void UpdatePrizeTablesTextDelayed() {
         // The task is created lazily on the first call (from the constructor) and reused after
         // that.
         if(_delayedUpdatePrizeTablesText==null) {
            _delayedUpdatePrizeTablesText = new XDelayedTask(UpdatePrizeTablesText, 50);
         }
         _delayedUpdatePrizeTablesText.Start();
      }


      void UpdatePrizeTablesText() {
         SuspendLayout();

         bool showGameStatus = _blindsModel.ShowGameStatus;
         // Game status gets its own table when there is room for it or when the prize pool table
         // is hidden. If both tables would be shown, windowed landscape and full-screen portrait
         // fold it back into the prize pool rows. For example, with room, a visible pool, not full
         // screen and landscape, the status goes inline.
         bool showGameStatusSeperately = showGameStatus && (RoomForMultiLine || !_blindsModel.ShowPrizePool);

         if(showGameStatusSeperately && _blindsModel.ShowPrizePool) { 
            // there might be enough room in portrait mode to put it in the prize pool table, but not landscape.
            if(!_blindsModel.FullScreen && XPlatform.DeviceOrientation == XOrientation.Landscape) {
               showGameStatusSeperately = false;
            }
            else if(_blindsModel.FullScreen && XPlatform.DeviceOrientation == XOrientation.Portrait) {
               showGameStatusSeperately = false;
            }
         }

         //
         // Setup the prize list table
         //

         _prizeListTable.SetTableSize(_payoutCalculatorModel.PrizeCount, 2);

         int row = 0;
         string prizeList = _payoutCalculatorModel.PrizeList;
         // The prize list is read as comma-separated whole amounts, one row per place;
         // "500,300,200" gives three rows with those amounts formatted as money. The first value
         // that fails to parse is logged and ends the loop, so no rows are filled after it.
         if(!string.IsNullOrWhiteSpace(prizeList)) {
            var prizes = prizeList.Split(',');
            for(int i = 0; i < prizes.Length; ++i) {
               string label = Theme.ToOrdinalText(i+1) + " ";
               if(!long.TryParse(prizes[i], out long amount)) {
                  XLog.InternalError("Invalid prize amount: '{0}'", prizes[i]);
                  break;
               }
               string text = _payoutCalculatorModel.FormatMoneyAmount(amount);

               SetRowText(_prizeListTable, row++, label, text);

               // These settings override the alignments from SetRowText for this table: the place
               // label is right-aligned at half font scale, and the amount is centered. Here i
               // equals row.
               _prizeListTable.SetCellAlignment(i, 0, XContentAlignment.MiddleRight);
               _prizeListTable.SetCellAlignment(i, 1, XContentAlignment.MiddleCenter);
               _prizeListTable.SetCellFontScale(i, 0, 0.5f);
            }
         }

         //
         // Setup the prize pool table
         //

         _prizePoolTable.Visible = _blindsModel.ShowPrizePool;

         // Clearing the rows lets the SetRowText calls append exactly the rows needed. The Prize
         // Pool row is always first, even when the table is hidden.
         _prizePoolTable.SetTableSize(0, 2);
         row = 0;

         SetRowText(_prizePoolTable, row++, "Prize Pool: ", _payoutCalculatorModel.PrizePoolString);

         if(_payoutCalculatorModel.ShowTournamentView) {
            if(_payoutCalculatorModel.ShowBounties) {
               // The bounty pool is the bounty amount times the number of bounties, so 25 × 8
               // gives 200.
               var bountyPool = _payoutCalculatorModel.BountyAmount * _payoutCalculatorModel.BountiesUserOrLinked;
               SetRowText(_prizePoolTable, row++, "Bounty Pool:", _payoutCalculatorModel.FormatMoneyAmount(bountyPool));
            }

            // The count rows appear only in tournament view; the rebuy and add-on rows also depend
            // on the schedule flags.
            SetRowText(_prizePoolTable, row++, "Entries:", _payoutCalculatorModel.Players.ToString("N0"));

            if(_stackSizes.RebuysAvailable) {
               SetRowText(_prizePoolTable, row++, "Rebuys:", _payoutCalculatorModel.Rebuys.ToString("N0"));
            }

            if(_stackSizes.AddOnsAvailable) {
               SetRowText(_prizePoolTable, row++, "Add-ons:", _payoutCalculatorModel.AddOns.ToString("N0"));
            }

            if(_payoutCalculatorModel.ShowBounties) {
               SetRowText(_prizePoolTable, row++, "Bounties:", _payoutCalculatorModel.BountiesUserOrLinked.ToString("N0"));
            }

            if(_payoutCalculatorModel.ShowExtras) {
               SetRowText(_prizePoolTable, row++, "Extras:", _payoutCalculatorModel.Extras.ToString("N0"));
            }
         }


         //
         // Set the game status table
         //

         _gameStatusTable.SetTableSize(0, 0);

         // The separate status table has five single-column rows: a label, a value, a blank
         // spacer, a label and a value.
         if(showGameStatusSeperately) {
            row = 0;

            _gameStatusTable.SetCellText(row++, 0, "Players Left", false);
            _gameStatusTable.SetCellText(row++, 0, $"{_gameStatus.PlayersRemainingString}  /  {_payoutCalculatorModel.Players:N0}", true);
            _gameStatusTable.SetCellText(row++, 0, " ", false);

            _gameStatusTable.SetCellText(row++, 0, "Average Stack", false);
            _gameStatusTable.SetCellText(row++, 0, _gameStatus.AverageChipStackString, true);
            _gameStatusTable.Visible = true;
         }
         else {
            _gameStatusTable.Visible = false;

            // The inline status continues the row counter from the prize pool rows and adds two
            // blank spacer rows to set the status apart.
            if(showGameStatus) {
               SetRowText(_prizePoolTable, row++, " ", " ");
               SetRowText(_prizePoolTable, row++, "Players:", $"{_gameStatus.PlayersRemainingString}  /  {_payoutCalculatorModel.Players:N0}");

               SetRowText(_prizePoolTable, row++, " ", " ");
               SetRowText(_prizePoolTable, row++, "Avg Stack:", _gameStatus.AverageChipStackString);
            }
         }


         //
         // Layout the tables
         //

         SetRowHeight(0, !_blindsModel.ShowPrizes ? 0 : (int) Math.Ceiling(_prizeListTable.RowCount * 1.2));
         // Hidden sections get height 0. The prize list gets ceiling(rows × 1.2), so 3 prize rows
         // give 4. The pool and status tables get one unit per row, and the status table counts
         // only when it is shown separately.
         SetRowHeight(1, !_blindsModel.ShowPrizePool ? 0 : _prizePoolTable.RowCount);
         SetRowHeight(2, !showGameStatusSeperately ? 0 : _gameStatusTable.RowCount);

         ResumeLayout();
      }


      //=========================================================================
      private void SetRowText(XAutoSizeTextTable table, int row, string label, string text) {
         // Column 0 takes the left-aligned label and column 1 the right-aligned value; the callers
         // may then override the alignment for specific cells.
         table.SetCellText(row, 0, label, false);
         table.SetCellText(row, 1, text, true);
         table.SetCellAlignment(row, 0, XContentAlignment.MiddleLeft);
         table.SetCellAlignment(row, 1, XContentAlignment.MiddleRight);
      }

      private void OnThemeColorsChanged() {
         // The label color is pushed to the ForeColor of the child views through
         // SetPropertyAllViews, so all three tables share one color.
         Color color = Theme.BlindsDisplayLabelColor;
         SetPropertyAllViews(nameof(ForeColor), color, true);
      }


   }
}
