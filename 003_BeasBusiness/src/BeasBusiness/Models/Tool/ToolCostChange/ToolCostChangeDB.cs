/*
 * Maps one row of the BEAS_WKZ_AENDERUNG cost-change log to Entity Framework Core, keyed by tool
 * code plus message, so one tool cannot hold two entries with the same message.
 * ToolDomain.Validate checks this before saving, comparing trimmed messages without regard to
 * case. The entity is audited and has no permission resource of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

// BEAS_WKZ_AENDERUNG: the cost changes recorded for a tool, keyed by
// (WKZ_ID, MITTEILUNG).
namespace BeasBusiness.Models.Tool.ToolCostChange;

[NoPermissionResource("Covered by 'tools'")]
[Table("BEAS_WKZ_AENDERUNG")]
[PrimaryKey(nameof(ToolCode), nameof(Message))]
[Auditable("ToolCostChange", Category = "MasterData")]
internal class ToolCostChangeDB
{
  // Core column: BEAS_WKZ_AENDERUNG.WKZ_ID.
  [Column("WKZ_ID")]
  [StringLength(20)]
  public required string ToolCode { get; set; }

  // Core column: BEAS_WKZ_AENDERUNG.MITTEILUNG.
  [Column("MITTEILUNG")]
  [StringLength(60)]
  public required string Message { get; set; }

  // Core column: BEAS_WKZ_AENDERUNG.BETRAG.
  [Column("BETRAG")]
  [Precision(19, 6)]
  public decimal? Amount { get; set; }

  // Core column: BEAS_WKZ_AENDERUNG.VERURSACHER.
  [Column("VERURSACHER")]
  [StringLength(50)]
  public string? Originator { get; set; }

  /// <summary>
  /// ToolCostChangeDto exposes only the creation pair; ANDTSTAMP and ANDUSER stay on this entity.
  /// </summary>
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
