/*
 * Shows the filter controls above a player list and applies the PlayerFilterModel to the rows of a
 * given XListView by setting each row's Visible. The controls are a search box, a toggle for the
 * flag filters, three coloured flag toggles with a clear button, and a result count. Changes to
 * the model or to the list's children schedule an update through a 500 ms XDelayedTask. The update
 * runs off the UI thread and takes a snapshot of the rows. It then switches to the UI thread to
 * set visibility and clear a hidden selection, and finally reports how many players are shown. A
 * lock-guarded flag keeps two updates from overlapping.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib.Drawing;
using XLib.Views;
using System.Collections.Specialized;
using System.Drawing;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using NotifyCollectionChangedAction = System.Collections.Specialized.NotifyCollectionChangedAction;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Players.Views;

public class PlayerFilterView : XTableLayoutView
{
    private readonly PlayerFilterModel _filterModel;
    private readonly XListView _listView;
    private XView _filterTextRow, _filterFlagsRow, _filterResultsRow;
    private readonly XDelayedTask _delayedUpdateListItems;
    /// <summary>
    /// True while UpdateListItemsNow is working; it is read and written only under _lock.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Optional extra test applied to PlayerEntryListItem rows before the filter model. When it is
    /// null, every entry row goes on to the model.
    /// </summary>
    public Func<PlayerEntryListItem, bool> FuncTrackingOp;
    private string FilterResultsMessage { get => GetString(""); set => Set(value); }
    private object _lock = new object();

    // MANAGEMENT ==============================================================
    #region Management

    public PlayerFilterView(PlayerFilterModel filterModel, XListView listView)
    {
        _filterModel = filterModel;
        _listView = listView;
        // One delayed task is reused for every request made through UpdateListItemsDelayed.
        _delayedUpdateListItems = new XDelayedTask(UpdateListItemsNow, 500);

        CreateView();

        _listView.ChildViewsChanged += (s, e) =>
        {
            UpdateListItemsDelayed();
        };

        _filterModel.FilterChanged += UpdateListItemsDelayed;

        // Runs now and on every change of ShowFilterFlags, so the flag and result rows start with
        // the right visibility.
        BindAndRunNow(_filterModel, "ShowFilterFlags", UpdateFilterViews);
    }

    #endregion
    //==========================================================================
    #region Public methods

    public void UpdateListItemsDelayed()
    {
        // The count is blanked straight away so an outdated number is not shown while the delayed
        // update waits.
        UpdateFilterResultsMessage("");
        _delayedUpdateListItems.Start();
    }

    #endregion
    //==========================================================================
    #region Private methods

    private void CreateView()
    {
        SetCellView(0, 0, _filterTextRow = CreateFilterTextRow());
        SetCellView(1, 0, _filterFlagsRow = CreateFilterFlagsRow());
        SetCellView(2, 0, _filterResultsRow = CreateFilterResultsRow());
    }

    private XView CreateFilterTextRow()
    {
        var editView = new XTextEditView();
        editView.EmptyTextMessage = "Search";
        editView.Margins = new XThickness(3, 3, 0, 3);
        editView.PaddingAll = 6;
        editView.BackColor = Color.White;
        editView.BordersAll = 1;
        editView.TextAlign = XContentAlignment.MiddleLeft;
        editView.SingleLine = true;
        editView.WordWrap = false;
        editView.CapitaliseSentences = false;
        // The search text is two-way bound to the model's FilterText.
        editView.BindToSource(nameof(XView.Text), _filterModel, "FilterText");

        // The button shares the model's ActiveFlagNums, and its Selected state follows
        // ShowFilterFlags. A click flips ShowFilterFlags, and UpdateFilterViews turns that into
        // row visibility.
        var btnFilterOptions = new FilterFlagsButton(_filterModel.ActiveFlagNums, false);
        btnFilterOptions.BindToSource(nameof(FilterFlagsButton.Selected), _filterModel, nameof(PlayerFilterModel.ShowFilterFlags));
        btnFilterOptions.Click += (s, e) =>
        {
            _filterModel.ShowFilterFlags = !_filterModel.ShowFilterFlags;
        };

        var layout = new XTableLayoutView();
        layout.SetCellView(0, 0, editView, XContentAlignment.Fill);
        layout.SetCellView(0, 1, btnFilterOptions, XContentAlignment.Fill);
        layout.SetColumnWidths(-2, -1);

        return layout;
    }

    private XView CreateFilterFlagsRow()
    {
        var layout = new XTableLayoutView();
        layout.Margins = new XThickness(3, 0, 3, 3);

        var filterFlagViews = new XImageView[PlayerFilterModel.NumPlayerFlags];
        for (int flagNum = 1; flagNum <= 3; flagNum++)
        {
            // A fresh copy per iteration is needed because the for-loop variable is a single
            // shared variable. Capturing flagNum directly would make every click toggle the value
            // left after the loop ends, which is 4.
            var currentFlagNum = flagNum;
            var view = new XImageView();
            view.PaddingAll = 3;
            view.ForeColor = Color.Black;
            view.BackColor = PlayerFilterModel.FlagColors[flagNum - 1];
            view.BorderColor = Color.DarkGray;
            // Only the first cell has a left border, so neighbouring cells don't draw a doubled
            // line between them. For example, flag 2 gets (0, 1, 1, 1).
            view.Borders = new XThickness(flagNum == 1 ? 1 : 0, 1, 1, 1);
            view["FlagNum"] = flagNum;

            view.Click += (s, e) =>
            {
                _filterModel.ToggleFlag(currentFlagNum);
            };

            layout.SetCellView(0, flagNum - 1, view);
            layout.SetColumnWidth(flagNum - 1, 1);
            filterFlagViews[flagNum - 1] = view;
        }

        var btnClear = new XCustomButton();
        btnClear.Margins = new XThickness(3, 0, 0, 0);
        btnClear.ImageDrawMethod = XIconDrawMethods.DrawIconClear;
        btnClear.GradientButton = false;

        btnClear.Click += (s, e) =>
        {
            // With filters active, a click clears them; otherwise it only hides the soft keyboard.
            if (_filterModel.HasActiveFilters)
            {
                _filterModel.ClearFilters();
            }
            else
            {
                XPlatform.Native.HideSoftKeyboard();
            }
        };

        btnClear.BindEnabledTo(_filterModel, nameof(PlayerFilterModel.HasActiveFilters));

        layout.SetCellView(0, 3, btnClear);
        layout.SetColumnWidth(3, -1);

        // From here on the flag images follow the model's active set, and the direct call shows
        // the current state at creation.
        _filterModel.ActiveFlagNums.CollectionChanged += UpdateFilterFlagViews;
        UpdateFilterFlagViews();

        return layout;

        // Default parameters let this local function serve both as the CollectionChanged handler
        // and as a plain call. A flag shows the eye icon while it is in the active set and no
        // image otherwise.
        void UpdateFilterFlagViews(object s = null, NotifyCollectionChangedEventArgs e = null)
        {
            XLog.AssertOnUIThread();

            // Works on a snapshot of the active set rather than the live collection.
            var filterFlags = _filterModel.ActiveFlagNums.SafeCopy();
            for (int i = 0; i < filterFlagViews.Length; i++)
            {
                int flagNum = i + 1;
                bool isFilterActive = filterFlags.Contains(flagNum);
                var view = filterFlagViews[i];
                view.ImageDrawMethod = isFilterActive ? XIconDrawMethods.DrawIconEyeOutline : null;
                view.RequiresLayout();
            }
        }
    }

    private XView CreateFilterResultsRow()
    {
        var labelFilterResults = new XTextView();
        labelFilterResults.FontSize *= 0.8f;
        labelFilterResults.Margins = new XThickness(3, 0, 0, 3);
        labelFilterResults.Padding = new XThickness(0, 0, 0, 3);
        labelFilterResults.BackColor = Color.LightGray;
        labelFilterResults.TextAlign = XContentAlignment.MiddleCenter;
        labelFilterResults.WordWrap = false;
        labelFilterResults.BindTextTo(this, nameof(FilterResultsMessage));

        var layout = new XTableLayoutView();
        layout.SetCellView(0, 0, labelFilterResults, XContentAlignment.Fill);
        return layout;
    }

    private void UpdateFilterViews()
    {
        SuspendLayout();

        var visible = _filterModel.ShowFilterFlags;
        _filterFlagsRow.Visible = visible;

        if (_filterResultsRow != null)
        {
            _filterResultsRow.Visible = visible;
        }

        ResumeLayout();
    }
    private void UpdateListItemsNow()
    {
        // Meant to run on the delayed task's thread; if the assertion fails, the whole update is
        // skipped.
        if (!XLog.AssertNotOnUIThread()) return;
        lock (_lock)
        {
            // If another pass is still running, this request is pushed to a later delayed run
            // instead of overlapping it. The newest filter state is then still applied after the
            // current pass.
            if (_updating)
            {
                UpdateListItemsDelayed();
                return;
            }

            _updating = true;
        }

        try
        {
            UpdateFilterResultsMessage("");

            // A snapshot of the rows gives the loop a fixed list to walk.
            var listItems = _listView.ChildViews.SafeCopy();
            var numPlayers = 0;

            // Row visibility and selection change on the UI thread, with the list's layout
            // suspended until every row is done. This thread waits, so numPlayers is complete
            // before it is reported.
            XObject.RunOnUIThreadAndWait(() =>
            {
                _listView.SuspendLayout();

                try
                {
                    for (int i = 0; i < listItems.Count; i++)
                    {
                        var item = listItems[i];
                        
                        if (item is PlayerEntryListItem entryListItem)
                        {
                            if (!XLog.AssertNotNull(entryListItem.Player, "entryListItem.Player"))
                            {
                                continue;
                            }

                            // Rows rejected by FuncTrackingOp are hidden without consulting the
                            // filter model.
                            var visible = FuncTrackingOp == null || FuncTrackingOp(entryListItem);

                            // Apply basic filter
                            if (visible)
                            {
                                visible = _filterModel.ShouldShow(entryListItem.Player);
                            }

                            // Only latest entries are counted
                            if (visible &&
                                (entryListItem.PlayerEntry == null || entryListItem.PlayerEntry.IsLatestEntry))
                            {
                                // A row without a PlayerEntry counts as well. A player whose
                                // visible entries include exactly one latest entry therefore adds
                                // 1, however many entry rows are shown.
                                numPlayers++;
                            }

                            entryListItem.Visible = visible;

                        }
                        else if (item is PlayerListItem playerListItem)
                        {
                            if (!XLog.AssertNotNull(playerListItem.Player, "playerListItem.Player"))
                            {
                                continue;
                            }

                            // Plain player rows count whenever the filter model shows them.
                            var visible = _filterModel.ShouldShow(playerListItem.Player);
                            playerListItem.Visible = visible;

                            if (visible)
                            {
                                numPlayers++;
                            }
                        }
                        else
                        {
                            XLog.InternalError($"Unsupported list item type: {item?.GetType().Name}");
                        }
                    }

                    // A selected row that the filter just hid is deselected, so the selection does
                    // not stay on a row the user can no longer see.
                    if (_listView.SelectedItem != null &&
                        !_listView.SelectedItem.Visible)
                    {
                        _listView.SelectedItem = null;
                    }
                }
                catch (Exception ex)
                {
                    // Errors inside the UI pass are logged, and the finally block still resumes
                    // the list's layout.
                    XLog.Error(ex);
                }
                finally
                {
                    _listView.ResumeLayout();
                }
            });

            UpdateFilterResultsMessage(numPlayers);
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
        }

        // The flag is cleared after success and after a logged error alike, so a failed pass does
        // not block later updates.
        lock (_lock)
        {
            _updating = false;
        }
    }

    private void UpdateFilterResultsMessage(int numPlayers)
    {
        // Exactly one gives the singular form; any other count uses N0 formatting. For example, 0
        // gives "0 Players" and 1234 gives "1,234 Players" under an English culture.
        UpdateFilterResultsMessage(numPlayers == 1 ? "1 Player" : $"{numPlayers:N0} Players");
    }

    private void UpdateFilterResultsMessage(string message)
    {
        // Sets the bound property on the UI thread and waits, so a background caller continues
        // only after the message is in place.
        RunOnUIThreadAndWait(() =>
        {
            FilterResultsMessage = message;
        });
    }

    #endregion
}
