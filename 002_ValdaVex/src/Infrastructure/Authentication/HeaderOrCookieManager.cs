using Microsoft.AspNetCore.Authentication.Cookies;

namespace ValdaVex.Infrastructure.Authentication;

internal class HeaderOrCookieManager : ICookieManager
{
    private ICookieManager _inner;

    public HeaderOrCookieManager(ICookieManager inner) => _inner = inner;

    public void AppendResponseCookie(HttpContext context, string key, string? value, CookieOptions options)
        => _inner.AppendResponseCookie(context, key, value!, options);

    public void DeleteCookie(HttpContext context, string key, CookieOptions options)
        => _inner.DeleteCookie(context, key, options);

    public string? GetRequestCookie(HttpContext context, string key)
    {
        // A bearer token takes priority and is returned in place of the cookie, so both flow
        // through the same cookie authentication ticket path.
        if (IsBearerRequest(context.Request))
        {
            // Safe to slice because IsBearerRequest has confirmed the "Bearer " prefix;
            // surrounding whitespace is trimmed.
            return context.Request.Headers.Authorization.ToString()["Bearer ".Length..].Trim();
        }
        // Checked after the bearer case, so an opaque-origin page can still authenticate with an
        // explicit token.
        if (IsOpaqueOrigin(context.Request))
        {
            // Firefox envoie Origin: null pour du JavaScript local en file://.
            // L'ambient cookie ne doit pas servir d'authentification.
            return null;
        }

        return _inner.GetRequestCookie(context, key);
    }

    internal static bool IsBearerRequest(HttpRequest request)
    {
        var authorization = request.Headers.Authorization.ToString();
        // The scheme name matches case-insensitively, e.g. "bearer abc" is accepted.
        return !string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Origine opaque d'une page locale (PWA en file://, pages de test HTML autonomes) :
    /// le navigateur envoie alors <c>Origin: null</c>, qui ne peut pas constituer une
    /// origine de confiance.
    /// </summary>
    internal static bool IsOpaqueOrigin(HttpRequest request)
        => string.Equals(request.Headers.Origin.ToString(), "null", StringComparison.OrdinalIgnoreCase);
}
