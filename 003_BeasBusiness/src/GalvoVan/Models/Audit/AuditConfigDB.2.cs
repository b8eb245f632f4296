using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Audit;

// BeasWeb-owned table, not a native SAP B1 table.
[Table("BEASWEB_AUDIT_CONFIG")]
[PrimaryKey(nameof(EntityName))]
[Auditable("AuditConfig", Category = "Administration")]
[NoPermissionResource("Audit configuration; uses [Auditable] not permissions")]
internal class AuditConfigDB
{
    /// <summary>Registry EntityName identifying the audited entity type.</summary>
    [Key]
    [Column("ENTITYNAME")]
    [StringLength(128)]
    public required string EntityName { get; set; }

    /// <summary>Whether auditing is enabled for this entity type.</summary>
    [Column("ISENABLED")]
    public bool IsEnabled { get; set; }

    /// <summary>When true, operations on this entity type must carry a human-supplied reason.</summary>
    [Column("REQUIRESREASON")]
    public bool RequiresReason { get; set; }

    /// <summary>Last modification timestamp.</summary>
    [Column("MODIFIEDDATE")]
    public DateTime? ModifiedDate { get; set; }

    /// <summary>UserCode of the last user to change this configuration.</summary>
    [Column("MODIFIEDBY")]
    [StringLength(64)]
    public string? ModifiedBy { get; set; }
}
