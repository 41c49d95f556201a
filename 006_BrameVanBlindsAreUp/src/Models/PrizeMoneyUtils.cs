/*
 * Splits a prize pool into a list of prizes by percentage, with each share rounded to a chosen
 * step size. Version 1b makes one pass over the prizes, and the last prize takes whatever is left.
 * It then shifts amounts between neighbours until no prize is larger than the one before it.
 * Versions 3 and 2b loop in numbered phases until the whole pool is handed out. The first phase
 * allocates the percentage shares, the second tops prizes up toward their rounded targets, and
 * later phases add one step per prize in turn. Both then make sure the first prize is the largest.
 */
using System;
using XLib;

namespace BrameVan.BlindsAreUp.Models;

public static class PrizeMoneyUtils
{
    /// <summary>
    /// Built on the first call to RoundToNearestArray and then reused, so every caller gets the
    /// same array instance.
    /// </summary>
    private static XDecimal<DecimalParams2>[] _roundToNearestArray;
    public static XDecimal<DecimalParams2>[] RoundToNearestArray()
    {
        return _roundToNearestArray ??= new XDecimal<DecimalParams2>[] { 0.01, 0.05, 0.10, 0.20, 0.25, 0.50, 1, 2, 5, 10, 20, 25, 50, 100 };
    }
    public static readonly XDecimal<DecimalParams2> MinRoundToNearest = 0.01;

    /// <summary>
    /// Example: pool 101, percentages 50/30/20, step 5. Phase 1 rounds 50.5, 30.3 and 20.2 to 50,
    /// 30 and 20, leaving 1. In phase 2 the first target, 50.5, rounds to 51, which is above 50.
    /// The first prize therefore gets one step, capped to the 1 that remains, and ends at 51.
    /// </summary>
    public static XDecimal<DecimalParams2>[] CalculatePrizeList_Version3<DecimalParams>(int prizeCount, XDecimal<DecimalParams2> prizePool, XDecimal<DecimalParams>[] percentagesArray, XDecimal<DecimalParams2> roundToNearest)
    where DecimalParams : IDecimalParams, new()
    {
        XDecimal<DecimalParams2>[] calculatedResult = new XDecimal<DecimalParams2>[prizeCount];

        XDecimal<DecimalParams2> remainingPrizeAmount = prizePool;

        // Incremented once per pass of the while loop, so phase 1 and phase 2 each run exactly
        // once and every later pass uses the even-distribution branch.
        int phase = 1;

        double roundToNearestDouble = (double)roundToNearest;
        // Steps at or below 0.0001, including zero and negatives, are replaced by 1 after logging.
        // A zero step would make the divisions below produce infinity or NaN.
        if (roundToNearestDouble <= 0.0001)
        {
            XLog.Error($"Invalid 'Round to Nearest' value: {roundToNearest}");
            roundToNearestDouble = 1;
            roundToNearest = 1;
        }

        while (remainingPrizeAmount > 0)
        {
            // The snapshot has two uses: it is the base that every phase-1 share is taken from,
            // and it is the reference for the no-progress check in later phases.
            var originalRemainingPrizeAmount = remainingPrizeAmount;
            if (phase == 1)
            {
                // Phase 1: Calculate the prize shares of the remaining prizes
                for (int n = 0; n < prizeCount && remainingPrizeAmount > 0; n++)
                {
                    // Using the snapshot rather than the shrinking remainder means later prizes
                    // are not computed from an amount already reduced by earlier ones.
                    double p = (double)originalRemainingPrizeAmount * ((double)percentagesArray[n] / 100d);

                    // Round to nearest
                    p = Math.Round(p / roundToNearestDouble, MidpointRounding.AwayFromZero) * roundToNearestDouble;

                    XDecimal<DecimalParams2> increment = p;
                    // The cap keeps the total from exceeding the pool. When rounding up
                    // overshoots, the later prizes get less than their share, or nothing.
                    if (increment > remainingPrizeAmount)
                        increment = remainingPrizeAmount;
                    calculatedResult[n] += increment;
                    remainingPrizeAmount -= increment;
                }
            }
            else if (phase == 2)
            {
                // Phase 2: Distribute the remaining prizes, keeping in mind the roundToNearest
                for (int n = 0; n < prizeCount && remainingPrizeAmount > 0; n++)
                {
                    // The target comes from the full pool, not from the remainder. With a step of
                    // 1 or more it is rounded to whole units rather than to the step, so a target
                    // such as 51 can sit between multiples of 5.
                    double p = (double)prizePool * ((double)percentagesArray[n] / 100d);

                    // Round to nearest
                    XDecimal<DecimalParams2> rounded;
                    if (roundToNearest >= 1)
                        rounded = Math.Round(p, MidpointRounding.AwayFromZero);
                    else
                        rounded = Math.Round(p / roundToNearestDouble, MidpointRounding.AwayFromZero) * roundToNearestDouble;

                    // A prize still below its target gets exactly one step; all others get nothing
                    // in this phase.
                    if (rounded - calculatedResult[n] > 0)
                        p = (double)roundToNearest;
                    else
                        p = 0; // No room for a rounded increment in this prize, so don't add anything

                    XDecimal<DecimalParams2> increment = p;
                    if (increment > remainingPrizeAmount)
                        increment = remainingPrizeAmount;
                    calculatedResult[n] += increment;
                    remainingPrizeAmount -= increment;
                }
            }
            else // phase >= 3
            {
                // Distribute the remaining prizes more evenly
                for (int n = 0; n < prizeCount && remainingPrizeAmount > 0; n++)
                {
                    // Percentages are ignored here: each prize, in order, receives one step until
                    // the remainder runs out.
                    XDecimal<DecimalParams2> increment = roundToNearest;
                    if (increment > remainingPrizeAmount)
                        increment = remainingPrizeAmount;
                    calculatedResult[n] += increment;
                    remainingPrizeAmount -= increment;
                }
                // From phase 4 on, a pass that moved nothing puts the whole remainder on the first
                // prize, so the while loop is certain to end.
                if (phase > 3 && remainingPrizeAmount == originalRemainingPrizeAmount)
                {
                    XLog.Warning($"Failed to allocate remainingPrizeAmount ({remainingPrizeAmount}) after {phase} phases - adding it to first prize. prizeCount={prizeCount}, prizePool={prizePool}, percentagesArray=[{(percentagesArray == null ? "default" : string.Join(",", percentagesArray))}], roundToNearest={roundToNearest}");
                    calculatedResult[0] += remainingPrizeAmount;
                    remainingPrizeAmount = 0;
                }
            }

            phase++;
        }

        // Runs after the full pool is allocated and may move amounts between prizes without
        // changing their total.
        EnsureFirstPrizeIsLargest(calculatedResult, roundToNearest);

        return calculatedResult;
    }

    /// <summary>
    /// Same phase structure as Version3, but phase 1 rounds shares down. Phase 2 floors the first
    /// prize's target and rounds the other targets half-to-even. Only steps at or below zero are
    /// replaced.
    /// </summary>
    public static XDecimal<DecimalParams2>[] CalculatePrizeList_Version2b<DecimalParams>(int prizeCount, XDecimal<DecimalParams2> prizePool, XDecimal<DecimalParams>[] percentagesArray, XDecimal<DecimalParams2> roundToNearest)
    where DecimalParams : IDecimalParams, new()
    {
        XDecimal<DecimalParams2>[] calculatedResult = new XDecimal<DecimalParams2>[prizeCount];

        XDecimal<DecimalParams2> remainingPrizeAmount = prizePool;

        int phase = 1;

        if (roundToNearest <= 0)
        {
            XLog.Error($"Invalid 'Round to Nearest' value: {roundToNearest}");
            roundToNearest = 1;
        }
        while (remainingPrizeAmount > 0)
        {
            var originalRemainingPrizeAmount = remainingPrizeAmount;
            if (phase == 1)
            {
                double p;
                for (int n = 0; n < prizeCount && remainingPrizeAmount > 0; n++)
                {
                    // Example: pool 101, 50/30/20, step 5. Shares floor to 50, 30 and 20, leaving
                    // 1. No phase-2 target is above its current prize, so phase 3 gives that 1 to
                    // the first prize.
                    p = originalRemainingPrizeAmount * ((double)percentagesArray[n] / 100d);

                    // Round to nearest
                    p = Math.Floor(p / (double)roundToNearest) * roundToNearest;
                    XDecimal<DecimalParams2> increment = p;
                    if (increment > remainingPrizeAmount)
                        increment = remainingPrizeAmount;
                    calculatedResult[n] += increment;
                    remainingPrizeAmount -= increment;
                }
            }
            else if (phase == 2)
            {
                for (int n = 0; n < prizeCount && remainingPrizeAmount > 0; n++)
                {
                    double p = prizePool * ((double)percentagesArray[n] / 100d);

                    // Round to nearest
                    XDecimal<DecimalParams2> rounded;
                    if (roundToNearest >= 1)
                    {
                        // Flooring here means a half-unit target for the first prize, such as
                        // 50.5, stays at 50. The other prizes round half to even, so 30.5 becomes
                        // 30 and 31.5 becomes 32.
                        if (n == 0)
                            rounded = Math.Floor(p);
                        else
                        {
                            rounded = Math.Round(p, MidpointRounding.ToEven);
                        }
                    }
                    else
                    {
                        if (n == 0)
                            rounded = Math.Floor(p / (double)roundToNearest) * roundToNearest;
                        else
                        {
                            rounded = Math.Round(p / (double)roundToNearest, MidpointRounding.ToEven) * roundToNearest;
                        }
                    }
                    if (rounded - calculatedResult[n] > 0)
                        p = (double)roundToNearest;
                    else
                        p = 0; // No room for a rounded increment in this prize, so don't add anything

                    XDecimal<DecimalParams2> increment = p;
                    if (increment > remainingPrizeAmount)
                        increment = remainingPrizeAmount;
                    calculatedResult[n] += increment;
                    remainingPrizeAmount -= increment;
                }
            }
            else // phase >= 3
            {
                // Distribute the remaining prizes more evenly
                for (int n = 0; n < prizeCount && remainingPrizeAmount > 0; n++)
                {
                    XDecimal<DecimalParams2> increment = roundToNearest;
                    if (increment > remainingPrizeAmount)
                        increment = remainingPrizeAmount;
                    calculatedResult[n] += increment;
                    remainingPrizeAmount -= increment;
                }
                if (phase > 3 && remainingPrizeAmount == originalRemainingPrizeAmount)
                {
                    XLog.Warning($"Failed to allocate remainingPrizeAmount ({remainingPrizeAmount}) after {phase} phases - adding it to first prize. prizeCount={prizeCount}, prizePool={prizePool}, percentagesArray=[{(percentagesArray == null ? "default" : string.Join(",", percentagesArray))}], roundToNearest={roundToNearest}");
                    calculatedResult[0] += remainingPrizeAmount;
                    remainingPrizeAmount = 0;
                }
            }

            phase++;
        }

        EnsureFirstPrizeIsLargest(calculatedResult, roundToNearest);

        return calculatedResult;
    }

    /// <summary>
    /// Compares only the first two prizes. If the first is zero and the second is not, their values
    /// are exchanged. If the first is still not larger, it takes one step from the second, and then
    /// a single forward pass moves up to one step from each later prize that exceeds the one before
    /// it.
    /// </summary>
    private static void EnsureFirstPrizeIsLargest(XDecimal<DecimalParams2>[] prizeArray, XDecimal<DecimalParams2> roundToNearest)
    {
        if (!XLog.AssertNotNull(prizeArray, nameof(prizeArray), nameof(EnsureFirstPrizeIsLargest)))
            return;

        // With fewer than two prizes there is nothing to compare.
        if (prizeArray.Length < 2) return;
        if (prizeArray[0] == 0 && prizeArray[1] > 0)
        {
            prizeArray[0] = prizeArray[1];
            prizeArray[1] = 0;
        }
        if (prizeArray[0] > 0 && prizeArray[0] <= prizeArray[1])
        {
            // When either of the first two prizes is below one step, moving a full step could make
            // the second negative, so the whole array is sorted ascending and reversed, giving
            // descending order.
            if (prizeArray[0] < roundToNearest || prizeArray[1] < roundToNearest)
            {
                Array.Sort(prizeArray);
                Array.Reverse(prizeArray);
                return;
            }

            // Example with step 5: [20, 20, 10] becomes [25, 15, 10], and the loop then changes
            // nothing.
            prizeArray[0] += roundToNearest;
            prizeArray[1] -= roundToNearest;

            for (int n = 2; n < prizeArray.Length; n++)
            {
                if (prizeArray[n - 1] < prizeArray[n])
                {
                    // We need to move some from the current prize to the previous one
                    var increment = roundToNearest;
                    // The increment is capped at the current prize so that it cannot go below
                    // zero.
                    if (prizeArray[n] < increment)
                        increment = prizeArray[n];
                    prizeArray[n - 1] += increment;
                    prizeArray[n] -= increment;
                }
            }
        }
    }

    /// <summary>
    /// Each share comes from the full pool. Any share that is zero or larger than the remainder is
    /// replaced by the whole remainder, as is the last prize, so the prizes always add up to the
    /// pool.
    /// </summary>
    public static XDecimal<DecimalParams2>[] CalculatePrizeList_Version1b(int prizeCount, XDecimal<DecimalParams2> prizePool, XDecimal<DecimalParams1>[] percentages, XDecimal<DecimalParams2> roundToNearest)
    {
        XDecimal<DecimalParams2>[] calculatedResult = new XDecimal<DecimalParams2>[prizeCount];

        XDecimal<DecimalParams2> remainingPrizeAmount = prizePool;

        for (int n = 0; n < prizeCount; n++)
        {
            XDecimal<DecimalParams1> currentPercentage = percentages[n];

            XDecimal<DecimalParams2> prize;
            if (roundToNearest >= 1)
            {
                // Normal rounding in each prize
                prize = (long)(prizePool * ((double)currentPercentage / 100));
                // Adding half a step before truncating rounds half up. Example: pool 1000 at 33.3%
                // gives 333, then (333 + 12.5) / 25 truncates to 13, giving 325 with step 25.
                prize = (long)((prize + ((double)roundToNearest / 2)) / (double)roundToNearest) * roundToNearest;
            }
            else if (roundToNearest > 0)
            {
                // Whole prize pool rounding
                prize = prizePool * ((double)currentPercentage / 100);
                // Steps between 0 and 1 round the exact share to the nearest step, away from zero.
                prize = Math.Round((double)prize / (double)roundToNearest, MidpointRounding.AwayFromZero) * roundToNearest;
            }
            else
            {
                // With no positive step, the share is truncated to whole units.
                prize = (long)(prizePool * ((double)currentPercentage / 100));
            }
            // Once the remainder reaches zero, every later prize is zero.
            if (prize > remainingPrizeAmount || prize == 0 || n == prizeCount - 1)
                prize = remainingPrizeAmount;
            calculatedResult[n] = prize;
            remainingPrizeAmount -= prize;
        }

        EnsurePrizesDontIncrease(calculatedResult, roundToNearest);

        return calculatedResult;
    }

    /// <summary>
    /// Repeats forward passes until a full pass finds no prize larger than its predecessor. Each
    /// fix moves one step from the larger prize to the one before it, or the whole difference when
    /// the step is zero or less, which exchanges the two values. Example with step 5: [10, 30]
    /// becomes [15, 25], then [20, 20], and stops. The total never changes.
    /// </summary>
    private static void EnsurePrizesDontIncrease(XDecimal<DecimalParams2>[] prizeArray, XDecimal<DecimalParams2> roundToNearest)
    {
        if (!XLog.AssertNotNull(prizeArray, nameof(prizeArray), nameof(EnsurePrizesDontIncrease)))
            return;

        if (prizeArray.Length < 2) return;
        bool anyMoreFixes;
        do
        {
            anyMoreFixes = false;
            for (int n = 1; n < prizeArray.Length; n++)
            {
                if (prizeArray[n - 1] < prizeArray[n])
                {
                    XDecimal<DecimalParams2> step = roundToNearest > 0 ? roundToNearest : prizeArray[n] - prizeArray[n - 1];
                    prizeArray[n - 1] += step;
                    prizeArray[n] -= step;
                    anyMoreFixes = true;
                }
            }
        } while (anyMoreFixes);
    }
}
