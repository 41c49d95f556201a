/*
 * Sidebar tile with a two-column table of money and entry figures. The prize pool row always
 * appears. In tournament view, rows for bounty pool, entries, rebuys, add-ons, bounties and extras
 * follow, each only when its flag allows. Instead of Bind, it subscribes directly to
 * PropertyChanged on the chip stack sizes and the payout calculator, filters for the property
 * names Update reads, and schedules a rebuild through UpdateDelayed, as the language bindings also
 * do. Each Update rebuilds the table from zero rows and sets the line count to the row count plus
 * one. Tapping opens the money and prizes page.
 */
using System.ComponentModel;
using XLib;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public class PrizePoolSideComp : SidebarComponent
{
    /// <summary>
    /// Both are taken from _blindsModel in the constructor. _stackSizes supplies only the rebuy and
    /// add-on availability flags.
    /// </summary>
    XChipStackSizes _stackSizes;
    XPayoutCalculatorModel _payoutCalculatorModel;
    XLib.Views.XAutoSizeTextTable _prizePoolTable;

    [Preserve]
    public PrizePoolSideComp(XPagesViewModel controlsViewModel)
    : base(SidebarComponentType.PrizePool, controlsViewModel)
    {
        _stackSizes = _blindsModel.BlindSchedule.ChipStacks;
        _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;

        _prizePoolTable = new XLib.Views.XAutoSizeTextTable(nameof(_prizePoolTable))
        {
            Margins = new XThickness(0, 0, 0, 6),
        };
        // Label column weighted 5 against 3 for the value column.
        _prizePoolTable.SetColumnWeight(0, 5);
        _prizePoolTable.SetColumnWeight(1, 3);

        // The table fills the width but not the height.
        _prizePoolTable.FillParent = false;
        _prizePoolTable.WidthFillParent = true;

        Add(_prizePoolTable);

        // Change events from both models are filtered by property name in the handlers below, so
        // unrelated changes cause no rebuild.
        _stackSizes.PropertyChanged += _stackSizes_PropertyChanged;
        _payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

        Update();

        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_prize_pool), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_bounty_pool), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_entries), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_rebuys), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_addons), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_bounties), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_entries_extras), UpdateDelayed);
    }

    /// <summary>
    /// RebuysAvailable and AddOnsAvailable are the only _stackSizes properties Update reads, so
    /// only they schedule a rebuild.
    /// </summary>
    private void _stackSizes_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(XChipStackSizes.RebuysAvailable):
            case nameof(XChipStackSizes.AddOnsAvailable):
                UpdateDelayed();
                break;
        }
    }

    /// <summary>
    /// The listed names are exactly the payout calculator members Update reads, including the flags
    /// that add or drop rows. Any other property change is ignored.
    /// </summary>
    private void _payoutCalculatorModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(XPayoutCalculatorModel.PrizePoolString):
            case nameof(XPayoutCalculatorModel.ShowTournamentView):
            case nameof(XPayoutCalculatorModel.ShowBounties):
            case nameof(XPayoutCalculatorModel.BountyAmount):
            case nameof(XPayoutCalculatorModel.BountiesUser):
            case nameof(XPayoutCalculatorModel.Players):
            case nameof(XPayoutCalculatorModel.Rebuys):
            case nameof(XPayoutCalculatorModel.AddOns):
            case nameof(XPayoutCalculatorModel.Extras):
            case nameof(XPayoutCalculatorModel.ShowExtras):
                UpdateDelayed();
                break;
        }
    }

    protected override void Update()
    {
        SuspendLayout(null);

        // Each rebuild starts from zero rows and two columns, and row counts up as rows are
        // written, so rows hidden by a flag leave no gaps.
        _prizePoolTable.SetTableSize(0, 2);
        int row = 0;

        SetRowText(_prizePoolTable, row,
            LangStringId.sidebar_entries_prize_pool, _payoutCalculatorModel.PrizePoolString);
        row++;

        // Outside tournament view only the prize pool row is shown, giving a line count of 2.
        if (_payoutCalculatorModel.ShowTournamentView)
        {
            if (_payoutCalculatorModel.ShowBounties)
            {
                // Bounty pool is BountyAmount times BountiesUser, formatted as money. For example,
                // 20 × 15 gives 300.
                var text = _payoutCalculatorModel.FormatMoneyAmount(
                    _payoutCalculatorModel.BountyAmount * _payoutCalculatorModel.BountiesUser);
                SetRowText(_prizePoolTable, row, LangStringId.sidebar_entries_bounty_pool, text);
                row++;
            }

            SetRowText(_prizePoolTable, row,
                LangStringId.sidebar_entries_entries, _payoutCalculatorModel.Players.ToString("N0"));
            row++;

            // Rebuy and add-on rows depend on the chip stack flags, while the bounty and extras
            // rows depend on calculator flags.
            if (_stackSizes.RebuysAvailable)
            {
                SetRowText(_prizePoolTable, row,
                    LangStringId.sidebar_entries_rebuys, _payoutCalculatorModel.Rebuys.ToString("N0"));
                row++;
            }

            if (_stackSizes.AddOnsAvailable)
            {
                SetRowText(_prizePoolTable, row,
                    LangStringId.sidebar_entries_addons, _payoutCalculatorModel.AddOns.ToString("N0"));
                row++;
            }

            if (_payoutCalculatorModel.ShowBounties)
            {
                SetRowText(_prizePoolTable, row,
                    LangStringId.sidebar_entries_bounties, _payoutCalculatorModel.BountiesUser.ToString("N0"));
                row++;
            }

            if (_payoutCalculatorModel.ShowExtras)
            {
                SetRowText(_prizePoolTable, row,
                    LangStringId.sidebar_entries_extras, _payoutCalculatorModel.Extras.ToString("N0"));
                row++;
            }
        }

        ResumeLayout(null);

        // Row count plus one. For example, tournament view with bounties and rebuys but no add-ons
        // or extras has 5 rows (prize pool, bounty pool, entries, rebuys, bounties), giving 6
        // lines.
        LineCount = _prizePoolTable.RowCount + 1;
    }

    /// <summary>
    /// Passes MaxFontSize on so the table's text keeps to the component's cap.
    /// </summary>
    protected override void OnMaxFontSizeChanged()
    {
        base.OnMaxFontSizeChanged();
        _prizePoolTable.MaxFontSize = MaxFontSize;
    }

    /// <summary>
    /// Only the prize pool label gets a trailing space appended, and the other labels are used as
    /// Lang returns them. The value column is right-aligned against the left-aligned label.
    /// </summary>
    void SetRowText(XLib.Views.XAutoSizeTextTable table, int row, LangStringId langId, string text)
    {
        if (langId == LangStringId.sidebar_entries_prize_pool)
            table.SetCellText(row, 0, Lang.GetString(langId) + " ", false);
        else
            table.SetCellText(row, 0, Lang.GetString(langId), false);
        table.SetCellText(row, 1, text, true);
        table.SetCellAlignment(row, 0, XContentAlignment.MiddleLeft);
        table.SetCellAlignment(row, 1, XContentAlignment.MiddleRight);
    }

    protected override bool OnComponentClicked()
    {
        base.OnComponentClicked();
        // Opens the money and prizes page, then clears full screen.
        _controlsViewModel.NavigateTo(XPageViewType.MoneyAndPrizes);
        _blindsModel.FullScreen = false;
        return true;
    }
}
