/*
 * Immutable record of one parsed assignment: Field, SourceType and SourceName must be set when it
 * is created, while the other properties stay null, zero or false unless the creator gives them.
 */
namespace BeasBusiness.Others.Configurator;

/// <summary>
/// One parsed assignment of a CAFT line.
/// </summary>
internal record CaftAssignment
{
    public required string Field { get; init; }

    public required string SourceType { get; init; }

    public required string SourceName { get; init; }

    public string? Label { get; init; }

    public string? ColumnType { get; init; }

    public int ColumnLength { get; init; }

    public bool AlwaysAsk { get; init; }

    public string? Unit { get; init; }

    public string? Choices { get; init; }

    public string? InlineExpression { get; init; }
}
