using System.Collections.Generic;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Models
{
	/// <summary>
	/// Model for the Quick Setup Wizard.
	/// </summary>
	public partial class QuickSetupModel
	{
		#region Static Data

		/// <summary>
		/// Parallel to GameTypeValues by index. The "\n" splits a label over two lines.
		/// </summary>
		public static readonly string[]			GameTypeStrings =
		{
			"Normal",
			"Turbo",
			"Deep\nStack",
			"Cash",
			"Micro\nStakes"
		};
		public static readonly GameType[]		GameTypeValues =
		{
			GameType.Normal,
			GameType.Turbo,
			GameType.DeepStack,
			GameType.Cash,
			GameType.MicroStakes
		};

		/// <summary>
		/// Each entry is a {min, max} pair, in ascending order. UpdateNumberOfPlayersRange relies
		/// on that order, and on index 0 being the fallback.
		/// </summary>
		public static readonly int[][]			NumberOfPlayersRanges =
		{
			new[] { 2, 4 },
			new[] { 5, 7 },
			new[] { 8, 11 },
			new[] { 12, 15 },
			new[] { 16, 18 },
		};
		public static readonly string[]			NumberOfPlayersStrings;

		/// <summary>
		/// Each value falls inside the range at the same index of NumberOfPlayersRanges.
		/// </summary>
		public static readonly int[]			NumberOfPlayersValues =
		{
			3,
			6,
			10,
			15,
			18,
		};

		/// <summary>
		/// Parallel to GameLengthValues. 90 is the length OnGameTypeChanged treats as turbo.
		/// </summary>
		public static readonly string[]			GameLengthStrings =
		{
			"90 Mins",
			"3 Hours",
			"4 Hours",
			"5 Hours",
		};
		public static readonly int[]			GameLengthValues =
		{
			90,
			180,
			240,
			300,
		};

		public static readonly string[]			LevelLengthStrings =
		{
			"10 Mins",
			"15 Mins",
			"20 Mins",
			"30 Mins",
		};
		public static readonly int[]			LevelLengthValues =
		{
			10,
			15,
			20,
			30,
		};

		/// <summary>
		/// Each entry must be a key in both StartingStackSizesArray and ChipSetArray, or the static
		/// constructor throws KeyNotFoundException.
		/// </summary>
		public static readonly int[]			SmallestChipValues =
		{
			1,
			5,
			10,
			25,
			50,
			100,
		};
		/// <summary>
		/// Each preset list holds three ascending sizes: index 0 is turbo, 1 is normal, cash and
		/// micro stakes, and 2 is deep stack. CalcNumberOfChipValuesToUse requires at least three.
		/// </summary>
		public static readonly int[]			StartingStackSizes1		= { 100, 200, 400 };
		public static readonly int[]			StartingStackSizes5		= { 500, 1000, 2000 };
		public static readonly int[]			StartingStackSizes10	= { 1000, 2000, 4000 };
		public static readonly int[]			StartingStackSizes25	= { 3000, 5000, 10000 };
		public static readonly int[]			StartingStackSizes50	= { 5000, 10000, 20000 };
		public static readonly int[]			StartingStackSizes100	= { 10000, 20000, 40000 };
		/// <summary>
		/// Each chip set starts with its smallest chip, which matches its key in ChipSetArray.
		/// </summary>
		public static readonly int[]			ChipSet1				= { 1, 5, 10, 25, 100 };
		public static readonly int[]			ChipSet5				= { 5, 10, 25, 100, 500 };
		public static readonly int[]			ChipSet10				= { 10, 20, 50, 100, 500 };
		public static readonly int[]			ChipSet25				= { 25, 100, 500, 1000, 5000 };
		public static readonly int[]			ChipSet50				= { 50, 100, 500, 1000, 5000 };
		public static readonly int[]			ChipSet100				= { 100, 500, 1000, 5000, 10000 };

		/// <summary>
		/// Parallel to AnteValues by index.
		/// </summary>
		public static readonly string[]			AnteStrings =
		{
			"None",
			"Normal",
			"Big Blind",
		};
		public static readonly AnteType[]		AnteValues =
		{
			AnteType.None,
			AnteType.Normal,
			AnteType.BigBlind,
		};

		public static readonly Dictionary<int, int[]>
												StartingStackSizesArray;
		public static readonly int[]			StartingStackAllSizes;

		public static readonly Dictionary<int, int[]>
												ChipSetArray;

		#endregion

		#region Static Constructor <!--sep-->

		static QuickSetupModel()
		{
			// Build NumberOfPlayersStrings.
			NumberOfPlayersStrings = new string[NumberOfPlayersRanges.Length];
			int i = 0;
			foreach (int[] range in NumberOfPlayersRanges)
			{
				// Formatting with "N" adds group separators and decimal places that depend on the
				// culture. None of the current ranges use this branch, because every min differs
				// from its max.
				if (range[0] == range[1])
				{
					NumberOfPlayersStrings[i] = range[0].ToString("N");
				}
				else
				{
					NumberOfPlayersStrings[i] = range[0].ToString() + "-" + range[1].ToString();
				}
				i++;
			}

			// Build StartingStackSizes.
			StartingStackSizesArray = new Dictionary<int, int[]>
			{
				{ 1, StartingStackSizes1 },
				{ 5, StartingStackSizes5 },
				{ 10, StartingStackSizes10 },
				{ 25, StartingStackSizes25 },
				{ 50, StartingStackSizes50 },
				{ 100, StartingStackSizes100 }
			};
			// This is the sorted, de-duplicated union of all presets: 100, 200, 400, 500, 1000,
			// 2000, 3000, 4000, 5000, 10000, 20000 and 40000. It must run after
			// StartingStackSizesArray is built.
			var startingStackAllSizes = new List<int>();
			foreach (int s in SmallestChipValues)
			{
				foreach (int v in StartingStackSizesArray[s])
				{
					if (!startingStackAllSizes.Contains(v))
						startingStackAllSizes.Add(v);
				}
			}
			startingStackAllSizes.Sort();
			StartingStackAllSizes = startingStackAllSizes.ToArray();

			// Build ChipSets.
			ChipSetArray = new Dictionary<int, int[]>
			{
				{ 1, ChipSet1 },
				{ 5, ChipSet5 },
				{ 10, ChipSet10 },
				{ 25, ChipSet25 },
				{ 50, ChipSet50 },
				{ 100, ChipSet100 }
			};
		}

		#endregion
	}
}
