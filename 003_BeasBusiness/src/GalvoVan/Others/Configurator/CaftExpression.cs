/*
 * Evaluates formula text in two passes: Tokenize splits it into numbers, quoted text, identifiers
 * and operators, and Parser walks those tokens by recursive descent, computing each value as it
 * goes without building a tree. CaftFormulaDefinition holds one field's formula together with the
 * column type that decides whether its result is a number. Evaluate parses one expression and then
 * requires the End token. Precedence from loosest to tightest is or, and, not, comparison,
 * additive, multiplicative, power, unary and primary. A suppression counter shared by the parser's
 * methods turns computation faults inside an unselected if branch into zero.
 */
using System.Globalization;
using System.Text;

using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Configurator;

/// <summary>
/// A field's formula: the name it is bound to, the expression and how a computed value is stored.
/// </summary>
internal record CaftFormulaDefinition
{
    /// <summary>
    /// The name of the field the formula belongs to.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The formula expression.
    /// </summary>
    public required string Expression { get; init; }

    /// <summary>
    /// The column type of the field; it decides whether the result is numeric.
    /// </summary>
    public string ColumnType { get; init; }

    /// <summary>
    /// For a numeric column: how many decimal places a computed value keeps.
    /// </summary>
    public int Decimals { get; init; }

    /// <summary>
    /// Whether the computed value is a number.
    /// </summary>
    public bool IsNumeric => CaftResolver.IsNumericColumnType(ColumnType);
}

/// <summary>
/// Evaluates CAFT formula expressions.
///
/// The language knows numbers, quoted text, variables, infix arithmetic (<c>+ - * / ^</c>),
/// comparisons, <c>and</c>/<c>or</c>/<c>not</c>, <c>if(condition, a, b)</c> and the functions
/// listed in <see cref="Functions"/>.
///
/// Unknown names and malformed expressions raise <see cref="CaftEvaluationException"/>.
/// </summary>
internal static class CaftExpression
{
    /// <summary>
    /// One of the two quote characters; a quoted text must close with the same character it opened
    /// with.
    /// </summary>
    private const char SingleQuote = '\'';

    /// <summary>
    /// Evaluates <paramref name="expression"/> against the values in <paramref name="variables"/>.
    /// </summary>
    internal static CaftValue Evaluate(string expression, IReadOnlyDictionary<string, CaftValue> variables)
    {
        // The expression text is passed only so that error messages can quote it.
        Parser parser = new(Tokenize(expression), variables, expression);
        CaftValue result = parser.ParseExpression();
        // Without this check, input such as "1 2" would return 1 and silently ignore the rest; any
        // leftover token raises here.
        parser.ExpectEnd();
        return result;
    }

    /// <summary>
    /// End is appended exactly once after the last real token, so the parser can always read
    /// Current without a bounds check.
    /// </summary>
    private enum TokenKind
    {
        Number,

        Text,

        Identifier,

        Operator,

        End
    }

    /// <summary>
    /// Number is meaningful only for Number tokens; every other kind carries 0.
    /// </summary>
    private readonly record struct Token(TokenKind Kind, string Value, decimal Number);

    private static List<Token> Tokenize(string expression)
    {
        List<Token> tokens = [];
        int index = 0;
        while (index < expression.Length)
        {
            char current = expression[index];
            if (char.IsWhiteSpace(current))
            {
                index++;
                continue;
            }

            // A number starts with a digit, or with a dot that is followed by a digit, so ".5" is
            // a number. A lone "." falls through to the operator branch and raises there.
            if (char.IsDigit(current) || (current == '.' && index + 1 < expression.Length && char.IsDigit(expression[index + 1])))
            {
                int start = index;
                // Digits and dots are consumed greedily and there is no exponent form, so "1.2.3"
                // becomes one literal that fails to parse below, and "1e5" becomes the number 1
                // followed by the identifier e5.
                while (index < expression.Length && (char.IsDigit(expression[index]) || expression[index] == '.'))
                {
                    index++;
                }

                string literal = expression[start..index];
                // The invariant culture fixes the decimal separator as a dot whatever the
                // machine's locale is.
                if (!decimal.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number))
                {
                    throw new CaftEvaluationException($"'{literal}' is not a number.");
                }

                tokens.Add(new(TokenKind.Number, literal, number));
            }
            else if (current == SingleQuote || current == '"')
            {
                // Text runs to the next occurrence of the opening quote and has no escape, so 'say
                // "hi"' yields say "hi", but a text cannot contain its own quote character.
                index++;
                StringBuilder text = new();
                while (index < expression.Length && expression[index] != current)
                {
                    text.Append(expression[index]);
                    index++;
                }

                // The loop ran out of input before it found the closing quote.
                if (index >= expression.Length)
                {
                    throw new CaftEvaluationException("A quoted value in the formula is not closed.");
                }

                // Steps past the closing quote so that it is not read again as an operator.
                index++;
                tokens.Add(new(TokenKind.Text, text.ToString(), 0m));
            }
            else if (char.IsLetter(current) || current == '_')
            {
                int start = index;
                // Keywords (and, or, not) and function names are tokenized as ordinary
                // identifiers; the parser tells them apart by position and by the variable
                // dictionary.
                while (index < expression.Length && (char.IsLetterOrDigit(expression[index]) || expression[index] == '_'))
                {
                    index++;
                }

                tokens.Add(new(TokenKind.Identifier, expression[start..index], 0m));
            }
            else
            {
                // Two-character operators are tried first so that "<=" is not split into "<"
                // followed by "=". The length guard keeps Substring inside the string.
                string twoCharacters = index + 1 < expression.Length ? expression.Substring(index, 2) : string.Empty;
                if (twoCharacters is "<>" or ">=" or "<=")
                {
                    tokens.Add(new(TokenKind.Operator, twoCharacters, 0m));
                    index += 2;
                }
                else if ("+-*/^()=<>,".Contains(current))
                {
                    tokens.Add(new(TokenKind.Operator, current.ToString(), 0m));
                    index++;
                }
                else
                {
                    throw new CaftEvaluationException($"'{current}' is not a character the formula evaluator understands.");
                }
            }
        }

        // The End sentinel is never consumed by the parser, so position always stays inside the
        // list.
        tokens.Add(new(TokenKind.End, string.Empty, 0m));
        return tokens;
    }

    /// <summary>
    /// The functions the formula language supports. Calling any other name raises
    /// <see cref="CaftEvaluationException"/>.
    /// </summary>
    internal static readonly IReadOnlySet<string> Functions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "abs",
        "round",
        "truncate",
        "int",
        "mod",
        "max",
        "min",
        "sqrt",
        "len",
        "mid",
        "left",
        "right",
        "trim",
        "upper",
        "lower",
        "number",
        "string",
        "if",
        "isnull"
    };

    /// <summary>
    /// Each Parse method consumes tokens starting at position and returns the value it computed,
    /// calling the next tighter precedence level for its operands. An instance reads its token list
    /// once and is not reset.
    /// </summary>
    private sealed class Parser(List<Token> tokens, IReadOnlyDictionary<string, CaftValue> variables, string expression)
    {
        /// <summary>
        /// Index of the token currently being read; only advances.
        /// </summary>
        private int position;

        /// <summary>
        /// Greater than zero while the branch of an <c>if</c> that the condition does not select is
        /// parsed; computation faults there yield zero instead of raising.
        /// </summary>
        private int suppressed;

        private Token Current => tokens[position];

        /// <summary>
        /// Runs the computation and wraps the result as a number. Overflow, out-of-range arguments
        /// and division by zero are caught. A double result from Math.Pow that is NaN, infinite or
        /// too large throws OverflowException when it is cast to decimal, and that exception is
        /// caught here as well.
        /// </summary>
        private CaftValue Arithmetic(Func<decimal> compute)
        {
            try
            {
                return CaftValue.FromNumber(compute());
            }
            catch (Exception ex) when (ex is OverflowException or ArgumentOutOfRangeException or DivideByZeroException)
            {
                // Inside an unselected if branch, a fault produces 0 so that the branch can finish
                // parsing.
                if (suppressed > 0)
                {
                    return CaftValue.FromNumber(0m);
                }

                throw new CaftEvaluationException(ex is OverflowException
                    ? $"'{expression}' overflows the range a number can hold."
                    : $"'{expression}' cannot be computed: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles faults that are detected before anything is computed, such as a zero divisor or
        /// a negative square root, and applies the same suppression rule as Arithmetic.
        /// </summary>
        private CaftValue Fault(string message)
        {
            if (suppressed > 0)
            {
                return CaftValue.FromNumber(0m);
            }

            throw new CaftEvaluationException(message);
        }

        internal void ExpectEnd()
        {
            if (Current.Kind != TokenKind.End)
            {
                throw new CaftEvaluationException($"Unexpected '{Current.Value}' in '{expression}'.");
            }
        }

        internal CaftValue ParseExpression() => ParseOr();

        /// <summary>
        /// Left-associative. The right operand is always parsed and computed, so a fault on the
        /// right still raises even when the left side is already true.
        /// </summary>
        private CaftValue ParseOr()
        {
            CaftValue left = ParseAnd();
            while (IsKeyword("or"))
            {
                position++;
                CaftValue right = ParseAnd();
                left = CaftValue.FromBoolean(left.AsBoolean() || right.AsBoolean());
            }

            return left;
        }

        private CaftValue ParseAnd()
        {
            CaftValue left = ParseNot();
            while (IsKeyword("and"))
            {
                position++;
                CaftValue right = ParseNot();
                left = CaftValue.FromBoolean(left.AsBoolean() && right.AsBoolean());
            }

            return left;
        }

        /// <summary>
        /// Recursion allows "not not x". Because not sits above comparison, "not a = b" negates the
        /// whole comparison.
        /// </summary>
        private CaftValue ParseNot()
        {
            if (IsKeyword("not"))
            {
                position++;
                return CaftValue.FromBoolean(!ParseNot().AsBoolean());
            }

            return ParseComparison();
        }

        private CaftValue ParseComparison()
        {
            CaftValue left = ParseAdditive();
            // Only one comparison is allowed per operand chain. In "1 < 2 < 3" the second "<" is
            // left unread, and ExpectEnd, or the Expect(")") of an enclosing parenthesis, then
            // raises.
            if (Current.Kind is not TokenKind.Operator || Current.Value is not ("=" or "<>" or ">" or "<" or ">=" or "<="))
            {
                return left;
            }

            string op = Current.Value;
            position++;
            CaftValue right = ParseAdditive();

            // Two texts compare ordinally without regard to case, so 'abc' = 'ABC' is true. Any
            // other pairing compares the two values as numbers.
            bool bothText = left.Kind is CaftValueKind.Text && right.Kind is CaftValueKind.Text;
            int comparison = bothText ? string.Compare(left.AsText(), right.AsText(), StringComparison.OrdinalIgnoreCase) : left.AsNumber().CompareTo(right.AsNumber());
            // The discard arm can only be "<=", because the guard above admits just these six
            // operators.
            bool result = op switch
            {
                "=" => comparison == 0,
                "<>" => comparison != 0,
                ">" => comparison > 0,
                "<" => comparison < 0,
                ">=" => comparison >= 0,
                _ => comparison <= 0
            };

            return CaftValue.FromBoolean(result);
        }

        private CaftValue ParseAdditive()
        {
            CaftValue value = ParseMultiplicative();
            // Left-associative: "10 - 3 - 2" gives (10 - 3) - 2 = 5.
            while (Current.Kind is TokenKind.Operator && Current.Value is "+" or "-")
            {
                Token token = Current;
                string op = token.Value;
                position++;
                CaftValue right = ParseMultiplicative();
                // The lambda reads this copy rather than value, which is the variable the result
                // is assigned back to.
                CaftValue augend = value;
                // "+" concatenates only when both operands are text, so 'ab' + 'cd' gives 'abcd'.
                // Every other combination is added or subtracted as numbers.
                value = op == "+" && value.Kind is CaftValueKind.Text && right.Kind is CaftValueKind.Text
                    ? CaftValue.FromText(value.AsText() + right.AsText())
                    : Arithmetic(() => op == "+" ? augend.AsNumber() + right.AsNumber() : augend.AsNumber() - right.AsNumber());
            }

            return value;
        }

        private CaftValue ParseMultiplicative()
        {
            CaftValue value = ParsePower();
            // Left-associative: "8 / 4 / 2" gives (8 / 4) / 2 = 1.
            while (Current.Kind is TokenKind.Operator && Current.Value is "*" or "/")
            {
                Token token = Current;
                string op = token.Value;
                position++;
                CaftValue right = ParsePower();
                if (op == "*")
                {
                    CaftValue factor = value;
                    value = Arithmetic(() => factor.AsNumber() * right.AsNumber());
                    continue;
                }

                decimal divisor = right.AsNumber();
                // A zero divisor is caught before dividing so that the message names the cause;
                // inside a suppressed branch the quotient becomes 0.
                if (divisor == 0m)
                {
                    value = Fault($"'{expression}' divides by zero.");
                    continue;
                }

                CaftValue dividend = value;
                value = Arithmetic(() => dividend.AsNumber() / divisor);
            }

            return value;
        }

        private CaftValue ParsePower()
        {
            CaftValue value = ParseUnary();
            // The exponent is parsed by recursing into ParsePower, which makes power
            // right-associative: "2^3^2" is 2^9 = 512. The base comes from ParseUnary, so "-2^2"
            // is (-2)^2 = 4.
            if (Current.Kind == TokenKind.Operator && Current.Value == "^")
            {
                position++;
                CaftValue power = ParsePower();
                CaftValue @base = value;
                // The power is computed in double and cast back, so the result has only double
                // precision. (-8)^0.5 gives NaN, which fails the cast and becomes a fault through
                // Arithmetic.
                return Arithmetic(() => (decimal)Math.Pow((double)@base.AsNumber(), (double)power.AsNumber()));
            }

            return value;
        }

        private CaftValue ParseUnary()
        {
            // Signs nest through recursion, so "--3" gives 3. Negation does not go through
            // Arithmetic.
            if (Current.Kind == TokenKind.Operator && Current.Value is "+" or "-")
            {
                string sign = Current.Value;
                position++;
                CaftValue value = ParseUnary();
                return CaftValue.FromNumber(sign == "-" ? -value.AsNumber() : value.AsNumber());
            }

            return ParsePrimary();
        }

        private CaftValue ParsePrimary()
        {
            Token token = Current;
            if (token.Kind == TokenKind.Number)
            {
                position++;
                return CaftValue.FromNumber(token.Number);
            }

            if (token.Kind == TokenKind.Text)
            {
                position++;
                return CaftValue.FromText(token.Value);
            }

            // A parenthesis restarts at the loosest level, so any expression, including or and
            // and, may appear inside it.
            if (token.Kind == TokenKind.Operator && token.Value == "(")
            {
                position++;
                CaftValue value = ParseExpression();
                Expect(")");
                return value;
            }

            if (token.Kind != TokenKind.Identifier)
            {
                throw new CaftEvaluationException($"Unexpected '{token.Value}' in '{expression}'.");
            }

            position++;
            // An identifier directly followed by "(" is a call. if is routed to ParseConditional
            // because its branches need suppression. For any other name, all arguments are parsed
            // and computed before CallFunction sees the name.
            if (Current.Kind == TokenKind.Operator && Current.Value == "(")
            {
                return string.Equals(token.Value, "if", StringComparison.OrdinalIgnoreCase) ? ParseConditional() : CallFunction(token.Value, ParseArguments());
            }

            // Variables are looked up before function names, so a variable that shares a
            // function's name is read as the variable when it is used without parentheses.
            if (variables.TryGetValue(token.Value, out CaftValue variableValue))
            {
                return variableValue;
            }
            else
            {
                // Only the wording of the error differs from the case below; both raise.
                if (Functions.Contains(token.Value))
                {
                    throw new CaftEvaluationException($"'{token.Value}' is a function but is used without arguments in '{expression}'.");
                }

                throw new CaftEvaluationException($"'{token.Value}' in '{expression}' is neither a variable of the formula nor a supported function.");
            }
        }

        /// <summary>
        /// Reads the condition and both result expressions of an <c>if</c>. Both branches are parsed,
        /// but computation faults in the branch the condition does not select yield zero instead of
        /// raising.
        /// </summary>
        private CaftValue ParseConditional()
        {
            // The condition is computed in full before either branch, so its value decides which
            // branch is suppressed.
            Expect("(");
            bool condition = ParseExpression().AsBoolean();
            Expect(",");
            CaftValue whenTrue = ParseBranch(condition);
            Expect(",");
            // With x = 0, "if(x = 0, 0, 10 / x)" returns 0, because the division by zero in the
            // false branch yields 0 instead of raising. Syntax errors, unknown names and missing
            // arguments in either branch still raise, because they throw directly rather than
            // through Fault or Arithmetic.
            CaftValue whenFalse = ParseBranch(!condition);
            Expect(")");
            return condition ? whenTrue : whenFalse;
        }

        private CaftValue ParseBranch(bool evaluate)
        {
            if (evaluate)
            {
                return ParseExpression();
            }

            // A counter rather than a flag, so nested ifs inside a suppressed branch stay
            // suppressed. The finally block restores the count even when parsing throws.
            suppressed++;
            try
            {
                return ParseExpression();
            }
            finally
            {
                suppressed--;
            }
        }

        /// <summary>
        /// "f()" yields an empty list, and a missing argument raises later in Argument. Extra
        /// arguments are parsed but never read, so abs(-1, 5) gives 1.
        /// </summary>
        private List<CaftValue> ParseArguments()
        {
            Expect("(");
            List<CaftValue> arguments = [];
            if (Current.Kind == TokenKind.Operator && Current.Value == ")")
            {
                position++;
                return arguments;
            }

            arguments.Add(ParseExpression());
            while (Current.Kind == TokenKind.Operator && Current.Value == ",")
            {
                position++;
                arguments.Add(ParseExpression());
            }

            Expect(")");
            return arguments;
        }

        /// <summary>
        /// Consumes the expected operator or raises; the message names the operator that was
        /// expected.
        /// </summary>
        private void Expect(string op)
        {
            if (Current.Kind is not TokenKind.Operator || Current.Value != op)
            {
                throw new CaftEvaluationException($"Expected '{op}' in '{expression}'.");
            }

            position++;
        }

        /// <summary>
        /// An identifier counts as a keyword only when no variable has that name, so a variable
        /// called "and" is read as a value.
        /// </summary>
        private bool IsKeyword(string keyword)
        {
            return Current.Kind == TokenKind.Identifier && string.Equals(Current.Value, keyword, StringComparison.OrdinalIgnoreCase)
                                                        && !variables.ContainsKey(Current.Value);
        }

        private CaftValue CallFunction(string name, List<CaftValue> arguments)
        {
            if (!Functions.Contains(name))
            {
                throw new CaftEvaluationException($"'{name}' is not a function the formula evaluator supports (in '{expression}').");
            }

            // The name is matched after lowering its case, because Functions ignores case. Round
            // rounds half away from zero, so round(2.5, 0) gives 3 and round(-2.5, 0) gives -3,
            // and round(x) without a second argument raises. The default arm is reached only by
            // if, which ParsePrimary routes elsewhere.
            return name.ToLowerInvariant() switch
            {
                "abs" => Arithmetic(() => Math.Abs(Argument(name, arguments, 0).AsNumber())),

                // Rounds down to the next whole number.
                "int" => CaftValue.FromNumber(Math.Floor(Argument(name, arguments, 0).AsNumber())),

                "sqrt" => Sqrt(name, arguments),

                "round" => Arithmetic(() => Math.Round(Argument(name, arguments, 0).AsNumber(), Decimals(name, arguments, 1), MidpointRounding.AwayFromZero)),

                // Rounds towards zero at the requested number of decimal places.
                "truncate" => Arithmetic(() => Truncate(Argument(name, arguments, 0).AsNumber(), Decimals(name, arguments, 1))),

                "mod" => Modulo(name, arguments),

                "max" => CaftValue.FromNumber(Math.Max(Argument(name, arguments, 0).AsNumber(), Argument(name, arguments, 1).AsNumber())),

                "min" => CaftValue.FromNumber(Math.Min(Argument(name, arguments, 0).AsNumber(), Argument(name, arguments, 1).AsNumber())),

                "len" => CaftValue.FromNumber(Argument(name, arguments, 0).AsText().Length),

                "trim" => CaftValue.FromText(Argument(name, arguments, 0).AsText().Trim()),

                "upper" => CaftValue.FromText(Argument(name, arguments, 0).AsText().ToUpperInvariant()),

                "lower" => CaftValue.FromText(Argument(name, arguments, 0).AsText().ToLowerInvariant()),

                "left" => CaftValue.FromText(Slice(Argument(name, arguments, 0).AsText(), 1, Length(name, arguments, 1))),

                "right" => Right(name, arguments),

                "mid" => Mid(name, arguments),

                "number" => CaftValue.FromNumber(Argument(name, arguments, 0).AsNumber()),

                "string" => StringOf(name, arguments),

                "isnull" => CaftValue.FromBoolean(Argument(name, arguments, 0).AsText().Length == 0),

                _ => throw new CaftEvaluationException($"'{name}' cannot be called this way in '{expression}'.")
            };
        }

        /// <summary>
        /// Square root; a negative number has no real root and is a fault.
        /// </summary>
        private CaftValue Sqrt(string name, List<CaftValue> arguments)
        {
            // Math.Sqrt works in double, so the root has double precision rather than decimal
            // precision.
            decimal number = Argument(name, arguments, 0).AsNumber();
            if (number < 0m)
            {
                return Fault($"'{expression}' takes the square root of a negative number.");
            }

            return CaftValue.FromNumber((decimal)Math.Sqrt((double)number));
        }

        /// <summary>
        /// Remainder of a division; a divisor of zero is a fault.
        /// </summary>
        private CaftValue Modulo(string name, List<CaftValue> arguments)
        {
            // The divisor is read and checked first. The remainder takes the sign of the dividend,
            // so mod(-7, 3) gives -1.
            decimal divisor = Argument(name, arguments, 1).AsNumber();
            if (divisor == 0m)
            {
                return Fault($"'{expression}' takes a remainder modulo zero.");
            }

            return Arithmetic(() => Argument(name, arguments, 0).AsNumber() % divisor);
        }

        /// <summary>
        /// The last characters of the text; a length at or beyond the text's own returns the whole text.
        /// </summary>
        private CaftValue Right(string name, List<CaftValue> arguments)
        {
            string text = Argument(name, arguments, 0).AsText();
            int length = Length(name, arguments, 1);
            // right('abcdef', 2) gives 'ef'. A length of 0 gives text[^0..], which is empty, and a
            // negative length is clamped to 0 by Length.
            return CaftValue.FromText(length >= text.Length ? text : text[^length..]);
        }

        /// <summary>
        /// A part of the text from a one-based start; without a third argument everything after the
        /// start is returned.
        /// </summary>
        private CaftValue Mid(string name, List<CaftValue> arguments)
        {
            string text = Argument(name, arguments, 0).AsText();
            int start = Length(name, arguments, 1);
            // Without a count, the text's full length is used, which is always enough to reach the
            // end once Slice clamps it. mid('abcdef', 2, 3) gives 'bcd'.
            int count = arguments.Count > 2 ? Length(name, arguments, 2) : text.Length;
            return CaftValue.FromText(Slice(text, start, count));
        }

        /// <summary>
        /// Converts the value to text. A format mask (a second argument) is not supported and raises
        /// <see cref="CaftEvaluationException"/>.
        /// </summary>
        private CaftValue StringOf(string name, List<CaftValue> arguments)
        {
            // Any second argument raises, even inside a suppressed branch.
            if (arguments.Count > 1)
            {
                throw new CaftEvaluationException($"String() with a format mask is not supported by the formula evaluator (in '{expression}').");
            }

            return CaftValue.FromText(Argument(name, arguments, 0).AsText());
        }

        /// <summary>
        /// Counted from character 1: a start below 1 is taken as the first character, a start past the
        /// end or a length of zero gives an empty text, and a length that runs past the end is clamped.
        /// </summary>
        private static string Slice(string text, int oneBasedStart, int length)
        {
            // Slice('abc', 0, 2) treats start 0 as 1 and gives 'ab'. Slice('abc', 2, 10) starts at
            // index 1 and takes min(10, 2) characters, giving 'bc'.
            int start = Math.Max(oneBasedStart, 1) - 1;
            if (start >= text.Length || length <= 0)
            {
                return string.Empty;
            }

            return text.Substring(start, Math.Min(length, text.Length - start));
        }

        /// <remarks>
        /// The number of decimal places is clamped to 0 through 10.
        /// </remarks>
        private static decimal Truncate(decimal value, int decimals)
        {
            // The factor is 10 raised to the clamped decimals. truncate(3.789, 2) computes 378.9,
            // truncates it to 378 and divides to get 3.78; truncate(-3.789, 2) gives -3.78. An
            // overflow in value * factor surfaces through Arithmetic, because CallFunction calls
            // this inside its lambda.
            decimal factor = 1;
            for (int i = 0; i < Math.Clamp(decimals, 0, 10); i++)
            {
                factor *= 10;
            }

            return Math.Truncate(value * factor) / factor;
        }

        private CaftValue Argument(string name, List<CaftValue> arguments, int index)
        {
            // Raises directly, so a missing argument is reported even inside a suppressed branch.
            if (index >= arguments.Count)
            {
                throw new CaftEvaluationException($"'{name}' is missing argument {index + 1} in '{expression}'.");
            }

            return arguments[index];
        }

        /// <summary>
        /// A number of decimal places, clamped to 0 through 28.
        /// </summary>
        private int Decimals(string name, List<CaftValue> arguments, int index)
        {
            // The cast drops any fraction after clamping, so 2.7 decimal places becomes 2 and -1
            // becomes 0.
            return (int)Math.Clamp(Argument(name, arguments, index).AsNumber(), 0, 28);
        }

        /// <summary>
        /// A length or position, clamped to 0 through <see cref="int.MaxValue"/>.
        /// </summary>
        private int Length(string name, List<CaftValue> arguments, int index)
        {
            // The cast drops any fraction after clamping, so a length of 2.9 becomes 2 and a
            // negative length becomes 0.
            return (int)Math.Clamp(Argument(name, arguments, index).AsNumber(), 0, int.MaxValue);
        }
    }
}
