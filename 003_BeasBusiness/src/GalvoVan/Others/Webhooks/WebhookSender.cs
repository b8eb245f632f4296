/*
 * Makes one signed POST per delivery attempt and returns the outcome as a WebhookSendResult.
 * Transport errors, timeouts and WebhookSsrfException become a failed result instead of an
 * exception. The receiver gets the event id, type, timestamp and signature as headers. Sign is
 * public and static so the same signature can be computed elsewhere.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace BeasBusiness.Others.Webhooks;

/// <summary>Outcome of one HTTP delivery attempt.</summary>
public sealed record WebhookSendResult(bool Success, int? StatusCode, int DurationMs, string? Error);

/// <summary>
/// Posts one webhook payload through the named "Webhook" HTTP client, signed with the subscription secret
/// (HMAC-SHA256 over "{timestamp}.{body}"); any 2xx answer counts as delivered.
/// </summary>
public class WebhookSender(IHttpClientFactory httpClientFactory)
{
    public async Task<WebhookSendResult> SendAsync(string url, string secret, string eventType, string eventId, string payloadJson, CancellationToken cancellationToken)
    {
        // Unix seconds. The same string is sent in a header and signed, so the receiver can
        // recompute the signature from that header and the raw body.
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(payloadJson, Encoding.UTF8, "application/json")
        };
        request.Headers.Add("X-Webhook-Id", eventId);
        request.Headers.Add("X-Webhook-Event", eventType);
        request.Headers.Add("X-Webhook-Timestamp", timestamp);
        request.Headers.Add("X-Webhook-Signature", "sha256=" + Sign(secret, timestamp, payloadJson));

        // Timing starts before the client is created, so it covers the whole call, including
        // failures.
        var watch = Stopwatch.StartNew();
        try
        {
            var client = httpClientFactory.CreateClient("Webhook");
            using var response = await client.SendAsync(request, cancellationToken);
            var status = (int)response.StatusCode;
            var ok = response.IsSuccessStatusCode;
            return new WebhookSendResult(ok, status, (int)watch.ElapsedMilliseconds, ok ? null : $"HTTP {status} {response.ReasonPhrase}");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or WebhookSsrfException)
        {
            // WebhookSsrfException can arrive on its own or as the inner exception of an
            // HttpRequestException; its message is used in both cases. A cancelled token surfaces
            // as TaskCanceledException here too, so cancellation produces a failed result rather
            // than an exception.
            var message = (ex.InnerException as WebhookSsrfException)?.Message ?? ex.Message;
            // The error text is cut to its first 500 characters.
            return new WebhookSendResult(false, null, (int)watch.ElapsedMilliseconds, message.Length > 500 ? message[..500] : message);
        }
    }

    /// <summary>
    /// Returns the lowercase hex of an HMAC-SHA256 keyed with the UTF-8 secret over
    /// "timestamp.payload", which is always 64 characters.
    /// </summary>
    public static string Sign(string secret, string timestamp, string payloadJson) =>
        Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(timestamp + "." + payloadJson)));
}
