using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UserGridState;

// Composite key (USERCODE, VIEWID) so each grid has one state row per user.
// Per-user personalization, deliberately not permission-guarded.

[Table("BEASWEB_TABLE_STATE")]
[PrimaryKey(nameof(UserCode), nameof(ViewId))]
[NotAuditable("UI preferences (P13 grid state per user)")]
[NoPermissionResource("Per-user grid state; user-owned")]
internal class UserGridStateDB
{
    /// <summary>
    /// With ViewId this forms the key, so saving a grid twice for a user overwrites one row.
    /// </summary>
    [Column("USERCODE"), StringLength(50)]
    public required string UserCode { get; set; }

    /// <summary>
    /// Limited to 100 characters by the column.
    /// </summary>
    [Column("VIEWID"), StringLength(100)]
    public required string ViewId { get; set; }

    /// <summary>
    /// The DTO requires StateJson, so a stored null must be mapped when it is read.
    /// </summary>
    [Column("STATEJSON")]
    public string? StateJson { get; set; }

    /// <summary>
    /// This entity carries no Version column, unlike user state and home config.
    /// </summary>
    [Column("MODIFIED")]
    public DateTime? ModifiedTimestamp { get; set; }
}

/// <summary>
/// API boundary for server-persisted grid state: no DB type leaks out, the entity stays internal.
/// </summary>
public class UserGridStateDto
{
    /// <summary>
    /// Extra required field with no column in the entity.
    /// </summary>
    public required string Code { get; set; }
    public required string UserCode { get; set; }
    public required string ViewId { get; set; }
    /// <summary>Stored grid state JSON.</summary>
    public required string StateJson { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
}
