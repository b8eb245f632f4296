namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Global (not per-subscription) delivery/worker tuning.
/// </summary>
public class WebhookSettings
{
    /// <summary>
    /// Worker defaults: poll every 15 s, up to 50 events per batch, at most 8 attempts.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public int PollIntervalSeconds { get; set; } = 15;
    public int BatchSize { get; set; } = 50;
    public int MaxAttempts { get; set; } = 8;

    /// <summary>
    /// Retry delay starts from 30 s and is capped at 60 minutes. Each HTTP attempt times out after
    /// 10 s.
    /// </summary>
    public int BaseDelaySeconds { get; set; } = 30;
    public int MaxDelayMinutes { get; set; } = 60;
    public int TimeoutSeconds { get; set; } = 10;

    /// <summary>
    /// Development/test escape hatch ONLY: when true, subscription URLs may use http:// and target private
    /// network ranges. Must stay false in any real deployment so webhook targets are restricted to https and
    /// public addresses.
    /// </summary>
    public bool AllowHttp { get; set; }
    /// <summary>
    /// Checked separately from AllowHttp. Validate passes it on to the host check.
    /// </summary>
    public bool AllowPrivateNetwork { get; set; }
}
