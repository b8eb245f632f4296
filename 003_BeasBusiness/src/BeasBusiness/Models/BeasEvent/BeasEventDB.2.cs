/*
 * Maps table BEAS_EVENT onto an EF Core entity keyed by EventNumber. Each row carries a subject,
 * long text, target user, status, user action, and the user and timestamp of the last change.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BeasEvent;

/// <summary>
/// EF Entity for the BEAS in-application event/message log (table BEAS_EVENT).
/// </summary>
[Table("BEAS_EVENT")]
[PrimaryKey(nameof(EventNumber))]
[NotAuditable("Append-only BEAS event/message log written by the BEAS backend; the table itself is the audit trail and is high-volume.")]
[NoPermissionResource("Internal application event log")]
internal class BeasEventDB
{
    [Key]
    [Column("EVENTNUMBER")]
    public int EventNumber { get; set; }

    [Column("Subject")]
    [StringLength(255)]
    public string? Subject { get; set; }

    [Column("LONGTEXT")]
    public string? LongText { get; set; }

    [Column("TOUSER")]
    public int? ToUser { get; set; }

    /// <summary>
    /// Status is a plain nullable int, and the entity enforces no range on it.
    /// </summary>
    [Column("Status")]
    public int? Status { get; set; }

    [Column("UserAction")]
    [StringLength(30)]
    public string? UserAction { get; set; }

    /// <summary>
    /// ANDUSER and ANDTSTAMP surface as ChangedUser and ChangedTimestamp, and the user name is
    /// limited to 25 characters.
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ChangedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ChangedTimestamp { get; set; }
}
