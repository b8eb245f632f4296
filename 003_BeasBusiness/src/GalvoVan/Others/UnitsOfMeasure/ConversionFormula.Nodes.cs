using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace BeasBusiness.Others.UnitsOfMeasure;

internal sealed partial class ConversionFormula
{
    /// <summary>
    /// A node of the arithmetic tree a formula is parsed into.
    /// </summary>
    private abstract record Node;

    /// <summary>A literal number.</summary>
    private sealed record NumberNode(decimal Value) : Node;

    /// <summary>A reference to one unit variable.</summary>
    private sealed record VariableNode(ConversionVariable Variable) : Node;

    /// <summary>A unary minus.</summary>
    private sealed record NegateNode(Node Operand) : Node;

    /// <summary>One of the four operators applied to two operands.</summary>
    private sealed record BinaryNode(char Operator, Node Left, Node Right) : Node;

    private static readonly NumberNode One = new(1m);

    private static string Print(Node node) => node switch
    {
        NumberNode number => FormatNumber(number.Value),
        VariableNode variable => variable.Variable.ToString(),
        NegateNode negate => "-" + PrintOperand(negate.Operand,
            UnaryPrecedence,
            wrapEqual: false),
        BinaryNode { Operator: char operation, Left: Node left, Right: Node right } =>
            PrintOperand(left, PrecedenceOf(node), false)
            + operation
            + PrintOperand(right,
                PrecedenceOf(node),
                wrapEqual: operation is '-' or '/'),
        _ => throw new InvalidOperationException(
            $"Unknown formula node {node.GetType().Name}.")
    };

    /// <summary>Parenthesises a child whose own operator binds
    /// looser than its parent's, so the printed formula is the one
    /// the tree stands for. On the right side of a subtraction or
    /// division a child of equal precedence is wrapped too: those
    /// operators are not associative.</summary>
    private static string PrintOperand(Node operand,
        int parentPrecedence,
        bool wrapEqual)
    {
        var precedence = PrecedenceOf(operand);
        // On the left side an equal precedence needs no brackets, because both parser levels
        // associate left: "A-B-C" prints unchanged, while A-(B-C) keeps its brackets.
        var needsParentheses = precedence < parentPrecedence
                               || (wrapEqual && precedence == parentPrecedence);
        var text = Print(operand);
        return needsParentheses ? "(" + text + ")" : text;
    }

    private const int AdditivePrecedence = 1;
    private const int MultiplicativePrecedence = 2;
    private const int UnaryPrecedence = 3;
    private const int AtomPrecedence = 4;

    /// <summary>
    /// Variables and numbers rank highest, so they are never wrapped; a negative literal does not
    /// occur because the parser makes it a NegateNode over a number.
    /// </summary>
    private static int PrecedenceOf(Node node) => node switch
    {
        BinaryNode { Operator: '+' or '-' } => AdditivePrecedence,
        BinaryNode => MultiplicativePrecedence,
        NegateNode => UnaryPrecedence,
        _ => AtomPrecedence
    };

    private static string FormatNumber(decimal value) =>
        // Up to 28 decimal places, the full scale of a decimal.
        value.ToString("0.############################", CultureInfo.InvariantCulture);
}
