/*
 * Draws a thin row of coloured cells, one per player flag, that mirrors an XCollection of active
 * flag numbers. An active flag's cell takes that flag's colour, and an inactive one is
 * transparent. It redraws at construction and on every CollectionChanged of the collection. When
 * HideIfNoActiveFlags is set, it hides itself while no flag is active.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;
using System.Collections.Specialized;
using System.Drawing;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;

namespace BrameVan.BlindsAreUp.Features.Players.Views;

public class PlayerFlagsIndicatorView : XTableLayoutView
{
    private readonly XCollection<int> _selectedFlagNums;
    private XImageView[] _indicatorFlagViews;
    /// <summary>
    /// Read on each update, so a value set after construction takes effect at the next collection
    /// change.
    /// </summary>
    public bool HideIfNoActiveFlags;

    public PlayerFlagsIndicatorView(XCollection<int> selectedFlagNums)
    {
        _selectedFlagNums = selectedFlagNums;

        Margins = new XThickness(3, 0, 3, 0);

        CreateFilterFlagsIndicatorRow();

        // Track filter flags
        _selectedFlagNums.CollectionChanged += (s, e) =>
        {
            UpdateIndicatorFlagViews();
        };

        UpdateIndicatorFlagViews();
    }

    private void CreateFilterFlagsIndicatorRow()
    {
        _indicatorFlagViews = new XImageView[PlayerFilterModel.NumPlayerFlags];
        for (int i = 0; i < PlayerFilterModel.NumPlayerFlags; i++)
        {
            var view = new XImageView();
            view.BackColor = Color.White;
            view.FontSize *= 0.25f;

            SetCellView(0, i, view, XContentAlignment.Fill);
            _indicatorFlagViews[i] = view;
        }

        SetAllColumnWidths(1);
        SetAllRowHeights(-1);
    }

    private void UpdateIndicatorFlagViews()
    {
        XLog.AssertOnUIThread();

        var filterFlags = _selectedFlagNums.SafeCopy();
        var anyFlagsActive = false;

        for (int i = 0; i < PlayerFilterModel.NumPlayerFlags; i++)
        {
            // Flag numbers are 1-based while cells are 0-based, so cell 0 shows flag 1 in
            // FlagColors[0].
            var flagNum = i + 1;
            var flagIsActive = filterFlags.Contains(flagNum);
            _indicatorFlagViews[i].BackColor = flagIsActive ?
                PlayerFilterModel.FlagColors[i] :
                Color.Transparent;

            if (flagIsActive)
            {
                anyFlagsActive = true;
            }
        }

        // When HideIfNoActiveFlags is off, Visible is left untouched.
        if (HideIfNoActiveFlags)
        {
            Visible = anyFlagsActive;
        }
    }
}
