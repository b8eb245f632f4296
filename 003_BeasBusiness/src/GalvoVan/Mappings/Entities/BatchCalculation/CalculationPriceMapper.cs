/*
 * Maps a calculation price database row onto its transfer object, field by field, as one reusable
 * expression tree. Because the mapping is data rather than compiled code, a LINQ query provider
 * can translate it into a projection, or callers can compile it to convert objects already in
 * memory. Nearly every member is copied unchanged; only the two values that come from the related
 * header need checks.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Mappings.Entities.BatchCalculation;

/// <summary>
/// Holds no state beyond the single projection, which is created once when the class is first used
/// and shared by every caller.
/// </summary>
internal static class CalculationPriceMapper
{
    /// <summary>
    /// The header checks are written as explicit conditionals because C# does not allow the
    /// null-propagating operator inside an expression tree lambda. BatchCalculationId takes the
    /// header's own Id and becomes null when there is no header, so the target property must be
    /// nullable. OneLevel is true only when both the header and its batch calculation exist and the
    /// stored flag equals exactly 1; a missing header, a missing batch calculation, or a stored 0
    /// or 2 all give false.
    /// </summary>
    public static readonly Expression<Func<CalculationPriceDB, CalculationPriceDto>> FromDbToDto =
        db => new CalculationPriceDto
        {
            Nr = db.Nr,
            HeaderId = db.HeaderId,
            CalculationDate = db.CalculationDate,
            SchemaId = db.SchemaId,
            ItemCode = db.ItemCode,
            WarehouseCode = db.WarehouseCode,
            ItemName = db.ItemName,
            ShortDescription = db.ShortDescription,
            Vri = db.Vri,
            VersionId = db.VersionId,
            BomItemCode = db.BomItemCode,
            RoutingId = db.RoutingId,
            Type = db.Type,
            Description = db.Description,
            PriceList = db.PriceList
,
            MaterialMarginalCost = db.MaterialMarginalCost,
            MaterialFullCost = db.MaterialFullCost,
            LabourMarginalCost = db.LabourMarginalCost,
            LabourFullCost = db.LabourFullCost,
            ProductionMarginalCost = db.ProductionMarginalCost,
            ProductionFullCost = db.ProductionFullCost,
            CostOfSalesMarginalCost = db.CostOfSalesMarginalCost,
            CostOfSalesFullCost = db.CostOfSalesFullCost,
            NetPriceMarginalCost = db.NetPriceMarginalCost,
            NetPriceFullCost = db.NetPriceFullCost,
            GrossPriceMarginalCost = db.GrossPriceMarginalCost,
            GrossPriceFullCost = db.GrossPriceFullCost,
            MaterialSurchargeMarginalCost = db.MaterialSurchargeMarginalCost,
            MaterialSurchargeFullCost = db.MaterialSurchargeFullCost,
            ProductionSurchargeMarginalCost = db.ProductionSurchargeMarginalCost,
            ProductionSurchargeFullCost = db.ProductionSurchargeFullCost,
            Value1MarginalCost = db.Value1MarginalCost,
            Value1FullCost = db.Value1FullCost,
            Value2MarginalCost = db.Value2MarginalCost,
            Value2FullCost = db.Value2FullCost,
            Value3MarginalCost = db.Value3MarginalCost,
            Value3FullCost = db.Value3FullCost,
            Value4MarginalCost = db.Value4MarginalCost,
            Value4FullCost = db.Value4FullCost,
            Value5MarginalCost = db.Value5MarginalCost,
            Value5FullCost = db.Value5FullCost,
            Value6MarginalCost = db.Value6MarginalCost,
            Value6FullCost = db.Value6FullCost,
            Value7MarginalCost = db.Value7MarginalCost,
            Value7FullCost = db.Value7FullCost,
            Value8MarginalCost = db.Value8MarginalCost,
            Value8FullCost = db.Value8FullCost,
            Value9MarginalCost = db.Value9MarginalCost,
            Value9FullCost = db.Value9FullCost,
            Value10MarginalCost = db.Value10MarginalCost,
            Value10FullCost = db.Value10FullCost,
            Version = db.Version,
            CalculationNumberId = db.CalculationNumberId,
            BatchCalculationId =
                db.Header != null ? db.Header.Id :
                null,
            OneLevel =
                db.Header != null &&
                db.Header.BatchCalculation != null &&
                db.Header.BatchCalculation.OneLevel == 1,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
