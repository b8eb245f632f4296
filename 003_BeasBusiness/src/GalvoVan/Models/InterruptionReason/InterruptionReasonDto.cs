/*
 * Gives the API shape of an interruption reason, with the flag columns as bools. AllowChanges and
 * Active start as true, and DontStopTimeCounter and CreateMaintenance start as false, so JSON that
 * omits them deserializes to those values. MinLength(1) rejects an empty ReasonId.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.InterruptionReason;

public class InterruptionReasonDto
{
    [MinLength(1)]
    public required string ReasonId { get; set; }

    public string? Description { get; set; }
    public bool AllowChanges { get; set; } = true;
    public bool Active { get; set; } = true;

    public string? FilterBaseType { get; set; }
    public string? FilterProductionType { get; set; }
    public string? FilterResourceId { get; set; }
    public string? FilterPersonId { get; set; }

    public bool DontStopTimeCounter { get; set; }

    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    public string? BitmapName { get; set; }
    public bool CreateMaintenance { get; set; }
    public int? Color { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
