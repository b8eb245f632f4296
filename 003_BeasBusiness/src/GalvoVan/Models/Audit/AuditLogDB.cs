using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Audit;

/// <summary>
/// Append-only, tamper-evident audit log of changes to monitored SAP B1 objects.
/// </summary>
[NotAuditable("The audit log itself; auditing it would create a recursive write loop")]
[NoPermissionResource("Audit log infrastructure")]
[Table("BEASWEB_AUDIT_LOG")]
[PrimaryKey(nameof(Id))]
internal class AuditLogDB
{
    /// <summary>Surrogate primary key, independent of SequenceNumber.</summary>
    [Key]
    [Column("ID")]
    public long Id { get; set; }
    /// <summary>Monotonic global sequence (1, 2, 3...) used by the hash chain to prove order and detect gaps/deletion.</summary>
    [Column("SEQUENCENUMBER")]
    public long SequenceNumber { get; set; }
    /// <summary>Logical entity name (matches [Auditable] name or class name).</summary>
    [Column("ENTITYNAME")]
    [StringLength(128)]
    public required string EntityName { get; set; }
    /// <summary>Business key of the changed row (DocEntry or full code).</summary>
    [Column("ENTITYKEY")]
    [StringLength(256)]
    public required string EntityKey { get; set; }
    /// <summary>Operation kind: A = Added, U = Modified, D = Deleted.</summary>
    [Column("OPERATION")]
    [StringLength(1)]
    public required string Operation { get; set; }
    /// <summary>JSON snapshot of monitored properties before the change; null for Added.</summary>
    [Column("OLDVALUES")]
    public string? OldValues { get; set; }
    /// <summary>JSON snapshot of monitored properties after the change; null for Deleted.</summary>
    [Column("NEWVALUES")]
    public string? NewValues { get; set; }
    /// <summary>JSON array of monitored property names that actually changed; null for Added/Deleted.</summary>
    [Column("CHANGEDPROPERTIES")]
    public string? ChangedProperties { get; set; }
    /// <summary>Code of the acting user.</summary>
    [Column("USERCODE")]
    [StringLength(64)]
    public required string UserCode { get; set; }
    /// <summary>Display name of the acting user.</summary>
    [Column("USERNAME")]
    [StringLength(128)]
    public string? UserName { get; set; }
    /// <summary>When the change was detected, UTC.</summary>
    [Column("TIMESTAMPUTC")]
    public DateTime TimestampUtc { get; set; }
    /// <summary>Optional reason captured when the entity's audit config requires it.</summary>
    [Column("REASON")]
    [StringLength(1000)]
    public string? Reason { get; set; }
    /// <summary>Hash of the previous row; empty string for the first row.</summary>
    [Column("PREVIOUSHASH")]
    [StringLength(64)]
    public required string PreviousHash { get; set; }
    /// <summary>SHA256 of this row's content plus PreviousHash; used to verify the integrity chain.</summary>
    [Column("HASH")]
    [StringLength(64)]
    public required string Hash { get; set; }
    /// <summary>App version captured at write time.</summary>
    [Column("VERSION")]
    [StringLength(50)]
    public string? Version { get; set; }
    /// <summary>Origin of the change; null when not recorded.</summary>
    [Column("SOURCE")]
    [StringLength(128)]
    public string? Source { get; set; }
}
