/*
 * Exposes each string id as a read-only instance property whose getter calls GetString with the
 * same empty first argument and the property's own name, taken by nameof, as the id. Because the
 * id comes from the property itself, the two cannot drift apart in this file, but renaming a
 * property also renames the id it asks for, so each name must keep matching an id in the language
 * data. Nothing is cached here: each read calls GetString again, so a binding that re-reads a
 * property after an update gets whatever GetString returns at that moment.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

/// <summary>
/// One bindable property per LangStringId, holding the current language's string; UpdateAsync and
/// the id updates fill them by name.
/// </summary>
public partial class LangStrings
{
    /// <summary>
    /// Timer texts; the upcoming-break group has separate indefinite and minutes variants, so a
    /// caller picks the wording by case rather than by formatting one string.
    /// </summary>
    public string timer_level => GetString("", nameof(timer_level));
    public string timer_previous => GetString("", nameof(timer_previous));
    public string timer_next => GetString("", nameof(timer_next));
    public string timer_break => GetString("", nameof(timer_break));
    public string timer_break_alt => GetString("", nameof(timer_break_alt));
    public string timer_upcoming_break => GetString("", nameof(timer_upcoming_break));
    public string timer_upcoming_break_indefinite => GetString("", nameof(timer_upcoming_break_indefinite));
    public string timer_upcoming_break_minutes => GetString("", nameof(timer_upcoming_break_minutes));
    public string timer_status_paused => GetString("", nameof(timer_status_paused));
    public string timer_status_finished => GetString("", nameof(timer_status_finished));
    /// <summary>
    /// The only seating id here; the page labels in Lang are plain literals instead of ids.
    /// </summary>
    public string seating_table => GetString("", nameof(seating_table));
    /// <summary>
    /// Entry statistics of the sidebar, one id per counter shown.
    /// </summary>
    public string sidebar_entries_prize_pool => GetString("", nameof(sidebar_entries_prize_pool));
    public string sidebar_entries_bounty_pool => GetString("", nameof(sidebar_entries_bounty_pool));
    public string sidebar_entries_entries => GetString("", nameof(sidebar_entries_entries));
    public string sidebar_entries_rebuys => GetString("", nameof(sidebar_entries_rebuys));
    public string sidebar_entries_addons => GetString("", nameof(sidebar_entries_addons));
    public string sidebar_entries_bounties => GetString("", nameof(sidebar_entries_bounties));
    public string sidebar_entries_extras => GetString("", nameof(sidebar_entries_extras));
    public string sidebar_entries_starting_stack => GetString("", nameof(sidebar_entries_starting_stack));
    /// <summary>
    /// Short and long forms of the same statistic come in pairs, letting the layout choose by
    /// available width.
    /// </summary>
    public string sidebar_playerstats_remaining_players_short => GetString("", nameof(sidebar_playerstats_remaining_players_short));
    public string sidebar_playerstats_remaining_players_long => GetString("", nameof(sidebar_playerstats_remaining_players_long));
    public string sidebar_playerstats_average_stack_short => GetString("", nameof(sidebar_playerstats_average_stack_short));
    public string sidebar_playerstats_average_stack_long => GetString("", nameof(sidebar_playerstats_average_stack_long));
    /// <summary>
    /// Next-break texts cover every case by its own id: no breaks at all, none left, n minutes,
    /// exactly one minute, within one minute, and n seconds.
    /// </summary>
    public string sidebar_next_break_title => GetString("", nameof(sidebar_next_break_title));
    public string sidebar_next_break_no_breaks => GetString("", nameof(sidebar_next_break_no_breaks));
    public string sidebar_next_break_no_more_breaks => GetString("", nameof(sidebar_next_break_no_more_breaks));
    public string sidebar_next_break_in_n_minutes => GetString("", nameof(sidebar_next_break_in_n_minutes));
    public string sidebar_next_break_in_1_minute => GetString("", nameof(sidebar_next_break_in_1_minute));
    public string sidebar_next_break_within_1_minute => GetString("", nameof(sidebar_next_break_within_1_minute));
    public string sidebar_next_break_within_n_seconds => GetString("", nameof(sidebar_next_break_within_n_seconds));
    /// <summary>
    /// Hand rankings are listed from royal flush down to high card, the standard poker order from
    /// strongest to weakest.
    /// </summary>
    public string sidebar_hand_rankings_royal_flush => GetString("", nameof(sidebar_hand_rankings_royal_flush));
    public string sidebar_hand_rankings_straight_flush => GetString("", nameof(sidebar_hand_rankings_straight_flush));
    public string sidebar_hand_rankings_four_of_a_kind => GetString("", nameof(sidebar_hand_rankings_four_of_a_kind));
    public string sidebar_hand_rankings_full_house => GetString("", nameof(sidebar_hand_rankings_full_house));
    public string sidebar_hand_rankings_flush => GetString("", nameof(sidebar_hand_rankings_flush));
    public string sidebar_hand_rankings_straight => GetString("", nameof(sidebar_hand_rankings_straight));
    public string sidebar_hand_rankings_three_of_a_kind => GetString("", nameof(sidebar_hand_rankings_three_of_a_kind));
    public string sidebar_hand_rankings_two_pair => GetString("", nameof(sidebar_hand_rankings_two_pair));
    public string sidebar_hand_rankings_pair => GetString("", nameof(sidebar_hand_rankings_pair));
    public string sidebar_hand_rankings_high_card => GetString("", nameof(sidebar_hand_rankings_high_card));
    /// <summary>
    /// Call-the-clock panel texts: its title, close and config controls, and the time-is-up
    /// message.
    /// </summary>
    public string sidebar_call_the_clock_title => GetString("", nameof(sidebar_call_the_clock_title));
    public string sidebar_call_the_clock_close => GetString("", nameof(sidebar_call_the_clock_close));
    public string sidebar_call_the_clock_config => GetString("", nameof(sidebar_call_the_clock_config));
    public string sidebar_call_the_clock_time_is_up => GetString("", nameof(sidebar_call_the_clock_time_is_up));
    /// <summary>
    /// Twenty ordinal ids, first through twentieth, each spelled out as its own id, so a place
    /// beyond twentieth has no id here.
    /// </summary>
    public string ordinal_first => GetString("", nameof(ordinal_first));
    public string ordinal_second => GetString("", nameof(ordinal_second));
    public string ordinal_third => GetString("", nameof(ordinal_third));
    public string ordinal_fourth => GetString("", nameof(ordinal_fourth));
    public string ordinal_fifth => GetString("", nameof(ordinal_fifth));
    public string ordinal_sixth => GetString("", nameof(ordinal_sixth));
    public string ordinal_seventh => GetString("", nameof(ordinal_seventh));
    public string ordinal_eighth => GetString("", nameof(ordinal_eighth));
    public string ordinal_ninth => GetString("", nameof(ordinal_ninth));
    public string ordinal_tenth => GetString("", nameof(ordinal_tenth));
    public string ordinal_eleventh => GetString("", nameof(ordinal_eleventh));
    public string ordinal_twelfth => GetString("", nameof(ordinal_twelfth));
    public string ordinal_thirteenth => GetString("", nameof(ordinal_thirteenth));
    public string ordinal_fourteenth => GetString("", nameof(ordinal_fourteenth));
    public string ordinal_fifteenth => GetString("", nameof(ordinal_fifteenth));
    public string ordinal_sixteenth => GetString("", nameof(ordinal_sixteenth));
    public string ordinal_seventeenth => GetString("", nameof(ordinal_seventeenth));
    public string ordinal_eighteenth => GetString("", nameof(ordinal_eighteenth));
    public string ordinal_nineteenth => GetString("", nameof(ordinal_nineteenth));
    public string ordinal_twentieth => GetString("", nameof(ordinal_twentieth));
}
