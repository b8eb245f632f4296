using BeasBusiness.Models.Auth;

namespace BeasBusiness.Services.Repositories.System.Auth;

public interface IAuthRepository
{
    /// <summary>
    /// Lists companies before any credentials are checked.
    /// </summary>
    Task<CompanyListResult> GetCompaniesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Identifies the user via the credentials and returns the companies available to the user.
    /// </summary>
    /// <param name="userName">User name</param>
    /// <param name="password">Password</param>
    Task<CompanyListResult> GetUserCompaniesAsync(string userName, string password, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tells the front end which login method to offer.
    /// </summary>
    Task<LoginApproachDto> GetLoginApproachAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Diagnoses the database connection.
    /// </summary>
    Task<DbConnectionDiagnostics> DiagnoseConnectionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the user in against the Service Layer of the given company.
    /// </summary>
    Task<ServiceLayerLoginResult> LoginSBO(string companyDB, string userName, string password, bool resolveUserCode = false);

    /// <summary>
    /// Authenticates the user code against the Service Layer of the given company.
    /// </summary>
    Task<ServiceLayerLoginResult> LoginSBOAsUserAsync(string companyDB, string userCode, string password);
    /// <summary>
    /// The result tells whether logout succeeded.
    /// </summary>
    Task<bool> LogoutSBO(string sessionId);
    Task<UserInfoResult> GetUserInfoAsync(string userCode);

    /// <summary>
    /// PKCE exchange for an external provider; null when the exchange fails.
    /// </summary>
    Task<ExternalTokenResponse?> ExchangeCodeForTokensAsync(string provider, string code, string codeVerifier, string redirectUri);
    Task<ExternalUserInfo?> GetExternalUserInfoAsync(string provider, string accessToken);
    /// <summary>
    /// Maps an external identity to a user by provider and email; null when unmapped.
    /// </summary>
    Task<ExternalUserMappingDto?> GetUserMappingAsync(string provider, string email);
    Task UpdateLastLoginAsync(string code);
    /// <summary>
    /// Synchronous; the configuration is read without a database call.
    /// </summary>
    ExternalAuthConfigDto GetExternalAuthConfig();
    Task<string> GetBitmapPathAsync();
    Task<string> GetAttachPathAsync();
    Task<string> GetBeasSetupValueAsync(string code);
    /// <summary>
    /// Current Bea's database version. Null when it can't be read.
    /// </summary>
    Task<long?> GetBeasDbVersionAsync();
    /// <summary>
    /// Returns null like the Bea's version when the value can't be read.
    /// </summary>
    Task<int?> GetSapDbVersionAsync();
    Task<DisplaySettingsResult> GetDisplaySettingsAsync(string userCode);
}
