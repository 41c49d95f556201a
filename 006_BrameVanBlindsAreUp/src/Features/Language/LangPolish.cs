/*
 * Provides the Polish translation. Its static LangInfo holds "Polish", the local name "Polski" and
 * the code "pl". Its constructor, run once through a Lazy wrapper, fills the base class's
 * LangStrings table. LangManager registers the info object, and LangInfo.GetInstance returns the
 * shared LangPolish, so all callers see one table.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

public class LangPolish : Lang
{
	/// <summary>
	/// Selecting the language by name goes through these strings. LoadSettings matches the stored
	/// "Polish" case-insensitively, and GetBuiltInLanguage also accepts "polski" or "POLSKI".
	/// Renaming EnglishName breaks the first for users who saved the old name.
	/// </summary>
	public static LangInfo LangInfo = new ( 
		englishName: "Polish", 
		localName: "Polski",
		code: "pl",
		getInstance: () => LazyInstance.Value );

	/// <summary>
	/// The factory runs at most once, on the first GetInstance call, even if two threads ask at the
	/// same moment. This is Lazy&lt;T&gt;'s default thread-safe mode.
	/// </summary>
	public static Lazy<Lang> LazyInstance = new (() => new LangPolish());

	/// <summary>
	/// Private, so LazyInstance is the single source of LangPolish objects. The base call receives
	/// LangInfo, which static initialization has already set.
	/// </summary>
	private LangPolish()
		: base(LangInfo)
	{
        // Dictionary collection initializers call Add, so repeating a LangStringId here throws
        // when the instance is first built. The % marker in the break entries keeps its position
        // for Polish word order, for example leading "% min. przerwa po zakończeniu tego poziomu".
        // Keep it when editing. Ordinals follow the digits-plus-period form, "1." to "20.",
        // covering places 1 to 20.
        LangStrings = new Dictionary<LangStringId, string>
        {
			{ LangStringId.timer_level, "Poziom" },
			{ LangStringId.timer_previous, "Poprzedni" },
			{ LangStringId.timer_next, "Następny" },
			{ LangStringId.timer_break, "PRZERWA" },
			{ LangStringId.timer_break_alt, "Przerwa" },
			{ LangStringId.timer_upcoming_break, "Przerwa po zakończeniu tego poziomu" },
			{ LangStringId.timer_upcoming_break_indefinite, "Niezdefiniowana przerwa po zakończeniu tego poziomu" },
			{ LangStringId.timer_upcoming_break_minutes, "% min. przerwa po zakończeniu tego poziomu" },
			{ LangStringId.timer_status_paused, "Wstrzymany" },
			{ LangStringId.timer_status_finished, "Zakończony" },

			{ LangStringId.seating_table, "Stół" },

			{ LangStringId.sidebar_entries_prize_pool, "Pula nagród:" },
			{ LangStringId.sidebar_entries_bounty_pool, "Pula bounty:" },
			{ LangStringId.sidebar_entries_entries, "Liczba wejść:" },
			{ LangStringId.sidebar_entries_rebuys, "Liczba rebuyów:" },        
			{ LangStringId.sidebar_entries_addons, "Addony:" },
			{ LangStringId.sidebar_entries_bounties, "Nagrody bounty:" },
			{ LangStringId.sidebar_entries_extras, "Dodatkowe:" },
			{ LangStringId.sidebar_entries_starting_stack, "Początkowy stack:" },
			{ LangStringId.sidebar_playerstats_remaining_players_short, "Graczy w grze:" },
			{ LangStringId.sidebar_playerstats_remaining_players_long, "Graczy w grze" },
			{ LangStringId.sidebar_playerstats_average_stack_short, "Średni stack:" },
			{ LangStringId.sidebar_playerstats_average_stack_long, "Średni stack" },

			{ LangStringId.sidebar_next_break_title, "Czas do następnej przerwy" },
			{ LangStringId.sidebar_next_break_no_breaks, "BEZ PRZERW" },
			{ LangStringId.sidebar_next_break_no_more_breaks, "KONIEC PRZERW" },
			{ LangStringId.sidebar_next_break_in_n_minutes, "% min." },
			{ LangStringId.sidebar_next_break_in_1_minute, "1 min." },
			{ LangStringId.sidebar_next_break_within_1_minute, "w ciągu 1 min." },
			{ LangStringId.sidebar_next_break_within_n_seconds, "w ciągu % sek." },

			{ LangStringId.sidebar_hand_rankings_royal_flush, "Poker królewski" },
			{ LangStringId.sidebar_hand_rankings_straight_flush, "Poker" },
			{ LangStringId.sidebar_hand_rankings_four_of_a_kind, "Kareta" },
			{ LangStringId.sidebar_hand_rankings_full_house, "Full" },
			{ LangStringId.sidebar_hand_rankings_flush, "Kolor" },
			{ LangStringId.sidebar_hand_rankings_straight, "Strit" },
			{ LangStringId.sidebar_hand_rankings_three_of_a_kind, "Trójka" },
			{ LangStringId.sidebar_hand_rankings_two_pair, "Dwie pary" },
			{ LangStringId.sidebar_hand_rankings_pair, "Para" },
			{ LangStringId.sidebar_hand_rankings_high_card, "Wysoka karta" },

			{ LangStringId.sidebar_call_the_clock_title, "Wezwij zegar" },
			{ LangStringId.sidebar_call_the_clock_close, "Zamknij" },
			{ LangStringId.sidebar_call_the_clock_config, "Konf." },
			{ LangStringId.sidebar_call_the_clock_time_is_up, "Koniec czasu!" },

			{ LangStringId.ordinal_first, "1." },
			{ LangStringId.ordinal_second, "2." },
			{ LangStringId.ordinal_third, "3." },
			{ LangStringId.ordinal_fourth, "4." },
			{ LangStringId.ordinal_fifth, "5." },
			{ LangStringId.ordinal_sixth, "6." },
			{ LangStringId.ordinal_seventh, "7." },
			{ LangStringId.ordinal_eighth, "8." },
			{ LangStringId.ordinal_ninth, "9." },
			{ LangStringId.ordinal_tenth, "10." },
			{ LangStringId.ordinal_eleventh, "11." },
			{ LangStringId.ordinal_twelfth, "12." },
			{ LangStringId.ordinal_thirteenth, "13." },
			{ LangStringId.ordinal_fourteenth, "14." },
			{ LangStringId.ordinal_fifteenth, "15." },
			{ LangStringId.ordinal_sixteenth, "16." },
			{ LangStringId.ordinal_seventeenth, "17." },
			{ LangStringId.ordinal_eighteenth, "18." },
			{ LangStringId.ordinal_nineteenth, "19." },
			{ LangStringId.ordinal_twentieth, "20." },
        };
	}
}
