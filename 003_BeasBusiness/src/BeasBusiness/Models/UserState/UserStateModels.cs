using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UserState;

// One value per state key per user; key (USERCODE, STATEKEY). Per-user personal state,
// deliberately not permission-guarded.

[Table("BEASWEB_USER_STATE")]
[PrimaryKey(nameof(UserCode), nameof(StateKey))]
[NotAuditable("UI state (per-user blobs: recent items)")]
[NoPermissionResource("Per-user personal UI state; user-owned")]
internal class UserStateDB
{
    /// <summary>
    /// Length limits must fit the column sizes, or longer codes and keys fail on save.
    /// </summary>
    [Column("USERCODE"), StringLength(50)]
    public required string UserCode { get; set; }

    [Column("STATEKEY"), StringLength(120)]
    public required string StateKey { get; set; }

    /// <summary>
    /// Null is allowed in storage, while the DTO requires a string.
    /// </summary>
    [Column("VALUEJSON")]
    public string? ValueJson { get; set; }

    /// <summary>Revision counter.</summary>
    [Column("VERSION")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// Null until the row is first written with a time.
    /// </summary>
    [Column("MODIFIEDAT")]
    public DateTime? ModifiedAt { get; set; }
}

/// <summary>
/// API boundary for user state values: no DB type leaks out, the entity stays internal.
/// </summary>
public class UserStateDto
{
    /// <summary>
    /// The DTO requires ValueJson, so a stored null must be mapped to a string when it is read.
    /// </summary>
    public required string UserCode { get; set; }
    public required string StateKey { get; set; }
    public required string ValueJson { get; set; }
    public int Version { get; set; }
    public DateTime? ModifiedAt { get; set; }
}
