/*
 * Holds the chip calculator's user inputs: player count, rebuy and add-on count, colour-up flag,
 * auto-calc flag, how many chip values to use and the count weight, plus nine-slot arrays of chip
 * values and counts. The constructor allocates the arrays and then applies defaults.
 * CopyChipCalcValuesFrom copies the settings from another instance. It copies the arrays only when
 * auto-calc is off, and then recalculates if this instance is a full
 * XStartingStackCalculatorModel.
 */
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;

namespace BrameVan.BlindsAreUp.Models
{
    /// <summary>
    /// The base model for the Starting Stack calculator. This is the set of user
    /// input values for starting stack number of players, weighting, etc.
    /// </summary>
    public partial class XStartingStackCalculatorValues : XObject
    {
        // Properties - Config Data (Minimal)

        public int PlayerCount { get { return GetInt(); } set { Set(value); } }
        public int RebuysAddonsCount { get { return GetInt(); } set { Set(value); } }
        public bool IncludeColorUpChips { get { return GetBool(); } set { Set(value); } }
        public bool AutoCalcStartingStack { get { return GetBool(); } set { Set(value); } }
        public int NumberOfChipValuesToUse { get { return GetInt(); } set { Set(value); } }
        public int ChipCountWeight { get { return GetInt(); } set { Set(value); } }

        public XStartingStackCalculatorValues()
        {
            // Both arrays have nine slots, and the copy loop below reads and writes indexes 0 to 8
            // on both objects.
            StartingStackChipValues = new int[9];
            StartingStackChipCounts = new int[9];

            // Base constructors run first, so a derived constructor such as
            // XStartingStackCalculatorModel can overwrite these defaults afterwards.
            InitChipCalcValues();
        }

        public void InitChipCalcValues()
        {
            PlayerCount = 10;
            RebuysAddonsCount = 10;
            IncludeColorUpChips = true;
            AutoCalcStartingStack = true;
            NumberOfChipValuesToUse = 4;
            ChipCountWeight = 2;
        }

        public void CopyChipCalcValuesFrom(XStartingStackCalculatorValues otherChipCalcValues)
        {
            if (!XLog.AssertNotNull(otherChipCalcValues, "otherChipCalcValues"))
                return;

            PlayerCount = otherChipCalcValues.PlayerCount;
            RebuysAddonsCount = otherChipCalcValues.RebuysAddonsCount;
            IncludeColorUpChips = otherChipCalcValues.IncludeColorUpChips;
            AutoCalcStartingStack = otherChipCalcValues.AutoCalcStartingStack;
            NumberOfChipValuesToUse = otherChipCalcValues.NumberOfChipValuesToUse;
            ChipCountWeight = otherChipCalcValues.ChipCountWeight;

            // With auto-calc on, only the settings are copied, and this instance's chip values and
            // counts stay as they are.
            if (!AutoCalcStartingStack)
            {
                // Copy the chip values and counts.
                for (int ci = 0; ci < 9; ci++)
                {
                    StartingStackChipValues[ci] = otherChipCalcValues.StartingStackChipValues[ci];
                    StartingStackChipCounts[ci] = otherChipCalcValues.StartingStackChipCounts[ci];
                }
                // Only a full model can recalculate.
                var thisModel = this as XStartingStackCalculatorModel;
                // The cast yields null for a plain values object, so it gets the copied arrays but
                // no recomputed totals.
                if (thisModel != null)
                {
                    thisModel.Recalc();
                }
            }
        }

        public void SetChipCalcSettings(int numberOfChipValuesToUse, int chipCountWeight,
            int playerCount = 10, bool includeColorUpChips = true)
        {
            PlayerCount = playerCount;
            // The rebuy and add-on count is set equal to the player count, so 10 players gives 10.
            RebuysAddonsCount = playerCount; // default guess
            IncludeColorUpChips = includeColorUpChips;
            // Auto-calc is switched on whatever its previous state was.
            AutoCalcStartingStack = true;
            NumberOfChipValuesToUse = numberOfChipValuesToUse;
            ChipCountWeight = chipCountWeight;
        }
    }
}
