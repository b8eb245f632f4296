using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasShared.Id;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Log entry for a webhook event — one per dispatch attempt.
/// </summary>
[Table("BEASWEB_WEBHOOK_DELIVERY")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Webhook infrastructure (delivery attempt log)")]
[NoPermissionResource("Covered by 'admin.webhooks'")]
internal class WebhookDeliveryDB
{
    /// <summary>
    /// Ids are 36 characters, the length of a hyphenated GUID string.
    /// </summary>
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }

    [Column("EVENTID")]
    [StringLength(36)]
    public required string EventId { get; set; }

    /// <summary>Attempt counter for this event.</summary>
    [Column("ATTEMPTNUMBER")]
    public int AttemptNumber { get; set; }

    [Column("REQUESTEDAT")]
    public DateTime RequestedAt { get; set; }

    /// <summary>HTTP status code of the call, if any.</summary>
    [Column("STATUSCODE")]
    public int? StatusCode { get; set; }

    /// <summary>Duration of the call in ms.</summary>
    [Column("DURATIONMS")]
    public int DurationMs { get; set; }

    /// <summary>Error detail of a failed attempt.</summary>
    [Column("ERROR")]
    [StringLength(500)]
    public string? Error { get; set; }

    /// <summary>1 = success, 0 = failure.</summary>
    [Column("SUCCESS")]
    public int Success { get; set; }
}
