/*
 * Drives the running app the way its pages do, through RunApp and RunAppLoggingErrors from
 * AppStartTests, then asserts on what it captured. Each callback copies the values it needs into
 * locals, and the assertions check those locals after the app run returns, usually together with
 * the list of logged errors. Async callbacks poll with Until for work that lands on the UI thread
 * later, such as layouts, dialogs and generated schedules. Views flattens a page's view tree so a
 * test can find controls by type or text, and Tap clicks one directly. The chip list and chip
 * calculator value tests build their models without starting the app.
 */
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
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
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
    /// <summary>
    /// Walks the tree pre-order: the view itself, then each child's whole subtree, recursively. For
    /// a page holding a panel that holds a button, the order is page, panel, button. A view whose
    /// HasChildViews is false contributes only itself.
    /// </summary>
    static IEnumerable<XView> Views(XView view) =>
        new[] { view }.Concat(view.HasChildViews ? view.ChildViews.SelectMany(Views) : []);

    /// <summary>
    /// Raises a left Click at Point.Empty straight on the view's Notify, so the view handles it as
    /// a tap without any native control taking part.
    /// </summary>
    static void Tap(XView view) => view.Notify(new XViewUIEventArgs(view, XViewUIEventType.Click, XMouseButton.Left, Point.Empty));

    [Fact]
    public void AlarmAtALevelsEndPlaysTheNamedSoundsFile()
    {
        string played = null;
        var errors = RunAppLoggingErrors(async app =>
        {
            var blinds = app.BlindsModel;
            blinds.EndOfLevelAlarmEnabled = true;
            blinds.EndOfLevelAlarmSoundName = "Tannoy";
            // A one-second first level, then the clock's start button.
            blinds.UpdateBlindLevelLength(1, true, 1 / 60f);
            blinds.UserResetLevel();
            blinds.UserStartPause();
            // The sound is checked through AndroidPlatform's private _player field, read by
            // reflection on XPlatform.Native.
            var player = typeof(AndroidPlatform).GetField("_player", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each poll stores the current data source path; it stays null until a MediaPlayer
            // exists and has a source, which ends the wait.
            await Until(() => (played = (player.GetValue(XPlatform.Native) as MediaPlayer)?.DataSource?.Path) != null);
        });
        Assert.Empty(errors);
        // The expected file name is the lowercase form of the sound name "Tannoy", under
        // XResources/Sounds.
        Assert.EndsWith(Path.Combine("XResources", "Sounds", "tannoy.wav"), played);
    }

    [Fact]
    public void PlusPlayerCountsEntriesInNumbersOnlyMode()
    {
        int entries = -1, tileValue = -1;
        var errors = RunAppLoggingErrors(app =>
        {
            var blinds = app.BlindsModel;
            // Both settings are set before the clicks, so each add below is counted in NumbersOnly
            // mode.
            blinds.PlayerTrackingMode = PlayerTrackingMode.NumbersOnly;
            blinds.AskForPlayerTrackingMode = false;
            // The cast expects the app to start on the Run Tourney page and throws if another page
            // is current.
            var tile = ((RunTourneyPage)app.MainAppView.ControlsViewModel.CurrentView).TourneyControlPanel.TilePlayers;
            tile.OnAddClicked();
            tile.OnAddClicked();
            // Two adds give 2 both in the payout model's entries and on the tile, so (2, 2) shows
            // that the two stay in step.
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
        string title = null, name = null;
        var errors = RunAppLoggingErrors(async app =>
        {
            // The title shown on the clock is compared with the schedule's own name after the run.
            title = app.MainAppView.ControlsViewModel.BlindsDisplayViewModel.TourneyTitleText;
            name = app.BlindsModel.BlindSchedule.Name;
            // A bounties tile joins the Run Tourney tiles, which are laid out again shortly after.
            app.BlindsModel.PayoutCalculatorModel.ShowBounties = true;
            // This leaves time for the tiles to be laid out again, so any error from that layout
            // appears in the errors list.
            await Task.Delay(500);
        });

        Assert.Equal(name, title);
        Assert.Empty(errors);
    }

    [Fact]
    public void PresetsApplySetsItsPercentages()
    {
        XDecimal<DecimalParams1>[] preset = null, applied = null;
        string[] labels = null;
        string heading = null;
        var errors = RunAppLoggingErrors(async app =>
        {
            var pages = app.MainAppView.ControlsViewModel;
            pages.NavigateTo(XPageViewType.MoneyAndPrizes);
            XCustomButton apply = null;
            // Waits until the Money & Prizes page has built a visible, enabled Apply button.
            await Until(() => (apply = Views((XView)pages.CurrentView).OfType<XCustomButton>().FirstOrDefault(b => b.Text == "Apply" && b.Visible && b.Enabled)) != null);
            // The prize count changes the presets shown, and the Prizes heading sums up the shares.
            app.BlindsModel.PayoutCalculatorModel.UserChangesPrizeCountTo(4);
            // The view list is taken once, after the prize count change; the labels below are read
            // from this snapshot.
            var views = Views((XView)pages.CurrentView).ToList();
            var prizes = views.OfType<XExpandablePanelView>().First(p => p.Text == "Prizes");
            // The preset's Percentages are read by property name, and the wait lasts until both
            // the preset and the heading's space-separated parts number 4, matching the new prize
            // count.
            await Until(() => apply.GetProperty<XDecimal<DecimalParams1>[]>("Percentages")?.Length == 4 && prizes.SummaryText.Split(' ').Length == 4);
            // Collects the visible texts that start with "["; the assertions expect there to be
            // none.
            labels = views.OfType<XTextView>().Where(v => v.Visible).Select(v => v.Text).Where(t => t.StartsWith("[")).ToArray();
            heading = prizes.SummaryText;
            preset = apply.GetProperty<XDecimal<DecimalParams1>[]>("Percentages");
            // Tapping Apply copies the preset into the payout model, so the array read afterward
            // must equal the preset read before the tap.
            Tap(apply);
            applied = app.BlindsModel.PayoutCalculatorModel.Percentages;
        });

        Assert.Empty(errors);
        Assert.Empty(labels);
        Assert.Equal(4, heading.Split(' ').Length);
        Assert.Equal(4, preset.Length);
        Assert.Equal(preset, applied);
    }

    [Fact]
    public void LoadedTourneyKeepsItsDescription()
    {
        string description = null, shown = null;
        // Only the description is checked here; the logged errors are not asserted.
        RunAppLoggingErrors(async app =>
        {
            var blinds = app.BlindsModel;
            var pages = app.MainAppView.ControlsViewModel;
            blinds.BlindSchedule.Name = "Before";
            blinds.BlindSchedule.Description = "Old description";
            pages.NavigateTo(XPageViewType.EditTourneyInfo);
            // Joins the texts of all text edit boxes with "|" in tree order, so the expected value
            // holds the name first and the description second.
            string Shown() => string.Join("|", Views((XView)pages.CurrentView).OfType<XTextEditView>().Select(v => v.Text));
            await Until(() => Shown() == "Before|Old description");
            // A saved tourney, loaded as the Load Tournament Settings page does.
            var saved = XBlindSchedule.NewEmptySchedule();
            // Copying the whole current schedule gives the saved file every other setting
            // unchanged, so only the name and description differ.
            saved.CopyAllFrom(blinds.BlindSchedule);
            saved.Name = "Friday Game";
            saved.Description = "Deep stacks";
            var path = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "FridayGame.txt");
            // The schedule is written as text to private storage and read back through XCsvFile
            // and ScheduleFromText; the error callback ignores parse errors.
            File.WriteAllText(path, ScheduleOps.ScheduleToText(saved));
            var loaded = ScheduleOps.ScheduleFromText(path, XCsvFile.Load(path, false).Lines, e => { });
            ScheduleOps.LoadSettings(loaded, blinds, new SettingsSelection(null));
            await Until(() => Shown().StartsWith("Friday Game"));
            // The extra delay gives later updates from the load time to land, so the description
            // that is read afterward is the one that lasted.
            await Task.Delay(300);
            description = blinds.BlindSchedule.Description;
            shown = Shown();
        });

        Assert.Equal("Deep stacks", description);
        Assert.Equal("Friday Game|Deep stacks", shown);
    }

    [Fact]
    public void ChipStacksComputesTheStackFromTheChipSet()
    {
        int total = 0, chipsUsed = 0;
        var errors = RunAppLoggingErrors(async app =>
        {
            app.MainAppView.ControlsViewModel.NavigateTo(XPageViewType.ChipStacks);
            XChipsCountsView view = null;
            // Waits until the Chip Stacks page shows its chip counts grid.
            await Until(() => (view = Views((XView)app.MainAppView.ControlsViewModel.CurrentView).OfType<XChipsCountsView>().FirstOrDefault()) != null);
            // As the calculator's Starting Stack box sets it; each chip of the set shows its count
            // below it.
            app.BlindsModel.StartingStackCalculatorModel.StartingStackSize = 7500;
            // Each poll recomputes the sum from zero, so partial layouts from earlier polls do not
            // add up.
            await Until(() =>
            {
                (total, chipsUsed) = (0, 0);
                for (int col = 0; col < view.ColumnCount; col++)
                {
                    // Row 1 holds each chip's count as "x N"; columns without that prefix are
                    // skipped and not counted as used chips.
                    var text = (view.GetCellView(1, col) as XTextView)?.Text ?? "";
                    if (!text.StartsWith("x ")) continue;
                    chipsUsed++;
                    // Row 0 holds the chip image, and the chip's value times N is added. A 25 chip
                    // shown as "x 100" adds 2500.
                    total += ((XChipImage)view.GetCellView(0, col)).Chip.ChipValue * int.Parse(text.Substring(2));
                }
                return total == 7500;
            });
        });

        Assert.Empty(errors);
        // More than one chip kind must be used, so one large chip alone cannot satisfy the check.
        Assert.True(chipsUsed > 1);
        Assert.Equal(7500, total);
    }

    [Fact]
    public void FirstStartGivesTheChipCalculatorTheChipSet()
    {
        int[] values = null;
        var errors = RunAppLoggingErrors(app =>
        {
            // Read right after startup, before any page has touched the chip calculator.
            values = app.BlindsModel.BlindSchedule.ChipCalc.StartingStackChipValues.ToArray();
            return -1;
        });

        Assert.Empty(errors);
        Assert.Contains(values, v => v > 0);
    }

    // ---- Chip list (XChipList) ----

    [Fact]
    public void ChipAddedBeforeTheEndIsAnnouncedBeforeItIsMoved()
    {
        var chips = new BrameVan.BlindsAreUp.Models.Chips.XChipList();
        chips.AddDefaultChips(5, 10);
        var events = new List<System.Collections.Specialized.NotifyCollectionChangedEventArgs>();
        // The handler is attached after the first chips are added, so only events from the later
        // add are recorded.
        chips.CollectionChanged += (s, e) => events.Add(e);
        // A view bound to the list replays each change at its index, as an ObservableCollection's
        // subscriber does.
        var bound = chips.ToList();
        // The list is copied above, before this add, so the replay starts from the old contents.
        chips.AddDefaultChips(1);
        foreach (var e in events)
        {
            // Takes the changed chip from NewItems, or from OldItems when there are none.
            var item = (BrameVan.BlindsAreUp.Models.Chips.XChip)(e.NewItems ?? e.OldItems)[0];
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                bound.Insert(e.NewStartingIndex, item);
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move && e.OldStartingIndex < bound.Count)
            {
                bound.RemoveAt(e.OldStartingIndex);
                bound.Insert(e.NewStartingIndex, item);
            }
        }

        // The first event must be the Add, and replaying all events in order must reproduce the
        // list exactly.
        Assert.Equal(System.Collections.Specialized.NotifyCollectionChangedAction.Add, events[0].Action);
        Assert.Equal(chips.ToList(), bound);
    }

    // ---- Run Tourney clock reset, schedule file import, chip calculator values ----

    [Fact]
    public void ResetLevelKeepsTheTournamentStartedAndItsStartTime()
    {
        DateTime firstStart = default, afterRestart = default;
        bool startedAfterReset = false, startedAfterTournamentReset = true;
        var errors = RunAppLoggingErrors(async app =>
        {
            var blinds = app.BlindsModel;
            blinds.UserStartPause();
            // The start time is taken from the first start, and later compared with the time after
            // the restart.
            firstStart = blinds.TournamentStartUtc;
            // The pause ensures that a restart which reset the start time would produce a
            // different time.
            await Task.Delay(100);
            // The Reset box's "Reset Level" on a running clock, then the start button again.
            blinds.UserResetLevel();
            // Read between the level reset and the next start.
            startedAfterReset = blinds.TournamentStarted;
            blinds.UserStartPause();
            afterRestart = blinds.TournamentStartUtc;
            // "Reset Tournament" still resets it.
            blinds.UserResetTournament();
            // Read after a full tournament reset, which the assertions expect to clear the started
            // flag.
            startedAfterTournamentReset = blinds.TournamentStarted;
        });

        Assert.Empty(errors);
        Assert.True(startedAfterReset);
        Assert.Equal(firstStart, afterRestart);
        Assert.False(startedAfterTournamentReset);
    }

    [Fact]
    public void ImportedOlderFileAppliesItsLegacySidebarFlags()
    {
        string summary = null;
        (string, string) positions = default;
        var errors = RunAppLoggingErrors(app =>
        {
            var blinds = app.BlindsModel;
            // An older app's schedule file: only the show/hide flags, no sidebar positions.
            var path = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "OldSidebars.txt");
            // The file has only ShowChipSet False and ShowHandRankings True, with no position
            // lines.
            File.WriteAllText(path, "Name,\"Old Game\"\r\nDescription,\"\"\r\nShowChipSet,False\r\nShowHandRankings,True\r\n");
            var loaded = ScheduleOps.ScheduleFromText(path, XCsvFile.Load(path, false).Lines, e => { });
            // The summary comes from the loaded schedule's settings, before they are applied to
            // the model.
            summary = loaded.ModelSettings.DisplaySettingsSummary();
            // The flags are applied through the import selection, and the sidebar positions are
            // then read back from the model.
            ScheduleOps.LoadSettings(loaded, blinds, new SettingsSelectionImport(blinds));
            positions = (blinds.SidebarModel.ChipSetPosition.ToString(), blinds.SidebarModel.HandRankingsPosition.ToString());
            return -1;
        });

        Assert.Empty(errors);
        Assert.Contains("Chip Set Sidebar: None", summary);
        Assert.Contains("Poker Hand Rankings Sidebar: Right", summary);
        Assert.Equal(("None", "Right"), positions);
    }

    [Fact]
    public void PlainChipCalcValuesTakeTheManualStackInACopy()
    {
        // A manual starting stack (automatic calculation off) copied into a plain values object.
        var source = new XStartingStackCalculatorValues { AutoCalcStartingStack = false };
        // Only index 0 is set, but the assertions compare the whole value and count arrays.
        source.StartingStackChipValues[0] = 25;
        source.StartingStackChipCounts[0] = 8;
        var copy = new XStartingStackCalculatorValues();
        copy.CopyChipCalcValuesFrom(source);

        Assert.False(copy.AutoCalcStartingStack);
        Assert.Equal(source.StartingStackChipValues, copy.StartingStackChipValues);
        Assert.Equal(source.StartingStackChipCounts, copy.StartingStackChipCounts);
    }

    [Fact]
    public void GeneratorRefusingAStackBelowTheSmallestChipLeavesThePageReadyForTheNextRun()
    {
        string refusal = null;
        bool savableAfterRefusal = true, savableAfterFix = false;
        var errors = RunAppLoggingErrors(async app =>
        {
            var pages = app.MainAppView.ControlsViewModel;
            pages.NavigateTo(XPageViewType.ScheduleGenerator);
            // Finds the first visible view in the page tree whose text matches exactly.
            XView Find(string text) => Views((XView)pages.CurrentView).FirstOrDefault(v => v.Text == text && v.Visible);
            // Waits until Save & Edit is enabled, so the page's first generation has finished
            // before the test changes anything.
            await Until(() => Find("Save & Edit")?.Enabled == true);
            var list = Views((XView)pages.CurrentView).OfType<XBlindListView>().First();
            // The user overrides the stack with 0 and generates: the generator gives no schedule.
            ((XCheckboxView)Find("Override stack size")).Checked = true;
            // The first integer up-down in the tree is taken to be the stack box, and its value is
            // kept so it can be put back.
            var stack = Views((XView)pages.CurrentView).OfType<XNumericUpDownInt>().First();
            var tourneyStack = stack.Value;
            stack.Value = 0;
            Tap(Find("Generate"));
            // Waits until the list no longer shows its "\nWorking..." message; the message that
            // replaces it holds the refusal.
            await Until(() => list.EmptyListMessage != "\nWorking...");
            refusal = list.EmptyListMessage;
            savableAfterRefusal = Find("Save & Edit").Enabled;
            // Putting the stack back and generating again gives a schedule that can be saved.
            stack.Value = tourneyStack;
            Tap(Find("Generate"));
            // Waits until the second run, with the stack put back, has enabled saving again.
            await Until(() => Find("Save & Edit").Enabled);
            savableAfterFix = Find("Save & Edit").Enabled;
        });

        Assert.Empty(errors);
        Assert.Contains("Smallest Chip", refusal);
        Assert.False(savableAfterRefusal);
        Assert.True(savableAfterFix);
    }
}
