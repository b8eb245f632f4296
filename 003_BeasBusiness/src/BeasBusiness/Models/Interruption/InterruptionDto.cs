/*
 * API shape of an interruption that matches InterruptionDB property for property. It adds
 * validation on the key and wall-clock JSON conversion for the date range.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Interruption;

public class InterruptionDto
{
  /// <summary>
  /// MinLength(1) makes validation reject an empty AplatzId, which "required" alone would accept.
  /// </summary>
  [MinLength(1)]
  public required string AplatzId { get; set; }

  /// <summary>
  /// Range keeps IntNr non-negative; 0 passes.
  /// </summary>
  [Range(0, int.MaxValue)]
  public required int IntNr { get; set; }

  public string? ResourceType { get; set; }

  /// <summary>
  /// The converter is applied only to DateFrom and DateTo, so CreatedTimestamp and
  /// ModifiedTimestamp use default serialization.
  /// </summary>
  [JsonConverter(typeof(Others.Shared.WallClockDateTimeConverter))]
  public DateTime? DateFrom { get; set; }

  [JsonConverter(typeof(Others.Shared.WallClockDateTimeConverter))]
  public DateTime? DateTo { get; set; }

  public int? StatusId { get; set; }

  public string? ReasonId { get; set; }

  public string? ReasonInfo { get; set; }

  public int? DontStopTimeCounter { get; set; }

  public string? PersonId { get; set; }

  public string? PersonName { get; set; }

  public string? PersonIdEnd { get; set; }

  public string? PersonNameEnd { get; set; }

  public string? BaseType { get; set; }

  public int? BaseDocNum { get; set; }

  public int? BaseLine { get; set; }

  public int? BaseLine2 { get; set; }

  public string? UDF1 { get; set; }

  public string? UDF2 { get; set; }

  public string? UDF3 { get; set; }

  public string? UDF4 { get; set; }

  public DateTime? CreatedTimestamp { get; set; }

  public string? CreatedUser { get; set; }

  public DateTime? ModifiedTimestamp { get; set; }

  public string? ModifiedUser { get; set; }
}
