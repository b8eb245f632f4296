using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Complaint.ComplaintTypeLine;

/// <summary>
/// Position line of a complaint — one row per affected type.
/// </summary>
[Table("BEAS_RECLAMATION_TYP")]
[PrimaryKey(nameof(ComplaintId), nameof(PositionId))]
[NotAuditable("Line of an audited document; BEAS_RECLAMATION_TYP has no audit columns and the complaint header carries the stamps for the whole document.")]
[PermissionResource("complaints", Module = "Documents", Category = "Complaint")]
internal class ComplaintTypeLineDB
{
    /// <summary>FK to <see cref="ComplaintDB.Id"/>.</summary>
    [Column("ID_NR")]
    public int ComplaintId { get; set; }

    /// <summary>Position within the complaint, unique per (ID_NR, POS_ID).</summary>
    [Column("POS_ID")]
    public int PositionId { get; set; }

    /// <summary>
    /// Length 20 fits the code width used for other short codes in the complaint tables.
    /// </summary>
    [Column("TYP_ID")]
    [StringLength(20)]
    public string? ComplaintTypeCode { get; set; }

    /// <summary>Free text attached to the position.</summary>
    [Column("INFOTEXT")]
    [StringLength(100)]
    public string? InfoText { get; set; }

    // ---- User-defined fields -------------------------------------------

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

    /// <summary>
    /// Names ComplaintId as the foreign key, so the relationship uses ID_NR and a line cannot exist
    /// without an existing complaint id.
    /// </summary>
    [ForeignKey("ComplaintId")]
    public virtual ComplaintDB? Complaint { get; set; }
}
