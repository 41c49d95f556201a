/*
 * Checks XLib building blocks: XCollection enumeration across threads, XDelayedTask flushing,
 * XDecimal rounding and parsing, the XServices registry, culture-proof date text and XListView
 * clicks. The XDelayedTask and XListView tests run inside the app through RunApp, while the rest
 * use the types directly. The assembly attribute makes every test in the assembly run one at a
 * time.
 */
using XLib;
using XLib.Services;
using XLib.Views;
using Xunit;

// The tests share XPlatform's static state and the Android stand-in's main looper: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlindsAreUp.Tests;

public class XLibTests
{
    // XCollection and XDelayedTask across threads.

    [Fact]
    public void XCollectionEnumerationGoesOnWhileAnotherThreadAdds()
    {
        // The add runs on another thread, and Wait blocks until it has finished, so the add
        // happens in the middle of the foreach.
        var chips = new XCollection<int> { 5, 25, 100 };
        var seen = new List<int>();

        foreach (var chip in chips)
        {
            if (seen.Count == 0)
                Task.Run(() => chips.Add(500)).Wait();
            seen.Add(chip);
        }

        // The enumeration neither throws nor sees 500, but the collection holds it afterward.
        Assert.Equal(new[] { 5, 25, 100 }, seen);
        Assert.Equal(4, chips.Count);
    }

    [Fact]
    public void XDelayedTaskRunNowOnTheUIThreadRunsThePendingActionBeforeReturning()
    {
        // As the app flushes its pending save when it pauses, and the sidebars their positions.
        bool saveRan = false, layoutRan = false;
        AppStartTests.RunApp(app =>
        {
            // The callback runs on the app's UI thread, and its id is the one both actions must
            // report.
            int ui = Environment.CurrentManagedThreadId;
            int? savedOn = null, laidOutOn = null;
            // The 60-second delay keeps the timer from firing during the test, so only the
            // explicit run calls can run the actions.
            var save = new XDelayedTask(() => savedOn = Environment.CurrentManagedThreadId, 60000);
            var layout = new XDelayedTask(() => laidOutOn = Environment.CurrentManagedThreadId, 60000, runOnUIThread: true);
            save.Start();
            layout.Start();
            // Both calls run their action synchronously, so the ids are already set when the
            // checks below read them.
            save.RunNowIfPending();
            layout.RunNow();
            saveRan = savedOn == ui;
            layoutRan = laidOutOn == ui;
            return -1;
        });

        Assert.True(saveRan);
        Assert.True(layoutRan);
    }

    [Fact]
    public void XDecimalMoneyKeepsTwoPlacesAndRoundsHalfAwayFromZero()
    {
        // Money keeps two places, so 10.005 rounds up to 10.01, and adding 0.1 and 0.2 gives
        // 10.31.
        XDecimal<DecimalParams2> buyIn = 10.005;
        XDecimal<DecimalParams2> total = buyIn + 0.1 + 0.2;

        Assert.Equal(10.31, total.Value);
        Assert.True(total > 10.3);
        // Halfway cases round away from zero on both sides: -0.005 becomes -0.01.
        Assert.Equal(new XDecimal<DecimalParams2>(-0.01), XDecimal<DecimalParams2>.From(-0.005));
    }

    [Fact]
    public void XDecimalListFromInvariantStringKeepsOneEntryPerPart()
    {
        // Empty and unparsable parts become 0, so the list keeps four entries for four parts.
        var values = XDecimal<DecimalParams1>.ListFromInvariantString("1.5,,bad,2");

        Assert.Equal(new double[] { 1.5, 0, 0, 2 }, values.Select(v => v.Value));
        // Input of only whitespace gives an empty list, while null gives null.
        Assert.Empty(XDecimal<DecimalParams1>.ListFromInvariantString(" "));
        Assert.Null(XDecimal<DecimalParams1>.ListFromInvariantString(null));
    }

    interface IGreeting { }
    class Greeting : IGreeting { }

    [Fact]
    public void XServicesCreatesOneInstancePerRegisteredServiceUntilCleared()
    {
        // Nothing is registered for IGreeting yet, so Get returns null.
        Assert.Null(XServices.Get<IGreeting>());

        XServices.Register<IGreeting, Greeting>();
        var first = XServices.Get<IGreeting>();
        Assert.IsType<Greeting>(first);
        Assert.Same(first, XServices.GetRequired<IGreeting>());

        // After the instances are cleared, the registration still creates a new, different
        // instance.
        XServices.ClearInstances(true);
        Assert.NotSame(first, XServices.Get<IGreeting>());
    }

    [Fact]
    public void XUtilsDateTextReadsBackInACultureWithDotTimeSeparator()
    {
        var saved = System.Globalization.CultureInfo.CurrentCulture;
        // The fi-FI culture is used because it writes a dot as the time separator; the saved
        // culture is put back in the finally block.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
        try
        {
            var started = new DateTime(2024, 5, 17, 21, 45, 30);

            Assert.Equal(started, XUtils.FromYMDHMS(started.ToYMDHMS()));
            Assert.StartsWith("2024-05-17T21:45:30", started.ToIsoDateTimeOffset());
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = saved;
        }
    }

    /// <summary>
    /// With item selection off, the app handles the clicks on the list's items itself.
    /// </summary>
    [Fact]
    public void XListViewReportsEachClickOnAnItem()
    {
        var clicked = new List<string>();
        AppStartTests.RunApp(app =>
        {
            // With selection off, every click on an item is reported, including repeated clicks on
            // the same item.
            var list = new XListView { EnableItemSelection = false };
            list.AddItem(new XTextView("Game 1"));
            var second = list.AddItem(new XTextView("Game 2"));
            list.ItemClicked += (s, e) => clicked.Add(e.View.Text);
            for (int tap = 0; tap < 2; tap++)
                second.Notify(new XViewUIEventArgs(second, XViewUIEventType.Click, XMouseButton.Left, default));
            return -1;
        });

        Assert.Equal(new[] { "Game 2", "Game 2" }, clicked);
    }
}
