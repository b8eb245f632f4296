/*
 * Turns formula text into a node tree in two passes. Tokenizer splits the text into numbers,
 * identifiers and one-character symbols, each with its start offset. Parser then walks that token
 * list by recursive descent, from additive through multiplicative and unary down to primary.
 * Parser keeps shared state: a cursor into the tokens, a nesting depth and the first error it
 * meets. Every parse method returns null on failure, and each caller stops building as soon as a
 * child comes back null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace BeasBusiness.Others.UnitsOfMeasure;

internal sealed partial class ConversionFormula
{
    private enum TokenKind
    {
        Number,
        Identifier,
        Symbol
    }

    /// <summary>
    /// Start is the character offset in the source text, and error messages report it as their
    /// position.
    /// </summary>
    private readonly record struct Token(
        TokenKind Kind,
        string Text,
        int Start);

    /// <summary>Splits a formula into numbers, identifiers and
    /// symbols; any other character is an error.</summary>
    private static class Tokenizer
    {
        public static bool TryTokenize(
            string source,
            out List<Token> tokens,
            [NotNullWhen(false)] out ConversionFormulaError? error)
        {
            tokens = [];
            error = null;

            var index = 0;

            while (index < source.Length)
            {
                var character = source[index];

                if (char.IsWhiteSpace(character))
                {
                    index++;
                    continue;
                }

                var start = index;

                // Any run of digits and dots becomes one token, so "1.2.3" or a lone "." is
                // rejected later, when the parser reads the number.
                if (char.IsDigit(character) || character == '.')
                {
                    while (index < source.Length
                           && (char.IsDigit(source[index]) || source[index] == '.'))
                    {
                        index++;
                    }

                    tokens.Add(new Token(TokenKind.Number,
                        source[start..index],
                        start));
                    continue;
                }

                // An identifier must start with a letter but may go on with digits, so "L2" is one
                // identifier and fails the variable lookup. "2L" splits into the number 2 and the
                // identifier L, and then fails as Unexpected 'L'.
                if (char.IsLetter(character))
                {
                    while (index < source.Length
                           && char.IsLetterOrDigit(source[index]))
                    {
                        index++;
                    }

                    tokens.Add(new Token(TokenKind.Identifier,
                        source[start..index],
                        start));
                    continue;
                }

                if ("+-*/()".Contains(character))
                {
                    tokens.Add(new Token(TokenKind.Symbol,
                        character.ToString(),
                        start));
                    index++;
                    continue;
                }

                // A comma gets its own message about the decimal separator. The error position is
                // the offset of the character that was rejected.
                error = character is ','
                    ? new ConversionFormulaError(
                        "Use '.' as the decimal separator.",
                        start)
                    : new ConversionFormulaError(
                        $"'{character}' cannot be used in a formula.",
                        start);

                return false;
            }

            return true;
        }
    }

    /// <summary>Recursive-descent parser. Reads straight into node
    /// records and treats <c>*</c> and <c>/</c> as the same
    /// precedence level, associating left as C# does, so
    /// <c>A / B * C</c> keeps its meaning when printed.</summary>
    private sealed class Parser
    {
        // A formula nests as deep as its author parenthesises, and a
        // thousand '((((' walk the descent a thousand frames down.
        private const int MaxDepth = 32;

        private readonly List<Token> tokens;
        private readonly int sourceLength;
        /// <summary>
        /// Index of the next unread token, advanced by each method that consumes one.
        /// </summary>
        private int position;
        /// <summary>
        /// Holds only the first failure, so the error reported is the earliest point where parsing
        /// broke.
        /// </summary>
        private ConversionFormulaError? error;
        /// <summary>
        /// Counts the Nested calls that are currently open.
        /// </summary>
        private int depth;

        public Parser(List<Token> tokens, int sourceLength)
        {
            this.tokens = tokens;
            this.sourceLength = sourceLength;
        }

        /// <summary>
        /// Position, depth and error are never reset, so each Parser reads one formula once.
        /// </summary>
        public bool TryParseFormula(
            [NotNullWhen(true)] out Node? node,
            [NotNullWhen(false)] out ConversionFormulaError? failure)
        {
            node = ParseAdditive();

            // A full expression that leaves tokens behind is an error. With "2 3", the parse reads
            // 2 and stops at 3.
            if (node is not null && position < tokens.Count)
            {
                Fail(
                    $"Unexpected '{tokens[position].Text}'.",
                    tokens[position].Start);
                node = null;
            }

            if (node is null)
            {
                failure = error ??
                          new ConversionFormulaError(
                              "The formula cannot be read.",
                              0);
                return false;
            }

            failure = null;
            return true;
        }

        private Node? ParseAdditive()
        {
            var left = ParseMultiplicative();

            // The loop builds left-associative trees: A - B - C becomes (A - B) - C. Once a right
            // operand fails, left turns null and the loop ends.
            while (left is not null && IsSymbol('+', '-'))
            {
                var operation = tokens[position++].Text[0];
                var right = ParseMultiplicative();
                left = right is null
                    ? null
                    : new BinaryNode(operation, left, right);
            }

            return left;
        }

        private Node? ParseMultiplicative()
        {
            var left = ParseUnary();

            // A / B * C becomes (A / B) * C, the same grouping C# uses.
            while (left is not null && IsSymbol('*', '/'))
            {
                var operation = tokens[position++].Text[0];
                var right = ParseUnary();
                left = right is null
                    ? null
                    : new BinaryNode(operation, left, right);
            }

            return left;
        }

        private Node? ParseUnary()
        {
            // Only minus acts as a sign. A leading '+' falls through to ParsePrimary and fails as
            // unexpected.
            if (!IsSymbol('-'))
            {
                return ParsePrimary();
            }

            var at = tokens[position++].Start;

            // Each minus uses one nesting level, so "--L" becomes Negate(Negate(L)) and uses two.
            return Nested(ParseUnary, at) is { } operand
                ? new NegateNode(operand)
                : null;
        }

        /// <summary>Runs one level of nesting, with the depth it
        /// adds kept checked — the only two places that recurse are the
        /// unary sign and a bracketed expression, and between them they
        /// bound every deeper walk the descent makes.</summary>
        private Node? Nested(Func<Node?> parse, int at)
        {
            // With MaxDepth 32, the 33rd nested '(' or minus finds depth at 32 and fails.
            if (depth >= MaxDepth)
            {
                return Fail(
                    $"The formula is nested more than {MaxDepth} levels deep.",
                    at);
            }

            depth++;

            try
            {
                return parse();
            }
            finally
            {
                // The finally block restores depth however parse exits.
                depth--;
            }
        }

        private Node? ParsePrimary()
        {
            // Running out of tokens reports the position just past the end of the text. With "L
            // +", that is offset 3.
            if (position >= tokens.Count)
            {
                return Fail(
                    "The formula ends unexpectedly.",
                    sourceLength);
            }

            var token = tokens[position];

            if (token.Kind is TokenKind.Number)
            {
                position++;

                // AllowDecimalPoint takes no sign, exponent or thousands separator, so "1.2.3" and
                // "." fail here.
                return decimal.TryParse(token.Text,
                           NumberStyles.AllowDecimalPoint,
                           CultureInfo.InvariantCulture,
                           out var value)
                    ? new NumberNode(value)
                    : Fail($"'{token.Text}' is not a valid number.",
                        token.Start);
            }

            if (token.Kind is TokenKind.Identifier)
            {
                position++;

                // The lookup ignores case, so "l", "L" and "Length" all give the Length variable.
                return VariableNames.TryGetValue(token.Text,
                           out var variable)
                    ? new VariableNode(variable)
                    : Fail(
                        $"'{token.Text}' is not a known variable. "
                        + "Use Length, Width, Height or Density.",
                        token.Start);
            }

            if (token.Text is "(")
            {
                position++;

                // The bracketed expression is a full additive parse, one nesting level deeper. A
                // failure inside it has already recorded its error.
                if (Nested(ParseAdditive, token.Start) is not { } node)
                {
                    return null;
                }

                if (!IsSymbol(')'))
                {
                    // A missing ')' is reported at the offset of its opening '('.
                    return Fail("Missing closing parenthesis.", token.Start);
                }

                position++;
                return node;
            }

            // This is reached when a ')' or an operator stands where an operand belongs, as in "L
            // * )" or "*L".
            return Fail($"Unexpected '{token.Text}'.", token.Start);
        }

        /// <summary>
        /// The method only looks at the current token and never consumes it.
        /// </summary>
        private bool IsSymbol(params char[] symbols) =>
            position < tokens.Count
            && tokens[position].Kind is TokenKind.Symbol
            && symbols.Contains(tokens[position].Text[0]);

        private Node? Fail(string message, int at)
        {
            // The ??= keeps the earliest error. Fail calls made later, while null passes back up,
            // do not overwrite it.
            error ??= new ConversionFormulaError(message, at);
            return null;
        }
    }
}
