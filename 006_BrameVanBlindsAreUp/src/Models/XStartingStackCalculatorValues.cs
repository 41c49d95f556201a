/*
 * Holds the settings and the twelve chip value and count slots for a starting-stack calculation.
 * The scalar settings live in XObject's keyed storage and the slots in two fixed arrays. The
 * constructor fills in defaults, CopyChipCalcValuesFrom brings over another instance's state, and
 * SetChipCalcSettings resets the settings while switching auto-calculation on.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Models;

public class XStartingStackCalculatorValues : XObject {
    /// <summary>
    /// The array references never change and both always hold twelve entries, so copy loops can
    /// index 0 to 11 on either object. Copying element by element keeps two objects from sharing
    /// the same arrays.
    /// </summary>
    public readonly int[] StartingStackChipValues = new int[12];
    public readonly int[] StartingStackChipCounts = new int[12];

    public int PlayerCount { get => GetInt(0, "PlayerCount"); set => Set(value, "PlayerCount"); }
    public int RebuysAddonsCount { get => GetInt(0, "RebuysAddonsCount"); set => Set(value, "RebuysAddonsCount"); }
    public bool IncludeColorUpChips { get => GetBool(false, "IncludeColorUpChips"); set => Set(value, "IncludeColorUpChips"); }
    public bool AutoCalcStartingStack { get => GetBool(false, "AutoCalcStartingStack"); set => Set(value, "AutoCalcStartingStack"); }
    public int NumberOfChipValuesToUse { get => GetInt(0, "NumberOfChipValuesToUse"); set => Set(value, "NumberOfChipValuesToUse"); }
    public int ChipCountWeight { get => GetInt(0, "ChipCountWeight"); set => Set(value, "ChipCountWeight"); }

    public XStartingStackCalculatorValues() {
        InitChipCalcValues();
        }

    /// <summary>
    /// Defaults are ten players, ten rebuys or add-ons, four chip values, weight 2, colour-up chips
    /// included and auto-calculation on. The chip arrays are left untouched.
    /// </summary>
    public void InitChipCalcValues() {
        PlayerCount = 10;
        RebuysAddonsCount = 10;
        IncludeColorUpChips = true;
        AutoCalcStartingStack = true;
        NumberOfChipValuesToUse = 4;
        ChipCountWeight = 2;
        }

    /// <summary>
    /// Copies the settings first, then the twelve chip values and counts only when auto-calculation
    /// is off, because then the manual stack must come across too. A plain values object takes
    /// them as well; only a calculator model recalculates.
    /// </summary>
    public void CopyChipCalcValuesFrom(XStartingStackCalculatorValues other) {
        // When the check on other fails, the method returns before any property or slot is
        // changed.
        if( !other.AssertNotNull("otherChipCalcValues", "CopyChipCalcValuesFrom") )
            return;

        PlayerCount = other.PlayerCount;
        RebuysAddonsCount = other.RebuysAddonsCount;
        IncludeColorUpChips = other.IncludeColorUpChips;
        AutoCalcStartingStack = other.AutoCalcStartingStack;
        NumberOfChipValuesToUse = other.NumberOfChipValuesToUse;
        ChipCountWeight = other.ChipCountWeight;

        if( !AutoCalcStartingStack ) {
            for( int i = 0; i < 12; i++ ) {
                StartingStackChipValues[i] = other.StartingStackChipValues[i];
                StartingStackChipCounts[i] = other.StartingStackChipCounts[i];
                }
            // Only a calculator model holds a recalculation step, so only that subtype is
            // recomputed.
            if( this is XStartingStackCalculatorModel ssc ) {
                ssc.Recalc();
                }
            }
        }

    public void SetChipCalcSettings(int numberOfChipValuesToUse, int chipCountWeight, int playerCount = 10, bool includeColorUpChips = true) {
        PlayerCount = playerCount;
        // Rebuys and add-ons are set to the player count, so SetChipCalcSettings(5, 3) gives ten
        // players, ten rebuys, five chip values and weight 3. The chip arrays are not touched
        // here.
        RebuysAddonsCount = playerCount;
        IncludeColorUpChips = includeColorUpChips;
        AutoCalcStartingStack = true;
        NumberOfChipValuesToUse = numberOfChipValuesToUse;
        ChipCountWeight = chipCountWeight;
        }
    }
