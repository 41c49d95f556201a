using System.Net;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.TourneyClient;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib.Net;
using Xunit;

namespace BlindsAreUp.Tests;

public class LeagueTests
{
    static GameHistoryData GameWithTwelveEntriesAtTwenty()
    {
        var game = new GameHistoryData();
        game.ReadGameData(new List<List<string>>
        {
            new() { "BuyinAmount", "20" },
            new() { "EntryCount", "12" },
            new() { "PrizePool", "240" },
        }, new List<Player>());
        return game;
    }

    [Fact]
    public void GameHistoryReadsPrizesFromTheTenthOn()
    {
        var rows = new List<List<string>> { new() { "PrizePool", "550" } };
        for (int place = 1; place <= 10; place++)
            rows.Add(new() { $"Prize{place}", $"{(11 - place) * 10}" });
        var game = new GameHistoryData();
        game.ReadGameData(rows, new List<Player>());

        Assert.Empty(game.Errors);
        Assert.Equal(10, game.PrizeList.Count);
        Assert.Equal(10d, (double)game.GetPrizeForPosition(10));
    }

    [Fact]
    public void PointsFormulaAwardsPointsFromGameValues()
    {
        var game = GameWithTwelveEntriesAtTwenty();
        var points = new PointsSystemData(null!)
        {
            PointsSystemType = PointsSystemType.PointsFormula,
            // te = 20 * 12; e is the player's entry count (0 here), not Euler's number.
            PointsFormula = "if(f <= 3, te / (f + 1), 0) + e",
        };

        Assert.Equal(120f, points.GetPoints(game, 1));
        Assert.Equal(80f, points.GetPoints(game, 2));
        Assert.Equal(60f, points.GetPoints(game, 3));
        Assert.Equal(0f, points.GetPoints(game, 4));

        // ROUND is the app's MyRoundFunction (halves away from zero), then the season's decimal
        // places apply: 12 / 24 * 5 = 2.5 -> 3, and 240 / 7 = 34.2857... -> 34.3.
        points.PointsFormula = "round(ne / 24 * 5, 0) + tz / 7";
        points.PointsDecimalPlaces = 1;
        Assert.Equal(37.3f, points.GetPoints(game, 1));
    }

    [Fact]
    public void PointsFormulaCheckListsVariablesAndReportsMistakes()
    {
        var points = new PointsSystemData(null!);
        var messages = new List<string>();
        var args = new List<string>();

        Assert.True(points.CheckPointsFormula("max(110 - f * 10, 0) + k * 5", messages, args));
        Assert.Empty(messages);
        Assert.Equal(new[] { "f", "k" }, args);

        Assert.False(points.CheckPointsFormula("110 - (f * 10", messages));
        Assert.NotEmpty(messages);

        Assert.False(points.CheckPointsFormula("nosuchfunction(f)", messages));
        Assert.NotEmpty(messages);
    }

    [Fact]
    public async Task TourneyServerRemoteControlAnswersClientOverLoopback()
    {
        // The app's tourney web server on ServerConnection's port (8080), reached only on 127.0.0.1.
        XNetSettings.LocalAddress = IPAddress.Loopback;
        var webServer = new TourneyWebServer(null!);
        webServer.Start();
        try
        {
            for (int i = 0; i < 100 && !webServer.IsRunning; i++)
                await Task.Delay(20);
            Assert.True(webServer.IsRunning);
            Assert.Equal("http://127.0.0.1:8080", TourneyWebServer.GetServerAddress());

            // The remote control's connect handshake: the server hands the client a session key
            // encrypted with the client's public key.
            var server = new ServerConnection(IPAddress.Loopback) { CanConnect = true };
            bool connected = await server.Connect(TourneyServerConnectionType.RemoteControl);

            Assert.True(connected, server.ErrorString);
            Assert.Equal(32, server.SessionKey.Length);
        }
        finally
        {
            webServer.Stop();
        }
    }

    /// <summary>
    /// Starts the app, adds a game on the League page (Add Game Results), adds Alice, Bob and
    /// Carol to it in the game's editor, then runs <paramref name="steps"/> on the UI thread.
    /// </summary>
    static void WithLeagueGameOfThree(Func<XPagesViewModel, EditGameResultsPageModel, Task> steps)
    {
        AppStartTests.RunAppLoggingErrors(app => Run(app.MainAppView.ControlsViewModel));

        async Task Run(XPagesViewModel pages)
        {
            await pages.LeagueManager.WaitForInitialiseToFinishAsync();
            await pages.LeaguePageModel.OnAddBlankGameAsync();
            var edit = pages.EditGameResultsPageModel;
            // The editor starts on the game posted to the UI thread.
            await AppStartTests.Until(() => edit.GameData != null);
            await edit.PlayerDatabase.WaitForLoadToFinishAsync();
            foreach (var name in new[] { "Alice", "Bob", "Carol" })
            {
                // Add Entry picks a player of the player database.
                var player = edit.PlayerDatabase.AddNewPlayer();
                player.Nickname = name;
                await edit.AddPlayerEntryAsync(player);
            }
            await AppStartTests.Until(() => edit.EditPlayerEntries.Count == 3);
            await steps(pages, edit);
        }
    }

    [Fact]
    public void DeletedEntryLeavesTheGameResultsAndTheStandings()
    {
        string[] entries = null, standings = null;
        WithLeagueGameOfThree(async (pages, edit) =>
        {
            // The season's standings with a result in this game.
            string[] Standings() => pages.LeaguePageModel.LeagueStandings.Where(s => s.GameResults.ContainsKey(edit.GameData)).Select(s => s.PlayerName).Order().ToArray();
            await AppStartTests.Until(() => Standings().Length == 3);
            // Delete Entry, then OK.
            await edit.DeletePlayerEntryAsync(edit.EditPlayerEntries.Single(e => e.DisplayName == "Carol"));
            await AppStartTests.Until(() => Standings().Length == 2);
            entries = edit.GameData.PlayerEntries.Select(e => e.DisplayName).Order().ToArray();
            standings = Standings();
        });

        Assert.Equal(new[] { "Alice", "Bob" }, entries);
        Assert.Equal(new[] { "Alice", "Bob" }, standings);
    }

    [Fact]
    public void GameReportsEarlyBirdsRowCountsEarlyBirds()
    {
        Dictionary<string, string> rows = null;
        WithLeagueGameOfThree(async (pages, edit) =>
        {
            // One entry's "Got Early Bird Chips" box, then the game's report from the League page.
            edit.SelectedPlayerEntry = edit.EditPlayerEntries[0];
            edit.PlayerResultsViewModel.SetProperty("EarlyBird", true);
            pages.LeaguePageModel.OnSelectGame(edit.GameData);
            var data = await pages.LeaguePageModel.StatsReport.GetData(pages.LeaguePageModel.StatsReportConfig);
            rows = Enumerable.Range(0, data.Grid.RowCount).ToDictionary(r => data.Grid[r, 0] ?? $"#{r}", r => data.Grid[r, 1]);
        });

        Assert.Equal("3", rows["Entries + re-entries"]);
        Assert.Equal("1", rows["Early birds"]);
    }
}
