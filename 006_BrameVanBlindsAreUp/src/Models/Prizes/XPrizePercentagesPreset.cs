/*
 * Describes a named prize split for a given number of paid places, its percentages as
 * XDecimal<DecimalParams1> values, and whether it is the default preset. PercentagesDisplayText
 * formats them through XPrizePercentages.ToDisplayPercentagesText with a null second argument.
 * Because arrays are reference types, copies of this struct share one Percentages array.
 */
using XLib;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Models.Prizes
{
    public struct XPrizePercentagesPreset
    {
        public int PrizeCount;
        public string Description;
        public XDecimal<DecimalParams1>[] Percentages;
        public bool IsDefault;

        public XPrizePercentagesPreset(int prizeCount, string description, XDecimal<DecimalParams1>[] percentages, bool isDefault = false)
        {
            this.PrizeCount = prizeCount;
            this.Description = description;
            this.Percentages = percentages;
            this.IsDefault = isDefault;
        }

        public string PercentagesDisplayText
        {
            get { return XPrizePercentages.ToDisplayPercentagesText(Percentages, null); }
        }
    }
}
