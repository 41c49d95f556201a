/*
 * Keeps the prize percentage spinners in step with the payout model. One method copies the model's
 * percentage increment to all ten spinners inside a suspended layout. The value-changed handler
 * sends a spinner's new value to the model for the row stored on that spinner, using the _loading
 * flag as a re-entry guard.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    public partial class PrizePercentagesEditorView : XTableLayoutView
    {
        const int MAX_PRIZE_COUNT = 10;

        static readonly float NormalFontSize;
        static readonly float MoneyFontSize;
        static readonly int PaddingLeftRight;

        void UpdateIncText()
        {
            SuspendLayout();
            {
                for (int i = 0; i < MAX_PRIZE_COUNT; ++i)
                {
                    _numericViews[i].Increment = _payoutCalculatorModel.PrizePercentInc;
                }
            }
            ResumeLayout();
        }

        void prizePercentage_ValueChanged(object sender, EventArgs e)
        {
            // While _loading is set the handler does nothing, so value changes raised during the
            // model update below are not sent back again.
            if (_loading) return;
            _loading = true;

            XNumericUpDown numericUpDown = (XNumericUpDown)sender;
            if (!XLog.AssertNotNull(numericUpDown, "numericUpDown")) return;

            // The row comes from a "PrizeRow" property on the spinner. It defaults to -1 when
            // absent, which the assert then rejects.
            Int32 prizeRow = numericUpDown.IntProperty("PrizeRow", -1);
            if (!XLog.Assert(prizeRow >= 0 && prizeRow < _payoutCalculatorModel.PrizeCount)) return;

            _payoutCalculatorModel.UserSetsPercentageTo(prizeRow, (int)numericUpDown.Value);

            _loading = false;
        }
    }
}
