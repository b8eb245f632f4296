namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// Authenticated HTTP client for the legacy Beas ABAP API.
/// </summary>
public interface ILegacyApiClient
{
    /// <summary>GET the legacy API (auth header injected).</summary>
    Task<HttpResponseMessage> GetAsync(string endpoint, CancellationToken ct = default);

    /// <summary>POST to the legacy API (auth header injected, Content-Type kept).</summary>
    Task<HttpResponseMessage> PostAsync(string endpoint, HttpContent content, CancellationToken ct = default);
}
