/*
 * Decides whether an external http(s) page is likely to allow itself to be embedded in an iframe
 * by probing it and reading its framing headers. Get first validates the URL, then uses
 * IsPublicHostAsync and IsBlockedAddress so that only public addresses are contacted.
 * SendProbeAsync then fetches headers without following redirects, and InspectFraming turns
 * X-Frame-Options or a CSP frame-ancestors directive into a PreflightResult. Timeouts and HTTP
 * errors do not fail the request; they come back as framable, with a reason naming the failure.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.IframePreflight;

[ApiController]
[Route("api/system/iframe-preflight")]
[Tags("Iframe Preflight")]
public class IframePreflightController : ControllerBase
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<IframePreflightController> logger;

    public IframePreflightController(IHttpClientFactory httpClientFactory, ILogger<IframePreflightController> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Response body: Framable is the verdict, and Reason holds either the header value that
    /// blocked framing or a fixed code such as no-blocking-headers, preflight-timeout or
    /// preflight-error.
    /// </summary>
    public sealed class PreflightResult
    {
        public bool Framable { get; set; }
        public string? Reason { get; set; }
    }

    [HttpGet]
    [ProducesResponseType(typeof(PreflightResult), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<PreflightResult>> Get([FromQuery] string url, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return BadRequest(new { error = "url query parameter is required" });
        }

        // Relative URLs and any scheme other than http or https, such as ftp or file, are rejected
        // before any DNS lookup.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var target)
            || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
        {
            return BadRequest(new { error = "url must be an absolute http(s) URL" });
        }

        var isPublic = await IsPublicHostAsync(target.Host, cancellationToken);
        if (!isPublic)
        {
            return BadRequest(new { error = "url must resolve to a public address" });
        }

        // Redirects are not followed, so only the checked host is ever requested.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // Each request the probe sends is cut off after five seconds; when that happens it
        // surfaces as the TaskCanceledException caught below.
        client.Timeout = TimeSpan.FromSeconds(5);
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Beas-Iframe-Preflight/1.0)");

        try
        {
            using var response = await SendProbeAsync(client, target, cancellationToken);
            return Ok(InspectFraming(response));
        }
        catch (TaskCanceledException)
        {
            logger.LogInformation("Iframe preflight timed out for {Url}", target);
            // A cancelled probe, whether from the timeout or from the caller's token, lands here
            // and is reported as framable rather than as an error.
            return Ok(new PreflightResult { Framable = true, Reason = "preflight-timeout" });
        }
        catch (HttpRequestException ex)
        {
            logger.LogInformation(ex, "Iframe preflight HTTP error for {Url}", target);
            return Ok(new PreflightResult { Framable = true, Reason = "preflight-error" });
        }
    }

    private static async Task<bool> IsPublicHostAsync(string host, CancellationToken ct)
    {
        IPAddress[] addresses;
        try
        {
            addresses = IPAddress.TryParse(host, out var literal)
                ? new[] { literal }
                : await Dns.GetHostAddressesAsync(host, ct);
        }
        catch (SocketException)
        {
            return false;
        }

        return addresses.Length > 0 && addresses.All(address => !IsBlockedAddress(address));
    }

    // Loopback / link-local / RFC1918 / ULA — these are the SSRF targets an
    // authenticated caller could otherwise weaponise to probe internal services.
    private static bool IsBlockedAddress(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
        {
            address = address.MapToIPv4();
        }
        if (IPAddress.IsLoopback(address) || address.Equals(IPAddress.IPv6Any) || address.IsIPv6LinkLocal || address.IsIPv6UniqueLocal || address.IsIPv6Multicast)
        {
            return true;
        }
        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
            var b = address.GetAddressBytes();
            return b[0] == 0 || b[0] == 10 || b[0] == 127
                || (b[0] == 169 && b[1] == 254)
                || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                || (b[0] == 192 && b[1] == 168)
                || (b[0] == 100 && b[1] >= 64 && b[1] <= 127)
                || b[0] >= 224;
        }
        return false;
    }

    // Some hosts answer HEAD with a 4xx/5xx (or nothing) but still emit the
    // framing headers, so we only fall back to GET when HEAD gave us no
    // information to act on.
    private static async Task<HttpResponseMessage> SendProbeAsync(HttpClient client, Uri target, CancellationToken ct)
    {
        var head = await client.SendAsync(
            new HttpRequestMessage(HttpMethod.Head, target),
            HttpCompletionOption.ResponseHeadersRead,
            ct);
        var status = (int)head.StatusCode;
        // A HEAD answer below 400 is kept, which includes 3xx because redirects are not followed;
        // so is a 401 or 403. A 405 or 500 is discarded and a GET is sent instead, read only up to
        // the headers.
        if (status < 400 || status == 401 || status == 403)
        {
            return head;
        }
        head.Dispose();

        return await client.SendAsync(
            new HttpRequestMessage(HttpMethod.Get, target),
            HttpCompletionOption.ResponseHeadersRead,
            ct);
    }

    private static PreflightResult InspectFraming(HttpResponseMessage response)
    {
        if (response.Headers.TryGetValues("X-Frame-Options", out var xfo))
        {
            // Multiple values are joined and upper-cased, so "sameorigin" matches; other values
            // such as ALLOW-FROM fall through to the CSP check.
            var value = string.Join(",", xfo).Trim().ToUpperInvariant();
            if (value.Contains("DENY") || value.Contains("SAMEORIGIN"))
            {
                return new PreflightResult { Framable = false, Reason = $"X-Frame-Options: {value}" };
            }
        }

        var csp = ReadHeader(response, "Content-Security-Policy");
        var blocking = FrameAncestorsBlocks(csp);
        if (blocking != null)
        {
            return new PreflightResult { Framable = false, Reason = $"CSP frame-ancestors: {blocking}" };
        }

        return new PreflightResult { Framable = true, Reason = "no-blocking-headers" };
    }

    private static string? ReadHeader(HttpResponseMessage response, string name)
    {
        if (response.Headers.TryGetValues(name, out var values))
        {
            return string.Join(",", values);
        }
        if (response.Content.Headers.TryGetValues(name, out var contentValues))
        {
            return string.Join(",", contentValues);
        }
        return null;
    }

    private static string? FrameAncestorsBlocks(string? csp)
    {
        if (string.IsNullOrWhiteSpace(csp))
        {
            return null;
        }

        foreach (var directive in csp.Split(';'))
        {
            var trimmed = directive.Trim();
            if (!trimmed.StartsWith("frame-ancestors", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var sources = trimmed["frame-ancestors".Length..].Trim();
            if (string.IsNullOrEmpty(sources) || sources.Equals("'none'", StringComparison.OrdinalIgnoreCase))
            {
                return "'none'";
            }

            if (sources.Contains('*') && !sources.Contains("*."))
            {
                return null;
            }

            return sources;
        }
        return null;
    }
}
