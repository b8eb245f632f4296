/*
 * Immutable in-memory form of a company registry row, set only at initialization.
 */
namespace BeasBusiness.Models.SBOCommon;

internal class SBOCompanyDomain
{
    public required string Database { get; init; }
    public string? Company { get; init; }
    public string? Version { get; init; }
    public required string Owner { get; init; }
}
