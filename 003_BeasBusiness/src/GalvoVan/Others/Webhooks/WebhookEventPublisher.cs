using System.Text.Json;
using BeasBusiness.Data;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// DI implementation of <see cref="IWebhookEventPublisher"/> — the catch-all path for events that have
/// no EF persistence hook (see interface comment).
/// </summary>
public class WebhookEventPublisher : IWebhookEventPublisher
{
    private readonly BeasDbContext beasContext;
    private readonly ILogger<WebhookEventPublisher> logger;

    public WebhookEventPublisher(BeasDbContext beasContext, ILogger<WebhookEventPublisher> logger)
    {
        this.beasContext = beasContext;
        this.logger = logger;
    }

    public async Task PublishAsync(string eventType, string entityKey, object data)
    {
        try
        {
            // Shares the request's context, so enqueueing can also save any other changes pending
            // on it.
            await WebhookOutboxWriter.EnqueueAsync(
                beasContext,
                new[] { new WebhookOutboxItem(eventType, entityKey, data) });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to enqueue webhook event {EventType} for {EntityKey}", eventType, entityKey);
        }
    }
}
