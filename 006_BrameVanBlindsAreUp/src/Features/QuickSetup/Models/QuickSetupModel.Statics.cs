/*
 * Provides the fixed option lists the wizard offers: player-count ranges, game and level lengths,
 * smallest chip values and ante types. The static constructor builds label strings for the player
 * ranges. It also maps each smallest chip value to its starting-stack sizes and chip set, and
 * gathers every distinct stack size into one sorted array.
 */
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
		/// Each entry is an inclusive {min, max} pair of player counts, listed in ascending order.
		/// </summary>
		public static readonly int[][]			NumberOfPlayersRanges =
		{
			new[] { 2, 4 },
			new[] { 5, 7 },
			new[] { 8, 11 },
			new[] { 12, 15 },
			new[] { 16, 18 },
		};

		/// <summary>
		/// Labels line up by index with GameLengthValues, so the two arrays must keep the same
		/// length and order.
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
		/// Every value here must also be a key in StartingStackSizesArray; otherwise the lookup in
		/// the static constructor throws KeyNotFoundException.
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
		public static readonly AnteType[]		AnteValues =
		{
			AnteType.None,
			AnteType.Normal,
			AnteType.BigBlind,
		};

		#endregion

		#region Static Constructor <!--sep-->

		static QuickSetupModel()
		{
			// Build NumberOfPlayersStrings.
			NumberOfPlayersStrings = new string[NumberOfPlayersRanges.Length];
			int i = 0;
			foreach (int[] range in NumberOfPlayersRanges)
			{
				// When both bounds are equal, the label is a single formatted number instead of a
				// "min-max" range such as "2-4".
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
			var startingStackAllSizes = new List<int>();
			foreach (int s in SmallestChipValues)
			{
				foreach (int v in StartingStackSizesArray[s])
				{
					// Sizes shared by several chip values are added once. Sorting afterwards gives
					// StartingStackAllSizes in ascending order, whatever order the per-chip lists
					// use.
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
