/*
 * Immutable input for a change log entry with a note. Identifier2 and Identifier3 default to a
 * single dot, and every other field must be set when the record is created.
 */
namespace BeasBusiness.Models.ChangeLog;

public sealed record ChangeLogInfoEntry
{
    public required string Type { get; init; }
    public required string Type2 { get; init; }
    public required string Identifier1 { get; init; }
    public string Identifier2 { get; init; } = ".";
    public string Identifier3 { get; init; } = ".";
    public required string Note { get; init; }
    public required string User { get; init; }
    public required string OriginDetail { get; init; }
}
