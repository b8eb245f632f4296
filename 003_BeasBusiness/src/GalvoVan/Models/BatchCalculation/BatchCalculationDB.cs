/*
 * Maps the batch calculation header table for Entity Framework Core, with one object per saved set
 * of batch precalculation criteria. Column attributes tie each property to its table column, and
 * StringLength sets the maximum length that the model and DataAnnotations validation apply. Yes/no
 * options are stored either as one-character strings or as nullable ints, while
 * BatchCalculationDomain and BatchCalculationDto hold the same options as bool. Whatever maps
 * between these classes therefore has to translate the values and pick one for null. The class is
 * marked for auditing and for permission checks under the batch-calculations resource, and it
 * reaches its run rows through the Runs collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchCalculation;

// BEAS_PK_BATCHKALK is the batch calculation header, one row per saved batch precalculation.
[Table("BEAS_PK_BATCHKALK")]
[PrimaryKey(nameof(Id))]
[Auditable("BatchCalculation", Category = nameof(AuditCategory.Calculation))]
[PermissionResource("batch-calculations", Category = nameof(PermissionCategory.Calculation), Module = nameof(PermissionModule.Precalculation))]
internal class BatchCalculationDB
{
    /// <summary>
    /// The database assigns this value on insert, so a new entity keeps 0 until Entity Framework
    /// reads the generated key back after saving.
    /// </summary>
    [Key]
    [Column("ID_NR")]
    // ID_NR is the table's own identity column.
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    /// <summary>
    /// Limited to 200 characters, the same limit BatchCalculationDomain.Validate applies to the
    /// trimmed text.
    /// </summary>
    [Column("SHORTDESCRIPTION")]
    [StringLength(200)]
    public string? ShortDescription { get; set; }

    /// <summary>
    /// One character, matching the single-character check in BatchCalculationDomain.Validate.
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

    /// <summary>
    /// ForItemCalculation is carried here and in BatchCalculationDto but has no property on
    /// BatchCalculationDomain.
    /// </summary>
    [Column("FORITEMCALCULATION")]
    [StringLength(50)]
    public string? ForItemCalculation { get; set; }

    [Column("FilterString")]
    [StringLength(255)]
    public string? FilterString { get; set; }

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
    /// Stored as a one-character string, while BatchCalculationDomain holds this option as a bool.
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
    /// From here the options are nullable ints in the table but bool in the domain and DTO, so a
    /// null has to be mapped to either true or false.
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
    /// Holds up to 1024 characters, the same limit BatchCalculationDomain.Validate enforces.
    /// </summary>
    [Column("WHSCODES")]
    [StringLength(1024)]
    public string? WarehouseCodes { get; set; }

    [Column("VRI")]
    public int? Vri { get; set; }

    [Column("FLAG_ERROR")]
    public int? ErrorFlag { get; set; }

    [Column("STATUSINFO")]
    [StringLength(40)]
    public string? StatusInfo { get; set; }

    [Column("VERSIONID")]
    [StringLength(20)]
    public string? VersionId { get; set; }

    /// <summary>
    /// The created and modified audit columns appear in BatchCalculationDto but not in
    /// BatchCalculationDomain.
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

    /// <summary>
    /// Navigation to this header's run rows; it starts as an empty list, so code can add runs to a
    /// new entity without a null check.
    /// </summary>
    public virtual ICollection<BatchCalculationHeaderDB> Runs { get; set; } = new List<BatchCalculationHeaderDB>();
}
