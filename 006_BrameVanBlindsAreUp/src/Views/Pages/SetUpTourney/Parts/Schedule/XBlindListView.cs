/*
 * Lists a blind schedule as rows of levels, with a separate break row after each level that has a
 * break. Every row shows a length in minutes or a marker for an open-ended break. SyncBlindsList
 * rebuilds the rows from the Schedule whenever the schedule, the default level length, or
 * UseScheduleLevelLengths changes. Existing rows are reused where possible. Other code reads the
 * selection as a blind and a row type, selects rows by level number, and shades rows from a given
 * level onward. SelectedBlindsItemChanged fires on every selection.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;

public class XBlindListView : XListView
{
    private XBlindSchedule _schedule;
    private bool _showLevelLengths;
    private float _defaultLevelLength;
    public event Action SelectedBlindsItemChanged;

    public XBlindListView(string name) : base(name)
    {
        BackColor = Theme.ControlsBackColorDark;
        Borders = new XThickness(0, 0, 1, 0);
        BorderColor = Theme.LightBorderColor;

        // Rows are rebuilt whenever UseScheduleLevelLengths changes.
        Bind("UseScheduleLevelLengths", this.SyncBlindsList);
    }

    public XBlindSchedule Schedule
    {
        get => _schedule;
        set { _schedule = value; SyncBlindsList(); }
    }

    public XBlind SelectedBlind
    {
        get
        {
            var selectedItem = SelectedItem;
            // Break rows carry the same blind as their level row, so selecting either one returns
            // that level's blind.
            return selectedItem?["Blind"] as XBlind;
        }
    }

    public BlindsItemType SelectedBlindsItemType
    {
        get
        {
            // Returns None when nothing is selected or the selected row is not a blind row.
            return (SelectedItem as XBlindsListItemView)?.ItemType ?? BlindsItemType.None;
        }
    }

    protected override void OnItemSelected(XView itemView)
    {
        base.OnItemSelected(itemView);
        SelectedBlindsItemChanged?.Invoke();
    }

    bool ShowLevelLengths
    {
        get => _showLevelLengths;
        set
        {
            if (_showLevelLengths != value)
            {
                _showLevelLengths = value;
                SyncBlindsList();
            }
        }
    }

    public float DefaultLevelLength
    {
        get => _defaultLevelLength;
        set
        {
            if (_defaultLevelLength != value)
            {
                _defaultLevelLength = value;
                SyncBlindsList();
            }
        }
    }

    public bool UseScheduleLevelLengths
    {
        get => GetBool(false);
        set => Set(value);
    }

    public void SyncBlindsList()
    {
        if (_schedule is null)
        {
            Clear();
            return;
        }

        SuspendLayout();

        var i = 0;
        // The level length carries forward from row to row. With a default of 15 and
        // UseScheduleLevelLengths on, if level 1 sets 20 and level 2 sets nothing, both show 20
        // until a later level sets its own length.
        var levelLength = _defaultLevelLength;
        foreach (var blind in _schedule.BlindList)
        {
            if (blind.HasLevelLength && UseScheduleLevelLengths)
                levelLength = blind.LevelLength;

            XBlindsListItemView itemView;
            // Existing rows are reused in order by index i. Each blind takes one row, or two when
            // it has a break. Rows beyond the current count are created.
            if (i < ChildViewCount)
            {
                itemView = ChildViews[i] as XBlindsListItemView;
                if (!XLog.AssertNotNull(itemView, "XBlindsListItemView", "SyncBlindsList")) continue;

                itemView.ItemType = BlindsItemType.Level;
                itemView.Blind = blind;
                itemView.Name = itemView.InternalName();
            }
            else
            {
                itemView = new XBlindsListItemView(blind, BlindsItemType.Level);
                AddItem(itemView);
            }
            itemView.LevelLength = levelLength;
            i++;

            if (blind.HasBreak)
            {
                if (i < ChildViewCount)
                {
                    itemView = ChildViews[i] as XBlindsListItemView;
                    if (!XLog.AssertNotNull(itemView, "XBlindsListItemView", "SyncBlindsList")) continue;

                    itemView.ItemType = BlindsItemType.Break;
                    itemView.Blind = blind;
                    itemView.Name = itemView.InternalName();
                }
                else
                {
                    itemView = new XBlindsListItemView(blind, BlindsItemType.Break);
                    AddItem(itemView);
                }

                // Break rows show -1 for an open-ended break, the custom length when one is set,
                // and otherwise the current level length.
                if (blind.BreakLengthIsIndefinite)
                    itemView.LevelLength = -1;
                else if (blind.BreakLengthIsCustom)
                    itemView.LevelLength = blind.BreakLength;
                else
                    itemView.LevelLength = levelLength;

                i++;
            }
        }

        // Leftover rows from a longer schedule are dropped, so the row count matches the current
        // schedule.
        while (i < ChildViewCount)
            ChildViews.RemoveAt(i);

        ResumeLayout();
    }

    public void SelectFirstBlindLevel()
    {
        SelectBlindLevel(1);
    }

    /// <summary>
    /// Levels below 1 are treated as 1. The first row whose blind has this level is selected. When
    /// forPause is set and the level has a break, its break row is chosen instead of the level row.
    /// A level above the highest level present selects the last row. A missing level within range
    /// leaves the selection unchanged.
    /// </summary>
    public void SelectBlindLevel(int blindLevel, bool forPause = false)
    {
        if (blindLevel < 1)
            blindLevel = 1;

        var selected = false;
        var maxLevel = 1;
        XView lastItem = null;
        foreach (var itemView in ChildViews)
        {
            var listItemView = itemView as XBlindsListItemView;
            if (listItemView is not null && listItemView.Blind is not null)
            {
                lastItem = itemView;
                var level = listItemView.Blind.Level;
                if (level > maxLevel)
                    maxLevel = level;

                if (level == blindLevel)
                {
                    if (!forPause || !listItemView.Blind.HasBreak || listItemView.ItemType == BlindsItemType.Break)
                    {
                        SelectedItem = itemView;
                        selected = true;
                        break;
                    }
                }
            }
        }

        if (!selected && blindLevel > maxLevel)
            SelectedItem = lastItem;
    }

    /// <summary>
    /// Rows at or after startingLevel get the controls back colour, and earlier rows and rows
    /// without a blind get white. For example, with startingLevel 3, levels 1 and 2 are white.
    /// </summary>
    public void SetGrayLevels(int startingLevel)
    {
        foreach (var itemView in ChildViews)
        {
            // Find the Level corresponding to this XBlindsListItemView.
            var itemBlind = itemView["Blind"] as XBlind;
            if (itemBlind is not null && itemBlind.Level >= startingLevel)
            {
                itemView.BackColor = Theme.ControlsBackColor;
            }
            else
            {
                itemView.BackColor = Color.White;
            }
        }
    }

    public bool CanAddLevel
    {
        get
        {
            return true;
        }
    }

    protected override void OnItemDeselected(XView itemView)
    {
        base.OnItemDeselected(itemView);
        // Blind rows reset their own back colour when they lose the selection.
        if (itemView is XBlindsListItemView listItemView)
            listItemView.UpdateItemBackColor();
    }
}
