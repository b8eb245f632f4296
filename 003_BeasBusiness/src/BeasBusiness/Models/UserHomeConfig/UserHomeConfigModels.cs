using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UserHomeConfig;

// Single key (USERCODE) because the config is one JSON document per user.
// Per-user personalization, deliberately not permission-guarded.

[Table("BEASWEB_HOME_CONFIG")]
[PrimaryKey(nameof(UserCode))]
[NotAuditable("UI preferences (home page layout per user)")]
[NoPermissionResource("Per-user home page customisation; user-owned")]
internal class UserHomeConfigDB
{
    /// <summary>
    /// Key is redundant with PrimaryKey on the class but names the same single column.
    /// </summary>
    [Key]
    [Column("USERCODE"), StringLength(50)]
    public required string UserCode { get; set; }

    /// <summary>
    /// One JSON document per user; null when none is stored.
    /// </summary>
    [Column("CONFIGJSON")]
    public string? ConfigJson { get; set; }

    /// <summary>
    /// Revision counter.
    /// </summary>
    [Column("VERSION")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// Null when no change time is recorded.
    /// </summary>
    [Column("MODIFIEDAT")]
    public DateTime? ModifiedAt { get; set; }
}

/// <summary>
/// API boundary for the personal home page configuration: no DB type leaks out, the entity stays internal.
/// </summary>
public class UserHomeConfigDto
{
    /// <summary>
    /// One config per user code.
    /// </summary>
    public required string UserCode { get; set; }
    /// <summary>
    /// Raw config JSON.
    /// </summary>
    public required string ConfigJson { get; set; }
    /// <summary>Revision counter.</summary>
    public int Version { get; set; }
    /// <summary>
    /// Nullable, matching the entity column.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
}
