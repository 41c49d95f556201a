// Stands in for the NoStringEvaluating package's function interface (IFunction) and ValueFactory.
using NoStringEvaluating.Factories;
using NoStringEvaluating.Models.Values;

namespace NoStringEvaluating.Functions.Base
{
    /// <summary>
    /// A function a formula can call by Name (case-insensitive); one added through the options
    /// replaces a built-in function of the same name.
    /// </summary>
    public interface IFunction
    {
        string Name { get; }
        bool CanHandleNullArguments { get; }
        InternalEvaluatorValue Execute(List<InternalEvaluatorValue> arguments, ValueFactory valueFactory);
    }
}

namespace NoStringEvaluating.Factories
{
    /// <summary>
    /// Makes values for functions.
    /// </summary>
    public class ValueFactory
    {
        public InternalEvaluatorValue Number(double value) => new(value);
        public InternalEvaluatorValue Boolean(bool value) => new(value);
    }
}
