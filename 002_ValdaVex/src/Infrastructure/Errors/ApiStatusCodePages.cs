/*
 * Gives body-less error responses under /api the JSON error envelope: the response's current
 * status picks a code and message key, the message is localized for the request, and
 * ApiErrorWriter writes the body and headers.
 */
namespace ValdaVex.Infrastructure.Errors;

/// <summary>
/// The B-S-L envelope for body-less error responses under <c>/api</c>.
/// </summary>
internal static class ApiStatusCodePages
{
    public static Task WriteAsync(HttpContext context)
    {
        // Other paths return without writing, leaving the response as it is.
        if (!context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase))
            return Task.CompletedTask;
        var status = context.Response.StatusCode;
        // Listed statuses match first; others below 500 (e.g. 400, 422) become InvalidRequest, and
        // 500 or above becomes InternalError.
        var (code, messageKey) = status switch
        {
            401 => ("Unauthenticated", "SYSTEM.MESSAGES.ERRORS.INVALID_SESSION"),
            403 => ("Forbidden", "SYSTEM.MESSAGES.ERRORS.FORBIDDEN"),
            404 => ("NotFound", "SYSTEM.MESSAGES.ERRORS.RESOURCE_NOT_FOUND"),
            409 => ("Conflict", "SYSTEM.MESSAGES.ERRORS.DATA_CONFLICT"),
            < 500 => ("InvalidRequest", "SYSTEM.MESSAGES.ERRORS.INVALID_REQUEST"),
            _ => ("InternalError", "SYSTEM.MESSAGES.ERRORS.INTERNAL_ERROR"),
        };
        // The writer re-sets the same status and stamps the trace id.
        return ApiErrorWriter.WriteAsync(context,
            new ApiError(status, code, ApiErrorMessages.For(context).Text(messageKey)));
    }
}
