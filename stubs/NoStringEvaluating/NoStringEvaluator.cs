// Stands in for the NoStringEvaluating package's evaluator (NoStringEvaluator, its Facade and
// options): works formulas out over the values handed in, with the built-in functions if, ceil,
// floor, round, max, min, ln, log, log10, sqrt, abs, mod, fact, sin, cos, tan.
using NoStringEvaluating.Factories;
using NoStringEvaluating.Models;
using NoStringEvaluating.Models.FormulaChecker;
using NoStringEvaluating.Models.Values;
using NoStringEvaluating.Services.Parsing;
using NoStringEvaluating.Services.Variables;
using NoStringEvaluating.Functions.Base;

namespace NoStringEvaluating
{
    public class NoStringEvaluator
    {
        /// <summary>
        /// The evaluator and the syntax checker that share one set of functions.
        /// </summary>
        public class Facade
        {
            public NoStringEvaluator Evaluator { get; }
            public FormulaChecker FormulaChecker { get; }

            internal Facade(NoStringEvaluator evaluator)
            {
                Evaluator = evaluator;
                FormulaChecker = new FormulaChecker(evaluator.IsFunction);
            }
        }

        readonly Dictionary<string, IFunction> _functions = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, FormulaNode> _parsed = new();
        readonly object _parsedLock = new();
        readonly ValueFactory _valueFactory = new();

        public NoStringEvaluator(NoStringEvaluatorOptions? options = null)
        {
            foreach (var function in options?.Functions ?? Enumerable.Empty<IFunction>())
                _functions[function.Name] = function;
        }

        public static Facade CreateFacade(Action<NoStringEvaluatorOptions>? configure = null)
        {
            var options = new NoStringEvaluatorOptions();
            configure?.Invoke(options);
            return new Facade(new NoStringEvaluator(options));
        }

        public double CalcNumber(string formula, IDictionary<string, EvaluatorValue>? args = null)
        {
            var value = Evaluate(GetParsed(formula), args);
            return value.Number;
        }

        public bool CalcBoolean(string formula, IDictionary<string, EvaluatorValue>? args = null)
        {
            var value = Evaluate(GetParsed(formula), args);
            return value.Boolean;
        }

        /// <summary>
        /// The names of the formula's variables that args holds, with their values (args' own
        /// spelling of each name).
        /// </summary>
        public List<(string Name, EvaluatorValue Value)> VariablesUsedByFormula(string formula, IDictionary<string, EvaluatorValue> args)
        {
            var names = new List<string>();
            FormulaParser.CollectVariables(GetParsed(formula), names);

            var result = new List<(string Name, EvaluatorValue Value)>();
            foreach (var name in names)
            {
                if (KnownVariables.TryGetValue(name, out _))
                    continue;
                if (TryGetArg(args, name, out string key, out EvaluatorValue value))
                    result.Add((key, value));
            }
            return result;
        }

        internal bool IsFunction(string name) => _functions.ContainsKey(name) || _builtIns.ContainsKey(name);

        FormulaNode GetParsed(string formula)
        {
            lock (_parsedLock)
            {
                if (!_parsed.TryGetValue(formula, out var node))
                {
                    node = FormulaParser.Parse(formula);
                    _parsed[formula] = node;
                }
                return node;
            }
        }

        static bool TryGetArg(IDictionary<string, EvaluatorValue>? args, string name, out string key, out EvaluatorValue value)
        {
            key = name;
            value = default;
            if (args == null)
                return false;
            if (args.TryGetValue(name, out value))
                return true;
            foreach (var pair in args)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    key = pair.Key;
                    value = pair.Value;
                    return true;
                }
            }
            return false;
        }

        InternalEvaluatorValue Evaluate(FormulaNode node, IDictionary<string, EvaluatorValue>? args)
        {
            switch (node)
            {
                case NumberNode n:
                    return n.Value;

                case VariableNode v:
                    if (KnownVariables.TryGetValue(v.Name, out var known))
                        return known;
                    if (TryGetArg(args, v.Name, out _, out var argValue))
                        return InternalEvaluatorValue.From(argValue);
                    throw new FormulaException($"Variable '{v.Name}' not found");

                case UnaryNode u:
                {
                    var operand = Evaluate(u.Operand, args);
                    return u.Op switch
                    {
                        "-" => -operand.Number,
                        "!" => !operand.Boolean,
                        _ => operand,
                    };
                }

                case BinaryNode b:
                    return EvaluateBinary(b, args);

                case FunctionNode f:
                    return EvaluateFunction(f, args);
            }
            throw new FormulaException("Unknown formula element");
        }

        InternalEvaluatorValue EvaluateBinary(BinaryNode b, IDictionary<string, EvaluatorValue>? args)
        {
            // && and || only work out the right side when it decides the result.
            if (b.Op == "&&")
                return Evaluate(b.Left, args).Boolean && Evaluate(b.Right, args).Boolean;
            if (b.Op == "||")
                return Evaluate(b.Left, args).Boolean || Evaluate(b.Right, args).Boolean;

            double left = Evaluate(b.Left, args).Number;
            double right = Evaluate(b.Right, args).Number;
            return b.Op switch
            {
                "+" => left + right,
                "-" => left - right,
                "*" => left * right,
                "/" => left / right,
                "%" => left % right,
                "^" => Math.Pow(left, right),
                "=" or "==" => left == right,
                "!=" or "<>" => left != right,
                "<" => left < right,
                "<=" => left <= right,
                ">" => left > right,
                ">=" => left >= right,
                _ => throw new FormulaException($"Unknown operator '{b.Op}'"),
            };
        }

        InternalEvaluatorValue EvaluateFunction(FunctionNode f, IDictionary<string, EvaluatorValue>? args)
        {
            // IF only works out the branch its condition picks.
            if (!_functions.ContainsKey(f.Name) && string.Equals(f.Name, "if", StringComparison.OrdinalIgnoreCase))
            {
                CheckArgumentCount(f, 3);
                return Evaluate(f.Arguments[0], args).Boolean ? Evaluate(f.Arguments[1], args) : Evaluate(f.Arguments[2], args);
            }

            var values = new List<InternalEvaluatorValue>(f.Arguments.Count);
            foreach (var arg in f.Arguments)
                values.Add(Evaluate(arg, args));

            if (_functions.TryGetValue(f.Name, out var function))
                return function.Execute(values, _valueFactory);

            if (_builtIns.TryGetValue(f.Name, out var builtIn))
            {
                CheckArgumentCount(f, builtIn.ArgumentCount);
                return builtIn.Execute(values);
            }

            // NoStringEvaluating builds in many more functions than the table below. In this stub,
            // a call to one that is neither in that table nor added through the options throws
            // here.
            throw new FormulaException($"Unknown function '{f.Name}'");
        }

        static void CheckArgumentCount(FunctionNode f, int count)
        {
            if (count >= 0 && f.Arguments.Count != count)
                throw new FormulaException($"Function '{f.Name}' takes {count} argument(s), not {f.Arguments.Count}");
        }

        static double Factorial(double x)
        {
            if (x < 0 || x != Math.Floor(x))
                throw new FormulaException("fact needs a whole number of 0 or more");
            double result = 1;
            for (int i = 2; i <= x; i++)
                result *= i;
            return result;
        }

        /// <summary>
        /// ArgumentCount -1 takes one or more arguments.
        /// </summary>
        static readonly Dictionary<string, (int ArgumentCount, Func<List<InternalEvaluatorValue>, InternalEvaluatorValue> Execute)> _builtIns =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["if"] = (3, a => a[0].Boolean ? a[1] : a[2]),
                ["ceil"] = (1, a => Math.Ceiling(a[0].Number)),
                ["floor"] = (1, a => Math.Floor(a[0].Number)),
                ["round"] = (2, a => Math.Round(a[0].Number, (int)a[1].Number)),
                ["max"] = (-1, a => a.Max(v => v.Number)),
                ["min"] = (-1, a => a.Min(v => v.Number)),
                ["ln"] = (1, a => Math.Log(a[0].Number)),
                ["log"] = (2, a => Math.Log(a[0].Number, a[1].Number)),
                ["log10"] = (1, a => Math.Log10(a[0].Number)),
                ["sqrt"] = (1, a => Math.Sqrt(a[0].Number)),
                ["abs"] = (1, a => Math.Abs(a[0].Number)),
                ["mod"] = (2, a => a[0].Number % a[1].Number),
                ["fact"] = (1, a => Factorial(a[0].Number)),
                ["sin"] = (1, a => Math.Sin(a[0].Number)),
                ["cos"] = (1, a => Math.Cos(a[0].Number)),
                ["tan"] = (1, a => Math.Tan(a[0].Number)),
            };
    }
}

namespace NoStringEvaluating.Models
{
    /// <summary>
    /// Settings for a new evaluator: the functions added to (or replacing) the built-in ones.
    /// </summary>
    public class NoStringEvaluatorOptions
    {
        internal readonly List<IFunction> Functions = new();

        public NoStringEvaluatorOptions WithFunctions(params IFunction[] functions)
        {
            Functions.AddRange(functions);
            return this;
        }
    }
}

namespace NoStringEvaluating.Extensions
{
    public static class NoStringEvaluatorExtensions
    {
        /// <summary>
        /// The variables a formula reads and the values args gives them.
        /// </summary>
        public static IEnumerable<(string Name, EvaluatorValue Value)> VariableValuesUsedByFormula(this NoStringEvaluator evaluator, string formula, IDictionary<string, EvaluatorValue> args)
        {
            return evaluator.VariablesUsedByFormula(formula, args);
        }
    }
}
