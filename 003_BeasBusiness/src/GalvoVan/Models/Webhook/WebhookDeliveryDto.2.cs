/*
 * Describes one delivery attempt of a webhook event: its attempt number, request time, duration,
 * optional status code and error, and whether it succeeded.
 */
using System;

namespace BeasBusiness.Models.Webhook;

public class WebhookDeliveryDto
{
    public required string Id { get; set; }
    public required string EventId { get; set; }
    public int AttemptNumber { get; set; }
    public DateTime RequestedAt { get; set; }
    public int? StatusCode { get; set; }
    public int DurationMs { get; set; }
    public string? Error { get; set; }
    public bool Success { get; set; }
}
