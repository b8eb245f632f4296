using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SchemaVersion;

/// <summary>
/// Migration journal table. One row per applied migration version.
/// </summary>
[Table("BEASWEB_SCHEMA_VERSION")]
[PrimaryKey(nameof(Version))]
[NotAuditable("Schema migration journal")]
[NoPermissionResource("Schema migration journal")]
internal class SchemaVersionDB
{
    /// <summary>
    /// The version string is the key, so applying the same version twice breaks the primary key.
    /// </summary>
    [Key]
    [Column("VERSION")]
    [StringLength(20)]
    public required string Version { get; set; }   // e.g. "v1.2"

    [Column("NAME")]
    [StringLength(200)]
    public string? Name { get; set; }

    /// <summary>
    /// Not nullable, so an unset value is written as DateTime.MinValue.
    /// </summary>
    [Column("APPLIED_AT")]
    public DateTime AppliedAt { get; set; }

    /// <summary>
    /// Checksum of the migration body at apply-time.
    /// </summary>
    [Column("CHECKSUM")]
    [StringLength(64)]
    public string? Checksum { get; set; }

    /// <summary>
    /// Duration in milliseconds; int holds roughly 24 days.
    /// </summary>
    [Column("EXECUTION_MS")]
    public int ExecutionMs { get; set; }
}
