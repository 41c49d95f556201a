/*
 * Supplies the English strings, the table every lookup ends on. Lang.English returns the single
 * Instance built here. Lang.GetString checks it last, after the current language and, for a custom
 * language, its base, and returns "" only when English also lacks the id. SetCurrentLang also
 * hands English to LangManager as the default base.
 */
using System.Collections.Generic;

namespace BrameVan.BlindsAreUp.Features.Language;

/// <summary>
/// Because English is the last fallback, an id left out of this table shows as an empty string
/// whenever the current language and any base also miss it.
/// </summary>
public class LangEnglish : Lang
{
    /// <summary>
    /// Static initialisers run in textual order, so LangInfo must stay above Instance. The Instance
    /// constructor passes LangInfo to the base class, and swapping the two lines would pass null.
    /// The delegate only reads Instance when it is called, which is after both fields are set.
    /// </summary>
    public static LangInfo LangInfo = new("English", "English", "en", () => Instance);
    /// <summary>
    /// Built as soon as the class is first touched, unlike the French and Czech instances, which
    /// wait until first requested. The private constructor leaves this as the only instance.
    /// </summary>
    public static LangEnglish Instance = new();

    /// <summary>
    /// LangStrings must be assigned here because the base class starts it as null!, and
    /// TryGetString calls TryGetValue on it directly, which fails on a null dictionary.
    /// </summary>
    private LangEnglish() : base(LangInfo)
    {
        // The ordinals 1st to 20th cover the 1 to 20 range of GetOrdinalString. For example, 12
        // looks up ordinal_first + 11 and yields "12th", while 21 skips the table and returns
        // "21". The % marker appears here in timer_upcoming_break_minutes,
        // sidebar_next_break_in_n_minutes and sidebar_next_break_within_n_seconds, and the French
        // and Czech tables keep it in the same three ids.
        LangStrings = new()
        {
            { LangStringId.timer_level                        ,"Level" },
            { LangStringId.timer_previous                     ,"Previous" },
            { LangStringId.timer_next                         ,"Next" },
            { LangStringId.timer_break                        ,"BREAK" },
            { LangStringId.timer_break_alt                    ,"Pause" },
            { LangStringId.timer_upcoming_break               ,"Break at end of this level" },
            { LangStringId.timer_upcoming_break_indefinite    ,"Indefinite Break at end of this level" },
            { LangStringId.timer_upcoming_break_minutes       ,"% Minute Break at end of this level" },
            { LangStringId.timer_status_paused                ,"Paused" },
            { LangStringId.timer_status_finished              ,"Finished" },

            { LangStringId.seating_table                      ,"Table" },

            { LangStringId.sidebar_entries_prize_pool         ,"Prize Pool:" },
            { LangStringId.sidebar_entries_bounty_pool        ,"Bounty Pool:" },

            { LangStringId.sidebar_entries_entries            ,"Entries:" },
            { LangStringId.sidebar_entries_rebuys             ,"Rebuys:" },
            { LangStringId.sidebar_entries_addons             ,"Add-ons:" },
            { LangStringId.sidebar_entries_bounties           ,"Bounties:" },
            { LangStringId.sidebar_entries_extras             ,"Extras:" },
            { LangStringId.sidebar_entries_starting_stack     ,"Starting Stack:" },

            { LangStringId.sidebar_playerstats_remaining_players_short ,"Players:" },
            { LangStringId.sidebar_playerstats_remaining_players_long  ,"Players Left" },
            { LangStringId.sidebar_playerstats_average_stack_short     ,"Avg Stack:" },
            { LangStringId.sidebar_playerstats_average_stack_long      ,"Average Stack" },

            { LangStringId.sidebar_next_break_title           ,"Time to Next Break" },
            { LangStringId.sidebar_next_break_no_breaks       ,"No Breaks" },
            { LangStringId.sidebar_next_break_no_more_breaks  ,"No more breaks" },
            { LangStringId.sidebar_next_break_in_n_minutes    ,"% minutes" },
            { LangStringId.sidebar_next_break_in_1_minute     ,"1 minute" },
            { LangStringId.sidebar_next_break_within_1_minute ,"within 1 min" },
            { LangStringId.sidebar_next_break_within_n_seconds,"within % secs" },

            { LangStringId.sidebar_hand_rankings_royal_flush       ,"Royal Flush" },
            { LangStringId.sidebar_hand_rankings_straight_flush    ,"Straight Flush" },
            { LangStringId.sidebar_hand_rankings_four_of_a_kind    ,"Four of a Kind" },
            { LangStringId.sidebar_hand_rankings_full_house        ,"Full House" },
            { LangStringId.sidebar_hand_rankings_flush             ,"Flush" },
            { LangStringId.sidebar_hand_rankings_straight          ,"Straight" },
            { LangStringId.sidebar_hand_rankings_three_of_a_kind   ,"Three of a Kind" },
            { LangStringId.sidebar_hand_rankings_two_pair          ,"Two Pair" },
            { LangStringId.sidebar_hand_rankings_pair              ,"Pair" },
            { LangStringId.sidebar_hand_rankings_high_card         ,"High Card" },

            { LangStringId.sidebar_call_the_clock_title        ,"Call the Clock!" },
            { LangStringId.sidebar_call_the_clock_close        ,"Close" },
            { LangStringId.sidebar_call_the_clock_config       ,"Config" },
            { LangStringId.sidebar_call_the_clock_time_is_up   ,"TIME'S UP!" },

            { LangStringId.ordinal_first                       ,"1st" },
            { LangStringId.ordinal_second                      ,"2nd" },
            { LangStringId.ordinal_third                       ,"3rd" },
            { LangStringId.ordinal_fourth                      ,"4th" },
            { LangStringId.ordinal_fifth                       ,"5th" },
            { LangStringId.ordinal_sixth                       ,"6th" },
            { LangStringId.ordinal_seventh                     ,"7th" },
            { LangStringId.ordinal_eighth                      ,"8th" },
            { LangStringId.ordinal_ninth                       ,"9th" },
            { LangStringId.ordinal_tenth                       ,"10th" },
            { LangStringId.ordinal_eleventh                    ,"11th" },
            { LangStringId.ordinal_twelfth                     ,"12th" },
            { LangStringId.ordinal_thirteenth                  ,"13th" },
            { LangStringId.ordinal_fourteenth                  ,"14th" },
            { LangStringId.ordinal_fifteenth                   ,"15th" },
            { LangStringId.ordinal_sixteenth                   ,"16th" },
            { LangStringId.ordinal_seventeenth                 ,"17th" },
            { LangStringId.ordinal_eighteenth                  ,"18th" },
            { LangStringId.ordinal_nineteenth                  ,"19th" },
            { LangStringId.ordinal_twentieth                   ,"20th" },
        };
    }
}
