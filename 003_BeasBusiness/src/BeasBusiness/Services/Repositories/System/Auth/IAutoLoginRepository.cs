using BeasBusiness.Models.Auth;

namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Resolves a startup token to a frontend auto-login payload.
/// </summary>
public partial interface IAutoLoginRepository
{
    /// <summary>
    /// Null when the token does not resolve to an auto-login.
    /// </summary>
    Task<AutoLoginResult?> ResolveAsync(string rawToken);
}
