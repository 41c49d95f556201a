/*
 * Provides the Italian translation. A static LangInfo registers the fixed names and the code "it".
 * A lazily built LangItalian fills the base class's LangStrings table with Italian text for the
 * timer, seating, the sidebar panels and the places 1 to 20. Callers reach the instance only
 * through LangInfo.GetInstance, which always hands back the same object.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

public class LangItalian : Lang
{
	/// <summary>
	/// LangManager adds this object to its list and matches its EnglishName "Italian"
	/// case-insensitively against the stored current-language setting. If this name changes, a
	/// saved Italian choice is no longer found, and LoadSettings falls back to English.
	/// GetBuiltInLanguage also accepts "italiano" through the local name.
	/// </summary>
	public static LangInfo LangInfo = new ( 
		englishName: "Italian", 
		localName: "Italiano",
		code: "it",
		getInstance: () => LazyInstance.Value );

	/// <summary>
	/// In its default mode, Lazy&lt;T&gt; runs the factory once even when first accessed
	/// concurrently. Every GetInstance call therefore returns one shared LangItalian, and the
	/// dictionary below is built only once.
	/// </summary>
	public static Lazy<Lang> LazyInstance = new (() => new LangItalian());

	/// <summary>
	/// Static field initializers have already run by the time this constructor executes. So
	/// base(LangInfo) receives the filled-in info object, not null.
	/// </summary>
	public LangItalian()
		: base(LangInfo)
	{
        // The collection initializer calls Add for each pair, so a LangStringId listed twice
        // throws when the instance is first created. The % marker appears in the minute and second
        // entries of every language here, placed to suit each word order (here after "Pausa di"),
        // so keep it when editing. Ordinals are the digits followed by º.
        LangStrings = new Dictionary<LangStringId,string>
        {
			{ LangStringId.timer_level, "Livello" },
			{ LangStringId.timer_previous, "Precedente" },
			{ LangStringId.timer_next, "Prossimo" },
			{ LangStringId.timer_break, "PAUSA" },
			{ LangStringId.timer_break_alt, "Pausa" },
			{ LangStringId.timer_upcoming_break, "Pausa alla fine di questo livello" },
			{ LangStringId.timer_upcoming_break_indefinite, "Pausa indefinita alla fine di questo livello" },
			{ LangStringId.timer_upcoming_break_minutes, "Pausa di % minuti alla fine di questo livello" },
			{ LangStringId.timer_status_paused, "In pausa" },
			{ LangStringId.timer_status_finished, "Finito" },

			{ LangStringId.seating_table, "Tavolo" },

			{ LangStringId.sidebar_entries_prize_pool, "Montepremi:" },
			{ LangStringId.sidebar_entries_bounty_pool, "Monte Taglie:" },
			{ LangStringId.sidebar_entries_entries, "Buy-in:" },
			{ LangStringId.sidebar_entries_rebuys, "Rebuy:" },
			{ LangStringId.sidebar_entries_addons, "Add-on:" },
			{ LangStringId.sidebar_entries_bounties, "Taglie:" },
			{ LangStringId.sidebar_entries_extras, "Extra:" },
			{ LangStringId.sidebar_entries_starting_stack, "Stack iniziale:" },
			{ LangStringId.sidebar_playerstats_remaining_players_short, "Giocatori:" },
			{ LangStringId.sidebar_playerstats_remaining_players_long, "Giocatori Rimasti" },
			{ LangStringId.sidebar_playerstats_average_stack_short, "Stack Medio:" },
			{ LangStringId.sidebar_playerstats_average_stack_long, "Stack Medio" },

			{ LangStringId.sidebar_next_break_title, "Tempo fino alla prossima pausa" },
			{ LangStringId.sidebar_next_break_no_breaks, "Nessuna pausa" },
			{ LangStringId.sidebar_next_break_no_more_breaks, "Nessuna altra pausa" },
			{ LangStringId.sidebar_next_break_in_n_minutes, "% minuti" },
			{ LangStringId.sidebar_next_break_in_1_minute, "1 minuto" },
			{ LangStringId.sidebar_next_break_within_1_minute, "Entro 1 minuto" },
			{ LangStringId.sidebar_next_break_within_n_seconds, "Entro % secondi" },

			{ LangStringId.sidebar_hand_rankings_royal_flush, "Scala Reale" },
			{ LangStringId.sidebar_hand_rankings_straight_flush, "Scala Colore" },
			{ LangStringId.sidebar_hand_rankings_four_of_a_kind, "Poker" },
			{ LangStringId.sidebar_hand_rankings_full_house, "Full" },
			{ LangStringId.sidebar_hand_rankings_flush, "Colore" },
			{ LangStringId.sidebar_hand_rankings_straight, "Scala" },
			{ LangStringId.sidebar_hand_rankings_three_of_a_kind, "Tris" },
			{ LangStringId.sidebar_hand_rankings_two_pair, "Doppia Coppia" },
			{ LangStringId.sidebar_hand_rankings_pair, "Coppia" },
			{ LangStringId.sidebar_hand_rankings_high_card, "Carta Alta" },

			{ LangStringId.sidebar_call_the_clock_title, "Orologio!" },
			{ LangStringId.sidebar_call_the_clock_close, "Chiudi" },
			{ LangStringId.sidebar_call_the_clock_config, "Config" },
			{ LangStringId.sidebar_call_the_clock_time_is_up, "Tempo Scaduto!" },

			{ LangStringId.ordinal_first, "1º" },
			{ LangStringId.ordinal_second, "2º" },
			{ LangStringId.ordinal_third, "3º" },
			{ LangStringId.ordinal_fourth, "4º" },
			{ LangStringId.ordinal_fifth, "5º" },
			{ LangStringId.ordinal_sixth, "6º" },
			{ LangStringId.ordinal_seventh, "7º" },
			{ LangStringId.ordinal_eighth, "8º" },
			{ LangStringId.ordinal_ninth, "9º" },
			{ LangStringId.ordinal_tenth, "10º" },
			{ LangStringId.ordinal_eleventh, "11º" },
			{ LangStringId.ordinal_twelfth, "12º" },
			{ LangStringId.ordinal_thirteenth, "13º" },
			{ LangStringId.ordinal_fourteenth, "14º" },
			{ LangStringId.ordinal_fifteenth, "15º" },
			{ LangStringId.ordinal_sixteenth, "16º" },
			{ LangStringId.ordinal_seventeenth, "17º" },
			{ LangStringId.ordinal_eighteenth, "18º" },
			{ LangStringId.ordinal_nineteenth, "19º" },
			{ LangStringId.ordinal_twentieth, "20º" },
        };
	}
}
