using ValdaVex.Others.Authorization;
using ValdaVex.Others.Routing;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources;

/// <summary>
/// File attachments for resource <c>Documents</c> tab.
///
/// Endpoints:
///   POST   /api/renriza/resources/{aplatzId}/documents         (multipart upload)
///   GET    /api/renriza/resources/{aplatzId}/documents/{fileName}
///   DELETE /api/renriza/resources/{aplatzId}/documents/{fileName}
///
/// All three sit behind the same RequirePermission policy as the existing
/// resource read API — read for GET, write for POST/DELETE.
/// </summary>
[ApiController]
[Route("api/renriza/Resources/{aplatzId}/documents")]
[Tags("Resource Documents")]
[RequirePermission("resources", AccessLevel.Read)]
public class ResourceDocumentsController : ControllerBase
{
    private readonly IResourceDocumentsFileRepository documentsFileService;

    public ResourceDocumentsController(IResourceDocumentsFileRepository documentsFileService)
    {
        this.documentsFileService = documentsFileService;
    }

    /// <summary>
    /// Streams a file with its MIME type guessed from the extension. Permission
    /// is resource-read so the documents tab can render in read-only mode for
    /// users without write access.
    /// </summary>
    [HttpGet("{**fileName}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetFile(
        [FromRoute] string aplatzId,
        [FromRoute] string fileName)
    {
        // The catch-all route lets fileName contain slashes; turning it into a path, and any
        // checks on it, is left to the repository.
        var path = await documentsFileService.GetFilePathAsync(aplatzId, fileName);
        // A null path is the only not-found signal; the 404 names both the file and the resource.
        if (path == null)
        {
            return NotFound(new
            {
                error = new
                {
                    code = StatusCodes.Status404NotFound,
                    message = $"Document '{fileName}' not found for resource '{aplatzId}'.",
                },
            });
        }

        // Map common document/image extensions to MIME types. Unknown extensions
        // fall back to application/octet-stream so the browser downloads them.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        // The extension is lowercased first, so ".PDF" and ".pdf" map to the same type.
        var contentType = extension switch
        {
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".svg" => "image/svg+xml",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".txt" => "text/plain",
            ".csv" => "text/csv",
            ".json" => "application/json",
            ".xml" => "application/xml",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".ppt" => "application/vnd.ms-powerpoint",
            ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            _ => "application/octet-stream",
        };

        // SVG is raw XML and may carry embedded <script>; the CSP header
        // below blocks scripts and plugins in it.
        if (extension == ".svg" || extension == ".xml")
        {
            // The header is set only for .svg and .xml, since those are the only mapped types that
            // can carry a script.
            Response.Headers["Content-Security-Policy"] = "script-src 'none'; object-src 'none'";
        }

        // The file is streamed from disk by its path instead of being read into memory.
        return PhysicalFile(path, contentType);
    }

