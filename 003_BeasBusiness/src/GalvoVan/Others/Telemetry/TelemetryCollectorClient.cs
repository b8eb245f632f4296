using System.Net;
using System.Net.Http.Headers;
using System.Text;
using BeasBusiness.Models.Analytics;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.Telemetry;

/// <summary>
/// Client for the central OpenTelemetry collector's OTLP/HTTP JSON endpoint.
/// The export is authorised with a bearer token obtained from
/// <see cref="TelemetryAccessTokenProvider"/>.
/// </summary>
public class TelemetryCollectorClient
{
    private const string OtlpLogsPath = "v1/logs";
    // Cap on a stored failure message so a large HTML error page cannot dominate a row.
    private const int MaxErrorLength = 2000;

    private readonly IHttpClientFactory httpClientFactory;
    private readonly TelemetryAccessTokenProvider tokenProvider;
    private readonly AnalyticsSyncSettings settings;

    public TelemetryCollectorClient(
        IHttpClientFactory httpClientFactory,
        TelemetryAccessTokenProvider tokenProvider,
        IOptions<AnalyticsSettings> settings)
    {
        this.httpClientFactory = httpClientFactory;
        this.tokenProvider = tokenProvider;
        this.settings = settings.Value.Sync;
    }

    /// <summary>
    /// Exports an OTLP/JSON payload. Returns null on success, otherwise a bounded
    /// description of the failure.
    /// </summary>
    public async Task<string?> ExportAsync(string payload, CancellationToken cancellationToken)
    {
        // Token acquisition failures throw out of this method instead of being returned as a
        // failure string.
        var token = await tokenProvider.GetTokenAsync(cancellationToken);

        var client = httpClientFactory.CreateClient("AnalyticsSync");
        using var request = new HttpRequestMessage(HttpMethod.Post, BuildLogsUrl());
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        request.Content = new StringContent(payload, Encoding.UTF8, "application/json");

        using var response = await client.SendAsync(request, cancellationToken);

        if (response.IsSuccessStatusCode)
            return null;

        // A rejected credential drops the cached token so the next export fetches a new one.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            tokenProvider.Invalidate();

        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var detail = $"HTTP {(int)response.StatusCode}: {body}";
        // For example, a 5000-character HTML error page is cut to its first 2000 characters,
        // status prefix included.
        return detail.Length > MaxErrorLength ? detail[..MaxErrorLength] : detail;
    }

    private Uri BuildLogsUrl()
    {
        var baseUrl = new Uri(settings.CollectorUrl.TrimEnd('/') + "/");
        return new Uri(baseUrl, OtlpLogsPath);
    }
}
