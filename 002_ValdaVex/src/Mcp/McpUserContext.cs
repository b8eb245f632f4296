using Microsoft.AspNetCore.Http;
using ModelContextProtocol;

namespace ValdaVex.Mcp;

/// <summary>
/// Resolves the authenticated Beas user from the current MCP HTTP request.
/// </summary>
public static class McpUserContext
{
    /// <summary>Returns the Beas user code for the current request (any auth scheme).</summary>
    public static string GetUserCode(IHttpContextAccessor httpContextAccessor)
    {
        // An empty claim value is treated the same as a missing one.
        var userCode = httpContextAccessor.HttpContext?.User?.FindFirst("UserCode")?.Value;

        return string.IsNullOrEmpty(userCode)
            ? throw new McpException("Not authenticated.")
            : userCode;
    }

    /// <summary>
    /// Like <see cref="GetUserCode"/>, but requires a scheme that may perform writes.
    /// API-key callers are read-only and must use OAuth or the session scheme.
    /// </summary>
    public static string GetWriteUserCode(IHttpContextAccessor httpContextAccessor)
    {
        var userCode = GetUserCode(httpContextAccessor);
        // GetUserCode has already thrown when there is no context or user, so these cannot be null
        // here.
        var claims = httpContextAccessor.HttpContext!.User!;
        bool isApiKey = claims.HasClaim("McpAuthMethod", "api-key");
        // A session id counts only when the caller did not authenticate by API key, so an API-key
        // principal carrying a SessionId claim stays read-only.
        bool isSessionToken = !string.IsNullOrEmpty(claims.FindFirst("SessionId")?.Value) && !isApiKey;
        bool isOAuth = claims.HasClaim("McpAuthMethod", "oauth");

        // API-key callers are intentionally read-only.
        if (!isSessionToken && !isOAuth)
        {
            throw new McpException(
                "API-key authentication is read-only. Sign in with OAuth (SAP Business One IAM), or log in with POST /api/renriza/auth/login and connect with the returned session token, to use write tools.");
        }

        return userCode;
    }
}
