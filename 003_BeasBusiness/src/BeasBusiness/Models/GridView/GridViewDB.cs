/*
 * Stores saved grid layouts in BEASWEB_GRID_VIEW, one row per view keyed by a string Id of at most
 * 36 characters. Each row holds the grid's TableId, a name, the owner, a visibility value and
 * serialized state. The class also serves as the "grid-shared-views" permission resource and is
 * kept out of auditing.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GridView;

[PermissionResource("grid-shared-views", Description = "Create and manage shared grid views (visible to all users)",
  Module = "Personalization", Category = "Admin")]
[NotAuditable("Grid view definitions (per-user UI preferences)")]
[Table("BEASWEB_GRID_VIEW")]
[PrimaryKey(nameof(Id))]
internal class GridViewDB
{
  /// <summary>Client-generated UUID (crypto.randomUUID() on the front-end).</summary>
  [Column("ID")]
  [StringLength(36)]
  public required string Id { get; set; }

  /// <summary>Logical grid identifier, e.g. "machine-types-machines".</summary>
  [Column("TABLEID")]
  [StringLength(100)]
  public required string TableId { get; set; }

  [Column("NAME")]
  [StringLength(100)]
  public required string Name { get; set; }

  /// <summary>Session code of the creator. "" for baseline-style shared views.</summary>
  [Column("OWNERCODE")]
  [StringLength(50)]
  public required string OwnerCode { get; set; }

  /// <summary>"private" or "shared".</summary>
  [Column("VISIBILITY")]
  [StringLength(20)]
  public required string Visibility { get; set; }

  /// <summary>
  /// This is the only string column with no mapped length limit, so large state payloads are not
  /// cut at the model level.
  /// </summary>
  [Column("STATEJSON")]
  public string? StateJson { get; set; }

  /// <summary>
  /// Both timestamps are nullable and have no default here, so whoever writes the row must fill
  /// them.
  /// </summary>
  [Column("CREATED")]
  public DateTime? CreatedTimestamp { get; set; }

  [Column("MODIFIED")]
  public DateTime? ModifiedTimestamp { get; set; }
}
