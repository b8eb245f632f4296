/*
 * Mirrors WebhookEventDB field for field for callers.
 */
namespace BeasBusiness.Models.Webhook;

public class WebhookEventDto
{
    public required string Id { get; set; }
    public required string SubscriptionId { get; set; }
    public required string EventType { get; set; }
    public required string EntityKey { get; set; }
    /// <summary>
    /// Payload is optional here, unlike the required WebhookEventDB.Payload, so it may be null.
    /// </summary>
    public string? Payload { get; set; }
    public required string Status { get; set; }
    public int Attempts { get; set; }
    public DateTime NextAttemptAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? DeliveredAt { get; set; }
}
