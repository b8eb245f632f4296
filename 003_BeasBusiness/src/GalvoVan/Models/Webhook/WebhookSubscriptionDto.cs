/*
 * Public shape of a subscription. Every string except Description defaults to empty rather than
 * null, and Active is a bool although the table stores an int.
 */
using System;

namespace BeasBusiness.Models.Webhook;

public class WebhookSubscriptionDto
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public string Url { get; set; } = "";
    public string Secret { get; set; } = "";
    public string EventTypes { get; set; } = "";
    public bool Active { get; set; }
    public string CreatedBy { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public DateTime? Modified { get; set; }
}
