/*
 * Wraps another cookie manager so the authentication ticket can also arrive as a Bearer token.
 * Writes and deletes pass straight to the wrapped manager. Reads prefer the Authorization header
 * and fall back to the wrapped manager's cookie only when no Bearer header is present.
 */
using Microsoft.AspNetCore.Authentication.Cookies;

namespace ValdaVex.Others.Shared;

public class HeaderOrCookieManager : ICookieManager
{
    private readonly ICookieManager inner;

    public HeaderOrCookieManager(ICookieManager inner)
    {
        this.inner = inner;
    }

    public void AppendResponseCookie(HttpContext context, string key, string value, CookieOptions options)
    {
        inner.AppendResponseCookie(context, key, value, options);
    }

    public void DeleteCookie(HttpContext context, string key, CookieOptions options)
    {
        inner.DeleteCookie(context, key, options);
    }

    public string GetRequestCookie(HttpContext context, string key)
    {
        // Read the Authorization header directly (Bearer token)
        string header = context.Request.Headers.Authorization.ToString();

        if (!string.IsNullOrEmpty(header) && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            // The prefix check ignores case, and the requested cookie key plays no part here. The
            // whole remainder after "Bearer " is returned, trimmed.
            return header.Substring("Bearer ".Length).Trim();
        }

        // Fall back to cookie reading if no header is present
        return inner.GetRequestCookie(context, key);
    }
}
