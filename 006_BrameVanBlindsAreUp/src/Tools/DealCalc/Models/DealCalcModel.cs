/*
 * Splits a tournament prize pool among the remaining players in two ways, by chip share (chip
 * chop) and by ICM finishing probabilities, and writes the results back into each PlayerStack.
 * Calc is the entry point. It sorts the caller's stack and prize lists in place, counts the
 * positive entries and checks the set-aside amount. It then runs OriginalPrizesRoundToNearest,
 * ChipChopCalc and ICMCalc in that order, and each of these reads the shared fields Calc filled.
 * Each calculation first builds a percentage list and then turns it into money through its
 * matching ...UpdatePrizesRoundToNearest method, and UpdatePrizesRoundToNearest later reruns only
 * that money step with a new rounding unit. Problems are reported through Error instead of being
 * thrown.
 */
namespace BrameVan.BlindsAreUp.Tools.DealCalc.Models;

using BrameVan.BlindsAreUp.Models;
using XLib;
using XDecimal = XLib.XDecimal<XLib.DecimalParams2>;


public class DealCalcModel : XObject
{
    #region Properties

    #endregion
    #region Constructors
    public DealCalcModel()
    {
    }

    #endregion
    #region XObject Members
    #endregion
    #region Misc Members
    #endregion

    /// <summary>
    /// These fields hold the inputs of the last Calc call; every later step and
    /// UpdatePrizesRoundToNearest read them, so Calc must run first.
    /// </summary>
    public List<PlayerStack> PlayerStacks;
    private List<XDecimal> Prizes;
    private XDecimal RoundToNearest;
    private XDecimal MoneySetAside;
    /// <summary>
    /// Count of strictly positive stacks; after sorting these are PlayerStacks[0..NumStacks-1], and
    /// only they share the pool.
    /// </summary>
    public int NumStacks;
    public int NumPrizes;
    public string Error
    {
        get => GetString("", "Error");
        set => Set(value);
    }

    /// <summary>
    /// TotalPrizes is the pool after Calc takes off MoneySetAside; both percentage lists are
    /// measured against it.
    /// </summary>
    private double TotalStacks;
    private double TotalPrizes;
    /// <summary>
    /// Null until ChipChopCalc or ICMCalc runs; entry i belongs to PlayerStacks[i], and after
    /// adjustment each list sums to 100.
    /// </summary>
    private List<XDecimalPercent4> ChipChopPercentages;
    private List<XDecimalPercent4> ICMPercentages;

    public async Task Calc(List<PlayerStack> playerStacks, List<XDecimal> prizes, XDecimal roundToNearest)
    {
        // Without a set-aside amount the whole pool is split.
        await Calc(playerStacks, prizes, roundToNearest, 0);
    }

    public async Task Calc(List<PlayerStack> playerStacks, List<XDecimal> prizes, XDecimal roundToNearest, XDecimal moneySetAside)
    {
        try
        {
            // Hands control back to the caller before any work, so the rest runs as a
            // continuation.
            await Task.Yield();

            Error = "";
            PlayerStacks = playerStacks;
            Prizes = prizes;
            RoundToNearest = roundToNearest;
            MoneySetAside = moneySetAside;

            // Cleared so an early return leaves no stale percentages for the update guards to
            // find.
            ChipChopPercentages = null;
            ICMPercentages = null;

            // sort by descending stack
            playerStacks.Sort(PlayerStack.OrderByStackDesc);

            // sort by descending prize amount
            prizes.Sort();
            prizes.Reverse();

            // get num stacks with positive value
            NumStacks = 0;
            for (var i = 0; i < playerStacks.Count; i++)
            {
                if (playerStacks[i].Stack > 0)
                {
                    NumStacks++;
                }
            }

            // get num prizes with positive value
            NumPrizes = 0;
            for (var i = 0; i < prizes.Count; i++)
            {
                if (prizes[i] > 0)
                {
                    NumPrizes++;
                }
            }

            // Extra prizes drop off the small end: with 3 positive stacks and prizes 100, 60, 30,
            // 10, NumPrizes becomes 3 and the 10 is ignored. A later message can overwrite this
            // one.
            if (NumPrizes > NumStacks)
            {
                Error = $"More prizes than players - extra prizes ignored.";
                NumPrizes = NumStacks;
            }

            TotalStacks = playerStacks.Sum(ps => (double)ps.Stack);
            TotalPrizes = 0;
            for (var i = 0; i < NumPrizes; i++)
            {
                // Only the top NumPrizes prizes count, and each addition goes through XDecimal.
                TotalPrizes = (double)((XDecimal)TotalPrizes + prizes[i]);
            }

            // On this return the percentage lists stay null and every player's outputs are zeroed.
            if (NumStacks == 0 || NumPrizes == 0 || TotalStacks <= 0 || TotalPrizes <= 0)
            {
                Error = "Nothing to calculate.";
                ClearPlayerStacksOutput(playerStacks);
                return;
            }

            // A bad set-aside is corrected, not fatal: one at or above the pool becomes 0, and one
            // above the gap between the top two prizes is cut to that gap, e.g. prizes 100 and 60
            // with 50 set aside becomes 40, so first place keeps at least 60.
            if (MoneySetAside >= TotalPrizes)
            {
                Error = $"Money set aside must be less than total prize pool";
                MoneySetAside = 0;
            }
            else if (NumPrizes > 1 && (prizes[0] - prizes[1]) < MoneySetAside)
            {
                Error = $"Money set aside must not be more than difference between top two prizes";
                MoneySetAside = prizes[0] - prizes[1];
            }

            TotalPrizes = (double)((XDecimal)TotalPrizes - MoneySetAside);

            OriginalPrizesRoundToNearest();
            ChipChopCalc();
            ICMCalc();
        }
        catch (Exception ex)
        {
            // Any exception is logged and shown through Error; steps that already ran keep what
            // they wrote.
            XLog.Error(ex);
            Error = $"Internal calculation error: {ex.Message}";
        }
    }

    /// <summary>
    /// Reapplies a new rounding unit to the last Calc's percentages without recomputing them; the
    /// null guards skip either half when no percentages exist.
    /// </summary>
    public void UpdatePrizesRoundToNearest(XDecimal roundToNearest)
    {
        RoundToNearest = roundToNearest;
        OriginalPrizesRoundToNearest();
        ICMUpdatePrizesRoundToNearest();
        ChipChopUpdatePrizesRoundToNearest();
    }

    public string FormatPrize(XDecimal prize)
    {
        return FormatPrize(prize, RoundToNearest);
    }
    public static string FormatPrize(XDecimal prize, XDecimal roundToNearest)
    {
        // A unit below 1 shows two decimals, e.g. 0.5 gives "N2"; a unit of 5 gives "N0".
        return $"{prize.ToString(roundToNearest < 1 ? "N2" : "N0")}";
    }

    private void ClearPlayerStacksOutput(List<PlayerStack> playerStacks)
    {
        foreach (var ps in playerStacks)
        {
            ps.OriginalPrize = 0;
            ps.OriginalPrizeFormatted = FormatPrize(ps.OriginalPrize);
            ps.ICMPercent = 0;
            ps.ICMPrize = 0;
            ps.ICMPrizeFormatted = FormatPrize(ps.ICMPrize);
            ps.ChipChopPercent = 0;
            ps.ChipChopPrize = 0;
            ps.ChipChopPrizeFormatted = FormatPrize(ps.ChipChopPrize);
        }
    }

    /// <summary>
    /// The i-th largest positive stack gets Prizes[i], the actual prize for that finishing place,
    /// and every other player gets 0; RoundToNearest only affects the formatting.
    /// </summary>
    private void OriginalPrizesRoundToNearest()
    {
        for (var i = 0; i < PlayerStacks.Count; i++)
        {
            var ps = PlayerStacks[i];

            if (i < NumStacks && i < Prizes.Count)
            {
                ps.OriginalPrize = Prizes[i];
            }
            else
            {
                ps.OriginalPrize = 0;
            }
            ps.OriginalPrizeFormatted = FormatPrize(ps.OriginalPrize);
        }
    }
    private void ICMCalc()
    {
        // Builds every ordering of 0..qty-1 with Heap's algorithm: each level swaps index 0 (odd
        // gr) or i (even gr) with gr-1, and a clone is saved at gr == 1. The list holds qty!
        // arrays, e.g. 24 for 4 players and 3,628,800 for 10.
        List<int[]> GetPermutations(int qty)
        {
            var allPermutations = new List<int[]>();
            var permutation = new int[qty];

            void CalcPermutation(int gr)
            {
                if (gr == 1)
                {
                    allPermutations.Add((int[])permutation.Clone());
                    return;
                }

                for (var i = 0; i < gr; i++)
                {
                    CalcPermutation(gr - 1);

                    var j = (gr % 2) != 0 ? 0 : i;
                    var k = gr - 1;
                    var t = permutation[j];
                    permutation[j] = permutation[k];
                    permutation[k] = t;
                }
            }

            for (var i = 0; i < qty; i++)
                permutation[i] = i;
            CalcPermutation(qty);
            return allPermutations;
        }

        ICMPercentages = new List<XDecimalPercent4>();

        // 2. Initialize the output array with zeroes.
        var output = new double[NumStacks, NumStacks];

        // 3. Set up an iterator to cycle through all permutations of chip stack combinations (1*NumStacks!).
        var permutations = GetPermutations(NumStacks);

        // 4. For each permutation,
        foreach (var p in permutations)
        {
            // 4.1. Initialize the probability to 1.
            var probability = (double)1;

            // 4.2. For each element x,

            for (var x = 0; x < NumStacks - 1; x++)
            {
                // 4.2.1. Calculate the probability of X_i1, X_i2, X_i3,..., X_ix

                var a = (double)PlayerStacks[p[x]].Stack;

                // Each permutation is read as a finishing order. b is the chips of every player
                // not yet placed, so a/b is the chance that p[x] takes place x among them. The
                // last player needs no factor. With stacks 6000 and 4000, order [0,1] gets 0.6 and
                // [1,0] gets 0.4.
                var b = 0.0;

                for (var y = x; y < NumStacks; y++)
                {
                    b = (double)((XDecimal)b + PlayerStacks[p[y]].Stack);
                }

                probability *= (a / b);
            }

            // 4.3. For each element, Y_1 in the permutation, add the probability to the Y_1 column of the W_1 row.
            for (var i = 0; i < NumStacks; i++)
            {
                // Rows are players and columns are finishing places.
                output[p[i], i] += probability;
            }
        }

        // 5. For each record in the output array, multiply by $corresponding prize(s).
        // 6. For each record in the output array, calculate the sum of the prize.
        // 7. Calculate the percentage expected value for each record.
        for (var i = 0; i < NumStacks; i++)
        {
            var o = 0.0;
            for (var j = 0; j < NumStacks; j++)
            {
                if (j < NumPrizes)
                {
                    // The set-aside comes off first prize only, matching TotalPrizes. With
                    // 6000/4000 and prizes 100, 60: player 0 expects 0.6*100 + 0.4*60 = 84, and
                    // 84/160 gives 52.5%.
                    var pj = (double)Prizes[j] - (j == 0 ? (double)MoneySetAside : 0);
                    o += (output[i, j] * pj);
                }
            }

            ICMPercentages.Add((XDecimalPercent4)(o / TotalPrizes * 100));
        }

        // Any gap between the sum and 100 goes onto the first (largest) stack, so the list totals
        // 100.
        var adj = 100 - ICMPercentages.Sum();
        if (adj != 0)
        {
            ICMPercentages[0] += adj;
        }
        ICMUpdatePrizesRoundToNearest();
    }

    private void ICMUpdatePrizesRoundToNearest()
    {
        if (!XLog.AssertNotNull(ICMPercentages, nameof(ICMPercentages), nameof(ICMUpdatePrizesRoundToNearest)))
        {
            return;
        }

        // The percentages, net pool and rounding unit produce money amounts, and index i goes to
        // PlayerStacks[i]. Players past NumStacks, or past either list's length, get zero.
        var prizes = PrizeMoneyUtils.CalculatePrizeList_Version3(NumStacks, (XDecimal)TotalPrizes, ICMPercentages.ToArray(), RoundToNearest);

        for (var i = 0; i < PlayerStacks.Count; i++)
        {
            var ps = PlayerStacks[i];

            if (i < NumStacks && i < prizes.Length && i < ICMPercentages.Count)
            {
                ps.ICMPercent = ICMPercentages[i];
                ps.ICMPrize = prizes[i];
            }
            else
            {
                ps.ICMPercent = 0;
                ps.ICMPrize = 0;
            }
            ps.ICMPrizeFormatted = FormatPrize(ps.ICMPrize);
        }
    }

    private void ChipChopCalc()
    {
        ChipChopPercentages = new List<XDecimalPercent4>();

        // When every positive stack is paid (NumPrizes equals NumStacks), the smallest prize is a
        // floor everyone gets and only the excess is split by chips; otherwise the floor is 0.
        var lastPrizePerStack = (double)(NumPrizes == 0 || NumPrizes < NumStacks ? (XDecimal)0 : Prizes[NumStacks - 1]);

        // calc total prize pool amount
        var totalPrizePool = 0.0;
        for (var i = 0; i < NumPrizes; i++)
        {
            // With prizes 100 and 60 and a floor of 60, the pool split by chips is 40 + 0 = 40.
            totalPrizePool = (double)((XDecimal)totalPrizePool + (Prizes[i] - lastPrizePerStack));
        }
        totalPrizePool = (double)((XDecimal)totalPrizePool - MoneySetAside);

        // calc weighted prizes for players based on their stack size and the total money pool
        var weightedPrizes = new double[NumStacks];
        for (var i = 0; i < NumStacks; i++)
        {
            var percApplies = (double)PlayerStacks[i].Stack / TotalStacks * totalPrizePool;
            // With stacks 6000 and 4000 out of 10000: 0.6*40+60 = 84 and 0.4*40+60 = 76.
            weightedPrizes[i] = percApplies + lastPrizePerStack;
        }
        var weightedPrizesTotal = weightedPrizes.Sum();

        // set % of total purse to each stack
        for (var i = 0; i < NumStacks; i++)
        {
            // The shares are taken of the weighted total, so 84/160 gives 52.5% and 76/160 gives
            // 47.5%.
            var p = (XDecimalPercent4)(weightedPrizes[i] / weightedPrizesTotal * 100);
            ChipChopPercentages.Add(p);
        }

        var adj = 100 - ChipChopPercentages.Sum();
        if (adj != 0)
        {
            ChipChopPercentages[0] += adj;
        }
        ChipChopUpdatePrizesRoundToNearest();
    }

    private void ChipChopUpdatePrizesRoundToNearest()
    {
        if (!XLog.AssertNotNull(ChipChopPercentages, nameof(ChipChopPercentages), nameof(ChipChopUpdatePrizesRoundToNearest)))
        {
            return;
        }

        // This is the same money step as for ICM, driven by the chip-chop percentages.
        var prizes = PrizeMoneyUtils.CalculatePrizeList_Version3(NumStacks, (XDecimal)TotalPrizes, ChipChopPercentages.ToArray(), RoundToNearest);

        for (var i = 0; i < PlayerStacks.Count; i++)
        {
            var ps = PlayerStacks[i];

            if (i < NumStacks && i < prizes.Length && i < ChipChopPercentages.Count)
            {
                ps.ChipChopPercent = ChipChopPercentages[i];
                ps.ChipChopPrize = prizes[i];
            }
            else
            {
                ps.ChipChopPercent = 0;
                ps.ChipChopPrize = 0;
            }
            ps.ChipChopPrizeFormatted = FormatPrize(ps.ChipChopPrize);
        }
    }
}
