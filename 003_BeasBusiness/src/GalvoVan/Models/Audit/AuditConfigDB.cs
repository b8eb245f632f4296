using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Audit;

/// <summary>
/// Per-entity audit configuration. One row per auditable [Auditable] entity that
/// can be toggled via the audit admin UI (IsEnabled / RequiresReason).
/// </summary>
[NoPermissionResource("Audit configuration; uses [Auditable] not permissions")]
[Table("BEASWEB_AUDIT_CONFIG")]
[PrimaryKey(nameof(EntityName))]
[Auditable("AuditConfig", Category = "Administration")]
internal class AuditConfigDB
{
    /// <summary>Logical entity name (matches [Auditable] name or class name); primary key.</summary>
    [Key]
    [Column("ENTITYNAME")]
    [StringLength(128)]
    public required string EntityName { get; set; }

    /// <summary>Whether audit logging is on for this entity.</summary>
    [Column("ISENABLED")]
    public bool IsEnabled { get; set; }

    /// <summary>Whether a change reason must be supplied when modifying this entity.</summary>
    [Column("REQUIRESREASON")]
    public bool RequiresReason { get; set; }

    /// <summary>When this row was last modified by an administrator.</summary>
    [Column("MODIFIEDDATE")]
    public DateTime? ModifiedDate { get; set; }

    /// <summary>Who modified this row; null until first modified.</summary>
    [Column("MODIFIEDBY")]
    [StringLength(64)]
    public string? ModifiedBy { get; set; }
}
