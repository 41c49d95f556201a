using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator;
using BrameVan.BlindsAreUp.Tools.DealCalc.Models;
using Android.OS;
using XLib;
using Xunit;
using XDecimal1 = XLib.XDecimal<XLib.DecimalParams1>;
using XDecimal2 = XLib.XDecimal<XLib.DecimalParams2>;

namespace BlindsAreUp.Tests;

public class ToolsTests
{
    [Fact]
    public void SidePotCalculatorSplitsAllInsIntoMainAndSidePotsAndReturnsTheUncalledBet()
    {
        var model = new SidePotCalculatorModel();
        model.Reset();
        var bets = model.PlayersAndBets.ToList();
        bets[0].BetSize = 50;
        bets[1].BetSize = 10;
        bets[2].BetSize = 30;
        model.Recalc();

        var pots = model.SidePotResults.ToList();
        Assert.Equal(new[] { "Main Pot", "Side Pot 1", "Return to Player1" }, pots.Select(p => p.PotName));
        Assert.Equal(new[] { 30f, 40f, 20f }, pots.Select(p => p.PotSize));
        Assert.Equal("Player1, Player2, Player3", pots[0].PlayerNames);
        Assert.Equal("Player1, Player3", pots[1].PlayerNames);
        Assert.True(pots[2].ReturnAmountToPlayer);
    }

    [Fact]
    public void PrizeListPaysTheWholePoolInRoundedAmountsByPercentage()
    {
        XDecimal1[] percentages = { 50, 30, 20 };

        Assert.Equal(new XDecimal2[] { 500, 300, 200 }, PrizeMoneyUtils.CalculatePrizeList_Version3(3, 1000, percentages, 1));

        var prizes = PrizeMoneyUtils.CalculatePrizeList_Version3(3, 1235, percentages, 5);
        Assert.Equal((XDecimal2)1235, prizes.Aggregate((XDecimal2)0, (sum, p) => sum + p));
        Assert.True(prizes[0] > prizes[1] && prizes[1] > prizes[2]);
        Assert.All(prizes, p => Assert.Equal(0, (double)p % 5));
    }

    [Fact]
    public void DealCalculatorSharesThePrizesByChipsAndByIcm()
    {
        // The deal calculator page runs it on the UI thread, where its results are posted.
        var model = new DealCalcModel();
        var stacks = new List<PlayerStack>();
        Exception error = null;
        var thread = new Thread(() =>
        {
            Looper.PrepareMainLooper();
            global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "ToolsTests-" + Guid.NewGuid().ToString("N"));
            new XLibAndroid.BaseActivity().PerformCreate(null);
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try
                {
                    stacks.Add(new PlayerStack(1, "Ann", 1000));
                    stacks.Add(new PlayerStack(2, "Bob", 3000));
                    await model.Calc(stacks, new List<XDecimal2> { (XDecimal2)30, (XDecimal2)70 }, 1);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                Looper.MainLooper.Quit();
            });
            Looper.Loop();
        });
        thread.Start();
        Assert.True(thread.Join(20000));
        Assert.Null(error);

        Assert.Equal("", model.Error);
        // Sorted by stack: Bob holds 75 % of the chips. By chips each player gets the second prize
        // plus a share of the 40 between the prizes: 30 + 40 x 75 % = 60.
        Assert.Equal("Bob", stacks[0].DisplayName);
        Assert.Equal((XDecimal2)60, stacks[0].ChipChopPrize);
        Assert.Equal((XDecimal2)40, stacks[1].ChipChopPrize);
        // ICM: Bob finishes first 75 % of the time: 0.75 x 70 + 0.25 x 30 = 60.
        Assert.Equal((XDecimal2)60, stacks[0].ICMPrize);
        Assert.Equal((XDecimal2)40, stacks[1].ICMPrize);
    }
}
