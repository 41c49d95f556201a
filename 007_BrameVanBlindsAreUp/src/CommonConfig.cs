/*
 * Holds shared settings for rounding prize amounts: the smallest allowed step and a list of preset
 * steps.
 */
using XLib;

namespace BrameVan.BlindsAreUp
{
    public static class CommonConfig
    {
        public static readonly XDecimal<DecimalParams2> MinRoundToNearest = 0.01;

        /// <summary>
        /// Built on the first call and cached, so later calls return the same array of 14 presets,
        /// from 0.01 to 100, shared by all callers.
        /// </summary>
        private static XDecimal<DecimalParams2>[] _roundToNearestArray;
        public static XDecimal<DecimalParams2>[] RoundToNearestArray()
        {
            if (_roundToNearestArray == null)
                _roundToNearestArray = new XDecimal<DecimalParams2>[]
                {
                    0.01, 
                    0.05, 
                    0.1, 
                    0.20, 
                    0.25, 
                    0.5, 
                    1.0, 
                    2.0, 
                    5.0, 
                    10.0, 
                    20.0, 
                    25.0, 
                    50.0, 
                    100.0
                };
            return _roundToNearestArray;
        }
    }
}
