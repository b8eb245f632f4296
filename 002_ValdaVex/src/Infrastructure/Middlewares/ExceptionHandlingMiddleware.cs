/*
 * Catches exceptions from the rest of the pipeline and turns them into an error response, unless
 * the client has disconnected or the response has already started. Client aborts only get status
 * 499 and a debug log. Other exceptions are classified into an ApiError, stored in
 * HttpContext.Items for outer middleware, logged at a level chosen by status, and written through
 * ApiErrorWriter.
 */
using ValdaVex.Infrastructure.Errors;
using BeasBusiness.Data;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Infrastructure.Middlewares;

internal class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<ExceptionHandlingMiddleware> logger;
    private readonly ExceptionClassifier classifier;
    private const int ClientClosedRequest = 499;
    /// <summary>
    /// When DisplayErrorsInMessageBox is true, 5xx responses also carry the exception type, message
    /// and full ToString in InnerError.
    /// </summary>
    private readonly bool detailedErrors;

    public ExceptionHandlingMiddleware(RequestDelegate next, ILogger<ExceptionHandlingMiddleware> logger, Microsoft.Extensions.Configuration.IConfiguration configuration, ExceptionClassifier classifier)
    {
        this.next = next;
        this.logger = logger;
        this.classifier = classifier;
        this.detailedErrors = configuration.GetValue<bool>("DisplayErrorsInMessageBox");
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await next(context);
        }
        catch (Exception ex) when (IsClientAbort(context))
        {
            HandleClientAbort(context, ex);
        }
        catch (Exception ex) when (!context.Response.HasStarted)
        {
            await WriteErrorAsync(context, ex);
        }
    }

    private static bool IsClientAbort(HttpContext context) => HanaCancellationGuardMiddleware.ClientHasDisconnected(context);

    private void HandleClientAbort(HttpContext context, Exception exception)
    {
        if (!context.Response.HasStarted)
            context.Response.StatusCode = ClientClosedRequest;

        logger.LogDebug(exception, "Client closed request on {Method} {Path}", context.Request.Method, context.Request.Path);
    }

    private async Task WriteErrorAsync(HttpContext context, Exception exception)
    {
        var error = classifier.Classify(exception);

        // AnalyticsMiddleware reads these two keys and ErrorCode after the pipeline returns.
        context.Items[error.Status >= 500 ? "UnhandledException" : "HandledException"] = exception;
        context.Items["ErrorCode"] = error.Code;

        Log(context, exception, error);

        if (detailedErrors && error.Status >= 500)
        {
            error = error with
            {
                InnerError = new ApiInnerError(exception.GetType().FullName ?? exception.GetType().Name, exception.Message, exception.ToString())
            };
        }

        // A failure must never ship an attachment marked for download, so the download metadata is
        // dropped before the error is written.
        DropContentHeaders(context.Response);

        await ApiErrorWriter.WriteAsync(context, error);
    }

    private static void DropContentHeaders(HttpResponse response)
    {
        // A length set for the original body would not match the error body.
        response.ContentLength = null;
        response.Headers.Remove(Microsoft.Net.Http.Headers.HeaderNames.ContentDisposition);
        response.Headers.Remove(Microsoft.Net.Http.Headers.HeaderNames.ETag);
        response.Headers.Remove(Microsoft.Net.Http.Headers.HeaderNames.LastModified);
        response.Headers.Remove(Microsoft.Net.Http.Headers.HeaderNames.CacheControl);
    }

    private void Log(HttpContext context, Exception exception, ApiError error)
    {
        // Example: 500 and 501 log as Error, 503 as Warning, 400 and 404 as Debug, and any other
        // status, such as 401 or 409, as Information.
        var level = error.Status switch
        {
            >= 500 and < 502 => LogLevel.Error,
            >= 502 => LogLevel.Warning,
            400 or 404 => LogLevel.Debug,
            _ => LogLevel.Information
        };

        logger.Log(level, exception, "{Code} ({Status}) on {Method} {Path}", error.Code, error.Status, context.Request.Method, context.Request.Path);
    }
}
