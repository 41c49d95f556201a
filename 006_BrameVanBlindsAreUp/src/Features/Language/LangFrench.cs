/*
 * Supplies the French strings as a built-in language whose single instance is built on first
 * request. LangInfo names the language and returns LazyInstance.Value. The private constructor is
 * the only place LangStrings is filled, so every lookup through Lang.TryGetString sees the same
 * dictionary.
 */
using System;

namespace BrameVan.BlindsAreUp.Features.Language;

/// <summary>
/// These texts are used when French is the current language or the base of a custom language. Ids
/// that French lacks fall through Lang.GetString to English.
/// </summary>
public class LangFrench : Lang
{
    /// <summary>
    /// The lambda waits to read LazyInstance until LangInfo's instance delegate runs, so this field
    /// can be initialised first without seeing a null Lazy.
    /// </summary>
    public static LangInfo LangInfo = new("French", "Français", "fr", () => LazyInstance.Value);
    /// <summary>
    /// The default Lazy mode is thread-safe, so calls that race to be first still build a single
    /// LangFrench. With the constructor private, this Lazy is the only way an instance gets made.
    /// </summary>
    public static Lazy<Lang> LazyInstance = new(() => new LangFrench());

    /// <summary>
    /// Passes the shared static LangInfo, which is already set because the static initialisers
    /// finish before the Lazy factory can call this constructor.
    /// </summary>
    private LangFrench() : base(LangInfo)
    {

        // Several sidebar labels end in " :" with a space before the colon, and TryGetString
        // returns them unchanged since only blank values count as missing.
        // sidebar_next_break_no_breaks and sidebar_next_break_no_more_breaks share the text "Pas
        // de pauses", so both states read the same on screen. GetOrdinalString reaches the
        // ordinals by an offset from ordinal_first, so 1 gives "1er" and 2 gives "2e".
        LangStrings = new()
        {
            { LangStringId.timer_level                        ,"Niveau" },
            { LangStringId.timer_previous                     ,"Précédent" },
            { LangStringId.timer_next                         ,"Suivant" },
            { LangStringId.timer_break                        ,"PAUSE" },
            { LangStringId.timer_break_alt                    ,"Pause" },
            { LangStringId.timer_upcoming_break               ,"Pause à la fin de ce niveau" },
            { LangStringId.timer_upcoming_break_indefinite    ,"Pause indéfinie à la fin de ce niveau" },
            { LangStringId.timer_upcoming_break_minutes       ,"Pause de % minutes à la fin de ce niveau" },
            { LangStringId.timer_status_paused                ,"En pause" },
            { LangStringId.timer_status_finished              ,"Tournoi terminé" },

            { LangStringId.seating_table                      ,"Table" },

            { LangStringId.sidebar_entries_prize_pool         ,"Dotation :" },
            { LangStringId.sidebar_entries_bounty_pool        ,"Total Bonus :" },

            { LangStringId.sidebar_entries_entries            ,"Caves :" },
            { LangStringId.sidebar_entries_rebuys             ,"Recaves :" },
            { LangStringId.sidebar_entries_addons             ,"Add-ons :" },
            { LangStringId.sidebar_entries_bounties           ,"Bonus :" },
            { LangStringId.sidebar_entries_extras             ,"Supplémentaire :" },
            { LangStringId.sidebar_entries_starting_stack     ,"Jetons de Départ :" },

            { LangStringId.sidebar_playerstats_remaining_players_short ,"Joueurs :" },
            { LangStringId.sidebar_playerstats_remaining_players_long  ,"Joueurs Restants" },
            { LangStringId.sidebar_playerstats_average_stack_short     ,"Moyenne de Jetons :" },
            { LangStringId.sidebar_playerstats_average_stack_long      ,"Moyenne de Jetons" },

            { LangStringId.sidebar_next_break_title           ,"Prochaine pause" },
            { LangStringId.sidebar_next_break_no_breaks       ,"Pas de pauses" },
            { LangStringId.sidebar_next_break_no_more_breaks  ,"Pas de pauses" },
            { LangStringId.sidebar_next_break_in_n_minutes    ,"% minutes" },
            { LangStringId.sidebar_next_break_in_1_minute     ,"1 minute" },
            { LangStringId.sidebar_next_break_within_1_minute ,"Moins de 1 minute" },
            { LangStringId.sidebar_next_break_within_n_seconds,"Moins de % secondes" },

            { LangStringId.sidebar_hand_rankings_royal_flush       ,"Quinte Flush Royale" },
            { LangStringId.sidebar_hand_rankings_straight_flush    ,"Quinte Flush" },
            { LangStringId.sidebar_hand_rankings_four_of_a_kind    ,"Carré" },
            { LangStringId.sidebar_hand_rankings_full_house        ,"Main Pleine" },
            { LangStringId.sidebar_hand_rankings_flush             ,"Couleur" },
            { LangStringId.sidebar_hand_rankings_straight          ,"Quinte" },
            { LangStringId.sidebar_hand_rankings_three_of_a_kind   ,"Brelan" },
            { LangStringId.sidebar_hand_rankings_two_pair          ,"Double Paire" },
            { LangStringId.sidebar_hand_rankings_pair              ,"Paire" },
            { LangStringId.sidebar_hand_rankings_high_card         ,"Carte Haute" },

            { LangStringId.sidebar_call_the_clock_title        ,"Horloge !" },
            { LangStringId.sidebar_call_the_clock_close        ,"Fermer" },
            { LangStringId.sidebar_call_the_clock_config       ,"Configurer" },
            { LangStringId.sidebar_call_the_clock_time_is_up   ,"C'EST L'HEURE !" },

            { LangStringId.ordinal_first                    ,"1er" },
            { LangStringId.ordinal_second                   ,"2e" },
            { LangStringId.ordinal_third                    ,"3e" },
            { LangStringId.ordinal_fourth                   ,"4e" },
            { LangStringId.ordinal_fifth                    ,"5e" },
            { LangStringId.ordinal_sixth                    ,"6e" },
            { LangStringId.ordinal_seventh                  ,"7e" },
            { LangStringId.ordinal_eighth                   ,"8e" },
            { LangStringId.ordinal_ninth                    ,"9e" },
            { LangStringId.ordinal_tenth                    ,"10e" },
            { LangStringId.ordinal_eleventh                 ,"11e" },
            { LangStringId.ordinal_twelfth                  ,"12e" },
            { LangStringId.ordinal_thirteenth               ,"13e" },
            { LangStringId.ordinal_fourteenth               ,"14e" },
            { LangStringId.ordinal_fifteenth                ,"15e" },
            { LangStringId.ordinal_sixteenth                ,"16e" },
            { LangStringId.ordinal_seventeenth              ,"17e" },
            { LangStringId.ordinal_eighteenth               ,"18e" },
            { LangStringId.ordinal_nineteenth               ,"19e" },
            { LangStringId.ordinal_twentieth                ,"20e" },
        };
    }
}
