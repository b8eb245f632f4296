/*
 * Maps one outbound webhook target onto BEASWEB_WEBHOOK_SUBSCRIPTION. It holds the name, URL,
 * signing secret, comma-separated event types and an integer active flag, plus creation stamps.
 * Its column lengths match the limits that WebhookSubscriptionDomain.Validate enforces: name 100,
 * description 254, URL 500, secret at most 128 and event types 1000. Validated input therefore
 * fits the columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Webhook;

/// <summary>
/// One configured outbound webhook target. <see cref="Secret"/> is the signing key.
/// </summary>
[Table("BEASWEB_WEBHOOK_SUBSCRIPTION")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Webhook infrastructure (partner endpoint configuration)")]
[NoPermissionResource("Covered by 'admin.webhooks'")]
internal class WebhookSubscriptionDB
{
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }

    [Column("NAME"), StringLength(100)]
    public required string Name { get; set; }

    [Column("DESCRIPTION"), StringLength(254)]
    public string? Description { get; set; }

    [Column("URL"), StringLength(500)]
    public required string Url { get; set; }

    [Column("SECRET"), StringLength(128)]
    public required string Secret { get; set; }

    /// <summary>
    /// Comma-separated event types this subscription is published to.
    /// </summary>
    [Column("EVENTTYPES"), StringLength(1000)]
    public required string EventTypes { get; set; }

    /// <summary>1 = enabled, 0 = disabled.</summary>
    [Column("ACTIVE")]
    public int Active { get; set; }

    /// <summary>
    /// CreatedBy is capped at 50 characters and has no counterpart in WebhookSubscriptionDomain, so
    /// it is set outside validation.
    /// </summary>
    [Column("CREATEDBY"), StringLength(50)]
    public required string CreatedBy { get; set; }

    [Column("CREATEDAT")]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Modified is nullable while CreatedAt is not.
    /// </summary>
    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}
