/*
 * Models one work-order material line twice. WorkOrderMaterialDB maps each property onto a column
 * of the BEAS_FTSTL table through Entity Framework Core attributes. WorkOrderMaterialDomain
 * carries a subset of the same properties, with the same names and types, plus a Validate method.
 * Validate's length limits repeat the StringLength value of each matching column, so a domain
 * object that passes Validate has string values that fit those columns. Validate collects every
 * failed rule before throwing, so one call reports all problems at once in a single
 * ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

[Table("BEAS_FTSTL")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(BomLineId))]
[Auditable("WorkOrderMaterial", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderMaterialDB
{
    /// <summary>
    /// The [Key] markers on the three key properties repeat the class-level PrimaryKey. The column
    /// order of the composite key comes from that attribute, not from the order of these
    /// properties.
    /// </summary>
    [Key, Column("BELNR_ID")]
    public int DocEntry { get; set; }

    [Key, Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    [Key, Column("POS_ID")]
    public int BomLineId { get; set; }

    /// <summary>
    /// The column type allows null here, while the domain Validate rejects a null or blank
    /// ItemCode.
    /// </summary>
    [Column("ART1_ID"), StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("ItemName"), StringLength(200)]
    public string? ItemName { get; set; }

    [Column("WST_ID"), StringLength(20)]
    public string? RawMaterialId { get; set; }

    [Column("Match"), StringLength(50)]
    public string? MatchCode { get; set; }

    [Column("GRUPPE"), StringLength(20)]
    public string? Group { get; set; }

    [Column("NUMMER")]
    public int? Number { get; set; }

    [Column("PrjCode"), StringLength(20)]
    public string? Project { get; set; }

    [Column("CAFTINFO"), StringLength(2048)]
    public string? CaftInfo { get; set; }

    [Column("POS_TEXT"), StringLength(200)]
    public string? PositionText { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    [Column("ZU_BELPOS_ID")]
    public int? ToLineNumber { get; set; }

    [Column("BBD_OPTION"), StringLength(1)]
    public string? BbdOption { get; set; }

    [Column("POS_ID_ORIGINAL")]
    public int? OriginalPositionId { get; set; }

    [Column("DIN"), StringLength(50)]
    public string? DinStandard { get; set; }

    [Column("SCHEINBAUGRUPPE"), StringLength(50)]
    public string? PhantomAssemblyGroup { get; set; }

    [Column("SCHEINBAUGRUPPE_POS")]
    public int? PhantomAssemblyGroupPosition { get; set; }

    /// <summary>
    /// Precision(19, 6) stores up to 13 digits before the decimal point and 6 after, e.g.
    /// 1234567890123.123456. The quantity, cost and dimension columns in this class use the same
    /// scale.
    /// </summary>
    [Column("SCHEINBAUGRUPPE_QTY"), Precision(19, 6)]
    public decimal? PhantomAssemblyGroupQuantity { get; set; }

    [Column("APLANPOS_ID")]
    public int? OperationId { get; set; }

    /// <summary>
    /// Unlike most columns here, Closed is not nullable, so EF Core needs a non-null value in ABGKZ
    /// to materialize a row.
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }

    [Column("MENGE_LAGER"), Precision(19, 6)]
    public decimal? StockQuantity { get; set; }

    [Column("MENGE_VERBRAUCH"), Precision(19, 6)]
    public decimal? ConsumptionQuantity { get; set; }

    [Column("MENGE_JE"), Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    [Column("MENGE_VERSCHNITT_VE"), Precision(19, 6)]
    public decimal? WasteQuantity { get; set; }

    [Column("ME_UMR"), Precision(19, 6)]
    public decimal? UnitConversionFactor { get; set; }

    [Column("AUSSCHUSS"), Precision(19, 6)]
    public decimal? Scrap { get; set; }

    [Column("INPUT_QTY"), Precision(19, 6)]
    public decimal? InputQuantity { get; set; }

    [Column("INPUT_UNIT"), StringLength(20)]
    public string? InputUnit { get; set; }

    /// <summary>
    /// InputFactor and Density use Precision(27, 12), which keeps twelve decimal places instead of
    /// six. For example, 0.000000001234 keeps all its digits here but would round to zero at scale
    /// 6.
    /// </summary>
    [Column("INPUT_FACTOR"), Precision(27, 12)]
    public decimal? InputFactor { get; set; }

    [Column("ScrapPercent"), Precision(19, 6)]
    public decimal? ScrapPercent { get; set; }

    [Column("MENGE_VERSCHNITT_LA"), Precision(19, 6)]
    public decimal? WasteQuantityWarehouse { get; set; }

    [Column("ME_VERBRAUCH"), StringLength(20)]
    public string? ConsumptionUnit { get; set; }

    [Column("ME_LAGER"), StringLength(20)]
    public string? WarehouseUnit { get; set; }

    [Column("DICHTE"), Precision(27, 12)]
    public decimal? Density { get; set; }

    [Column("FORM"), StringLength(1)]
    public string? Form { get; set; }

    [Column("DISPO"), StringLength(1)]
    public string? PlanningMethod { get; set; }

    [Column("PlaningSysNoSubMaterial")]
    public int? PlaningSysNoSubMaterial { get; set; }

    [Column("OnlyReservation")]
    public int? OnlyReservation { get; set; }

    [Column("RestChargeOff"), Precision(19, 6)]
    public decimal? RestChargeOff { get; set; }

    [Column("DELIVERYDATE")]
    public DateTime? DeliveryDate { get; set; }

    [Column("PRJUID")]
    public int? ProjectUid { get; set; }

    [Column("BEREITGESTELLT"), StringLength(1)]
    public string? Provided { get; set; }

    [Column("MATERIALKOSTEN"), Precision(19, 6)]
    public decimal? MaterialCost { get; set; }

    [Column("GK_ZUSCHLAG"), Precision(19, 6)]
    public decimal? MarginalCostSurcharge { get; set; }

    [Column("VK_ZUSCHLAG"), Precision(19, 6)]
    public decimal? FullCostSurcharge { get; set; }

    [Column("SHORTVARIANT"), StringLength(1)]
    public string? ShortVariant { get; set; }

    [Column("VRI")]
    public int? Vri { get; set; }

    [Column("UserText"), StringLength(255)]
    public string? UserText { get; set; }

    [Column("INFO"), StringLength(50)]
    public string? Info { get; set; }

    [Column("DontBookScrap")]
    public int? DontBookScrap { get; set; }

    [Column("BookedQty"), Precision(19, 6)]
    public decimal? BookedQuantity { get; set; }

    [Column("ABM1"), Precision(19, 6)]
    public decimal? Dimension1 { get; set; }

    [Column("ABM2"), Precision(19, 6)]
    public decimal? Dimension2 { get; set; }

    [Column("ABM3"), Precision(19, 6)]
    public decimal? Dimension3 { get; set; }

    [Column("WhsCode"), StringLength(20)]
    public string? WarehouseCode { get; set; }

    /// <summary>
    /// BinCode keeps its 228-character limit, and the domain Validate checks BinCode against the
    /// same 228.
    /// </summary>
    [Column("BINCODE"), StringLength(228)]
    public string? BinCode { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("BITMAPNAME"), StringLength(50)]
    public string? StatusIcon { get; set; }

    [Column("ROUND_TYPE")]
    public int? RoundType { get; set; }

    [Column("ROUND_DEC")]
    public int? RoundDecimals { get; set; }

    [Column("U_beas_ver"), StringLength(20)]
    public string? Version { get; set; }

    [Column("U_znr"), StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("UDF1"), StringLength(100)]
    public string? UDF1 { get; set; }

    [Column("UDF2"), StringLength(100)]
    public string? UDF2 { get; set; }

    [Column("UDF3"), StringLength(100)]
    public string? UDF3 { get; set; }

    [Column("UDF4"), StringLength(100)]
    public string? UDF4 { get; set; }

    [Column("UDF5"), StringLength(100)]
    public string? UDF5 { get; set; }

    [Column("UDF6"), StringLength(100)]
    public string? UDF6 { get; set; }

    [Column("UDF7"), StringLength(100)]
    public string? UDF7 { get; set; }

    [Column("UDF8"), StringLength(100)]
    public string? UDF8 { get; set; }

    [Column("UDF9"), StringLength(100)]
    public string? UDF9 { get; set; }

    [Column("UDF10"), StringLength(100)]
    public string? UDF10 { get; set; }

    [Column("UDF11"), StringLength(100)]
    public string? UDF11 { get; set; }

    [Column("UDF12"), StringLength(100)]
    public string? UDF12 { get; set; }

    [Column("UDF13"), StringLength(100)]
    public string? UDF13 { get; set; }

    [Column("UDF14"), StringLength(100)]
    public string? UDF14 { get; set; }

    [Column("UDF15"), StringLength(100)]
    public string? UDF15 { get; set; }

    [Column("BaseType"), StringLength(20)]
    public string? BaseType { get; set; }

    [Column("BASEDOCENTRY")]
    public int? BaseDocEntry { get; set; }

    [Column("BaseLine")]
    public int? BaseLine { get; set; }

    [Column("TOTALQUANTITY_WHUNIT"), Precision(19, 6)]
    public decimal? TotalQuantityWarehouseUnit { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Holds the values callers set on a material line, without any column mapping. With no
/// constructor, each property starts at its default until assigned: 0 for the ints, false for
/// Closed and null for the rest.
/// </summary>
internal class WorkOrderMaterialDomain
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public int BomLineId { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? DrawingNumber { get; set; }
    public string? RawMaterialId { get; set; }
    public string? MatchCode { get; set; }
    public string? Group { get; set; }
    public string? Project { get; set; }
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public int? OperationId { get; set; }
    public bool Closed { get; set; }
    public decimal? StockQuantity { get; set; }
    public decimal? ConsumptionQuantity { get; set; }
    public decimal? QuantityPer { get; set; }
    public decimal? WasteQuantity { get; set; }
    public decimal? UnitConversionFactor { get; set; }
    public decimal? Scrap { get; set; }
    public int? RoundType { get; set; }
    public int? RoundDecimals { get; set; }
    public int? DontBookScrap { get; set; }
    public decimal? Dimension1 { get; set; }
    public decimal? Dimension2 { get; set; }
    public decimal? Dimension3 { get; set; }
    public string? Version { get; set; }
    public int? ColorId { get; set; }
    public string? StatusIcon { get; set; }
    public decimal? InputQuantity { get; set; }
    public string? InputUnit { get; set; }
    public decimal? InputFactor { get; set; }
    public decimal? ScrapPercent { get; set; }
    public decimal? WasteQuantityWarehouse { get; set; }
    public decimal? Density { get; set; }
    public string? Form { get; set; }
    public string? PlanningMethod { get; set; }
    public int? PlaningSysNoSubMaterial { get; set; }
    public int? OnlyReservation { get; set; }
    public decimal? RestChargeOff { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public int? ProjectUid { get; set; }
    public decimal? MaterialCost { get; set; }
    public decimal? MarginalCostSurcharge { get; set; }
    public decimal? FullCostSurcharge { get; set; }
    public string? UserText { get; set; }
    public string? Info { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }

    /// <summary>
    /// Checks key ranges, the required ItemCode, string lengths, the PlanningMethod code set and
    /// cost magnitudes. Optional values that are null pass, because the property pattern { Length:
    /// &gt; n } does not match null. It returns normally when every rule holds and throws only
    /// once, at the end, otherwise.
    /// </summary>
    public void Validate()
    {
        // Errors accumulate here instead of throwing at the first failure, so the caller sees each
        // broken rule in one message.
        List<string> errors = [];

        // DocEntry must be at least 1, so the default 0 of a freshly created object fails here.
        // LineNumber, by contrast, accepts 0.
        if (DocEntry <= 0)
            errors.Add("DocEntry is required.");

        if (LineNumber < 0)
            errors.Add("LineNumber must not be negative.");

        // Null, empty and whitespace-only codes such as "  " all count as missing. The else branch
        // measures length only once a real code is present, so a missing code yields one message,
        // not two.
        if (string.IsNullOrWhiteSpace(ItemCode))
            errors.Add("ItemCode is required.");
        else if (ItemCode.Length > 50)
            errors.Add("ItemCode must not exceed 50 characters.");

        // Each limit from here on equals the StringLength of the same-named column on
        // WorkOrderMaterialDB, e.g. 200 for ItemName, matching the ItemName column.
        if (ItemName is { Length: > 200 })
            errors.Add("ItemName must not exceed 200 characters.");

        if (DrawingNumber is { Length: > 50 })
            errors.Add("DrawingNumber must not exceed 50 characters.");

        if (RawMaterialId is { Length: > 20 })
            errors.Add("RawMaterialId must not exceed 20 characters.");

        if (MatchCode is { Length: > 50 })
            errors.Add("MatchCode must not exceed 50 characters.");

        if (Group is { Length: > 20 })
            errors.Add("Group must not exceed 20 characters.");

        if (Project is { Length: > 20 })
            errors.Add("Project must not exceed 20 characters.");

        if (Version is { Length: > 20 })
            errors.Add("Version must not exceed 20 characters.");

        if (StatusIcon is { Length: > 50 })
            errors.Add("StatusIcon must not exceed 50 characters.");

        if (PositionText is { Length: > 200 })
            errors.Add("PositionText must not exceed 200 characters.");

        if (InputUnit is { Length: > 20 })
            errors.Add("InputUnit must not exceed 20 characters.");

        if (UserText is { Length: > 255 })
            errors.Add("UserText must not exceed 255 characters.");

        if (Info is { Length: > 50 })
            errors.Add("Info must not exceed 50 characters.");

        if (WarehouseCode is { Length: > 20 })
            errors.Add("WarehouseCode must not exceed 20 characters.");

        if (BinCode is { Length: > 228 })
            errors.Add("BinCode must not exceed 228 characters.");

        // Form and PlanningMethod map to one-character columns, so any value longer than one
        // character is rejected.
        if (Form is { Length: > 1 })
            errors.Add("Form must not exceed 1 character.");

        if (PlanningMethod is { Length: > 1 })
            errors.Add("PlanningMethod must not exceed 1 character.");

        // Null and empty skip the code check, so an unset method is accepted. Any other value must
        // be one of the seven listed letters, compared case-sensitively. "KK" fails both this and
        // the length check above, giving two messages; "k" or " " fails only this one.
        if (!string.IsNullOrEmpty(PlanningMethod)
            && PlanningMethod is not ("K" or "A" or "B" or "S" or "O" or "V" or "T"))
            errors.Add("PlanningMethod must be one of 'K', 'A', 'B', 'S', 'O', 'V', or 'T'.");

        // Math.Abs applies the limit to negative amounts as well. For example, -10,000,000,000,000
        // is rejected just like its positive value, while 9,999,999,999,999.999999 passes.
        if (MaterialCost.HasValue && Math.Abs(MaterialCost.Value) >= CostLimit)
            errors.Add("MaterialCost must fit a decimal(19,6) value.");

        if (MarginalCostSurcharge.HasValue && Math.Abs(MarginalCostSurcharge.Value) >= CostLimit)
            errors.Add("MarginalCostSurcharge must fit a decimal(19,6) value.");

        if (FullCostSurcharge.HasValue && Math.Abs(FullCostSurcharge.Value) >= CostLimit)
            errors.Add("FullCostSurcharge must fit a decimal(19,6) value.");

        // The fifteen user-defined text fields share one 100-character limit, matching their
        // columns.
        if (UDF1 is { Length: > 100 })
            errors.Add("UDF1 must not exceed 100 characters.");

        if (UDF2 is { Length: > 100 })
            errors.Add("UDF2 must not exceed 100 characters.");

        if (UDF3 is { Length: > 100 })
            errors.Add("UDF3 must not exceed 100 characters.");

        if (UDF4 is { Length: > 100 })
            errors.Add("UDF4 must not exceed 100 characters.");

        if (UDF5 is { Length: > 100 })
            errors.Add("UDF5 must not exceed 100 characters.");

        if (UDF6 is { Length: > 100 })
            errors.Add("UDF6 must not exceed 100 characters.");

        if (UDF7 is { Length: > 100 })
            errors.Add("UDF7 must not exceed 100 characters.");

        if (UDF8 is { Length: > 100 })
            errors.Add("UDF8 must not exceed 100 characters.");

        if (UDF9 is { Length: > 100 })
            errors.Add("UDF9 must not exceed 100 characters.");

        if (UDF10 is { Length: > 100 })
            errors.Add("UDF10 must not exceed 100 characters.");

        if (UDF11 is { Length: > 100 })
            errors.Add("UDF11 must not exceed 100 characters.");

        if (UDF12 is { Length: > 100 })
            errors.Add("UDF12 must not exceed 100 characters.");

        if (UDF13 is { Length: > 100 })
            errors.Add("UDF13 must not exceed 100 characters.");

        if (UDF14 is { Length: > 100 })
            errors.Add("UDF14 must not exceed 100 characters.");

        if (UDF15 is { Length: > 100 })
            errors.Add("UDF15 must not exceed 100 characters.");

        // Messages are joined with single spaces in check order. For example, a new, unfilled
        // object yields "DocEntry is required. ItemCode is required.", since its LineNumber of 0
        // passes.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }

    /// <summary>
    /// Equals 10^13, the smallest magnitude with 14 digits before the point. A decimal(19,6) column
    /// leaves 19 − 6 = 13 such digits, so a cost whose absolute value reaches this limit would not
    /// fit the MaterialCost or surcharge columns.
    /// </summary>
    private const decimal CostLimit = 10_000_000_000_000M;
}
