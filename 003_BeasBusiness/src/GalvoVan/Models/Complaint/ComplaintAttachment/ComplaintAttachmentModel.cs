/*
 * Maps complaint attachment rows in BEAS_RECLAMATION_DOKUMENT with a composite key of complaint
 * and position, marked auditable and guarded by the complaints permission resource.
 * ComplaintAttachmentDomain holds only the editable fields, without the stamps, and checks them in
 * Validate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Complaint.ComplaintAttachment;

[Table("BEAS_RECLAMATION_DOKUMENT")]
[PrimaryKey(nameof(ComplaintId), nameof(PositionId))]
[Auditable("ComplaintAttachment", Category = "Complaint")]
[PermissionResource("complaints", Category = "Complaint", Module = "Documents")]
internal class ComplaintAttachmentDB
{
    /// <summary>
    /// The first part of the composite key, and also the foreign key to the parent complaint.
    /// </summary>
    [Column("NR_ID")]
    public int ComplaintId { get; set; }

    [Column("POS")]
    public int PositionId { get; set; }

    [Column("INFO")]
    [StringLength(50)]
    public string? InfoText { get; set; }
    [Column("VERWEIS")]
    [StringLength(200)]
    public string? Reference { get; set; }
    /// <summary>Creation timestamp.</summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    /// <summary>Last-modified timestamp.</summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    // Navigation property
    [ForeignKey(nameof(ComplaintId))]
    public virtual ComplaintDB? Complaint { get; set; }
}

internal class ComplaintAttachmentDomain
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }
    public string? InfoText { get; set; }
    public string? Reference { get; set; }

    /// <summary>
    /// Collects every failed rule before throwing, so a caller sees all problems at once. For
    /// example, ComplaintId 0 with Reference null yields "ComplaintId is required. Reference is
    /// required." PositionId is not checked.
    /// </summary>
    public void Validate()
    {
        var msg = new List<string>();

        if (ComplaintId <= 0) msg.Add("ComplaintId is required.");

        if (string.IsNullOrWhiteSpace(Reference)) msg.Add("Reference is required.");
        // This length check matches StringLength(200) on VERWEIS. A blank value fails only the
        // required rule above.
        if (Reference != null && Reference.Length > 200)
            msg.Add("Reference must not exceed 200 characters.");
        // InfoText may be null or empty; only lengths over 50 fail, matching the INFO column.
        if (InfoText != null && InfoText.Length > 50)
            msg.Add("InfoText must not exceed 50 characters.");

        if (msg.Count > 0) throw new ValidationException(string.Join(" ", msg));
    }
}
