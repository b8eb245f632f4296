using System.Diagnostics.CodeAnalysis;

namespace BeasBusiness.Others.UnitsOfMeasure;

/// <summary>
/// A unit's conversion formula: an arithmetic expression in one unit
/// that gives the equivalent amount in the current unit of measure.
/// </summary>
internal sealed partial class ConversionFormula
{
    public const int MaxLength = 200;

    private readonly Node root;

    private ConversionFormula(Node root) => this.root = root;

    /// <summary>The formula in canonical form: whitespace dropped,
    /// each variable printed under its canonical name.</summary>
    public string Normalized => Print(root);

    /// <summary>The distinct variables the formula uses, in the order
    /// they first appear.</summary>
    public IReadOnlyList<ConversionVariable> Variables =>
        VariablesIn(root).Distinct().ToList();

    /// <summary>Variable names and their aliases, in any case.</summary>
    private static readonly Dictionary<string, ConversionVariable> VariableNames =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["length"] = ConversionVariable.Length,
            ["l"] = ConversionVariable.Length,

            ["width"] = ConversionVariable.Width,
            ["b"] = ConversionVariable.Width,
            ["id"] = ConversionVariable.Width,

            ["height"] = ConversionVariable.Height,
            ["h"] = ConversionVariable.Height,
            ["od"] = ConversionVariable.Height,
            ["ad"] = ConversionVariable.Height,

            ["density"] = ConversionVariable.Density,
            ["dichte"] = ConversionVariable.Density
        };

    /// <summary>Reads a formula written by a user.</summary>
    /// <param name="text">The text to read. Whitespace is ignored;
    /// empty or null reads as invalid.</param>
    /// <param name="formula">The reading, or null when the text is
    /// invalid.</param>
    /// <param name="error">The problem, or null when the text is
    /// valid.</param>
    public static bool TryParse(
        string? text,
        [NotNullWhen(true)] out ConversionFormula? formula,
        [NotNullWhen(false)] out ConversionFormulaError? error)
    {
        formula = null;

        var source = text ?? string.Empty;

        // The length is checked before tokenizing, so even a formula of pure whitespace over the
        // limit is refused, and its error points at position MaxLength.
        if (source.Length > MaxLength)
        {
            error = new ConversionFormulaError(
                $"The formula must not exceed {MaxLength} characters.",
                MaxLength);
            return false;
        }

        if (!Tokenizer.TryTokenize(source, out var tokens, out error))
        {
            return false;
        }

        // A text of only whitespace tokenizes without error yet yields no tokens; it is reported
        // here as empty rather than as an unexpected end.
        if (tokens.Count == 0)
        {
            error = new ConversionFormulaError(
                "The formula is empty.",
                0);
            return false;
        }

        // The token list passed here is never empty, so a failure at the first primary always
        // finds a token to report.
        var parser = new Parser(tokens, source.Length);

        if (!parser.TryParseFormula(out var root, out error))
        {
            return false;
        }

        formula = new ConversionFormula(root);
        return true;
    }

    /// <summary>Evaluates the formula with the given variable
    /// values.</summary>
    /// <remarks>Runs in decimal.</remarks>
    /// <param name="values">The variable values to work with. Only
    /// the ones the formula names are read.</param>
    /// <returns>The result, or null when it cannot be worked out:
    /// a divide by zero or an overflow.</returns>
    public decimal? Evaluate(ConversionFormulaValues values)
    {
        // Only divide-by-zero and overflow become null; any other exception, such as an unknown
        // node, still propagates.
        try
        {
            return Evaluate(root, values);
        }
        catch (Exception exception)
            when (exception is DivideByZeroException
                             or OverflowException)
        {
            return null;
        }
    }

    /// <summary>Gives the reciprocal of the formula as text:
    /// <c>1 / x</c> reads as <c>x</c>, <c>1</c> reads as itself, and
    /// every other formula is wrapped as <c>1 / (formula)</c>.</summary>
    public string Inverse()
    {
        // Only a literal 1 on the left unwraps: "1/(Length*Width)" inverts to "Length*Width",
        // while "2/Length" falls through and is wrapped whole.
        if (root is BinaryNode { Operator: '/', Left: NumberNode one } division
            && one.Value == 1m)
        {
            return Print(division.Right);
        }

        if (root is NumberNode unity && unity.Value == 1m)
        {
            return Print(root);
        }

        // The printer adds the parentheses, so "Length+1" comes out as "1/(Length+1)" and a bare
        // variable as "1/Length".
        return Print(new BinaryNode('/', One, root));
    }
}
