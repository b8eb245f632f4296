/*
 * Projects an operation database record into an operation catalog DTO. The projection is an
 * expression tree rather than a compiled delegate, so it can be passed to a LINQ Select over an
 * IQueryable and translated by the query provider, or compiled and run in memory. Most fields are
 * copied as they are. The code is trimmed. Values from the Resource and OperationTypeEntity
 * navigations are read only when that navigation is not null, and otherwise come out as null.
 * Three subcontract fields are derived from SubcontractPricePer rather than copied.
 */
using BeasBusiness.Models.OperationCatalog;
using BeasBusiness.Models.Operation;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.OperationCatalog;

/// <summary>
/// The single static field holds the whole mapping, so callers need no instance and the same
/// expression object is reused on every query. A SubcontractPricePer of -1 acts as a marker: it
/// sets both SubcontractFromItem and PriceListConsider to 1, and any other value sets both to 0.
/// The DTO's SubcontractPricePer is held to at least 1. For example, -1 becomes 1, 0 becomes 1, and
/// 5 stays 5. This means the marker itself is never passed on, and the per-quantity divisor is
/// never zero or negative.
/// </summary>
static class OperationCatalogMapper
{
    /// <summary>
    /// Expression to map OperationDB to OperationCatalogDto
    /// </summary>
    public static readonly Expression<Func<OperationDB, OperationCatalogDto>> FromDbToDto = db => new()
    {
        Code = db.Code.Trim(),
        MatchCode = db.MatchCode,
        Description = db.Description,
        ResourceId = db.ResourceId,
        ResourceDescription = db.Resource != null ? db.Resource.Description : null,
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
        SubcontractFromItem = db.SubcontractPricePer == -1 ? 1 : 0,
        PriceListConsider = db.SubcontractPricePer == -1 ? 1 : 0,
        SubcontractItemCode = db.SubcontractItemCode,
        SubcontractPrice = db.SubcontractPrice,
        SubcontractPricePer = db.SubcontractPricePer > 1 ? db.SubcontractPricePer : 1,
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
