/*
 * Public-facing shape of a material group, with the entity's scalar fields plus its surcharges as
 * MaterialGroupSurchargeDto items.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.MaterialGroup;

public class MaterialGroupDto
{
    public required string Code { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Range accepts 0 through 100 inclusive, so 120 or -5 fail validation, while null passes
    /// because no value was given.
    /// </summary>
    [Range(0, 100)]
    public decimal? FullCostsSurchargePercent { get; set; }

    [Range(0, 100)]
    public decimal? MarginalCostsSurchargePercent { get; set; }

    public string? FullCostsAccount { get; set; }

    public string? MarginalCostsAccount { get; set; }

    public string? AccountF { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public string? UDF4 { get; set; }

    public string? BitmapId { get; set; }

    public int? ColorId { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }

    /// <summary>
    /// Starts as an empty sequence, so a group without surcharges yields an empty list rather than
    /// null.
    /// </summary>
    public IEnumerable<MaterialGroupSurchargeDto> Surcharges { get; set; } = [];
}
