/*
 * Gives the JSON shape of an interruption, mirroring InterruptionDB's properties, with validation
 * only on the two key fields. MinLength(1) rejects an empty AplatzId. Range(0, int.MaxValue)
 * rejects a negative IntNr, so -1 fails and 0 passes. The other fields have no length attributes,
 * so column limits such as 255 for ReasonInfo are not checked by this type.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.Interruption;

public class InterruptionDto
{
    [MinLength(1)]
    public required string AplatzId { get; set; }

    [Range(0, int.MaxValue)]
    public required int IntNr { get; set; }

    public string? ResourceType { get; set; }

    /// <summary>
    /// DateFrom and DateTo are read and written through WallClockDateTimeConverter. The Created and
    /// Modified timestamps below use the serializer's default DateTime handling.
    /// </summary>
    [JsonConverter(typeof(WallClockDateTimeConverter))]
    public DateTime? DateFrom { get; set; }

    [JsonConverter(typeof(WallClockDateTimeConverter))]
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
