using System.ComponentModel.DataAnnotations;
using BeasBusiness.Others.Webhooks;

namespace BeasBusiness.Models.Webhook;

/// <summary>
/// The validated write shape for a single subscription (<see cref="Validate"/>).
/// </summary>
internal class WebhookSubscriptionDomain
{
    /// <summary>
    /// These lengths mirror the column limits of WebhookSubscriptionDB, so a value that validates
    /// also fits its column.
    /// </summary>
    public required string Name { get; set; }
    public string? Description { get; set; }
    public required string Url { get; set; }
    public required string Secret { get; set; }
    public required string EventTypes { get; set; }
    public bool Active { get; set; }

    /// <summary>
    /// Throws <see cref="ValidationException"/> on any invalid field. <paramref name="entityRegistry"/>
    /// is used to check the event type names.
    /// </summary>
    public void Validate(bool allowHttp, bool allowPrivateNetwork, IWebhookEntityRegistry entityRegistry)
    {
        // Collects every problem before throwing, so one exception reports all invalid fields
        // together.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(Name))
            errors.Add("Name is required.");
        if (Name != null && Name.Length > 100)
            errors.Add("Name must not exceed 100 characters.");
        if (Description != null && Description.Length > 254)
            errors.Add("Description must not exceed 254 characters.");

        // Uri.TryCreate accepts a null Url and returns false, so a missing URL produces the
        // absolute-URL error instead of throwing.
        if (!Uri.TryCreate(Url, UriKind.Absolute, out var uri))
            errors.Add("Url must be an absolute URL.");
        else
        {
            // Only plain http is allowed, and only with allowHttp. Any other scheme, such as ftp,
            // is always rejected.
            if (uri.Scheme != Uri.UriSchemeHttps)
            {
                // allowHttp is a dev/test-only configurable escape hatch for a non-https endpoint.
                if (!allowHttp || uri.Scheme != Uri.UriSchemeHttp)
                    errors.Add("Url must use https.");
            }

            // Reject target hosts the validator refuses so subscription delivery cannot aim at
            // internal resources.
            var hostProblem = WebhookUrlValidator.ValidateSubscriptionHost(uri, allowPrivateNetwork);
            // A null result from the validator means the host is acceptable.
            if (hostProblem != null)
                errors.Add(hostProblem);
        }
        // Checked after parsing, so an over-long URL can collect both a parse or host error and
        // this one.
        if (Url != null && Url.Length > 500)
            errors.Add("Url must not exceed 500 characters.");

        // Secret is dereferenced without a null check, unlike Name and Url.
        if (Secret.Length < 16)
            errors.Add("Secret must be at least 16 characters.");
        if (Secret.Length > 128)
            errors.Add("Secret must not exceed 128 characters.");

        if (string.IsNullOrWhiteSpace(EventTypes))
            errors.Add("At least one event type is required.");
        else
        {
            // Every parsed event type must be known to the registry. Each unknown one adds its own
            // error.
            foreach (var eventType in WebhookEventTypes.Parse(EventTypes))
            {
                if (!entityRegistry.IsKnownEventType(eventType))
                    errors.Add($"Unknown event type '{eventType}'.");
            }
        }

        // Also reached when the list is blank, in which case only the "required" error applies.
        if (EventTypes != null && EventTypes.Length > 1000)
            errors.Add("Event types must not exceed 1000 characters.");

        // Errors are joined with spaces into one message.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
