namespace BeasBusiness.Models.Webhook;

public class WebhookDeliveryDto
{
    public required string Id { get; set; }
    public required string EventId { get; set; }
    public int AttemptNumber { get; set; }
    public DateTime RequestedAt { get; set; }
    /// <summary>Null when the attempt failed without receiving an HTTP response (connection error/timeout).</summary>
    public int? StatusCode { get; set; }
    public int DurationMs { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Mapped from the integer SUCCESS column of the delivery row.
    /// </summary>
    public bool Success { get; set; }
}
