/*
 * Maps the BEASWEB_WEBHOOK_EVENT table for Entity Framework Core. Each row is one webhook event
 * queued for a subscription, with its serialized payload, a status string, an attempt counter, the
 * time the next attempt is due, and its creation and delivery times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Webhook;

[Table("BEASWEB_WEBHOOK_EVENT")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Webhook infrastructure (delivery outbox)")]
[NoPermissionResource("Covered by 'admin.webhooks'")]
internal class WebhookEventDB
{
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
    /// Has no StringLength, so the column definition alone limits the payload's size.
    /// </summary>
    [Column("PAYLOAD")]
    public required string Payload { get; set; }
    [Column("STATUS")]
    [StringLength(20)]
    public required string Status { get; set; }
    [Column("ATTEMPTS")]
    public int Attempts { get; set; }
    [Column("NEXTATTEMPTAT")]
    public DateTime NextAttemptAt { get; set; }
    [Column("CREATEDAT")]
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Nullable, unlike NextAttemptAt and CreatedAt, so an undelivered event can leave it empty.
    /// </summary>
    [Column("DELIVEREDAT")]
    public DateTime? DeliveredAt { get; set; }
}
