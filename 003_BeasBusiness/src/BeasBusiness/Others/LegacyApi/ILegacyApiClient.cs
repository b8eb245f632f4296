namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Client for the legacy API.
    /// </summary>
    public interface ILegacyApiClient
    {
        /// <summary>
        /// The endpoint is relative to the legacy API; the caller owns and must dispose the
        /// response.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string endpoint, CancellationToken ct = default);

        Task<HttpResponseMessage> PostAsync(string endpoint, HttpContent content, CancellationToken ct = default);
    }
}
