/*
 * Defines the data shapes for precalculations: rows of an assembly schema, a schema copy request
 * and its result, cost elements and groups, one cost position with its drop-down choices, a
 * defaults record, and the internal entity mapped to table BEAS_PK_HAUPT. None of these types hold
 * logic. Several entity flags are nullable ints tagged with ZeroOneFlag, while the defaults record
 * holds the same flags as bools.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Precalculation;

/// <summary>
/// Only Index and Editable are non-nullable here. Every other cell may be null, which is kept
/// distinct from zero.
/// </summary>
public class PrecalculationAssemblySchemaRowDto
{
    public int Index { get; set; }
    public int? SchemaLineId { get; set; }
    public string? Description { get; set; }
    public int? LineType { get; set; }
    public int? Reference { get; set; }
    public int? Color { get; set; }
    public string? Bitmap { get; set; }
    public bool Editable { get; set; }
    /// <summary>
    /// Marginal and full figures come in three pairs: percent, value and per-unit amount, each of
    /// which may be null.
    /// </summary>
    public decimal? MarginalPercent { get; set; }
    public decimal? FullPercent { get; set; }
    public decimal? MarginalValue { get; set; }
    public decimal? FullValue { get; set; }
    public decimal? MarginalPerUnit { get; set; }
    public decimal? FullPerUnit { get; set; }
}

public class PrecalculationAssemblySchemaDto
{
    public int PrecalculationId { get; set; }
    public int LineId { get; set; }
    /// <summary>
    /// Starts as an empty list, so a schema with no rows still has a non-null Rows collection.
    /// </summary>
    public List<PrecalculationAssemblySchemaRowDto> Rows { get; set; } = new();
}

public class PrecalculationSchemaCopyDto
{
    /// <summary>
    /// The whole request body is this one schema line id.
    /// </summary>
    public int SchemaLineId { get; set; }
}

public class PrecalculationSchemaCopyResultDto
{
    /// <summary>
    /// Both lists hold int ids and start empty.
    /// </summary>
    public List<int> Updated { get; set; } = new();
    public List<int> Skipped { get; set; } = new();
}

public class PrecalculationCostElementDto
{
    /// <summary>
    /// Because Code is marked required, object initializers must set it, and System.Text.Json
    /// rejects a payload that lacks it.
    /// </summary>
    public required string Code { get; set; }

    public string? Description { get; set; }

    public decimal MarginalCost { get; set; }

    public decimal FullCost { get; set; }

    /// <summary>
    /// The surcharges are non-nullable like the costs above, so an element without surcharges
    /// carries 0, not null.
    /// </summary>
    public decimal SurchargeMarginal { get; set; }
    public decimal SurchargeFull { get; set; }
}

public class PrecalculationCostElementsDto
{
    /// <summary>
    /// Elements and Groups share the same element type and both start empty.
    /// </summary>
    public List<PrecalculationCostElementDto> Elements { get; set; } = new();
    public List<PrecalculationCostElementDto> Groups { get; set; } = new();
}

public class PrecalculationCostPositionDto
{
    /// <summary>
    /// Both ids are required, so every cost position names its precalculation and line when created
    /// or deserialized.
    /// </summary>
    public required int PrecalculationId { get; set; }
    public required int LineId { get; set; }

    public string? Description { get; set; }

    public bool UseProductionWipAccount { get; set; }

    public int? Type { get; set; }

    public string? RefersTo { get; set; }

    public int? SurchargeTo { get; set; }

    public int? Reference { get; set; }

    public string? TimeType { get; set; }

    public bool ShowTime { get; set; }

    public int? ScriptId { get; set; }
    /// <summary>
    /// As in the schema rows, marginal and full amounts come as nullable percent, value and
    /// per-unit pairs.
    /// </summary>
    public decimal? MarginalCostPercent { get; set; }
    public decimal? FullCostPercent { get; set; }
    public bool PercentRefersToResult { get; set; }
    public decimal? MarginalCostValue { get; set; }
    public decimal? FullCostValue { get; set; }
    public decimal? MarginalCostPerUnit { get; set; }
    public decimal? FullCostPerUnit { get; set; }

    /// <summary>
    /// PercentRefersTo, a nullable int, and PercentRefersToResult, a bool, are separate properties.
    /// Neither one is derived from the other.
    /// </summary>
    public int? PercentRefersTo { get; set; }
    public bool MarginalToFixedCost { get; set; }

    public string? SaveAs { get; set; }

    public decimal? SalesPrice { get; set; }

    public string? AccountMarginal { get; set; }

    public string? AccountFixed { get; set; }

    public string? AccountFull { get; set; }

    public string? AccountTo { get; set; }

    public string? AccountWip { get; set; }

    public bool ValuateInPrecalculation { get; set; }

    public bool ValuateInPostCalculation { get; set; }

    public int? Revision { get; set; }

    /// <summary>
    /// The four free-text values sit beside the UdfLabels list below. Nothing here ties the list's
    /// length to these four fields.
    /// </summary>
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }

    public decimal? ResultValue { get; set; }
    public decimal? ResultValueMarginal { get; set; }

    public List<string> UdfLabels { get; set; } = new();

    /// <summary>Bit 0x800 of the SumFlag setting: marginal sums leave resources out.</summary>
    public bool SumMarginalWithoutResource { get; set; }
    /// <summary>
    /// Three lists of value/label choices travel with the position itself, and each starts empty.
    /// </summary>
    public List<PrecalculationCostDropdownDto> Units { get; set; } = new();
    public List<PrecalculationCostDropdownDto> TimeTypes { get; set; } = new();
    public List<PrecalculationCostDropdownDto> ExtendedScripts { get; set; } = new();
}

/// <summary>One choice of a cost line's drop-down: the stored value and its label.</summary>
public class PrecalculationCostDropdownDto
{
    /// <summary>
    /// Both strings are required, so a choice cannot be built or deserialized without a value and a
    /// label.
    /// </summary>
    public required string Value { get; set; }
    public required string Label { get; set; }
}

/// <summary>
/// Unlike the DTOs this entity is internal, so it stays inside this assembly. EF Core takes the
/// table name and key from the Table and PrimaryKey attributes.
/// </summary>
[PermissionResource("precalculations", Category = "Calculation", Module = "Precalculation")]
[Table("BEAS_PK_HAUPT")]
[PrimaryKey(nameof(Id))]
[Auditable("Precalculation", Category = "Calculation")]
internal class PrecalculationDB
{
    /// <summary>
    /// With DatabaseGeneratedOption.None, EF Core inserts whatever Id the caller sets instead of
    /// expecting the database to produce one. The caller must therefore supply a value that is not
    /// already in the table, or the insert fails on the primary key.
    /// </summary>
    [Key]
    [Column("BELNR_ID")]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public required int Id { get; set; }

    [Column("PRECALCNR")]
    public int? PrecalcNumber { get; set; }

    [Column("ANG_NR")]
    public int? QuotationNumber { get; set; }

    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("KND_ID")]
    [StringLength(20)]
    public string? CustomerCode { get; set; }

    [Column("KNDNAME")]
    [StringLength(255)]
    public string? CustomerName { get; set; }

    [Column("FERTIGDATUM")]
    public DateTime? CompletionDate { get; set; }

    [Column("AUFTRAG")]
    [StringLength(20)]
    public string? Project { get; set; }

    [Column("PRJUID")]
    public int? TaskId { get; set; }

    [Column("FERT_AUFTRAG")]
    [StringLength(20)]
    public string? ProductionOrder { get; set; }

    /// <summary>
    /// This is the only string column that is required and non-nullable. Every other text column
    /// here accepts null.
    /// </summary>
    [Column("BEZ")]
    [StringLength(255)]
    public required string Description { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("VERSIONS_NR")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("RoutingId")]
    [StringLength(60)]
    public string? RoutingId { get; set; }

    [Column("StlItemCode")]
    [StringLength(60)]
    public string? BomItemCode { get; set; }

    [Column("KNDART_ID")]
    [StringLength(50)]
    public string? CustomerItemCode { get; set; }

    [Column("KNDZNR")]
    [StringLength(50)]
    public string? CustomerDrawingNumber { get; set; }

    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

    [Column("MELDEINFO")]
    [StringLength(255)]
    public string? NotificationInfo { get; set; }

    /// <summary>
    /// The prices and quantities use Precision(19, 6), which allows 13 digits before the decimal
    /// point and 6 after.
    /// </summary>
    [Column("PREIS1")]
    [Precision(19, 6)]
    public decimal? Price1 { get; set; }

    [Column("PREIS2")]
    [Precision(19, 6)]
    public decimal? Price2 { get; set; }

    [Column("PREIS3")]
    [Precision(19, 6)]
    public decimal? Price3 { get; set; }

    [Column("PREIS4")]
    [Precision(19, 6)]
    public decimal? Price4 { get; set; }

    [Column("MENGE1")]
    [Precision(19, 6)]
    public decimal? Quantity1 { get; set; }

    [Column("MENGE2")]
    [Precision(19, 6)]
    public decimal? Quantity2 { get; set; }

    [Column("MENGE3")]
    [Precision(19, 6)]
    public decimal? Quantity3 { get; set; }

    [Column("MENGE4")]
    [Precision(19, 6)]
    public decimal? Quantity4 { get; set; }

    [Column("GEWICHT_NETTO")]
    [Precision(19, 6)]
    public decimal? NetWeight { get; set; }

    [Column("GEWICHT_BRUTTO")]
    [Precision(19, 6)]
    public decimal? GrossWeight { get; set; }

    [Column("GEWICHT_ME")]
    [StringLength(10)]
    public string? WeightUoM { get; set; }

    [Column("BEWERTUNGSDATUM")]
    public DateTime? ValuationDate { get; set; }

    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    [Column("WhsCode")]
    [StringLength(20)]
    public string? WarehouseCode { get; set; }

    /// <summary>
    /// ShortVariant and ManualWeight are one-character strings. PrecalculationDefaultsDto holds
    /// ManualWeight as a bool instead.
    /// </summary>
    [Column("SHORTVARIANT")]
    [StringLength(1)]
    public string? ShortVariant { get; set; }

    [Column("VRI")]
    public int? ConfigurationId { get; set; }

    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }

    [Column("KALK_BEWERTUNG")]
    [StringLength(5)]
    public string? MaterialValuation { get; set; }

    [Column("KALK_BEWERTUNG2")]
    [StringLength(5)]
    public string? MaterialValuation2 { get; set; }

    /// <summary>
    /// The ZeroOneFlag argument is 0 here, on the next two price flags and on OneLevel, but 1 on
    /// CalculateAutomatic. PrecalculationDefaultsDto lines up with this: CalculateAutomatic starts
    /// true there and the price flags start false.
    /// </summary>
    [Column("SPECIALPRICE")]
    [ZeroOneFlag(0)]
    public int? SpecialPrice { get; set; }

    [Column("BLANKETAGREEMENTPRICE")]
    [ZeroOneFlag(0)]
    public int? BlanketAgreementPrice { get; set; }

    [Column("ActualPrice")]
    [ZeroOneFlag(0)]
    public int? ActualPrice { get; set; }

    [Column("CALCULATEAUTOMATIC")]
    [ZeroOneFlag(1)]
    public int? CalculateAutomatic { get; set; }

    [Column("ONELEVEL")]
    [ZeroOneFlag(0)]
    public int? OneLevel { get; set; }

    [Column("DISPLAYUNIT")]
    [StringLength(20)]
    public string? DisplayUnit { get; set; }

    [Column("GEWICHT_MANUELL")]
    [StringLength(1)]
    public string? ManualWeight { get; set; }

    [Column("GEWICHT_UMR")]
    [Precision(19, 6)]
    public decimal? WeightFactor { get; set; }

    /// <summary>
    /// WasteTable is a code of up to 20 characters, while ScrapPercent and Waste1 to Waste4 are
    /// decimals with the same 19,6 precision as the prices.
    /// </summary>
    [Column("VERSCHN")]
    [StringLength(20)]
    public string? WasteTable { get; set; }

    [Column("AUSSCH")]
    [Precision(19, 6)]
    public decimal? ScrapPercent { get; set; }

    [Column("VERSCHN1")]
    [Precision(19, 6)]
    public decimal? Waste1 { get; set; }

    [Column("VERSCHN2")]
    [Precision(19, 6)]
    public decimal? Waste2 { get; set; }

    [Column("VERSCHN3")]
    [Precision(19, 6)]
    public decimal? Waste3 { get; set; }

    [Column("VERSCHN4")]
    [Precision(19, 6)]
    public decimal? Waste4 { get; set; }

    /// <summary>
    /// These change fields are separate from the created and modified stamps at the end of the
    /// class. ChangedBy allows 20 characters, whereas CreatedUser and ModifiedUser allow 25.
    /// </summary>
    [Column("AEND_DURCH")]
    [StringLength(20)]
    public string? ChangedBy { get; set; }

    [Column("AEND_DATE")]
    public DateTime? ChangeDate { get; set; }

    [Column("AEND_GRUND")]
    [StringLength(255)]
    public string? ChangeReason { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? Udf1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? Udf2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? Udf3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? Udf4 { get; set; }

    [Column("CostRate")]
    [StringLength(20)]
    public string? CostRate { get; set; }

    /// <summary>
    /// DisplayQuantity carries no Precision attribute, unlike the other decimals here, so its scale
    /// is left to the provider's default mapping.
    /// </summary>
    [Column("DISPLAYLOS")]
    public int? DisplayLos { get; set; }

    [Column("DISPLAYANZ")]
    public decimal? DisplayQuantity { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Defaults offered for a new precalculation. The 0/1 flags of the entity appear here as bools, and
/// Quantity1 is non-nullable with a starting value of 0, while the entity's Quantity1 is nullable.
/// </summary>
public class PrecalculationDefaultsDto
{
    public string? ItemCode { get; set; }

    public string? Description { get; set; }

    public string? DrawingNumber { get; set; }

    public string? Version { get; set; }

    public string? BomItemCode { get; set; }

    public string? RoutingId { get; set; }

    public string? SchemaId { get; set; }

    public string? MaterialValuation { get; set; }

    public string? MaterialValuation2 { get; set; }

    public bool SpecialPrice { get; set; }

    public bool BlanketAgreementPrice { get; set; }

    public bool ActualPrice { get; set; }

    /// <summary>
    /// IsPurchasedItem, ProductionUnit, InventoryUnit and VariantRequired have no matching column
    /// on PrecalculationDB.
    /// </summary>
    public bool IsPurchasedItem { get; set; }

    public bool ManualWeight { get; set; }

    public decimal? NetWeight { get; set; }

    public decimal? GrossWeight { get; set; }

    public string? WeightUoM { get; set; }

    public decimal? WeightFactor { get; set; }

    public string? WasteTable { get; set; }

    public decimal? ScrapPercent { get; set; }

    public string? WarehouseCode { get; set; }

    public decimal Quantity1 { get; set; } = 0;

    public string? DisplayUnit { get; set; }

    public string? ProductionUnit { get; set; }

    public string? InventoryUnit { get; set; }

    public bool VariantRequired { get; set; }

    /// <summary>
    /// Starts true, which matches the ZeroOneFlag(1) on the entity's CalculateAutomatic column.
    /// </summary>
    public bool CalculateAutomatic { get; set; } = true;
}
