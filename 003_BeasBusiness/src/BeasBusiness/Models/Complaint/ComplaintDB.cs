/*
 * Maps one row of the BEAS_RECLAMATION table to an Entity Framework Core entity that serves as the
 * complaint header. Every scalar column is nullable except the key. Column attributes tie each
 * property to its database column, and StringLength and Precision give the sizes of text and
 * decimal columns. Four navigation collections hold the position, origin, personnel and attachment
 * lines of the header; ComplaintTypeLineDB points back through its ComplaintId foreign key.
 * ComplaintDomain and ComplaintDto carry the same fields in another shape: Status, Kind and
 * Warranty are nullable ints here but non-nullable there, with Warranty as a bool.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Complaint.ComplaintAttachment;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Complaint;

/// <summary>
/// Complaint document — the aggregate root.
/// </summary>
[Table("BEAS_RECLAMATION")]
[PrimaryKey(nameof(Id))]
[Auditable("Complaint", Category = "Complaint")]
[PermissionResource("complaints", Module = "Documents", Category = "Complaint")]
internal class ComplaintDB
{
    /// <summary>
    /// Sole primary key, declared by the PrimaryKey attribute on the class; each type line repeats
    /// this value in its ComplaintId column and pairs it with a PositionId to form its own
    /// composite key.
    /// </summary>
    [Column("ID_NR")]
    public int Id { get; set; }

    /// <summary>
    /// Up to 20 characters, the same limit that ComplaintDomain.Validate checks for DocumentNumber.
    /// </summary>
    [Column("DOCUMENT_NO")]
    [StringLength(20)]
    public string? DocumentNumber { get; set; }

    /// <summary>
    /// Nullable here, while ComplaintDomain and ComplaintDto hold Status as a plain int, which
    /// ComplaintDomain.Validate rejects when negative.
    /// </summary>
    [Column("Status")]
    public int? Status { get; set; }

    /// <summary>Free text bound to the current status.</summary>
    [Column("STATUSINFO")]
    [StringLength(100)]
    public string? StatusInfo { get; set; }

    /// <summary>Kind of complaint: 1 = Sales, 2 = Purchase, 3 = Internal.</summary>
    [Column("TYP")]
    public int? Kind { get; set; }

    // ---- Base reference ------------------------------------------------

    [Column("BASEDOCENTRY")]
    public int? BaseDocEntry { get; set; }

    /// <summary>Line in the referenced document.</summary>
    [Column("BASELINENUM")]
    public int? BaseLineNumber { get; set; }

    /// <summary>
    /// BaseObjectType is limited to 20 characters, the same limit ComplaintDomain.Validate applies
    /// to it.
    /// </summary>
    [Column("BASEOBJTYPE")]
    [StringLength(20)]
    public string? BaseObjectType { get; set; }

    /// <summary>Document number of the referenced document.</summary>
    [Column("BaseDocNum")]
    public int? BaseDocumentNumber { get; set; }

    /// <summary>
    /// Work-order reference kept apart from the BaseDocEntry and BaseLineNumber pair above; both
    /// pairs are nullable, so a row may carry either pair, both or neither.
    /// </summary>
    [Column("BASEBELNR_ID")]
    public int? BaseWorkOrderId { get; set; }

    [Column("BASEBELPOS_ID")]
    public int? BaseWorkOrderPositionId { get; set; }

    // ---- Business partner ----------------------------------------------

    [Column("CardCode")]
    [StringLength(20)]
    public string? BusinessPartnerCode { get; set; }

    /// <summary>
    /// Stored as plain text next to BusinessPartnerCode; no navigation to a partner entity is
    /// declared here, so the name lives on the complaint row itself.
    /// </summary>
    [Column("CardName")]
    [StringLength(100)]
    public string? BusinessPartnerName { get; set; }

    // ---- Item / version / batch ----------------------------------------

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("ItemName")]
    [StringLength(200)]
    public string? ItemName { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? ItemVersion { get; set; }

    [Column("BatchNum")]
    [StringLength(40)]
    public string? BatchNumber { get; set; }

    // ---- Header dates and info -----------------------------------------

    [Column("CreateDate")]
    public DateTime? CreateDate { get; set; }

    /// <summary>
    /// CreateInfo and CreateUser belong to the header dates and map to different columns than the
    /// CreatedUser and CreatedTimestamp audit stamps further down.
    /// </summary>
    [Column("CREATEINFO")]
    [StringLength(100)]
    public string? CreateInfo { get; set; }

    [Column("CreateUser")]
    [StringLength(25)]
    public string? CreateUser { get; set; }

    /// <summary>
    /// FinishDate may be null; when both it and CreateDate are set, ComplaintDomain.Validate
    /// requires FinishDate not to be earlier.
    /// </summary>
    [Column("FinishDate")]
    public DateTime? FinishDate { get; set; }

    // ---- Project / Branch ----------------------------------------------

    [Column("PrjCode")]
    [StringLength(20)]
    public string? ProjectCode { get; set; }

    [Column("MaintenanceNr")]
    public int? MaintenanceNumber { get; set; }

    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    // ---- Complaint information -----------------------------------------

    [Column("RECLAMATIONSCUSTOMERORDER")]
    [StringLength(20)]
    public string? ComplaintNumber { get; set; }

    [Column("RECLAMATIONSDATUM")]
    public DateTime? ComplaintDate { get; set; }

    /// <summary>Complaint quantity, in ComplaintUnit.</summary>
    [Column("RECLAMATIONSMENGE")]
    [Precision(19, 6)]
    public decimal? ComplaintQuantity { get; set; }

    /// <summary>Unit of the complaint quantity (e.g. pcs).</summary>
    [Column("RECLAMATIONUNIT")]
    [StringLength(20)]
    public string? ComplaintUnit { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 19 digits, 6 of them after the decimal point, so the whole part has
    /// at most 13 digits: 1234567890123.123456 fits, while a 14-digit whole part does not.
    /// </summary>
    [Column("ORDERQUANTITY")]
    [Precision(19, 6)]
    public decimal? OrderQuantity { get; set; }

    /// <summary>
    /// DeclineQuantity, ReuseQuantity and FixQuantity are independent nullable columns; nothing in
    /// this entity ties their sum to ComplaintQuantity or OrderQuantity.
    /// </summary>
    [Column("DeclineQuantity")]
    [Precision(19, 6)]
    public decimal? DeclineQuantity { get; set; }

    [Column("ReuseQuantity")]
    [Precision(19, 6)]
    public decimal? ReuseQuantity { get; set; }

    [Column("FixQuantity")]
    [Precision(19, 6)]
    public decimal? FixQuantity { get; set; }

    /// <summary>
    /// No StringLength is given, unlike most text columns here, so no maximum length is declared
    /// for ComplaintInfo; Remarks1 and Remarks2 are the same.
    /// </summary>
    [Column("RECLAMATIONINFO")]
    public string? ComplaintInfo { get; set; }

    /// <summary>Remarks line 1.</summary>
    [Column("Remarks1")]
    public string? Remarks1 { get; set; }

    /// <summary>Remarks line 2.</summary>
    [Column("Remarks2")]
    public string? Remarks2 { get; set; }

    /// <summary>
    /// Held as a nullable int in the table, while ComplaintDomain and ComplaintDto expose Warranty
    /// as a bool.
    /// </summary>
    [Column("Warranty")]
    public int? Warranty { get; set; }

    /// <summary>
    /// Uses the same 19,6 precision as the quantities; ComplaintDomain.Validate rejects a negative
    /// TotalCosts.
    /// </summary>
    [Column("TOBALCOSTS")]
    [Precision(19, 6)]
    public decimal? TotalCosts { get; set; }

    // ---- Repair type ---------------------------------------------------

    [Column("REPAIR_ID")]
    [StringLength(20)]
    public string? RepairTypeCode { get; set; }

    // ---- User-defined fields (UDF1..UDF15 in BEAS_RECLAMATION) ---------

    [Column("UDF1")]
    [StringLength(100)]
    public string? Udf1 { get; set; }

    /// <summary>
    /// Udf1 through Udf15 each allow 100 characters and carry no further rule in this entity.
    /// </summary>
    [Column("UDF2")]
    [StringLength(100)]
    public string? Udf2 { get; set; }

    [Column("UDF3")]
    [StringLength(100)]
    public string? Udf3 { get; set; }

    [Column("UDF4")]
    [StringLength(100)]
    public string? Udf4 { get; set; }

    [Column("UDF5")]
    [StringLength(100)]
    public string? Udf5 { get; set; }

    [Column("UDF6")]
    [StringLength(100)]
    public string? Udf6 { get; set; }

    [Column("UDF7")]
    [StringLength(100)]
    public string? Udf7 { get; set; }

    [Column("UDF8")]
    [StringLength(100)]
    public string? Udf8 { get; set; }

    [Column("UDF9")]
    [StringLength(100)]
    public string? Udf9 { get; set; }

    [Column("UDF10")]
    [StringLength(100)]
    public string? Udf10 { get; set; }

    [Column("UDF11")]
    [StringLength(100)]
    public string? Udf11 { get; set; }

    [Column("UDF12")]
    [StringLength(100)]
    public string? Udf12 { get; set; }

    [Column("UDF13")]
    [StringLength(100)]
    public string? Udf13 { get; set; }

    [Column("UDF14")]
    [StringLength(100)]
    public string? Udf14 { get; set; }

    [Column("UDF15")]
    [StringLength(100)]
    public string? Udf15 { get; set; }

    // ---- Audit stamps --------------------------------------------------

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// CreatedUser and ModifiedUser allow 25 characters, the same as CreateUser in the header
    /// block.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// ModifiedTimestamp and ModifiedUser are plain mapped columns; nothing in this class fills
    /// them.
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    // ---- Navigation ----------------------------------------------------

    /// <summary>Affected positions.</summary>
    public virtual ICollection<ComplaintTypeLineDB> TypeLines { get; set; } = new HashSet<ComplaintTypeLineDB>();

    /// <summary>Origins of the complaint.</summary>
    public virtual ICollection<ComplaintOriginLineDB> OriginLines { get; set; } = new HashSet<ComplaintOriginLineDB>();

    /// <summary>Personnel involved in the complaint.</summary>
    public virtual ICollection<ComplaintPersonnelLineDB> PersonnelLines { get; set; } = new HashSet<ComplaintPersonnelLineDB>();

    /// <summary>Attachments collected for the complaint.</summary>
    public virtual ICollection<ComplaintAttachmentDB> Attachments { get; set; } = new HashSet<ComplaintAttachmentDB>();
}
