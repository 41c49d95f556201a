/*
 * Splits a prize pool into per-place prizes that are multiples of a rounding step and add up to
 * the pool. Both CalculatePrizeList methods run the same loop of numbered passes over the places.
 * The first pass applies the percentages, the second tops up places still below their rounded
 * target, and later passes deal one step at a time from first place down until nothing is left.
 * Each method then calls EnsureFirstPrizeIsLargest, which moves amounts between neighbouring
 * places without changing the total. percentagesArray must hold at least prizeCount entries,
 * indexed by place.
 */
using System;
using System.Linq;
using XLib;

namespace BrameVan.BlindsAreUp.Common
{
    public static class PrizeUtils
    {
        /// <summary>
        /// Rounds each phase-1 share to the nearest step, with midpoints going away from zero, so
        /// the first pass can hand out slightly more than the exact share. The cap against the
        /// remaining amount still keeps the total at the pool. Example with pool 100, three places
        /// at 33.33 percent and step 1: pass one gives 33 each and leaves 1. Pass two adds nothing,
        /// because each rounded target of 33 is already reached. Pass three gives the 1 to first
        /// place, ending at 34, 33, 33.
        /// </summary>
        public static XDecimal<DecimalParams2>[] CalculatePrizeList_Version3<DecimalParams>(int prizeCount, XDecimal<DecimalParams2> prizePool, XDecimal<DecimalParams>[] percentagesArray, XDecimal<DecimalParams2> roundToNearest)
            where DecimalParams : IDecimalParams, new()
        {
            var prizeArray = new XDecimal<DecimalParams2>[prizeCount];

            var remainingPrizeAmount = prizePool;
            var phase = 1;

            // The step is kept as a double for the arithmetic and as roundToNearest for the
            // amounts handed out. A value at or below 0.0001 is logged and both are set to 1,
            // because a zero step would divide by zero.
            var roundingStep = (double)roundToNearest;
            if (roundingStep <= 0.0001)
            {
                XLog.Error($"Invalid 'Round to Nearest' value: {roundToNearest}");
                roundingStep = 1;
                roundToNearest = 1;
            }
            // Each turn of this loop is one pass over all places, and it repeats until the whole
            // pool is allocated.
            while (remainingPrizeAmount > 0)
            {
                // Phase 1 takes its percentages of this snapshot, which equals prizePool on the
                // first pass.
                var beginRemainingPrizeAmount = remainingPrizeAmount;
                for (var i = 0; i < prizeCount && remainingPrizeAmount > 0; i++)
                {
                    double newAmount;

                    if (phase == 1) // Maintain exact percentages, rounded to nearest
                    {
                        newAmount = (double)beginRemainingPrizeAmount * ((double)percentagesArray[i] / 100.0);
                        newAmount = Math.Round(newAmount / roundingStep, MidpointRounding.AwayFromZero) * roundingStep;
                    }
                    else if (phase == 2) // Appropriate even distribution to 4th place
                    {
                        // Use okay-to-loss pool for remaining prizes - make sure 1st, 2nd, and 3rd get at least the before/wont-lose amount
                        var currentPrizeAmount = (double)prizePool * ((double)percentagesArray[i] / 100.0);

                        // ICM formula can produce some odd results for the earlier payout positions, so force an even distribution to there first
                        XDecimal<DecimalParams2> newPrizeAmount;
                        // Targets are rounded to whole units whenever the step is at least 1, and
                        // to the step otherwise. So with a step of 5, a target of 333.33 is
                        // compared as 333, not 335.
                        if (roundToNearest >= 1)
                            newPrizeAmount = (XDecimal<DecimalParams2>)Math.Round(currentPrizeAmount, MidpointRounding.AwayFromZero);
                        else
                            newPrizeAmount = (XDecimal<DecimalParams2>)(Math.Round(currentPrizeAmount / roundingStep, MidpointRounding.AwayFromZero) * roundingStep);

                        // A place still below its target (prizePool times its percentage) gets
                        // exactly one step this pass, not the whole gap; a place at or above its
                        // target gets nothing.
                        if (newPrizeAmount - prizeArray[i] > 0)
                            newAmount = (double)roundToNearest;
                        else
                            newAmount = 0;
                    }
                    else
                    {
                        // From phase 3 on, every place receives one step per pass in place order,
                        // so leftovers favour the top places.
                        newAmount = (double)roundToNearest;
                    }

                    // Capping at the remaining amount keeps the total from exceeding the pool and
                    // lets the last allocation be a partial step.
                    var allocatedAmount = (XDecimal<DecimalParams2>)newAmount;
                    if (allocatedAmount > remainingPrizeAmount)
                        allocatedAmount = remainingPrizeAmount;

                    prizeArray[i] += allocatedAmount;
                    remainingPrizeAmount -= allocatedAmount;
                }
                // Only from the fourth pass on, a pass that moved nothing ends the loop by giving
                // the rest to first place; this needs at least one place.
                if (phase > 3 && beginRemainingPrizeAmount == remainingPrizeAmount)
                {
                    XLog.Warning($"Failed to allocate remainingPrizeAmount ({remainingPrizeAmount}) after {phase} phases - adding it to first prize. prizeCount={prizeCount}, prizePool={prizePool}, percentagesArray=[{(percentagesArray == null ? "default" : string.Join(",", percentagesArray))}], roundToNearest={roundToNearest}");
                    prizeArray[0] += remainingPrizeAmount;
                    remainingPrizeAmount = 0;
                }
                phase++;
            }

            EnsureFirstPrizeIsLargest(prizeArray, roundToNearest);

            return prizeArray;
        }


        /// <summary>
        /// Follows the same flow as version 3, but phase 1 floors each share to a multiple of the
        /// step, so it never overshoots and leaves rounding leftovers for later passes. Example
        /// with pool 100, places at 50, 30 and 20 percent, and step 7: pass one gives 49, 28 and
        /// 14, leaving 9. Pass two gives first place one 7, then the last 2 to second place, ending
        /// at 56, 30, 14.
        /// </summary>
        public static XDecimal<DecimalParams2>[] CalculatePrizeList_Version2b<DecimalParams>(int prizeCount, XDecimal<DecimalParams2> prizePool, XDecimal<DecimalParams>[] percentagesArray, XDecimal<DecimalParams2> roundToNearest)
            where DecimalParams : IDecimalParams, new()
        {
            var prizeArray = new XDecimal<DecimalParams2>[prizeCount];

            var remainingPrizeAmount = prizePool;
            var phase = 1;

            // Only a zero or negative step is rejected here and replaced by 1.
            if (roundToNearest <= 0)
            {
                XLog.Error($"Invalid 'Round to Nearest' value: {roundToNearest}");
                roundToNearest = 1;
            }
            while (remainingPrizeAmount > 0)
            {
                var beginRemainingPrizeAmount = remainingPrizeAmount;
                for (var i = 0; i < prizeCount && remainingPrizeAmount > 0; i++)
                {
                    double newAmount;

                    if (phase == 1) // Maintain exact percentages, rounded down to nearest
                    {
                        newAmount = (double)beginRemainingPrizeAmount * ((double)percentagesArray[i] / 100.0);
                        // The floor goes through XDecimal, so with step 5 a share of 49.9 becomes
                        // 45.
                        newAmount = (double)((XDecimal<DecimalParams2>)Math.Floor(newAmount / (double)roundToNearest) * roundToNearest);
                    }
                    else if (phase == 2) // Appropriate even distribution to 4th place
                    {
                        // Use okay-to-loss pool for remaining prizes - make sure 1st, 2nd, and 3rd get at least the before/wont-lose amount
                        var currentPrizeAmount = (double)prizePool * ((double)percentagesArray[i] / 100.0);

                        // ICM formula can produce some odd results for the earlier payout positions, so force an even distribution to there first
                        XDecimal<DecimalParams2> newPrizeAmount;
                        // First place floors its target while the other places round half to even.
                        // A target of 33.5 therefore stays 33 for first place but becomes 34 for
                        // any other place.
                        if (roundToNearest >= 1) // whole dollar rounding
                        {
                            if (i == 0)
                                newPrizeAmount = (XDecimal<DecimalParams2>)Math.Floor(currentPrizeAmount);
                            else
                                newPrizeAmount = (XDecimal<DecimalParams2>)Math.Round(currentPrizeAmount, MidpointRounding.ToEven);
                        }
                        else
                        {
                            if (i == 0)
                                newPrizeAmount = (XDecimal<DecimalParams2>)Math.Floor(currentPrizeAmount / (double)roundToNearest) * roundToNearest;
                            else
                                newPrizeAmount = (XDecimal<DecimalParams2>)Math.Round(currentPrizeAmount / (double)roundToNearest, MidpointRounding.ToEven) * roundToNearest;
                        }

                        if (newPrizeAmount - prizeArray[i] > 0)
                            newAmount = (double)roundToNearest;
                        else
                            newAmount = 0;
                    }
                    else
                    {
                        newAmount = (double)roundToNearest;
                    }

                    var allocatedAmount = (XDecimal<DecimalParams2>)newAmount;
                    if (allocatedAmount > remainingPrizeAmount)
                        allocatedAmount = remainingPrizeAmount;

                    prizeArray[i] += allocatedAmount;
                    remainingPrizeAmount -= allocatedAmount;
                }
                if (phase > 3 && beginRemainingPrizeAmount == remainingPrizeAmount)
                {
                    XLog.Warning($"Failed to allocate remainingPrizeAmount ({remainingPrizeAmount}) after {phase} phases - adding it to first prize. prizeCount={prizeCount}, prizePool={prizePool}, percentagesArray=[{(percentagesArray == null ? "default" : string.Join(",", percentagesArray))}], roundToNearest={roundToNearest}");
                    prizeArray[0] += remainingPrizeAmount;
                    remainingPrizeAmount = 0;
                }
                phase++;
            }

            EnsureFirstPrizeIsLargest(prizeArray, roundToNearest);

            return prizeArray;
        }

        /// <summary>
        /// Rebalances the top of the list by moving amounts between neighbours. The total never
        /// changes, because every change adds to one place exactly what it takes from another.
        /// Returns early on a null array or on fewer than two places.
        /// </summary>
        public static void EnsureFirstPrizeIsLargest(XDecimal<DecimalParams2>[] prizeArray, XDecimal<DecimalParams2> roundToNearest)
        {
            if (!XLog.AssertNotNull(prizeArray, "prizeArray", nameof(EnsureFirstPrizeIsLargest)))
                return;

            if (prizeArray.Length < 2)
                return; // nothing to do

            // handle degenerate cases to ensure first place prize >= second place
            if (prizeArray[0] == 0 && prizeArray[1] > 0)
            {
                // An empty first place with a paid second place takes over the whole second prize.
                prizeArray[0] = prizeArray[1];
                prizeArray[1] = 0;
            }
            // When first place is paid but not above second, one step moves from second to first,
            // and only then is the rest of the list checked.
            if (prizeArray[0] > 0 && prizeArray[0] <= prizeArray[1])
            {
                // If either of the two top prizes is smaller than one step, the assert fails and
                // the array is left unchanged.
                if (!XLog.Assert(prizeArray[0] >= roundToNearest && prizeArray[1] >= roundToNearest, nameof(EnsureFirstPrizeIsLargest), "EnsureFirstPrizeIsLargest"))
                    return;

                prizeArray[0] += roundToNearest;
                prizeArray[1] -= roundToNearest;

                // Also, better ensure that increasingly larger prizes are present going down the list
                for (int i = 2; i < prizeArray.Length; i++)
                {
                    // A single left-to-right pass moves at most one step from a place to the one
                    // above it when the lower place pays more. Example with step 10: [30, 40, 50]
                    // becomes [40, 30, 50] and then [40, 40, 40].
                    if (prizeArray[i - 1] < prizeArray[i])
                    {
                        var roundDiff = roundToNearest;
                        // A place holding less than one step gives all it has, so no prize drops
                        // below zero.
                        if (prizeArray[i] < roundDiff)
                            roundDiff = prizeArray[i];
                        prizeArray[i - 1] += roundDiff;
                        prizeArray[i] -= roundDiff;
                    }
                }
            }
        }
    }
}
