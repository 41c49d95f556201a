using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;

namespace BrameVan.BlindsAreUp.Models
{
    /// <summary>
    /// The model to calculate a poker chip/starting stack setup for a tournament.
    /// The concept is to allow events organisers to setup the chips for a tournament, specifying:
    /// - the number of players in the tournament
    /// - the desired starting stack size for each player
    /// - the total number of rebuys and add-ons in the tournament
    /// - optionally include color-up chips
    /// With these parameters, the model calculates the number of chips required for the tournament.
    /// It calculates sets the values for the starting stack size, and how many of each chip is required.
    /// It also calculates the amount of chips that will be in play for the tournament.
    /// The view for this model allows the event organiser to fine-tune the numbers to get 
    /// the mix and volume of chips required for the event.
    /// </summary>
    public partial class XStartingStackCalculatorModel : XStartingStackCalculatorValues
    {
        /// <summary>
        /// Raised after every totals recalculation except during loading or restore.
        /// </summary>
        public event Action ChipCountsChanged;

        public int StartingStackSize { get { return GetInt(); } set { Set(value); } }
        public bool EnableRebuysAddons { get { return GetBool(); } set { Set(value); } }
        public int EarlyBirdBonusChips { get { return GetInt(); } set { Set(value); } }
        public bool AutoSaveRestoreState { get { return GetBool(); } set { Set(value); } }

        public XStartingStackCalculatorModel(XChipList defaultChipSelection = null, bool autoSaveRestoreCalc = false)
        {
            // _loading holds back saves and change events while the defaults and restored state
            // are applied.
            _loading = true;

            // All per-chip arrays hold exactly 9 entries; the loops in this class assume that
            // length.
            EarlyBirdChipCounts = new int[9];
            TotalStartingStackChipValues = new int[9];
            TotalChipValues = new int[9];
            TotalChipCounts = new int[9];

            AutoSaveRestoreState = autoSaveRestoreCalc;
            // Auto-calculation is only on by default when settings are saved and restored.
            AutoCalcStartingStack = autoSaveRestoreCalc;

            // Without a default chip list no defaults, restore or delayed tasks are set up, so
            // later changes never save or recalculate by delay.
            if (defaultChipSelection != null)
            {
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
                    // RestoreFromAppSettings asserts _loading is false, so the flag is cleared
                    // around the call and then set again.
                    _loading = false;
                    RestoreFromAppSettings();
                    _loading = true;
                }

                Recalc();

                // The recalc delay is created after the first Recalc so that the restore above
                // does not queue another.
                _delayedRecalc = new XDelayedTask(Recalc, 200, true);
                _delayedSaveToAppSettings = new XDelayedTask(SaveToAppSettings, 500);
            }

            _loading = false;
        }

        // Public
        public void Init()
        {
        }

        public void Recalc()
        {
            // Auto mode rebuilds the starting stack chip counts before totalling; manual mode
            // totals the counts as entered.
            if (AutoCalcStartingStack)
                RecalcStartingStackChipCounts();
            else
                RecalcChipTotals();
        }

        public void DelayedSaveToAppSettings()
        {
            if (AutoSaveRestoreState == true && !_loading && _delayedSaveToAppSettings != null)
                _delayedSaveToAppSettings.Start();
        }

        private void SaveToAppSettings()
        {
            if (AutoSaveRestoreState == true && !_loading)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                SaveInstanceState(XPlatform.AppSettings(true), "ChipCalcModel");
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        public void RestoreFromAppSettings()
        {
            // Restoring during loading or with auto-save off is rejected and logged.
            if (!XLog.Assert(AutoSaveRestoreState == true && !_loading))
                return;

#pragma warning disable CS0618 // Type or member is obsolete
            RestoreInstanceState(XPlatform.AppSettings(true), "ChipCalcModel");
#pragma warning restore CS0618 // Type or member is obsolete
        }

        public override void SaveInstanceState(ISettings state, string objectPath)
        {
            SaveInstanceStateBoolean(state, objectPath, "AutoCalcStartingStack", AutoCalcStartingStack);
            SaveInstanceStateInt(state, objectPath, "NumberOfChipValuesToUse", NumberOfChipValuesToUse);
            SaveInstanceStateInt(state, objectPath, "StartingStackSize", StartingStackSize);
            SaveInstanceStateInt(state, objectPath, "ChipCountWeight", ChipCountWeight);
            SaveInstanceStateInt(state, objectPath, "PlayerCount", PlayerCount);
            SaveInstanceStateInt(state, objectPath, "RebuysAddonsCount", RebuysAddonsCount);
            SaveInstanceStateBoolean(state, objectPath, "EnableRebuysAddons", EnableRebuysAddons);
            SaveInstanceStateInt(state, objectPath, "EarlyBirdBonusChips", EarlyBirdBonusChips);
            SaveInstanceStateBoolean(state, objectPath, "IncludeColorUpChips", IncludeColorUpChips);
            SaveInstanceStateIntArray(state, objectPath, "StartingStackChipValues", StartingStackChipValues);
            SaveInstanceStateIntArray(state, objectPath, "StartingStackChipCounts", StartingStackChipCounts);
        }

        public override void RestoreInstanceState(ISettings state, string objectPath)
        {
            _loading = true;

            AutoCalcStartingStack = GetInstanceStateBoolean(state, objectPath,
                "AutoCalcStartingStack", AutoCalcStartingStack);
            NumberOfChipValuesToUse = GetInstanceStateInt(state, objectPath,
                "NumberOfChipValuesToUse", NumberOfChipValuesToUse);
            StartingStackSize = GetInstanceStateInt(state, objectPath,
                "StartingStackSize", StartingStackSize);
            ChipCountWeight = GetInstanceStateInt(state, objectPath,
                "ChipCountWeight", ChipCountWeight);
            PlayerCount = GetInstanceStateInt(state, objectPath,
                "PlayerCount", PlayerCount);
            RebuysAddonsCount = GetInstanceStateInt(state, objectPath,
                "RebuysAddonsCount", RebuysAddonsCount);
            EnableRebuysAddons = GetInstanceStateBoolean(state, objectPath,
                "EnableRebuysAddons", EnableRebuysAddons);
            EarlyBirdBonusChips = GetInstanceStateInt(state, objectPath,
                "EarlyBirdBonusChips", EarlyBirdBonusChips);
            IncludeColorUpChips = GetInstanceStateBoolean(state, objectPath,
                "IncludeColorUpChips", IncludeColorUpChips);

            var values = GetInstanceStateIntArray(state, objectPath,
                "StartingStackChipValues", StartingStackChipValues);
            var counts = GetInstanceStateIntArray(state, objectPath,
                "StartingStackChipCounts", StartingStackChipCounts);

            // Missing arrays keep the current chip slots.
            SetChipValuesAndCounts(values, counts, recalc: true);

            _loading = false;
        }

        // Behaviours
        public void UpdateChipCountsForChipList(XChipList chipList, bool recalc = true)
        {
            var chipValues = new int[9];
            var chipCounts = new int[9];

            // For now, show as many chips as possible, up to 9.
            int cnt = 0;
            foreach (var chip in chipList)
            {
                if (chip.ShowChip == false)
                    continue;

                chipValues[cnt] = chip.ChipValue;
                // Counts are looked up from the current slots before they are overwritten, so a
                // chip keeps its count when it changes position.
                chipCounts[cnt] = GetChipCountFromValue(chip.ChipValue);

                // Limit the chip list to 9 chips.
                if (++cnt >= 9)
                    break;
            }

            SetChipValuesAndCounts(chipValues, chipCounts, recalc);
        }

        public void SetChipValuesAndCounts(int[] chipValues, int[] chipCounts, bool recalc = true)
        {
            if (!XLog.AssertNotNull(StartingStackChipValues, "StartingStackChipValues"))
                return;

            for (int ci = 0; ci < 9; ci++)
            {
                // Slots past either array's length, or with either array null, are cleared to
                // zero.
                if (chipValues != null && ci < chipValues.Length && chipCounts != null && ci < chipCounts.Length)
                {
                    // Arrays are 9 in length.
                    StartingStackChipValues[ci] = chipValues[ci];
                    StartingStackChipCounts[ci] = chipCounts[ci];
                }
                else
                {
                    StartingStackChipValues[ci] = 0;
                    StartingStackChipCounts[ci] = 0;
                }
            }

            if (recalc)
                Recalc();
        }

        private void OnChipCountsChanged()
        {
            ChipCountsChanged?.Invoke();
        }

        public void UpdateStartingStackChipCount(int chipIndex, int chipCount)
        {
            if (!XLog.Assert(chipIndex >= 0 && chipIndex < StartingStackChipCounts.Count()))
                return;

            if (!XLog.Assert(chipCount >= 0))
                chipCount = 0;

            // Counts for one chip are limited to 0..100, the same cap the automatic calculation
            // uses.
            if (!XLog.Assert(chipCount <= 100))
                chipCount = 100;

            if (StartingStackChipCounts[chipIndex] != chipCount)
            {
                // The check for a count over 100 comes before the write; counts are clamped to 100
                // above, so the existing count decides this.
                bool wasLocked = AutoCalcStartingStack && (StartingStackChipCounts[chipIndex] > 100);
                StartingStackChipCounts[chipIndex] = chipCount;

                // Changing the chip count causes manual-override the autocalc mode.
                if (!wasLocked)
                    AutoCalcStartingStack = false;

                Recalc();
                DelayedSaveToAppSettings();
            }
        }

        public int GetChipCountFromValue(int chipValue)
        {
            // If a chip value appears twice, the first slot's count is returned; an unknown value
            // gives 0.
            int idx = Array.IndexOf(StartingStackChipValues, chipValue);
            if (idx < 0)
                return 0;
            return StartingStackChipCounts[idx];
        }

        public void SelectStartingStackChipValues(int[] args)
        {
            for (int ci = 0; ci < 9; ci++)
                StartingStackChipValues[ci] = (ci < args.Length ? args[ci] : 0);
            DelayedSaveToAppSettings();
        }

        public void SelectStartingStackChipCounts(int[] args)
        {
            for (int ci = 0; ci < 9; ci++)
            {
                StartingStackChipCounts[ci] = (ci < args.Length ? args[ci] : 0);
                // Clearing counts also clears the early bird counts, so the bonus is worked out
                // again from zero.
                EarlyBirdChipCounts[ci] = 0;
            }
            DelayedSaveToAppSettings();
        }

        public void RecalcStartingStackChipCounts()
        {
            // NumberOfChipValuesToUse above 9 would index past the arrays, so the calculation
            // stops.
            if (!XLog.Assert(NumberOfChipValuesToUse <= 9))
                return;

            // Zero the starting chip counts.
            SelectStartingStackChipCounts(new int[0]);

            // Constrain the chip count weight to 1..5.
            int weightedChipCount = Math.Max(1, Math.Min(ChipCountWeight, 5));

            int stackTotalChipValue = StartingStackSize;
            int totalChipValue = 0;

            // Get the range of meaningful chip values.
            int chipValuesCount = StartingStackChipValuesCount();
            // Only the first non-zero slots are used; chip values are expected in ascending order.
            int chipsToUse = Math.Min(NumberOfChipValuesToUse, chipValuesCount);

            for (var vidx = 0; vidx < chipsToUse; vidx++)
            {
                var chipValue = StartingStackChipValues[vidx];
                if (chipValue <= 0)
                    continue;

                // Calculate how many of this chip value are required to fill the StackTotalChipValue.
                if (totalChipValue >= stackTotalChipValue)
                    break;

                // For the last chip amount, desired amount = stack total value - previous total value.
                if (vidx == (chipsToUse - 1))
                {
                    // The largest chip in use fills the remaining value, which may go over; at
                    // most 100 are added.
                    while (totalChipValue < stackTotalChipValue)
                    {
                        StartingStackChipCounts[vidx]++;
                        totalChipValue += chipValue;

                        // Adjust for s smallest chip, where the chip count is 100.
                        if (StartingStackChipCounts[vidx] == 100)
                            break;
                    }
                }
                else
                {
                    // Weighted by number of next smaller chip.
                    // For example, 1000 chip stack, with 5000 and 25 chips: 5000 = 2 x 25 + 25.
                    // The next value (100 chips) is 4 times the 25 chip value (and therefore 4/5 of the stack).
                    // For the standard weight (2), 2 25-chip chips are desired. So we add maximum
                    // quantity of 25s until we have just 2 times 25 worth, less than the 100 chip value.

                    int nextIdx = vidx + 1;
                    int nextChipValue = StartingStackChipValues[nextIdx];
                    if (nextChipValue <= 0)
                        continue;

                    // When the next chip is no more than twice this one, one extra multiple is
                    // allowed; e.g. 25 then 50 at weight 2 gives 150 instead of 100.
                    if (nextChipValue <= 2 * chipValue)
                        nextChipValue = nextChipValue * weightedChipCount + nextChipValue;
                    else
                        nextChipValue *= weightedChipCount;

                    int requiredChipValue = totalChipValue;
                    int chipValueSoFar = 0;
                    // This chip is added until its value reaches the weighted next-chip value, the
                    // stack is full, or 100 chips are used.
                    while (totalChipValue < stackTotalChipValue && StartingStackChipCounts[vidx] < 100
                        && (requiredChipValue + chipValueSoFar < nextChipValue))
                    {
                        totalChipValue += chipValue;
                        StartingStackChipCounts[vidx]++;
                        chipValueSoFar += chipValue;
                    }
                }
            }

            // In cases where we're using only one chip value, this loop should not have
            // completed the story. We should have a non-zero total chip count, smaller
            // than the stack total chip value. For Example, 100 25-chips for 5000 chip stack.
            if (totalChipValue != stackTotalChipValue)
            {
                // Expecting some residual value between zero and the smallest chip. 
                int smallestRemainder = Math.Abs(stackTotalChipValue - totalChipValue);

                // If this smaller remainder is a chip, then add one in the appropriate
                // direction (add if too small, remove if too big).
                int smallestChipIndex = Array.IndexOf(StartingStackChipValues, smallestRemainder);
                if (smallestChipIndex >= 0)
                {
                    if (totalChipValue < stackTotalChipValue)
                        StartingStackChipCounts[smallestChipIndex]++;
                    else if (totalChipValue > stackTotalChipValue && StartingStackChipCounts[smallestChipIndex] > 0)
                        StartingStackChipCounts[smallestChipIndex]--;
                }
            }

            // Bonus chips are made up greedily from the largest selected value down; e.g. 1500
            // with 1000, 100 and 25 chips gives one 1000 and five 100s.
            if (EarlyBirdBonusChips > 0 && XLog.Assert(NumberOfChipValuesToUse > 0, "NumberOfChipValuesToUse > 0"))
            {
                int totalBonusValue = EarlyBirdBonusChips;

                // Loop through available chip values from highest to lowest.
                for (var vidx = NumberOfChipValuesToUse - 1; vidx >= 0; vidx--)
                {
                    var chipValue = StartingStackChipValues[vidx];
                    if (!XLog.Assert(chipValue > 0, "chipValue > 0"))
                        continue;

                    // Add as many of this chip value to the early bird chip counts,
                    // and increment the starting stack chip counts to include them.
                    while (totalBonusValue >= chipValue)
                    {
                        StartingStackChipCounts[vidx]++;
                        EarlyBirdChipCounts[vidx]++;
                        totalBonusValue -= chipValue;
                    }
                }

                if (totalBonusValue != 0)
                    XLog.Warning("Cannot make up the Early Bird Bonus Chips using the selected Chip Set.");
            }

            RecalcChipTotals();
        }

        public void RecalcChipTotals()
        {
            TotalStartingStackChipsValue = 0;
            TotalStartingStackChipsCount = 0;
            TotalChipsValue = 0;
            TotalChipsCount = 0;

            // Calculate the total player chip counts.
            int baseTotalChipCount = PlayerCount;
            // Rebuys and add-ons give the same chips as a starting stack, so they add to the
            // number of stacks.
            int rebuyAddonCount = baseTotalChipCount;
            if (EnableRebuysAddons)
                rebuyAddonCount += RebuysAddonsCount;

            // Start with the starting stack, adding Chip Counts for all Chip Values.
            for (int ai = 0; ai < 9; ai++)
            {
                // Starting stack value of this chip = chip value * # chips at start.
                int sstStackValue = StartingStackChipValues[ai] * StartingStackChipCounts[ai];
                int bonusStackValue = StartingStackChipValues[ai] * EarlyBirdChipCounts[ai];

                TotalStartingStackChipValues[ai] = sstStackValue;
                TotalStartingStackChipsValue += sstStackValue;
                TotalStartingStackChipsCount += StartingStackChipCounts[ai];

                // Calc total chip values for the whole tour.
                TotalChipValues[ai] = Math.Max(0, (sstStackValue - bonusStackValue) * rebuyAddonCount + (bonusStackValue * baseTotalChipCount));
                TotalChipCounts[ai] = Math.Max(0, (StartingStackChipCounts[ai] - EarlyBirdChipCounts[ai]) * rebuyAddonCount + (EarlyBirdChipCounts[ai] * baseTotalChipCount));

                TotalChipsValue += TotalChipValues[ai];
                TotalChipsCount += TotalChipCounts[ai];
            }

            // Handle color-up chips with additional calcs.
            if (IncludeColorUpChips)
            {
                for (int ai = 1; ai < 9; ai++)
                {
                    // Color-up chips = (prev chip value * prev chip count / this chip value), Round off to next chip.
                    double nextChipValue = StartingStackChipValues[ai - 1] * TotalChipCounts[ai - 1];
                    double thisChipValue = (double)StartingStackChipValues[ai];
                    if (thisChipValue > 0)
                    {
                        // These adjusted counts feed the next chip's colour-up, so coloured-up
                        // chips roll forward to higher values.
                        var numColorUpChips = (int)Math.Ceiling(nextChipValue / thisChipValue);
                        TotalChipCounts[ai] += numColorUpChips;
                        TotalChipsCount += numColorUpChips;
                    }
                }
            }

            if (!_loading)
                OnChipCountsChanged();
        }

        public int StartingStackChipValuesCount()
        {
            // Find out the primary range by checking for 0s at the end. Edge case: no chips.
            for (var ai = 8; ai >= 0; ai--)
            {
                if (StartingStackChipValues[ai] > 0)
                    return ai + 1;
            }
            return 0;
        }

        // Protected
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "StartingStackSize" ||
                propertyName == "PlayerCount" ||
                propertyName == "EnableRebuysAddons" ||
                propertyName == "EarlyBirdBonusChips" ||
                propertyName == "RebuysAddonsCount" ||
                propertyName == "IncludeColorUpChips" ||
                propertyName == "AutoCalcStartingStack" ||
                propertyName == "NumberOfChipValuesToUse" ||
                propertyName == "ChipCountWeight")
            {
                // Delayed save and recalc are skipped while loading, so a restore does not write
                // back or recalculate partly loaded values.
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
            if (!XLog.AssertNotNull(defaultChipSelection, "defaultChipSelection"))
                return;

            var values = new List<int>();
            foreach (var chip in defaultChipSelection)
            {
                // Hidden chips are skipped; only the first 9 shown chips are kept by
                // SelectStartingStackChipValues.
                if (!chip.ShowChip)
                    continue;

                values.Add(chip.ChipValue);
            }

            SelectStartingStackChipValues(values.ToArray());
        }
    }
}
