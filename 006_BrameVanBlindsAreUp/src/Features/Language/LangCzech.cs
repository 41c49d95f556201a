/*
 * Supplies the Czech strings as a built-in language whose single shared instance is created on
 * first use through a Lazy. LangInfo carries the language's names and code and hands out that
 * instance. The constructor fills LangStrings with one Czech text per LangStringId. Lang.GetString
 * reads these when Czech is the current language or is the base of a custom language.
 */
using System;

namespace BrameVan.BlindsAreUp.Features.Language;

/// <summary>
/// Lang.GetString falls back to other tables, ending at English, for any id missing here, so only
/// the entries present in this table replace the English text.
/// </summary>
public class LangCzech : Lang
{
    /// <summary>
    /// The delegate reads LazyInstance only when it is called, so this field can be initialised
    /// before LazyInstance even though it refers to it.
    /// </summary>
    public static LangInfo LangInfo = new("Czech", "Čeština", "cs", () => LazyInstance.Value);
    /// <summary>
    /// A Lazy given only a factory is thread-safe by default, so calls that race to be first still
    /// build one LangCzech. The constructor is public, though, so code that calls new LangCzech()
    /// directly gets a separate instance with its own dictionary.
    /// </summary>
    public static Lazy<Lang> LazyInstance = new(() => new LangCzech());

    /// <summary>
    /// Passes the shared static LangInfo, so every instance reports the same info object.
    /// </summary>
    public LangCzech() : base(LangInfo)
    {

        // TryGetString returns each value exactly as written unless it is empty or whitespace
        // only. Trailing spaces, as in "1 minuta " and "Full house ", therefore reach the display
        // unchanged. The % marker sits in the same three ids as in the English table:
        // timer_upcoming_break_minutes, sidebar_next_break_in_n_minutes and
        // sidebar_next_break_within_n_seconds. GetOrdinalString picks an ordinal by adding number
        // - 1 to ordinal_first, so 3 gives ordinal_first + 2 and shows "3.". Numbers above 20 skip
        // this table and print as plain digits.
        LangStrings = new()
        {
            { LangStringId.timer_level                       ,"Kolo" },
            { LangStringId.timer_previous                    ,"Předchozí" },
            { LangStringId.timer_next                        ,"Nadcházející" },
            { LangStringId.timer_break                       ,"Přestávka" },
            { LangStringId.timer_break_alt                   ,"Pauza" },
            { LangStringId.timer_upcoming_break              ,"Přestávka na konci kola" },
            { LangStringId.timer_upcoming_break_indefinite   ,"Přestávka bez limitu na konci kola" },
            { LangStringId.timer_upcoming_break_minutes      ,"% min. přestávka na konci kola" },
            { LangStringId.timer_status_paused               ,"Zastaveno" },
            { LangStringId.timer_status_finished             ,"Hotovo" },

            { LangStringId.seating_table                     ,"Stůl" },

            { LangStringId.sidebar_entries_prize_pool        ,"V banku celkem" },
            { LangStringId.sidebar_entries_bounty_pool       ,"Bounty celkem" },

            { LangStringId.sidebar_entries_entries           ,"Vstupů" },
            { LangStringId.sidebar_entries_rebuys            ,"Dokupů" },
            { LangStringId.sidebar_entries_addons            ,"Addonů" },
            { LangStringId.sidebar_entries_bounties          ,"Bounty" },
            { LangStringId.sidebar_entries_extras            ,"Extra" },
            { LangStringId.sidebar_entries_starting_stack    ,"Chipy na startu" },

            { LangStringId.sidebar_playerstats_remaining_players_short           ,"Hráči" },
            { LangStringId.sidebar_playerstats_remaining_players_long            ,"Zbylí hráči" },
            { LangStringId.sidebar_playerstats_average_stack_short               ,"Prům. chipů" },
            { LangStringId.sidebar_playerstats_average_stack_long                ,"Průměrně chipů" },

            { LangStringId.sidebar_next_break_title          ,"Čas do další přestávky" },
            { LangStringId.sidebar_next_break_no_breaks      ,"Žádná přestávka" },
            { LangStringId.sidebar_next_break_no_more_breaks ,"Už žádné další přestávky" },
            { LangStringId.sidebar_next_break_in_n_minutes   ,"% minut" },
            { LangStringId.sidebar_next_break_in_1_minute    ,"1 minuta " },
            { LangStringId.sidebar_next_break_within_1_minute,"Během minuty " },
            { LangStringId.sidebar_next_break_within_n_seconds,"Během % sekund" },

            { LangStringId.sidebar_hand_rankings_royal_flush       ,"Královská postupka" },
            { LangStringId.sidebar_hand_rankings_straight_flush    ,"Postupka v barvě" },
            { LangStringId.sidebar_hand_rankings_four_of_a_kind    ,"Poker" },
            { LangStringId.sidebar_hand_rankings_full_house        ,"Full house " },
            { LangStringId.sidebar_hand_rankings_flush             ,"Barva" },
            { LangStringId.sidebar_hand_rankings_straight          ,"Postupka" },
            { LangStringId.sidebar_hand_rankings_three_of_a_kind   ,"Trojička" },
            { LangStringId.sidebar_hand_rankings_two_pair          ,"Dva pár ly" },
            { LangStringId.sidebar_hand_rankings_pair              ,"Pár " },
            { LangStringId.sidebar_hand_rankings_high_card         ,"Nejvyšší karta" },

            { LangStringId.sidebar_call_the_clock_title         ,"Čas! " },
            { LangStringId.sidebar_call_the_clock_close         ,"Zavřít" },
            { LangStringId.sidebar_call_the_clock_config        ,"Konfig" },
            { LangStringId.sidebar_call_the_clock_time_is_up    ,"Je čas" },

            { LangStringId.ordinal_first                        ,"1." },
            { LangStringId.ordinal_second                       ,"2." },
            { LangStringId.ordinal_third                        ,"3." },
            { LangStringId.ordinal_fourth                       ,"4." },
            { LangStringId.ordinal_fifth                        ,"5." },
            { LangStringId.ordinal_sixth                        ,"6." },
            { LangStringId.ordinal_seventh                      ,"7." },
            { LangStringId.ordinal_eighth                       ,"8." },
            { LangStringId.ordinal_ninth                        ,"9." },
            { LangStringId.ordinal_tenth                        ,"10." },
            { LangStringId.ordinal_eleventh                     ,"11." },
            { LangStringId.ordinal_twelfth                      ,"12." },
            { LangStringId.ordinal_thirteenth                   ,"13." },
            { LangStringId.ordinal_fourteenth                   ,"14." },
            { LangStringId.ordinal_fifteenth                    ,"15." },
            { LangStringId.ordinal_sixteenth                    ,"16." },
            { LangStringId.ordinal_seventeenth                  ,"17." },
            { LangStringId.ordinal_eighteenth                   ,"18." },
            { LangStringId.ordinal_nineteenth                   ,"19." },
            { LangStringId.ordinal_twentieth                    ,"20." },
        };
    }
}
