/*
 * Outcome of checking an auto-login token. Rejected carries a reason and a null Token; Accepted
 * carries the token and a null FailureReason.
 */
namespace BeasBusiness.Models.Auth;

public sealed record AutoLoginTokenVerification
{
    public required bool IsValid { get; init; }
    public string? FailureReason { get; init; }
    public AutoLoginToken? Token { get; init; }

    public static AutoLoginTokenVerification Rejected(string failureReason) =>
        new()
        {
            IsValid = false,
            FailureReason = failureReason
        };

    public static AutoLoginTokenVerification Accepted(AutoLoginToken token) =>
        new()
        {
            IsValid = true,
            Token = token
        };
}
