using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Delivery log: one row per outbound HTTP attempt against BEASWEB_WEBHOOK_EVENT, recording
/// the response status and failure/timeout detail.
/// </summary>
[Table("BEASWEB_WEBHOOK_DELIVERY")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Webhook infrastructure (delivery attempt log)")]
[NoPermissionResource("Covered by 'admin.webhooks'")]
internal class WebhookDeliveryDB
{
    /// <summary>
    /// Ids are stored as 36-character strings, the length of a hyphenated GUID.
    /// </summary>
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }

    [Column("EVENTID")]
    [StringLength(36)]
    public required string EventId { get; set; }

    /// <summary>
    /// Numbers this attempt within the event; compare the event's Attempts counter.
    /// </summary>
    [Column("ATTEMPTNUMBER")]
    public int AttemptNumber { get; set; }

    [Column("REQUESTEDAT")]
    public DateTime RequestedAt { get; set; }

    /// <summary>Null when the attempt failed without receiving an HTTP response (connection error/timeout).</summary>
    [Column("STATUSCODE")]
    public int? StatusCode { get; set; }

    [Column("DURATIONMS")]
    public int DurationMs { get; set; }

    [Column("ERROR"), StringLength(500)]
    public string? Error { get; set; }

    /// <summary>
    /// Stored as an int flag, presumably 1 for success; the DTO exposes it as a bool.
    /// </summary>
    [Column("SUCCESS")]
    public int Success { get; set; }
}
