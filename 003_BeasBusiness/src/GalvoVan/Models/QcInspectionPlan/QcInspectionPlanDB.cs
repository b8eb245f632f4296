/*
 * Maps the header row of a QC inspection plan to the BEAS_QSARTIKELHAUPT table for Entity
 * Framework Core, one row per item code and KND_ID customer value. Its columns cover the validity
 * window and how often to measure, either every so many pieces or every so many minutes. They also
 * cover printing, pictures, an extended characteristic type given by values, SQL or script text,
 * the release record, plan-level settings kept as nullable integer flags, fifteen free text
 * fields, and created and modified stamps. Attachment rows in BEAS_QSATTACHMENT repeat the same
 * two key columns and add a position and a line. The cross-reference result is keyed by the same
 * ItemCode and CustomerId pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// PermissionResource registers 'qc-inspection-plans' under Quality Control and Master Data, and
/// the attachment entity points to that name instead of declaring its own. The class-level
/// PrimaryKey sets the composite key order to ItemCode then CustomerId, and the [Key] attributes on
/// both properties mark the same two columns. Both are required, so every new instance must set
/// them, and a second instance with the same pair cannot be tracked by one context alongside the
/// first. The StringLength values set column sizes in the model, e.g. 50 for ItemCode and 100 for
/// each UDF, and EF Core itself does not check them before saving.
/// </summary>
[PermissionResource("qc-inspection-plans", Category = "Quality Control", Module = "Master Data")]
[Auditable("QcInspectionPlan", Category = "QualityControl")]
[Table("BEAS_QSARTIKELHAUPT")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId))]
internal class QcInspectionPlanDB
{
    #region Primary Key Properties

    /// <summary>
    /// Item/Defect Code (Primary Key)
    /// </summary>
    [Key]
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Customer Number (Primary Key)
    /// </summary>
    [Key]
    [Column("KND_ID")]
    [StringLength(20)]
    public required string CustomerId { get; set; }

    #endregion

    #region Standard Properties

    /// <summary>
    /// Valid From Date
    /// </summary>
    [Column("GUELTIG_AB")]
    public DateTime? ValidFrom { get; set; }

    /// <summary>
    /// Valid To Date
    /// </summary>
    [Column("GUELTIG_BIS")]
    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// Measurement every X pieces
    /// </summary>
    [Column("MESSUNG_ALLE_STK")]
    public decimal? MeasurementEveryPcs { get; set; }

    /// <summary>
    /// Measurement every X minutes
    /// </summary>
    [Column("MESSUNG_ALLE_MIN")]
    public decimal? MeasurementEveryMin { get; set; }

    /// <summary>
    /// Info text
    /// </summary>
    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

    /// <summary>
    /// Print Flag (Drucken: Y=yes, N=no, blank=ask)
    /// </summary>
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }

    /// <summary>
    /// Picture 1 path
    /// </summary>
    [Column("BILD1")]
    [StringLength(100)]
    public string? Image1 { get; set; }

    /// <summary>
    /// Picture 2 path
    /// </summary>
    [Column("BILD2")]
    [StringLength(100)]
    public string? Image2 { get; set; }

    /// <summary>
    /// Picture 3 path
    /// </summary>
    [Column("BILD3")]
    [StringLength(100)]
    public string? Image3 { get; set; }

    /// <summary>
    /// Type Name for extended characteristics
    /// </summary>
    [Column("TYPNAME")]
    [StringLength(100)]
    public string? TypeName { get; set; }

    /// <summary>
    /// Type Values (Pipe-separated values)
    /// </summary>
    [Column("TYPVALUES")]
    public string? TypeValues { get; set; }

    /// <summary>
    /// Type SQL
    /// </summary>
    [Column("TYPSQL")]
    public string? TypeSql { get; set; }

    /// <summary>
    /// Type Script (JavaScript)
    /// </summary>
    [Column("TYPSCRIPT")]
    public string? TypeScript { get; set; }

    /// <summary>
    /// Script (JavaScript before saving)
    /// </summary>
    [Column("SCRIPT")]
    public string? Script { get; set; }

    /// <summary>
    /// Per Serial Number
    /// </summary>
    [Column("PERSERIALNUMBER")]
    public int? PerSerialNumber { get; set; }

    /// <summary>
    /// Color Id for the Inspection Plan item
    /// </summary>
    [Column("COLORID")]
    public int? ColorId { get; set; }

    /// <summary>
    /// Bitmap name
    /// </summary>
    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }

    /// <summary>
    /// Recording type
    /// </summary>
    [Column("RecordingType")]
    public int? RecordingType { get; set; }

    /// <summary>
    /// Group Id
    /// </summary>
    [Column("GROUPID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    /// <summary>
    /// Qc Plan Version
    /// </summary>
    [Column("QcPlanVersion")]
    [StringLength(20)]
    public string? QcPlanVersion { get; set; }

    /// <summary>
    /// Qc Release Status (1 if released, otherwise null/0)
    /// </summary>
    [Column("QcReleased")]
    public int? QcReleased { get; set; }

    /// <summary>
    /// Qc Released From User (USER_SIGNATURE)
    /// </summary>
    [Column("QcReleasedFromUser")]
    public int? QcReleasedFromUser { get; set; }

    /// <summary>
    /// Qc Released From User Name (USER_CODE)
    /// </summary>
    [Column("QcReleasedFromUserName")]
    [StringLength(50)]
    public string? QcReleasedFromUserName { get; set; }

    /// <summary>
    /// Qc Released Date
    /// </summary>
    [Column("QcReleasedDate")]
    public DateTime? QcReleasedDate { get; set; }

    #endregion

    #region Calculated Plan Settings

    /// <summary>
    /// Measuring Release (Freigabe Messen)
    /// </summary>
    [Column("MeasuringRelease")]
    public int? MeasuringRelease { get; set; }

    /// <summary>
    /// Measuring Eletctronic Signature (E-Signatur Messen)
    /// </summary>
    [Column("MeasuringESignature")]
    public int? MeasuringESignature { get; set; }

    /// <summary>
    /// Measuring Evaluation Mandatory (Auswertung Pflichtfeld)
    /// </summary>
    [Column("MeasuringEvaluationMandatory")]
    public int? MeasuringEvaluationMandatory { get; set; }

    /// <summary>
    /// Release Batchnum Status (Charge freigeben)
    /// </summary>
    [Column("ReleaseBatchnumStatus")]
    public int? ReleaseBatchnumStatus { get; set; }

    /// <summary>
    /// Order Release (Freigabe Auftrag)
    /// </summary>
    [Column("OrderRelease")]
    public int? OrderRelease { get; set; }

    /// <summary>
    /// Order E-Signature (E-Signatur Auftrag)
    /// </summary>
    [Column("OrderESignature")]
    public int? OrderESignature { get; set; }

    /// <summary>
    /// Order Evaluation Mandatory (Auswertung Pflichtfeld)
    /// </summary>
    [Column("OrderEvaluationMandatory")]
    public int? OrderEvaluationMandatory { get; set; }

    /// <summary>
    /// Close Order Automatic (Auftrag schließen)
    /// </summary>
    [Column("CloseOrderAutomatic")]
    public int? CloseOrderAutomatic { get; set; }

    /// <summary>
    /// Transfer Mandatory (Bestätigung Pflicht)
    /// </summary>
    [Column("TransferMandatory")]
    public int? TransferMandatory { get; set; }

    /// <summary>
    /// Transfer Only Released (nur freigegebene)
    /// </summary>
    [Column("TransferOnlyReleased")]
    public int? TransferOnlyReleased { get; set; }

    /// <summary>
    /// Transfer On All WhsCode (auf allen Warehouse übertragen)
    /// </summary>
    [Column("TransferOnAllWhs")]
    public int? TransferOnAllWhs { get; set; }

    /// <summary>
    /// Plan Settings UDF 1
    /// </summary>
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    /// <summary>
    /// Plan Settings UDF 2
    /// </summary>
    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    /// <summary>
    /// Plan Settings UDF 3
    /// </summary>
    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    /// <summary>
    /// Plan Settings UDF 4
    /// </summary>
    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    /// <summary>
    /// Plan Settings UDF 5
    /// </summary>
    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }

    /// <summary>
    /// Plan Settings UDF 6
    /// </summary>
    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }

    /// <summary>
    /// Plan Settings UDF 7
    /// </summary>
    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }

    /// <summary>
    /// Plan Settings UDF 8
    /// </summary>
    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }

    /// <summary>
    /// Plan Settings UDF 9
    /// </summary>
    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }

    /// <summary>
    /// Plan Settings UDF 10
    /// </summary>
    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }

    /// <summary>
    /// Plan Settings UDF 11
    /// </summary>
    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }

    /// <summary>
    /// Plan Settings UDF 12
    /// </summary>
    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }

    /// <summary>
    /// Plan Settings UDF 13
    /// </summary>
    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }

    /// <summary>
    /// Plan Settings UDF 14
    /// </summary>
    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }

    /// <summary>
    /// Plan Settings UDF 15
    /// </summary>
    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }

    #endregion

    #region Audit Properties (BeasBaseEntity)

    /// <summary>
    /// Created Timestamp
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Created User
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Modified Timestamp
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Modified User
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    #endregion
}
