/*
 * Projects an operation database row into an operation DTO. It is built as an expression tree
 * rather than a compiled delegate, so a LINQ Select can pass it to a query provider for
 * translation, or Compile() can turn it into a delegate for in-memory objects. Most properties
 * copy across unchanged. The code is trimmed, and the descriptions, colors and bitmaps come from
 * the optional resource and operation type entities. The subcontract price-per value drives two
 * flags and is floored at 1.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Operation;

namespace BeasBusiness.Mappings.Entities.Operation;

/// <summary>
/// Holds the mapping in a static readonly field, so callers need no instance and no setup call
/// before using it, and all of them share the one expression.
/// </summary>
internal static class OperationMapper
{
    /// <summary>
    /// Each related entity is checked against null before its members are read, so a missing
    /// resource or operation type gives null in those fields; in a compiled delegate this check is
    /// what prevents a NullReferenceException. A SubcontractPricePer of exactly -1 sets both
    /// SubcontractFromItem and PriceListConsider to 1; any other value gives 0. The copied
    /// SubcontractPricePer is raised to at least 1: -1 becomes 1, 0.5 becomes 1, 1 stays 1 and 100
    /// stays 100. After mapping, the -1 survives only in the two flags.
    /// </summary>
    public static readonly Expression<Func<OperationDB, OperationDto>> FromDbToDto = db => new OperationDto
    {
        Code = db.Code.Trim(),
        MatchCode = db.MatchCode,
        Description = db.Description,
        ResourceId = db.ResourceId,
        ResourceDescription = db.Resource != null ? db.Resource.Description : null,
        MachiningType = db.MachiningType,
        OperationType = db.OperationType,
        OperationTypeColorId = db.OperationTypeEntity != null ? db.OperationTypeEntity.ColorId : null,
        OperationTypeBitmapId = db.OperationTypeEntity != null ? db.OperationTypeEntity.BitmapId : null,
        OperationTypeDescription = db.OperationTypeEntity != null ? db.OperationTypeEntity.Description : null,
        ResourceColorId = db.Resource != null ? db.Resource.ColorId : null,
        ResourceBitmapId = db.Resource != null ? db.Resource.BitmapId : null,
        SetupTime = db.SetupTime,
        ProductionTime = db.ProductionTime,
        PostProductionTime = db.PostProductionTime,
        SingleTime = db.SingleTime,
        SetupTime2 = db.SetupTime2,
        Utilization = db.Utilization,
        Quantity = db.Quantity,
        QuantityPer = db.QuantityPer,
        QuantityTimeUnit = db.QuantityTimeUnit,
        NumberOfLotSizes = db.NumberOfLotSizes,
        PartialLotSize = db.PartialLotSize,
        OverlapLimit = db.OverlapLimit,
        ProcessingTypeId = db.ProcessingTypeId,
        WageGroup = db.WageGroup,
        TimeRecordingType = db.TimeRecordingType,
        TimeRecordingDate = db.TimeRecordingDate,
        TimeType = db.TimeType,
        DataCollection = db.DataCollection,
        ScrapFactor = db.ScrapFactor,
        QuantityScrap = db.QuantityScrap,
        MultiMachineOccupation = db.MultiMachineOccupation,
        MultiMachineOccupationCount = db.MultiMachineOccupationCount,
        MultiMachineRequirement = db.MultiMachineRequirement,
        Subcontract = db.Subcontract,
        SubcontractFromItem = db.SubcontractPricePer == -1m ? 1 : 0,
        PriceListConsider = db.SubcontractPricePer == -1m ? 1 : 0,
        SubcontractItemCode = db.SubcontractItemCode,
        SubcontractPrice = db.SubcontractPrice,
        SubcontractPricePer = db.SubcontractPricePer > 1m ? db.SubcontractPricePer : 1m,
        SubcontractMinPrice = db.SubcontractMinPrice,
        SubcontractTransportPrice = db.SubcontractTransportPrice,
        SubcontractTransportPriceType = db.SubcontractTransportPriceType,
        SubcontractCurrency = db.SubcontractCurrency,
        CardCode = db.CardCode,
        TimeTypeId = db.TimeTypeId,
        ProductionTimeTypeId = db.ProductionTimeTypeId,
        SetupTimeTypeId = db.SetupTimeTypeId,
        ProductionTimeTypeId2 = db.ProductionTimeTypeId2,
        PostProductionTimeTypeId = db.PostProductionTimeTypeId,
        QcId = db.QcId,
        ActiveFormula = db.ActiveFormula,
        Formula = db.Formula,
        Milestone = db.Milestone,
        PreCalcInvisible = db.PreCalcInvisible,
        WorkOrderInvisible = db.WorkOrderInvisible,
        WorkOrderLock = db.WorkOrderLock,
        MinQuantityLock = db.MinQuantityLock,
        PostCalcInvisible = db.PostCalcInvisible,
        Cancel = db.Cancel,
        RawMaterialUnitId = db.RawMaterialUnitId,
        RawMaterialFactor = db.RawMaterialFactor,
        Flags = db.Flags,
        CaftInfo = db.CaftInfo,
        Image1 = db.Image1,
        Image2 = db.Image2,
        Image3 = db.Image3,
        Scripts = db.Scripts,
        Instructions = db.Instructions,
        PurchaseOrderWarehouse = db.PurchaseOrderWarehouse,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        UDF5 = db.UDF5,
        UDF6 = db.UDF6,
        UDF7 = db.UDF7,
        UDF8 = db.UDF8,
        UDF9 = db.UDF9,
        UDF10 = db.UDF10,
        UDF11 = db.UDF11,
        UDF12 = db.UDF12,
        UDF13 = db.UDF13,
        UDF14 = db.UDF14,
        UDF15 = db.UDF15,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };
}
