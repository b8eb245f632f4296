/*
 * Turns a batch calculation record into a domain object in two steps. First, a stored expression
 * projects the database entity into a DTO. Then a plain method copies that DTO into a domain
 * object. Because the projection is an expression tree, a query provider can translate it,
 * including the aggregate over the related runs, instead of loading whole entities. All value
 * conversions happen in the first step: text flags equal to "J" and integer flags equal to 1
 * become booleans, and the purchased reference is trimmed. The second step copies values
 * unchanged, so the domain object gets whatever normalisation the DTO already carries.
 */
namespace BeasBusiness.Mappings.Entities.BatchCalculation
{
    using BeasBusiness.Models.BatchCalculation;
    using System;
    using System.Linq;

    /// <summary>
    /// Holds no per-call state; the expression field is built once as a static read-only value and
    /// can be reused by every query that projects with it. In FromDbToDto, a text flag such as
    /// ManufacturedPart stored as "J" gives true, while "N" or null gives false. An integer flag
    /// such as OneLevel gives true only for 1, so both 0 and 2 give false. PurchasedReference " AB
    /// " becomes "AB", and a null stays null because of the guard before Trim. LastCalculated takes
    /// the latest CalculationDate among the entity's Runs.
    /// </summary>
    internal static class BatchCalculationMapper
    {
        /// <summary>
        /// Mapiranje 'BatchCalculationDB' => 'BatchCalculationDto'
        /// </summary>
        public static readonly System.Linq.Expressions.Expression<Func<BatchCalculationDB, BatchCalculationDto>> FromDbToDto = db => new BatchCalculationDto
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
            LastCalculated = db.Runs.Max(r => r.CalculationDate),
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Mapiranje 'BatchCalculationDto' => 'BatchCalculationDomain'
        /// </summary>
        public static BatchCalculationDomain FromDtoToDomain(BatchCalculationDto dto)
        {
            // Copies every DTO value except Id, ForItemCalculation, LastCalculated and the four
            // created and modified audit fields, which are not set here. A field newly added to
            // the DTO is not carried over unless it is also listed here. Values are assigned
            // without conversion, so strings keep the trimming applied in FromDbToDto and booleans
            // keep the flag results computed there. A null dto throws a NullReferenceException on
            // the first property read.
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
}
