namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// Each verb has an overload with an explicit Service Layer session id and one without. The
/// returned HttpResponseMessage and JsonDocument are IDisposable; the caller owns them and must
/// dispose them.
/// </summary>
public interface ISapServiceLayerClient
{
  /// <summary>
  /// Generic POST to a SAP Service Layer endpoint with the given session id.
  /// </summary>
  Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body, string sapSessionId);

  /// <summary>
  /// Generic PATCH, same routing rules as <see cref="PostAsync{T}(string, T, string)"/>.
  /// </summary>
  Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body, string sapSessionId);

  /// <summary>
  /// Generic DELETE.
  /// </summary>
  Task<HttpResponseMessage> DeleteAsync(string endpoint, string sapSessionId);

  /// <summary>
  /// POST to an endpoint and read the answer back as JSON.
  /// </summary>
  Task<System.Text.Json.JsonDocument> PostAndReadAsync<T>(
    string endpoint, T body, string sapSessionId);

  /// <inheritdoc cref="PostAsync{T}(string, T, string)" />
  Task<HttpResponseMessage> PostAsync<T>(string endpoint, T body);

  /// <inheritdoc cref="PatchAsync{T}(string, T, string)" />
  Task<HttpResponseMessage> PatchAsync<T>(string endpoint, T body);

  /// <inheritdoc cref="DeleteAsync(string, string)" />
  Task<HttpResponseMessage> DeleteAsync(string endpoint);

  /// <inheritdoc cref="PostAndReadAsync{T}(string, T, string)" />
  Task<System.Text.Json.JsonDocument> PostAndReadAsync<T>(
    string endpoint, T body);
}
