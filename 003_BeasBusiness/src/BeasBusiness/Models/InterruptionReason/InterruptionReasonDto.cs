/*
 * Transfer shape for an interruption reason, with the same property names and types as
 * InterruptionReasonDB.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.InterruptionReason;

public class InterruptionReasonDto
{
  /// <summary>
  /// MinLength(1) makes validation reject an empty ReasonId, which "required" alone would accept.
  /// </summary>
  [MinLength(1)]
  public required string ReasonId { get; set; }

  public string? Description { get; set; }

  public string? AllowChanges { get; set; }

  public string? Active { get; set; }

  public string? FilterBaseType { get; set; }

  public string? FilterProductionType { get; set; }

  public string? FilterResourceId { get; set; }

  public string? FilterPersonId { get; set; }

  public int? DontStopTimeCounter { get; set; }

  public string? UDF1 { get; set; }

  public string? UDF2 { get; set; }

  public string? UDF3 { get; set; }

  public string? UDF4 { get; set; }

  public string? BitmapName { get; set; }

  public int? CreateMaintenance { get; set; }

  public int? Color { get; set; }

  public DateTime? CreatedTimestamp { get; set; }

  public string? CreatedUser { get; set; }

  public DateTime? ModifiedTimestamp { get; set; }

  public string? ModifiedUser { get; set; }
}
