/*
 * Carries the data for logging in and out, validating a session and signing in through an external
 * identity provider, plus the per-user display settings returned with a login or a validation. A
 * login request names a company database and a user, and both password and API key are optional
 * here. The external flow instead sends an authorization code, a code verifier and a redirect URI
 * for one named provider. Provider settings appear twice: ExternalAuthProviderSettings holds a
 * ClientSecret, and ExternalProviderConfigDto has the same members without it.
 */
using System;

namespace BeasBusiness.Models.Auth
{
    public class LoginDto
    {
        /// <summary>
        /// The required modifier makes the compiler reject an object initializer that leaves
        /// CompanyDB or UserName unset; Password and ApiKey are both nullable, so nothing in this
        /// class demands either one.
        /// </summary>
        public required string CompanyDB { get; set; }
        public required string UserName { get; set; }
        public string? Password { get; set; }
        public string? ApiKey { get; set; }
        public long? WebVersionNum { get; set; }
        public string? Purpose { get; set; }
    }

    public class AutoLoginDto
    {
        public required string Token { get; set; }
        public long? WebVersionNum { get; set; }
    }

    public class LoginResponseDto
    {
        /// <summary>
        /// Every other member is nullable, so a response with Success false can carry only Error
        /// and leave the session, user and settings fields null.
        /// </summary>
        public bool Success { get; set; }
        public string? SessionId { get; set; }
        public string? CompanyDB { get; set; }
        public string? UserCode { get; set; }
        public string? UserName { get; set; }
        public int? EmployeeId { get; set; }
        public string? EmployeeName { get; set; }
        public string? EmployeePicture { get; set; }
        public string? Error { get; set; }
        /// <summary>Version des verbundenen BEAS-Servers.</summary>
        public long? BeasVersion { get; set; }
        /// <summary>Version dieses Web-Servers.</summary>
        public long? WebVersion { get; set; }
        public DisplaySettingsDto? DisplaySettings { get; set; }
        public SchemaStatusDto? SchemaStatus { get; set; }
    }

    public class SchemaStatusDto
    {
        public string? CurrentVersion { get; set; }
        /// <summary>
        /// PendingCount is a plain int, so it reads 0 when never set and a zero cannot be told
        /// apart from an absent value.
        /// </summary>
        public int PendingCount { get; set; }
    }

    public class LogoutResponseDto
    {
        public required string Message { get; set; }
    }

    public class ValidateResponseDto
    {
        /// <summary>
        /// The string.Empty initializers do not lift the required rule: an object initializer must
        /// still set CompanyDB, UserCode and UserName, and the defaults only take effect where a
        /// SetsRequiredMembers constructor or reflection skips that check.
        /// </summary>
        public required string CompanyDB { get; set; } = string.Empty;
        public required string UserCode { get; set; } = string.Empty;
        public required string UserName { get; set; } = string.Empty;
        public int? EmployeeId { get; set; }
        public string? EmployeeName { get; set; }
        public string? EmployeePicture { get; set; }
        public DisplaySettingsDto? DisplaySettings { get; set; }
    }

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
        /// <summary>
        /// Unlike the string UserCode in the responses, this code is an int and, being required and
        /// non-nullable, has no empty state.
        /// </summary>
        public required int SapUserCode { get; set; }
    }

    public class ExternalAuthConfigDto
    {
        public ExternalProviderConfigDto? Google { get; set; }
        public ExternalProviderConfigDto? Microsoft { get; set; }
    }

    public class ExternalProviderConfigDto
    {
        public required string ClientId { get; set; }
        public required string RedirectUri { get; set; }
        /// <summary>
        /// TenantId is the only optional member; ClientId and RedirectUri must be set.
        /// </summary>
        public string? TenantId { get; set; }
    }

    public class ExternalTokenResponse
    {
        public string? AccessToken { get; set; }
        public string? IdToken { get; set; }
        public string? RefreshToken { get; set; }
        /// <summary>
        /// ExpiresIn is a non-nullable int, so a missing value reads as 0 while the three tokens
        /// stay null.
        /// </summary>
        public int ExpiresIn { get; set; }
    }

    public class ExternalUserInfo
    {
        public required string Id { get; set; }
        public required string Email { get; set; }
        public string? Name { get; set; }
        public string? Picture { get; set; }
    }

    public class DisplaySettingsDto
    {
        /// <summary>
        /// The string defaults give an unfilled instance usable separators ('/', '.', ',') and the
        /// language 'en', whereas DateFormat and all decimal counts default to 0 and both flags to
        /// false.
        /// </summary>
        public string DateFormatString { get; set; } = string.Empty;
        public int DateFormat { get; set; }
        public string DateSeparator { get; set; } = "/";
        public string DecimalSeparator { get; set; } = ".";
        public string ThousandsSeparator { get; set; } = ",";
        public string TimeTemplate { get; set; } = string.Empty;
        public string SystemCurrency { get; set; } = string.Empty;
        public string LocalCurrency { get; set; } = string.Empty;
        public string DefaultCurrency { get; set; } = string.Empty;
        public int AmountDecimals { get; set; }
        public int PriceDecimals { get; set; }
        public int RateDecimals { get; set; }
        public int PercentDecimals { get; set; }
        public int QuantityDecimals { get; set; }
        public int MeasureDecimals { get; set; }
        public int QueryDecimals { get; set; }
        public int TimeDecimals { get; set; }
        public bool CurrencyOnRight { get; set; }
        public bool ManageItemCostPerWarehouse { get; set; }
        public string UserLanguage { get; set; } = "en";
    }

    public class AuthSettings
    {
        public ExternalAuthProviderSettings? Google { get; set; }
        public ExternalAuthProviderSettings? Microsoft { get; set; }
    }

    public class ExternalAuthProviderSettings
    {
        public required string ClientId { get; set; }
        /// <summary>
        /// ClientSecret appears only here and not in ExternalProviderConfigDto, which otherwise has
        /// the same three members.
        /// </summary>
        public required string ClientSecret { get; set; }
        public required string RedirectUri { get; set; }
        public string? TenantId { get; set; }
    }
}
