// Stands in for the NoStringEvaluating package's value types (EvaluatorValue, InternalEvaluatorValue,
// ValueTypeKey) as the league points formulas use them.
namespace NoStringEvaluating.Models.Values
{
    public enum ValueTypeKey
    {
        Number,
        Boolean,
    }

    /// <summary>
    /// A value handed in to, or read back from, a formula.
    /// </summary>
    public readonly struct EvaluatorValue
    {
        public readonly ValueTypeKey TypeKey;
        public readonly double Number;
        public readonly bool Boolean;

        public EvaluatorValue(double number)
        {
            TypeKey = ValueTypeKey.Number;
            Number = number;
            Boolean = number != 0;
        }

        public EvaluatorValue(bool boolean)
        {
            TypeKey = ValueTypeKey.Boolean;
            Number = boolean ? 1 : 0;
            Boolean = boolean;
        }

        public static implicit operator EvaluatorValue(double number) => new(number);
        public static implicit operator EvaluatorValue(bool boolean) => new(boolean);

        public override string ToString() => TypeKey == ValueTypeKey.Boolean ? Boolean.ToString() : Number.ToString();
    }

    /// <summary>
    /// A value while a formula is being worked out; functions take and give these.
    /// </summary>
    public readonly struct InternalEvaluatorValue
    {
        public readonly ValueTypeKey TypeKey;
        public readonly double Number;
        public readonly bool Boolean;

        public InternalEvaluatorValue(double number)
        {
            TypeKey = ValueTypeKey.Number;
            Number = number;
            Boolean = number != 0;
        }

        public InternalEvaluatorValue(bool boolean)
        {
            TypeKey = ValueTypeKey.Boolean;
            Number = boolean ? 1 : 0;
            Boolean = boolean;
        }

        public static implicit operator InternalEvaluatorValue(double number) => new(number);
        public static implicit operator InternalEvaluatorValue(bool boolean) => new(boolean);

        public static InternalEvaluatorValue From(EvaluatorValue value) =>
            value.TypeKey == ValueTypeKey.Boolean ? new InternalEvaluatorValue(value.Boolean) : new InternalEvaluatorValue(value.Number);

        public EvaluatorValue ToEvaluatorValue() =>
            TypeKey == ValueTypeKey.Boolean ? new EvaluatorValue(Boolean) : new EvaluatorValue(Number);

        public override string ToString() => TypeKey == ValueTypeKey.Boolean ? Boolean.ToString() : Number.ToString();
    }
}
