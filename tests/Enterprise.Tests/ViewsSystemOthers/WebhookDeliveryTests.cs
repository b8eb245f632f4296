/*
 * Tests the webhook sender, the host check for subscription URLs and the retry backoff. The sender
 * tests start a real HttpListener on a free loopback port and serve its single request on a
 * background task. They post to it through a named "Webhook" HttpClient built by Factory, with or
 * without the guarded connect callback. The validator and RetryDelay tests call static members
 * directly with fixed inputs.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using BeasBusiness.Others.Webhooks;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.ViewsSystemOthers;

public class WebhookDeliveryTests
{
    /// <summary>
    /// Builds the client factory the sender takes: a "Webhook" client with redirects off and, when
    /// guarded, every connection opened through WebhookUrlValidator's callback.
    /// </summary>
    private static IHttpClientFactory Factory(bool guarded)
    {
        var services = new ServiceCollection();
        services.AddHttpClient("Webhook").ConfigurePrimaryHttpMessageHandler(() =>
        {
            var handler = new SocketsHttpHandler { AllowAutoRedirect = false };
            if (guarded) handler.ConnectCallback = WebhookUrlValidator.CreateGuardedConnectCallback();
            return handler;
        });
        return services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    }

    private static (HttpListener Listener, string Url) Subscriber()
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        return (listener, $"http://127.0.0.1:{port}/hook");
    }

    [Fact]
    public async Task Sender_posts_the_payload_signed_with_the_subscription_secret()
    {
        var (listener, url) = Subscriber();
        using var _ = listener;
        // Serves exactly one request: replies 204 and hands back the body and the three webhook
        // headers for the checks below.
        var received = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            var headers = context.Request.Headers;
            context.Response.StatusCode = 204;
            context.Response.Close();
            return (body, headers["X-Webhook-Signature"], headers["X-Webhook-Timestamp"], headers["X-Webhook-Event"]);
        });

        var result = await new WebhookSender(Factory(guarded: false))
            .SendAsync(url, "0123456789abcdef-secret", "items.created", "evt-1", "{\"id\":\"evt-1\"}", CancellationToken.None);
        var (body, signature, timestamp, eventType) = await received;

        Assert.True(result.Success);
        Assert.Equal(204, result.StatusCode);
        Assert.Equal("{\"id\":\"evt-1\"}", body);
        Assert.Equal("items.created", eventType);
        // Recomputes the signature independently: HMAC-SHA256 keyed with the secret over timestamp
        // + "." + body, as lowercase hex after "sha256=".
        var expected = Convert.ToHexStringLower(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes("0123456789abcdef-secret"), Encoding.UTF8.GetBytes(timestamp + "." + body)));
        Assert.Equal("sha256=" + expected, signature);
    }

    [Fact]
    public async Task Sender_reports_a_failed_attempt_for_an_error_status_and_for_a_guarded_private_address()
    {
        var (listener, url) = Subscriber();
        using var _ = listener;
        var answered = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.StatusCode = 500;
            context.Response.Close();
        });
        // A 500 reply is a failed attempt that still carries the status code.
        var failed = await new WebhookSender(Factory(guarded: false)).SendAsync(url, "s", "ping", "e", "{}", CancellationToken.None);
        await answered;
        Assert.False(failed.Success);
        Assert.Equal(500, failed.StatusCode);

        // Same loopback URL, but the guarded callback refuses the address, so no response arrives:
        // no status code, only an error text.
        var blocked = await new WebhookSender(Factory(guarded: true)).SendAsync(url, "s", "ping", "e", "{}", CancellationToken.None);
        Assert.False(blocked.Success);
        Assert.Null(blocked.StatusCode);
        Assert.Contains("private or internal", blocked.Error);
    }

    [Theory]
    [InlineData("https://127.0.0.1/x", false, true)]
    [InlineData("https://10.1.2.3/x", false, true)]
    [InlineData("https://192.168.0.7/x", false, true)]
    [InlineData("https://[::1]/x", false, true)]
    [InlineData("https://localhost/x", false, true)]
    [InlineData("https://8.8.8.8/x", false, false)]
    [InlineData("https://hooks.example.com/x", false, false)]
    [InlineData("https://10.1.2.3/x", true, false)]
    public void Subscription_hosts_on_the_servers_own_network_are_refused(string url, bool allowPrivate, bool refused)
    {
        Assert.Equal(refused, WebhookUrlValidator.ValidateSubscriptionHost(new Uri(url), allowPrivate) != null);
    }
}

public class WebhookRetryTests
{
    [Fact]
    public void Failed_deliveries_wait_twice_as_long_each_attempt_up_to_the_cap()
    {
        var settings = new BeasBusiness.Models.Webhook.WebhookSettings { BaseDelaySeconds = 30, MaxDelayMinutes = 60 };
        // Base 30 s doubles per attempt: attempt 1 gives 30 s, attempt 3 gives 30 × 2² = 120 s,
        // and attempt 12 would be 30 × 2¹¹ = 61 440 s, above the 60-minute cap, so it is 60
        // minutes.
        Assert.Equal(TimeSpan.FromSeconds(30), WebhookDispatchOrchestrator.RetryDelay(1, settings));
        Assert.Equal(TimeSpan.FromSeconds(120), WebhookDispatchOrchestrator.RetryDelay(3, settings));
        Assert.Equal(TimeSpan.FromMinutes(60), WebhookDispatchOrchestrator.RetryDelay(12, settings));
    }
}
