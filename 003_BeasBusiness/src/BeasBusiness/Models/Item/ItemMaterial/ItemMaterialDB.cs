/*
 * Maps one row of the BEAS_STL table to an EF Core entity keyed by the pair ItemCode and
 * PositionId, so one item holds many positions, each numbered within that item. Scalar properties
 * carry the columns: [Column] names the physical column, and [StringLength] or [Precision] fixes
 * its size. Three navigations are tied to foreign keys by attribute: Item through ItemCode,
 * Material through MaterialCode and InputUnit through InputUnitCode. The class is marked auditable
 * under the name ItemMaterial and leaves permissions to the 'items' resource.
 */
namespace BeasBusiness.Models.Item.ItemMaterial;

using System;
using global::System.ComponentModel.DataAnnotations;
using global::System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Database representation of a BOM item/material line in SAP B1 (BEAS_STL table).
/// Maps to the current database schema.
/// </summary>
[Table("BEAS_STL")]
[PrimaryKey(nameof(ItemCode), nameof(PositionId))]
[Auditable("ItemMaterial", Category = "Inventory")]
[NoPermissionResource("Covered by 'items'", CoveredBy = "items")]
internal class ItemMaterialDB
{
    /// <summary>
    /// PK part1 — references ITEMDB.ItemCode
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Required navigation: an object initializer must supply an ItemDB along with ItemCode, and EF
    /// Core joins the two through the ItemCode column, which is also the first key part.
    /// </summary>
    [ForeignKey("ItemCode")]
    public virtual required ItemDB Item { get; set; }

    /// <summary>
    /// PK part2 — position id (POS_ID)
    /// </summary>
    [Key]
    [Column("POS_ID", Order = 1)]
    public required int PositionId { get; set; }

    [Column("POS_TEXT")]
    [StringLength(20)]
    public string? PositionText { get; set; }

    /// <summary>
    /// Stored as a raw one-character string and required at construction; ItemMaterialDomain holds
    /// a bool IsActive in its place, so any conversion between the two happens outside this class.
    /// </summary>
    [Column("AKTIV")]
    [StringLength(1)]
    public required string IsActiveRaw { get; set; }

    [Column("ART1_ID")]
    [StringLength(50)]
    public string? MaterialCode { get; set; }
    /// <summary>
    /// Optional link to the material's own item row; a null MaterialCode leaves Material null.
    /// </summary>
    [ForeignKey("MaterialCode")]
    public virtual ItemDB? Material { get; set; }

    /// <summary>
    /// MaterialVersion and BomHeader carry no [ForeignKey] attribute, so their key columns come
    /// from EF Core conventions or model configuration rather than from this class.
    /// </summary>
    public virtual ItemVersionDB? MaterialVersion { get; set; }

    public virtual BillOfMaterialHeaderDB? BomHeader { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? MaterialDescription { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 13 digits before the decimal point and 6 after, e.g.
    /// 1234567890123.123456; the other quantities and dimensions here use the same scale.
    /// </summary>
    [Column("INPUT_QTY")]
    [Precision(19, 6)]
    public decimal? InputQuantity { get; set; }

    [Column("INPUT_UNIT")]
    [StringLength(20)]
    public string? InputUnitCode { get; set; }
    [ForeignKey("InputUnitCode")]
    public virtual UnitOfMeasureSapDB? InputUnit { get; set; }

    /// <summary>
    /// Kept at Precision(27, 12), finer than the quantities: 15 integer digits and 12 decimals, so
    /// a factor such as 0.000000000001 survives a round trip.
    /// </summary>
    [Column("INPUT_FACTOR")]
    [Precision(27, 12)]
    public decimal? InputFactor { get; set; }

    [Column("AUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? ScrapFixedQty { get; set; }

    /// <summary>
    /// Scrap is held two ways, as a fixed amount in ScrapFixedQty and as a percentage here; the
    /// class stores both and computes neither.
    /// </summary>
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

    /// <summary>
    /// [ZeroOneFlag] columns are stored as nullable int, not bool; ItemMaterialDomain.Validate
    /// treats UseOwnDescription as set only when it equals 1.
    /// </summary>
    [Column("OnlyReservation")]
    [ZeroOneFlag]
    public int? OnlyReservationBooking { get; set; }

    [Column("DontBookScrap")]
    [ZeroOneFlag]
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
    /// Non-nullable, unlike most quantities here, so a new row gets 0 for StockQuantity and
    /// ConsumptionQuantity unless they are set, and a NULL in either column cannot be read into
    /// this entity.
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
    /// The only string here without a length cap, so its size is left to the database column.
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
    [ZeroOneFlag]
    public int? UseOwnDescription { get; set; }

    [Column("SHORTVARIANT")]
    [StringLength(1)]
    public string? ShortVariant { get; set; }

    [Column("BBD_OPTION")]
    [StringLength(1)]
    public string? BbdOption { get; set; }

    /// <summary>
    /// UDF1 to UDF15 are free-form columns of up to 100 characters each, with no meaning fixed in
    /// this class.
    /// </summary>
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
    /// The creation and change stamps are nullable, and nothing in this class fills them.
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
