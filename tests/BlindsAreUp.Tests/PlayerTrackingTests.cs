using System.Reflection;
using Android.App;
using BrameVan.BlindsAreUp;
using BrameVan.BlindsAreUp.Features.Players.Views;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.Views.Pages.PlayerTracking;
using XLib;
using XLib.Views;
using XLibAndroid.Controls;
using XLibAndroid.Native.Views;
using Xunit;

namespace BlindsAreUp.Tests;

public class PlayerTrackingTests
{
    /// <summary>
    /// Player Database tracking with bounties and seating on, four players entered with a bounty
    /// chip each. On the Tourney Players page Dan is knocked out with "Knocked Out by" Ann picked
    /// on his panel: his chip goes to Ann, and undoing the knockout gives it back.
    /// </summary>
    [Fact]
    public void KnockoutWithTheKnockerPickedOnThePanelMovesTheBountyChip()
    {
        var errors = AppStartTests.RunAppLoggingErrors(Steps);
        Assert.Empty(errors);
    }

    private static async Task Steps(RalleDexApp app)
    {
        var blinds = app.BlindsModel;
        var game = blinds.GameStatus;
        blinds.AskForPlayerTrackingMode = false;
        blinds.PlayerTrackingMode = PlayerTrackingMode.PlayerDatabase;
        game.PayCalc.ShowBounties = true;
        app.MainAppView.ControlsViewModel.NavigateToPlayerTrackingPage();
        // The tourney's saved entries and seating load once the player database is restored.
        await Task.Delay(500);
        await AppStartTests.Until(() => !game.IsLoading);
        game.Seating.SeatingOptionOn = true;
        var players = new[] { "Ann", "Bob", "Cat", "Dan" }.Select(name =>
        {
            var player = blinds.PlayerDatabase.AddNewPlayer();
            player.Nickname = name;
            return game.GetPlayerStatus(player);
        }).ToList();
        var (ann, dan) = (players[0], players[3]);
        await Task.Delay(200);

        var page = (TourneyPlayersPage)app.MainAppView.ControlsViewModel.CurrentView;
        var pageModel = app.MainAppView.ControlsViewModel.TourneyPlayersPageModel;
        var panel = pageModel.TourneyPlayerViewModel;
        var list = (PlayerEntryListView)page.ChildViewWithType(typeof(PlayerEntryListView), true);
        var panelView = page.ChildViewWithType(typeof(TourneyPlayerView), true);
        TourneyPlayerViewRowData Row(PlayerTrackingType type) => panel.AllRowData.First(r => r.TrackingType == type);
        async Task ActionButton(PlayerStatus player)
        {
            Assert.True(await pageModel.OnActionButtonClicked([player]));
            list.SelectedPlayerEntry = player.LatestEntry;
        }
        void Click(XView view) => view.Notify(new XViewUIEventArgs(view, XViewUIEventType.Click, XMouseButton.Left, default));
        string Shown(string text)
        {
            var view = panelView.ChildViewWithText(text, true);
            for (var v = view; v != null && v != panelView; v = v.Parent)
                if (!v.Visible)
                    return null;
            return view?.Text;
        }

        foreach (var player in players)
        {
            list.SelectedPlayerEntry = player.LatestEntry;
            Row(PlayerTrackingType.Player).AddOptionChecked = true;
            Row(PlayerTrackingType.Bounty).AddOptionChecked = true;
            await ActionButton(player);
        }

        // Dan's panel: tick the knockout and pick Ann in the "Knocked Out by" dialog.
        // The Bounty box stays ticked from the last entry; untick it, as the user would.
        list.SelectedPlayerEntry = dan.LatestEntry;
        Row(PlayerTrackingType.Bounty).AddOptionChecked = false;
        Row(PlayerTrackingType.Knockout).AddOptionChecked = true;
        var knockedOutBy = panelView.ChildViewWithType(typeof(KnockedOutBySelectionView), true);
        Click(knockedOutBy.ChildViewWithText("Select..."));
        AlertDialog dialog = null;
        await AppStartTests.Until(() => (dialog = (AlertDialog)typeof(AndroidMessageBox).GetField("_currentDialog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) != null);
        var dialogView = ((XViewHostControl)dialog.View).XView;
        var names = (XListView)dialogView.ChildViewWithType(typeof(XListView), true);
        names.SelectedItem = names.ChildViews.OfType<PlayerNameView>().Single(v => v.PlayerObject == ann.Player);
        Click(dialogView.ChildViewWithText(XDialogBoxWithCustomOkButton.ForceUppercaseButtonText ? "SELECT" : "Select", true));
        await AppStartTests.Until(() => knockedOutBy.ChildViewWithText(ann.Player.DisplayName) != null);

        Assert.Equal(ann.Player.DisplayName, knockedOutBy.ChildViewWithText(ann.Player.DisplayName)?.Text);
        Assert.Equal("Dan gives Bounty Chip to Ann", Shown("Dan gives Bounty Chip to Ann"));
        await ActionButton(dan);
        Assert.Equal((2, 0), (ann.BountyChipCount, dan.BountyChipCount));
        Assert.Same(ann.Player, dan.LatestEntry.KnockedOutByPlayer);

        // Undoing the knockout returns the chip.
        panel.ShowUndoOptionsChecked = true;
        Row(PlayerTrackingType.Knockout).UndoOptionChecked = true;
        Assert.Equal("Ann returns Bounty Chip to Dan", Shown("Ann returns Bounty Chip to Dan"));
        await ActionButton(dan);
        Assert.Equal((1, 1), (ann.BountyChipCount, dan.BountyChipCount));

        // With seating on, Ann's panel shows her seat, once seating has given her one.
        await AppStartTests.Until(() => ann.Seat.IsSeat);
        list.SelectedPlayerEntry = ann.LatestEntry;
        Assert.True(ann.Seat.IsSeat);
        Assert.Equal($"Seat: {ann.Seat}", Shown($"Seat: {ann.Seat}"));
    }

    /// <summary>
    /// Tourney Players page, Player Database tracking with rebuys: Ann enters, then a knockout
    /// is taken with an add-on (her add-on comes first), or, where rebuys add knockouts, her
    /// rebuy (the knockout the rebuy forces comes first). Both actions are done.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void KnockoutTakenWithAnAddOnOrRebuyDoesBoth(bool rebuysAddKnockouts)
    {
        var errors = AppStartTests.RunAppLoggingErrors(async app =>
        {
            var blinds = app.BlindsModel;
            var game = blinds.GameStatus;
            blinds.AskForPlayerTrackingMode = false;
            blinds.PlayerTrackingMode = PlayerTrackingMode.PlayerDatabase;
            game.StackSizes.RebuysAvailable = true;
            game.StackSizes.AddOnsAvailable = true;
            game.PayCalc.RebuysAddKnockouts = rebuysAddKnockouts;
            app.MainAppView.ControlsViewModel.NavigateToPlayerTrackingPage();
            await Task.Delay(500);
            await AppStartTests.Until(() => !game.IsLoading);
            var ann = game.GetPlayerStatus(blinds.PlayerDatabase.AddNewPlayer());
            await Task.Delay(200);
            var page = (TourneyPlayersPage)app.MainAppView.ControlsViewModel.CurrentView;
            var pageModel = app.MainAppView.ControlsViewModel.TourneyPlayersPageModel;
            var list = (PlayerEntryListView)page.ChildViewWithType(typeof(PlayerEntryListView), true);
            TourneyPlayerViewRowData Row(PlayerTrackingType type) => pageModel.TourneyPlayerViewModel.AllRowData.First(r => r.TrackingType == type);
            list.SelectedPlayerEntry = ann.LatestEntry;
            Row(PlayerTrackingType.Player).AddOptionChecked = true;
            Assert.True(await pageModel.OnActionButtonClicked([ann]));

            list.SelectedPlayerEntry = ann.LatestEntry;
            Row(rebuysAddKnockouts ? PlayerTrackingType.Rebuy : PlayerTrackingType.AddOn).AddOptionChecked = true;
            Row(PlayerTrackingType.Knockout).AddOptionChecked = true;
            Assert.True(await pageModel.OnActionButtonClicked([ann]));
            Assert.Equal((1, rebuysAddKnockouts ? 1 : 0, rebuysAddKnockouts ? 0 : 1), (ann.KnockoutCount, ann.RebuyCount, ann.AddOnCount));
            Assert.Equal(rebuysAddKnockouts, ann.IsInTournament);
        });
        Assert.Empty(errors);
    }
}
