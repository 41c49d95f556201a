using System.Drawing;
using System.Reflection;
using Android.Media;
using BrameVan.BlindsAreUp;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages;
using XLib;
using XLib.Views;
using XLibAndroid.Native;
using Xunit;
using static BlindsAreUp.Tests.AppStartTests;

namespace BlindsAreUp.Tests;

/// <summary>
/// The Run Tourney and Set Up Tourney pages' jobs, used as the app's pages use them.
/// </summary>
public class SetUpTourneyTests
{
    static IEnumerable<XView> Views(XView view) =>
        new[] { view }.Concat(view.HasChildViews ? view.ChildViews.SelectMany(Views) : []);

    static void Tap(XView view) => view.Notify(new XViewUIEventArgs(view, XViewUIEventType.Click, XMouseButton.Left, Point.Empty));

    [Fact]
    public void AlarmAtALevelsEndPlaysTheNamedSoundsFile()
    {
        string played = null;
        int step = 0;
        var errors = RunAppLoggingErrors(app =>
        {
            var blinds = app.BlindsModel;
            if (step++ == 0)
            {
                blinds.EndOfLevelAlarmEnabled = true;
                blinds.EndOfLevelAlarmSoundName = "Tannoy";
                // A one-second first level, then the clock's start button.
                blinds.UpdateBlindLevelLength(1, true, 1 / 60f);
                blinds.UserResetLevel();
                blinds.UserStartPause();
                return 2500;
            }
            var player = typeof(AndroidPlatform).GetField("_player", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(XPlatform.Native) as MediaPlayer;
            played = player?.DataSource?.Path;
            return -1;
        });
        Assert.Empty(errors);
        Assert.EndsWith(Path.Combine("XResources", "Sounds", "tannoy.wav"), played);
    }

    [Fact]
    public void PlusPlayerCountsEntriesInNumbersOnlyMode()
    {
        int entries = -1, tileValue = -1;
        var errors = RunAppLoggingErrors(app =>
        {
            var blinds = app.BlindsModel;
            blinds.PlayerTrackingMode = PlayerTrackingMode.NumbersOnly;
            blinds.AskForPlayerTrackingMode = false;
            var tile = ((RunTourneyPage)app.MainAppView.ControlsViewModel.CurrentView).TourneyControlPanel.TilePlayers;
            tile.OnAddClicked();
            tile.OnAddClicked();
            entries = blinds.PayoutCalculatorModel.TotalEntries;
            tileValue = tile.CurrentValue;
            return -1;
        });

        Assert.Empty(errors);
        Assert.Equal((2, 2), (entries, tileValue));
    }

    [Fact]
    public void RunTourneyShowsTheScheduleNameAndReLaysItsTilesOnTheUIThread()
    {
        int step = 0;
        string title = null, name = null;
        var errors = RunAppLoggingErrors(app =>
        {
            if (step++ == 0)
            {
                title = app.MainAppView.ControlsViewModel.BlindsDisplayViewModel.TourneyTitleText;
                name = app.BlindsModel.BlindSchedule.Name;
                // A bounties tile joins the Run Tourney tiles.
                app.BlindsModel.PayoutCalculatorModel.ShowBounties = true;
                return 300;
            }
            return -1;
        });

        Assert.Equal(name, title);
        Assert.Empty(errors);
    }

    [Fact]
    public void PresetsApplySetsItsPercentages()
    {
        int step = 0;
        XDecimal<DecimalParams1>[] preset = null, applied = null;
        string[] labels = null;
        string heading = null;
        var errors = RunAppLoggingErrors(app =>
        {
            var pages = app.MainAppView.ControlsViewModel;
            switch (step++)
            {
                case 0:
                    pages.NavigateTo(XPageViewType.MoneyAndPrizes);
                    return 1000;
                case 1:
                    // The prize count changes the presets shown.
                    app.BlindsModel.PayoutCalculatorModel.UserChangesPrizeCountTo(4);
                    return 500;
            }
            var views = Views((XView)pages.CurrentView).ToList();
            labels = views.OfType<XTextView>().Where(v => v.Visible).Select(v => v.Text).Where(t => t.StartsWith("[")).ToArray();
            heading = views.OfType<XExpandablePanelView>().First(p => p.Text == "Prizes").SummaryText;
            var apply = views.OfType<XCustomButton>().First(b => b.Text == "Apply" && b.Visible && b.Enabled);
            preset = apply.GetProperty<XDecimal<DecimalParams1>[]>("Percentages");
            Tap(apply);
            applied = app.BlindsModel.PayoutCalculatorModel.Percentages;
            return -1;
        });

        Assert.Empty(errors);
        Assert.Empty(labels);
        // The Prizes heading sums up the 4 prizes' shares.
        Assert.Equal(4, heading.Split(' ').Length);
        Assert.Equal(4, preset.Length);
        Assert.Equal(preset, applied);
    }

    [Fact]
    public void LoadedTourneyKeepsItsDescription()
    {
        int step = 0;
        string description = null, shown = null;
        RunApp(app =>
        {
            var blinds = app.BlindsModel;
            switch (step++)
            {
                case 0:
                    blinds.BlindSchedule.Name = "Before";
                    blinds.BlindSchedule.Description = "Old description";
                    app.MainAppView.ControlsViewModel.NavigateTo(XPageViewType.EditTourneyInfo);
                    return 300;
                case 1:
                    // A saved tourney, loaded as the Load Tournament Settings page does.
                    var saved = XBlindSchedule.NewEmptySchedule();
                    saved.CopyAllFrom(blinds.BlindSchedule);
                    saved.Name = "Friday Game";
                    saved.Description = "Deep stacks";
                    var path = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "FridayGame.txt");
                    File.WriteAllText(path, ScheduleOps.ScheduleToText(saved));
                    var loaded = ScheduleOps.ScheduleFromText(path, XCsvFile.Load(path, false).Lines, e => { });
                    ScheduleOps.LoadSettings(loaded, blinds, new SettingsSelection(null));
                    return 300;
            }
            description = blinds.BlindSchedule.Description;
            shown = string.Join("|", Views((XView)app.MainAppView.ControlsViewModel.CurrentView).OfType<XTextEditView>().Select(v => v.Text));
            return -1;
        });

        Assert.Equal("Deep stacks", description);
        Assert.Equal("Friday Game|Deep stacks", shown);
    }

    [Fact]
    public void ChipStacksComputesTheStackFromTheChipSet()
    {
        int step = 0, total = 0, chipsUsed = 0;
        var errors = RunAppLoggingErrors(app =>
        {
            switch (step++)
            {
                case 0:
                    app.MainAppView.ControlsViewModel.NavigateTo(XPageViewType.ChipStacks);
                    return 500;
                case 1:
                    // As the calculator's Starting Stack box sets it.
                    app.BlindsModel.StartingStackCalculatorModel.StartingStackSize = 7500;
                    return 800;
            }
            // Each chip of the set shows its count below it.
            var view = Views((XView)app.MainAppView.ControlsViewModel.CurrentView).OfType<XChipsCountsView>().First();
            for (int col = 0; col < view.ColumnCount; col++)
            {
                var text = ((XTextView)view.GetCellView(1, col)).Text;
                if (!text.StartsWith("x ")) continue;
                chipsUsed++;
                total += ((XChipImage)view.GetCellView(0, col)).Chip.ChipValue * int.Parse(text.Substring(2));
            }
            return -1;
        });

        Assert.Empty(errors);
        Assert.True(chipsUsed > 1);
        Assert.Equal(7500, total);
    }
}
