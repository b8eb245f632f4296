using BeasBusiness.Models.Auth;

namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Server-side PKCE code exchange and token refresh against a SAP B1 IAM.
/// </summary>
public interface ISapB1IamClient
{
    /// <summary>
    /// The code verifier must match the challenge sent with the original authorization request.
    /// </summary>
    Task<SapB1IamTokens> ExchangeCodeAsync(string code, string codeVerifier, string redirectUri, CancellationToken ct = default);
    Task<SapB1IamTokens> RefreshAsync(string refreshToken, CancellationToken ct = default);
}
