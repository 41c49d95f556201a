/*
 * Sidebar tile that lists the ten poker hand rankings as localized text, one per line, from royal
 * flush down to high card. It reuses TextSideComp and starts with empty text, which the first
 * Update call fills in. Each ranking's language string is bound separately, so a change to any one
 * of them schedules a rebuild through UpdateDelayed. Tapping the tile opens the display settings
 * page and turns full screen off.
 */
using System.Text;
using XLib;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public class HandRankingsSideComp : TextSideComp
{
    [Preserve]
    public HandRankingsSideComp(XPagesViewModel controlsViewModel)
    : base(SidebarComponentType.HandRankings, controlsViewModel, "")
    {
        BorderAbove = true;

        // Text is built once before the bindings are set up, so the tile has content even if no
        // language string ever changes.
        Update();

        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_royal_flush), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_straight_flush), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_four_of_a_kind), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_full_house), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_flush), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_straight), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_three_of_a_kind), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_two_pair), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_pair), UpdateDelayed);
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_hand_rankings_high_card), UpdateDelayed);
    }

    /// <summary>
    /// Rebuilds the whole text from the current language strings on every call rather than patching
    /// single lines. The order of the appends is the order shown on screen.
    /// </summary>
    protected override void Update()
    {
        StringBuilder sb = new();
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_royal_flush));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_straight_flush));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_four_of_a_kind));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_full_house));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_flush));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_straight));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_three_of_a_kind));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_two_pair));
        sb.AppendLine(Lang.GetString(LangStringId.sidebar_hand_rankings_pair));
        // Append, not AppendLine, so the text has no trailing line break and no empty last line.
        sb.Append(Lang.GetString(LangStringId.sidebar_hand_rankings_high_card));
        Text = sb.ToString();
    }

    /// <summary>
    /// Navigation happens after the base click handling, and full screen is cleared so the target
    /// page can be seen.
    /// </summary>
    protected override bool OnComponentClicked()
    {
        base.OnComponentClicked();
        _controlsViewModel.NavigateTo(XPageViewType.DisplaySettings);
        _blindsModel.FullScreen = false;
        return true;
    }
}
