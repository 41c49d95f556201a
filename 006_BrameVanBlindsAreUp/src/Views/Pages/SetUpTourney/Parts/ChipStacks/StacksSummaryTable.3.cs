/*
 * Shows a summary of chip stack sizes from a blind schedule: a label/value table of starting,
 * rebuy, add-on and early-bird stacks, followed by lines telling whether chips are displayed as
 * currency or in 100ths. The constructor builds the views, fills them once, and then listens to
 * the schedule, its chip stacks and the subscription level. Those changes restart a delayed task
 * that calls UpdateStackSizes once a burst of changes has settled.
 */
using System.Collections.Generic;

using XLib;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks
{
    public partial class StacksSummaryTable : XLinearLayoutView
    {

        public StacksSummaryTable(XBlindSchedule blindSchedule)
        {
            this.AutoUpdate = true;
            this.Orientation = XOrientation.Vertical;

            blindSchedule.PropertyChanged += (s, e) => { UpdateStackSizesDelayed(); };
            // If the schedule or its chip stacks are missing, an empty schedule or a new
            // XChipStackSizes(3000) is used instead, so the rest of the class always has both.
            _stackSizes = blindSchedule?.ChipStacks;

            if (XLog.AssertArgumentNotNull(blindSchedule, nameof(blindSchedule)))
            {
                _schedule = blindSchedule;
            }
            else
            {
                _schedule = XBlindSchedule.NewEmptySchedule();
            }

            if (!XLog.AssertArgumentNotNull(_stackSizes, "stackSizes"))
            {
                _stackSizes = new XChipStackSizes(3000);
            }

            // Stack changes trigger a refresh only while AutoUpdate is true, whereas schedule and
            // subscription changes always do.
            _stackSizes.PropertyChanged += (s, e) =>
            {
                if (this.AutoUpdate)
                    UpdateStackSizesDelayed();  
            };

            // Create views

            XTextView NewTextLine(string text)
            {
                // Word wrap is off so each label and value stays on a single line in the table.
                var view = Theme2.TextLine(text);
                view.WordWrap = false;
                return view;
            }

            _labelStartingStackSize = NewTextLine(null);

            _txtStartingStackSize = NewTextLine(null);

            _labelRebuyStackSize = NewTextLine(null);

            _txtRebuyStackSize = NewTextLine(null);

            _labelAddOnStackSize = NewTextLine(null);

            _txtAddOnStackSize = NewTextLine(null);

            _labelEarlyBirds = NewTextLine(null);

            _txtEarlyBirdBonusChips = NewTextLine(null);

            _txtDisplayAsCurrency = NewTextLine("Display chips as Currency");

            _txtDisplayAs100ths = NewTextLine("Display chips as 100ths");

            _txtDisplayAsCurrency.WordWrap = false;

            _txtDisplayAs100ths.WordWrap = false;


            // Rows 0 to 3 hold the starting, rebuy, add-on and early-bird stacks, with the label
            // in column 0 and the value in column 1.
            _stacksTable = new XTableLayoutView();

            _stacksTable.SetCellView(0, 0, _labelStartingStackSize);
            _stacksTable.SetCellView(0, 1, _txtStartingStackSize);

            _stacksTable.SetCellView(1, 0, _labelRebuyStackSize);
            _stacksTable.SetCellView(1, 1, _txtRebuyStackSize);

            _stacksTable.SetCellView(2, 0, _labelAddOnStackSize);
            _stacksTable.SetCellView(2, 1, _txtAddOnStackSize);

            _stacksTable.SetCellView(3, 0, _labelEarlyBirds);
            _stacksTable.SetCellView(3, 1, _txtEarlyBirdBonusChips);


            this.Add(_stacksTable);
            this.Add(_txtDisplayAsCurrency);
            this.Add(_txtDisplayAs100ths);

            // The views are filled once now; later refreshes go through UpdateStackSizesDelayed.
            UpdateStackSizes();

            App.SubscriptionLevel.Changed += UpdateStackSizesDelayed;
        }


        /// <summary>
        /// The delayed task is created on first use and restarted on each call, so UpdateStackSizes
        /// runs once after the calls stop for the task's delay.
        /// </summary>
        public void UpdateStackSizesDelayed()
        {
            if (_delayedUpdateStackSizes == null)
                _delayedUpdateStackSizes = new XDelayedTask(UpdateStackSizes, 500, true);
            _delayedUpdateStackSizes.Start();  // reset the delay
        }


        /// <summary>
        /// Every view is made visible first, so only the early-bird row and the two display lines
        /// can end up hidden. When rebuys or add-ons are unavailable, their rows stay visible and
        /// show "No Rebuys" or "No Add-ons" with an empty value.
        /// </summary>
        public void UpdateStackSizes()
        {
            this.SuspendLayout();
            this.SetPropertyAllViews(nameof(Visible), true);

            // Update labels & text

            _labelStartingStackSize.Text = "Starting Stack:";
            _txtStartingStackSize.Text = _schedule.FormatChipValue(_stackSizes.StartingStackSize);

            if (_stackSizes.RebuysAvailable == true)
            {
                _labelRebuyStackSize.Text = "Rebuy Stack:";
                _txtRebuyStackSize.Text = _schedule.FormatChipValue(_stackSizes.RebuyStackSize);
            }
            else
            {
                _labelRebuyStackSize.Text = "No Rebuys";
                _txtRebuyStackSize.Text = "";
            }

            if (_stackSizes.AddOnsAvailable == true)
            {
                _labelAddOnStackSize.Text = "Add-on Stack:";
                _txtAddOnStackSize.Text = _schedule.FormatChipValue(_stackSizes.AddOnStackSize);
            }
            else
            {
                _labelAddOnStackSize.Text = "No Add-ons";
                _txtAddOnStackSize.Text = "";
            }

            // Early birds need both the stack setting and the user feature, the same rule
            // PlayerControlPanel uses for its early-bird tile.
            if (_stackSizes.EarlyBirdsAvailable == true && App.UserHasFeatureEarlyBirds)
            {
                _labelEarlyBirds.Text = "Early Bird Bonus:";
                _txtEarlyBirdBonusChips.Text = _schedule.FormatChipValue(_stackSizes.EarlyBirdChips);

                _labelEarlyBirds.Visible = _txtEarlyBirdBonusChips.Visible = true;
            }
            else
            {
                _labelEarlyBirds.Visible = _txtEarlyBirdBonusChips.Visible = false;
            }

            // Each display line is set on its own, so both, one or neither can appear.
            _txtDisplayAsCurrency.Visible = _schedule.FormatChipValuesAsCurrency;
            _txtDisplayAs100ths.Visible = _schedule.FormatChipValuesAs100ths;

            this.ResumeLayout();
        }

    }
}
