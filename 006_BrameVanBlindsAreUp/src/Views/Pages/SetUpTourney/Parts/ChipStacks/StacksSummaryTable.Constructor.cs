/*
 * Builds a vertical summary of chip stack sizes: a four-row table of label/value pairs followed by
 * two text lines about displaying chips as currency or in hundredths. The constructor lays out the
 * views and fills them once through UpdateStackSizes. Later changes to the schedule, its chip
 * stacks or the subscription level all go through UpdateStackSizesDelayed, which batches the
 * refresh onto one delayed UI-thread task.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks
{
    public partial class StacksSummaryTable : XLinearLayoutView
    {
        public StacksSummaryTable(XBlindSchedule blindSchedule)
        {
            AutoUpdate = true;

            Orientation = XOrientation.Vertical;

            if (blindSchedule != null)
            {
                // Schedule changes always schedule a refresh, whatever the value of AutoUpdate.
                blindSchedule.PropertyChanged += (s, e) => UpdateStackSizesDelayed();
            }

            // The stack sizes are read before the null check, so a null schedule leaves them null
            // and the fallback below takes over.
            _stackSizes = blindSchedule?.ChipStacks;
            if (XLog.AssertArgumentNotNull(blindSchedule, nameof(blindSchedule)))
            {
                _schedule = blindSchedule;
            }
            else
            {
                // A missing schedule is logged and then replaced by an empty schedule, so the rest
                // of the view never holds a null schedule.
                _schedule = XBlindSchedule.NewEmptySchedule();
            }

            if (!XLog.AssertArgumentNotNull(_stackSizes, "stackSizes"))
            {
                _stackSizes = new XChipStackSizes(3000);
            }

            // Changes to the chip stacks schedule a refresh only while AutoUpdate is true.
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

            // Each row holds a label in column 0 and its value in column 1: starting, rebuy,
            // add-on, then early-bird bonus chips.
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

            UpdateStackSizes();

            AppConfig.SubscriptionLevel.Changed += UpdateStackSizesDelayed;
        }

        /// <summary>
        /// The delayed task is created on the first call and reused on every later call, with a
        /// delay of 500 and a run on the UI thread, so each event restarts the same task rather
        /// than creating a new one.
        /// </summary>
        public void UpdateStackSizesDelayed()
        {
            if (_delayedUpdateStackSizes == null)
            {
                _delayedUpdateStackSizes = new XDelayedTask(UpdateStackSizes, 500, runOnUIThread: true);
            }

            _delayedUpdateStackSizes.Start();
        }

        //--------------------------------------------------------------
        #region Private members

        internal static XTextView TextLine(string text = null)
        {
            // Every line built here has word wrap turned off, so long values stay on a single
            // line.
            var v = Theme2.TextLine(text);
            v.WordWrap = false;
            return v;
        }

        #endregion
    }
}
