/*
 * Keys for each localizable text string, grouped by name prefix into timer, seating, sidebar and
 * ordinal strings.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

public enum LangStringId
{
    timer_level,
    timer_previous,
    timer_next,
    timer_break,
    timer_break_alt,
    timer_upcoming_break,
    timer_upcoming_break_indefinite,
    timer_upcoming_break_minutes,
    timer_status_paused,
    timer_status_finished,

    seating_table,

    sidebar_entries_prize_pool,
    sidebar_entries_bounty_pool,
    sidebar_entries_entries,
    sidebar_entries_rebuys,
    sidebar_entries_addons,
    sidebar_entries_bounties,
    sidebar_entries_extras,
    sidebar_entries_starting_stack,

    sidebar_playerstats_remaining_players_short,
    sidebar_playerstats_remaining_players_long,
    sidebar_playerstats_average_stack_short,
    sidebar_playerstats_average_stack_long,

    sidebar_next_break_title,
    sidebar_next_break_no_breaks,
    sidebar_next_break_no_more_breaks,
    /// <summary>
    /// The next-break countdown has separate keys for several minutes, exactly one minute, and the
    /// final minute measured in seconds, so each case can be worded on its own.
    /// </summary>
    sidebar_next_break_in_n_minutes,
    sidebar_next_break_in_1_minute,
    sidebar_next_break_within_1_minute,
    sidebar_next_break_within_n_seconds,

    /// <summary>
    /// Hand rankings are declared from strongest to weakest, so their declaration order follows
    /// poker hand strength.
    /// </summary>
    sidebar_hand_rankings_royal_flush,
    sidebar_hand_rankings_straight_flush,
    sidebar_hand_rankings_four_of_a_kind,
    sidebar_hand_rankings_full_house,
    sidebar_hand_rankings_flush,
    sidebar_hand_rankings_straight,
    sidebar_hand_rankings_three_of_a_kind,
    sidebar_hand_rankings_two_pair,
    sidebar_hand_rankings_pair,
    sidebar_hand_rankings_high_card,

    sidebar_call_the_clock_title,
    sidebar_call_the_clock_close,
    sidebar_call_the_clock_config,
    sidebar_call_the_clock_time_is_up,

    /// <summary>
    /// Ordinal words run from first to twentieth in order, twenty keys in all, with no key past
    /// twentieth.
    /// </summary>
    ordinal_first,
    ordinal_second,
    ordinal_third,
    ordinal_fourth,
    ordinal_fifth,
    ordinal_sixth,
    ordinal_seventh,
    ordinal_eighth,
    ordinal_ninth,
    ordinal_tenth,
    ordinal_eleventh,
    ordinal_twelfth,
    ordinal_thirteenth,
    ordinal_fourteenth,
    ordinal_fifteenth,
    ordinal_sixteenth,
    ordinal_seventeenth,
    ordinal_eighteenth,
    ordinal_nineteenth,
    ordinal_twentieth,
}
