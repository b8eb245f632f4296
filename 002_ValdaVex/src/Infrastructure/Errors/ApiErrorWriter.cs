using System.Globalization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Infrastructure.Errors;

/// <summary>Writes B-S-L error responses: the JSON envelope directly to the response, or as an MVC result.</summary>
internal static class ApiErrorWriter
{
    public const string TraceIdHeader = "X-Trace-Id";

    /// <summary>Writes the envelope directly to the response (exception handler, exception filter, status-code pages).</summary>
    public static async Task WriteAsync(HttpContext context, ApiError error)
    {
        // Status and headers must be set before the body starts streaming, as they cannot change
        // once the response has begun.
        context.Response.StatusCode = error.Status;
        context.Response.ContentType = "application/json; charset=utf-8";
        AddErrorHeaders(context);
        await System.Text.Json.JsonSerializer.SerializeAsync(context.Response.Body, Envelope(context, error),
            ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase, context.RequestAborted);
    }

    /// <summary>The MVC result for model-state failures; MVC keeps its own <c>Content-Type</c>.</summary>
    public static IActionResult ToResult(HttpContext context, ApiError error)
    {
        AddErrorHeaders(context);
        // No Content-Type is set here; the JSON result supplies its own when executed.
        return new JsonResult(Envelope(context, error), ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase)
        {
            StatusCode = error.Status,
        };
    }

    /// <summary>
    /// A copy of the error with the trace id is made, so the caller's instance is left unchanged.
    /// </summary>
    public static ApiErrorEnvelope Envelope(HttpContext context, ApiError error) =>
        new(error with { TraceId = context.TraceIdentifier });

    public static void AddErrorHeaders(HttpContext context)
    {
        var culture = CultureInfo.CurrentUICulture.Name;
        // The invariant culture has an empty name, so "en" stands in when no specific culture is
        // set.
        context.Response.Headers.ContentLanguage = culture.Length > 0 ? culture : "en";
        context.Response.Headers[TraceIdHeader] = context.TraceIdentifier;
    }
}
