/*
 * Shapes one resource downtime for callers. Its fields mirror ResourceDowntimeDB and add
 * ReasonColor and ReasonBitmapName, which have no column in that entity.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.Resource.ResourceDowntime;

public class ResourceDowntimeDto
{
    /// <summary>
    /// MinLength(1) rejects an empty resource code during validation.
    /// </summary>
    [MinLength(1)]
    public required string ResourceCode { get; set; }

    /// <summary>
    /// InternalNumber is not nullable, so a payload that leaves it out gets 0.
    /// </summary>
    public int InternalNumber { get; set; }

    public string? ResourceType { get; set; }

    /// <summary>
    /// Only DateFrom and DateTo go through WallClockDateTimeConverter. The audit timestamps at the
    /// end use default JSON date handling.
    /// </summary>
    [JsonConverter(typeof(WallClockDateTimeConverter))]
    public DateTime? DateFrom { get; set; }

    [JsonConverter(typeof(WallClockDateTimeConverter))]
    public DateTime? DateTo { get; set; }

    public int? StatusId { get; set; }

    public string? ReasonId { get; set; }

    public string? ReasonInfo { get; set; }

    public int? DontStopTimeCounter { get; set; }

    public string? PersonnelId { get; set; }

    public string? PersonnelName { get; set; }

    public string? PersonnelEndId { get; set; }

    public string? PersonnelEndName { get; set; }

    public string? BaseType { get; set; }

    public int? BaseDocumentNumber { get; set; }

    public int? BaseLine { get; set; }

    public int? BaseLine2 { get; set; }

    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    /// <summary>
    /// ReasonColor and ReasonBitmapName have no matching property in ResourceDowntimeDB, so saving
    /// an entity never fills them.
    /// </summary>
    public int? ReasonColor { get; set; }
    public string? ReasonBitmapName { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
