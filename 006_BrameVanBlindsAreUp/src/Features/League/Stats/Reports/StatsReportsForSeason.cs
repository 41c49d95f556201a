/*
 * Builds the six season statistics reports, each a StatsReport whose delegates supply a title, a
 * default filename and an asynchronous function that fills a grid from a ReportConfig. The static
 * constructor creates the reports and registers them in AllReports. Each GetDataFor method creates
 * a ReportData for the config, then fills its Grid and CellStyles inside Task.Run from the
 * season's games, league standings and points system, writing header cells first and then one row
 * per player or per statistic. Row positions are tracked by a local cursor, and the stats-row
 * helpers take it by ref so each call starts where the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Stats.Reports
{
	public static class StatsReportsForSeason
	{
		/// <summary>
		/// Each report is built in its own block so that a separate const k can be declared each
		/// time. Because k comes from nameof on the field, the default filename always matches the
		/// field name. Static field initializers run before this body, so AllReports already exists
		/// when the Add calls run, and the list order is the order of those calls.
		/// </summary>
		static StatsReportsForSeason()
		{
			{
				// Only Standings also uses k as its title, so its title and filename stem are the
				// same text.
				const string k = nameof(Standings);
				Standings = new StatsReport()
				{
					GetTitle = (config) => k/*"Standings"*/,
					Description = "Current league positions with player names and points totals.",
					GetDefaultFilename = (config) => config.GetDefaultFilename(k/*"Standings"*/),
					GetData = (config) => GetDataForStandings(config: config),
				};
			}
			{
				const string k = nameof(StandingsWithPointsHistory);
				StandingsWithPointsHistory = new StatsReport()
				{
					GetTitle = (config) => "Standings with Points History",
					Description = "Current league positions with player names, " +
						"points totals, number of games played, and points earned for each game this season.",
					GetDefaultFilename = (config) => config.GetDefaultFilename(k/*"StandingsWithPointsHistory"*/),
					GetData = (config) => GetDataForStandings(config: config, addGameHistory: true),
				};
			}
			{
				const string k = nameof(StandingsWithFullHistory);
				StandingsWithFullHistory = new StatsReport()
				{
					GetTitle = (config) => "Standings, Points History and Finish Positions",
					Description = "Current league positions with points and finish positions for each game this season.\n" +
						"If the Points System uses position of a player's first knockout, these positions are shown in brackets.",
					GetDefaultFilename = (config) => config.GetDefaultFilename(k/*"StandingsWithFullHistory"*/),
					GetData = (config) => GetDataForStandings(config: config, addGameHistory: true, addFinishPositions: true),
				};
			}
			{
				const string k = nameof(PointsCalculation);
				PointsCalculation = new StatsReport()
				{
					GetTitle = (config) => "Points Calculation",
					Description = "Players' points and totals, with points ordered best to worst.",
					GetDefaultFilename = (config) => config.GetDefaultFilename(k/*"PointsCalculation"*/),
					GetData = (config) => GetDataForPointsCalculation(config: config),
				};
			}
			{
				const string k = nameof(PlayerStatsOverview);
				PlayerStatsOverview = new StatsReport()
				{
					GetTitle = (config) => "Player Stats Overview",
					Description = "Shows how all players have performed throughout this season.",
					GetDefaultFilename = (config) => config.GetDefaultFilename(k/*"PlayerStatsOverview"*/),
					GetData = (config) => GetDataForPlayerStatsOverview(config: config),
				};
			}
			{
				const string k = nameof(SeasonGames);
				SeasonGames = new StatsReport()
				{
					GetTitle = (config) => "Season Games",
					Description = "Summary of each game in the season.",
					GetDefaultFilename = (config) => config.GetDefaultFilename(k/*"SeasonGames"*/),
					GetData = (config) => GetDataForSeasonGames(config: config),
				};
			}

			AllReports.Add(Standings);
			AllReports.Add(StandingsWithPointsHistory);
			AllReports.Add(StandingsWithFullHistory);
			AllReports.Add(PointsCalculation);
			AllReports.Add(PlayerStatsOverview);
			AllReports.Add(SeasonGames);
		}


		/// <summary>
		/// Being readonly stops only reassignment of the field; the list itself can still be
		/// changed after the static constructor has filled it.
		/// </summary>
		public static readonly List<StatsReport> AllReports = new List<StatsReport>();


		public static readonly StatsReport Standings;
		public static readonly StatsReport StandingsWithPointsHistory;
		public static readonly StatsReport StandingsWithFullHistory;
		public static readonly StatsReport PointsCalculation;
		public static readonly StatsReport PlayerStatsOverview;
		public static readonly StatsReport SeasonGames;


		/// <summary>
		/// Zero becomes an empty string so that cells stay blank. Otherwise "N0" gives a whole
		/// number with group separators for the current culture, for example 1234 becomes "1,234"
		/// under en-US.
		/// </summary>
		private static string ToStringIfNonZero(int a) => a != 0 ? a.ToString("N0") : "";
		/// <summary>
		/// Lays out one header row (Position, Player, points and, with history, Games plus one
		/// column per game), then one row per entry in LeagueStandings. The two flags let the three
		/// Standings reports share this single method.
		/// </summary>
		private static async Task<ReportData> GetDataForStandings(
			ReportConfig config, bool addGameHistory = false, bool addFinishPositions = false)
		{
			var data = new ReportData(config);
			
			await Task.Run(() =>
			{
				data.DefaultTextAlignment = XAlignment.Default;
				data.NumRowHeaders = 1;
				data.NumColumnHeaders = 2;

				var season = config.Season;

				List<GameHistoryData> games = null;
				int row = 0;
				int column = 0;
				data.Grid[row, column++] = "Position";
				data.Grid[row, column++] = "Player";
				string pointsColHeader = addGameHistory ? "Total Points" : "Points";
				// With best-of scoring the header gains a second line, for example "Total
				// Points\nBest 10 Games".
				if (season.PointsSystem.UsePlayersBestResults)
					pointsColHeader += $"\nBest {season.PointsSystem.NumberOfPlayersBestResults} Games";
				data.Grid[row, column++] = pointsColHeader;
				if (addGameHistory)
				{
					data.Grid[row, column++] = "Games";
					games = season.Games.OwnSafeCopy();
					// Sorting by GameStarted in descending order puts the newest game in the
					// leftmost game column. Every player row walks the same sorted list, so the
					// cells line up under the date headers.
					games.Sort((a, b) => b.GameStarted.CompareTo(a.GameStarted));
					foreach (var g in games)
					{
						data.Grid[row, column++] = g.GameStarted.ToShortDateString();
					}
				}
				row++;

				foreach (var s in season.LeagueStandings)
				{
					column = 0;
					data.Grid[row, column++] = s.Position.ToString();
					// The style is set before column is advanced on the next line, so it applies
					// to column 1, the player-name cell.
					data.CellStyles[row, column] = "left";
					data.Grid[row, column++] = s.PlayerNameForStats;
					data.Grid[row, column++] = s.PointsFormatted;
					if (addGameHistory)
					{
						int gamesPlayed = 0;
						// The Games column is reserved here but filled only after the loop, once
						// the count is known. A player with no games leaves it blank.
						int gamesPlayedCol = column;
						column++;
						foreach (var g in games)
						{
							// GameResults is looked up with the game object as key. A game the
							// player missed leaves its cell empty, but the column still advances
							// further down, so later games stay aligned.
							if (s.GameResults.TryGetValue(g, out var gr))
							{
								gamesPlayed++;
								// Results whose points do not count toward the total are struck
								// through. Their points still appear in the cell.
								if (!gr.PointsCountTowardsTotal)
								{
									data.CellStyles[row, column] = "strikethrough";
								}
								var pstring = season.PointsSystem.FormatPoints(gr.Points);
								if (addFinishPositions)
								{
									// When the two positions match, only one is shown, for example
									// "3) 10". When they differ, the position used for points goes
									// in brackets, for example a final 5th with 2nd used for
									// points gives "5) (2) 10".
									if (gr.FinalFinishPosition == gr.FinishPositionForPoints)
									{
										pstring =
											gr.FinalFinishPosition.ToString() + ") " + pstring;
									}
									else
									{
										pstring =
											gr.FinalFinishPosition.ToString() + ") " +
											"(" + gr.FinishPositionForPoints.ToString() + ") " + pstring;
									}
								}
								data.Grid[row, column] = pstring;
							}
							column++;
						}
						if (gamesPlayed > 0) data.Grid[row, gamesPlayedCol] = gamesPlayed.ToString();
					}
					row++;
				}
			});

			return data;
		}
		/// <summary>
		/// Builds a transposed grid with one column per player in standings order and one row per
		/// ranked result. Below those rows comes a Total row.
		/// </summary>
		private static async Task<ReportData> GetDataForPointsCalculation(ReportConfig config)
		{
			var data = new ReportData(config);

			await Task.Run(() =>
			{
				data.NumColumnHeaders = 1;

				var season = config.Season;

				bool usePointsBestOf = season.PointsSystem.UsePlayersBestResults;

				var standings = season.LeagueStandings.SafeCopy();
				var allPoints = new List<List<float>>();
				int numPointsMax = 0;
				foreach (var s in standings)
				{
					var name = s.PlayerNameForStats;
					// Each player's points are sorted ascending and then reversed, so the best
					// comes first. For example, 5, 12 and 8 become 12, 8, 5.
					var pointsList = s.GameResults.Values.Select(g => g.Points).ToList();
					pointsList.Sort();
					pointsList.Reverse();
					allPoints.Add(pointsList);
					if (numPointsMax < pointsList.Count)
						numPointsMax = pointsList.Count;
				}

				data.DefaultTextAlignment = XAlignment.Default;
				data.NumRowHeaders = 1;

				// With best-of scoring, the row count is fixed at N rather than the largest number
				// of games. A player with more than N results shows only the top N, and a player
				// with fewer leaves trailing cells blank.
				if (usePointsBestOf)
					numPointsMax = season.PointsSystem.NumberOfPlayersBestResults;

				{
					int rowIdx = 0;
					int colIdx = 0;
					data.Grid[rowIdx, colIdx++] = usePointsBestOf
						? $"Best {season.PointsSystem.NumberOfPlayersBestResults} Games"
						: "";
					for (int i = 0; i < standings.Count; i++)
					{
						data.CellStyles[rowIdx, colIdx] = "center";
						// Spaces become line breaks so long names fit narrow columns. The ?. keeps
						// a null name as null instead of throwing.
						data.Grid[rowIdx, colIdx++] = standings[i].PlayerNameForStats?.Replace(" ", "\n");
					}
				}

				// Points rows start at row 1, directly under the name header row.
				var rowIdx2 = 1;
				for (int r = 0; r < numPointsMax; r++)
				{
					int colIdx = 0;
					// Rank numbers are written only in best-of mode. Otherwise column 0 stays
					// blank, but colIdx still moves past it.
					if (usePointsBestOf)
					{
						data.CellStyles[rowIdx2, colIdx] = "center";
						data.Grid[rowIdx2, colIdx] = (r + 1).ToString();
					}
					colIdx++;
					for (int p = 0; p < standings.Count; p++)
					{
						var points = allPoints[p];
						if (r < points.Count)
							data.Grid[rowIdx2, colIdx] = season.PointsSystem.FormatPoints(points[r]);
						colIdx++;
					}
					rowIdx2++;
				}

				{
					// The Total row goes directly after the last points row. It shows each
					// standing's PointsFormatted value and does not add up the cells above.
					int rowIdx = rowIdx2;
					int colIdx = 0;
					data.CellStyles[rowIdx, colIdx] = "center header";
					data.Grid[rowIdx, colIdx++] = "Total";
					for (int i = 0; i < standings.Count; i++)
					{
						data.CellStyles[rowIdx, colIdx] = "header";
						data.Grid[rowIdx, colIdx++] = standings[i].PointsFormatted;
					}
				}
			});

			return data;
		}
		/// <summary>
		/// Builds one column per player, with a header row of names, then adds statistic rows one
		/// after another through AddStatsRow, which advances row. Optional sections depend on the
		/// points system's best-of and first-knockout settings. At the end come knockout, entry and
		/// money rows, built from per-player lists whose indexes match the standings order.
		/// </summary>
		private static async Task<ReportData> GetDataForPlayerStatsOverview(ReportConfig config)
		{
			var data = new ReportData(config);

			await Task.Run(() =>
			{
				var season = config.Season;
				bool addPointsBestOf = season.PointsSystem.UsePlayersBestResults;

				bool addFinishPositions = season.PointsSystem.UsePlayersFirstKnockout;

				data.DefaultTextAlignment = XAlignment.Default;
				data.NumRowHeaders = 1;
				data.NumColumnHeaders = 1;

				var standings = season.LeagueStandings.SafeCopy();
				int row = 0;
				int column = 0;
				data.Grid[row, column++] = "Player Stats";
				for (int i = 0; i < standings.Count; i++)
					data.Grid[row, column++] = standings[i].PlayerNameForStats?.Replace(" ", "\n");

				row++;
				column = 0;
				data.AddStatsRow(ref row, "League position", c => c.Position.ToString());
				if (addPointsBestOf)
					data.AddStatsRow(ref row, $"League points\n(best {season.PointsSystem.NumberOfPlayersBestResults} games)",
						s => s.PointsFormatted);
				else
					data.AddStatsRow(ref row, "League points", s => s.PointsFormatted);
				if (addPointsBestOf)
					data.AddStatsRow(ref row, "Total points\n(all games)",
						s => season.PointsSystem.FormatPoints(s.GameResults.Values.Sum(gr => (float)gr.Points)));
				data.AddStatsRow(ref row, "Games played", s => s.GameResults.Count.ToString());
				data.AddStatsRow(ref row, addPointsBestOf ? $"Average points/game\n(all games)" : "Average points/game", s =>
				{
					var gamesPlayed = (float)s.GameResults.Count;
					var totalPoints = s.GameResults.Values.Sum(gr =>
						(float)gr.Points);
					// The guard avoids dividing by zero. For example, 25 points over 3 games gives
					// about 8.33 before FormatPoints is applied.
					var pointsPerGame = (gamesPlayed == 0 || totalPoints == 0) ? 0f : (totalPoints / gamesPlayed);
					return season.PointsSystem.FormatPoints(pointsPerGame);
				});

				// Show finish positions for league points
				if (addFinishPositions)
				{
					// A section heading is written straight into column 0 rather than through
					// AddStatsRow, so row has to be advanced by hand just after.
					data.Grid[row, 0] = "Finish positions for league points (position of first knockout)";
					data.CellStyles[row, 0] = "fullwidth left bold";
					row++;

					data.AddStatsRow(ref row, "Best finish",
						s => s.GameResults.Count == 0 ? "" : s.GameResults.Values.Min(gr => gr.FinishPositionForPoints).ToString());
					data.AddStatsRow(ref row, "Worst finish",
						s => s.GameResults.Count == 0 ? "" : s.GameResults.Values.Max(gr => gr.FinishPositionForPoints).ToString());
					data.AddStatsRow(ref row, "Average finish/game", s =>
					{
						var gamesPlayed = (float)s.GameResults.Count;
						var totalFinishPositions =
							s.GameResults.Values.Sum(gr => gr.FinishPositionForPoints);
						// The average is shown to one decimal place. For example, finishes of 1, 3
						// and 2 give 6 / 3 = "2.0", and no games give "0.0".
						var avgFinishPosition = (gamesPlayed == 0 || totalFinishPositions == 0) ? 0f : (totalFinishPositions / gamesPlayed);
						return avgFinishPosition.ToString("N1");
					});
					data.AddStatsRow(ref row, "Won top points",
						s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.FinishPositionForPoints == 1)));
					data.AddStatsRow(ref row, "2nd-place",
						s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.FinishPositionForPoints == 2)));
					data.AddStatsRow(ref row, "3rd-place",
						s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.FinishPositionForPoints == 3)));

					// This second heading is written only when the knockout section above exists,
					// so the game-finish rows that follow carry a heading only in that case.
					data.Grid[row, 0] = "Finish positions of games";
					data.CellStyles[row, 0] = "fullwidth left bold";
					row++;
				}

				data.AddStatsRow(ref row, "Best finish",
					s => s.GameResults.Count == 0 ? "" : s.GameResults.Values.Min(gr => gr.FinalFinishPosition).ToString());
				data.AddStatsRow(ref row, "Worst finish",
					s => s.GameResults.Count == 0 ? "" : s.GameResults.Values.Max(gr => gr.FinalFinishPosition).ToString());
				data.AddStatsRow(ref row, "Average finish/game", s =>
				{
					var gamesPlayed = (float)s.GameResults.Count;
					var totalFinishPositions =
						s.GameResults.Values.Sum(gr => gr.FinalFinishPosition);
					var avgFinishPosition =
						(gamesPlayed == 0 || totalFinishPositions == 0) ? 0f : (totalFinishPositions / gamesPlayed);
					return avgFinishPosition.ToString("N1");
				});
				data.AddStatsRow(ref row, "Wins",
					s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.FinalFinishPosition == 1)));
				data.AddStatsRow(ref row, "2nd-place",
					s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.FinalFinishPosition == 2)));
				data.AddStatsRow(ref row, "3rd-place",
					s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.FinalFinishPosition == 3)));

				var numGamesPlayedList = new List<int>();
				var numReentriesList = new List<int>();
				var numBuyinsList = new List<XDecimal<DecimalParams2>>();
				var numReentriesCostList = new List<XDecimal<DecimalParams2>>();
				var numKnockedOutWhoList = new List<string>();
				var numKnockedOutCountList = new List<int>();
				var numKnockedOutByList = new List<string>();
				// Index ipl matches the standings column order, so each list built here is read
				// back in the same player order by the row helpers.
				for (int ipl = 0; ipl < standings.Count; ipl++)
				{
					int gamesPlayed = 0;
					int reentries = 0;
					XDecimal<DecimalParams2> buyinsAmount = (XDecimal<DecimalParams2>)0;
					XDecimal<DecimalParams2> reentryAmount = (XDecimal<DecimalParams2>)0;
					foreach (var numall in standings[ipl].GameResults.Values)
					{
						gamesPlayed++;
						// The first entry counts as the buy-in, so EntryCount 3 means 2
						// re-entries. Each re-entry costs that game's buy-in again.
						reentries += (numall.PlayerStatus.EntryCount - 1);
						buyinsAmount += numall.Game.BuyinAmount;
						reentryAmount += (XDecimal<DecimalParams2>)((XDecimal<DecimalParams2>)(numall.PlayerStatus.EntryCount - 1) * numall.Game.BuyinAmount);
					}
					numGamesPlayedList.Add(gamesPlayed);
					numReentriesList.Add(reentries);
					numBuyinsList.Add(buyinsAmount);
					numReentriesCostList.Add(reentryAmount);
					// Each call returns a display string and passes a count out. The
					// knocked-out-who count is kept for its own row.
					numKnockedOutWhoList.Add(season.KnockedOutWhoForAllGames(standings[ipl].PlayerId, out var numALLKO));
					numKnockedOutCountList.Add(numALLKO);
					var numAllKB = season.KnockedOutByForAllGames(standings[ipl].PlayerId, out var numAllKBTimes);
					numKnockedOutByList.Add(numAllKB);
				}

				data.AddStatsRowValuesIfNotEmpty(ref row, "Knocked out players", numKnockedOutWhoList);
				data.AddStatsRowValuesIfNotEmpty(ref row, "Knocked out count", numKnockedOutCountList.ConvertAll(i => ToStringIfNonZero(i)));
				data.AddStatsRowValuesIfNotEmpty(ref row, "Knocked out by", numKnockedOutByList);

				// Buy-ins are counted as games played, one per game.
				data.AddStatsRowValues(ref row, "Buy-ins", numGamesPlayedList.ConvertAll(i => i.ToString("N0")));
				data.AddStatsRowValuesIfNotEmpty(ref row, "Re-entries", numReentriesList.ConvertAll(i => ToStringIfNonZero(i)));
				data.AddStatsRowIfNotEmpty(ref row, "Rebuys", s => ToStringIfNonZero(s.GameResults.Values.Sum(gr => gr.PlayerStatus.RebuyCount)));
				data.AddStatsRowIfNotEmpty(ref row, "Add-ons", s => ToStringIfNonZero(s.GameResults.Values.Sum(gr => gr.PlayerStatus.AddOnCount)));
				data.AddStatsRowIfNotEmpty(ref row, "Early birds", s => ToStringIfNonZero(s.GameResults.Values.Count(gr => gr.PlayerStatus.ReceivedEarlyBirdBonusChips)));
				data.AddStatsRowIfNotEmpty(ref row, "Bounty chips", s => ToStringIfNonZero(s.GameResults.Values.Sum(gr => gr.PlayerStatus.BountyChipCount)));
				var numRebuyAmountsList = new List<XDecimal<DecimalParams2>>();
				for (int ipl = 0; ipl < standings.Count; ipl++)
				{
					// For each game, rebuy count times that game's rebuy amount is added up as a
					// double and then converted back to XDecimal. For example, 2 rebuys at 5 plus
					// 1 at 10 gives 20.
					numRebuyAmountsList.Add((XDecimal<DecimalParams2>)standings[ipl].GameResults.Values.Sum(gr => (double)((XDecimal<DecimalParams2>)gr.PlayerStatus.RebuyCount * gr.Game.RebuyAmount)));
				}
				var numAddOnAmountsList = new List<XDecimal<DecimalParams2>>();
				for (int ipl = 0; ipl < standings.Count; ipl++)
				{
					numAddOnAmountsList.Add((XDecimal<DecimalParams2>)standings[ipl].GameResults.Values.Sum(gr => (double)((XDecimal<DecimalParams2>)gr.PlayerStatus.AddOnCount * gr.Game.AddOnAmount)));
				}
				var totalCostsList = new List<XDecimal<DecimalParams2>>();
				for (int ipl = 0; ipl < standings.Count; ipl++)
				{
					// Total paid = buy-ins + re-entries + rebuys + add-ons. For example, 3 games
					// at a 10 buy-in with one re-entry and no extras gives 30 + 10 = 40.
					totalCostsList.Add(
						numBuyinsList[ipl] +
						numReentriesCostList[ipl] +
						numRebuyAmountsList[ipl] +
						numAddOnAmountsList[ipl]);
				}
				var prizeMoneyList = new List<XDecimal<DecimalParams2>>();
				for (int ipl = 0; ipl < standings.Count; ipl++)
				{
					prizeMoneyList.Add((XDecimal<DecimalParams2>)standings[ipl].GameResults.Values.Sum(gr => (double)gr.Prize));
				}
				var profitList = new List<XDecimal<DecimalParams2>>();
				for (int ipl = 0; ipl < standings.Count; ipl++)
				{
					// Profit is prize money minus total paid, so it is negative for a player who
					// won less than they paid.
					profitList.Add(prizeMoneyList[ipl] - totalCostsList[ipl]);
				}

				data.AddStatsRowValues(ref row, "Buy-ins paid", numBuyinsList.ConvertAll(i => config.ToStringIfNonZero(i)));
				data.AddStatsRowValuesIfNotEmpty(ref row, "Re-entries paid", numReentriesCostList.ConvertAll(i => config.ToStringIfNonZero(i)));
				data.AddStatsRowValuesIfNotEmpty(ref row, "Rebuys paid", numRebuyAmountsList.ConvertAll(i => config.ToStringIfNonZero(i)));
				data.AddStatsRowValuesIfNotEmpty(ref row, "Add-ons paid", numAddOnAmountsList.ConvertAll(i => config.ToStringIfNonZero(i)));
				// Total paid and Profit use "N0" directly rather than the non-zero helper, so a
				// zero still shows as "0".
				data.AddStatsRowValues(ref row, "Total paid", totalCostsList.ConvertAll(i => i.ToString("N0")));
				data.AddStatsRowValues(ref row, "Prize money won", prizeMoneyList.ConvertAll(i => config.ToStringIfNonZero(i)));
				data.AddStatsRowValues(ref row, "Profit", profitList.ConvertAll(i => i.ToString("N0")));
			});

			return data;
		}
		/// <summary>
		/// Builds one column per season game, newest first, with a Games header row. All other rows
		/// come from AddStatsRowsForGames.
		/// </summary>
		private static async Task<ReportData> GetDataForSeasonGames(ReportConfig config)
		{
			var data = new ReportData(config);

			await Task.Run(() =>
			{
				// If the config or its season is null, the lambda returns early. The ReportData is
				// still returned, with none of the settings or cells below filled in.
				if (!XLog.AssertNotNull(config, nameof(config), nameof(GetDataForSeasonGames)) ||
					!XLog.AssertNotNull(config.Season, nameof(config.Season), nameof(GetDataForSeasonGames)))
				{
					return;
				}

				data.DefaultTextAlignment = XAlignment.Default;
				data.NumRowHeaders = 1;
				data.NumColumnHeaders = 1;

				var games = config.Season.Games.OwnSafeCopy();
				games.Sort((a, b) => b.GameStarted.CompareTo(a.GameStarted));
				int row = 0;
				int column = 0;
				data.Grid[row, column++] = "Games";
				foreach (var g in games)
				{
					data.Grid[row, column++] = g.GameStarted.ToShortDateString();
				}
				row++;
				StatsReportsForSeason.AddStatsRowsForGames(data, ref row, games);
			});

			return data;
		}
		/// <summary>
		/// Adds one row per game statistic, with cells in the order of the games list. Row starts
		/// at the caller's cursor and is left just after the last row added. Rows that use the
		/// IfNotEmpty calls receive blank strings for zero values.
		/// </summary>
		public static void AddStatsRowsForGames(ReportData data, ref int row, List<GameHistoryData> games)
		{
			data.AddStatsRow(ref row, "Buy-in", games, g => g.BuyinAmount.ToString("N0"));
			data.AddStatsRowIfNotEmpty(ref row, "Rebuy", games, g => data.Config.ToStringIfNonZero(g.RebuyAmount));
			data.AddStatsRowIfNotEmpty(ref row, "Add-on", games, g => data.Config.ToStringIfNonZero(g.AddOnAmount));
			data.AddStatsRowIfNotEmpty(ref row, "Bounty", games, g => data.Config.ToStringIfNonZero(g.BountyAmount));
			data.AddStatsRowIfNotEmpty(ref row, "Extra", games, g => data.Config.ToStringIfNonZero(g.ExtraAmount));
			data.AddStatsRow(ref row, "Entries + re-entries", games, g => g.EntryCount.ToString("N0"));
			data.AddStatsRowIfNotEmpty(ref row, "Rebuys", games, g => StatsReportsForSeason.ToStringIfNonZero(g.RebuyCount));
			data.AddStatsRowIfNotEmpty(ref row, "Add-ons", games, g => StatsReportsForSeason.ToStringIfNonZero(g.AddOnCount));
			data.AddStatsRowIfNotEmpty(ref row, "Early birds", games, g => StatsReportsForSeason.ToStringIfNonZero(g.EarlyBirdCount));
			data.AddStatsRowIfNotEmpty(ref row, "Bounty chips", games, g => StatsReportsForSeason.ToStringIfNonZero(g.BountyCount));
			data.AddStatsRowIfNotEmpty(ref row, "Extras", games, g => StatsReportsForSeason.ToStringIfNonZero(g.ExtrasCount));
			// Buy-ins paid = entry count times buy-in amount, for example 12 entries at 20 gives
			// 240.
			data.AddStatsRow(ref row, "Buy-ins paid", games, g => data.Config.ToStringIfNonZero((XDecimal<DecimalParams2>)((XDecimal<DecimalParams2>)g.EntryCount * g.BuyinAmount)));
			data.AddStatsRowIfNotEmpty(ref row, "Rebuys paid", games, g => data.Config.ToStringIfNonZero((XDecimal<DecimalParams2>)((XDecimal<DecimalParams2>)g.RebuyCount * g.RebuyAmount)));
			data.AddStatsRowIfNotEmpty(ref row, "Add-ons paid", games, g => data.Config.ToStringIfNonZero((XDecimal<DecimalParams2>)((XDecimal<DecimalParams2>)g.AddOnCount * g.AddOnAmount)));
			data.AddStatsRowIfNotEmpty(ref row, "Extras added", games, g => data.Config.ToStringIfNonZero((XDecimal<DecimalParams2>)((XDecimal<DecimalParams2>)g.ExtrasCount * g.ExtraAmount)));
			data.AddStatsRowIfNotEmpty(ref row, "Table fees", games, g => data.Config.ToStringIfNonZero(g.TableFees));
			data.AddStatsRowIfNotEmpty(ref row, "Bounty pool", games, g => data.Config.ToStringIfNonZero(g.BountyPool));
			data.AddStatsRow(ref row, "Prize pool", games, g => data.Config.ToStringIfNonZero(g.PrizePool));

			// The check keeps Max from running on an empty list of games.
			if (games.Count > 0)
			{
				// The number of prize rows equals the longest prize list among the games.
				var numPrizes = games.Max(g => g.PrizeList.Count);
				for (int i = 0; i < numPrizes; i++)
				{
					// The lambda captures this copy, not i. The for-loop variable is a single
					// variable shared by all iterations, so a delegate that ran later through i
					// would see its final value.
					var prizeIdx = i;
					data.AddStatsRow(ref row, $"Prize {prizeIdx + 1}", games, g =>
					{
						// A game with fewer prizes than the current row leaves that cell blank.
						return (prizeIdx >= g.PrizeList.Count)
							? ""
							: g.PrizeList[prizeIdx].ToString("N0");
					});
				}
			}
		}
	}
}
