/*
 * Converts operation rows read from the database into DTOs, then derives three extra fields from
 * the stored active-formula text. FromDbToDto is an expression tree, so it can be composed into a
 * LINQ query projection. It copies the columns, turns missing setup and process times into 0,
 * trims a few strings and unpacks the Flags text into booleans. Enrich is a separate step run on a
 * finished DTO: it parses ActiveFormula into a type code and up to two decimals and writes them
 * back onto the same object.
 */
using BeasBusiness.Models.Item.ItemOperation;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemOperation
{
    static class ItemOperationMapper
    {

        /// <summary>
        /// Flags is read one character at a time. Positions 0 to 4 give five flags that are true
        /// only when that character is "1", and a null Flags makes them false. ResourceOptimization
        /// works the other way round: it is true unless Flags has at least six characters and the
        /// sixth is "1". For example, Flags "10100" sets InvisibleInPrecalculation and LoginBlock,
        /// leaves the other three false, and makes ResourceOptimization true. TimeUnitSuffix is "h"
        /// only when FactorPerProductionUoM equals 1 and "min" for any other value. ClockMandatory
        /// is true only when BdeFlag is exactly "J".
        /// </summary>
        public static readonly Expression<Func<ItemOperationDB, ItemOperationDto>> FromDbToDto
       = db => new ItemOperationDto
       {
           ItemCode = db.ItemCode,
           PositionId = db.PositionId,
           PositionText = db.PositionText,
           OperationCode = db.OperationCode,
           OperationDescription = db.OperationDescription,
           OperationType = db.OperationType,
           ResourceCode = db.ResourceCode,
           SetupTime = db.SetupTime ?? 0,
           ProcessTime = db.ProcessTime ?? 0,
           DateFrom = db.DateFrom,
           DateTo = db.DateTo,
           IVersionFrom = db.IVersionFrom,
           IVersionTo = db.IVersionTo,
           IVersionRange = db.IVersionRange,
           ScrapPercent = db.ScrapPercent,
           ScrapFixedQty = db.ScrapFixedQty,
           FactorPerProductionUoM = db.FactorPerProductionUoM,
           TimeUnitSuffix = db.FactorPerProductionUoM == 1 ? "h" : "min",
           ConfirmInUnits = db.ConfirmInUnits,
           SlaveOpBelongsToMaster = db.SlaveOpBelongsToMaster,
           InvisibleInPrecalculation = db.Flags != null && db.Flags.Substring(0, 1) == "1" ? true : false,
           ValueOnlyInPrecalculation = db.Flags != null && db.Flags.Substring(1, 1) == "1" ? true : false,
           LoginBlock = db.Flags != null && db.Flags.Substring(2, 1) == "1" ? true : false,
           BlockClosingWithLessQty = db.Flags != null && db.Flags.Substring(3, 1) == "1" ? true : false,
           InvisibleInPostCalculation = db.Flags != null && db.Flags.Substring(4, 1) == "1" ? true : false,
           ResourceOptimization = db.Flags == null || db.Flags.Length < 6 || db.Flags.Substring(5, 1) != "1" ? true : false,
           ShortVariantDef = db.ShortVariantDef,
           Image1 = db.Image1,
           Image2 = db.Image2,
           Image3 = db.Image3,
           BitmapName = db.BitmapName,
           ColorId = db.ColorId,
           NonSynchronized = db.NonSynchronized,
           CostCenterId = db.CostCenterId,
           TimeRecordingFlag = db.TimeRecordingFlag,
           TimeRecordingDate = db.TimeRecordingDate,
           SetupTime2 = db.SetupTime2,
           AuxiliaryTime = db.AuxiliaryTime,
           PostProcessTime = db.PostProcessTime,
           Yield = db.Yield,
           Quantity = db.Quantity,
           OverlapLimit = db.OverlapLimit,
           LotSize = db.LotSize,
           PartialLotSize = db.PartialLotSize,
           WageGroup = db.WageGroup,
           ProcessingType = db.ProcessingType != null ? db.ProcessingType.Trim() : null,
           ProcessingTypeId = db.ProcessingTypeId,
           MultiMachineOperator = db.MultiMachineOperator,
           MultiMachineAllocation = db.MultiMachineAllocation != null ? db.MultiMachineAllocation.Trim() : null,
           MultiMachineAllocationQty = db.MultiMachineAllocationQty,
           TimeType = db.TimeType != null ? db.TimeType.Trim() : null,
           QuantityPerTime = db.QuantityPerTime,
           ClockMandatory = db.BdeFlag == "J" ? true : false,

           ActiveFormula = db.ActiveFormula,
           Formula = db.Formula,
           CaftInfo = db.CaftInfo,
           QualityControlId = db.QualityControlId,

           VendorCode = db.VendorCode,
           ConfirmFactor = db.ConfirmFactor,
           SubcontractItemCode = db.SubcontractItemCode,
           SubcontractFlag = db.SubcontractFlag,
           SubcontractPrice = db.SubcontractPrice,
           SubcontractPricePer = db.SubcontractPricePer,
           SubcontractMinPrice = db.SubcontractMinPrice,
           SubcontractTransportPrice = db.SubcontractTransportPrice,
           SubcontractTransportPriceType = db.SubcontractTransportPriceType,
           SubcontractCurrency = db.SubcontractCurrency,
           TimeTypeId = db.TimeTypeId,
           Milestone = db.Milestone,
           SetupTimeTypeId = db.SetupTimeTypeId,
           AuxiliaryTimeTypeId = db.AuxiliaryTimeTypeId,
           PostProcessTimeTypeId = db.PostProcessTimeTypeId,
           PersonnelTimeTypeId = db.PersonnelTimeTypeId,
           Scripts = db.Scripts,
           BeasVersion = db.BeasVersion,
           SortId = db.SortId,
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
        /// Changes and returns the same instance it is given, so a caller can run it on each DTO
        /// after projecting with FromDbToDto; it reads only ActiveFormula.
        /// </summary>
        public static ItemOperationDto Enrich(ItemOperationDto dto)
        {
            // The parser assigns all three outputs on every path, so any earlier values in the
            // three target fields are always replaced, with null where the formula carries no
            // number.
            ParseActiveFormula(
                dto.ActiveFormula,
                out var type,
                out var v1,
                out var v2);
            dto.ActiveFormulaType = type;
            dto.ActiveFormulaValue1 = v1;
            dto.ActiveFormulaValue2 = v2;

            return dto;
        }

        /// <summary>
        /// Tests the whole string or its prefix in a fixed order and returns at the first match;
        /// anything unmatched falls through to type "J" with both values null. Numbers are read
        /// with decimal.TryParse under the current culture, so a malformed number gives null
        /// instead of throwing.
        /// </summary>
        private static void ParseActiveFormula(
       string formula,
       out string type,
       out decimal? v1,
       out decimal? v2)
        {
            // defaults
            v1 = null;
            v2 = null;

            // prazna ili samo "J" -> jedinice
            if (string.IsNullOrEmpty(formula) || formula == "J")
            {
                type = "J";    // jedinice
                return;
            }

            // samo "N" -> definicija
            if (formula == "N")
            {
                type = "N";    // definicija
                return;
            }

            // "Z=x=y"  -> turnaround
            if (formula.StartsWith("Z="))
            {
                type = "Z";
                // skini "Z="
                var parts = formula[2..].Split('=');
                // For "Z=5=10" the remainder "5=10" splits into "5" and "10", giving v1 5 and v2
                // 10. "Z=" alone leaves one empty part, so both values stay null, and any parts
                // after the second are ignored.
                v1 = parts.Length > 0 && decimal.TryParse(parts[0], out var a) ? a : null;
                v2 = parts.Length > 1 && decimal.TryParse(parts[1], out var b) ? b : null;
                return;
            }

            // "M>=x"
            if (formula.StartsWith("M>="))
            {
                // The stored type is "M>" without the equals sign, so code that reads it must
                // compare against that two-character code; "M>=2.5" gives v1 2.5 and v2 null.
                type = "M>";
                var txt = formula[3..];
                v1 = decimal.TryParse(txt, out var m) ? m : null;
                return;
            }

            // "M<=x"
            if (formula.StartsWith("M<="))
            {
                // Mirrors the "M>=" branch: "M<=4" gives type "M<" and v1 4, while a non-numeric
                // tail leaves v1 null.
                type = "M<";
                var txt = formula[3..];
                v1 = decimal.TryParse(txt, out var m) ? m : null;
                return;
            }

            // fallback (nepoznato) tretiramo kao jedinice
            type = "J";
        }

    }

}
