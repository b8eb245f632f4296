/*
 * EF Core mappings for three calculation-result tables, plus public DTO shapes for them. A
 * BatchCalculationHeaderDB row, keyed by Id and HeaderId, describes one run. CalculationPriceDB
 * rows, keyed by Nr, hold per-item cost figures and refer to a header through a nullable HeaderId.
 * CalculationPriceSchemaDB rows, keyed by Nr and SortOrder, list labelled cost lines in order. The
 * internal entity classes carry the column names, lengths and keys, while the DTOs are plain
 * public property bags that differ from their entities in a few places, which a mapper has to
 * handle.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchCalculation;

// Calculation run records. All three tables are BEAS_-prefixed extensions written by the
// calculation engine, so all are [NotAuditable]. They carry the ERFTSTAMP/ERFUSER/ANDTSTAMP/ANDUSER
// columns, mapped as plain DateTime/string -- not a BaseAuditEntity.

[Table("BEAS_PK_BATCHKALK_HEADER")][PrimaryKey(nameof(Id), nameof(HeaderId))][NotAuditable("Read-only batch-calculation run output; written by the BEAS calculation engine, not this service")][NoPermissionResource("Covered by 'batch-calculations'")]
internal class BatchCalculationHeaderDB
{
    /// <summary>
    /// Id and HeaderId together form the composite key, so neither one alone identifies a header
    /// row; lookups by key need both values.
    /// </summary>
    [Column("ID_NR")]
    public int Id { get; set; }

    [Column("HEADER_ID")]
    public int HeaderId { get; set; }

    /// <summary>
    /// Navigation to the related run; this class declares no separate foreign-key property for it.
    /// </summary>
    public virtual BatchCalculationDB? BatchCalculation { get; set; }

    /// <summary>
    /// StringLength sets the maximum length in the EF model and in data-annotation validation; the
    /// entity itself does not truncate longer text.
    /// </summary>
    [Column("SHORTDESCRIPTION")]
    [StringLength(100)]
    public string? ShortDescription { get; set; }

    [Column("CALCDATE")]
    public DateTime? CalculationDate { get; set; }

    /// <summary>
    /// ItemView and StandardCost are stored as nullable ints, while BatchCalculationHeaderDto
    /// exposes them as bool. Any mapping between the two must decide what null, and values other
    /// than 0 and 1, become.
    /// </summary>
    [Column("BKITEMVIEW")]
    public int? ItemView { get; set; }

    [Column("BKSTANDARDCOST")]
    public int? StandardCost { get; set; }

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
/// Public projection of BatchCalculationHeaderDB that drops the BatchCalculation navigation and
/// turns ItemView and StandardCost into plain bool, so a null in the database cannot be shown as
/// distinct from false.
/// </summary>
public class BatchCalculationHeaderDto
{
    public int Id { get; set; }
    public int HeaderId { get; set; }
    public string? ShortDescription { get; set; }
    public DateTime? CalculationDate { get; set; }
    public bool ItemView { get; set; }
    public bool StandardCost { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// The key is the single column Nr. HeaderId is nullable, so a price row can exist without a
/// header, and in that case the Header navigation stays null.
/// </summary>
[Table("BEAS_OITM_CALCPRICE")][PrimaryKey(nameof(Nr))][NotAuditable("Read-only calculated price result; written by the BEAS calculation engine, not this service")][NoPermissionResource("Covered by 'batch-calculations'")]
internal class CalculationPriceDB
{
    [Column("NR")]
    public int Nr { get; set; }

    [Column("HEADER_ID")]
    public int? HeaderId { get; set; }

    public virtual BatchCalculationHeaderDB? Header { get; set; }

    [Column("CALCDATE")]
    public DateTime? CalculationDate { get; set; }

    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    /// Several property names differ from their column names (WhsCode becomes WarehouseCode,
    /// StlItemCode becomes BomItemCode, TYP becomes Type). LINQ queries must use the property
    /// names, while raw SQL must use the column names.
    /// </summary>
    [Column("WhsCode")]
    [StringLength(20)]
    public string? WarehouseCode { get; set; }

    [Column("ItemName")]
    [StringLength(200)]
    public string? ItemName { get; set; }

    [Column("SHORTDESCRIPTION")]
    [StringLength(200)]
    public string? ShortDescription { get; set; }

    [Column("VRI")]
    public int? Vri { get; set; }

    [Column("VERSIONID")]
    [StringLength(20)]
    public string? VersionId { get; set; }

    // The BOM's own item code (StlItemCode).
    [Column("StlItemCode")]
    [StringLength(60)]
    public string? BomItemCode { get; set; }

    [Column("RoutingId")]
    [StringLength(60)]
    public string? RoutingId { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    [Column("PriceList")]
    [StringLength(2)]
    public string? PriceList { get; set; }

    /// <summary>
    /// Each cost figure comes as a pair: the _MC column maps to a property ending in MarginalCost
    /// and the _FC column to one ending in FullCost. All of them are nullable decimals, so a
    /// missing figure is null rather than 0, and sums across them need explicit null handling.
    /// </summary>
    [Column("MATERIAL_MC")]
    public decimal? MaterialMarginalCost { get; set; }

    [Column("MATERIAL_FC")]
    public decimal? MaterialFullCost { get; set; }

    [Column("LABOUR_MC")]
    public decimal? LabourMarginalCost { get; set; }

    [Column("LABOUR_FC")]
    public decimal? LabourFullCost { get; set; }

    [Column("PRODUCTION_MC")]
    public decimal? ProductionMarginalCost { get; set; }

    [Column("PRODUCTION_FC")]
    public decimal? ProductionFullCost { get; set; }

    [Column("COSTOFSALES_MC")]
    public decimal? CostOfSalesMarginalCost { get; set; }

    [Column("COSTOFSALES_FC")]
    public decimal? CostOfSalesFullCost { get; set; }

    [Column("NETPRICE_MC")]
    public decimal? NetPriceMarginalCost { get; set; }

    [Column("NETPRICE_FC")]
    public decimal? NetPriceFullCost { get; set; }

    [Column("GROSSPRICE_MC")]
    public decimal? GrossPriceMarginalCost { get; set; }

    [Column("GROSSPRICE_FC")]
    public decimal? GrossPriceFullCost { get; set; }

    /// <summary>
    /// The two surcharge pairs follow the same _MC/_FC convention, but their column names do not
    /// match the English property names, so a search by property name will not find them in the
    /// database schema.
    /// </summary>
    [Column("MATERIALZUSCHLAG_MC")]
    public decimal? MaterialSurchargeMarginalCost { get; set; }

    [Column("MATERIALZUSCHLAG_FC")]
    public decimal? MaterialSurchargeFullCost { get; set; }

    [Column("FERTIGUNGZUSCHLAG_MC")]
    public decimal? ProductionSurchargeMarginalCost { get; set; }

    [Column("FERTIGUNGZUSCHLAG_FC")]
    public decimal? ProductionSurchargeFullCost { get; set; }

    /// <summary>
    /// VALUE1 through VALUE10 are ten generic pairs under the same convention; nothing in this
    /// class states what each one holds.
    /// </summary>
    [Column("VALUE1_MC")]
    public decimal? Value1MarginalCost { get; set; }

    [Column("VALUE1_FC")]
    public decimal? Value1FullCost { get; set; }

    [Column("VALUE2_MC")]
    public decimal? Value2MarginalCost { get; set; }

    [Column("VALUE2_FC")]
    public decimal? Value2FullCost { get; set; }

    [Column("VALUE3_MC")]
    public decimal? Value3MarginalCost { get; set; }

    [Column("VALUE3_FC")]
    public decimal? Value3FullCost { get; set; }

    [Column("VALUE4_MC")]
    public decimal? Value4MarginalCost { get; set; }

    [Column("VALUE4_FC")]
    public decimal? Value4FullCost { get; set; }

    [Column("VALUE5_MC")]
    public decimal? Value5MarginalCost { get; set; }

    [Column("VALUE5_FC")]
    public decimal? Value5FullCost { get; set; }

    [Column("VALUE6_MC")]
    public decimal? Value6MarginalCost { get; set; }

    [Column("VALUE6_FC")]
    public decimal? Value6FullCost { get; set; }

    [Column("VALUE7_MC")]
    public decimal? Value7MarginalCost { get; set; }

    [Column("VALUE7_FC")]
    public decimal? Value7FullCost { get; set; }

    [Column("VALUE8_MC")]
    public decimal? Value8MarginalCost { get; set; }

    [Column("VALUE8_FC")]
    public decimal? Value8FullCost { get; set; }

    [Column("VALUE9_MC")]
    public decimal? Value9MarginalCost { get; set; }

    [Column("VALUE9_FC")]
    public decimal? Value9FullCost { get; set; }

    [Column("VALUE10_MC")]
    public decimal? Value10MarginalCost { get; set; }

    [Column("VALUE10_FC")]
    public decimal? Value10FullCost { get; set; }

    /// <summary>
    /// Version is a nullable int, separate from the string VersionId column above; the two are not
    /// derived from each other here.
    /// </summary>
    [Column("Version")]
    public int? Version { get; set; }

    [Column("CALCNR_ID")]
    public int? CalculationNumberId { get; set; }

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
/// Mirrors CalculationPriceDB member for member, except that it omits the Header navigation and
/// adds BatchCalculationId and OneLevel.
/// </summary>
public class CalculationPriceDto
{
    public int Nr { get; set; }
    public int? HeaderId { get; set; }
    public DateTime? CalculationDate { get; set; }
    public string? SchemaId { get; set; }
    public string? ItemCode { get; set; }
    public string? WarehouseCode { get; set; }
    public string? ItemName { get; set; }
    public string? ShortDescription { get; set; }
    public int? Vri { get; set; }
    public string? VersionId { get; set; }
    public string? BomItemCode { get; set; }
    public string? RoutingId { get; set; }
    public string? Type { get; set; }
    public string? Description { get; set; }
    public string? PriceList { get; set; }
    public decimal? MaterialMarginalCost { get; set; }
    public decimal? MaterialFullCost { get; set; }
    public decimal? LabourMarginalCost { get; set; }
    public decimal? LabourFullCost { get; set; }
    public decimal? ProductionMarginalCost { get; set; }
    public decimal? ProductionFullCost { get; set; }
    public decimal? CostOfSalesMarginalCost { get; set; }
    public decimal? CostOfSalesFullCost { get; set; }
    public decimal? NetPriceMarginalCost { get; set; }
    public decimal? NetPriceFullCost { get; set; }
    public decimal? GrossPriceMarginalCost { get; set; }
    public decimal? GrossPriceFullCost { get; set; }
    public decimal? MaterialSurchargeMarginalCost { get; set; }
    public decimal? MaterialSurchargeFullCost { get; set; }
    public decimal? ProductionSurchargeMarginalCost { get; set; }
    public decimal? ProductionSurchargeFullCost { get; set; }
    public decimal? Value1MarginalCost { get; set; }
    public decimal? Value1FullCost { get; set; }
    public decimal? Value2MarginalCost { get; set; }
    public decimal? Value2FullCost { get; set; }
    public decimal? Value3MarginalCost { get; set; }
    public decimal? Value3FullCost { get; set; }
    public decimal? Value4MarginalCost { get; set; }
    public decimal? Value4FullCost { get; set; }
    public decimal? Value5MarginalCost { get; set; }
    public decimal? Value5FullCost { get; set; }
    public decimal? Value6MarginalCost { get; set; }
    public decimal? Value6FullCost { get; set; }
    public decimal? Value7MarginalCost { get; set; }
    public decimal? Value7FullCost { get; set; }
    public decimal? Value8MarginalCost { get; set; }
    public decimal? Value8FullCost { get; set; }
    public decimal? Value9MarginalCost { get; set; }
    public decimal? Value9FullCost { get; set; }
    public decimal? Value10MarginalCost { get; set; }
    public decimal? Value10FullCost { get; set; }
    public int? Version { get; set; }
    public int? CalculationNumberId { get; set; }
    /// <summary>
    /// BatchCalculationId and OneLevel have no column on CalculationPriceDB, so they must be filled
    /// from somewhere other than the price row; if left unset they read as null and false.
    /// </summary>
    public int? BatchCalculationId { get; set; }
    public bool OneLevel { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// The key (Nr, SortOrder) allows many lines per Nr, one per position. No navigation links these
/// lines to CalculationPriceDB, so any join to a price row has to match values explicitly.
/// </summary>
[Table("BEAS_OITM_CALCPRICE_SCHEMA")][PrimaryKey(nameof(Nr), nameof(SortOrder))][NotAuditable("Read-only calculation-schema breakdown; written by the BEAS calculation engine, not this service")][NoPermissionResource("Covered by 'batch-calculations'")]
internal class CalculationPriceSchemaDB
{
    [Column("NR")]
    public int Nr { get; set; }

    /// <summary>
    /// Because SortOrder is part of the key, two lines with the same Nr cannot share a position;
    /// inserting a duplicate pair fails on the key.
    /// </summary>
    [Column("SORTIERUNG")]
    public int SortOrder { get; set; }

    [Column("HEADER_ID")]
    public int? HeaderId { get; set; }

    /// <summary>
    /// Designation is both non-nullable and required, so any code creating the entity must set it.
    /// With nullable reference types in use, EF also treats the column as not nullable.
    /// </summary>
    [Column("BEZEICHNUNG")]
    [StringLength(255)]
    public required string Designation { get; set; }

    [Column("FARBE")]
    public int? Color { get; set; }

    /// <summary>
    /// Both cost values are nullable, so a line can carry a label and a color with no figures at
    /// all.
    /// </summary>
    [Column("GRENZKOSTEN_WERT")]
    public decimal? MarginalCostValue { get; set; }

    [Column("VOLLKOSTEN_WERT")]
    public decimal? FullCostValue { get; set; }
}

/// <summary>
/// Same members as CalculationPriceSchemaDB without the column mapping. Designation stays required
/// here too, so every object initializer that builds one must set it.
/// </summary>
public class CalculationPriceSchemaDto
{
    public int Nr { get; set; }
    public int SortOrder { get; set; }
    public int? HeaderId { get; set; }
    public required string Designation { get; set; }
    public int? Color { get; set; }
    public decimal? MarginalCostValue { get; set; }
    public decimal? FullCostValue { get; set; }
}
