/*
 * Combines both unit-of-measure rows, their audit stamps and the group lines that use the unit
 * into one object for callers.
 */
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

namespace BeasBusiness.Models.UnitOfMeasure;

public class UnitOfMeasureDto
{
    public required string UomCode { get; set; }
    public required int UomEntry { get; set; }
    public string? UomName { get; set; }
    public string? TextSingular { get; set; }
    public string? TextPlural { get; set; }
    public decimal? Decimals { get; set; }
    public int? MrpRoundingType { get; set; }
    public int? MrpRoundingDecimals { get; set; }
    public int? BomRoundingType { get; set; }
    public int? BomRoundingDecimals { get; set; }
    public string? Locked { get; set; }
    public decimal? Length1 { get; set; }
    public decimal? Width1 { get; set; }
    public decimal? Height1 { get; set; }
    public decimal? Volume { get; set; }
    public decimal? Weight1 { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }

    /// <summary>
    /// Starts as an empty array, so a new instance has an empty Groups list rather than null.
    /// </summary>
    public IEnumerable<UomGroupLineDto> Groups { get; set; } = Array.Empty<UomGroupLineDto>();
}
