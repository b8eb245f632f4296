/*
 * Checks a subscription write request before it is stored. Validate runs every rule and collects
 * each failure message in a list rather than stopping at the first. If any rule fails it throws
 * one ValidationException whose message joins the failures with spaces; otherwise it returns
 * normally. Host checks go to WebhookUrlValidator, and event-type checks go to the registry the
 * caller passes in along with the HTTP and private-network switches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BeasBusiness.Others.Webhooks;

namespace BeasBusiness.Models.Webhook;

/// <summary>
/// Validation of a write request for a subscription.
/// </summary>
internal class WebhookSubscriptionDomain
{
    public required string Name { get; set; }
    public string? Description { get; set; }
    public required string Url { get; set; }
    public required string Secret { get; set; }
    public required string EventTypes { get; set; }
    public bool Active { get; set; }

    public void Validate(bool allowHttp, bool allowPrivateNetwork, IWebhookEntityRegistry entityRegistry)
    {
        List<string> errors = new List<string>();

        // Name: required, <= 100
        if (string.IsNullOrWhiteSpace(Name))
        {
            errors.Add("Name is required.");
        }
        // Each length test runs on its own, so a name of 101 spaces produces both the required
        // message and the length message.
        if (Name is not null && Name.Length > 100)
        {
            errors.Add("Name must not exceed 100 characters.");
        }

        // Description: optional, <= 254
        if (Description is not null && Description.Length > 254)
        {
            errors.Add("Description must not exceed 254 characters.");
        }

        // Url: absolute https (or http when AllowHttp), <= 500, passes the destination gate
        if (!Uri.TryCreate(Url, UriKind.Absolute, out Uri? uri))
        {
            errors.Add("Url must be an absolute URL.");
        }
        else
        {
            bool schemeOk = uri.Scheme == Uri.UriSchemeHttps ||
                            (allowHttp && uri.Scheme == Uri.UriSchemeHttp);
            if (!schemeOk)
            {
                errors.Add("Url must use https.");
            }

            // A non-null return is itself the error text and is added unchanged; null means the
            // host passed.
            string? host = WebhookUrlValidator.ValidateSubscriptionHost(uri, allowPrivateNetwork);
            if (host is not null)
            {
                errors.Add(host);
            }
        }
        // Runs even when parsing failed, so an over-long, unparseable Url gets two messages.
        if (Url is not null && Url.Length > 500)
        {
            errors.Add("Url must not exceed 500 characters.");
        }

        // Secret: >= 16, <= 128
        if (Secret.Length < 16)
        {
            errors.Add("Secret must be at least 16 characters.");
        }
        if (Secret.Length > 128)
        {
            errors.Add("Secret must not exceed 128 characters.");
        }

        // EventTypes: non-empty list, each entry in the canonical known set
        if (string.IsNullOrWhiteSpace(EventTypes))
        {
            errors.Add("At least one event type is required.");
        }
        else
        {
            // Each parsed entry unknown to the registry adds its own message, so two unknown types
            // yield two messages.
            foreach (string eventType in WebhookEventTypes.Parse(EventTypes))
            {
                if (!entityRegistry.IsKnownEventType(eventType))
                {
                    errors.Add($"Unknown event type '{eventType}'.");
                }
            }
        }
        if (EventTypes is not null && EventTypes.Length > 1000)
        {
            errors.Add("Event types must not exceed 1000 characters.");
        }

        // Example: with an empty Name and a 10-character Secret, and no other failures, the
        // message is "Name is required. Secret must be at least 16 characters."
        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
