using System.Collections.Generic;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Models
{
	/********************************************************************************************************************************/
	public class ReportData
	{
        public readonly ReportConfig Config;

        /// <summary>
        /// Both grids start empty and are filled by index through the Add methods.
        /// </summary>
        public readonly XArray<string> Grid = new(0, 0, null);
        public readonly XArray<string> CellStyles = new(0, 0, null);
		public XAlignment DefaultTextAlignment;
		public int NumRowHeaders = 0;
		public int NumColumnHeaders = 0;
		public readonly List<int> HeaderRowNums = new();

        /********************************************************************************************************************************/
        public ReportData(ReportConfig config)
        {
			this.Config = config;
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValue(ref int rowNum, string header, string value)
        {
            // The header in column 0 is styled "left"; the PDF table turns that into left
            // alignment.
            CellStyles[rowNum, 0] = "left";
            Grid[rowNum, 0] = header;
            Grid[rowNum, 1] = value;
			// rowNum is passed by ref so repeated calls fill consecutive rows.
			rowNum++;
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValues(ref int rowNum, string header, List<string> values)
        {
			int col=0;
            CellStyles[rowNum, col] = "left";
            Grid[rowNum, col++] = header;

			for (int i=0; i<values.Count; i++)
				Grid[rowNum, col++] = values[i];

			rowNum++;
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValuesIfNotEmpty(ref int rowNum, string header, List<string> values)
        {
			// The row is added if at least one value is non-blank; an empty list adds nothing.
			foreach (var value in values)
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					AddStatsRowValues(ref rowNum, header, values);
					break;
				}
			}
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValues(ref int rowNum, string header, string value1, string value2, List<string> values)
        {
			AddStatsRowValues(ref rowNum, header, new string[] { value1, value2 }, values);
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValues(ref int rowNum, string header, string[] fixedValues, List<string> values)
        {
			int col=0;

            CellStyles[rowNum, col] = "left";
			Grid[rowNum, col++] = header;

			if (fixedValues!=null)
			{
				foreach (string value in fixedValues)
					Grid[rowNum, col++] = value;
			}

			for (int i=0; i<values.Count; i++)
				Grid[rowNum, col++] = values[i];
			
			rowNum++;
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValuesIfNotEmpty(ref int rowNum, string header, string value1, string value2, List<string> values)
        {
			AddStatsRowValuesIfNotEmpty(ref rowNum, header, new string[] { value1, value2 }, values);
        }

        /********************************************************************************************************************************/
        public void AddStatsRowValuesIfNotEmpty(ref int rowNum, string header, string[] fixedValues, List<string> values)
        {
			// Despite its name, this flag becomes true once any fixed or list value is non-blank,
			// and only then is the row added.
			bool allEmpty = false;

			if (fixedValues!=null)
			{
				foreach (string value in fixedValues)
				{
					if (!string.IsNullOrWhiteSpace(value))
					{
						allEmpty = true;
						break;
					}
				}
			}

			if (!allEmpty && values!=null)
			{
				foreach (string value in values)
				{
					if (!string.IsNullOrWhiteSpace(value))
					{
						allEmpty = true;
						break;
					}
				}
			}
    
			if (allEmpty)
				AddStatsRowValues(ref rowNum, header, fixedValues, values);
        }

        /********************************************************************************************************************************/
        public void AddStatsRow(ref int rowNum, string header, System.Func<LeagueStanding,string> fn)
        {
			// The row runs over a copy of the season standings, one column per standing after the
			// header.
			AddStatsRow(ref rowNum, header, Config.Season.LeagueStandings.SafeCopy(), fn);
        }

        /********************************************************************************************************************************/
        public void AddStatsRowIfNotEmpty(ref int rowNum, string header, System.Func<LeagueStanding,string> fn)
        {
			AddStatsRowIfNotEmpty(ref rowNum, header, Config.Season.LeagueStandings.SafeCopy(), fn);
        }

        /********************************************************************************************************************************/
        public void AddStatsRow<T>(ref int rowNum, string header, IReadOnlyList<T> list, System.Func<T,string> fn)
        {
			int index = 0;
			
            CellStyles[rowNum, index] = "left";
            Grid[rowNum, index++] = header;

            for (int i=0; i<list.Count; i++)
                Grid[rowNum, index++] = fn(list[i]);

			rowNum++;
        }

		/********************************************************************************************************************************/
        public void AddStatsRowIfNotEmpty<T>(ref int rowNum, string header, IReadOnlyList<T> list, System.Func<T,string> fn)
        {
			// Stops calling fn at the first non-blank result; an empty list adds no row.
			bool allEmpty = true;

            for (int i=0; i<list.Count && allEmpty; i++)
                allEmpty = string.IsNullOrWhiteSpace(fn(list[i]));

			if (!allEmpty)
				AddStatsRow<T>(ref rowNum, header, list, fn);
        }
    }
}
