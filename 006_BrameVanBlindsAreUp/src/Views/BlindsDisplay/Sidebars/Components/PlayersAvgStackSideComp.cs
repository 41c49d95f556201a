/*
 * Sidebar tile with a text table showing players remaining against total entries, and the average
 * chip stack. In landscape the table is 3 rows by 2 columns with short labels on the left and
 * values on the right. Otherwise it is 5 rows in a single column with long labels above their
 * values. Model properties, full screen, device orientation and the four language strings all
 * schedule a rebuild through UpdateDelayed, while resizes rebuild at once when a sidebar position
 * is set. The line count is derived from the table's row count, and tapping opens the player
 * tracking page.
 */
using XLib;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public class PlayersAvgStackSideComp : SidebarComponent
{
    /// <summary>
    /// Taken from _blindsModel in the constructor and read by Update on every rebuild.
    /// </summary>
    GameStatusModel _gameStatus;
    XPayoutCalculatorModel _payoutCalculatorModel;
    XLib.Views.XAutoSizeTextTable _gameStatusTable;

    [Preserve]
    public PlayersAvgStackSideComp(XPagesViewModel controlsViewModel)
    : base(SidebarComponentType.PlayersAvgStack, controlsViewModel)
    {
        _gameStatus = _blindsModel.GameStatus;
        _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;

        BorderAbove = true;

        _gameStatusTable = new XLib.Views.XAutoSizeTextTable(nameof(_gameStatusTable))
        {
            Margins = new XThickness(0, 6),
            DefaultCellAlignment = XContentAlignment.MiddleCenter,
        };

        SetCellView(0, 0, _gameStatusTable);

        Bind(_blindsModel, nameof(_blindsModel.FullScreen), UpdateDelayed);
        Bind(_gameStatus, nameof(GameStatusModel.PlayersRemainingString), UpdateDelayed);
        Bind(_gameStatus, nameof(GameStatusModel.AverageChipStackString), UpdateDelayed);
        Bind(_payoutCalculatorModel, nameof(XPayoutCalculatorModel.TotalEntries), UpdateDelayed);

        // Orientation changes also schedule a rebuild, because Update picks its layout from
        // whether ViewRect is landscape.
        XPlatform.Application.DeviceOrientationChanged += UpdateDelayed;

        Update();

        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_playerstats_average_stack_short), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_playerstats_average_stack_long), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_playerstats_remaining_players_short), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_playerstats_remaining_players_long), UpdateDelayed);
    }

    /// <summary>
    /// Passes the component's MaxFontSize on to the table so its auto-sized text keeps to the same
    /// cap.
    /// </summary>
    protected override void OnMaxFontSizeChanged()
    {
        base.OnMaxFontSizeChanged();
        _gameStatusTable.MaxFontSize = MaxFontSize;
    }

    public override void OnSizeChanged()
    {
        if (SidebarPosition != SidebarPosition.None)
        {
            // We may or may not be being displayed, so we'll update to be safe.
            Update();
        }

        base.OnSizeChanged();
    }

    /// <summary>
    /// Resizes and refills the whole table on each call, with the layout changes grouped between
    /// SuspendLayout and ResumeLayout.
    /// </summary>
    protected override void Update()
    {
        SuspendLayout(null);

        int row = 0;
        if (ViewRect.IsLandscape())
        {
            // Column weights 5 and 4 give the label column slightly more room than the value
            // column.
            _gameStatusTable.SetTableSize(3, 2);
            _gameStatusTable.SetColumnWeight(0, 5);
            _gameStatusTable.SetColumnWeight(1, 4);

            // The value reads as remaining over total, for example "12  /  40". TotalEntries uses
            // N0, so 1200 shows with a group separator such as "1,200" in a culture that uses
            // commas.
            SetRowText(_gameStatusTable, row++,
                Lang.GetString(LangStringId.sidebar_playerstats_remaining_players_short),
                $"{_gameStatus.PlayersRemainingString}  /  {_payoutCalculatorModel.TotalEntries:N0}");
            // Spacer row holding a single space in each cell, between the player and stack rows.
            SetRowText(_gameStatusTable, row++,
                " ", " ");
            SetRowText(_gameStatusTable, row++,
                Lang.GetString(LangStringId.sidebar_playerstats_average_stack_short),
                _gameStatus.AverageChipStackString);
        }
        else
        {
            // Single-column order: long players label, players value, spacer, long average-stack
            // label, stack value.
            _gameStatusTable.SetTableSize(5, 1);

            _gameStatusTable.SetCellText(row++, 0,
                Lang.GetString(LangStringId.sidebar_playerstats_remaining_players_long),
                XContentAlignment.MiddleCenter);
            _gameStatusTable.SetCellText(row++, 0,
                $"{_gameStatus.PlayersRemainingString}  /  {_payoutCalculatorModel.TotalEntries:N0}",
                XContentAlignment.MiddleCenter, true);

            _gameStatusTable.SetCellText(row++, 0, " ");

            _gameStatusTable.SetCellText(row++, 0,
                Lang.GetString(LangStringId.sidebar_playerstats_average_stack_long),
                XContentAlignment.MiddleCenter, false);
            _gameStatusTable.SetCellText(row++, 0,
                _gameStatus.AverageChipStackString,
                XContentAlignment.MiddleCenter, true);
        }

        ResumeLayout(null);

        // Two lines more than the table rows. With the sizes set above, 3 rows give 5 lines in
        // landscape and 5 rows give 7 lines otherwise.
        LineCount = _gameStatusTable.RowCount + 2;
    }

    /// <summary>
    /// Label in column 0 aligned left and value in column 1 aligned right, with the value cell
    /// passing true as the last SetCellText argument.
    /// </summary>
    void SetRowText(XLib.Views.XAutoSizeTextTable table, int row, string leftText, string rightText)
    {
        table.SetCellText(row, 0, leftText, false);
        table.SetCellText(row, 1, rightText, true);
        table.SetCellAlignment(row, 0, XContentAlignment.MiddleLeft);
        table.SetCellAlignment(row, 1, XContentAlignment.MiddleRight);
    }

    protected override bool OnComponentClicked()
    {
        base.OnComponentClicked();
        // Opens the player tracking page with a null argument, then clears full screen.
        _controlsViewModel.NavigateToPlayerTrackingPage(null);
        _blindsModel.FullScreen = false;
        return true;
    }
}
