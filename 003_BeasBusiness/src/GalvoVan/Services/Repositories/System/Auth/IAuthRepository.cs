using BeasBusiness.Models.Auth;
using BeasBusiness.Models.SBOCommon;

using System.Threading;

namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Sign-in, company list and SBO_Common lookups.
/// </summary>
public interface IAuthRepository
{
    /// <summary>
    /// Queryable list of SBO companies.
    /// </summary>
    IQueryable<SBOCompanyDto> Get();

    /// <summary>
    /// Returns the SAP installation's company databases (CompaniesService) for the login dropdown.
    /// Goes through <c>SapDataService.GetAllAsync</c>, so it rides the host failover. A
    /// transient failure leaves <see cref="CompanyListResult.HadError"/> true (list empty) so this
    /// call is safe to retry.
    /// </summary>
    Task<CompanyListResult> GetCompaniesAsync(CancellationToken cancellationToken = default);

    /// <summary>Reports the configured SAPbobsCOM connection target and whether a login
    /// round-trip succeeds. On failure, includes a structured error
    /// (0x80004005 / DI API code) plus DI error detail — the shape healthy profiles rely on.</summary>
    Task<DbConnectionDiagnostics> DiagnoseConnectionAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Signs in to the Service Layer for one company database; the result carries the session.
    /// </summary>
    Task<ServiceLayerLoginResult> LoginSBO(string companyDB, string userName, string password);
    /// <summary>
    /// The bool result reports whether the logout succeeded.
    /// </summary>
    Task<bool> LogoutSBO(string sessionId);

    /// <summary>
    /// Loads a row from SBO_Common.UserSignature by U_CODE (case-insensitive trim compare).
    /// Returns <see cref="UserInfoResult.Found"/> = false when missing — the controller maps
    /// that to 401 INVALID_CREDENTIALS to keep user-probing attacks uniform.
    /// </summary>
    Task<UserInfoResult> GetUserInfoAsync(string userCode);

    /// <summary>
    /// Exchanges an OAuth authorization code + PKCE verifier for an access token at the
    /// configured external provider's token endpoint. The provider parameter ("google" or
    /// "github") picks which credentials from ExternalAuthConfig to use. Returns the access
    /// token if the exchange succeeds, or null on any error.
    /// </summary>
    Task<ExternalTokenResponse?> ExchangeCodeForTokensAsync(string provider, string code, string codeVerifier, string redirectUri);

    /// <summary>
    /// Calls the external provider's userinfo / email endpoint with the given access token
    /// and returns the user's email + verified status. Returns null if the call fails or
    /// the response doesn't contain a usable email.
    /// </summary>
    Task<ExternalUserInfo?> GetExternalUserInfoAsync(string provider, string accessToken);

    /// <summary>
    /// Look up the BEAS user with the given EMail address. Returns null when no match
    /// — the controller maps that to 401 EXTERNAL_USER_NOT_FOUND.
    /// </summary>
    Task<ExternalUserMappingDto?> GetUserMappingAsync(string provider, string email);

    /// <summary>
    /// Stamps the last-login time for the given user code; call it only after sign-in has
    /// succeeded.
    /// </summary>
    Task UpdateLastLoginAsync(string code);

    /// <summary>
    /// Reads the active provider's public config (used by the Login component to decide
    /// whether to render the Google button, the GitHub button, both, or neither).
    /// </summary>
    ExternalAuthConfigDto GetExternalAuthConfig();

    /// <summary>
    /// Returns the SAP company's "Path Bitmap" from SBO_Common.ADM1 (or null if no company
    /// is configured). Used by SapImagesController.GetFile to find SAP B1 images (item, BP,
    /// ItemGroup, SalesPerson) stored on a file share.
    /// </summary>
    Task<string?> GetBitmapPathAsync();

    /// <summary>
    /// Returns SBO_Common.ADM1.AttachPath — the SAP B1 system path where new attachments are
    /// saved before being linked to a number object. Used by GetEntityImage's third fallback
    /// so images the user uploaded directly in SAP B1 desktop (and never registered with the
    /// SAP Attachment System) can still be displayed in BEAS.
    /// </summary>
    Task<string?> GetAttachPathAsync();

    /// <summary>
    /// Returns the value of a single row from SBO_Common.BeasAttach keyed by Code, or null
    /// if missing. BeasAttach is the small flat-file BEAS uses for admin settings (image
    /// directory, etc.) borrowed before BEAS gets its own metadata database.
    /// </summary>
    Task<string?> GetBeasSetupValueAsync(string code);

    /// <summary>
    /// Returns the DB_VERSION row of the BEAS metadata database (SBO-Common) — a monotonic
    /// control value bumped by the DbVersion DDL trigger on every DDL execution. Used only
    /// in health-check responses so the cockpit can tell "backend answers HTTP" apart from
    /// "BEAS can reach its own DB". Null on any error or an unreadable value.
    /// </summary>
    Task<long?> GetBeasDbVersionAsync();

    /// <summary>
    /// Display settings for one user code.
    /// </summary>
    Task<DisplaySettingsResult> GetDisplaySettingsAsync(string userCode);
}
