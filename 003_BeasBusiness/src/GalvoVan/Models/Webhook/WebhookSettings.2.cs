/*
 * Holds webhook options. By default the feature is on, plain-HTTP and private-network URLs are
 * off, and every numeric limit starts at a non-zero value.
 */
namespace BeasBusiness.Models.Webhook;

public class WebhookSettings
{
    public bool Enabled { get; set; } = true;
    public bool AllowHttp { get; set; }
    public bool AllowPrivateNetwork { get; set; }
    public int PollIntervalSeconds { get; set; } = 15;
    public int BatchSize { get; set; } = 50;
    public int MaxAttempts { get; set; } = 8;
    public int BaseDelaySeconds { get; set; } = 30;
    public int MaxDelayMinutes { get; set; } = 60;
    public int TimeoutSeconds { get; set; } = 10;
}
