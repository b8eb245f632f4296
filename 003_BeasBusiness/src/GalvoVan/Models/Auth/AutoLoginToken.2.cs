/*
 * Payload of an auto-login token, serialized with short JSON keys: db, usr, exp and nonce.
 */
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Auth;

public sealed class AutoLoginToken
{
    [JsonPropertyName("db")]
    public string CompanyDB { get; set; } = string.Empty;

    [JsonPropertyName("usr")]
    public string UserCode { get; set; } = string.Empty;

    /// <summary>
    /// Expiry as seconds since the Unix epoch.
    /// </summary>
    [JsonPropertyName("exp")]
    public long ExpiresAtUnixSeconds { get; set; }

    [JsonPropertyName("nonce")]
    public string Nonce { get; set; } = string.Empty;
}
