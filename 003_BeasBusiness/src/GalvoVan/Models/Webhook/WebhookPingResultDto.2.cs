/*
 * Result of a single ping: success, optional status code, duration and error.
 */
namespace BeasBusiness.Models.Webhook;

public class WebhookPingResultDto
{
    public bool Success { get; set; }
    public int? StatusCode { get; set; }
    public int DurationMs { get; set; }
    public string? Error { get; set; }
}
