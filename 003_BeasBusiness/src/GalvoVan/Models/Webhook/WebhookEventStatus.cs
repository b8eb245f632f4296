namespace BeasBusiness.Models.Webhook;

/// <summary>Queue state values stored in <c>sysWebhookEvent.beasEventStatus</c>.</summary>
public static class WebhookEventStatus
{
    /// <summary>
    /// Rows are stored with these exact strings. Renaming a value would orphan events already
    /// queued under the old text.
    /// </summary>
    public const string Pending    = "Pending";
    public const string Delivered  = "Delivered";
    public const string DeadLetter = "DeadLetter";
}
