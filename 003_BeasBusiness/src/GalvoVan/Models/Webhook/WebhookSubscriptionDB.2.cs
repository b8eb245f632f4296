/*
 * Maps the BEASWEB_WEBHOOK_SUBSCRIPTION table for Entity Framework Core. Each row is one endpoint:
 * its name, URL, secret, event-type list kept as one text value, an integer active flag, who
 * created it and when, and when it was last changed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Webhook;

[Table("BEASWEB_WEBHOOK_SUBSCRIPTION")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Webhook infrastructure (partner endpoint configuration)")]
[NoPermissionResource("Covered by 'admin.webhooks'")]
internal class WebhookSubscriptionDB
{
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }
    [Column("NAME")]
    [StringLength(100)]
    public required string Name { get; set; }
    [Column("DESCRIPTION")]
    [StringLength(254)]
    public string? Description { get; set; }
    [Column("URL")]
    [StringLength(500)]
    public required string Url { get; set; }
    [Column("SECRET")]
    [StringLength(128)]
    public required string Secret { get; set; }
    /// <summary>
    /// WebhookSubscriptionDomain.Validate splits this text with WebhookEventTypes.Parse and checks
    /// the 1000-character cap.
    /// </summary>
    [Column("EVENTTYPES")]
    [StringLength(1000)]
    public required string EventTypes { get; set; }
    /// <summary>
    /// Stored as an int, while the domain and DTO types use bool.
    /// </summary>
    [Column("ACTIVE")]
    public int Active { get; set; }
    [Column("CREATEDBY")]
    [StringLength(50)]
    public required string CreatedBy { get; set; }
    [Column("CREATEDAT")]
    public DateTime CreatedAt { get; set; }
    [Column("MODIFIED")]
    public DateTime? Modified { get; set; }
}
