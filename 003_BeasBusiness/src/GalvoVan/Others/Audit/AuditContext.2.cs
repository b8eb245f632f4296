using Microsoft.AspNetCore.Http;


namespace BeasBusiness.Others.Audit;

/// <summary>
/// Reads user identity and optional reason from the current HTTP request context.
/// The reason is supplied via the <c>X-Audit-Reason</c> request header.
/// </summary>
public sealed class AuditContext : IAuditContext
{
    public const string ReasonHeader = "X-Audit-Reason";

    private readonly IHttpContextAccessor httpContextAccessor;

    public AuditContext(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Extracts the authenticated user code from the request context,
    /// falling back to "system" when no authenticated principal is available.
    /// </summary>
    public string GetUserCode()
    {
        // With no request or no UserCode claim, the user is recorded and hashed as "system".
        return httpContextAccessor.HttpContext?.User?.FindFirst("UserCode")?.Value ?? "system";
    }

    /// <summary>
    /// Extracts the display name from the request context ("UserName" claim),
    /// returning null when no authenticated principal is available.
    /// </summary>
    public string? GetUserName()
    {
        return httpContextAccessor.HttpContext?.User?.FindFirst("UserName")?.Value;
    }

    /// <summary>
    /// Reads the reason from the <c>X-Audit-Reason</c> request header, returning
    /// <c>null</c> when the header is absent or empty.
    /// </summary>
    public string? GetReason()
    {
        var context = httpContextAccessor.HttpContext;
        if (context is null)
            return null;

        if (context.Request.Headers.TryGetValue(ReasonHeader, out var headerValues))
        {
            var value = headerValues.ToString();
            // Whitespace-only headers count as absent, so they do not satisfy a required reason;
            // other values are trimmed before storing and hashing.
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        return null;
    }

    /// <summary>
    /// Extracts the application version from the request.
    /// Returns <c>null</c> when no version is provided.
    /// </summary>
    public string? GetVersion()
    {
        return Others.Shared.AppVersion.FromRequest(httpContextAccessor.HttpContext);
    }
}
