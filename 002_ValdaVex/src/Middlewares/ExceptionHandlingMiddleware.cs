namespace ValdaVex.Middlewares;

/// <summary>
/// When DisplayErrorsInMessageBox is on, buffers the response so unhandled exceptions and JSON
/// error bodies can be rewritten into the { error: { code, message, innerError } } shape.
/// </summary>
public class ExceptionHandlingMiddleware(RequestDelegate next, ILogger<ExceptionHandlingMiddleware> logger, IConfiguration configuration)
{
    /// <summary>
    /// nginx's non-standard "client closed request" status. Used when the caller
    /// disconnected before the response was sent, so there is no body to write.
    /// </summary>
    private const int ClientClosedRequest = 499;

    /// <summary>
    /// Read once at construction, so changing the setting needs a restart.
    /// </summary>
    private readonly bool detailedErrors = configuration.GetValue<bool>("DisplayErrorsInMessageBox");

    public async Task InvokeAsync(HttpContext context)
    {
        // A caller that is not displaying detailed errors just passes through.
        // Skip the response-body buffering the development path pays for — it
        // puts the whole response in a MemoryStream on every request. The one
        // thing this path still needs is to treat a departed client as such
        // instead of letting the failure bubble up.
        if (!detailedErrors)
        {
            try
            {
                await next(context);
            }
            catch (Exception ex) when (IsClientAbort(context, ex))
            {
                HandleClientAbort(context, ex);
            }

            return;
        }

        var originalBodyStream = context.Response.Body;

        try
        {
            using var responseBody = new MemoryStream();
            // Everything downstream writes into this buffer; nothing reaches the client until it
            // is copied back below.
            context.Response.Body = responseBody;

            try
            {
                await next(context);
            }
            catch (Exception ex) when (IsClientAbort(context, ex))
            {
                HandleClientAbort(context, ex);
                return;
            }
            catch (Exception ex)
            {
                // Expose the exception to the analytics middleware so
                // it can record five-xx responses into the error log
                // without re-parsing the body. The key name is
                // deliberately namespaced to avoid collision with
                // ASP.NET Core's own items.
                context.Items["UnhandledException"] = ex;

                // A request that fails because its client left is an expected
                // condition, not a defect — see HanaCancellationGuardMiddleware.
                logger.LogError(ex, "Unhandled exception on {Method} {Path}",
                    context.Request.Method, context.Request.Path);

                // Discards any partial output written before the throw, so the client gets only
                // the error JSON.
                responseBody.SetLength(0);
                context.Response.StatusCode = 500;
                context.Response.ContentType = "application/json";

                // Extract inner error message and full trace
                var errorMessage = ex.InnerException is null
                    ? ex.StackTrace ?? ""
                    : $"{ex.InnerException.Message}\n\n{ex.StackTrace}";

                await context.Response.WriteAsJsonAsync(new
                {
                    error = new
                    {
                        code = 500,
                        message = ex.Message,
                        innerError = errorMessage
                    }
                });

                // The error body is written into the buffer, so it has to be rewound and copied
                // out like a normal response.
                responseBody.Position = 0;
                await responseBody.CopyToAsync(originalBodyStream);
                return;
            }

            // Intercept error responses from SL to return a proper OData JSON error
            if (context.Response.StatusCode >= 400)
            {
                if (context.Response.ContentType?.Contains("application/json") == true)
                {
                    responseBody.Position = 0;
                    // The reader is not disposed, because disposing it would close the buffer that
                    // is still written and copied below.
                    var body = await new StreamReader(responseBody).ReadToEndAsync();

                    var enrichedError = TryEnrichODataError(body, context.Response.StatusCode);
                    if (enrichedError is not null)
                    {
                        logger.LogWarning("OData error on {Method} {Path}: {Body}",
                            context.Request.Method, context.Request.Path, body);

                        responseBody.SetLength(0);
                        var bytes = System.Text.Encoding.UTF8.GetBytes(enrichedError);
                        // Content-Length must match the rewritten body, or the client would read a
                        // truncated or padded response.
                        context.Response.ContentLength = bytes.Length;
                        responseBody.Write(bytes);
                    }
                }
            }

            responseBody.Position = 0;
            await responseBody.CopyToAsync(originalBodyStream);
        }
        finally
        {
            // Restored in every path, including early returns, so later middleware and the server
            // write to the real stream.
            context.Response.Body = originalBodyStream;
        }
    }

    private static bool IsClientAbort(HttpContext context, Exception ex)
        => HanaCancellationGuardMiddleware.ClientHasDisconnected(context) ||
           (ex is OperationCanceledException && context.RequestAborted.IsCancellationRequested);

    private void HandleClientAbort(HttpContext context, Exception ex)
    {
        // Nothing has been written yet: give it a status so the access log is
        // truthful. If the response has started there is no status left to set.
        if (!context.Response.HasStarted)
        {
            // Setting the status after the response has started would throw.
            context.Response.StatusCode = ClientClosedRequest;
        }

        if (ex is OperationCanceledException)
        {
            logger.LogDebug(ex, "Client closed request on {Method} {Path}",
                context.Request.Method, context.Request.Path);
        }
        else
        {
            logger.LogWarning(ex,
                "Request failed after the client had already gone on {Method} {Path}",
                context.Request.Method, context.Request.Path);
        }
    }

    private static string? TryEnrichODataError(string body, int statusCode)
    {
        try
        {
            // Non-JSON or unexpected bodies fall into the catch and are passed through unchanged.
            using var doc = System.Text.Json.JsonDocument.Parse(body);
            var root = doc.RootElement;

            if (root.TryGetProperty("error", out var error) &&
                error.TryGetProperty("message", out var message))
            {
                var errorMessage = message.GetString() ?? "Unknown error";
                var innerError = error.TryGetProperty("innererror", out var inner) ? inner.ToString() : "";

                // Normalize structure
                if (!root.TryGetProperty("Error", out _))
                {
                    var parsed = new
                    {
                        error = new
                        {
                            code = statusCode,
                            message = errorMessage,
                            innerError
                        }
                    };
                    return System.Text.Json.JsonSerializer.Serialize(parsed);
                }
            }

            return null; // No modification needed
        }
        catch
        {
            return null;
        }
    }
}
