/*
 * Turns exceptions thrown by MVC actions into HTTP responses. A disconnected client, or any
 * cancellation, gets a bare 499 status. Each other recognised exception type maps to a status code
 * and a JSON error body, and is logged as a warning. Those handled cases are marked handled and
 * stored in HttpContext.Items under "HandledException". Unrecognised exceptions are left unhandled
 * for later handlers. A database update failure first tries to name the model property whose
 * column refused a null, and otherwise falls back to a generic conflict message.
 */
using System.Text.Json;
using System.Net.Http;
using System.Data.Common;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.LegacyApi;
using ValdaVex.Middlewares;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Others.Shared;

public class RenrizaExceptionFilter : IExceptionFilter
{
    private readonly ILogger<RenrizaExceptionFilter> logger;

    public RenrizaExceptionFilter(ILogger<RenrizaExceptionFilter> logger)
    {
        this.logger = logger;
    }

    public void OnException(ExceptionContext context)
    {
        // This check runs before the switch, so any exception type, even an unrecognised one,
        // becomes a 499 when the client is gone; this path neither logs nor records the exception
        // in Items.
        if (HanaCancellationGuardMiddleware.ClientHasDisconnected(context.HttpContext))
        {
            context.Result = new StatusCodeResult(499);
            context.ExceptionHandled = true;
            return;
        }

        // Case order matters for subclasses: an ArgumentNullException matches the
        // ArgumentException case, and a TaskCanceledException matches the
        // OperationCanceledException case.
        switch (context.Exception)
        {
            case OperationCanceledException:
                context.Result = new StatusCodeResult(499);
                context.ExceptionHandled = true;
                return;
            case KeyNotFoundException:
                SetResult(context, 404, context.Exception.Message);
                break;
            case AuditReasonRequiredException auditEx:
                SetAuditReasonRequiredResult(context, auditEx);
                break;
            case System.ComponentModel.DataAnnotations.ValidationException:
                SetResult(context, 400, context.Exception.Message);
                break;
            case ArgumentException:
                SetResult(context, 400, context.Exception.Message);
                break;
            case InvalidOperationException:
                SetResult(context, 409, context.Exception.Message);
                break;
            case Microsoft.EntityFrameworkCore.DbUpdateException dbEx:
                // If no mandatory-field result can be built, the exception falls through to the
                // generic 400 below.
                if (TrySetMandatoryFieldResult(context, dbEx)) break;
                SetResult(context, 400, "The operation could not be completed due to a data conflict.");
                break;
            case DbException:
                SetResult(context, 500, "An internal database error occurred.");
                break;
            case HttpRequestException httpEx:
            {
                // A response status carried by the exception is passed through, such as 404 from
                // the upstream call; with no status, the code is 502.
                var statusCode = httpEx.StatusCode.HasValue ? (int)httpEx.StatusCode.Value : StatusCodes.Status502BadGateway;
                SetResult(context, statusCode, httpEx.Message);
                break;
            }
            case UnauthorizedAccessException:
                SetResult(context, 401, context.Exception.Message);
                break;
            case TimeoutException:
                SetResult(context, 503, context.Exception.Message);
                break;
            case LegacyApiException legacyEx:
                SetResult(context, 503, legacyEx.Message);
                break;
            case RenrizaOperationException opEx:
                SetResult(context, opEx.StatusCode, opEx.Message);
                break;
            // Returning without setting ExceptionHandled lets the exception continue to other
            // handlers, and nothing is logged for it.
            default:
                return;
        }

        logger.LogWarning(context.Exception,
            "Handled {ExceptionType} on {Method} {Path}",
            context.Exception.GetType().Name,
            context.HttpContext.Request.Method,
            context.HttpContext.Request.Path);
    }

    /// <summary>
    /// The body has the shape { error: { code, message } }, with the status repeated in code; it is
    /// written by MVC's configured output formatters, unlike the JsonResult helpers below, which
    /// use the PascalCase options.
    /// </summary>
    private static void SetResult(ExceptionContext context, int statusCode, string message)
    {
        context.Result = new ObjectResult(new { error = new { code = statusCode, message } })
        {
            StatusCode = statusCode
        };
        context.ExceptionHandled = true;
        context.HttpContext.Items["HandledException"] = context.Exception;
    }

    private static void SetAuditReasonRequiredResult(ExceptionContext context, AuditReasonRequiredException ex)
    {
        // The extra requiresAuditReason and entityName fields set this 400 apart from the plain
        // SetResult shape.
        var payload = new {
            error = new {
                code = 400,
                message = ex.Message,
                requiresAuditReason = true,
                entityName = ex.EntityName
            }
        };
        context.Result = new JsonResult(payload, RenrizaJsonOptions.PascalCase) { StatusCode = 400 };
        context.ExceptionHandled = true;
        context.HttpContext.Items["HandledException"] = context.Exception;
    }

    /// <summary>
    /// Returns false and leaves the context untouched in three cases: no DbException is in the
    /// chain, the message is not a not-null violation, or no tracked property's column is named in
    /// it. On success the body looks like errors: { "Name": ["Name is required."] }.
    /// </summary>
    private static bool TrySetMandatoryFieldResult(ExceptionContext context, Microsoft.EntityFrameworkCore.DbUpdateException exception)
    {
        var dbException = InnermostDbException(exception);
        if (dbException is null || !IsMandatoryColumnViolation(dbException.Message))
        {
            return false;
        }

        var propertyName = PropertyForRefusedColumn(dbException.Message, exception.Entries);
        if (propertyName is null)
        {
            return false;
        }

        var payload = new
        {
            errors = new Dictionary<string, string[]> { [propertyName] = new[] { $"{propertyName} is required." } }
        };

        context.Result = new JsonResult(payload, RenrizaJsonOptions.PascalCase) { StatusCode = 400 };
        context.ExceptionHandled = true;
        context.HttpContext.Items["HandledException"] = context.Exception;
        return true;
    }

    private static DbException? InnermostDbException(Exception exception)
    {
        DbException? innermost = null;

        // Walks the whole InnerException chain and keeps the last DbException seen, so the deepest
        // one wins when several are nested.
        for (var current = exception; current is not null; current = current.InnerException!)
        {
            if (current is DbException db)
            {
                innermost = db;
            }
        }

        return innermost;
    }

    private static bool IsMandatoryColumnViolation(string message)
    {
        // This is a case-insensitive substring match on the provider's message text, so a message
        // in other wording or another language returns false.
        return message.Contains("does not allow nulls", StringComparison.OrdinalIgnoreCase)
            || message.Contains("cannot insert NULL or update to NULL", StringComparison.OrdinalIgnoreCase);
    }

    private static string? PropertyForRefusedColumn(string message, IReadOnlyList<Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry> entries)
    {
        foreach (var entry in entries)
        {
            foreach (var property in entry.Metadata.GetProperties())
            {
                var column = property.GetColumnName();
                if (column is null)
                {
                    continue;
                }

                // The column name must appear inside single or double quotes, for example 'Name'
                // or "Name", so it is not matched as part of a longer word. The first matching
                // property, in entry order, wins.
                if (message.Contains($"'{column}'", StringComparison.OrdinalIgnoreCase)
                    || message.Contains($"\"{column}\"", StringComparison.OrdinalIgnoreCase))
                {
                    return property.Name;
                }
            }
        }

        return null;
    }
}
