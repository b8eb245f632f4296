/*
 * Reports the outcome of an IAM token request: either the tokens with an absolute access-token
 * expiry, or an error with a flag saying whether it looked transient.
 */
namespace BeasBusiness.Models.Auth;

/// <summary>
/// Result of exchanging an authorization code or refresh token for IAM tokens.
/// </summary>
public sealed class SapB1IamTokens
{
    /// <summary>True when the token response contained the expected access token.</summary>
    public bool Success { get; init; }
    /// <summary>IAM access token; empty when Success is false.</summary>
    public string AccessToken { get; init; } = string.Empty;
    /// <summary>IAM refresh token.</summary>
    public string RefreshToken { get; init; } = string.Empty;
    /// <summary>
    /// Access-token expiry as an absolute UTC instant.
    /// </summary>
    public DateTime AccessTokenExpiresAtUtc { get; init; }
    /// <summary>Failure reason when Success is false; null on success.</summary>
    public string? Error { get; init; }
    /// <summary>True when the failure looked like a network blip or IAM 5xx.</summary>
    public bool IsTransientFailure { get; init; }

    /// <summary>Creates a failed token result.</summary>
    public static SapB1IamTokens Failed(string error, bool retry = false)
    {
        // A failure leaves both tokens empty and the expiry at DateTime's default, so callers must
        // check Success first. The retry flag defaults to false, so a failure counts as
        // non-transient unless the caller passes true.
        return new SapB1IamTokens { Success = false, Error = error, IsTransientFailure = retry };
    }
}
