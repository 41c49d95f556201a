/*
 * Holds static tables of standard blind, ante and length values, with helpers that snap an amount
 * to the big-blind table. The ascending big-blind list feeds the lazily built BigBlindArray and
 * SmallBlindArray and the next, previous and nearest lookups, and GetAnteAmount picks a suggested
 * ante from the ascending ante list. Each lazy array is built on first access, and the same
 * instance is returned after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrameVan.BlindsAreUp.Models
{
	//*******************
	//*******************
	//*** LIST OF ALL BLINDS *****
	//*******************
	//*******************

	public static class XBlindLists
	{
		/// <summary>
		/// Must stay ascending: GetNextBlindAmount takes the first larger entry scanning up, and
		/// getPrevBlindAmount takes the first smaller entry scanning down.
		/// </summary>
		static List<int> _bigBlindAmounts = new List<int>
		{ 2, 4, 6, 8, 10, 12, 14, 16, 18,  20,
			24,  26,  28,  30,  40,  50,
			60,  80,  100, 120, 140, 150,
			160, 180, 200, 240, 250, 260, 280,
			300, 400, 500, 600, 800,
			1000, 1200, 1400, 1600, 1800,
			2000, 2400, 2600, 2800, 3000,
			4000, 5000, 6000, 8000,
			10000, 12000, 14000, 15000, 16000, 18000,
			20000, 24000, 26000, 28000, 30000,
			40000, 50000, 60000, 80000,
			100000, 120000, 140000, 150000, 160000, 180000,
			200000, 240000, 260000, 280000, 300000,
			400000, 500000, 600000, 800000,
			1000000, 1200000, 1400000, 1500000, 1600000, 1800000,
			2000000, 2400000, 2600000, 2800000, 3000000,
			4000000, 5000000, 6000000, 8000000,
			10000000, 12000000, 14000000, 15000000, 16000000, 18000000,
			20000000, 24000000, 26000000, 28000000, 30000000,
			40000000, 50000000, 60000000, 80000000,
			100000000 };

		static int[] _bigBlindArray = null;
		private static int[] _smallBlindArray = null;
		private static int[] _anteArray = null;

		

		public static int[] BigBlindArray
		{
			get
			{
				if(_bigBlindArray == null)
				{
					var length = _bigBlindAmounts.Count;
					var newIndex = 0;

					// The three extra slots hold the 5, 15 and 25 written after 4, 14 and 24; each
					// of those occurs once, so the array fills exactly.
					_bigBlindArray = new int[length + 3];

					for(var i = 0; i < length; ++i)
					{
						var a = _bigBlindAmounts[i];

						_bigBlindArray[newIndex++] = _bigBlindAmounts[i];

						switch (a)
						{
							case 14:
							case 4:
							case 24:
								_bigBlindArray[newIndex++] = a + 1;
								break;
						}
					}
				}

				return _bigBlindArray;
			}
		}

		public static int[] SmallBlindArray
		{
			get
			{
				if(_smallBlindArray == null)
				{
					var length = _bigBlindAmounts.Count;
					_smallBlindArray = new int[length];

					for (var i = 0; i < length; ++i)
						_smallBlindArray[i] = _bigBlindAmounts[i] / 2;
				}

				return _smallBlindArray;
			}
		}

		public static int[] AnteArray
		{
			get
			{
				if (_anteArray == null)
				{
					var length = _anteAmounts.Count;
					_anteArray = new int[length];

					for (int i = 0; i < length; ++i)
						_anteArray[i] = _anteAmounts[i];
				}

				return _anteArray;
			}
		}

		public static int GetAnteAmount(int SB, int threshold)
		{
			//use small blind / 3.5 to eliminate cases where ante equals SB
			var calc = (int)(SB / 3.5);

			// The starting value is kept only when no list entry is at or below calc, which, since
			// the list starts at 0, happens only for a negative calc.
			int result = 25000000;

			// Scans down for the largest ante not above calc: SB 100 gives calc 28 and ante 25; SB
			// 10 gives calc 2 and ante 2, which is below a threshold of 5 and so becomes 0.
			for (int i = _anteAmounts.Count - 1; i >= 0; --i)
			{
				int anteValue = _anteAmounts[i];

				if (calc >= anteValue)
				{
					result = anteValue;
					break;
				}
			}

			return (result < threshold) ? 0 : result;
		}

		public static int GetNearestBlindAmount(int value)
		{
			// Ties go to the larger amount: 35 sits between 30 and 40 with equal gaps, so 40 is
			// returned.
			if (_bigBlindAmounts.Contains(value))
				return value;

			var prev = getPrevBlindAmount(value);
			var next = GetNextBlindAmount(value);

			var prevDiff = value - prev;
			var nextDiff = next - value;

			return (prevDiff < nextDiff) ? prev : next;
		}

		public static int GetNextBlindAmount(int value)
		{
			int maxSize = _bigBlindAmounts.Count - 1;

			// The loop stops before the last entry, so any value of 80,000,000 or more returns
			// value + 100,000, for example 90,000,000 gives 90,100,000.
			for (int i = 0; i < maxSize; ++i)
			{
				if (value < _bigBlindAmounts[i])
				{
					return _bigBlindAmounts[i];
				}
			}

			return value + 100000;
		}

		public static int getPrevBlindAmount(int value)
		{
			return getPrevBlindAmount(value, 10);
		}

		public static int getPrevBlindAmount(int value, int threshold)
		{
			int maxIndex = _bigBlindAmounts.Count - 1;

			// At or above the largest entry plus 100,000, steps down by 100,000, matching the step
			// GetNextBlindAmount adds.
			if (value >= _bigBlindAmounts[maxIndex] + 100000)
				return value - 100000;

			for (int i = maxIndex; i >= 0; --i)
			{
				if (value > _bigBlindAmounts[i])
				{
					return _bigBlindAmounts[i];
				}
			}

			// Reached when no entry is below value, that is value at most 2; with the default
			// threshold of 10 this returns value itself, so 2 gives 2.
			return Math.Min(value, threshold);
		}

		//List of suggested Level Lengths for manual schedules
		public static int[]  LevelLengths = {1, 3, 5, 8, 10, 12, 15, 20, 30, 45, 60, 90, 120 };

		//List of suggested Break Lengths for schedules
		public static int[] BreakLengths = {1, 2, 3, 4, 5, 10, 15, 20, 30, 45, 60, 90, 120 };

		public static int[] FirstBigBlindValues = { 2, 4, 5, 6, 8, 10, 20, 25, 50, 100, 150, 200, 250,
			300, 400, 500, 1000, 2000, 4000, 6000, 10000, 20000, 40000, 60000, 100000 };

		public static int[] SmallestChipValues = { 1, 2, 5, 10, 20, 25, 50, 100, 250, 500, 1000, 2000,
			5000, 10000, 50000, 100000 };

		/// <summary>
		/// Must stay ascending and start at 0; GetAnteAmount's downward scan depends on both.
		/// </summary>
		static List<int> _anteAmounts = new List<int>()
			{ 0, 1, 2, 4, 5, 10, 25, 50, 75,
				100, 200, 300, 400, 500,
				1000, 2000, 3000, 4000, 5000,
				10000, 20000, 30000, 40000, 50000,
				100000, 200000, 300000, 400000, 500000,
				1000000, 2000000, 3000000, 4000000, 5000000,
				10000000, 20000000, 30000000, 40000000, 50000000 };
	}
}
