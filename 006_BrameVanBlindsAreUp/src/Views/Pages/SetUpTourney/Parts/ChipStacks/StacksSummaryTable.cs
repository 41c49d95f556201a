/*
 * Fills a compact summary of a schedule's chip stacks: starting stack, rebuy and add-on stacks or
 * their "No ..." labels, the early bird bonus, and two notes on display format. UpdateStackSizes
 * reads the schedule and stack-size fields and writes text and visibility into the label views
 * inside one suspended layout pass. NewLabelText makes the single-line text views used for such
 * labels.
 */
using System.Collections.Generic;

using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models;

using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks
{
    /// <summary>
    /// Small table of 4 rows: StartingStackSize, NoRebuys or RebuyStackSize, NoAddOns or AddOnStackSize, EarlyBirdBonusChips.
    /// </summary>
    public partial class StacksSummaryTable : XLinearLayoutView
    {
        /// <summary>
        /// Every chip value is formatted through this schedule, so the numbers follow its currency
        /// or hundredths display setting.
        /// </summary>
        XBlindSchedule _schedule;
        XChipStackSizes _stackSizes;

        XTableLayoutView _stacksTable;
        XTextView _labelStartingStackSize, _txtStartingStackSize, _labelRebuyStackSize, _txtRebuyStackSize, _labelAddOnStackSize, _txtAddOnStackSize, _labelEarlyBirds, _txtEarlyBirdBonusChips, _txtDisplayAsCurrency, _txtDisplayAs100ths;

        public bool AutoUpdate = true; // flag we use when updating edit boxes on load
        XDelayedTask _delayedUpdateStackSizes;

        public void UpdateStackSizes()
        {
            // Show/hide controls
            SuspendLayout();
            // Resets the views to visible first, so each branch below only has to hide what does
            // not apply.
            SetPropertyAllViews("Visible", true, true);

            // Print normal stacks
            _labelStartingStackSize.Text = "Starting Stack:";
            _txtStartingStackSize.Text = _schedule.FormatChipValue(_stackSizes.StartingStackSize);

            // Without rebuys the value cell is emptied rather than hidden, which keeps the row in
            // place and shows "No Rebuys" in the label.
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

            // The early bird row needs both the stack setting and the user's feature flag; if
            // either is off, both of its views are hidden.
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

            // Each format note is shown only when the schedule formats chip values that way.
            _txtDisplayAsCurrency.Visible = _schedule.FormatChipValuesAsCurrency;
            _txtDisplayAs100ths.Visible = _schedule.FormatChipValuesAs100ths;

            ResumeLayout();
        }

        /// <summary>
        /// Theme text line with word wrap turned off, so a label stays on one line.
        /// </summary>
        internal static XTextView NewLabelText(string text = null)
        {
            var v = Theme2.TextLine(text);
            v.WordWrap = false;

            return v;
        }

    }
}
