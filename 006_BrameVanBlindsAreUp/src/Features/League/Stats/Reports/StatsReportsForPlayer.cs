/*
 * Builds a one-player, per-game statistics table for a league season and exposes it as a report
 * definition. GetDataForPlayer looks up the player's standing and sorts the season's games newest
 * first. It then fills a header row of game dates and collects one value per game into parallel
 * lists. Finally it writes one labelled row per statistic, each with an average column, a total
 * column and one cell per game. Two local helpers write rows straight from the standing's per-game
 * results, and they depend on the games and standing captured from the method.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;

using XLib;


namespace BrameVan.BlindsAreUp.Features.League.Stats.Reports
{
	/// <summary>
	/// Holds report definitions for statistics about a single player, as opposed to whole-league
	/// reports.
	/// </summary>
	public static class StatsReportsForPlayer
	{
		/// <summary>
		/// Report definition whose data comes from GetDataForPlayer, so the config it receives must
		/// name both a season and a player.
		/// </summary>
		public static readonly StatsReport PlayerStats = new()
			{
				GetTitle = (config) => config?.Player?.DisplayName is { } name ? "Player Stats: " + name : "Player Stats",
				Description = "",
				GetDefaultFilename = (config) => config.GetDefaultFilename("Stats"),
				GetData = GetDataForPlayer,
			};

		/// <summary>
		/// Runs the table building on a worker thread and returns the ReportData created up front.
		/// If an assertion inside fails, the worker stops early and the caller gets whatever had
		/// been filled so far, possibly an empty grid.
		/// </summary>
		private static async Task<ReportData> GetDataForPlayer(ReportConfig config)
		{
			ReportData data = new(config);
			// Both are assigned inside the worker lambda and read by the local functions below, so
			// those functions must only be called after these assignments.
			List<GameHistoryData>? games = null;
			LeagueStanding? standing = null;

			await Task.Run(() =>
			{
				// Each assertion returns false when its value is null, and that stops the report
				// before any grid cell is written.
				if (!XLib.XLog.AssertNotNull(config, "config", "GetDataForPlayer")
					|| !XLib.XLog.AssertNotNull(config.Season, "config.Season", "GetDataForPlayer")
					|| !XLib.XLog.AssertNotNull(config.Player, "config.Player", "GetDataForPlayer")) return;

				data.DefaultTextAlignment = XAlignment.End;

				// The first row (dates) and first column (statistic names) are treated as headers.
				data.NumRowHeaders = 1;
				data.NumColumnHeaders = 1;

				var season = config.Season;
				var player = config.Player;

				// A player with no standing in this season produces a report with only formatting
				// set and no cells.
				standing = season.LeagueStandings.FirstOrDefault((s) => s.PlayerId == player.PlayerId);

				if (!XLib.XLog.AssertNotNull(standing, "standing", "GetDataForPlayer")) return;

				var usePFKOPoints = season.PointsSystem.UsePlayersFirstKnockout;
				var rowIndex = 0;
				var columnIndex = 0;

				// Header row layout: column 0 holds the player name, column 1 "Average", column 2
				// "Total", and columns 3 onward one date per game. Every data row below uses the
				// same column positions.
				data.CellStyles[rowIndex, columnIndex] = "left";
				data.Grid[rowIndex, columnIndex++] = player.GetDisplayName(season.StatsPlayerNameFormat);

				data.Grid[rowIndex, columnIndex++] = "Average";
				data.Grid[rowIndex, columnIndex++] = "Total";

				// Sorting a copy keeps the season's own game list in its original order.
				games = season.Games.OwnSafeCopy();

				// Compares b to a, so the newest game comes first and the date columns run from
				// most recent to oldest.
				games.Sort(static (a, b) => b.GameStarted.CompareTo(a.GameStarted));

				foreach (var game in games)
				{
					data.Grid[rowIndex, columnIndex++] = game.GameStarted.ToShortDateString();
				}

				rowIndex++;

				// Zero formats as an empty string, so counts of zero leave a blank cell. The
				// IfNotEmpty row helpers use those blanks to drop rows that are all zero.
				static string FormatCount(int count) => count != 0 ? count.ToString("N0") : "";
				static string FormatRound2(float a) => Math.Round(a, 2, MidpointRounding.AwayFromZero).ToString();

				// Averages values over the games picked by the optional mask. With a mask, only
				// indexes whose mask entry is non-zero count, including zero values there. For
				// example, rebuys [2,0,1] with finish positions [3,0,5] give 3/2 = 1.5. Without a
				// mask, only non-zero values count: [3,0,5] averages to 4. A zero sum or zero
				// count gives "".
				static string FormatAverage(List<int> values, List<int>? whereNonZero = null)
				{
					if (!XLib.XLog.AssertNotNull(values, "values", "GetDataForPlayer")) return "";
					if (!XLib.XLog.Assert(whereNonZero is null || values.Count == whereNonZero.Count, "values.Count != whereNonZero.Count", "GetDataForPlayer")) return "";

					var sum = 0;
					var num = 0;

					for (var i = 0; i < values.Count; i++)
					{
						if (whereNonZero is not null)
						{
							if (whereNonZero[i] != 0)
							{
								sum += values[i];
								num++;
							}
						}
						else
						{
							if (values[i] != 0)
							{
								sum += values[i];
								num++;
							}
						}
					}

					if (sum == 0 || num == 0) return "";

					float avg = (float)sum / (float)num;

					return Math.Round(avg, 2, MidpointRounding.AwayFromZero).ToString();
				}

				// Same averaging rule as FormatAverage but over two-decimal money amounts. The sum
				// is converted to float before dividing, and the result is rounded to two places
				// with midpoints away from zero.
				static string FormatAverageDecimal(List<XDecimal<DecimalParams2>> values, List<int>? whereNonZero = null)
				{
					if (!XLib.XLog.AssertNotNull(values, "values", "GetDataForPlayer")) return "";
					if (!XLib.XLog.Assert(whereNonZero is null || values.Count == whereNonZero.Count, "values.Count != whereNonZero.Count", "GetDataForPlayer")) return "";

					XDecimal<DecimalParams2> sum = 0;
					var num = 0;

					for (var i = 0; i < values.Count; i++)
					{
						if (whereNonZero is not null)
						{
							if (whereNonZero[i] != 0)
							{
								sum += values[i];
								num++;
							}
						}
						else
						{
							if (values[i] != 0)
							{
								sum += values[i];
								num++;
							}
						}
					}

					if (sum == 0 || num == 0) return "";

					float avg = (float)sum / (float)num;

					return Math.Round(avg, 2, MidpointRounding.AwayFromZero).ToString();
				}

				// Float version used for points, where fractional values are possible.
				static string FormatAverageFloat(List<float> values, List<int> whereNonZero)
				{
					if (!XLib.XLog.AssertNotNull(values, "values", "GetDataForPlayer")) return "";
					if (!XLib.XLog.Assert(whereNonZero is null || values.Count == whereNonZero.Count, "values.Count != whereNonZero.Count", "GetDataForPlayer")) return "";

					var sum = 0f;
					var num = 0;

					for (var i = 0; i < values.Count; i++)
					{
						if (whereNonZero is not null)
						{
							if (whereNonZero[i] != 0)
							{
								sum += values[i];
								num++;
							}
						}
						else
						{
							if (values[i] != 0)
							{
								sum += values[i];
								num++;
							}
						}
					}

					if (sum == 0 || num == 0) return "";

					float avg = sum / num;

					return Math.Round(avg, 2, MidpointRounding.AwayFromZero).ToString();
				}

				// Counts only the games in which the player has a result. It becomes the divisor
				// for the knockout averages.
				var gameResultIndex = 0;

				// Each list gets exactly one entry per game, in the same newest-first order as
				// games, so index i always refers to games[i].
				var finishPositionsForPoints = new List<int>();
				var calculatedPoints = new List<float>();
				var finishPositions = new List<int>();
				var buyinCounts = new List<int>();
				var reentryCounts = new List<int>();
				var rebuyCounts = new List<int>();
				var addOnCounts = new List<int>();
				var earlyBirdCounts = new List<int>();
				var bountyChips = new List<int>();
				var buyinsPaid = new List<XDecimal<DecimalParams2>>();
				var reentriesPaid = new List<XDecimal<DecimalParams2>>();
				var rebuysPaid = new List<XDecimal<DecimalParams2>>();
				var addOnsPaid = new List<XDecimal<DecimalParams2>>();
				var totalPaid = new List<XDecimal<DecimalParams2>>();
				var prizesWon = new List<XDecimal<DecimalParams2>>();
				var profits = new List<XDecimal<DecimalParams2>>();
				var winCounts = new List<int>();
				var cashesCounts = new List<int>();
				var knockedOut = new List<string>();
				var totalKnockedOut = 0;
				var knockedOutBy = new List<string>();
				var totalKnockedOutBy = 0;

				// Calculate all the player's stats for each game

				foreach (var game in games)
				{
					// Defaults stay at zero for games the player did not play, which keeps the
					// lists aligned. A zero finish position also excludes the game from every
					// average masked by finishPositions.
					var finishPositionForPoints = 0;
					var finishPosition = 0;
					float calculatedPointsForGame = 0;
					var numBuyins = 0;
					var numReentries = 0;
					var numRebuys = 0;
					var numAddOns = 0;
					var gotEarlyBird = 0;
					var numBounties = 0;
					XDecimal<DecimalParams2> buyin = 0;
					XDecimal<DecimalParams2> reentry = 0;
					XDecimal<DecimalParams2> rebuy = 0;
					XDecimal<DecimalParams2> addOn = 0;
					XDecimal<DecimalParams2> total = 0;
					XDecimal<DecimalParams2> prize = 0;
					XDecimal<DecimalParams2> profit = 0;
					var won = 0;
					var numCashes = 0;

					if (standing.GameResults.TryGetValue(game, out var result))
					{
						gameResultIndex++;

						finishPositionForPoints = result.FinishPositionForPoints;
						finishPosition = result.FinalFinishPosition;

						calculatedPointsForGame = result.Points;

						numBuyins = 1;
						// The first entry is the buy-in, so re-entries are the entries beyond one;
						// two entries mean one re-entry.
						numReentries = (int)(result.PlayerStatus.EntryCount - 1);
						numRebuys = (int)result.PlayerStatus.RebuyCount;
						numAddOns = (int)result.PlayerStatus.AddOnCount;
						if (result.PlayerStatus.ReceivedEarlyBirdBonusChips) gotEarlyBird++;
						numBounties = (int)result.PlayerStatus.BountyChipCount;

						buyin = result.Game.BuyinAmount;
						// Re-entries are charged at the buy-in price. Example: buy-in 20, one
						// re-entry, two rebuys at 10 and one add-on at 15 make the total
						// 20+20+20+15 = 75.
						reentry = numReentries * result.Game.BuyinAmount;
						rebuy = result.PlayerStatus.RebuyCount * result.Game.RebuyAmount;
						addOn = result.PlayerStatus.AddOnCount * result.Game.AddOnAmount;
						total = buyin + reentry + rebuy + addOn;

						prize = result.Prize;
						// With a prize of 100 in that example, profit is 100 - 75 = 25. Profit is
						// negative when the prize is below what was paid.
						profit = prize - total;

						// A game counts as a cash whenever the prize is positive, regardless of
						// finish position.
						if (finishPosition == 1) won++;
						if (prize > 0) numCashes++;
					}

					// Add the current game's results to the lists

					finishPositionsForPoints.Add(finishPositionForPoints);
					finishPositions.Add(finishPosition);

					calculatedPoints.Add(calculatedPointsForGame);

					buyinCounts.Add(numBuyins);
					reentryCounts.Add(numReentries);
					rebuyCounts.Add(numRebuys);
					addOnCounts.Add(numAddOns);
					earlyBirdCounts.Add(gotEarlyBird);
					bountyChips.Add(numBounties);

					buyinsPaid.Add(buyin);
					reentriesPaid.Add(reentry);
					rebuysPaid.Add(rebuy);
					addOnsPaid.Add(addOn);
					totalPaid.Add(total);

					prizesWon.Add(prize);
					profits.Add(profit);

					winCounts.Add(won);
					cashesCounts.Add(numCashes);

					// The knockout strings are added for every game, played or not, and the out
					// parameters accumulate the season totals used to decide whether the knockout
					// rows appear.
					knockedOut.Add(season.KnockedOutWhoForGame(player.PlayerId, game, out var knockedOutCount));
					totalKnockedOut += knockedOutCount;

					knockedOutBy.Add(season.KnockedOutByForGame(player.PlayerId, game, out var knockedOutByCount));
					totalKnockedOutBy += knockedOutByCount;
				}

				// Add the row values(s)

				if (usePFKOPoints)
				{
					// With players-first-knockout points, the finish position used for points is
					// shown first, ahead of points and final finish position.
					if (usePFKOPoints) AddStatsRowValues(ref rowIndex, "Finish position for points", average: FormatAverage(finishPositionsForPoints),
						sum: null,
						values: gr => gr.FinishPositionForPoints.ToString());
					// The points average is masked by finishPositionsForPoints rather than
					// finishPositions. The total is the standing's own formatted figure, not a sum
					// of the cells. Games whose points do not count towards the total get a
					// strikethrough style.
					AddStatsRowValues(ref rowIndex, "Points", average: FormatAverageFloat(calculatedPoints, finishPositionsForPoints),
						sum: standing.PointsFormatted,
						values: gr => season.PointsSystem.FormatPoints(gr.Points),
						gameTextStyle: gr => gr.PointsCountTowardsTotal ? "" : "strikethrough");
					AddStatsRowValues(ref rowIndex, "Finish position", average: FormatAverage(finishPositions),
						sum: null,
						values: gr => gr.FinalFinishPosition.ToString(),
						gameTextStyle: null);
				}
				else
				{
					AddStatsRowValues(ref rowIndex, "Finish position", average: FormatAverage(finishPositions),
						sum: null,
						values: gr => gr.FinalFinishPosition.ToString());

					AddStatsRowValues(ref rowIndex, "Points", average: FormatAverageFloat(calculatedPoints, finishPositionsForPoints),
						sum: standing.PointsFormatted,
						values: gr => season.PointsSystem.FormatPoints(gr.Points),
						gameTextStyle: gr => gr.PointsCountTowardsTotal ? "" : "strikethrough");
				}

				// These data-level row methods take the precomputed per-game lists. The local
				// helpers of the same name instead read values from each game result on demand.
				data.AddStatsRowValuesIfNotEmpty(ref rowIndex, "Wins",
					average: FormatAverage(winCounts, finishPositions),
					sum: FormatCount(winCounts.Sum()),
					values: winCounts.ConvertAll(static (i) => FormatCount(i)));

				// Both knockout rows appear together, even when only one direction has any
				// knockouts. Their averages divide by games played; for example, 5 knockouts over
				// 2 results average 2.5.
				if (totalKnockedOut > 0 || totalKnockedOutBy > 0)
					data.AddStatsRowValues(ref rowIndex, "Knocked out players",
						average: FormatRound2(gameResultIndex == 0 ? 0 : (float)totalKnockedOut / (float)gameResultIndex),
						sum: FormatRound2(totalKnockedOut),
						values: knockedOut);

				if (totalKnockedOut > 0 || totalKnockedOutBy > 0)
					data.AddStatsRowValues(ref rowIndex, "Knocked out by",
						average: FormatRound2(gameResultIndex == 0 ? 0 : (float)totalKnockedOutBy / (float)gameResultIndex),
						sum: FormatRound2(totalKnockedOutBy),
						values: knockedOutBy);

				// Buy-ins are always shown and have no average, because every played game has
				// exactly one.
				data.AddStatsRowValues(ref rowIndex, "Buy-ins",
					average: null,
					sum: FormatCount(buyinCounts.Sum()),
					values: buyinCounts.ConvertAll(static (i) => FormatCount(i)));

				data.AddStatsRowValuesIfNotEmpty(ref rowIndex, "Re-entries",
					average: FormatAverage(reentryCounts, finishPositions),
					sum: FormatCount(reentryCounts.Sum()),
					values: reentryCounts.ConvertAll(static (i) => FormatCount(i)));

				// The total comes straight from the standing's game results, while the average
				// uses the per-game list masked by finish position.
				AddStatsRowValuesIfNotEmpty(ref rowIndex, "Rebuys",
					average: FormatAverage(rebuyCounts, finishPositions),
					sum: FormatCount(standing.GameResults.Values.Sum((gr) => gr.PlayerStatus.RebuyCount)),
					values: gr => FormatCount(gr.PlayerStatus.RebuyCount));

				AddStatsRowValuesIfNotEmpty(ref rowIndex, "Add-ons",
					average: FormatAverage(addOnCounts, finishPositions),
					sum: FormatCount(standing.GameResults.Values.Sum((gr) => gr.PlayerStatus.AddOnCount)),
					values: gr => FormatCount(gr.PlayerStatus.AddOnCount));

				// Each game shows "1" when early-bird chips were received and a blank cell
				// otherwise; the total counts such games.
				AddStatsRowValuesIfNotEmpty(ref rowIndex, "Early bird",
					average: FormatAverage(earlyBirdCounts, finishPositions),
					sum: FormatCount(standing.GameResults.Values.Count(gr => gr.PlayerStatus.ReceivedEarlyBirdBonusChips)),
					values: gr => gr.PlayerStatus.ReceivedEarlyBirdBonusChips ? "1" : "");

				AddStatsRowValuesIfNotEmpty(ref rowIndex, "Bounty chips",
					average: FormatAverage(bountyChips, finishPositions),
					sum: FormatCount(standing.GameResults.Values.Sum((gr) => gr.PlayerStatus.BountyChipCount)),
					values: gr => FormatCount(gr.PlayerStatus.BountyChipCount));

				// Money rows are formatted through the config, and the averages only include games
				// the player played.
				data.AddStatsRowValues(ref rowIndex, "Buy-ins paid",
					average: FormatAverageDecimal(buyinsPaid, finishPositions),
					sum: FormatWrapper(buyinsPaid.Sum()),
					values: buyinsPaid.ConvertAll((i) => FormatWrapper(i)));

				data.AddStatsRowValuesIfNotEmpty(ref rowIndex, "Re-entries paid",
					average: FormatAverageDecimal(reentriesPaid, finishPositions),
					sum: FormatWrapper(reentriesPaid.Sum()),
					values: reentriesPaid.ConvertAll((i) => FormatWrapper(i)));

				data.AddStatsRowValuesIfNotEmpty(ref rowIndex, "Rebuys paid",
					average: FormatAverageDecimal(rebuysPaid, finishPositions),
					sum: FormatWrapper(rebuysPaid.Sum()),
					values: rebuysPaid.ConvertAll((i) => FormatWrapper(i)));

				data.AddStatsRowValuesIfNotEmpty(ref rowIndex, "Add-ons paid",
					average: FormatAverageDecimal(addOnsPaid, finishPositions),
					sum: FormatWrapper(addOnsPaid.Sum()),
					values: addOnsPaid.ConvertAll((i) => FormatWrapper(i)));

				// The total-paid, prize and profit rows are always written, even when every amount
				// is zero.
				data.AddStatsRowValues(ref rowIndex, "Total paid",
					average: FormatAverageDecimal(totalPaid, finishPositions),
					sum: FormatWrapper(totalPaid.Sum()),
					values: totalPaid.ConvertAll((i) => FormatWrapper(i)));

				data.AddStatsRowValues(ref rowIndex, "Prize money won",
					average: FormatAverageDecimal(prizesWon, finishPositions),
					sum: FormatWrapper(prizesWon.Sum()),
					values: prizesWon.ConvertAll((i) => FormatWrapper(i)));

				data.AddStatsRowValues(ref rowIndex, "Profit",
					average: FormatAverageDecimal(profits, finishPositions),
					sum: FormatWrapper(profits.Sum()),
					values: profits.ConvertAll((i) => FormatWrapper(i)));

				data.AddStatsRowValuesIfNotEmpty(ref rowIndex, "Cashes",
					average: FormatAverage(cashesCounts, finishPositions),
					sum: FormatCount(cashesCounts.Sum()),
					values: cashesCounts.ConvertAll(static (i) => FormatCount(i)));
			});

			// Runs only after the worker has finished, so the returned data holds every row that
			// was written.
			return data;

			// Keeps money formatting in one place by delegating each amount to the report config.
			string FormatWrapper(XDecimal<DecimalParams2> a)
			{
				return config.ToStringIfNonZero(a);
			}

			// Writes one row at rowIndex, with the header and average and sum in columns 0–2 and
			// game values from column 3 on. It then advances rowIndex for the next row. Games
			// without a result for this player are left untouched, but the column still advances
			// so later cells stay under their dates.
			void AddStatsRowValues(ref int rowIndex, string rowHeader, string? average, string? sum, Func<LeagueStanding.PlayerGameResult, string> values, Func<LeagueStanding.PlayerGameResult, string>? gameTextStyle = null)
			{
				var columnIndex = 0;

				data.CellStyles[rowIndex, columnIndex] = "left";

				// Add row title
				data.Grid[rowIndex, columnIndex++] = rowHeader;

				// Add average
				data.Grid[rowIndex, columnIndex++] = average;

				// Add sum
				data.Grid[rowIndex, columnIndex++] = sum;

				// Add the row values from each game
				for (var i = 0; i < games.Count; i++)
				{
					// games and standing are captured from the enclosing method and are set before
					// any row is added.
					if (standing.GameResults.TryGetValue(games[i], out var result))
					{
						data.Grid[rowIndex, columnIndex] = values(result);
						if (gameTextStyle is not null) data.CellStyles[rowIndex, columnIndex] = gameTextStyle(result);
					}

					columnIndex++;
				}

				rowIndex++;
			}

			// Builds the per-game cells first and writes nothing when every cell is null or
			// whitespace. Otherwise it passes the list to the data-level row method, so rowIndex
			// only moves when a row is added.
			void AddStatsRowValuesIfNotEmpty(ref int rowIndex, string rowHeader, string average, string sum, Func<LeagueStanding.PlayerGameResult, string> values)
			{
				var allEmpty = true;
				var valuesToAdd = new List<string?>();

				// Add the row values from each game
				for (var i = 0; i < games.Count; i++)
				{
					// Games with no result stay null, keeping the list's positions in line with
					// games.
					string? value = null;

					if (standing.GameResults.TryGetValue(games[i], out var result))
					{
						value = values(result);
					}

					valuesToAdd.Add(value);

					if (!string.IsNullOrWhiteSpace(value)) allEmpty = false;
				}

				if (allEmpty) return;

				data.AddStatsRowValues(ref rowIndex, rowHeader, average, sum, valuesToAdd);
			}
		}
	}
}
