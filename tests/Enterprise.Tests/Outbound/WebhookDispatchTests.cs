/*
 * Sends one work-order-closed event through publisher, outbox, dispatcher and sender to a
 * subscriber endpoint that is configured to answer the first delivery with 503. The test registers
 * a subscription for that endpoint with the shared signing secret, publishes the event, and runs
 * the dispatcher twice so the failed attempt is retried. It then checks the subscriber's log of
 * deliveries, the event row's status and attempt count, and the analytics of the subscription.
 * Cleanup deletes child rows first: deliveries, then events, then the subscription.
 */
using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Outbound;

/// <summary>Runs alone: another test host's own dispatcher worker would take the test's events.</summary>
[CollectionDefinition(nameof(WebhookDispatchTests), DisableParallelization = true)]
public class WebhookDispatchCollection;

/// <summary>Webhook delivery as AddWebhookServices joins it (publisher, outbox, dispatcher, sender) to the stand-in subscriber.</summary>
[Collection(nameof(WebhookDispatchTests))]
public class WebhookDispatchTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    [Fact]
    public async Task A_work_order_close_reaches_the_subscriber_signed_and_a_failed_delivery_is_retried()
    {
        // Twelve hex characters of a new GUID give each run its own subscriber path, so deliveries
        // from other runs never show up in this one's log.
        var name = "t" + Guid.NewGuid().ToString("N")[..12];
        var url = $"{StandIns.OutboundUrl}/webhooks/{name}";
        const string secret = "0123456789abcdef-test-secret";
        using var http = new HttpClient();
        // The subscriber refuses the first delivery.
        (await http.PostAsJsonAsync(url + "/config", new { FailCount = 1, FailStatus = 503, Secret = secret })).EnsureSuccessStatusCode();

        using var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The subscription listens to the work-order-closed event only and is active (Active = 1).
        var subscription = new WebhookSubscriptionDB
        {
            Id = Guid.NewGuid().ToString(), Name = name, Url = url, Secret = secret,
            EventTypes = WebhookDomainEvents.WorkOrderClosed, Active = 1, CreatedBy = "manager", CreatedAt = DateTime.UtcNow,
        };
        db.WebhookSubscriptions.Add(subscription);
        await db.SaveChangesAsync();
        try
        {
            // 4711 is the docEntry that must come back in the delivered payload.
            await WebhookDomainEvents.PublishWorkOrderEventAsync(
                scope.ServiceProvider.GetRequiredService<IWebhookEventPublisher>(), WebhookDomainEvents.WorkOrderClosed, 4711);
            var dispatcher = factory.Services.GetRequiredService<WebhookDispatchOrchestrator>();
            // The first pass meets the 503 and leaves the event for another try; the test expects
            // the second pass to retry it straight away and get 200.
            await dispatcher.DispatchAllTenantsAsync(CancellationToken.None);
            await dispatcher.DispatchAllTenantsAsync(CancellationToken.None);

            var deliveries = await http.GetFromJsonAsync<JsonElement[]>(url + "/deliveries");
            // The subscriber reports answers in delivery order, so the list must be exactly 503
            // then 200.
            Assert.Equal([503, 200], deliveries!.Select(d => d.GetProperty("AnsweredStatus").GetInt32()));
            // The subscriber verifies each signature with the same secret it was configured with,
            // so both the failed and the successful attempt must be signed.
            Assert.All(deliveries!, d => Assert.True(d.GetProperty("SignatureValid").GetBoolean()));
            var payload = deliveries![1].GetProperty("Payload");
            Assert.Equal(WebhookDomainEvents.WorkOrderClosed, deliveries[1].GetProperty("Event").GetString());
            Assert.Equal(4711, payload.GetProperty("data").GetProperty("docEntry").GetInt32());

            // One subscription receives exactly one event row: two attempts, ending Delivered.
            var evt = await db.WebhookEvents.AsNoTracking().SingleAsync(e => e.SubscriptionId == subscription.Id);
            Assert.Equal(WebhookEventStatus.Delivered, evt.Status);
            Assert.Equal(2, evt.Attempts);

            // The webhook analytics count the event and both attempts against the subscription.
            var health = (await scope.ServiceProvider.GetRequiredService<IWebhookAnalyticsRepository>().GetAnalyticsAsync(1))
                .Subscriptions.Single(h => h.SubscriptionId == subscription.Id);
            // One event, delivered once, with one of two attempts succeeding: 1 / 2 = 50.0
            // percent.
            Assert.Equal((1, 1, 50.0), (health.TotalEvents, health.Delivered, health.SuccessRate));
        }
        finally
        {
            var events = db.WebhookEvents.Where(e => e.SubscriptionId == subscription.Id);
            // Deliveries point at events, so they are deleted first; the events query is reused as
            // a subquery before it is deleted itself.
            await db.WebhookDeliveries.Where(d => events.Any(e => e.Id == d.EventId)).ExecuteDeleteAsync();
            await events.ExecuteDeleteAsync();
            await db.WebhookSubscriptions.Where(s => s.Id == subscription.Id).ExecuteDeleteAsync();
        }
    }
}
