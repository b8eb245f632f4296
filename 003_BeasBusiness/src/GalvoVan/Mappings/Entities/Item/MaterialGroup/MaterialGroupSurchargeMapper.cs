/*
 * Holds one projection that turns a material group surcharge database row into its DTO, trimming
 * the two string keys and copying the other fields unchanged.
 */
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.MaterialGroup;

/// <summary>
/// Konverter MaterialGroupSurchargeDB -&gt; MaterialGroupSurchargeDto.
/// </summary>
internal static class MaterialGroupSurchargeMapper
{
    /// <summary>
    /// Kept as an expression tree so a LINQ query provider can translate it inside Select, or
    /// Compile() can run it in memory; Trim strips surrounding whitespace, so "AB  " becomes "AB".
    /// </summary>
    public static readonly Expression<Func<Models.Item.MaterialGroup.MaterialGroupSurchargeDB, Models.Item.MaterialGroup.MaterialGroupSurchargeDto>>
        FromDBToDTO = db => new Models.Item.MaterialGroup.MaterialGroupSurchargeDto
        {
            MaterialGroupCode = db.MaterialGroupCode.Trim(),
            SchemaId = db.SchemaId.Trim(),
            EntryNumber = db.EntryNumber,
            FullCostsSurchargePercent = db.FullCostsSurchargePercent,
            MarginalCostsPercent = db.MarginalCostsPercent,
            FullCostsPercent = db.FullCostsPercent,
            MarketCostsPercent = db.MarketCostsPercent,
            MarginalCostsValue = db.MarginalCostsValue,
            FullCostsValue = db.FullCostsValue,
            FullCostsAccount = db.FullCostsAccount,
            MarginalCostsAccount = db.MarginalCostsAccount,
            AccountF = db.AccountF,
        };
}
