/*
 * Maps one queued webhook event onto the BEASWEB_WEBHOOK_EVENT table. Each row holds the target
 * subscription, the event type, the entity key, the JSON payload, a status string, an attempt
 * counter and its timestamps. It is excluded from auditing and has no permission resource of its
 * own. Rows in WebhookDeliveryDB point back to it through EventId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Outbox/log persistence for outbound notifications.
/// </summary>
[Table("BEASWEB_WEBHOOK_EVENT")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Webhook infrastructure (delivery outbox)")]
[NoPermissionResource("Covered by 'admin.webhooks'")]
internal class WebhookEventDB
{
    /// <summary>
    /// Id and SubscriptionId use 36-character keys, the same width as WebhookSubscriptionDB.Id and
    /// WebhookDeliveryDB.EventId.
    /// </summary>
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }

    [Column("SUBSCRIPTIONID")]
    [StringLength(36)]
    public required string SubscriptionId { get; set; }

    [Column("EVENTTYPE")]
    [StringLength(100)]
    public required string EventType { get; set; }

    [Column("ENTITYKEY")]
    [StringLength(254)]
    public required string EntityKey { get; set; }

    /// <summary>
    /// JSON payload of the event.
    /// </summary>
    [Column("PAYLOAD")]
    public required string Payload { get; set; }

    /// <summary>Pending | Delivered | DeadLetter.</summary>
    [Column("STATUS"), StringLength(20)]
    public required string Status { get; set; }

    /// <summary>
    /// Attempts has no initializer, so a new row starts at 0 unless it is set.
    /// </summary>
    [Column("ATTEMPTS")]
    public int Attempts { get; set; }

    [Column("NEXTATTEMPTAT")]
    public DateTime NextAttemptAt { get; set; }

    [Column("CREATEDAT")]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Only DeliveredAt is nullable among the timestamps, so it can stay empty while CreatedAt and
    /// NextAttemptAt always hold a value.
    /// </summary>
    [Column("DELIVEREDAT")]
    public DateTime? DeliveredAt { get; set; }
}
