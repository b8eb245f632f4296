/*
 * Defines the auto-login payload and the result of checking it before SAP authentication.
 * System.Text.Json reads and writes the payload under the short names db, usr, exp and nonce.
 * Renaming a C# property therefore leaves the wire format unchanged, but changing those names
 * stops existing payloads from binding. AutoLoginTokenVerification pairs a validity flag with
 * either a failure reason or the accepted token.
 */
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Auth;

/// <summary>
/// Auto-login payload identifying the target user.
/// </summary>
public sealed class AutoLoginToken
{
    /// <summary>SAP tenant/company database identifier.</summary>
    [JsonPropertyName("db")]
    public string CompanyDB { get; set; } = string.Empty;

    /// <summary>SAP user code.</summary>
    [JsonPropertyName("usr")]
    public string UserCode { get; set; } = string.Empty;

    /// <summary>Unix timestamp, in seconds, after which the token is invalid.</summary>
    [JsonPropertyName("exp")]
    public long ExpiresAtUnixSeconds { get; set; }

    /// <summary>Unique token identifier used for replay protection.</summary>
    [JsonPropertyName("nonce")]
    public string Nonce { get; set; } = string.Empty;
}

/// <summary>
/// Result of validating an auto-login payload before SAP authentication.
/// </summary>
public sealed record AutoLoginTokenVerification
{
    /// <summary>Creates an invalid verification result.</summary>
    public static AutoLoginTokenVerification Rejected(string failureReason)
    {
        // Token stays null on rejection, so callers must check IsValid before reading Token.
        return new AutoLoginTokenVerification { IsValid = false, FailureReason = failureReason };
    }

    /// <summary>Creates a valid verification result with the verified payload.</summary>
    public static AutoLoginTokenVerification Accepted(AutoLoginToken token)
    {
        // An accepted result holds the same token instance that was passed in, and FailureReason
        // stays null.
        return new AutoLoginTokenVerification { IsValid = true, Token = token };
    }

    /// <summary>
    /// Whether the token was accepted.
    /// </summary>
    public required bool IsValid { get; init; }

    /// <summary>
    /// Human-readable failure reason when invalid.
    /// </summary>
    public string? FailureReason { get; init; }

    /// <summary>
    /// Decoded and verified token payload when successful.
    /// </summary>
    public AutoLoginToken? Token { get; init; }
}
