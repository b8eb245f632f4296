/*
 * Request and response shapes for signing in and for describing the sign-in options, with no logic
 * of their own. The inbound types cover credential or key login, token auto-login, and
 * authorization-code logins (code, code verifier, redirect URI) through an external provider or
 * the IAM flow. The outbound types return the session, the user identity, display formatting and
 * schema status. The server-side provider settings hold a ClientSecret, while the client-facing
 * config types carry only public values such as client id and redirect URI.
 */
namespace BeasBusiness.Models.Auth;

/// <summary>
/// Members marked required must be set in every object initializer. Password and ApiKey are both
/// nullable, so a request with neither still type-checks, and the choice between them is left to
/// whoever consumes it.
/// </summary>
public class LoginDto
{
    public required string CompanyDB { get; set; }
    public required string UserName { get; set; }
    public string? Password { get; set; }  // Optional - null triggers DomainUser login
    public string? ApiKey { get; set; }    // Optional - API key forwarded to B1 ServiceLayer WebApiKey
    public long? WebVersionNum { get; set; }  // Optional - browser ETag for cache invalidation
    public string? Purpose { get; set; }
}

public class LoginApproachDto
{
    // True when the deployment uses domain/AD login rather than the credential store.
    public bool DomainUserLogin { get; set; }
}

public class UserCompaniesDto
{
    public string? UserName { get; set; }
    public string? Password { get; set; }  // Null = ticket auth
}

public class AutoLoginDto
{
    public required string Token { get; set; }
    public long? WebVersionNum { get; set; }  // Optional - browser ETag for cache invalidation
}

/// <summary>
/// Unlike ExternalLoginDto, the company is optional here, while Code, CodeVerifier and RedirectUri
/// must always be supplied.
/// </summary>
public class SapB1IamLoginDto
{
    // Optional: the company may be selected after the external login redirect.
    public string? CompanyDB { get; set; }
    public required string Code { get; set; }
    public required string CodeVerifier { get; set; }
    // The redirect_uri the client itself used for the authorize redirect.
    public required string RedirectUri { get; set; }
}

public class SapB1IamConfigDto
{
    // Whether to offer B1 IAM login at all. False means every other field here is empty.
    public bool Enabled { get; set; }
    public string? AuthorizationEndpoint { get; set; }
    public string? ClientId { get; set; }
}

/// <summary>
/// Every member except Success is nullable, so the same shape serves both success and failure;
/// callers should check Success before relying on SessionId or the user fields.
/// </summary>
public class LoginResponseDto
{
    public bool Success { get; set; }
    public string? SessionId { get; set; }
    public string? CompanyDB { get; set; }
    public string? UserCode { get; set; }
    public string? UserName { get; set; }
    public int? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string? EmployeePicture { get; set; }
    public string? Error { get; set; }
    public DisplaySettingsDto? DisplaySettings { get; set; }
    public SchemaStatusDto? SchemaStatus { get; set; }
}

public class SchemaStatusDto
{
    public string? CurrentVersion { get; set; }
    public int PendingCount { get; set; }
}

public class LogoutResponseDto
{
    public required string Message { get; set; }
}

/// <summary>
/// The string.Empty initializers do not lift the required rule: every object initializer must still
/// set CompanyDB, UserCode and UserName. The defaults only matter where construction bypasses the
/// required check.
/// </summary>
public class ValidateResponseDto
{
    public required string CompanyDB { get; set; } = string.Empty;
    public required string UserCode { get; set; } = string.Empty;
    public required string UserName { get; set; } = string.Empty;
    public int? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string? EmployeePicture { get; set; }
    public DisplaySettingsDto? DisplaySettings { get; set; }
}

/// <summary>
/// Provider is a free string rather than an enum, so nothing at type level limits it to the
/// providers configured in AuthSettings. CompanyDB is mandatory here, unlike in the IAM login.
/// </summary>
public class ExternalLoginDto
{
    public required string CompanyDB { get; set; }
    public required string Provider { get; set; }
    public required string AuthorizationCode { get; set; }
    public required string CodeVerifier { get; set; }
    public required string RedirectUri { get; set; }
}

public class ExternalUserMappingDto
{
    public required string Code { get; set; }
    public required string Name { get; set; }
    public required string Provider { get; set; }
    public required string ProviderUserId { get; set; }
    public required string Email { get; set; }
    public required int SapUserCode { get; set; }
}

/// <summary>
/// This is the client-facing counterpart of AuthSettings. Each provider slot is nullable, and
/// ExternalProviderConfigDto has no ClientSecret, so building it from settings copies only public
/// values.
/// </summary>
public class ExternalAuthConfigDto
{
    public ExternalProviderConfigDto? Google { get; set; }
    public ExternalProviderConfigDto? Microsoft { get; set; }
}

public class ExternalProviderConfigDto
{
    public required string ClientId { get; set; }
    public required string RedirectUri { get; set; }
    public string? TenantId { get; set; }
}

public class ExternalTokenResponse
{
    public string? AccessToken { get; set; }
    public string? IdToken { get; set; }
    public string? RefreshToken { get; set; }
    public int ExpiresIn { get; set; }
}

public class ExternalUserInfo
{
    public required string Id { get; set; }
    public required string Email { get; set; }
    public string? Name { get; set; }
    public string? Picture { get; set; }
}

/// <summary>
/// Separators, language and currencies start with defaults ("/", ".", ",", "en", or empty), and
/// every decimals count starts at 0. A partly filled instance therefore still yields non-null
/// strings; TimeTemplate is the only nullable member.
/// </summary>
public class DisplaySettingsDto
{
    public int DateFormat { get; set; }
    public string DateFormatString { get; set; } = string.Empty;
    public string? TimeTemplate { get; set; }
    public string DateSeparator { get; set; } = "/";
    public string DecimalSeparator { get; set; } = ".";
    public string ThousandsSeparator { get; set; } = ",";
    public int AmountDecimals { get; set; }
    public int PriceDecimals { get; set; }
    public int RateDecimals { get; set; }
    public int PercentDecimals { get; set; }
    public int QuantityDecimals { get; set; }
    public int MeasureDecimals { get; set; }
    public int QueryDecimals { get; set; }
    public int TimeDecimals { get; set; }
    public string SystemCurrency { get; set; } = string.Empty;
    public string LocalCurrency { get; set; } = string.Empty;
    public string DefaultCurrency { get; set; } = string.Empty;
    public bool CurrencyOnRight { get; set; }
    public bool ManageItemCostPerWarehouse { get; set; }
    public string UserLanguage { get; set; } = "en";
}

/// <summary>
/// Unlike ExternalAuthConfigDto, each provider entry here carries a ClientSecret, so instances of
/// this type hold secret material.
/// </summary>
public class AuthSettings
{
    public ExternalAuthProviderSettings? Google { get; set; }
    public ExternalAuthProviderSettings? Microsoft { get; set; }
}

public class ExternalAuthProviderSettings
{
    public required string ClientId { get; set; }
    public required string ClientSecret { get; set; }
    public required string RedirectUri { get; set; }
    public string? TenantId { get; set; }
    /// <summary>Origin of the sign-in (token) host; unset = oauth2.googleapis.com / login.microsoftonline.com.</summary>
    public string? SignInHost { get; set; }
    /// <summary>Origin of the user-info host; unset = www.googleapis.com / graph.microsoft.com.</summary>
    public string? ApiHost { get; set; }
}
