using System.Collections.Generic;

using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models;

using XLib;
using XLib.Views;
using BrameVan.XPokerRef;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks
{
    /// <summary>
    /// Small table of 4 rows: StartingStackSize, NoRebuys or RebuyStackSize, NoAddOns or AddOnStackSize, EarlyBirdBonusChips.
    /// </summary>
    public class StacksSummaryTable : XLinearLayoutView
    {
        XBlindSchedule _schedule;
        XChipStackSizes _stackSizes;

        XTableLayoutView _stacksTable;
        XTextView _labelStartingStackSize, _txtStartingStackSize, _labelRebuyStackSize, _txtRebuyStackSize, _labelAddOnStackSize, _txtAddOnStackSize, _labelEarlyBirds, _txtEarlyBirdBonusChips, _txtDisplayAsCurrency, _txtDisplayAs100ths;

        public bool AutoUpdate = true; // flag we use when updating edit boxes on load
        XDelayedTask _delayedUpdateStackSizes;

        public StacksSummaryTable(XBlindSchedule blindSchedule)
        {
            this.Orientation = XOrientation.Vertical;
            // This subscription runs before the null assert below, so a null blindSchedule throws
            // here instead of falling back to an empty schedule.
            blindSchedule.PropertyChanged += (s, e) => UpdateStackSizesDelayed(); 

            _stackSizes = blindSchedule?.ChipStacks;
            // The fallbacks let the table still build with placeholder values when the schedule or
            // its chip stacks are null; 3000 is the substitute stack size.
            if (!XLog.AssertArgumentNotNull(blindSchedule, nameof(blindSchedule), ".ctor"))
                 _schedule = XBlindSchedule.NewEmptySchedule();
            else
                _schedule = blindSchedule;

            if (!XLog.AssertArgumentNotNull(_stackSizes, "stackSizes", ".ctor"))
                _stackSizes = new XChipStackSizes(3000);

            _stackSizes.PropertyChanged += (s, e) => 
			{
				// Page loading turns AutoUpdate off while it fills edit boxes, so each change does
				// not queue its own refresh.
				if (AutoUpdate) // self updating on initial value changes is handled by the code that loads the page. Otherwise, update now.
					UpdateStackSizesDelayed();			
			};
			_labelStartingStackSize = NewLabelText();
			_txtStartingStackSize = NewLabelText();
            _labelRebuyStackSize = NewLabelText();
			_txtRebuyStackSize = NewLabelText();
            _labelAddOnStackSize = NewLabelText();
			_txtAddOnStackSize = NewLabelText();
            _labelEarlyBirds = NewLabelText();
            _txtEarlyBirdBonusChips = NewLabelText();
            _txtDisplayAsCurrency = NewLabelText("Display chips as Currency");
            _txtDisplayAs100ths = NewLabelText("Display chips as 100ths");
            _txtDisplayAsCurrency.WordWrap = false;
            _txtDisplayAs100ths.WordWrap = false;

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

            UpdateStackSizes();

            // Early-bird rows depend on the subscription feature, so a change in subscription
            // level refreshes the table too.
            AppConfig.SubscriptionLevel.Changed += UpdateStackSizesDelayed;
        }

        /// <summary>
        /// Rapid changes fold into one refresh 500 ms after the latest trigger; the task is created
        /// on first use and reused.
        /// </summary>
        public void UpdateStackSizesDelayed()
        {
            if (_delayedUpdateStackSizes == null)
                _delayedUpdateStackSizes = new XDelayedTask(UpdateStackSizes, delayMilliseconds: 500, enableExtendedBusyTime:true, disableTouchScreenWhileBusy:true); 

            _delayedUpdateStackSizes.Start();
        }

        public void UpdateStackSizes()
        {
            // Show/hide controls
            SuspendLayout();
            // Makes every view visible first so each refresh starts from the same state; only
            // early-bird and the display-format lines are hidden again below.
            SetPropertyAllViews("Visible", true, true);

            // Print normal stacks
            _labelStartingStackSize.Text = "Starting Stack:";
            _txtStartingStackSize.Text = _schedule.FormatChipValue(_stackSizes.StartingStackSize);

            if (_stackSizes.RebuysAvailable)
            {
                _labelRebuyStackSize.Text = "Rebuy Stack:";
                _txtRebuyStackSize.Text = _schedule.FormatChipValue(_stackSizes.RebuyStackSize);
            }
            else
            {
                _labelRebuyStackSize.Text = "No Rebuys";
                _txtRebuyStackSize.Text = "";
            }

            if (_stackSizes.AddOnsAvailable)
            {
                _labelAddOnStackSize.Text = "Add-on Stack:";
                _txtAddOnStackSize.Text = _schedule.FormatChipValue(_stackSizes.AddOnStackSize);
            }
            else
            {
                _labelAddOnStackSize.Text = "No Add-ons";
                _txtAddOnStackSize.Text = "";
            }

            if (_stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds)
            {
                _labelEarlyBirds.Text = "Early Bird Bonus:";
                _txtEarlyBirdBonusChips.Text = _schedule.FormatChipValue(_stackSizes.EarlyBirdChips);
                _labelEarlyBirds.Visible = _txtEarlyBirdBonusChips.Visible = true;
            }
            else
            {
                _labelEarlyBirds.Visible = _txtEarlyBirdBonusChips.Visible = false;
            }

            _txtDisplayAsCurrency.Visible = _schedule.FormatChipValuesAsCurrency;
            _txtDisplayAs100ths.Visible = _schedule.FormatChipValuesAs100ths;

            ResumeLayout();
        }

        internal static XTextView NewLabelText(string text = null)
        {
            var v = Theme2.TextLine(text);
            v.WordWrap = false;

            return v;
        }

    }
}
