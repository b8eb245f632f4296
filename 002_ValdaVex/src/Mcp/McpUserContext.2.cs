using System.Security.Claims;
using ModelContextProtocol;

namespace ValdaVex.Mcp;

/// <summary>
/// Reads the caller identity that the auth middleware attaches to the request.
/// </summary>
public static class McpUserContext
{
    /// <summary>
    /// The business user behind the request, for analytics and audit trails.
    /// </summary>
    public static string GetUserCode(IHttpContextAccessor httpContextAccessor)
    {
        var user = httpContextAccessor.HttpContext?.User;
        var userCode = user?.FindFirst("UserCode")?.Value;

        // Missing and empty claims are both treated as unauthenticated.
        if (string.IsNullOrEmpty(userCode))
        {
            throw new McpException("Not authenticated.");
        }

        return userCode;
    }

    /// <summary>
    /// The caller to attribute a write to.
    ///
    /// An API-key principal carries no SessionId claim. Reads work without one,
    /// but a write needs a user session behind it, so API-key requests are
    /// rejected here as read-only.
    /// </summary>
    public static string GetWriteUserCode(IHttpContextAccessor httpContextAccessor)
    {
        // Authentication is checked first, so an unauthenticated caller gets "Not authenticated."
        // rather than the API-key message.
        var userCode = GetUserCode(httpContextAccessor);

        var sessionId = httpContextAccessor.HttpContext?.User.FindFirst("SessionId")?.Value;

        if (string.IsNullOrEmpty(sessionId))
        {
            throw new McpException(
                "API-key authentication is read-only. Log in with POST /api/renriza/auth/login " +
                "using user credentials and connect with the returned session token to use write tools.");
        }

        return userCode;
    }
}
