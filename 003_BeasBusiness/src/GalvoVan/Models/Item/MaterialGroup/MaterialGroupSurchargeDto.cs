/*
 * Public-facing shape of one material-group surcharge row, with the same fields as
 * MaterialGroupSurchargeDB but with no link back to the group object, only the group's code.
 */
namespace BeasBusiness.Models.Item.MaterialGroup;

public class MaterialGroupSurchargeDto
{
    public required string MaterialGroupCode { get; set; }

    public required string SchemaId { get; set; }

    /// <summary>
    /// Together with MaterialGroupCode and SchemaId, this identifies one surcharge row.
    /// </summary>
    public int EntryNumber { get; set; }

    public decimal? FullCostsSurchargePercent { get; set; }

    public decimal? MarginalCostsPercent { get; set; }

    public decimal? FullCostsPercent { get; set; }

    public decimal? MarketCostsPercent { get; set; }

    public decimal? MarginalCostsValue { get; set; }

    public decimal? FullCostsValue { get; set; }

    public string? FullCostsAccount { get; set; }

    public string? MarginalCostsAccount { get; set; }

    public string? AccountF { get; set; }
}
