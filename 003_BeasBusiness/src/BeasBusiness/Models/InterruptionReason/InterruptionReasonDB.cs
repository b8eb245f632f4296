/*
 * Maps BEAS_STILLSTANDGRUND master rows keyed by ReasonId, with description, one-character flags,
 * filter columns, a time-counter value, UDFs, bitmap, maintenance and color settings, and stamps.
 * It is read-only as the "interruption-reasons" permission resource but audited as
 * InterruptionReason.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.InterruptionReason;

[PermissionResource("interruption-reasons", ReadOnly = true, Module = "Operations",
  Category = "Master Data")]
[Table("BEAS_STILLSTANDGRUND")]
[PrimaryKey(nameof(ReasonId))]
[Auditable("InterruptionReason", Category = "Production")]
internal class InterruptionReasonDB
{
  [Key]
  [Column("GRUNDID")]
  [StringLength(20)]
  public required string ReasonId { get; set; }

  [Column("GRUNDINFO")]
  [StringLength(255)]
  public string? Description { get; set; }

  /// <summary>
  /// AllowChanges and Active are single-character strings; their values are not validated here.
  /// </summary>
  [Column("AENDERUNGERLAUBT")]
  [StringLength(1)]
  public string? AllowChanges { get; set; }

  [Column("AKTIV")]
  [StringLength(1)]
  public string? Active { get; set; }

  [Column("FilterBaseType")]
  [StringLength(20)]
  public string? FilterBaseType { get; set; }

  [Column("FilterFtTyp")]
  [StringLength(255)]
  public string? FilterProductionType { get; set; }

  /// <summary>
  /// Unlike the other filter columns, which are limited to 20 or 255 characters, FilterResourceId
  /// has no StringLength.
  /// </summary>
  [Column("FilterAplatz_id")]
  public string? FilterResourceId { get; set; }

  [Column("FilterPers_id")]
  [StringLength(255)]
  public string? FilterPersonId { get; set; }

  /// <summary>
  /// Maps to the same DontStoppTimeCounter column name used on InterruptionDB.
  /// </summary>
  [Column("DontStoppTimeCounter")]
  public int? DontStopTimeCounter { get; set; }

  [Column("UDF1")]
  [StringLength(50)]
  public string? UDF1 { get; set; }

  [Column("UDF2")]
  [StringLength(50)]
  public string? UDF2 { get; set; }

  [Column("UDF3")]
  [StringLength(50)]
  public string? UDF3 { get; set; }

  [Column("UDF4")]
  [StringLength(50)]
  public string? UDF4 { get; set; }

  [Column("BITMAPNAME")]
  [StringLength(50)]
  public string? BitmapName { get; set; }

  [Column("CreateMaintenance")]
  public int? CreateMaintenance { get; set; }

  /// <summary>
  /// Stored as a plain int; this model defines no color encoding.
  /// </summary>
  [Column("Color")]
  public int? Color { get; set; }

  [Column("ERFTSTAMP")]
  public DateTime? CreatedTimestamp { get; set; }

  [Column("ERFUSER")]
  [StringLength(25)]
  public string? CreatedUser { get; set; }

  [Column("ANDTSTAMP")]
  public DateTime? ModifiedTimestamp { get; set; }

  [Column("ANDUSER")]
  [StringLength(25)]
  public string? ModifiedUser { get; set; }
}
