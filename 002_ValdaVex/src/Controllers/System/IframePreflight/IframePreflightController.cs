/*
 * Checks from the server whether an http(s) page may be shown inside an iframe. The URL is
 * validated, its host must resolve only to public addresses, and then a HEAD probe (or a GET
 * fallback) is sent so the X-Frame-Options and CSP frame-ancestors headers can be read. Any result
 * that is returned is a 200 with a PreflightResult. Redirects, timeouts and transport errors come
 * back as framable with a reason tag, so only a header seen to forbid framing yields Framable =
 * false. Invalid input is signalled by throwing rather than by returning a 400.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using BeasBusiness.Others.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.System.IframePreflight;

[ApiController]
[Route("api/system/iframe-preflight")]
[Tags("Iframe Preflight")]
public class IframePreflightController : ControllerBase
{
    /// <summary>
    /// Name of the HttpClient this controller asks the factory for; its timeout and redirect
    /// handling come from how that name is registered.
    /// </summary>
    public const string HttpClientName = "IframePreflight";

    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<IframePreflightController> logger;

    public IframePreflightController(IHttpClientFactory httpClientFactory, ILogger<IframePreflightController> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PreflightResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<PreflightResult>> Get([FromQuery] string url, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            throw FieldValidationException.Required(nameof(url));
        }

        // Rejects relative URLs and other schemes, such as ftp: or javascript:, before any network
        // work.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var target)
            || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException("url must be an absolute http(s) URL");
        }

        // The host is resolved before the request is sent, so a name whose addresses include even
        // one private or loopback address is refused.
        var publicHost = await IsPublicHostAsync(target.Host, cancellationToken);
        if (!publicHost)
        {
            throw new ArgumentException("url must resolve to a public address");
        }

        var client = httpClientFactory.CreateClient(HttpClientName);
        // The factory hands out a new HttpClient on each call, so adding the User-Agent here does
        // not stack up across requests.
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Beas-Iframe-Preflight/1.0)");

        try
        {
            using var response = await SendProbeAsync(client, target, cancellationToken);
            var status = (int)response.StatusCode;

            // When a 3xx status reaches here, the redirect target is not examined and the page is
            // reported as framable.
            if (status is >= 300 and < 400)
            {
                return Ok(new PreflightResult { Framable = true, Reason = "preflight-redirect" });
            }

            return Ok(InspectFraming(response));
        }
        catch (TaskCanceledException)
        {
            logger.LogInformation("Iframe preflight timed out for {Url}", target);
            return Ok(new PreflightResult { Framable = true, Reason = "preflight-timeout" });
        }
        catch (HttpRequestException ex)
        {
            logger.LogInformation(ex, "Iframe preflight HTTP error for {Url}", target);
            return Ok(new PreflightResult { Framable = true, Reason = "preflight-error" });
        }
    }

    /// <summary>
    /// Returns true only when the host yields at least one address and none of them is blocked. An
    /// IP literal skips DNS, and a lookup that throws SocketException, for example an unknown name,
    /// counts as not public.
    /// </summary>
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

        return addresses.Length > 0 && addresses.All(a => !IsBlockedAddress(a));
    }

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
            if (b[0] == 0 || b[0] == 10 || b[0] == 127) return true;           // this-net / private / loopback
            if (b[0] == 169 && b[1] == 254) return true;                        // link-local
            if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return true;           // private
            if (b[0] == 192 && b[1] == 168) return true;                        // private
            if (b[0] == 100 && b[1] >= 64 && b[1] <= 127) return true;          // CGNAT
            if (b[0] >= 224) return true;                                       // multicast / reserved
        }

        return false;
    }

    private static async Task<HttpResponseMessage> SendProbeAsync(HttpClient client, Uri target, CancellationToken ct)
    {
        // Try HEAD first (cheap); on any 4xx/5xx other than 401/403 retry with a streaming GET.
        var head = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, target), HttpCompletionOption.ResponseHeadersRead, ct);
        var status = (int)head.StatusCode;
        // Keeps the HEAD response for 2xx, 3xx, 401 and 403. A 405 from a server that refuses
        // HEAD, or a 500, gets a streaming GET instead.
        if (status < 400 || status == 401 || status == 403)
        {
            return head;
        }

        // The HEAD response is disposed before the GET is sent; whichever response is returned is
        // disposed by the caller's using.
        head.Dispose();
        return await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, target), HttpCompletionOption.ResponseHeadersRead, ct);
    }

    /// <summary>
    /// X-Frame-Options is checked first and only in the response headers. A value such as
    /// ALLOW-FROM passes this check and falls through to the CSP check, which also looks in content
    /// headers.
    /// </summary>
    private static PreflightResult InspectFraming(HttpResponseMessage response)
    {
        if (response.Headers.TryGetValues("X-Frame-Options", out var xfoValues))
        {
            var xfo = string.Join(",", xfoValues).Trim().ToUpperInvariant();
            if (xfo.Contains("DENY") || xfo.Contains("SAMEORIGIN"))
            {
                return new PreflightResult { Framable = false, Reason = "X-Frame-Options: " + xfo };
            }
        }

        var csp = ReadHeader(response, "Content-Security-Policy");
        var blocks = FrameAncestorsBlocks(csp);
        if (blocks != null)
        {
            return new PreflightResult { Framable = false, Reason = "CSP frame-ancestors: " + blocks };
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

    /// <summary>
    /// Returns the offending frame-ancestors value when the policy blocks embedding, or null when it permits it.
    /// A frame-ancestors value holding a bare * wildcard permits embedding; anything else, including *.domain sources, is treated as blocking.
    /// </summary>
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
            var value = trimmed["frame-ancestors".Length..].Trim();
            if (string.IsNullOrEmpty(value) || value.Equals("'none'", StringComparison.OrdinalIgnoreCase))
            {
                return "'none'";
            }
            if (value.Contains('*') && !value.Contains("*."))
            {
                return null; // bare * wildcard permits framing
            }
            return value;
        }

        return null;
    }

    /// <summary>
    /// Response body. Reason holds either a fixed tag (preflight-redirect, preflight-timeout,
    /// preflight-error or no-blocking-headers) or the header text that blocked framing.
    /// </summary>
    public sealed class PreflightResult
    {
        public bool Framable { get; set; }
        public string Reason { get; set; } = "";
    }
}
