/*
 * Maps personnel lines of a complaint in BEAS_RECLAMATION_CAUSERUSER, keyed by complaint and
 * position and tied to ComplaintDB, and guarded by the complaints permission resource. The DTO's
 * Personnel field corresponds to PersonnelCode here, stored in PERS_ID with a limit of 20
 * characters. ComplaintPersonnelLineDomain.Validate collects every rule failure and throws a
 * single ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Complaint.ComplaintPersonnelLine;

[Table("BEAS_RECLAMATION_CAUSERUSER")]
[PrimaryKey(nameof(ComplaintId), nameof(PositionId))]
[NotAuditable("Line of an audited document; BEAS_RECLAMATION_CAUSERUSER has no audit columns and the complaint header carries the stamps for the whole document.")]
[PermissionResource("complaints", Category = "Complaint", Module = "Documents")]
internal class ComplaintPersonnelLineDB
{
    [Column("ID_NR")]
    public int ComplaintId { get; set; }

    [Column("POS_ID")]
    public int PositionId { get; set; }

    /// <summary>
    /// The 20-character limit here matches the check in Validate.
    /// </summary>
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonnelCode { get; set; }
    [Column("INFOTEXT")]
    [StringLength(100)]
    public string? InfoText { get; set; }
    [Column("PERCENT_ID")]
    public int? SharePercent { get; set; }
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

    // Navigation property
    [ForeignKey(nameof(ComplaintId))]
    public virtual ComplaintDB? Complaint { get; set; }
}

internal class ComplaintPersonnelLineDomain
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }
    public string? PersonnelCode { get; set; }
    public string? InfoText { get; set; }
    public int? SharePercent { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }

    /// <summary>
    /// Messages accumulate in order: complaint id, personnel code, info text, then share percent. A
    /// line with ComplaintId 0 and SharePercent 150 therefore reports two messages in one
    /// exception.
    /// </summary>
    public void Validate()
    {
        var msg = new List<string>();

        if (ComplaintId <= 0) msg.Add("ComplaintId is required.");

        // Null, empty and blank codes all fail as missing; the length rule runs independently, so
        // a 21-character code reports only the length message.
        if (string.IsNullOrWhiteSpace(PersonnelCode)) msg.Add("Personnel is required.");
        if (PersonnelCode != null && PersonnelCode.Length > 20)
            msg.Add("Personnel must not exceed 20 characters.");
        if (InfoText != null && InfoText.Length > 100)
            msg.Add("InfoText must not exceed 100 characters.");
        // SharePercent is optional, and any set value outside 0 to 100 is rejected.
        if (SharePercent.HasValue && (SharePercent.Value < 0 || SharePercent.Value > 100))
            msg.Add("SharePercent must be between 0 and 100.");

        if (msg.Count > 0) throw new ValidationException(string.Join(" ", msg));
    }
}
