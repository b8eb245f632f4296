/*
 * Maps origin lines of a complaint in BEAS_RECLAMATION_CAUSER, keyed by complaint and position and
 * linked to ComplaintDB, and guarded by the complaints permission resource. The domain object
 * carries the same fields as the entity but names the origin ComplaintOriginCode, where the DTO
 * uses ComplaintOrigin. Validate gathers every rule failure into one ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Complaint.ComplaintOriginLine;

[Table("BEAS_RECLAMATION_CAUSER")]
[PrimaryKey(nameof(ComplaintId), nameof(PositionId))]
[NotAuditable("Line of an audited document; BEAS_RECLAMATION_CAUSER has no audit columns and the complaint header carries the stamps for the whole document.")]
[PermissionResource("complaints", Category = "Complaint", Module = "Documents")]
internal class ComplaintOriginLineDB
{
    [Column("ID_NR")]
    public int ComplaintId { get; set; }

    [Column("POS_ID")]
    public int PositionId { get; set; }

    [Column("CAUSER_ID")]
    [StringLength(25)]
    public string? ComplaintOriginCode { get; set; }
    [Column("INFOTEXT")]
    [StringLength(100)]
    public string? InfoText { get; set; }
    /// <summary>
    /// Nullable; Validate and the DTO's Range attribute both limit a set value to 0 through 100.
    /// </summary>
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

internal class ComplaintOriginLineDomain
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }
    public string? ComplaintOriginCode { get; set; }
    public string? InfoText { get; set; }
    public int? SharePercent { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }

    /// <summary>
    /// Builds a list of messages and throws once, joined by spaces. A PositionId of 0 is allowed,
    /// and the four user fields are not checked here.
    /// </summary>
    public void Validate()
    {
        var msg = new List<string>();

        if (ComplaintId <= 0) msg.Add("ComplaintId is required.");

        // A whitespace-only code such as "  " fails this rule but passes the length rule below. A
        // 26-character code fails only the length rule.
        if (string.IsNullOrWhiteSpace(ComplaintOriginCode)) msg.Add("ComplaintOrigin is required.");
        if (ComplaintOriginCode != null && ComplaintOriginCode.Length > 25)
            msg.Add("ComplaintOrigin must not exceed 25 characters.");
        if (InfoText != null && InfoText.Length > 100)
            msg.Add("InfoText must not exceed 100 characters.");
        // A null value skips this check. A value of 0 or 100 passes, while -1 or 101 adds the
        // message.
        if (SharePercent.HasValue && (SharePercent.Value < 0 || SharePercent.Value > 100))
            msg.Add("SharePercent must be between 0 and 100.");

        if (msg.Count > 0) throw new ValidationException(string.Join(" ", msg));
    }
}
