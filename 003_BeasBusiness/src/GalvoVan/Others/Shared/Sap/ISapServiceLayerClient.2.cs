/*
 * Exposes POST, PATCH and DELETE calls against the SAP Service Layer. Each call comes in two
 * overloads that differ only in whether a sapSessionId is passed. The generic body type T lets
 * callers hand over any payload object.
 */
using System.Text.Json;

namespace BeasBusiness.Others.Shared.Sap
{
    public interface ISapServiceLayerClient
    {
        // --- HttpContext-dependent (Cookie-Forwarding, Basic-Auth-Fallback) ---
        Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body, string sapSessionId);
        Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body, string sapSessionId);
        Task<HttpResponseMessage> DeleteAsync(string endpoint, string sapSessionId);
        /// <summary>
        /// Returns a parsed JsonDocument instead of the raw response; JsonDocument is IDisposable,
        /// so the caller owns it and should dispose it.
        /// </summary>
        Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body, string sapSessionId);

        // --- Explizite Basic Auth: fuer Hintergrund-Aufrufe ohne HttpContext ---
        Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body);
        Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body);
        Task<HttpResponseMessage> DeleteAsync(string endpoint);
        /// <summary>
        /// Same result shape as the session overload above, so callers switching between the two
        /// sets keep their parsing code.
        /// </summary>
        Task<JsonDocument> PostAndReadAsync<T>(string endpoint, T body);
    }
}
