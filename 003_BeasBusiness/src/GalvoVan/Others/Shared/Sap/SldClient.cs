/*
 * Talks to an SAP System Landscape Directory (SLD) over OData JSON: it builds the service address,
 * asks how users log in, and lists company databases either for everyone or for one SAP user. Each
 * public call gets a fresh named HttpClient from the factory and resolves relative request names
 * against that client's base address. The login approach and the unfiltered company list are held
 * in the shared memory cache for two minutes, but only after a successful answer. The per-user
 * lookup runs in a fixed order: logon, read the session cookie, enumerate database instances,
 * query each instance, then always log off once a cookie was obtained.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using BeasBusiness.Models.Auth;
using BeasBusiness.Models.SBOCommon;

namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// Public calls report failures as data rather than throwing, except that cancellation requested by
/// the caller propagates.
/// </summary>
public class SldClient : ISldClient
{
    /// <summary>
    /// The factory is asked for a client under this name on every call, so any base address or
    /// timeout comes from that registration.
    /// </summary>
    public const string HttpClientName = "SapSLD";
    public const int DefaultPort = 40000;
    /// <summary>
    /// The trailing slash matters for relative resolution: names like GetDatabaseList are appended
    /// under sld.svc instead of replacing it.
    /// </summary>
    private const string ServicePath = "sld/sld.svc/";
    private static readonly TimeSpan LoginApproachCacheDuration = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan CompaniesCacheDuration = TimeSpan.FromMinutes(2);
    private const string LoginApproachCacheKey = "sld:login-approach";
    /// <summary>
    /// Compared with the OData error code as text, so a JSON number or string 4053 both match.
    /// </summary>
    private const string WrongCredentialsCode = "4053";
    /// <summary>
    /// Holds only the unfiltered list from FetchCompaniesAsync; per-user lists are never cached
    /// under this key.
    /// </summary>
    private const string CompaniesCacheKey = "sld:companies";

    private readonly IHttpClientFactory httpClientFactory;
    private readonly IMemoryCache cache;
    private readonly ILogger<SldClient> logger;

    public SldClient(IHttpClientFactory httpClientFactory, IMemoryCache cache, ILogger<SldClient> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.cache = cache;
        this.logger = logger;
    }

    /// <summary>
    /// Resolves where the SLD lives, either from an explicit SLD URL or derived from
    /// the Service Layer URL of the configured company.
    /// </summary>
    public static Uri ResolveBaseAddress(string sldUrl, string serviceLayerBaseUrl)
    {
        if (string.IsNullOrWhiteSpace(sldUrl))
            return FromServiceLayerUrl(serviceLayerBaseUrl);

        // Only scheme, host and port survive; any path in the configured URL is replaced by
        // ServicePath, and a URL without a port gets the scheme default, such as 443 for https.
        var configured = new Uri(sldUrl.Trim());
        return new UriBuilder(configured.Scheme, configured.Host, configured.Port, ServicePath).Uri;
    }

    /// <summary>
    /// Derives the SLD address from a Service Layer URL, keeping only its host.
    /// </summary>
    public static Uri FromServiceLayerUrl(string serviceLayerBaseUrl)
    {
        var source = new Uri(serviceLayerBaseUrl);
        // Scheme and port from the Service Layer URL are ignored: the result is always https on
        // port 40000.
        return new UriBuilder(Uri.UriSchemeHttps, source.Host, DefaultPort, ServicePath).Uri;
    }

    public async Task<CompanyListResult> GetCompaniesAsync(CancellationToken cancellationToken = default)
    {
        // A hit skips the network entirely; the cached list was already filtered and sorted by
        // Succeed.
        if (cache.TryGetValue(CompaniesCacheKey, out List<SBOCompanyDto>? cached) && cached != null)
            return new CompanyListResult { Success = true, Companies = cached };

        var result = await FetchCompaniesAsync(cancellationToken);
        // Failures are not cached, so the next call retries the SLD immediately.
        if (result.Success)
            cache.Set(CompaniesCacheKey, result.Companies, CompaniesCacheDuration);
        return result;
    }

    /// <summary>
    /// Asks the SLD how users log in.
    /// </summary>
    public async Task<LoginApproachDto> GetLoginApproachAsync(CancellationToken cancellationToken = default)
    {
        // Only a real SLD answer is cached; the fallback below is not, so an unreachable SLD is
        // asked again on each call.
        if (cache.TryGetValue(LoginApproachCacheKey, out LoginApproachDto? cached) && cached != null)
            return cached;

        var httpClient = CreateClient();

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "GetUserLoginApproach");
            using var response = await httpClient.SendAsync(request, cancellationToken);
            var content = await response.Content.ReadAsStringAsync(cancellationToken);

            // Thrown rather than returned so the single catch below turns it into the fallback.
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(DescribeError(response, content));

            using var document = JsonDocument.Parse(content);
            // GetProperty throws KeyNotFoundException on a missing level and GetBoolean throws
            // InvalidOperationException on a non-boolean, both handled by the catch filter.
            var value = document.RootElement
                .GetProperty("d")
                .GetProperty("GetUserLoginApproach")
                .GetProperty("DomainUserLogin")
                .GetBoolean();

            var approach = new LoginApproachDto { DomainUserLogin = value };
            cache.Set(LoginApproachCacheKey, approach, LoginApproachCacheDuration);
            return approach;
        }
        catch (Exception ex) when (IsTransportFailure(ex, cancellationToken) || ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            // An unanswered or unexpected SLD call must never block the SAP user
            // logon, which is always available.
            logger.LogWarning("SLD login approach unavailable at {Host}:{Port}, using the SAP user login: {Message}",
                httpClient.BaseAddress?.Host, httpClient.BaseAddress?.Port, Innermost(ex).Message);
            // Cancellation requested by the caller is excluded by IsTransportFailure and
            // propagates instead of reaching this fallback.
            return new LoginApproachDto { DomainUserLogin = false };
        }
    }

    private async Task<CompanyListResult> FetchCompaniesAsync(CancellationToken cancellationToken)
    {
        var httpClient = CreateClient();

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "GetDatabaseList");
            using var response = await httpClient.SendAsync(request, cancellationToken);
            var content = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode)
                return Fail(httpClient, "SLD_ERROR", DescribeError(response, content));

            var companies = new List<SBOCompanyDto>();
            using var document = JsonDocument.Parse(content);
            // Each top-level entry is a database instance; entries without a Companies collection
            // contribute nothing.
            foreach (var entry in Results(document.RootElement.GetProperty("d")))
            {
                if (entry.TryGetProperty("Companies", out var nested))
                    companies.AddRange(Results(nested).Select(ToCompany));
            }

            return Succeed(companies);
        }
        catch (Exception ex) when (IsTransportFailure(ex, cancellationToken))
        {
            // Covers connection errors and timeouts; Innermost surfaces, for example, a socket
            // message wrapped inside an HttpRequestException.
            return Fail(httpClient, "SLD_UNREACHABLE", Innermost(ex).Message);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return Fail(httpClient, "SLD_ERROR", ex.Message);
        }
    }

    /// <summary>
    /// Lists the company databases visible to a SAP user. Logs on with SAP user
    /// credentials, gathers the companies of every database instance, then logs off.
    /// </summary>
    public async Task<CompanyListResult> GetUserCompaniesAsync(string account, string password, CancellationToken cancellationToken = default)
    {
        var httpClient = CreateClient();
        // Stays null until logon succeeds and returns a cookie; the finally block keys logoff on
        // it.
        string? sessionCookie = null;
        var result = new CompanyListResult();

        try
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, "LogonBySystemUser"))
            {
                request.Content = JsonContent.Create(new Dictionary<string, string>
                {
                    ["Account"] = $"base64##{Base64(account)}",
                    ["EncodedPassword"] = Base64(password)
                });

                using var logonResponse = await httpClient.SendAsync(request, cancellationToken);
                var logonContent = await logonResponse.Content.ReadAsStringAsync(cancellationToken);

                if (!logonResponse.IsSuccessStatusCode)
                {
                    // An error body carrying code 4053 counts as wrong credentials; any other
                    // failed status becomes a generic error with the described OData message.
                    result = ErrorCode(logonContent) == WrongCredentialsCode
                        ? Fail(httpClient, "SLD_INVALID_CREDENTIALS", string.Empty)
                        : Fail(httpClient, "SLD_ERROR", DescribeError(logonResponse, logonContent));
                    return result;
                }

                using (var logonDocument = JsonDocument.Parse(logonContent))
                {
                    var authenticated = logonDocument.RootElement
                        .GetProperty("d")
                        .GetProperty("LogonBySystemUser")
                        .GetBoolean();

                    // A success status can still carry false, which is treated the same as code
                    // 4053.
                    if (!authenticated)
                    {
                        result = Fail(httpClient, "SLD_INVALID_CREDENTIALS", string.Empty);
                        return result;
                    }
                }

                // Assigned before any later request can fail, so every path after this point
                // reaches the logoff in finally.
                sessionCookie = SessionCookie(logonResponse);
                if (sessionCookie == null)
                {
                    result = Fail(httpClient, "SLD_ERROR", "The SLD accepted the account but returned no session cookie.");
                    return result;
                }
            }

            var companies = new List<SBOCompanyDto>();
            // Throws InvalidOperationException on a failed status, which the filter below maps to
            // SLD_ERROR.
            var instanceIds = await GetDatabaseInstanceIdsAsync(httpClient, sessionCookie, cancellationToken);

            foreach (var id in instanceIds)
            {
                // Refresh=false is passed as a query option; the POST carries an explicit empty
                // body.
                using var request = new HttpRequestMessage(HttpMethod.Post, $"DatabaseInstances({id})/GetCurrentUserCompanyDatabases?Refresh=false");
                request.Content = new ByteArrayContent(Array.Empty<byte>());
                request.Headers.Add("Cookie", sessionCookie);

                using var response = await httpClient.SendAsync(request, cancellationToken);
                var content = await response.Content.ReadAsStringAsync(cancellationToken);

                // One failing instance aborts the whole lookup and discards companies already
                // gathered from earlier instances.
                if (!response.IsSuccessStatusCode)
                {
                    result = Fail(httpClient, "SLD_ERROR", DescribeError(response, content));
                    return result;
                }

                using var document = JsonDocument.Parse(content);
                companies.AddRange(Results(document.RootElement.GetProperty("d")).Select(ToCompany));
            }

            // No instances yields success with an empty list.
            result = Succeed(companies);
            return result;
        }
        catch (Exception ex) when (IsTransportFailure(ex, cancellationToken))
        {
            result = Fail(httpClient, "SLD_UNREACHABLE", Innermost(ex).Message);
            return result;
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            result = Fail(httpClient, "SLD_ERROR", ex.Message);
            return result;
        }
        finally
        {
            if (sessionCookie != null)
                await LogoffAsync(httpClient, sessionCookie);
        }
    }

    /// <summary>
    /// The IDs of the database instances known to the SLD.
    /// </summary>
    private async Task<List<int>> GetDatabaseInstanceIdsAsync(HttpClient httpClient, string sessionCookie, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "DatabaseInstances?$select=ID");
        request.Headers.Add("Cookie", sessionCookie);

        using var response = await httpClient.SendAsync(request, cancellationToken);
        var content = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(DescribeError(response, content));

        using var document = JsonDocument.Parse(content);
        // A missing ID throws KeyNotFoundException and a non-numeric one throws
        // InvalidOperationException, both surfacing as SLD_ERROR in the caller.
        return Results(document.RootElement.GetProperty("d"))
            .Select(instance => instance.GetProperty("ID").GetInt32())
            .ToList();
    }

    private async Task LogoffAsync(HttpClient httpClient, string sessionCookie)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "Logoff");
            request.Headers.Add("Cookie", sessionCookie);
            // The response is disposed unread; logoff outcome does not affect the company result.
            using var response = await httpClient.SendAsync(request);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Only network failures and timeouts are swallowed here; other exceptions still reach
            // the finally block of the caller.
            logger.LogDebug(ex, "SLD logoff failed");
        }
    }

    private HttpClient CreateClient()
    {
        var httpClient = httpClientFactory.CreateClient(HttpClientName);
        // Added to this client's own default headers, so it is set once per created client.
        httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        return httpClient;
    }

    private static SBOCompanyDto ToCompany(JsonElement company) => new()
    {
        Database = company.GetProperty("Name").GetString() ?? string.Empty,
        Company = OptionalString(company, "CompanyName"),
        Version = OptionalString(company, "Version"),
        // The SLD company list names no database owner.
        Owner = string.Empty
    };

    private static CompanyListResult Succeed(List<SBOCompanyDto> companies) => new()
    {
        Success = true,
        Companies = companies
            .Where(company => !string.IsNullOrEmpty(company.Database))
            .OrderBy(company => company.Company ?? company.Database, StringComparer.OrdinalIgnoreCase)
            .ToList()
    };

    private CompanyListResult Fail(HttpClient httpClient, string reason, string technicalMessage)
    {
        // Without a base address, Server becomes empty and Port null.
        var uri = httpClient.BaseAddress;

        // Invalid credentials are an expected answer, not a fault.
        if (reason != "SLD_INVALID_CREDENTIALS")
            logger.LogWarning("SLD company list failed at {Host}:{Port}: {Reason} {Message}",
                uri?.Host, uri?.Port, reason, technicalMessage);

        return new CompanyListResult
        {
            Success = false,
            Failure = new DbConnectionFailure
            {
                Reason = reason,
                Provider = "SLD",
                Server = uri?.Host ?? string.Empty,
                Port = uri?.Port,
                TechnicalMessage = technicalMessage
            }
        };
    }

    /// <summary>
    /// OData collections arrive either as a bare array or inside <c>results</c>.
    /// </summary>
    private static IEnumerable<JsonElement> Results(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Object when element.TryGetProperty("results", out var nested) =>
            nested.ValueKind == JsonValueKind.Array ? nested.EnumerateArray() : Enumerable.Empty<JsonElement>(),
        JsonValueKind.Array => element.EnumerateArray(),
        _ => []
    };

    private static string? OptionalString(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    private static string Base64(string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

    private static string? ErrorCode(string content)
    {
        try
        {
            using var document = JsonDocument.Parse(content);
            // Returns null for bodies without error.code; unparseable bodies also give null
            // through the catch.
            return document.RootElement.TryGetProperty("error", out var error)
                && error.TryGetProperty("code", out var code)
                    ? code.ToString()
                    : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string? SessionCookie(HttpResponseMessage response)
    {
        if (!response.Headers.TryGetValues("Set-Cookie", out var cookies))
            return null;

        // Only the name=value pair is needed on subsequent requests.
        return string.Join("; ", cookies.Select(cookie => cookie.Split(';')[0]));
    }

    /// <summary>
    /// SAP reports failures as an OData error body rather than a status line.
    /// </summary>
    private static string DescribeError(HttpResponseMessage response, string content)
    {
        try
        {
            using var document = JsonDocument.Parse(content);
            if (document.RootElement.TryGetProperty("error", out var error)
                && error.TryGetProperty("message", out var message)
                && message.TryGetProperty("value", out var value))
            {
                // For example, a 400 carrying an OData message becomes "400: " followed by that
                // message text.
                return $"{(int)response.StatusCode}: {value.GetString()}";
            }
        }
        catch (JsonException)
        {
            // Not an OData error body.
        }

        // Empty or non-OData bodies fall back to the status line, such as "503 Service
        // Unavailable".
        return $"{(int)response.StatusCode} {response.ReasonPhrase}";
    }

    private static bool IsTransportFailure(Exception ex, CancellationToken cancellationToken) =>
        ex is HttpRequestException or System.Net.Sockets.SocketException
        || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested);

    private static Exception Innermost(Exception ex)
    {
        var current = ex;
        // Walks to the deepest inner exception, whose message usually names the underlying network
        // cause.
        while (current.InnerException != null)
            current = current.InnerException;
        return current;
    }
}
