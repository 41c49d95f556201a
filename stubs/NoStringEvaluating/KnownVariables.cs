// Stands in for the NoStringEvaluating package's table of known constants. The league points
// system removes "E" from _numberVariables by reflection, so the name and type stay as they are.
namespace NoStringEvaluating.Services.Variables
{
    internal static class KnownVariables
    {
        private static readonly Dictionary<string, double> _numberVariables = new(StringComparer.OrdinalIgnoreCase)
        {
            ["PI"] = Math.PI,
            ["E"] = Math.E,
        };

        private static readonly Dictionary<string, bool> _booleanVariables = new(StringComparer.OrdinalIgnoreCase)
        {
            ["TRUE"] = true,
            ["FALSE"] = false,
        };

        /// <summary>
        /// A known constant takes the place of a variable of the same name (case-insensitive).
        /// </summary>
        public static bool TryGetValue(string name, out Models.Values.InternalEvaluatorValue value)
        {
            if (_numberVariables.TryGetValue(name, out double number))
            {
                value = number;
                return true;
            }
            if (_booleanVariables.TryGetValue(name, out bool boolean))
            {
                value = boolean;
                return true;
            }
            value = default;
            return false;
        }
    }
}
