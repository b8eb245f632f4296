/*
 * Answers 401 through ApiErrorWriter, with a localized message, for /api requests whose endpoint
 * lacks NoAuthNeededAttribute and that are either not authenticated or have no CompanyDB claim.
 * OPTIONS requests, non-/api paths and anonymous endpoints pass straight through.
 */
using ValdaVex.Infrastructure.Authentication;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Infrastructure.Middlewares;

internal class AuthMiddleware
{
    private readonly RequestDelegate next;

    public AuthMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public async Task InvokeAsync(HttpContext context, ApiErrorMessages messages)
    {
        if (context.Request.Method == HttpMethods.Options)
        {
            await next(context);
            return;
        }

        var path = context.Request.Path.Value ?? "";
        if (!path.StartsWith("/api", StringComparison.OrdinalIgnoreCase))
        {
            await next(context);
            return;
        }

        // GetEndpoint is set only after routing has run. With no endpoint, the request is treated
        // as requiring authentication.
        var endpoint = context.GetEndpoint();
        var allowAnonymous = endpoint?.Metadata.GetMetadata<NoAuthNeededAttribute>() != null;

        if (allowAnonymous)
        {
            await next(context);
            return;
        }

        if (context.User.Identity?.IsAuthenticated != true)
        {
            await ApiErrorWriter.WriteAsync(context, Unauthenticated(messages.Text("SYSTEM.MESSAGES.ERRORS.INVALID_SESSION")));
            return;
        }

        // An empty claim value is refused just like a missing one, with a tenant-specific message.
        var companyDb = context.User.FindFirst("CompanyDB")?.Value;
        if (string.IsNullOrEmpty(companyDb))
        {
            await ApiErrorWriter.WriteAsync(context, Unauthenticated(messages.Text("SYSTEM.MESSAGES.ERRORS.TENANT_REQUIRED")));
            return;
        }

        await next(context);
    }

    private static ApiError Unauthenticated(string message) =>
        new(StatusCodes.Status401Unauthorized, "Unauthenticated", message);
}
