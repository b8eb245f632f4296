using Microsoft.AspNetCore.Http;

namespace ValdaVex.Mcp;

/// <summary>
/// Shared plumbing for the optional <c>AuditReason</c> parameter on the MCP write
/// tools.
///
/// MCP write tools feed straight into the same controller/service layer as the web
/// UI and the public REST API. This file is therefore nothing more than a transport
/// bridge: it carries the caller-supplied reason into the channel the audit writer
/// already reads, the <c>X-Audit-Reason</c> request header.
/// </summary>
public static class McpAuditReason
{
    public const string ParameterDescription =
        "Reason for the change, stored in the audit trail. Required when the audit "
        + "configuration demands a reason for this entity.";

    /// <summary>
    /// Mirrors <paramref name="auditReason"/> onto the current request's
    /// <c>X-Audit-Reason</c> header, exactly as if the web UI or the public API had sent
    /// the header themselves.
    /// </summary>
    /// <remarks>
    /// Nothing is written when there is no current request or the reason is blank.
    /// </remarks>
    public static void Apply(IHttpContextAccessor httpContextAccessor, string? auditReason)
    {
        var httpContext = httpContextAccessor.HttpContext;
        // A blank reason leaves any X-Audit-Reason header the client already sent in place instead
        // of clearing it.
        if (httpContext == null || string.IsNullOrWhiteSpace(auditReason))
        {
            return;
        }

        // The header is overwritten rather than appended, so the tool's reason takes precedence
        // over one sent with the HTTP request.
        httpContext.Request.Headers["X-Audit-Reason"] = auditReason.Trim();
    }
}
