/*
 * Shows the blind schedules held by a schedule manager as a sorted list you can select from, and
 * keeps a SelectedSchedule property in step with the selected row. The list is rebuilt whenever
 * the manager's schedule list changes or HideInternalSchedules changes. When the manager reports
 * changed schedule info, the rows are only renamed and re-sorted. Selecting a row sets
 * SelectedSchedule, and setting SelectedSchedule from outside selects the matching row. Each row
 * stores its schedule and a sort prefix as view properties, and the sort comparer reads them. An
 * optional final row switches internal schedules between shown and hidden.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;

public class ScheduleListView : XListView
{
    private XScheduleManager _scheduleManager;
    /// <summary>
    /// Toggle row, created on the first rebuild that needs it and then reused. It has to be
    /// re-added on every rebuild because ChildViews is cleared each time.
    /// </summary>
    XTextView _itemShowHide;

    public ScheduleListView(XScheduleManager scheduleManager, bool hideInternalSchedules, bool showAndHideEnabled)
        : base("ScheduleList")
    {
        _scheduleManager = scheduleManager;
        BackColor = Theme.ControlsBackColorDark;
        SelectedSchedule = null;
        HideInternalSchedules = hideInternalSchedules;
        ShowAndHideEnabled = showAndHideEnabled;

        _scheduleManager.ScheduleListChanged += (s, e) =>
        {
            InitScheduleList();
        };

        _scheduleManager.ScheduleInfoChanged += (s, e) =>
        {
            UpdateScheduleList();
        };

        // The first build is posted to the UI thread rather than run inside the constructor.
        XObject.PostToUIThread(InitScheduleList);
    }

    public XBlindSchedule SelectedSchedule
    {
        get => Get<XBlindSchedule>(null);
        set => Set(value);
    }

    public bool HideInternalSchedules
    {
        get => Get(false);
        set => Set(value);
    }

    bool ShowAndHideEnabled
    {
        get => Get(false);
        set => Set(value);
    }

    public override void Focus()
    {
        base.Focus();
        ScrollSelectedItemIntoView();
    }

    protected override void OnPropertyChanged(string name)
    {
        base.OnPropertyChanged(name);

        if (name == "HideInternalSchedules")
        {
            InitScheduleList();
        }
        else if (name == "SelectedSchedule")
        {
            var listItemView = FindScheduleListItem(SelectedSchedule);
            // The inequality check stops the row from being selected again. Selecting a row calls
            // OnItemSelected, which writes SelectedSchedule back. A schedule with no row yields
            // null, which clears the selection.
            if (SelectedItem != listItemView)
                SelectItem(listItemView);
        }
    }

    protected override void OnItemSelected(XView itemView)
    {
        base.OnItemSelected(itemView);
        if (itemView is null)
        {
            SelectedSchedule = null;
        }
        else if (itemView == _itemShowHide)
        {
            // Flipping this property makes OnPropertyChanged call InitScheduleList, which rebuilds
            // the rows and relabels this toggle row.
            HideInternalSchedules = !HideInternalSchedules;
        }
        else
        {
            var schedule = itemView["BlindSchedule"] as XBlindSchedule;
            SelectedSchedule = schedule;
        }
    }

    void InitScheduleList()
    {
        // When this is called off the UI thread, the rebuild is posted there and this call returns
        // at once.
        if (XObject.PostIfNotOnUIThread(InitScheduleList)) return;

        var schedules = _scheduleManager.GetSchedules();
        SuspendLayout();
        ChildViews.Clear();

        var hide = HideInternalSchedules;
        var internalScheduleNameCount = 1;
        foreach (var schedule in schedules)
        {
            if (!hide || !schedule.IsInternalSchedule)
            {
                var xTextView = new XTextView();
                xTextView.Padding = new XThickness(6, 6);
                xTextView.Text = schedule.Name;
                xTextView.FontSize = DefaultFontSize * 0.8f;
                xTextView["BlindSchedule"] = schedule;
                // Sort prefixes group the rows. User schedules get "1". Internal schedules get "2"
                // plus a two-digit running number, so the first is "201" and the second "202",
                // which keeps internal schedules in the manager's order whatever their names are.
                xTextView["SortPrefix"] = schedule.IsInternalSchedule ? $"2{internalScheduleNameCount:00}" : "1";
                AddItem(xTextView);

                if (!schedule.IsInternalSchedule)
                {
                    xTextView.BackColor = Theme.InternalScheduleBackColor;
                    xTextView["NormalItemBackColor"] = Theme.InternalScheduleBackColor;
                }
                else
                {
                    internalScheduleNameCount += 1;
                }
            }
        }

        if (ShowAndHideEnabled)
        {
            if (_itemShowHide == null)
            {
                _itemShowHide = new XTextView();
                _itemShowHide.FontSize = DefaultFontSize * 0.8f;
                _itemShowHide.Padding = new XThickness(3, 10);
                _itemShowHide.ForeColor = Color.MediumBlue;
                _itemShowHide["NormalItemBackColor"] = Color.Transparent;
                _itemShowHide.TextAlign = XContentAlignment.MiddleCenter;
                // Prefix "3" places this row after every schedule row.
                _itemShowHide["SortPrefix"] = "3";
            }
            _itemShowHide.Text = (HideInternalSchedules ? "Show" : "Hide") + " default settings";
            AddItem(_itemShowHide);
        }

        SortListView();
        ResumeLayout();
    }

    /// <summary>
    /// Updates only the labels and the order, so rows for schedules that were added or removed are
    /// not touched. The toggle row has no BlindSchedule and is skipped.
    /// </summary>
    void UpdateScheduleList()
    {
        foreach (var itemView in ChildViews)
        {
            var schedule = itemView.GetProperty<XBlindSchedule>("BlindSchedule", null);
            if (schedule != null)
            {
                itemView.Text = schedule.Name;
            }
        }
        SortListView();
    }

    /// <summary>
    /// Returns the row whose BlindSchedule property matches, or null when the schedule is null or
    /// has no row.
    /// </summary>
    public XView FindScheduleListItem(XBlindSchedule schedule)
    {
        if (schedule != null)
        {
            foreach (var itemView in ChildViews)
            {
                if (itemView["BlindSchedule"] == schedule)
                {
                    return itemView;
                }
            }
        }
        return null;
    }

    private void SortListView()
    {
        ChildViews.Sort(ScheduleSortOrder);
        RequiresLayout();
    }

    int ScheduleSortOrder(XView v1, XView v2)
    {
        // Keys combine prefix and text. For example, "1 Alpha" sorts before "1 Beta", and both
        // sort before "201 Turbo" and "3 Show default settings".
        string sortKey1 = $"{v1["SortPrefix"]} {v1.Text}";
        string sortKey2 = $"{v2["SortPrefix"]} {v2.Text}";
        return sortKey1.CompareTo(sortKey2);
    }
}
