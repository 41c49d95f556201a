/*
 * Provides the Norwegian translation. A static LangInfo carries the names "Norwegian" and "Norsk"
 * and the code "no". A single lazily created LangNorwegian fills the base class's LangStrings
 * table. The constructor is private, so LazyInstance, reached through LangInfo.GetInstance, is the
 * only way to obtain the object. Nothing is built until the language is first requested, for
 * example when LoadSettings finds "Norwegian" stored.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

public class LangNorwegian : Lang
{
	/// <summary>
	/// LangManager.LoadLanguages adds this same object to its list. IsEnglish and the list's
	/// IndexOf then identify it by reference, so it must stay a single static instance.
	/// GetBuiltInLanguage resolves both "norwegian" and "norsk" to it, ignoring case.
	/// </summary>
	public static LangInfo LangInfo = new ( 
		englishName: "Norwegian",
		localName: "Norsk",
		code: "no",
		getInstance: () => LazyInstance.Value );

	/// <summary>
	/// The lambda reads LazyInstance only when invoked, after both static fields are set. Declaring
	/// LangInfo first therefore does no harm, and the Lazy wrapper guarantees one constructor call.
	/// </summary>
	public static Lazy<Lang> LazyInstance = new (() => new LangNorwegian());

	/// <summary>
	/// Private, so code outside this class cannot create a second copy with its own dictionary.
	/// </summary>
	private LangNorwegian()
		: base(LangInfo)
	{
        // Because each pair goes through Dictionary.Add, a duplicate key throws an exception on
        // first use of the language rather than silently overwriting. The minute and second
        // entries carry the same % marker as the other languages, here placed before "Minutt" or
        // after "om". Keep it when editing. The ordinal entries are bare numerals from "1" to
        // "20".
        LangStrings = new Dictionary<LangStringId, string>
        {
			{ LangStringId.timer_level, "Nivå" },
			{ LangStringId.timer_previous, "Forrige" },
			{ LangStringId.timer_next, "Neste" },
			{ LangStringId.timer_break, "PAUSE" },
			{ LangStringId.timer_break_alt, "Pause" },
			{ LangStringId.timer_upcoming_break, "Pause ved slutten av dette nivået" },
			{ LangStringId.timer_upcoming_break_indefinite, "Ubestemt pause ved slutten av dette nivået" },
			{ LangStringId.timer_upcoming_break_minutes, "% Minutt pause ved slutten av dette nivået" },
			{ LangStringId.timer_status_paused, "Pauset" },
			{ LangStringId.timer_status_finished, "Ferfig" },

			{ LangStringId.seating_table, "Bord" },

			{ LangStringId.sidebar_entries_prize_pool, "Premiepott:" },
			{ LangStringId.sidebar_entries_bounty_pool, "Bounty Pott:" },
			{ LangStringId.sidebar_entries_entries, "Deltakere:" },
			{ LangStringId.sidebar_entries_rebuys, "" },
			{ LangStringId.sidebar_entries_addons, "" },
			{ LangStringId.sidebar_entries_bounties, "" },
			{ LangStringId.sidebar_entries_extras, "Ekstra:" },
			{ LangStringId.sidebar_entries_starting_stack, "Start stack:" },
			{ LangStringId.sidebar_playerstats_remaining_players_short, "Spillere:" },
			{ LangStringId.sidebar_playerstats_remaining_players_long, "Spillere igjen:" },
			{ LangStringId.sidebar_playerstats_average_stack_short, "Gjennomsn. stack:" },
			{ LangStringId.sidebar_playerstats_average_stack_long, "Gjennomsnittlig stack" },

			{ LangStringId.sidebar_next_break_title, "Tid før neste pause" },
			{ LangStringId.sidebar_next_break_no_breaks, "Ingen pauser" },
			{ LangStringId.sidebar_next_break_no_more_breaks, "Ingen flere pauser" },
			{ LangStringId.sidebar_next_break_in_n_minutes, "% minutter" },
			{ LangStringId.sidebar_next_break_in_1_minute, "1 minutt" },
			{ LangStringId.sidebar_next_break_within_1_minute, "om 1 min" },
			{ LangStringId.sidebar_next_break_within_n_seconds, "om % sek" },
			 
			{ LangStringId.sidebar_hand_rankings_royal_flush, "" },
			{ LangStringId.sidebar_hand_rankings_straight_flush, "" },
			{ LangStringId.sidebar_hand_rankings_four_of_a_kind, "Fire like" },
			{ LangStringId.sidebar_hand_rankings_full_house, "Fullt hus" },
			{ LangStringId.sidebar_hand_rankings_flush, "" },
			{ LangStringId.sidebar_hand_rankings_straight, "" },
			{ LangStringId.sidebar_hand_rankings_three_of_a_kind, "Tre like" },
			{ LangStringId.sidebar_hand_rankings_two_pair, "To par" },
			{ LangStringId.sidebar_hand_rankings_pair, "Par" },
			{ LangStringId.sidebar_hand_rankings_high_card, "Høyt kort" },

			{ LangStringId.sidebar_call_the_clock_title, "Ring klokken" },
			{ LangStringId.sidebar_call_the_clock_close, "Lukk" },
			{ LangStringId.sidebar_call_the_clock_config, "Konfig" },
			{ LangStringId.sidebar_call_the_clock_time_is_up, "Tiden er ute" },

			{ LangStringId.ordinal_first, "1" },
			{ LangStringId.ordinal_second, "2" },
			{ LangStringId.ordinal_third, "3" },
			{ LangStringId.ordinal_fourth, "4" },
			{ LangStringId.ordinal_fifth, "5" },
			{ LangStringId.ordinal_sixth, "6" },
			{ LangStringId.ordinal_seventh, "7" },
			{ LangStringId.ordinal_eighth, "8" },
			{ LangStringId.ordinal_ninth, "9" },
			{ LangStringId.ordinal_tenth, "10" },
			{ LangStringId.ordinal_eleventh, "11" },
			{ LangStringId.ordinal_twelfth, "12" },
			{ LangStringId.ordinal_thirteenth, "13" },
			{ LangStringId.ordinal_fourteenth, "14" },
			{ LangStringId.ordinal_fifteenth, "15" },
			{ LangStringId.ordinal_sixteenth, "16" },
			{ LangStringId.ordinal_seventeenth, "17" },
			{ LangStringId.ordinal_eighteenth, "18" },
			{ LangStringId.ordinal_nineteenth, "19" },
			{ LangStringId.ordinal_twentieth, "20" },
        };
	}
}
