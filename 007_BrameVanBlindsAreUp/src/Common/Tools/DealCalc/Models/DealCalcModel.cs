using System.Threading.Tasks;
using XLib;

namespace BrameVan.BlindsAreUp.Common.Tools.DealCalc.Models;

/// <summary>
/// Works out deal splits. Calc sorts the players by stack (largest first) and the prizes (highest
/// first), so index i pairs the i-th biggest stack with the i-th prize.
/// </summary>
public class DealCalcModel : XObject
{
    /// <summary>
    /// Player info (sorted in descending order of stack size by Calc)
    /// </summary>
    public List<PlayerStack> PlayerStacks = null!;

    /// <summary>
    /// Prize values for each player (first in list has highest prize, etc.)
    /// </summary>
    private List<XDecimal<DecimalParams2>> Prizes = null!;

    /// <summary>
    /// The amount to round the prizes to, or 1 for no rounding
    /// </summary>
    private XDecimal<DecimalParams2> RoundToNearest;

    /// <summary>
    /// Does not apply to chop-chop prizes (that calc is dependent on the amount of money being shared out)
    /// </summary>
    private XDecimal<DecimalParams2> MoneySetAside;

    /// <summary>
    /// The number of players who actually have a stack size greater than 0
    /// </summary>
    public int NumStacks;

    /// <summary>
    /// The number of prizes greater than 0
    /// </summary>
    public int NumPrizes;

    /// <summary>
    /// Just the sum of all stack sizes
    /// </summary>
    private double TotalStacks;

    /// <summary>
    /// Just the sum of all prizes
    /// </summary>
    private double TotalPrizes;

    /// <summary>
    /// Used by ChipChopCalc
    /// </summary>
    private List<XDecimal<DecimalParams4>> ChipChopPercentages = null!;

    /// <summary>
    /// Used by ICMCalc
    /// </summary>
    private List<XDecimal<DecimalParams4>> ICMPercentages = null!;

    public string Error
    {
        get => GetString("", nameof(Error));
        set => Set(value, nameof(Error));
    }

    /// <summary>
    /// Entry point, passed the raw data from the View
    /// </summary>
    /// <param name="playerStacksIn"></param>
    /// <param name="prizesIn">The list will be sorted on return (the View will be needs to be updated in that case)</param>
    /// <param name="roundToNearest"></param>
    public async Task Calc(List<PlayerStack> playerStacksIn, List<XDecimal<DecimalParams2>> prizesIn, XDecimal<DecimalParams2> roundToNearest)
    {
        await Calc(playerStacksIn, prizesIn, roundToNearest, 0);
    }

    /// <summary>
    /// Both input lists are sorted in place. On invalid input, Error is set and outputs are cleared
    /// or capped rather than an exception being thrown.
    /// </summary>
    public async Task Calc(List<PlayerStack> playerStacksIn, List<XDecimal<DecimalParams2>> prizesIn, XDecimal<DecimalParams2> roundToNearest, XDecimal<DecimalParams2> moneySetAside)
    {
        // Makes the method return to the caller straight away, so the rest of the work runs as a
        // continuation.
        await Task.Yield();

        try
        {
            Error = "";

            // Save "caller parameters" in class vars

            PlayerStacks = playerStacksIn;
            Prizes = prizesIn;
            RoundToNearest = roundToNearest;
            MoneySetAside = moneySetAside;

            ChipChopPercentages = null!;
            ICMPercentages = null!;

            playerStacksIn.Sort(PlayerStack.OrderByStackDesc);
            prizesIn.Sort();
            prizesIn.Reverse();

            NumStacks = 0;

            for (var i = 0; i < playerStacksIn.Count; i++)
            {
                if (playerStacksIn[i].Stack > 0)
                {
                    NumStacks++;
                }
            }

            NumPrizes = 0;

            for (var i = 0; i < prizesIn.Count; i++)
            {
                if (prizesIn[i] > 0)
                {
                    NumPrizes++;
                }
            }

            // Surplus prizes are dropped from the lowest end, because the list is sorted
            // descending before this point.
            if (NumPrizes > NumStacks)
            {
                Error = "More prizes than players - extra prizes ignored.";

                NumPrizes = NumStacks;
            }

            TotalStacks = playerStacksIn.Sum(ps => (double)ps.Stack);

            TotalPrizes = 0;

            for (var i = 0; i < NumPrizes; i++)
            {
                // Summed through XDecimal, so the double total holds no binary rounding drift; for
                // example 500+300+200 gives exactly 1000.
                TotalPrizes = (double)((XDecimal<DecimalParams2>)TotalPrizes + prizesIn[i]);
            }

            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if (NumStacks == 0 || NumPrizes == 0 || TotalStacks <= 0 || TotalPrizes <= 0)
            {
                Error = "Nothing to calculate.";

                ClearPlayerStacksOutput(playerStacksIn);

                return;
            }

            if (MoneySetAside >= TotalPrizes)
            {
                Error = "Money set aside must be less than total prize pool";

                MoneySetAside = 0;
            }
            else
            {
                // Set-aside money comes out of first prize only, so it is capped at the gap
                // between the top two prizes. With 500 and 300, at most 200 can be set aside.
                if (NumPrizes > 1 && MoneySetAside > prizesIn[0] - prizesIn[1])
                {
                    Error = "Money set aside must not be more than difference between top two prizes";

                    MoneySetAside = prizesIn[0] - prizesIn[1];
                }
            }

            TotalPrizes = (double)((XDecimal<DecimalParams2>)TotalPrizes - MoneySetAside);

            // Order matters: the ICM and chip-chop results each need their percentage lists built
            // before their rounding update runs.
            OriginalPrizesRoundToNearest();
            ChipChopCalc();
            ICMCalc();
        }
        catch (Exception ex)
        {
            XLog.Error(ex);

            Error = $"Internal calculation error: {ex.Message}";
        }
    }

    /// <summary>
    /// Can only be used after a Calc that reached the calculations; otherwise the null-percentage
    /// asserts skip the ICM and chip-chop rounding.
    /// </summary>
    public void UpdatePrizesRoundToNearest(XDecimal<DecimalParams2> roundToNearest)
    {
        this.RoundToNearest = roundToNearest;

        OriginalPrizesRoundToNearest();
        ICMUpdatePrizesRoundToNearest();
        ChipChopUpdatePrizesRoundToNearest();
    }

    public string FormatPrize(XDecimal<DecimalParams2> prize)
    {
        return FormatPrize(prize, RoundToNearest);
    }

    public static string FormatPrize(XDecimal<DecimalParams2> prize, XDecimal<DecimalParams2> roundToNearest)
    {
        // Any step below 1 shows cents ("N2"); a step of 1 or more shows whole amounts ("N0").
        return prize.ToString(roundToNearest < 1 ? "N2" : "N0");
    }


    private void ClearPlayerStacksOutput(List<PlayerStack> playerStacks)
    {
        foreach (var playerStack in playerStacks)
        {
            playerStack.OriginalPrize = 0;
            playerStack.OriginalPrizeFormatted = FormatPrize(playerStack.OriginalPrize);

            playerStack.ICMPercent = 0;
            playerStack.ICMPrize = 0;
            playerStack.ICMPrizeFormatted = FormatPrize(playerStack.ICMPrize);

            playerStack.ChipChopPercent = 0;
            playerStack.ChipChopPrize = 0;
            playerStack.ChipChopPrizeFormatted = FormatPrize(playerStack.ChipChopPrize);
        }
    }

    private void OriginalPrizesRoundToNearest()
    {
        for (var i = 0; i < PlayerStacks.Count; i++)
        {
            var playerStack = PlayerStacks[i];

            if (i < NumStacks && i < Prizes.Count)
            {
                playerStack.OriginalPrize = Prizes[i];
            }
            else
            {
                playerStack.OriginalPrize = 0;
            }

            playerStack.OriginalPrizeFormatted = FormatPrize(playerStack.OriginalPrize);
        }
    }

    private void ICMCalc()
    {
        // Heap's algorithm produces all m! orderings of 0..m-1. With at most six players that is
        // 720 permutations.
        List<int[]> GetPermutations(int m)
        {
            var allPermutations = new List<int[]>();

            // Temporary array to hold one permutation
            var permutation = new int[m];

            // Helper function to calc permutations
            void CalcPermutation(int n)
            {
                // If one position left, we can add the permutation to the result
                if (n == 1)
                {
                    allPermutations.Add((permutation.Clone() as int[])!);

                    return;
                }

                //  Swap each number with each other number, then recursively permute the remaining numbers
                for (var i = 0; i < n; i++)
                {
                    // Each iteration, the numbers will be adjacent swapped
                    CalcPermutation(n - 1);

                    //  Swap the numbers
                    var k = n % 2 != 0 ? 0 : i; // Swap with the first element if n is odd, else swap with the ith element
                    var index = n - 1;
                    var temp = permutation[k];
                    permutation[k] = permutation[index];
                    permutation[index] = temp;
                }
            }

            // Initialise permutation array with 0, 1, ..., m - 1
            for (var i = 0; i < m; i++)
            {
                permutation[i] = i;
            }

            CalcPermutation(m);

            return allPermutations;
        }

        // Calc probabilities

        ICMPercentages = new();

        // Stacks are only summed up to NumStacks, which relies on zero stacks being sorted to the
        // end of the list.
        var playerOut = new double[NumStacks, NumStacks]; // [i, j] = the chance of finishing 'j + 1' place

        foreach (var permutation in GetPermutations(NumStacks))
        {
            var p = 1.0;

            for (var i = 0; i < NumStacks - 1; i++)
            {
                var numerator = (double)PlayerStacks[permutation[i]].Stack;

                var left = 0.0;

                for (var j = i; j < NumStacks; j++)
                {
                    left = (double)((XDecimal<DecimalParams2>)left + PlayerStacks[permutation[j]].Stack);
                }

                // Probability of this finishing order: each player in turn takes the place in
                // proportion to their share of the chips still left. Stacks of 2000, 1500 and 500
                // give 2000/4000 × 1500/2000 = 0.375 for the order 1, 2, 3.
                p *= numerator / left;
            }

            for (var i = 0; i < NumStacks; i++)
            {
                playerOut[permutation[i], i] += p;
            }
        }

        for (var i = 0; i < NumStacks; i++)
        {
            var total = 0.0;

            for (var j = 0; j < NumStacks; j++)
            {
                if (j >= NumPrizes) // NumStacks >= NumPrizes
                    continue;

                // Set-aside money is removed only from the first prize, matching how TotalPrizes
                // was reduced.
                var prize = (double)Prizes[j] - (j == 0 ? (double)MoneySetAside : 0);

                total += playerOut[i, j] * prize;
            }

            var percentage = total / TotalPrizes * 100.0;

            ICMPercentages.Add((XDecimal<DecimalParams4>)percentage);
        }

        // Rounding errors

        var delta = 100 - ICMPercentages.Sum();

        if (delta != 0)
        {
            // Any rounding remainder is added to the chip leader, so the percentages always total
            // exactly 100.
            ICMPercentages[0] += delta;
        }

        ICMUpdatePrizesRoundToNearest();
    }

    /// <summary>
    /// User changed the round-up, so this will recalculate the ICM prizes.
    /// </summary>
    private void ICMUpdatePrizesRoundToNearest()
    {
        if (!XLog.AssertNotNull(ICMPercentages, nameof(ICMPercentages), nameof(ICMUpdatePrizesRoundToNearest)))
        {
            return;
        }

        // ICMPercentages is calculated above, and so can be used by ICMUpdatePrizesRoundToNearest when RoundToNearest is changed
        var newPrizes = PrizeUtils.CalculatePrizeList_Version3(NumStacks, (XDecimal<DecimalParams2>)TotalPrizes, ICMPercentages.ToArray(), RoundToNearest);

        for (var i = 0; i < PlayerStacks.Count; i++)
        {
            var playerStack = PlayerStacks[i];

            if (i < NumStacks && i < newPrizes.Length && i < ICMPercentages.Count)
            {
                playerStack.ICMPercent = ICMPercentages[i];
                playerStack.ICMPrize = newPrizes[i];
            }
            else
            {
                playerStack.ICMPercent = 0;
                playerStack.ICMPrize = 0;
            }

            playerStack.ICMPrizeFormatted = FormatPrize(playerStack.ICMPrize);
        }
    }

    /// <summary>
    /// Every player is guaranteed the lowest paid prize; the rest of the money (less any money set aside)
    /// is shared out in proportion to chip count.
    /// </summary>
    private void ChipChopCalc()
    {
        ChipChopPercentages = new();

        // The guaranteed minimum is the last player's prize only when every remaining player has a
        // prize; otherwise it is 0.
        var lastPrize = (double)(NumPrizes == 0 || NumPrizes < NumStacks ? (XDecimal<DecimalParams2>)0 : Prizes[NumStacks - 1]);
        var amount = 0.0;

        for (var i = 0; i < NumPrizes; ++i)
        {
            amount = (double)((XDecimal<DecimalParams2>)amount + (Prizes[i] - lastPrize));
        }

        amount = (double)((XDecimal<DecimalParams2>)amount - MoneySetAside);

        var prizeAwardedToPlayer = new double[NumStacks];

        for (var i = 0; i < NumStacks; ++i)
        {
            // Each player gets the guaranteed minimum plus a chip-proportional share of the rest.
            // With stacks of 2000, 1500 and 500 and prizes of 500, 300 and 200: the minimum is
            // 200, the share pool is 400, and the leader gets 0.5 × 400 + 200 = 400.
            prizeAwardedToPlayer[i] = (double)PlayerStacks[i].Stack / TotalStacks * amount + lastPrize;
        }

        var totalAwarded = prizeAwardedToPlayer.Sum();

        for (var i = 0; i < NumStacks; ++i)
        {
            var percentage = (XDecimal<DecimalParams4>)(prizeAwardedToPlayer[i] / totalAwarded * 100);

            ChipChopPercentages.Add(percentage);
        }

        // Rounding errors

        var delta = 100 - ChipChopPercentages.Sum();

        if (delta != 0)
        {
            ChipChopPercentages[0] += delta;
        }

        ChipChopUpdatePrizesRoundToNearest();
    }

    /// <summary>
    /// User changed the round-up, so this will recalculate the chip-and-chop prizes
    /// </summary>
    private void ChipChopUpdatePrizesRoundToNearest()
    {
        if (!XLog.AssertNotNull(ChipChopPercentages, nameof(ChipChopPercentages), nameof(ChipChopUpdatePrizesRoundToNearest)))
        {
            return;
        }

        // ChipChopPercentages is calculated above

        var newPrizes = PrizeUtils.CalculatePrizeList_Version3(NumStacks, (XDecimal<DecimalParams2>)TotalPrizes, ChipChopPercentages.ToArray(), RoundToNearest);

        for (var i = 0; i < PlayerStacks.Count; i++)
        {
            var playerStack = PlayerStacks[i];

            if (i < NumStacks && i < newPrizes.Length && i < ChipChopPercentages.Count)
            {
                playerStack.ChipChopPercent = ChipChopPercentages[i];
                playerStack.ChipChopPrize = newPrizes[i];
            }
            else
            {
                playerStack.ChipChopPercent = 0;
                playerStack.ChipChopPrize = 0;
            }

            playerStack.ChipChopPrizeFormatted = FormatPrize(playerStack.ChipChopPrize);
        }
    }
}
