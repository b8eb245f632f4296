using BeasBusiness.Data;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

using System.Text.RegularExpressions;

namespace BeasBusiness.Others.Tenant;
/// <summary>
/// Resolves which company database a request uses. An override set for the request wins over the
/// CompanyDB claim, and a scope-level override only applies when no claim is present.
/// </summary>
public class TenantProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly BeasDbOptions _beasDbOptions;

    // Parallel scopes have no HttpContext to carry the override.
    private string? _scopedOverride;

    public TenantProvider(IHttpContextAccessor httpContextAccessor, IOptions<BeasDbOptions> beasDbOptions)
    {
        _httpContextAccessor = httpContextAccessor;
        _beasDbOptions = beasDbOptions.Value;
    }

    /// <summary>
    /// Gets the current tenant ID with support for SuperAdmin override.
    /// Priority: HttpContext Items → JWT Claim → Scoped field → empty.
    /// </summary>
    /// <returns>The tenant ID, or empty string when unavailable.</returns>
    public string GetTenantId()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext != null &&
            httpContext.Items.TryGetValue("TenantOverride", out var overrideValue) &&
            overrideValue is string overrideTenant &&
            !string.IsNullOrEmpty(overrideTenant))
            return overrideTenant;

        var claimTenant = httpContext?.User?.FindFirst("CompanyDB")?.Value ?? "";

        // The scoped field is consulted only when the claim is empty, so inside a request carrying
        // a CompanyDB claim the field never wins.
        if (string.IsNullOrEmpty(claimTenant) && !string.IsNullOrEmpty(_scopedOverride))
            return _scopedOverride;

        return claimTenant;
    }

    /// <summary>
    /// Clears any tenant override set for the current request. Mostly used in cleanup paths.
    /// </summary>
    public void ClearTenantOverride()
    {
        _httpContextAccessor.HttpContext?.Items.Remove("TenantOverride");
    }

    /// <summary>
    /// Checks that a company database name holds only letters, digits, '_', '-', '.' and inner spaces.
    /// </summary>
    public static bool IsValidCompanyDB(string? companyDB) =>
        !string.IsNullOrEmpty(companyDB) && CompanyDbPattern.IsMatch(companyDB);

    /// <summary>
    /// Sets the tenant override for the current request, or for this scope when there is no request.
    /// </summary>
    public void SetTenantOverride(string? companyDB)
    {
        // Null or empty passes validation and is stored as is, which clears the override because
        // GetTenantId ignores empty values.
        if (!string.IsNullOrEmpty(companyDB) && !IsValidCompanyDB(companyDB))
            throw new ArgumentException("Invalid company database name.", nameof(companyDB));

        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext != null)
        {
            // Items live only for this request, so the override cannot leak into another request
            // served by the same provider.
            httpContext.Items["TenantOverride"] = companyDB;
            return;
        }

        // Without an HttpContext the override is held on this instance, so it lasts as long as the
        // provider's scope does.
        _scopedOverride = companyDB;
    }

    public string GetProvider() => _beasDbOptions.Provider;

    /// <summary>
    /// One to 128 characters, with no leading or trailing space. The timeout bounds matching time
    /// on hostile input.
    /// </summary>
    private static readonly Regex CompanyDbPattern = new(
        @"^[\p{L}\p{N}_\-.](?:[\p{L}\p{N}_\-. ]{0,126}[\p{L}\p{N}_\-.])?\z",
        RegexOptions.CultureInvariant,
        TimeSpan.FromMilliseconds(100));
}
