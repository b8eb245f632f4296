/*
 * Immutable outcome of an auto-login attempt, created through three factory methods. Each method
 * sets Status and fills only the fields that its outcome carries, so unused strings stay empty.
 */
namespace BeasBusiness.Models.Auth;

public sealed record AutoLoginResult
{
    public required AutoLoginStatus Status { get; init; }

    public string? FailureReason { get; init; }
    public string CompanyDB { get; init; } = string.Empty;
    public string UserCode { get; init; } = string.Empty;
    public string SapSessionId { get; init; } = string.Empty;
    public int SessionTimeoutMinutes { get; init; }
    /// <summary>
    /// Stays empty unless the result comes from Succeeded.
    /// </summary>
    public string EncryptedPassword { get; init; } = string.Empty;

    /// <summary>
    /// Holds only the status and the reason; company, user and session fields keep their empty
    /// defaults.
    /// </summary>
    public static AutoLoginResult Rejected(string failureReason) =>
    new()
    {
        Status = AutoLoginStatus.Rejected,
        FailureReason = failureReason
    };

    /// <summary>
    /// Keeps the company and user that were identified but carries no session, timeout or password.
    /// </summary>
    public static AutoLoginResult CredentialUnavailable(
    string companyDB,
    string userCode,
    string failureReason) =>
    new()
    {
        Status = AutoLoginStatus.CredentialUnavailable,
        FailureReason = failureReason,
        CompanyDB = companyDB,
        UserCode = userCode
    };

    /// <summary>
    /// Fills the session, timeout and encrypted password; FailureReason stays null.
    /// </summary>
    public static AutoLoginResult Succeeded(
    string companyDB,
    string userCode,
    string sapSessionId,
    int sessionTimeoutMinutes,
    string encryptedPassword) =>
    new()
    {
        Status = AutoLoginStatus.Succeeded,
        CompanyDB = companyDB,
        UserCode = userCode,
        SapSessionId = sapSessionId,
        SessionTimeoutMinutes = sessionTimeoutMinutes,
        EncryptedPassword = encryptedPassword
    };
}
