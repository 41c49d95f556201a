using System;
using System.Linq;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;

namespace BrameVan.BlindsAreUp.Models
{
	/// <summary>
	/// Compute the number of chips to use to have a given starting stack.
	///
	/// Also saves its current state/selections to and from AppSettings.
	///
	/// If AutoCalcStartingStack=false, then the user has selected the chip values and counts they
	/// want and we just need to compute the statistics from them.
	///
	/// If AutoCalcStartingStack=true, then we need to make recommendations of the chip values
	/// and counts from the StartingStackSize.
	///
	/// User Interface Flow:
	///
	///     1. Show a list of chip values with more button.
	///     2. User selects # of values in list and/or additional ones.
	///     3. Starting Stack size is entered.
	///     4. Compute and auto-fill Starting Stack Counts.
	///
	/// Algorithm:
	///
	///     The SSV cannot be exactly represented by the selected chip values, so we need
	///     to find almost the exact number.
	///
	///     AMW = (SSV1 / SSV2) * autoExtremeWeight
	///     SSC1 = MAX(1, INT(AMW))
	///     RV = MAX(0, SSV1 - SSC1 * SSV2)
	///     SSC2 = MIN(INT( RV / SSV2 ), 100)
	///
	///     Compute next value similar.
	///
	///     That gives the Starting Stack Counts, but we need to get as close to the exact
	///     Starting Stack as possible.
	///
	///     Lowest Denom selected (SSV1) is > SSV5, then discard SSV1 and go one level higher.
	///     Highest Denom selected (SSV2) is <= SSV3, then discard SSV4 and go one level lower.
	///     Difference = Actual Starting Stack - Starting Stack Size.
	///
	///     Roll thru values in increasing order, incrementing/decrementing the corresponding
	///     SSC entry (up to max int) until difference is 0 or 100 iterations.
	///
	///     (How to handle "Most similar set of chips that produce a SSV > SSV?
	///     Current solution is to evenly distribute extra chips at the end.)
	///
	/// Notification:
	///
	///     When an event affecting the Chip Values or Chip Counts is made,
	///     then ChipCountsChanged event is fired. The specific events include:
	///        - Change in Starting Stack Size, Number of Players, etc.
	///        - Changes in Chip Count Weight, Extra Chip Count, etc.
	///        - Setting Chip Values and counts manually.
	///        - Selecting a predefined set of chip values and counts.
	///        - Setting auto calc to false manually.
	///
	/// Persistence:
	///
	///     When the Chip Set/Counts tab is entered, call the static Settings[Load/Save] of this
	///     class to persist the state of this model. This API is independent of the Model persistence
	///     done via SettingsLoad/Save above. Note that AutoSaveRestoreState can be turned off so that
	///     the internal member states are not persisted separately.
	///
	/// </summary>
	public class XStartingStackCalculatorModel : XStartingStackCalculatorValues
	{
		private XDelayedTask _delayedRecalc;
		private XDelayedTask _delayedSaveToAppSettings;
		/// <summary>
		/// This starts true so property sets inside the constructor neither schedule saves nor
		/// recalcs. It is cleared at the end of the constructor.
		/// </summary>
		private bool _loading = true;

		/// <summary>
		/// Every per-denomination array has 12 slots, one per selectable chip value, and the loops
		/// below assume exactly that size.
		/// </summary>
		public int TotalStartingStackChipsValue = 0;        // Starting Stack = Sum of values of chips in each denom
		public int TotalStartingStackChipsCount = 0;        // Starting Stack = Sum of values of chips in each denom
		public readonly int[] EarlyBirdChipCounts = new int[12];     // EB = Additional chips to give out for EB Bonus
		public readonly int[] TotalStartingStackChipValues = new int[12];  // SSC*SSV for each denom
		public int TotalChipsValue = 0;                     // Sum of all chip values in each denom
		public int TotalChipsCount = 0;                     // Sum of all chip counts in each denom
		public readonly int[] TotalChipValues = new int[12];    // TSSC * SSV for each denom
		public readonly int[] TotalChipCounts = new int[12];    // TSC for each denom

		/// <summary>
		/// Init the model.
		/// </summary>
		public XStartingStackCalculatorModel(XChipList defaultChipSelection = null, bool autoSaveRestoreState = false)
		{
			// Save input values.
			AutoSaveRestoreState = autoSaveRestoreState;

			// Initialize blind structure.
			AutoCalcStartingStack = autoSaveRestoreState;

			// Compute settings within constructor (so set to false to avoid saving settings).
			if (defaultChipSelection != null)
			{
				// These defaults are applied only when a chip selection is given. Saved settings
				// restored just below can overwrite them.
				NumberOfChipValuesToUse = 4;
				StartingStackSize = 5000;
				ChipCountWeight = 2;
				IncludeColorUpChips = false;
				PlayerCount = 10;
				RebuysAddonsCount = 10;
				EnableRebuysAddons = false;
				EarlyBirdBonusChips = 0;

				SelectChipsValuesFromChipList(defaultChipSelection);

				if (AutoSaveRestoreState)
				{
					// `RestoreFromAppSettings` asserts that `_loading` is false, so it is briefly
					// cleared here. `RestoreInstanceState` sets it back to true while reading and
					// clears it afterwards.
					_loading = false;
					RestoreFromAppSettings();
					_loading = true;
				}

				// The delayed tasks are created only after this first recalc. Until then,
				// `DelayedSaveToAppSettings` does nothing because its task is null, and
				// `_delayedRecalc?.Start()` is skipped.
				Recalc();
				_delayedRecalc = new XDelayedTask(Recalc, 200, true, true);
				_delayedSaveToAppSettings = new XDelayedTask(SaveToAppSettings, 500, false, true);
			}
			_loading = false;
		}

		public void Init()
		{
		}

		#region Public Properties

		/// <summary>
		/// Size of starting stack in chips (integer).
		/// </summary>
		public int StartingStackSize
		{
			get => GetInt(0);
			set => Set(value);
		}

		/// <summary>
		/// Enable auto buys and auto add-ons.
		/// </summary>
		public bool EnableRebuysAddons
		{
			get => GetBool(false);
			set => Set(value);
		}

		/// <summary>
		/// Additional chips to give to each starting player.
		/// Note: Must be at least 1 multiple of minimum chip value,
		/// and this value does not count against Starting Stack Size or included in Tournament Total.
		/// </summary>
		public int EarlyBirdBonusChips
		{
			get => GetInt(0);
			set => Set(value);
		}

		/// <summary>
		/// When selected, will save/restore the current Stack calcs on app start and stop.
		/// </summary>
        public bool AutoSaveRestoreState
        {
            get => GetBool(false);
            set => Set(value);
        }

		#endregion  // Public Properties

		#region Saving/Restoring Settings

        public void Recalc()
		{
			if (AutoCalcStartingStack)
			{
				RecalcStartingStackChipCounts();
			}
			else
			{
				RecalcChipTotals();
			}
		}

        public void DelayedSaveToAppSettings()
        {
            // Saves are debounced (500 ms) and suppressed while loading, so restoring values does
            // not write them straight back.
            if (AutoSaveRestoreState && !_loading && _delayedSaveToAppSettings != null)
            {
                _delayedSaveToAppSettings.Start();
			}
        }

        private void SaveToAppSettings()
        {
            if (AutoSaveRestoreState && !_loading)
            {
                SaveInstanceState(XPlatform.AppSettings(true), "ChipCalcModel");
            }
        }

        public void RestoreFromAppSettings()
        {
            if (XLog.Assert(AutoSaveRestoreState && !_loading, "RestoreFromAppSettings"))
            {
                RestoreInstanceState(XPlatform.AppSettings(true), "ChipCalcModel");
            }
        }

        public override void SaveInstanceState(ISettings settings, string keyPrefix)
        {
            string name = keyPrefix;

            SaveInstanceStateBoolean(settings, name, nameof(AutoCalcStartingStack), AutoCalcStartingStack);

            SaveInstanceStateInt(settings, name, nameof(NumberOfChipValuesToUse), NumberOfChipValuesToUse);
            SaveInstanceStateInt(settings, name, nameof(StartingStackSize), StartingStackSize);
            SaveInstanceStateInt(settings, name, nameof(ChipCountWeight), ChipCountWeight);
            SaveInstanceStateInt(settings, name, nameof(PlayerCount), PlayerCount);
            SaveInstanceStateInt(settings, name, nameof(RebuysAddonsCount), RebuysAddonsCount);
            SaveInstanceStateBoolean(settings, name, nameof(EnableRebuysAddons), EnableRebuysAddons);
            SaveInstanceStateBoolean(settings, name, nameof(IncludeColorUpChips), IncludeColorUpChips);

            SaveInstanceStateIntArray(settings, name, nameof(StartingStackChipValues), StartingStackChipValues);
            SaveInstanceStateIntArray(settings, name, nameof(StartingStackChipCounts), StartingStackChipCounts);
        }

        public override void RestoreInstanceState(ISettings settings, string keyPrefix)
        {
            // Setting properties below would otherwise trigger a save and a delayed recalc for
            // each one.
            _loading = true;

            string name = keyPrefix;

            AutoCalcStartingStack = GetInstanceStateBoolean(settings, name, nameof(AutoCalcStartingStack), AutoCalcStartingStack);

            NumberOfChipValuesToUse = GetInstanceStateInt(settings, name, nameof(NumberOfChipValuesToUse), NumberOfChipValuesToUse);
            StartingStackSize = GetInstanceStateInt(settings, name, nameof(StartingStackSize), StartingStackSize);
            ChipCountWeight = GetInstanceStateInt(settings, name, nameof(ChipCountWeight), ChipCountWeight);
            PlayerCount = GetInstanceStateInt(settings, name, nameof(PlayerCount), PlayerCount);
            RebuysAddonsCount = GetInstanceStateInt(settings, name, nameof(RebuysAddonsCount), RebuysAddonsCount);
            EnableRebuysAddons = GetInstanceStateBoolean(settings, name, nameof(EnableRebuysAddons), EnableRebuysAddons);
            IncludeColorUpChips = GetInstanceStateBoolean(settings, name, nameof(IncludeColorUpChips), IncludeColorUpChips);

            // A missing key keeps the current chip slots.
            var valuesArray = GetInstanceStateIntArray(settings, name, nameof(StartingStackChipValues), StartingStackChipValues);
            var countsArray = GetInstanceStateIntArray(settings, name, nameof(StartingStackChipCounts), StartingStackChipCounts);

            // This recalcs immediately, but change notification is suppressed because `_loading`
            // is still true.
            SetChipValuesAndCounts(valuesArray, countsArray);

            _loading = false;
        }

		/// <summary>
		/// Find the chips to the customized chip denoms selected by the chip list.
		/// </summary>
		public void UpdateChipCountsForChipList(XChipList chips, bool calc = true)
		{
			int[] values = new int[12];
			int[] counts = new int[12];
			int iCount = 0;
			// Only chips marked as shown are used, up to 12. Each keeps the count already stored
			// for the same value, or 0 if that value was not selected before.
			foreach (var c in chips)
			{
				if (!c.ShowChip)
				{
					continue;
				}

				values[iCount] = c.ChipValue;
				counts[iCount] = GetChipCountFromValue(c.ChipValue);

				iCount++;
				if (iCount >= 12)
				{
					break;
				}
			}

			SetChipValuesAndCounts(values, counts, calc);
		}

		/// <summary>
		/// Update the chip and counts.
		/// </summary>
		public void SetChipValuesAndCounts(int[] values, int[] counts, bool calc = true)
		{
			if (!XLog.AssertNotNull(StartingStackChipValues, "StartingStackChipValues", "SetChipValuesAndCounts"))
			{
				return;
			}

			for (int i = 0; i < 12; i++)
			{
				// A slot is copied only when both arrays reach that index; otherwise both its
				// value and count are set to 0.
				if (values != null && i < values.Length && counts != null && i < counts.Length)
				{
					StartingStackChipValues[i] = values[i];
					StartingStackChipCounts[i] = counts[i];
				}
				else
				{
					StartingStackChipValues[i] = 0;
					StartingStackChipCounts[i] = 0;
				}
			}

			if (calc)
			{
         		Recalc();
			}
		}

        #endregion // Saving/Restoring Settings

		#region Events

		/// <summary>
		/// Called when chips counts/values changes.
		/// </summary>
		public event Action ChipCountsChanged;

		private void OnChipCountsChanged()
		{
			ChipCountsChanged?.Invoke();
		}

		#endregion // Events

		#region Chip Selection and Count Computation

		/// <summary>
		/// Update a Starting Stack Chip Count. An alternative to updating the list directly so we can properly trigger UI changes.
		/// </summary>
		public void UpdateStartingStackChipCount(int index, int count)
		{
			if (!XLog.Assert(index >= 0 && index < StartingStackChipCounts.Count(), "UpdateStartingStackChipCount"))
			{
				return;
			}

			if (!XLog.Assert(count >= 0, "UpdateStartingStackChipCount"))
			{
				count = 0;
			}

			// Manual counts are clamped to 0..100, the same cap the auto-calc applies per
			// denomination.
			if (!XLog.Assert(count <= 100, "UpdateStartingStackChipCount"))
			{
				count = 100;
			}

			if (StartingStackChipCounts[index] != count)
			{
				// Auto mode stays on only when the previous count was above 100 (possible after
				// the fix-up pass below). Any other manual edit switches to manual mode, so Recalc
				// only totals the counts.
				bool needAutoCheck = AutoCalcStartingStack && StartingStackChipCounts[index] > 100;

				StartingStackChipCounts[index] = count;

				if (!needAutoCheck)
				{
					AutoCalcStartingStack = false;
				}
				Recalc();

				DelayedSaveToAppSettings();
			}
		}

		public int GetChipCountFromValue(int chipValue)
		{
			// If a value appears more than once, the first slot's count is used.
			int idx = Array.IndexOf(StartingStackChipValues, chipValue);

			if (idx < 0)
			{
				return 0;
			}
			else
			{
				return StartingStackChipCounts[idx];
			}
		}

		/// <summary>
		/// Select same chip values in the start stack chip values.
		/// </summary>
		public void SelectStartingStackChipValues(int[] chipValues)
		{
			for (int i = 0; i < 12; i++)
			{
				StartingStackChipValues[i] = (i < chipValues.Length) ? chipValues[i] : 0;
			}

			DelayedSaveToAppSettings();
		}

		/// <summary>
		/// Select same chip counts in the start stack chip counts.
		/// </summary>
		public void SelectStartingStackChipCounts(int[] chipCounts)
		{
			for (int i = 0; i < 12; i++)
			{
				StartingStackChipCounts[i] = (i < chipCounts.Length) ? chipCounts[i] : 0;
				// Early bird counts are zeroed together with the counts, so later totals never
				// subtract bonus chips that are no longer included.
				EarlyBirdChipCounts[i] = 0;
			}

			DelayedSaveToAppSettings();
		}

		/// <summary>
		/// Compute the Chip counts for Starting Stack based
		/// Chip Denominations above and the Starting Stack Size.
		///
		/// Note that a player buy in the game is the same as Starting Stack Size.
		///
		/// This algorithm will crash if the property is not lazy loaded!
		/// </summary>
		public void RecalcStartingStackChipCounts()
		{
			if (!XLog.Assert(NumberOfChipValuesToUse <= 12, "RecalcStartingStackChipCounts"))
			{
				return;
			}

			// Zero out the counts.
			SelectStartingStackChipCounts(new int[] { });

			// Copy inputs.
			int autoExtremeWeight = Math.Max(Math.Min(ChipCountWeight, 5), 1);
			// The weight used above was clamped to 1..5.
			int SSV = StartingStackSize;
			int runningStartingStackChipTotal = 0;

			// Get the values in use.
			int countChipValues = StartingStackChipValuesCount();
			// With no chip values set, counts stay zero and the totals are not recomputed here.
			if (countChipValues == 0)
			{
				// No chips? Done.
				return;
			}

			// Distribute the counts based on user count weight.
			int startingI = Math.Min(NumberOfChipValuesToUse, countChipValues);
			// Only the first `NumberOfChipValuesToUse` slots are filled, and never more than the
			// last slot holding a nonzero value.
			for (int i = 0; i < startingI; i++)
			{
				int SSV2 = StartingStackChipValues[i];
				if (SSV2 > 0)
				{
					if (runningStartingStackChipTotal >= SSV)
					{
						// Done.
						break;
					}

					// The last denomination used takes whatever remains, capped at 100 chips.
					// Example: 3000 of 5000 placed with a 100 chip gives 20 chips.
					if (i == startingI - 1)
					{
						while (runningStartingStackChipTotal < SSV)
						{
							StartingStackChipCounts[i] += 1;
							runningStartingStackChipTotal += SSV2;
							if (StartingStackChipCounts[i] == 100)
							{
								break;
							}
						}
					}
					else
					{
						// Compute highest number of this chip and all next to use given the AMW.
						// SSC2 = SSV3 / SSV2 * extremeChipWeight + SSV3
						int SSV3 = StartingStackChipValues[i + 1];
						if (SSV3 > 0)
						{
							// Sets how much value this denomination may hold, based on the next
							// one. Example with weight 2: 25 then 50 gives a limit of 150 (6
							// chips); 25 then 100 gives 200 (8 chips).
							if (SSV3 <= 2 * SSV2)
							{
								SSV3 = SSV3 * autoExtremeWeight + SSV3; // Tweak up to AMW  == 1.
							}
							else
							{
								SSV3 = SSV3 * autoExtremeWeight;    // Tweak down to AMW == 1.
							}
							int tempTotalValue = runningStartingStackChipTotal;
							int currentDenomValue = 0;  // Total value of this denom.
							while (runningStartingStackChipTotal < SSV &&
								StartingStackChipCounts[i] < 100 &&
								tempTotalValue + currentDenomValue < SSV3)
							{
								runningStartingStackChipTotal += SSV2;
								StartingStackChipCounts[i] += 1;
								currentDenomValue += SSV2;
							}
						}
					}
				}
			}

			// If the chip values didn't add up to the required starting stack size, we need to fix that up.
			if (runningStartingStackChipTotal != SSV)
			{
				// Adjust the chip values until they equal exactly the starting stack size.
				// Loop through all the denoms until we find out which ones are the best or we exceed
				// max iterations.
				bool done;
				// Each pass walks from the highest used slot down to 0, adding or removing one
				// chip of any value no larger than the remaining difference. The loop stops once
				// the total is exact or a pass changes nothing. Counts here may exceed 100.
				do
				{
					done = false;

					// Loop smallest chip to largest chip.
					for (int i = startingI - 1; i >= 0; i--)
					{
						// If adding this chip would really help, add it.
						int difference33 = Math.Abs(SSV - runningStartingStackChipTotal);
						int chipValue = StartingStackChipValues[i];
						if (chipValue <= difference33)
						{
							if (runningStartingStackChipTotal < SSV)
							{
								StartingStackChipCounts[i] += 1;
								runningStartingStackChipTotal += chipValue;
								done = true;
							}
							else if (runningStartingStackChipTotal > SSV)
							{
								// Might as well do the opposite if the totals are off in the other direction.
								if (StartingStackChipCounts[i] > 0)
								{
									StartingStackChipCounts[i] -= 1;
									runningStartingStackChipTotal -= chipValue;
									done = true;
								}
							}
						}
					}
				}
				while (!(runningStartingStackChipTotal == SSV) && done == true);
			}

			// Process the early bird bonus chips.
			if (EarlyBirdBonusChips > 0 && XLog.Assert(NumberOfChipValuesToUse > 0, "NumberOfChipValuesToUse > 0", "RecalcStartingStackChipCounts"))
			{
				// The bonus is built greedily from the highest slot down. Example: 300 with chips
				// of 100 and 25 gives three 100s. Any remainder smaller than every value is only
				// warned about.
				int leftoverChips = EarlyBirdBonusChips;

				// Distribute the early bird bonus chips from largest to smallest, as a stack.
				for (int iDenom = NumberOfChipValuesToUse - 1; iDenom >= 0; iDenom--)
				{
					int chipValue = StartingStackChipValues[iDenom];
					// A zero value is skipped here, since `leftoverChips >= 0` would otherwise
					// loop forever.
					if (XLog.Assert(chipValue > 0, "chipValue > 0", "RecalcStartingStackChipCounts"))
					{
						while (leftoverChips >= chipValue)
						{
							StartingStackChipCounts[iDenom] += 1;
							EarlyBirdChipCounts[iDenom] += 1;
							leftoverChips -= chipValue;
						}
					}
				}

				// If we are not able to add exactly what is asked for, warn about it.
				if (leftoverChips != 0)
				{
					XLog.Warning("Cannot make up the Early Bird Bonus Chips using the selected Chip Set.");
				}
			}

			RecalcChipTotals();
		}

		public void RecalcChipTotals()
		{
			// Reset the Starting Stack Chip totals.
			TotalStartingStackChipsValue = 0;
			TotalStartingStackChipsCount = 0;
			TotalChipsValue = 0;
			TotalChipsCount = 0;

			int startingPlayerCount = PlayerCount;
			int totalPlayerCount = startingPlayerCount;
			if (EnableRebuysAddons)
			{
				totalPlayerCount += RebuysAddonsCount;
			}

			// Compute the totals per chip value and for the Starting Stacks.
			for (int i = 0; i < 12; i++)
			{
				// Compute values per chip.
				int chipValues = StartingStackChipValues[i] * StartingStackChipCounts[i];
				int earlyBirdChipCount = StartingStackChipValues[i] * EarlyBirdChipCounts[i];

				// Save computed values.
				TotalStartingStackChipValues[i] = chipValues;
				TotalStartingStackChipsValue += chipValues;
				TotalStartingStackChipsCount += StartingStackChipCounts[i];

				// Early bird chips go only to starting players, while normal chips go to everyone
				// including rebuys. Example: 10 chips of which 2 are bonus, with 10 players and 5
				// rebuys, gives 8×15 + 2×10 = 140 chips.
				TotalChipValues[i] = Math.Max(0, ((chipValues - earlyBirdChipCount) * totalPlayerCount) + (earlyBirdChipCount * startingPlayerCount));
				TotalChipCounts[i] = Math.Max(0, ((StartingStackChipCounts[i] - EarlyBirdChipCounts[i]) * totalPlayerCount) + (EarlyBirdChipCounts[i] * startingPlayerCount));

				TotalChipsValue += TotalChipValues[i];
				TotalChipsCount += TotalChipCounts[i];
			}

			// Color Up Smaller chips is theoretically easher.
			if (IncludeColorUpChips)
			{
				// Adds enough chips of each next value to color up all chips of the previous
				// value, rounded up. Example: 100 chips of 25 need 25 chips of 100. The added
				// chips are carried into the next step, so extras cascade upward.
				for (int i = 1; i < 12; i++)
				{
					double total = StartingStackChipValues[i - 1] * TotalChipCounts[i - 1];
					double higher = StartingStackChipValues[i];

					if (higher > 0)
					{
						int neededMore = (int)Math.Ceiling(total / higher);
						TotalChipCounts[i] += neededMore;
						TotalChipsCount += neededMore;
					}
				}
			}

			// Results changes - notify caller.
			if (!_loading)
			{
				// Listeners are not notified during loading; they see the result once loading
				// ends.
				OnChipCountsChanged();
			}
		}

		public int StartingStackChipValuesCount()
		{
			// Returns one past the last nonzero slot, so zero slots in between are still counted.
			for (int i = 11; i >= 0; i--)
			{
				if (StartingStackChipValues[i] > 0)
				{
					return i + 1;
				}
			}
			return 0;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			// Only these inputs affect the computed counts. Each triggers a debounced save and a
			// 200 ms delayed recalc, unless loading.
			if (propertyName == nameof(StartingStackSize) ||
				propertyName == nameof(PlayerCount) ||
				propertyName == nameof(EnableRebuysAddons) ||
				propertyName == nameof(EarlyBirdBonusChips) ||
				propertyName == nameof(RebuysAddonsCount) ||
				propertyName == nameof(IncludeColorUpChips) ||
				propertyName == nameof(AutoCalcStartingStack) ||
				propertyName == nameof(NumberOfChipValuesToUse) ||
				propertyName == nameof(ChipCountWeight))
			{
				if (!_loading)
				{
					DelayedSaveToAppSettings();
					_delayedRecalc?.Start();
				}
			}
			base.OnPropertyChanged(propertyName);
		}

		private void SelectChipsValuesFromChipList(XChipList defaultChipSelection)
		{
			if (!XLog.AssertNotNull(defaultChipSelection, "defaultChipSelection", "SelectChipsValuesFromChipList"))
			{
				return;
			}

			var intList = new System.Collections.Generic.List<int>();
			foreach (var c in defaultChipSelection)
			{
				if (c.ShowChip)
				{
					intList.Add(c.ChipValue);
				}
			}
			SelectStartingStackChipValues(intList.ToArray());
		}

		#endregion // Chip Selection and Count Computation
	}
}
