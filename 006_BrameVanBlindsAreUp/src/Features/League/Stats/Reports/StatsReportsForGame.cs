/*
 * Defines the per-game stats report: its title is the game's start date, its file name carries the
 * "Stats" suffix, and its data is built on a worker thread. GetDataForGame fills the grid with
 * title and date rows, the game statistics rows shared with the season report, then a header row
 * and one row per player entry in tournament order.
 */
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Stats.Reports;

public static class StatsReportsForGame
{

	/// <summary>
	/// Game stats report.
	/// </summary>
	public static readonly StatsReport GameStats = new StatsReport
	{
		GetTitle = config => config?.Game?.GameStarted.ToLongDateStringWithDayOfWeek(),
		Description = "",
		GetDefaultFilename = config=>config.GetDefaultFilename("Stats"),
		GetData = GetDataForGame,
	};

	/// <summary>
	/// If config, its Season or its Game fails an assertion, the lambda returns early and the
	/// still-empty report is returned instead of throwing.
	/// </summary>
	private static async Task<ReportData> GetDataForGame(ReportConfig config)
	{
		ReportData report = new ReportData(config);

		await Task.Run(()=>
		{
			if (!XLog.AssertNotNull(config, "config", "GetDataForGame"))
				return;
			if (!XLog.AssertNotNull(config.Season, "config.Season", "GetDataForGame"))
				return;

			var game = config.Game;
			if (!XLog.AssertNotNull(game, "config.Game", "GetDataForGame"))
				return;

			//Stats...
			report.DefaultTextAlignment = XAlignment.Start;
			report.NumRowHeaders = 0;
			report.NumColumnHeaders = 1;

			int r=0;
			report.AddStatsRowValue(ref r, "Title", game!.GameTitle);
			report.AddStatsRowValue(ref r, "Date", game.GameStarted.ToShortDateString());
			StatsReportsForSeason.AddStatsRowsForGames(report, ref r, [game]);

			//Game results...
			var list = game.PlayerEntries.OwnSafeCopy();
			list.Sort(PlayerEntry.SortTourneyOrder);

			// The knock-out column is added only if at least one entry names who knocked it out,
			// so the header row and the data rows keep the same column count.
			bool hasKnockouts = list.FirstOrDefault(entry=>!string.IsNullOrEmpty(entry.KnockedOutByPlayerDisplayName)) != null;
			report.HeaderRowNums.Add(r);
			if (hasKnockouts)
			{
				report.AddStatsRowValues(ref r, "Finish Position", new List<string>{ "Player", "Knocked Out By" });
			}
			else
			{
                report.AddStatsRowValues(ref r, "Finish Position", new List<string> { "Player" });
            }

            for (int i = 0; i < list.Count; ++i)
			{
				var entry = list[i];
				// Entries with no position of 1 or more get a bare "Finished " label.
				string label = (entry.FinishPosition >= 1) ? entry.FinishPosition.ToString() : "";
				if (hasKnockouts)
				{
					report.AddStatsRowValues(ref r, "Finished " + label, new List<string>{ entry.DisplayName, entry.KnockedOutByPlayerDisplayName});
				}
				else
				{
                    report.AddStatsRowValues(ref r, "Finished " + label, new List<string> { entry.DisplayName });
                }
			}

			return;
		});
		return report;
	}

}
