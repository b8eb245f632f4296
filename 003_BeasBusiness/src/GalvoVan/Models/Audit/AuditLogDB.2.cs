using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Audit;

// BeasWeb-owned table, not a native SAP B1 table.
[Table("BEASWEB_AUDIT_LOG")]
[PrimaryKey(nameof(Id))]
[NotAuditable("The audit log itself; auditing it would create a recursive write loop")]
[NoPermissionResource("Audit log infrastructure")]
internal class AuditLogDB
{
    /// <summary>Surrogate key.</summary>
    [Key]
    [Column("ID")]
    public long Id { get; set; }

    /// <summary>Per-record sequence number; chain order.</summary>
    [Column("SEQUENCENUMBER")]
    public long SequenceNumber { get; set; }

    /// <summary>Entity type name.</summary>
    [Column("ENTITYNAME")]
    [StringLength(128)]
    public required string EntityName { get; set; }

    /// <summary>Business key of the affected record.</summary>
    [Column("ENTITYKEY")]
    [StringLength(256)]
    public required string EntityKey { get; set; }

    /// <summary>One of I (Insert), U (Update), D (Delete).</summary>
    [Column("OPERATION")]
    [StringLength(1)]
    public required string Operation { get; set; }

    /// <summary>Prior field values.</summary>
    [Column("OLDVALUES")]
    public string? OldValues { get; set; }

    /// <summary>New field values.</summary>
    [Column("NEWVALUES")]
    public string? NewValues { get; set; }

    /// <summary>Names of the columns that changed.</summary>
    [Column("CHANGEDPROPERTIES")]
    public string? ChangedProperties { get; set; }

    /// <summary>UserCode of the acting user.</summary>
    [Column("USERCODE")]
    [StringLength(64)]
    public required string UserCode { get; set; }

    /// <summary>UserName display cache.</summary>
    [Column("USERNAME")]
    [StringLength(128)]
    public string? UserName { get; set; }

    /// <summary>Timestamp of the action, UTC.</summary>
    [Column("TIMESTAMPUTC")]
    public DateTime TimestampUtc { get; set; }

    /// <summary>Human justification.</summary>
    [Column("REASON")]
    [StringLength(1000)]
    public string? Reason { get; set; }

    /// <summary>Hash of the previous record.</summary>
    [Column("PREVIOUSHASH")]
    [StringLength(64)]
    public required string PreviousHash { get; set; }

    /// <summary>Hash of this record.</summary>
    [Column("HASH")]
    [StringLength(64)]
    public required string Hash { get; set; }

    /// <summary>System version at the time of the action.</summary>
    [Column("VERSION")]
    [StringLength(50)]
    public string? Version { get; set; }
}
