using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace ValdaVex.Infrastructure.Files;

/// <summary>Serving a stored file to an API caller.</summary>
internal static class FileDownloads
{
    // The types a browser can show rather than download. Everything
    // else is a transfer, and is named as one.
    private static readonly HashSet<string> InlineExtensions = new(StringComparer.OrdinalIgnoreCase) { ".pdf", ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp" };

    /// <summary>A content type a browser will handle, or the safe default.</summary>
    internal static string ContentType(string extension) => extension.ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".webp" => "image/webp",
        ".svg" => "image/svg+xml",
        ".gif" => "image/gif",
        ".bmp" => "image/bmp",
        ".ico" => "image/x-icon",
        ".txt" or ".log" or ".md" => "text/plain",
        ".csv" => "text/csv",
        ".mp4" or ".m4v" => "video/mp4",
        ".webm" => "video/webm",
        ".ogv" => "video/ogg",
        ".json" => "application/json",
        ".xml" => "application/xml",
        ".doc" => "application/msword",
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xls" => "application/vnd.ms-excel",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".ppt" => "application/vnd.ms-powerpoint",
        ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        _ => "application/octet-stream"
    };

    //
    // ── Download ──────────────────────────────────────────────────────────────
    //
    // Only the types a browser can show safely (PDF, raster images) are
    // served inline. Everything else is an attachment under the given
    // download name, and an SVG additionally gets a policy that forbids
    // scripts and plugins.

    /// <summary>Serves a stored file, with headers that stop it executing.</summary>
    internal static PhysicalFileResult Serve(ControllerBase controller, string filePath, string downloadName
)
    {
        // The stored path's extension decides the type; the download name plays no part.
        var extension = Path.GetExtension(filePath);
        // Unknown extensions fall back to application/octet-stream, which browsers download rather
        // than render.
        var contentType = ContentType(extension);

        // SVG can carry script, so it gets a policy even though it is served as an attachment.
        if (string.Equals(extension, ".svg", StringComparison.OrdinalIgnoreCase
))
        {
            // An image that may open but may not execute.
            controller.Response.Headers["Content-Security-Policy"] = (StringValues)"script-src 'none'; object-src 'none'";
        }

        // Passing a download name makes the result send Content-Disposition: attachment; omitting
        // it lets the browser show the file inline. Range processing allows resumed and partial
        // downloads.
        return InlineExtensions.Contains(extension)
            ? controller.PhysicalFile(filePath, contentType, enableRangeProcessing: true)
            : controller.PhysicalFile(filePath, contentType, downloadName, enableRangeProcessing: true);
    }
}
