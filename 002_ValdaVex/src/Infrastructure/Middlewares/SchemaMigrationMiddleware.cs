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
