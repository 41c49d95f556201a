/*
 * Builds fixed tables once for four top-percentage payout styles, looks them up by enum value and
 * gives text labels for those styles. Each table is an ascending list of ints made by one formula,
 * and some early entries are then changed by hand. The enum value is also the index into both
 * TopPcts and TopPctArrays, so the enum order must match 10, 15, 20 and 25 percent, and Custom is
 * handled before any indexing. The custom style instead reads and edits the list held by a payout
 * calculator, and UpdateCustomPlacesPaid keeps that list ascending when an entry is raised.
 */
using System;
using System.Collections.Generic;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Prizes
{
    public static class XPlacesPaidArrays
    {
        private static readonly int[] Top10pct;
        private static readonly int[] Top15pct;
        private static readonly int[] Top20pct;
        private static readonly int[] Top25pct;
        private static readonly double[] TopPcts;
        private static readonly int[][] TopPctArrays;

        /// <summary>
        /// Returns a new list copied from the 20 percent table, so callers can edit it without
        /// changing the shared table.
        /// </summary>
        public static List<int> Default => new(Top20pct);

        static XPlacesPaidArrays()
        {
            // Entry i for i >= 1 is the smallest whole number above i divided by pct; with pct
            // 0.25 and i of 5 that is floor(20) + 1 = 21, so entries rise as i rises.
            static int[] CreateArray(double pct)
            {
                // All arrays support up to 15 prizes
                int[] result = new int[XPayoutCalculatorModel.MaxConfigurablePlacesPaid];
                result[0] = 2; // No single place payouts
                for (int i = 1; i < XPayoutCalculatorModel.MaxConfigurablePlacesPaid; i++)
                {
                    int numPaidFromPct = (int)Math.Floor(i / pct);
                    result[i] = numPaidFromPct + 1;
                }
                return result;
            }

            TopPcts = new[] { 0.10, 0.15, 0.20, 0.25 };
            Top10pct = CreateArray(0.1);
            Top15pct = CreateArray(0.15);
            Top20pct = CreateArray(0.2);
            Top25pct = CreateArray(0.25);
            // The overrides below still reach TopPctArrays because it holds these same array
            // instances.
            TopPctArrays = new[] { Top10pct, Top15pct, Top20pct, Top25pct };

            // Adjust some entries to reflect industry best practice
            Top15pct[1] = 6;  // Don't payout second place
            Top15pct[2] = 9;  // Don't payout third place

            Top20pct[1] = 5;  // Don't payout second place
            Top20pct[2] = 7;  // Don't payout third place

            Top25pct[1] = 4;  // Don't payout second place
            Top25pct[2] = 6;  // Don't payout third place
            // The computed 25 percent entries at indices 1 to 4 are 5, 9, 13 and 17; these
            // overrides lower them to 4, 6, 11 and 16, and the table stays ascending since index 5
            // holds 21.
            Top25pct[3] = 11;
            Top25pct[4] = 16;
        }

        public static string GetDescription(XPlacesPaid placesPaidType)
        {
            try
            {
                if (placesPaidType == XPlacesPaid.Custom)
                    return "Custom";

                // Rounding turns the double product into a whole percent, so index 1 gives 0.15 *
                // 100 and the label "Top 15% Paid"; an enum value past the end of TopPcts throws
                // and is handled by the catch.
                int pct = (int)Math.Round(TopPcts[(int)placesPaidType] * 100);
                return $"Top {pct}% Paid";
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                // If the lookup fails, the enum member's name is returned, so the caller still
                // gets a label.
                return placesPaidType.ToString();
            }
        }

        public static string GetPctString(XPlacesPaid placesPaidType)
        {
            try
            {
                if (placesPaidType == XPlacesPaid.Custom)
                    return "Custom";

                // Uses the same lookup as GetDescription but returns only the number and a percent
                // sign, such as "25%".
                int pct = (int)Math.Round(TopPcts[(int)placesPaidType] * 100);
                return pct + "%";
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                return placesPaidType.ToString();
            }
        }

        public static int[] GetPlacesPaidArray(XPlacesPaid placesPaidType, XPayoutCalculatorModel? payCalc = null)
        {
            if (placesPaidType == XPlacesPaid.Custom)
            {
                // Without a calculator, the custom style falls back to the 20 percent table.
                if (!XLog.AssertNotNull(payCalc, nameof(payCalc), "GetPlacesPaidArray")) return Top20pct;
                var customPlacesPaid  = payCalc.CustomPlacesPaid;
                customPlacesPaid = payCalc.ValidateCustomPlacesPaid(customPlacesPaid);
                // Callers receive the result of ValidateCustomPlacesPaid, not the stored list as
                // it stands.
                return customPlacesPaid.ToArray();
            }

            // For a non-custom style this returns the shared table itself, so any change the
            // caller makes to it alters later lookups.
            return TopPctArrays[(int)placesPaidType];
        }

        /// <summary>
        /// prizeCount is 1-based and picks which entry is set to alloc; the calculator's
        /// CustomPlacesPaid must have at least prizeCount entries.
        /// </summary>
        public static void UpdateCustomPlacesPaid(int prizeCount, int alloc, XPayoutCalculatorModel payCalc)
        {
            if (!XLog.Assert(prizeCount >= 1, "prizeCount >= 1", "UpdateCustomPlacesPaid")) return;
            if (!XLog.Assert(prizeCount <= XPayoutCalculatorModel.MaxConfigurablePlacesPaid, "prizeCount <= MaxPrizeCount", "UpdateCustomPlacesPaid")) return;

            // If alloc is 2 or less, nothing is changed and no notification is sent.
            if (alloc <= 2)
                return; // At least one payment required

            var customPlacesPaid = payCalc.CustomPlacesPaid;
            if (!XLog.AssertNotNull(customPlacesPaid, nameof(customPlacesPaid), "UpdateCustomPlacesPaid")) return;
            if (!XLog.Assert(prizeCount <= customPlacesPaid.Count, "prizeCount <= customPlacesPaid.Count", "UpdateCustomPlacesPaid")) return;

            int iSlot = prizeCount - 1;
            // When the new value reaches or passes the next entry, later entries are pushed up so
            // the list stays strictly ascending: for [2, 5, 7, 9], prizeCount 2 and alloc 8 give
            // [2, 8, 9, 10].
            if (iSlot < customPlacesPaid.Count - 1 && alloc >= customPlacesPaid[iSlot + 1])
            {
                customPlacesPaid[iSlot] = alloc;
                for (var i = iSlot + 1; i < customPlacesPaid.Count; i++)
                {
                    var prior = customPlacesPaid[i - 1];
                    if (customPlacesPaid[i] <= prior)
                        customPlacesPaid[i] = prior + 1;
                }
            }

            // This assignment covers the cases the branch above skips, such as the last slot or a
            // value below the next entry.
            customPlacesPaid[iSlot] = alloc;

            // The list is edited in place, so this notification is what tells listeners that the
            // custom places changed.
            payCalc.NotifyPropertyChanged(nameof(XPayoutCalculatorModel.CustomPlacesPaid));
        }
    }
}
