/*
 * Carries one unit of measure out of the service, including its dimensions, audit stamps and the
 * group lines it appears in.
 */
namespace BeasBusiness.Models.UnitOfMeasure
{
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
    /// Groups starts as an empty sequence, so a unit with no group lines serializes an empty list
    /// rather than null; each line carries its own UgpEntry to identify the group.
    /// </summary>
    public IEnumerable<UomGroup.UomGroupLine.UomGroupLineDto> Groups { get; set; } = [];
  }
}
