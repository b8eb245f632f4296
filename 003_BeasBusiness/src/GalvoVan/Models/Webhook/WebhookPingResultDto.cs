/*
 * Uses the same outcome fields as WebhookDeliveryDto, without event or attempt identifiers.
 */
namespace BeasBusiness.Models.Webhook;

public class WebhookPingResultDto
{
    public bool Success { get; set; }
    public int? StatusCode { get; set; }
    public int DurationMs { get; set; }
    public string? Error { get; set; }
}
