using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using BeasBusiness.Models.Item.ItemRouting;

namespace BeasBusiness.Mappings.Entities.Item.ItemRouting;

/// <summary>
/// This class converts routing operations between the database row, the transfer object and the
/// domain model. The packed Flags and ActiveFormula columns are written by the encoders below and
/// decoded by the projection and by ParseActiveFormula, so their layouts must stay in step.
/// </summary>
internal static class ItemRoutingMapper
{
    /// <summary>
    /// Projects the flat <see cref="ItemRoutingDB"/> row into the DTO, including the
    /// decoding of packed columns (flags, active formula) and the <c>TimeUnitSuffix</c>
    /// derivation. EF Core translates this expression into a server-side projection, so only the
    /// needed columns cross the wire.
    /// </summary>
    public static readonly Expression<Func<ItemRoutingDB, ItemRoutingDto>> FromDbToDto =
        db => new ItemRoutingDto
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
            ValidDateFrom = db.DateFrom,
            ValidDateTo = db.DateTo,
            IVersionFrom = db.IVersionFrom,
            IVersionTo = db.IVersionTo,
            IVersionRange = db.IVersionRange,
            ScrapPercent = db.ScrapPercent,
            ScrapFixedQty = db.ScrapFixedQty,
            FactorPerProductionUoM = db.FactorPerProductionUoM,
            // A factor of 60 means hours, anything else minutes.
            TimeUnitSuffix = db.FactorPerProductionUoM == 60 ? "h" : "min",
            ConfirmInUnits = db.ConfirmInUnits,
            SlaveOpBelongsToMaster = db.SlaveOpBelongsToMaster,
            InvisibleInPrecalculation = db.Flags != null && db.Flags.Substring(0, 1) == "1",
            ValueOnlyInPrecalculation = db.Flags != null && db.Flags.Substring(1, 1) == "1",
            LoginBlock = db.Flags != null && db.Flags.Substring(2, 1) == "1",
            BlockClosingWithLessQty = db.Flags != null && db.Flags.Substring(3, 1) == "1",
            InvisibleInPostCalculation = db.Flags != null && db.Flags.Substring(4, 1) == "1",
            ResourceOptimization = db.Flags == null || db.Flags.Length < 6 || db.Flags.Substring(5, 1) != "1",
            VariantsRaw = db.ShortVariantDef,
            Attachment1 = db.Attachment1,
            Attachment2 = db.Attachment2,
            Attachment3 = db.Attachment3,
            BitmapName = db.BitmapName,
            ColorId = db.ColorId,
            NonSynchronized = db.NonSynchronized ?? 0,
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
            ClockMandatory = db.BdeFlag == "J",
            ActiveFormula = db.ActiveFormula,
            ActiveFormulaType = db.ActiveFormula != null ? db.ActiveFormula.Substring(0, 1) : "J",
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
            ModifiedUser = db.ModifiedUser,
        };

    /// <summary>
    /// Maps the identifying and operation columns of an <see cref="ItemRoutingDto"/> into a domain
    /// <see cref="ItemRoutingDomain"/>.
    /// </summary>
    public static ItemRoutingDomain FromDtoToDomain(ItemRoutingDto dto)
    {
        // Only the key and operation columns are carried over. Every other domain property keeps
        // its default value.
        return new ItemRoutingDomain
        {
            ItemCode = dto.ItemCode,
            PositionId = dto.PositionId,
            PositionText = dto.PositionText,
            OperationCode = dto.OperationCode,
            OperationDescription = dto.OperationDescription,
            OperationType = dto.OperationType,
            ResourceCode = dto.ResourceCode,
        };
    }

    /// <summary>
    /// Encodes a <see cref="ItemRoutingDto"/> into a new <see cref="ItemRoutingDB"/> row for insert.
    /// Only the user-facing columns are set; the audit stamps are left out. Item and resource codes
    /// are trimmed, missing optional times default to zero, the clock flag is translated to J/N and
    /// the packed flags/active-formula columns are re-encoded — the inverse of <see cref="FromDbToDto"/>.
    /// </summary>
    public static ItemRoutingDB FromDtoToDb(ItemRoutingDto dto)
    {
        // ItemCode is trimmed without a null check, so the DTO must carry an item code. A null one
        // throws here before any row is built.
        return new ItemRoutingDB
        {
            ItemCode = dto.ItemCode.Trim(),
            PositionId = dto.PositionId,
            PositionText = dto.PositionText,
            OperationCode = dto.OperationCode,
            OperationDescription = dto.OperationDescription,
            OperationType = dto.OperationType,
            ResourceCode = dto.ResourceCode?.Trim(),
            SetupTime = dto.SetupTime,
            ProcessTime = dto.ProcessTime,
            DateFrom = dto.ValidDateFrom,
            DateTo = dto.ValidDateTo,
            IVersionFrom = dto.IVersionFrom,
            IVersionTo = dto.IVersionTo,
            IVersionRange = dto.IVersionRange,
            ScrapPercent = dto.ScrapPercent,
            ScrapFixedQty = dto.ScrapFixedQty,
            FactorPerProductionUoM = dto.FactorPerProductionUoM,
            ConfirmInUnits = dto.ConfirmInUnits,
            SlaveOpBelongsToMaster = dto.SlaveOpBelongsToMaster,
            Flags = EncodeFlags(dto),
            ShortVariantDef = dto.VariantsRaw,
            Attachment1 = dto.Attachment1,
            Attachment2 = dto.Attachment2,
            Attachment3 = dto.Attachment3,
            BitmapName = dto.BitmapName,
            ColorId = dto.ColorId,
            NonSynchronized = dto.NonSynchronized ?? 0,
            CostCenterId = dto.CostCenterId,
            TimeRecordingFlag = dto.TimeRecordingFlag,
            TimeRecordingDate = dto.TimeRecordingDate,
            SetupTime2 = dto.SetupTime2 ?? 0,
            AuxiliaryTime = dto.AuxiliaryTime ?? 0,
            PostProcessTime = dto.PostProcessTime ?? 0,
            Yield = dto.Yield,
            Quantity = dto.Quantity,
            OverlapLimit = dto.OverlapLimit,
            LotSize = dto.LotSize,
            PartialLotSize = dto.PartialLotSize,
            WageGroup = dto.WageGroup,
            ProcessingType = dto.ProcessingType,
            ProcessingTypeId = dto.ProcessingTypeId,
            MultiMachineOperator = dto.MultiMachineOperator,
            MultiMachineAllocation = dto.MultiMachineAllocation,
            MultiMachineAllocationQty = dto.MultiMachineAllocationQty,
            TimeType = dto.TimeType,
            QuantityPerTime = dto.QuantityPerTime,
            BdeFlag = dto.ClockMandatory ? "J" : "N",
            ActiveFormula = EncodeActiveFormula(dto),
            Formula = dto.Formula,
            CaftInfo = dto.CaftInfo,
            QualityControlId = dto.QualityControlId,
            VendorCode = dto.VendorCode,
            ConfirmFactor = dto.ConfirmFactor,
            SubcontractItemCode = dto.SubcontractItemCode,
            SubcontractFlag = dto.SubcontractFlag,
            SubcontractPrice = dto.SubcontractPrice,
            SubcontractPricePer = dto.SubcontractPricePer,
            SubcontractMinPrice = dto.SubcontractMinPrice,
            SubcontractTransportPrice = dto.SubcontractTransportPrice,
            SubcontractTransportPriceType = dto.SubcontractTransportPriceType,
            SubcontractCurrency = dto.SubcontractCurrency,
            TimeTypeId = dto.TimeTypeId,
            Milestone = dto.Milestone,
            SetupTimeTypeId = dto.SetupTimeTypeId,
            AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId,
            PostProcessTimeTypeId = dto.PostProcessTimeTypeId,
            PersonnelTimeTypeId = dto.PersonnelTimeTypeId,
            Scripts = dto.Scripts,
            BeasVersion = dto.BeasVersion,
            Instructions = dto.Instructions,
            PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,
        };
    }

    /// <summary>
    /// Mutates a loaded <see cref="ItemRoutingDB"/> in place from the DTO for an update: packs the
    /// flag markers and active formula, translates the clock flag to J/N, and copies every
    /// user-facing column. The key columns and the audit columns are never touched.
    /// </summary>
    public static void ApplyDtoToDb(ItemRoutingDto dto, ItemRoutingDB db)
    {
        // ItemCode and PositionId are not assigned here. They identify the loaded row and must
        // stay as loaded, and the audit stamps are likewise left to whatever sets them.
        db.PositionText = dto.PositionText;
        db.OperationCode = dto.OperationCode;
        db.OperationDescription = dto.OperationDescription;
        db.OperationType = dto.OperationType;
        // Only ResourceCode is trimmed here. The other text columns are copied as they arrive, so
        // callers that need trimmed text run Enrich first.
        db.ResourceCode = dto.ResourceCode?.Trim();
        db.SetupTime = dto.SetupTime;
        db.ProcessTime = dto.ProcessTime;
        db.DateFrom = dto.ValidDateFrom;
        db.DateTo = dto.ValidDateTo;
        db.IVersionFrom = dto.IVersionFrom;
        db.IVersionTo = dto.IVersionTo;
        db.IVersionRange = dto.IVersionRange;
        db.ScrapPercent = dto.ScrapPercent;
        db.ScrapFixedQty = dto.ScrapFixedQty;
        db.FactorPerProductionUoM = dto.FactorPerProductionUoM;
        db.ConfirmInUnits = dto.ConfirmInUnits;
        db.SlaveOpBelongsToMaster = dto.SlaveOpBelongsToMaster;
        // The whole Flags column is replaced by the six freshly encoded characters, so any
        // characters past position 5 in the loaded value are not kept.
        db.Flags = EncodeFlags(dto);

        // Only overwrite the variants when the caller supplied them.
        if (dto.VariantsRaw != null)
        {
            // A null VariantsRaw keeps the stored definition, so an update can never clear
            // ShortVariantDef through this path.
            db.ShortVariantDef = dto.VariantsRaw;
        }

        db.Attachment1 = dto.Attachment1;
        db.Attachment2 = dto.Attachment2;
        db.Attachment3 = dto.Attachment3;
        db.BitmapName = dto.BitmapName;
        db.ColorId = dto.ColorId;
        db.NonSynchronized = dto.NonSynchronized;
        db.CostCenterId = dto.CostCenterId;
        db.TimeRecordingFlag = dto.TimeRecordingFlag;
        db.TimeRecordingDate = dto.TimeRecordingDate;
        db.SetupTime2 = dto.SetupTime2;
        db.AuxiliaryTime = dto.AuxiliaryTime;
        db.PostProcessTime = dto.PostProcessTime;
        db.Yield = dto.Yield;
        db.Quantity = dto.Quantity;
        db.OverlapLimit = dto.OverlapLimit;
        db.LotSize = dto.LotSize;
        db.PartialLotSize = dto.PartialLotSize;
        db.WageGroup = dto.WageGroup;
        db.ProcessingType = dto.ProcessingType;
        db.ProcessingTypeId = dto.ProcessingTypeId;
        db.MultiMachineOperator = dto.MultiMachineOperator;
        db.MultiMachineAllocation = dto.MultiMachineAllocation;
        db.MultiMachineAllocationQty = dto.MultiMachineAllocationQty;
        db.TimeType = dto.TimeType;
        db.QuantityPerTime = dto.QuantityPerTime;
        // The projection reads ClockMandatory as true only for "J", so this always writes one of
        // the two markers the read side understands.
        db.BdeFlag = dto.ClockMandatory ? "J" : "N";
        db.ActiveFormula = EncodeActiveFormula(dto);
        db.Formula = dto.Formula;
        db.CaftInfo = dto.CaftInfo;
        db.QualityControlId = dto.QualityControlId;
        db.VendorCode = dto.VendorCode;
        db.ConfirmFactor = dto.ConfirmFactor;
        db.SubcontractItemCode = dto.SubcontractItemCode;
        db.SubcontractFlag = dto.SubcontractFlag;
        db.SubcontractPrice = dto.SubcontractPrice;
        db.SubcontractPricePer = dto.SubcontractPricePer;
        db.SubcontractMinPrice = dto.SubcontractMinPrice;
        db.SubcontractTransportPrice = dto.SubcontractTransportPrice;
        db.SubcontractTransportPriceType = dto.SubcontractTransportPriceType;
        db.SubcontractCurrency = dto.SubcontractCurrency;
        db.TimeTypeId = dto.TimeTypeId;
        db.Milestone = dto.Milestone;
        db.SetupTimeTypeId = dto.SetupTimeTypeId;
        db.AuxiliaryTimeTypeId = dto.AuxiliaryTimeTypeId;
        db.PostProcessTimeTypeId = dto.PostProcessTimeTypeId;
        db.PersonnelTimeTypeId = dto.PersonnelTimeTypeId;
        db.Scripts = dto.Scripts;
        db.BeasVersion = dto.BeasVersion;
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
    /// Packs the six flag markers into <c>Flags</c>: five marker flags plus the inverted-name
    /// <c>ResourceOptimization</c> (marker 1 means "no optimization"). Position order is fixed:
    /// <c>[0] InvisibleInPrecalculation, [1] ValueOnlyInPrecalculation, [2] LoginBlock,
    /// [3] BlockClosingWithLessQty, [4] InvisibleInPostCalculation, [5] ResourceOptimization</c>.
    /// </summary>
    private static string EncodeFlags(ItemRoutingDto dto)
    {
        // This always produces exactly six characters, which are the positions the projection
        // reads back with Substring. ResourceOptimization is stored inverted: for example,
        // LoginBlock true with ResourceOptimization true packs to "001000", while
        // ResourceOptimization false puts a '1' in the last position.
        return new string(new[]
        {
            dto.InvisibleInPrecalculation ? '1' : '0',
            dto.ValueOnlyInPrecalculation ? '1' : '0',
            dto.LoginBlock ? '1' : '0',
            dto.BlockClosingWithLessQty ? '1' : '0',
            dto.InvisibleInPostCalculation ? '1' : '0',
            dto.ResourceOptimization ? '0' : '1',
        });
    }

    /// <summary>
    /// Re-encodes the active formula as <c>[type]=[V1]=[V2]</c>. The types <c>N</c>, <c>G</c>,
    /// <c>K</c> and <c>Z</c> are kept, any other type falls back to <c>J</c>. <c>J</c> and <c>N</c>
    /// carry no values; the other types append both values formatted invariantly, empty when unset.
    /// </summary>
    private static string EncodeActiveFormula(ItemRoutingDto dto)
    {
        // A null or empty type is treated as J, so a DTO that was never enriched still encodes a
        // valid value.
        var type = string.IsNullOrEmpty(dto.ActiveFormulaType) ? "J" : dto.ActiveFormulaType;
        // Unknown types fall back to J.
        var storageType = type switch
        {
            "N" => "N",
            "G" => "G",
            "K" => "K",
            "Z" => "Z",
            _ => "J",
        };
        // For J and N the two values are dropped even when they are set, so they cannot survive a
        // save.
        if (storageType is "J" or "N")
        {
            // This produces "J==" or "N==". The trailing separators keep the three-part layout
            // that ParseActiveFormula expects.
            return $"{storageType}==";
        }

        // An unset value becomes an empty segment rather than being omitted. For example, type G
        // with V1 1.5 and no V2 encodes as "G=1.5=".
        var v1 = dto.ActiveFormulaValue1?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        var v2 = dto.ActiveFormulaValue2?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        // Because the formatting is invariant, 1.5 is always written as "1.5" regardless of the
        // server culture.
        return $"{storageType}={v1}={v2}";
    }

    /// <summary>
    /// Business enrichment applied before validation: trims every string property and decomposes
    /// the packed <c>ActiveFormula</c> column into its typed parts (<c>ActiveFormulaType</c> + the
    /// two numeric values).
    /// </summary>
    public static ItemRoutingDto Enrich(ItemRoutingDto dto)
    {
        // Trimming has to run before parsing, because the parse reads dto.ActiveFormula and a
        // leading space would otherwise sit in the type token. Any ActiveFormulaType the caller
        // sent is then overwritten by the parsed type.
        TrimStrings(dto);

        // The parse runs on the already trimmed formula, and its outputs replace the three typed
        // formula fields together.
        ParseActiveFormula(dto.ActiveFormula, out var type, out var v1, out var v2);
        dto.ActiveFormulaType = type;
        dto.ActiveFormulaValue1 = v1;
        dto.ActiveFormulaValue2 = v2;
        return dto;
    }

    /// <summary>
    /// Trims whitespace from every non-null, writable <see cref="string"/> property of the DTO in
    /// place. Reflection keeps this forward-compatible with future additions.
    /// </summary>
    private static void TrimStrings(ItemRoutingDto dto)
    {
        // Every public property of the DTO is visited, including ones added later, so a new string
        // property is trimmed without any change here.
        foreach (var prop in typeof(ItemRoutingDto).GetProperties())
        {
            // Non-string and read-only properties are skipped, so computed getters are never
            // written.
            if (prop.PropertyType != typeof(string) || !prop.CanWrite)
            {
                continue;
            }

            // Null strings are left as null rather than turned into empty strings.
            if (prop.GetValue(dto) is string value)
            {
                // An all-whitespace value becomes an empty string, not null.
                prop.SetValue(dto, value.Trim());
            }
        }
    }

    /// <summary>
    /// Decomposes a packed <c>[type]=[V1]=[V2]</c> <c>ActiveFormula</c> value into its typed
    /// parts. The type is normalized from the first token and defaults to <c>J</c> for a blank
    /// formula. The two numeric parts follow, null when missing or unparsable; <c>J</c>/<c>N</c>
    /// keep them null.
    /// </summary>
    private static void ParseActiveFormula(
        string? formula,
        out string? type,
        out decimal? v1,
        out decimal? v2)
    {
        v1 = null;
        v2 = null;
        // A blank or null formula yields type J with no values. This is the same default the
        // projection uses for a null ActiveFormula.
        type = "J";

        // Whitespace-only input counts as blank.
        if (string.IsNullOrWhiteSpace(formula))
        {
            return;
        }

        // Splitting on '=' mirrors the encoder's layout. "G=1.5=" gives ["G", "1.5", ""], and the
        // empty third part fails to parse, so V2 stays null and the round trip is preserved.
        var parts = formula.Split('=');
        // Only the first token decides the type. Unknown leading letters collapse to J, which then
        // skips value parsing.
        type = NormalizeActiveFormulaType(parts[0]);
        // J and N carry no values, so any numbers present after them are ignored and both values
        // stay null. This matches the encoder, which writes "J==" or "N==".
        if (type is "J" or "N")
        {
            return;
        }

        // The invariant culture keeps the decimal separator as '.', matching the invariant
        // formatting in EncodeActiveFormula. A missing or unparsable part leaves the value null
        // rather than failing enrichment.
        if (parts.Length > 1 && decimal.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedV1))
        {
            v1 = parsedV1;
        }

        // The third part is read only when the split produced at least three parts. Anything after
        // a third '=' is ignored.
        if (parts.Length > 2 && decimal.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedV2))
        {
            v2 = parsedV2;
        }
    }

    /// <summary>
    /// Normalizes the leading token of a packed active formula: <c>M&gt;</c> maps to <c>G</c>,
    /// <c>M&lt;</c> to <c>K</c>; otherwise the first character is kept when it is <c>N</c>,
    /// <c>G</c>, <c>K</c> or <c>Z</c>, and anything else (including a blank token) yields <c>J</c>.
    /// </summary>
    private static string NormalizeActiveFormulaType(string token)
    {
        // The token is trimmed so that a value like " G" still normalizes to G. A token that is
        // empty after trimming is treated the same as a blank formula.
        var t = token.Trim();
        if (t.Length == 0)
        {
            return "J";
        }

        // The two-character M prefixes must be tested before the single-character switch, because
        // their first letter M would otherwise fall through to J. For example, "M>=5=7" splits to
        // the token "M>", which yields G.
        return t switch
        {
            var s when s.StartsWith("M>", StringComparison.Ordinal) => "G",
            var s when s.StartsWith("M<", StringComparison.Ordinal) => "K",
            _ => t.Substring(0, 1) switch
            {
                "N" => "N",
                "G" => "G",
                "K" => "K",
                "Z" => "Z",
                _ => "J",
            },
        };
    }
}
