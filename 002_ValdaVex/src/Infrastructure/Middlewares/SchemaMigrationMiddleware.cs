using ValdaVex.Infrastructure.Data;
using ValdaVex.Infrastructure.Errors;
using BeasBusiness.Data;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Infrastructure.Middlewares;

internal class SchemaMigrationMiddleware
{
    private readonly RequestDelegate next;

    private static readonly TimeSpan MigrationTimeout = TimeSpan.FromMinutes(5);

    public SchemaMigrationMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    /// <summary>
    /// Brings a signed-in tenant's schema up to date before its request runs (the migrator does
    /// the work once per tenant and process). The migration is bounded by <see cref="MigrationTimeout"/>;
    /// an unknown tenant database answers 401 TenantNotFound, any other failure 503.
    /// </summary>
    public async Task InvokeAsync(HttpContext context, ApiErrorMessages messages)
    {
        if (context.User.Identity?.IsAuthenticated == true
            && !string.IsNullOrEmpty(context.User.FindFirst("CompanyDB")?.Value))
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
            timeout.CancelAfter(MigrationTimeout);
            try
            {
                await context.RequestServices.GetRequiredService<SchemaMigrator>().EnsureMigratedAsync(timeout.Token);
            }
            catch (Exception ex) when (!context.RequestAborted.IsCancellationRequested)
            {
                var error = IsTenantNotFound(ex)
                    ? new ApiError(StatusCodes.Status401Unauthorized, ErrorCodes.TenantNotFound, messages.Text("SYSTEM.MESSAGES.ERRORS.TENANT_NOT_FOUND"))
                    : new ApiError(StatusCodes.Status503ServiceUnavailable, ErrorCodes.SchemaMigrationFailed, messages.Text("SYSTEM.MESSAGES.ERRORS.SCHEMA_MIGRATION_FAILED"));
                await ApiErrorWriter.WriteAsync(context, error);
                return;
            }
        }

        await next(context);
    }

    private static readonly string[] TenantNotFoundMarkers =
    [
        "invalid schema name",
        "invalid database name",
        "Cannot open database",
        "Cannot find database"
    ];

    // A missing database is recognised by DatabaseErrors first; the marker list is the fallback
    // for anything else along the exception chain.
    private static bool IsTenantNotFound(Exception exception)
    {
        // DatabaseErrors is checked first; the message scan below is a case-insensitive walk down
        // InnerException, so a wrapped provider error still counts.
        if (DatabaseErrors.IsMissingDatabase(exception))
            return true;

        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            var message = current.Message;
            if (!string.IsNullOrEmpty(message)
                && TenantNotFoundMarkers.Any(marker => message.Contains(marker, StringComparison.OrdinalIgnoreCase)))
                return true;
        }

        return false;
    }
}
