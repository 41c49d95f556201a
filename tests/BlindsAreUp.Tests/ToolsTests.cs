/*
 * Runs the app's tool models and pages. The side pot, prize list and deal calculator models are
 * driven directly; the deal calculator runs on a thread made into the main looper. The player
 * database tests start the whole app through AppStartTests.RunAppLoggingErrors. They reach private
 * page methods and the current AndroidMessageBox dialog by reflection, and drive a row with raw
 * touch events. Values captured inside the app run are asserted only after it returns.
 */
using System.Reflection;
using Android.Views;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages;
using XLibAndroid.Native.Views;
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
        // Bets 50, 10 and 30: the main pot is 10 from each player (30). Side pot 1 is a further 20
        // from Player1 and Player3 (40). Player1's last 20 is uncalled, so it comes back as a
        // return.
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

        // 1000 splits into whole amounts at exactly 50/30/20 %, so rounding to 1 changes nothing.
        Assert.Equal(new XDecimal2[] { 500, 300, 200 }, PrizeMoneyUtils.CalculatePrizeList_Version3(3, 1000, percentages, 1));

        // The raw shares of 1235 (617.5, 370.5, 247) are not multiples of 5. The checks below
        // require the rounded prizes to still add up to 1235, to stay strictly descending and each
        // to be a multiple of 5.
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
        // Written on the worker thread and read only after Join has returned.
        Exception error = null;
        var thread = new Thread(() =>
        {
            // The thread becomes the main looper thread, as the app's UI thread is. The data
            // directory gets a fresh temp folder for each run.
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
                // Quitting ends Looper.Loop below. That happens only once Calc's await has
                // finished or thrown, so the thread ends and Join can return.
                Looper.MainLooper.Quit();
            });
            Looper.Loop();
        });
        thread.Start();
        // The 20-second limit makes a stalled calculation fail the test rather than hang it.
        Assert.True(thread.Join(20000));
        Assert.Null(error);

        Assert.Equal("", model.Error);
        // Sorted by stack: Bob holds 75 % of the chips. By chips each player gets the second prize
        // plus a share of the 40 between the prizes: 30 + 40 x 75 % = 60.
        Assert.Equal("Bob", stacks[0].DisplayName);
        Assert.Equal((XDecimal2)60, stacks[0].ChipChopPrize);
        // Ann holds 25 % of the chips: 30 + 40 x 25 % = 40.
        Assert.Equal((XDecimal2)40, stacks[1].ChipChopPrize);
        // ICM: Bob finishes first 75 % of the time: 0.75 x 70 + 0.25 x 30 = 60.
        Assert.Equal((XDecimal2)60, stacks[0].ICMPrize);
        // Ann finishes first 25 % of the time: 0.25 x 70 + 0.75 x 30 = 40.
        Assert.Equal((XDecimal2)40, stacks[1].ICMPrize);
    }

    [Fact]
    public void PlayerDatabaseExportWritesItsCsvUnderDocumentsAndAnImportOfACsvPutThereReplacesTheDatabase()
    {
        // The system's document picker shows the data folder's Documents: the export's CSV lands
        // there, and a user puts the file to import there.
        const BindingFlags instance = BindingFlags.NonPublic | BindingFlags.Instance;
        string exported = null;
        List<string> players = null;
        var errors = AppStartTests.RunAppLoggingErrors(async app =>
        {
            var pages = app.MainAppView.ControlsViewModel;
            app.BlindsModel.PlayerDatabase.AddNewPlayer().FirstName = "Ann";
            pages.NavigateTo(XPageViewType.ExportPlayerDatabase);
            // The page's Export... button.
            await AppStartTests.Until(() => pages.CurrentPage == XPageViewType.ExportPlayerDatabase);
            // The page's private DoExport is the method the Export... button runs.
            pages.CurrentView.GetType().GetMethod("DoExport", instance).Invoke(pages.CurrentView, null);
            var documents = Path.Combine(global::Android.App.Application.DataDirectory, "Documents");
            var file = Path.Combine(documents, "PlayersAndLeague.csv");
            // The test waits for a non-empty file, then pauses so the export can finish writing
            // before the text is read.
            await AppStartTests.Until(() => File.Exists(file) && new FileInfo(file).Length > 0);
            await Task.Delay(300);
            exported = File.ReadAllText(file);
            // The import file is the exported one with Ann renamed to Zoe, so the imported
            // database can be told apart from the old one.
            File.WriteAllText(Path.Combine(documents, "Players.csv"), exported.Replace("Ann", "Zoe"));
            pages.NavigateTo(XPageViewType.ImportPlayerDatabase);
            // The page's Import... button, then OK on its "Replace ...?" question.
            await AppStartTests.Until(() => pages.CurrentPage == XPageViewType.ImportPlayerDatabase);
            pages.CurrentView.GetType().GetMethod("DoImport", instance).Invoke(pages.CurrentView, null);
            global::Android.App.AlertDialog question = null;
            // AndroidMessageBox keeps the open dialog in a private static field; polling it waits
            // for the Replace question to appear.
            await AppStartTests.Until(() => (question = (global::Android.App.AlertDialog)typeof(AndroidMessageBox).GetField("_currentDialog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) != null);
            // -1 is Android's positive button, the dialog's OK.
            question.PerformButtonClick(-1);
            await AppStartTests.Until(() => app.BlindsModel.PlayerDatabase.Players.Any(p => p.FirstName == "Zoe"));
            await Task.Delay(300);
            players = app.BlindsModel.PlayerDatabase.Players.Select(p => p.FirstName).ToList();
        });

        Assert.Empty(errors);
        Assert.Contains("1,,Ann,", exported);
        // Only Zoe remains, so the import replaced the database instead of adding to it.
        Assert.Equal(new[] { "Zoe" }, players);
    }

    [Fact]
    public void TapOnAPlayerDatabaseRowSelectsItsPlayer()
    {
        Player tapped = null, selected = null;
        AppStartTests.RunAppLoggingErrors(async app =>
        {
            var pages = app.MainAppView.ControlsViewModel;
            app.BlindsModel.PlayerDatabase.AddNewPlayer().FirstName = "Ann";
            pages.NavigateTo(XPageViewType.PlayerDatabase);
            // The row as laid out in the window; a finger lands on the panel that fills it.
            IEnumerable<View> Tree(View v) => new[] { v }.Concat(v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Tree(g.GetChildAt(i))) : new View[0]);
            AndroidBaseView row = null;
            // Searches the window of the last running activity for the native view hosting a
            // player row.
            await AppStartTests.Until(() => (row = Tree(global::Android.App.Activity.Running.Last().Window.DecorView).OfType<AndroidBaseView>().FirstOrDefault(v => v.XView is PlayerListItem)) != null);
            tapped = ((PlayerListItem)row.XView).Player;
            var panel = ((ViewGroup)row).GetChildAt(0);
            // A Down and an Up at the same point make one tap on the row's panel.
            panel.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 10, 10));
            panel.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 10, 10));
            await AppStartTests.Until(() => ((PlayerDatabasePage)pages.CurrentView).SelectedPlayer != null);
            selected = ((PlayerDatabasePage)pages.CurrentView).SelectedPlayer;
        });

        Assert.NotNull(tapped);
        // The page's selection must be the very player object the tapped row shows.
        Assert.Same(tapped, selected);
    }
}
