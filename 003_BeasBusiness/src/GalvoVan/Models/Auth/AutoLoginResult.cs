/*
 * Holds the outcome of an auto-login attempt as an immutable record built through three factory
 * methods, one per status. Each factory fills only the fields its status needs. FailureReason is
 * set for Rejected and CredentialUnavailable, while the session fields stay empty or zero outside
 * Succeeded. Because it is a record, two results with equal values compare equal.
 */
namespace BeasBusiness.Models.Auth;

/// <summary>
/// Immutable auto-login result.
/// </summary>
public sealed record AutoLoginResult
{
    /// <summary>Creates a rejected result.</summary>
    public static AutoLoginResult Rejected(string failureReason)
    {
        // A rejected result names no company or user, so CompanyDB and UserCode keep their empty
        // defaults.
        return new AutoLoginResult { Status = AutoLoginStatus.Rejected, FailureReason = failureReason };
    }

    /// <summary>Creates a result for credentials that are not available.</summary>
    public static AutoLoginResult CredentialUnavailable(string companyDB, string userCode, string failureReason)
    {
        // Keeps the company and user so the caller knows whose credentials were missing, but sets
        // no session data.
        return new AutoLoginResult
        {
            Status = AutoLoginStatus.CredentialUnavailable,
            FailureReason = failureReason,
            CompanyDB = companyDB,
            UserCode = userCode
        };
    }

    /// <summary>Creates a successful result.</summary>
    public static AutoLoginResult Succeeded(string companyDB, string userCode, string sapSessionId, int sessionTimeoutMinutes, string encryptedPassword)
    {
        // A success sets every session field and leaves FailureReason null.
        return new AutoLoginResult
        {
            Status = AutoLoginStatus.Succeeded,
            CompanyDB = companyDB,
            UserCode = userCode,
            SapSessionId = sapSessionId,
            SessionTimeoutMinutes = sessionTimeoutMinutes,
            EncryptedPassword = encryptedPassword
        };
    }

    /// <summary>Final normalized status.</summary>
    public required AutoLoginStatus Status { get; init; }

    /// <summary>Human-readable failure reason.</summary>
    public string? FailureReason { get; init; }

    /// <summary>Authenticated company database.</summary>
    public string CompanyDB { get; init; } = string.Empty;

    /// <summary>Authenticated SAP user code.</summary>
    public string UserCode { get; init; } = string.Empty;

    /// <summary>SAP session identifier.</summary>
    public string SapSessionId { get; init; } = string.Empty;
    /// <summary>Session TTL returned by SAP, in minutes.</summary>
    public int SessionTimeoutMinutes { get; init; }

    /// <summary>Encrypted password; never the plain secret.</summary>
    public string EncryptedPassword { get; init; } = string.Empty;
}
