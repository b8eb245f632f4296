namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Raised when an outbound webhook (or iframe pre-check) address points at a loopback, private,
/// link-local or otherwise internal network address.
/// </summary>
public sealed class WebhookSsrfException(string message) : Exception(message);
