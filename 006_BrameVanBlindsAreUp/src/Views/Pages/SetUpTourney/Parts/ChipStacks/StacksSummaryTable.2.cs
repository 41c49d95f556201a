using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks
{
    public partial class StacksSummaryTable : XLinearLayoutView
    {
        /// <summary>
        /// Builds a summary of chip stacks for one schedule. It stays usable with a null schedule:
        /// it falls back to an empty schedule and a 3000-chip stack set, so later updates never see
        /// null fields.
        /// </summary>
        public StacksSummaryTable(XBlindSchedule blindSchedule)
        {
            AutoUpdate = true;

            Orientation = XOrientation.Vertical;

            if (blindSchedule != null)
            {
                // Subscribed before the null fallback, so a null schedule never gets this handler.
                // Schedule changes always reach the delayed update, even when AutoUpdate is false.
                blindSchedule.PropertyChanged += (s, e) => UpdateStackSizesDelayed();
            }

            // Read before the schedule is checked, because the assert below replaces a null
            // schedule; the chip stacks must come from the real schedule or be null.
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

            // Unlike the schedule handler, stack changes are ignored while AutoUpdate is false.
            _stackSizes.PropertyChanged += (s, e) =>
            {
                if (AutoUpdate)
                {
                    UpdateStackSizesDelayed();
                }
            };

            _labelStartingStackSize  = TextLine();
            _txtStartingStackSize    = TextLine();
            _labelRebuyStackSize     = TextLine();
            _txtRebuyStackSize       = TextLine();
            _labelAddOnStackSize     = TextLine();
            _txtAddOnStackSize       = TextLine();
            _labelEarlyBirds         = TextLine();
            _txtEarlyBirdBonusChips  = TextLine();

            _txtDisplayAsCurrency = TextLine("Display chips as Currency");
            _txtDisplayAs100ths   = TextLine("Display chips as 100ths"  );

            _txtDisplayAsCurrency.WordWrap = false;
            _txtDisplayAs100ths  .WordWrap = false;

            _stacksTable = new XTableLayoutView();

            _stacksTable.SetCellView(0, 0, _labelStartingStackSize);
            _stacksTable.SetCellView(0, 1, _txtStartingStackSize);
            _stacksTable.SetCellView(1, 0, _labelRebuyStackSize);
            _stacksTable.SetCellView(1, 1, _txtRebuyStackSize);
            _stacksTable.SetCellView(2, 0, _labelAddOnStackSize);
            _stacksTable.SetCellView(2, 1, _txtAddOnStackSize);
            _stacksTable.SetCellView(3, 0, _labelEarlyBirds);
            _stacksTable.SetCellView(3, 1, _txtEarlyBirdBonusChips);

            Add(_stacksTable);
            Add(_txtDisplayAsCurrency);
            Add(_txtDisplayAs100ths  );

            // Fills the table at once, so nothing waits for the first delayed update.
            UpdateStackSizes();

            // Early-bird rows depend on the subscription, so a level change has to refresh the
            // table.
            AppConfig.SubscriptionLevel.Changed += UpdateStackSizesDelayed;
        }

        /// <summary>
        /// Several changes within 500 ms should collapse into one refresh on the dispatcher thread,
        /// because event handlers may fire off that thread. The task is created on first use and
        /// restarted on each call.
        /// </summary>
        public void UpdateStackSizesDelayed()
        {
            if (_delayedUpdateStackSizes == null)
            {
                _delayedUpdateStackSizes = new XDelayedTask(UpdateStackSizes, 500, dispatcherThread: true);
            }

            _delayedUpdateStackSizes.Start();
        }

        public void UpdateStackSizes()
        {
            // Suspend layout b/c it looks nicer and b/c toggling visibilities
            // doesn't work unless the layout is suspended.

            SuspendLayout();

            // Re-Make visible any stack sizes hidden in a previous update.

            SetPropertyAllViews(nameof(Visible), true, recursive: true);

            // Standard stacks - Starting and either rebuy, addon or neither.

            _labelStartingStackSize.Text = "Starting Stack:";
            _txtStartingStackSize  .Text = _schedule.FormatChipValue(_stackSizes.StartingStackSize);

            if (_stackSizes.RebuysAvailable)
            {
                _labelRebuyStackSize.Text = "Rebuy Stack:";
                _txtRebuyStackSize  .Text = _schedule.FormatChipValue(_stackSizes.RebuyStackSize);
            }
            else
            {
                _labelRebuyStackSize.Text = "No Rebuys";
                // The value is cleared, so no figure from an earlier update stays next to the "No
                // Rebuys" label.
                _txtRebuyStackSize  .Text = "";
            }

            if (_stackSizes.AddOnsAvailable)
            {
                _labelAddOnStackSize.Text = "Add-on Stack:";
                _txtAddOnStackSize  .Text = _schedule.FormatChipValue(_stackSizes.AddOnStackSize);
            }
            else
            {
                _labelAddOnStackSize.Text = "No Add-ons";
                _txtAddOnStackSize  .Text = "";
            }

            // Bonus.

            if (_stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds)
            {
                _labelEarlyBirds       .Text    = "Early Bird Bonus:";
                _txtEarlyBirdBonusChips.Text    = _schedule.FormatChipValue(_stackSizes.EarlyBirdChips);

                // Visibility is set again here because all views were made visible at the top of
                // this method.
                _labelEarlyBirds       .Visible = 
                _txtEarlyBirdBonusChips.Visible = true;
            }
            else
            {
                _labelEarlyBirds       .Visible = 
                _txtEarlyBirdBonusChips.Visible = false;
            }

            // These two lines take their visibility from the schedule's format flags, not from the
            // reset above.
            _txtDisplayAsCurrency.Visible = _schedule.FormatChipValuesAsCurrency;
            _txtDisplayAs100ths  .Visible = _schedule.FormatChipValuesAs100ths   ;

            ResumeLayout();
        }

        //--------------------------------------------------------------
        #region Private members

        internal static XTextView TextLine(string text = null)
        {
            var v = Theme2.TextLine(text);
            v.WordWrap = false;
            return v;
        }

        #endregion
    }
}
