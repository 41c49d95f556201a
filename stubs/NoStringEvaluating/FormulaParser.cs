// Stands in for the NoStringEvaluating package's formula parser: numbers, variables (plain names or
// [bracketed names]), + - * / % ^, comparisons (= == != <> < <= > >=), && || !, parentheses and
// function calls.
using System.Globalization;

namespace NoStringEvaluating.Services.Parsing
{
    public class FormulaException : Exception
    {
        public FormulaException(string message) : base(message)
        {
        }
    }

    internal abstract class FormulaNode
    {
    }

    internal sealed class NumberNode : FormulaNode
    {
        public readonly double Value;
        public NumberNode(double value) { Value = value; }
    }

    internal sealed class VariableNode : FormulaNode
    {
        public readonly string Name;
        public VariableNode(string name) { Name = name; }
    }

    internal sealed class UnaryNode : FormulaNode
    {
        public readonly string Op;
        public readonly FormulaNode Operand;
        public UnaryNode(string op, FormulaNode operand) { Op = op; Operand = operand; }
    }

    internal sealed class BinaryNode : FormulaNode
    {
        public readonly string Op;
        public readonly FormulaNode Left;
        public readonly FormulaNode Right;
        public BinaryNode(string op, FormulaNode left, FormulaNode right) { Op = op; Left = left; Right = right; }
    }

    internal sealed class FunctionNode : FormulaNode
    {
        public readonly string Name;
        public readonly List<FormulaNode> Arguments;
        public FunctionNode(string name, List<FormulaNode> arguments) { Name = name; Arguments = arguments; }
    }

    internal static class FormulaParser
    {
        static readonly string[] _operators = { "&&", "||", "==", "!=", "<>", "<=", ">=", "<", ">", "=", "+", "-", "*", "/", "%", "^", "!", "(", ")", "," };

        public static FormulaNode Parse(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
                throw new FormulaException("Formula is empty");

            var parser = new Parser(Tokenise(formula));
            var node = parser.ParseExpression();
            if (!parser.AtEnd)
                throw new FormulaException($"Unexpected '{parser.Current.Text}' at position {parser.Current.Position + 1}");
            return node;
        }

        /// <summary>
        /// Adds the names of the variables the node reads, in the order they appear.
        /// </summary>
        public static void CollectVariables(FormulaNode node, List<string> names)
        {
            switch (node)
            {
                case VariableNode v:
                    if (!names.Contains(v.Name, StringComparer.OrdinalIgnoreCase))
                        names.Add(v.Name);
                    break;
                case UnaryNode u:
                    CollectVariables(u.Operand, names);
                    break;
                case BinaryNode b:
                    CollectVariables(b.Left, names);
                    CollectVariables(b.Right, names);
                    break;
                case FunctionNode f:
                    foreach (var arg in f.Arguments)
                        CollectVariables(arg, names);
                    break;
            }
        }

        /// <summary>
        /// Adds the names of the functions the node calls.
        /// </summary>
        public static void CollectFunctions(FormulaNode node, List<string> names)
        {
            switch (node)
            {
                case UnaryNode u:
                    CollectFunctions(u.Operand, names);
                    break;
                case BinaryNode b:
                    CollectFunctions(b.Left, names);
                    CollectFunctions(b.Right, names);
                    break;
                case FunctionNode f:
                    if (!names.Contains(f.Name, StringComparer.OrdinalIgnoreCase))
                        names.Add(f.Name);
                    foreach (var arg in f.Arguments)
                        CollectFunctions(arg, names);
                    break;
            }
        }

        enum TokenKind { Number, Name, Operator, End }

        readonly record struct Token(TokenKind Kind, string Text, int Position);

        static List<Token> Tokenise(string s)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                        i++;
                    // Exponent, e.g. 1.5e3
                    if (i + 1 < s.Length && (s[i] == 'e' || s[i] == 'E') &&
                        (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < s.Length && char.IsDigit(s[i + 2]))))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i]))
                            i++;
                    }
                    tokens.Add(new Token(TokenKind.Number, s.Substring(start, i - start), start));
                    continue;
                }

                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                        i++;
                    tokens.Add(new Token(TokenKind.Name, s.Substring(start, i - start), start));
                    continue;
                }

                if (c == '[')
                {
                    int end = s.IndexOf(']', i + 1);
                    if (end < 0)
                        throw new FormulaException($"Missing ']' for the variable at position {i + 1}");
                    string name = s.Substring(i + 1, end - i - 1).Trim();
                    if (name.Length == 0)
                        throw new FormulaException($"Empty variable name at position {i + 1}");
                    tokens.Add(new Token(TokenKind.Name, name, i));
                    i = end + 1;
                    continue;
                }

                string? op = _operators.FirstOrDefault(o => string.CompareOrdinal(s, i, o, 0, o.Length) == 0);
                if (op == null)
                    throw new FormulaException($"Unknown character '{c}' at position {i + 1}");
                tokens.Add(new Token(TokenKind.Operator, op, i));
                i += op.Length;
            }
            tokens.Add(new Token(TokenKind.End, "end of formula", s.Length));
            return tokens;
        }

        sealed class Parser
        {
            readonly List<Token> _tokens;
            int _pos;

            public Parser(List<Token> tokens) { _tokens = tokens; }

            public Token Current => _tokens[_pos];
            public bool AtEnd => Current.Kind == TokenKind.End;

            bool IsOp(params string[] ops) => Current.Kind == TokenKind.Operator && ops.Contains(Current.Text);

            string Take() => _tokens[_pos++].Text;

            void Expect(string op)
            {
                if (!IsOp(op))
                    throw new FormulaException($"Expected '{op}' but found '{Current.Text}' at position {Current.Position + 1}");
                _pos++;
            }

            public FormulaNode ParseExpression() => ParseOr();

            FormulaNode ParseOr()
            {
                var left = ParseAnd();
                while (IsOp("||"))
                    left = new BinaryNode(Take(), left, ParseAnd());
                return left;
            }

            FormulaNode ParseAnd()
            {
                var left = ParseEquality();
                while (IsOp("&&"))
                    left = new BinaryNode(Take(), left, ParseEquality());
                return left;
            }

            FormulaNode ParseEquality()
            {
                var left = ParseRelational();
                while (IsOp("=", "==", "!=", "<>"))
                    left = new BinaryNode(Take(), left, ParseRelational());
                return left;
            }

            FormulaNode ParseRelational()
            {
                var left = ParseAdditive();
                while (IsOp("<", "<=", ">", ">="))
                    left = new BinaryNode(Take(), left, ParseAdditive());
                return left;
            }

            FormulaNode ParseAdditive()
            {
                var left = ParseMultiplicative();
                while (IsOp("+", "-"))
                    left = new BinaryNode(Take(), left, ParseMultiplicative());
                return left;
            }

            FormulaNode ParseMultiplicative()
            {
                var left = ParseUnary();
                while (IsOp("*", "/", "%"))
                    left = new BinaryNode(Take(), left, ParseUnary());
                return left;
            }

            FormulaNode ParseUnary()
            {
                if (IsOp("-", "+", "!"))
                {
                    string op = Take();
                    return new UnaryNode(op, ParseUnary());
                }
                return ParsePower();
            }

            FormulaNode ParsePower()
            {
                var left = ParsePrimary();
                if (IsOp("^"))
                    return new BinaryNode(Take(), left, ParseUnary());
                return left;
            }

            FormulaNode ParsePrimary()
            {
                var token = Current;
                switch (token.Kind)
                {
                    case TokenKind.Number:
                        _pos++;
                        if (!double.TryParse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                            throw new FormulaException($"Invalid number '{token.Text}' at position {token.Position + 1}");
                        return new NumberNode(value);

                    case TokenKind.Name:
                        _pos++;
                        if (IsOp("("))
                        {
                            _pos++;
                            var args = new List<FormulaNode>();
                            if (!IsOp(")"))
                            {
                                args.Add(ParseExpression());
                                while (IsOp(","))
                                {
                                    _pos++;
                                    args.Add(ParseExpression());
                                }
                            }
                            Expect(")");
                            return new FunctionNode(token.Text, args);
                        }
                        return new VariableNode(token.Text);

                    case TokenKind.Operator when token.Text == "(":
                        _pos++;
                        var inner = ParseExpression();
                        Expect(")");
                        return inner;
                }
                throw new FormulaException($"Unexpected '{token.Text}' at position {token.Position + 1}");
            }
        }
    }
}
