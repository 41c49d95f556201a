/*
 * Provides the Portuguese translation. A static LangInfo names it "Portuguese" / "Português" with
 * code "pt". A lazily constructed LangPortuguese supplies the base class's LangStrings table.
 * Nothing is allocated until the first GetInstance call, which LangManager.LoadSettings makes when
 * Portuguese is the stored choice. Every later call returns that same instance.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

public class LangPortuguese : Lang
{
	/// <summary>
	/// The local name contains a non-ASCII letter. GetBuiltInLanguage compares local names both
	/// ordinally ignoring case and with the current culture ignoring case, so "português" and
	/// "PORTUGUÊS" both resolve here. DisplayName renders as "Portuguese / Português".
	/// </summary>
	public static LangInfo LangInfo = new ( 
		englishName: "Portuguese", 
		localName: "Português",
		code: "pt",
		getInstance: () => LazyInstance.Value );

	/// <summary>
	/// A single Lazy&lt;Lang&gt; in its default thread-safe mode ensures that concurrent first
	/// requests still construct only one LangPortuguese.
	/// </summary>
	public static Lazy<Lang> LazyInstance = new (() => new LangPortuguese());

	/// <summary>
	/// Private constructor, so only the Lazy factory above creates the object. Static initializers
	/// run first, so base(LangInfo) gets the populated info.
	/// </summary>
	private LangPortuguese()
		: base(LangInfo)
	{
        // Each pair is passed to Dictionary.Add, so a key that appears twice throws an exception
        // when the language is first loaded. The count marker % sits at the start of "% Minutos de
        // intervalo no fim desse nivel" and in the minute and second entries, in the same way as
        // the other languages. Keep it when translating. The twenty ordinal entries pair each
        // digit with a trailing ° sign, from "1°" to "20°".
        LangStrings = new Dictionary<LangStringId, string>
        {
			{ LangStringId.timer_level, "Nível" },
			{ LangStringId.timer_previous, "Anterior" },
			{ LangStringId.timer_next, "Próximo" },
			{ LangStringId.timer_break, "INTERVALO" },
			{ LangStringId.timer_break_alt, "Pausa" },
			{ LangStringId.timer_upcoming_break, "Intervalo no fim deste nível" },
			{ LangStringId.timer_upcoming_break_indefinite, "Intervalo indefinido no fim deste nível" },
			{ LangStringId.timer_upcoming_break_minutes, "% Minutos de intervalo no fim desse nivel" },
			{ LangStringId.timer_status_paused, "Pausado" },
			{ LangStringId.timer_status_finished, "Finalizado" },

			{ LangStringId.seating_table, "Mesa" },

			{ LangStringId.sidebar_entries_prize_pool, "Prêmio Total" },
			{ LangStringId.sidebar_entries_bounty_pool, "Bounty Total" },
			{ LangStringId.sidebar_entries_entries, "Inscrições" },
			{ LangStringId.sidebar_entries_rebuys, "" },
			{ LangStringId.sidebar_entries_addons, "" },
			{ LangStringId.sidebar_entries_bounties, "" },
			{ LangStringId.sidebar_entries_extras, "" },
			{ LangStringId.sidebar_entries_starting_stack, "Stack inicial" },
			{ LangStringId.sidebar_playerstats_remaining_players_short, "Jogadores" },
			{ LangStringId.sidebar_playerstats_remaining_players_long, "Jogadores restantes" },
			{ LangStringId.sidebar_playerstats_average_stack_short, "Stack médio" },
			{ LangStringId.sidebar_playerstats_average_stack_long, "Stack médio" },

			{ LangStringId.sidebar_next_break_title, "Tempo até o Intervalo:" },
			{ LangStringId.sidebar_next_break_no_breaks, "Sem Intervalos" },
			{ LangStringId.sidebar_next_break_no_more_breaks, "Sem Intervalos restantes" },
			{ LangStringId.sidebar_next_break_in_n_minutes, "% minutos" },
			{ LangStringId.sidebar_next_break_in_1_minute, "1 minuto" },
			{ LangStringId.sidebar_next_break_within_1_minute, "Dentro de 1 min" },
			{ LangStringId.sidebar_next_break_within_n_seconds, "Dentro de % segundos" },

			{ LangStringId.sidebar_hand_rankings_royal_flush, "" },
			{ LangStringId.sidebar_hand_rankings_straight_flush, "" },
			{ LangStringId.sidebar_hand_rankings_four_of_a_kind, "Quadra" },
			{ LangStringId.sidebar_hand_rankings_full_house, "" },
			{ LangStringId.sidebar_hand_rankings_flush, "" },
			{ LangStringId.sidebar_hand_rankings_straight, "Sequência " },
			{ LangStringId.sidebar_hand_rankings_three_of_a_kind, "Trinca" },
			{ LangStringId.sidebar_hand_rankings_two_pair, "Double Par" },
			{ LangStringId.sidebar_hand_rankings_pair, "Par" },
			{ LangStringId.sidebar_hand_rankings_high_card, "Carta mais alta" },

			{ LangStringId.sidebar_call_the_clock_title, "Chama o relógio" },
			{ LangStringId.sidebar_call_the_clock_close, "Fechar" },
			{ LangStringId.sidebar_call_the_clock_config, "" },
			{ LangStringId.sidebar_call_the_clock_time_is_up, "FIM DE TEMPO!" },

			{ LangStringId.ordinal_first, "1°" },
			{ LangStringId.ordinal_second, "2°" },
			{ LangStringId.ordinal_third, "3°" },
			{ LangStringId.ordinal_fourth, "4°" },
			{ LangStringId.ordinal_fifth, "5°" },
			{ LangStringId.ordinal_sixth, "6°" },
			{ LangStringId.ordinal_seventh, "7°" },
			{ LangStringId.ordinal_eighth, "8°" },
			{ LangStringId.ordinal_ninth, "9°" },
			{ LangStringId.ordinal_tenth, "10°" },
			{ LangStringId.ordinal_eleventh, "11°" },
			{ LangStringId.ordinal_twelfth, "12°" },
			{ LangStringId.ordinal_thirteenth, "13°" },
			{ LangStringId.ordinal_fourteenth, "14°" },
			{ LangStringId.ordinal_fifteenth, "15°" },
			{ LangStringId.ordinal_sixteenth, "16°" },
			{ LangStringId.ordinal_seventeenth, "17°" },
			{ LangStringId.ordinal_eighteenth, "18°" },
			{ LangStringId.ordinal_nineteenth, "19°" },
			{ LangStringId.ordinal_twentieth, "20°" },
        };
	}
}
