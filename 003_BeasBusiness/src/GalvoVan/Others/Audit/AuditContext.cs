/*
 * Reads audit details from the current HTTP request: user code and name from claims, a reason from
 * the X-Audit-Reason header, the app version, and a source string stored in HttpContext.Items.
 */
using BeasBusiness.Others.Shared;
using Microsoft.AspNetCore.Http;

namespace BeasBusiness.Others.Audit;

public sealed class AuditContext : IAuditContext
{
    /// <summary>Header, ueber den der Aufruf einen fachlichen Grund mitliefert (siehe
    /// <see cref="IAuditContext.GetReason"/>).</summary>
    public const string ReasonHeader = "X-Audit-Reason";

    private readonly IHttpContextAccessor httpContextAccessor;
    public AuditContext(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// When there is no request or no UserCode claim, this falls back to "system".
    /// </summary>
    public string GetUserCode()
        => httpContextAccessor.HttpContext?.User?.FindFirst("UserCode")?.Value ?? "system";

    public string? GetUserName()
        => httpContextAccessor.HttpContext?.User?.FindFirst("UserName")?.Value;

    public string? GetReason()
    {
        var http = httpContextAccessor.HttpContext;
        if (http == null)
            return null;

        if (http.Request.Headers.TryGetValue(ReasonHeader, out var values))
        {
            // StringValues.ToString joins repeated header values with commas. A value that is
            // empty or only whitespace counts as no reason.
            var raw = values.ToString();
            if (!string.IsNullOrWhiteSpace(raw))
                return raw.Trim();
        }

        return null;
    }

    public string GetVersion()
    {
        return AppVersion.FromRequest(httpContextAccessor.HttpContext);
    }

    /// <summary>Schluessel in <c>HttpContext.Items</c>, unter dem die Herkunft eines Aufrufs
    /// abgelegt ist.</summary>
    public const string SourceItemKey = "AuditSource";

    public string? GetSource()
    {
        // Returns null when there is no request or when the stored item is not a string.
        return httpContextAccessor.HttpContext?.Items[SourceItemKey] as string;
    }
}
