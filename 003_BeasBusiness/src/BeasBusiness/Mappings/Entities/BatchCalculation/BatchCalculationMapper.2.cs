/*
 * Converts batch calculation records between three shapes: database rows to DTOs, then DTOs to
 * domain objects. The database-to-DTO step is an expression tree, so a LINQ provider can translate
 * it into a query projection, or it can be compiled and run in memory. Flag columns stored as text
 * or integers become booleans in the DTO. The DTO-to-domain step is a plain field copy that
 * carries the DTO's booleans through unchanged.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BatchCalculation;

namespace BeasBusiness.Mappings.Entities.BatchCalculation;

/// <summary>
/// Holds no state; each member builds a new object from its argument.
/// </summary>
internal static class BatchCalculationMapper
{
    /// <summary>
    /// Kept as an expression tree rather than a compiled delegate so it can go inside IQueryable
    /// projections. That is why PurchasedReference uses an explicit null check and ternary: the
    /// null-conditional operator cannot appear in an expression tree. Text flags become true only
    /// for exactly "J", so "J" maps to true and "N", "j", empty or null map to false. Integer flags
    /// become true only for 1, so 0, 2 or null (if the column is nullable) all map to false.
    /// PurchasedReference is the only string that is trimmed: "  R1 " becomes "R1", and null stays
    /// null. Every other column, including the audit timestamps and users, is copied as is.
    /// </summary>
    public static readonly Expression<Func<BatchCalculationDB, BatchCalculationDto>> FromDbToDto = db => new BatchCalculationDto
    {
        Id = db.Id,
        ShortDescription = db.ShortDescription,
        Type = db.Type,
        Remark = db.Remark,
        ItemCodeFrom = db.ItemCodeFrom,
        ItemCodeTo = db.ItemCodeTo,
        FilterItemUser = db.FilterItemUser,
        ForItemCalculation = db.ForItemCalculation,
        FilterString = db.FilterString,
        FilterIncomingGoods = db.FilterIncomingGoods,
        ItemGroup = db.ItemGroup,
        Group = db.Group,
        ItemProperty = db.ItemProperty,
        Variant = db.Variant,
        EnterCalculationPrice = db.EnterCalculationPrice == "J",
        PriceListName = db.PriceListName,
        PriceListNumber = db.PriceListNumber,
        Reference = db.Reference,
        CalculationPriceReference = db.CalculationPriceReference,
        SchemaId = db.SchemaId,
        MaterialValuation = db.MaterialValuation,
        MaterialValuation2 = db.MaterialValuation2,
        ManufacturedPart = db.ManufacturedPart == "J",
        PurchasedEnterCalculationPrice = db.PurchasedEnterCalculationPrice == "J",
        PurchasedPriceListName = db.PurchasedPriceListName,
        PurchasedPriceListNumber = db.PurchasedPriceListNumber,
        PurchasedReference = db.PurchasedReference != null ? db.PurchasedReference.Trim() : null,
        PurchasedCalculationPriceReference = db.PurchasedCalculationPriceReference,
        PurchasedSchemaId = db.PurchasedSchemaId,
        PurchasedMaterialValuation = db.PurchasedMaterialValuation,
        PurchasedMaterialValuation2 = db.PurchasedMaterialValuation2,
        PurchasedPart = db.PurchasedPart == "J",
        OneLevel = db.OneLevel == 1,
        OneLevelLinked = db.OneLevelLinked == 1,
        IncludeLockedItems = db.IncludeLockedItems == 1,
        AutomaticCalculation = db.AutomaticCalculation == 1,
        InOneTask = db.InOneTask == 1,
        CalculatePerWarehouse = db.CalculatePerWarehouse == 1,
        SpecialPrice = db.SpecialPrice == 1,
        BlanketAgreementPrice = db.BlanketAgreementPrice == 1,
        SaveFull = db.SaveFull == 1,
        WarehouseCodes = db.WarehouseCodes,
        Vri = db.Vri,
        ErrorFlag = db.ErrorFlag,
        StatusInfo = db.StatusInfo,
        VersionId = db.VersionId,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    /// <summary>
    /// Copies the DTO's values field by field into a new domain object, with no conversion or
    /// trimming. A null dto throws NullReferenceException on its first member access.
    /// </summary>
    public static BatchCalculationDomain FromDtoToDomain(BatchCalculationDto dto)
    {
        // Id, ForItemCalculation and the created/modified timestamps and users are not set here.
        // They keep the domain type's defaults, so a round trip from the database through the DTO
        // loses them in the domain object.
        return new BatchCalculationDomain
        {
            ShortDescription = dto.ShortDescription,
            Type = dto.Type,
            Remark = dto.Remark,
            ItemCodeFrom = dto.ItemCodeFrom,
            ItemCodeTo = dto.ItemCodeTo,
            FilterItemUser = dto.FilterItemUser,
            FilterString = dto.FilterString,
            FilterIncomingGoods = dto.FilterIncomingGoods,
            ItemGroup = dto.ItemGroup,
            Group = dto.Group,
            ItemProperty = dto.ItemProperty,
            Variant = dto.Variant,
            EnterCalculationPrice = dto.EnterCalculationPrice,
            PriceListName = dto.PriceListName,
            PriceListNumber = dto.PriceListNumber,
            Reference = dto.Reference,
            CalculationPriceReference = dto.CalculationPriceReference,
            SchemaId = dto.SchemaId,
            MaterialValuation = dto.MaterialValuation,
            MaterialValuation2 = dto.MaterialValuation2,
            ManufacturedPart = dto.ManufacturedPart,
            PurchasedEnterCalculationPrice = dto.PurchasedEnterCalculationPrice,
            PurchasedPriceListName = dto.PurchasedPriceListName,
            PurchasedPriceListNumber = dto.PurchasedPriceListNumber,
            PurchasedReference = dto.PurchasedReference,
            PurchasedCalculationPriceReference = dto.PurchasedCalculationPriceReference,
            PurchasedSchemaId = dto.PurchasedSchemaId,
            PurchasedMaterialValuation = dto.PurchasedMaterialValuation,
            PurchasedMaterialValuation2 = dto.PurchasedMaterialValuation2,
            PurchasedPart = dto.PurchasedPart,
            OneLevel = dto.OneLevel,
            OneLevelLinked = dto.OneLevelLinked,
            IncludeLockedItems = dto.IncludeLockedItems,
            AutomaticCalculation = dto.AutomaticCalculation,
            InOneTask = dto.InOneTask,
            CalculatePerWarehouse = dto.CalculatePerWarehouse,
            SpecialPrice = dto.SpecialPrice,
            BlanketAgreementPrice = dto.BlanketAgreementPrice,
            SaveFull = dto.SaveFull,
            WarehouseCodes = dto.WarehouseCodes,
            Vri = dto.Vri,
            ErrorFlag = dto.ErrorFlag,
            StatusInfo = dto.StatusInfo,
            VersionId = dto.VersionId
        };
    }
}
