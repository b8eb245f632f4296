/*
 * Maps rows of the BEAS_STL table to and from Entity Framework Core. Each row is identified by its
 * owning item code plus a position number. It links back to the owning item and, optionally, to a
 * second ItemDB through MaterialCode, to a unit of measure, to an item version and to a
 * bill-of-material header. The attributes set column names, text lengths and decimal precision, so
 * EF uses them for queries and schema. The audit and permission attributes tag the whole entity
 * for the parts of the system that read them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemMaterial;

/// <summary>
/// The composite key makes ItemCode plus PositionId unique. The same position number can repeat
/// across items but not within one item. PrimaryKey here and the Key attributes with Column Order 0
/// and 1 describe the same key in the same order.
/// </summary>
[Table("BEAS_STL")]
[PrimaryKey(nameof(ItemCode), nameof(PositionId))]
[Auditable("ItemMaterial", Category = "Inventory")]
[NoPermissionResource("Covered by 'items'", CoveredBy = "items")]
internal class ItemMaterialDB
{
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// This required navigation uses the ItemCode key column as its foreign key, so every row
    /// belongs to one item. Because it is a C# required member, an object initializer must supply
    /// an ItemDB instance.
    /// </summary>
    [ForeignKey(nameof(ItemCode))]
    public virtual required ItemDB Item { get; set; }

    [Key]
    [Column("POS_ID", Order = 1)]
    public required int PositionId { get; set; }

    [Column("POS_TEXT")]
    [StringLength(20)]
    public string? PositionText { get; set; }

    /// <summary>
    /// The active flag is stored as a one-character raw string, not a bool. ItemMaterialDomain
    /// exposes a bool IsActive, so any mapping between the two has to translate this character.
    /// </summary>
    [Column("AKTIV")]
    [StringLength(1)]
    public required string IsActiveRaw { get; set; }

    [Column("ART1_ID")]
    [StringLength(50)]
    public string? MaterialCode { get; set; }

    /// <summary>
    /// This is a second relationship to ItemDB, kept apart from Item by its own foreign key
    /// attribute. It has no target while MaterialCode is null.
    /// </summary>
    [ForeignKey(nameof(MaterialCode))]
    public virtual ItemDB? Material { get; set; }

    public virtual ItemVersionDB? MaterialVersion { get; set; }

    public virtual BillOfMaterialHeaderDB? BomHeader { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? MaterialDescription { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 13 digits before the point and 6 after. For example, 1234567.123456
    /// fits, but a value needing a seventh decimal cannot be stored exactly.
    /// </summary>
    [Column("INPUT_QTY")]
    [Precision(19, 6)]
    public decimal? InputQuantity { get; set; }

    [Column("INPUT_UNIT")]
    [StringLength(20)]
    public string? InputUnitCode { get; set; }

    [ForeignKey(nameof(InputUnitCode))]
    public virtual UnitOfMeasureSapDB? InputUnit { get; set; }

    /// <summary>
    /// InputFactor uses a wider Precision(27, 12), giving 15 integer digits and 12 decimals. A
    /// factor such as 0.000000123456 keeps all its digits here, while it would not fit the
    /// six-decimal quantity columns.
    /// </summary>
    [Column("INPUT_FACTOR")]
    [Precision(27, 12)]
    public decimal? InputFactor { get; set; }

    [Column("AUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? ScrapFixedQty { get; set; }

    [Column("ScrapPercent")]
    [Precision(19, 6)]
    public decimal? ScrapPercentage { get; set; }

    [Column("APLANPOS_ID")]
    public int? LinkedOperation { get; set; }

    [Column("SHORTVARIANTDEF")]
    [StringLength(26)]
    public string? VariantsRaw { get; set; }

    [Column("WhsCode")]
    [StringLength(20)]
    public string? WhsCode { get; set; }

    [Column("BINCODE")]
    [StringLength(228)]
    public string? BinCode { get; set; }

    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("ROUND_TYPE")]
    public int? RoundingType { get; set; }

    [Column("ROUND_DEC")]
    public int? RoundingDecimals { get; set; }

    [Column("ABM1")]
    [Precision(19, 6)]
    public decimal? Length { get; set; }

    [Column("ABM2")]
    [Precision(19, 6)]
    public decimal? Width { get; set; }

    [Column("ABM3")]
    [Precision(19, 6)]
    public decimal? Height { get; set; }

    [Column("INFO")]
    [StringLength(50)]
    public string? Info { get; set; }

    [Column("UserText")]
    [StringLength(255)]
    public string? AdditionalText { get; set; }

    [Column("GUELTIG_VON")]
    public DateTime? DateFrom { get; set; }

    [Column("GUELTIG_BIS")]
    public DateTime? DateTo { get; set; }

    [Column("VersionFrom")]
    [StringLength(20)]
    public string? IVersionFrom { get; set; }

    [Column("VersionTo")]
    [StringLength(20)]
    public string? IVersionTo { get; set; }

    [Column("VersionArea")]
    [StringLength(255)]
    public string? IVersionRange { get; set; }

    [Column("OnlyReservation")]
    public int? OnlyReservationBooking { get; set; }

    [Column("DontBookScrap")]
    public int? DontPostScrap { get; set; }

    [Column("PlaningSysNoSubMaterial")]
    public int? PlanningMethod { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("nonSynch")]
    public int? NonSynchronized { get; set; }

    /// <summary>
    /// StockQuantity and ConsumptionQuantity are the only non-nullable decimals here. A new entity
    /// writes 0 for them unless they are set, and a NULL in these columns cannot be read into them.
    /// </summary>
    [Column("MENGE_LAGER")]
    [Precision(19, 6)]
    public decimal StockQuantity { get; set; }

    [Column("MENGE_VERBRAUCH")]
    [Precision(19, 6)]
    public decimal ConsumptionQuantity { get; set; }

    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    [Column("FORMEL")]
    [StringLength(50)]
    public string? Formula { get; set; }

    [Column("CAFTINFO")]
    [StringLength(2048)]
    public string? CaftInfo { get; set; }

    [Column("UNIT_IN")]
    public int? UnitIn { get; set; }

    /// <summary>
    /// Unlike the other text columns, Scripts declares no StringLength, so EF gives it no maximum
    /// length.
    /// </summary>
    [Column("SCRIPTS")]
    public string? Scripts { get; set; }

    [Column("EXPANDID")]
    [StringLength(1)]
    public string? ExpandId { get; set; }

    [Column("ALTERNATIVMATERIAL")]
    [StringLength(1024)]
    public string? AlternativeMaterial { get; set; }

    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? BeasVersion { get; set; }

    [Column("RestChargeOff")]
    [Precision(19, 6)]
    public decimal? RestChargeOff { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    [Column("UseOwnDescription")]
    public int? UseOwnDescription { get; set; }

    [Column("SHORTVARIANT")]
    [StringLength(1)]
    public string? ShortVariant { get; set; }

    [Column("BBD_OPTION")]
    [StringLength(1)]
    public string? BbdOption { get; set; }

    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }

    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }

    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }

    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }

    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }

    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }

    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }

    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }

    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }

    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }

    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// The creation and modification stamps are plain nullable columns, and nothing in this class
    /// fills them.
    /// </summary>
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
