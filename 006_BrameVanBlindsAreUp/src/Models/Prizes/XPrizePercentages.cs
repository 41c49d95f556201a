/*
 * Holds built-in payout percentage presets for 2 to 15 prizes and stores user-chosen percentages
 * in app settings, keyed by prize count. Reads fall back to the count's default preset when
 * nothing usable is stored. The preset tables are merged once into a lazily built array, which
 * serves both default lookup and preset listing. The display helpers format stored or supplied
 * arrays as text, and AdjustPercentages rewrites an array in place so its leading entries sum to
 * 100.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using XLib;

namespace BrameVan.BlindsAreUp.Models.Prizes
{
    using XDecimal = XLib.XDecimal<XLib.DecimalParams1>;

    public static class XPrizePercentages
    {
        // Preset values for 2-15 prizes
        private static XPrizePercentagesPreset[] _prizePercentagesPresetsNew = null;

        /// <summary>
        /// Counts 2 to 10 have three presets each, and counts 11 to 15 have one "Default" entry.
        /// Each count from 2 to 15 has exactly one isDefault entry, so the default lookup is
        /// unambiguous.
        /// </summary>
        static readonly XPrizePercentagesPreset[] PrizePercentagesPresetsLegacy =
        {
            // 2
            new XPrizePercentagesPreset(2, "Shallow", new XDecimal[]{ 60, 40}, isDefault: true),
            new XPrizePercentagesPreset(2, "Medium", new XDecimal[]{ 65, 35}),
            new XPrizePercentagesPreset(2, "Steep", new XDecimal[]{ 70, 30}),
            // 3
            new XPrizePercentagesPreset(3, "Shallow", new XDecimal[]{ 45, 30, 25}),
            new XPrizePercentagesPreset(3, "Medium", new XDecimal[]{ 50, 30, 20}, isDefault: true),
            new XPrizePercentagesPreset(3, "Steep", new XDecimal[]{ 60, 30, 10}),
            // 4
            new XPrizePercentagesPreset(4, "Shallow", new XDecimal[]{ 40, 30, 20, 10}, isDefault: true),
            new XPrizePercentagesPreset(4, "Medium", new XDecimal[]{ 45, 30, 15, 10}),
            new XPrizePercentagesPreset(4, "Steep", new XDecimal[]{ 50, 25, 15, 10}),
            // 5
            new XPrizePercentagesPreset(5, "Shallow", new XDecimal[]{ 35, 25, 18, 13,  9}),
            new XPrizePercentagesPreset(5, "Medium", new XDecimal[]{ 40, 23, 16, 12,  9}, isDefault: true),
            new XPrizePercentagesPreset(5, "Steep", new XDecimal[]{ 45, 25, 15, 10,  5}),
            // 6
            new XPrizePercentagesPreset(6, "Shallow", new XDecimal[]{ 30, 23, 17, 13, 10,  7}),
            new XPrizePercentagesPreset(6, "Medium", new XDecimal[]{ 35, 22, 15, 11,  9,  8}, isDefault: true),
            new XPrizePercentagesPreset(6, "Steep", new XDecimal[]{ 40, 25, 15,  9,  6,  5}),
            // 7
            new XPrizePercentagesPreset(7, "Shallow", new XDecimal[]{ 29, 22, 16, 12,  9,  7,  5}),
            new XPrizePercentagesPreset(7, "Medium", new XDecimal[]{ 33, 20, 15, 11,  8,  7,  6}, isDefault: true),
            new XPrizePercentagesPreset(7, "Steep", new XDecimal[]{ 38, 22, 13,  9,  7,  6,  5}),
            // 8
            new XPrizePercentagesPreset(8, "Shallow", new XDecimal[]{ 29, 19, 14, 11,  9,  7,  6,  5}, isDefault: true),
            new XPrizePercentagesPreset(8, "Medium", new XDecimal[]{ 31, 22, 15, 11,  8,  6,  4, 3}),
            new XPrizePercentagesPreset(8, "Steep", new XDecimal[]{ 35, 21, 13,  9,  7,  6,  5,  4}),
            // 9
            new XPrizePercentagesPreset(9, "Shallow", new XDecimal[]{ 27, 20, 15, 11,  9,  6,  5,  4,  3}, isDefault: true),
            new XPrizePercentagesPreset(9, "Medium", new XDecimal[]{ 30, 21, 15, 11,  8,  6,  4,  3,  2}),
            new XPrizePercentagesPreset(9, "Steep", new XDecimal[]{ 34, 23, 15, 10,  7,  5,  3,  2, 1}),
            // 10
            new XPrizePercentagesPreset(10, "Shallow", new XDecimal[]{ 26, 20, 15, 11,  8,  6,  5,  4,  3, 2}, isDefault: true),
            new XPrizePercentagesPreset(10, "Medium", new XDecimal[]{ 29, 21, 15, 11,  8,  6,  4,  3,  2, 1}),
            new XPrizePercentagesPreset(10, "Steep", new XDecimal[]{ 34, 22, 14,  9,  6,  5,  4,  3,  2,  1}),
            // 11
            new XPrizePercentagesPreset(11, "Default", new XDecimal[]{ 26, 19, 15, 11, 8,  6,  5,  4,  3,  2, 1}, isDefault: true),
            // 12
            new XPrizePercentagesPreset(12, "Default", new XDecimal[]{ 26, 19, 14, 11, 8,  6,  5,  4,  3,  2, 1, 1}, isDefault: true),
            // 13
            new XPrizePercentagesPreset(13, "Default", new XDecimal[]{ 26, 18, 14, 10, 8,  6,  5,  4,  3,  2, 2, 1, 1}, isDefault: true),
            // 14
            new XPrizePercentagesPreset(14, "Default", new XDecimal[]{ 25, 18, 14, 10, 8,  6,  5,  4,  3,  2, 2, 1, 1, 1}, isDefault: true),
            // 15
            new XPrizePercentagesPreset(15, "Default", new XDecimal[]{ 25, 18, 13,  9, 7,  6,  5,  4,  3,  3, 2, 2, 1, 1, 1}, isDefault: true),
        };

        /// <summary>
        /// None of these entries is marked default, so the defaults for 11 to 15 stay the legacy
        /// "Default" entries. After merging, each of those counts lists four presets: Default,
        /// Shallow, Medium and Steep.
        /// </summary>
        static readonly XPrizePercentagesPreset[] PrizePercentagesPresetsNewAdditional =
        {
            // 11
            new XPrizePercentagesPreset(11, "Shallow", new XDecimal[]{ 26, 19.5, 14.7, 11, 8.3, 6.2, 4.7, 3.5, 2.6, 2  , 1.5}),
            new XPrizePercentagesPreset(11, "Medium",  new XDecimal[]{ 29.4,20.9, 14.9, 10.7, 7.6, 5.4, 3.9, 2.8, 2  , 1.4, 1  }),
            new XPrizePercentagesPreset(11, "Steep",   new XDecimal[]{ 33.6,22.5, 15  , 10, 6.7, 4.4, 3  , 2  , 1.3, 0.9, 0.6}),
            // 12
            new XPrizePercentagesPreset(12, "Shallow", new XDecimal[]{ 25.6,19.3, 14.5, 10.9, 8.2, 6.2, 4.6, 3.5, 2.6, 2  , 1.5, 1.1}),
            new XPrizePercentagesPreset(12, "Medium",  new XDecimal[]{ 29  ,20.8, 14.8, 10.6, 7.6, 5.4, 3.9, 2.8, 2  , 1.4, 1  , 0.7}),
            new XPrizePercentagesPreset(12, "Steep",   new XDecimal[]{ 33.6,22.4, 14.9, 10, 6.6, 4.4, 2.9, 2  , 1.3, 0.9, 0.6, 0.4}),
            // 13
            new XPrizePercentagesPreset(13, "Shallow", new XDecimal[]{ 25.4,19.1, 14.4, 10.8, 8.1, 6.1, 4.6, 3.5, 2.6, 2  , 1.5, 1.1, 0.8}),
            new XPrizePercentagesPreset(13, "Medium",  new XDecimal[]{ 29  ,20.7, 14.8, 10.5, 7.5, 5.4, 3.8, 2.7, 2  , 1.4, 1  , 0.7, 0.5}),
            new XPrizePercentagesPreset(13, "Steep",   new XDecimal[]{ 33.5,22.3, 14.9, 9.9, 6.6, 4.4, 2.9, 2  , 1.3, 0.9, 0.6, 0.4, 0.3}),
            // 14
            new XPrizePercentagesPreset(14, "Shallow", new XDecimal[]{ 25.3,19, 14.3, 10.7, 8.1, 6.1, 4.6, 3.4, 2.6, 1.9, 1.5, 1.1, 0.8, 0.6}),
            new XPrizePercentagesPreset(14, "Medium",  new XDecimal[]{ 28.8,20.6, 14.7, 10.5, 7.5, 5.4, 3.8, 2.7, 2  , 1.4, 1  , 0.7, 0.5, 0.4}),
            new XPrizePercentagesPreset(14, "Steep",   new XDecimal[]{ 33.3,22.3, 14.9, 9.9, 6.6, 4.4, 2.9, 2  , 1.3, 0.9, 0.6, 0.4, 0.3, 0.2}),
            // 15
            new XPrizePercentagesPreset(15, "Shallow", new XDecimal[]{ 25.3,18.9, 14.2, 10.7, 8  , 6  , 4.5, 3.4, 2.6, 1.9, 1.5, 1.1, 0.8, 0.6, 0.5}),
            new XPrizePercentagesPreset(15, "Medium",  new XDecimal[]{ 28.8,20.5, 14.7, 10.5, 7.5, 5.3, 3.8, 2.7, 1.9, 1.4, 1  , 0.7, 0.5, 0.4, 0.3}),
            new XPrizePercentagesPreset(15, "Steep",   new XDecimal[]{ 33.3,22.3, 14.8, 9.9, 6.6, 4.4, 2.9, 2  , 1.3, 0.9, 0.6, 0.4, 0.3, 0.2, 0.1}),
        };

        private static XPrizePercentagesPreset[] PrizePercentagesPresets => PrizePercentagesPresetsNew;

        private static XPrizePercentagesPreset[] PrizePercentagesPresetsNew
        {
            get
            {
                // The merged array is built on the first access and reused afterwards. This means
                // the tables are concatenated only once.
                if (_prizePercentagesPresetsNew == null)
                {
                    var list = new List<XPrizePercentagesPreset>();
                    // Legacy entries come first, so both lookups meet them before the additional
                    // ones, and preset lists for 11 to 15 start with "Default".
                    list.AddRange(PrizePercentagesPresetsLegacy); // New is a superset: 2-15 will exact match Legacy
                    list.AddRange(PrizePercentagesPresetsNewAdditional);
                    _prizePercentagesPresetsNew = list.ToArray();
                    
                }

                return _prizePercentagesPresetsNew;
            }
        }

        /// <summary>
        /// Writes the array as invariant CSV under "PayoutCalc.PrizePercentages_{prizeCount}". A
        /// null array is rejected through the assert and nothing is written. The length is not
        /// checked here; a mismatched array is ignored later by GetPrizePercentages.
        /// </summary>
        public static void SavePrizePercentages(int prizeCount, XDecimal[] percentages)
        {
            if (!XLog.AssertArgumentNotNull(percentages, "percentages", "SavePrizePercentages")) return;

            XPlatform.AppSettings(true).SetString($"PayoutCalc.PrizePercentages_{prizeCount}",
                percentages.ToInvariantCsv());
        }

        /// <summary>
        /// Parses the stored CSV for this count and falls back to the default preset when parsing
        /// yields null or the wrong length. For example, stored "50,30,20" read with prizeCount 4
        /// has length 3, so the 4-prize default {40,30,20,10} is returned. A count with no default,
        /// such as 16, yields null.
        /// </summary>
        public static XDecimal[] GetPrizePercentages(ISettings settings, int prizeCount)
        {
            var percentages = XDecimal.ArrayFromInvariantString(settings.GetString($"PayoutCalc.PrizePercentages_{prizeCount}"));
            if (percentages == null || percentages.Length != prizeCount)
            {
                percentages = GetPrizePercentagesPresetDefault(prizeCount);
            }
            return percentages;
        }

        /// <summary>
        /// Only checks for a non-empty stored string. Unparsable or wrong-length values still count
        /// as existing, even though GetPrizePercentages would replace them with the default.
        /// </summary>
        public static bool PrizePercentagesExist(ISettings settings, int prizeCount)
        {
            return !string.IsNullOrEmpty(settings.GetString($"PayoutCalc.PrizePercentages_{prizeCount}"));
        }


        public static XDecimal[] GetPrizePercentagesPresetDefault(int prizeCount)
        {
            return GetPrizePercentagesPresetDefault(PrizePercentagesPresets, prizeCount);
        }

        public static List<XPrizePercentagesPreset> GetPrizePercentagesPresets(int prizeCount)
        {
            return GetPrizePercentagesPresets(PrizePercentagesPresets, prizeCount);
        }

        /// <summary>
        /// A single prize gets a fresh {100} without consulting the table. Otherwise the first
        /// entry that is both flagged default and matches the count wins. If none matches, an error
        /// is logged and null is returned.
        /// </summary>
        private static XDecimal[] GetPrizePercentagesPresetDefault(XPrizePercentagesPreset[] presets, int prizeCount)
        {
            if (prizeCount == 1)
            {
                return new XDecimal[] { 100 };
            }

            foreach (var percentages in presets)
            {
                if (percentages.IsDefault)
                {
                    if (percentages.PrizeCount == prizeCount)
                    {
                        return percentages.Percentages;
                    }
                }
            }

            XLog.Error($"No Prize Precentages default for {prizeCount} prizes!");

            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list when no preset matches the count, so callers must
        /// check for null. Matches keep the merged array's order.
        /// </summary>
        private static List<XPrizePercentagesPreset> GetPrizePercentagesPresets(XPrizePercentagesPreset[] presets, int prizeCount)
        {
            List<XPrizePercentagesPreset> list = null;

            foreach (var percentages in presets)
            {
                if (percentages.PrizeCount == prizeCount)
                {
                    if (list == null)
                    {
                        list = new List<XPrizePercentagesPreset>();
                    }

                    list.Add(percentages);
                }
            }
            return list;
        }

        /// <summary>
        /// Each value is rendered with the optional format, followed by '%', and values are joined
        /// by single spaces. A null or empty array gives an empty string.
        /// </summary>
        public static string ToDisplayPercentagesText(XDecimal[] percentages, string format = null)
        {
            if (percentages == null || percentages.Length == 0) return "";

            var sb = new StringBuilder();

            for (int i = 0; i < percentages.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(percentages[i].ToString(format));
                sb.Append('%');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads every count from 2 to 15 from app settings, with defaults filling any gaps, and
        /// puts one "k) ..." line per count under a header. The newline is appended before each
        /// entry, so the text has no trailing newline.
        /// </summary>
        public static string GetPrizePercentagesSummaryText()
        {
            var settings = XPlatform.AppSettings(true);
            var sb = new StringBuilder();
            sb.Append("Prize Percentages:");
            for (int k = 2; k <= 15; k++)
            {
                var percentages = GetPrizePercentages(settings, k);
                if (percentages != null)
                {
                    sb.AppendLine();
                    sb.Append($"{k}) {ToDisplayPercentagesText(percentages)}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as the settings-based overload, but over the supplied map. Keys are sorted
        /// ascending, and null arrays are skipped.
        /// </summary>
        public static string GetPrizePercentagesSummaryText(Dictionary<int, XDecimal[]> allPercentages)
        {
            if (allPercentages == null || allPercentages.Count == 0) return "";

            var sb = new StringBuilder();
            sb.Append("Prize Percentages:");

            foreach (var key in allPercentages.Keys.OrderBy(k => k))
            {
                var percentages = allPercentages[key];
                if (percentages != null)
                {
                    sb.AppendLine();
                    sb.Append($"{key}) {ToDisplayPercentagesText(percentages)}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collects counts 2 to 15 only; a single prize is never included. Counts whose lookup
        /// returns null are left out of the map.
        /// </summary>
        public static Dictionary<int, XDecimal[]> GetAllPrizePercentages()
        {
            var settings = XPlatform.AppSettings(true);

            var allPercentages = new Dictionary<int, XDecimal[]>();
            for (int k = 2; k <= 15; k++)
            {
                var percentages = GetPrizePercentages(settings, k);
                if (percentages != null)
                {
                    allPercentages[k] = percentages;
                }
            }

            return allPercentages;
        }

        /// <summary>
        /// Mutates the first prizeCount entries in place so they sum to exactly 100. Entries past
        /// prizeCount are untouched. The method returns true when any value changed.
        /// </summary>
        public static bool AdjustPercentages(XDecimal[] percentages, int prizeCount)
        {
            if (!XLog.AssertNotNull(percentages, "percentages", "AdjustPercentages")) return false;
            if (!XLog.Assert(percentages.Length >= prizeCount, "AdjustPercentages", "AdjustPercentages")) return false;

            // Pool is the share of 100 not yet claimed by earlier entries.
            var pool = (XDecimal)100;
            var zeroIndex = -1;

            var didAnything = false;

            for (int i = 0; i < prizeCount; i++)
            {
                // An entry larger than the remaining pool is cut down to it, so once the pool
                // reaches zero every later entry becomes zero. For example, {60,50,0} becomes
                // {60,40,0}.
                if (percentages[i] > pool)
                {
                    percentages[i] = pool;
                    didAnything = true;
                }
                pool = pool - percentages[i];

                // The zero test runs after clamping, so an entry just cut to zero can also be
                // chosen to receive the leftover.
                if (zeroIndex == -1 && percentages[i] == 0) zeroIndex = i;

            }

            // Any unclaimed remainder goes to the first zero entry, or else is added to the last
            // entry. For example, {50,30,10} leaves 10, and with no zero entry the result is
            // {50,30,20}.
            if (pool > 0)
            {
                if (zeroIndex >= 0)
                {
                    percentages[zeroIndex] = pool;
                }
                else
                {
                    percentages[prizeCount - 1] += pool;
                }
                didAnything = true;
            }

            return didAnything;
        }
    }
}
