/*
 * Maps one row of the inspection plan header table BEAS_QSARTIKELHAUPT to an Entity Framework Core
 * entity, identified by the pair of item code and customer ID. The class attributes register it as
 * the read-only permission resource "qc-inspection-plans" and mark it for auditing under the
 * QualityControl category. Most property names differ from the database column names, so queries
 * use the property names while each Column attribute supplies the stored name. QcInspectionPlanDto
 * mirrors these properties and adds group, plan-reference and Reference fields that no column here
 * provides.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// Entity for accessing inspection plan data (BEAS_QSARTIKELHAUPT) from SAP HANA.
/// </summary>
[PermissionResource("qc-inspection-plans",
    Category = "Master Data",
    Module = "Quality",
    ReadOnly = true
)]
[Table("BEAS_QSARTIKELHAUPT")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId))]
[Auditable("QcInspectionPlan", Category = "QualityControl")]
internal class QcInspectionPlanDB
{
    /// <summary>
    /// ItemCode and CustomerId together form the key, in the order the PrimaryKey attribute lists
    /// them. A lookup by item code alone can therefore match several rows, one per customer ID. The
    /// required modifier makes any object initializer set both values.
    /// </summary>
    [Key]
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Key]
    [Column("KND_ID")]
    [StringLength(20)]
    public required string CustomerId { get; set; }

    /// <summary>
    /// ValidFrom and ValidTo are both nullable, and nothing in this type checks that ValidFrom
    /// comes before ValidTo.
    /// </summary>
    [Column("GUELTIG_AB")]
    public DateTime? ValidFrom { get; set; }

    [Column("GUELTIG_BIS")]
    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// Neither measurement interval has a Precision attribute, so its scale follows the provider
    /// conventions or the existing column, unlike the six-decimal values on plan positions.
    /// </summary>
    [Column("MESSUNG_ALLE_STK")]
    public decimal? MeasurementEveryPcs { get; set; }

    [Column("MESSUNG_ALLE_MIN")]
    public decimal? MeasurementEveryMin { get; set; }

    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

    /// <summary>
    /// A StringLength of 1 limits this flag to a single character.
    /// </summary>
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }

    [Column("BILD1")]
    [StringLength(100)]
    public string? Image1 { get; set; }

    [Column("BILD2")]
    [StringLength(100)]
    public string? Image2 { get; set; }

    [Column("BILD3")]
    [StringLength(100)]
    public string? Image3 { get; set; }

    [Column("TYPNAME")]
    [StringLength(100)]
    public string? TypeName { get; set; }

    /// <summary>
    /// TypeValues, TypeSql, TypeScript and Script have no StringLength, so Entity Framework sets no
    /// maximum length for them.
    /// </summary>
    [Column("TYPVALUES")]
    public string? TypeValues { get; set; }

    [Column("TYPSQL")]
    public string? TypeSql { get; set; }

    [Column("TYPSCRIPT")]
    public string? TypeScript { get; set; }

    [Column("SCRIPT")]
    public string? Script { get; set; }

    [Column("PERSERIALNUMBER")]
    public int? PerSerialNumber { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }

    [Column("RecordingType")]
    public int? RecordingType { get; set; }

    [Column("GROUPID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    [Column("QcPlanVersion")]
    [StringLength(20)]
    public string? QcPlanVersion { get; set; }

    /// <summary>
    /// The release, signature, evaluation and transfer settings are nullable ints, so a NULL in the
    /// database reads as null rather than 0.
    /// </summary>
    [Column("QcReleased")]
    public int? QcReleased { get; set; }

    [Column("QcReleasedFromUser")]
    public int? QcReleasedFromUser { get; set; }

    [Column("QcReleasedFromUserName")]
    [StringLength(50)]
    public string? QcReleasedFromUserName { get; set; }

    [Column("QcReleasedDate")]
    public DateTime? QcReleasedDate { get; set; }

    [Column("MeasuringRelease")]
    public int? MeasuringRelease { get; set; }

    [Column("MeasuringESignature")]
    public int? MeasuringESignature { get; set; }

    [Column("MeasuringEvaluationMandatory")]
    public int? MeasuringEvaluationMandatory { get; set; }

    [Column("ReleaseBatchnumStatus")]
    public int? ReleaseBatchnumStatus { get; set; }

    [Column("OrderRelease")]
    public int? OrderRelease { get; set; }

    [Column("OrderESignature")]
    public int? OrderESignature { get; set; }

    [Column("OrderEvaluationMandatory")]
    public int? OrderEvaluationMandatory { get; set; }

    [Column("CloseOrderAutomatic")]
    public int? CloseOrderAutomatic { get; set; }

    [Column("TransferMandatory")]
    public int? TransferMandatory { get; set; }

    [Column("TransferOnlyReleased")]
    public int? TransferOnlyReleased { get; set; }

    [Column("TransferOnAllWhs")]
    public int? TransferOnAllWhs { get; set; }

    /// <summary>
    /// UDF1 to UDF15 are fifteen free text columns, each limited to 100 characters.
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
    /// Creation and change stamps, with user names limited to 25 characters.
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
