/*
 * Maps one row of BEAS_PK_BATCHKALK, the saved criteria of a batch-costing setup, through Entity
 * Framework Core. Each property binds to a named column, and each StringLength cap matches that
 * column's width. Id is the only key and the database generates it. Many yes/no options are stored
 * as one-character strings or nullable ints, while BatchCalculationDomain and BatchCalculationDto
 * expose them as bool, so mapping between the types has to convert them. The K_-prefixed columns
 * form a second set of price-list, reference, schema and valuation settings, exposed through the
 * Purchased-prefixed properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchCalculation;

/// <summary>
/// Batch calculation (BEAS_PK_BATCHKALK): the saved criteria of one batch-costing
/// configuration. Audited and permission-controlled through the
/// <c>[Auditable]</c>/<c>[PermissionResource]</c> attributes.
/// </summary>
[Table("BEAS_PK_BATCHKALK")]
[PrimaryKey(nameof(Id))]
[Auditable(nameof(BatchCalculation), Category = "Calculation")]
[PermissionResource("batch-calculations", Module = "Precalculation", Category = "Master Data")]
internal class BatchCalculationDB
{
    /// <summary>
    /// Identity column: EF Core leaves the value to the database, so a new entity holds 0 until
    /// SaveChanges inserts it and reads back the generated key.
    /// </summary>
    [Key]
    [Column("ID_NR")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// The 200-character cap is the same limit BatchCalculationDomain.Validate checks, after
    /// trimming, before a save.
    /// </summary>
    [Column("SHORTDESCRIPTION")]
    [StringLength(200)]
    public string? ShortDescription { get; set; }

    /// <summary>
    /// One character wide; Validate in the domain class rejects longer values. Nothing here limits
    /// which characters are allowed.
    /// </summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    [Column("BEMERKUNG")]
    [StringLength(100)]
    public string? Remark { get; set; }

    [Column("ITEMCODE_VON")]
    [StringLength(50)]
    public string? ItemCodeFrom { get; set; }

    [Column("ITEMCODE_BIS")]
    [StringLength(50)]
    public string? ItemCodeTo { get; set; }

    [Column("FilterItemUser")]
    [StringLength(255)]
    public string? FilterItemUser { get; set; }

    [Column("FORITEMCALCULATION")]
    [StringLength(50)]
    public string? ForItemCalculation { get; set; }

    [Column("FilterString")]
    [StringLength(255)]
    public string? FilterString { get; set; }

    /// <summary>
    /// Nullable int, unlike the string filter columns around it.
    /// </summary>
    [Column("FilterIncomingGoods")]
    public int? FilterIncomingGoods { get; set; }

    [Column("ARTIKELGRUPPE")]
    [StringLength(255)]
    public string? ItemGroup { get; set; }

    [Column("GRUPPE")]
    [StringLength(255)]
    public string? Group { get; set; }

    [Column("ARTIKELEIGENSCHAFT")]
    [StringLength(200)]
    public string? ItemProperty { get; set; }

    [Column("VARIANT")]
    [StringLength(1)]
    public string? Variant { get; set; }

    /// <summary>
    /// One-character flag stored as a string, while the domain and DTO hold it as bool.
    /// ManufacturedPart and PurchasedPart follow the same pattern.
    /// </summary>
    [Column("KALKPR")]
    [StringLength(1)]
    public string? EnterCalculationPrice { get; set; }

    [Column("PREISLISTE")]
    [StringLength(50)]
    public string? PriceListName { get; set; }

    [Column("PREISLISTNUM")]
    [StringLength(6)]
    public string? PriceListNumber { get; set; }

    [Column("BEZUG")]
    [StringLength(6)]
    public string? Reference { get; set; }

    [Column("KALKPR_BEZUG")]
    [StringLength(6)]
    public string? CalculationPriceReference { get; set; }

    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }

    [Column("MATERIALBEWERTUNG")]
    [StringLength(6)]
    public string? MaterialValuation { get; set; }

    [Column("MATERIALBEWERTUNG2")]
    [StringLength(6)]
    public string? MaterialValuation2 { get; set; }

    [Column("EIGENTEIL")]
    [StringLength(1)]
    public string? ManufacturedPart { get; set; }

    [Column("K_KALKPR")]
    [StringLength(1)]
    public string? PurchasedEnterCalculationPrice { get; set; }

    /// <summary>
    /// From here to PurchasedMaterialValuation2, each K_ column pairs with the unprefixed column of
    /// the same name above.
    /// </summary>
    [Column("K_PREISLISTE")]
    [StringLength(50)]
    public string? PurchasedPriceListName { get; set; }

    [Column("K_PREISLISTNUM")]
    [StringLength(6)]
    public string? PurchasedPriceListNumber { get; set; }

    [Column("K_BEZUG")]
    [StringLength(5)]
    public string? PurchasedReference { get; set; }

    [Column("K_KALKPR_BEZUG")]
    [StringLength(6)]
    public string? PurchasedCalculationPriceReference { get; set; }

    [Column("K_SCHEMA_ID")]
    [StringLength(20)]
    public string? PurchasedSchemaId { get; set; }

    [Column("K_MATERIALBEWERTUNG")]
    [StringLength(6)]
    public string? PurchasedMaterialValuation { get; set; }

    [Column("K_MATERIALBEWERTUNG2")]
    [StringLength(6)]
    public string? PurchasedMaterialValuation2 { get; set; }

    [Column("KAUFTEIL")]
    [StringLength(1)]
    public string? PurchasedPart { get; set; }

    /// <summary>
    /// The flag columns from here through SaveFull are nullable ints. The domain's bool cannot
    /// represent null, so a mapping has to decide what null becomes and what it writes back.
    /// </summary>
    [Column("ONELEVEL")]
    public int? OneLevel { get; set; }

    [Column("ONELEVELLINKED")]
    public int? OneLevelLinked { get; set; }

    [Column("LOCKEDITEMS")]
    public int? IncludeLockedItems { get; set; }

    [Column("AUTOMATICCALC")]
    public int? AutomaticCalculation { get; set; }

    [Column("IN1TASK")]
    public int? InOneTask { get; set; }

    [Column("CALC_PER_WAREHOUSE")]
    public int? CalculatePerWarehouse { get; set; }

    [Column("SPECIALPRICE")]
    public int? SpecialPrice { get; set; }

    [Column("BLANKETAGREEMENTPRICE")]
    public int? BlanketAgreementPrice { get; set; }

    [Column("SaveFull")]
    public int? SaveFull { get; set; }

    /// <summary>
    /// One free-text string of up to 1024 characters, the same limit Validate enforces.
    /// </summary>
    [Column("WHSCODES")]
    [StringLength(1024)]
    public string? WarehouseCodes { get; set; }

    [Column("VRI")]
    public int? Vri { get; set; }

    /// <summary>
    /// Stays int? in the domain and DTO, so unlike the flags above it is passed through without
    /// conversion to bool.
    /// </summary>
    [Column("FLAG_ERROR")]
    public int? ErrorFlag { get; set; }

    [Column("STATUSINFO")]
    [StringLength(40)]
    public string? StatusInfo { get; set; }

    [Column("VERSIONID")]
    [StringLength(20)]
    public string? VersionId { get; set; }

    /// <summary>
    /// Audit columns: ERF marks creation and AND the last change. BatchCalculationDomain has no
    /// counterpart for them; only the DTO carries them.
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
