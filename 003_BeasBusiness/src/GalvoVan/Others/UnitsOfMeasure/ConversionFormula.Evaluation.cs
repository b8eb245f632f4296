/*
 * Walks the parsed node tree recursively to list its variables and to compute its value in
 * decimal. VariablesIn gathers variable references left to right, keeping repeats. Evaluate works
 * out both operands of a binary node, left first, before Apply combines them. Exceptions raised by
 * the arithmetic pass up to the caller.
 */
namespace BeasBusiness.Others.UnitsOfMeasure;

internal sealed partial class ConversionFormula
{
    // MARK: - Inspection

    /// <summary>Every variable the node names, in the order it
    /// names them.</summary>
    private static IEnumerable<ConversionVariable> VariablesIn(Node node) => node switch
    {
        VariableNode variable => [variable.Variable],
        NegateNode negate => VariablesIn(negate.Operand),
        BinaryNode binary => VariablesIn(binary.Left)
                             .Concat(VariablesIn(binary.Right)),
        _ => []
    };

    /// <summary>
    /// Example: for (L - 2) * 3 with Length 5, the left subtree gives 5 - 2 = 3, and Apply then
    /// gives 3 * 3 = 9.
    /// </summary>
    private static decimal Evaluate(Node node, ConversionFormulaValues values) =>
        node switch
        {
            NumberNode number => number.Value,
            VariableNode variable => values.ValueOf(variable.Variable),
            NegateNode negate => -Evaluate(negate.Operand, values),
            BinaryNode { Operator: char operation, Left: Node left, Right: Node right }
                => Apply(operation,
                       Evaluate(left, values),
                       Evaluate(right, values)),
            _ => throw new InvalidOperationException(
                $"Unknown formula node {node.GetType().Name}.")
        };

    /// <summary>
    /// Decimal +, - and * throw OverflowException when the result is out of range, whatever the
    /// checked context. The public Evaluate turns that and a divide by zero into null.
    /// </summary>
    private static decimal Apply(char op, decimal left, decimal right) => op switch
    {
        '+' => left + right,
        '-' => left - right,
        '*' => left * right,
        // Decimal division throws DivideByZeroException on a zero divisor.
        '/' => left / right,
        _ => throw new InvalidOperationException($"Unknown operator '{op}'.")
    };
}
