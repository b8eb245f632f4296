/*
 * Maps each row of the BEAS_MRP_ORDER table to an Entity Framework Core entity, one property per
 * column, with the database-assigned INTNR value as the single key. Every column besides the key
 * is nullable, so a row read from the table may leave any field empty. The class attributes
 * exclude the entity from auditing and from having its own permission resource, pointing to the
 * mrp-scenarios resource instead. Length and precision attributes set the column sizes that Entity
 * Framework uses and that validation checks.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpOrder;

[Table("BEAS_MRP_ORDER")]
[PrimaryKey(nameof(Id))]
[NotAuditable("MRP-generated planned orders; transient")]
[NoPermissionResource("Covered by 'mrp-scenarios'", CoveredBy = "mrp-scenarios")]
internal class MrpOrderDB
{
    // beas_sql_select_mrp_order enumerates INTNR, so it is the row identity.
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("INTNR")]
    public int Id { get; set; }

    /// <summary>
    /// Precision(19, 6) makes the column decimal(19,6): up to 13 digits before the point and 6
    /// after, so 1234.5 is held as 1234.500000; Price, Length, Width and Height use the same scale.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    /// <summary>
    /// BaseDocEntry, BaseLine, BaseLine2, BaseType and BaseDocNum are separate nullable columns
    /// with no foreign key or navigation declared here, so nothing in the model links an order row
    /// to its base document.
    /// </summary>
    [Column("BASEDOCENTRY")]
    public int? BaseDocEntry { get; set; }

    [Column("BaseLine")]
    public int? BaseLine { get; set; }

    [Column("BASELINE2")]
    public int? BaseLine2 { get; set; }

    /// <summary>
    /// One-character code; StringLength(1) caps both the column and validated input at a single
    /// character.
    /// </summary>
    [Column("BaseType")]
    [StringLength(1)]
    public string? BaseType { get; set; }

    [Column("Status")]
    public int? Status { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? Typ { get; set; }

    [Column("CardCode")]
    [StringLength(20)]
    public string? CardCode { get; set; }

    [Column("Price")]
    [Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("Currency")]
    [StringLength(20)]
    public string? Currency { get; set; }

    [Column("DELIVERYDATE")]
    public DateTime? DeliveryDate { get; set; }

    [Column("WhsCode")]
    [StringLength(20)]
    public string? WhsCode { get; set; }

    [Column("BaseDocNum")]
    public int? BaseDocNum { get; set; }

    [Column("INFO")]
    [StringLength(100)]
    public string? Info { get; set; }

    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }

    /// <summary>
    /// Held as a nullable int here but as a non-nullable bool in MrpOrderDto, so mapping between
    /// the two must decide how null and each number become true or false.
    /// </summary>
    [Column("Confirmed")]
    public int? Confirmed { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("FATYP")]
    [StringLength(20)]
    public string? ProductionType { get; set; }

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

    [Column("ZUSATZTEXT")]
    [StringLength(100)]
    public string? AdditionalText { get; set; }

    [Column("SHORTVARIANT")]
    [StringLength(1)]
    public string? ShortVariant { get; set; }

    [Column("VRI")]
    public int? Configuration { get; set; }

    [Column("ISCROSSPRC")]
    [StringLength(1)]
    public string? IsGrossPrice { get; set; }

    [Column("LENGTH")]
    [Precision(19, 6)]
    public decimal? Length { get; set; }

    [Column("Width")]
    [Precision(19, 6)]
    public decimal? Width { get; set; }

    [Column("Height")]
    [Precision(19, 6)]
    public decimal? Height { get; set; }

    /// <summary>
    /// BinCode allows 228 characters, the same limit MrpMakeRequestDto puts on its BinCode.
    /// </summary>
    [Column("BINCODE")]
    [StringLength(228)]
    public string? BinCode { get; set; }

    [Column("WMS_PRODLINE")]
    [StringLength(50)]
    public string? ProductionLine { get; set; }

    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    [Column("PRJUID")]
    public int? ProjectUid { get; set; }

    [Column("PrcCode")]
    [StringLength(20)]
    public string? ProfitCenter { get; set; }

    [Column("AgrNo")]
    public int? BlanketAgreementNo { get; set; }

    /// <summary>
    /// The creation and change stamps are plain nullable columns, with up to 25 characters for each
    /// user name.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedOn { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedBy { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedOn { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedBy { get; set; }
}
