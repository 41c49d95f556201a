// Stands in for the NoStringEvaluating package's syntax checker and its result types.
using NoStringEvaluating.Services.Parsing;

namespace NoStringEvaluating.Models.FormulaChecker
{
    public class FormulaCheckerModel
    {
        public string Message { get; }

        public FormulaCheckerModel(string message)
        {
            Message = message;
        }

        public override string ToString() => Message;
    }

    public class CheckFormulaResult
    {
        public IReadOnlyList<FormulaCheckerModel> Mistakes { get; }
        public bool Ok => Mistakes.Count == 0;

        public CheckFormulaResult(IReadOnlyList<FormulaCheckerModel> mistakes)
        {
            Mistakes = mistakes;
        }
    }

    /// <summary>
    /// Checks a formula's syntax without working it out.
    /// </summary>
    public class FormulaChecker
    {
        readonly Func<string, bool> _isFunction;

        public FormulaChecker(Func<string, bool> isFunction)
        {
            _isFunction = isFunction;
        }

        public CheckFormulaResult CheckSyntax(string formula)
        {
            var mistakes = new List<FormulaCheckerModel>();
            try
            {
                var functionNames = new List<string>();
                FormulaParser.CollectFunctions(FormulaParser.Parse(formula), functionNames);
                foreach (var name in functionNames)
                    if (!_isFunction(name))
                        mistakes.Add(new FormulaCheckerModel($"Unknown function '{name}'"));
            }
            catch (FormulaException ex)
            {
                mistakes.Add(new FormulaCheckerModel(ex.Message));
            }
            return new CheckFormulaResult(mistakes);
        }
    }
}
