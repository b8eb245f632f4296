/*
 * Converts operation records between the database entity, the DTO and a small domain object.
 * Reading uses an expression tree, so a LINQ provider can translate the projection or it can be
 * compiled. Writing copies DTO values onto an existing entity rather than building a new one. Two
 * encodings are shared by both directions: a positional string of '0'/'1' switches in Flags and a
 * -1 marker in SubcontractPricePer meaning the price comes from the item. On write, DTO values are
 * compared with the stored encoding, so settings the caller left unchanged or null keep their
 * stored form.
 */
using BeasBusiness.Models.Operation;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Operation
{
    internal static class OperationMapper
    {
        /// <summary>
        /// Marker stored in SubcontractPricePer in place of a real quantity; the read projection
        /// compares against the same -1 literal, so both must change together.
        /// </summary>
        private const decimal SubcontractPriceFromItem = -1m;

        /// <summary>
        /// SubcontractPricePer of -1 is reported as both SubcontractFromItem and PriceListConsider
        /// being 1, and the per-quantity itself is then shown as 1; any value of 1 or less is also
        /// shown as 1. The six flag fields read Flags positions 0 to 5, and a missing position
        /// counts as '0'. ResourceOptimization is inverted: '1' at position 5 gives 0, while '0' or
        /// a short string gives 1. Code is trimmed here but never written back by ApplyDtoToDb.
        /// </summary>
        public static readonly Expression<Func<OperationDB, OperationDto>> FromDbToDto = db => new OperationDto
        {
            Code = db.Code.Trim(), // trim whitespace from db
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
            PreCalcInvisible = db.Flags != null && db.Flags.Length >= 1 && db.Flags.Substring(0, 1) == "1" ? 1 : 0,
            WorkOrderInvisible = db.Flags != null && db.Flags.Length >= 2 && db.Flags.Substring(1, 1) == "1" ? 1 : 0,
            WorkOrderLock = db.Flags != null && db.Flags.Length >= 3 && db.Flags.Substring(2, 1) == "1" ? 1 : 0,
            MinQuantityLock = db.Flags != null && db.Flags.Length >= 4 && db.Flags.Substring(3, 1) == "1" ? 1 : 0,
            PostCalcInvisible = db.Flags != null && db.Flags.Length >= 5 && db.Flags.Substring(4, 1) == "1" ? 1 : 0,
            ResourceOptimization = db.Flags != null && db.Flags.Length >= 6 && db.Flags.Substring(5, 1) == "1" ? 0 : 1,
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

        /// <summary>
        /// Carries only the code, lot count, overlap limit and multi-machine occupation; every
        /// other DTO field is dropped.
        /// </summary>
        public static OperationDomain FromDtoToDomain(OperationDto dto)
        {
            return new OperationDomain
            {
                Code = dto.Code,
                NumberOfLotSizes = dto.NumberOfLotSizes,
                OverlapLimit = dto.OverlapLimit,
                MultiMachineOccupation = dto.MultiMachineOccupation,
            };
        }

        /// <summary>
        /// Mutates the tracked entity in place. Code, the created and modified audit fields and the
        /// raw Flags string are not copied directly, so callers must set those elsewhere if needed.
        /// </summary>
        public static void ApplyDtoToDb(OperationDto dto, OperationDB db)
        {
            db.MatchCode = dto.MatchCode;
            db.Description = dto.Description;
            db.ResourceId = dto.ResourceId;
            db.MachiningType = dto.MachiningType;
            db.OperationType = dto.OperationType;

            db.SetupTime = dto.SetupTime;
            db.ProductionTime = dto.ProductionTime;
            db.PostProductionTime = dto.PostProductionTime;
            db.SingleTime = dto.SingleTime;
            db.SetupTime2 = dto.SetupTime2;
            db.Utilization = dto.Utilization;

            db.Quantity = dto.Quantity;
            db.QuantityPer = dto.QuantityPer;
            db.QuantityTimeUnit = dto.QuantityTimeUnit;
            db.NumberOfLotSizes = dto.NumberOfLotSizes;
            db.PartialLotSize = dto.PartialLotSize;
            db.OverlapLimit = dto.OverlapLimit;
            db.ProcessingTypeId = dto.ProcessingTypeId;
            db.WageGroup = dto.WageGroup;

            db.TimeRecordingType = dto.TimeRecordingType;
            db.TimeRecordingDate = dto.TimeRecordingDate;
            db.TimeType = dto.TimeType;
            db.DataCollection = dto.DataCollection;
            db.ScrapFactor = dto.ScrapFactor;
            db.QuantityScrap = dto.QuantityScrap;

            db.MultiMachineOccupation = dto.MultiMachineOccupation;
            db.MultiMachineOccupationCount = dto.MultiMachineOccupationCount;
            db.MultiMachineRequirement = dto.MultiMachineRequirement;

            db.Subcontract = dto.Subcontract;
            db.SubcontractItemCode = dto.SubcontractItemCode;
            db.SubcontractPrice = dto.SubcontractPrice;
            // Keeps or sets the -1 marker when PriceFromItem decides the price comes from the
            // item; only otherwise is the DTO's per-quantity stored. Because the read side shows 1
            // for a marked row, an unchanged DTO keeps -1 instead of storing that 1.
            db.SubcontractPricePer = PriceFromItem(dto, (db.SubcontractPricePer == SubcontractPriceFromItem)) ? SubcontractPriceFromItem : dto.SubcontractPricePer;
            db.SubcontractMinPrice = dto.SubcontractMinPrice;
            db.SubcontractTransportPrice = dto.SubcontractTransportPrice;
            db.SubcontractTransportPriceType = dto.SubcontractTransportPriceType;
            db.SubcontractCurrency = dto.SubcontractCurrency;

            db.CardCode = dto.CardCode;

            db.TimeTypeId = dto.TimeTypeId;
            db.ProductionTimeTypeId = dto.ProductionTimeTypeId;
            db.SetupTimeTypeId = dto.SetupTimeTypeId;
            db.ProductionTimeTypeId2 = dto.ProductionTimeTypeId2;
            db.PostProductionTimeTypeId = dto.PostProductionTimeTypeId;

            db.QcId = dto.QcId;
            db.ActiveFormula = dto.ActiveFormula;
            db.Formula = dto.Formula;
            db.Milestone = dto.Milestone;

            db.Cancel = dto.Cancel;

            db.RawMaterialUnitId = dto.RawMaterialUnitId;
            db.RawMaterialFactor = dto.RawMaterialFactor;

            // The entity's current Flags is the baseline for change detection; the DTO's raw Flags
            // is used only when the entity has none.
            db.Flags = EncodeFlags(dto, db.Flags ?? dto.Flags);

            db.CaftInfo = dto.CaftInfo;

            db.Image1 = dto.Image1;
            db.Image2 = dto.Image2;
            db.Image3 = dto.Image3;

            db.Scripts = dto.Scripts;
            db.Instructions = dto.Instructions;
            db.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;

            db.UDF1 = dto.UDF1;
            db.UDF2 = dto.UDF2;
            db.UDF3 = dto.UDF3;
            db.UDF4 = dto.UDF4;
            db.UDF5 = dto.UDF5;
            db.UDF6 = dto.UDF6;
            db.UDF7 = dto.UDF7;
            db.UDF8 = dto.UDF8;
            db.UDF9 = dto.UDF9;
            db.UDF10 = dto.UDF10;
            db.UDF11 = dto.UDF11;
            db.UDF12 = dto.UDF12;
            db.UDF13 = dto.UDF13;
            db.UDF14 = dto.UDF14;
            db.UDF15 = dto.UDF15;
        }

        /// <summary>
        /// Returns at least six characters: positions 0 to 5 are rebuilt from the DTO and any
        /// longer tail of the stored string is appended unchanged.
        /// </summary>
        private static string EncodeFlags(OperationDto dto, string stored)
        {
            // A null baseline behaves like an empty string, so every position starts from its
            // default.
            stored ??= string.Empty;

            // Order must match the positions read in FromDbToDto. Example: stored "10",
            // WorkOrderInvisible 1, ResourceOptimization 0, others null gives "110001".
            char[] desiredEncoded =
            [
                SwitchChar(stored, 0, dto.PreCalcInvisible),
                SwitchChar(stored, 1, dto.WorkOrderInvisible),
                SwitchChar(stored, 2, dto.WorkOrderLock),
                SwitchChar(stored, 3, dto.MinQuantityLock),
                SwitchChar(stored, 4, dto.PostCalcInvisible),
                SwitchChar(stored, 5, dto.ResourceOptimization, true)
            ];

            // Characters after the sixth are kept, so positions this mapper does not manage
            // survive a write.
            return new string(desiredEncoded) + (stored.Length > desiredEncoded.Length ? stored.Substring(desiredEncoded.Length) : string.Empty);
        }

        /// <summary>
        /// Decides the item-price marker. A DTO value is only used when it differs from the stored
        /// state, so a caller who changes just one of the two mirrored fields still gets its
        /// change. Example: stored true, PriceListConsider 1 and SubcontractFromItem 0 returns
        /// false.
        /// </summary>
        private static bool PriceFromItem(OperationDto dto, bool stored)
        {
            // Null means the caller did not send the field; any value other than 1 counts as
            // false.
            bool? isPriceListFromItem = dto.PriceListConsider == null ? null : dto.PriceListConsider == 1;
            bool? isSubcontractFromItem = dto.SubcontractFromItem == null ? null : dto.SubcontractFromItem == 1;

            // PriceListConsider is checked first, so if both fields differ from the stored state
            // it decides the result.
            if (isPriceListFromItem.HasValue && isPriceListFromItem.Value != stored)
                return isPriceListFromItem.Value;

            // Reached when PriceListConsider is null or matches the stored state.
            if (isSubcontractFromItem.HasValue && isSubcontractFromItem.Value != stored)
                return isSubcontractFromItem.Value;

            // Neither field asks for a change, so the stored state stays.
            return stored;
        }

        /// <summary>
        /// Produces one Flags character from a nullable DTO value; inverted treats '1' as off and
        /// anything else as on.
        /// </summary>
        private static char SwitchChar(string stored, int index, int? value, bool inverted = false)
        {
            // Positions past the end of the string count as '0' before any inversion.
            char storedChar = index < stored.Length ? stored[index] : '0';
            // Without inversion this is storedChar == '1'; with inversion it is storedChar != '1',
            // so a missing position 5 reads as on.
            bool storedBool = !((storedChar == '1') == inverted);
            // A null DTO value adopts the stored state, which leaves the character untouched
            // below.
            bool val = value == null ? storedBool : value == 1;

            // When the state does not change the original character is kept, even one other than
            // '0' or '1'; otherwise it writes '1' or '0', swapped when inverted.
            return val == storedBool ? storedChar : (val == inverted ? '0' : '1');
        }
    }
}
