/*
 * Builds a report as a grid of strings with a parallel grid of per-cell style names, filled row by
 * row by the Add methods. Each Add method writes the row label into column 0 with style "left",
 * places the following values in columns 1 onward and advances the caller's counter r through ref,
 * so callers chain calls with one counter. The IfNotEmpty variants write and advance only when
 * some value other than the label is non-blank; otherwise r is unchanged.
 */
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Stats;

/// <summary>
/// The simple 2-dimensional table format for report data.
/// </summary>
/// <remarks>
/// This is used as input to the report writers.
/// </remarks>
public class ReportData
{
	/// <summary>
	/// The configuration used to generate this report.
	/// </summary>
	public readonly ReportConfig Config;

	public XAlignment DefaultTextAlignment;

	public int NumRowHeaders;

	public int NumColumnHeaders;

	public readonly XArray<string> Grid = new XArray<string>(0, 0, null);

	public readonly XArray<string?> CellStyles = new XArray<string?>(0, 0, null);

	/// <summary>
	/// Row indexes in Grid that callers mark as header rows; StatsReportsForGame records the index
	/// just before it writes its results header row.
	/// </summary>
	public readonly List<int> HeaderRowNums = new List<int>();

	public ReportData(ReportConfig config)
	{
		Config = config;
	}

	public void AddStatsRowValue(ref int r, string col0, string col1)
	{
		CellStyles[r,0] = "left";
		Grid[r, 0] = col0;
		Grid[r, 1] = col1;
		++r;
	}

	public void AddStatsRowValues(ref int r, string col0, List<string> cols)
	{
		int c=0;
        CellStyles[r, c] = "left";
		Grid[r, c++] = col0;
		for(int i=0; i<cols.Count; ++i)
		{
			Grid[r, c++] = cols[i];
		}
		++r;
	}

	/// <summary>
	/// Adds the row only if some entry of cols is non-blank; an empty list adds nothing.
	/// </summary>
	public void AddStatsRowValuesIfNotEmpty(ref int r, string col0, List<string> cols)
	{
		for(int i=0; i<cols.Count; ++i)
		{
			if(!string.IsNullOrWhiteSpace(cols[i]))
			{
				AddStatsRowValues(ref r, col0, cols);
				return;
			}
		}
	}

	public void AddStatsRowValues(ref int r, string col0, string average, string sum, List<string> values)
	{
		AddStatsRowValues(ref r, col0, [average, sum], values);
	}

	/// <summary>
	/// Fills columns in order: label, then each col01 entry (none when null), then cols; for
	/// example a label, an average, a sum and three values fill columns 0 to 5.
	/// </summary>
	public void AddStatsRowValues(ref int r, string col0, string[]? col01, List<string> cols)
	{
		int c=0;
		CellStyles[r,c] = "left";
		Grid[r, c++] = col0;
		if(col01 != null)
		{
			foreach(string f in col01)
			{
                Grid[r, c++] = f;
			}
        }
		for(int i=0; i<cols.Count; ++i)
		{
			Grid[r, c++] = cols[i];
		}
		++r;
	}

	public void AddStatsRowValuesIfNotEmpty(ref int r, string col0, string average, string sum, List<string> values)
	{
		AddStatsRowValuesIfNotEmpty(ref r, col0, [average, sum], values);
	}

	/// <summary>
	/// The flag named empty becomes true once any non-blank value is found in col01 or cols, and
	/// the row is written only when it is true; cols is scanned only if col01 had nothing
	/// non-blank.
	/// </summary>
	public void AddStatsRowValuesIfNotEmpty(ref int r, string col0, string[]? col01, List<string> cols)
	{
		bool empty = false;
		if(col01 != null)
		{
			foreach(string col in col01)
			{
				if(!string.IsNullOrWhiteSpace(col))
				{
					empty = true;
					break;
				}
			}
        }
		if(!empty && (cols != null))
		{
			for(int i=0; i<cols.Count; ++i)
			{
				if(!string.IsNullOrWhiteSpace(cols[i]))
				{
					empty = true;
					break;
				}
			}
		}
		if(empty)
		{
			AddStatsRowValues(ref r, col0, col01, cols);
		}
	}

	/// <summary>
	/// One column per league standing, in the order of a copy of the season's standings, with
	/// getCol producing each cell.
	/// </summary>
	public void AddStatsRow(ref int r, string col0, Func<LeagueStanding, string> getCol)
	{
		AddStatsRow(ref r, col0, Config.Season.LeagueStandings.SafeCopy(), getCol);
	}

	public void AddStatsRowIfNotEmpty(ref int r, string col0, Func<LeagueStanding, string> getCol)
	{
		AddStatsRowIfNotEmpty(ref r, col0, Config.Season.LeagueStandings.SafeCopy(), getCol);
	}

	public void AddStatsRow<T>(ref int r, string col0, IReadOnlyList<T> list, Func<T, string> getCol)
	{
		int c = 0;
		CellStyles[r,c] = "left";
		Grid[r, c++] = col0;
		for (int i = 0; i < list.Count; ++i)
		{
			Grid[r, c++] = getCol(list[i]);
		}
		++r;
	}

	/// <summary>
	/// Stops calling getCol at the first non-blank result; getCol is then called again for every
	/// item while the row is written.
	/// </summary>
	public void AddStatsRowIfNotEmpty<T>(ref int r, string col0, IReadOnlyList<T> list, Func<T, string> getCol)
	{
		bool empty = true;
		for (int i = 0; (i<list.Count) && empty; ++i)
		{
			empty = string.IsNullOrWhiteSpace(getCol(list[i]));
		}
		if(!empty)
		{
            AddStatsRow(ref r, col0, list, getCol);
        }
	}

}
