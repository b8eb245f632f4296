/*
 * Gates every request whose path starts with /api: unless the routed endpoint carries
 * NoAuthNeededAttribute, it answers 401 for an unauthenticated user and 400 for a principal
 * without a CompanyDB claim. Each rejection writes a JSON error body with localized text and stops
 * the pipeline there.
 */
using ValdaVex.Others.Shared;
using Microsoft.Extensions.Localization;

namespace ValdaVex.Middlewares;

public class AuthMiddleware(RequestDelegate next)
{
    public async Task InvokeAsync(HttpContext context, IStringLocalizer<SharedMessages> localizer)
    {
        // Allow CORS preflight requests to pass through to CorsMiddleware
        if (context.Request.Method == "OPTIONS")
        {
            await next(context);
            return;
        }

        var path = context.Request.Path.Value ?? "";
        if (!path.StartsWith("/api", StringComparison.OrdinalIgnoreCase) &&
            !path.StartsWith("/api/renriza/docs", StringComparison.OrdinalIgnoreCase))
        {
            await next(context);
            return;
        }

        // Check if the endpoint has [NoAuthNeeded] attribute
        var endpoint = context.GetEndpoint();
        // The attribute is read from the routed endpoint, so this check depends on routing having
        // already picked one; with no endpoint, hasNoAuth is false and both checks apply.
        var hasNoAuth = endpoint?.Metadata.GetMetadata<NoAuthNeededAttribute>() is not null;

        if (!hasNoAuth)
        {
            // For endpoints that require auth, ensure claims came from the token
            if (context.User.Identity?.IsAuthenticated != true)
            {
                context.Response.StatusCode = 401;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsJsonAsync(new { error = new { code = 401, message = localizer["InvalidSession"].Value } });
                return;
            }

            // Check if CompanyDB is present
            var tenant = context.User.FindFirst("CompanyDB")?.Value;
            // An authenticated principal still needs a tenant; a missing or empty CompanyDB claim
            // gives 400 rather than 401.
            if (string.IsNullOrEmpty(tenant))
            {
                context.Response.StatusCode = 400;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsJsonAsync(new { error = new { code = 400, message = localizer["TenantRequired"].Value } });
                return;
            }
        }

        await next(context);
    }
}
